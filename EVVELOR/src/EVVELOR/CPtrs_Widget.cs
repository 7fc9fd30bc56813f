using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// The title and description labels beside a slider.
    /// </summary>
    public class CPtrs_Widget
    {
        public Label l1;
        public Label l2;
    }
}
