using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using HyperFractal.Entity;
using Xunit;

// The program's state lives in process-wide singletons, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HyperFractal.Tests
{
    internal static class Ui
    {
        /// <summary>
        /// Opens the main window as the entry point does, with the Mandelbulb chosen and small,
        /// default render settings.
        /// </summary>
        public static MainForm Open()
        {
            Entity.Render render = GSpot.I.CurrentRender;
            render.Resolution = 40;
            render.Steps = 50;
            render.Perspective = 0.002;
            render.Projection = Entity.Render.ProjectionType.ThreePoint;
            MainForm form = new MainForm();
            form.Show();
            form.fractalComboBox.SelectedIndex = 0;
            Application.DoEvents();
            return form;
        }

        public static void WaitFor(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(60))
                    throw new TimeoutException();
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs Render > Start and waits until StopRendering has stopped the refresh timer.
        /// </summary>
        public static void Render(MainForm form)
        {
            form.startMenuItem.PerformClick();
            WaitFor(() => !form.refreshTimer.Enabled && !GSpot.I.CurrentRender.IsRendering());
        }

        public static ToolStripItem Item(ToolStripMenuItem menu, string text)
        {
            foreach (ToolStripItem item in menu.DropDownItems)
                if (item.Text == text)
                    return item;
            throw new ArgumentException(text);
        }
    }
}
