/*
 * Cleans a profile folder kept in flat files: bookmarks.adr, cookies4.dat read and edited through
 * DatFile, and global_history.dat, a text file of four-line records. Cookie edits open DatFile
 * read-write and call SaveAndClose in finally, so changes made before a failure still reach it.
 * History edits rewrite global_history.dat keeping only non-matching records. Whole-file deletions
 * return 1 or -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace BrowserData
{
	public class DatFileBrowser : CacheCleaner
	{
		public DatFileBrowser(DatProfile profile) : base(profile)
		{
		}

		/// <summary>
		/// With no hosts and removeEmpty the file is deleted; otherwise BookmarkFile prunes it and
		/// its serialized form replaces it. Read or parse failures are logged and nothing is
		/// written.
		/// </summary>
		public override void ApplyHostFilter(CacheContext.HostFilter[] hosts, bool removeEmpty)
		{
			string path = this.FullPath() + "\\bookmarks.adr";
			if (hosts.Length == 0 && removeEmpty)
			{
				this.Context.DeleteFile(path);
				return;
			}
			try
			{
				BookmarkFile bookmarks = new BookmarkFile(FileHelper.ReadAllText(path));
				bookmarks.PruneEntries(hosts, removeEmpty);
				this.Context.WriteFile(path, bookmarks.Serialize());
			}
			catch (Exception ex)
			{
				FileHelper.Log(new object[] { ex });
			}
		}

		public override Dictionary<string, string[]> GetFilePatterns()
		{
			string[] patterns = new string[]
			{
				"vlink4\\.dat$",
				"search_field_history\\.dat$"
			};
			Dictionary<string, string[]> result = new Dictionary<string, string[]>(1);
			result.Add(this.FullPath(), patterns);
			return result;
		}

		public override int DeleteAllItems()
		{
			if (!this.Context.DeleteFile(this.FullPath() + "\\download.dat"))
			{
				return -1;
			}
			return 1;
		}

		public override int DeleteAllEntries()
		{
			if (!this.Context.DeleteFile(this.FullPath() + "\\wand.dat"))
			{
				return -1;
			}
			return 1;
		}

		/// <summary>
		/// Each item must be a DatProfile.DatCookie as GetItems returns; any other CacheItem throws
		/// on the cast, which is logged, and the deletions before it still reach SaveAndClose. The
		/// result is 0 regardless.
		/// </summary>
		public override int DeleteItems(params CacheContext.CacheItem[] items)
		{
			DatFile file = null;
			try
			{
				file = new DatFile(this.FullPath() + "\\cookies4.dat", FileAccess.ReadWrite, DatFile.FileType.Cookies);
				foreach (CacheContext.CacheItem item in items)
				{
					file.DeleteCookie((DatProfile.DatCookie)item);
				}
			}
			catch (Exception ex)
			{
				FileHelper.Log(new object[] { ex });
			}
			finally
			{
				if (file != null)
				{
					file.SaveAndClose(this.Context);
				}
			}
			return 0;
		}

		public override int DeleteHost(CacheContext.HostFilter host)
		{
			DatFile file = null;
			try
			{
				file = new DatFile(this.FullPath() + "\\cookies4.dat", FileAccess.ReadWrite, DatFile.FileType.Cookies);
				file.DeleteHost(host);
			}
			catch (Exception ex)
			{
				FileHelper.Log(new object[] { ex });
			}
			finally
			{
				if (file != null)
				{
					file.SaveAndClose(this.Context);
				}
			}
			return 0;
		}

		/// <summary>
		/// A DateTime record matches every history record visited on the same calendar day, and a
		/// CacheEntry matches on exact title and url. Records are applied in turn, each pass
		/// re-splitting the text the previous one left. The third line of a block is read as Unix
		/// seconds. Lines after the last full four-line block are not carried into the output.
		/// </summary>
		private bool RemoveHistoryRecords(params object[] records)
		{
			string path = this.FullPath() + "\\global_history.dat";
			Regex number = new Regex("^[0-9]+$");
			Regex signedNumber = new Regex("^-?[0-9]+$");
			string content = FileHelper.ReadAllText(path);
			foreach (object record in records)
			{
				// Blank lines are kept, so a record with an empty title keeps the four-line framing.
				string[] lines = FileHelper.SplitLines(content, false);
				StringBuilder kept = new StringBuilder();
				for (int i = 0; i + 3 < lines.Length; i += 4)
				{
					// Parsing stops at the first malformed block; that block and everything after
					// it are written back as they were.
					if (!number.IsMatch(lines[i + 2]) || !signedNumber.IsMatch(lines[i + 3]))
					{
						kept.Append(string.Join("\n", lines, i, lines.Length - i));
						break;
					}
					bool matches = false;
					if (record is DateTime)
					{
						DateTime day = (DateTime)record;
						DateTime visited = FileHelper.FromUnixTime((double)int.Parse(lines[i + 2]));
						// Comparing Year as well as DayOfYear keeps day 40 of one year from
						// matching day 40 of another.
						matches = visited.Year == day.Year && visited.DayOfYear == day.DayOfYear;
					}
					else if (record is CacheContext.CacheEntry)
					{
						CacheContext.CacheEntry entry = (CacheContext.CacheEntry)record;
						matches = lines[i] == entry.Title && lines[i + 1] == entry.Url;
					}
					if (!matches)
					{
						for (int j = i; j <= i + 3; j++)
						{
							kept.Append(lines[j] + "\n");
						}
					}
				}
				content = kept.ToString();
			}
			return this.Context.WriteFile(path, content);
		}

		public override int DeleteOlderThan(DateTime day)
		{
			if (!this.RemoveHistoryRecords(day.ToUniversalTime()))
			{
				return -1;
			}
			return 1;
		}

		/// <summary>
		/// typed_history.xml is deleted on every call and its result ignored; no entries delete all
		/// of global_history.dat, otherwise only matching records go.
		/// </summary>
		public override int DeleteEntries(params CacheContext.CacheEntry[] entries)
		{
			this.Context.DeleteFile(this.FullPath() + "\\typed_history.xml");
			if (entries.Length == 0)
			{
				if (!this.Context.DeleteFile(this.FullPath() + "\\global_history.dat"))
				{
					return -1;
				}
				return 1;
			}
			else
			{
				if (this.RemoveHistoryRecords(entries))
				{
					return 1;
				}
				return -1;
			}
		}

		/// <summary>
		/// Failures are logged and give an empty array rather than null.
		/// </summary>
		public override CacheContext.CacheItem[] GetItems()
		{
			DatProfile.DatCookie[] cookies = null;
			DatFile file = null;
			try
			{
				file = new DatFile(this.FullPath() + "\\cookies4.dat", FileAccess.Read, DatFile.FileType.Cookies);
				cookies = file.ReadCookies();
			}
			catch (Exception ex)
			{
				FileHelper.Log(new object[] { ex });
			}
			finally
			{
				if (file != null)
				{
					file.Close();
				}
			}
			if (cookies != null)
			{
				return cookies;
			}
			return new DatProfile.DatCookie[0];
		}

		/// <summary>
		/// Stops at the first malformed block, returning only the entries before it; no Id is set,
		/// since deletion here matches on title and url.
		/// </summary>
		public override CacheContext.CacheEntry[] GetEntries()
		{
			List<CacheContext.CacheEntry> list = new List<CacheContext.CacheEntry>();
			Regex number = new Regex("^[0-9]+$");
			Regex signedNumber = new Regex("^-?[0-9]+$");
			string[] lines = FileHelper.ReadLines(this.FullPath() + "\\global_history.dat", false);
			for (int i = 0; i + 3 < lines.Length; i += 4)
			{
				if (!number.IsMatch(lines[i + 2]) || !signedNumber.IsMatch(lines[i + 3]))
				{
					break;
				}
				CacheContext.CacheEntry entry = new CacheContext.CacheEntry();
				entry.Title = lines[i];
				entry.Url = lines[i + 1];
				entry.LastVisit = FileHelper.FromUnixTime((double)int.Parse(lines[i + 2]));
				list.Add(entry);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Deletes five fixed folders under AlternateFullPath, checking cancellation before each:
		/// cancelling returns false at once, while a failed deletion sets false but the rest are
		/// still tried.
		/// </summary>
		public override bool CleanFolder(params string[] folders)
		{
			bool result = true;
			string[] paths = new string[]
			{
				this.AlternateFullPath() + "\\application_cache",
				this.AlternateFullPath() + "\\cache",
				this.AlternateFullPath() + "\\icons",
				this.AlternateFullPath() + "\\temporary_downloads",
				this.AlternateFullPath() + "\\thumbnails"
			};
			foreach (string path in paths)
			{
				if (FileHelper.IsCancelled())
				{
					return false;
				}
				if (!this.Context.DeleteFolder(path, true))
				{
					result = false;
				}
			}
			return result;
		}
	}
}
