/*
 * Simulates a network of Izhikevich model neurons one second at a time, in 1000 one-millisecond
 * steps, with spike-timing plasticity on excitatory synapses, and saves or loads its state as
 * text. RunNetwork takes each second's stimulus and background schedules, detects spiking neurons,
 * delivers delayed spike currents from recent rows of _firings, and integrates membrane potential
 * and recovery. After each second it shifts the LTP and firing windows left by 1000 ms and adds
 * the changes gathered in _sd into the excitatory weights in _s. Init sizes the shared arrays, and
 * RunNetwork only simulates while _initialized is set. The file methods write and read these
 * arrays as text, and the property getters return the live arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace SpikingNeuronLib
{
    public partial class IzhikevichNetwork : NetworkBase, IDisposable
    {
        #region Protected members

        /// <summary>
        /// Synapses per neuron, which is the column count of _post, _s and _sd; the connection
        /// counts multiply by it.
        /// </summary>
        protected int _numSynapses;

        /// <summary>
        /// Count of incoming synapses per neuron; only the first _N_pre[i] entries in row i of
        /// _I_pre, _D_pre and _sd_pre are read.
        /// </summary>
        protected int[] _N_pre;
        /// <summary>
        /// _post[pre, k] is the target neuron of synapse k of neuron pre; indices below
        /// _numExcitatoryNeurons are excitatory.
        /// </summary>
        protected int[,] _post;
        protected int[,] _I_pre;
        /// <summary>
        /// Delay of each incoming synapse, subtracted from the current millisecond to look up the
        /// source neuron's LTP trace.
        /// </summary>
        protected int[,] _D_pre;
        /// <summary>
        /// Spike log of (millisecond, neuron) rows in time order with _N_firings rows in use; after
        /// each second the kept rows carry negative times relative to the new second.
        /// </summary>
        protected int[,] _firings;
        /// <summary>
        /// Synaptic weights used for current delivery; RunNetwork changes only the excitatory rows.
        /// </summary>
        protected double[,] _s;
        /// <summary>
        /// Weight changes per synapse, raised by LTP and lowered by LTD during a second and added
        /// into _s at its end.
        /// </summary>
        protected double[,] _sd;
        protected short[,] _delays_length;
        /// <summary>
        /// Boxed ArrayRef per incoming synapse giving its (pre, synapse) position in _sd, so a
        /// neuron that fires can reach the synapses that feed it.
        /// </summary>
        protected System.ValueType[,] _sd_pre;
        /// <summary>
        /// _delays[pre, d, j] lists the synapse indices of neuron pre with delay d;
        /// _delays_length[pre, d] holds how many are listed.
        /// </summary>
        protected short[,,] _delays;
        /// <summary>
        /// Per-neuron presynaptic trace by time column _maxDelay + l; RunNetwork writes up to
        /// column _maxDelay + 1000, and columns 0 to _maxDelay hold the previous second's tail
        /// after the shift.
        /// </summary>
        protected double[,] _LTP;
        /// <summary>
        /// Per-neuron postsynaptic trace, set when the neuron fires, decayed each millisecond, and
        /// subtracted from _sd when an excitatory spike reaches it.
        /// </summary>
        protected double[] _LTD;
        /// <summary>
        /// Per-millisecond neuron lists for the current second, indexed by l from 0 to 999; null
        /// means no input for that second.
        /// </summary>
        protected int[][] _stimulusFiringData;
        protected int[][] _backgroundFiringData;

        #endregion

        #region Protected methods

        // overriden from NetworkBase
        protected override int RunImpl(int startSeconds, int endSeconds, PatternGenerator backgroundPattern, IStimulus inputPattern)
        {
            return RunNetwork(startSeconds, endSeconds, backgroundPattern, inputPattern);
        }

        // overriden from NetworkBase
        protected override int RunImpl(int totalSeconds, PatternGenerator backgroundPattern, IStimulus inputPattern)
        {
            // Starts at second 0, so the second numbers passed to the patterns and the events
            // begin at 0.
            return RunNetwork(0, totalSeconds, backgroundPattern, inputPattern);
        }

        // Protected function which should not be called except from the RunNetwork methods
        protected int RunNetwork(int startSeconds, int endSeconds, PatternGenerator backgroundPattern, IStimulus inputPattern)
        {
            // Returns 1 without simulating when _initialized is false; otherwise runs seconds
            // startSeconds to endSeconds - 1 and returns 0, which still happens when endSeconds <=
            // startSeconds and no second runs.
            int s;
            int ret = 1;

            if (_initialized)
            {
                // Input current for the current millisecond; the spike delivery, stimulus and
                // background steps add into it, and the integration step consumes it.
                double[] I = new double[_totalNeurons];

                s = startSeconds;
                while (s < endSeconds)
                {
                    int i;

                    if (inputPattern != null)
                    {
                        // The schedule must hold at least 1000 entries, because it is indexed by
                        // every millisecond l of the second.
                        _stimulusFiringData = inputPattern.GetNeuronFiringData(s);
                    }
                    else
                    {
                        _stimulusFiringData = null;
                    }

                    if (backgroundPattern != null)
                    {
                        _backgroundFiringData = backgroundPattern.GetNeuronFiringData(s);
                    }
                    else
                    {
                        _backgroundFiringData = null;
                    }

                    int l = 0;

                    // Each pass is one millisecond l. Spike detection, delayed delivery, stimulus
                    // and background run in that order before integration, so every current added
                    // here acts on this millisecond's update.
                    do
                    {
                        // reset I each 1ms
                        i = 0;
                        while (i < _totalNeurons)
                        {
                            I[i] = 0;
                            i = i + 1;
                        }

                        //
                        // store fired neurons
                        //
                        i = 0;
                        while (i < _totalNeurons)
                        {
                            // A value of 30 or more marks a spike; v here is the result of the
                            // previous millisecond's integration.
                            if (_v[i] >= 30)
                            {
                                _v[i] = -65;
                                _u[i] += _d[i];
                                // Starts this neuron's presynaptic trace at 0.1 in this
                                // millisecond's column and its postsynaptic trace at 0.12; both
                                // decay by 0.95 per ms further down.
                                _LTP[i, _maxDelay + l] = 0.1;
                                _LTD[i] = 0.12;
                                int j = 0;
                                while (j < _N_pre[i])
                                {
                                    int source = _I_pre[i, j];
                                    ArrayRef synapse = (ArrayRef)_sd_pre[i, j];
                                    // Potentiates each incoming synapse by the source's trace one
                                    // column before l - delay. For l = 0 the column is _maxDelay -
                                    // delay - 1, which is non-negative only for delays below
                                    // _maxDelay; columns below _maxDelay hold last second's values
                                    // carried over by the shift.
                                    int sendTime = l - _D_pre[i, j];
                                    _sd[synapse.X, synapse.Y] += _LTP[source, _maxDelay + sendTime - 1];
                                    j = j + 1;
                                }
                                _firings[_N_firings, 0] = l;
                                _firings[_N_firings, 1] = i;
                                _N_firings += 1;
                                // On reaching _N_firings_max the log restarts at row 1 and
                                // overwrites this second's earlier spikes, so the statistics below
                                // count only spikes logged after the restart.
                                if (_N_firings == _N_firings_max)
                                {
                                    raise_OnRunWarning(string.Format("Two many spikes. Truncating at t={0}", l));
                                    _N_firings = 1;
                                }
                            }
                            i = i + 1;
                        }

                        //
                        // subtract recent spikes
                        //
                        int m = _N_firings - 1;
                        // Walks back over spikes younger than _maxDelay ms. age is the time
                        // since each spike, so the synapses listed under that delay deliver now.
                        while (l - _firings[m, 0] < _maxDelay)
                        {
                            // The walk stops only at a row whose age is at least _maxDelay.
                            // RunNetwork never writes row 0, so that row must hold such a time for
                            // the walk to end.
                            int age = l - _firings[m, 0], pre = _firings[m, 1];
                            int j = 0;
                            while (j < _delays_length[pre, age])
                            {
                                int synapse = _delays[pre, age, j];
                                int post = _post[pre, synapse];

                                // A negative weight lowers the target's current through the same
                                // addition.
                                I[post] += _s[pre, synapse];

                                // Only excitatory synapses are depressed: a spike arriving after
                                // the target fired subtracts the target's current LTD trace.
                                if (pre < _numExcitatoryNeurons)
                                {
                                    _sd[pre, synapse] -= _LTD[post];
                                }
                                j = j + 1;
                            }
                            m = m - 1;
                        }

                        //
                        // add stimulus firings
                        //
                        if (_stimulusFiringData != null)
                        {
                            int[] stimulated = _stimulusFiringData[l];
                            if (stimulated != null)
                            {
                                for (int n = 0; n < stimulated.Length; n++)
                                {
                                    int neuron = stimulated[n];
                                    // Sets recovery u to -13 before testing whether the stimulus
                                    // reaches threshold.
                                    _u[neuron] = -13;

                                    // see if the stimulus will create a spike in this cycle
                                    double v = _v[neuron];
                                    double current = I[neuron];
                                    double increment = (v * 0.04 + 5) * v + 140 - _u[neuron] + current;
                                    if (increment < 20)
                                    {
                                        // set input for border calculating:
                                        I[neuron] = 20 - increment + current;
                                    }
                                }
                            }
                        }

                        //
                        // add background firings
                        //
                        if (_backgroundFiringData != null)
                        {
                            int[] stimulated = _backgroundFiringData[l];
                            if (stimulated != null)
                            {
                                for (int n = 0; n < stimulated.Length; n++)
                                {
                                    int neuron = stimulated[n];

                                    // Each entry adds a fixed 20 on top of any synaptic input, so
                                    // a neuron listed twice in the same millisecond gets 40.
                                    I[neuron] = I[neuron] + 20;
                                }
                            }
                        }

                        // 0.04*V*V + 5*V + 140 - U + I  --> (V*0.04 + 5) * V + 140 - U + I
                        i = 0;
                        while (i < _totalNeurons)
                        {
                            double v = _v[i];
                            // Two half steps of 0.5 ms for v, then one 1 ms step for u using the
                            // updated v.
                            _v[i] = ((v * 0.04 + 5) * v + 140 - _u[i] + I[i]) * 0.5 + v;
                            v = _v[i];
                            _v[i] = ((v * 0.04 + 5) * v + 140 - _u[i] + I[i]) * 0.5 + v;

                            double u = _u[i];
                            _u[i] = (_v[i] * 0.2 - u) * _a[i] + u;

                            // decay of LTP and LTD
                            _LTP[i, l + _maxDelay + 1] = _LTP[i, _maxDelay + l] * 0.95;
                            _LTD[i] *= 0.95;
                            i = i + 1;
                        }

                        // Subscribers see the state after this millisecond's integration, with s
                        // as the second and l as the millisecond.
                        raise_OnOneMillisecondTick(s, l);
                        l = l + 1;
                    } while (l < 1000);

                    //
                    // calculate statistics
                    //
                    int N = 0;
                    // Starts at row 1 and counts only rows with non-negative time, which leaves
                    // out spikes carried over from the previous second. Over one second, N /
                    // _numExcitatoryNeurons is spikes per neuron per second.
                    i = 1;
                    while (i < _N_firings)
                    {
                        if (_firings[i, 0] >= 0
                            && _firings[i, 1] < _numExcitatoryNeurons)
                        {
                            N += 1;
                        }
                        i = i + 1;
                    }

                    double excitatoryRate = (double)N / _numExcitatoryNeurons;

                    int strongSynapses = 0;
                    for (int j = 0; j < _numExcitatoryNeurons; j++)
                    {
                        for (int k = 0; k < _numSynapses; k++)
                        {
                            // Counts excitatory-to-excitatory synapses above 90% of the maximum
                            // weight, but the percentage below divides by all excitatory synapses,
                            // including those onto inhibitory targets.
                            if (_s[j, k] > IzhikevichSettings.MaxSynapticWeight * 0.9
                                && _post[j, k] < _numExcitatoryNeurons)
                            {
                                strongSynapses += 1;
                            }
                        }
                    }

                    // Example: 800 excitatory neurons with 100 synapses each and 4000 strong
                    // synapses give 4000 * 100 / 800 / 100 = 5 percent.
                    double strongSynapsesPercent = strongSynapses * 100.0 / _numExcitatoryNeurons / _numSynapses;

                    // probability of an inhibitory neuron to fire
                    int inhibitoryFirings = 0;
                    i = 1;
                    while (i < _N_firings)
                    {
                        if (_firings[i, 0] >= 0
                            && _firings[i, 1] >= _numExcitatoryNeurons)
                        {
                            inhibitoryFirings += 1;
                        }
                        i = i + 1;
                    }

                    // Raised before the windows shift, so handlers still see this second's times 0
                    // to 999 in _firings.
                    raise_OnOneSecondTickBeforeCleanup(s, excitatoryRate, strongSynapsesPercent,
                            (double)inhibitoryFirings / _numInhibitoryNeurons);

                    if (backgroundPattern != null)
                    {
                        // Runs once per simulated second, after the statistics and before the next
                        // second's GetNeuronFiringData call.
                        backgroundPattern.Reset();
                    }

                    //
                    // Move LTP time window to the left
                    //
                    i = 0;
                    // Copies columns 1000 to 1000 + _maxDelay into 0 to _maxDelay, so the last
                    // _maxDelay + 1 trace values become the history before millisecond 0 of the
                    // next second. With _maxDelay = 20, columns 1000-1020 move to 0-20.
                    while (i < _totalNeurons)
                    {
                        int j = 0;
                        while (j < (_maxDelay + 1))
                        {
                            _LTP[i, j] = _LTP[i, j + 1000];
                            j = j + 1;
                        }
                        i = i + 1;
                    }

                    // Finds the newest row at least _maxDelay ms before the next second's
                    // millisecond 0; rows after it can still deliver. With _maxDelay = 20, a spike
                    // at 985 is kept and becomes -15, and one at 980 is dropped.
                    int cutoff = _N_firings - 1;
                    while (1000 - _firings[cutoff, 0] < _maxDelay)
                    {
                        cutoff = cutoff - 1;
                    }

                    //
                    // Move firing time window to the left
                    //
                    int row = 1; // start to move from the index 1 (there's no beginning record in 0)
                    // Kept rows move to row 1 onward with 1000 subtracted, so their times become
                    // negative. With _N_firings = 50 and cutoff = 45, rows 46-49 become rows 1-4 and
                    // the count becomes 5.
                    while (row < (_N_firings - cutoff))
                    {
                        _firings[row, 0] = _firings[cutoff + row, 0] - 1000;
                        _firings[row, 1] = _firings[cutoff + row, 1];
                        row = row + 1;
                    }

                    _N_firings = _N_firings - cutoff;

                    int neuronIndex = 0;
                    // Only excitatory rows change: _sd decays by 0.9, then the decayed value plus
                    // a constant 0.01 is added to the weight, which is clamped to the range 0 to
                    // MaxSynapticWeight. Example: _sd = 0.5 becomes 0.45 and the weight rises by
                    // 0.46.
                    while (neuronIndex < _numExcitatoryNeurons)
                    {
                        int synapseIndex = 0;
                        while (synapseIndex < _numSynapses)
                        {
                            _sd[neuronIndex, synapseIndex] *= 0.9;
                            double deltaw = _sd[neuronIndex, synapseIndex] + 0.01;

                            _s[neuronIndex, synapseIndex] = _s[neuronIndex, synapseIndex] + deltaw;
                            if (_s[neuronIndex, synapseIndex] > IzhikevichSettings.MaxSynapticWeight)
                            {
                                _s[neuronIndex, synapseIndex] = IzhikevichSettings.MaxSynapticWeight;
                            }
                            if (_s[neuronIndex, synapseIndex] < 0.0)
                            {
                                _s[neuronIndex, synapseIndex] = 0.0;
                            }
                            synapseIndex = synapseIndex + 1;
                        }
                        neuronIndex = neuronIndex + 1;
                    }

                    // Raised after cleanup, when the times in _firings are relative to the next
                    // second and _s holds the updated weights.
                    raise_OnOneSecondTickAfterCleanup(s);
                    s = s + 1;
                }
                ret = 0;
            }

            return ret;
        }

        #endregion

        #region Public methods

        // overriden from NetworkBase
        public override int TotalConnections
        {
            get
            {
                // Every neuron has _numSynapses outgoing synapses, so each count is a plain
                // product, e.g. 100 * 1000 = 100000 for the default network.
                return _numSynapses * _totalNeurons;
            }
        }

        // overriden from NetworkBase
        public override int ExcitatoryConnections
        {
            get
            {
                return _numSynapses * _numExcitatoryNeurons;
            }
        }

        // overriden from NetworkBase
        public override int InhibitoryConnections
        {
            get
            {
                return _numSynapses * _numInhibitoryNeurons;
            }
        }

        public int SynapsesPerNeuron
        {
            get
            {
                return _numSynapses;
            }
        }

        /// <summary>
        /// Returns the live array, not a copy, so a caller's changes affect the network. A
        /// replacement needs at least _totalNeurons rows and _numSynapses columns, because
        /// RunNetwork and the file methods index up to those bounds.
        /// </summary>
        public int[,] PostSynapticConnections
        {
            get
            {
                return _post;
            }
            set
            {
                _post = value;
            }
        }

        /// <summary>
        /// Shares the live array in the same way; RunNetwork and the randomizers write into
        /// whatever array is set here.
        /// </summary>
        public double[,] SynapticWeights
        {
            get
            {
                return _s;
            }
            set
            {
                _s = value;
            }
        }

        /// <summary>
        /// Live per-neuron LTD traces as they stand after the latest simulated millisecond.
        /// </summary>
        public double[] LTDAmplitudes
        {
            get
            {
                return _LTD;
            }
        }

        public IzhikevichNetwork(int numExcitatory, int numInhibitory,
            int numSynapses, int maxDelay,
            uint seed)
        {
            // Every constructor delegates to Init and differs only in where the arguments come
            // from; this one takes the seed from the caller.
            Init(numExcitatory, numInhibitory, numSynapses, maxDelay, seed);
        }

        public IzhikevichNetwork(int numExcitatory, int numInhibitory,
                int numSynapses, int maxDelay)
        {
            // The seed is the current UTC file time cast to uint.
            uint seed = (uint)DateTime.Now.ToFileTimeUtc();

            Init(numExcitatory, numInhibitory, numSynapses, maxDelay, seed);
        }

        public IzhikevichNetwork()
        {
            uint seed = (uint)DateTime.Now.ToFileTimeUtc();

            // Defaults are 800 excitatory neurons, 200 inhibitory neurons, 100 synapses per neuron
            // and a maximum delay of 20.
            Init(800, 200, 100, 20, seed);
        }

        /// <summary>
        /// Writes one "time neuron" pair per line, each right-aligned to width 3. Without
        /// includeOverflow only times &gt;= 0 or exactly -_maxDelay (row 0) are written, and other
        /// negative carried-over times are left out.
        /// </summary>
        public override void SaveFiringsData(string filePath,
           [MarshalAs(UnmanagedType.U1)] bool includeOverflow)
        {
            // File.CreateText overwrites an existing file. Row 0 is written first, so
            // LoadFiringsData reads it back into row 0.
            using (var sw = File.CreateText(filePath))
            {
                for (int i = 0; i < _N_firings; i++)
                {
                    if (includeOverflow || _firings[i, 0] == -_maxDelay
                    || _firings[i, 0] >= 0)
                    {
                        sw.WriteLine("{0,3} {1,3}", _firings[i, 0], _firings[i, 1]);
                    }
                }
            }
        }

        public override void LoadFiringsData(string filePath)
        {
            using (var sr = File.OpenText(filePath))
            {
                // Reads pairs into rows from 0 upward and sets _N_firings to the number of
                // complete pairs. When ScanStream gives no value for the first item, the row is
                // not counted; when it gives none for the second item, an ArgumentException is
                // thrown.
                int i = 0;
                while (sr.Peek() >= 0)
                {
                    int j;
                    for (j = 0; j < 2; j++)
                    {
                        int? n = StreamIO.ScanStream<int>(sr);
                        if (!n.HasValue)
                        {
                            break;
                        }
                        _firings[i, j] = n.Value;
                    }

                    if (j == 0)
                    {
                        i = i - 1;
                    }
                    else if (j != 2)
                    {
                        throw new ArgumentException(string.Format("Error in line length. Expecting {0} items on this line.", 2));
                    }
                    i = i + 1;
                }
                _N_firings = i;
            }
        }

        public override void SaveNetworkState(string filePath)
        {
            // For each neuron it writes v and u, one line per synapse with target, weight and _sd,
            // _maxDelay lines of delay lists, the incoming synapse table, and then LTD with LTP
            // columns 0 to _maxDelay. The firing count and rows come last, with no final newline.
            using (var sw = File.CreateText(filePath))
            {
                for (int i = 0; i < _totalNeurons; i++)
                {
                    sw.WriteLine("{0,5:F3} {1,5:F3}", _v[i], _u[i]);
                    for (int j = 0; j < _numSynapses; j++)
                    {
                        sw.WriteLine("{0} {1,5:F3} {2,6:F5}", _post[i, j], _s[i, j], _sd[i, j]);
                    }
                    for (int d = 0; d < _maxDelay; d++)
                    {
                        sw.Write("{0}  ", _delays_length[i, d]);
                        for (int j = 0; j < _delays_length[i, d]; j++)
                        {
                            sw.Write("{0} ", _delays[i, d, j]);
                        }
                        sw.WriteLine();
                    }
                    sw.Write("{0}  ", _N_pre[i]);
                    for (int j = 0; j < _N_pre[i]; j++)
                    {
                        sw.Write("{0} {1} ", _I_pre[i, j], _D_pre[i, j]);
                    }
                    sw.WriteLine();
                    sw.Write(" {0,5:F4} ", _LTD[i]);
                    for (int j = 0; j <= _maxDelay; j++)
                    {
                        sw.Write("{0,5:F4} ", _LTP[i, j]);
                    }
                    sw.WriteLine();
                }
                sw.Write(" {0}", _N_firings);
                for (int i = 0; i < _N_firings; i++)
                {
                    sw.Write("{0} {1} ", _firings[i, 0], _firings[i, 1]);
                }
            }
        }

        // overriden from NetworkBase
        public override FiringEvent[] GetFiringsData(
           [MarshalAs(UnmanagedType.U1)] bool includeOverflow)
        {
            List<FiringEvent> firingEvents = new List<FiringEvent>();

            for (int i = 0; i < _N_firings; i++)
            {
                // Keeps only non-negative times unless includeOverflow is set, so, unlike
                // SaveFiringsData, this also drops the -_maxDelay row.
                if (includeOverflow || _firings[i, 0] >= 0)
                {
                    firingEvents.Add(new FiringEvent { Time = _firings[i, 0], NeuronIndex = _firings[i, 1], Label = EventLabel.Unspecified });
                }
            }

            return firingEvents.ToArray();
        }

        public void SavePostData(string filePath)
        {
            // Writes one line per neuron with its _numSynapses target indices separated by single
            // spaces, the layout LoadPostData reads.
            using (var sw = File.CreateText(filePath))
            {
                for (int i = 0; i < _totalNeurons; i++)
                {
                    for (int j = 0; j < _numSynapses; j++)
                    {
                        sw.Write(_post[i, j]);
                        if (j < _numSynapses - 1)
                        {
                            sw.Write(" ");
                        }
                        else
                        {
                            sw.WriteLine();
                        }
                    }
                }
            }
        }

        public void LoadPostData(string filePath)
        {
            using (var sr = File.OpenText(filePath))
            {
                // Reads _numSynapses integers per neuron in row order. When ScanStream runs out of
                // values it throws ArgumentException, and the rows already read stay overwritten.
                for (int i = 0; i < _totalNeurons; i++)
                {
                    int j;
                    for (j = 0; j < _numSynapses; j++)
                    {
                        int? n = StreamIO.ScanStream<int>(sr);
                        if (!n.HasValue)
                        {
                            break;
                        }
                        _post[i, j] = n.Value;
                    }
                    if (j < _numSynapses)
                    {
                        throw new ArgumentException(
                                string.Format(
                                    "Error in line length. Expecting {0} items on this line.",
                                    _numSynapses));
                    }
                }
            }
        }

        public void SaveSynapticData(string filePath)
        {
            using (var sw = File.CreateText(filePath))
            {
                for (int i = 0; i < _totalNeurons; i++)
                {
                    for (int j = 0; j < _numSynapses; j++)
                    {
                        // Weights are written with 3 decimals, so a save and reload rounds them,
                        // e.g. 0.12345 comes back as 0.123.
                        sw.Write("{0,5:F3}", _s[i, j]);
                        if (j < _numSynapses - 1)
                        {
                            sw.Write(" ");
                        }
                        else
                        {
                            sw.WriteLine();
                        }
                    }
                }
            }
        }

        public void LoadSynapticData(string filePath)
        {
            using (var sr = File.OpenText(filePath))
            {
                // Uses the same layout and error handling as LoadPostData, parsing doubles into
                // _s.
                for (int i = 0; i < _totalNeurons; i++)
                {
                    int j;
                    for (j = 0; j < _numSynapses; j++)
                    {
                        double? n = StreamIO.ScanStream<double>(sr);
                        if (!n.HasValue)
                        {
                            break;
                        }
                        _s[i, j] = n.Value;
                    }
                    if (j < _numSynapses)
                    {
                        throw new ArgumentException(
                                string.Format(
                                    "Error in line length. Expecting {0} items on this line.",
                                    _numSynapses));
                    }
                }
            }
        }

        public void RandomizeWeights(int range)
        {
            // Seeded from the clock cast to int.
            Random rand = new Random((int)DateTime.Now.ToFileTimeUtc());

            // excitatory neurons:
            for (int i = 0; i < _numExcitatoryNeurons; i++)
            {
                for (int j = 0; j < _numSynapses; j++)
                {
                    double sign;

                    if (rand.NextDouble() > .5)
                    {
                        sign = -1;
                    }
                    else
                    {
                        sign = 1;
                    }
                    double randomValue = rand.NextDouble() * range;
                    // Excitatory weights are 6 plus or minus a uniform value below range; with
                    // range = 2 they fall between 4 and 8, and the inhibitory ones below fall
                    // between -7 and -3.
                    _s[i, j] = sign * randomValue + 6.0;
                }
            }

            // inhibitory neurons:
            for (int i = _numExcitatoryNeurons; i < _totalNeurons; i++)
            {
                for (int j = 0; j < _numSynapses; j++)
                {
                    double sign;

                    if (rand.NextDouble() > .5)
                    {
                        sign = -1;
                    }
                    else
                    {
                        sign = 1;
                    }
                    double randomValue = rand.NextDouble() * range;
                    _s[i, j] = sign * randomValue - 5.0;
                }
            }
        }

        public void RandomizeWeights()
        {
            Random rand = new Random((int)DateTime.Now.ToFileTimeUtc());
            // Excitatory weights are uniform in [0, 10) and inhibitory weights in (-10, 0].
            for (int i = 0; i < _numExcitatoryNeurons; i++)
            {
                for (int j = 0; j < _numSynapses; j++)
                {
                    _s[i, j] = rand.NextDouble() * 10.0;
                }
            }
            for (int i = _numExcitatoryNeurons; i < _totalNeurons; i++)
            {
                for (int j = 0; j < _numSynapses; j++)
                {
                    _s[i, j] = -(rand.NextDouble() * 10.0);
                }
            }
        }

        public double[] GetLTPAmplitudes(int neuronIndex)
        {
            // Copies the 1001 columns from _maxDelay to _maxDelay + 1000, the span RunNetwork
            // writes for milliseconds 0 to 999 plus one step past the last; the final _maxDelay
            // entries of ret stay 0.
            int length = _maxDelay + 1001;
            double[] ret = new double[length];
            int j = 0;
            for (int i = _maxDelay; i < _maxDelay + 1001; i++)
            {
                ret[j] = _LTP[neuronIndex, i];
                j = j + 1;
            }
            return ret;
        }

        public void Shuffle()
        {
            Random rand = new Random();
            // Swaps the weight and _sd of every excitatory-to-excitatory synapse with those of a
            // randomly chosen excitatory-to-excitatory synapse. _post is left untouched and the
            // set of such weights is kept, while their placement is mixed.
            for (int i = 0; i < _numExcitatoryNeurons; i++)
            {
                for (int j = 0; j < _numSynapses; j++)
                {
                    if (_post[i, j] < _numExcitatoryNeurons)
                    {
                        // note is i and not _post (i, j). This means that
                        // we will iterate on all the inner synapses.
                        int id = (int)Math.Floor(rand.NextDouble() * _numExcitatoryNeurons);
                        int jd;
                        do
                        {
                            // Redraws the synapse index until it targets an excitatory neuron, so
                            // synapses onto inhibitory targets are never swapped.
                            jd = (int)Math.Floor(rand.NextDouble() * _numSynapses);
                        } while (_post[id, jd] >= _numExcitatoryNeurons);
                        double tmp = _s[id, jd];
                        double tmpD = _sd[id, jd];
                        _s[id, jd] = _s[i, j];
                        _sd[id, jd] = _sd[i, j];
                        _s[i, j] = tmp;
                        _sd[i, j] = tmpD;
                    }
                }
            }
        }

        /// <summary>
        /// Fills in IzhikevichSettings.MaxGroupFirings for the missing argument.
        /// </summary>
        public int FindPolychronousGroupsOriginalVersion(string tag, int nnum)
        {
            return FindPolychronousGroupsOriginalVersion(tag, IzhikevichSettings.MaxGroupFirings, nnum);
        }

        public int FindPolychronousGroupsFromTripletList(string tag, List<Triplet> triplets)
        {
            // Sums the count returned for each triplet; an empty list gives 0.
            int ret = 0;
            foreach (Triplet t in triplets)
            {
                ret += FindPolychronousGroupsFromTriplet(tag, t);
            }
            return ret;
        }

        #endregion

        #region IDisposable functions

        /// <summary>
        /// Holds nothing to release; Dispose() calls it with true and then suppresses finalization.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
