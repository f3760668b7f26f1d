using System;
using System.Collections.Generic;

namespace SpikingNeuronLib
{
    /// <summary>
    /// Produce firing statistics according to a given firing rate: some neurons may go 
    /// silent for a while, while occassionaly fire more than once in 1 ms. Output 
    /// Poisson process firings.
    /// </summary>
    public class PoissonProcessPatternGenerator : PatternGenerator
    {
        /// <summary>
        /// Background discharge frequency, in Hz.
        /// </summary>
        protected int
            _frequency;

        /// <summary>
        /// Offset of the next firing.
        /// </summary>
        protected int[]
            _offsets;

        /// <summary>
        /// Neurons that are not allowed to fire in background: exclusion set.
        /// </summary>
        protected HashSet<int>
            _excludeSet;

        /// <summary>
        /// Next interspiking interval definition.
        /// </summary>
        protected int NextISI(int freq)
        {
            // Inverse-transform sampling of an exponential interval with mean 1000/freq ms; for
            // example, 10 Hz gives a mean of 100 ms. NextDouble can return 0, and Log(0) is
            // -infinity, so the cast gives an undefined int.
            return (int)Math.Round(Math.Log(_random.NextDouble()) / (-freq / 1000.0));
        }

        /// <summary>
        /// Initialization - common to all overloaded constructors.
        /// </summary>
        protected void Initialise(int totalNeurons, int frequency, List<int> excludedNeurons)
        {
            int
                idx;

            _neuronFiringData = new int[1000][];

            if (excludedNeurons != null)
            {
                _excludeSet = new HashSet<int>();
                _excludeSet.UnionWith(excludedNeurons);

            }

            // Each neuron's offset holds its last firing time within the previous second; 1000
            // starts every timer at 0.
            _offsets = new int[totalNeurons];

            for (idx = 0; idx < totalNeurons; idx++)
            {
                // Starting at 1000 means the first raster counts from t=0.
                _offsets[idx] = 1000;
            }

            CreateOneSecondRaster(_offsets, frequency);
        }

        /// <summary>
        /// Creates one second of Poisson process firings.
        /// </summary>
        protected void CreateOneSecondRaster(int[] offsets, int freq)
        {
            int
                timer,
                n;

            Dictionary<int, List<int>>
                firingsByTime = new Dictionary<int, List<int>>();

            List<int>
                lst;

            if (freq > 0)
            {
                for (n = 0; n < offsets.Length; n++)
                {
                    if (_excludeSet == null || _excludeSet.Contains(n) == false)
                    {
                        // Carries the last interval across seconds. A last firing at 950 gives a
                        // timer of -50, so the next spike lands 50 ms early, and times still below
                        // 0 are dropped.
                        timer = offsets[n] - 1000;

                        while (timer < 1000)
                        {
                            // An interval of 0 is possible after rounding, so a neuron can fire
                            // twice in the same millisecond and be listed twice.
                            timer += NextISI(freq);

                            if (timer >= 1000)
                            {
                                break;
                            }

                            if (timer >= 0)
                            {
                                // Only firings inside the second are recorded, so the offset stays
                                // at the last one; a neuron that does not fire keeps its old
                                // offset, which then drifts back by 1000 at the next Reset.
                                offsets[n] = timer;

                                if (firingsByTime.ContainsKey(timer))
                                {
                                    lst = firingsByTime[timer];
                                }
                                else
                                {
                                    lst = new List<int>();
                                    firingsByTime.Add(timer, lst);
                                }

                                lst.Add(n);
                            }
                        }
                    }
                }
            }

            // This runs even when freq is 0, so a zero rate leaves every slot null.
            ClearNeuronDataArray();

            int
                t;

            if (firingsByTime.Count > 0)
            {
                // firingsByTime: int => List<int>
                foreach (var kvp in firingsByTime)
                {
                    t = kvp.Key;
                    lst = kvp.Value;

                    if (lst.Count > 0)
                    {
                        _neuronFiringData[t] = lst.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="totalNeurons">
        /// Total neurons in the network to choose from.
        /// </param>
        /// <param name="frequency">
        /// Background discharge frequency, in Hz.
        /// </param>
        /// <param name="excludedNeurons">
        /// Neurons in the input pattern, that are not allowed to fire in background activity.
        /// If 'null', then no checks are made.
        /// </param>
        public PoissonProcessPatternGenerator(int totalNeurons, int frequency, List<int> excludedNeurons)
            : base(totalNeurons)
        {
            _frequency = frequency;

            Initialise(totalNeurons, frequency, excludedNeurons);
        }

        public PoissonProcessPatternGenerator(int totalNeurons, int frequency)
            : base(totalNeurons)
        {
            _frequency = frequency;

            Initialise(totalNeurons, frequency, null);
        }

        public override void Reset()
        {
            // Each Reset draws the next second, continuing from the offsets left by the previous
            // one.
            CreateOneSecondRaster(_offsets, _frequency);
        }

        /// <summary>
        /// Get current millisecond pattern; 'null' if no activity is present.
        /// </summary>
        public override int[] Select(int msec)
        {
            // null means no background firing in that millisecond.
            return _neuronFiringData[msec];
        }

        /// <summary>
        /// Return the entire pattern.
        /// </summary>
        public override int[][] GetNeuronFiringData(int sec)
        {
            return _neuronFiringData;
        }
    }
}
