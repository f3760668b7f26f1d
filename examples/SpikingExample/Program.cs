/*
 * Sets up a network and runs it with random background firings and a four-event stimulus. It then
 * searches the first three neurons for polychronous groups and saves the first group found as a
 * picture. Found groups reach Main only through the OnFoundPNG handler.
 */
using System;
using System.IO;
using System.Linq;
using SpikingAnalyticsLib;
using SpikingNeuronLib;
using SpikingVisualisationLib;

namespace SpikingExample
{
    /// <summary>
    /// Runs the default Izhikevich network for 2 s, searches a few neurons for polychronous groups
    /// and saves the first group found as a PNG picture (the file named on the command line).
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Resolving to a full path keeps Path.GetDirectoryName from giving an empty folder for
            // a bare name such as group.png. SaveChart later rejoins the two parts with
            // Path.Combine.
            string picture = Path.GetFullPath(args.Length > 0 ? args[0] : "group.png");

            var network = new IzhikevichNetwork();
            network.RandomizeWeights();
            network.OnOneSecondTickBeforeCleanup += (second, rate, strong, inhibitory) =>
                Console.WriteLine("second {0}: excitatory rate {1:F2} Hz, strong synapses {2:F2} %, inhibitory rate {3:F2} Hz", second, rate, strong, inhibitory);

            var background = new SingleRandomBackgroundPatternGenerator(network.TotalNeurons);
            var stimulus = new Stimulus(5, "0,1|5,2|10,3|15,4");
            network.Run(2, background, stimulus);

            PNGDescriptor first = null;
            // RunPNGTry raises OnFoundPNG during the search, so this handler has to be attached
            // before the searches below or their groups go unseen.
            network.OnFoundPNG += (tag, group, tryNumber, time, count, neuron, png) =>
            {
                Console.WriteLine("{0} group {1} (try {2}) of neuron {3}: {4} firings", tag, group, tryNumber, neuron, count);
                // count, the number of firings of the try, tells GetPNGEvents how many events to
                // read.
                Console.WriteLine("  firings (time, neuron): {0}", string.Join(" ", png.GetPNGEvents(count).Select(e => string.Format("({0}, {1})", e.Time, e.NeuronIndex))));
                Console.WriteLine("  links (pre, post, delay, layer): {0}", string.Join(" ", png.GetPNGLinks().Select(l => l.ToString())));
                // Later groups are only printed; the first is the one drawn.
                if (first == null)
                {
                    first = new PNGDescriptor(png, count);
                }
            };

            int groups = 0;
            for (int neuron = 0; neuron < 3; neuron++)
            {
                groups += network.FindPolychronousGroupsOriginalVersion("neuron " + neuron, neuron);
            }
            Console.WriteLine("{0} groups found", groups);

            // With no group found, no picture is written.
            if (first != null)
            {
                PNGVisualisation.SaveGraph(new PathDescriptor(Path.GetDirectoryName(picture), Path.GetFileName(picture)), 0, 50, 0, network.TotalNeurons, first);
                Console.WriteLine("first group saved to {0}", picture);
            }
        }
    }
}
