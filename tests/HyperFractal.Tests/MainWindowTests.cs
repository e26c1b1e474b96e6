using HyperFractal.Entity;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace HyperFractal.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void ShowsTheThreePanelsAndTheLoggerWritesToTheLogPanel()
        {
            Ui.Run(form =>
            {
                // The render view, the log and the navigation panel, and nothing else.
                Assert.Equal(3, form.dockPanel.Contents.Count);
                foreach (DockContent panel in new DockContent[] { form._paintControl, form._loggerControl, form._navigationControl })
                {
                    Assert.True(panel.Visible);
                    Assert.False(panel.IsHidden);
                }
                Logger.I.WriteLine("a line for the log panel");
                // Polled rather than read at once, since the text may reach the box after
                // WriteLine returns.
                Ui.WaitFor(() => form._loggerControl.LoggerTextBox.Text.Contains("a line for the log panel"));
            });
        }
    }
}
