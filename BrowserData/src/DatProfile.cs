namespace BrowserData
{
    /// <summary>
    /// The profile of a browser that keeps its data in .dat files; its cookies are read from and
    /// deleted in cookies4.dat as DatCookie records.
    /// </summary>
    public class DatProfile : BrowserProfile
    {
        public DatProfile(string path, string alternatePath) : base(path, alternatePath)
        {
        }

        public class DatCookie : CacheContext.CacheItem
        {
        }
    }
}
