using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace BrowserData
{
    /// <summary>
    /// A property-list history file (History.plist): the dicts of its WebHistoryDates array, each
    /// with the URL under the empty key, a title and lastVisitedDate (seconds since 2001).
    /// </summary>
    public class HistoryStore
    {
        private static readonly DateTime Epoch = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly PlistDocument _document;
        private readonly bool _readOnly;
        private readonly List<XmlNode> _entries = new List<XmlNode>();
        private bool _changed;

        public HistoryStore(string path, FileAccess mode)
        {
            this._document = new PlistDocument(path);
            this._readOnly = mode == FileAccess.Read;
            XmlNode dates = PlistDocument.GetValue(this._document.DocumentElement["dict"], "WebHistoryDates");
            if (dates != null)
            {
                foreach (XmlNode entry in dates.ChildNodes)
                {
                    if (entry.LocalName == "dict")
                    {
                        this._entries.Add(entry);
                    }
                }
            }
        }

        private static CacheContext.CacheEntry Read(XmlNode dict)
        {
            CacheContext.CacheEntry entry = new CacheContext.CacheEntry();
            XmlNode url = PlistDocument.GetValue(dict, ""), title = PlistDocument.GetValue(dict, "title"), visited = PlistDocument.GetValue(dict, "lastVisitedDate");
            entry.Url = url == null ? "" : url.InnerText;
            entry.Title = title == null ? "" : title.InnerText;
            entry.LastVisit = visited == null ? Epoch : Epoch.AddSeconds(double.Parse(visited.InnerText, System.Globalization.CultureInfo.InvariantCulture));
            return entry;
        }

        public CacheContext.CacheEntry[] ReadEntries()
        {
            List<CacheContext.CacheEntry> list = new List<CacheContext.CacheEntry>();
            foreach (XmlNode dict in this._entries)
            {
                list.Add(Read(dict));
            }
            return list.ToArray();
        }

        private void Remove(Predicate<CacheContext.CacheEntry> match)
        {
            foreach (XmlNode dict in this._entries.ToArray())
            {
                if (match(Read(dict)))
                {
                    dict.ParentNode.RemoveChild(dict);
                    this._entries.Remove(dict);
                    this._changed = true;
                }
            }
        }

        /// <summary>Deletes the entries last visited on the (UTC) calendar day of day.</summary>
        public void DeleteDay(DateTime day)
        {
            this.Remove(e => e.LastVisit.Date == day.Date);
        }

        public void DeleteUrl(string url)
        {
            this.Remove(e => e.Url == url);
        }

        /// <summary>Writes the changes back unless the store was opened to read.</summary>
        public void Save(FileWriter writer)
        {
            if (!this._readOnly && this._changed)
            {
                this._document.Save(writer);
            }
        }

        public void Close()
        {
        }
    }
}
