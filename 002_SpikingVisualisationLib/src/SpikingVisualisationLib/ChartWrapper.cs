/*
 * Builds one column chart per selected key from the nested maps, stacks them as rows sharing a
 * fixed Y range, and passes the combined chart with title and savePath to ShowChart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using MSDN.FSharp.Charting;
using ChartTypes = MSDN.FSharp.Charting.ChartTypes;

namespace SpikingVisualisationLib
{
    /// <summary>
    /// Functions for wrapping library calls with MSDN native syntax required for Charting
    /// </summary>
    public static partial class ChartWrapper
    {
        public static Form ShowMaps<A>(string title, FSharpOption<Tuple<string, string>> savePath, FSharpMap<A, FSharpMap<int, int>> allMaps, int maxY, IEnumerable<A> selectedKeys)
        {
            // Local iterator, so each row chart is only built when FSharpChart.Rows enumerates it;
            // a selected key absent from allMaps throws KeyNotFoundException at that point.
            IEnumerable<ChartTypes.GenericChart> rows()
            {
                foreach (A row in selectedKeys)
                {
                    // The inner map becomes (key, value) pairs in ascending key order, giving X
                    // and Y for each column.
                    List<Tuple<int, int>> myList = new List<Tuple<int, int>>(MapModule.ToList<int, int>(allMaps[row]));
                    ChartTypes.ColumnChart bar = FSharpChart.Column<int, int>(myList);
                    // Fixes every row's Y axis between 0 and maxY so rows compare on one scale.
                    var myAxis = new ChartStyleExtensions().AxisY<ChartTypes.ColumnChart>(null, null, null, FSharpOption<double>.Some(maxY), FSharpOption<double>.Some(0), null, null, null, null, null, null, null, null, null, null);
                    yield return myAxis.Invoke(bar);
                }
            }
            
            var g = FSharpChart.Rows(rows());
            return ShowChart(title, savePath, g);
        }
    }
}
