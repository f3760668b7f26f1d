/*
 * Tests of IzhikevichNetwork: the second and millisecond events of runs, the warning on an empty
 * stimulus, saving and loading of firings, network state, post and synaptic data, the randomising
 * and shuffling of weights, LTP amplitudes, the search for polychronous groups from a neuron and
 * from stimulus triplets, and the delay matrix. SmallNetwork gives 100 neurons with 20 synapses
 * each, the shape that the loops over SynapticWeights and PostSynapticConnections assume.
 * NetworkWithStrongInputsToNeuron0 makes a chosen number of excitatory inputs to neuron 0 strong,
 * and the group tests then count groups from how many such inputs there are.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SpikingNeuronLib;
using Xunit;

namespace SpikingTests
{
    public class IzhikevichTests
    {
        static IzhikevichNetwork SmallNetwork()
        {
            return new IzhikevichNetwork(80, 20, 20, 10, 1);
        }

        [Fact]
        public void RunRaisesTicksAndStimulatedNeuronFires()
        {
            var network = SmallNetwork();
            var seconds = new List<int>();
            int ticks = 0;
            bool stimulatedFired = false;
            network.OnOneMillisecondTick += (second, msec) => ticks++;
            network.OnOneSecondTickBeforeCleanup += (second, rate, strong, inhibitoryRate) =>
            {
                seconds.Add(second);
                Assert.True(rate > 0 && inhibitoryRate >= 0 && strong >= 0);
                // Neuron 5 must fire within 10 ms of its 500 ms stimulus in at least one second.
                stimulatedFired |= network.GetFiringsData(false).Any(e => e.NeuronIndex == 5 && e.Time >= 500 && e.Time < 510);
            };
            var background = new SingleRandomBackgroundPatternGenerator(network.TotalNeurons);
            var stimulus = new Stimulus(1, "500,5");

            // the first second has no background, so that nothing delays the stimulated spike
            network.Run(1, null, stimulus);
            // This overload runs from second 1 up to but not including 3, so the handler sees
            // seconds 1 and 2. The next Run has no start and numbers from 0 again, which gives 0,
            // 1, 2, 0 and 4 × 1000 millisecond ticks.
            network.Run(1, 3, background, stimulus);
            network.Run(1, background);

            Assert.Equal(new[] { 0, 1, 2, 0 }, seconds);
            Assert.Equal(4000, ticks);
            Assert.True(stimulatedFired);
        }

        [Fact]
        public void EmptyStimulusRaisesWarningAndRunGoesAhead()
        {
            var network = SmallNetwork();
            var warnings = new List<string>();
            int seconds = 0;
            network.OnRunWarning += message => warnings.Add(message);
            network.OnOneSecondTickAfterCleanup += second => seconds++;

            // Stimulus.Empty raises exactly one warning, with this text, and the second still runs
            // through cleanup.
            network.Run(1, null, Stimulus.Empty);

            Assert.Equal(new[] { "WARNING: empty input pattern" }, warnings);
            Assert.Equal(1, seconds);
        }

        [Fact]
        public void FiringsRoundTrip()
        {
            var network = SmallNetwork();
            string path = Path.GetTempFileName();
            FiringEvent[] expected = null;
            // saved before the cleanup, while the network holds the whole second
            network.OnOneSecondTickBeforeCleanup += (second, rate, strong, inhibitory) =>
            {
                network.SaveFiringsData(path, true);
                expected = network.GetFiringsData(true);
            };
            network.Run(1, new SingleRandomBackgroundPatternGenerator(network.TotalNeurons));

            var loaded = SmallNetwork();
            loaded.LoadFiringsData(path);

            // More than one firing must have been saved, so the test does not just compare
            // near-empty arrays.
            Assert.True(expected.Length > 1);
            Assert.Equal(expected, loaded.GetFiringsData(true));
        }

        [Fact]
        public void NetworkStateRoundTripGivesEqualFilesAndRunContinues()
        {
            var network = SmallNetwork();
            network.RandomizeWeights();
            network.Run(1, new SingleRandomBackgroundPatternGenerator(network.TotalNeurons));
            string first = Path.GetTempFileName(), second = Path.GetTempFileName();
            network.SaveNetworkState(first);

            // The state is loaded into a network built with a different last argument, and a save
            // after the load must write the same text as the first save.
            var loaded = new IzhikevichNetwork(80, 20, 20, 10, 2);
            loaded.LoadNetworkState(first);
            loaded.SaveNetworkState(second);

            Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
            Assert.Equal(network.PostSynapticConnections, loaded.PostSynapticConnections);

            int ran = 0;
            loaded.OnOneSecondTickAfterCleanup += s => ran++;
            // The loaded network must run on with no further set-up.
            loaded.Run(1, new SingleRandomBackgroundPatternGenerator(loaded.TotalNeurons));
            Assert.Equal(1, ran);
        }

        [Fact]
        public void PostAndSynapticDataRoundTripAndShortFileThrows()
        {
            var network = SmallNetwork();
            network.RandomizeWeights();
            string post = Path.GetTempFileName(), weights = Path.GetTempFileName();
            network.SavePostData(post);
            network.SaveSynapticData(weights);

            var loaded = new IzhikevichNetwork(80, 20, 20, 10, 2);
            loaded.LoadPostData(post);
            loaded.LoadSynapticData(weights);

            Assert.Equal(network.PostSynapticConnections, loaded.PostSynapticConnections);
            for (int i = 0; i < 100; i++)
            {
                for (int j = 0; j < 20; j++)
                {
                    // Weights are compared only to 3 decimal places.
                    Assert.Equal(network.SynapticWeights[i, j], loaded.SynapticWeights[i, j], 3);
                }
            }

            // A post file cut to its first 50 lines, and a weights file of only two values, must
            // both be rejected with ArgumentException.
            File.WriteAllLines(post, File.ReadAllLines(post).Take(50));
            Assert.Throws<ArgumentException>(() => loaded.LoadPostData(post));
            File.WriteAllText(weights, "1.0 2.0");
            Assert.Throws<ArgumentException>(() => loaded.LoadSynapticData(weights));
        }

        [Fact]
        public void WeightsAreRandomizedShuffledAndTraced()
        {
            var network = SmallNetwork();
            network.RandomizeWeights();
            // s is not fetched again after RandomizeWeights(2), so the test relies on
            // SynapticWeights giving the array the network writes into.
            var s = network.SynapticWeights;
            for (int j = 0; j < 20; j++)
            {
                // Row 0 belongs to an excitatory neuron, with weights in [0, 10]; row 90 belongs
                // to an inhibitory neuron, with weights in [-10, 0].
                Assert.InRange(s[0, j], 0.0, 10.0);
                Assert.InRange(s[90, j], -10.0, 0.0);
            }

            network.RandomizeWeights(2);
            for (int j = 0; j < 20; j++)
            {
                // With argument 2 the ranges narrow to [4, 8] and [-7, -3].
                Assert.InRange(s[0, j], 4.0, 8.0);
                Assert.InRange(s[90, j], -7.0, -3.0);
            }

            Func<List<double>> excitatoryWeights = () =>
            {
                var list = new List<double>();
                for (int i = 0; i < 80; i++)
                    for (int j = 0; j < 20; j++)
                        if (network.PostSynapticConnections[i, j] < 80) list.Add(s[i, j]);
                return list;
            };
            var before = excitatoryWeights();
            network.Shuffle();
            var after = excitatoryWeights();
            Assert.NotEqual(before, after);
            Assert.Equal(before.OrderBy(w => w), after.OrderBy(w => w));

            network.Run(1, null, new Stimulus(1, "990,3"));
            double[] ltp = network.GetLTPAmplitudes(3);
            // Neuron 3 is stimulated at 990 ms. Its amplitudes then number 10 + 1001 and must
            // include 0.1.
            Assert.Equal(10 + 1001, ltp.Length);
            Assert.Contains(0.1, ltp);
        }

        // all excitatory weights 5, except the inputs to neuron 0 from the given sources: 10
        static IzhikevichNetwork NetworkWithStrongInputsToNeuron0(int strongInputs)
        {
            var network = SmallNetwork();
            var post = network.PostSynapticConnections;
            var s = network.SynapticWeights;
            // Inhibitory rows 80 to 99 keep their weights. The strong inputs are the first
            // synapses onto neuron 0 met when scanning by source, then by slot, and fewer are set
            // if neuron 0 has fewer excitatory inputs.
            for (int i = 0; i < 80; i++)
            {
                for (int j = 0; j < 20; j++)
                {
                    s[i, j] = 5;
                    if (post[i, j] == 0 && strongInputs > 0)
                    {
                        s[i, j] = 10;
                        strongInputs--;
                    }
                }
            }
            return network;
        }

        [Fact]
        public void OriginalVersionReportsGroupsLinkingAnchorsToNeuron()
        {
            var network = NetworkWithStrongInputsToNeuron0(4);
            var groups = new List<Tuple<int, int, int, PNGData>>();
            network.OnFoundPNG += (tag, group, tryNumber, time, count, neuron, png) =>
            {
                // Each report carries the tag given to the search and the neuron searched from.
                Assert.Equal("t", tag);
                Assert.Equal(0, neuron);
                groups.Add(Tuple.Create(group, tryNumber, count, png));
            };

            // Four strong inputs give C(4,3) = 4 groups, one for each three of them whose spikes
            // meet at neuron 0.
            Assert.Equal(4, network.FindPolychronousGroupsOriginalVersion("t", 0));

            Assert.Equal(new[] { 0, 1, 2, 3 }, groups.Select(g => g.Item1));
            foreach (var group in groups)
            {
                // Each group has the three anchor firings plus neuron 0's firing as its fourth
                // event, and three links into neuron 0, all in layer 2, one from each anchor.
                FiringEvent[] events = group.Item4.GetPNGEvents(group.Item3);
                GroupLink[] links = group.Item4.GetPNGLinks();
                Assert.Equal(4, events.Length);
                Assert.Equal(0, events[3].NeuronIndex);
                Assert.Equal(3, links.Length);
                Assert.All(links, l => Assert.Equal(0, l.PostsynapticIndex));
                Assert.All(links, l => Assert.Equal(2, l.Layer));
                Assert.Equal(events.Take(3).Select(e => e.NeuronIndex).OrderBy(n => n), links.Select(l => l.PresynapticIndex).OrderBy(n => n));
                // the three spikes reach neuron 0 in the same ms
                Assert.Single(links.Select(l => events.First(e => e.NeuronIndex == l.PresynapticIndex).Time + l.Delay).Distinct());
            }
        }

        [Fact]
        public void NeuronWithFewerThanThreeStrongInputsReportsNone()
        {
            var network = NetworkWithStrongInputsToNeuron0(2);
            network.OnFoundPNG += (tag, group, tryNumber, time, count, neuron, png) => Assert.Fail("no group expected");

            // Two strong inputs cannot make a triplet, so no group is found and the handler must
            // never run; this overload passes the firing limit explicitly.
            Assert.Equal(0, network.FindPolychronousGroupsOriginalVersion("t", IzhikevichSettings.MaxGroupFirings, 0));
        }

        [Fact]
        public void TripletSearchFiresTheTripletAndReportsItsGroup()
        {
            var network = NetworkWithStrongInputsToNeuron0(3);
            FiringEvent[] anchors = null;
            network.OnFoundPNG += (tag, group, tryNumber, time, count, neuron, png) => anchors = png.GetPNGEvents(3);
            // Three strong inputs give exactly one group, whose first three events are taken as
            // the anchors.
            Assert.Equal(1, network.FindPolychronousGroupsOriginalVersion("t", 0));

            // the same three firings, shifted by 100 ms, as a stimulus with one more event
            var events = anchors.Select(e => new FiringEvent { Time = e.Time + 100, NeuronIndex = e.NeuronIndex }).ToList();
            events.Add(new FiringEvent { Time = 150, NeuronIndex = 50 });
            // Four events give C(4,3) = 4 triplets.
            List<Triplet> triplets = NetworkBase.CreateTripletListFromInputPattern(new Stimulus(1, events));
            Assert.Equal(4, triplets.Count);

            var reported = new List<Tuple<int, FiringEvent[]>>();
            network.OnFoundPNG += (tag, group, tryNumber, time, count, neuron, png) => reported.Add(Tuple.Create(neuron, png.GetPNGEvents(count)));

            // The search from the first triplet must find one group, and its fourth reported event
            // must be a firing of neuron 0.
            Assert.Equal(1, network.FindPolychronousGroupsFromTriplet("x", triplets[0]));
            Assert.Equal(anchors[2].NeuronIndex, reported[0].Item1);
            Assert.Equal(anchors.Select(e => e.Time).Concat(new[] { reported[0].Item2[3].Time }), reported[0].Item2.Select(e => e.Time));
            Assert.Equal(0, reported[0].Item2[3].NeuronIndex);

            // every triplet holds at least two of the anchors, whose spikes still meet at neuron 0
            Assert.Equal(4, network.FindPolychronousGroupsFromTripletList("x", triplets));
        }

        [Fact]
        public void CreateDelayMatrixSpreadsExcitatoryDelaysAndGivesInhibitoryOne()
        {
            // With 100 per row and 20 as the second argument, row 0 holds each delay from 1 to 20
            // five times in order (j / 5 + 1). Row 2, after the two rows the third argument asks
            // for, holds only 1.
            int[][] delays = NetworkBase.CreateDelayMatrix(100, 20, 2, 1);
            Assert.Equal(Enumerable.Range(0, 100).Select(j => j / 5 + 1), delays[0]);
            Assert.All(delays[2], d => Assert.Equal(1, d));

            int[][] uneven = NetworkBase.CreateDelayMatrix(50, 20, 1, 0);
            // 50 does not divide evenly by 20: 50 / 20 = 2 entries per delay fill the first 40
            // slots (j / 2 + 1), and the last 10 stay 0.
            Assert.Equal(Enumerable.Range(0, 40).Select(j => j / 2 + 1).Concat(Enumerable.Repeat(0, 10)), uneven[0]);
            // a network built from these delays, the longest D ms, runs
            new IzhikevichNetwork(80, 20, 15, 10, 1).Run(1, null);
        }
    }
}
