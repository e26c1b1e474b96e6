/*
 * A dockable panel titled Navigation with no child controls of its own: it only sets a fixed
 * single border, the font and a starting client size of 265 by 273.
 */
namespace HyperFractal.Controls
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class NavigationControl : DockControl
    {
        private IContainer components;

        public NavigationControl()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x109, 0x111);
            this.Font = new Font("Tahoma", 8f);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Name = "NavigationControl";
            this.Text = "Navigation";
            this.ResumeLayout(false);
        }
    }
}
