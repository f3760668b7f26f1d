using System.Collections.Generic;

namespace SpikingNeuronLib
{
    /// <summary>
    /// Selects a random neuron to fire at specified times. Never fires neurons from the 
    /// input pattern, which is specified in the constructor. 
    /// </summary>
    public class FixedBackgroundPatternGenerator : PatternGenerator
    {
        /// <summary>
        /// Determines which neurons should not be fired, regardless of timing.
        /// </summary>
        protected HashSet<int>
            _inputPatternNeurons;

        /// <summary>
        /// A time slot membership in the set determines if a random neuron fires at this 
        /// particular millisecond. If 'null' then a random neuron fires at all times.
        /// </summary>
        protected HashSet<int>
            _randomFiringTimes;

        /// <summary>
        /// The input pattern is not allowed to fire a neuron in a background pattern. To 
        /// prevent this from firing, the input firing information is loaded into a hashset, 
        /// so we can check for inclusion instead of iterating over the entire input pattern 
        /// repeatedly.
        /// </summary>
        protected HashSet<int> CreateInputNeuronSet(Pattern inputPattern)
        {
            int
                idx;
            List<FiringEvent>
                eventList;
            HashSet<int>
                hashSet = null;

            // A null pattern gives a null set, which Reset reads as "exclude nothing".
            if (inputPattern != null)
            {
                eventList = inputPattern.EventList;
                hashSet = new HashSet<int>();

                for (idx = 0; idx < eventList.Count; idx++)
                {
                    hashSet.Add(eventList[idx].NeuronIndex);
                }
            }

            return hashSet;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="totalNeurons">
        /// Total neurons in the network to choose from.
        /// </param>
        /// <param name="firingTimes">
        /// List of time slots when random firing should occur.
        /// </param>
        /// <param name="inputPattern">
        /// Input pattern (stimulus). Neurons in the pattern are not allowed to fire in a 
        /// background activity. If not specified (set to 'null'), then no checks are made. 
        /// </param>
        public FixedBackgroundPatternGenerator(int totalNeurons, 
            List<int> firingTimes, Pattern inputPattern)
            : base(totalNeurons)
        {
            _neuronFiringData = new int[1000][];

            _inputPatternNeurons = CreateInputNeuronSet(inputPattern);
            // The set must be filled before Reset, because Reset reads it to decide which slots
            // fire.
            SetRandomFiringTimes(firingTimes);
            Reset();
        }

        /// <summary>
        /// Set firing times to use: a random neuron (but not one from the input pattern) 
        /// fires at each of the listed time slots.
        /// </summary>
        public void SetRandomFiringTimes(List<int> firingTimes)
        {
            // The set is allocated on first use and then reused, so firing times are replaced
            // rather than added. A null list makes UnionWith throw.
            if (_randomFiringTimes == null)
            {
                _randomFiringTimes = new HashSet<int>();
            }

            _randomFiringTimes.Clear();
            _randomFiringTimes.UnionWith(firingTimes);
        }

        public override void Reset()
        {
            int
                i; // index to _neuronFiringData
            int
                r; // random neuron index
            var
                hashSet = _randomFiringTimes;

            ClearNeuronDataArray();

            for (i = 0; i < 1000; i++)
            {
                int[]
                    cell = null;

                if (hashSet == null || hashSet.Contains(i))
                {
                    if (_inputPatternNeurons != null)
                    {
                        // If every index in [0, _totalNeurons) is in the pattern, this loop never
                        // ends.
                        do
                        {
                            r = _random.Next(_totalNeurons);
                        }
                        while (_inputPatternNeurons.Contains(r));   // no background firings 
                                                                    // in any of the pattern neurons
                    }
                    else
                    {
                        r = _random.Next(_totalNeurons);
                    }

                    // we need a cell to point _neuronFiringData[i] to: if there is no 
                    // firing at this time slot, the cell pointer is null
                    //
                    cell = new int[] { r };
                }

                // Slots not in the time set keep null, so Select returns null there.
                _neuronFiringData[i] = cell;
            }
        }

        /// <summary>
        /// Return the neuron firing data for the specified millisecond.
        /// </summary>
        public override int[] Select(int msec)
        {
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
