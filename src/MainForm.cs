namespace HyperFractal
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using HyperFractal.Controls;
    using HyperFractal.Entity;
    using HyperFractal.Entity.Fractals;
    using WeifenLuo.WinFormsUI.Docking;

    /// <summary>
    /// Main window: the menus, the fractal list with its property grids, the status bar, and a
    /// dock panel holding the render view, the log and the navigation panel.
    /// </summary>
    public class MainForm : Form
    {
        internal PaintControl _paintControl;
        internal LoggerControl _loggerControl;
        internal NavigationControl _navigationControl;

        private IContainer components;
        private MenuStrip menuStrip;
        private ToolStripMenuItem fileMenuItem;
        internal ToolStripMenuItem saveSettingsMenuItem;
        private ToolStripMenuItem loadSettingsMenuItem;
        private ToolStripMenuItem saveImageMenuItem;
        private ToolStripMenuItem exitMenuItem;
        private ToolStripMenuItem viewMenuItem;
        public ToolStripMenuItem RenderViewMenuItem;
        public ToolStripMenuItem LogMenuItem;
        private ToolStripMenuItem renderMenuItem;
        internal ToolStripMenuItem startMenuItem;
        internal ToolStripMenuItem stopMenuItem;
        internal ToolStripMenuItem shadingMenuItem;
        internal ToolStripMenuItem shadowsMenuItem;
        internal ToolStripMenuItem invertColorsMenuItem;
        private ToolStripMenuItem helpMenuItem;
        internal ToolStripMenuItem aboutMenuItem;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel pointsCoordStatusLabel;
        private Panel settingsPanel;
        internal ComboBox fractalComboBox;
        private TabControl settingsTabControl;
        internal PropertyGrid fractalPropertyGrid;
        internal PropertyGrid viewPropertyGrid;
        internal PropertyGrid renderPropertyGrid;
        internal DockPanel dockPanel;
        internal Timer refreshTimer;
        private SaveFileDialog saveImageFileDialog;
        private OpenFileDialog loadSettingsFileDialog;

        /// <summary>
        /// The order matters here. InitializeComponent creates dockPanel before the panels are
        /// shown in it. SetParentForm runs before Show. Logger is pointed at the log panel before
        /// anything is logged through it.
        /// </summary>
        public MainForm()
        {
            this.InitializeComponent();
            this._paintControl = new PaintControl();
            this._loggerControl = new LoggerControl();
            this._navigationControl = new NavigationControl();
            this._paintControl.SetParentForm(this);
            this._loggerControl.SetParentForm(this);
            this._navigationControl.SetParentForm(this);
            Logger.I.SetLoggerControl(this._loggerControl);
            GSpot.I.CurrentRender.MainControl = this;

            // Under Mono only the document area and the panes split off it are drawn.
            this._paintControl.Show(this.dockPanel, DockState.Document);
            // Both panes split the paint control's pane, so the paint control must be shown first.
            // The log takes 0.3 of that pane's height and the navigation panel 0.25 of its width.
            this._loggerControl.Show(this._paintControl.Pane, DockAlignment.Bottom, 0.3);
            this._navigationControl.Show(this._paintControl.Pane, DockAlignment.Right, 0.25);

            foreach (Fractal fractal in GSpot.I.SupportedFractals)
            {
                this.fractalComboBox.Items.Add(fractal);
            }
            // Fires SelectedIndexChanged, which fills the three grids. Had CurrentFractal not been
            // added above, nothing would be selected and the grids would stay empty.
            this.fractalComboBox.SelectedItem = GSpot.I.CurrentFractal;
        }

        /// <summary>
        /// The coordinates of the point under the cursor, shown in the status bar.
        /// </summary>
        public string PointsCoord
        {
            get { return this.pointsCoordStatusLabel.Text; }
            set { this.pointsCoordStatusLabel.Text = value; }
        }

        /// <summary>
        /// Called on the UI thread when the last render thread has ended.
        /// </summary>
        public void StopRendering()
        {
            // The timer stops first, so no tick repaints after this. The refresh then draws the
            // points the last thread added.
            this.refreshTimer.Stop();
            this._paintControl.RefreshCanvas();
            Logger.I.WriteLine("Render ended");
        }

        /// <summary>
        /// LoadProperties changes the objects the grids already show, so the grids are only
        /// refreshed. The buffer and canvas are reset on every load, even when the file leaves
        /// Resolution as it was.
        /// </summary>
        internal void LoadSettings(string filename)
        {
            GSpot.I.LoadProperties(filename);
            this.fractalPropertyGrid.Refresh();
            this.viewPropertyGrid.Refresh();
            this.renderPropertyGrid.Refresh();
            this.ResolutionChanged();
        }

        /// <summary>
        /// Drops the last render's buffer, which holds the old Resolution squared points, and
        /// sizes the canvas to the new Resolution; the view stays blank until the next Start.
        /// </summary>
        private void ResolutionChanged()
        {
            GSpot.I.CurrentRender.ZBuffer = null;
            this._paintControl.ResizeCanvas();
        }

        private void ShowSettings()
        {
            this.fractalPropertyGrid.SelectedObject = GSpot.I.CurrentFractal;
            this.viewPropertyGrid.SelectedObject = GSpot.I.CurrentFractal.View;
            this.renderPropertyGrid.SelectedObject = GSpot.I.CurrentRender;
        }

        /// <summary>
        /// Hidden panels stay in the dock panel, so showing one again needs no pane or alignment.
        /// </summary>
        private static void TogglePanel(DockContent panel)
        {
            if (panel.IsHidden)
            {
                panel.Show();
            }
            else
            {
                panel.Hide();
            }
        }

        private void fractalComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The cast always holds, since the constructor adds only Fractal items.
            GSpot.I.CurrentFractal = (Fractal) this.fractalComboBox.SelectedItem;
            this.ShowSettings();
        }

        private void renderPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Matched by property name, so a rename of Resolution would skip the reset. Other
            // render settings take effect at the next Start.
            if (e.ChangedItem.PropertyDescriptor.Name == "Resolution")
            {
                this.ResolutionChanged();
            }
        }

        private void saveSettingsMenuItem_Click(object sender, EventArgs e)
        {
            GSpot.I.SaveProperties();
            // Repeats the name SaveProperties writes. The file goes to the working directory.
            Logger.I.WriteLine("Settings saved to " + GSpot.I.CurrentFractal.GetFilename() + ".hfp");
        }

        private void loadSettingsMenuItem_Click(object sender, EventArgs e)
        {
            if (this.loadSettingsFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                this.LoadSettings(this.loadSettingsFileDialog.FileName);
            }
        }

        private void saveImageMenuItem_Click(object sender, EventArgs e)
        {
            this.saveImageFileDialog.FileName = GSpot.I.CurrentFractal.GetFilename() + ".png";
            if (this.saveImageFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                this._paintControl.SaveImage(this.saveImageFileDialog.FileName);
            }
        }

        private void exitMenuItem_Click(object sender, EventArgs e)
        {
            // This is the form passed to Application.Run, so closing it ends the program.
            base.Close();
        }

        private void RenderViewMenuItem_Click(object sender, EventArgs e)
        {
            TogglePanel(this._paintControl);
        }

        private void LogMenuItem_Click(object sender, EventArgs e)
        {
            TogglePanel(this._loggerControl);
        }

        private void startMenuItem_Click(object sender, EventArgs e)
        {
            // A second Start while threads are still running is ignored rather than restarting
            // them.
            if (GSpot.I.CurrentRender.IsRendering())
            {
                return;
            }
            // A fresh canvas: DrawPoints skips empty cells, so the last picture would show through.
            this._paintControl.ResizeCanvas();
            GSpot.I.CurrentRender.RenderStart();
            // Started after RenderStart, so StopRendering is what stops it once the last thread
            // ends.
            this.refreshTimer.Start();
        }

        private void stopMenuItem_Click(object sender, EventArgs e)
        {
            GSpot.I.CurrentRender.RenderStop();
        }

        private void shadeMenuItem_Click(object sender, EventArgs e)
        {
            // Each shading item holds its shade type in Tag.
            this._paintControl.ShadePoints((int) ((ToolStripItem) sender).Tag);
            // Shadows run after the new colours on every shading click. Toggling the Shadows item
            // by itself repaints nothing.
            this._paintControl.Shadows();
            this._paintControl.RefreshCanvas();
        }

        private void shadowsMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            // Only records the choice; it shows at the next shading click.
            this._paintControl.ShowShadows = this.shadowsMenuItem.Checked;
        }

        private void invertColorsMenuItem_Click(object sender, EventArgs e)
        {
            this._paintControl.InvertColors();
        }

        private void aboutMenuItem_Click(object sender, EventArgs e)
        {
            // The modal dialog is disposed once it closes.
            using (AboutForm about = new AboutForm())
            {
                about.ShowDialog(this);
            }
        }

        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            this._paintControl.RefreshCanvas();
        }

        protected override void Dispose(bool disposing)
        {
            // components holds only refreshTimer, which this disposes.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private ToolStripMenuItem CreateMenuItem(string text, EventHandler click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            item.Click += click;
            return item;
        }

        /// <summary>
        /// Each shading item's Tag is its index in shadeNames, so the names must stay in shade-type
        /// order. Shadows is checked before its handler is attached, so the handler does not run at
        /// startup. Docked controls are laid out from the last one added, so the Fill controls go
        /// in first: dockPanel before the side panel, status and menu bars, and the tab control
        /// before the combo box. The timer repaints every 200 ms while rendering.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.saveSettingsMenuItem = this.CreateMenuItem("&Save settings", this.saveSettingsMenuItem_Click);
            this.loadSettingsMenuItem = this.CreateMenuItem("&Load settings...", this.loadSettingsMenuItem_Click);
            this.saveImageMenuItem = this.CreateMenuItem("Save &image...", this.saveImageMenuItem_Click);
            this.exitMenuItem = this.CreateMenuItem("E&xit", this.exitMenuItem_Click);
            this.fileMenuItem = new ToolStripMenuItem("&File");
            this.fileMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.saveSettingsMenuItem, this.loadSettingsMenuItem, new ToolStripSeparator(),
                this.saveImageMenuItem, new ToolStripSeparator(), this.exitMenuItem });

            this.RenderViewMenuItem = this.CreateMenuItem("&Render view", this.RenderViewMenuItem_Click);
            this.LogMenuItem = this.CreateMenuItem("&Log", this.LogMenuItem_Click);
            this.viewMenuItem = new ToolStripMenuItem("&View");
            this.viewMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.RenderViewMenuItem, this.LogMenuItem });

            this.startMenuItem = this.CreateMenuItem("&Start", this.startMenuItem_Click);
            this.startMenuItem.ShortcutKeys = Keys.F5;
            this.stopMenuItem = this.CreateMenuItem("S&top", this.stopMenuItem_Click);
            this.renderMenuItem = new ToolStripMenuItem("&Render");
            this.renderMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.startMenuItem, this.stopMenuItem });

            this.shadingMenuItem = new ToolStripMenuItem("&Shading");
            string[] shadeNames = { "Light", "Exp", "Distance", "Linear", "Sum of Exp(x2)", "Exp(x2)", "Entropy" };
            for (int shadeType = 0; shadeType < shadeNames.Length; shadeType++)
            {
                ToolStripMenuItem shadeItem = this.CreateMenuItem(shadeNames[shadeType], this.shadeMenuItem_Click);
                shadeItem.Tag = shadeType;
                this.shadingMenuItem.DropDownItems.Add(shadeItem);
            }
            this.shadowsMenuItem = new ToolStripMenuItem("S&hadows");
            this.shadowsMenuItem.CheckOnClick = true;
            this.shadowsMenuItem.Checked = true;
            this.shadowsMenuItem.CheckedChanged += new EventHandler(this.shadowsMenuItem_CheckedChanged);
            this.invertColorsMenuItem = this.CreateMenuItem("&Invert colors", this.invertColorsMenuItem_Click);
            this.shadingMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                new ToolStripSeparator(), this.shadowsMenuItem, this.invertColorsMenuItem });

            this.aboutMenuItem = this.CreateMenuItem("&About", this.aboutMenuItem_Click);
            this.helpMenuItem = new ToolStripMenuItem("&Help");
            this.helpMenuItem.DropDownItems.Add(this.aboutMenuItem);

            this.menuStrip = new MenuStrip();
            this.menuStrip.Items.AddRange(new ToolStripItem[] {
                this.fileMenuItem, this.viewMenuItem, this.renderMenuItem, this.shadingMenuItem, this.helpMenuItem });

            this.pointsCoordStatusLabel = new ToolStripStatusLabel("x; y; z");
            this.statusStrip = new StatusStrip();
            this.statusStrip.Items.Add(this.pointsCoordStatusLabel);

            this.fractalComboBox = new ComboBox();
            this.fractalComboBox.Dock = DockStyle.Top;
            this.fractalComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.fractalComboBox.DisplayMember = "Name";
            this.fractalComboBox.SelectedIndexChanged += new EventHandler(this.fractalComboBox_SelectedIndexChanged);
            this.fractalPropertyGrid = new PropertyGrid();
            this.viewPropertyGrid = new PropertyGrid();
            this.renderPropertyGrid = new PropertyGrid();
            this.renderPropertyGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(this.renderPropertyGrid_PropertyValueChanged);
            this.settingsTabControl = new TabControl();
            this.settingsTabControl.Dock = DockStyle.Fill;
            string[] tabNames = { "Fractal", "View", "Render" };
            PropertyGrid[] grids = { this.fractalPropertyGrid, this.viewPropertyGrid, this.renderPropertyGrid };
            for (int i = 0; i < grids.Length; i++)
            {
                grids[i].Dock = DockStyle.Fill;
                TabPage page = new TabPage(tabNames[i]);
                page.Controls.Add(grids[i]);
                this.settingsTabControl.TabPages.Add(page);
            }
            this.settingsPanel = new Panel();
            this.settingsPanel.Dock = DockStyle.Left;
            this.settingsPanel.Width = 260;
            this.settingsPanel.Controls.Add(this.settingsTabControl);
            this.settingsPanel.Controls.Add(this.fractalComboBox);

            this.dockPanel = new DockPanel();
            this.dockPanel.Dock = DockStyle.Fill;
            this.dockPanel.DocumentStyle = DocumentStyle.DockingWindow;
            this.dockPanel.Theme = new PlainTheme();

            this.refreshTimer = new Timer(this.components);
            this.refreshTimer.Interval = 200;
            this.refreshTimer.Tick += new EventHandler(this.refreshTimer_Tick);

            this.saveImageFileDialog = new SaveFileDialog();
            this.saveImageFileDialog.DefaultExt = "png";
            this.saveImageFileDialog.Filter = "PNG image (*.png)|*.png";
            this.loadSettingsFileDialog = new OpenFileDialog();
            this.loadSettingsFileDialog.Filter = "HyperFractal settings (*.hfp)|*.hfp";

            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(1000, 700);
            base.Controls.Add(this.dockPanel);
            base.Controls.Add(this.settingsPanel);
            base.Controls.Add(this.statusStrip);
            base.Controls.Add(this.menuStrip);
            this.Font = new Font("Tahoma", 8f);
            base.MainMenuStrip = this.menuStrip;
            base.Name = "MainForm";
            this.Text = "HyperFractal";
        }
    }
}
