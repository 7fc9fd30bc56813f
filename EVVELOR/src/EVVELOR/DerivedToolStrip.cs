using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// The toolbar of a log tab; the tab uses only what ToolStrip has.
    /// </summary>
    public class DerivedToolStrip : ToolStrip
    {
    }
}
