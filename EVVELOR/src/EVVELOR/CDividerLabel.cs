using System.Drawing;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// The caption of an option inside its group: a label with a line drawn beside the text.
    /// </summary>
    public class CDividerLabel : Label
    {
        public CDividerLabel()
        {
            AutoSize = false;
            Height = 18;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int x = (int)e.Graphics.MeasureString(Text, Font).Width + 4;
            int y = Height / 2;
            if (x < Width)
            {
                ControlPaint.DrawBorder3D(e.Graphics, x, y, Width - x, 2, Border3DStyle.Etched, Border3DSide.Top);
            }
        }
    }
}
