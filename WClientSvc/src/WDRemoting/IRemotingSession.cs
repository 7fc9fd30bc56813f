using System;

namespace WDRemoting
{
    /// <summary>
    /// Pushes a command to the control panel or notifier of a session, at the IPC port name that
    /// the program reported in CCommand.portName_UserAppIPC.
    /// </summary>
    public interface IRemotingSession
    {
        /// <summary>
        /// Prepares the client channel; call it before a push.
        /// </summary>
        WelbeTix PrepareChannel();

        WelbeTix Push(string portName, CCommandCPL commandCPL);

        WelbeTix Push(string portName, CCommandNotify commandNotify);
    }
}
