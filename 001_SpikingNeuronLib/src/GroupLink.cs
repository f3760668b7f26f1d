namespace SpikingNeuronLib
{
    /// <summary>
    /// Structure that encodes a synaptic link within a neuron firing group: pre- and 
    /// post-synaptic neuron indices, delay and layer. It is a counterpart to the 
    /// FiringEvent type.
    /// </summary>
    public struct GroupLink
    {
        /// <summary>
        /// Neuron index.
        /// </summary>
        private int
            _PresynapticIndex;

        /// <summary>
        /// Property PresynapticIndex: gets and sets the pre-synaptic neuron index.
        /// </summary>
        public int PresynapticIndex
        {
            get
            {
                return _PresynapticIndex;
            }
            set
            {
                _PresynapticIndex = value;
            }
        }

        /// <summary>
        /// Neuron index.
        /// </summary>
        private int
            _PostsynapticIndex;

        /// <summary>
        /// Property PostsynapticIndex: gets and sets the post-synaptic neuron index.
        /// </summary>
        public int PostsynapticIndex
        {
            get
            {
                return _PostsynapticIndex;
            }
            set
            {
                _PostsynapticIndex = value;
            }
        }

        /// <summary>
        /// Delay, ms.
        /// </summary>
        private int
            _Delay;

        /// <summary>
        /// Property Delay: gets and sets the Delay.
        /// </summary>
        public int Delay
        {
            get
            {
                return _Delay;
            }
            set
            {
                _Delay = value;
            }
        }

        /// <summary>
        /// Firing layer offset within the group firing zone.
        /// </summary>
        private int
            _Layer;

        /// <summary>
        /// Property Layer: gets and sets the Layer.
        /// </summary>
        public int Layer
        {
            get
            {
                return _Layer;
            }
            set
            {
                _Layer = value;
            }
        }

        /// <summary>
        /// A plain value type; fields are stored exactly as given, with no range checks.
        /// </summary>
        public GroupLink(int presynapticIndex, int postsynapticIndex, int delay, int layer)
        {
            _PresynapticIndex = presynapticIndex;
            _PostsynapticIndex = postsynapticIndex;
            _Delay = delay;
            _Layer = layer;
        }

        public override string ToString()
        {
            // The output order is pre, post, delay, layer, matching the row order of
            // PNGData._groupLinks.
            return string.Format("({0}, {1}, {2}, {3})", _PresynapticIndex, _PostsynapticIndex,
                _Delay, _Layer);
        }
    }
}
