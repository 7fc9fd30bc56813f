using System.Drawing;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// A panel holding an option's control with the option's description to its right. The
    /// description label follows the option's enabled state.
    /// </summary>
    public class CContainerPanelWithText : Panel
    {
        public CContainerPanelWithText(Control inner, CPtrs_ControlActive pc, int width, bool ignoreColors, bool isCheckbox)
        {
            Name = "CONTAINER_" + inner.Name;
            Width = width;
            inner.Left = 0;
            inner.Top = 0;
            Controls.Add(inner);

            Label l = new Label();
            l.Name = "lText_" + inner.Name;
            l.AutoSize = true;
            l.Enabled = false;
            l.Left = inner.Right + (isCheckbox ? 0 : 8);
            l.Top = isCheckbox ? 0 : 3;
            l.MaximumSize = new Size(width - l.Left, 0);
            l.Text = pc.odi.about;
            if (ignoreColors)
            {
                l.BackColor = Color.LightCoral;
            }
            Controls.Add(l);
            pc.associates.Add(l);
            Height = l.Bottom > inner.Bottom ? l.Bottom : inner.Bottom;
        }
    }
}
