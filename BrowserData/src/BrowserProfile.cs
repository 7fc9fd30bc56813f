namespace BrowserData
{
    /// <summary>
    /// One browser profile of a user: the profile folder and its second root, the local copy where
    /// the browser keeps its cache (the same folder when the browser has only one).
    /// </summary>
    public class BrowserProfile
    {
        public readonly string Path;
        public readonly string AlternatePath;

        public BrowserProfile(string path, string alternatePath)
        {
            this.Path = path;
            this.AlternatePath = alternatePath;
        }
    }
}
