/*
 * Holds the per-tab state that the log grid's handlers share: start options, saved column widths,
 * parsed log rows and the row colours for the Terminate, ExKnown and ExSpecial levels.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EVVELOR;

namespace EVVELOR
{
    public partial class ucLogTabPage : UserControl
    {
        StartArgs_LogWrapper m_startArgs;
        WD_HASH_SI formatinfo;
        private List<CLogBrowserDS> m_listBrws;
        /// <summary>
        /// Static, so all tabs share one store, and each new tab's constructor replaces it.
        /// </summary>
        private static RegistryHashStore m_oRegistry;
        bool mIsTextWrapChecked;
        /// <summary>
        /// Grows by each parsed file's size and is handed to the refresh event.
        /// </summary>
        long m_CurrTdLogOffset;

        public readonly Color ErrorBG = Color.DarkGray;
        public readonly Color ExKnownBG = Color.Gainsboro;
        public readonly Color ExSpecialBG = Color.Gainsboro;
        public readonly Color ErrorFG = Color.White;
        public readonly Color ExKnownFG = Color.OrangeRed;
        public readonly Color ExSpecialFG = Color.OrangeRed;
    }
}
