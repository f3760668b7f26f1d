namespace SpikingNeuronLib
{
    /// <summary>
    /// Structure that encodes a single neuron firing: the time (ms), the neuron index and the
    /// label of the event. It is a counterpart to the GroupLink type.
    /// </summary>
    public struct FiringEvent
    {
        /// <summary>
        /// Firing time, ms.
        /// </summary>
        public int Time { get; set; }

        /// <summary>
        /// Index of the neuron that fired.
        /// </summary>
        public int NeuronIndex { get; set; }

        /// <summary>
        /// Label of the event (foreground, background, internal or unspecified).
        /// </summary>
        public EventLabel Label { get; set; }
    }
}
