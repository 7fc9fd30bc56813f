using System.Collections.Generic;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// A bulk "apply" toggle: its option, whether it applies to the option's settings, and the
    /// controls it enables.
    /// </summary>
    public class CPtrs_Bulk
    {
        public CPtrs_ControlActive pc;
        public bool isSetttings;
        public List<Control> bulkSwitchChildren = new List<Control>();
    }
}
