//
// STAND-IN: a plain replacement for the MSDN.FSharp.Charting library, which no package registry
// serves here. It holds only the members that the visualisation library calls, and draws the
// charts with System.Drawing (ChartControl.cs), because Mono's DataVisualization Chart control
// cannot draw.
//

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;

namespace MSDN.FSharp.Charting.ChartTypes
{
    /// <summary>
    /// How the points of a series are drawn.
    /// </summary>
    public enum SeriesKind
    {
        None,
        Line,
        Point,
        Column
    }

    /// <summary>
    /// A chart: one series of points, or a combination of charts (overlaid or stacked in rows),
    /// with its style and axis limits.
    /// </summary>
    public class GenericChart
    {
        /// <summary>
        /// The name of the series, drawn as its label.
        /// </summary>
        public string Name { get; set; }

        internal SeriesKind Kind;
        internal List<Tuple<double, double>> Points = new List<Tuple<double, double>>();
        internal List<GenericChart> Children = new List<GenericChart>();

        internal Color? Color, BorderColor, MarkerColor, MarkerBorderColor;
        internal int? BorderWidth, MarkerSize, MarkerStep, MarkerBorderWidth;
        internal MarkerStyle? Marker;
        internal bool OnSecondaryY;

        internal double? XMin, XMax, YMin, YMax, Y2Min, Y2Max;

        internal GenericChart(SeriesKind kind, IEnumerable<Tuple<double, double>> points)
        {
            Kind = kind;
            Points.AddRange(points);
        }

        internal GenericChart(IEnumerable<GenericChart> children)
        {
            Kind = SeriesKind.None;
            Children.AddRange(children);
        }

        /// <summary>
        /// The series of this chart and of the charts it combines.
        /// </summary>
        internal IEnumerable<GenericChart> Series()
        {
            return Kind != SeriesKind.None ? new[] { this } : Children.SelectMany(c => c.Series());
        }
    }

    public class ColumnChart : GenericChart
    {
        internal ColumnChart(IEnumerable<Tuple<double, double>> points) : base(SeriesKind.Column, points) { }
    }

    public class FastLineChart : GenericChart
    {
        internal FastLineChart(IEnumerable<Tuple<double, double>> points) : base(SeriesKind.Line, points) { }
    }

    public class FastPointChart : GenericChart
    {
        internal FastPointChart(IEnumerable<Tuple<double, double>> points) : base(SeriesKind.Point, points) { }
    }

    /// <summary>
    /// Charts overlaid in one plot.
    /// </summary>
    public class CombinedChart : GenericChart
    {
        internal CombinedChart(IEnumerable<GenericChart> charts) : base(charts) { }
    }

    /// <summary>
    /// Charts stacked top to bottom, one plot each.
    /// </summary>
    public class RowsChart : GenericChart
    {
        internal RowsChart(IEnumerable<GenericChart> charts) : base(charts) { }
    }
}
