using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SpikingNeuronLib
{
    public class CrossbarNetwork : NetworkBase, IDisposable
    {
        protected int _numConnections;
        protected int _numExcitatoryConnections;
        protected int _numInhibitoryConnections;

        protected double _maxSynapticWeightHardLimit;

        protected double _potentiationAmplitudeBaseline;
        protected double _depressionAmplitudeBaseline;

        protected bool _plasticityDisabled;

        protected long _timestamp;
        /// <summary>
        /// Per neuron, the run timestamp of the last firing, or -1 if there is none.
        /// </summary>
        protected long[] _lastSpikeTime;

        #region Metaplasticity
        // mV
        protected double _maxSynapticWeightSoftLimit;
        protected double _minSynapticWeightSoftLimit;

        protected double _inertia;

        protected double _upperWeightLimitResistance;
        protected double _lowerWeightLimitResistance;
        protected double _upperWeightLimitPrecision;
        protected double _lowerWeightLimitPrecision;

        protected bool _metaplasticityEnabled;

        protected double[] _potentiationAmplitudeScale;
        protected double[] _depressionAmplitudeScale;
        protected double[] _depressionAmplitudeScalePrevious;

        protected double[] _wsd;
        protected double[] _neuronDerivative;
        #endregion

        /// <summary>
        /// Indexed by interval in ms, 0..999.
        /// </summary>
        protected double[] _LTPLookup;
        protected double[] _LTDLookup;

        protected int[] _connectionsPerNeuron;

        protected double _foregroundStimulationLevel;
        protected double _backgroundStimulationLevel;

        protected bool _labelEvents;

        protected List<Connection> _singles;

        /// <summary>
        /// Index 0 is unused. Entries 1.._numConnections hold the connections.
        /// </summary>
        protected Connection[] _connections;
        /// <summary>
        /// [pre, post] gives the index into _connections. 0 means no connection.
        /// </summary>
        protected int[,] _crossbar;
        /// <summary>
        /// [pre, Delay - 1] gives the indices into _connections.
        /// </summary>
        protected int[,][] _connectionsWithDelay;

        /// <summary>
        /// Time is the ms within the current second. Negative times are firings carried over from
        /// the previous second, and index 0 holds the entry that ends the backward scans.
        /// </summary>
        protected FiringEvent[] _firings;
        /// <summary>
        /// Indexed by ms of the second. Each entry lists the neurons hit in that ms, or is null.
        /// </summary>
        protected int[][] _stimulusFiringData, _backgroundFiringData;

        protected void Init(int numExcitatoryNeurons, int numInhibitoryNeurons, int maxDelay, uint seed)
        {
            this._initialized = false;
            // This seed affects only the initial v and u. Connectivity uses its own clock-seeded
            // generator.
            var rng = new Random((int)seed);

            this._numExcitatoryNeurons = numExcitatoryNeurons;
            this._numInhibitoryNeurons = numInhibitoryNeurons;
            this._totalNeurons = numExcitatoryNeurons + numInhibitoryNeurons;
            this._maxDelay = maxDelay;
            // Initial capacity of the firing stack. It grows by 10000 whenever it is full.
            this._N_firings_max = 15000;
            this._minSynapticWeightSoftLimit = 0;
            this._maxSynapticWeightSoftLimit = Synapse.MaximumSynapticWeightUpperBound;
            this._maxSynapticWeightHardLimit = Synapse.MaximumSynapticWeightUpperBound;
            this._potentiationAmplitudeBaseline = 0.1;
            this._depressionAmplitudeBaseline = 0.12;
            this._foregroundStimulationLevel = 40;
            this._backgroundStimulationLevel = 20;

            var numNeurons = this._totalNeurons;

            this._potentiationAmplitudeScale = new double[numNeurons];
            this._depressionAmplitudeScale = new double[numNeurons];
            this._depressionAmplitudeScalePrevious = new double[numNeurons];

            this._inertia = 1;
            this._upperWeightLimitResistance = 20;
            this._lowerWeightLimitResistance = 20;
            this._upperWeightLimitPrecision = 2;
            this._lowerWeightLimitPrecision = 2;

            this._lastSpikeTime = new long[numNeurons];
            for (var index = 0; index < this._totalNeurons; index++)
            {
                // -1 marks a neuron that has not fired, and the plasticity code skips such
                // neurons.
                this._lastSpikeTime[index] = -1;
                // Without metaplasticity the scale of an earlier second is 1 as well.
                this._depressionAmplitudeScalePrevious[index] = 1;
            }

            numNeurons = this._totalNeurons;
            this._wsd = new double[numNeurons];
            this._neuronDerivative = new double[numNeurons];

            this._connectionsPerNeuron = new int[numNeurons];

            this._LTPLookup = new double[1000];
            this._LTDLookup = new double[1000];
            this._LTPLookup[0] = this._potentiationAmplitudeBaseline;
            this._LTDLookup[0] = this._depressionAmplitudeBaseline;
            // The tables hold baseline × 0.95^n for n = 0..999 ms, so the LTP amplitude at 20 ms
            // is about 0.1 × 0.358 ≈ 0.0358. They are built only here, so later changes to the
            // baseline properties do not change the amplitudes a run uses.
            for (var index = 1; index < 1000; index++)
            {
                this._LTPLookup[index] = this._LTPLookup[index - 1] * 0.95;
                this._LTDLookup[index] = this._LTDLookup[index - 1] * 0.95;
            }

            // Excitatory neurons are regular spiking, inhibitory neurons are fast spiking.
            this._a = new double[this._totalNeurons];
            for (var index = 0; index < this._numExcitatoryNeurons; index++)
            {
                this._a[index] = 0.02;
            }
            for (var index = this._numExcitatoryNeurons; index < this._totalNeurons; index++)
            {
                this._a[index] = 0.1;
            }

            this._d = new double[this._totalNeurons];
            for (var index = 0; index < this._numExcitatoryNeurons; index++)
            {
                this._d[index] = 8;
            }
            for (var index = this._numExcitatoryNeurons; index < this._totalNeurons; index++)
            {
                this._d[index] = 2;
            }

            this._v = new double[this._totalNeurons];
            for (var index = 0; index < this._totalNeurons; index++)
            {
                // Initial membrane potentials lie in [-65, -55) mV.
                this._v[index] = rng.NextDouble() * 10 - 65;
            }

            this._u = new double[this._totalNeurons];
            for (var index = 0; index < this._totalNeurons; index++)
            {
                // u starts at 0.2 × v, the same factor the u update in RunNetwork uses.
                this._u[index] = this._v[index] * 0.2;
            }

            this._firings = new FiringEvent[this._N_firings_max];
            // This firing's Time of -_maxDelay is old enough to end both backward scans over
            // _firings, the spike delivery and the end-of-second carry-over. The per-second firing
            // counts start at index 1 to skip it.
            this._firings[0] = new FiringEvent { Time = -this._maxDelay, NeuronIndex = 0, Label = EventLabel.Unspecified };
            this._N_firings = 1;
        }

        protected void PrepareConnections(List<Connection> connections)
        {
            // A connection list that fails validation leaves the network uninitialized.
            this._initialized = false;
            var delayLists = new List<int>[this._totalNeurons, this._maxDelay];
            for (var neuron = 0; neuron < this._totalNeurons; neuron++)
            {
                for (var delay = 0; delay < this._maxDelay; delay++)
                {
                    delayLists[neuron, delay] = new List<int>(5);
                }
            }

            this._connections = new Connection[connections.Count + 1];
            this._crossbar = new int[this._totalNeurons, this._totalNeurons];
            this._numConnections = 0;
            this._numExcitatoryConnections = 0;
            this._numInhibitoryConnections = 0;
            Array.Clear(this._connectionsPerNeuron, 0, this._connectionsPerNeuron.Length);

            // Index 0 is reserved so that a zero crossbar entry means "no connection".
            for (var index = 1; index < this._connections.Length; index++)
            {
                var connection = connections[index - 1];
                this._connections[index] = connection;

                if (connection.PreNeuron < this._numExcitatoryNeurons)
                {
                    this._numExcitatoryConnections++;
                }
                else
                {
                    this._numInhibitoryConnections++;
                }

                // Weights are checked against the soft maximum (MetaplasticityMaxSynapticWeight),
                // not the hard limit. The delay must lie in 1.._maxDelay because it indexes the
                // delay table as Delay - 1. A zero weight passes the sign checks for both neuron
                // types.
                if (connection.PreNeuron < 0 || connection.PreNeuron >= this._totalNeurons ||
                    connection.PostNeuron < 0 || connection.PostNeuron >= this._totalNeurons ||
                    connection.Weight < -this._maxSynapticWeightSoftLimit || connection.Weight > this._maxSynapticWeightSoftLimit ||
                    connection.Delay < 1 || connection.Delay > this._maxDelay)
                {
                    throw new ArgumentException(string.Format("Connection parameters out of range: {0}", connection.ToString()));
                }

                if (connection.PreNeuron < this._numExcitatoryNeurons && connection.Weight < 0)
                {
                    throw new ArgumentException(string.Format("Excitatory neurons must have positive weight: {0}", connection.ToString()));
                }

                if (connection.PreNeuron >= this._numExcitatoryNeurons && connection.Weight > 0)
                {
                    throw new ArgumentException(string.Format("Inhibitory neurons must have negative weight: {0}", connection.ToString()));
                }

                // Groups each presynaptic neuron's connections by Delay - 1 so spike delivery
                // needs no search.
                delayLists[connection.PreNeuron, connection.Delay - 1].Add(index);
                // For a repeated pre/post pair, the crossbar keeps the index of the last one.
                this._crossbar[connection.PreNeuron, connection.PostNeuron] = index;
            }

            this._numConnections = connections.Count;

            this._connectionsWithDelay = new int[this._totalNeurons, this._maxDelay][];
            for (var neuron = 0; neuron < this._totalNeurons; neuron++)
            {
                for (var delay = 0; delay < this._maxDelay; delay++)
                {
                    this._connectionsWithDelay[neuron, delay] = delayLists[neuron, delay].ToArray();
                }
            }

            for (var index = 1; index < this._connections.Length; index++)
            {
                // Counts every incoming connection, excitatory or inhibitory.
                this._connectionsPerNeuron[this._connections[index].PostNeuron]++;
            }

            this._initialized = true;
        }

        /// <summary>
        /// Copies only the first _N_firings entries, so newSize must be at least _N_firings.
        /// </summary>
        protected void ResizeFiringStack(int newSize)
        {
            var resized = new FiringEvent[newSize];
            for (var index = 0; index < this._N_firings; index++)
            {
                resized[index] = this._firings[index];
            }
            this._firings = resized;
            this._N_firings_max = resized.Length;
        }

        /// <summary>
        /// Returns the first index, among the first 1000, whose table value is at or below value,
        /// or -1 if there is none. On the decreasing LTD table this inverts the decay. With
        /// baseline 0.12, a value of 0.1 returns 4, because 0.12 × 0.95³ ≈ 0.103 is still above it
        /// and 0.12 × 0.95⁴ ≈ 0.098 is not. Any value at or above the baseline returns 0.
        /// </summary>
        protected int FindIndex(double[] data, double value)
        {
            var result = -1;
            for (var index = 0; index < data.Length && index < 1000; index++)
            {
                if (value >= data[index])
                {
                    result = index;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds Derivative times the milliseconds since LastDelta to Integral. LastDelta holds a
        /// millisecond within the second, so a t not later than it is taken to start a new second
        /// and t itself is used as the elapsed time. t is stored as a short, and callers pass
        /// 0..999.
        /// </summary>
        protected void UpdateSynapticIntegral(int offset, int t)
        {
            var connection = this._connections[offset];
            int interval;
            if (t > connection.LastDelta)
            {
                interval = t - connection.LastDelta;
            }
            else
            {
                interval = t;
            }
            connection.Integral += connection.Derivative * interval;
            connection.LastDelta = (short)t;
        }

        protected List<Connection> CreateFixedConnectionList(int numExcitatory, int numInhibitory, int synapsesPerNeuron, int maxDelay, double defaultExcitatoryWeight, double defaultInhibitoryWeight)
        {
            // Delays are spread evenly. With 100 synapses and _maxDelay 20, five excitatory
            // connections get each delay from 1 to 20. With fewer synapses than delays, each
            // connection gets its own delay and the higher delays go unused.
            var synapsesPerDelay = synapsesPerNeuron / maxDelay;
            if (synapsesPerDelay == 0)
            {
                synapsesPerDelay = 1;
            }

            var totalNeurons = numExcitatory + numInhibitory;
            var result = new List<Connection>(totalNeurons * synapsesPerNeuron);
            // Seeded from the clock, not from the constructor's seed, so two calls give different
            // connectivity.
            var rng = new Random((int)DateTime.Now.ToFileTimeUtc());
            var targets = new int[synapsesPerNeuron];

            for (var pre = 0; pre < totalNeurons; pre++)
            {
                var delay = 0;
                var count = 0;
                // synapsesPerNeuron must not exceed the distinct allowed targets: total neurons
                // minus one for an excitatory neuron, the excitatory count for an inhibitory one.
                // Otherwise no new target can be found and this loop does not end.
                while (count < synapsesPerNeuron)
                {
                    // Excitatory neurons connect to any neuron, inhibitory neurons only to excitatory ones.
                    int post;
                    if (pre < numExcitatory)
                    {
                        post = rng.Next(totalNeurons);
                    }
                    else
                    {
                        post = rng.Next(numExcitatory);
                    }

                    if (post == pre)
                    {
                        continue;
                    }

                    var duplicate = false;
                    for (var index = 0; index < count; index++)
                    {
                        if (targets[index] == post)
                        {
                            duplicate = true;
                            break;
                        }
                    }
                    if (duplicate)
                    {
                        continue;
                    }

                    double weight;
                    if (pre < numExcitatory)
                    {
                        weight = defaultExcitatoryWeight;
                        // The delay steps up once every synapsesPerDelay connections and wraps
                        // from _maxDelay + 1 back to 1.
                        if (count % synapsesPerDelay == 0)
                        {
                            delay++;
                            if (delay % maxDelay == 1)
                            {
                                delay = 1;
                            }
                        }
                    }
                    else
                    {
                        weight = defaultInhibitoryWeight;
                        // All inhibitory connections get delay 1.
                        delay = 1;
                    }

                    targets[count] = post;
                    result.Add(new Connection(pre, post, delay, weight));
                    count++;
                }
            }

            return result;
        }

        protected override int RunImpl(int startSeconds, int endSeconds, PatternGenerator backgroundPattern, IStimulus inputPattern)
        {
            return RunNetwork(startSeconds, endSeconds, backgroundPattern, inputPattern);
        }

        protected override int RunImpl(int totalSeconds, PatternGenerator backgroundPattern, IStimulus inputPattern)
        {
            return RunNetwork(0, totalSeconds, backgroundPattern, inputPattern);
        }

        protected int RunNetwork(int startSeconds, int endSeconds, PatternGenerator backgroundPattern, IStimulus inputPattern)
        {
            var result = 1;

            // Both scales start at 1 in every run. _depressionAmplitudeScalePrevious is not set
            // here and keeps the value last computed or loaded.
            for (var index = 0; index < this._totalNeurons; index++)
            {
                this._potentiationAmplitudeScale[index] = 1;
                this._depressionAmplitudeScale[index] = 1;
            }

            // Pending connections from AddConnection replace the whole connection set before the
            // run starts.
            if (this._singles != null)
            {
                PrepareConnections(this._singles);
                this._singles = null;
            }

            if (inputPattern != null)
            {
                foreach (var neuronIndex in inputPattern.PatternNeurons)
                {
                    if (neuronIndex >= this._totalNeurons)
                    {
                        // Clearing the flag makes later runs return 1 without simulating until
                        // connections are prepared again.
                        this._initialized = false;
                        throw new ArgumentException("The stimulus references neuron indices outside of the range for this network", "inputPattern");
                    }
                }
            }

            // Without prepared connections nothing is simulated and 1 is returned. 0 means every
            // second ran.
            if (this._initialized)
            {
                var input = new double[this._totalNeurons];
                this._timestamp = -1;

                for (var second = startSeconds; second < endSeconds; second++)
                {
                    // The stimulus and background data of the last second stay in these fields
                    // after the run, and GetFiringsData reads them to label events.
                    this._stimulusFiringData = null;
                    if (inputPattern != null)
                    {
                        this._stimulusFiringData = inputPattern.GetNeuronFiringData(second);
                    }

                    this._backgroundFiringData = null;
                    if (backgroundPattern != null)
                    {
                        this._backgroundFiringData = backgroundPattern.GetNeuronFiringData(second);
                    }

                    for (var msec = 0; msec < 1000; msec++)
                    {
                        // _timestamp starts at -1, so the first millisecond of a run is timestamp
                        // 0.
                        this._timestamp++;

                        for (var i = 0; i < this._totalNeurons; i++)
                        {
                            input[i] = 0;
                        }

                        // Handle the neurons that fired
                        for (var i = 0; i < this._totalNeurons; i++)
                        {
                            // A neuron crosses the threshold during the previous millisecond's
                            // integration and is reset here. Its firing is therefore recorded with
                            // the current msec.
                            if (this._v[i] >= 30)
                            {
                                this._v[i] = -65;
                                this._u[i] += this._d[i];
                                // This stores the run timestamp, not the msec within the second.
                                // It keeps counting across the seconds of a run, so the intervals
                                // computed from it can span a second boundary.
                                this._lastSpikeTime[i] = this._timestamp;

                                // Potentiate the excitatory synapses whose spikes arrived before this firing
                                for (var pre = 0; pre < this._totalNeurons; pre++)
                                {
                                    // Only the connection held in the crossbar for each pre/post
                                    // pair is potentiated. A last spike time of -1 marks a
                                    // presynaptic neuron that has not fired.
                                    if (this._crossbar[pre, i] > 0 && pre < this._numExcitatoryNeurons && this._lastSpikeTime[pre] >= 0)
                                    {
                                        var offset = this._crossbar[pre, i];
                                        // The interval runs from the arrival of the presynaptic
                                        // spike (its last spike plus the delay) to this firing. A
                                        // spike at 100 with delay 5 and a firing at 108 give
                                        // interval 3, an increase of 0.1 × 0.95³ ≈ 0.0857 times
                                        // the potentiation scale. A negative interval means the
                                        // spike has not arrived yet. Intervals of 1000 or more
                                        // fall outside the lookup tables.
                                        var interval = this._timestamp - (this._connections[offset].Delay + this._lastSpikeTime[pre]);
                                        if (interval >= 0 && interval < 1000)
                                        {
                                            UpdateSynapticIntegral(offset, msec);
                                            // Derivative accumulates the change for the second.
                                            // Weights move only in the end-of-second update.
                                            this._connections[offset].Derivative += this._LTPLookup[interval] * this._potentiationAmplitudeScale[i];
                                        }
                                    }
                                }

                                if (this._N_firings >= this._N_firings_max)
                                {
                                    ResizeFiringStack(this._N_firings_max + 10000);
                                }

                                this._firings[this._N_firings++] = new FiringEvent { Time = msec, NeuronIndex = i, Label = EventLabel.Unspecified };
                            }
                        }

                        // Deliver the spikes whose delay expires now
                        var firingIndex = this._N_firings - 1;
                        // The walk goes back from the newest firing and stops at the first one at
                        // least _maxDelay milliseconds old. Firings are appended in time order,
                        // which is why it can stop there. The entry at index 0, stamped
                        // -_maxDelay, always meets the test, so the walk never runs past the start
                        // of the array.
                        while (msec - this._firings[firingIndex].Time < this._maxDelay)
                        {
                            var firingTime = this._firings[firingIndex].Time;
                            var preNeuron = this._firings[firingIndex].NeuronIndex;
                            // The second index is msec - firingTime, which equals Delay - 1 for
                            // the connections stored there. A delay-1 connection therefore
                            // delivers in the same millisecond the firing is recorded, and a delay
                            // of _maxDelay delivers _maxDelay - 1 milliseconds later. Carried-over
                            // firings have negative times: a firing at -3 reaches index 5 at msec
                            // 2.
                            var delayedConnections = this._connectionsWithDelay[preNeuron, msec - firingTime];

                            foreach (var offset in delayedConnections)
                            {
                                var postNeuron = this._connections[offset].PostNeuron;
                                input[postNeuron] += this._connections[offset].Weight;

                                // Depress the excitatory synapses arriving after the postsynaptic firing
                                if (preNeuron < this._numExcitatoryNeurons)
                                {
                                    var lastSpike = this._lastSpikeTime[postNeuron];
                                    if (lastSpike >= 0)
                                    {
                                        // This is the time from the postsynaptic firing to this
                                        // spike's arrival. Firings are handled before delivery, so
                                        // a postsynaptic neuron that fired this millisecond gives
                                        // interval 0 and the full depression amplitude.
                                        var interval = this._timestamp - lastSpike;
                                        if (interval >= 0 && interval < 1000)
                                        {
                                            double depressionScale;
                                            // A postsynaptic spike whose timestamp falls in an
                                            // earlier second of the run than the current one uses
                                            // the depression scale that was in force before the
                                            // last per-second update. Timestamps count from 0 in
                                            // each run, so the second is taken from the run start.
                                            if (lastSpike / 1000 < second - startSeconds)
                                            {
                                                depressionScale = this._depressionAmplitudeScalePrevious[postNeuron];
                                            }
                                            else
                                            {
                                                depressionScale = this._depressionAmplitudeScale[postNeuron];
                                            }

                                            UpdateSynapticIntegral(offset, msec);
                                            this._connections[offset].Derivative -= this._LTDLookup[interval] * depressionScale;
                                        }
                                    }
                                }
                            }

                            firingIndex--;
                        }

                        if (this._stimulusFiringData != null)
                        {
                            var stimulated = this._stimulusFiringData[msec];
                            if (stimulated != null)
                            {
                                foreach (var neuron in stimulated)
                                {
                                    // u is overwritten, not adjusted, so the neuron's recovery
                                    // state before the stimulus plays no part in this millisecond.
                                    this._u[neuron] = -13;
                                    var v = this._v[neuron];
                                    var current = input[neuron];
                                    // This is the same dv/dt expression as the integration step,
                                    // evaluated with u already forced to -13. With v = -65 and no
                                    // synaptic input it gives 169 - 325 + 140 + 13 = -3.
                                    var increment = (v * 0.04 + 5) * v + 140 - this._u[neuron] + current;
                                    if (increment < this._foregroundStimulationLevel)
                                    {
                                        // The input is raised just enough that dv/dt equals the
                                        // foreground level. With an increment of -3 and level 40
                                        // the input becomes 43. A neuron whose dv/dt already
                                        // reaches the level is left as it is. Background input is
                                        // added after this, on top of the level.
                                        input[neuron] = this._foregroundStimulationLevel - increment + current;
                                    }
                                }
                            }
                        }

                        if (this._backgroundFiringData != null)
                        {
                            var stimulated = this._backgroundFiringData[msec];
                            if (stimulated != null)
                            {
                                foreach (var neuron in stimulated)
                                {
                                    input[neuron] += this._backgroundStimulationLevel;
                                }
                            }
                        }

                        // Two half-millisecond steps for numerical stability
                        for (var i = 0; i < this._totalNeurons; i++)
                        {
                            // Both half steps use the same input and u. u then advances a full
                            // millisecond from the updated v.
                            this._v[i] += 0.5 * ((0.04 * this._v[i] + 5) * this._v[i] + 140 - this._u[i] + input[i]);
                            this._v[i] += 0.5 * ((0.04 * this._v[i] + 5) * this._v[i] + 140 - this._u[i] + input[i]);
                            this._u[i] += this._a[i] * (0.2 * this._v[i] - this._u[i]);
                        }

                        raise_OnOneMillisecondTick(second, msec);
                    }

                    var excitatoryFirings = 0;
                    var inhibitoryFirings = 0;
                    // Starts at 1 to skip the entry at index 0. It counts only Time >= 0, so
                    // firings carried over from the previous second are not counted twice.
                    for (var i = 1; i < this._N_firings; i++)
                    {
                        if (this._firings[i].Time >= 0)
                        {
                            if (this._firings[i].NeuronIndex < this._numExcitatoryNeurons)
                            {
                                excitatoryFirings++;
                            }
                            else
                            {
                                inhibitoryFirings++;
                            }
                        }
                    }
                    // Rates are firings per neuron for this second. With zero inhibitory neurons
                    // the division yields NaN or infinity, not an exception.
                    var excitatoryFiringRate = (double)excitatoryFirings / this._numExcitatoryNeurons;
                    var inhibitoryFiringRate = (double)inhibitoryFirings / this._numInhibitoryNeurons;

                    var strongConnections = 0;
                    for (var i = 1; i <= this._numConnections; i++)
                    {
                        if (this._connections[i].PreNeuron < this._numExcitatoryNeurons &&
                            this._connections[i].PostNeuron < this._numExcitatoryNeurons &&
                            this._connections[i].Weight > this._maxSynapticWeightSoftLimit * 0.9)
                        {
                            strongConnections++;
                        }
                    }
                    // The percentage of all excitatory connections, including those onto
                    // inhibitory neurons, that target an excitatory neuron with a weight above 90%
                    // of the soft maximum. With no excitatory connections the double division
                    // yields NaN.
                    var strongConnectionsPercent = strongConnections * 100.0 / this._numExcitatoryConnections;

                    if (this._metaplasticityEnabled)
                    {
                        for (var i = 0; i < this._totalNeurons; i++)
                        {
                            this._wsd[i] = 0;
                        }

                        for (var i = 1; i < this._connections.Length; i++)
                        {
                            // Brings Integral up to the end of the second before it is cleared
                            // below.
                            UpdateSynapticIntegral(i, 999);
                            var connection = this._connections[i];
                            if (connection.PreNeuron < this._numExcitatoryNeurons)
                            {
                                // Maps the synaptic derivative from [-10, 10] onto [0, 10] (0
                                // gives 5) and clamps values outside that range. The upper term
                                // grows with this value and the lower term with 10 minus it.
                                var derivative = (connection.Derivative + 10) * 0.5;
                                if (derivative < 0)
                                {
                                    derivative = 0;
                                }
                                else if (derivative > 10)
                                {
                                    derivative = 10;
                                }

                                // With the defaults (minimum 0, precision 2, resistance 20), a
                                // weight at the minimum gives an upper term of exactly 20 whatever
                                // the derivative. Math.Exp returns positive infinity for large
                                // arguments instead of throwing.
                                var upper = Math.Exp((connection.Weight - this._minSynapticWeightSoftLimit) * (this._upperWeightLimitPrecision * derivative)) * this._upperWeightLimitResistance;
                                // The lower term shrinks as the weight nears the soft maximum. At
                                // that maximum it equals the lower resistance, 20 by default.
                                var sum = upper - Math.Exp((this._maxSynapticWeightSoftLimit - connection.Weight) * (this._lowerWeightLimitPrecision * (10 - derivative))) * this._lowerWeightLimitResistance;
                                // Summed per postsynaptic neuron, over excitatory connections
                                // only.
                                this._wsd[connection.PostNeuron] += sum;
                            }
                            connection.Integral = 0;
                        }

                        for (var i = 0; i < this._numExcitatoryNeurons; i++)
                        {
                            if (this._connectionsPerNeuron[i] != 0)
                            {
                                // The old scale is kept so that depression from postsynaptic
                                // spikes of an earlier second can still use it.
                                this._depressionAmplitudeScalePrevious[i] = this._depressionAmplitudeScale[i];
                                // tanh keeps the neuron derivative within [-1, 1], so the
                                // potentiation scale 1 - x and the depression scale 1 + x both
                                // stay within [0, 2] and always sum to 2. For example, x = 0.5
                                // gives 0.5 and 1.5. The divisor counts all incoming connections,
                                // inhibitory ones included, although only excitatory ones add to
                                // the sum. Neurons that are inhibitory or have no inputs keep
                                // their scales.
                                this._neuronDerivative[i] = Math.Tanh(this._wsd[i] * this._inertia / this._connectionsPerNeuron[i]);
                                this._potentiationAmplitudeScale[i] = 1 - this._neuronDerivative[i];
                                this._depressionAmplitudeScale[i] = this._neuronDerivative[i] + 1;
                            }
                        }
                    }

                    // Raised before the carry-over and the weight update, so handlers see this
                    // second's firings with non-negative times and the weights that held during
                    // the second.
                    raise_OnOneSecondTickBeforeCleanup(second, excitatoryFiringRate, strongConnectionsPercent, inhibitoryFiringRate);

                    if (backgroundPattern != null)
                    {
                        backgroundPattern.Reset();
                    }

                    // Carry over the firings whose spikes are still in transit into the next second
                    var cutoff = this._N_firings - 1;
                    // Keeps every firing with Time above 1000 - _maxDelay, because its spikes can
                    // still be delivered next second. With _maxDelay 20, firings at 981..999 are
                    // kept and renumbered -19..-1. The entry at index 0 stops this loop.
                    while (1000 - this._firings[cutoff].Time < this._maxDelay)
                    {
                        cutoff--;
                    }

                    for (var i = 1; i < this._N_firings - cutoff; i++)
                    {
                        this._firings[i].Time = this._firings[cutoff + i].Time - 1000;
                        this._firings[i].NeuronIndex = this._firings[cutoff + i].NeuronIndex;
                    }
                    // Afterwards _N_firings counts the entry at index 0 plus the kept firings.
                    // Three firings in the last _maxDelay - 1 milliseconds leave 1 + 3.
                    this._N_firings -= cutoff;

                    for (var i = 1; i <= this._numConnections; i++)
                    {
                        if (this._connections[i].PreNeuron < this._numExcitatoryNeurons)
                        {
                            // The derivative decays by 10% every second, even when plasticity is
                            // disabled.
                            this._connections[i].Derivative *= 0.9;
                            if (!this._plasticityDisabled)
                            {
                                // The decayed derivative plus 0.01 is added, and the weight is
                                // then clamped to [0, MaxSynapticWeightHardLimit]. A derivative of
                                // 0.5 and weight 3 become 0.45 and 3.46. Only excitatory
                                // connections change.
                                this._connections[i].Weight += this._connections[i].Derivative + 0.01;
                                if (this._connections[i].Weight > this._maxSynapticWeightHardLimit)
                                {
                                    this._connections[i].Weight = this._maxSynapticWeightHardLimit;
                                }
                                if (this._connections[i].Weight < 0)
                                {
                                    this._connections[i].Weight = 0;
                                }
                            }
                        }
                    }

                    raise_OnOneSecondTickAfterCleanup(second);
                }

                result = 0;
            }

            return result;
        }

        #region Connections

        /// <summary>
        /// The simulated connections of this network.
        /// </summary>
        /// <value>
        /// A new list containing all of the connections of this network.
        /// </value>
        public List<Connection> Connections
        {
            get
            {
                var result = new List<Connection>(this._connections.Length - 1);
                for (var i = 1; i < this._connections.Length; i++)
                {
                    result.Add(this._connections[i]);
                }
                return result;
            }
        }

        /// <summary>
        /// Total number of simulated connections for this network.
        /// </summary>
        /// <value>
        /// The total number of simulated connections for this network.
        /// </value>
        public override int TotalConnections
        {
            get
            {
                return _numConnections;
            }
        }

        /// <summary>
        /// Total number of simulated excitatory connections for this network.
        /// </summary>
        /// <value>
        /// The total number of simulated excitatory connections for this network.
        /// </value>
        public override int ExcitatoryConnections
        {
            get
            {
                return _numExcitatoryConnections;
            }
        }

        /// <summary>
        /// Total number of simulated inhibitory connections for this network.
        /// </summary>
        /// <value>
        /// The total number of simulated inhibitory connections for this network.
        /// </value>
        public override int InhibitoryConnections
        {
            get
            {
                return _numInhibitoryConnections;
            }
        }

        #endregion

        #region Stimulation levels

        /// <summary>
        /// The input level ensured for each of the neurons stimulated by 
        /// the <see cref="IStimulus"/> parameter of a network run.
        /// </summary>
        /// <value>
        /// The input level ensured for each of the neurons stimulated by 
        /// the <see cref="IStimulus"/> parameter of a network run.
        /// </value>
        /// <remarks>Values are in mV. Defaults to 40.</remarks>
        public double ForegroundStimulationLevel
        {
            get
            {
                return _foregroundStimulationLevel;
            }
            set
            {
                _foregroundStimulationLevel = value;
            }
        }

        /// <summary>
        /// The voltage increment sent into each of the neurons involved in spikings indicated by 
        /// the <see cref="PatternGenerator"/> parameter of a network run.
        /// </summary>
        /// <value>
        /// The voltage increment sent into each of the neurons involved in spikings indicated by 
        /// the <see cref="PatternGenerator"/> parameter of a network run.
        /// </value>
        /// <remarks>Values are in mV. Defaults to 20.</remarks>
        public double BackgroundStimulationLevel
        {
            get
            {
                return _backgroundStimulationLevel;
            }
            set
            {
                _backgroundStimulationLevel = value;
            }
        }
        #endregion

        #region Plasticity

        /// <summary>
        /// Whether or not there will be any weight changes applied to the synapses
        /// during network simulations.
        /// </summary>
        /// <value>
        /// Set to `true` to disable all weight changes. Defaults to `false`.
        /// </value>
        public bool PlasticityDisabled
        {
            get
            {
                return _plasticityDisabled;
            }
            set
            {
                _plasticityDisabled = value;
            }
        }

        /// <summary>
        /// Whether or not the potentiation and depression amplitude scales are updated
        /// after each simulated second.
        /// </summary>
        public bool MetaplasticityEnabled
        {
            get
            {
                return _metaplasticityEnabled;
            }
            set
            {
                _metaplasticityEnabled = value;
            }
        }

        /// <summary>
        /// Whether or not to label all events resulting from a simulation. Typically used to
        /// generate visualizations.
        /// </summary>
        /// <value>
        /// Set to `true` to generate labeled events.
        /// </value>
        public bool LabelEvents
        {
            get
            {
                return _labelEvents;
            }
            set
            {
                _labelEvents = value;
            }
        }

        /// <summary>
        /// The baseline long-term potentiation amplitude applied to an excitatory synapse when its postsynaptic
        /// neuron fires after the delayed presynaptic spike has arrived.
        /// </summary>
        /// <value>
        /// The long-term potentiation amplitude. The default is 0.1.
        /// </value>
        /// <remarks>
        /// The amplitude decays by a factor of 0.95 for each millisecond between the arrival of the presynaptic
        /// spike and the postsynaptic firing, up to 1000 milliseconds. The decayed amplitudes are computed when the
        /// network is created. The weight changes are bounded by <see cref="MaxSynapticWeightHardLimit"/>.
        /// </remarks>
        public double PotentiationAmplitudeBaseline
        {
            get
            {
                return _potentiationAmplitudeBaseline;
            }
            set
            {
                _potentiationAmplitudeBaseline = value;
            }
        }

        /// <summary>
        /// The baseline long-term depression amplitude applied to an excitatory synapse when the delayed presynaptic
        /// spike arrives after its postsynaptic neuron has fired.
        /// </summary>
        /// <value>
        /// The long-term depression amplitude. The default is 0.12.
        /// </value>
        /// <remarks>
        /// The amplitude decays by a factor of 0.95 for each millisecond between the postsynaptic firing and the
        /// arrival of the presynaptic spike, up to 1000 milliseconds. The decayed amplitudes are computed when the
        /// network is created.
        /// </remarks>
        public double DepressionAmplitudeBaseline
        {
            get
            {
                return _depressionAmplitudeBaseline;
            }
            set
            {
                _depressionAmplitudeBaseline = value;
            }
        }

        /// <summary>
        /// The maximum hard limit in millivolts any of the synapse weights can reach. If any individual synapse
        /// weight exceeds the limit, the synapse weight is reset to <see cref="MaxSynapticWeightHardLimit"/>.
        /// </summary>
        /// <value>
        /// A positive value in millivolts, used as the cut-off point for synaptic weights.
        /// </value>
        public double MaxSynapticWeightHardLimit
        {
            get
            {
                return _maxSynapticWeightHardLimit;
            }
            set
            {
                _maxSynapticWeightHardLimit = value;
            }
        }

        /// <summary>
        /// The minimum value in millivolts to be used as a lower bound when computing the <see cref="MetaplasticityWeightedSynapticDerivative"/>
        /// </summary>
        public double MetaplasticityMinSynapticWeight
        {
            get
            {
                return _minSynapticWeightSoftLimit;
            }
            set
            {
                _minSynapticWeightSoftLimit = value;
            }
        }

        /// <summary>
        /// The maximum value in millivolts to be used as an upper bound when computing the <see cref="MetaplasticityWeightedSynapticDerivative"/>
        /// </summary>
        public double MetaplasticityMaxSynapticWeight
        {
            get
            {
                return _maxSynapticWeightSoftLimit;
            }
            set
            {
                _maxSynapticWeightSoftLimit = value;
            }
        }

        /// <summary>
        /// A one-dimensional array, indexed by neuron, containing the neuron-wise values of the
        /// multipliers applied to the long-term potentiation of the synapses projecting to each neuron.
        /// </summary>
        /// <value>
        /// A set of potentiation amplitude scales corresponding to each neuron in the network.
        /// </value>
        /// <remarks>
        /// The scales are reset to 1 at the start of each run. When <see cref="MetaplasticityEnabled"/> is set,
        /// a new value is calculated after each simulated second from the <see cref="MetaplasticityNeuronDerivative"/>.
        /// </remarks>
        public double[] MetaplasticityPotentiationAmplitudeScales
        {
            get
            {
                // Returns the live array, so writes to it go straight into the simulation.
                return _potentiationAmplitudeScale;
            }
        }

        /// <summary>
        /// A one-dimensional array, indexed by neuron, containing the neuron-wise values of the
        /// multipliers applied to the long-term depression of the synapses projecting to each neuron.
        /// </summary>
        /// <value>
        /// A set of depression amplitude scales corresponding to each neuron in the network.
        /// </value>
        /// <remarks>
        /// The scales are reset to 1 at the start of each run. When <see cref="MetaplasticityEnabled"/> is set,
        /// a new value is calculated after each simulated second from the <see cref="MetaplasticityNeuronDerivative"/>.
        /// </remarks>
        public double[] MetaplasticityDepressionAmplitudeScales
        {
            get
            {
                return _depressionAmplitudeScale;
            }
        }

        /// <summary>
        /// A one-dimensional array, indexed by neuron, containing the <see cref="MetaplasticityPotentiationAmplitudeScales"/>
        /// multiplied by the <see cref="PotentiationAmplitudeBaseline"/>.
        /// </summary>
        /// <value>
        /// A set of potentiation amplitudes corresponding to each neuron in the network.
        /// </value>
        public double[] MetaplasticityPotentiationAmplitudes
        {
            get
            {
                // Get potentiation amplitudes.
                double[] amplitudeArray = _potentiationAmplitudeScale;
                double[] result = new double[amplitudeArray.Length];

                for (var i = 0; i < amplitudeArray.Length; i++)
                {
                    result[i] = amplitudeArray[i] * _potentiationAmplitudeBaseline;
                }
                return result;
            }
        }

        /// <summary>
        /// A one-dimensional array, indexed by neuron, containing the <see cref="MetaplasticityDepressionAmplitudeScales"/>
        /// multiplied by the <see cref="DepressionAmplitudeBaseline"/>.
        /// </summary>
        /// <value>
        /// A set of depression amplitudes corresponding to each neuron in the network.
        /// </value>
        public double[] MetaplasticityDepressionAmplitudes
        {
            get
            {
                // Get depression amplitudes.
                double[] amplitudeArray = _depressionAmplitudeScale;
                double[] result = new double[amplitudeArray.Length];

                for (var i = 0; i < amplitudeArray.Length; i++)
                {
                    result[i] = amplitudeArray[i] * _depressionAmplitudeBaseline;
                }
                return result;
            }
        }

        /// <summary>
        /// Weighted sum of the synaptic derivatives of the excitatory connections projecting to each neuron,
        /// calculated after each simulated second when <see cref="MetaplasticityEnabled"/> is set.
        /// </summary>
        /// <value>
        /// A one-dimensional array, the first dimension contains data for the neuron indices.
        /// </value>
        public double[] MetaplasticityWeightedSynapticDerivative
        {
            get
            {
                return _wsd;
            }
        }

        /// <summary>
        /// The update applied to the relevant <see cref="MetaplasticityPotentiationAmplitudeScales"/>
        /// and <see cref="MetaplasticityDepressionAmplitudeScales"/> after each simulated second, calculated from the
        /// <see cref="MetaplasticityWeightedSynapticDerivative"/>.
        /// </summary>
        /// <value>
        /// A one-dimensional array, the first dimension contains data for the neuron indices.
        /// </value>
        public double[] MetaplasticityNeuronDerivative
        {
            get
            {
                return _neuronDerivative;
            }
        }

        /// <summary>
        /// Average of the derivatives of each neuron's unweighted pre-synaptic connections.
        /// </summary>
        /// <value>
        /// A one-dimensional array, the first dimension contains data for the neuron indices.
        /// </value>
        public double[] MetaplasticityUnweightedAverageSynapticDerivative
        {
            get
            {
                double[] processedDerivatives = new double[this._totalNeurons];
                for (var i = 1; i < this._connections.Length; i++)
                {
                    Connection connection = this._connections[i];
                    processedDerivatives[connection.PostNeuron] += connection.Derivative;
                }

                for (var index = 0; index < this._totalNeurons; index++)
                {
                    var totalNeuronConnections = this._connectionsPerNeuron[index];
                    if (totalNeuronConnections != 0)
                    {
                        // Divides by all incoming connections. Neurons without inputs get 0.
                        processedDerivatives[index] = processedDerivatives[index] / totalNeuronConnections;
                        continue;
                    }

                    processedDerivatives[index] = 0;
                }

                return processedDerivatives;
            }
        }

        /// <summary>
        /// Scale of the term of the <see cref="MetaplasticityWeightedSynapticDerivative"/> that grows with the synapse
        /// weight above <see cref="MetaplasticityMinSynapticWeight"/>.
        /// </summary>
        /// <remarks>
        /// Higher values more strongly increase the depression and decrease the potentiation of the synapses
        /// projecting to a neuron.
        /// </remarks>
        public double MetaplasticityUpperWeightLimitResistance
        {
            get
            {
                return _upperWeightLimitResistance;
            }
            set
            {
                _upperWeightLimitResistance = value;
            }
        }

        /// <summary>
        /// Scale of the term of the <see cref="MetaplasticityWeightedSynapticDerivative"/> that grows with the synapse
        /// weight below <see cref="MetaplasticityMaxSynapticWeight"/>.
        /// </summary>
        /// <remarks>
        /// Higher values more strongly increase the potentiation and decrease the depression of the synapses
        /// projecting to a neuron.
        /// </remarks>
        public double MetaplasticityLowerWeightLimitResistance
        {
            get
            {
                return _lowerWeightLimitResistance;
            }
            set
            {
                _lowerWeightLimitResistance = value;
            }
        }

        /// <summary>
        /// Steepness of the term of the <see cref="MetaplasticityWeightedSynapticDerivative"/> that grows with the synapse
        /// weight above <see cref="MetaplasticityMinSynapticWeight"/>.
        /// </summary>
        public double MetaplasticityUpperWeightLimitPrecision
        {
            get
            {
                return _upperWeightLimitPrecision;
            }
            set
            {
                _upperWeightLimitPrecision = value;
            }
        }

        /// <summary>
        /// Steepness of the term of the <see cref="MetaplasticityWeightedSynapticDerivative"/> that grows with the synapse
        /// weight below <see cref="MetaplasticityMaxSynapticWeight"/>.
        /// </summary>
        public double MetaplasticityLowerWeightLimitPrecision
        {
            get
            {
                return _lowerWeightLimitPrecision;
            }
            set
            {
                _lowerWeightLimitPrecision = value;
            }
        }

        /// <summary>
        /// Multiplier applied to the <see cref="MetaplasticityWeightedSynapticDerivative"/> of each neuron when
        /// computing the <see cref="MetaplasticityNeuronDerivative"/>.
        /// </summary>
        /// <value>
        /// A positive multiplier. Defaults to 1.
        /// </value>
        public double MetaplasticityInertia
        {
            get
            {
                return _inertia;
            }
            set
            {
                _inertia = value;
            }
        }

        /// <summary>
        /// The number of synaptic inputs for each neuron in the network, stored as a one-dimensional array
        /// with the first dimension indexing the neurons.
        /// </summary>
        /// <value>
        /// A one-dimensional array with one value for each neuron in the network. The first dimension indexes the neurons.
        /// </value>
        public int[] SynapticInputsPerNeuron
        {
            get
            {
                return _connectionsPerNeuron;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of a custom <see cref="NetworkBase"/> with the specified
        /// sizing for its neuron subgroups, <see cref="int"/> value for the maximum delay per synapse,
        /// and <see cref="uint"/> value as the initial seed for the random number generator.
        /// </summary>
        /// <param name="numExcitatoryNeurons">
        /// A non-negative integer indicating the total number of excitatory neurons in the network.
        /// </param>
        /// <param name="numInhibitoryNeurons">
        /// A non-negative integer indicating the total number of inhibitory neurons in the network.
        /// </param>
        /// <param name="maxDelay">A positive integer indicating the maximum synaptic delay.</param>
        /// <param name="seed">An integer used as the initial seed for the random initial neuron states.</param>
        public CrossbarNetwork(int numExcitatoryNeurons, int numInhibitoryNeurons, int maxDelay, uint seed)
            : base()
        {
            Init(numExcitatoryNeurons, numInhibitoryNeurons, maxDelay, seed);
        }

        /// <summary>
        /// Creates a new instance of a custom <see cref="CrossbarNetwork"/> with the specified
        /// sizing for its neuron subgroups and <see cref="int"/> value for the maximum delay per synapse.
        /// </summary>
        /// <param name="numExcitatoryNeurons">
        /// A non-negative integer indicating the total number of excitatory neurons in the network.
        /// </param>
        /// <param name="numInhibitoryNeurons">
        /// A non-negative integer indicating the total number of inhibitory neurons in the network.
        /// </param>
        /// <param name="maxDelay">A positive integer indicating the maximum synaptic delay.</param>
        public CrossbarNetwork(int numExcitatoryNeurons, int numInhibitoryNeurons, int maxDelay)
            : base()
        {
            uint seed = (uint)DateTime.Now.ToFileTimeUtc();
            Init(numExcitatoryNeurons, numInhibitoryNeurons, maxDelay, seed);
        }

        /// <summary>
        /// Creates a new instance of a default <see cref="CrossbarNetwork"/> with 800 excitatory neurons, 200 inhibitory
        /// neurons, and a maximum delay of 20 milliseconds per synapse.
        /// </summary>
        /// <remarks>
        /// Excitatory and inhibitory neurons follow the RS and FS firing models, respectively.
        /// </remarks>
        public CrossbarNetwork()
            : base()
        {
            uint seed = (uint)DateTime.Now.ToFileTimeUtc();
            Init(800, 200, 20, seed);
        }
        #endregion

        #region Utility functionality

        /// <summary>
        /// Creates a deep copy an instance of a <see cref="CrossbarNetwork"/>.
        /// </summary>
        /// <returns>An exact clone of the network instance calling this function.</returns>
        /// <remarks>
        /// Caveat: The synapse/connection instance IDs are shared with the network copy.
        /// </remarks>
        public virtual CrossbarNetwork Clone()
        {
            // Only what SaveNetworkState writes carries over. Stimulation levels, plasticity flags
            // and metaplasticity parameters keep the new instance's defaults.
            CrossbarNetwork result = new CrossbarNetwork(this._numExcitatoryNeurons, this._numInhibitoryNeurons, this._maxDelay);
            MemoryStream stream = new MemoryStream();

            // leaveOpen is true so that disposing the writer leaves the MemoryStream open to be
            // rewound and read back.
            using (var sw = new StreamWriter(stream, Encoding.UTF8, 4096, true))
            {
                SaveNetworkState(sw);
                sw.Close();
            }
            stream.Seek(0, SeekOrigin.Begin);
            using (var sr = new StreamReader(stream, Encoding.UTF8))
            {
                result.LoadNetworkState(sr);
                sr.Close();
            }
            return result;
        }

        /// <summary>
        /// Copies the state of the current instance of a <see cref="CrossbarNetwork"/> onto the specified object
        /// instance.
        /// </summary>
        /// <param name="network">An instance of a <see cref="CrossbarNetwork"/> the subject network will be copied onto.</param>
        /// <remarks>
        /// Caveat: The synapse/connection instance IDs are shared between all copies of the same network.
        /// </remarks>
        public virtual void CopyTo(CrossbarNetwork network)
        {
            // The target's connections and neuron state are replaced, while its own settings are
            // kept.
            MemoryStream stream = new MemoryStream();

            using (var sw = new StreamWriter(stream, Encoding.UTF8, 4096, true))
            {
                SaveNetworkState(sw);
                sw.Close();
            }
            stream.Seek(0, SeekOrigin.Begin);
            using (var sr = new StreamReader(stream, Encoding.UTF8))
            {
                network.LoadNetworkState(sr);
                sr.Close();
            }
        }

        /// <summary>
        /// Returns the current firings data as a one-dimensional array with references to events summarized
        /// as a data structure with three members: an <see cref="int"/> simulated time value in milliseconds, 
        /// an <see cref="int"/> index of the neuron associated with the event, and an enum value representing
        /// the type of event.
        /// </summary>
        /// <param name="includeOverflow">
        /// Whether or not to include carryover firings from the 1000 millisecond interval leading up to the simulated
        /// time of the first event in the returned array.
        /// </param>
        /// <returns>
        /// A one-dimensional array of <see cref="FiringEvent"/> structures including all of
        /// the most recent simulation data, and optionally included data from the preceding partial
        /// simulation cycle.
        /// </returns>
        public override FiringEvent[] GetFiringsData(bool includeOverflow)
        {
            var results = new List<FiringEvent>(this._N_firings);

            for (var i = 0; i < this._N_firings; i++)
            {
                // These are negative valued events within the 1000 millisecond boundary of the time value
                // of the first event generated during the most recently completed simulation cycle in each
                // successive run.
                if (!includeOverflow && this._firings[i].Time < 0)
                {
                    continue;
                }

                results.Add(this._firings[i]);
            }

            FiringEvent[] firings;
            EventLabel label;

            if (_labelEvents)
            {
                List<FiringEvent> labeledResults = new List<FiringEvent>(results.Count);
                var firingsMap = new Dictionary<int, List<FiringEvent>>();

                // Map the firings
                foreach (var firing in results)
                {
                    var msec = firing.Time;
                    // Carried-over firings come before this second's stimulus and background data,
                    // so they keep their label.
                    if (msec < 0)
                    {
                        labeledResults.Add(firing);
                        continue;
                    }
                    List<FiringEvent> firingsInMSec;
                    if (firingsMap.ContainsKey(msec))
                    {
                        firingsInMSec = firingsMap[msec];
                    }
                    else
                    {
                        firingsInMSec = new List<FiringEvent>();
                        firingsMap.Add(msec, firingsInMSec);
                    }
                    firingsInMSec.Add(firing);
                }

                var neuronFiringBackground = new byte[this._totalNeurons];
                var neuronFiringStimulus = new byte[this._totalNeurons];

                // Iterate one millisecond at a time
                for (var i = 0; i < 1000; i++)
                {
                    if (firingsMap.ContainsKey(i))
                    {
                        foreach (var firing in firingsMap[i])
                        {
                            var neuronIndex = firing.NeuronIndex;
                            if (neuronFiringStimulus[neuronIndex] > 0)
                            {
                                neuronFiringStimulus[neuronIndex] = 0;
                                label = EventLabel.Foreground;
                            }
                            else if (neuronFiringBackground[neuronIndex] > 0)
                            {
                                neuronFiringBackground[neuronIndex] = 0;
                                label = EventLabel.Background;
                            }
                            else
                            {
                                label = EventLabel.Internal;
                            }
                            labeledResults.Add(new FiringEvent { Time = firing.Time, NeuronIndex = neuronIndex, Label = label });
                        }
                    }

                    for (var j = 0; j < this._totalNeurons; j++)
                    {
                        if (neuronFiringBackground[j] > 0)
                        {
                            neuronFiringBackground[j] = (byte)(neuronFiringBackground[j] - 1);
                        }
                        if (neuronFiringStimulus[j] > 0)
                        {
                            neuronFiringStimulus[j] = (byte)(neuronFiringStimulus[j] - 1);
                        }
                    }

                    if (this._stimulusFiringData != null)
                    {
                        int[] stimulated = this._stimulusFiringData[i];
                        if (stimulated != null)
                        {
                            foreach (var neuron in stimulated)
                            {
                                // A repeat stimulus does not restart a mark that is still pending.
                                if (neuronFiringStimulus[neuron] == 0)
                                {
                                    neuronFiringStimulus[neuron] = 8;
                                }
                            }
                        }
                    }

                    if (this._backgroundFiringData != null)
                    {
                        int[] stimulated = this._backgroundFiringData[i];
                        if (stimulated != null)
                        {
                            foreach (var neuron in stimulated)
                            {
                                if (neuronFiringBackground[neuron] == 0)
                                {
                                    neuronFiringBackground[neuron] = 8;
                                }
                            }
                        }
                    }


                }
                firings = labeledResults.ToArray();
            }
            else
            {
                firings = results.ToArray();
            }

            return firings;
        }

        /// <summary>
        /// Saves to disk a text representations of the current firings data. The file will include
        /// all of the data asssociated with a call to the <see cref="GetFiringsData(bool)"/> method
        /// according to the specified parameter.
        /// </summary>
        /// <param name="filePath">A <see cref="string"/> value containing the full file path to save the data to. A '.txt' extension is recommended.</param>
        /// <param name="includeOverflow">
        /// Whether or not to inlcude the carryover firings from the 1000 millisecond interval leading up to the simulated
        /// time of the first event in the returned array.
        /// </param>
        public override void SaveFiringsData(string filePath, bool includeOverflow)
        {
            using (StreamWriter sw = File.CreateText(filePath))
            {
                for(int i=0; i<_N_firings; ++i)
                {
                    // These are negative valued events within the 1000 millisecond boundary of the time value
                    // of the first event generated during the most recently completed simulation cycle in each
                    // successive run.
                    if (!includeOverflow && _firings[i].Time != -this._maxDelay && _firings[i].Time < 0)
                    {
                        continue;
                    }
                    sw.WriteLine(string.Format("{0,3}", _firings[i].Time) + " " + string.Format("{0,3}", _firings[i].NeuronIndex));
                }
                sw.Close();
            }
        }

        /// <summary>
        /// Loads firings data from a text file, with a time value and a neuron index on each line.
        /// </summary>
        /// <param name="filePath">
        /// A <see cref="string"/> value containing the full file path to load the text data from. 
        /// The file is expected to have a '.txt' extension.
        /// </param>
        /// <exception cref="System.ArgumentException">
        /// Thrown when a line is expected to have two members but it has only one.
        /// </exception>
        public override void LoadFiringsData(string filePath)
        {
            using (StreamReader sr = File.OpenText(filePath))
            {
                int j;
                for (j = 0; sr.Peek() >= 0; ++j)
                {
                    int m;
                    for (m = 0; m < 2; ++m)
                    {
                        int? s = StreamIO.ScanStream<int>(sr);
                        if (s == null)
                        {
                            break;
                        }

                        if (m == 0) // time value
                        {
                            this._firings[j].Time = s.Value;
                        }
                        else // neuron index value
                        {
                            this._firings[j].NeuronIndex = s.Value;
                        }
                    }
                    // Nothing could be read, so the next line reuses this index.
                    if (m == 0)
                    {
                        j--;
                        continue;
                    }
                    else if (m != 2)
                    {
                        throw new ArgumentException(String.Format("Error in line length. Expecting {0} items on this line.", 2)); 
                    }

                    // Grows the stack before the next index so the next write fits; the count is set first so
                    // that the resize keeps the j + 1 entries read so far.
                    if (j + 1 >= this._N_firings_max)
                    {
                        this._N_firings = j + 1;
                        ResizeFiringStack(_N_firings_max + 10000);
                    }
                }
                this._N_firings = j;
            }

        }

        /// <summary>
        /// Writes the connections, the neuron states and the firings of this network as text.
        /// </summary>
        /// <param name="sw">The writer to save the network state to.</param>
        public void SaveNetworkState(StreamWriter sw)
        {
            // Writes the version 1.0. LoadNetworkState reads per-neuron last spike times only when
            // it reads back version 1.0.
            sw.WriteLine(string.Format("V{0,2:F1}", 1.0));
            sw.WriteLine(this._connections.Length - 1);

            for (var i = 1; i < this._connections.Length; i++)
            {
                var connection = this._connections[i];
                sw.WriteLine("{0} {1} {2} {3,5:F3} {4,6:F5}", connection.PreNeuron, connection.PostNeuron, connection.Delay, connection.Weight, connection.Derivative);
            }

            // Spike times are saved relative to the earliest spike within the last second
            long earliestSpike = long.MaxValue;
            for (var i = 0; i < this._totalNeurons; i++)
            {
                var lastSpike = this._lastSpikeTime[i];
                if (lastSpike < earliestSpike && this._timestamp - lastSpike < 1000)
                {
                    earliestSpike = lastSpike;
                }
            }

            for (var i = 0; i < this._totalNeurons; i++)
            {
                sw.WriteLine("{0,5:F3} {1,5:F3}", this._v[i], this._u[i]);
                sw.WriteLine("{0,4:F0}", (int)(this._lastSpikeTime[i] - earliestSpike));
                sw.WriteLine("{0,9:F8}", this._neuronDerivative[i]);
                sw.WriteLine("{0,9:F8}", this._depressionAmplitudeScalePrevious[i]);
            }

            // Firings go on a single line as time, neuron and label name, including the entry at
            // index 0.
            sw.Write(" {0} ", this._N_firings);
            for (var i = 0; i < this._N_firings; i++)
            {
                var text = string.Format("{0} {1} {2} ", this._firings[i].Time, this._firings[i].NeuronIndex, Enum.GetName(typeof(EventLabel), this._firings[i].Label));
                sw.Write(text);
            }
        }

        /// <summary>
        /// Saves the connections, the neuron states and the firings of this network to a text file.
        /// </summary>
        /// <param name="filePath">The full path of the file to save the network state to.</param>
        public override void SaveNetworkState(string filePath)
        {
            using (StreamWriter sw = File.CreateText(filePath))
            {
                SaveNetworkState(sw);
                sw.Close();
            }
        }

        /// <summary>
        /// Reads the connections, the neuron states and the firings of this network from text.
        /// </summary>
        /// <param name="sr">The reader to load the network state from.</param>
        public void LoadNetworkState(StreamReader sr)
        {
            double version = StreamIO.CheckVersion(sr);
            int count = StreamIO.ScanStreamForType<int>(sr);
            var connections = new List<Connection>(count);

            for (var i = 0; i < count; i++)
            {
                var preNeuron = StreamIO.ScanStreamForType<int>(sr);
                var postNeuron = StreamIO.ScanStreamForType<int>(sr);
                var delay = StreamIO.ScanStreamForType<int>(sr);
                var weight = StreamIO.ScanStreamForType<double>(sr);
                var derivative = StreamIO.ScanStreamForType<double>(sr);
                // Derivatives of inhibitory connections are discarded. Only excitatory derivatives
                // change during a run.
                if (preNeuron >= this._numExcitatoryNeurons)
                {
                    derivative = 0;
                }
                connections.Add(new Connection(preNeuron, postNeuron, delay, weight, derivative));
            }

            // Validation happens here, before any neuron state is read, so an out-of-range
            // connection stops the load with the neurons untouched.
            PrepareConnections(connections);

            if (version == 1.0)
            {
                for (var i = 0; i < this._totalNeurons; i++)
                {
                    this._v[i] = StreamIO.ScanStreamForType<double>(sr);
                    this._u[i] = StreamIO.ScanStreamForType<double>(sr);
                    this._lastSpikeTime[i] = StreamIO.ScanStreamForType<int>(sr);
                    this._neuronDerivative[i] = StreamIO.ScanStreamForType<double>(sr);
                    this._depressionAmplitudeScalePrevious[i] = StreamIO.ScanStreamForType<double>(sr);
                }
            }
            else
            {
                // Older format: the last spike time is recovered from the depression trace
                this._timestamp = 1000;
                for (var i = 0; i < this._totalNeurons; i++)
                {
                    this._v[i] = StreamIO.ScanStreamForType<double>(sr);
                    this._u[i] = StreamIO.ScanStreamForType<double>(sr);
                    var trace = StreamIO.ScanStreamForType<double>(sr);

                    // An interval above 0 places the last spike that many milliseconds before
                    // timestamp 1000. A trace at or above the baseline (0), or below the whole
                    // table (-1), leaves the neuron marked as never fired.
                    var interval = FindIndex(this._LTDLookup, trace);
                    if (interval > 0)
                    {
                        this._lastSpikeTime[i] = this._timestamp - interval;
                    }
                    else
                    {
                        this._lastSpikeTime[i] = -1;
                    }

                    this._neuronDerivative[i] = 0;
                    this._depressionAmplitudeScalePrevious[i] = 0;

                    // The remaining _maxDelay + 1 values per neuron in the older format are read
                    // and discarded.
                    for (var d = 0; d < this._maxDelay + 1; d++)
                    {
                        StreamIO.ScanStreamForType<double>(sr);
                    }
                }
            }

            var numFirings = StreamIO.ScanStreamForType<int>(sr);
            // Grows the stack, with 10000 spare entries, so the loaded count fits.
            if (numFirings >= this._N_firings_max)
            {
                ResizeFiringStack(numFirings + 10000);
            }
            this._N_firings = numFirings;

            for (var i = 0; i < this._N_firings; i++)
            {
                var time = StreamIO.ScanStreamForType<int>(sr);
                var neuronIndex = StreamIO.ScanStreamForType<int>(sr);
                EventLabel label;
                // Files with version above 0 store label names. Version 0 stores a bool, where
                // true means Foreground.
                if (version > 0)
                {
                    label = StreamIO.ScanStreamForType<EventLabel>(sr);
                }
                else
                {
                    label = StreamIO.ScanStreamForType<bool>(sr) ? EventLabel.Foreground : EventLabel.Unspecified;
                }
                this._firings[i] = new FiringEvent { Time = time, NeuronIndex = neuronIndex, Label = label };
            }
        }

        /// <summary>
        /// Loads the connections, the neuron states and the firings of this network from a text file.
        /// </summary>
        /// <param name="filePath">The full path of the file to load the network state from.</param>
        public override void LoadNetworkState(string filePath)
        {
            using (StreamReader sr = File.OpenText(filePath))
            {
                LoadNetworkState(sr);
            }
        }

        /// <summary>
        /// Saves the connectivity of this network to a text file, one connection per line with its presynaptic
        /// neuron, postsynaptic neuron, delay and whether it is excitatory.
        /// </summary>
        /// <param name="filePath">The full path of the file to save the connectivity to.</param>
        public void SaveConnectivity(string filePath)
        {
            using (StreamWriter sw = File.CreateText(filePath))
            {
                sw.WriteLine(this._connections.Length - 1);
                for (var i = 1; i < this._connections.Length; i++)
                {
                    var connection = this._connections[i];
                    var excitatory = connection.PreNeuron < this._numExcitatoryNeurons ? 1 : 0;
                    sw.WriteLine("{0} {1} {2} {3}", connection.PreNeuron, connection.PostNeuron, connection.Delay, excitatory);
                }
                sw.Close();
            }
        }

        /// <summary>
        /// Loads the connectivity of this network from a text file written by <see cref="SaveConnectivity(string)"/>.
        /// </summary>
        /// <param name="filePath">The full path of the file to load the connectivity from.</param>
        public void LoadConnectivity(string filePath)
        {
            using (StreamReader sr = File.OpenText(filePath))
            {
                var count = StreamIO.ScanStreamForType<int>(sr);
                var connections = new List<Connection>(count);
                for (var i = 0; i < count; i++)
                {
                    var preNeuron = StreamIO.ScanStreamForType<int>(sr);
                    var postNeuron = StreamIO.ScanStreamForType<int>(sr);
                    var delay = StreamIO.ScanStreamForType<int>(sr);
                    var excitatory = StreamIO.ScanStreamForType<int>(sr) > 0;
                    connections.Add(new Connection(preNeuron, postNeuron, delay, excitatory));
                }
                PrepareConnections(connections);
            }
        }
        #endregion

        /// <summary>
        /// Connects each neuron to the specified number of randomly chosen neurons with the specified weights.
        /// </summary>
        public void AddFixedConnectionList(int synapsesPerNeuron, double defaultExcitatoryWeight, double defaultInhibitoryWeight)
        {
            var connections = CreateFixedConnectionList(this._numExcitatoryNeurons, this._numInhibitoryNeurons, synapsesPerNeuron, this._maxDelay, defaultExcitatoryWeight, defaultInhibitoryWeight);
            PrepareConnections(connections);
        }

        /// <summary>
        /// Connects each neuron to the specified number of randomly chosen neurons with excitatory weights of 6
        /// and inhibitory weights of -5.
        /// </summary>
        public void AddFixedConnectionList(int synapsesPerNeuron)
        {
            var connections = CreateFixedConnectionList(this._numExcitatoryNeurons, this._numInhibitoryNeurons, synapsesPerNeuron, this._maxDelay, 6, -5);
            PrepareConnections(connections);
        }

        /// <summary>
        /// Replaces the connections of this network with the specified connections.
        /// </summary>
        public void AddConnections(List<Connection> connections)
        {
            PrepareConnections(connections);
        }

        /// <summary>
        /// Adds a single connection, which takes effect at the start of the next run.
        /// </summary>
        public void AddConnection(Connection connection)
        {
            if (this._singles == null)
            {
                this._singles = new List<Connection>();
            }
            this._singles.Add(connection);

            // The counters describe only the pending list, which replaces the current connections
            // at the next run.
            this._numConnections = this._singles.Count;
            this._numExcitatoryConnections = 0;
            this._numInhibitoryConnections = 0;
            foreach (var single in this._singles)
            {
                if (single.PreNeuron < this._numExcitatoryNeurons)
                {
                    this._numExcitatoryConnections++;
                }
                else
                {
                    this._numInhibitoryConnections++;
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
