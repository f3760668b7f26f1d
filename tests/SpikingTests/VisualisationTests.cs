/*
 * Tests the charting library by drawing charts into Windows Forms windows or saved PNG files, then
 * sampling pixels at positions worked out by At from the frame margins noted below. ShowAndCapture
 * hooks Application.Idle, so that once a blocking show call starts its message loop, the first
 * open form's first control is drawn into a bitmap and the form is closed, letting the call
 * return. Also tests the Round helper and copying to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using SpikingAnalyticsLib;
using SpikingNeuronLib;
using SpikingVisualisationLib;
using Xunit;

namespace SpikingTests
{
    // The charts are drawn in 800 x 600 pixels; each plot's frame leaves 50 pixels on the left,
    // 15 on the right and 20 above and below.
    public class VisualisationTests
    {
        // a group of three firings, (0, 10) and (5, 20) linked to (12, 30)
        static readonly PNGDescriptor Group = new PNGDescriptor(
            new PNGData(2, new[] { 10, 20, 30 }, new[] { 0, 5, 12 }, new[,] { { 10, 30, 6, 2 }, { 20, 30, 2, 2 } }), 3);

        /// <summary>
        /// One firing with no links, used to check that nothing is shown or saved.
        /// </summary>
        static readonly PNGDescriptor NoLinks = new PNGDescriptor(new PNGData(0, new[] { 10 }, new[] { 0 }, new int[0, 4]), 1);

        static string TempFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        // the pixel of (x, y) in a plot of the given ranges filling the picture
        static Point At(double x, double y, double minX, double maxX, double minY, double maxY, int top = 0, int height = 600)
        {
            // 735 is 800 minus the 50 and 15 pixel margins. Example: At(0, 10, -5, 20, 0, 40)
            // gives x = 50 + 5/25 × 735 = 197 and y = 580 − 10/40 × 560 = 440.
            return new Point((int)Math.Round(50 + (x - minX) / (maxX - minX) * 735), (int)Math.Round(top + height - 20 - (y - minY) / (maxY - minY) * (height - 40)));
        }

        /// <summary>
        /// Searches the 3 × 3 pixels around p, so a one-pixel rounding difference still counts. p
        /// must lie at least one pixel inside the bitmap.
        /// </summary>
        static bool Near(Bitmap bitmap, Point p, Color color)
        {
            for (int dx = -1; dx <= 1; dx++)
                for (int dy = -1; dy <= 1; dy++)
                    if (bitmap.GetPixel(p.X + dx, p.Y + dy).ToArgb() == color.ToArgb()) return true;
            return false;
        }

        // runs show, which blocks in a message loop, and draws the first window it opens before
        // closing it; null if no window opened
        static Bitmap ShowAndCapture(Action show, out string title)
        {
            Bitmap captured = null;
            string text = null;
            EventHandler onIdle = null;
            onIdle = (sender, e) =>
            {
                // The handler removes itself first, so later idle events do not capture or close
                // another window.
                Application.Idle -= onIdle;
                Form form = Application.OpenForms[0];
                text = form.Text;
                Control chart = form.Controls[0];
                captured = new Bitmap(chart.Width, chart.Height);
                chart.DrawToBitmap(captured, new Rectangle(0, 0, chart.Width, chart.Height));
                form.Close();
            };
            Application.Idle += onIdle;
            show();
            // Removes the handler when show returned without entering a message loop. In that case
            // captured stays null.
            Application.Idle -= onIdle;
            title = text;
            return captured;
        }

        static void AssertGroupDrawn(Bitmap bitmap)
        {
            Func<double, double, Point> at = (t, n) => At(t, n, -5, 20, 0, 40);
            foreach (var p in new[] { at(0, 10), at(5, 20), at(12, 30) })
            {
                Assert.True(Near(bitmap, p, Color.Red), "red marker at " + p);
            }
            // (6, 20) is the midpoint of the line from (0, 10) to (12, 30), and (8.5, 25) is the
            // midpoint of the line from (5, 20) to (12, 30). (16, 10) lies far from both.
            Assert.True(Near(bitmap, at(6, 20), Color.Green), "green line from (0, 10)");
            Assert.True(Near(bitmap, at(8.5, 25), Color.Green), "green line from (5, 20)");
            Assert.False(Near(bitmap, at(16, 10), Color.Green));
        }

        [Fact]
        public void ShowMapsStacksColumnChartsOnTheSameRangeAndSavesThem()
        {
            Func<int, int, Tuple<int, int>> bar = (x, y) => Tuple.Create(x, y);
            var maps = MapModule.OfSeq(new[]
            {
                Tuple.Create("a", MapModule.OfSeq(new[] { bar(1, 5), bar(2, 10) })),
                Tuple.Create("b", MapModule.OfSeq(new[] { bar(1, 20), bar(2, 15) })),
            });
            string folder = TempFolder();

            // The row order "b", "a" puts b on top. Each row gets 300 of the 600 pixels, and both
            // share the y range 0..20.
            Form form = ChartWrapper.ShowMaps("Maps", FSharpOption<Tuple<string, string>>.Some(Tuple.Create(folder, "maps.png")), maps, 20, new[] { "b", "a" });

            Assert.Equal("Maps", form.Text);
            Assert.Equal(DockStyle.Fill, Assert.Single(form.Controls.Cast<Control>()).Dock);
            using (var picture = new Bitmap(Path.Combine(folder, "maps.png")))
            {
                // row "b" on top: 20 reaches its frame's top; row "a" below: 10 reaches half way
                Point b1 = At(1, 20, 0.5, 2.5, 0, 20, 0, 300), a2 = At(2, 10, 0.5, 2.5, 0, 20, 300, 300);
                Assert.NotEqual(Color.White.ToArgb(), picture.GetPixel(b1.X, b1.Y + 3).ToArgb());
                Assert.NotEqual(Color.White.ToArgb(), picture.GetPixel(a2.X, a2.Y + 3).ToArgb());
                // Five pixels above a2's bar top must be blank, so row a's bar was not scaled to
                // its own maximum of 10.
                Assert.Equal(Color.White.ToArgb(), picture.GetPixel(a2.X, a2.Y - 5).ToArgb());
            }
        }

        [Fact]
        public void ShowGraphShowsTheLinksUntilClosed()
        {
            string title;
            Bitmap window = ShowAndCapture(() => PNGVisualisation.ShowGraph(null, -5, 20, 0, 40, Group), out title);

            Assert.Equal("Events", title);
            AssertGroupDrawn(window);
            // A group with no links opens no window, so nothing is captured.
            Assert.Null(ShowAndCapture(() => PNGVisualisation.ShowGraph(null, -5, 20, 0, 40, NoLinks), out title));
        }

        [Fact]
        public void SaveGraphWritesThePictureOfTheLinks()
        {
            string folder = TempFolder();

            PNGVisualisation.SaveGraph(new PathDescriptor(folder, "group.png"), -5, 20, 0, 40, Group);
            PNGVisualisation.SaveGraph(new PathDescriptor(folder, "none.png"), -5, 20, 0, 40, NoLinks);

            using (var picture = new Bitmap(Path.Combine(folder, "group.png")))
            {
                AssertGroupDrawn(picture);
            }
            // A group with no links writes no file.
            Assert.False(File.Exists(Path.Combine(folder, "none.png")));
        }

        [Fact]
        public void ShowSpikeRasterGroupsOverlaysTheGroupsAsDots()
        {
            var groups = new List<List<Tuple<int, int>>>
            {
                new List<Tuple<int, int>> { Tuple.Create(0, 0), Tuple.Create(10, 10), Tuple.Create(2, 7) },
                new List<Tuple<int, int>> { Tuple.Create(5, 5) },
            };
            string title;

            Bitmap window = ShowAndCapture(() => SpikeProfileVisualisation.ShowSpikeRasterGroups("Raster", FSharpOption<Tuple<string, string>>.None, groups), out title);

            Assert.Equal("Raster", title);
            // the data's range 0..10 with a twentieth of it beyond each end
            Func<double, double, Point> at = (t, n) => At(t, n, -0.5, 10.5, -0.5, 10.5);
            Color first = window.GetPixel(at(2, 7).X, at(2, 7).Y);
            Color second = window.GetPixel(at(5, 5).X, at(5, 5).Y);
            Assert.NotEqual(Color.White.ToArgb(), first.ToArgb());
            Assert.NotEqual(Color.White.ToArgb(), second.ToArgb());
            // The two groups get different colours, sampled from their own dots.
            Assert.NotEqual(first.ToArgb(), second.ToArgb());
            // The corner points (0, 0) and (10, 10) must be drawn whole, which is what the padding
            // around the range allows.
            AssertDotsWhole(window, first, at(0, 0), at(10, 10));

            // one neuron's spike train: its row is centred in 4.5..5.5 and its times are 7.5..62.5
            var train = new[] { new[] { 10, 30, 45, 60 }.Select(t => Tuple.Create(t, 5)) };
            Bitmap row = ShowAndCapture(() => SpikeProfileVisualisation.ShowSpikeRasterGroups("Train", FSharpOption<Tuple<string, string>>.None, train), out title);
            // A single group takes the same colour as the first group above. Times 10..60 span 50,
            // so the padding is 2.5 on each side. The single neuron value 5 is given the range
            // 4.5..5.5.
            AssertDotsWhole(row, first, new[] { 10, 30, 45, 60 }.Select(t => At(t, 5, 7.5, 62.5, 4.5, 5.5)).ToArray());
        }

        // a dot drawn whole inside the frame covers at least 10 of the 5 x 5 pixels around its
        // centre; one cut in half by the frame covers 6 at most
        static void AssertDotsWhole(Bitmap bitmap, Color color, params Point[] dots)
        {
            foreach (var p in dots)
            {
                // Counts matching pixels in the 5 × 5 square around each centre. The points must
                // lie at least two pixels inside the bitmap.
                int covered = Enumerable.Range(-2, 5).Sum(dx => Enumerable.Range(-2, 5).Count(dy => bitmap.GetPixel(p.X + dx, p.Y + dy).ToArgb() == color.ToArgb()));
                Assert.True(covered >= 10, "dot at " + p + " covers " + covered + " pixels");
            }
        }

        [Fact]
        public void RoundGoesToOneLeadingDigitAndCopyReachesTheClipboard()
        {
            // Checks the results the helper gives on sample inputs, without deriving a rule: 0.03
            // → 1/30 (to 12 places), 1 → 1, 350 → 1000 and 100 → 100.
            Assert.Equal(1.0 / 30, Utilities.Round(0.03), 12);
            Assert.Equal(1.0, Utilities.Round(1));
            Assert.Equal(1000.0, Utilities.Round(350));
            Assert.Equal(100.0, Utilities.Round(100));

            Utilities.CopyToClipboard("copied text");
            string text = null;
            // Polls every 100 ms for up to about 5 seconds, so the test passes even if the copied
            // text appears after a delay.
            for (int i = 0; i < 50 && text != "copied text"; i++)
            {
                Thread.Sleep(100);
                text = Clipboard.GetText();
            }
            Assert.Equal("copied text", text);
        }
    }
}
