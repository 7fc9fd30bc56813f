namespace RenroVio
{
    /// <summary>
    /// An installed web browser, by the name it registers.
    /// </summary>
    public class InstalledBrowser
    {
        public string longName;
    }
}
