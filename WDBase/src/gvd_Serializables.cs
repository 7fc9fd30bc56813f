/*
 * Declares data holders for cleaning and shutdown orders, version numbers, listing requests and
 * replies, log requests and summaries, client status records and event arguments. Every type
 * except NetworkChangeEventArgs carries [Serializable], so binary serialization copies it field by
 * field. Several collections derive from SortedList and fix a case-insensitive, current-culture
 * key comparer in their constructors. Logic is limited to CVersionData's formatting and
 * comparison, constructors that set defaults, and CClientStatus filling in the local machine's
 * name and domain.
 */
using System;
using WDBase;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;
using System.Security.Principal;
using System.Runtime.Serialization;

[Serializable()]
public class CCleaningJob
{
	public CleaningType cleaningType;
	public string configOrNull;
	public SecurityIdentifier SIDOrNull;
	public WDApps cleaningStartIssuer;
}

[Serializable()]
public class CShutdownInfo
{
	public ShutdownSetting shutdownSetting;
	public int sessionID;
	public WDApps issuer;
}

[Serializable()]
public class CCleanCoreOrder
{
	public CleaningType cleaningType;
	public ShutdownSetting shutdownSetting;
	public int sessionID;
}

[Serializable()]
public class CNotifyFormCloseInfo
{
	public ShutdownSetting shutdownSetting;
	public int sessionID;
}

/// <summary>
/// As a struct, assignment copies all three numbers, and a default instance is 0.0.0.
/// </summary>
[Serializable()]
public struct CVersionData
{
	public int major;
	public int minor;
	public int build;

	/// <summary>
	/// Joins the three parts with dots, so major 1, minor 0 and build 23 give "1.0.23".
	/// </summary>
	public string ToFormattedString()
	{
		return major.ToString() + "." + minor.ToString() + "." + build.ToString();
	}
	public static CVersionData GetMinimumServerVersion()
	{
		CVersionData ret = new CVersionData();
		ret.major = Constants.VersionStrings.VersionNumbers.MajorNumber;
		ret.minor = Constants.VersionStrings.VersionNumbers.MinorNumber;
		ret.build = Constants.VersionStrings.VersionNumbers.BuildNumber;
		return ret;
	}
	/// <summary>
	/// Compares major, then minor, then build, and returns Fail only when the argument is older
	/// than this instance; equal or newer gives OK. With this instance at 1.0.23, 1.0.22 fails on
	/// build and 0.9.99 fails on major. Version 1.1.0 passes because its minor is higher, so its
	/// build is never checked.
	/// </summary>
	public WelbeTix IsArgumentVersionUpToDateWithThisOne(CVersionData versionToTest)
	{
		WelbeTix ret = WelbeTix.OK;
		if (versionToTest.major < major) { ret = WelbeTix.Fail; }
		else if (versionToTest.major == major)
		{
			if (versionToTest.minor < minor) { ret = WelbeTix.Fail; }
			else if (versionToTest.minor == minor && versionToTest.build < build) { ret = WelbeTix.Fail; }
		}
		return ret;
	}
}

[Serializable()]
public class WDLockObject
{
}

[Serializable()]
public class CDrive
{
	public string threeChars;
	public string volumeLabel;
	public bool hasChildren;
	public System.IO.DriveType driveType;
}

[Serializable()]
public class CRegValue
{
	public string name;
	public string type;
	public string value;
}

[Serializable()]
public class CGetListing
{
	/// <summary>
	/// Each member without an initializer takes the previous value plus one, so every short name
	/// shares a value with its numbered alias. Users and _0_ are 0, Drives and _1_ are 1, and so on
	/// up to 7. Inserting a member shifts all later values, which binary serialization carries as
	/// numbers.
	/// </summary>
	[Serializable()]
	public enum RequestType: int
	{
		Users,
		_0_List_Local_Users_And_Groups = Users,
		Drives,
		_1_List_Drives = Drives,
		Directory,
		_2_List_Child_Directories = Directory,
		FilesAndDirectories,
		_3_List_Child_Directories_And_Files = FilesAndDirectories,
		RegRoots_System,
		_4_List_Global_Reg_Keys = RegRoots_System,
		RegRoots_User,
		_5_List_Current_User_Reg_Keys = RegRoots_User,
		RegKey,
		_6_List_Specific_Child_RegKeys = RegKey,
		RegKeyAndValues,
		_7_List_Specific_Reg_Keys_And_Specific_Reg_Values = RegKeyAndValues
	}
	public RequestType requestType;

	public List<string> domainUserAccounts;
	public List<string> localUserAccounts;

	public List<CDrive> drives;

	public List<CDirectory> directories;
	public List<CFile> files;

	public List<CDirectory> regKeys;
	public List<CRegValue> regValues;

	public string pathRequested;

	/// <summary>
	/// Starts every list empty rather than null, so code can Add to or loop over any of them
	/// without a null check.
	/// </summary>
	public CGetListing()
	{
		domainUserAccounts = new List<string>();
		localUserAccounts = new List<string>();
		drives = new List<CDrive>();
		directories = new List<CDirectory>();
		files = new List<CFile>();
		regKeys = new List<CDirectory>();
		regValues = new List<CRegValue>();
	}
}

[Serializable()]
public class CSpecialFoldersMachine
{
	public string CommonApplicationData; // %ALLUSERSPROFILE%

	public string LocalApplicationData; // %LOCALAPPDATA%
	public string ProgramFiles; // %ProgramFiles%
	public string ProgramFilesx86; // %ProgramFilesx86%

	public string Temp; // %TEMP%
	public string Tmp; // %TMP%
}

[Serializable()]
public class CSpecialFoldersUser
{
	public string AppData;
	public string Cache;
	public string Cookies;
	public string Desktop;
	public string Favorites;
	public string History;
	public string Local_AppData;
	public string Local_Settings_NotVista;
	public string Local_Low;
	public string Nethood;
	public string Personal;
	public string Recent;
	public string Temp; // %TEMP%
	public string Tmp; // %TMP%
}

[Serializable()]
public class WD_HASH_SS: SortedList<string, string>
{
	/// <summary>
	/// Keys compare ignoring case under the current culture, so "Abc" and "ABC" are one key. Add
	/// with the second throws ArgumentException, while the indexer overwrites. WD_HASH_SB,
	/// WD_HASH_SI and WD_A_CX behave the same way.
	/// </summary>
	public WD_HASH_SS(): base(StringComparer.CurrentCultureIgnoreCase) {}
}

[Serializable()]
public class WD_HASH_SB : SortedList<string, bool>
{
	public WD_HASH_SB(): base(StringComparer.CurrentCultureIgnoreCase) {}
}

[Serializable()]
public class WD_HASH_SI : SortedList<string, int>
{
	public WD_HASH_SI(): base(StringComparer.CurrentCultureIgnoreCase) { }
}

/// <summary>
/// No comparer is passed, so int keys sort in plain numeric order.
/// </summary>
[Serializable()]
public class WD_HASH_II : SortedList<int, int>
{
}

[Serializable()]
public class CLogSum
{
	public string logFilename;
	public string logFiledesc;
	public long logDate;
	[XmlArray(ElementName = "logErrorSum")]
	public List<CPairII> logErrorSum;

	/// <summary>
	/// Gives empty strings, a zero date and an empty list instead of nulls.
	/// </summary>
	public CLogSum()
	{
		logFilename = "";
		logFiledesc = "";
		logDate = 0;
		logErrorSum = new List<CPairII>();
	}
}

[Serializable()]
public class WD_LOG_SUMMARY: List<CLogSum>
{
}

[Serializable()]
public class CLogRequest
{
	[Serializable()]
	public enum LogRequestType
	{
		GET_LOG,
		GET_TODAYS_LOG,
		GET_HISTORY_LOG,
		GET_START_LOGS
	}
	/// <summary>
	/// Aliases share values the same way: CLIENT and LOCAL are 0, LOCAL_LOGS and REMOTE are 1, and
	/// WMS and DISK are 2. A switch therefore cannot list both names of one value as separate
	/// cases.
	/// </summary>
	[Serializable()]
	public enum Target
	{
		CLIENT,
		LOCAL = CLIENT,
		LOCAL_LOGS,
		REMOTE = LOCAL_LOGS,
		WMS,
		DISK = WMS
	}
	public LogRequestType logRequestType;
	public bool clearAllLogs;
	public Target target;

	// get log
	public DateTime logDateTime;

	// all log types
	public string logFilename;

	// get log, specifies SEEK amount
	public long logOffset;
	// get log, data from file
	public string logDataBuf;

	public CLogSum logToday;
	public WD_LOG_SUMMARY logHistory;
}

[Serializable()]
public class CTcpData
{
	public System.Net.IPAddress clientIP;
	public DateTime lastUpdateTime;
	public string clientPublicKey;
}

[Serializable()]
public class CWMSStatus
{

	// Client Installer Version
	public CVersionData versionDataOfClientInstallerOnWMS;

	public CVersionData versionDataWMS;
	public CVersionData versionDataOfServerSoftwareHeld;

	public COptionsBucket_DataOnly ob_do_clone;
}

[Serializable()]
public class CLastCleanedResults
{
	/// <summary>
	/// Sets lastCleanedTime to Constants.ServerDefaults.MinimumDate instead of DateTime.MinValue;
	/// the three counters start at zero.
	/// </summary>
	public CLastCleanedResults()
	{
		lastCleanedTime = Constants.ServerDefaults.MinimumDate;
	}
	public DateTime lastCleanedTime;

	// fail instances:
	public int errors;
	public int exceptions;
	public int specialExceptions;
}

[Serializable()]
public class CClientStatus
{
	public int clientIs_x64;

	public string clientGuidStr;
	public string wmsGuidStr;

	public bool seeking;
	public int clientPortTCP; // instead of client port under tcpData field of cx.. thats so remoting object pointers don't leak across referents
	public string clientMachineName;
	public string clientDomainName;
	public CVersionData versionData;
	public CVersionData minimumServerVersion;

	public ClientStatus clientStatus;
	public ClientInstallerStatus clientInstallerStatus;
	public ConnectionStatus connectionStatus;

	public string statusMsg;
	public LicenseInfo ClientIdentity;
	public string clipBoardCleanDueForAccountName;

	public CClientStatus()
	{
		clientStatus = ClientStatus.UNKNOWN_CLIENT_SERVICE_STATUS;
		// ClientIdentity starts as a LicenseInfo built from OperationCode.Phase00, an empty
		// string, null and two zeros, so it is set on a fresh object; versionData starts at 0.0.0.
		ClientIdentity = new LicenseInfo(OperationCode.Phase00, string.Empty, null, 0, 0);
		versionData = new CVersionData();
	}
	/// <summary>
	/// Reads Environment.MachineName and throws WDException if it is null or empty, before the
	/// domain or versions are set. clientDomainName is then filled through
	/// NetworkChecker.GetDomainName. Both CVersionData arguments are structs, so later changes made
	/// by the caller do not reach this object.
	/// </summary>
	public void PopulateInitialFieldsFromThisClientMachine(CVersionData versionDataOfClient, CVersionData minimumServerVersion)
	{
		clientMachineName = Environment.MachineName;
		if (string.IsNullOrEmpty(clientMachineName))
		{
			throw new WDException("MachineName failed");
		}
		NetworkChecker.GetDomainName(out clientDomainName);
		this.versionData = versionDataOfClient;
		this.minimumServerVersion = minimumServerVersion;
	}
}

[Serializable()]
public class CClientExport
{
	public CTcpData tcpDataOrNull;
	public CClientStatus StatusInfo;
	public SessionStatus sessionStatus;
	public CBackupData backupData;
	public bool serverIsPreparingToSendInstallerFile;
	public CLastCleanedResults lastCleanedResults;
	public DateTime lastBackupTime;

	/// <summary>
	/// The ref parameter lets a handler replace the caller's CClientExport with another object, not
	/// only change its fields.
	/// </summary>
	public delegate WelbeTix dPassMeByRef(ref CClientExport c);

	/// <summary>
	/// lastBackupTime starts at Constants.ServerDefaults.MinimumDate, as CLastCleanedResults does
	/// for its time.
	/// </summary>
	public CClientExport()
	{
		StatusInfo = new CClientStatus();
		tcpDataOrNull = null;
		lastBackupTime = Constants.ServerDefaults.MinimumDate;
	}
}

[Serializable()]
public class WD_A_CX : SortedList<string, CClientExport>
{
	public WD_A_CX(): base(StringComparer.CurrentCultureIgnoreCase) { }
}

[Serializable()]
public class CStop
{
	public string name;
	public bool Flag;
	/// <summary>
	/// Kept because declaring CStop(string) removes the compiler's implicit parameterless
	/// constructor.
	/// </summary>
	public CStop()
	{
	}
	public CStop(string name)
	{
		this.name = name;
	}
}

[Serializable()]
public class COptionsMiniSet
{
	public bool ALLOW_ENTIRE_DRIVES;
	public bool SECURE_FILE_DELETE;
	public bool SECURE_FILE_DELETE_SIZES;
	public int SECURE_MODE;
	public int SECURE_REPETITIONS;

	// proxy for internet
	public bool proxy;
	public string proxyOrNull;
	public int proxyPort;

	public bool ALLOW_USER_STARTCLEANING;
	public bool ALLOW_USER_STARTCLEANING_ALLUSERS;
	public bool ALLOW_USER_STARTCLEANING_SYSTEM;

	public bool ALLOW_USER_LOGS_VIEW;
	public bool ALLOW_USER_LOGS_CLEAR;
	public bool ALLOW_USER_OPTIONS;

	public CLogSettings logSettings;
}

[Serializable()]
public class EventArgs_CommandCX
{
	public CCommand command; // for delegate only
	public CClientExport cx;
	public WelbeTix command_wd_retval;
	
	public CCommand originalCommand;

	public delegate WelbeTix dPassMe(EventArgs_CommandCX eargs);
}

[Serializable()]
public class EventArgs_CommandWMS
{
	public CCommandWMS commandWMS; // for delegate only
	public WelbeTix command_wd_retval;
	public delegate WelbeTix dPassMe(EventArgs_CommandWMS eargs);
}

[Serializable()]
public class EventArgsOptionsClosing
{
	// made for closing wmc.cs form
	public string clientGuidStr;
	public bool deploy;
	public string bulkSetToDeploy;
	public bool reLaunch;

	public delegate WelbeTix dPassMe(EventArgsOptionsClosing eaoc);
}

[Serializable()]
public class SaveOptionsArgs
{
	public COptionsBucket_DataOnly ob_do;
	public BulkSaveType bst;

	/// <summary>
	/// As with CClientExport.dPassMeByRef, the ref parameter lets the handler hand back a different
	/// SaveOptionsArgs object.
	/// </summary>
	public delegate WelbeTix dPassMeRef(ref SaveOptionsArgs sao);
}

[Serializable()]
public class SensLogonEventArgs: EventArgs
{
	public string Username;
}

[Serializable()]
public class SensLogon2EventArgs : EventArgs
{
	public string Username;
	public uint SessionId;
}

[Serializable()]
public class SENSOnNowEventArgs : EventArgs
{
	public uint data;
}

/// <summary>
/// Without [Serializable], binary serialization of this type throws SerializationException.
/// </summary>
public class NetworkChangeEventArgs : EventArgs
{
	public bool IsConnected;
	public string ConnectionName;
	public NetworkConnectionType ConnectionType;
}

[Serializable]
public class SecureRemotingException: System.Runtime.Remoting.RemotingException, ISerializable
{
	public SecureRemotingException(): base()
	{
	}
	public SecureRemotingException(System.String message): base(message)
	{}
	public SecureRemotingException(System.String message, System.Exception e): base(message, e)
	{}
	/// <summary>
	/// Binary deserialization calls this constructor to rebuild the exception on the receiving
	/// side.
	/// </summary>
	protected SecureRemotingException(SerializationInfo info, StreamingContext context) : base(info, context){}

	/// <summary>
	/// Adds no fields of its own, so only the base RemotingException state is written.
	/// </summary>
	public override void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData(info, context);
	}
}
