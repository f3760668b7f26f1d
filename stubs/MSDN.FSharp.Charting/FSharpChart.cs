//
// STAND-IN for the MSDN.FSharp.Charting library (see ChartTypes.cs): the chart constructors.
//

using System;
using System.Collections.Generic;
using System.Linq;
using MSDN.FSharp.Charting.ChartTypes;

namespace MSDN.FSharp.Charting
{
    public static class FSharpChart
    {
        static IEnumerable<Tuple<double, double>> ToPoints<TX, TY>(IEnumerable<Tuple<TX, TY>> data)
        {
            return data.Select(p => Tuple.Create(Convert.ToDouble(p.Item1), Convert.ToDouble(p.Item2))).ToList();
        }

        public static ColumnChart Column<TX, TY>(IEnumerable<Tuple<TX, TY>> data)
        {
            return new ColumnChart(ToPoints(data));
        }

        public static FastPointChart FastPoint<TX, TY>(IEnumerable<Tuple<TX, TY>> data)
        {
            return new FastPointChart(ToPoints(data));
        }

        /// <summary>
        /// A line through the values, the x of each being its index.
        /// </summary>
        public static FastLineChart FastLine<TY>(IEnumerable<TY> data)
        {
            return new FastLineChart(data.Select((y, x) => Tuple.Create((double)x, Convert.ToDouble(y))).ToList());
        }

        public static FastLineChart FastLine<TX, TY>(IEnumerable<Tuple<TX, TY>> data)
        {
            return new FastLineChart(ToPoints(data));
        }

        public static CombinedChart Combine(IEnumerable<GenericChart> charts)
        {
            return new CombinedChart(charts);
        }

        public static RowsChart Rows(IEnumerable<GenericChart> charts)
        {
            return new RowsChart(charts);
        }
    }
}
