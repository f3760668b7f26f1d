namespace SpikingNeuronLib
{
    /// <summary>
    /// Contains the firing events and group links of a discovered PNG.
    /// </summary>
    public class PNGData
    {
        /// <summary>
        /// Number of connections
        /// </summary>
        protected int
            _numberOfLinks;

        /// <summary>
        /// Neuron index within the firing event.
        /// </summary>
        protected int[]
            _neurons;

        /// <summary>
        /// Firing times.
        /// </summary>
        protected int[]
            _firingTimes;

        /// <summary>
        /// [preIndex,post,delay,layer]
        /// </summary>
        protected int[,]
            _groupLinks;

        /// <summary>
        /// The arrays are stored by reference, so later changes by the caller show through.
        /// </summary>
        public PNGData(int numberOfLinks, int[] neurons, int[] firingTimes, int[,] groupLinks)
        {
            _numberOfLinks = numberOfLinks;
            _neurons = neurons;
            _firingTimes = firingTimes;
            _groupLinks = groupLinks;
        }

        /// <summary>
        /// Return firing events as a structure array.
        /// </summary>
        public FiringEvent[] GetPNGEvents(int numberOfEvents)
        {
            int
                idx;
            // numberOfEvents must not exceed the length of _neurons or _firingTimes; neurons and
            // times are paired by index.
            FiringEvent[]
                events = new FiringEvent[numberOfEvents];

            for (idx = 0; idx < numberOfEvents; idx++)
            {
                events[idx] = new FiringEvent { Time = _firingTimes[idx], NeuronIndex = _neurons[idx], Label = EventLabel.Unspecified };
            }

            return events;
        }

        /// <summary>
        /// Return group synaptic links as a structure array.
        /// </summary>
        public GroupLink[] GetPNGLinks()
        {
            int
                idx;

            GroupLink[]
                links = new GroupLink[_numberOfLinks];

            for (idx = 0; idx < _numberOfLinks; idx++)
            {
                // Columns are read as 0 = pre, 1 = post, 2 = delay, 3 = layer; the array needs at
                // least _numberOfLinks rows.
                links[idx] = new GroupLink(_groupLinks[idx, 0], _groupLinks[idx, 1], _groupLinks[idx, 2], _groupLinks[idx, 3]);
            }

            return links;
        }
    }
}
