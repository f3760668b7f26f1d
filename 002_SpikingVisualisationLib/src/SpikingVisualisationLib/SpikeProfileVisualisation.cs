/*
 * Builds charts from spiking data and shows them in windows: spike groups are overlaid on one
 * chart, while matrix data is expanded into a sequence of charts laid out in rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using MSDN.FSharp.Charting;
using MSDN.FSharp.Charting.ChartTypes;
using System.Windows.Forms;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using GraphRendering;

namespace SpikingVisualisationLib
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType), AbstractClass, Sealed]
    public static class SpikeProfileVisualisation
    {
        public static void ShowSpikeRasterGroups <TGroup>(string title, FSharpOption<Tuple<string, string>> savePath, IEnumerable<TGroup> groups) 
            where TGroup : IEnumerable<Tuple<int, int>>
        {
            // Each group of integer pairs becomes its own firing event series within the combined
            // chart.
            var charts = FSharpChart.Combine(SeqModule.Map<TGroup, GenericChart>(new ChartHelpers.FiringEventChart<TGroup>(), groups));
            // Blocks until the window closes.
            Application.Run(ChartWrapper.ShowChart(title, savePath, charts));
        }

        internal static Form ShowMembranePlot(Tuple<double, double>[,] mbParams, FSharpOption<Tuple<string, string>> savePath)
        {
            // The matrix is expanded into a chart sequence, and Rows lays those charts out
            // together; the returned form is not run here.
            IEnumerable<GenericChart> charts = new ChartHelpers.MatrixChartSequence(mbParams, 0, null, 0, null);
            return ChartWrapper.ShowChart("Neuron Membrane Potentials", savePath, FSharpChart.Rows(charts));
        }
        
        internal static Form ShowSynapticPlot(Tuple<double, double>[,] weights, FSharpOption<Tuple<string, string>> savePath)
        {
            IEnumerable<GenericChart> charts = new ChartHelpers.WeightChartSequence(weights, 0, null, 0, null);
            return ChartWrapper.ShowChart("Synaptic Weight Derivatives", savePath, FSharpChart.Rows(charts));
        }
    }
}
