using System.Collections.Generic;
using Microsoft.Win32;

namespace RenroVio
{
    /// <summary>
    /// The installed browsers as Windows registers them for the Start menu
    /// (HKLM\SOFTWARE\Clients\StartMenuInternet): one key per browser, its name as default value.
    /// </summary>
    public class InstalledBrowsers : IBrowserLookup
    {
        IEnumerable<InstalledBrowser> IBrowserLookup.LookUpAll()
        {
            List<InstalledBrowser> browsers = new List<InstalledBrowser>();
            using (RegistryKey clients = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet"))
            {
                if (clients != null)
                {
                    foreach (string name in clients.GetSubKeyNames())
                    {
                        using (RegistryKey browser = clients.OpenSubKey(name))
                        {
                            InstalledBrowser b = new InstalledBrowser();
                            b.longName = (browser.GetValue(null) as string) ?? name;
                            browsers.Add(b);
                        }
                    }
                }
            }
            return browsers;
        }
    }
}
