using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BrowserData
{
    /// <summary>
    /// A binary .dat store of the .dat-format browser, read big-endian. cookies4.dat: a header
    /// (file version and application version, uint32 each; the sizes of a record's tag and of its
    /// length, uint16 each), then records: a tag, and unless the tag's top bit is set (a flag, with
    /// nothing after it) a length and that many bytes of fields, which are records themselves. The
    /// domain tree: a domain record (1, name field 0x1E) holds its cookies, paths and subdomains up
    /// to the end-of-domain flag (4); a path record (2, name field 0x1D) holds its cookies up to the
    /// end-of-path flag (5); a cookie record (3) has the fields name 0x10, value 0x11 and expiry 0x12
    /// (Unix seconds). A domain's host is its name after those of the subdomains that hold it
    /// ("www", "example", "com" nested from "com" in).
    /// </summary>
    public class DatFile : CacheFileStream
    {
        public enum FileType
        {
            Cookies
        }

        private class CookieRecord
        {
            public DatProfile.DatCookie Cookie;
            public long Start;
            public long End;
            public bool Removed;
        }

        private readonly int _tagSize;
        private readonly int _lengthSize;
        private readonly List<CookieRecord> _cookies = new List<CookieRecord>();

        public DatFile(string path, FileAccess mode, FileType type) : base(path, mode, true)
        {
            this.ReadUInt32();
            this.ReadUInt32();
            this._tagSize = this.ReadUInt16();
            this._lengthSize = this.ReadUInt16();
            List<string> domains = new List<string>(), paths = new List<string>();
            while (this.CurrentPosition() < this.BaseStream.Length)
            {
                long start = this.CurrentPosition();
                uint tag;
                Dictionary<uint, byte[]> fields = this.ReadRecord(out tag);
                if (tag == (this.FlagBit | 4) && domains.Count > 0)
                {
                    domains.RemoveAt(domains.Count - 1);
                }
                else if (tag == (this.FlagBit | 5) && paths.Count > 0)
                {
                    paths.RemoveAt(paths.Count - 1);
                }
                else if (tag == 1 || tag == 2)
                {
                    (tag == 1 ? domains : paths).Add(Text(fields, tag == 1 ? 0x1Eu : 0x1Du));
                }
                else if (tag == 3)
                {
                    List<string> host = new List<string>(domains);
                    host.Reverse();
                    CookieRecord record = new CookieRecord { Start = start, End = this.CurrentPosition(), Cookie = new DatProfile.DatCookie() };
                    record.Cookie.Host = new CacheContext.HostFilter(string.Join(".", host.ToArray()));
                    record.Cookie.Path = "/" + string.Join("/", paths.ToArray());
                    record.Cookie.Name = Text(fields, 0x10);
                    record.Cookie.Value = Text(fields, 0x11);
                    byte[] expiry;
                    if (fields.TryGetValue(0x12, out expiry))
                    {
                        long seconds = 0;
                        foreach (byte b in expiry)
                        {
                            seconds = (seconds << 8) | b;
                        }
                        record.Cookie.Expires = FileHelper.FromUnixTime(seconds);
                    }
                    this._cookies.Add(record);
                }
            }
        }

        private uint FlagBit
        {
            get { return 1u << (8 * this._tagSize - 1); }
        }

        private static string Text(Dictionary<uint, byte[]> fields, uint tag)
        {
            byte[] bytes;
            return fields.TryGetValue(tag, out bytes) ? Encoding.UTF8.GetString(bytes) : "";
        }

        /// <summary>Reads one record at the current position; its fields by tag, none for a flag.</summary>
        private Dictionary<uint, byte[]> ReadRecord(out uint tag)
        {
            Dictionary<uint, byte[]> fields = new Dictionary<uint, byte[]>();
            tag = this.ReadUIntOfSize(this._tagSize);
            if ((tag & this.FlagBit) != 0)
            {
                return fields;
            }
            long end = this.CurrentPosition() + this.ReadUIntOfSize(this._lengthSize);
            while (this.CurrentPosition() < end)
            {
                uint field = this.ReadUIntOfSize(this._tagSize);
                if ((field & this.FlagBit) == 0)
                {
                    fields[field] = this.ReadBytes(this.ReadUIntOfSize(this._lengthSize), false);
                }
            }
            return fields;
        }

        public DatProfile.DatCookie[] ReadCookies()
        {
            List<DatProfile.DatCookie> list = new List<DatProfile.DatCookie>();
            foreach (CookieRecord record in this._cookies)
            {
                if (!record.Removed)
                {
                    list.Add(record.Cookie);
                }
            }
            return list.ToArray();
        }

        public void DeleteCookie(DatProfile.DatCookie cookie)
        {
            foreach (CookieRecord record in this._cookies)
            {
                CacheContext.CacheItem c = record.Cookie;
                if (c.Host.HostName == cookie.Host.HostName && c.Path == cookie.Path && c.Name == cookie.Name)
                {
                    record.Removed = true;
                }
            }
        }

        public void DeleteHost(CacheContext.HostFilter host)
        {
            foreach (CookieRecord record in this._cookies)
            {
                if (record.Cookie.Host.CompareTo(host) == 0)
                {
                    record.Removed = true;
                }
            }
        }

        /// <summary>Writes the file back without the deleted cookies, if any were deleted, and closes it.</summary>
        public void SaveAndClose(FileWriter writer)
        {
            byte[] data = ((MemoryStream)this.BaseStream).ToArray();
            MemoryStream kept = new MemoryStream();
            long position = 0;
            foreach (CookieRecord record in this._cookies)
            {
                if (record.Removed)
                {
                    kept.Write(data, (int)position, (int)(record.Start - position));
                    position = record.End;
                }
            }
            if (position == 0)
            {
                this.Close();
                return;
            }
            kept.Write(data, (int)position, (int)(data.Length - position));
            this.BaseStream = kept;
            this.Save(writer);
        }
    }
}
