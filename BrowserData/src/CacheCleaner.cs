using System;
using System.Collections.Generic;
using System.IO;

namespace BrowserData
{
    /// <summary>
    /// A browser's cleaner for one profile: history entries, cookies (items), bookmarks, downloads,
    /// form data and the cache folder. Context must be set before any delete.
    /// </summary>
    public abstract class CacheCleaner
    {
        private readonly BrowserProfile _profile;

        /// <summary>The cache index file that marks a folder as this browser's cache.</summary>
        public string FilePattern;

        public CacheContext Context;

        protected CacheCleaner(BrowserProfile profile)
        {
            this._profile = profile;
        }

        public string FullPath()
        {
            return this._profile.Path;
        }

        public string AlternateFullPath()
        {
            return this._profile.AlternatePath;
        }

        public abstract void ApplyHostFilter(CacheContext.HostFilter[] keep, bool removeEmpty);

        /// <summary>Folders mapped to the name patterns of their files that belong to the history.</summary>
        public abstract Dictionary<string, string[]> GetFilePatterns();

        public abstract int DeleteItems(params CacheContext.CacheItem[] items);

        public abstract int DeleteHost(CacheContext.HostFilter host);

        public abstract int DeleteOlderThan(DateTime day);

        /// <summary>No entries deletes the whole history.</summary>
        public abstract int DeleteEntries(params CacheContext.CacheEntry[] entries);

        /// <summary>Clears the downloads list.</summary>
        public abstract int DeleteAllItems();

        /// <summary>Clears form data and saved logins.</summary>
        public abstract int DeleteAllEntries();

        public abstract CacheContext.CacheItem[] GetItems();

        public abstract CacheContext.CacheEntry[] GetEntries();

        public virtual string GetFolderPath()
        {
            return this.AlternateFullPath() + "\\Cache";
        }

        /// <summary>
        /// Deletes the cookies of the included hosts (all hosts when none are listed) except those of
        /// the excluded ones.
        /// </summary>
        public virtual int DeleteItemsExcept(CacheContext.HostFilter[] included, CacheContext.HostFilter[] excluded)
        {
            List<CacheContext.CacheItem> list = new List<CacheContext.CacheItem>();
            foreach (CacheContext.CacheItem item in this.GetItems())
            {
                if (item.Host != null && (included.Length == 0 || Matches(item.Host, included)) && !Matches(item.Host, excluded))
                {
                    list.Add(item);
                }
            }
            return list.Count == 0 ? 0 : this.DeleteItems(list.ToArray());
        }

        /// <summary>Deletes the entries visited in the last days (all when days is 0 or less), except those of kept hosts.</summary>
        public virtual int DeleteEntriesOlderThan(CacheContext.HostFilter[] keep, int days)
        {
            return this.DeleteEntriesByAge(keep, days, true);
        }

        /// <summary>Deletes the entries at least days old (all when days is 0 or less), except those of kept hosts.</summary>
        public virtual int DeleteEntriesNewerThan(CacheContext.HostFilter[] keep, int days)
        {
            return this.DeleteEntriesByAge(keep, days, false);
        }

        private int DeleteEntriesByAge(CacheContext.HostFilter[] keep, int days, bool recent)
        {
            List<CacheContext.CacheEntry> list = new List<CacheContext.CacheEntry>();
            foreach (CacheContext.CacheEntry entry in this.GetEntries())
            {
                double age = (DateTime.UtcNow - entry.LastVisit).TotalDays;
                if ((days <= 0 || (recent ? age <= days : age >= days)) && !Matches(new CacheContext.HostFilter(entry.Url ?? ""), keep))
                {
                    list.Add(entry);
                }
            }
            return list.Count == 0 ? 0 : this.DeleteEntries(list.ToArray());
        }

        private static bool Matches(CacheContext.HostFilter host, CacheContext.HostFilter[] filters)
        {
            foreach (CacheContext.HostFilter filter in filters)
            {
                if (host.CompareTo(filter) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Empties the given folders, or the cache folder, each when it holds the cache index file
        /// (FilePattern) that marks it as this browser's cache.
        /// </summary>
        public virtual bool CleanFolder(params string[] folders)
        {
            bool result = true;
            foreach (string folder in folders.Length > 0 ? folders : new string[] { this.GetFolderPath() })
            {
                if (FileHelper.IsCancelled())
                {
                    return false;
                }
                if (File.Exists(folder + "\\" + this.FilePattern) && !this.Context.DeleteFolder(folder, false))
                {
                    result = false;
                }
            }
            return result;
        }
    }
}
