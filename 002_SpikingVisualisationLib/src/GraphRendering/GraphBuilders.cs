/*
 * Builds curried F# function values that hand a set of point lists and four axis bounds to
 * PNGVisualisation, either returning a Form or returning unit, plus helpers that turn two points
 * into a two-point list and plot one point list as a styled line chart. The two factory classes
 * take an optional pair of strings and return a chain of one-argument functions taking minX, maxX,
 * minY, maxY and then the list of lines. Each stage applies its argument to the stage below it and
 * wraps the partial result in the next wrapper. At the bottom sits a five-argument closure that
 * makes the real call. The pair helpers drain a small resumable enumerator that yields the first
 * point, then the second, then stops, and copy the result into an F# list.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using SpikingVisualisationLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GraphRendering
{
    /// <summary>
    /// Holds the entry points that create the five-argument closures, together with the nested
    /// function classes that sit on top of them.
    /// </summary>
    internal static class GraphBuilders
    {
        /// <summary>
        /// Returns the closure for the show path, with savePath captured. Callers may apply all
        /// five arguments at once through the optimized closure, or one at a time as the Bind
        /// stages do; both routes end in ShowGraphImpl.
        /// </summary>
        internal static FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Form>>>>> CreateShowGraph(FSharpOption<Tuple<string, string>> savePath)
        {
            return new ShowGraphClosure(savePath);
        }

        /// <summary>
        /// Counterpart of CreateShowGraph for the save path; the closure it returns ends in
        /// SaveGraphImpl and yields unit.
        /// </summary>
        internal static FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Microsoft.FSharp.Core.Unit>>>>> CreateSaveGraph(FSharpOption<Tuple<string, string>> savePath)
        {
            return new SaveGraphClosure(savePath);
        }

        /// <summary>
        /// Resumable enumerator over exactly two items. For firstPair (1,2) and secondPair (3,4) it
        /// yields (1,2), then (3,4), then reports the end. ResumePoint records how far enumeration
        /// has got.
        /// </summary>
        [Serializable, CompilationMapping(SourceConstructFlags.Closure), StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        internal sealed class LinkedPairSequence : GeneratedSequenceBase<Tuple<int, int>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Tuple<int, int> FirstPair;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Tuple<int, int> SecondPair;

            /// <summary>
            /// 0 means not started, 1 means the first pair has been yielded, 2 means the second
            /// pair has been yielded, and 3 means finished or closed.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int ResumePoint;

            /// <summary>
            /// The item handed out through LastGenerated; it is reset to null once the sequence
            /// ends.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Tuple<int, int> current;

            /// <summary>
            /// Callers pass resumePoint 0 and a null current so that enumeration starts from the
            /// first pair.
            /// </summary>
            public LinkedPairSequence(Tuple<int, int> firstPair, Tuple<int, int> secondPair, int resumePoint, Tuple<int, int> current)
            {
                this.FirstPair = firstPair;
                this.SecondPair = secondPair;
                this.ResumePoint = resumePoint;
                this.current = current;
            }

            /// <summary>
            /// Advances one step and returns 1 when a new item is ready in LastGenerated, or 0 when
            /// the sequence is over. The ref parameter is never assigned, because this enumerator
            /// never hands off to an inner sequence.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<Tuple<int, int>> next)
            {
                switch (this.ResumePoint)
                {
                    // The first pair has already been produced, so this step moves on to the
                    // second pair.
                    case 1:
                        this.ResumePoint = 2;
                        this.current = this.SecondPair;
                        return 1;

                    // Both pairs are done. Moving to state 3 makes any later call end at once as
                    // well.
                    case 2:
                        this.ResumePoint = 3;
                        this.current = null;
                        return 0;

                    // Terminal state, reached after the end or after Close. Every further call
                    // keeps returning 0.
                    case 3:
                        this.current = null;
                        return 0;

                    // Covers state 0 as well as any other unexpected value: the sequence starts
                    // over with the first pair.
                    default:
                        this.ResumePoint = 1;
                        this.current = this.FirstPair;
                        return 1;
                }
            }

            /// <summary>
            /// Forces the terminal state, so that a GenerateNext call made after closing yields
            /// nothing more.
            /// </summary>
            public override void Close()
            {
                this.ResumePoint = 3;
            }

            /// <summary>
            /// Returns false: this enumerator holds nothing that needs releasing, so no Close step
            /// is required when enumeration ends early.
            /// </summary>
            public override bool CheckClose
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// The value the base class reports as Current after GenerateNext returns 1.
            /// </summary>
            [DebuggerNonUserCode]
            public override Tuple<int, int> LastGenerated
            {
                get
                {
                    return this.current;
                }
            }

            /// <summary>
            /// Each new enumeration gets its own instance starting at state 0. Enumerating the same
            /// sequence twice therefore yields both pairs each time, and the states of the two
            /// enumerations never mix.
            /// </summary>
            [DebuggerNonUserCode]
            public override IEnumerator<Tuple<int, int>> GetFreshEnumerator()
            {
                return new GraphBuilders.LinkedPairSequence(this.FirstPair, this.SecondPair, 0, null);
            }
        }

        /// <summary>
        /// Turns a four-item tuple into a list of its two point items. For ((1,2),(3,4),0.5,0.7)
        /// the result is [(1,2); (3,4)]; the two double items are not read.
        /// </summary>
        [Serializable]
        internal class LinkedPairsListBuilder : FSharpFunc<Tuple<Tuple<int,int>, Tuple<int, int>, double, double>, FSharpList<Tuple<int, int>>>
        {
            public override FSharpList<Tuple<int, int>> Invoke(Tuple<Tuple<int, int>, Tuple<int, int>, double, double> tupledArg)
            {
                Tuple<int, int> firstPair = tupledArg.Item1;
                Tuple<int, int> secondPair = tupledArg.Item2;
                // SeqModule.ToList drains the two-item enumerator right away, so the list it
                // returns is fully built and does not depend on the enumerator.
                return SeqModule.ToList<Tuple<int, int>>(new GraphBuilders.LinkedPairSequence(firstPair, secondPair, 0, null));
            }
        }
        
        /// <summary>
        /// Five-argument closure at the bottom of the show chain. Deriving from the optimized
        /// closure type means a call that supplies all five arguments together reaches
        /// ShowGraphImpl in one step.
        /// </summary>
        [Serializable]
        internal class ShowGraphClosure : OptimizedClosures.FSharpFunc<int, int, int, int, IEnumerable<FSharpList<Tuple<int, int>>>, Form>
        {
            /// <summary>
            /// Captured when the closure is created and passed on unchanged to every call; it may
            /// be None.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpOption<Tuple<string, string>> savePath;

            internal ShowGraphClosure(FSharpOption<Tuple<string, string>> savePath)
            {
                this.savePath = savePath;
            }

            /// <summary>
            /// The arguments are forwarded to ShowGraphImpl in the same order they arrive, savePath
            /// first. The Form it returns becomes the result of the whole curried chain.
            /// </summary>
            public override Form Invoke(int minX, int maxX, int minY, int maxY, IEnumerable<FSharpList<Tuple<int, int>>> links)
            {
                return PNGVisualisation.ShowGraphImpl(this.savePath, minX, maxX, minY, maxY, links);
            }
        }

        /// <summary>
        /// Last stage of the curried show chain. It takes the links as an F# list and passes them
        /// on as IEnumerable, which FSharpList implements, so no copy is made.
        /// </summary>
        [Serializable]
        internal class BindLinks : FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Form>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Form> NextStage;

            internal BindLinks(FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Form> nextStage)
            {
                this.NextStage = nextStage;
            }

            /// <summary>
            /// FSharpFunc is a class and not a variant interface, so a function typed over
            /// IEnumerable cannot stand in for one typed over an F# list. This wrapper supplies
            /// that adaptation at the type level only.
            /// </summary>
            public override Form Invoke(FSharpList<FSharpList<Tuple<int, int>>> links)
            {
                return this.NextStage.Invoke(links);
            }
        }

        /// <summary>
        /// Fourth stage: it takes maxY and returns the stage that takes the lines.
        /// </summary>
        [Serializable]
        internal class BindMaxY : FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Form>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Form>> NextStage;

            internal BindMaxY(FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Form>> nextStage)
            {
                this.NextStage = nextStage;
            }

            /// <summary>
            /// Applying maxY to the stage below returns a one-argument function over IEnumerable.
            /// That function is wrapped in BindLinks so that the caller receives one typed over an
            /// F# list.
            /// </summary>
            public override FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Form> Invoke(int maxY)
            {
                FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Form> next = this.NextStage.Invoke(maxY);
                return new GraphBuilders.BindLinks(next);
            }
        }

        /// <summary>
        /// Third stage: it takes minY, then yields the maxY stage.
        /// </summary>
        [Serializable]
        internal class BindMinY : FSharpFunc<int, FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Form>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Form>>> NextStage;

            internal BindMinY(FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Form>>> nextStage)
            {
                this.NextStage = nextStage;
            }

            /// <summary>
            /// minY is applied to the stage below first, and only then is the remaining function
            /// wrapped. As a result, the order minX, maxX, minY, maxY is the same here as in the
            /// closure at the bottom.
            /// </summary>
            public override FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Form>> Invoke(int minY)
            {
                FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Form>> next = this.NextStage.Invoke(minY);
                return new GraphBuilders.BindMaxY(next);
            }
        }

        /// <summary>
        /// Second stage: it takes maxX, then yields the minY stage.
        /// </summary>
        [Serializable]
        internal class BindMaxX : FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Form>>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Form>>>> NextStage;

            internal BindMaxX(FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Form>>>> nextStage)
            {
                this.NextStage = nextStage;
            }

            /// <summary>
            /// The same pattern as the other stages: apply this stage's single argument below, then
            /// wrap the partial result in the wrapper for the next argument.
            /// </summary>
            public override FSharpFunc<int, FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Form>>> Invoke(int maxX)
            {
                FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Form>>> next = this.NextStage.Invoke(maxX);
                return new GraphBuilders.BindMinY(next);
            }
        }

        /// <summary>
        /// First stage of the show chain, taking minX. Each stage allocates one new wrapper per
        /// call, so a partly applied chain can be reused with different later arguments without
        /// affecting earlier ones.
        /// </summary>
        [Serializable]
        internal class BindMinX : FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Form>>>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Form>>>>> NextStage;

            internal BindMinX(FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Form>>>>> nextStage)
            {
                this.NextStage = nextStage;
            }

            public override FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Form>>>> Invoke(int minX)
            {
                FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Form>>>> next = this.NextStage.Invoke(minX);
                return new GraphBuilders.BindMaxX(next);
            }
        }

        /// <summary>
        /// Entry function of the show path: given savePath, it returns a curried function over
        /// minX, maxX, minY, maxY and the list of lines that produces a Form.
        /// </summary>
        [Serializable]
        internal class ShowGraphFactory : FSharpFunc<FSharpOption<Tuple<string, string>>, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Form>>>>>>
        {
            public override FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Form>>>>> Invoke(FSharpOption<Tuple<string, string>> savePath)
            {
                // The five-argument closure is built once here. Every later stage closes over
                // partial applications of it.
                FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Form>>>>> next = GraphBuilders.CreateShowGraph(savePath);
                // Wrapping starts at minX, and each stage adds the wrapper for the argument after
                // it, ending with BindLinks.
                return new GraphBuilders.BindMinX(next);
            }
        }

        /// <summary>
        /// Resumable enumerator with the same states and yield order as LinkedPairSequence: the
        /// first pair, the second pair, then the end.
        /// </summary>
        [Serializable, CompilationMapping(SourceConstructFlags.Closure), StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        internal sealed class LinkedPairSequenceAlt : GeneratedSequenceBase<Tuple<int, int>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Tuple<int, int> FirstPair;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Tuple<int, int> SecondPair;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int ResumePoint;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Tuple<int, int> current;

            public LinkedPairSequenceAlt(Tuple<int, int> firstPair, Tuple<int, int> secondPair, int resumePoint, Tuple<int, int> current)
            {
                this.FirstPair = firstPair;
                this.SecondPair = secondPair;
                this.ResumePoint = resumePoint;
                this.current = current;
            }

            /// <summary>
            /// State 0 yields FirstPair, state 1 yields SecondPair, state 2 moves to 3 and returns
            /// 0, and state 3 keeps returning 0.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<Tuple<int, int>> next)
            {
                switch (this.ResumePoint)
                {
                    case 1:
                        this.ResumePoint = 2;
                        this.current = this.SecondPair;
                        return 1;

                    case 2:
                        this.ResumePoint = 3;
                        this.current = null;
                        return 0;

                    case 3:
                        this.current = null;
                        return 0;

                    default:
                        this.ResumePoint = 1;
                        this.current = this.FirstPair;
                        return 1;
                }
            }

            /// <summary>
            /// Jumps straight to the terminal state, so that nothing more is yielded afterwards.
            /// </summary>
            public override void Close()
            {
                this.ResumePoint = 3;
            }

            public override bool CheckClose
            {
                get
                {
                    return false;
                }
            }

            [DebuggerNonUserCode]
            public override Tuple<int, int> LastGenerated
            {
                get
                {
                    return this.current;
                }
            }

            /// <summary>
            /// Always restarts from state 0 in a new instance, so each enumeration yields both
            /// pairs.
            /// </summary>
            [DebuggerNonUserCode]
            public override IEnumerator<Tuple<int, int>> GetFreshEnumerator()
            {
                return new GraphBuilders.LinkedPairSequenceAlt(this.FirstPair, this.SecondPair, 0, null);
            }
        }

        /// <summary>
        /// Builds the same two-item list as LinkedPairsListBuilder, here by way of
        /// LinkedPairSequenceAlt. The two double items are not read.
        /// </summary>
        [Serializable]
        internal class LinkedPairsListBuilderAlt : FSharpFunc<Tuple<Tuple<int, int>, Tuple<int, int>, double, double>, FSharpList<Tuple<int, int>>>
        {
            public override FSharpList<Tuple<int, int>> Invoke(Tuple<Tuple<int, int>, Tuple<int, int>, double, double> tupledArg)
            {
                Tuple<int, int> firstPair = tupledArg.Item1;
                Tuple<int, int> secondPair = tupledArg.Item2;
                // The enumerator is drained eagerly into an F# list, giving [first; second].
                return SeqModule.ToList<Tuple<int, int>>(new GraphBuilders.LinkedPairSequenceAlt(firstPair, secondPair, 0, null));
            }
        }

        /// <summary>
        /// Five-argument closure at the bottom of the save chain. It makes the same call pattern as
        /// ShowGraphClosure, but through SaveGraphImpl.
        /// </summary>
        [Serializable]
        internal class SaveGraphClosure : OptimizedClosures.FSharpFunc<int, int, int, int, IEnumerable<FSharpList<Tuple<int, int>>>, Microsoft.FSharp.Core.Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpOption<Tuple<string, string>> savePath;

            internal SaveGraphClosure(FSharpOption<Tuple<string, string>> savePath)
            {
                this.savePath = savePath;
            }

            /// <summary>
            /// The arguments are forwarded in the order they arrive. Whatever SaveGraphImpl does is
            /// the only effect, since the caller receives nothing beyond unit.
            /// </summary>
            public override Unit Invoke(int minX, int maxX, int minY, int maxY, IEnumerable<FSharpList<Tuple<int, int>>> links)
            {
                PNGVisualisation.SaveGraphImpl(this.savePath, minX, maxX, minY, maxY, links);
                // F# represents the unit value as null, so returning null is the ordinary way to
                // produce unit from C#.
                return null;
            }
        }

        /// <summary>
        /// Last stage of the save chain. It accepts the lines as an F# list and passes them on
        /// where IEnumerable is expected, as BindLinks does for the show path.
        /// </summary>
        [Serializable]
        internal class SaveBindLinks : FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Unit> NextStage;

            internal SaveBindLinks(FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Unit> nextStage)
            {
                this.NextStage = nextStage;
            }

            /// <summary>
            /// No conversion or copy happens here: the F# list is handed over as it is.
            /// </summary>
            public override Unit Invoke(FSharpList<FSharpList<Tuple<int, int>>> links)
            {
                return this.NextStage.Invoke(links);
            }
        }

        /// <summary>
        /// Fourth save stage: it takes maxY and returns SaveBindLinks.
        /// </summary>
        [Serializable]
        internal class SaveBindMaxY : FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Unit>> NextStage;

            internal SaveBindMaxY(FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Unit>> nextStage)
            {
                this.NextStage = nextStage;
            }

            /// <summary>
            /// maxY is applied below before the result is wrapped, so the bound order stays minX,
            /// maxX, minY, maxY.
            /// </summary>
            public override FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Unit> Invoke(int maxY)
            {
                FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Unit> next = this.NextStage.Invoke(maxY);
                return new GraphBuilders.SaveBindLinks(next);
            }
        }

        /// <summary>
        /// Third save stage: it takes minY and returns the maxY stage.
        /// </summary>
        [Serializable]
        internal class SaveBindMinY : FSharpFunc<int, FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Unit>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Unit>>> NextStage;

            internal SaveBindMinY(FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Unit>>> nextStage)
            {
                this.NextStage = nextStage;
            }

            public override FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Unit>> Invoke(int minY)
            {
                FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Unit>> next = this.NextStage.Invoke(minY);
                return new GraphBuilders.SaveBindMaxY(next);
            }
        }

        /// <summary>
        /// Second save stage: it takes maxX and returns the minY stage.
        /// </summary>
        [Serializable]
        internal class SaveBindMaxX : FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Unit>>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Unit>>>> NextStage;

            internal SaveBindMaxX(FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Unit>>>> nextStage)
            {
                this.NextStage = nextStage;
            }

            public override FSharpFunc<int, FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Unit>>> Invoke(int maxX)
            {
                FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Unit>>> next = this.NextStage.Invoke(maxX);
                return new GraphBuilders.SaveBindMinY(next);
            }
        }

        /// <summary>
        /// First save stage: it takes minX. Each call allocates a new wrapper, so partial
        /// applications can be shared and reused.
        /// </summary>
        [Serializable]
        internal class SaveBindMinX : FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Unit>>>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Unit>>>>> NextStage;

            internal SaveBindMinX(FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Unit>>>>> nextStage)
            {
                this.NextStage = nextStage;
            }

            public override FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Unit>>>> Invoke(int minX)
            {
                FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Unit>>>> next = this.NextStage.Invoke(minX);
                return new GraphBuilders.SaveBindMaxX(next);
            }
        }

        /// <summary>
        /// Entry function of the save path: given savePath, it returns a curried function over the
        /// four bounds and the list of lines that produces unit.
        /// </summary>
        [Serializable]
        internal class SaveGraphFactory : FSharpFunc<FSharpOption<Tuple<string, string>>, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Unit>>>>>>
        {
            public override FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<FSharpList<FSharpList<Tuple<int, int>>>, Unit>>>>> Invoke(FSharpOption<Tuple<string, string>> savePath)
            {
                // The bottom closure is built once for this savePath; the stages above apply their
                // arguments to it one at a time.
                FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<IEnumerable<FSharpList<Tuple<int, int>>>, Unit>>>>> next = GraphBuilders.CreateSaveGraph(savePath);
                return new GraphBuilders.SaveBindMinX(next);
            }
        }

        /// <summary>
        /// Turns one list of integer points into a FastLine chart, applies a style, then adds
        /// circle markers, returning the final chart as a GenericChart.
        /// </summary>
        [Serializable]
        internal class PlotRedMarkedLine : FSharpFunc<FSharpList<Tuple<int, int>>, MSDN.FSharp.Charting.ChartTypes.GenericChart>
        {
            public override MSDN.FSharp.Charting.ChartTypes.GenericChart Invoke(FSharpList<Tuple<int, int>> line)
            {
                MSDN.FSharp.Charting.ChartTypes.FastLineChart styledChart;
                // The chart is built from the points in list order, so the line joins them in the
                // order they appear.
                MSDN.FSharp.Charting.ChartTypes.FastLineChart chart = MSDN.FSharp.Charting.FSharpChart.FastLine<int, int>(line);

                // Style is given green as its first colour option, leaves its second colour option
                // unset, and sets its integer option to 1. It is applied to the plain chart before
                // the markers are added.
                styledChart = new MSDN.FSharp.Charting.ChartStyleExtensions().Style<MSDN.FSharp.Charting.ChartTypes.FastLineChart>
                              (
                                 FSharpOption<System.Drawing.Color>.Some(System.Drawing.Color.Green),
                                 FSharpOption<System.Drawing.Color>.None,
                                 FSharpOption<int>.Some(1)
                              ).Invoke(chart);

                // Red circle markers are added on top of the styled chart. The other marker
                // options are left as None, so their defaults apply.
                return new MSDN.FSharp.Charting.ChartStyleExtensions().Marker<MSDN.FSharp.Charting.ChartTypes.FastLineChart>
                          (
                             FSharpOption<System.Drawing.Color>.Some(System.Drawing.Color.Red),
                             FSharpOption<int>.None,
                             FSharpOption<int>.None,
                             FSharpOption<System.Windows.Forms.DataVisualization.Charting.MarkerStyle>.Some(System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Circle),
                             FSharpOption<System.Drawing.Color>.None,
                             FSharpOption<int>.None
                           ).Invoke(styledChart);
            }
        }

        /// <summary>
        /// Builds the same chart as PlotRedMarkedLine: a green-styled FastLine with red circle
        /// markers on each point.
        /// </summary>
        [Serializable]
        internal class PlotRedMarkedLineAlt : FSharpFunc<FSharpList<Tuple<int, int>>, MSDN.FSharp.Charting.ChartTypes.GenericChart>
        {
            public override MSDN.FSharp.Charting.ChartTypes.GenericChart Invoke(FSharpList<Tuple<int, int>> line)
            {
                MSDN.FSharp.Charting.ChartTypes.FastLineChart styledChart;
                // The points are plotted in list order and then passed through the same Style and
                // Marker steps as in PlotRedMarkedLine.
                MSDN.FSharp.Charting.ChartTypes.FastLineChart chart = MSDN.FSharp.Charting.FSharpChart.FastLine<int, int>(line);
                
                styledChart = new MSDN.FSharp.Charting.ChartStyleExtensions().Style<MSDN.FSharp.Charting.ChartTypes.FastLineChart>
                              (
                                 FSharpOption<System.Drawing.Color>.Some(System.Drawing.Color.Green),
                                 FSharpOption<System.Drawing.Color>.None,
                                 FSharpOption<int>.Some(1)
                              ).Invoke(chart);

                return new MSDN.FSharp.Charting.ChartStyleExtensions().Marker<MSDN.FSharp.Charting.ChartTypes.FastLineChart>
                          (
                             FSharpOption<System.Drawing.Color>.Some(System.Drawing.Color.Red),
                             FSharpOption<int>.None,
                             FSharpOption<int>.None,
                             FSharpOption<System.Windows.Forms.DataVisualization.Charting.MarkerStyle>.Some(System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Circle),
                             FSharpOption<System.Drawing.Color>.None,
                             FSharpOption<int>.None
                           ).Invoke(styledChart);
            }
        }
    }
}
