// Stand-in for a DockPanelSuite theme package (ThemeVS2015 and its kin), which the package
// registry here does not serve. DockPanelSuite 3.1.1 shows no content while DockPanel.Theme is
// its built-in placeholder; this theme takes over the placeholder's factories, so the panels
// are shown, as plain panes without captions or tabs.
namespace WeifenLuo.WinFormsUI.Docking
{
    public class PlainTheme : ThemeBase
    {
        public PlainTheme()
        {
            DockPanelExtender source = new DockPanel().Theme.Extender;
            Extender.DockPaneFactory = source.DockPaneFactory;
            Extender.DockPaneSplitterControlFactory = source.DockPaneSplitterControlFactory;
            Extender.WindowSplitterControlFactory = source.WindowSplitterControlFactory;
            Extender.FloatWindowFactory = source.FloatWindowFactory;
            Extender.DockWindowFactory = source.DockWindowFactory;
            Extender.DockPaneCaptionFactory = source.DockPaneCaptionFactory;
            Extender.DockPaneStripFactory = source.DockPaneStripFactory;
            Extender.AutoHideStripFactory = source.AutoHideStripFactory;
            Extender.AutoHideWindowFactory = source.AutoHideWindowFactory;
            Extender.PaneIndicatorFactory = source.PaneIndicatorFactory;
            Extender.PanelIndicatorFactory = source.PanelIndicatorFactory;
            Extender.DockOutlineFactory = source.DockOutlineFactory;
            Extender.DockIndicatorFactory = source.DockIndicatorFactory;
        }
    }
}
