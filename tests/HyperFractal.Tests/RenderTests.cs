using System;
using System.Linq;
using HyperFractal.Entity;
using HyperFractal.Entity.Fractals;
using Xunit;

namespace HyperFractal.Tests
{
    public class RenderTests
    {
        [Fact]
        public void ChoosingAFractalMakesItCurrentAndTheGridsFollowIt()
        {
            Ui.Run(form =>
            {
                Assert.Equal(GSpot.I.SupportedFractals.Count, form.fractalComboBox.Items.Count);
                // Index 4 is the Menger Sponge.
                form.fractalComboBox.SelectedIndex = 4;
                Fractal sponge = GSpot.I.SupportedFractals[4];
                Assert.Same(sponge, GSpot.I.CurrentFractal);
                Assert.Same(sponge, form.fractalPropertyGrid.SelectedObject);
                Assert.Same(sponge.View, form.viewPropertyGrid.SelectedObject);
                // The render grid always shows the one shared render, whichever fractal is chosen.
                Assert.Same(GSpot.I.CurrentRender, form.renderPropertyGrid.SelectedObject);
            });
        }

        [Fact]
        public void StartRendersTheChosenFractalIntoTheBuffer()
        {
            Ui.Run(form =>
            {
                Ui.Render(form);
                Point3d[] buffer = GSpot.I.CurrentRender.ZBuffer;
                // 40 × 40 = 1600 cells, with the centre hit and all four corners missing the
                // fractal.
                Assert.Equal(40 * 40, buffer.Length);
                Assert.NotNull(buffer[20 + 20 * 40]);
                Assert.Null(buffer[0]);
                Assert.Null(buffer[39]);
                Assert.Null(buffer[39 * 40]);
                Assert.Null(buffer[39 + 39 * 40]);
                // Written by StopRendering once the last thread ends.
                Assert.Contains("Render ended", form._loggerControl.LoggerTextBox.Text);
            });
        }

        [Fact]
        public void StopEndsALongRenderEarly()
        {
            Ui.Run(form =>
            {
                // With this many depth layers a whole render would take many minutes.
                GSpot.I.CurrentRender.Resolution = 600;
                GSpot.I.CurrentRender.Steps = 100000;
                form.startMenuItem.PerformClick();
                // Waits until every thread is running, so Stop meets a render in progress.
                Ui.WaitFor(() => GSpot.I.CurrentRender.ThreadsIsRender.All(rendering => rendering));
                DateTime stopped = DateTime.Now;
                form.stopMenuItem.PerformClick();
                // StopRendering stops the timer, so this waits for the last thread to end.
                Ui.WaitFor(() => !form.refreshTimer.Enabled);
                Assert.True(DateTime.Now - stopped < TimeSpan.FromSeconds(10));
                Assert.False(GSpot.I.CurrentRender.IsRendering());
            });
        }

        [Fact]
        public void EachFractalHoldsAPointInsideAndNotOneOutside()
        {
            // Listed in the order of SupportedFractals.
            var cases = new[]
            {
                new { Name = "Mandelbulb", In = new[] { 0.1, 0.1, 0.1 }, Out = new[] { 1.5, 1.5, 1.5 } },
                new { Name = "Juliabulb", In = new[] { 0.1, 0.1, 0.1 }, Out = new[] { 1.5, 1.5, 1.5 } },
                new { Name = "Lambdabulb", In = new[] { 0.1, 0.1, 0.1 }, Out = new[] { 1.5, 1.5, 1.5 } },
                new { Name = "Mandelbox", In = new[] { 0.1, 0.1, 0.1 }, Out = new[] { 10.0, 10.0, 10.0 } },
                new { Name = "Menger Sponge", In = new[] { 0.1, 0.1, 0.1 }, Out = new[] { 0.5, 0.5, 0.5 } },
                new { Name = "Quadray", In = new[] { 0.01, 0.02, 0.03 }, Out = new[] { 0.1, 0.1, 0.1 } },
                new { Name = "Escape Time IFS", In = new[] { 0.1, 0.1, 0.1 }, Out = new[] { 1.5, 1.5, 1.5 } },
                new { Name = "Menger IFS", In = new[] { 0.1, 0.1, 0.1 }, Out = new[] { 0.2, 0.0, 0.0 } },
            };
            Assert.Equal(cases.Length, GSpot.I.SupportedFractals.Count);
            for (int i = 0; i < cases.Length; i++)
            {
                Fractal fractal = GSpot.I.SupportedFractals[i];
                Assert.Equal(cases[i].Name, fractal.Name);
                Assert.True(fractal.IsInSet(cases[i].In[0], cases[i].In[1], cases[i].In[2]), fractal.Name);
                Assert.False(fractal.IsInSet(cases[i].Out[0], cases[i].Out[1], cases[i].Out[2]), fractal.Name);
            }

            // The Mandelbox's ball fold grows a vector inside the minimum radius by fixedRadius² /
            // minRadius², and inside the fixed radius by fixedRadius² / r².
            FMandelbox box = (FMandelbox) GSpot.I.SupportedFractals[3];
            Assert.False(box.IsInSet(0.495, 0, 0));
            box.FixedRadius = 1.5;
            bool inside = box.IsInSet(-3.39, 0, 0);
            // Restored before the assertion so a failure does not leave the shared fractal changed
            // for other tests.
            box.FixedRadius = 1;
            Assert.False(inside);
        }

        [Fact]
        public void EachBandLandsAtItsOwnRowsWhenResolutionIsNotAMultipleOfTheThreads()
        {
            Entity.Render render = GSpot.I.CurrentRender;
            Fractal fractal = GSpot.I.SupportedFractals[0];
            int threads = render.ThreadsCount;
            // One row more than a multiple of the thread count. For example, 4 threads give 41
            // rows.
            int resolution = 10 * threads + 1;
            // Zero-point projection keeps each point at its pixel's x and y. It is set back to
            // ThreePoint below.
            render.Projection = Entity.Render.ProjectionType.ZeroPoint;
            // So close in, every pixel looks at the bulb, the rows left over after the bands too.
            fractal.View.Zoom = 0.05;
            Point3d[] buffer = new Point3d[resolution * resolution];
            for (int threadId = 0; threadId < threads; threadId++)
            {
                // Each thread id fills its own rows of the shared buffer, so calling them in turn
                // covers the whole buffer.
                fractal.Generate(threadId, resolution, 50, buffer);
            }
            render.Projection = Entity.Render.ProjectionType.ThreePoint;

            // Without perspective a point keeps the x and y of its pixel.
            double step = 2.0 * fractal.View.Zoom / resolution;
            int points = 0;
            for (int row = 0; row < resolution; row++)
            {
                for (int column = 0; column < resolution; column++)
                {
                    Point3d p = buffer[column + row * resolution];
                    if (p == null)
                        continue;
                    points++;
                    // Row 0 lies at y = +zoom, and y falls by one step per row.
                    Assert.Equal(fractal.View.Zoom - row * step, p.y, 9);
                    Assert.Equal(-fractal.View.Zoom + column * step, p.x, 9);
                }
            }
            // Every cell is filled, the leftover row included.
            Assert.Equal(resolution * resolution, points);
            // Puts back the zoom the other tests expect.
            fractal.View.Zoom = 1.5;
        }
    }
}
