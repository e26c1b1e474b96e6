using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HyperFractal.Entity;
using OpenTK;
using Xunit;

namespace HyperFractal.Tests
{
    public class PictureTests
    {
        private static List<Point3d> Points()
        {
            // Pixels where nothing was hit hold null.
            return GSpot.I.CurrentRender.ZBuffer.Where(p => p != null).ToList();
        }

        private static string Colours()
        {
            // One string per picture, with "-" for empty cells, so two pictures are equal only if
            // every cell matches.
            return string.Join(",", GSpot.I.CurrentRender.ZBuffer.Select(p => p == null ? "-" : p.r + " " + p.g + " " + p.b));
        }

        [Fact]
        public void EachShadingGivesItsOwnColoursAndLinearSpansRedOverX()
        {
            Ui.Run(form =>
            {
                Ui.Render(form);
                // Shadows start checked; this turns them off so only the shading tells the
                // pictures apart.
                form.shadowsMenuItem.PerformClick();
                var pictures = new HashSet<string>();
                // Linear comes last so that its colours remain for the checks after the loop.
                foreach (string shading in new[] { "Light", "Exp", "Distance", "Sum of Exp(x2)", "Exp(x2)", "Entropy", "Linear" })
                {
                    Ui.Item(form.shadingMenuItem, shading).PerformClick();
                    // Add returns false for a picture already seen, so two shadings giving the
                    // same colours fail here.
                    Assert.True(pictures.Add(Colours()), shading);
                }
                List<Point3d> points = Points();
                // Linear runs red from 0 at the smallest x to 255 at the largest.
                Assert.Equal(0, points.OrderBy(p => p.x).First().r);
                Assert.Equal(255, points.OrderBy(p => p.x).Last().r);
            });
        }

        [Fact]
        public void ShadowsDarkenPointsOnlyWhileChecked()
        {
            Ui.Run(form =>
            {
                Ui.Render(form);
                ToolStripItem linear = Ui.Item(form.shadingMenuItem, "Linear");
                Assert.True(form.shadowsMenuItem.Checked);
                // The first pass is without shadows and the second with them. Each toggle needs a
                // shading click before it shows.
                form.shadowsMenuItem.PerformClick();
                linear.PerformClick();
                int[] plain = Points().Select(p => (int) p.r).ToArray();
                form.shadowsMenuItem.PerformClick();
                linear.PerformClick();
                int[] shaded = Points().Select(p => (int) p.r).ToArray();
                // The buffer is not rebuilt between passes, so index i is the same point in both
                // arrays.
                Assert.All(Enumerable.Range(0, plain.Length), i => Assert.True(shaded[i] <= plain[i]));
                Assert.Contains(Enumerable.Range(0, plain.Length), i => shaded[i] < plain[i]);
            });
        }

        [Fact]
        public void InvertFlipsTheColoursAndTwiceRestoresThem()
        {
            Ui.Run(form =>
            {
                Ui.Render(form);
                Ui.Item(form.shadingMenuItem, "Linear").PerformClick();
                string before = Colours();
                // The point is changed in place, so the same object is read again after the click.
                Point3d point = Points()[0];
                byte red = point.r;
                form.invertColorsMenuItem.PerformClick();
                // Each channel c becomes 255 - c, so 200 becomes 55, and a second invert gives 200
                // back.
                Assert.Equal(255 - red, point.r);
                form.invertColorsMenuItem.PerformClick();
                Assert.Equal(before, Colours());
            });
        }

        [Fact]
        public void SaveImageWritesThePictureOnScreenAsAPng()
        {
            Ui.Run(form =>
            {
                Ui.Render(form);
                Ui.Item(form.shadingMenuItem, "Linear").PerformClick();
                string file = Path.Combine(Path.GetTempPath(), GSpot.I.CurrentFractal.GetFilename() + ".png");
                form._paintControl.SaveImage(file);
                byte[] bytes = File.ReadAllBytes(file);
                // A PNG file begins with 0x89 followed by "PNG".
                Assert.Equal(new byte[] { 0x89, (byte) 'P', (byte) 'N', (byte) 'G' }, bytes.Take(4).ToArray());
                using (Bitmap image = new Bitmap(file))
                {
                    // One image pixel per buffer cell at the 40-cell resolution.
                    Assert.Equal(new Size(40, 40), image.Size);
                    // A cell's index is column + row * resolution, so (20, 20) is 20 + 20 * 40 =
                    // 820.
                    Point3d centre = GSpot.I.CurrentRender.ZBuffer[20 + 20 * 40];
                    Assert.Equal(Color.FromArgb(centre.r, centre.g, centre.b).ToArgb(), image.GetPixel(20, 20).ToArgb());
                }
                File.Delete(file);
            });
        }

        [Fact]
        public void TheStatusBarShowsThePointUnderTheCursor()
        {
            Ui.Run(form =>
            {
                Ui.Render(form);
                Control canvas = form._paintControl.Controls[0];
                Point3d centre = GSpot.I.CurrentRender.ZBuffer[20 + 20 * 40];
                Cursor.Position = canvas.PointToScreen(new Point(20, 20));
                // The status shows x with 15 decimals, then "; ".
                Ui.WaitFor(() => form.PointsCoord.StartsWith(centre.x.ToString("F15") + "; "));
                Cursor.Position = canvas.PointToScreen(new Point(1, 1));
                // The corner cell is empty, and an empty cell shows the placeholder.
                Ui.WaitFor(() => form.PointsCoord == "x; y; z");

                // A drag carries the cursor past the canvas's edge.
                typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(canvas, new object[] { new MouseEventArgs(MouseButtons.Left, 0, 20, 45, 0) });
                // y = 45 lies past the 40 rows, and the placeholder is expected.
                Assert.Equal("x; y; z", form.PointsCoord);
            });
        }

        [Fact]
        public void ANewResolutionLeavesABlankCanvasUntilTheNextStart()
        {
            string file = Path.GetTempFileName();
            // Only the resolution changes, from 40 to 80.
            File.WriteAllText(file, "[Render]\nresolution = 80\n");
            Ui.Run(form =>
            {
                Ui.Render(form);
                form.LoadSettings(file);
                Control canvas = form._paintControl.Controls[0];
                // (60, 60) is on the new 80-pixel canvas, but the buffer was dropped, so no point
                // lies under it.
                Cursor.Position = canvas.PointToScreen(new Point(60, 60));
                // Pumps messages for about 200 ms so the mouse move is handled.
                for (int i = 0; i < 20; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
                Assert.Equal("x; y; z", form.PointsCoord);
                Ui.Item(form.shadingMenuItem, "Light").PerformClick();
                Ui.Render(form);
                // The next Start builds a buffer of 80 * 80 = 6400 cells.
                Assert.Equal(80 * 80, GSpot.I.CurrentRender.ZBuffer.Length);
            });
            File.Delete(file);
        }

        [Fact]
        public void NormalBy3DotGivesTheUnitCrossProduct()
        {
            Ui.Run(form =>
            {
                // (1, 0, 0) × (0, 1, 0) = (0, 0, 1).
                Vector3d n = form._paintControl.NormalBy3Dot(new Point3d(), new Point3d { x = 1 }, new Point3d { y = 1 });
                Assert.Equal(new Vector3d(0, 0, 1), n);
            });
        }

        [Fact]
        public void FindNormalsLeavesBorderPointsWithoutANormal()
        {
            Ui.Run(form =>
            {
                Entity.Render render = GSpot.I.CurrentRender;
                render.Resolution = 5;
                render.ZBuffer = new Point3d[25];
                for (int i = 0; i < 25; i++)
                    render.ZBuffer[i] = new Point3d { x = i % 5, y = i / 5, IsNormalPresent = true };
                form._paintControl.FindNormals();
                for (int i = 0; i < 25; i++)
                {
                    // The first or last row or column. A 5 × 5 grid leaves 9 inner points.
                    bool border = i % 5 == 0 || i % 5 == 4 || i / 5 == 0 || i / 5 == 4;
                    Assert.Equal(!border, render.ZBuffer[i].IsNormalPresent);
                    if (!border)
                        Assert.Equal(1.0, Math.Abs(render.ZBuffer[i].n.Z), 9);
                }

                // The centre's upper-left neighbour pair is missing, and its normal is the one a
                // call on other neighbours left: the new normal must not lean on it.
                render.ZBuffer[6] = null;
                render.ZBuffer[12].n = new Vector3d(1, 0, 0);
                form._paintControl.FindNormals();
                // Cell 6 is (1, 1), upper left of the centre (2, 2). The normal must still be
                // along z, not the stale (1, 0, 0).
                Assert.Equal(1.0, Math.Abs(render.ZBuffer[12].n.Z), 9);
            });
        }
    }
}
