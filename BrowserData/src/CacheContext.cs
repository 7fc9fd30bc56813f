using System;
using System.IO;
using System.Text;

namespace BrowserData
{
    /// <summary>
    /// The file operations of one browser cleaning run: files and folders go through the run's file
    /// manager (secure deletion as the options set it, each file in the clean log), and changed
    /// browser files are written back in place.
    /// </summary>
    public class CacheContext : FileWriter
    {
        private readonly CFilesM _files;

        public CacheContext(CFilesM files)
        {
            this._files = files;
        }

        public bool DeleteFile(string path)
        {
            return this._files.RemoveFile(path) == WelbeTix.OK;
        }

        public bool DeleteFolder(string path, bool deleteSelf)
        {
            return this._files.RemoveFolder(path, deleteSelf) == WelbeTix.OK;
        }

        public bool WriteFile(string path, string text)
        {
            return this.WriteAllBytes(path, new UTF8Encoding(false).GetBytes(text));
        }

        public bool WriteAllBytes(string path, byte[] data)
        {
            try
            {
                File.WriteAllBytes(path, data);
                FileLogger.LogFormatted(WDLogLevel.ll_Highlight, "Rewritten: '{0}'", path);
                return true;
            }
            catch (Exception e)
            {
                FileHelper.LogWarning(e);
                return false;
            }
        }

        /// <summary>
        /// A host, domain or URL that browser data is kept or deleted for. A leading "." or "*."
        /// takes in every subdomain as well.
        /// </summary>
        public class HostFilter
        {
            public readonly string HostName;
            public readonly bool IncludeSubdomains;

            public HostFilter(string urlOrHost)
            {
                string host = urlOrHost.Trim().ToLowerInvariant();
                Uri uri;
                if (host.Contains("://") && Uri.TryCreate(host, UriKind.Absolute, out uri))
                {
                    host = uri.Host;
                }
                this.HostName = host;
                this.IncludeSubdomains = host.StartsWith(".") || host.StartsWith("*.");
            }

            public string GetDomain()
            {
                return this.HostName.TrimStart('*').TrimStart('.');
            }

            /// <summary>0 when this host is the filter's domain, or one of its subdomains when the filter takes them in.</summary>
            public int CompareTo(HostFilter filter)
            {
                string domain = this.GetDomain(), other = filter.GetDomain();
                if (filter.IncludeSubdomains && domain.EndsWith("." + other))
                {
                    return 0;
                }
                return string.CompareOrdinal(domain, other);
            }
        }

        /// <summary>A cookie.</summary>
        public class CacheItem
        {
            public HostFilter Host;
            public string Name;
            public string Value;
            public string Path;
            public DateTime Expires;
        }

        /// <summary>A history entry.</summary>
        public class CacheEntry
        {
            public uint Id;
            public string Url;
            public string Title;
            public DateTime LastVisit;
        }
    }
}
