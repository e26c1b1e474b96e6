using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HyperFractal.Entity;
using HyperFractal.Entity.Fractals;
using Xunit;

namespace HyperFractal.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsComeBackOnLoad()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string working = Environment.CurrentDirectory;
            FMandelbulb bulb = (FMandelbulb) GSpot.I.SupportedFractals[0];
            FQuadray quadray = (FQuadray) GSpot.I.SupportedFractals[5];
            FMengerIFS menger = (FMengerIFS) GSpot.I.SupportedFractals[7];
            try
            {
                // SaveProperties writes to the working directory, so this test points it at a
                // fresh folder.
                Environment.CurrentDirectory = folder;
                Ui.Run(form =>
                {
                    // Values unlike the defaults, so a load that did nothing would fail.
                    GSpot.I.CurrentRender.Resolution = 77;
                    bulb.Power = 5;
                    quadray.Scale = 3;
                    quadray.Bail = 50;
                    menger.Bail = 12;
                    form.saveSettingsMenuItem.PerformClick();
                    string file = Path.Combine(folder, bulb.GetFilename() + ".hfp");
                    Assert.True(File.Exists(file));
                    Ui.WaitFor(() => form._loggerControl.LoggerTextBox.Text.Contains(bulb.GetFilename() + ".hfp"));

                    // Changed again so that the load has to bring the saved values back.
                    GSpot.I.CurrentRender.Resolution = 88;
                    bulb.Power = 6;
                    quadray.Scale = 2;
                    quadray.Bail = 64;
                    menger.Bail = 10;
                    form.LoadSettings(file);
                    Assert.Equal(77, GSpot.I.CurrentRender.Resolution);
                    Assert.Equal(5, bulb.Power);
                    Assert.Equal(3, quadray.Scale);
                    Assert.Equal(50, quadray.Bail);
                    Assert.Equal(12, menger.Bail);
                    // The canvas is one pixel per cell, so it is 77 wide.
                    Assert.Equal(77, form._paintControl.Controls[0].Width);

                    // A missing file changes nothing.
                    form.LoadSettings(Path.Combine(folder, "missing.hfp"));
                    Assert.Equal(77, GSpot.I.CurrentRender.Resolution);
                    Assert.Equal(5, bulb.Power);
                });
            }
            finally
            {
                // The fractals are shared across tests, so the defaults are put back even after a
                // failure.
                bulb.Power = 8;
                quadray.Scale = 2;
                quadray.Bail = 64;
                menger.Bail = 10;
                Environment.CurrentDirectory = working;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ValuesThatDoNotParseFallBackAsEachDeserializeSays()
        {
            string file = Path.GetTempFileName();
            FMandelbulb bulb = (FMandelbulb) GSpot.I.SupportedFractals[0];
            FJuliabulb julia = (FJuliabulb) GSpot.I.SupportedFractals[1];
            // Every value fails to parse, so each property falls back to the default its
            // Deserialize gives.
            File.WriteAllText(file, "[Render]\nresolution = x\nsteps = x\nperspective = x\nprojection = x\n"
                + "[Mandelbulb]\niterations = x\nzoom = x\npower = x\n[Juliabulb]\nbail = x\n");
            Ui.Run(form =>
            {
                form.LoadSettings(file);
                Entity.Render render = GSpot.I.CurrentRender;
                Assert.Equal(200, render.Resolution);
                Assert.Equal(50, render.Steps);
                Assert.Equal(0.002, render.Perspective);
                Assert.Equal(Entity.Render.ProjectionType.ZeroPoint, render.Projection);
                Assert.Equal(10, bulb.Iterations);
                Assert.Equal(1.5, bulb.View.Zoom);
                Assert.Equal(8, bulb.Power);
                Assert.Equal(4, julia.Bail);
            });
            // Put back in case the load changed it.
            julia.Bail = 4;
            File.Delete(file);
        }

        [Fact]
        public void ViewCommandsHideAndShowThePanelsAndTheirCheckMarksFollow()
        {
            Ui.Run(form =>
            {
                // The log starts visible, so its item starts checked.
                Assert.True(form.LogMenuItem.Checked);
                form.LogMenuItem.PerformClick();
                Assert.True(form._loggerControl.IsHidden);
                Assert.False(form.LogMenuItem.Checked);
                form.LogMenuItem.PerformClick();
                Assert.False(form._loggerControl.IsHidden);
                Assert.True(form.LogMenuItem.Checked);

                Assert.True(form.RenderViewMenuItem.Checked);
                form.RenderViewMenuItem.PerformClick();
                Assert.False(form.RenderViewMenuItem.Checked);
                form.RenderViewMenuItem.PerformClick();
                Assert.True(form.RenderViewMenuItem.Checked);
            });
        }

        [Fact]
        public void AboutOpensAndItsCloseButtonClosesIt()
        {
            Ui.Run(form =>
            {
                bool opened = false;
                // ShowDialog blocks this thread, so the timer closes the dialog from inside its
                // message loop.
                Timer closer = new Timer { Interval = 100 };
                closer.Tick += (sender, e) =>
                {
                    AboutForm about = Application.OpenForms.OfType<AboutForm>().FirstOrDefault();
                    if (about == null)
                        return;
                    opened = true;
                    closer.Stop();
                    about.Controls.OfType<Button>().Single(b => b.Text == "Close").PerformClick();
                };
                closer.Start();
                form.aboutMenuItem.PerformClick();
                // Reached only after the dialog has closed.
                closer.Dispose();
                Assert.True(opened);
                // A closed dialog leaves OpenForms.
                Assert.Empty(Application.OpenForms.OfType<AboutForm>());
            });
        }
    }
}
