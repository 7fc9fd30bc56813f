using System;
using System.Collections.Generic;
using WDBase;

/// <summary>
/// The service's options: system and per-account options with their scheduled configurations.
/// </summary>
[Serializable]
public class COptions_Client : COptions_Base
{
    public COptions_Client(bool readOnly, string folderOptions, string bulkSetName)
        : base(OptionsMode.System, readOnly, folderOptions, bulkSetName)
    {
    }

    /// <summary>The proxy to use for web requests: whether one is set, its name and port.</summary>
    public void GetProxyAndLoginDetails(out bool useProxy, out string proxy, out int port)
    {
        proxy = null;
        port = 0;
        Get(GeneralTokens.HTTP_PROXY, out useProxy);
        if (useProxy)
        {
            Get(GeneralTokens.HTTP_PROXY_NAME, out proxy);
            Get(GeneralTokens.HTTP_PROXY_PORT, out port);
        }
    }

    /// <summary>The auto-clean-at-logoff flag of every account that has options of its own.</summary>
    public void GetUserFlags(out SortedList<string, bool> flags)
    {
        flags = new SortedList<string, bool>(StringComparer.CurrentCultureIgnoreCase);
        foreach (string account in _scheduledConfigs.Keys)
        {
            bool flag;
            DefautToken<bool>(UTokens.AUTO_CLEAN_LOGOFF, out flag, account);
            flags[account] = flag;
        }
    }

    /// <summary>The configurations known for each account.</summary>
    public void GetAccountsAndConfigs(out CAccountsAndConfigs accountsAndConfigs)
    {
        accountsAndConfigs = new CAccountsAndConfigs();
        using (LockScope lc = LockScope.Acquire(_oLock))
        {
            foreach (KeyValuePair<string, WD_A_OPTIONDATA_LIVE> account in _usersl)
            {
                accountsAndConfigs.accountsAndConfigs[account.Key] = new List<string>(account.Value.Keys);
            }
        }
    }

    public void ExportBackup(ref CBackupData backupData)
    {
        using (LockScope lc = LockScope.Acquire(_oLock))
        {
            backupData.clientOptions = new CBackupClientOptions();
            backupData.clientOptions.system.AddRange(_sysl.Values);
            foreach (KeyValuePair<string, WD_A_OPTIONDATA_LIVE> account in _usersl)
            {
                foreach (COptionData_Live section in account.Value.Values)
                {
                    CUserOptionFile file = new CUserOptionFile();
                    file.userName = account.Key;
                    file.fileName = section.section;
                    file.OptionData = section;
                    backupData.clientOptions.users.Add(file);
                }
            }
            foreach (KeyValuePair<string, string> config in _scheduledConfigs)
            {
                CPair pair = new CPair();
                pair.k = config.Key;
                pair.v = config.Value;
                backupData.clientOptions.scheduledConfigs.Add(pair);
            }
        }
    }

    /// <summary>Restores the options of a backup and saves them.</summary>
    public WelbeTix ImportBackup(CBackupData backupData)
    {
        COptionsBucket_DataOnly bucket;
        GetOptions_DataOnly(out bucket);
        foreach (COptionData_Live section in backupData.clientOptions.system)
        {
            bucket.sysl[section.section] = section;
        }
        foreach (CUserOptionFile file in backupData.clientOptions.users)
        {
            if (!bucket.usersl.ContainsKey(file.userName))
            {
                bucket.usersl[file.userName] = new WD_A_OPTIONDATA_LIVE();
            }
            bucket.usersl[file.userName][file.fileName] = file.OptionData;
        }
        foreach (CPair pair in backupData.clientOptions.scheduledConfigs)
        {
            bucket.scheduledConfigs[pair.k] = pair.v;
        }
        return SetOptions(ref bucket);
    }
}
