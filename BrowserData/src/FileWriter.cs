namespace BrowserData
{
    /// <summary>
    /// Where a browser store writes its changed bytes back (CacheFileStream.Save).
    /// </summary>
    public interface FileWriter
    {
        bool WriteAllBytes(string path, byte[] data);
    }
}
