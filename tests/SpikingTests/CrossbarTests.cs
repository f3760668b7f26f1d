/*
 * Tests of CrossbarNetwork: how connection lists are added and replaced, how runs report seconds,
 * how STDP and metaplasticity change weights, derivatives and amplitude scales, how firings are
 * labelled, which connections and stimuli are rejected, and how network state, connectivity and
 * firings files save and load, including an older state format. Most tests build a network, add
 * connections, run it for whole seconds with or without a background generator or stimulus, and
 * then read Connections, firings or per-neuron arrays. Describe turns connections into text so
 * that two networks can be compared, and RunConnectedNetwork gives a network that has already run,
 * to save from or copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SpikingNeuronLib;
using Xunit;

namespace SpikingTests
{
    public class CrossbarTests
    {
        /// <summary>
        /// Weights are rounded to three decimals, so two connection lists give the same text when
        /// pre, post, delay and weight to 3 places agree, in the same order.
        /// </summary>
        static string Describe(IEnumerable<Connection> connections)
        {
            return string.Join(";", connections.Select(c => string.Format("{0} {1} {2} {3:F3}", c.PreNeuron, c.PostNeuron, c.Delay, c.Weight)));
        }

        // a network of 100 neurons with 10 random connections each, run for 1 s
        static CrossbarNetwork RunConnectedNetwork()
        {
            var network = new CrossbarNetwork(80, 20, 10, 1);
            network.AddFixedConnectionList(10);
            // The background generator is given the neuron count, 100, as the other tests give it
            // TotalNeurons.
            network.Run(1, new SingleRandomBackgroundPatternGenerator(100));
            return network;
        }

        [Fact]
        public void RunBeforeAnyConnectionThrowsUninitialized()
        {
            var network = new CrossbarNetwork(8, 2, 5, 1);
            // With no connection list added, Run throws even with a null background.
            Assert.Throws<UninitializedException>(() => network.Run(1, null));
        }

        [Fact]
        public void ConnectionsAreAddedThenRun()
        {
            var network = new CrossbarNetwork(80, 20, 10, 1);
            int seconds = 0;
            network.OnOneSecondTickAfterCleanup += s => seconds++;

            network.AddFixedConnectionList(10);
            // 1000 is 100 neurons times 10 connections each, and 800 is the share from the 80
            // neurons named first, which this assert shows to be the excitatory ones.
            Assert.Equal(1000, network.TotalConnections);
            Assert.Equal(800, network.ExcitatoryConnections);
            network.Run(1, new SingleRandomBackgroundPatternGenerator(100));

            // AddConnections replaces the fixed list rather than adding to it, so the count drops
            // from 1000 to 2.
            network.AddConnections(new List<Connection> { new Connection(0, 1, 2, 6.0), new Connection(90, 0, 1, -5.0) });
            Assert.Equal(2, network.TotalConnections);
            network.Run(1, null);

            // AddConnection likewise leaves only the one connection, and Describe shows its weight
            // as 6.010 after the one-second run that follows.
            network.AddConnection(new Connection(1, 2, 3, true));
            Assert.Equal(1, network.TotalConnections);
            network.Run(1, null);
            Assert.Equal("1 2 3 6.010", Describe(network.Connections));
            // The after-cleanup event fires once for each of the three one-second runs.
            Assert.Equal(3, seconds);
        }

        [Fact]
        public void StdpPotentiatesCausalAndDepressesAnticausalSynapses()
        {
            Func<bool, List<Connection>> run = disabled =>
            {
                // Two excitatory neurons and one inhibitory neuron, with a connection each way
                // between neurons 0 and 1, delay 1 and weight 5.
                var network = new CrossbarNetwork(2, 1, 5, 1);
                network.PlasticityDisabled = disabled;
                network.AddConnections(new List<Connection> { new Connection(0, 1, 1, 5.0), new Connection(1, 0, 1, 5.0) });
                // The stimulus fires neuron 0 at 100 ms and neuron 1 at 110 ms, so 0→1 is causal
                // (pre before post) and 1→0 anticausal.
                network.Run(1, null, new Stimulus(1, "100,0|110,1"));
                return network.Connections;
            };

            var plastic = run(false);
            Assert.True(plastic[0].Weight > 5.02);
            Assert.True(plastic[1].Weight < 5.0);
            // With plasticity disabled, both weights must stay at exactly 5.
            Assert.Equal(new[] { 5.0, 5.0 }, run(true).Select(c => c.Weight));

            // neuron 1 fires late in the first second and neuron 0's spike reaches it early in the next
            var acrossSeconds = new CrossbarNetwork(2, 1, 5, 1);
            // Plasticity is off here, yet the derivative must still go negative, so derivatives
            // are updated even while weights stay fixed.
            acrossSeconds.PlasticityDisabled = true;
            acrossSeconds.AddConnections(new List<Connection> { new Connection(0, 1, 1, 5.0) });
            acrossSeconds.Run(2, null, new Stimulus(1, "2,0|995,1"));
            Assert.True(acrossSeconds.Connections[0].Derivative < -0.05);
        }

        [Fact]
        public void MetaplasticityUpdatesAmplitudeScales()
        {
            var network = new CrossbarNetwork(80, 20, 10, 1);
            network.AddFixedConnectionList(10);
            network.MetaplasticityEnabled = true;
            network.Run(1, new SingleRandomBackgroundPatternGenerator(100));

            double[] derivative = network.MetaplasticityNeuronDerivative;
            double[] potentiation = network.MetaplasticityPotentiationAmplitudeScales;
            double[] depression = network.MetaplasticityDepressionAmplitudeScales;
            // At least one derivative must be nonzero, so the loop below cannot pass on all-zero
            // arrays.
            Assert.Contains(derivative, d => d != 0);
            // For each of the 80 excitatory neurons the potentiation scale is 1 - derivative and
            // the two scales sum to 2, so depression is 1 + derivative: a derivative of 0.1 gives
            // 0.9 and 1.1.
            for (int i = 0; i < 80; i++)
            {
                Assert.Equal(1 - derivative[i], potentiation[i], 10);
                Assert.Equal(2.0, potentiation[i] + depression[i], 10);
            }

            // a run that starts at second 3 depresses with the same scales as one from second 0
            Func<int, double> derivativeFrom = start =>
            {
                var pair = new CrossbarNetwork(2, 1, 5, 1);
                pair.MetaplasticityEnabled = true;
                pair.AddConnections(new List<Connection> { new Connection(0, 1, 1, 5.0) });
                // This overload runs from second start up to start + 2; neuron 1 fires before
                // neuron 0, so the single 0→1 synapse is depressed.
                pair.Run(start, start + 2, null, new Stimulus(1, "100,1|110,0"));
                return pair.Connections[0].Derivative;
            };
            Assert.Equal(derivativeFrom(0), derivativeFrom(3));
        }

        [Fact]
        public void LabelledEventsAreForegroundBackgroundAndInternal()
        {
            var network = new CrossbarNetwork();
            network.AddFixedConnectionList(100);
            network.LabelEvents = true;
            var firings = new List<FiringEvent>();
            // Firings are read before each second's cleanup, while that second's events are still
            // held.
            network.OnOneSecondTickBeforeCleanup += (second, rate, strong, inhibitory) => firings.AddRange(network.GetFiringsData(false));

            // the first second has no background, so that nothing delays the stimulated spike
            network.Run(1, null, new Stimulus(1, "500,5"));
            network.Run(1, new SingleRandomBackgroundPatternGenerator(1000));

            // Stimulated neuron 5 must fire within 8 ms of 500 ms and carry the Foreground label,
            // and spikes labelled Background and Internal must also appear.
            Assert.Contains(firings, e => e.NeuronIndex == 5 && e.Time >= 500 && e.Time < 508 && e.Label == EventLabel.Foreground);
            Assert.Contains(firings, e => e.Label == EventLabel.Background);
            Assert.Contains(firings, e => e.Label == EventLabel.Internal);
        }

        [Fact]
        public void BadConnectionsAndStimulusOutOfRangeThrow()
        {
            var network = new CrossbarNetwork(8, 2, 5, 1);
            // The network has 10 neurons and delays up to 5. Neuron 10 is out of range, weights 11
            // and -1 are rejected from excitatory neuron 0, inhibitory neuron 9 may not have a
            // positive weight, and delays 0 and 6 are rejected. Each connection is passed alone,
            // so no rejection can hide another.
            foreach (var bad in new[] { new Connection(10, 0, 1, 1.0), new Connection(0, 1, 1, 11.0), new Connection(0, 1, 1, -1.0), new Connection(9, 1, 1, 1.0), new Connection(0, 1, 0, 1.0), new Connection(0, 1, 6, 1.0) })
            {
                Assert.Throws<ArgumentException>(() => network.AddConnections(new List<Connection> { bad }));
            }

            network.AddFixedConnectionList(3);
            // A stimulus that names neuron 10 of 10 is rejected when the run starts.
            Assert.Throws<ArgumentException>(() => network.Run(1, null, new Stimulus(1, "10,10")));
            // After that failed run, a plain Run is expected to throw UninitializedException even
            // though a connection list was added.
            Assert.Throws<UninitializedException>(() => network.Run(1, null));
        }

        [Fact]
        public void NetworkStateRoundTripsInBothFormats()
        {
            var network = RunConnectedNetwork();
            string path = Path.GetTempFileName();
            network.SaveNetworkState(path);

            // The state is loaded into a network built with a different last argument, so whatever
            // agrees must come from the file.
            var loaded = new CrossbarNetwork(80, 20, 10, 2);
            loaded.LoadNetworkState(path);
            Assert.Equal(Describe(network.Connections), Describe(loaded.Connections));
            for (int i = 0; i < 100; i++)
            {
                Assert.Equal(network.MembranePotentials[i], loaded.MembranePotentials[i], 3);
            }
            Assert.Equal(network.GetFiringsData(true), loaded.GetFiringsData(true));

            // the older format: no version, a depression trace and maxDelay + 1 values per neuron,
            // and firings labelled by a bool
            var old = new List<string> { "2", "0 1 2 6.000 0.50000", "2 0 1 -5.000 0.25000" };
            // One line for each of the 3 neurons: line i starts with -60 - i, which the loaded
            // potentials must give back, and its six zeros are the maxDelay + 1 values for a
            // maximum delay of 5.
            for (int i = 0; i < 3; i++)
            {
                old.Add(string.Format("-6{0}.000 -13.000 0.1 0 0 0 0 0 0", i));
            }
            old.Add(" 2-5 0 False -2 2 True");
            File.WriteAllLines(path, old);

            var older = new CrossbarNetwork(2, 1, 5, 1);
            older.LoadNetworkState(path);
            Assert.Equal(new[] { -60.0, -61.0, -62.0 }, older.MembranePotentials);
            // The first connection's fifth value, 0.5, comes back as its derivative; the second
            // connection, from inhibitory neuron 2, loads with 0 although its line holds 0.25.
            Assert.Equal(new[] { 0.5, 0.0 }, older.Connections.Select(c => c.Derivative));
            // In the firings line, False loads as Unspecified and True as Foreground.
            Assert.Equal(new[] { EventLabel.Unspecified, EventLabel.Foreground }, older.GetFiringsData(true).Select(e => e.Label).ToArray());
            // The network loaded from the old format must run at once, with no further connection
            // list.
            older.Run(1, null);
        }

        [Fact]
        public void ConnectivityRoundTripAndCopies()
        {
            var network = RunConnectedNetwork();
            string path = Path.GetTempFileName();
            network.SaveConnectivity(path);

            var loaded = new CrossbarNetwork(80, 20, 10, 2);
            loaded.LoadConnectivity(path);
            // Connectivity files keep only pre, post and delay: on load, weights are reset to 6
            // for excitatory sources (index below 80) and -5 for inhibitory ones, whatever they
            // were after the run.
            Assert.Equal(
                network.Connections.Select(c => Tuple.Create(c.PreNeuron, c.PostNeuron, c.Delay, c.PreNeuron < 80 ? 6.0 : -5.0)),
                loaded.Connections.Select(c => Tuple.Create(c.PreNeuron, c.PostNeuron, c.Delay, c.Weight)));

            // Clone and CopyTo (into a network built with another last argument) must both
            // reproduce the connections, and CopyTo must reproduce the firings too.
            var clone = network.Clone();
            var target = new CrossbarNetwork(80, 20, 10, 3);
            network.CopyTo(target);
            Assert.Equal(Describe(network.Connections), Describe(clone.Connections));
            Assert.Equal(Describe(network.Connections), Describe(target.Connections));
            Assert.Equal(network.GetFiringsData(true), target.GetFiringsData(true));
        }

        [Fact]
        public void FiringsFilePastTheInitialStackLoadsWhole()
        {
            string path = Path.GetTempFileName();
            // 20000 lines "t n" with t = n = i % 1000, so neuron 0 appears for i = 0, 1000, …,
            // 19000, which is 20 times, leaving 19980 other events.
            File.WriteAllLines(path, Enumerable.Range(0, 20000).Select(i => string.Format("{0} {1}", i % 1000, i % 1000)));
            var network = new CrossbarNetwork(800, 200, 20, 1);

            network.LoadFiringsData(path);
            FiringEvent[] firings = network.GetFiringsData(true);

            Assert.Equal(20000, firings.Length);
            Assert.Equal(19980, firings.Count(e => e.NeuronIndex != 0));

            string saved = Path.GetTempFileName();
            network.SaveFiringsData(saved, true);
            // Saved lines may be spaced differently, and collapsing runs of spaces must give back
            // the original lines in order.
            Assert.Equal(File.ReadAllLines(path).Select(l => l.Trim()), File.ReadAllLines(saved).Select(l => string.Join(" ", l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))));
        }
    }
}
