/*
 * Tests the stimulus and background generators. Each returns one second of firings as a
 * 1000-element array indexed by millisecond, whose cells are null or arrays of neuron indices.
 * Firings renders such an array as "time:neurons" text joined by semicolons for compact
 * comparison. Covered here are random, fixed and Poisson backgrounds, a Stimulus built from each
 * accepted input form, repetition within the second, MultiStimulus sequencing, Pattern string
 * conversion, and duplicate removal in TemplateList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpikingNeuronLib;
using Xunit;

namespace SpikingTests
{
    public class StimulusTests
    {
        /// <summary>
        /// Reads the arguments two at a time as time, then neuron: Events(3, 1, 0, 2) gives firings
        /// (3, 1) and (0, 2).
        /// </summary>
        static List<FiringEvent> Events(params int[] timeNeuronPairs)
        {
            var events = new List<FiringEvent>();
            for (int i = 0; i < timeNeuronPairs.Length; i += 2)
            {
                events.Add(new FiringEvent { Time = timeNeuronPairs[i], NeuronIndex = timeNeuronPairs[i + 1] });
            }
            return events;
        }

        static string Firings(int[][] data)
        {
            // Only non-null milliseconds appear, so two neurons firing at 3 render as "3:1,4".
            return string.Join(";", Enumerable.Range(0, 1000).Where(t => data[t] != null).Select(t => t + ":" + string.Join(",", data[t])));
        }

        [Fact]
        public void SingleRandomGeneratorFiresOneNeuronEachMillisecond()
        {
            var generator = new SingleRandomBackgroundPatternGenerator(50);
            int[][] data = generator.GetNeuronFiringData(0);
            Assert.Equal(1000, data.Length);
            Assert.All(data, cell => Assert.InRange(Assert.Single(cell), 0, 49));
            // Select hands back the same array instance stored in the second's data, not a copy.
            Assert.Same(data[7], generator.Select(7));
        }

        [Fact]
        public void FixedGeneratorFiresOnlyAtItsTimesAndNeverAPatternNeuron()
        {
            var pattern = new Pattern(Events(0, 0, 1, 1, 2, 2));
            // With four neurons and the pattern using 0, 1 and 2, neuron 3 is the only choice
            // left. The output is therefore fixed despite any randomness, and the 20 Reset rounds
            // check that it stays so.
            var generator = new FixedBackgroundPatternGenerator(4, new List<int> { 5, 10, 15 }, pattern);
            for (int round = 0; round < 20; round++)
            {
                generator.Reset();
                Assert.Equal("5:3;10:3;15:3", Firings(generator.GetNeuronFiringData(0)));
            }

            // The new times only show up after Reset.
            generator.SetRandomFiringTimes(new List<int> { 7 });
            generator.Reset();
            Assert.Equal("7:3", Firings(generator.GetNeuronFiringData(0)));
        }

        [Fact]
        public void PoissonGeneratorKeepsItsRateAndExcludedNeurons()
        {
            // Neurons 0..99 are excluded, so every firing must come from 100..999.
            var generator = new PoissonProcessPatternGenerator(1000, 10, Enumerable.Range(0, 100).ToList());
            int firings = 0;
            for (int second = 0; second < 3; second++)
            {
                foreach (int[] cell in generator.GetNeuronFiringData(second).Where(c => c != null))
                {
                    Assert.All(cell, n => Assert.InRange(n, 100, 999));
                    firings += cell.Length;
                }
                generator.Reset();
            }

            // 900 neurons at 10 Hz for 3 s
            Assert.InRange(firings, 24000, 30000);
            // A generator built with 0 as its second argument leaves every millisecond null.
            Assert.All(new PoissonProcessPatternGenerator(10, 0).GetNeuronFiringData(0), Assert.Null);
        }

        [Fact]
        public void StimulusIsTheSameFromEveryKindOfInput()
        {
            // Events out of time order: (3,1), (0,2), (3,4).
            List<FiringEvent> events = Events(3, 1, 0, 2, 3, 4);
            var stimuli = new IStimulus[]
            {
                new Stimulus(2, events),
                new Stimulus(2, events, 7),
                new Stimulus(2, events.ToArray()),
                new Stimulus(2, events.AsEnumerable()),
                new Stimulus(2, new[] { Tuple.Create(3, 1), Tuple.Create(0, 2), Tuple.Create(3, 4) }),
                new Stimulus(2, "3,1|0,2|3,4"),
                Stimulus.Create(2, events),
                Stimulus.Create(events, 500),
                Stimulus.Create(2, events.ToArray()),
                Stimulus.Create(events.ToArray(), 500),
                Stimulus.Create(2, new Pattern(events)),
                Stimulus.Create(new Pattern(events), 500),
            };

            // Rate 2 repeats the pattern every 500 ms, so each firing appears again 500 later.
            // Create's overloads given 500 yield the same data as the constructors given rate 2.
            Assert.All(stimuli, s => Assert.Equal("0:2;3:1,4;500:2;503:1,4", Firings(s.GetNeuronFiringData(0))));
            Assert.All(stimuli, s => Assert.Equal(new HashSet<int> { 1, 2, 4 }, s.PatternNeurons));
            Assert.True(stimuli[0].FiresAtTime(0, 503));
            Assert.False(stimuli[0].FiresAtTime(0, 1));
            // A millisecond with no firing gives null, not an empty array.
            Assert.Null(stimuli[0].GetFiringNeurons(0, 1));
            Assert.Equal(7, ((Stimulus)stimuli[1]).Pattern.UniqueID);
        }

        [Fact]
        public void StimulusRepeatsItsPatternAndGuardsTheSecond()
        {
            var stimulus = new Stimulus(4, "10,1");
            // Rate 4 gives period 1000 / 4 = 250, so the firing at 10 repeats at 260, 510 and 760.
            Assert.Equal(new[] { 10, 260, 510, 760 }, stimulus.AsPattern.EventList.Select(e => e.Time));
            Assert.Equal(250, stimulus.InputPeriod);
            Assert.False(stimulus.IsEmpty);

            Assert.True(Stimulus.Empty.IsEmpty);
            Assert.Equal(0, Stimulus.Empty.InputPeriod);
            // An empty pattern string gives an empty stimulus whatever the rate.
            Assert.True(new Stimulus(3, "").IsEmpty);

            // repeats end with the second and number at most the rate
            Assert.Equal(Enumerable.Range(1, 99).Select(k => k * 10), new Stimulus(100, "10,1").AsPattern.EventList.Select(e => e.Time));
            // Rate 100 with period 10 yields only 99 repeats, since the 100th would fall at 1000.
            // Rate 333 uses the integer period 3 (1000 / 333), giving 1, 4, …, 997: 333 repeats,
            // all inside the second.
            Assert.Equal(Enumerable.Range(0, 333).Select(k => k * 3 + 1), new Stimulus(333, "1,1").AsPattern.EventList.Select(e => e.Time));
            // Time 1000 lies past the last millisecond, 999, of the 1000-cell array.
            Assert.Throws<IndexOutOfRangeException>(() => new Stimulus(1, "1000,1"));
        }

        [Fact]
        public void MultiStimulusFollowsItsSequence()
        {
            var first = new Stimulus(1, "1,1");
            var second = new Stimulus(1, "2,2");
            // The sequence 0, 1, 1 picks the stimulus for each second and wraps. Second 3 goes
            // back to the first, and second 4 uses 4 mod 3 = 1, the second stimulus.
            var multi = new MultiStimulus(new[] { first, second }, new[] { 0, 1, 1 });

            Assert.Equal(new[] { "1:1", "2:2", "2:2", "1:1" }, Enumerable.Range(0, 4).Select(s => Firings(multi.GetNeuronFiringData(s))));
            Assert.True(multi.FiresAtTime(4, 2));
            Assert.Equal(new[] { 2 }, multi.GetFiringNeurons(2, 2));
            Assert.Equal(new HashSet<int> { 1, 2 }, multi.PatternNeurons);
            Assert.False(multi.IsEmpty);
            Assert.True(new MultiStimulus(new[] { Stimulus.Empty }, new[] { 0 }).IsEmpty);
        }

        [Fact]
        public void PatternsRoundTripAndDistinctOnesAreKept()
        {
            Pattern pattern = Pattern.ConvertFromString("5,3|0,7|12,1");
            // Events keep the order of the string and are not sorted by time.
            Assert.Equal(new[] { 5, 0, 12 }, pattern.EventList.Select(e => e.Time));
            Assert.Equal(new[] { 3, 7, 1 }, pattern.EventList.Select(e => e.NeuronIndex));
            Assert.Equal("5,3|0,7|12,1", Pattern.ConvertToString(pattern));
            Assert.Equal(-1, pattern.UniqueID);
            Assert.Equal(0, Pattern.ConvertFromString("").Count);

            var list = new TemplateList(new[] { pattern, new Pattern("5,3|0,7|12,1"), new Pattern("1,1") });
            list.Add(new Pattern("1,1"));
            // Equal patterns are dropped whether they come from the constructor or from Add. The
            // first occurrences are kept in order.
            Assert.Equal(new[] { "5,3|0,7|12,1", "1,1" }, list.DistinctPatterns.Patterns.Select(p => p.ToString()));
        }
    }
}
