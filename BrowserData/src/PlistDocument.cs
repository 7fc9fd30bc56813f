using System.Xml;

namespace BrowserData
{
    /// <summary>
    /// An XML property list file: dict elements hold key elements, each followed by its value.
    /// </summary>
    public class PlistDocument : XmlDocument
    {
        private readonly string _path;

        public PlistDocument(string path)
        {
            this._path = path;
            // The DOCTYPE names a DTD on the web; it is not fetched.
            this.XmlResolver = null;
            this.Load(path);
        }

        /// <summary>The value element of key in dict, or null.</summary>
        public static XmlNode GetValue(XmlNode dict, string key)
        {
            foreach (XmlNode node in dict.ChildNodes)
            {
                if (node.LocalName == "key" && node.InnerText == key)
                {
                    return node.NextSibling;
                }
            }
            return null;
        }

        public bool Save(FileWriter writer)
        {
            return writer.WriteAllBytes(this._path, new System.Text.UTF8Encoding(false).GetBytes(this.OuterXml));
        }
    }
}
