/*
 * Shows a running log in a read-only rich text box that other code fills through LoggerTextBox.
 * Whenever the text changes or the box is resized, the view jumps to the end as long as the
 * autoscroll toggle is checked. Toolbar buttons clear the log, which restarts the "Log from" time,
 * or write it to a file. Visibility changes are mirrored onto a menu item's check mark.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using HyperFractal.Entity;
namespace HyperFractal.Controls
{
    public class LoggerControl : DockControl
    {

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoggerControl));
            this.richTextBox = new System.Windows.Forms.RichTextBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.saveLogToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.clearToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.fromTimeToolStripLabel = new System.Windows.Forms.ToolStripLabel();
            this.autoscrollToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.saveLogFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // richTextBox
            // 
            this.richTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.richTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox.DetectUrls = false;
            this.richTextBox.Location = new System.Drawing.Point(0, 28);
            this.richTextBox.Name = "richTextBox";
            this.richTextBox.ReadOnly = true;
            this.richTextBox.Size = new System.Drawing.Size(510, 148);
            this.richTextBox.TabIndex = 0;
            this.richTextBox.Text = "";
            this.richTextBox.Resize += new System.EventHandler(this.richTextBox_Resize);
            this.richTextBox.TextChanged += new System.EventHandler(this.richTextBox_TextChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveLogToolStripButton,
            this.toolStripSeparator1,
            this.clearToolStripButton,
            this.fromTimeToolStripLabel,
            this.autoscrollToolStripButton});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(511, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // saveLogToolStripButton
            // 
            this.saveLogToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.saveLogToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("saveLogToolStripButton.Image")));
            this.saveLogToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.saveLogToolStripButton.Name = "saveLogToolStripButton";
            this.saveLogToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.saveLogToolStripButton.Text = "Save log to text file";
            this.saveLogToolStripButton.Click += new System.EventHandler(this.saveLogToolStripButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // clearToolStripButton
            // 
            this.clearToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.clearToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.clearToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("clearToolStripButton.Image")));
            this.clearToolStripButton.ImageTransparentColor = System.Drawing.Color.Black;
            this.clearToolStripButton.Name = "clearToolStripButton";
            this.clearToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.clearToolStripButton.Text = "Clear log";
            this.clearToolStripButton.Click += new System.EventHandler(this.clearToolStripButton_Click);
            // 
            // fromTimeToolStripLabel
            // 
            this.fromTimeToolStripLabel.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.fromTimeToolStripLabel.Name = "fromTimeToolStripLabel";
            this.fromTimeToolStripLabel.Size = new System.Drawing.Size(12, 22);
            this.fromTimeToolStripLabel.Text = "?";
            // 
            // autoscrollToolStripButton
            // 
            this.autoscrollToolStripButton.Checked = true;
            this.autoscrollToolStripButton.CheckOnClick = true;
            this.autoscrollToolStripButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.autoscrollToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.autoscrollToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("autoscrollToolStripButton.Image")));
            this.autoscrollToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.autoscrollToolStripButton.Name = "autoscrollToolStripButton";
            this.autoscrollToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.autoscrollToolStripButton.Text = "Autoscroll to end of log";
            // 
            // saveLogFileDialog
            // 
            this.saveLogFileDialog.DefaultExt = "log";
            this.saveLogFileDialog.Filter = "Text log file (*.log)|*.log";
            this.saveLogFileDialog.SupportMultiDottedExtensions = true;
            // 
            // LoggerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(511, 176);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.richTextBox);
            this.Font = new System.Drawing.Font("Tahoma", 8F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "LoggerControl";
            this.Text = "LoggerControl";
            this.VisibleChanged += new System.EventHandler(this.LoggerControl_VisibleChanged);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private IContainer components;
        private RichTextBox richTextBox;
        private ToolStrip toolStrip1;
        private ToolStripButton clearToolStripButton;
        private ToolStripButton saveLogToolStripButton;
        private SaveFileDialog saveLogFileDialog;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripLabel fromTimeToolStripLabel;
        private ToolStripButton autoscrollToolStripButton;

        public LoggerControl()
            : base()
        {
            InitializeComponent();
            // The label marks when the current log began; clearing the log resets it the same way.
            fromTimeToolStripLabel.Text = "Log from: " + DateTime.Now.ToLongTimeString();
        }

        public RichTextBox LoggerTextBox
        {
            get { return richTextBox; }
        }

        private void LoggerControl_VisibleChanged(object sender, EventArgs e)
        {
            if (_mainForm != null)
                _mainForm.LogMenuItem.Checked = !IsHidden;
        }

        private void clearToolStripButton_Click(object sender, EventArgs e)
        {
            richTextBox.Clear();
            fromTimeToolStripLabel.Text = "Log from: " + DateTime.Now.ToLongTimeString();
        }

        private void saveLogToolStripButton_Click(object sender, EventArgs e)
        {
            if (saveLogFileDialog.ShowDialog() == DialogResult.OK)
                richTextBox.SaveFile(saveLogFileDialog.FileName, RichTextBoxStreamType.PlainText);
        }

        private void CheckAutoScroll()
        {
            if (autoscrollToolStripButton.Checked)
            {
                // Collapsing the selection and moving the caret past the last character lets
                // ScrollToCaret bring the final line into view; with the toggle unchecked the
                // user's scroll position is left alone.
                richTextBox.SelectionLength = 0;
                richTextBox.SelectionStart = richTextBox.Text.Length;
                richTextBox.ScrollToCaret();
            }
        }

        private void richTextBox_TextChanged(object sender, EventArgs e)
        {
            CheckAutoScroll();
        }

        private void richTextBox_Resize(object sender, EventArgs e)
        {
            CheckAutoScroll();
        }

    }
}
