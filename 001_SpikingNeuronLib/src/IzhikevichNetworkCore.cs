using System;
using System.Collections.Generic;
using System.IO;

namespace SpikingNeuronLib
{
    public partial class IzhikevichNetwork
    {
        #region Protected members

        /// <summary>
        /// In a polychronous group search, an excitatory spike that arrives at most this many ms
        /// before a firing is taken as one of its causes (a group link).
        /// </summary>
        protected const int PNGLinkWindow = 5;

        #endregion

        #region Protected methods

        /// <summary>
        /// Allocates and fills the network: regular-spiking excitatory and fast-spiking
        /// inhibitory neurons at rest, numSynapses distinct random targets per neuron (never
        /// itself; inhibitory neurons target excitatory neurons only), weights 6 and -5, and the
        /// delays of CreateDelayMatrix.
        /// </summary>
        protected void Init(int numExcitatory, int numInhibitory, int numSynapses, int maxDelay, uint seed)
        {
            Random rand = new Random((int)seed);

            _numExcitatoryNeurons = numExcitatory;
            _numInhibitoryNeurons = numInhibitory;
            _totalNeurons = numExcitatory + numInhibitory;
            _numSynapses = numSynapses;
            _maxDelay = maxDelay;

            _a = new double[_totalNeurons];
            _d = new double[_totalNeurons];
            _v = new double[_totalNeurons];
            _u = new double[_totalNeurons];
            for (int i = 0; i < _totalNeurons; i++)
            {
                _a[i] = i < _numExcitatoryNeurons ? 0.02 : 0.1;
                _d[i] = i < _numExcitatoryNeurons ? 8 : 2;
                _v[i] = -65;
                _u[i] = 0.2 * _v[i];
            }

            _post = new int[_totalNeurons, _numSynapses];
            _s = new double[_totalNeurons, _numSynapses];
            _sd = new double[_totalNeurons, _numSynapses];
            for (int i = 0; i < _totalNeurons; i++)
            {
                for (int j = 0; j < _numSynapses; j++)
                {
                    int r;
                    bool exists;
                    do
                    {
                        r = i < _numExcitatoryNeurons ? rand.Next(_totalNeurons) : rand.Next(_numExcitatoryNeurons);
                        exists = r == i;
                        for (int k = 0; k < j; k++)
                        {
                            exists |= _post[i, k] == r;
                        }
                    } while (exists);

                    _post[i, j] = r;
                    _s[i, j] = i < _numExcitatoryNeurons ? 6.0 : -5.0;
                }
            }

            int[][] delays = CreateDelayMatrix(_numSynapses, _maxDelay, _numExcitatoryNeurons, _numInhibitoryNeurons);
            _delays = new short[_totalNeurons, _maxDelay, _numSynapses];
            _delays_length = new short[_totalNeurons, _maxDelay];
            for (int i = 0; i < _totalNeurons; i++)
            {
                for (int j = 0; j < _numSynapses; j++)
                {
                    // a delay of d ms is listed under d - 1; a slot that CreateDelayMatrix leaves at
                    // 0 (M not a multiple of D) takes the shortest delay
                    int d = Math.Max(delays[i][j] - 1, 0);
                    _delays[i, d, _delays_length[i, d]++] = (short)j;
                }
            }

            var incoming = NewIncomingLists();
            for (int i = 0; i < _totalNeurons; i++)
            {
                for (int d = 0; d < _maxDelay; d++)
                {
                    for (int k = 0; k < _delays_length[i, d]; k++)
                    {
                        int synapse = _delays[i, d, k];
                        incoming[_post[i, synapse]].Add(new int[] { i, d, synapse });
                    }
                }
            }
            SetPresynapticLists(incoming);

            _LTP = new double[_totalNeurons, 1001 + _maxDelay];
            _LTD = new double[_totalNeurons];

            _N_firings_max = 100000;
            _firings = new int[_N_firings_max, 2];
            _firings[0, 0] = -_maxDelay;
            _firings[0, 1] = 0;
            _N_firings = 1;

            _initialized = true;
        }

        List<int[]>[] NewIncomingLists()
        {
            var incoming = new List<int[]>[_totalNeurons];
            for (int i = 0; i < _totalNeurons; i++)
            {
                incoming[i] = new List<int[]>();
            }
            return incoming;
        }

        /// <summary>
        /// Fills _N_pre, _I_pre, _D_pre and _sd_pre from one list per neuron of its incoming
        /// connections, each given as { source neuron, delay, synapse index of the source }.
        /// </summary>
        void SetPresynapticLists(List<int[]>[] incoming)
        {
            int maxPre = 0;
            foreach (var lst in incoming)
            {
                maxPre = Math.Max(maxPre, lst.Count);
            }

            _N_pre = new int[_totalNeurons];
            _I_pre = new int[_totalNeurons, maxPre];
            _D_pre = new int[_totalNeurons, maxPre];
            _sd_pre = new ValueType[_totalNeurons, maxPre];
            for (int i = 0; i < _totalNeurons; i++)
            {
                _N_pre[i] = incoming[i].Count;
                for (int j = 0; j < incoming[i].Count; j++)
                {
                    int[] c = incoming[i][j];
                    _I_pre[i, j] = c[0];
                    _D_pre[i, j] = c[1];
                    _sd_pre[i, j] = new ArrayRef(c[0], c[2]);
                }
            }
        }

        /// <summary>
        /// Follows the activity of a quiet copy of the network (all neurons at rest, no
        /// background) after the anchor neurons fire at the given times, and reports it as a
        /// group through OnFoundPNG if any other neuron fires. Returns 1 for a group, else 0.
        /// </summary>
        protected int RunPNGTry(string tag, int groupNumber, int tryNumber, int maxFirings, int neuronID,
            int[] anchorNeurons, int[] anchorTimes)
        {
            double[] v = new double[_totalNeurons];
            double[] u = new double[_totalNeurons];
            double[] I = new double[_totalNeurons];
            bool[] forced = new bool[_totalNeurons];
            for (int i = 0; i < _totalNeurons; i++)
            {
                v[i] = -65;
                u[i] = 0.2 * v[i];
            }

            var times = new List<int>();
            var neurons = new List<int>();
            var isAnchor = new List<bool>();
            int lastAnchorTime = 0;
            foreach (int t in anchorTimes)
            {
                lastAnchorTime = Math.Max(lastAnchorTime, t);
            }

            // runs while spikes are in flight, and for the link window after the last delivery,
            // in which a neuron that a late spike drives can still fire
            int lastFiring = 0;
            for (int t = 0; t < 1000 && (t <= lastAnchorTime || t < lastFiring + _maxDelay + PNGLinkWindow) && times.Count < maxFirings; t++)
            {
                for (int k = 0; k < anchorNeurons.Length; k++)
                {
                    if (anchorTimes[k] == t)
                    {
                        v[anchorNeurons[k]] = 30;
                        forced[anchorNeurons[k]] = true;
                    }
                }

                for (int i = 0; i < _totalNeurons && times.Count < maxFirings; i++)
                {
                    I[i] = 0;
                    if (v[i] >= 30)
                    {
                        v[i] = -65;
                        u[i] += _d[i];
                        times.Add(t);
                        neurons.Add(i);
                        isAnchor.Add(forced[i]);
                        forced[i] = false;
                        lastFiring = t;
                    }
                }

                // deliver the spikes whose delay expires now, as RunNetwork does
                for (int m = times.Count - 1; m >= 0 && t - times[m] < _maxDelay; m--)
                {
                    int pre = neurons[m], age = t - times[m];
                    for (int k = 0; k < _delays_length[pre, age]; k++)
                    {
                        int synapse = _delays[pre, age, k];
                        I[_post[pre, synapse]] += _s[pre, synapse];
                    }
                }

                for (int i = 0; i < _totalNeurons; i++)
                {
                    double vi = v[i];
                    v[i] = ((vi * 0.04 + 5) * vi + 140 - u[i] + I[i]) * 0.5 + vi;
                    vi = v[i];
                    v[i] = ((vi * 0.04 + 5) * vi + 140 - u[i] + I[i]) * 0.5 + vi;
                    u[i] = (v[i] * 0.2 - u[i]) * _a[i] + u[i];
                }
            }

            if (!isAnchor.Contains(false))
            {
                return 0;
            }

            // link each firing to the excitatory firings whose spikes reached it just before
            var links = new List<int[]>();
            int[] layers = new int[times.Count];
            for (int p = 0; p < times.Count; p++)
            {
                layers[p] = 1;
                if (isAnchor[p])
                {
                    continue;
                }

                int layer = 0;
                for (int q = p - 1; q >= 0 && times[p] - times[q] <= _maxDelay + PNGLinkWindow; q--)
                {
                    int pre = neurons[q];
                    for (int d = 0; pre < _numExcitatoryNeurons && d < _maxDelay; d++)
                    {
                        int arrival = times[q] + d;
                        for (int k = 0; k < _delays_length[pre, d]; k++)
                        {
                            if (_post[pre, _delays[pre, d, k]] == neurons[p]
                                && arrival < times[p] && arrival >= times[p] - PNGLinkWindow)
                            {
                                links.Add(new int[] { pre, neurons[p], d, layers[q] + 1 });
                                layer = Math.Max(layer, layers[q] + 1);
                            }
                        }
                    }
                }
                layers[p] = Math.Max(layer, 1);
            }

            int[,] groupLinks = new int[links.Count, 4];
            for (int l = 0; l < links.Count; l++)
            {
                for (int c = 0; c < 4; c++)
                {
                    groupLinks[l, c] = links[l][c];
                }
            }

            raise_OnFoundPNG(tag, groupNumber, tryNumber, 0, times.Count, neuronID,
                new PNGData(links.Count, neurons.ToArray(), times.ToArray(), groupLinks));
            return 1;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Reads back a network state written by SaveNetworkState into a network of the same
        /// sizes, and rebuilds the references of the incoming connections to their synapses.
        /// </summary>
        public override void LoadNetworkState(string filePath)
        {
            var incoming = NewIncomingLists();

            using (var sr = File.OpenText(filePath))
            {
                for (int i = 0; i < _totalNeurons; i++)
                {
                    _v[i] = StreamIO.ScanStreamForType<double>(sr);
                    _u[i] = StreamIO.ScanStreamForType<double>(sr);
                    for (int j = 0; j < _numSynapses; j++)
                    {
                        _post[i, j] = StreamIO.ScanStreamForType<int>(sr);
                        _s[i, j] = StreamIO.ScanStreamForType<double>(sr);
                        _sd[i, j] = StreamIO.ScanStreamForType<double>(sr);
                    }
                    for (int d = 0; d < _maxDelay; d++)
                    {
                        _delays_length[i, d] = StreamIO.ScanStreamForType<short>(sr);
                        for (int j = 0; j < _delays_length[i, d]; j++)
                        {
                            _delays[i, d, j] = StreamIO.ScanStreamForType<short>(sr);
                        }
                    }
                    int numPre = StreamIO.ScanStreamForType<int>(sr);
                    for (int j = 0; j < numPre; j++)
                    {
                        int pre = StreamIO.ScanStreamForType<int>(sr);
                        incoming[i].Add(new int[] { pre, StreamIO.ScanStreamForType<int>(sr), 0 });
                    }
                    _LTD[i] = StreamIO.ScanStreamForType<double>(sr);
                    for (int j = 0; j <= _maxDelay; j++)
                    {
                        _LTP[i, j] = StreamIO.ScanStreamForType<double>(sr);
                    }
                }

                _N_firings = StreamIO.ScanStreamForType<int>(sr);
                for (int i = 0; i < _N_firings; i++)
                {
                    _firings[i, 0] = StreamIO.ScanStreamForType<int>(sr);
                    _firings[i, 1] = StreamIO.ScanStreamForType<int>(sr);
                }
            }

            // the synapse of each incoming connection: the source's synapse of that delay onto it
            for (int i = 0; i < _totalNeurons; i++)
            {
                foreach (int[] c in incoming[i])
                {
                    for (int k = 0; k < _delays_length[c[0], c[1]]; k++)
                    {
                        if (_post[c[0], _delays[c[0], c[1], k]] == i)
                        {
                            c[2] = _delays[c[0], c[1], k];
                        }
                    }
                }
            }
            SetPresynapticLists(incoming);
        }

        /// <summary>
        /// Searches the groups anchored on neuron nnum: every combination of three of its strong
        /// excitatory inputs (weight above 95% of the maximum) is one try, the three sources
        /// firing so that their spikes reach nnum in the same ms. Returns the number of groups.
        /// </summary>
        public int FindPolychronousGroupsOriginalVersion(string tag, int maxFirings, int nnum)
        {
            var sources = new List<int>();
            var sourceDelays = new List<int>();
            for (int j = 0; j < _N_pre[nnum]; j++)
            {
                ArrayRef synapse = (ArrayRef)_sd_pre[nnum, j];
                if (_I_pre[nnum, j] < _numExcitatoryNeurons
                    && _s[synapse.X, synapse.Y] > 0.95 * IzhikevichSettings.MaxSynapticWeight)
                {
                    sources.Add(_I_pre[nnum, j]);
                    sourceDelays.Add(_D_pre[nnum, j]);
                }
            }

            int groups = 0, tries = 0;
            for (int i1 = 0; i1 < sources.Count; i1++)
            {
                for (int i2 = i1 + 1; i2 < sources.Count; i2++)
                {
                    for (int i3 = i2 + 1; i3 < sources.Count; i3++)
                    {
                        int latest = Math.Max(sourceDelays[i1], Math.Max(sourceDelays[i2], sourceDelays[i3]));
                        int[] anchors = { sources[i1], sources[i2], sources[i3] };
                        int[] times = { latest - sourceDelays[i1], latest - sourceDelays[i2], latest - sourceDelays[i3] };
                        groups += RunPNGTry(tag, groups, tries, maxFirings, nnum, anchors, times);
                        tries++;
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// Fires the triplet's three neurons at their event times less the earliest one and
        /// reports the group that follows. Returns 1 for a group, else 0.
        /// </summary>
        public int FindPolychronousGroupsFromTriplet(string tag, Triplet triplet)
        {
            int earliest = Math.Min(triplet.First.Time, Math.Min(triplet.Second.Time, triplet.Third.Time));
            int[] anchors = { triplet.First.NeuronIndex, triplet.Second.NeuronIndex, triplet.Third.NeuronIndex };
            int[] times = { triplet.First.Time - earliest, triplet.Second.Time - earliest, triplet.Third.Time - earliest };

            return RunPNGTry(tag, 0, 0, IzhikevichSettings.MaxGroupFirings, triplet.Third.NeuronIndex, anchors, times);
        }

        #endregion
    }
}
