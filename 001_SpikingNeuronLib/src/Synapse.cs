namespace SpikingNeuronLib
{
    /// <summary>
    /// Synaptic weight limits, in mV.
    /// </summary>
    public static class Synapse
    {
        /// <summary>
        /// Synaptic weights range over 0..10 mV.
        /// </summary>
        public const double MaximumSynapticWeightUpperBound = 10.0;
    }

    /// <summary>
    /// Module-wide settings of the Izhikevich network.
    /// </summary>
    public static class IzhikevichSettings
    {
        /// <summary>
        /// The maximum synaptic weight, mV.
        /// </summary>
        public const double MaxSynapticWeight = Synapse.MaximumSynapticWeightUpperBound;

        /// <summary>
        /// Default maximum number of firings recorded in one polychronous group search try.
        /// </summary>
        public const int MaxGroupFirings = 1000;
    }
}
