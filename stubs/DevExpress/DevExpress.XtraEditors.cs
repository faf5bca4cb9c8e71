// Stand-in for the DevExpress.XtraEditors types that 007's UiMain uses (the vendor's WinForms library,
// not served here): plain WinForms controls.
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    /// <summary>A plain <see cref="UserControl"/>.</summary>
    public class XtraUserControl : UserControl
    {
    }

    /// <summary>A plain bordered <see cref="Panel"/>.</summary>
    public class PanelControl : Panel, ISupportInitialize
    {
        public PanelControl()
        {
            this.BorderStyle = BorderStyle.FixedSingle;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
