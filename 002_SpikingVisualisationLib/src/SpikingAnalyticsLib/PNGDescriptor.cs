using System;
using System.Collections.Generic;
using System.Linq;
using SpikingNeuronLib;

namespace SpikingAnalyticsLib
{
    /// <summary>
    /// A polychronous group as OnFoundPNG reports it: its PNG data and its number of firings.
    /// </summary>
    public class PNGDescriptor
    {
        readonly PNGData _pngData;
        readonly int _numberOfEvents;

        public PNGDescriptor(PNGData pngData, int numberOfEvents)
        {
            _pngData = pngData;
            _numberOfEvents = numberOfEvents;
        }

        /// <summary>
        /// One entry per link: ((time, neuron) of the presynaptic firing, (time, neuron) of the
        /// postsynaptic firing, delay, layer). The postsynaptic firing is the first of that neuron
        /// that a spike of the presynaptic neuron reaches before it, the presynaptic firing the
        /// latest one whose spike does.
        /// </summary>
        public Tuple<Tuple<int, int>, Tuple<int, int>, double, double>[] LinkedEvents
        {
            get
            {
                FiringEvent[] events = _pngData.GetPNGEvents(_numberOfEvents);
                var linked = new List<Tuple<Tuple<int, int>, Tuple<int, int>, double, double>>();

                foreach (GroupLink link in _pngData.GetPNGLinks())
                {
                    foreach (FiringEvent post in events.Where(e => e.NeuronIndex == link.PostsynapticIndex))
                    {
                        var pre = events.Where(e => e.NeuronIndex == link.PresynapticIndex && e.Time + link.Delay < post.Time).ToList();
                        if (pre.Count > 0)
                        {
                            int preTime = pre.Max(e => e.Time);
                            linked.Add(Tuple.Create(Tuple.Create(preTime, link.PresynapticIndex), Tuple.Create(post.Time, post.NeuronIndex), (double)link.Delay, (double)link.Layer));
                            break;
                        }
                    }
                }

                return linked.ToArray();
            }
        }
    }
}
