using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using HyperFractal.Entity;
using Xunit;

// The program's state lives in process-wide singletons, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HyperFractal.Tests
{
    /// <summary>
    /// Runs the tests on one UI thread, as the program runs, against one main window created as
    /// the entry point creates it.
    /// </summary>
    internal static class Ui
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
        private static MainForm _form;

        static Ui()
        {
            Thread thread = new Thread(() =>
            {
                foreach (Action action in Work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Runs a test with the Mandelbulb chosen, shadows on and small default render settings.
        /// </summary>
        public static void Run(Action<MainForm> test)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try
                    {
                        if (_form == null)
                        {
                            _form = new MainForm();
                            _form.Show();
                        }
                        Entity.Render render = GSpot.I.CurrentRender;
                        render.Resolution = 40;
                        render.Steps = 50;
                        render.Perspective = 0.002;
                        render.Projection = Entity.Render.ProjectionType.ThreePoint;
                        _form.fractalComboBox.SelectedIndex = 0;
                        _form.shadowsMenuItem.Checked = true;
                        Application.DoEvents();
                        test(_form);
                    }
                    catch (Exception exception)
                    {
                        error = ExceptionDispatchInfo.Capture(exception);
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                error.Throw();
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
