/*
 * Serializable containers for a backup of client and server state: registration data, option sets,
 * per-user option files and paired schedule or group entries. CBackupData bundles one of each
 * section, and its do* flags mark which sections take part. The constructors create their lists
 * and sub-objects, so a new instance has empty collections rather than nulls.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

[Serializable()]
public class CBackupInfo
{
    public CVersionData versionData;
    public WDApps targetApp;
}

[Serializable()]
public class CBackupClientRegistration
{
    public string appGUID;
    public string appRSAKey;
    public string hsData;
}

[Serializable()]
public class CUserOptionFile
{
    public string userName;
    public string fileName;
    public COptionData_Live OptionData;
}

[Serializable()]
public class CBackupClientOptions
{
	public List<COptionData_Live> system;
    public List<CUserOptionFile> users;
    public List<CPair> scheduledConfigs;
	
	public CBackupClientOptions()
	{
		system = new List<COptionData_Live>();
        users = new List<CUserOptionFile>();
        scheduledConfigs = new List<CPair>();
	}
}

[Serializable()]
public class CBackupServerRegistration
{
    public string wmsGUID;
    public string wmsRSAKeys;
    public string keyCode;
}

[Serializable()]
public class CBackupServerOptions
{
    public List<COptionData_Live> serverOptions;
    public List<CPair> clientGroups;
	
	public CBackupServerOptions()
	{
        serverOptions = new List<COptionData_Live>();
		clientGroups = new List<CPair>();
	}
}

[Serializable()]
public class CBackupData
{
    public Boolean doClientRegistration;
    public Boolean doClientOptions;
	public Boolean doServerRegistration;
	public Boolean doServerOptions;
	/// <summary>
	/// The constructor does not set this flag, so it keeps the default value false.
	/// </summary>
	public Boolean doServerClientBackups;

    public CBackupInfo info;
    public CBackupClientRegistration clientRegistration;
    public CBackupClientOptions clientOptions;
    public CBackupServerRegistration serverRegistration;
    public CBackupServerOptions serverOptions;
    public string domainNameUnderscoreMachineName;
	
	/// <summary>
	/// info, clientRegistration and serverRegistration start as new objects whose string fields are
	/// null, and domainNameUnderscoreMachineName stays null.
	/// </summary>
	public CBackupData()
	{
        doClientRegistration = false;
        doClientOptions = false;
		doServerRegistration = false;
		doServerOptions = false;
        info = new CBackupInfo();
        clientRegistration = new CBackupClientRegistration();
        clientOptions = new CBackupClientOptions();
        serverRegistration = new CBackupServerRegistration();
        serverOptions = new CBackupServerOptions();
	}
}
