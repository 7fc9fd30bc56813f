using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using BrowserData;

/// <summary>
/// The browser part of a user's cleaning: each browser that its BROWSER_* option turns on, in each
/// of the user's profiles of it, is handed to its cleaner with the settings of its options.
/// </summary>
public class BrowserDataCleaner
{
    private readonly CCleanWorker _worker;
    private readonly CStop _stop;

    public BrowserDataCleaner(CCleanWorker worker, ref CStop stop)
    {
        _worker = worker;
        _stop = stop;
    }

    public void CleanBrowsers(CUserProfile profile)
    {
        string roaming = profile.specialFolders.AppData;
        string local = profile.specialFolders.Local_AppData;
        List<BrowserProfile> firefox = new List<BrowserProfile>();
        string profiles = roaming + "\\Mozilla\\Firefox\\Profiles";
        foreach (string folder in Directory.Exists(profiles) ? Directory.GetDirectories(profiles) : new string[0])
        {
            firefox.Add(new BrowserProfile(folder, local + "\\Mozilla\\Firefox\\Profiles\\" + Path.GetFileName(folder)));
        }
        string chrome = local + "\\Google\\Chrome\\User Data\\Default";
        Clean("FIREFOX", firefox.ToArray(), p => new FirefoxCleaner(p));
        Clean("CHROME", new BrowserProfile[] { new BrowserProfile(chrome, chrome) }, p => new ChromeBrowser(p));
        Clean("OPERA", new BrowserProfile[] { new DatProfile(roaming + "\\Opera\\Opera", local + "\\Opera\\Opera") }, p => new DatFileBrowser((DatProfile)p));
        Clean("SAFARI", new BrowserProfile[] { new BrowserProfile(roaming + "\\Apple Computer\\Safari", local + "\\Apple Computer\\Safari") }, p => new SafariBrowser(p));
    }

    private bool Option(string browser, string name)
    {
        bool value;
        _worker.options.Get((UTokens)Enum.Parse(typeof(UTokens), "BROWSER_" + browser + (name == null ? "" : "_" + name)), out value);
        return value;
    }

    private int Number(string browser, string name)
    {
        int value;
        _worker.options.Get((UTokens)Enum.Parse(typeof(UTokens), "BROWSER_" + browser + "_" + name), out value);
        return value;
    }

    /// <summary>The hosts listed for a domain option, none when the option is off.</summary>
    private CacheContext.HostFilter[] Hosts(string browser, string name)
    {
        List<CacheContext.HostFilter> hosts = new List<CacheContext.HostFilter>();
        if (Option(browser, name))
        {
            CSettings settings;
            _worker.options.Get((UTokens)Enum.Parse(typeof(UTokens), "BROWSER_" + browser + "_" + name), out settings);
            foreach (string host in settings.strings)
            {
                hosts.Add(new CacheContext.HostFilter(host));
            }
        }
        return hosts.ToArray();
    }

    private void Clean(string browser, BrowserProfile[] profiles, Func<BrowserProfile, CacheCleaner> create)
    {
        if (!Option(browser, null))
        {
            return;
        }
        foreach (BrowserProfile profile in profiles)
        {
            if (_stop.Flag)
            {
                break;
            }
            if (!Directory.Exists(profile.Path) && !Directory.Exists(profile.AlternatePath))
            {
                FileLogger.LogFormatted(WDLogLevel.ll_Highlight, "Browser {0}: no profile at '{1}'", browser, profile.Path);
                continue;
            }
            FileLogger.LogFormatted(WDLogLevel.ll_Highlight, "Cleaning browser {0} profile '{1}' ...", browser, profile.Path);
            CacheCleaner cleaner = create(profile);
            cleaner.Context = new CacheContext(_worker.filesm);
            try
            {
                Clean(browser, cleaner);
            }
            catch (Exception e)
            {
                FileLogger.LogException(e);
            }
        }
    }

    private void Clean(string browser, CacheCleaner cleaner)
    {
        bool wholeHistory = false;
        if (Option(browser, "HISTORY"))
        {
            CacheContext.HostFilter[] keep = Hosts(browser, "HISTORY_EXCLUDE_DOMAINS");
            if (Option(browser, "HISTORY_PERIOD_DAYS_RECENT"))
            {
                cleaner.DeleteEntriesOlderThan(keep, Number(browser, "HISTORY_PERIOD_DAYS_RECENT_NUMBER"));
            }
            else if (Option(browser, "HISTORY_PERIOD_DAYS_KEEP"))
            {
                cleaner.DeleteEntriesNewerThan(keep, Number(browser, "HISTORY_PERIOD_DAYS_KEEP_NUMBER"));
            }
            else if (keep.Length > 0)
            {
                cleaner.DeleteEntriesOlderThan(keep, 0);
            }
            else
            {
                // The whole history goes, with the downloads list and the session and tab files.
                wholeHistory = true;
                cleaner.DeleteAllItems();
                cleaner.DeleteEntries();
            }
        }
        // Firefox's profile files have their own option.
        if (browser == "FIREFOX" ? Option(browser, "PROFILES") : wholeHistory)
        {
            DeleteFiles(cleaner);
        }
        if (Option(browser, "COOKIES"))
        {
            cleaner.DeleteItemsExcept(Hosts(browser, "COOKIES_INCLUDE_DOMAINS"), Hosts(browser, "COOKIES_EXCLUDE_DOMAINS"));
        }
        if (Option(browser, "BOOKMARKS"))
        {
            cleaner.ApplyHostFilter(Hosts(browser, "BOOKMARKS_EXCLUDE_DOMAINS"), Option(browser, "BOOKMARKS_EMPTY_FOLDERS"));
        }
        if (Option(browser, "FORM_DATA"))
        {
            cleaner.DeleteAllEntries();
        }
        if (Option(browser, "CACHE"))
        {
            cleaner.CleanFolder();
        }
    }

    private void DeleteFiles(CacheCleaner cleaner)
    {
        foreach (KeyValuePair<string, string[]> folder in cleaner.GetFilePatterns())
        {
            if (!Directory.Exists(folder.Key))
            {
                continue;
            }
            foreach (string file in Directory.GetFiles(folder.Key))
            {
                foreach (string pattern in folder.Value)
                {
                    if (Regex.IsMatch(Path.GetFileName(file), pattern))
                    {
                        cleaner.Context.DeleteFile(file);
                        break;
                    }
                }
            }
        }
    }
}
