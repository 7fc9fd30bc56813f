using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace WDRemoting
{
    /// <summary>
    /// A user program's endpoint (IRServerObject_User) for the pushes from the service. The first
    /// handler registered opens an IPC server channel on a port name of this program, session and
    /// process (Jalmerix_RSRV_NF_session_pid for the notifier, Jalmerix_RSRV_CP_session_pid for the
    /// control panel); the program sends PortName to the service in CCommand.portName_UserAppIPC,
    /// and the service pushes to ipc://PortName/IRServerObject_User. Removing the last handler
    /// closes the channel.
    /// </summary>
    public class UserAppEndpoint : MarshalByRefObject, IRServerObject_User
    {
        internal const string ObjectUri = nameof(IRServerObject_User);

        private static CCommandCPL.dPassMe controlPanelHandlers;
        private static CCommandNotify.dPassMe notifyHandlers;
        private static ResultCallback showHandlers;
        private static IpcServerChannel channel;
        private static string portName;
        private static UserAppEndpoint published;
        private static WDLockObject lockObject = new WDLockObject();

        /// <summary>
        /// The IPC port name the service pushes to, null while no handler is registered.
        /// </summary>
        public static string PortName
        {
            get { return portName; }
        }

        public static WelbeTix AddHandler(CCommandCPL.dPassMe handler)
        {
            using (LockScope.Acquire(lockObject))
            {
                controlPanelHandlers += handler;

                return Open(Constants.ServiceStrings.RemotingSettings.ControlPanelChannelNames.ControlPanelServerChannel);
            }
        }

        public static WelbeTix AddHandler(CCommandNotify.dPassMe handler)
        {
            using (LockScope.Acquire(lockObject))
            {
                notifyHandlers += handler;

                return Open(Constants.ServiceStrings.RemotingSettings.NotifyChannelNames.NotifyServerChannel);
            }
        }

        /// <summary>
        /// Registers what Show does: a second control panel asks the running one, found through
        /// Command_GetControlPanelPort, to come to the front.
        /// </summary>
        public static WelbeTix AddHandler(ResultCallback handler)
        {
            using (LockScope.Acquire(lockObject))
            {
                showHandlers += handler;

                return Open(Constants.ServiceStrings.RemotingSettings.ControlPanelChannelNames.ControlPanelServerChannel);
            }
        }

        public static WelbeTix RemoveHandler(CCommandCPL.dPassMe handler)
        {
            using (LockScope.Acquire(lockObject))
            {
                controlPanelHandlers -= handler;

                return CloseIfUnused();
            }
        }

        public static WelbeTix RemoveHandler(CCommandNotify.dPassMe handler)
        {
            using (LockScope.Acquire(lockObject))
            {
                notifyHandlers -= handler;

                return CloseIfUnused();
            }
        }

        /// <summary>
        /// Called under lockObject. The channel opened for the first handler serves the others.
        /// </summary>
        private static WelbeTix Open(string programChannel)
        {
            WelbeTix result = WelbeTix.WORKING_OK;

            try
            {
                if (channel != null)
                    return result;

                if (published == null)
                {
                    published = new UserAppEndpoint();
                    RemotingServices.Marshal(published, ObjectUri, typeof(IRServerObject_User));
                }

                int sessionID = 0;

                using (Process self = Process.GetCurrentProcess())
                {
                    try
                    {
                        sessionID = self.SessionId;
                    }
                    catch (Exception ex)
                    {
                        FileLogger.LogFormatted(WDLogLevel.Diagnostic, "No session id for the IPC port name: {0}", ex.Message);
                    }

                    portName = programChannel + "_" + sessionID.ToString() + "_" + self.Id.ToString();
                }

                IpcServerChannel ipc = RemotingChannels.CreateIpcServer(portName, portName, RemotingChannels.Formatter());

                ChannelServices.RegisterChannel(ipc, false);
                channel = ipc;

                FileLogger.LogFormatted(WDLogLevel.Detail, "User program endpoint listening on {0}", RemotingChannels.IpcUrl(portName, ObjectUri));
            }
            catch (Exception ex)
            {
                portName = null;
                result = WelbeTix.ExceptionCode_Remoting;
                FileLogger.LogException(ex);
            }

            return result;
        }

        /// <summary>
        /// Called under lockObject. A Show handler alone does not keep the channel open: it lives
        /// as long as the control panel's handler.
        /// </summary>
        private static WelbeTix CloseIfUnused()
        {
            WelbeTix result = WelbeTix.WORKING_OK;

            try
            {
                if (channel != null && controlPanelHandlers == null && notifyHandlers == null)
                {
                    channel.StopListening(null);
                    ChannelServices.UnregisterChannel(channel);
                    channel = null;
                    portName = null;
                }
            }
            catch (Exception ex)
            {
                result = WelbeTix.ExceptionCode_Remoting;
                FileLogger.LogException(ex);
            }

            return result;
        }

        public WelbeTix Update_ControlPanel(ref CCommandCPL commandCPL)
        {
            WelbeTix result = WelbeTix.NONE_CAN_CONTINUE;

            try
            {
                CCommandCPL.dPassMe handler = controlPanelHandlers;

                if (handler == null)
                    return WelbeTix.Fail_Uninitialized;

                result = handler(commandCPL);
            }
            catch (Exception ex)
            {
                result = WelbeTix.NONE_CAN_CONTINUE;
                FileLogger.LogException(ex);
            }

            return result;
        }

        public WelbeTix Show()
        {
            WelbeTix result = WelbeTix.NONE_CAN_CONTINUE;

            try
            {
                ResultCallback handler = showHandlers;

                if (handler == null)
                    return WelbeTix.Fail_Uninitialized;

                result = handler();
            }
            catch (Exception ex)
            {
                result = WelbeTix.NONE_CAN_CONTINUE;
                FileLogger.LogException(ex);
            }

            return result;
        }

        public WelbeTix Update_Notify(ref CCommandNotify commandNotify)
        {
            WelbeTix result = WelbeTix.NONE_CAN_CONTINUE;

            try
            {
                CCommandNotify.dPassMe handler = notifyHandlers;

                if (handler == null)
                    return WelbeTix.Fail_Uninitialized;

                result = handler(commandNotify);
            }
            catch (Exception ex)
            {
                result = WelbeTix.NONE_CAN_CONTINUE;
                FileLogger.LogException(ex);
            }

            return result;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
