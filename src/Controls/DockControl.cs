/*
 * A dockable panel base that stores the main form passed to SetParentForm, for subclasses to use.
 */
namespace HyperFractal.Controls
{
    using System.Windows.Forms;
    using WeifenLuo.WinFormsUI.Docking;

    public class DockControl : DockContent
    {
        protected MainForm _mainForm;

        public void SetParentForm(MainForm parentForm)
        {
            this._mainForm = parentForm;
        }
    }
}
