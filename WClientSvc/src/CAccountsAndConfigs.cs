using System;
using System.Collections.Generic;

/// <summary>
/// The option configurations saved for each account, as the control panel lists them.
/// </summary>
[Serializable]
public class CAccountsAndConfigs
{
    public Dictionary<string, List<string>> accountsAndConfigs = new Dictionary<string, List<string>>();
}
