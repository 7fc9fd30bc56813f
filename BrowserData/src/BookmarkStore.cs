using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace BrowserData
{
    /// <summary>
    /// A property-list bookmark file (Bookmarks.plist): folders (WebBookmarkTypeList) hold their
    /// bookmarks and subfolders in Children; a bookmark (WebBookmarkTypeLeaf) has URLString.
    /// </summary>
    public class BookmarkStore
    {
        private readonly PlistDocument _document;
        private readonly bool _readOnly;
        private bool _changed;

        public BookmarkStore(string path, FileAccess mode)
        {
            this._document = new PlistDocument(path);
            this._readOnly = mode == FileAccess.Read;
        }

        /// <summary>Deletes the bookmarks of every host but the kept ones, and folders left empty when asked.</summary>
        public void ApplyHostFilter(CacheContext.HostFilter[] keep, bool removeEmpty)
        {
            this.Prune(this._document.DocumentElement["dict"], keep, removeEmpty);
        }

        /// <summary>True when the folder has no children left after pruning.</summary>
        private bool Prune(XmlNode folder, CacheContext.HostFilter[] keep, bool removeEmpty)
        {
            XmlNode children = PlistDocument.GetValue(folder, "Children");
            if (children == null)
            {
                return true;
            }
            foreach (XmlNode child in new List<XmlNode>(children.ChildNodes.Cast<XmlNode>()))
            {
                XmlNode type = PlistDocument.GetValue(child, "WebBookmarkType");
                bool remove = false;
                if (type != null && type.InnerText == "WebBookmarkTypeList")
                {
                    remove = this.Prune(child, keep, removeEmpty) && removeEmpty;
                }
                else if (type != null && type.InnerText == "WebBookmarkTypeLeaf")
                {
                    XmlNode url = PlistDocument.GetValue(child, "URLString");
                    CacheContext.HostFilter host = new CacheContext.HostFilter(url == null ? "" : url.InnerText);
                    remove = true;
                    foreach (CacheContext.HostFilter filter in keep)
                    {
                        if (host.CompareTo(filter) == 0)
                        {
                            remove = false;
                        }
                    }
                }
                if (remove)
                {
                    children.RemoveChild(child);
                    this._changed = true;
                }
            }
            return children.SelectNodes("dict").Count == 0;
        }

        public void Save(FileWriter writer)
        {
            if (!this._readOnly && this._changed)
            {
                this._document.Save(writer);
            }
        }
    }
}
