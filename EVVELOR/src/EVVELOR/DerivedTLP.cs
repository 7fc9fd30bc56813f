using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// A double-buffered TableLayoutPanel, so the log history list does not flicker as it grows.
    /// </summary>
    public class DerivedTLP : TableLayoutPanel
    {
        public DerivedTLP()
        {
            this.DoubleBuffered = true;
        }
    }
}
