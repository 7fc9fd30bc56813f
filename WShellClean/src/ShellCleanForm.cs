/*
 * Shows a list of files and folders named in a request file, checks that the current user can
 * remove each one, and deletes them on a background thread after asking for confirmation. The same
 * window can instead empty the recycle bins when it is started with the recycle-bin argument. Load
 * picks the mode, and Shown then asks the service for options. Either a Clean click or the
 * recycle-bin path starts a worker that builds the file and registry managers from those options.
 * The worker posts progress, row results and completion back to the UI thread with BeginInvoke.
 * FormClosing stops the worker, deletes the request file and sends the captured log to the
 * service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using System.Threading;
using EVVELOR;

namespace WShellClean
{
    #region Form: "Shell Clean" validate files & folders requested for removal when "System Clean" option is chosen.
    public class ShellCleanForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set by the Load handler when the recycle-bin argument was confirmed; Shown reads it to
        /// pick recycle-bin cleaning instead of loading the list.
        /// </summary>
        bool cleanRecycleBin;
        /// <summary>
        /// Controls whether FormClosing deletes the request file; cleared in recycle-bin mode and
        /// before relaunching elevated so the file outlives this window.
        /// </summary>
        bool deleteRequestFile;
        /// <summary>
        /// Written by the worker thread when a removal returns R_USR_OPERATION_ABORTED, and read on
        /// the UI thread in CleaningCompleted to offer a retry.
        /// </summary>
        bool filesLocked;
        /// <summary>
        /// Indexed by (int)FFStates, so its order must match the enum and the ilFFStates image keys
        /// set in InitializeComponent.
        /// </summary>
        readonly string[] ffStateNames = new string[] { "Unknown", "File", "File Locked", "File Access Denied", "Folder", "Folder Locked", "Folder Access Denied" };
        readonly string recycleBinArg = "/recyclebin";
        string requestFilePath;
        /// <summary>
        /// Progress bar increment per processed entry, computed in btnClean_Click from the bar
        /// maximum and the number of valid entries.
        /// </summary>
        int progressStep;
        Thread cleanThread;

        /// <summary>
        /// Values 0 to 6 line up with ffStateNames and the seven ilFFStates images (unknown,
        /// document, document_lock, document_forbidden, folder, folder_lock, folder_forbidden), so
        /// a state cast to int picks both its label and its icon.
        /// </summary>
        enum FFStates
        {
            Unknown,
            File,
            FileLocked,
            FileAccessDenied,
            Folder,
            FolderLocked,
            FolderAccessDenied
        };
        /// <summary>
        /// Shared stop signal handed by reference to the file and registry managers; FormClosing
        /// sets it to ask a running worker to finish.
        /// </summary>
        CStop stopFlag;
        CFilesM filesManager;
        CRegM registryManager;
        COptionsMiniSet optionsMiniSet;


        /// <summary>
        /// requestFile must not be null, because Clone is called on it. Logging capture starts here
        /// and runs until FormClosing hands the captured text to the service.
        /// </summary>
        public ShellCleanForm(string requestFile)
        {
            InitializeComponent();
            registryManager = null;
            requestFilePath = (string)requestFile.Clone();
            deleteRequestFile = true;

            EventLogger.SetCurrentDirectoryToInstallFolder();
            FileLogger.BeginCapture("" + WDApps.WDClean + "_" + WindowsIdentity.GetCurrent().Name);
            FileLogger.LogFormatted(WDLogLevel.INFO_CLIENT, "---------- START OF SHELL CLEAN LOG ----------");
            AppEnvironment.Initialize(WDApps.WDClean, false, true);
            // Buffered unexpected errors from the logger are shown to the user in a stack-trace
            // message box.
            FileLogger.bufferListener += ShowUnexpectedError;
            stopFlag = new CStop("WShellClean");
        }

        #region Form Load related utility functions.
        private void lblDetails_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs after Load, so cleanRecycleBin is already decided. Options must come back from the
        /// service before any cleaning starts, because CreateManagers reads optionsMiniSet.
        /// </summary>
        private void frmShellClean_Shown(object sender, EventArgs e)
        {
            CCommand command = new CCommand(CCommand.CommandType.COMMAND_GUI);
            // SendCommand replaces command with the service's reply, which is where optionsMiniSet
            // comes from.
            WelbeTix result = SendCommand(ref command);

            if (result != WelbeTix.R_OK)
            {
                CUIUtils.ShowMBXAndLogStartupFail(AppEnvironment.CurrentApp, result);
                Close();
                return;
            }

            optionsMiniSet = command.optionsMiniSet;
            FileLogger.ApplySettings(optionsMiniSet.logSettings);

            if (cleanRecycleBin == true)
            {
                StartRecycleBinCleaning();
                return;
            }

            LoadRequestedList();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }


        #region "List of Files & Folders to clean/recycle or abort."
        /// <summary>
        /// Checks access for every listed row, offers elevation when some entries are denied, and
        /// then hands the entries that passed to a worker thread. The Clean button stays disabled
        /// from here on; it is enabled again only by a retry in CleaningCompleted, so a run with no
        /// valid entries leaves it off.
        /// </summary>
        private void btnClean_Click(object sender, EventArgs e)
        {
            try
            {
                string statusText = optionsMiniSet.SECURE_FILE_DELETE ? "Cleaning (Securely Deleting) ..." : " Cleaning ...";
                tssl1.Text = statusText;
                btnClean.Enabled = false;

                // Validate files in the requested list.
                List<string> validFiles = new List<string>();
                validFiles.Clear();
                bool accessDenied = false;
                AccountResolver.RegisterCurrentUser();

                SecurityIdentifier logonUser = AccountLookup.GetUserSid(WindowsIdentity.GetCurrent());
                FileAccessChecker IOSecInfoCurrentUser;
                WelbeTix checkResult = FileAccessChecker.TryCreate(logonUser, false, out IOSecInfoCurrentUser);

                if (checkResult == WelbeTix.R_OK)
                {
                    string path;
                    WelbeTix access;
                    FFStates ffstate;
                    foreach (DataGridViewRow dgvr in dgvFFList.Rows)
                    {
                        // Row Tag holds the path; rows classified Unknown carry an empty Tag and
                        // an Unknown state, so they never reach validFiles.
                        path = dgvr.Tag.ToString();
                        access = IOSecInfoCurrentUser.CheckPathAccess(path);
                        ffstate = (FFStates)dgvr.Cells[clmFFState.Index].Tag;

                        if (access == WelbeTix.R_OK && (ffstate != FFStates.Unknown))
                        {
                            validFiles.Add(path);
                            continue;
                        }

                        // Unknown rows are skipped silently; only existing files or folders that
                        // fail the access check raise the elevation prompt.
                        if (ffstate != FFStates.Unknown)
                        {
                            accessDenied = true;
                        }

                        // No permission to clean this entry.
                        if (ffstate == FFStates.File)
                        {
                            dgvr.Cells[clmFFState.Index].Value = ilFFStates.Images[(int)FFStates.FileAccessDenied];
                            dgvr.Cells[clmType.Index].Value = ffStateNames[(int)FFStates.FileAccessDenied];
                            continue;
                        }

                        if (ffstate == FFStates.Folder)
                        {
                            dgvr.Cells[clmFFState.Index].Value = ilFFStates.Images[(int)FFStates.FolderAccessDenied];
                            dgvr.Cells[clmType.Index].Value = ffStateNames[(int)FFStates.FolderAccessDenied];
                            continue;
                        }
                    }
                    
                    if (accessDenied == true)
                    {
                        string message = "You don’t have permission to clean certain Files/Folders selected.\n" +
                            "Administrator rights are required to proceed with the cleaning of those Files/Folders.\n\n" +
                            "Select Clean to prompt for elevation with administrator rights, or Ignore to proceed " +
                            "cleaning the remaining Files/Folders.Abort will terminate the cleaning process.";
                        DialogResult answer = CMbx.MbxYNC_WithElevation(message);

                        // Yes relaunches the program elevated and closes this window without
                        // deleting the request file; No (Ignore) falls through and cleans only the
                        // entries that passed.
                        if (answer == DialogResult.Yes)
                        {
                            deleteRequestFile = false;
                            CUIUtils.LaunchThisExeAsAdmin(null);
                            Close();
                            return;
                        }
                        else if (answer == DialogResult.Cancel)
                        {
                            FileLogger.LogFormatted(WDLogLevel.INFO_CLIENT, "User aborted cleaning.");
                            Close();
                            return;
                        }
                    }

                    if (validFiles.Count > 0)
                    {
                        int n = 0;
                        // Example with the bar maximum at 100 and 3 entries: step = 100/3 = 33,
                        // the start value is 100 % 33 = 1, and three steps reach exactly 100. With
                        // 200 entries the integer quotient is 0, so the step is held at 1 and
                        // StepProgress clamps at the maximum.
                        progressStep = Math.Max(1, pbProgress.Maximum / validFiles.Count);
                        n = pbProgress.Maximum % progressStep;
                        pbProgress.Value = n;

                        cleanThread = new Thread(new ParameterizedThreadStart(CleanFilesFolders));
                        cleanThread.IsBackground = true;
                        cleanThread.Name = "WDSC_FilesFolders";
                        // Reset before each start, because FormClosing or a previous run may have
                        // left the flag set.
                        stopFlag.Flag = false;
                        filesLocked = false;
                        cleanThread.Start(validFiles);
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
                Close();
            }
        }


        /// <summary>
        /// Worker thread body. The argument must be the List&lt;string&gt; built in btnClean_Click,
        /// otherwise nothing is removed. UI updates go through BeginInvoke because controls belong
        /// to the UI thread. CleaningCompleted is always queued at the end, even after an
        /// exception, so the window either closes or offers a retry.
        /// </summary>
        private void CleanFilesFolders(object fileList)
        {
            try
            {
                if (fileList.GetType().Equals(typeof(List<string>)) && CreateManagers() == WelbeTix.R_OK)
                {
                    foreach (string procfile in (List<string>)fileList)
                    {
                        if (pbProgress.InvokeRequired)
                        {
                            pbProgress.BeginInvoke(new ProgressStepHandler(
                                delegate () { StepProgress(); }
                            ));
                        }
                        else
                        {
                            StepProgress();
                        }

                        // Starts as access denied, so a path that is now neither a file nor a
                        // folder is reported as failed and its row is marked locked.
                        WelbeTix result = WelbeTix.R_ERR_ACCESS_DENIED;

                        // File or folder is decided again at clean time, because the entry may
                        // have changed since the list was loaded.
                        if (EventLogger.FileExists(procfile) == WelbeTix.R_OK)
                        {
                            FileLogger.LogFormatted(WDLogLevel.INFO_CLIENT, "Cleaning file {0}", procfile);
                            result = filesManager.RemoveFile(procfile);
                        }
                        else if(EventLogger.DirectoryExists(procfile) == WelbeTix.R_OK)
                        {
                            FileLogger.LogFormatted(WDLogLevel.INFO_CLIENT, "Cleaning folder {0}", procfile);                            
                            // The true argument is passed with folder removal.
                            result = filesManager.RemoveFolder(procfile, true);
                        }
                        else
                        {
                            FileLogger.LogFormatted(WDLogLevel.WARNING, "Invalid parameter for shell cleaning: {0}", procfile);                            
                        }

                        // Only this result marks entries as locked for the retry prompt; other
                        // failures just update the row.
                        if (result == WelbeTix.R_USR_OPERATION_ABORTED)
                        {
                            filesLocked = true;
                        }

                        if (dgvFFList.InvokeRequired)
                        {
                            dgvFFList.BeginInvoke(new RowResultHandler(
                                delegate (string pfile, WelbeTix r) { UpdateRowResult(pfile, r); }
                            ), new object[] { procfile, result }
                            );
                        }
                        else
                        {
                            UpdateRowResult(procfile, WelbeTix.R_OK);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
                // After an unexpected exception the retry prompt is suppressed and
                // CleaningCompleted closes the form.
                filesLocked = false;
            }

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new CompletionHandler(
                    delegate() { CleaningCompleted(); }
                ));
            }
            else
            {
                CleaningCompleted();
            }
        }

        #endregion"List of Files & Folders to clean/recycle or abort."


        #region For each entry in the requested Files/Folders list, determine if it's a File or a Folder.
        /// <summary>
        /// Reads the request file and adds one grid row per listed path, tagged with its path and
        /// FFStates. The Clean button is enabled only if the whole file was read without an
        /// exception. Any failure is logged and leaves an empty or partial list with Clean
        /// disabled.
        /// </summary>
        private void LoadRequestedList()
        {
            FileStream fstream = null;
            StreamReader fReader = null;

            try
            {
                btnClean.Enabled = false;
                if (EventLogger.FileExists(requestFilePath) != WelbeTix.R_OK)
                {
                    throw new WDException("Failed to access files requested for cleaning.");
                }
                fstream = new FileStream(requestFilePath, FileMode.Open, FileAccess.Read);

                if (fstream != null)
                {
                    fReader = new StreamReader(fstream);
                    fstream.Seek(0, SeekOrigin.Begin);
                    string fcontents = fReader.ReadToEnd();

                    if (String.IsNullOrEmpty(fcontents))
                    {
                        throw new WDException("Files/Folders requested seem to be invalid.");
                    }
                    // Splitting on both '\r' and '\n' with RemoveEmptyEntries turns
                    // "C:\a\r\nC:\b\r\n" into exactly two paths, with no blank entries between CR
                    // and LF.
                    string[] rflist = fcontents.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

                    if (rflist.Length <= 0)
                    {
                        throw new WDException("Can not process Files/Folders requested.");
                    }

                    foreach (string file in rflist)
                    {
                        FFStates ffstate = FFStates.Unknown;

                        if (EventLogger.FileExists(file) == WelbeTix.R_OK)
                        {
                            ffstate = FFStates.File;
                        }
                        else if (EventLogger.DirectoryExists(file) == WelbeTix.R_OK)
                        {
                            ffstate = FFStates.Folder;
                        }
                        else
                        {
                            ffstate = FFStates.Unknown;
                        }

                        // The image and the type label are both picked by (int)ffstate, relying on
                        // the shared ordering of the enum, the names and the image list.
                        int index = dgvFFList.Rows.Add(new object[] { ilFFStates.Images[(int)ffstate], ffStateNames[(int)ffstate], file });
                        dgvFFList.Rows[index].Tag = file;
                        dgvFFList.Rows[index].Cells[clmFFState.Index].Tag = ffstate;

                        if( ffstate.Equals(FFStates.Unknown) == true )
                        {
                            // Unknown entries get an empty Tag and are greyed out.
                            // RemoveProcessedRows later drops them, because an empty path matches
                            // no file or folder.
                            dgvFFList.Rows[index].Tag = "";
                            dgvFFList.Rows[index].Cells[clmType.Index].Style.ForeColor = Color.Gray;
                            dgvFFList.Rows[index].Cells[clmPath.Index].Style.ForeColor = Color.Gray;
                        }
                    }
                    btnClean.Enabled = true;
                }
                else
                {
                    throw new WDException("Failed to read files for cleaning.");
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
            finally
            {
                if (fReader != null)
                {
                    fReader.Close();
                }

                if (fstream != null)
                {
                    fstream.Close();
                }
            }
        }
        #endregion For each entry in the requested Files/Folders list, determine if it's a File or a Folder.

        #region: DataGridView Removes selection every time the user makes one. 
        /// <summary>
        /// Clears the current cell on every selection so that no row stays highlighted in this
        /// read-only list.
        /// </summary>
        private void dgvFFList_SelectionChanged(object sender, EventArgs e)
        {
            dgvFFList.CurrentCell = null;   
        }
        #endregion

        #region Thread function utility functions during cleaning process.
        private void StepProgress()
        {
            // Clamped so that rounding in progressStep can never push Value past Maximum, which
            // the ProgressBar would reject.
            pbProgress.Value = Math.Min(pbProgress.Maximum, pbProgress.Value + progressStep);
        }

        /// <summary>
        /// Runs on the UI thread. A successful removal deletes the row; a failure swaps the row's
        /// icon and label to the locked variant. The cell Tag keeps the original File or Folder
        /// state, so a retry still treats the row as cleanable.
        /// </summary>
        private void UpdateRowResult(string path, WelbeTix result)
        {
            try
            {
                // With duplicate paths in the list, this resolves to the first matching row still
                // in the grid.
                int rindex = FindRowIndex(path);

                if (rindex < 0)
                {
                    return;
                }

                if (result == WelbeTix.R_OK)
                {
                    dgvFFList.Rows.RemoveAt(rindex);
                }
                else
                {
                    FFStates ffstate = (FFStates)dgvFFList.Rows[rindex].Cells[clmFFState.Index].Tag;

                    if (ffstate == FFStates.File)
                    {
                        ffstate = FFStates.FileLocked;
                    }
                    else if (ffstate == FFStates.Folder)
                    {
                        ffstate = FFStates.FolderLocked;
                    }

                    dgvFFList.Rows[rindex].Cells[clmFFState.Index].Value = ilFFStates.Images[(int)ffstate];
                    dgvFFList.Rows[rindex].Cells[clmType.Index].Value = ffStateNames[(int)ffstate];
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread after either worker ends. Rows whose paths are gone are dropped
        /// first. If some entries were locked, answering Yes resets the progress bar and re-enables
        /// Clean for another pass; every other outcome closes the form.
        /// </summary>
        private void CleaningCompleted()
        {
            try
            {
                bool closeForm = true;
                RemoveProcessedRows();

                if (filesLocked == true)
                {
                    string question = "Certain files are locked by the system\nWould you like to try again?";
                    DialogResult yn = CMbx.MbxYN(question);

                    if (yn == DialogResult.Yes)
                    {
                        pbProgress.Value = 0;
                        btnClean.Enabled = true;
                        closeForm = false;
                    }
                }

                if (closeForm == true)
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
                Close();
            }
        }

        /// <summary>
        /// Removes every row whose tagged path no longer exists as a file or folder. This covers
        /// rows already removed by UpdateRowResult as well as Unknown rows with an empty Tag.
        /// </summary>
        private void RemoveProcessedRows()
        {
            try
            {
                dgvFFList.SuspendLayout();
                if (dgvFFList.Rows.Count > 0)
                {
                    List<int> rm = new List<int>();
                    rm.Clear();
                    string fprocd;

                    foreach (DataGridViewRow r in dgvFFList.Rows)
                    {
                        fprocd = r.Tag.ToString();
                        if ((EventLogger.FileExists(fprocd) != WelbeTix.R_OK) &&
                            (EventLogger.DirectoryExists(fprocd) != WelbeTix.R_OK))
                        {
                            rm.Add(r.Index);
                        }
                    }

                    // Indices are removed from highest to lowest so earlier indices stay valid;
                    // for rows 1 and 3, row 3 goes first, then row 1.
                    rm.Reverse();
                    foreach (int index in rm)
                    {
                        dgvFFList.Rows.RemoveAt(index);
                    }
                    dgvFFList.ResumeLayout();
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
                dgvFFList.ResumeLayout();
            }
        }

        /// <summary>
        /// Returns the index of the first row whose Tag equals path, or -1 if none matches or an
        /// exception occurs.
        /// </summary>
        private int FindRowIndex(string path)
        {
            int rowIndex = -1;

            try
            {
                foreach (DataGridViewRow dgvr in dgvFFList.Rows)
                {
                    if (dgvr.Tag.Equals(path))
                    {
                        rowIndex = dgvr.Index;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
                rowIndex = -1;
            }
            return rowIndex;
        }
        #endregion Thread function utility functions during cleaning process.

        #region When CANCEL or CLOSE button is clicked.
        /// <summary>
        /// Shutdown sequence: stop the worker, delete the request file if still owned, then hand
        /// the captured log to the service and switch logging over. The final block releases the
        /// registry manager and stops logging, ignoring any errors.
        /// </summary>
        private void frmShellClean_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            try
            {
                if (cleanThread != null && cleanThread.IsAlive == true)
                {
                    stopFlag.Flag = true; // Tell the thread to stop cleaning and exit.
                    // Polls every 500 ms for at most about 2 seconds before aborting a worker that
                    // has not ended.
                    DateTime wait_sec = DateTime.Now.Add(new TimeSpan(0, 0, 2));

                    while (cleanThread.IsAlive == true && wait_sec > DateTime.Now)
                    {
                        Thread.Sleep(500);
                    }

                    // Not comitted to thread exit gracefully. 
                    if (cleanThread.IsAlive == true)
                    {
                        cleanThread.Abort();
                    }
                }

                if (deleteRequestFile == true)
                {
                    stopFlag.Flag = false; // Clear the flag before reuse.
                    // A fresh file manager is built here, because CreateManagers may never have
                    // run (for example when the user cancels before cleaning).
                    filesManager = new CFilesM();
                    WelbeTix guser = filesManager.Initialize(false, true, true, 3, 1, ref stopFlag, ref stopFlag, null);

                    if (guser == WelbeTix.R_OK)
                    {
                        filesManager.RemoveFile(requestFilePath);
                    }
                }

                FileLogger.LogFormatted(WDLogLevel.INFO_CLIENT, "---------- END OF SHELL CLEAN LOG ----------");

                CCommand command = new CCommand(CCommand.CommandType.COMMAND_GUI_ToClient);
                // The captured log text travels to the service in the command, so capture must be
                // taken before StopLogging.
                FileLogger.TakeCapturedText(out command.externalProgramLog, out command.externalProgramLogSum);

                FileLogger.StopLogging();
                int sid = EventLogger.GetCurrentSessionId();
                // Logging restarts under the application name followed by the session id; debug
                // mode writes a log file and otherwise output goes to the event log.
                string logname = WDApps.WDClean.ToString() + sid.ToString();

                if (FileLogger.DebugMode == true)
                {
                    FileLogger.StartLogging(logname, true);
                }
                else
                {
                    FileLogger.DivertToEventLog(logname);
                }

                WelbeTix r = SendCommand(ref command);
                
                if (r != WelbeTix.R_OK)
                {
                    string le_msg = "The client Service is not responding to the Shell Clean application to save its log of this cleaning process. Check that the Windisk Service is running. (Administrator Rights Required, under Control Panel -> Services): " + r.ToString();
                    FileLogger.LogFormatted(WDLogLevel.WARNING, le_msg);
                    CMbx.MbxErr(le_msg);
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }

            try
            {
                AppEnvironment.ReleaseRegistryManager();
                FileLogger.StopLogging();
            }
            catch
            {
            }

        }

                
        private void ShowUnexpectedError(string details)
        {
            CMbx.MbxStackTrace("Unexpected Error occured.\nfurther details displayed below.", details);
        }
        #endregion When CANCEL or CLOSE button is clicked.

        /// <summary>
        /// Runs before Shown. The recycle-bin argument switches the window to a confirmation-only
        /// layout with a marquee bar. In that mode deleteRequestFile is cleared, so the argument is
        /// never treated as a file to delete. Declining closes the form.
        /// </summary>
        private void frmShellClean_Load(object sender, EventArgs e)
        {
            try
            {
                if (requestFilePath.Equals(recycleBinArg, StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    lblDetails.Enabled = false;
                    lblDetails.Visible = false;

                    btnClean.Enabled = false;
                    btnClean.Visible = false;

                    lblQstn.Visible = false;
                    lblMsg.Text = "Cleaning every Recycle Bin available to your system profile.";

                    pbProgress.Maximum = 10;
                    pbProgress.Value = 5;
                    pbProgress.Style = ProgressBarStyle.Marquee;

                    deleteRequestFile = false;
                    DialogResult mbr = CMbx.MbxYN("Clean every available Recycle Bin?");
                    if (mbr == DialogResult.Yes)
                    {
                        cleanRecycleBin = true;
                    }
                    else
                    {
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
                Close();
            }
        }

        /// <summary>
        /// Starts the recycle-bin worker with a reset stop flag and lock state; it is reached only
        /// from Shown once options are loaded.
        /// </summary>
        private void StartRecycleBinCleaning()
        {
            try
            {
                cleanThread = new Thread(new ThreadStart(CleanRecycleBins));
                cleanThread.IsBackground = true;
                cleanThread.Name = "WDSC_RecycleBin";
                stopFlag.Flag = false;
                filesLocked = false;
                cleanThread.Start();
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Worker thread body for recycle-bin mode. The current user's SID string, both managers
        /// and the shared stop flag are passed on. Completion is always marshalled back to
        /// CleaningCompleted, which closes the form because filesLocked stays false here.
        /// </summary>
        private void CleanRecycleBins()
        {
            try
            {
                WelbeTix guser = CreateManagers();

                if (guser == WelbeTix.R_OK)
                {
                    RecycleBinCleaner.CleanRecycleBins(AccountLookup.GetUserSid(WindowsIdentity.GetCurrent()).ToString(), filesManager, registryManager, ref stopFlag);
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new CompletionHandler(
                    delegate () { CleaningCompleted(); }
                ));
            }
            else
            {
                CleaningCompleted();
            }
        }

        /* Create important objects. */
        WelbeTix CreateManagers()
        {
            WelbeTix r = WelbeTix.R_OK;

            try
            {
                filesManager = new CFilesM();
                r = filesManager.Initialize(optionsMiniSet.ALLOW_ENTIRE_DRIVES, optionsMiniSet.SECURE_FILE_DELETE, optionsMiniSet.SECURE_FILE_DELETE_SIZES, optionsMiniSet.SECURE_MODE, optionsMiniSet.SECURE_REPETITIONS, ref stopFlag, ref stopFlag, AccountLookup.GetUserSid(WindowsIdentity.GetCurrent()));
                registryManager = new CRegM(false, 0, 1, false, ref stopFlag);
            }
            catch (Exception ex)
            {
                r = WelbeTix.R_ERR_ACCESS_DENIED;
                FileLogger.LogException(ex);
            }
            return r;
        }

        /// <summary>
        /// Sends command to the service through CVisualCommandMgr after stamping it with the
        /// current session id. By reference, command is replaced with the reply, and the service's
        /// return value comes back. An exception yields R_ERR_ACCESS_DENIED.
        /// </summary>
        WelbeTix SendCommand(ref CCommand command)
        {
            WelbeTix result = WelbeTix.R_OK;
            try
            {
                command.sessionID = EventLogger.GetCurrentSessionId();
                CVisualCommandMgr commandMgr = new CVisualCommandMgr(10, true, this);
                CClientExport export = new CClientExport();
                export.tcpDataOrNull = null;
                commandMgr.Command(command, export);
                result = commandMgr.result_eargs.command_wd_retval;
                command = commandMgr.result_eargs.command;
            }
            catch (Exception ex)
            {
                result = WelbeTix.R_ERR_ACCESS_DENIED;
                FileLogger.LogException(ex);
            }
            return result;
        }

        private void lblQstn_Click(object sender, EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Disposes the designer container that owns the two image lists, then lets the base form
        /// release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing == true && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a five-row table holding the icon, message, question, progress bar,
        /// buttons and the full-width file grid, with a status strip below it. It also loads the
        /// two image lists from resources and wires the Load, Shown, FormClosing, button and grid
        /// handlers.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShellCleanForm));
            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            dgvFFList = new System.Windows.Forms.DataGridView();
            clmFFState = new System.Windows.Forms.DataGridViewImageColumn();
            clmType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            clmPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            pbWDImg = new System.Windows.Forms.PictureBox();
            lblMsg = new System.Windows.Forms.Label();
            lblQstn = new System.Windows.Forms.Label();
            flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            btnCancel = new System.Windows.Forms.Button();
            btnClean = new System.Windows.Forms.Button();
            pbProgress = new System.Windows.Forms.ProgressBar();
            ilDetails = new System.Windows.Forms.ImageList(components);
            ilFFStates = new System.Windows.Forms.ImageList(components);
            lblDetails = new System.Windows.Forms.Label();
            dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            statusStrip1 = new System.Windows.Forms.StatusStrip();
            tssl1 = new System.Windows.Forms.ToolStripStatusLabel();
            tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvFFList).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pbWDImg).BeginInit();
            flowLayoutPanel1.SuspendLayout();
            statusStrip1.SuspendLayout();
            base.SuspendLayout();
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 70f));
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel1.Controls.Add(dgvFFList, 0, 4);
            tableLayoutPanel1.Controls.Add(pbWDImg, 0, 0);
            tableLayoutPanel1.Controls.Add(lblMsg, 1, 0);
            tableLayoutPanel1.Controls.Add(lblQstn, 1, 1);
            tableLayoutPanel1.Controls.Add(flowLayoutPanel1, 1, 3);
            tableLayoutPanel1.Controls.Add(pbProgress, 1, 2);
            tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(8);
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30f));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30f));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.Size = new System.Drawing.Size(444, 300);
            tableLayoutPanel1.TabIndex = 2;
            dgvFFList.AllowUserToAddRows = false;
            dgvFFList.AllowUserToDeleteRows = false;
            dgvFFList.AllowUserToResizeColumns = false;
            dgvFFList.AllowUserToResizeRows = false;
            dgvFFList.BackgroundColor = System.Drawing.SystemColors.Control;
            dgvFFList.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            dgvFFList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvFFList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[]
            {
                clmFFState,
                clmType,
                clmPath
            });
            tableLayoutPanel1.SetColumnSpan(dgvFFList, 2);
            dgvFFList.Dock = System.Windows.Forms.DockStyle.Fill;
            dgvFFList.Location = new System.Drawing.Point(11, 142);
            dgvFFList.Margin = new System.Windows.Forms.Padding(3, 8, 3, 3);
            dgvFFList.MultiSelect = false;
            dgvFFList.Name = "dgvFFList";
            dgvFFList.ReadOnly = true;
            dgvFFList.RowHeadersVisible = false;
            dgvFFList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            dgvFFList.Size = new System.Drawing.Size(422, 147);
            dgvFFList.TabIndex = 7;
            dgvFFList.TabStop = false;
            dgvFFList.SelectionChanged += new System.EventHandler(dgvFFList_SelectionChanged);
            clmFFState.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            clmFFState.HeaderText = string.Empty;
            clmFFState.Name = "clmFFState";
            clmFFState.ReadOnly = true;
            clmFFState.Width = 5;
            clmType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            clmType.HeaderText = "Type";
            clmType.Name = "clmType";
            clmType.ReadOnly = true;
            clmType.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            clmType.Width = 56;
            clmPath.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            clmPath.HeaderText = "Path";
            clmPath.Name = "clmPath";
            clmPath.ReadOnly = true;
            clmPath.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            clmPath.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            pbWDImg.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            pbWDImg.Image = WShellClean.Properties.Resources.WD_Icon_48_and_above_at48;
            pbWDImg.Location = new System.Drawing.Point(16, 16);
            pbWDImg.Margin = new System.Windows.Forms.Padding(8, 8, 0, 0);
            pbWDImg.Name = "pbWDImg";
            tableLayoutPanel1.SetRowSpan(pbWDImg, 3);
            pbWDImg.Size = new System.Drawing.Size(48, 48);
            pbWDImg.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            pbWDImg.TabIndex = 2;
            pbWDImg.TabStop = false;
            lblMsg.AutoSize = true;
            lblMsg.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 161);
            lblMsg.Location = new System.Drawing.Point(86, 16);
            lblMsg.Margin = new System.Windows.Forms.Padding(8);
            lblMsg.Name = "lblMsg";
            lblMsg.Size = new System.Drawing.Size(293, 13);
            lblMsg.TabIndex = 0;
            lblMsg.Text = "All requested files, folders and their contents will be removed.";
            lblQstn.AutoSize = true;
            lblQstn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 161);
            lblQstn.Location = new System.Drawing.Point(86, 46);
            lblQstn.Margin = new System.Windows.Forms.Padding(8);
            lblQstn.Name = "lblQstn";
            lblQstn.Size = new System.Drawing.Size(170, 13);
            lblQstn.TabIndex = 8;
            lblQstn.Text = "Are you sure you wish to proceed?";
            lblQstn.Click += new System.EventHandler(lblQstn_Click);
            flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            flowLayoutPanel1.Controls.Add(btnCancel);
            flowLayoutPanel1.Controls.Add(btnClean);
            flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            flowLayoutPanel1.Location = new System.Drawing.Point(78, 104);
            flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            flowLayoutPanel1.MaximumSize = new System.Drawing.Size(0, 350);
            flowLayoutPanel1.MinimumSize = new System.Drawing.Size(342, 30);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new System.Drawing.Size(358, 30);
            flowLayoutPanel1.TabIndex = 9;
            btnCancel.AutoSize = true;
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 161);
            btnCancel.Location = new System.Drawing.Point(282, 3);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(73, 23);
            btnCancel.TabIndex = 2;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new System.EventHandler(btnCancel_Click);
            btnClean.AutoSize = true;
            btnClean.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 161);
            btnClean.ForeColor = System.Drawing.SystemColors.ControlText;
            btnClean.Location = new System.Drawing.Point(203, 3);
            btnClean.Name = "btnClean";
            btnClean.Size = new System.Drawing.Size(73, 23);
            btnClean.TabIndex = 1;
            btnClean.Text = "Clean";
            btnClean.UseVisualStyleBackColor = true;
            btnClean.Click += new System.EventHandler(btnClean_Click);
            pbProgress.Dock = System.Windows.Forms.DockStyle.Fill;
            pbProgress.Location = new System.Drawing.Point(86, 76);
            pbProgress.Margin = new System.Windows.Forms.Padding(8, 8, 3, 8);
            pbProgress.Name = "pbProgress";
            pbProgress.Size = new System.Drawing.Size(347, 20);
            pbProgress.Step = 1;
            pbProgress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            pbProgress.TabIndex = 3;
            ilDetails.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("ilDetails.ImageStream");
            ilDetails.TransparentColor = System.Drawing.Color.Transparent;
            ilDetails.Images.SetKeyName(0, "navigate_down2.png");
            ilDetails.Images.SetKeyName(1, "navigate_up2.png");
            ilFFStates.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("ilFFStates.ImageStream");
            ilFFStates.TransparentColor = System.Drawing.Color.Transparent;
            ilFFStates.Images.SetKeyName(0, "unknown.png");
            ilFFStates.Images.SetKeyName(1, "document.png");
            ilFFStates.Images.SetKeyName(2, "document_lock.png");
            ilFFStates.Images.SetKeyName(3, "document_forbidden.png");
            ilFFStates.Images.SetKeyName(4, "folder.png");
            ilFFStates.Images.SetKeyName(5, "folder_lock.png");
            ilFFStates.Images.SetKeyName(6, "folder_forbidden.png");
            lblDetails.Cursor = System.Windows.Forms.Cursors.Hand;
            lblDetails.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 161);
            lblDetails.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            lblDetails.ImageIndex = 0;
            lblDetails.ImageList = ilDetails;
            lblDetails.Location = new System.Drawing.Point(13, 109);
            lblDetails.Margin = new System.Windows.Forms.Padding(5);
            lblDetails.Name = "lblDetails";
            lblDetails.Size = new System.Drawing.Size(76, 18);
            lblDetails.TabIndex = 6;
            lblDetails.Text = "Details";
            lblDetails.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            lblDetails.Visible = false;
            lblDetails.Click += new System.EventHandler(lblDetails_Click);
            dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewTextBoxColumn1.HeaderText = "Type";
            dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            dataGridViewTextBoxColumn1.ReadOnly = true;
            dataGridViewTextBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewTextBoxColumn2.HeaderText = "Path";
            dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            dataGridViewTextBoxColumn2.ReadOnly = true;
            dataGridViewTextBoxColumn2.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            dataGridViewTextBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
                tssl1
            });
            statusStrip1.Location = new System.Drawing.Point(0, 300);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Size = new System.Drawing.Size(444, 22);
            statusStrip1.TabIndex = 3;
            statusStrip1.Text = "statusStrip1";
            tssl1.Name = "tssl1";
            tssl1.Size = new System.Drawing.Size(0, 17);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            base.ClientSize = new System.Drawing.Size(444, 322);
            base.Controls.Add(tableLayoutPanel1);
            base.Controls.Add(statusStrip1);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new System.Drawing.Size(460, 360);
            base.Name = "frmShellClean";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Windisk Cleaning Files & Folders";
            base.Load += new System.EventHandler(this.frmShellClean_Load);
            base.Shown += new System.EventHandler(frmShellClean_Shown);
            base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(frmShellClean_FormClosing);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)dgvFFList).EndInit();
            ((System.ComponentModel.ISupportInitialize)pbWDImg).EndInit();
            flowLayoutPanel1.ResumeLayout(false);
            flowLayoutPanel1.PerformLayout();
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Owns ilDetails and ilFFStates, which Dispose releases.
        /// </summary>
        private IContainer components;

        private TableLayoutPanel tableLayoutPanel1;

        private PictureBox pbWDImg;

        private Button btnClean;

        private Label lblMsg;

        private Button btnCancel;

        private Label lblQstn;

        private ImageList ilDetails;

        private DataGridView dgvFFList;

        private ProgressBar pbProgress;

        private Label lblDetails;

        private FlowLayoutPanel flowLayoutPanel1;

        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;

        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;

        /// <summary>
        /// Images are indexed by (int)FFStates; their order must stay in step with the enum and
        /// ffStateNames.
        /// </summary>
        private ImageList ilFFStates;

        /// <summary>
        /// Image column whose cell Tag holds each row's FFStates value, which btnClean_Click and
        /// UpdateRowResult read back.
        /// </summary>
        private DataGridViewImageColumn clmFFState;

        private DataGridViewTextBoxColumn clmType;

        private DataGridViewTextBoxColumn clmPath;

        private StatusStrip statusStrip1;

        private ToolStripStatusLabel tssl1;
        /// <summary>
        /// Used by both workers to queue CleaningCompleted on the UI thread.
        /// </summary>
        private delegate void CompletionHandler();

        /// <summary>
        /// Used by the file worker to queue UpdateRowResult with the path and its removal result.
        /// </summary>
        private delegate void RowResultHandler(string path, WelbeTix result);

        /// <summary>
        /// Used by the file worker to queue StepProgress on the UI thread.
        /// </summary>
        private delegate void ProgressStepHandler();

    }
    #endregion Form: "Shell Clean" validate files & folders requested for removal when "System Clean" option is chosen.
}
