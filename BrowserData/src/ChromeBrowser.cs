/*
 * Cleans one browser profile folder by editing its JSON Bookmarks file and its SQLite Cookies and
 * History databases, and by naming the cache files and folders that the base cleaner removes. The
 * public cookie and history methods only build a WHERE clause of positional ? placeholders plus a
 * parameter list in the same order. They hand both to DeleteCookiesWhere or DeleteHistoryWhere,
 * which run the statements, vacuum and close the database. An empty clause makes those helpers
 * delete the whole database file instead. Every path is built from AlternateFullPath.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace BrowserData
{
	public class ChromeBrowser : CacheCleaner
	{
		public ChromeBrowser(BrowserProfile profile) : base(profile)
		{
			this.FilePattern = "index";
		}

		/// <summary>
		/// Keeps only url bookmarks whose host matches one of hosts, walking every top-level folder
		/// under "roots"; with removeEmpty, folders emptied by pruning go too. With no hosts and
		/// removeEmpty the file is deleted outright, since pruning would remove every bookmark
		/// anyway. A parse or cast failure, such as a missing "roots" or "children" key, is logged,
		/// and the file is left unwritten because WriteFile runs last.
		/// </summary>
		public override void ApplyHostFilter(CacheContext.HostFilter[] hosts, bool removeEmpty)
		{
			string path = this.AlternateFullPath() + "\\Bookmarks";
			if (hosts.Length == 0 && removeEmpty)
			{
				this.Context.DeleteFile(path);
				return;
			}
			try
			{
				JsonDocument document = new JsonDocument(FileHelper.ReadAllText(path));
				Dictionary<string, object> root = (Dictionary<string, object>)document.Result;
				Dictionary<string, object> roots = (Dictionary<string, object>)root["roots"];
				foreach (KeyValuePair<string, object> pair in roots)
				{
					Dictionary<string, object> folder = (Dictionary<string, object>)pair.Value;
					List<object> children = (List<object>)folder["children"];
					// When a child is removed the list shifts left, so i steps back and count
					// shrinks to revisit the same slot; removing children[1] of three moves the
					// old children[2] into slot 1, which is read next.
					for (int i = 0, count = children.Count; i < count; i++)
					{
						if (this.PruneBookmarkNode(children, children[i], hosts, removeEmpty))
						{
							i--;
							count--;
						}
					}
				}
				root["checksum"] = DateTime.UtcNow.Ticks.ToString();
				this.Context.WriteFile(path, document.ToString());
			}
			catch (Exception ex)
			{
				FileHelper.Log(new object[] { ex });
			}
		}

		/// <summary>
		/// Returns true only when node itself was taken out of siblings, which tells the caller to
		/// adjust its loop index. Folders are pruned depth-first before their own emptiness is
		/// tested, so a folder whose contents were all removed is dropped in the same pass. Nodes
		/// of any other type stay in place.
		/// </summary>
		private bool PruneBookmarkNode(List<object> siblings, object node, CacheContext.HostFilter[] hosts, bool removeEmpty)
		{
			Dictionary<string, object> values = (Dictionary<string, object>)node;
			string type = (string)values["type"];
			if (type == "folder")
			{
				List<object> children = (List<object>)values["children"];
				for (int i = 0, count = children.Count; i < count; i++)
				{
					if (this.PruneBookmarkNode(children, children[i], hosts, removeEmpty))
					{
						i--;
						count--;
					}
				}
				if (removeEmpty && children.Count == 0)
				{
					return siblings.Remove(node);
				}
			}
			else if (type == "url")
			{
				// The url is parsed into a HostFilter and kept if CompareTo reports a match with
				// any filter; with an empty hosts array every url bookmark is removed.
				CacheContext.HostFilter host = new CacheContext.HostFilter((string)values["url"]);
				bool remove = true;
				foreach (CacheContext.HostFilter filter in hosts)
				{
					if (host.CompareTo(filter) == 0)
					{
						remove = false;
						break;
					}
				}
				if (remove)
				{
					return siblings.Remove(node);
				}
			}
			return false;
		}

		/// <summary>
		/// Maps a folder to regular expressions tested against file names in it: in the profile
		/// folder, names starting with the listed prefixes or ending in ".bak"; in Media Cache,
		/// ".*" matches every file.
		/// </summary>
		public override Dictionary<string, string[]> GetFilePatterns()
		{
			string[] profilePatterns = new string[]
			{
				"^Archived History",
				"^Current Session",
				"^Current Tabs",
				"^History Index",
				"^Last Session",
				"^Last Tabs",
				"^Thumbnails",
				"^Visited Links",
				"\\.bak$"
			};
			string[] cachePatterns = new string[]
			{
				".*"
			};
			return new Dictionary<string, string[]>
			{
				{
					this.AlternateFullPath(),
					profilePatterns
				},
				{
					this.AlternateFullPath() + "\\Media Cache",
					cachePatterns
				}
			};
		}

		public override string GetFolderPath()
		{
			return this.AlternateFullPath() + "\\Cache";
		}

		/// <summary>
		/// Runs the DELETE on the Cookies database with condition as its WHERE clause, binding
		/// parameters positionally, so their order must follow the ? order in condition. Returns
		/// the affected row count. An empty condition deletes the whole file and returns 1, or -1
		/// if that deletion fails. The result is -2 if opening or executing throws before a count
		/// is set. Vacuum runs only after the delete succeeds, and the database is closed in every
		/// case.
		/// </summary>
		private int DeleteCookiesWhere(string condition, params System.Data.Odbc.OdbcParameter[] parameters)
		{
			string path = this.AlternateFullPath() + "\\Cookies";
			if (string.IsNullOrEmpty(condition))
			{
				if (this.Context.DeleteFile(path))
				{
					return 1;
				}
				return -1;
			}
			string[] statements = new string[]
			{
				"DELETE FROM cookies"
			};
			SqliteDatabase database = null;
			int result = -2;
			try
			{
				database = new SqliteDatabase(path);
				for (int i = 0, count = statements.Length; i < count; i++)
				{
					string commandText = statements[i] + " WHERE " + condition;
					result = database.CreateParameterizedCommand(commandText, parameters).ExecuteNonQuery();
				}
				database.Vacuum();
			}
			catch (FileNotFoundException ex)
			{
				FileHelper.Log(new object[] { ex });
			}
			catch (Exception ex)
			{
				FileHelper.Log(ex);
			}
			finally
			{
				if (database != null)
				{
					database.Close();
				}
			}
			return result;
		}

		/// <summary>
		/// Matches each cookie on host, path, name and value together, OR-ing one group per item.
		/// Two items give "(host_key=? AND path=? AND name=? AND value=?) OR (...)" with eight
		/// parameters in that order. With no items the clause is empty, so the entire Cookies file
		/// is deleted.
		/// </summary>
		public override int DeleteItems(params CacheContext.CacheItem[] items)
		{
			List<System.Data.Odbc.OdbcParameter> list = new List<System.Data.Odbc.OdbcParameter>();
			StringBuilder stringBuilder = new StringBuilder();
			int index = 0;
			for (int last = items.Length - 1; index <= last; index++)
			{
				CacheContext.CacheItem cookie = items[index];
				stringBuilder.Append("(host_key=? AND path=? AND name=? AND value=?)");
				System.Data.Odbc.OdbcParameter item = new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.Text,
					Value = cookie.Host.HostName
				};
				System.Data.Odbc.OdbcParameter item2 = new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.Text,
					Value = cookie.Path
				};
				System.Data.Odbc.OdbcParameter item3 = new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.Text,
					Value = cookie.Name
				};
				System.Data.Odbc.OdbcParameter item4 = new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.Text,
					Value = cookie.Value
				};
				list.Add(item);
				list.Add(item2);
				list.Add(item3);
				list.Add(item4);
				if (index < last)
				{
					stringBuilder.Append(" OR ");
				}
			}
			return this.DeleteCookiesWhere(stringBuilder.ToString(), list.ToArray());
		}

		/// <summary>
		/// Exact match on host_key only; no subdomain pattern is added here.
		/// </summary>
		public override int DeleteHost(CacheContext.HostFilter host)
		{
			System.Data.Odbc.OdbcParameter item = new System.Data.Odbc.OdbcParameter
			{
				OdbcType = System.Data.Odbc.OdbcType.Text,
				Value = host.HostName
			};
			List<System.Data.Odbc.OdbcParameter> list = new List<System.Data.Odbc.OdbcParameter>
			{
				item
			};
			return this.DeleteCookiesWhere("host_key=?", list.ToArray());
		}

		/// <summary>
		/// Builds "(included) AND (excluded)": a row must match at least one included host and none
		/// of the excluded ones, and IncludeSubdomains adds a "%." + domain pattern for subdomains.
		/// For example, an included d1 with subdomains and an excluded d2 without give "(host_key
		/// LIKE ? OR host_key LIKE ?) AND (host_key NOT LIKE ?)" with parameters d1, "%.d1", d2. If
		/// both arrays are empty the clause is empty and the whole Cookies file is deleted.
		/// </summary>
		public override int DeleteItemsExcept(CacheContext.HostFilter[] included, CacheContext.HostFilter[] excluded)
		{
			List<System.Data.Odbc.OdbcParameter> list = new List<System.Data.Odbc.OdbcParameter>();
			StringBuilder stringBuilder = new StringBuilder((included.Length > 0) ? "(" : "");
			int index = 0;
			int last = included.Length - 1;
			while (index <= last)
			{
				stringBuilder.Append("host_key LIKE ?");
				System.Data.Odbc.OdbcParameter item = new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.Text,
					Value = included[index].GetDomain()
				};
				list.Add(item);
				if (included[index].IncludeSubdomains)
				{
					stringBuilder.Append(" OR host_key LIKE ?");
					System.Data.Odbc.OdbcParameter item2 = new System.Data.Odbc.OdbcParameter
					{
						OdbcType = System.Data.Odbc.OdbcType.Text,
						Value = "%." + included[index].GetDomain()
					};
					list.Add(item2);
				}
				// The last included group closes the parenthesis opened by the constructor;
				// earlier ones are joined by OR.
				stringBuilder.Append((index < last) ? " OR " : ")");
				index++;
			}
			if (excluded.Length > 0)
			{
				// The excluded group gets its own parenthesis, joined by AND only when an included
				// group precedes it.
				stringBuilder.Append((included.Length > 0) ? " AND (" : "(");
			}
			int excludedIndex = 0;
			int excludedLast = excluded.Length - 1;
			while (excludedIndex <= excludedLast)
			{
				stringBuilder.Append("host_key NOT LIKE ?");
				System.Data.Odbc.OdbcParameter item3 = new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.Text,
					Value = excluded[excludedIndex].GetDomain()
				};
				list.Add(item3);
				if (excluded[excludedIndex].IncludeSubdomains)
				{
					stringBuilder.Append(" AND host_key NOT LIKE ?");
					System.Data.Odbc.OdbcParameter item4 = new System.Data.Odbc.OdbcParameter
					{
						OdbcType = System.Data.Odbc.OdbcType.Text,
						Value = "%." + excluded[excludedIndex].GetDomain()
					};
					list.Add(item4);
				}
				stringBuilder.Append((excludedIndex < excludedLast) ? " AND " : ")");
				excludedIndex++;
			}
			return this.DeleteCookiesWhere(stringBuilder.ToString(), list.ToArray());
		}

		/// <summary>
		/// Deletes history for the urls rows that condition selects, binding the same parameters to
		/// every statement. The first three tables are filtered by url_id IN a subquery on urls,
		/// and visits by url IN that subquery. Then urls itself is filtered by condition, and last
		/// come segment_usage rows whose segment no longer exists. urls must be cleared after the
		/// tables whose subqueries read it; otherwise those subqueries would find nothing and leave
		/// their rows behind. The return value is the last statement's row count, or the same
		/// file-deletion and -2 codes as DeleteCookiesWhere.
		/// </summary>
		protected int DeleteHistoryWhere(string condition, params System.Data.Odbc.OdbcParameter[] parameters)
		{
			string path = this.AlternateFullPath() + "\\History";
			if (string.IsNullOrEmpty(condition))
			{
				if (this.Context.DeleteFile(path))
				{
					return 1;
				}
				return -1;
			}
			string[] statements = new string[]
			{
				"DELETE FROM keyword_search_terms",
				"DELETE FROM presentation",
				"DELETE FROM segments",
				"DELETE FROM visits",
				"DELETE FROM urls",
				"DELETE FROM segment_usage WHERE segment_id NOT IN (SELECT id FROM segments)"
			};
			SqliteDatabase database = null;
			int result = -2;
			try
			{
				database = new SqliteDatabase(path);
				for (int i = 0, count = statements.Length; i < count; i++)
				{
					string text = statements[i];
					// With six statements, i 0 to 2 get the url_id subquery, i 3 (visits) the url
					// subquery, i 4 (urls) the bare condition, and i 5 stays unchanged.
					if (i < count - 1)
					{
						if (i < count - 3)
						{
							text = text + " WHERE url_id IN (SELECT id FROM urls WHERE " + condition + ")";
						}
						else if (i == count - 3)
						{
							text = text + " WHERE url IN (SELECT id FROM urls WHERE " + condition + ")";
						}
						else
						{
							text = text + " WHERE " + condition;
						}
					}
					result = database.CreateParameterizedCommand(text, parameters).ExecuteNonQuery();
				}
				database.Vacuum();
			}
			catch (FileNotFoundException ex)
			{
				FileHelper.Log(new object[] { ex });
			}
			catch (Exception ex)
			{
				FileHelper.Log(ex);
			}
			finally
			{
				if (database != null)
				{
					database.Close();
				}
			}
			return result;
		}

		/// <summary>
		/// Takes the first and last millisecond of day's date as UTC and converts them to
		/// microseconds since 1601. ToFileTime counts 100-nanosecond ticks, hence the division by
		/// 10. Urls whose last_visit_time lies between these bounds inclusive are deleted. Only the
		/// date parts of day are used.
		/// </summary>
		public override int DeleteOlderThan(DateTime day)
		{
			System.Data.Odbc.OdbcParameter[] array = new System.Data.Odbc.OdbcParameter[]
			{
				new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.BigInt,
					Value = new DateTime(day.Year, day.Month, day.Day, 0, 0, 0, 0, DateTimeKind.Utc).ToFileTime() / 10L
				},
				new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.BigInt,
					Value = new DateTime(day.Year, day.Month, day.Day, 23, 59, 59, 999, DateTimeKind.Utc).ToFileTime() / 10L
				}
			};
			return this.DeleteHistoryWhere("last_visit_time BETWEEN ? AND ?", array);
		}

		/// <summary>
		/// Three entries give "id IN (?,?,?)" with one Int parameter per Id; the clause runs
		/// against urls.id inside DeleteHistoryWhere. No entries give an empty clause, which
		/// deletes the whole History file.
		/// </summary>
		public override int DeleteEntries(params CacheContext.CacheEntry[] entries)
		{
			int count = entries.Length;
			List<System.Data.Odbc.OdbcParameter> list = new List<System.Data.Odbc.OdbcParameter>();
			StringBuilder stringBuilder = new StringBuilder((count > 0) ? "id IN (" : "");
			int i = 0;
			int last = count - 1;
			while (i <= last)
			{
				stringBuilder.Append((i < last) ? "?," : "?)");
				System.Data.Odbc.OdbcParameter item = new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.Int,
					Value = entries[i].Id
				};
				list.Add(item);
				i++;
			}
			return this.DeleteHistoryWhere(stringBuilder.ToString(), list.ToArray());
		}

		/// <summary>
		/// Each keep filter adds NOT LIKE patterns that spare urls on its host: "%://" + domain for
		/// a url ending at the host and "%://" + domain + "/%" for one with a path;
		/// IncludeSubdomains adds the "%." forms. When days &gt; 0 an age test is ANDed on: now
		/// minus last_visit_time, both in microseconds, divided by 1,000,000 gives seconds since
		/// the visit, compared with days*24*3600, so days = 7 gives 604800. With no keep filters
		/// and days &lt;= 0 the clause is empty and History is deleted.
		/// </summary>
		public override int DeleteEntriesOlderThan(CacheContext.HostFilter[] keep, int days)
		{
			List<System.Data.Odbc.OdbcParameter> list = new List<System.Data.Odbc.OdbcParameter>();
			StringBuilder stringBuilder = new StringBuilder((keep.Length > 0) ? "(" : "");
			int index = 0;
			int last = keep.Length - 1;
			while (index <= last)
			{
				stringBuilder.Append("url NOT LIKE ? AND url NOT LIKE ?");
				System.Data.Odbc.OdbcParameter item = new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.Text,
					Value = "%://" + keep[index].GetDomain()
				};
				list.Add(item);
				System.Data.Odbc.OdbcParameter item2 = new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.Text,
					Value = "%://" + keep[index].GetDomain() + "/%"
				};
				list.Add(item2);
				if (keep[index].IncludeSubdomains)
				{
					stringBuilder.Append(" AND url NOT LIKE ? AND url NOT LIKE ?");
					System.Data.Odbc.OdbcParameter item3 = new System.Data.Odbc.OdbcParameter
					{
						OdbcType = System.Data.Odbc.OdbcType.Text,
						Value = "%." + keep[index].GetDomain()
					};
					list.Add(item3);
					System.Data.Odbc.OdbcParameter item4 = new System.Data.Odbc.OdbcParameter
					{
						OdbcType = System.Data.Odbc.OdbcType.Text,
						Value = "%." + keep[index].GetDomain() + "/%"
					};
					list.Add(item4);
				}
				stringBuilder.Append((index < last) ? " AND " : ")");
				index++;
			}
			if (days > 0)
			{
				stringBuilder.Append((keep.Length > 0) ? " AND (" : "(");
				stringBuilder.Append("(? - last_visit_time)/1000000 <= ?)");
				System.Data.Odbc.OdbcParameter item5 = new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.BigInt,
					Value = DateTime.UtcNow.ToFileTime() / 10L
				};
				list.Add(item5);
				System.Data.Odbc.OdbcParameter item6 = new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.Int,
					Value = days * 24 * 3600
				};
				list.Add(item6);
			}
			return this.DeleteHistoryWhere(stringBuilder.ToString(), list.ToArray());
		}

		/// <summary>
		/// Same clause as DeleteEntriesOlderThan except the age test uses &gt;=, selecting visits
		/// at least days*24*3600 seconds before now.
		/// </summary>
		public override int DeleteEntriesNewerThan(CacheContext.HostFilter[] keep, int days)
		{
			List<System.Data.Odbc.OdbcParameter> list = new List<System.Data.Odbc.OdbcParameter>();
			StringBuilder stringBuilder = new StringBuilder((keep.Length > 0) ? "(" : "");
			int index = 0;
			int last = keep.Length - 1;
			while (index <= last)
			{
				stringBuilder.Append("url NOT LIKE ? AND url NOT LIKE ?");
				System.Data.Odbc.OdbcParameter item = new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.Text,
					Value = "%://" + keep[index].GetDomain()
				};
				list.Add(item);
				System.Data.Odbc.OdbcParameter item2 = new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.Text,
					Value = "%://" + keep[index].GetDomain() + "/%"
				};
				list.Add(item2);
				if (keep[index].IncludeSubdomains)
				{
					stringBuilder.Append(" AND url NOT LIKE ? AND url NOT LIKE ?");
					System.Data.Odbc.OdbcParameter item3 = new System.Data.Odbc.OdbcParameter
					{
						OdbcType = System.Data.Odbc.OdbcType.Text,
						Value = "%." + keep[index].GetDomain()
					};
					list.Add(item3);
					System.Data.Odbc.OdbcParameter item4 = new System.Data.Odbc.OdbcParameter
					{
						OdbcType = System.Data.Odbc.OdbcType.Text,
						Value = "%." + keep[index].GetDomain() + "/%"
					};
					list.Add(item4);
				}
				stringBuilder.Append((index < last) ? " AND " : ")");
				index++;
			}
			if (days > 0)
			{
				stringBuilder.Append((keep.Length > 0) ? " AND (" : "(");
				stringBuilder.Append("(? - last_visit_time)/1000000 >= ?)");
				System.Data.Odbc.OdbcParameter item5 = new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.BigInt,
					Value = DateTime.UtcNow.ToFileTime() / 10L
				};
				list.Add(item5);
				System.Data.Odbc.OdbcParameter item6 = new System.Data.Odbc.OdbcParameter
				{
					OdbcType = System.Data.Odbc.OdbcType.Int,
					Value = days * 24 * 3600
				};
				list.Add(item6);
			}
			return this.DeleteHistoryWhere(stringBuilder.ToString(), list.ToArray());
		}

		/// <summary>
		/// Clears only the downloads table of History and returns its deleted row count, or -2 if
		/// opening or deleting throws.
		/// </summary>
		public override int DeleteAllItems()
		{
			SqliteDatabase database = null;
			int result = -2;
			try
			{
				database = new SqliteDatabase(this.AlternateFullPath() + "\\History");
				System.Data.Odbc.OdbcCommand command = database.CreateCommand("DELETE FROM downloads");
				result = command.ExecuteNonQuery();
				database.Vacuum();
			}
			catch (FileNotFoundException ex)
			{
				FileHelper.Log(new object[] { ex });
			}
			catch (Exception ex)
			{
				FileHelper.Log(ex);
			}
			finally
			{
				if (database != null)
				{
					database.Close();
				}
			}
			return result;
		}

		/// <summary>
		/// Deletes the Web Data and Login Data files whole and returns how many of the two
		/// deletions succeeded, 0 to 2.
		/// </summary>
		public override int DeleteAllEntries()
		{
			int deleted = 0;
			string[] paths = new string[]
			{
				this.AlternateFullPath() + "\\Web Data",
				this.AlternateFullPath() + "\\Login Data"
			};
			foreach (string path in paths)
			{
				if (this.Context.DeleteFile(path))
				{
					deleted++;
				}
			}
			return deleted;
		}

		/// <summary>
		/// Reads every cookie row; ftime is expires_utc times 10, converting microseconds to the
		/// file-time ticks FromFileTime expects. Columns are matched by name, so their order does
		/// not matter. A field that fails to read, such as a NULL, is skipped, and the row is still
		/// added with that member at its default. If opening or querying fails, the error is logged
		/// and the cookies read so far are returned.
		/// </summary>
		public override CacheContext.CacheItem[] GetItems()
		{
			List<CacheContext.CacheItem> list = new List<CacheContext.CacheItem>();
			SqliteDatabase database = null;
			try
			{
				database = new SqliteDatabase(this.AlternateFullPath() + "\\Cookies");
				System.Data.Odbc.OdbcCommand command = database.CreateCommand("SELECT *, expires_utc*10 AS ftime FROM cookies");
				System.Data.Odbc.OdbcDataReader reader = command.ExecuteReader();
				while (reader.Read())
				{
					CacheContext.CacheItem item = new CacheContext.CacheItem();
					for (int i = 0, count = reader.FieldCount; i < count; i++)
					{
						try
						{
							switch (reader.GetName(i))
							{
							case "name":
								item.Name = reader.GetString(i);
								break;
							case "value":
								item.Value = reader.GetString(i);
								break;
							case "host_key":
								item.Host = new CacheContext.HostFilter(reader.GetString(i));
								break;
							case "path":
								item.Path = reader.GetString(i);
								break;
							case "ftime":
								item.Expires = FileHelper.FromFileTime(reader.GetInt64(i));
								break;
							}
						}
						catch
						{
							// columns that cannot be read are skipped
						}
					}
					list.Add(item);
				}
				reader.Close();
			}
			catch (FileNotFoundException ex)
			{
				FileHelper.Log(new object[] { ex });
			}
			catch (Exception ex)
			{
				FileHelper.Log(ex);
			}
			finally
			{
				if (database != null)
				{
					database.Close();
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Same by-name column reading over urls, with last_visit_time scaled to file-time ticks;
		/// the Int32 id is stored as uint and is what DeleteEntries matches on.
		/// </summary>
		public override CacheContext.CacheEntry[] GetEntries()
		{
			List<CacheContext.CacheEntry> list = new List<CacheContext.CacheEntry>();
			SqliteDatabase database = null;
			try
			{
				database = new SqliteDatabase(this.AlternateFullPath() + "\\History");
				System.Data.Odbc.OdbcCommand command = database.CreateCommand("SELECT *, last_visit_time*10 AS ftime FROM urls WHERE id IS NOT NULL");
				System.Data.Odbc.OdbcDataReader reader = command.ExecuteReader();
				while (reader.Read())
				{
					CacheContext.CacheEntry entry = new CacheContext.CacheEntry();
					for (int i = 0, count = reader.FieldCount; i < count; i++)
					{
						try
						{
							switch (reader.GetName(i))
							{
							case "id":
								entry.Id = (uint)reader.GetInt32(i);
								break;
							case "url":
								entry.Url = reader.GetString(i);
								break;
							case "title":
								entry.Title = reader.GetString(i);
								break;
							case "ftime":
								entry.LastVisit = FileHelper.FromFileTime(reader.GetInt64(i));
								break;
							}
						}
						catch
						{
							// columns that cannot be read are skipped
						}
					}
					list.Add(entry);
				}
				reader.Close();
			}
			catch (FileNotFoundException ex)
			{
				FileHelper.Log(new object[] { ex });
			}
			catch (Exception ex)
			{
				FileHelper.Log(ex);
			}
			finally
			{
				if (database != null)
				{
					database.Close();
				}
			}
			return list.ToArray();
		}
	}
}
