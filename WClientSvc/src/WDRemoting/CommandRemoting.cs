using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Remoting;

namespace WDRemoting
{
    /// <summary>
    /// The service's side of the push to the user programs: calls IRServerObject_User at
    /// ipc://portName/IRServerObject_User, where UserAppEndpoint in the program listens. A program
    /// that has gone away is reported as ExceptionCode_Remoting, which the caller counts against the
    /// port.
    /// </summary>
    public class CommandRemoting : IRemotingSession
    {
        public WelbeTix PrepareChannel()
        {
            WelbeTix result = WelbeTix.WORKING_OK;

            try
            {
                result = RemotingChannels.RegisterIpcClient();
            }
            catch (Exception ex)
            {
                result = WelbeTix.ExceptionCode_Remoting;
                FileLogger.LogException(ex);
            }

            return result;
        }

        public WelbeTix Push(string portName, CCommandCPL commandCPL)
        {
            WelbeTix result = WelbeTix.NONE_CAN_CONTINUE;

            try
            {
                result = Connect(portName).Update_ControlPanel(ref commandCPL);
            }
            catch (Exception ex) when (ex is RemotingException || ex is SocketException || ex is IOException)
            {
                result = WelbeTix.ExceptionCode_Remoting;
                FileLogger.LogFormatted(WDLogLevel.Detail, "Control panel at {0} did not answer: {1}", portName, ex.Message);
            }
            catch (Exception ex)
            {
                result = WelbeTix.NONE_CAN_CONTINUE;
                FileLogger.LogException(ex);
            }

            return result;
        }

        public WelbeTix Push(string portName, CCommandNotify commandNotify)
        {
            WelbeTix result = WelbeTix.NONE_CAN_CONTINUE;

            try
            {
                result = Connect(portName).Update_Notify(ref commandNotify);
            }
            catch (Exception ex) when (ex is RemotingException || ex is SocketException || ex is IOException)
            {
                result = WelbeTix.ExceptionCode_Remoting;
                FileLogger.LogFormatted(WDLogLevel.Detail, "Notifier at {0} did not answer: {1}", portName, ex.Message);
            }
            catch (Exception ex)
            {
                result = WelbeTix.NONE_CAN_CONTINUE;
                FileLogger.LogException(ex);
            }

            return result;
        }

        private static IRServerObject_User Connect(string portName)
        {
            if (String.IsNullOrEmpty(portName))
                throw new WDException("Blank user program port name");

            return (IRServerObject_User)Activator.GetObject(typeof(IRServerObject_User), RemotingChannels.IpcUrl(portName, UserAppEndpoint.ObjectUri));
        }
    }
}
