using System;

namespace SpikingNeuronLib
{
    /// <summary>
    /// Generator protocol.
    /// </summary>
    public abstract class PatternGenerator
    {
        /// <summary>
        /// Total number of neurons in the network to be simulated.
        /// </summary>
        protected int
            _totalNeurons;

        /// <summary>
        /// _random (created here) is handed down to the derived classes.
        /// </summary>
        protected Random
            _random;

        /// <summary>
        /// Background stimulating pattern.
        /// </summary>
        protected int[][]
            _neuronFiringData;

        /// <summary>
        /// Should be called once only before simulation start.
        /// </summary>
        public abstract void Reset();

        /// <summary>
        /// Return the neuron firing data for the specified millisecond.
        /// </summary>
        public abstract int[] Select(int msec);

        /// <summary>
        /// Return the entire pattern.
        /// </summary>
        /// <param name="sec">
        /// Unused.
        /// </param>
        public abstract int[][] GetNeuronFiringData(int sec);

        /// <summary>
        /// Method to be called from descendant class reset.
        /// </summary>
        protected void ClearNeuronDataArray()
        {
            int
                i; // index

            // Slots are assumed to be 1000 milliseconds long; derived classes must allocate
            // _neuronFiringData with 1000 entries before calling this.
            for (i = 0; i < 1000; i++)
            {
                _neuronFiringData[i] = null;
            }
        }

        public PatternGenerator(int totalNeurons)
        {
            _totalNeurons = totalNeurons;

            // derived classes inherit this
            //
            _random = new Random((int)DateTime.Now.ToFileTimeUtc());
        }
    }
}
