/*
 * Wraps a log browser form. LoadAndShowDialog builds the form from the start arguments, subscribes
 * to its command and closing events, and shows it. Each log command the form raises is routed by
 * the start arguments' target to one of three places: FileLogger, a CVisualCommandMgr, or a proxy
 * client. The command is written back by ref. When the form reports it is really closing, the
 * wrapper raises Event_WrapperClosing with the client identifier, if any. StartArgs is set by
 * LoadAndShowDialog and read by both handlers, so that call must come first.
 */
using System;

namespace EVVELOR {
    public class CLogWrapper : IDisposable{
        frmLogBrowser formLogBrowser;
        
        public event StringResultCallback Event_WrapperClosing;

        /// <summary>
        /// Stored by LoadAndShowDialog and dereferenced by both event handlers, so the handlers
        /// assume the dialog was loaded first.
        /// </summary>
        StartArgs_LogWrapper StartArgs;
        /// <summary>
        /// Guards Dispose so the form is disposed at most once, even if Dispose is called
        /// repeatedly.
        /// </summary>
        bool disposed = false;

        #region ctor

        public CLogWrapper() {

        }

        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// When called from the finalizer (disposing false) only the flag is set. The form is
        /// released and finalization suppressed only on an explicit Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if(!(this.disposed)) {
                this.disposed = true;
                if(disposing) {
                    if(formLogBrowser != null) {
                        formLogBrowser.Dispose();
                        formLogBrowser = null;
                    }
                    System.GC.SuppressFinalize(this);
                }
            }
        }

        ~CLogWrapper() {
            Dispose(false);
        }
        
        #endregion
        
        #region item

        /// <summary>
        /// Failures while building or showing the form are logged and returned as
        /// WD_RET_VAL_EXCEPTION_ERR instead of being thrown.
        /// </summary>
        public WelbeTix LoadAndShowDialog(StartArgs_LogWrapper lwStartArgs) {
            WelbeTix wdRetVal = WelbeTix.WD_RET_VAL_SUCCESS_INIT;
            try {
                StartArgs = lwStartArgs;

                formLogBrowser = new frmLogBrowser(lwStartArgs);
                // Handlers are attached before the form is shown, so commands and closing raised
                // while the dialog is up reach this wrapper.
                formLogBrowser.Event_LogCommand += new CCommand.dPassMeRef(EventHandler_LogFormCommand);
                formLogBrowser.Event_FormReallyClosing += new ResultCallback(EventHandler_FormReallyClosing);

                formLogBrowser.LoadAndShowDialog();
            }catch(Exception ex) {
                FileLogger.LogException(ex);
                
                wdRetVal = WelbeTix.WD_RET_VAL_EXCEPTION_ERR;
            }
            return wdRetVal;
        }

        public WelbeTix EventHandler_LogFormCommand(ref CCommand command) {
            WelbeTix wdRetVal = WelbeTix.WD_RET_VAL_SUCCESS_INIT;
            try {
                // The target set by the form is replaced with the start arguments' target, so
                // every command from one wrapper goes to the same destination.
                command.cLogRequest.target = StartArgs.target;

                switch(command.cLogRequest.target) {
                    case CLogRequest.Target.REMOTE:
                        command.cLogRequest.target = CLogRequest.Target.REMOTE;
                        wdRetVal = FileLogger.HandleRequest(ref command.cLogRequest);
                        break;
                    case CLogRequest.Target.LOCAL:
                        CVisualCommandMgr cVisualCommandMgr;
                        // A hidden form is not handed to the manager; null is passed instead.
                        if(formLogBrowser.Visible) {
                            cVisualCommandMgr = new CVisualCommandMgr(1, true, formLogBrowser);
                        } else {
                            cVisualCommandMgr = new CVisualCommandMgr(1, true, null);
                        }
                        cVisualCommandMgr.Command(command, StartArgs.cdata);
                        wdRetVal = cVisualCommandMgr.result_eargs.command_wd_retval;
                        // The manager's resulting command replaces the caller's command through
                        // the ref parameter.
                        command = cVisualCommandMgr.result_eargs.command;
                        break;
                    case CLogRequest.Target.DISK:
                        CCommandWMS cCommandWMS = new CCommandWMS(CCommandWMS.CommandType.LogRequest);
                        cCommandWMS.logRequest = command.cLogRequest;
                        WDRemoting.CWDProxyClient wDProxyClient = new WDRemoting.CWDProxyClient();
                        wDProxyClient.InitProxyClient();
                        wdRetVal = wDProxyClient.ExecuteCommand(ref cCommandWMS);
                        // The returned log request is copied back only on success. Otherwise the
                        // original request is kept and an error box is shown.
                        if(wdRetVal == WelbeTix.WD_RET_VAL_SUCCESS_INIT) {
                            command.cLogRequest = cCommandWMS.logRequest;
                        } else {
                            CMbx.MbxErr("Failed sending commmand to WMS local service. Ensure service is running");
                        }
                        break;
                    default:
                        // An unknown target is caught below, logged, and returned as an exception
                        // result.
                        throw new NotImplementedException("Invalid log target");
                }
            } catch(Exception ex) {
                FileLogger.LogException(ex);
                wdRetVal = WelbeTix.WD_RET_VAL_EXCEPTION_ERR;
            }
            return wdRetVal;
        }

        public WelbeTix EventHandler_FormReallyClosing() {
            WelbeTix wdRetVal = WelbeTix.WD_RET_VAL_SUCCESS_INIT;
            try {
                string sClient = null;

                // The client identifier is read only when tcpDataOrNull is set; otherwise
                // subscribers receive null.
                if(StartArgs.cdata.tcpDataOrNull != null) {
                    sClient = StartArgs.cdata.StatusInfo.clientGuidStr;
                }
                if(Event_WrapperClosing != null) {
                    Event_WrapperClosing(sClient);
                }
            } catch(Exception ex) {
                FileLogger.LogException(ex);
                wdRetVal = WelbeTix.WD_RET_VAL_EXCEPTION_ERR;
            }
            return wdRetVal;
        }
        #endregion

    }
}
