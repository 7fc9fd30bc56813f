namespace EVVELOR
{
    /// <summary>
    /// How the options window opens: for one client (its licence decides what is shown) or for
    /// bulk option sets.
    /// </summary>
    public class StartArgs_FrmOptions
    {
        public OptionsMode optionsMode;
        public string formTitle;
        public LicenseInfo licenseInfo;
        public CClientExport cx;
    }
}
