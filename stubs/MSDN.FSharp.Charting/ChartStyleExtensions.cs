//
// STAND-IN for the MSDN.FSharp.Charting library (see ChartTypes.cs): the style settings. Of the
// axis options, only the maximum and the minimum are drawn.
//

using System;
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;
using Microsoft.FSharp.Core;
using MSDN.FSharp.Charting.ChartTypes;

namespace MSDN.FSharp.Charting
{
    public class ChartStyleExtensions
    {
        static FSharpFunc<T, T> Apply<T>(Action<T> setting) where T : GenericChart
        {
            return FSharpFunc<T, T>.FromConverter(chart => { setting(chart); return chart; });
        }

        static double? Value(FSharpOption<double> option)
        {
            return OptionModule.IsSome(option) ? option.Value : (double?)null;
        }

        public FSharpFunc<T, T> AxisX<T>(FSharpOption<AxisEnabled> enabled, FSharpOption<LabelStyle> labelStyle, FSharpOption<bool> reversed, FSharpOption<double> max, FSharpOption<double> min, FSharpOption<Grid> majorGrid, FSharpOption<Grid> minorGrid, FSharpOption<TickMark> majorTickMark, FSharpOption<TickMark> minorTickMark, FSharpOption<string> name, FSharpOption<string> title, FSharpOption<StringAlignment> titleAlignment, FSharpOption<Font> titleFont, FSharpOption<Color> titleColor, FSharpOption<string> toolTip) where T : GenericChart
        {
            return Apply<T>(chart => { chart.XMax = Value(max); chart.XMin = Value(min); });
        }

        public FSharpFunc<T, T> AxisY<T>(FSharpOption<AxisEnabled> enabled, FSharpOption<LabelStyle> labelStyle, FSharpOption<bool> reversed, FSharpOption<double> max, FSharpOption<double> min, FSharpOption<Grid> majorGrid, FSharpOption<Grid> minorGrid, FSharpOption<TickMark> majorTickMark, FSharpOption<TickMark> minorTickMark, FSharpOption<string> name, FSharpOption<string> title, FSharpOption<StringAlignment> titleAlignment, FSharpOption<Font> titleFont, FSharpOption<Color> titleColor, FSharpOption<string> toolTip) where T : GenericChart
        {
            return Apply<T>(chart => { chart.YMax = Value(max); chart.YMin = Value(min); });
        }

        public FSharpFunc<T, T> AxisY2<T>(FSharpOption<AxisEnabled> enabled, FSharpOption<LabelStyle> labelStyle, FSharpOption<bool> reversed, FSharpOption<double> max, FSharpOption<double> min, FSharpOption<Grid> majorGrid, FSharpOption<Grid> minorGrid, FSharpOption<TickMark> majorTickMark, FSharpOption<TickMark> minorTickMark, FSharpOption<string> name, FSharpOption<string> title, FSharpOption<StringAlignment> titleAlignment, FSharpOption<Font> titleFont, FSharpOption<Color> titleColor, FSharpOption<string> toolTip) where T : GenericChart
        {
            return Apply<T>(chart => { chart.Y2Max = Value(max); chart.Y2Min = Value(min); });
        }

        /// <summary>
        /// Line (or column) colour, border colour and line width.
        /// </summary>
        public FSharpFunc<T, T> Style<T>(FSharpOption<Color> color, FSharpOption<Color> borderColor, FSharpOption<int> borderWidth) where T : GenericChart
        {
            return Apply<T>(chart =>
            {
                if (OptionModule.IsSome(color)) chart.Color = color.Value;
                if (OptionModule.IsSome(borderColor)) chart.BorderColor = borderColor.Value;
                if (OptionModule.IsSome(borderWidth)) chart.BorderWidth = borderWidth.Value;
            });
        }

        /// <summary>
        /// A y axis type of Secondary puts the series on the secondary y axis.
        /// </summary>
        public FSharpFunc<T, T> AxisType<T>(FSharpOption<AxisType> yAxisType, FSharpOption<AxisType> xAxisType) where T : GenericChart
        {
            return Apply<T>(chart =>
            {
                // This stub ignores xAxisType and sets only whether the series uses the secondary
                // y axis, while the library also applies the x axis type to the series.
                if (OptionModule.IsSome(yAxisType)) chart.OnSecondaryY = yAxisType.Value == System.Windows.Forms.DataVisualization.Charting.AxisType.Secondary;
            });
        }

        public FSharpFunc<T, T> Marker<T>(FSharpOption<Color> color, FSharpOption<int> size, FSharpOption<int> step, FSharpOption<MarkerStyle> style, FSharpOption<Color> borderColor, FSharpOption<int> borderWidth) where T : GenericChart
        {
            return Apply<T>(chart =>
            {
                if (OptionModule.IsSome(color)) chart.MarkerColor = color.Value;
                if (OptionModule.IsSome(size)) chart.MarkerSize = size.Value;
                if (OptionModule.IsSome(step)) chart.MarkerStep = step.Value;
                if (OptionModule.IsSome(style)) chart.Marker = style.Value;
                if (OptionModule.IsSome(borderColor)) chart.MarkerBorderColor = borderColor.Value;
                if (OptionModule.IsSome(borderWidth)) chart.MarkerBorderWidth = borderWidth.Value;
            });
        }
    }
}
