/*
 * Resolves Windows accounts between names and SIDs and finds the group SIDs a user belongs to,
 * choosing between the local machine and the domain. A SID that begins with the machine SID is
 * treated as local, and its groups are read through the WinNT provider. Any other SID goes to
 * Active Directory, where the tokenGroups attribute of the matching object is read. Name and SID
 * translations try EventLogger first and fall back to WMI Win32_UserAccount queries. Two static
 * caches, guarded by one lock, hold group lists and name-to-SID pairs; lookups release the lock
 * before any directory or WMI call and store results only on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Security.Principal;
using System.Management;
using System.Text;

    public class AccountResolver
    {
        
        /// <summary>
        /// Single lock for both caches below; every read or write of either cache happens inside
        /// LockScope.Acquire on this object.
        /// </summary>
        static private WDLockObject syncRoot = new WDLockObject();
        /// <summary>
        /// Maps a user SID to its group SIDs. It is filled by RegisterCurrentUser, StoreUserGroups
        /// and successful domain lookups, and it is read only on the domain path, so GetUserGroups
        /// does not consult entries for local users.
        /// </summary>
        static private SortedList<SecurityIdentifier, List<SecurityIdentifier>> userGroupsCache = new SortedList<SecurityIdentifier, List<SecurityIdentifier>>();
        /// <summary>
        /// Maps an account name to its SID. StoreAccountSid removes other names for the same SID
        /// before storing, so a SID can be turned back into a name by searching the values.
        /// </summary>
        static private SortedList<string, SecurityIdentifier> accountSidCache = new SortedList<string, SecurityIdentifier>();

        /// <summary>
        /// Seeds both caches with the identity of the running process, so later lookups of that
        /// user's name, SID or (on the domain path) groups are answered without a directory or WMI
        /// query.
        /// </summary>
        static public void RegisterCurrentUser()
        {
            //Add cached version of current user
            WindowsIdentity wi = WindowsIdentity.GetCurrent();
            SecurityIdentifier user = AccountLookup.GetUserSid(wi);

            // Stored under the name the token reports; any earlier name cached for the same SID is
            // dropped.
            AccountResolver.StoreAccountSid(wi.Name, user);

            List<SecurityIdentifier> groups = new List<SecurityIdentifier>();
            // Mono cannot list the token's groups (Groups throws there): the user is cached with none.
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            foreach (IdentityReference identityRef in wi.Groups)
            {
                SecurityIdentifier sidRef = (SecurityIdentifier)identityRef.Translate(typeof(SecurityIdentifier));
                groups.Add(sidRef);
            }

            // Overwrites any group list already cached for this SID.
            AccountResolver.StoreUserGroups(user, groups);

        }
        /// <summary>
        /// Replaces the cached group list for userSid. The list object itself is kept, not a copy,
        /// so later changes the caller makes through the same reference are seen by cache readers.
        /// </summary>
        static public void StoreUserGroups(SecurityIdentifier userSid, List<SecurityIdentifier> groups)
        {
            using (LockScope.Acquire(AccountResolver.syncRoot))
            {
                userGroupsCache[userSid] = groups;
            }
        }
        static public void StoreAccountSid(string accountName, SecurityIdentifier sid)
        {

            using (LockScope autoLock = LockScope.Acquire(AccountResolver.syncRoot))
            {
                // A loop rather than one removal, because entries written directly by
                // TranslateDomainAccountNameToSid can leave more than one name mapped to the same
                // SID.
                while (AccountResolver.accountSidCache.ContainsValue(sid))
                {
                    int indexOfExistingValue = AccountResolver.accountSidCache.IndexOfValue(sid);
                    AccountResolver.accountSidCache.RemoveAt(indexOfExistingValue);
                }
                AccountResolver.accountSidCache[accountName] = sid;
            }
        }
        
        /// <summary>
        /// Returns the group SIDs of a user, using the local path when the SID begins with the
        /// machine SID and the cached domain path otherwise. The local path turns the SID into an
        /// account name and asks the WinNT provider; a translation failure returns that status with
        /// groups left null. Any exception, including the WDException thrown by GetLocalUserGroups,
        /// is logged as a warning and becomes Fail.
        /// </summary>
        static public WelbeTix GetUserGroups(SecurityIdentifier userSid, out List<SecurityIdentifier> groups, WDLogLevel logLevel)
        {
            WelbeTix result = WelbeTix.OK;
            groups = null;
            try
            {
                if (AccountResolver.CheckLocalSid(userSid) == WelbeTix.OK)
                {
                    string accountName = null;
                    result = EventLogger.TranslateSidToAccountName(userSid, out accountName);
                    if (result == WelbeTix.OK)
                    {
                        // accountName is passed by reference and rewritten in place before the
                        // WinNT lookup below uses it.
                        EventLogger.StripDomainFromAccountName(ref accountName);
                        result = AccountResolver.GetLocalUserGroups(accountName, out groups);
                    }
                }
                else
                {
                    result = AccountResolver.GetDomainUserGroupsCached(userSid, out groups, logLevel);
                }
            }
            catch (System.Exception ex)
            {
                FileLogger.LogException((System.Exception)ex);
                FileLogger.LogFormatted(WDLogLevel.Warning, "User cleaning will be skipped for this user. Failed to resolve user SecurityIdentifier: {0}\n\r{1}", new object[2]
				{
					userSid.ToString(),
					ex.Message
				});
                result = WelbeTix.Fail;
            }
            return result;
        }
        
        /// <summary>
        /// Reads a local account's groups through the WinNT provider. It finds the user under the
        /// machine's computer object, calls its ADSI "groups" method and converts each group's
        /// objectSid bytes to a SecurityIdentifier. It returns OK only when every step succeeds;
        /// any failure is rethrown as a WDException naming the account, which GetUserGroups
        /// catches.
        /// </summary>
        static private WelbeTix GetLocalUserGroups(string accountName, out List<SecurityIdentifier> groups)
        {
            WelbeTix welbeTix = WelbeTix.OK;
            groups = null;
            try
            {
                groups = new List<SecurityIdentifier>();
                string text = $"WinNT://{Environment.MachineName},computer";
                DirectoryEntry directoryEntry = new DirectoryEntry(text);
                DirectoryEntry directoryEntry2 = directoryEntry.Children.Find(accountName);
                // Invoke runs the ADSI method on the user object; the COM collection it returns is
                // enumerated as a plain IEnumerable.
                object obj = directoryEntry2.Invoke("groups", null);
                foreach (object item in (IEnumerable)obj)
                {
                    DirectoryEntry directoryEntry3 = new DirectoryEntry(item);
                    PropertyCollection properties = directoryEntry3.Properties;
                    object value = properties["objectSid"].Value;
                    // objectSid holds the binary SID; offset 0 reads it from the start of the byte
                    // array.
                    SecurityIdentifier item2 = new SecurityIdentifier((byte[])value, 0);
                    groups.Add(item2);
                }
                return welbeTix;
            }
            catch (System.Exception ex)
            {
                 throw new WDException("User cleaning will be skipped for this user. Possible failure of Local Windows Active Directory Services. Failed to obtain group security information for local user: " + accountName + " - " + ex.Message);
            }
        }
        
        /// <summary>
        /// Answers from userGroupsCache when possible; otherwise it queries the domain and caches
        /// only an OK result, so failed lookups are retried on the next call. The lock is held only
        /// around cache access and is released during the network query, so two threads that both
        /// miss will both query, and the later one overwrites the cached list. Any non-OK outcome,
        /// including an exception mapped to Fail_DomainController, is logged at the caller's
        /// logLevel in the finally block.
        /// </summary>
        static private WelbeTix GetDomainUserGroupsCached(SecurityIdentifier userSid, out List<SecurityIdentifier> groups, WDLogLevel logLevel)
        {
            WelbeTix welbeTix = WelbeTix.OK;
            groups = null;
            // Holds the exception message so the finally block can append it to its log line; it
            // stays empty for plain failure statuses.
            string text = string.Empty;
            try
            {
                groups = new List<SecurityIdentifier>();
                bool flag = false;
                using (LockScope.Acquire(AccountResolver.syncRoot))
                {
                    if (AccountResolver.userGroupsCache.ContainsKey(userSid))
                    {
                        // The cached list object is handed out directly, so a caller that changes
                        // it changes the cache entry.
                        groups = AccountResolver.userGroupsCache[userSid];
                        flag = true;
                    }
                }
                if (!flag)
                {
                    welbeTix = AccountResolver.GetDomainUserGroups(userSid, out groups, logLevel);
                    if (WelbeTix.OK == welbeTix)
                    {
                        using (LockScope.Acquire(AccountResolver.syncRoot))
                        {
                            AccountResolver.userGroupsCache[userSid] = groups;
                        }
                    }
                }
                return welbeTix;
            }
            catch (System.Exception ex)
            {
                welbeTix = WelbeTix.Fail_DomainController;
                text = " - " + ex.Message;
                return welbeTix;
            }
            finally
            {
                if (welbeTix != WelbeTix.OK)
                {
                    FileLogger.LogFormatted(logLevel, "Domain Controller/LDAP (Is the LAN disconnected?): Failed to obtain information for Domain User: " + userSid.ToString() + text, new object[0]);
                }
            }
        }

        /// <summary>
        /// Builds an LDAP filter that matches the directory object by its binary objectSid and
        /// hands it to GetTokenGroups. The SID is written with GetBinaryForm into a buffer of
        /// exactly BinaryLength bytes before EventLogger formats it for the filter. Exceptions are
        /// logged and become Fail.
        /// </summary>
        static private WelbeTix GetDomainUserGroups(SecurityIdentifier userSid, out List<SecurityIdentifier> groups, WDLogLevel logLevel)
        {
            WelbeTix welbeTix = WelbeTix.Fail;
            groups = null;
            try
            {
                groups = new List<SecurityIdentifier>();
                byte[] array = new byte[userSid.BinaryLength];
                userSid.GetBinaryForm(array, 0);
                string str = null;
                EventLogger.FormatSidBytesForLdapFilter(array, out str);
                string filter = $"(objectSid={str})";
                welbeTix = AccountResolver.GetTokenGroups(filter, out groups, logLevel);
                return welbeTix;
            }
            catch (System.Exception ex)
            {
                welbeTix = WelbeTix.Fail;
                FileLogger.LogException((System.Exception)ex);
                return welbeTix;
            }
        }
        
        /// <summary>
        /// Opens the domain's default naming context as the search root. AuthenticationTypes.Secure
        /// with a null user and password binds with the credentials of the running process. A path
        /// failure returns its status with rootEntry null; an exception here is logged as an error
        /// and returns Fail_DomainController.
        /// </summary>
        static private WelbeTix GetRootDirectoryEntry(out DirectoryEntry rootEntry, WDLogLevel logLevel)
        {
            WelbeTix welbeTix = WelbeTix.OK;
            rootEntry = null;
            try
            {
                string path = null;
                welbeTix = AccountResolver.GetActiveDirectoryPath(out path, logLevel);
                if (welbeTix == WelbeTix.OK)
                {
                    rootEntry = new DirectoryEntry(path, null, null, AuthenticationTypes.Secure);
                }
                return welbeTix;
            }
            catch (System.Exception ex)
            {
                FileLogger.LogFormatted(WDLogLevel.Error, "Domain Controller: Check LAN Network: Failed to contact Domain Controller for root directoryEntry: " + ex.Message, new object[0]);
                return WelbeTix.Fail_DomainController;
            }
        }
        
        static private WelbeTix GetActiveDirectoryPath(out string path, WDLogLevel logLevel)
        {
            WelbeTix welbeTix = WelbeTix.OK;
            path = null;
            try
            {
                DirectoryEntry directoryEntry = new DirectoryEntry();
                directoryEntry.Path = "LDAP://RootDSE";
                PropertyValueCollection propertyValueCollection = directoryEntry.Properties["defaultNamingContext"];
                // Only the first value is used; defaultNamingContext holds a single value.
                string arg = propertyValueCollection[0].ToString();
                path = "LDAP://" + arg;
                return welbeTix;
            }
            catch (System.Exception ex)
            {
                FileLogger.LogFormatted(logLevel, "Domain Controller/LDAP: Check Lan Network: Failed to contact Domain Controller for path to Active Directory: " + ex.Message, new object[0]);
                welbeTix = WelbeTix.Fail_DomainController;
                return welbeTix;
            }
        }
        
        /// <summary>
        /// Finds the directory object that matches filter under the domain root and reads its
        /// tokenGroups attribute, converting each binary SID to a SecurityIdentifier. A root or
        /// search failure is returned unchanged, with groups left empty. The root entry is closed
        /// in finally on every path, and the entry for the found object is disposed by its using
        /// block.
        /// </summary>
        static private WelbeTix GetTokenGroups(string filter, out List<SecurityIdentifier> groups, WDLogLevel logLevel)
        {
            WelbeTix welbeTix = WelbeTix.Fail;
            groups = null;
            DirectoryEntry directoryEntry = null;
            try
            {
                groups = new List<SecurityIdentifier>();
                welbeTix = AccountResolver.GetRootDirectoryEntry(out directoryEntry, logLevel);
                if (welbeTix == WelbeTix.OK)
                {
                    SearchResult searchResult;
                    welbeTix = AccountResolver.FindFirst(filter, directoryEntry, out searchResult);
                    if (welbeTix == WelbeTix.OK)
                    {
                        StringBuilder stringBuilder = new StringBuilder();
                        using (DirectoryEntry directoryEntry2 = searchResult.GetDirectoryEntry())
                        {
                            // tokenGroups is a constructed attribute that Active Directory
                            // computes on request, so it must be loaded explicitly with
                            // RefreshCache before Properties can return it; it lists the user's
                            // group SIDs, including nested memberships.
                            directoryEntry2.RefreshCache(new string[]
							{
								"tokenGroups"
							});
                            // Each value is a byte array holding one binary SID.
                            foreach (byte[] array in (IEnumerable)directoryEntry2.Properties["tokenGroups"])
                            {
                                SecurityIdentifier item = new SecurityIdentifier(array, 0);

                                groups.Add(item);
                            }
                        }
                        stringBuilder.Append(")");
                    }
                }
            }
            catch (System.Exception ex)
            {
                welbeTix = WelbeTix.Fail;
                FileLogger.LogException((System.Exception)ex);
            }
            finally
            {
                if (directoryEntry != null)
                {
                    directoryEntry.Close();
                }
            }
            return welbeTix;
        }
        
        /// <summary>
        /// Runs the search and keeps only the first result. No match logs an error and returns
        /// Fail_DomainController_ResultEmpty; a search exception is logged and returns
        /// Fail_DomainController. searchResult is null on every non-OK path.
        /// </summary>
        static private WelbeTix FindFirst(string filter, DirectoryEntry searchRoot, out SearchResult searchResult)
        {
            WelbeTix welbeTix = WelbeTix.OK;
            searchResult = null;
            try
            {
                DirectorySearcher directorySearcher = new DirectorySearcher(searchRoot, filter);
                // The collection is disposed on leaving the block; only its first SearchResult is
                // kept for the caller.
                using (SearchResultCollection searchResultCollection = directorySearcher.FindAll())
                {
                    if (searchResultCollection.Count > 0)
                    {
                        searchResult = searchResultCollection[0];
                    }
                }
                if (searchResult == null)
                {
                    FileLogger.LogFormatted(WDLogLevel.Error, "Domain Controller: Result Not Found: " + filter, new object[0]);
                    welbeTix = WelbeTix.Fail_DomainController_ResultEmpty;
                }
                return welbeTix;
            }
            catch (System.Exception ex)
            {
                FileLogger.LogFormatted(WDLogLevel.Error, "Domain Controller: " + ex.Message, new object[0]);
                welbeTix = WelbeTix.Fail_DomainController;
                return welbeTix;
            }
        }
        
        /// <summary>
        /// Name-to-SID entry point: names that EventLogger reports as domain accounts go through
        /// the cached WMI path, and all others go through EventLogger's own translation. Exceptions
        /// are wrapped in a WDException naming the account, logged, and return Fail with sid null.
        /// </summary>
        static public WelbeTix TranslateAccountNameToSid(string accountName, out SecurityIdentifier sid, WDLogLevel logLevel)
        {
            WelbeTix welbeTix = WelbeTix.OK;
            sid = null;
            try
            {
                // IsDomainAccount returns a status rather than a bool; OK selects the domain
                // branch.
                if (EventLogger.IsDomainAccount(accountName) != WelbeTix.OK)
                {
                    welbeTix = EventLogger.TranslateAccountNameToSid(accountName, out sid);
                }
                else
                {
                    welbeTix = AccountResolver.TranslateDomainAccountNameToSid(accountName, out sid, logLevel);
                }
            }
            catch (System.Exception ex)
            {
                welbeTix = WelbeTix.Fail;
                FileLogger.LogException((System.Exception)new WDException("Failed to translate local or domain accountName to SID: " + accountName, ex));
            }
            return welbeTix;
        }
        
        /// <summary>
        /// Resolves a domain account name to its SID, trying accountSidCache first and then a WMI
        /// Win32_UserAccount query on the domain and user parts. Query rows are gathered in a local
        /// list and copied into the cache under the lock afterwards, so the lock is never held
        /// during the WMI call. If no row matches, sid stays null, nothing is cached, and
        /// Fail_DomainController_UserNotFound is returned.
        /// </summary>
        static private WelbeTix TranslateDomainAccountNameToSid(string accountName, out SecurityIdentifier sid, WDLogLevel logLevel)
        {
            WelbeTix welbeTix = WelbeTix.OK;
            sid = null;
            DirectoryEntry directoryEntry = null;
            try
            {
                bool flag = false;
                using (LockScope.Acquire(AccountResolver.syncRoot))
                {
                    if (AccountResolver.accountSidCache.ContainsKey(accountName))
                    {
                        sid = AccountResolver.accountSidCache[accountName];
                        flag = true;
                    }
                }
                if (!flag)
                {
                    string domain = null;
                    string text2 = null;
                    // The two out parameters give the domain and name parts used in the two WHERE
                    // clauses.
                    EventLogger.SplitAccountName(accountName, out domain, out text2);
                    // Both parts go through EscapeWql so that a quote or backslash in a name
                    // cannot end the WQL string literal early. Example: the name O'Neil is sent as
                    // Name='O\'Neil'.
                    string queryString = $"SELECT * FROM Win32_UserAccount WHERE Domain='{AccountResolver.EscapeWql(domain)}' AND Name='{AccountResolver.EscapeWql(text2)}'";
                    ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(queryString);
                    SortedList<string, SecurityIdentifier> sortedList = new SortedList<string, SecurityIdentifier>();
                    // If several rows match, each one overwrites sid and the staged entry, so the
                    // last row wins.
                    foreach (ManagementObject item in managementObjectSearcher.Get())
                    {
                        string value = item["SID"].ToString();
                        sid = new SecurityIdentifier(value);
                        sortedList[accountName] = sid;
                    }
                    using (LockScope.Acquire(AccountResolver.syncRoot))
                    {
                        // Written directly rather than through StoreAccountSid, so another name
                        // already mapped to the same SID is not removed.
                        foreach (KeyValuePair<string, SecurityIdentifier> item2 in sortedList)
                        {
                            AccountResolver.accountSidCache[item2.Key] = item2.Value;
                        }
                    }
                    if (sid == null)
                    {
                        welbeTix = WelbeTix.Fail_DomainController_UserNotFound;
                    }
                }
                return welbeTix;
            }
            catch (System.Exception ex)
            {
                welbeTix = WelbeTix.Fail;
                FileLogger.LogException((System.Exception)new WDException("Domain Controller/LDAP (Is the LAN disconnected?): Failed to translate accountName: " + accountName, ex));
                return welbeTix;
            }
            finally
            {
                if (directoryEntry != null)
                {
                    directoryEntry.Close();
                }
            }
        }
        
        /// <summary>
        /// SID-to-name entry point: tries EventLogger's direct translation first. Only if that does
        /// not return OK and the machine reports a domain name does it fall back to the cached WMI
        /// lookup. An exception from the direct call is logged at Diagnostic level and treated as a
        /// failure; without a domain the result stays Fail.
        /// </summary>
        static public WelbeTix TranslateSidToAccountName(SecurityIdentifier sid, out string accountName, WDLogLevel logLevel)
        {
            WelbeTix welbeTix = WelbeTix.Fail;
            accountName = null;
            try
            {
                 try
                {
                    // LookupAccountSid gives the DOMAIN\name that NTAccount translation gives,
                    // which Mono does not implement.
                    welbeTix = EventLogger.TranslateSidToAccountName(sid, out accountName);
                }
                catch (System.Exception translateEx)
                {
                    FileLogger.LogFormatted(WDLogLevel.Diagnostic, "Failed direct SID translation for: " + sid.ToString() + " - " + translateEx.ToString(), new object[0]);
                }
                if (welbeTix != WelbeTix.OK)
                {
                    string str = null;
                    // str is used only to test domain membership; its value is ignored.
                    if (NetworkChecker.GetDomainName(out str) == WelbeTix.OK)
                    {
                        welbeTix = AccountResolver.TranslateSidToDomainAccountName(sid, out accountName, logLevel);
                    }
                }
                
            }
            catch (System.Exception ex)
            {
                welbeTix = WelbeTix.Fail;
                FileLogger.LogException((System.Exception)new WDException("Failed to translate SID: " + sid.ToString(), ex));
            }
            return welbeTix;
            
        }
        
        /// <summary>
        /// Reverse lookup for a domain SID: it scans the accountSidCache values, then queries WMI
        /// Win32_UserAccount by the SID string. The returned name is built from
        /// EventLogger.GetDomainOrMachineName plus the row's Name, not from the row's own domain. A
        /// WMI hit is stored with StoreAccountSid, which drops any other name cached for that SID;
        /// no row gives Fail_DomainController_UserNotFound.
        /// </summary>
        static private WelbeTix TranslateSidToDomainAccountName(SecurityIdentifier sid, out string accountName, WDLogLevel logLevel)
        {
            WelbeTix welbeTix = WelbeTix.OK;
            accountName = null;
            DirectoryEntry directoryEntry = null;
            try
            {
                bool flag = false;
                using (LockScope.Acquire(AccountResolver.syncRoot))
                {
                    if (AccountResolver.accountSidCache.ContainsValue(sid))
                    {
                        // IndexOfValue is a linear scan that returns the first match in key order,
                        // so when several names map to one SID, the alphabetically first one is
                        // returned.
                        int index = AccountResolver.accountSidCache.IndexOfValue(sid);
                        accountName = AccountResolver.accountSidCache.Keys[index];
                        flag = true;
                    }
                }
                if (!flag)
                {
                    // The SID string form, e.g. S-1-5-21-...-1001, contains no quotes or
                    // backslashes, so it is inserted without escaping.
                    string queryString = $"SELECT * FROM Win32_UserAccount WHERE SID='{sid.ToString()}'";
                    ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(queryString);
                    foreach (ManagementObject item in managementObjectSearcher.Get())
                    {
                        string text2 = item["Name"].ToString();
                        // With several rows, the last one wins.
                        accountName = EventLogger.GetDomainOrMachineName() + "\\" + text2;
                    }
                    if (accountName == null)
                    {
                        welbeTix = WelbeTix.Fail_DomainController_UserNotFound;
                    }
                    if (welbeTix == WelbeTix.OK)
                    {
                        AccountResolver.StoreAccountSid(accountName, sid);
                    }
                }
                return welbeTix;
            }
            catch (System.Exception ex)
            {
                welbeTix = WelbeTix.Fail;
                FileLogger.LogException((System.Exception)new WDException("Failed to translate SID to accountName From DC: " + sid.ToString(), ex));
                return welbeTix;
            }
            finally
            {
                if (directoryEntry != null)
                {
                    directoryEntry.Close();
                }
            }
        }
        
        /// <summary>
        /// Returns OK when the SID's string form starts with the machine SID's string form, which
        /// marks an account of this computer. Example: machine SID S-1-5-21-1-2-3 and user
        /// S-1-5-21-1-2-3-1001 give OK, while a user under a different domain SID gives Fail. A
        /// failure to read the machine SID is logged and also yields Fail, which sends the caller
        /// down the domain path.
        /// </summary>
        static private WelbeTix CheckLocalSid(SecurityIdentifier sid)
        {
            WelbeTix welbeTix = WelbeTix.OK;
            try
            {
                AccountLookup.GetMachineSid(out SecurityIdentifier securityIdentifier);
                if (!sid.ToString().StartsWith(securityIdentifier.ToString()))
                {
                    welbeTix = WelbeTix.Fail;
                }
                return welbeTix;
            }
            catch (System.Exception ex)
            {
                welbeTix = WelbeTix.Fail;
                FileLogger.LogException((System.Exception)ex);
                return welbeTix;
            }
        }
        
        static public WelbeTix ListLocalUserAccounts(out List<string> accounts)
        {
            WelbeTix welbeTix = WelbeTix.OK;
            accounts = null;
            try
            {
                accounts = new List<string>();
                DirectoryEntry directoryEntry = new DirectoryEntry();
                directoryEntry.Path = $"WinNT://{Environment.MachineName},computer";
                // SchemaFilter limits enumeration to User objects, so groups and other children of
                // the computer object are skipped.
                directoryEntry.Children.SchemaFilter.Add("User");
                foreach (DirectoryEntry directoryEntry2 in directoryEntry.Children)
                {
                    accounts.Add(Environment.MachineName + "\\" + directoryEntry2.Name);
                }
                return welbeTix;
            }
            catch (System.Exception ex)
            {
                welbeTix = WelbeTix.Fail;
                FileLogger.LogException((System.Exception)ex);
                return welbeTix;
            }
        }
        
        /// <summary>
        /// Lists the WMI Win32_UserAccount entries whose Domain equals
        /// EventLogger.GetDomainOrMachineName, each as DOMAIN\name. A failure logs an error and
        /// returns Fail_DomainController; accounts keeps whatever was added before the failure.
        /// </summary>
        static public WelbeTix ListDomainUserAccounts(out List<string> accounts)
        {
            WelbeTix welbeTix = WelbeTix.OK;
            accounts = null;
            try
            {
                accounts = new List<string>();
                string text = EventLogger.GetDomainOrMachineName();
                string queryString = $"SELECT * FROM Win32_UserAccount WHERE Domain='{AccountResolver.EscapeWql(text)}'";
                ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(queryString);
                foreach (ManagementObject item in managementObjectSearcher.Get())
                {
                    accounts.Add(text + "\\" + item["Name"]);
                }
            }
            catch (System.Exception ex)
            {
                welbeTix = WelbeTix.Fail_DomainController;
                FileLogger.LogFormatted(WDLogLevel.Error, "Domain Controller/LDAP (Is the LAN disconnected?): Failed to obtain list of Domain users: " + ex.Message, new object[0]);
            }
            return welbeTix;
        }

        /// <summary>
        /// Escapes a value for a single-quoted WQL string literal. Backslashes are doubled before
        /// quotes get their backslash; in the other order, the backslash added for a quote would be
        /// doubled too. Example: O'Neil gives O\'Neil, and A\B gives A\\B. A null value returns
        /// null, which string interpolation inserts as an empty string.
        /// </summary>
        static private string EscapeWql(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
