using System.Collections.Generic;

namespace RenroVio
{
    /// <summary>
    /// Finds the web browsers installed on this machine.
    /// </summary>
    public interface IBrowserLookup
    {
        IEnumerable<InstalledBrowser> LookUpAll();
    }
}
