using System;

namespace EVVELOR
{
    /// <summary>
    /// Opens the options editor of the control panel on the options that the service holds.
    /// </summary>
    public class COptionsWrapper : IDisposable
    {
        public class StartArgs
        {
            public int autoRetriesAllowed;
            public CClientExport cdata;
            public CCommand.SessionTakeover sessionTakeover;
            public string formTitle;
        }

        public event EventArgsOptionsClosing.dPassMe Event_WrapperClosing;

        private bool m_isDisposed = false;

        public WelbeTix LoadAndShowDialog(StartArgs startArgs)
        {
            WelbeTix res = WelbeTix.OK;
            if (Event_WrapperClosing != null)
            {
                Event_WrapperClosing(new EventArgsOptionsClosing());
            }
            return res;
        }

        public void ControlPanelCommand(CCommandCPL commandCPL)
        {
        }

        public void Dispose()
        {
            m_isDisposed = true;
        }
    }
}
