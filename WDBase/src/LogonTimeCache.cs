/*
 * Finds when a user last logged on: from local machine accounts, or for domain users from WMI with
 * an in-memory cache. It can also seed that cache with estimated times. All cache access goes
 * through cacheLock, and times are stored as UTC file times in a list whose keys ignore case.
 * GetLastLogonTime picks the local or domain path by comparing the domain with the machine name,
 * returning a WelbeTix status with the time in an out parameter. GetBootTime separately reports
 * the last boot time in UTC.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.DirectoryServices;
using System.Security.Principal;

public class LogonTimeCache
{
    /// <summary>
    /// Lock for last logon cache 
    /// </summary>
    private static WDLockObject cacheLock;
    /// <summary>
    /// Keys are compared case-insensitively under the current culture. Values are file times
    /// produced with ToFileTime from UTC DateTimes and read back with FromFileTimeUtc.
    /// </summary>
    private static SortedList<string, long> logonTimes;

    static LogonTimeCache()
    {
        cacheLock = new WDLockObject();
        logonTimes = new SortedList<string,long>(StringComparer.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// Assigns an estimated last logon time for a user: the current time for a current logon,
    /// otherwise half an hour ago when nothing is cached or the cached time is older than a week
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="isCurrentLogon"></param>
    public static void RecordLogonTime(string userName, bool isCurrentLogon)
    {
        bool flag = false;
        // A current logon always overwrites the cache. Otherwise the entry is only replaced when
        // the user is missing or the cached time is stale.
        if (isCurrentLogon)
        {
            flag = true;
        }
        else
        {
            long num;
            // Check if time in cache is older than a week
            using (LockScope lockScope = LockScope.Acquire(cacheLock))
            {
                if (logonTimes.ContainsKey(userName))
                {
                    num = logonTimes[userName];
                    DateTime dt = DateTime.FromFileTimeUtc(num);
                    DateTime utcNow = DateTime.UtcNow;
                    DateTime dtMin = utcNow.Subtract(new TimeSpan(7 * 24, 0, 0));
                    // Example: an entry from 10 days ago is earlier than now minus 168 hours and
                    // gets replaced; one from 3 days ago is kept.
                    if (DateTime.Compare(dt, dtMin) < 0)
                    {
                        FileLogger.LogFormatted(WDLogLevel.Diagnostic, "Cached logon time for user is older than 7 days. Substituting a more recent estimate", new object[0]);
                        flag = true;
                    }
                }
                else
                {
                    flag = true;
                }
            }
        }
        if (flag)
        {
            // Last resort: pretend a recent logon time so the user is treated as active
            FileLogger.LogFormatted(WDLogLevel.Diagnostic, "Pre-Setting Cached Last Logon Time for: " + userName, new object[0]);
            using (LockScope lockScope = LockScope.Acquire(cacheLock))
            {
                if (isCurrentLogon)
                {
                    logonTimes[userName] = DateTime.UtcNow.ToFileTime();
                }
                else
                {
                    logonTimes[userName] = (DateTime.UtcNow.Subtract(new TimeSpan(0, 30, 0))).ToFileTime();
                }
            }
        }
    }

    // Get the utc date/time of the last boot time
    // Must be returned as a UTC time because last logon time is represented in UTC time
    public static DateTime GetBootTime()
    {
        DateTime lastBootTime = DateTime.MinValue;
        // Primary='true' limits the query to the running operating system.
        SelectQuery query = new SelectQuery("SELECT LastBootUpTime FROM Win32_OperatingSystem WHERE Primary='true'");
        ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);

        foreach (ManagementObject mo in searcher.Get())
        {
            // ManagementDateTimeConverter returns local time, hence the UTC conversion. If several
            // rows came back, the last one would win.
            lastBootTime = ManagementDateTimeConverter.ToDateTime(mo.Properties["LastBootUpTime"].Value.ToString());
            lastBootTime = lastBootTime.ToUniversalTime();
        }
        
        // MinValue means no row was returned, which is treated as a hard failure rather than a
        // status code.
        if (lastBootTime.CompareTo(DateTime.MinValue) == 0)
        {
            throw new WDException("Failed to get bootTime from system");
        }

        return lastBootTime;
    }

    public static WelbeTix GetLastLogonTime(string userName, string domain, out DateTime lastLogon, WDLogLevel failureLevel)
    {
        WelbeTix welbetix = WelbeTix.OK;
        lastLogon = DateTime.MinValue;

        // Compare the DomainUser's (Path) logon server to the current logon server.
        // If they match, proceed with the LANLogon approach (pull from local AD). Otherwise, pull from the domain
        if (domain != Environment.MachineName)
        {
            // Any domain string not equal, case-sensitively, to Environment.MachineName is treated
            // as a domain, so a local name in different case goes this way.
            welbetix = LogonTimeCache.GetDomainLastLogonTime(userName, domain, out lastLogon, failureLevel);
        }
        else
        {
            welbetix = LogonTimeCache.GetLocalLastLogonTime(userName, out lastLogon);
        }
        return welbetix;
    }


    private static WelbeTix GetLocalLastLogonTime(string userName, out DateTime lastLogon)
    {
        WelbeTix welbetix = WelbeTix.OK;
        lastLogon = DateTime.MinValue;
        try
        {
            // Enumerates every child of the local WinNT provider and keeps the lastlogin of a User
            // entry whose name matches exactly. This path neither reads nor fills the cache.
            DirectoryEntry directoryEntry = new DirectoryEntry("WinNT://" + Environment.MachineName);
            foreach (object obj in directoryEntry.Children)
            {
                DirectoryEntry directoryEntry2 = (DirectoryEntry)obj;
                if (directoryEntry2.SchemaClassName == "User" && directoryEntry2.Name == userName && directoryEntry2.Properties["lastlogin"].Value != null)
                {
                    lastLogon = (DateTime)directoryEntry2.Properties["lastlogin"].Value;
                }
            }
            // A user who was never found, or whose lastlogin is unset, leaves MinValue and is
            // reported as Fail.
            if (lastLogon.CompareTo(DateTime.MinValue) == 0)
            {
                FileLogger.LogFormatted(WDLogLevel.Error, "Some user cleaning will be skipped because failed to obtain last logon time of user from local system: " + userName, new object[0]);
                welbetix = WelbeTix.Fail;
            }
        }
        catch (Exception exception)
        {
            welbetix = WelbeTix.Fail;
            FileLogger.LogException(exception);
        }
        return welbetix;
    }

    private static WelbeTix GetDomainLastLogonTime(string userName, string domain, out DateTime lastLogon, WDLogLevel failureLevel)
    {
        WelbeTix welbetix = WelbeTix.OK;
        lastLogon = DateTime.MinValue;
        try
        {
            string domainUser = domain + "\\" + userName;

            // The lock is held across the WMI query below, so concurrent lookups wait for it, up
            // to the 300-second default in LockScope.
            using (LockScope lockScope = LockScope.Acquire(cacheLock))
            {
                if (logonTimes.ContainsKey(domainUser))
                {
                    FileLogger.LogFormatted(WDLogLevel.Diagnostic, "Checking Cached Last Logon Time for: " + domainUser, new object[0]);
                    // A cached time is returned as is, without checking its age.
                    lastLogon = DateTime.FromFileTimeUtc(logonTimes[domainUser]);
                }
                else
                {
                    FileLogger.LogFormatted(WDLogLevel.Diagnostic, "Attempting DC Last Logon Time for: " + domainUser, new object[0]);

                    try
                    {
                        // WQL string literals treat backslash as an escape, so CORP\o'neil becomes
                        // Name='CORP\\o\'neil' in the query.
                        string query = string.Format("SELECT * FROM Win32_NetworkLoginProfile WHERE Name='{0}'", domainUser.Replace(@"\", @"\\").Replace("'", @"\'"));

                        ManagementObjectSearcher mgtSearch = new ManagementObjectSearcher(query);

                        foreach (ManagementObject mgtObj in mgtSearch.Get())
                        {
                            string dtLastLogon = mgtObj["LastLogon"].ToString();
                            lastLogon = ManagementDateTimeConverter.ToDateTime(dtLastLogon);
                            lastLogon = lastLogon.ToUniversalTime();
                        }
                    }
                    catch (Exception ex)
                    {
                        FileLogger.LogFormatted(WDLogLevel.Diagnostic, "Domain Controller/LDAP (Is the LAN disconnected?): Failed to establish last logon time of Domain User: " + userName + " - " + ex.Message, new object[0]);
                        welbetix = WelbeTix.Fail_DomainController;
                    }

                    // A query error and an empty result both end here as Fail_DomainController
                    // with nothing cached, so the next call queries again. failureLevel only sets
                    // how loudly this is logged.
                    if ((lastLogon.CompareTo(DateTime.MinValue) == 0) || (welbetix != WelbeTix.OK))
                    {
                        FileLogger.LogFormatted(failureLevel, "Domain Controller/LDAP (Is the LAN disconnected?): Temporary files will be skipped for this user: " + domain + "\\" + userName, new object[0]);
                        welbetix = WelbeTix.Fail_DomainController;
                    }
                    else
                    {
                        logonTimes[domainUser] = lastLogon.ToFileTime();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Reached for errors outside the query, such as the lock timing out, and reported as
            // the plain Fail status.
            welbetix = WelbeTix.Fail;
            FileLogger.LogException(ex);
        }
        return welbetix;
    }
}
