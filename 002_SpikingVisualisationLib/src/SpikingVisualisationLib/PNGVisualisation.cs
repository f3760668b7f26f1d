/*
 * Turns the linked events of a PNG descriptor into line series, combines them into one chart with
 * fixed axis ranges, and either shows that chart in a window or saves it. The public entry points
 * map each event to a point list, then hand the lists to an Impl method that builds and styles the
 * combined chart before it is shown or saved. Showing and saving each use their own builder and
 * plotter types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using MSDN.FSharp.Charting;
using MSDN.FSharp.Charting.ChartTypes;
using System.Windows.Forms;
using SpikingAnalyticsLib;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using GraphRendering;

namespace SpikingVisualisationLib
{
	[Serializable]
	[CompilationMapping(SourceConstructFlags.ObjectType), AbstractClass, Sealed]
	public static class PNGVisualisation
	{
		public static void ShowGraph(PathDescriptor savePath, int minX, int maxX, int minY, int maxY, PNGDescriptor groupDescriptor)
		{
			// With no linked events nothing is shown; otherwise Application.Run blocks until the
			// returned chart form closes.
			if (groupDescriptor.LinkedEvents.Length > 0)
			Application.Run(ShowGraphImpl(PathDescriptor.OptionalPath(savePath), minX, maxX, minY, maxY, SeqModule.ToList(SeqModule.Map<Tuple<Tuple<int, int>, Tuple<int, int>, double, double>, FSharpList<Tuple<int, int>>>(new GraphBuilders.LinkedPairsListBuilder(), groupDescriptor.LinkedEvents))));
		}
		
		public static void SaveGraph(PathDescriptor savePath, int minX, int maxX, int minY, int maxY, PNGDescriptor groupDescriptor)
		{
			// Uses the Alt builder and plotter and writes the chart without opening a window; with
			// no linked events nothing is saved.
			if (groupDescriptor.LinkedEvents.Length > 0)
			SaveGraphImpl(PathDescriptor.OptionalPath(savePath), minX, maxX, minY, maxY, SeqModule.ToList(SeqModule.Map<Tuple<Tuple<int, int>, Tuple<int, int>, double, double>, FSharpList<Tuple<int, int>>>(new GraphBuilders.LinkedPairsListBuilderAlt(), groupDescriptor.LinkedEvents)));
		}

		internal static Form ShowGraphImpl(FSharpOption<Tuple<string, string>> savePath, int minX, int maxX, int minY, int maxY, IEnumerable<FSharpList<Tuple<int, int>>> links)
		{
			// Each point list becomes one red marked line, and all the lines are overlaid in a
			// single combined chart.
			var combined = FSharpChart.Combine(SeqModule.Map<FSharpList<Tuple<int, int>>, GenericChart>(new GraphBuilders.PlotRedMarkedLine(), links));
			// Sets both axes to the given bounds, so the visible range does not follow the data.
			var withXRange = new ChartStyleExtensions().AxisX<CombinedChart>(null, null, null, FSharpOption<double>.Some(maxX), FSharpOption<double>.Some(minX), null, null, null, null, null, null, null, null, null, null).Invoke(combined);
			var withYRange = new ChartStyleExtensions().AxisY<CombinedChart>(null, null, null, FSharpOption<double>.Some(maxY), FSharpOption<double>.Some(minY), null, null, null, null, null, null, null, null, null, null).Invoke(withXRange);
			// Returns the form instead of running it, so the caller decides how to show it.
			return ChartWrapper.ShowChart("Events", savePath, withYRange);
		}

		internal static void SaveGraphImpl(FSharpOption<Tuple<string, string>> savePath, int minX, int maxX, int minY, int maxY, IEnumerable<FSharpList<Tuple<int, int>>> links)
		{
			var combined = FSharpChart.Combine(SeqModule.Map<FSharpList<Tuple<int, int>>, GenericChart>(new GraphBuilders.PlotRedMarkedLineAlt(), links));
			var withXRange = new ChartStyleExtensions().AxisX<CombinedChart>(null, null, null, FSharpOption<double>.Some(maxX), FSharpOption<double>.Some(minX), null, null, null, null, null, null, null, null, null, null).Invoke(combined);
			var withYRange = new ChartStyleExtensions().AxisY<CombinedChart>(null, null, null, FSharpOption<double>.Some(maxY), FSharpOption<double>.Some(minY), null, null, null, null, null, null, null, null, null, null).Invoke(withXRange);
			ChartWrapper.SaveChart(savePath, withYRange);
		}
	}
}
