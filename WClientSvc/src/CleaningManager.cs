/*
 * Queues cleaning jobs and runs them one at a time on a background thread, keeping the shared
 * client status in step. StartCleaning checks the license first. InitiateCleaning then, under
 * _lck_main, moves the status from READY to POST_CLEANING, queues a UI update and starts the
 * thread; it does nothing if the status is not READY. EnqueueJob adds jobs but drops any that
 * duplicate the running job or a pending one, and ThreadProc drains the queue through GetNextJob
 * until it is empty or the stop flag is set. However the thread ends, it sets the status back to
 * READY, disposes the worker, may launch the installer and applies any stored shutdown request.
 * ExpandPathMacros is a static helper that replaces path macros with machine folders.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;

/// <summary>
/// Derives from WorkInstance and uses its stop flag, the shared EmergencyStop flag, Start and
/// Cleanup.
/// </summary>
public class CleaningManager : WorkInstance
{
    /// <summary>
    /// Created by CCleanWorker.Create at the start of each thread run, then disposed and set to
    /// null in ThreadProc's finally block; the helpers that build a SystemCleaner use it.
    /// </summary>
    private CCleanWorker mo_CleanWorker;
    /// <summary>
    /// Guards the jobs list and the _currentJob checks in EnqueueJob, GetNextJob and ClearQueue,
    /// and is held for the whole of InitiateCleaning.
    /// </summary>
    private WDLockObject _lck_main;

    /// <summary>
    /// Pending jobs in first-in, first-out order: EnqueueJob appends and GetNextJob takes index 0.
    /// </summary>
    private List<CCleaningJob> jobs;
    /// <summary>
    /// The job ThreadProc is running, or null between jobs and after the run; EnqueueJob compares
    /// new jobs against it so a running job is not queued again.
    /// </summary>
    private CCleaningJob _currentJob;

    public CleaningManager()
        : base()
    {
        #region Method body
        _lck_main = new WDLockObject();
        jobs = new List<CCleaningJob>();
        #endregion Method body
    }

    /// <summary>
    /// If the license check fails, its result is returned unchanged and nothing starts. Otherwise
    /// RESULT_SUCCESS is returned even when InitiateCleaning does nothing because the status is not
    /// READY, or only logs an exception.
    /// </summary>
    public WelbeTix StartCleaning(WDApps cleaningStartIssuer)
    {
        #region Method body
        WelbeTix result = ClientCore.CheckLicenseStatus();
        if (result != WelbeTix.RESULT_SUCCESS)
            return result;
        this.InitiateCleaning(cleaningStartIssuer);
        return result;
        #endregion Method body
    }

    /// <summary>
    /// Starts the worker thread but adds no job, so jobs should be enqueued first: if the queue is
    /// empty when ThreadProc calls GetNextJob, the loop ends at once and the finally block sets the
    /// status back to READY. Exceptions, including the one for an unknown issuer, are logged and
    /// not passed to the caller.
    /// </summary>
    public void InitiateCleaning(WDApps cleaningStartIssuer)
    {
        #region Method body
        try
        {
            CClientStatus cleaningStatus;
            // Holding _lck_main across the READY check and the switch to POST_CLEANING means two
            // concurrent calls cannot both pass the check and start two threads.
            using (LockScope mainScope = LockScope.Acquire(this._lck_main))
            {
                using (LockScope statusScope = LockScope.Acquire(ClientCore.StatusLock))
                {
                    // Reads a copy of the status under StatusLock, so the check below works on one
                    // consistent value.
                    EventLogger.DeepCopy(ClientCore.ClientStatusInfo, out cleaningStatus);
                }
                // Any status other than READY, such as POST_CLEANING while a run is in progress,
                // makes the call return silently.
                if (cleaningStatus.clientStatus != ClientStatus.READY)
                {
                    return;
                }
                using (LockScope statusScope = LockScope.Acquire(ClientCore.StatusLock))
                {
                    // POST_CLEANING stays in place until ThreadProc's finally block sets READY
                    // again.
                    ClientCore.ClientStatusInfo.clientStatus = ClientStatus.POST_CLEANING;
                    ClientCore.ClientStatusInfo.statusMsg = null;
                }
                switch (cleaningStartIssuer)
                {
                    case WDApps.ControlPanel:
                        {
                            // The ControlPanel issuer passes false as the first CWhoToUpdate flag;
                            // the other known issuers below pass true for all three.
                            ClientCore.ClientService.QueueUpdate(new CWhoToUpdate(false, true, true));
                            break;
                        }
                    case WDApps.Client:
                    case WDApps.Notify:
                    case WDApps.WMS:
                    case WDApps.CleanStart:
                        {
                            ClientCore.ClientService.QueueUpdate(new CWhoToUpdate(true, true, true));
                            break;
                        }
                    default:
                        {
                            // An issuer not listed here ends up in the catch below before any
                            // thread starts, so the status is put back to READY first.
                            using (LockScope statusScope = LockScope.Acquire(ClientCore.StatusLock))
                            {
                                ClientCore.ClientStatusInfo.clientStatus = ClientStatus.READY;
                            }
                            throw new NotImplementedException("Unknown cleaningStartIssuer: " + cleaningStartIssuer.ToString());
                        }
                }
                // StartWorkThread logs its own failures, and its result is not looked at here.
                this.StartWorkThread();
            }
        }
        catch (Exception exc)
        {
            // Only logged; the caller gets no indication that cleaning did not start.
            FileLogger.LogException(exc);
        }
        #endregion Method body
    }

    /// <summary>
    /// Calls base.Start before creating the thread, then runs ThreadProc on a background thread,
    /// which does not keep the process alive on exit. If either step throws, the exception is
    /// logged and RESULT_EXCEPTION is returned.
    /// </summary>
    private WelbeTix StartWorkThread()
    {
        #region Method body
        WelbeTix result = WelbeTix.RESULT_SUCCESS;
        try
        {
            base.Start("Main Work Thread");
            System.Threading.Thread workThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.ThreadProc));
            workThread.IsBackground = true;
            workThread.Name = "WD_CLEANING_THREAD";
            workThread.Start();
        }
        catch (Exception exc)
        {
            result = WelbeTix.RESULT_EXCEPTION;
            FileLogger.LogException(exc);
        }
        return result;
        #endregion Method body
    }

    /// <summary>
    /// Adds the job unless CheckForMatch finds it equal to the running job or to any pending one. A
    /// duplicate is dropped with only the warning CheckForMatch logs. This method does not start
    /// the worker thread.
    /// </summary>
    public void EnqueueJob(CCleaningJob job)
    {
        #region Method body
        bool alreadyOnQueue;
        using (LockScope mainScope = LockScope.Acquire(this._lck_main))
        {
            // Check 1: is the client currently performing cleaning of this type / scope
            alreadyOnQueue = this.CheckForMatch(_currentJob, job);
            // Check 2: is the job already pending on the queue
            if (!alreadyOnQueue)
            {
                foreach (CCleaningJob queuedJob in jobs)
                {
                    if (this.CheckForMatch(queuedJob, job))
                    {
                        alreadyOnQueue = true;
                        break;
                    }
                }
            }
            if (!alreadyOnQueue)
            {
                jobs.Add(job);
                FileLogger.LogFormatted(WDLogLevel.VERBOSE6, "Added job to queue {0}", job.cleaningType.ToString());
            }
        }
        #endregion Method body
    }

    /// <summary>
    /// Decides whether newJob duplicates existing. A null existing never matches, and newJob must
    /// not be null. For example, existing ALL_USERS_FAST with a new SINGLE_USER matches. Two
    /// SINGLE_USER jobs for SID A match, but SID A against SID B does not. Any other pair matches
    /// only on an equal cleaningType, so two SINGLE_USER_CSF jobs for different SIDs count as the
    /// same.
    /// </summary>
    private bool CheckForMatch(CCleaningJob existing, CCleaningJob newJob)
    {
        #region Method body
        bool found = false;
        if (existing != null)
        {
            if (newJob.cleaningType == CleaningType.SINGLE_USER)
            {
                switch (existing.cleaningType)
                {
                    case CleaningType.ALL_USERS_FAST:
                    case CleaningType.ALL_USERS_POST_CSF_FAST:
                        {
                            // A new user profile will be included in these anyway
                            FileLogger.LogFormatted(WDLogLevel.WARNING, "Cleaning was already scheduled or in progress for All Users");
                            found = true;
                            break;
                        }
                }
            }
            if (!found)
            {
                if ((existing.cleaningType == CleaningType.SINGLE_USER) && (newJob.cleaningType == CleaningType.SINGLE_USER))
                {
                    // For single user profile cleaning, look at the SID as well as the type
                    if (existing.SIDOrNull == newJob.SIDOrNull)
                    {
                        FileLogger.LogFormatted(WDLogLevel.WARNING, "Cleaning was already scheduled or in progress for this user");
                        found = true;
                    }
                }
                else if (existing.cleaningType == newJob.cleaningType)
                {
                    FileLogger.LogFormatted(WDLogLevel.WARNING, "Cleaning was already scheduled or in progress: {0}", newJob.cleaningType.ToString());
                    found = true;
                }
            }
        }
        return found;
        #endregion Method body
    }

    /// <summary>
    /// Takes the oldest job under _lck_main. An empty queue yields a null job and RESULT_EXCEPTION,
    /// which ThreadProc treats as the signal to leave its loop rather than as an error.
    /// </summary>
    private WelbeTix GetNextJob(out CCleaningJob jobOut)
    {
        #region Method body
        this.Info("Getting cleaning job from queue");
        WelbeTix result = WelbeTix.RESULT_EXCEPTION;
        jobOut = null;
        using (LockScope mainScope = LockScope.Acquire(this._lck_main))
        {
            if (jobs.Count > 0)
            {
                jobOut = jobs[0];
                jobs.RemoveAt(0);
                result = WelbeTix.RESULT_SUCCESS;
                FileLogger.LogFormatted(WDLogLevel.VERBOSE6, "Removed job from queue {0}", jobOut.cleaningType.ToString());
            }
        }
        return result;
        #endregion Method body
    }

    /// <summary>
    /// Drops every pending job and logs each one as cancelled; the job ThreadProc is currently
    /// running is not affected.
    /// </summary>
    public void ClearQueue()
    {
        #region Method body
        this.Info("Clearing queue");
        CCleaningJob cancelledJob;
        using (LockScope mainScope = LockScope.Acquire(this._lck_main))
        {
            if (jobs.Count > 0)
            {
                do
                {
                    cancelledJob = jobs[0];
                    jobs.RemoveAt(0);
                    FileLogger.LogFormatted(WDLogLevel.WARNING, "Cleaning job cancelled: {0}", cancelledJob.cleaningType.ToString());
                }
                while (jobs.Count > 0);
            }
        }
        #endregion Method body
    }

    /// <summary>
    /// Body of the cleaning thread. It runs under an anonymous impersonation and creates
    /// mo_CleanWorker, then takes jobs from the queue and dispatches them by type until the queue
    /// is empty or the stop flag is set. If CCleanWorker.Create fails, no job is taken, but the
    /// finally block still runs.
    /// </summary>
    private void ThreadProc()
    {
        #region Method body
        CImpersonateUser impersonation = new CImpersonateUser();
        try
        {
            impersonation.ImpersonateAnonymous();
            // The stop and EmergencyStop fields are passed to the worker by reference.
            if (CCleanWorker.Create(out mo_CleanWorker, ref this.stop, ref WorkInstance.EmergencyStop, null) == WelbeTix.RESULT_SUCCESS)
            {
                // Cleaned results are reset once per run, so the results collected in the finally
                // block cover all jobs in this run.
                FileLogger.ResetCleanedResults();
                bool getOut = false;
                do
                {
                    CCleaningJob workingJob;
                    if (this.GetNextJob(out workingJob) == WelbeTix.RESULT_SUCCESS)
                    {
                        // Set so that EnqueueJob drops new jobs equal to the one now running.
                        _currentJob = workingJob;
                        this.Info("Cleaning Type: " + _currentJob.cleaningType.ToString());
                        this.Info("Cleaning Issuer: " + _currentJob.cleaningStartIssuer.ToString());
                        // This first switch only shows a progress balloon, for the five listed
                        // types and only when the issuer is Client, WMS or CleanStart.
                        // CSF_CLEANING, SINGLE_USER_CSF and the Notify and ControlPanel issuers
                        // show none.
                        switch (workingJob.cleaningType)
                        {
                            case CleaningType.SINGLE_USER:
                            case CleaningType.SINGLE_USER_POST_CSF:
                            case CleaningType.ALL_USERS_FAST:
                            case CleaningType.ALL_USERS_POST_CSF_FAST:
                            case CleaningType.POST_CLEANING_CLEANUP:
                                {
                                    if (workingJob.cleaningStartIssuer == WDApps.Client)
                                    {
                                        ClientCore.ClientService.ShowBalloonTip("Scheduled cleaning is in progress", "PROGRESS");
                                    }
                                    else if (workingJob.cleaningStartIssuer == WDApps.WMS)
                                    {
                                        ClientCore.ClientService.ShowBalloonTip("Cleaning has been started by Administrator", "PROGRESS");
                                    }
                                    else if (workingJob.cleaningStartIssuer == WDApps.CleanStart)
                                    {
                                        ClientCore.ClientService.ShowBalloonTip("Cleaning started", "PROGRESS");
                                    }
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                        // This second switch does the work; a type not listed here is taken from
                        // the queue and does nothing.
                        switch (workingJob.cleaningType)
                        {
                            case CleaningType.CSF_CLEANING:
                                {
                                    this.DoCsfProcess();
                                    break;
                                }
                            case CleaningType.SINGLE_USER_CSF:
                                {
                                    this.DoCsfSingleUserProcess(workingJob.SIDOrNull);
                                    break;
                                }
                            case CleaningType.SINGLE_USER:
                                {
                                    this.DoFullCleaningProcess(workingJob.SIDOrNull, workingJob.configOrNull);
                                    EventLogger.CleanMemory();
                                    break;
                                }
                            case CleaningType.SINGLE_USER_POST_CSF:
                                {
                                    this.DoFullCleaningProcess(workingJob.SIDOrNull, workingJob.configOrNull);
                                    EventLogger.CleanMemory();
                                    // If a stop was requested during user cleaning, the CSF and
                                    // cleanup steps are skipped, and the loop condition then ends
                                    // the run as well.
                                    if (!base.stop.Flag)
                                    {
                                        this.DoCsfProcess();
                                        this.DoPostCleaningCleanupProcess();
                                    }
                                    break;
                                }
                            case CleaningType.ALL_USERS_FAST:
                                {
                                    this.DoFullCleaningProcessFast();
                                    EventLogger.CleanMemory();
                                    break;
                                }
                            case CleaningType.ALL_USERS_POST_CSF_FAST:
                                {
                                    this.DoFullCleaningProcessFast();
                                    EventLogger.CleanMemory();
                                    if (!base.stop.Flag)
                                    {
                                        this.DoCsfProcess();
                                        this.DoPostCleaningCleanupProcess();
                                    }
                                    break;
                                }
                            case CleaningType.POST_CLEANING_CLEANUP:
                                {
                                    this.DoPostCleaningCleanupProcess();
                                    break;
                                }
                        }
                        _currentJob = null;
                    }
                    else
                    {
                        // The queue is empty, so the loop ends; jobs enqueued after this point
                        // wait until the next InitiateCleaning starts a thread.
                        getOut = true;
                    }
                }
                while (!base.stop.Flag && !getOut);
            }
        }
        catch (Exception exc)
        {
            // An exception in any job ends the whole run, and the remaining queued jobs stay in
            // the list.
            FileLogger.LogException(exc);
            using (LockScope statusScope = LockScope.Acquire(ClientCore.StatusLock))
            {
                FileLogger.LogFormatted(WDLogLevel.VERBOSE6, "Exception occurred in CScript threadproc so Status to Ready");
                ClientCore.ClientStatusInfo.clientStatus = ClientStatus.READY;
                ClientCore.ClientStatusInfo.statusMsg = null;
            }
        }
        finally
        {
            // Runs whether the loop ended normally, by the stop flag, by an exception or because
            // the worker could not be created.
            FileLogger.LogFormatted(WDLogLevel.VERBOSE5, "Cleaning finished");
            FileLogger.MarkCleaned();
            ClientCore.LastCleanedResults = FileLogger.GetCleanedResults();
            using (LockScope statusScope = LockScope.Acquire(ClientCore.StatusLock))
            {
                FileLogger.LogFormatted(WDLogLevel.VERBOSE6, "Cleaning finished, status ready, updating all");
                // Returning to READY lets InitiateCleaning start a new run.
                ClientCore.ClientStatusInfo.clientStatus = ClientStatus.READY;
                ClientCore.ClientStatusInfo.statusMsg = null;
            }
            ClientCore.ClientService.QueueUpdate(new CWhoToUpdate(true, true, true));
            base.Cleanup();
            _currentJob = null;
            if (mo_CleanWorker != null)
            {
                ((IDisposable)mo_CleanWorker).Dispose();
                mo_CleanWorker = null;
            }
            // FinishedCleaning must run before HandleShutdownSetting. HandleShutdownSetting sets
            // ClientCore.ShutdownInfo to null, and FinishedCleaning launches the installer only
            // when that value is null, so reversing them would launch it even when a shutdown was
            // pending.
            this.FinishedCleaning();
            this.HandleShutdownSetting();
            // Reverted last, after every step above has run under the anonymous impersonation.
            impersonation.RevertImpersonation();
            FileLogger.LogFormatted(WDLogLevel.VERBOSE6, "threadProc Finally end");
        }
        #endregion Method body
    }

    /// <summary>
    /// Applies the shutdown request stored in ClientCore.ShutdownInfo once. Requests from Client or
    /// CleanStart are acted on and then passed to SendShutdownInfo, while Notify requests are only
    /// passed on. ControlPanel and unknown issuers, or an unknown setting, throw; the exception is
    /// logged below and SendShutdownInfo is skipped.
    /// </summary>
    private void HandleShutdownSetting()
    {
        #region Method body
        try
        {
            CShutdownInfo shutdownSetting;
            using (LockScope statusScope = LockScope.Acquire(ClientCore.StatusLock))
            {
                EventLogger.DeepCopy(ClientCore.ShutdownInfo, out shutdownSetting);
                // Cleared inside the same lock as the copy, so a request is taken exactly once.
                ClientCore.ShutdownInfo = null;
            }
            if (shutdownSetting == null)
                FileLogger.LogFormatted(WDLogLevel.VERBOSE6, "_IASS - Stored Setting is null");
            else
            {
                FileLogger.LogFormatted(WDLogLevel.VERBOSE6, "_IASS - Stored Setting is: " + shutdownSetting.ToString() + " Issuer: " + shutdownSetting.issuer.ToString());
                switch (shutdownSetting.issuer)
                {
                    case WDApps.Client:
                    case WDApps.CleanStart:
                        {
                            switch (shutdownSetting.shutdownSetting)
                            {
                                case ShutdownSetting.SHUTDOWN_INTERACTIVELY_AND_FORCE_CLOSE:
                                    {
                                        // Intercepts are ended and cleaning is marked as paused
                                        // before the machine shuts down.
                                        ClientCore.EndIntercepts();
                                        ClientCore.IsCleaningPaused = true;
                                        SystemPower.Shutdown(false);
                                        break;
                                    }
                                // This setting leads to a reboot rather than a shutdown.
                                case ShutdownSetting.RUN_INTERACTIVELY_AND_FORCE_CLOSE:
                                    {
                                        ClientCore.EndIntercepts();
                                        ClientCore.IsCleaningPaused = true;
                                        SystemPower.Reboot(false);
                                        break;
                                    }
                                case ShutdownSetting.SHUTDOWN_INTERACTIVE:
                                    {
                                        // Logs off only the stored session, and only when
                                        // IsSupportedWindows returns true; otherwise nothing is
                                        // done.
                                        if (AppEnvironment.IsSupportedWindows())
                                        {
                                            if (shutdownSetting.shutdownSetting == ShutdownSetting.SHUTDOWN_INTERACTIVE)
                                            {
                                                SystemPower.LogOffSession(shutdownSetting.sessionID);
                                            }
                                        }
                                        break;
                                    }
                                // RUN_INTERACTIVE and NONE take no action here but still reach
                                // SendShutdownInfo.
                                case ShutdownSetting.RUN_INTERACTIVE:
                                    {
                                        break;
                                    }
                                case ShutdownSetting.NONE:
                                    {
                                        break;
                                    }
                                default:
                                    {
                                        throw new WDException("Unknown shutdownInfo for non-interactive shutdown: " + shutdownSetting.shutdownSetting.ToString());
                                    }
                            }
                            break;
                        }
                    case WDApps.Notify:
                        {
                            break;
                        }
                    case WDApps.ControlPanel:
                        {
                            throw new NotImplementedException("Control panel cannot issue this command directly");
                        }
                    default:
                        {
                            throw new WDException("Found no shutdownSettingIssuer of known type: " + shutdownSetting.issuer.ToString());
                        }
                }
                ClientCore.ClientService.SendShutdownInfo(shutdownSetting);
            }
        }
        catch (Exception exc)
        {
            FileLogger.LogException(exc);
        }
        finally
        {
            _currentJob = null;
        }
        #endregion Method body
    }

    /// <summary>
    /// Launches the installer if it is ready, but only when no shutdown request is stored. It reads
    /// a copy without clearing it and leaves the clearing to HandleShutdownSetting. Exceptions are
    /// logged.
    /// </summary>
    private void FinishedCleaning()
    {
        #region Method body
        try
        {
            CShutdownInfo shutdownSetting;
            using (LockScope statusScope = LockScope.Acquire(ClientCore.StatusLock))
            {
                EventLogger.DeepCopy(ClientCore.ShutdownInfo, out shutdownSetting);
            }
            if (shutdownSetting == null)
                ClientCore.Commands.LaunchInstallerIfReady();
        }
        catch (Exception exc)
        {
            FileLogger.LogException(exc);
        }
        #endregion Method body
    }

    /// <summary>
    /// Runs the CSF cleaning through a new SystemCleaner built on mo_CleanWorker, which ThreadProc
    /// creates before any job runs.
    /// </summary>
    private void DoCsfProcess()
    {
        #region Method body
        SystemCleaner cleaner = new SystemCleaner(mo_CleanWorker, ref this.stop, ref WorkInstance.EmergencyStop);
        cleaner.Execute();
        #endregion Method body
    }

    private void DoCsfSingleUserProcess(SecurityIdentifier sid)
    {
        #region Method body
        SystemCleaner cleaner = new SystemCleaner(mo_CleanWorker, ref this.stop, ref WorkInstance.EmergencyStop);
        cleaner.CleanUserProfile(sid);
        #endregion Method body
    }

    /// <summary>
    /// A null SID throws WDException, which is not caught here, so ThreadProc's catch block ends
    /// the whole run.
    /// </summary>
    private void DoFullCleaningProcess(SecurityIdentifier sid, string strConfig)
    {
        #region Method body
        if (sid == null)
            throw new WDException("Attempted to clean null SID for user");
        UserProfileCleaner processor = new UserProfileCleaner(ref this.stop, ref WorkInstance.EmergencyStop);
        processor.CleanUser(sid, strConfig);
        #endregion Method body
    }

    /// <summary>
    /// Cleans all user profiles through UserProfileCleaner; unlike the CSF helpers, it does not use
    /// mo_CleanWorker.
    /// </summary>
    private void DoFullCleaningProcessFast()
    {
        #region Method body
        UserProfileCleaner processor = new UserProfileCleaner(ref this.stop, ref WorkInstance.EmergencyStop);
        processor.CleanAllUsers();
        #endregion Method body
    }

    /// <summary>
    /// Registers ClientCore.OnGenericEvent on the worker's filesm only while the cleanup runs and
    /// removes it in finally. Exceptions are logged and not rethrown, so ThreadProc goes on to its
    /// next job.
    /// </summary>
    private void DoPostCleaningCleanupProcess()
    {
        #region Method body
        try
        {
            SystemCleaner cleaner = new SystemCleaner(mo_CleanWorker, ref this.stop, ref WorkInstance.EmergencyStop);
            mo_CleanWorker.filesm.AddHandler(new SignalHandler(ClientCore.OnGenericEvent));
            cleaner.CleanUpAfterCleaning();
        }
        catch (Exception exc)
        {
            FileLogger.LogException(exc);
        }
        finally
        {
            mo_CleanWorker.filesm.RemoveHandler(new SignalHandler(ClientCore.OnGenericEvent));
        }
        #endregion Method body
    }

    /// <summary>
    /// Replaces path macros in strPath in place. The computer-name macro is replaced anywhere in
    /// the string. For each folder macro, the macro is removed and the rest of the path is passed
    /// with the matching special folder to TranslatePathWithPossibleSubstitutions, whose result
    /// replaces strPath. Each step works on the output of the one before. A null strPath throws
    /// inside the try, so the method logs it and returns RESULT_EXCEPTION.
    /// </summary>
    public static WelbeTix ExpandPathMacros(ref string strPath)
    {
        #region Method body
        WelbeTix result = WelbeTix.RESULT_SUCCESS;
        try
        {
            strPath = strPath.Replace("<" + PathMacros.COMPUTER_NAME + ">", System.Environment.MachineName);
            if (strPath.Contains("<" + PathMacros.COMMON_APPDATA + ">"))
                strPath = EventLogger.TranslatePathWithPossibleSubstitutions(AppEnvironment.SpecialFolders.CommonApplicationData, strPath.Replace("<" + PathMacros.COMMON_APPDATA + ">", ""));
            if (strPath.Contains("<" + PathMacros.PROGRAM_FILES + ">"))
            {
                string preSub;
                #region Assignment Block

                preSub = strPath.Replace("<" + PathMacros.PROGRAM_FILES + ">", "");
                strPath = EventLogger.TranslatePathWithPossibleSubstitutions(AppEnvironment.SpecialFolders.ProgramFiles, preSub);

                #endregion Assignment Block
            }
            // When ProgramFilesx86 is null or empty, the x86 macro is left in the path unchanged.
            if (!string.IsNullOrEmpty(AppEnvironment.SpecialFolders.ProgramFilesx86))
            {
                if (strPath.Contains("<" + PathMacros.PROGRAM_FILES_X86 + ">"))
                {
                    string preSub;
                    #region Assignment Block

                    preSub = strPath.Replace("<" + PathMacros.PROGRAM_FILES_X86 + ">", "");
                    strPath = EventLogger.TranslatePathWithPossibleSubstitutions(AppEnvironment.SpecialFolders.ProgramFilesx86, preSub);

                    #endregion Assignment Block
                }
            }
        }
        catch (Exception exc)
        {
            result = WelbeTix.RESULT_EXCEPTION;
            FileLogger.LogException(exc);
        }
        return result;
        #endregion Method body
    }

    /// <summary>
    /// Logs the message at VERBOSE6.
    /// </summary>
    private void Info(string msg)
    {
        #region Method body
        FileLogger.LogFormatted(WDLogLevel.VERBOSE6, msg);
        #endregion Method body
    }
}
