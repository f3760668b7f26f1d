namespace SpikingNeuronLib
{
    /// <summary>
    /// Each millisecond one random neuron fires.
    /// </summary>
    public class SingleRandomBackgroundPatternGenerator : PatternGenerator
    {
        public SingleRandomBackgroundPatternGenerator(int totalNeurons)
            : base(totalNeurons)
        {
            _neuronFiringData = new int[1000][];
            // The array must be allocated before Reset, because ClearNeuronDataArray writes into
            // it.
            Reset();
        }

        public override void Reset()
        {
            int
                t, // time index
                i; // index

            ClearNeuronDataArray();

            for (t = 0; t < 1000; t++)
            {
                // Returns a value in [0, _totalNeurons); a zero or negative total makes
                // Random.Next throw.
                i = _random.Next(_totalNeurons);

                // _neuronFiringData holds a single random neuron index for each millisecond
                //
                _neuronFiringData[t] = new int[] { 
                    i
                };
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
