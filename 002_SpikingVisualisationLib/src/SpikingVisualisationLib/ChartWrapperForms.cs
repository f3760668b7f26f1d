using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Microsoft.FSharp.Core;
using MSDN.FSharp.Charting;
using MSDN.FSharp.Charting.ChartTypes;

namespace SpikingVisualisationLib
{
    public static partial class ChartWrapper
    {
        /// <summary>
        /// Returns a form titled title whose client area the chart fills, without running it.
        /// With a save path the chart is also saved as a PNG picture.
        /// </summary>
        public static Form ShowChart(string title, FSharpOption<Tuple<string, string>> savePath, GenericChart chart)
        {
            var form = new Form { Text = title, ClientSize = new Size(800, 600) };
            form.Controls.Add(new ChartControl(chart) { Dock = DockStyle.Fill });
            SaveChart(savePath, chart);
            return form;
        }

        /// <summary>
        /// Writes the chart as a PNG picture to Path.Combine(folder, fileName); with None nothing
        /// is written.
        /// </summary>
        public static void SaveChart(FSharpOption<Tuple<string, string>> savePath, GenericChart chart)
        {
            if (OptionModule.IsSome(savePath))
            {
                using (var bitmap = ChartControl.ToBitmap(chart, 800, 600))
                {
                    bitmap.Save(Path.Combine(savePath.Value.Item1, savePath.Value.Item2), ImageFormat.Png);
                }
            }
        }
    }
}
