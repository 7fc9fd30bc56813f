using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// Browser data cleaned by the service's cleaning of the user made for the run (CleaningTests'
/// wdclean), started behind the licence check as CleaningTests starts it, with the browser files
/// each test builds under the user's profile folder.
/// </summary>
[Collection("Service")]
public class BrowserTests : IDisposable
{
    private readonly string _home = "/home/" + CleaningTests.UserName;
    private readonly string _sid = CleaningTests.UserSid();
    private readonly CleaningTests.Service _service = new CleaningTests.Service();

    public BrowserTests()
    {
        if (Directory.Exists(_home + "/AppData"))
            Directory.Delete(_home + "/AppData", true);
    }

    /// <summary>After the checks: the stopping service removes the ODBC data source they read through.</summary>
    public void Dispose()
    {
        _service.Dispose();
    }

    /// <summary>
    /// Turns on in the service each browser option named ("CHROME_COOKIES"), with its number of
    /// days or its hosts after "=", cleans the user and returns what the clean log got meanwhile.
    /// </summary>
    private string Clean(params string[] options)
    {
        string before = CleaningTests.CleanLog();
        _service.SetData("options", options);
        _service.Do(SetOptions);
        _service.SetData("type", CleaningType.User);
        _service.SetData("sid", _sid);
        _service.Do(CleaningTests.Clean);
        return CleaningTests.CleanLog().Substring(before.Length);
    }

    private static void SetOptions()
    {
        COptions_Client options = ClientCore.AccountSidResolver;
        options.accountName_Impersonating = "[All Users]";
        foreach (string option in (string[])AppDomain.CurrentDomain.GetData("options"))
        {
            string[] nameValue = option.Split('=');
            options.Set((UTokens)Enum.Parse(typeof(UTokens), "BROWSER_" + nameValue[0].Split('_')[0]), true);
            UTokens token = (UTokens)Enum.Parse(typeof(UTokens), "BROWSER_" + nameValue[0]);
            int days;
            if (nameValue.Length > 1 && int.TryParse(nameValue[1], out days))
            {
                options.Set(token, days);
                continue;
            }
            options.Set(token, true);
            if (nameValue.Length > 1)
            {
                CSettings settings = new CSettings();
                settings.type = WDDataGridType.ELIST;
                settings.strings.AddRange(nameValue[1].Split(','));
                options.Set(token, settings);
            }
        }
        options.accountName_Impersonating = null;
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
        string opera = Path.Combine(Folder("AppData/Roaming/Opera/Opera"), "global_history.dat");
        File.WriteAllText(opera, "old\nhttp://old.example/\n1000000000\n-1\n");
        Clean("CHROME_HISTORY", "CHROME_HISTORY_PERIOD_DAYS_RECENT", "CHROME_HISTORY_PERIOD_DAYS_RECENT_NUMBER=7", "CHROME_HISTORY_EXCLUDE_DOMAINS=*.kept.example", "OPERA_HISTORY");
        Assert.Equal(new[] { "1", "3" }, Sql(history, "SELECT id FROM urls ORDER BY id"));
        Assert.Equal(new[] { "1", "3" }, Sql(history, "SELECT url FROM visits ORDER BY url"));
        Assert.False(File.Exists(opera));

        // By age: a record with no title still takes four lines, and what follows a block that
        // cannot be read is written back as it was.
        string recent = OperaTime(1), old = OperaTime(30);
        File.WriteAllText(opera, "\nhttp://new.example/\n" + recent + "\n-1\nold\nhttp://old.example/\n" + old + "\n-1\n" +
            "bad\nhttp://bad.example/\nx\n-1\nafter\nhttp://after.example/\n" + recent + "\n-1\n");
        Clean("OPERA_HISTORY", "OPERA_HISTORY_PERIOD_DAYS_RECENT", "OPERA_HISTORY_PERIOD_DAYS_RECENT_NUMBER=7");
        Assert.Equal("old\nhttp://old.example/\n" + old + "\n-1\nbad\nhttp://bad.example/\nx\n-1\nafter\nhttp://after.example/\n" + recent + "\n-1\n",
            File.ReadAllText(opera));
    }

    /// <summary>Unix seconds (Opera's time), days ago.</summary>
    private static string OperaTime(int daysAgo)
    {
        return ((long)(DateTime.UtcNow.AddDays(-daysAgo) - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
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
        Clean("FIREFOX_COOKIES", "FIREFOX_COOKIES_EXCLUDE_DOMAINS=*.kept.example", "OPERA_COOKIES", "OPERA_COOKIES_EXCLUDE_DOMAINS=*.kept.example",
            "SAFARI_COOKIES", "SAFARI_COOKIES_EXCLUDE_DOMAINS=*.kept.example");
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
            "{\"type\": \"url\", \"name\": \"g\", \"url\": \"http://gone.example/\", \"id\": 5}," +
            "{\"type\": \"url\", \"name\": \"k\", \"url\": \"http://www.kept.example/\"}," +
            "{\"type\": \"folder\", \"name\": \"emptied\", \"children\": [{\"type\": \"url\", \"name\": \"g2\", \"url\": \"http://gone.example/2\"}]}," +
            "{\"type\": \"folder\", \"name\": \"full\", \"children\": [{\"type\": \"url\", \"name\": \"k2\", \"url\": \"http://kept.example/2\", \"date_added\": 13312345678901234}]}]}}}");
        Clean("CHROME_BOOKMARKS", "CHROME_BOOKMARKS_EMPTY_FOLDERS", "CHROME_BOOKMARKS_EXCLUDE_DOMAINS=*.kept.example");
        string text = File.ReadAllText(bookmarks);
        Assert.Contains("www.kept.example", text);
        // Numbers closing a node, one of them beyond Int32, leave the nodes after them whole.
        Assert.Contains("13312345678901234", text);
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
        // Chromium's cache folder lacks its index file, so it is not taken for a cache.
        Clean("FIREFOX_FORM_DATA", "FIREFOX_CACHE", "FIREFOX_HISTORY", "FIREFOX_HISTORY_PERIOD_ALL", "CHROME_CACHE");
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
        string log;
        using (new FileStream(history, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        {
            log = Clean("FIREFOX_COOKIES", "FIREFOX_COOKIES_EXCLUDE_DOMAINS=kept.example", "FIREFOX_FORM_DATA", "CHROME_HISTORY", "CHROME_HISTORY_EXCLUDE_DOMAINS=*.kept.example");
        }
        Assert.Contains("File_Not_Found: " + Path.Combine(profile, "cookies.sqlite").Replace('/', '\\'), log.Replace('/', '\\'));
        Assert.Contains("File_Opened: " + history.Replace('/', '\\'), log.Replace('/', '\\'));
        Assert.False(File.Exists(Path.Combine(profile, "formhistory.sqlite")));
        Assert.Equal(3, Sql(history, "SELECT id FROM urls").Count);
    }
}
