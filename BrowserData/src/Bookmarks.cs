using System;
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using BrowserData;

namespace BrowserData
{
	class BookmarkFile
	{
		private static readonly Regex KeyValuePattern = new Regex("^(.+?)=(.*)");
		private static readonly Regex MarkerPattern = new Regex("^#.+");
		private const string FolderMarker = "#FOLDER";
		private const string UrlMarker = "#URL";
		private const string EndMarker = "-";
		private const string EmptyValue = "";

		class BookmarkEntry : Dictionary<string, string>
		{
			public readonly string Header;

			public BookmarkEntry(string value)
			{
				this.Header = value;
			}
		}

		class BookmarkFolder : BookmarkEntry
		{
			public List<BookmarkEntry> Children = new List<BookmarkEntry>();

			public BookmarkFolder() : base(FolderMarker) { }
		}

		class BookmarkUrl : BookmarkEntry
		{
			public CacheContext.HostFilter BuildRecord()
			{
				string v;
				if (this.TryGetValue("URL", out v))
				{
					return new CacheContext.HostFilter(v);
				}
				else
				{
					return new CacheContext.HostFilter(EmptyValue);
				}
			}

			public BookmarkUrl() : base(UrlMarker) { }
		}

		List<string> unknownLines;
		string[] sourceLines;
		int position;
		List<BookmarkEntry> items;
		int lineCount;

		public BookmarkFile(string text)
		{
			unknownLines = new List<string>();
			sourceLines = FileHelper.SplitLines(text, true);

			lineCount = sourceLines.Length;
			position = 0;

			items = new List<BookmarkEntry>();
			var item = this.ReadEntry(true);
			while (item != null)
			{
				items.Add(item);
				item = this.ReadEntry(true);
			}
		}

		BookmarkEntry ReadEntry(bool root)
		{
			while (position < lineCount)
			{
				var s = sourceLines[position].Trim();
				position++;

				BookmarkEntry item = null;
				// Ignore Empty line
				if (string.IsNullOrEmpty(s))
				{
					continue;
				}
				else if (s == FolderMarker)
				{
					item = new BookmarkFolder();
				}
				else if (s == UrlMarker)
				{
					item = new BookmarkUrl();
				}
				else if (s == EndMarker)
				{
					// A "-" at top level has no folder to close, so it is skipped instead of
					// ending the whole file read.
					if (root)
					{
						// Ignore empty line in root folder
						continue;
					}

					// End marker of subfolder or multiline
					return null;
				}
				else
				{
					if (MarkerPattern.IsMatch(s))
					{
						// Unknown element, ignore it
						item = new BookmarkEntry(s);
					}
					else
					{
						// Unknown lines
						if (root)
						{
							// Save unknown lines, but only root
							// Ignores it in subfolder.
							unknownLines.Add(s);
						}

						continue;
					}
				}

				// Continue to next line
				this.ReadProperties(item);

				if (item is BookmarkFolder)
				{
					// Subfolder
					var subitem = this.ReadEntry(false);
					while (subitem != null)
					{
						((BookmarkFolder)item).Children.Add(subitem);
						subitem = this.ReadEntry(false);
					}
				}

				return item;
			}

			return null;
		}

		BookmarkEntry ReadProperties(BookmarkEntry item)
		{
			var property = this.ReadProperty();
			// ReadProperty signals the end of a property run with a null key, so a line that is
			// neither blank nor "key=value" stops the loop and is left for ReadEntry to classify.
			while (property.Key != null)
			{
				item.Add(property.Key, property.Value);
				property = this.ReadProperty();
			}
			return item;
		}

		KeyValuePair<string, string> ReadProperty()
		{
			KeyValuePair<string, string> kv;
			while (position < lineCount)
			{
				var s = sourceLines[position].Trim();
				if(string.IsNullOrEmpty(s))
				{
					position++;
					continue;
				}

				var m = KeyValuePattern.Match(s);
				if (m.Success)
				{
					position++;
					var k = m.Groups[1].Value.Trim();
					var v = m.Groups[2].Value.Trim();
					kv = new KeyValuePair<string, string>(k, v);
					return kv;
				}
				// Leaves position on the non-matching line so the next ReadEntry sees it, for
				// example a following "#URL" marker or a "-" end marker.
				break;
			}

			// Root or unknown format
			return new KeyValuePair<string, string>(null, null);
		}

		string Format(object o)
		{
			var sb = new StringBuilder();

			if (o is KeyValuePair<string, string>)
			{
				// Plain Text
				var lines = (KeyValuePair<string, string>)o;
				sb.Append("\t" + lines.Key + "=" + lines.Value);
			}
			else if (o is BookmarkEntry)
			{
				var item = (BookmarkEntry)o;

				// Item
				sb.Append(item.Header);
				sb.Append(System.Environment.NewLine);
				foreach (var lines in item)
				{
					sb.Append(this.Format(lines));
				}

				if (item is BookmarkFolder)
				{
					// Folder
					sb.Append(System.Environment.NewLine);
					foreach (var inner in ((BookmarkFolder)item).Children)
					{
						sb.Append(this.Format(inner));
					}
					// Closes the folder with the same "-" end marker that ReadEntry stops on, so a
					// written file reads back with the same nesting.
					sb.Append("-");
				}

				sb.Append(System.Environment.NewLine);
			}
			sb.Append(System.Environment.NewLine);

			return sb.ToString();
		}

		public string Serialize()
		{
			var sb = new StringBuilder();
			foreach (var line in unknownLines)
			{
				sb.Append(line);
				sb.Append(System.Environment.NewLine);
			}

			sb.Append(System.Environment.NewLine);
			foreach (var item in items)
			{
				sb.Append(this.Format(item));
			}

			return sb.ToString();
		}

		/// <summary>
		/// 删除不在列表中的记录
		/// </summary>
		/// <param name="urls">要保留的记录</param>
		/// <param name="isLike">是否删除空文件夹</param>
		public void PruneEntries(CacheContext.HostFilter[] urls, bool isLike)
		{
			// l is cached so that the loop bound can be lowered together with i after each
			// removal.
			for (int i = 0, l = this.items.Count; i < l; i++)
			{
				if (this.PruneEntry(this.items, this.items[i], urls, isLike))
				{
					// A successful removal shifts the next entry into index i and shortens the
					// list, so both the index and the bound step back by one.
					i--;
					l--;
				}
			}
		}

		bool PruneEntry(List<BookmarkEntry> parent, BookmarkEntry item, CacheContext.HostFilter[] urls, bool isLike)
		{
			if (item is BookmarkFolder)
			{
				var subs = ((BookmarkFolder)item).Children;
				for (int i = 0, l = subs.Count; i < l; i++)
				{
					if (this.PruneEntry(subs, subs[i], urls, isLike))
					{
						i--;
						l--;
					}
				}

				// Children are pruned first, so a folder emptied by that pruning is also removed
				// in the same pass.
				if (isLike)
				{
					// Empty folder handler
					// Hide Folder
					var isEmptyFolder = true;
					foreach (var itemx in subs)
					{
						// Only folders and URLs count as content; a folder holding just unknown
						// "#..." entries still counts as empty and is removed.
						if (itemx is BookmarkFolder || itemx is BookmarkUrl)
						{
							isEmptyFolder = false;
							break;
						}
					}
					if (isEmptyFolder)
					{
						return parent.Remove(item);
					}
				}
			}
			else if (item is BookmarkUrl)
			{
				var URI = ((BookmarkUrl)item).BuildRecord();
				var hide = true;
				// A URL entry is kept only when it compares equal to some filter; an entry with no
				// "URL" property is compared as an empty host.
				foreach (CacheContext.HostFilter url in urls)
				{
					if (URI.CompareTo(url) == 0)
					{
						hide = false;
						break;
					}
				}

				if (hide)
				{
					return parent.Remove(item);
				}
			}
			return false;
		}
	}

	public class SafariBrowser : CacheCleaner // plist
	{
		public SafariBrowser(BrowserProfile browser) : base(browser)
		{
			this.FilePattern = "Cache.db";
		}

		public override void ApplyHostFilter(CacheContext.HostFilter[] filters, bool isLike)
		{
			// Bookmarks.plist
			var path = this.FullPath() + "\\Bookmarks.plist";
			// With no filters and isLike set, the whole bookmark file is removed instead of being
			// parsed; with no filters and isLike unset, parsing still runs.
			if (filters.Length == 0)
			{
				if (isLike)
				{
					// 删除全部书签
					this.Context.DeleteFile(path);
					return;
				}
			}

			BookmarkStore bm = null;
			try
			{
				bm = new BookmarkStore(path, System.IO.FileAccess.ReadWrite);
				bm.ApplyHostFilter(filters, isLike);
			}
			catch (Exception E_0)
			{
				FileHelper.LogError(E_0);
			}
			finally
			{
				// The store is finished in finally so the context call runs even when filtering
				// throws.
				if (bm != null)
				{
					bm.Save(this.Context);
				}
			}
		}

		public override Dictionary<string, string[]> GetFilePatterns()
		{
			var files = new string[] {
				"^LastSession\\.plist$",	// LastSession
				"^TopSites\\.plist$"	// TopSites
			};
			var lists = new Dictionary<string, string[]>(1);
			lists.Add(this.FullPath(), files);
			return lists;
		}

		public override int DeleteItems(params CacheContext.CacheItem[] items)
		{
			int i = -1; // Deleted Records
			// Cookies.plist
			var path = this.FullPath() + "\\Cookies\\Cookies.plist";
			try
			{
				var bc = new PlistDocument(path);
				var nodes = new List<XmlNode>();
				var dicts = bc.GetElementsByTagName("dict");
				foreach (var cookie in items)
				{
					foreach (XmlNode dict in dicts)
					{
						var N = 0;
						var keys = dict.ChildNodes;
						// A plist dict alternates key and value elements, so j skips past the
						// value after each key/value pair it matches.
						for (int j = 0, k = keys.Count; j < k; j++)
						{
							var key = keys[j];
							var next = key.NextSibling;
							if (key.NodeType == XmlNodeType.Element
								&& key.LocalName == "key"
								&& next != null && next.LocalName != "key")
							{
								var lhs = key.InnerText.Trim().ToLower();
								var rhs = next.InnerText.Trim();
								j++;
								switch (lhs)
								{
									case "domain":
										if (cookie.Host.HostName == rhs)
										{
											N++;
										}
										break;

									case "name":
										if (cookie.Name == rhs)
										{
											N++;
										}
										break;

									case "path":
										if (cookie.Path == rhs)
										{
											N++;
										}
										break;

									case "value":
										if (cookie.Value == rhs)
										{
											N++;
										}
										break;
								}
							}
						}
						// A dict is taken only when domain, name, path and value all match, giving
						// four hits; missing or different fields leave it in place.
						if (N == 4)
						{
							nodes.Add(dict);
						}
					}
				}
				// The return value is the count of removed dicts, 0 when nothing matched, and -1
				// if reading or saving failed.
				if ((i = nodes.Count) > 0)
				{
					foreach (var item in nodes)
					{
						item.ParentNode.RemoveChild(item);
					}

					bc.Save(this.Context);
				}
			}
			catch (Exception E_0)
			{
				FileHelper.LogError(E_0);
				i = -1;
			}

			return i;
		}

		public override int DeleteHost(CacheContext.HostFilter host)
		{
			var path = this.FullPath() + "\\Cookies\\Cookies.plist";
			var nodes = new List<XmlNode>();
			try
			{
				var bc = new PlistDocument(path);
				var dicts = bc.GetElementsByTagName("dict");
				foreach (XmlNode dict in dicts)
				{
					var keys = dict.ChildNodes;
					for (int j = 0, k = keys.Count; j < k; j++)
					{
						var key = keys[j];
						var next = key.NextSibling;
						if (key.NodeType == XmlNodeType.Element
							&& key.LocalName == "key"
							&& next != null && next.LocalName != "key")
						{
							var lhs = key.InnerText.Trim().ToLower();
							var rhs = next.InnerText.Trim();
							j++;
							if (lhs == "domain")
							{
								if (host.HostName == rhs)
								{
									nodes.Add(dict);
								}
								// Stops scanning this dict after its first domain key, whether or
								// not it matched.
								break;
							}
						}
					}
				}
				if (nodes.Count > 0)
				{
					foreach (var item in nodes)
					{
						item.ParentNode.RemoveChild(item);
					}
					bc.Save(path);
				}
			}
			catch (Exception E_0)
			{
				FileHelper.LogError(E_0);
			}
			// Always reports 0, even when cookies were removed or an error was logged.
			return 0;
		}

		public override int DeleteOlderThan(DateTime time)
		{
			// History.plist
			HistoryStore ib = null;
			try
			{
				ib = new HistoryStore(this.FullPath() + "\\History.plist", System.IO.FileAccess.ReadWrite);
				// The cutoff is converted to UTC before it is handed to the history store.
				ib.DeleteDay(time.ToUniversalTime());
			}
			catch (Exception E_0)
			{
				FileHelper.LogError(E_0);
			}
			finally
			{
				if (ib != null)
				{
					ib.Save(this.Context);
				}
			}
			return 0;
		}

		public override int DeleteEntries(params CacheContext.CacheEntry[] entries)
		{
			// History.plist
			var path = this.FullPath()+ "\\History.plist";
			// An empty list means the whole history file is removed; 1 reports success and -1
			// failure.
			if (entries.Length == 0)
			{
				if (!this.Context.DeleteFile(path))
				{
					return -1;
				}
				else
				{
					return 1;
				}
			}
			else
			{
				HistoryStore ib = null;
				try
				{
					ib = new HistoryStore(path, System.IO.FileAccess.ReadWrite);
					foreach (var i in entries)
					{
						ib.DeleteUrl(i.Url);
					}
				}
				catch (Exception E_0)
				{
					FileHelper.LogError(E_0);
				}
				finally
				{
					if (ib != null)
					{
						ib.Save(this.Context);
					}
				}
			}
			return 0;
		}

		public override int DeleteAllItems()
		{
			if (!this.Context.DeleteFile(this.FullPath() + "\\Downloads.plist"))
			{
				return -1;
			}
			else
			{
				return 1;
			}
		}

		public override int DeleteAllEntries()
		{
			if (!this.Context.DeleteFile(this.FullPath() + "\\Form Values.plist"))
			{
				return -1;
			}
			else
			{
				return 1;
			}
		}


		#region Select
		public override CacheContext.CacheItem[] GetItems()
		{
			var items = new List<CacheContext.CacheItem>();
			try
			{
				var bc = new PlistDocument(this.FullPath() + "\\Cookies\\Cookies.plist");
				var dicts = bc.GetElementsByTagName("dict");
				foreach (XmlNode dict in dicts)
				{
					var cookie = new CacheContext.CacheItem(); // Cookies
					var keys = dict.ChildNodes;
					for (int j = 0, k = keys.Count; j < k; j++)
					{
						var key = keys[j];
						var next = key.NextSibling;
						if (key.NodeType == XmlNodeType.Element
							&& key.LocalName == "key"
							&& next != null && next.LocalName != "key")
						{
							var lhs = key.InnerText.Trim().ToLower();
							var rhs = next.InnerText.Trim();
							j++;
							switch (lhs)
							{
								case "domain":
									cookie.Host = new CacheContext.HostFilter(rhs);
									break;

								case "expires":
									try
									{
										// Session cookies carry no valid expiry, so a parse
										// failure is logged and Expires stays at its default value.
										cookie.Expires = DateTime.ParseExact(rhs, "yyyy-MM-ddTHH:mm:ssZ", null);
									}
									catch (Exception E_0)
									{
										FileHelper.LogError(E_0);
										// Invalid date for Session Cookies
									}
									break;

								case "name":
									cookie.Name = rhs;
									break;

								case "path":
									cookie.Path = rhs;
									break;

								case "value":
									cookie.Value = rhs;
									break;
							}
						}
					}

					// Every dict in the file, including nested ones, becomes a cookie, even when
					// it has none of the expected keys.
					items.Add(cookie);
				}
			}
			catch (Exception E_0)
			{
				FileHelper.LogError(E_0);
			}
			return items.ToArray();
		}

		public override CacheContext.CacheEntry[] GetEntries()
		{
			CacheContext.CacheEntry[] list = null;

			HistoryStore ib = null;
			try
			{
				ib = new HistoryStore(this.FullPath() + "\\History.plist", System.IO.FileAccess.Read);
				list = ib.ReadEntries();
			}
			catch (Exception E_0)
			{
				FileHelper.LogError(E_0);
			}
			finally
			{
				// The read-only path calls Close() to finish the store, while the write paths call
				// Save(Context).
				if (ib != null)
				{
					ib.Close();
				}
			}

			if (list != null)
			{
				return list;
			}

			// An empty array is returned instead of null when the history could not be read.
			return new CacheContext.CacheEntry[] { };
		}

		public override string GetFolderPath()
		{
			return this.AlternateFullPath();
		}
		#endregion
	}

}
