using System;
using System.Security.Principal;
using Microsoft.Win32;

/// <summary>
/// The per-user part of a cleaning run: each user's file, folder, mask and registry lists, recycle bin,
/// browser data and application plugins, with the user's path macros expanded against the user's profile.
/// </summary>
public class UserProfileCleaner
{
    private CStop _stop;
    private CStop _emergencyStop;
    private CUserProfile _profile;

    public UserProfileCleaner(ref CStop stop, ref CStop emergencyStop)
    {
        _stop = stop;
        _emergencyStop = emergencyStop;
    }

    private WelbeTix ExpandUserMacros(ref string path)
    {
        path = ClientCore.ExpandPathMacros(_profile, path);
        return WelbeTix.OK;
    }

    /// <summary>Cleans one user with the given configuration, or the user's scheduled one.</summary>
    public void CleanUser(SecurityIdentifier sid, string config)
    {
        CCleanWorker worker;
        // The user's access check reads the user's groups and the files' access lists, which Mono
        // cannot give (WinNT:// entries, GetAccessControl): there the worker checks no access.
        if (CCleanWorker.Create(out worker, ref _stop, ref _emergencyStop, Environment.OSVersion.Platform == PlatformID.Unix ? null : sid) != WelbeTix.OK)
        {
            return;
        }
        using (worker)
        {
            if (worker.regm.LoadUserProfile(sid) != WelbeTix.OK || worker.regm.ResolveAccountName() != WelbeTix.OK || worker.regm.LoadUserSpecialFolders() != WelbeTix.OK)
            {
                return;
            }
            _profile = worker.regm.userProfile;
            worker.options.accountName_Impersonating = _profile.accountName;
            worker.options.config_Impersonating = config;
            try
            {
                CleanJobs jobs = new CleanJobs(worker, ref _stop);
                jobs.AddFileFilter(new RefStringResultCallback(ExpandUserMacros));
                jobs.AddRegistryFilter(new RefStringResultCallback(ExpandUserMacros));
                jobs.CleanFiles(UTokens.FILE);
                jobs.CleanFileContents(UTokens.FILECONTENTS);
                jobs.CleanPaths(UTokens.PATH);
                jobs.CleanPathContents(UTokens.PATHCONTENTS);
                jobs.CleanPathMasks(UTokens.PATHMASK);
                jobs.ApplyRegEdits(UTokens.REGEDITS);

                bool clean;
                worker.options.Get(UTokens.RECYCLE_BIN, out clean);
                if (clean && !_stop.Flag)
                {
                    RecycleBinCleaner.CleanRecycleBins(sid.ToString(), worker.filesm, worker.regm, ref _stop);
                }
                if (!_stop.Flag)
                {
                    new BrowserDataCleaner(worker, ref _stop).CleanBrowsers(_profile);
                }

                worker.options.Get(UTokens.PLUGINS, out clean);
                if (clean && !_stop.Flag)
                {
                    CSettings plugins;
                    worker.options.Get(UTokens.PLUGINS, out plugins);
                    new PluginCleanupService(new Version(1, 0, 0, 0)).CleanSelected(plugins.pairs, worker.regm, worker.filesm, ref _stop);
                }
            }
            finally
            {
                worker.options.accountName_Impersonating = null;
                worker.options.config_Impersonating = null;
            }
        }
    }

    /// <summary>Cleans every user profile of this machine with its scheduled configuration.</summary>
    public void CleanAllUsers()
    {
        using (RegistryKey profiles = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList"))
        {
            if (profiles == null)
            {
                return;
            }
            foreach (string sid in profiles.GetSubKeyNames())
            {
                if (_stop.Flag)
                {
                    break;
                }
                if (sid.StartsWith("S-1-5-21-", StringComparison.OrdinalIgnoreCase))
                {
                    CleanUser(new SecurityIdentifier(sid), null);
                }
            }
        }
    }
}
