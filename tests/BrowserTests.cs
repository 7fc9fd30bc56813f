using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// Browser data cleaned by the service's per-user cleaning (UserProfileCleaner, as the service calls
/// it) for a user made for the run, whose browser files each test builds in a new profile folder.
/// </summary>
[Collection("Service")]
public class BrowserTests
{
    private static readonly SecurityIdentifier Sid;
    private static readonly string Log;
    private readonly string _home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wdbrowser" + Guid.NewGuid().ToString("N"))).FullName;
    private readonly COptions_Client _options = new COptions_Client(false, Path.Combine(Path.GetTempPath(), "wdbrowser" + Guid.NewGuid().ToString("N")), null);

    static BrowserTests()
    {
        Run("useradd", "-M -d /nonexistent wdbrowsertest");
        string uid = Run("id", "-u wdbrowsertest").Trim();
        SecurityIdentifier machine;
        AccountLookup.GetMachineSid(out machine);
        Sid = new SecurityIdentifier(machine + "-" + (int.Parse(uid) + 1000));
        OdbcInstaller.StartInstall();
        string name = "BrowserTests" + Guid.NewGuid().ToString("N").Substring(0, 8);
        FileLogger.StartLogging(name, true);
        Log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Windisk", "Logs", name);
    }

    public BrowserTests()
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList\\" + Sid))
        {
            key.SetValue("ProfileImagePath", _home);
        }
        _options.SetLicenseInfo(new LicenseInfo(OperationCode.Phase00, string.Empty, null, 0, 0));
        _options.accountName_Impersonating = "[All Users]";
        ClientCore.AccountSidResolver = _options;
        ClientCore.ClientStatusInfo = ClientCore.ClientStatusInfo ?? new CClientStatus();
    }

    private static string Run(string file, string args)
    {
        using (Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
        {
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }
    }

    /// <summary>Turns the browser's options on (true, a number of days, or the hosts of a list).</summary>
    private void Options(string browser, params object[] nameValues)
    {
        _options.Set((UTokens)Enum.Parse(typeof(UTokens), "BROWSER_" + browser), true);
        for (int i = 0; i < nameValues.Length; i += 2)
        {
            UTokens token = (UTokens)Enum.Parse(typeof(UTokens), "BROWSER_" + browser + "_" + nameValues[i]);
            if (nameValues[i + 1] is int)
            {
                _options.Set(token, (int)nameValues[i + 1]);
                continue;
            }
            _options.Set(token, true);
            if (nameValues[i + 1] is string[])
            {
                CSettings settings = new CSettings();
                settings.type = WDDataGridType.ELIST;
                settings.strings.AddRange((string[])nameValues[i + 1]);
                _options.Set(token, settings);
            }
        }
    }

    /// <summary>Cleans the user as the service does and returns what the clean log got meanwhile.</summary>
    private string Clean()
    {
        string log = Directory.GetFiles(Log, "*.log").Single(f => !f.EndsWith("History.log"));
        long start = new FileInfo(log).Length;
        // UserProfileCleaner's steps, but without what Mono cannot ask the machine: the user's groups
        // for the file access check (WinNT:// directory entries) and the SID's account name.
        CStop stop = new CStop("test");
        CCleanWorker worker;
        Assert.Equal(WelbeTix.OK, CCleanWorker.Create(out worker, ref stop, ref stop, null));
        Assert.Equal(WelbeTix.OK, worker.regm.LoadUserProfile(Sid));
        worker.options.accountName_Impersonating = "wdbrowsertest";
        new BrowserDataCleaner(worker, ref stop).CleanBrowsers(worker.regm.userProfile);
        using (FileStream s = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            s.Seek(start, SeekOrigin.Begin);
            return new StreamReader(s).ReadToEnd();
        }
    }

    private string Folder(string path)
    {
        return Directory.CreateDirectory(Path.Combine(_home, path)).FullName;
    }

    /// <summary>Runs statements on a SQLite file through the service's ODBC data source; a SELECT's rows come back joined.</summary>
    private static List<string> Sql(string file, params string[] statements)
    {
        List<string> rows = new List<string>();
        using (OdbcConnection connection = new OdbcConnection("DSN=WD_SQL3 Datasource;Database=" + file))
        {
            connection.Open();
            foreach (string statement in statements)
            {
                using (OdbcDataReader reader = new OdbcCommand(statement, connection).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i].ToString())));
                    }
                }
            }
        }
        return rows;
    }

    /// <summary>Microseconds since 1601 (Chromium's time), days ago.</summary>
    private static long ChromeTime(int daysAgo)
    {
        return DateTime.UtcNow.AddDays(-daysAgo).ToFileTimeUtc() / 10;
    }

    private string ChromeHistory()
    {
        string file = Path.Combine(Folder("AppData/Local/Google/Chrome/User Data/Default"), "History");
        Sql(file,
            "CREATE TABLE urls(id INTEGER PRIMARY KEY, url TEXT, title TEXT, last_visit_time INTEGER)",
            "CREATE TABLE visits(id INTEGER PRIMARY KEY, url INTEGER, visit_time INTEGER)",
            "CREATE TABLE keyword_search_terms(url_id INTEGER, term TEXT)",
            "CREATE TABLE presentation(url_id INTEGER)",
            "CREATE TABLE segments(id INTEGER PRIMARY KEY, url_id INTEGER)",
            "CREATE TABLE segment_usage(id INTEGER PRIMARY KEY, segment_id INTEGER)",
            "CREATE TABLE downloads(id INTEGER PRIMARY KEY, full_path TEXT)",
            "INSERT INTO urls VALUES(1, 'http://old.example/a', 'old', " + ChromeTime(30) + ")",
            "INSERT INTO urls VALUES(2, 'http://new.example/b', 'new', " + ChromeTime(1) + ")",
            "INSERT INTO urls VALUES(3, 'https://www.kept.example/c', 'kept', " + ChromeTime(1) + ")",
            "INSERT INTO visits VALUES(1, 1, 0)", "INSERT INTO visits VALUES(2, 2, 0)", "INSERT INTO visits VALUES(3, 3, 0)",
            "INSERT INTO downloads VALUES(1, '/tmp/x')");
        return file;
    }

    [Fact]
    public void HistoryIsClearedWholeOrByAgeKeepingKeptHosts()
    {
        string history = ChromeHistory();
        Options("CHROME", "HISTORY", true, "HISTORY_PERIOD_DAYS_RECENT", true, "HISTORY_PERIOD_DAYS_RECENT_NUMBER", 7, "HISTORY_EXCLUDE_DOMAINS", new[] { "*.kept.example" });
        Clean();
        Assert.Equal(new[] { "1", "3" }, Sql(history, "SELECT id FROM urls ORDER BY id"));
        Assert.Equal(new[] { "1", "3" }, Sql(history, "SELECT url FROM visits ORDER BY url"));

        _options.Set(UTokens.BROWSER_CHROME_HISTORY_PERIOD_DAYS_RECENT, false);
        _options.Set(UTokens.BROWSER_CHROME_HISTORY_EXCLUDE_DOMAINS, false);
        Clean();
        Assert.False(File.Exists(history));
    }

    private string FirefoxProfile()
    {
        Folder("AppData/Local/Mozilla/Firefox/Profiles/t.default");
        return Folder("AppData/Roaming/Mozilla/Firefox/Profiles/t.default");
    }

    private static void FirefoxCookies(string profile)
    {
        Sql(Path.Combine(profile, "cookies.sqlite"),
            "CREATE TABLE moz_cookies(id INTEGER PRIMARY KEY, name TEXT, value TEXT, host TEXT, path TEXT, expiry INTEGER)",
            "INSERT INTO moz_cookies VALUES(1, 'a', '1', 'gone.example', '/', 2000000000)",
            "INSERT INTO moz_cookies VALUES(2, 'b', '2', '.kept.example', '/', 2000000000)",
            "INSERT INTO moz_cookies VALUES(3, 'c', '3', 'www.kept.example', '/', 2000000000)");
    }

    /// <summary>A record of the .dat store: one-byte tag, two-byte big-endian length, its bytes.</summary>
    private static byte[] Record(int tag, params byte[][] fields)
    {
        byte[] body = fields.SelectMany(f => f).ToArray();
        return new[] { (byte)tag, (byte)(body.Length >> 8), (byte)body.Length }.Concat(body).ToArray();
    }

    private static byte[] Text(int tag, string text)
    {
        return Record(tag, System.Text.Encoding.ASCII.GetBytes(text));
    }

    /// <summary>cookies4.dat with a cookie of gone.example and one of kept.example, nested under example.</summary>
    private static byte[] OperaCookies()
    {
        byte[] end = { 0x84 };
        return new byte[] { 0, 0, 0x10, 0, 0, 0, 0x20, 0, 0, 1, 0, 2 }
            .Concat(Record(1, Text(0x1E, "example")))
            .Concat(Record(1, Text(0x1E, "gone"))).Concat(Record(3, Text(0x10, "gonecookie"), Text(0x11, "1"))).Concat(end)
            .Concat(Record(1, Text(0x1E, "kept"))).Concat(Record(3, Text(0x10, "keptcookie"), Text(0x11, "2"))).Concat(end)
            .Concat(end).ToArray();
    }

    [Fact]
    public void CookiesAreDeletedExceptThoseOfKeptHosts()
    {
        string profile = FirefoxProfile();
        FirefoxCookies(profile);
        string safari = Folder("AppData/Roaming/Apple Computer/Safari/Cookies");
        File.WriteAllText(Path.Combine(safari, "Cookies.plist"), "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<!DOCTYPE plist PUBLIC \"-//Apple//DTD PLIST 1.0//EN\" \"http://www.apple.com/DTDs/PropertyList-1.0.dtd\">\n<plist version=\"1.0\"><array>" +
            "<dict><key>Domain</key><string>gone.example</string><key>Name</key><string>a</string><key>Path</key><string>/</string><key>Value</key><string>1</string></dict>" +
            "<dict><key>Domain</key><string>www.kept.example</string><key>Name</key><string>b</string><key>Path</key><string>/</string><key>Value</key><string>2</string></dict>" +
            "</array></plist>");
        string opera = Path.Combine(Folder("AppData/Roaming/Opera/Opera"), "cookies4.dat");
        File.WriteAllBytes(opera, OperaCookies());
        Options("FIREFOX", "COOKIES", true, "COOKIES_EXCLUDE_DOMAINS", new[] { "*.kept.example" });
        Options("OPERA", "COOKIES", true, "COOKIES_EXCLUDE_DOMAINS", new[] { "*.kept.example" });
        Options("SAFARI", "COOKIES", true, "COOKIES_EXCLUDE_DOMAINS", new[] { "*.kept.example" });
        Clean();
        Assert.Equal(new[] { "b", "c" }, Sql(Path.Combine(profile, "cookies.sqlite"), "SELECT name FROM moz_cookies ORDER BY name"));
        string dat = System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(opera));
        Assert.DoesNotContain("gonecookie", dat);
        Assert.Contains("keptcookie", dat);
        string plist = File.ReadAllText(Path.Combine(safari, "Cookies.plist"));
        Assert.DoesNotContain("gone.example", plist);
        Assert.Contains("www.kept.example", plist);
    }

    [Fact]
    public void BookmarksArePrunedToKeptHostsAndEmptiedFoldersRemoved()
    {
        string bookmarks = Path.Combine(Folder("AppData/Local/Google/Chrome/User Data/Default"), "Bookmarks");
        File.WriteAllText(bookmarks, "{\"checksum\": \"0\", \"roots\": {\"bookmark_bar\": {\"type\": \"folder\", \"name\": \"bar\", \"children\": [" +
            "{\"type\": \"url\", \"name\": \"k\", \"url\": \"http://www.kept.example/\"}," +
            "{\"type\": \"url\", \"name\": \"g\", \"url\": \"http://gone.example/\"}," +
            "{\"type\": \"folder\", \"name\": \"emptied\", \"children\": [{\"type\": \"url\", \"name\": \"g2\", \"url\": \"http://gone.example/2\"}]}," +
            "{\"type\": \"folder\", \"name\": \"full\", \"children\": [{\"type\": \"url\", \"name\": \"k2\", \"url\": \"http://kept.example/2\"}]}]}}}");
        Options("CHROME", "BOOKMARKS", true, "BOOKMARKS_EMPTY_FOLDERS", true, "BOOKMARKS_EXCLUDE_DOMAINS", new[] { "*.kept.example" });
        Clean();
        string text = File.ReadAllText(bookmarks);
        Assert.Contains("www.kept.example", text);
        Assert.Contains("\"full\"", text);
        Assert.Contains("kept.example/2", text);
        Assert.DoesNotContain("gone.example", text);
        Assert.DoesNotContain("emptied", text);
    }

    [Fact]
    public void DownloadsFormDataAndCacheAreClearedAsTheOptionsSay()
    {
        string profile = FirefoxProfile();
        foreach (string file in new[] { "downloads.sqlite", "formhistory.sqlite", "signons.sqlite", "places.sqlite" })
            File.WriteAllText(Path.Combine(profile, file), "x");
        string cache = Folder("AppData/Local/Mozilla/Firefox/Profiles/t.default/Cache");
        File.WriteAllText(Path.Combine(cache, "_CACHE_MAP_"), "x");
        File.WriteAllText(Path.Combine(Folder("AppData/Local/Mozilla/Firefox/Profiles/t.default/Cache/0"), "entry"), "x");
        string chromeCache = Folder("AppData/Local/Google/Chrome/User Data/Default/Cache");
        File.WriteAllText(Path.Combine(chromeCache, "data_0"), "x");
        Options("FIREFOX", "FORM_DATA", true, "CACHE", true, "HISTORY", true);
        _options.Set(UTokens.BROWSER_FIREFOX_HISTORY_PERIOD_ALL, true);
        // Chromium's cache folder lacks its index file, so it is not taken for a cache.
        Options("CHROME", "CACHE", true);
        Clean();
        Assert.Equal(new[] { "places.sqlite" }, Directory.GetFiles(profile).Select(Path.GetFileName).ToArray());
        Assert.Empty(Directory.GetFileSystemEntries(cache));
        Assert.True(File.Exists(Path.Combine(chromeCache, "data_0")));
    }

    [Fact]
    public void MissingOrLockedBrowserFileIsReportedAndTheRestGoOn()
    {
        string profile = FirefoxProfile();
        File.WriteAllText(Path.Combine(profile, "formhistory.sqlite"), "x");
        string history = ChromeHistory();
        Options("FIREFOX", "COOKIES", true, "COOKIES_EXCLUDE_DOMAINS", new[] { "kept.example" }, "FORM_DATA", true);
        Options("CHROME", "HISTORY", true, "HISTORY_EXCLUDE_DOMAINS", new[] { "*.kept.example" });
        string log;
        using (new FileStream(history, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        {
            log = Clean();
        }
        Assert.Contains("File_Not_Found: " + Path.Combine(profile, "cookies.sqlite").Replace('/', '\\'), log.Replace('/', '\\'));
        Assert.Contains("File_Opened: " + history.Replace('/', '\\'), log.Replace('/', '\\'));
        Assert.False(File.Exists(Path.Combine(profile, "formhistory.sqlite")));
        Assert.Equal(3, Sql(history, "SELECT id FROM urls").Count);
    }
}
