/*
 * An About dialog that shows the program name, its assembly version and library credits with
 * clickable links, and animates a spiral of translucent dots. A 30 ms timer drives the animation,
 * and the angle and radius fields carry the spiral's position from tick to tick. Each tick draws
 * straight onto the window through a Graphics taken from its handle, so the dots are not kept
 * across repaints.
 */
namespace HyperFractal
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;

    public class AboutForm : Form
    {
        private Button button1;
        private IContainer components;
        private LinkLabel docpanelLinkLabel;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private LinkLabel opentkLinkLabel;
        private Random rnd;
        private Timer updateTimer;
        private double x;
        private LinkLabel callaroLinkLabel;
        private Label versionLabel;
        private double y;
        /// <summary>
        /// a is the spiral angle in radians and r its radius in pixels; both start at zero and
        /// persist between ticks.
        /// </summary>
        private double a;
        private double r;

        public AboutForm()
        {
            this.InitializeComponent();
            // Replaces the placeholder text that InitializeComponent puts in versionLabel.
            this.versionLabel.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            this.rnd = new Random((int) DateTime.Now.Ticks);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// The timer was created inside the components container, so disposing the container here
        /// also stops the animation.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void docpanelLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // With shell execution the label's text is used as the file name, so the system's
            // default handler opens the address.
            new Process { StartInfo = { UseShellExecute = true, FileName = this.docpanelLinkLabel.Text } }.Start();
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.label1 = new Label();
            this.label2 = new Label();
            this.button1 = new Button();
            this.callaroLinkLabel = new LinkLabel();
            this.label3 = new Label();
            this.opentkLinkLabel = new LinkLabel();
            this.versionLabel = new Label();
            this.label4 = new Label();
            this.docpanelLinkLabel = new LinkLabel();
            this.updateTimer = new Timer(this.components);
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Tahoma", 15.75f, FontStyle.Regular, GraphicsUnit.Point, 0xcc);
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(130, 0x19);
            this.label1.TabIndex = 0;
            this.label1.Text = "HyperFractal";
            this.label2.AutoSize = true;
            this.label2.Location = new Point(0x17, 0x38);
            this.label2.Name = "label2";
            this.label2.Size = new Size(170, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Copyright © 2011 Quavotor Talterel";
            this.button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button1.Location = new Point(0x123, 230);
            this.button1.Name = "button1";
            this.button1.Size = new Size(0x4b, 0x17);
            this.button1.TabIndex = 2;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.callaroLinkLabel.AutoSize = true;
            this.callaroLinkLabel.Location = new Point(0x17, 0x45);
            this.callaroLinkLabel.Name = "callaroLinkLabel";
            this.callaroLinkLabel.Size = new Size(0x91, 13);
            this.callaroLinkLabel.TabIndex = 3;
            this.callaroLinkLabel.TabStop = true;
            this.callaroLinkLabel.Text = "http://callaro.blogspot.com";
            this.callaroLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.callaroLinkLabel_LinkClicked);
            this.label3.AutoSize = true;
            this.label3.Location = new Point(0x17, 0x5e);
            this.label3.Name = "label3";
            this.label3.Size = new Size(0xf5, 0x27);
            this.label3.TabIndex = 4;
            this.label3.Text = "The Open Toolkit library\r\nCopyright © 2006 - 2009 The Open Toolkit library\r\nSee license at opentk-license.txt";
            this.opentkLinkLabel.AutoSize = true;
            this.opentkLinkLabel.Location = new Point(0x17, 0x85);
            this.opentkLinkLabel.Name = "opentkLinkLabel";
            this.opentkLinkLabel.Size = new Size(0x7f, 13);
            this.opentkLinkLabel.TabIndex = 5;
            this.opentkLinkLabel.TabStop = true;
            this.opentkLinkLabel.Text = "http://www.opentk.com/";
            this.opentkLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.opentkLinkLabel_LinkClicked);
            this.versionLabel.AutoSize = true;
            this.versionLabel.Location = new Point(0x17, 0x22);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new Size(0x23, 13);
            this.versionLabel.TabIndex = 6;
            this.versionLabel.Text = "label4";
            this.label4.AutoSize = true;
            this.label4.Location = new Point(0x17, 0x9e);
            this.label4.Name = "label4";
            this.label4.Size = new Size(0xb3, 0x27);
            this.label4.TabIndex = 7;
            this.label4.Text = "DockPanel Suit\r\nCopyright © 2004-2006 Weifen Luo\r\nUnder the MIT License";
            this.docpanelLinkLabel.AutoSize = true;
            this.docpanelLinkLabel.Location = new Point(0x17, 0xc5);
            this.docpanelLinkLabel.Name = "docpanelLinkLabel";
            this.docpanelLinkLabel.Size = new Size(0xc4, 13);
            this.docpanelLinkLabel.TabIndex = 8;
            this.docpanelLinkLabel.TabStop = true;
            this.docpanelLinkLabel.Text = "http://dockpanelsuite.sourceforge.net/";
            this.docpanelLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.docpanelLinkLabel_LinkClicked);
            this.updateTimer.Enabled = true;
            this.updateTimer.Interval = 30;
            this.updateTimer.Tick += new EventHandler(this.updateTimer_Tick);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x17a, 0x109);
            base.Controls.Add(this.docpanelLinkLabel);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.versionLabel);
            base.Controls.Add(this.opentkLinkLabel);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.callaroLinkLabel);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "AboutForm";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About HyperFractal";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private void opentkLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            new Process { StartInfo = { UseShellExecute = true, FileName = this.opentkLinkLabel.Text } }.Start();
        }

        private void updateTimer_Tick(object sender, EventArgs e)
        {
            Graphics graphics = Graphics.FromHwnd(Handle);
            // ClientSize.Width / 2 is integer division: with the 378-pixel width the radius wraps
            // back to 0 once it exceeds 189.
            if (this.r > (base.ClientSize.Width / 2))
            {
                this.r = 0.0;
            }
            // Dots grow with the radius: at r = 189 and width 378 the bound is 60 * 189 / 378 = 30
            // pixels, and NextDouble picks a size below it.
            double dotSize = this.rnd.NextDouble() * ((60.0 * this.r) / base.ClientSize.Width);
            int dotCount = 4;
            // A full turn split into dotCount parts; with 4 each part is a quarter turn.
            double turnPart = 6.2831853071795862 / dotCount;
            for (int i = 0; i < dotCount; i++)
            {
                // The step grows with i, so one tick adds 0.4 plus six quarter turns (3π) to the
                // angle and moves the radius out by 4.
                this.a += 0.1 + (turnPart * i);
                this.r += 1.0;
                this.x = Math.Cos(this.a) * this.r;
                this.y = Math.Sin(this.a) * this.r;
                // Alpha ranges from 0 to 99 and each colour channel from 127 to 253, which gives
                // faint, light dots.
                Color color = Color.FromArgb((int) (this.rnd.NextDouble() * 100.0), 0x7f + ((int) (this.rnd.NextDouble() * 127.0)), 0x7f + ((int) (this.rnd.NextDouble() * 127.0)), 0x7f + ((int) (this.rnd.NextDouble() * 127.0)));
                SolidBrush brush = new SolidBrush(color);
                // The spiral point is measured from the client centre and marks the ellipse's
                // top-left corner, not its centre.
                graphics.FillEllipse(brush, (base.ClientSize.Width / 2) + ((float) this.x), (base.ClientSize.Height / 2) + ((float) this.y), (float) dotSize, (float) dotSize);
                brush.Dispose();
            }
            graphics.Dispose();
        }

        private void callaroLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            new Process { StartInfo = { UseShellExecute = true, FileName = this.callaroLinkLabel.Text } }.Start();
        }
    }
}
