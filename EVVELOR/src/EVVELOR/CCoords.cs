using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// The layout cursor of the options panel: the container being filled, the left edge, the
    /// bottom of the last control and the width left for controls.
    /// </summary>
    public class CCoords
    {
        public Control target;
        public int lpos;
        public int vPos;
        public int availableWidth;
    }
}
