using System;
using System.Collections.Generic;
using System.Security.Principal;

/// <summary>
/// The machine-wide part of a cleaning run: the system file, folder, mask and registry lists of the
/// options, the system temporary folder, and the files left locked by earlier runs.
/// </summary>
public class SystemCleaner
{
    private CCleanWorker _worker;
    private CStop _stop;
    private CStop _emergencyStop;

    public SystemCleaner(CCleanWorker worker, ref CStop stop, ref CStop emergencyStop)
    {
        _worker = worker;
        _stop = stop;
        _emergencyStop = emergencyStop;
    }

    private static WelbeTix Accept(ref string path)
    {
        return WelbeTix.OK;
    }

    /// <summary>Runs the system clean steps that the options turn on.</summary>
    public void Execute()
    {
        CleanJobs jobs = new CleanJobs(_worker, ref _stop);
        jobs.AddFileFilter(new RefStringResultCallback(Accept));
        jobs.AddRegistryFilter(new RefStringResultCallback(Accept));
        jobs.CleanFiles(STokens.SYSTEM_FILE);
        jobs.CleanFileContents(STokens.SYSTEM_FILECONTENTS);
        jobs.CleanPaths(STokens.SYSTEM_PATH);
        jobs.CleanPathContents(STokens.SYSTEM_PATHCONTENTS);
        jobs.CleanPathMasks(STokens.SYSTEM_PATHMASK);
        jobs.ApplyRegEdits(STokens.SYSTEM_REGEDITS);

        bool tempFiles;
        _worker.options.Get(STokens.SYSTEM_TEMP_FILES, out tempFiles);
        if (tempFiles && !_stop.Flag && !string.IsNullOrEmpty(AppEnvironment.SpecialFolders.Temp))
        {
            _worker.filesm.RemoveFolder(AppEnvironment.SpecialFolders.Temp, false);
        }
    }

    /// <summary>Runs the system clean steps for one user's profile.</summary>
    public void CleanUserProfile(SecurityIdentifier sid)
    {
        new UserProfileCleaner(ref _stop, ref _emergencyStop).CleanUser(sid, null);
    }

    /// <summary>
    /// The files that earlier runs found locked and marked for later removal.
    /// </summary>
    public void CleanUpAfterCleaning()
    {
        WD_HASH_SS lockedFiles;
        if (ClientCore.LockedFiles.GetHash(out lockedFiles) != WelbeTix.OK)
        {
            return;
        }
        foreach (string path in new List<string>(lockedFiles.Keys))
        {
            if (_stop.Flag)
            {
                break;
            }
            if (_worker.filesm.RemoveFile(path, false, true) == WelbeTix.OK || EventLogger.FileExists(path) != WelbeTix.OK)
            {
                ClientCore.LockedFiles.RemoveValue(path);
            }
        }
        ClientCore.LockedFiles.Save();
    }
}
