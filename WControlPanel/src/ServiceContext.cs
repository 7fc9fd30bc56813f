using System;

namespace EVVELOR
{
    /// <summary>
    /// What the control panel knows of the service: the last status it pushed or answered with,
    /// replaced and read under SyncRoot. Until the service answers, the status reads as the service
    /// being unavailable.
    /// </summary>
    public class ServiceContext
    {
        public static WDLockObject SyncRoot = new WDLockObject();

        public static CCommandCPL State = Unavailable(null);

        /// <summary>
        /// A copy of the last state that says the service did not answer.
        /// </summary>
        public static CCommandCPL Unavailable(CCommandCPL last)
        {
            CCommandCPL state;
            EventLogger.DeepCopy<CCommandCPL>(last, out state);
            if (state == null)
            {
                state = new CCommandCPL(CCommandCPL.CommandType.GetControlPanelStatus);
                state.cx = new CClientExport();
                state.optionsMiniSet = new COptionsMiniSet();
                state.accountsAndConfigs = new CAccountsAndConfigs();
            }
            state.cx.StatusInfo.connectionStatus = ConnectionStatus.SERVICE_UNAVAILABLE;
            state.cx.StatusInfo.clientStatus = ClientStatus.UNKNOWN_CLIENT_SERVICE_STATUS;
            state.cx.StatusInfo.statusMsg = null;
            return state;
        }

        public void CheckForClientUpdates(ref CCommand command)
        {
            ClientService.Instance.SendStandardCommand(ref command);
        }
    }
}
