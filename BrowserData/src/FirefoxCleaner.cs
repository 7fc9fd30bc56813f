/*
 * Cleans a Firefox profile by running SQL against places.sqlite and cookies.sqlite through
 * SqliteDatabase, or by deleting whole profile files such as downloads.sqlite, formhistory.sqlite
 * and signons.sqlite. The public overrides only build a WHERE fragment with '?' placeholders and a
 * matching ordered OdbcParameter list. DeletePlaces or DeleteCookies then opens the database,
 * appends that fragment to fixed DELETE statements, runs them in order and runs VACUUM. Each
 * database method opens its own connection and closes it in finally, logging a missing file as a
 * warning and other failures as errors instead of throwing. All paths are built from the folder
 * returned by FullPath().
 */
using System;
using System.IO;
using System.Text;
using System.Data.Odbc;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace BrowserData
{
    /// <summary>
    /// Contains all functions to clean mozilla firefox browser data
    /// </summary>
    public class FirefoxCleaner: CacheCleaner
    {
        /// <summary>
        /// Initial constructor
        /// </summary>
        /// <param name="p">browser main class as parent</param>
        public FirefoxCleaner(BrowserProfile p): base(p)
        {
            // Sets the FilePattern member inherited from CacheCleaner for this browser.
            FilePattern = "_CACHE_MAP_";
        }
        /// <summary>
        /// Removes bookmarks except for specified domains
        /// </summary>
        /// <param name="p_dp">DomainParameters</param>
        /// <param name="p_c">Post cleanup</param>
        public override void ApplyHostFilter(CacheContext.HostFilter[] p_dp, bool p_c)
        {
            // ODBC parameters are positional, so each one is added in the same order as the '?'
            // appended to the condition for it.
            List<OdbcParameter> prms = new List<OdbcParameter>();

            StringBuilder where = new StringBuilder();
            // Each filter adds "url NOT LIKE ?" and, with subdomains, a second clause, and filters
            // are joined by AND, so a URL is selected only if it matches none of the kept domains.
            // Example for one filter with subdomains: "url NOT LIKE ? AND url NOT LIKE ?" with
            // "%://d/%" and "%.d/%", where d is the value GetDomain returns.
            for (int ii = 0; ii <= p_dp.Length - 1; ii++)
            {
                where.Append("url NOT LIKE ?");

                OdbcParameter p = new OdbcParameter();
                p.OdbcType = OdbcType.Text;
                // The pattern needs a slash after the host, so a URL that ends right at the host
                // with no path does not match it.
                p.Value = "%://" + p_dp[ii].GetDomain() + "/%";
                prms.Add(p);

                if (p_dp[ii].IncludeSubdomains)
                {
                    where.Append(" AND url NOT LIKE ?");

                    OdbcParameter p2 = new OdbcParameter();
                    p2.OdbcType = OdbcType.Text;
                    p2.Value = "%." + p_dp[ii].GetDomain() + "/%";
                    prms.Add(p2);
                }
                where.Append(ii < p_dp.Length - 1 ? " AND " : "");
            }

            // An empty filter array gives an empty condition, and DeletePlaces then applies no URL
            // restriction, removing every bookmarked place except place: URLs. A negative result
            // (-2 when the database could not be opened) returns before bookmark backups are
            // touched.
            if (DeletePlaces(true, where.ToString(), prms.ToArray()) < 0) return;

            // Deleting the bookmarkbackups folder means no backup copy still holds the bookmarks
            // just removed.
            Context.DeleteFolder(FullPath() + "\\bookmarkbackups", true); // reset bookmark backups
            // Orphan cleanup is a second pass on its own connection, after DeletePlaces has
            // already run VACUUM.
            if (p_c) CleanOrphanBookmarks();
        }
        /// <summary>
        /// Cleans db from bookmarks without url id
        /// </summary>
        /// <returns></returns>
        int CleanOrphanBookmarks()
        {
            // The ##ID_LIST## token in the first statement is replaced before it runs; the other
            // two remove keyword and item-annotation rows whose bookmark no longer exists. The
            // first statement never deletes rows whose parent is 0 or 1.
            string[] queries = new string[]{
				"DELETE FROM moz_bookmarks WHERE type=2 AND parent NOT IN (0,1) AND id IN (##ID_LIST##)",
				"DELETE FROM moz_keywords WHERE id NOT IN (SELECT keyword_id FROM moz_bookmarks WHERE keyword_id IS NOT NULL)",
				"DELETE FROM moz_items_annos WHERE item_id NOT IN (SELECT id FROM moz_bookmarks WHERE id IS NOT NULL)"
		};
            string file = FullPath() + "\\places.sqlite";
            SqliteDatabase sql = null;
            // Stays -2 if the database cannot be opened or the first statement fails; otherwise it
            // holds the row count of the last statement that completed.
            int ret = -2;

            try
            {
                // main workflow
                sql = new SqliteDatabase(file);

                // generate list of nulls
                StringBuilder sb = new StringBuilder();
                // Selects type=2 rows that are not the parent of any type=1 row, that is, entries
                // with no direct type=1 children.
                OdbcCommand cmd = sql.CreateCommand("SELECT id FROM moz_bookmarks WHERE type=2 AND id NOT IN (SELECT parent FROM moz_bookmarks WHERE type=1)");
                OdbcDataReader dtr = cmd.ExecuteReader();
                while (dtr.Read())
                {
                    sb.Append(dtr.GetInt32(0));
                    sb.Append(',');
                }
                dtr.Close();
                // Example: ids 5 and 9 build "5,9," and the trailing comma is cut to give "5,9".
                // If no rows are found the list stays empty.
                if (sb.Length > 0) sb.Remove(sb.Length - 1, 1);
                queries[0] = queries[0].Replace("##ID_LIST##", sb.ToString());

                foreach (string q in queries)
                {
                    OdbcCommand act = sql.CreateCommand(q);
                    ret = act.ExecuteNonQuery();
                }
                // VACUUM runs only when all three deletes succeed, because an exception jumps
                // straight to the catch blocks.
                sql.Vacuum();
            }
            catch (FileNotFoundException e)
            {
                FileHelper.LogWarning(e);
            }
            catch (Exception e)
            {
                FileHelper.LogError(e);
            }
            finally
            {
                // Once opened, the connection is closed on every path, including after errors.
                if (sql != null) sql.Close();
            }
            return ret;
        }
        /// <summary>
        /// User configuration files wish list
        /// </summary>
        public override Dictionary<string, string[]> GetFilePatterns()
        {
            // Regular expressions matching exactly the names webappsstore.sqlite and cookies.txt,
            // plus any name ending in ".corrupt"; the dots are escaped so they match only a
            // literal dot.
            string[] skip = new string[] {
				@"^webappsstore\.sqlite$",
				@"^cookies\.txt$",
				@"\.corrupt$"
			};
            // The single entry keys these patterns to the profile folder.
            return new Dictionary<string, string[]>(1) { { FullPath(), skip } };
        }
        /// <summary>
        /// Returns full cache path for current user
        /// </summary>
        public override string GetFolderPath()
        {
            // detect cache path from prefs file, if defined - use it, otherwise use default path
            string cache = AlternateFullPath(),
                prefs = FullPath() + "\\prefs.js",
                pattern = @"^\s*user_pref\(""browser\.cache\.disk\.parent_directory"",\s*""([^""]+)";
            // The default is AlternateFullPath(), and a prefs.js in the profile can override it.
            // With Multiline, ^ matches at each line start, so the first line setting
            // browser.cache.disk.parent_directory supplies the text between its opening quote and
            // the next quote. Example: user_pref("browser.cache.disk.parent_directory", "E:/ffc");
            // yields "E:/ffc", and the method returns "E:/ffc\Cache".
            if (File.Exists(prefs))
                try
                {
                    string sc = FileHelper.ReadAllText(prefs);
                    Match m = Regex.Match(sc, pattern, RegexOptions.Multiline);
                    if (m.Success) cache = m.Groups[1].Value;
                }
                catch (Exception e)
                {
                    // A read or match failure is only logged, and the default path is kept.
                    FileHelper.LogWarning(e);
                }
            // "\Cache" is appended whether the path came from prefs.js or from the default.
            return cache + "\\Cache";
        }
        /// <summary>
        /// Collects all cookies from user cookies db
        /// </summary>
        public override CacheContext.CacheItem[] GetItems()
        {
            List<CacheContext.CacheItem> ret = new List<CacheContext.CacheItem>();
            SqliteDatabase sql = null;

            try
            {
                // main workflow
                sql = new SqliteDatabase(FullPath() + "\\cookies.sqlite");
                // Columns are matched by name, so their order in moz_cookies does not matter and
                // unrecognised columns are ignored.
                OdbcCommand act = sql.CreateCommand("SELECT * FROM moz_cookies");
                OdbcDataReader dtr = act.ExecuteReader();

                while (dtr.Read())
                {
                    CacheContext.CacheItem c = new CacheContext.CacheItem();
                    // Each column is read inside its own try, so a failed read leaves that
                    // property at its default and the cookie is still added.
                    for (int j = 0; j < dtr.FieldCount; j++) try
                        {
                            switch (dtr.GetName(j))
                            {
                                case "name":
                                    c.Name = dtr.GetString(j);
                                    break;
                                case "value":
                                    c.Value = dtr.GetString(j);
                                    break;
                                case "host":
                                    c.Host = new CacheContext.HostFilter(dtr.GetString(j));
                                    break;
                                case "path":
                                    c.Path = dtr.GetString(j);
                                    break;
                                case "expiry":
                                    // expiry is read as an Int32 count of seconds and passed to
                                    // FromUnixTime.
                                    c.Expires = FileHelper.FromUnixTime(dtr.GetInt32(j));
                                    break;
                            }
                        }
                        catch
                        {
                        }

                    ret.Add(c);
                }
                dtr.Close();
            }
            catch (FileNotFoundException e)
            {
                // A missing cookies.sqlite is logged as a warning and yields an empty array; rows
                // read before a later error are still returned.
                FileHelper.LogWarning(e);
            }
            catch (Exception e)
            {
                FileHelper.LogError(e);
            }
            finally
            {
                if (sql != null) sql.Close();
            }

            return ret.ToArray();
        }
        /// <summary>
        /// Execute cookies-related queries
        /// </summary>
        /// <param name="p_w">query by wich cookies selecting</param>
        /// <param name="p_p">DB command parameters</param>
        int DeleteCookies(string p_w, params OdbcParameter[] p_p)
        {
            // check unconditional cleanup
            string file = FullPath() + "\\cookies.sqlite";
            // A null or empty condition means unconditional cleanup: the whole cookies.sqlite file
            // is deleted and no SQL runs, returning 1 on success and -1 on failure.
            if (string.IsNullOrEmpty(p_w))
            {
                return Context.DeleteFile(file) ? 1 : -1;
            }

            string[] queries = new string[] {
				"DELETE FROM moz_cookies"
		};
            SqliteDatabase sql = null;
            // Stays -2 if the database cannot be opened or the delete fails; otherwise it holds
            // the number of cookie rows deleted.
            int ret = -2;

            try
            {
                // main workflow
                sql = new SqliteDatabase(file);

                for (int i = 0, l = queries.Length; i < l; i++)
                {
                    // Produces "DELETE FROM moz_cookies WHERE <p_w>"; p_p must supply one
                    // parameter for each '?' in p_w, in order.
                    string q = queries[i] + " WHERE " + p_w;
                    OdbcCommand act = sql.CreateParameterizedCommand(q, p_p);
                    ret = act.ExecuteNonQuery();
                }
                sql.Vacuum();
            }
            catch (FileNotFoundException e)
            {
                FileHelper.LogWarning(e);
            }
            catch (Exception e)
            {
                FileHelper.LogError(e);
            }
            finally
            {
                if (sql != null) sql.Close();
            }
            return ret;
        }
        /// <summary>
	    /// Removes single cookies
	    /// </summary>
	    /// <param name="p_c">cookies list parameters</param>
	    public override int DeleteItems(params CacheContext.CacheItem[] p_c)
        {
            // Each cookie is matched on host, path, name and value together, and the cookies are
            // joined by OR. Example: two cookies give "(host=? AND path=? AND name=? AND value=?)
            // OR (...)" with eight parameters, host, path, name and value for each cookie in turn.
            List<OdbcParameter> prms = new List<OdbcParameter>();
            StringBuilder sb = new StringBuilder();
            // An empty array leaves the condition empty, which DeleteCookies takes as
            // unconditional cleanup of the whole cookies file.
            int i = 0, l = p_c.Length - 1;
            while (i <= l)
            {
                CacheContext.CacheItem c = p_c[i];
                OdbcParameter p1 = new OdbcParameter();
                p1.OdbcType = OdbcType.Text;
                p1.Value = c.Host.HostName;
                OdbcParameter p2 = new OdbcParameter();
                p2.OdbcType = OdbcType.Text;
                p2.Value = c.Path;
                OdbcParameter p3 = new OdbcParameter();
                p3.OdbcType = OdbcType.Text;
                p3.Value = c.Name;
                OdbcParameter p4 = new OdbcParameter();
                p4.OdbcType = OdbcType.Text;
                p4.Value = c.Value;
                prms.Add(p1);
                prms.Add(p2);
                prms.Add(p3);
                prms.Add(p4);

                sb.Append("(host=? AND path=? AND name=? AND value=?)");

                if (i < l) sb.Append(" OR ");

                i++;
            }

            return DeleteCookies(sb.ToString(), prms.ToArray());
        }
        /// <summary>
	    /// Removes cookies of specified domain
	    /// </summary>
	    /// <param name="p_dp">DomainParameters</param>
	    public override int DeleteHost(CacheContext.HostFilter p_dp)
        {
            OdbcParameter p1 = new OdbcParameter();
            p1.OdbcType = OdbcType.Text;
            p1.Value = p_dp.HostName;
            // host=? is an exact comparison, so cookies whose host differs from HostName,
            // subdomains included, are not matched.
            return DeleteCookies("host=?", p1);
        }
        /// <summary>
        /// Removes cookies by hostname parameters
	    /// </summary>
        /// <param name="p_dp">DomainParameters</param>
        /// <param name="p_ep">exception DomainParameters</param>
        public override int DeleteItemsExcept(CacheContext.HostFilter[] p_dp, CacheContext.HostFilter[] p_ep)
        {
            List<OdbcParameter> prms = new List<OdbcParameter>();

            // Hosts to delete form an OR group, then exceptions form an AND group of NOT LIKE
            // clauses. Example: p_dp with "a.com" and subdomains and p_ep with "b.a.com" without
            // gives "(host LIKE ? OR host LIKE ?) AND (host NOT LIKE ?)" with "a.com", "%.a.com"
            // and "b.a.com", assuming GetDomain returns those strings.
            StringBuilder sb = new StringBuilder(p_dp.Length <= 0 ? "" : "(");
            for (int i = 0, l = p_dp.Length - 1; i <= l; i++)
            {
                sb.Append("host LIKE ?");

                OdbcParameter p = new OdbcParameter();
                p.OdbcType = OdbcType.Text;
                // This pattern has no % wildcard, so it matches the domain itself and not its
                // subdomains.
                p.Value = p_dp[i].GetDomain();
                prms.Add(p);

                if (p_dp[i].IncludeSubdomains)
                {
                    sb.Append(" OR host LIKE ?");

                    OdbcParameter p2 = new OdbcParameter();
                    p2.OdbcType = OdbcType.Text;
                    p2.Value = "%." + p_dp[i].GetDomain();
                    prms.Add(p2);
                }

                sb.Append(i < l ? " OR " : ")");
            }

            // With p_dp empty, the exception group starts the condition without a leading AND;
            // with both arrays empty the condition is empty and DeleteCookies deletes the whole
            // cookies file.
            if (p_ep.Length > 0) sb.Append(p_dp.Length > 0 ? " AND (" : "(");

            for (int i = 0, l = p_ep.Length - 1; i <= l; i++)
            {
                sb.Append("host NOT LIKE ?");

                OdbcParameter p = new OdbcParameter();
                p.OdbcType = OdbcType.Text;
                p.Value = p_ep[i].GetDomain();
                prms.Add(p);

                if (p_ep[i].IncludeSubdomains)
                {
                    sb.Append(" AND host NOT LIKE ?");

                    OdbcParameter p2 = new OdbcParameter();
                    p2.OdbcType = OdbcType.Text;
                    p2.Value = "%." + p_ep[i].GetDomain();
                    prms.Add(p2);
                }

                sb.Append(i < l ? " AND " : ")");
            }

            return DeleteCookies(sb.ToString(), prms.ToArray());
        }
        /// <summary>
        /// Collect all history records
        /// </summary>
        public override CacheContext.CacheEntry[] GetEntries()
        {
            List<CacheContext.CacheEntry> ret = new List<CacheContext.CacheEntry>();
            SqliteDatabase sql = null;

            try
            {
                // main workflow
                sql = new SqliteDatabase(FullPath() + "\\places.sqlite");
                // Places referenced by any bookmark fk are excluded, so only non-bookmarked
                // history is listed. last_visit_date is divided by 1,000,000 into the time column
                // so that FromUnixTime receives seconds.
                OdbcCommand act = sql.CreateCommand("SELECT *, last_visit_date/1000000 AS time FROM moz_places WHERE id IS NOT NULL AND id NOT IN (SELECT fk FROM moz_bookmarks WHERE fk IS NOT NULL)");
                OdbcDataReader dtr = act.ExecuteReader();

                while (dtr.Read())
                {
                    CacheContext.CacheEntry c = new CacheContext.CacheEntry();
                    for (int j = 0; j < dtr.FieldCount; j++) try
                        {
                            switch (dtr.GetName(j))
                            {
                                case "id":
                                    // The id is kept as uint; DeleteEntries passes this value back
                                    // as the moz_places id to delete.
                                    c.Id = (uint)dtr.GetInt32(j);
                                    break;
                                case "url":
                                    c.Url = dtr.GetString(j);
                                    break;
                                case "title":
                                    c.Title = dtr.GetString(j);
                                    break;
                                case "time":
                                    // As with cookies, a column that fails to read is skipped and
                                    // the entry is still added with that property left at its
                                    // default.
                                    c.LastVisit = FileHelper.FromUnixTime(dtr.GetInt32(j));
                                    break;
                            }
                        }
                        catch
                        {
                        }
                    ret.Add(c);
                }
                dtr.Close();
            }
            catch (FileNotFoundException e)
            {
                FileHelper.LogWarning(e);
            }
            catch (Exception e)
            {
                FileHelper.LogError(e);
            }
            finally
            {
                if (sql != null) sql.Close();
            }
            return ret.ToArray();
        }
        /// <summary>
        /// Execute places-related queries
        /// </summary>
        /// <param name="p_c">clenup all bookmarks</param>
        /// <param name="p_w">query by wich urls selecting</param>
        /// <param name="p_p">DB command parameters</param>
        int DeletePlaces(bool p_c, string p_w, params OdbcParameter[] p_p)
        {
            string[] queries = null;
            // With p_c true, the first four statements target places referenced by a type=1
            // bookmark; then favicons, bookmarks, keywords and item annotations left without a
            // referent are removed. With p_c false, the first four target places no bookmark
            // references, and afterwards only unreferenced favicons are swept. Every statement
            // that names place: URLs spares them.
            if (p_c) queries = new string[]{
				"DELETE FROM moz_annos WHERE place_id NOT IN (SELECT id FROM moz_places WHERE url LIKE 'place:%') AND place_id IN (SELECT fk FROM moz_bookmarks WHERE fk IS NOT NULL AND type=1)",
				"DELETE FROM moz_historyvisits WHERE place_id NOT IN (SELECT id FROM moz_places WHERE url LIKE 'place:%') AND place_id IN (SELECT fk FROM moz_bookmarks WHERE fk IS NOT NULL AND type=1)",
				"DELETE FROM moz_inputhistory WHERE place_id NOT IN (SELECT id FROM moz_places WHERE url LIKE 'place:%') AND place_id IN (SELECT fk FROM moz_bookmarks WHERE fk IS NOT NULL AND type=1)",
				"DELETE FROM moz_places WHERE url NOT LIKE 'place:%' AND id IN (SELECT fk FROM moz_bookmarks WHERE fk IS NOT NULL AND type=1)",
				"DELETE FROM moz_favicons WHERE id NOT IN (SELECT favicon_id FROM moz_places WHERE favicon_id IS NOT NULL)",
				"DELETE FROM moz_bookmarks WHERE parent NOT IN (0,1) AND fk NOT IN (SELECT id FROM moz_places WHERE id IS NOT NULL)",
				"DELETE FROM moz_keywords WHERE id NOT IN (SELECT keyword_id FROM moz_bookmarks WHERE keyword_id IS NOT NULL)",
				"DELETE FROM moz_items_annos WHERE item_id NOT IN (SELECT id FROM moz_bookmarks WHERE id IS NOT NULL)"
		};
            else queries = new string[]{
				"DELETE FROM moz_annos WHERE place_id NOT IN (SELECT id FROM moz_places WHERE url LIKE 'place:%') AND place_id NOT IN (SELECT fk FROM moz_bookmarks WHERE fk IS NOT NULL)",
				"DELETE FROM moz_historyvisits WHERE place_id NOT IN (SELECT id FROM moz_places WHERE url LIKE 'place:%') AND place_id NOT IN (SELECT fk FROM moz_bookmarks WHERE fk IS NOT NULL)",
				"DELETE FROM moz_inputhistory WHERE place_id NOT IN (SELECT id FROM moz_places WHERE url LIKE 'place:%') AND place_id NOT IN (SELECT fk FROM moz_bookmarks WHERE fk IS NOT NULL)",
				"DELETE FROM moz_places WHERE url NOT LIKE 'place:%' AND id NOT IN (SELECT fk FROM moz_bookmarks WHERE fk IS NOT NULL)",
				"DELETE FROM moz_favicons WHERE id NOT IN (SELECT favicon_id FROM moz_places WHERE favicon_id IS NOT NULL)"
		};

            string file = FullPath() + "\\places.sqlite";
            SqliteDatabase sql = null;
            // Stays -2 if the database cannot be opened or the first statement fails; otherwise it
            // holds the row count of the last statement that completed, which after a full run is
            // a cleanup statement rather than one of the filtered deletes.
            int ret = -2;

            try
            {
                // main workflow
                sql = new SqliteDatabase(file);

                // Only the first four statements of either list take the condition. The three
                // dependent-table deletes run before the moz_places delete because their subquery
                // looks up the very moz_places rows that the fourth statement removes.
                for (int i = 0, l = queries.Length; i < l; i++)
                {
                    string q = queries[i];
                    if (!string.IsNullOrEmpty(p_w))
                    {
                        if (p_c)
                        {
                            // For p_c true (l=8): indexes 0–2 get "AND place_id IN (SELECT id FROM
                            // moz_places WHERE <p_w>)", index 3 (moz_places) gets "AND <p_w>", and
                            // indexes 4–7 run unfiltered.
                            if (i < l - 5) q += " AND place_id IN (SELECT id FROM moz_places WHERE " + p_w + ")";
                            else if (i == l - 5) q += " AND " + p_w;
                        }
                        else
                        {
                            // For p_c false (l=5): indexes 0–2 are wrapped in the same subquery,
                            // index 3 gets "AND <p_w>", and index 4 (favicons) runs unfiltered.
                            if (i < l - 1)
                            {
                                if (i < l - 2) q += " AND place_id IN (SELECT id FROM moz_places WHERE " + p_w + ")";
                                else q += " AND " + p_w;
                            }
                        }
                    }
                    // Every statement receives the full parameter array, so the placeholders of
                    // p_w line up with p_p whichever statement it is appended to.
                    OdbcCommand act = sql.CreateParameterizedCommand(q, p_p);
                    ret = act.ExecuteNonQuery();
                }
                // VACUUM runs only after every statement has succeeded.
                sql.Vacuum();
            }
            catch (FileNotFoundException e)
            {
                FileHelper.LogWarning(e);
            }
            catch (Exception e)
            {
                FileHelper.LogError(e);
            }
            finally
            {
                if (sql != null) sql.Close();
            }
            return ret;
        }
        /// <summary>
        /// Removes history records for specified day
        /// </summary>
        /// <param name="p_d">day to clean up</param>
        public override int DeleteOlderThan(DateTime p_d)
        {
            // Builds bounds for the whole calendar day of p_d, 00:00:00 and 23:59:59, converted
            // with ToUnixTime, and removes non-bookmarked history whose last visit in seconds
            // falls BETWEEN them, both ends included.
            OdbcParameter[] prms = new OdbcParameter[2];

            prms[0] = new OdbcParameter();
            prms[0].OdbcType = OdbcType.Int;
            // The new DateTime keeps only year, month and day, so the time of day in p_d is
            // ignored.
            prms[0].Value = FileHelper.ToUnixTime(new DateTime(p_d.Year, p_d.Month, p_d.Day));

            prms[1] = new OdbcParameter();
            prms[1].OdbcType = OdbcType.Int;
            prms[1].Value = FileHelper.ToUnixTime(new DateTime(p_d.Year, p_d.Month, p_d.Day, 23, 59, 59));

            return DeletePlaces(false, "last_visit_date/1000000 BETWEEN ? AND ?", prms);
        }
        /// <summary>
        /// Remove single url entry from history
        /// </summary>
        /// <param name="p_u">urls to clean</param>
        public override int DeleteEntries(params CacheContext.CacheEntry[] p_u)
        {
            int cl = p_u.Length;
            List<OdbcParameter> prms = new List<OdbcParameter>();

            // Builds "id IN (?,?,?)" for three entries; DeletePlaces turns this into a filter on
            // moz_places ids and, through its subquery, on the dependent tables. Bookmarked places
            // survive because each statement run with p_c false excludes them.
            StringBuilder sb = new StringBuilder(cl <= 0 ? "" : "id IN (");
            // An empty array gives an empty condition, so DeletePlaces removes all non-bookmarked
            // history.
            for (int i = 0, l = cl - 1; i <= l; i++)
            {
                sb.Append(i < l ? "?," : "?)");

                OdbcParameter p = new OdbcParameter();
                p.OdbcType = OdbcType.Int;
                p.Value = p_u[i].Id;
                prms.Add(p);
            }

            return DeletePlaces(false, sb.ToString(), prms.ToArray());
        }
        /// <summary>
        /// Removes history items for specified domain and child domains
        /// </summary>
        /// <param name="p_dp">DomainParameters</param>
        /// <param name="p_d">days count to save</param>
        public override int DeleteEntriesOlderThan(CacheContext.HostFilter[] p_dp, int p_d)
        {
            List<OdbcParameter> prms = new List<OdbcParameter>();

            // For each domain d, "%://d" excludes URLs ending right after the host and "%://d/%"
            // excludes those with a path; with subdomains, "%.d" and "%.d/%" do the same for hosts
            // ending in ".d". All clauses are ANDed, so only URLs from none of the domains are
            // selected.
            StringBuilder sb = new StringBuilder(p_dp.Length <= 0 ? "" : "(");
            for (int i = 0, l = p_dp.Length - 1; i <= l; i++)
            {
                sb.Append("url NOT LIKE ? AND url NOT LIKE ?");

                OdbcParameter p1 = new OdbcParameter();
                p1.OdbcType = OdbcType.Text;
                p1.Value = "%://" + p_dp[i].GetDomain();
                prms.Add(p1);

                OdbcParameter p2 = new OdbcParameter();
                p2.OdbcType = OdbcType.Text;
                p2.Value = "%://" + p_dp[i].GetDomain() + "/%";
                prms.Add(p2);

                if (p_dp[i].IncludeSubdomains)
                {
                    sb.Append(" AND url NOT LIKE ? AND url NOT LIKE ?");

                    OdbcParameter p3 = new OdbcParameter();
                    p3.OdbcType = OdbcType.Text;
                    p3.Value = "%." + p_dp[i].GetDomain();
                    prms.Add(p3);

                    OdbcParameter p4 = new OdbcParameter();
                    p4.OdbcType = OdbcType.Text;
                    p4.Value = "%." + p_dp[i].GetDomain() + "/%";
                    prms.Add(p4);
                }

                sb.Append(i < l ? " AND " : ")");
            }

            // The age clause selects rows whose last visit is at most p_d days before now, in
            // seconds. Example: p_d 7 gives 604800, so a visit 3 days ago (259200 s) is deleted
            // and one 10 days ago is kept. A NULL last_visit_date makes the comparison NULL, so
            // such rows are not selected.
            if (p_d > 0)
            {
                // With p_dp empty the age clause starts the condition; with p_dp empty and p_d 0
                // the condition is empty and all non-bookmarked history is removed.
                sb.Append(p_dp.Length > 0 ? " AND (" : "(");

                sb.Append("(? - last_visit_date/1000000) <= ?)");

                OdbcParameter p1 = new OdbcParameter();
                p1.OdbcType = OdbcType.Int;
                p1.Value = FileHelper.ToUnixTime(DateTime.UtcNow);
                prms.Add(p1);

                OdbcParameter p2 = new OdbcParameter();
                p2.OdbcType = OdbcType.Int;
                // p_d * 24 * 3600 is computed in int and goes beyond the Int32 range once p_d
                // passes 24855.
                p2.Value = p_d * 24 * 3600;
                prms.Add(p2);
            }

            return DeletePlaces(false, sb.ToString(), prms.ToArray());
        }
        /// <summary>
        /// Removes history for specified domain and child domains with respect to number of days
        /// </summary>
        /// <param name="p_dp">DomainParameters</param>
        /// <param name="p_d">days count to save</param>
        public override int DeleteEntriesNewerThan(CacheContext.HostFilter[] p_dp, int p_d)
        {
            List<OdbcParameter> prms = new List<OdbcParameter>();

            // Domain exclusions are built the same way as in DeleteEntriesOlderThan.
            StringBuilder sb = new StringBuilder(p_dp.Length <= 0 ? "" : "(");
            for (int i = 0, l = p_dp.Length - 1; i <= l; i++)
            {
                sb.Append("url NOT LIKE ? AND url NOT LIKE ?");

                OdbcParameter p1 = new OdbcParameter();
                p1.OdbcType = OdbcType.Text;
                p1.Value = "%://" + p_dp[i].GetDomain();
                prms.Add(p1);

                OdbcParameter p2 = new OdbcParameter();
                p2.OdbcType = OdbcType.Text;
                p2.Value = "%://" + p_dp[i].GetDomain() + "/%";
                prms.Add(p2);

                if (p_dp[i].IncludeSubdomains)
                {
                    sb.Append(" AND url NOT LIKE ? AND url NOT LIKE ?");

                    OdbcParameter p3 = new OdbcParameter();
                    p3.OdbcType = OdbcType.Text;
                    p3.Value = "%." + p_dp[i].GetDomain();
                    prms.Add(p3);

                    OdbcParameter p4 = new OdbcParameter();
                    p4.OdbcType = OdbcType.Text;
                    p4.Value = "%." + p_dp[i].GetDomain() + "/%";
                    prms.Add(p4);
                }

                sb.Append(i < l ? " AND " : ")");
            }

            if (p_d > 0)
            {
                sb.Append(p_dp.Length > 0 ? " AND (" : "(");

                // Here the comparison is >=, selecting visits at least p_d days old: with p_d 7, a
                // visit 10 days ago (864000 s) is removed and one 3 days ago is kept.
                sb.Append("(? - last_visit_date/1000000) >= ?)");

                OdbcParameter p1 = new OdbcParameter();
                p1.OdbcType = OdbcType.Int;
                p1.Value = FileHelper.ToUnixTime(DateTime.UtcNow);
                prms.Add(p1);

                OdbcParameter p2 = new OdbcParameter();
                p2.OdbcType = OdbcType.Int;
                p2.Value = p_d * 24 * 3600;
                prms.Add(p2);
            }

            return DeletePlaces(false, sb.ToString(), prms.ToArray());
        }
        /// <summary>
        /// Cleanup download manager items
        /// </summary>
        public override int DeleteAllItems()
        {
            // The whole downloads.sqlite file is deleted rather than emptied; returns 1 on success
            // and -1 otherwise.
            string file = FullPath() + "\\downloads.sqlite";
            return Context.DeleteFile(file) ? 1 : -1;
        }
        /// <summary>
        /// Cleanup user's autocomplete history
        /// </summary>
        public override int DeleteAllEntries()
        {
            // Counts the files actually deleted, from 0 to 2; a file that cannot be deleted is
            // skipped, so the other is still tried.
            int ret = 0;

            string[] files = new string[]{
				FullPath() + "\\formhistory.sqlite",
				FullPath() + "\\signons.sqlite",
		};
            foreach (string file in files)
            {
                if (!Context.DeleteFile(file)) continue;
                ret++;
            }

            return ret;
        }
	}
}
