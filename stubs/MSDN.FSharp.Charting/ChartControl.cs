//
// STAND-IN for the MSDN.FSharp.Charting library (see ChartTypes.cs): a control that draws a chart
// with plain System.Drawing. Each plot gets a frame with the axes' minimum and maximum written at
// their ends; series are drawn as lines, dots or columns, with their markers and their names.
//

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using MSDN.FSharp.Charting.ChartTypes;

namespace MSDN.FSharp.Charting
{
    /// <summary>
    /// Draws every chart with plain System.Drawing rather than the Windows Forms Chart control that
    /// the charting library hosts, so plots show only the axis end values, with no gridlines, tick
    /// labels, legend box or tooltips.
    /// </summary>
    public class ChartControl : Control
    {
        static readonly Color[] Palette = { Color.SteelBlue, Color.OrangeRed, Color.ForestGreen, Color.Purple, Color.Goldenrod, Color.Teal };

        public ChartControl(GenericChart chart)
        {
            Chart = chart;
            BackColor = Color.White;
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public GenericChart Chart { get; private set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Draw(e.Graphics, ClientRectangle, Chart);
        }

        /// <summary>
        /// Draws the chart on a new white picture of the given size.
        /// </summary>
        public static Bitmap ToBitmap(GenericChart chart, int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                Draw(g, new Rectangle(0, 0, width, height), chart);
            }
            return bitmap;
        }

        /// <summary>
        /// Draws a chart in the area: the charts of a RowsChart stacked top to bottom, any other
        /// chart as one plot.
        /// </summary>
        public static void Draw(Graphics g, Rectangle area, GenericChart chart)
        {
            var plots = chart is RowsChart ? chart.Children : new List<GenericChart> { chart };
            for (int k = 0; k < plots.Count; k++)
            {
                int height = area.Height / plots.Count;
                DrawPlot(g, new Rectangle(area.X, area.Y + k * height, area.Width, height), plots[k]);
            }
        }

        // the axis limits where they are set, else the range of the data with a twentieth of its
        // span beyond each end (data of one value centred in a range of 1), so that the points at
        // the ends are drawn whole inside the frame
        static double[] Range(double? min, double? max, IEnumerable<double> values)
        {
            var list = values.ToList();
            double first = list.Count > 0 ? list.Min() : 0, last = list.Count > 0 ? list.Max() : 1;
            // Unlike the Chart control's automatic axes, the range is not widened to round
            // interval values; it is the data span plus one twentieth at each end.
            double margin = list.Count == 0 ? 0 : last > first ? (last - first) / 20 : 0.5;
            double lo = min ?? first - margin;
            double hi = max ?? last + margin;
            return new[] { lo, hi > lo ? hi : lo + 1 };
        }

        static string Label(double value)
        {
            return value.ToString("G4", CultureInfo.InvariantCulture);
        }

        static void DrawPlot(Graphics g, Rectangle area, GenericChart plot)
        {
            var series = plot.Series().ToList();
            bool secondary = series.Any(s => s.OnSecondaryY);
            var frame = new Rectangle(area.X + 50, area.Y + 20, Math.Max(area.Width - (secondary ? 100 : 65), 1), Math.Max(area.Height - 40, 1));

            // columns are centred on their x, so the data range leaves half a column on each side
            var xs = series.SelectMany(s => s.Points.SelectMany(p => s.Kind == SeriesKind.Column ? new[] { p.Item1 - 0.5, p.Item1 + 0.5 } : new[] { p.Item1 }));
            double[] xr = Range(plot.XMin, plot.XMax, xs);
            double[] yr = Range(plot.YMin, plot.YMax, series.Where(s => !s.OnSecondaryY).SelectMany(s => s.Points.Select(p => p.Item2)));
            double[] y2r = Range(plot.Y2Min, plot.Y2Max, series.Where(s => s.OnSecondaryY).SelectMany(s => s.Points.Select(p => p.Item2)));

            using (var font = new Font(FontFamily.GenericSansSerif, 8))
            {
                g.DrawRectangle(Pens.Black, frame);
                var right = new StringFormat { Alignment = StringAlignment.Far };
                g.DrawString(Label(xr[0]), font, Brushes.Black, frame.Left, frame.Bottom + 2);
                g.DrawString(Label(xr[1]), font, Brushes.Black, frame.Right, frame.Bottom + 2, right);
                g.DrawString(Label(yr[1]), font, Brushes.Black, frame.Left - 2, frame.Top, right);
                g.DrawString(Label(yr[0]), font, Brushes.Black, frame.Left - 2, frame.Bottom - font.Height, right);
                if (secondary)
                {
                    g.DrawString(Label(y2r[1]), font, Brushes.Black, frame.Right + 2, frame.Top);
                    g.DrawString(Label(y2r[0]), font, Brushes.Black, frame.Right + 2, frame.Bottom - font.Height);
                }

                float labelX = frame.Left;
                for (int i = 0; i < series.Count; i++)
                {
                    var s = series[i];
                    Color color = s.Color ?? Palette[i % Palette.Length];
                    double[] r = s.OnSecondaryY ? y2r : yr;
                    Func<double, float> toX = x => (float)(frame.Left + (x - xr[0]) / (xr[1] - xr[0]) * frame.Width);
                    Func<double, float> toY = y => (float)(frame.Bottom - (y - r[0]) / (r[1] - r[0]) * frame.Height);
                    var points = s.Points.Select(p => new PointF(toX(p.Item1), toY(p.Item2))).ToArray();

                    g.SetClip(frame);
                    DrawSeries(g, s, color, points, toY(Math.Min(Math.Max(0, r[0]), r[1])), (float)(frame.Width / (xr[1] - xr[0]) * 0.8));
                    g.ResetClip();

                    if (!string.IsNullOrEmpty(s.Name))
                    {
                        using (var brush = new SolidBrush(color))
                        {
                            g.DrawString(s.Name, font, brush, labelX, area.Y + 3);
                        }
                        labelX += g.MeasureString(s.Name, font).Width + 10;
                    }
                }
            }
        }

        static void DrawSeries(Graphics g, GenericChart s, Color color, PointF[] points, float zeroY, float columnWidth)
        {
            using (var pen = new Pen(color, s.BorderWidth ?? 1))
            using (var brush = new SolidBrush(color))
            {
                if (s.Kind == SeriesKind.Line && points.Length > 1)
                {
                    g.DrawLines(pen, points);
                }
                foreach (var p in points)
                {
                    if (s.Kind == SeriesKind.Point)
                    {
                        g.FillEllipse(brush, p.X - 2, p.Y - 2, 4, 4);
                    }
                    else if (s.Kind == SeriesKind.Column)
                    {
                        var bar = new RectangleF(p.X - columnWidth / 2, Math.Min(p.Y, zeroY), columnWidth, Math.Abs(zeroY - p.Y));
                        g.FillRectangle(brush, bar);
                        if (s.BorderColor.HasValue)
                        {
                            using (var border = new Pen(s.BorderColor.Value, s.BorderWidth ?? 1))
                            {
                                g.DrawRectangle(border, bar.X, bar.Y, bar.Width, bar.Height);
                            }
                        }
                    }
                }
            }

            if (s.Marker.HasValue && s.Marker.Value != MarkerStyle.None)
            {
                int size = s.MarkerSize ?? 7, step = Math.Max(s.MarkerStep ?? 1, 1);
                using (var fill = new SolidBrush(s.MarkerColor ?? color))
                using (var border = new Pen(s.MarkerBorderColor ?? s.MarkerColor ?? color, s.MarkerBorderWidth ?? 1))
                {
                    for (int i = 0; i < points.Length; i += step)
                    {
                        DrawMarker(g, s.Marker.Value, fill, border, points[i], size);
                    }
                }
            }
        }

        static void DrawMarker(Graphics g, MarkerStyle style, Brush fill, Pen border, PointF p, int size)
        {
            float h = size / 2f;
            switch (style)
            {
                case MarkerStyle.Square:
                    g.FillRectangle(fill, p.X - h, p.Y - h, size, size);
                    g.DrawRectangle(border, p.X - h, p.Y - h, size, size);
                    break;
                case MarkerStyle.Cross:
                    g.DrawLine(border, p.X - h, p.Y, p.X + h, p.Y);
                    g.DrawLine(border, p.X, p.Y - h, p.X, p.Y + h);
                    break;
                case MarkerStyle.Diamond:
                case MarkerStyle.Triangle:
                    var shape = style == MarkerStyle.Diamond
                        ? new[] { new PointF(p.X, p.Y - h), new PointF(p.X + h, p.Y), new PointF(p.X, p.Y + h), new PointF(p.X - h, p.Y) }
                        : new[] { new PointF(p.X, p.Y - h), new PointF(p.X + h, p.Y + h), new PointF(p.X - h, p.Y + h) };
                    g.FillPolygon(fill, shape);
                    g.DrawPolygon(border, shape);
                    break;
                // Every marker style not listed above, the star styles included, is drawn as a
                // circle here, whereas the Chart control draws stars as stars.
                default:
                    g.FillEllipse(fill, p.X - h, p.Y - h, size, size);
                    g.DrawEllipse(border, p.X - h, p.Y - h, size, size);
                    break;
            }
        }
    }
}
