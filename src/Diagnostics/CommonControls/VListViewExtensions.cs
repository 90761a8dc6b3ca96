using System.Security;
using System.Windows.Forms;

using Vector.LANLAREL.CommonControls;

namespace Vector.Diagnostics.CommonControls
{
    public static class VListViewExtensions
    {
        /// <summary>
        /// Makes all VListViews contained in a control and its child controls repaint themselves.
        /// </summary>
        /// <param name="element"></param>
        public static void ForceRepaintOfVListViews(this Control element)
        {
            // A null root is ignored and nothing is repainted.
            if (element == null)
                return;

            foreach (Control control in element.Controls)
                if (control != null)
                {
                    if (control is VListView)
                        (control as VListView).ForceRepaint();

                    control.ForceRepaintOfVListViews();
                }
        }
    }
}
