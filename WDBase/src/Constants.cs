/*
 * Holds the program's fixed names, sizes, timeouts, registry paths, channel names, port numbers
 * and version numbers in nested structs that serve only as groupings. None of these structs has
 * instance fields, so every value is reached by its dotted path, such as
 * Constants.ServerDefaults.MinimumDate. Values marked const are copied into each calling assembly
 * when it is compiled, so changing one means rebuilding every assembly that reads it. Static
 * readonly and plain static fields are read at run time instead. The plain static fields, unlike
 * the rest, can be reassigned by any code, and such a change is seen by the whole process.
 */
using System;
using System.Drawing;
using Microsoft.Win32;

public struct Constants
{
	public struct ServerDefaults
	{
		public const string OsName = "Windows XP Home Edition";
		public const string LogonScriptName = "l.bat";
		public const string SessionScriptName = "s.bat";
		public const string LogsFolderName = "Logs";
		/// <summary>
		/// 52428800 bytes equals 50 × 1024 × 1024, held as a long.
		/// </summary>
		public const long MaxSizeBytes = 52428800L;
		public const string BaseFolderName = "CBase";
		public const string ClientBackupsFolderName = "Client Backups";
		/// <summary>
		/// CLastCleanedResults and CClientExport in gvd_Serializables.cs read this as the starting
		/// value of their time fields, so a time never set shows this value rather than
		/// DateTime.MinValue. It is static readonly rather than const because C# allows no DateTime
		/// constant.
		/// </summary>
		public static readonly DateTime MinimumDate = new DateTime(2000, 1, 1);
	}

	public struct UiSettings
	{
		public const int ItemPadding = 8;
		public const int BorderWidth = 2;
		public const int ColumnWidth = 80;
		public const int RowHeight = 25;
		public const int ListMaxWidth = 700;
		public const string ForbiddenIconName = "gears_forbidden_wd.png";
		public const string OkIconName = "gears_ok_wd.png";
		public const string LdapPromptText = "Domain Controller/LDAP (Is the LAN disconnected?):";
		/// <summary>
		/// The fifteen characters include both square brackets. Readonly fixes only the array
		/// reference, so its elements can still be overwritten at run time, and every reader would
		/// see the change.
		/// </summary>
		public static readonly char[] InvalidNameChars = new char[] { '"', '/', '\\', '[', ']', ':', ';', '|', '=', ',', '+', '*', '?', '<', '>' };
		public static readonly Color NoteColorYellow = Color.FromArgb(240, 240, 168);
		public static readonly Color NoteColorOrange = Color.FromArgb(248, 218, 163);
		public static readonly Color ErrorColor = Color.FromArgb(255, 100, 100);
		/// <summary>
		/// From here to the end of this struct the fields are plain statics, not readonly, so an
		/// assignment anywhere changes the value for the whole process.
		/// </summary>
		public static Color DefaultBlueColor = Color.SkyBlue;
		public static int MaxVisibleRows = 100;
		public static int TabCount = 6;
		public static int IconSize = 27;
		public static int TextHeight = 24;
	}

	public struct RegistryPaths
	{
		public const string DefaultValueName = "(Default)";
		public const string PublicKeyRingValueName = "PublicKeyRing";
		public const string GuidStrValueName = "guidStr";
		public const string SettingsKeyName = "Settings";
		public const string LogonsKeyName = "Logons";
		public const string KeyCode64ValueName = "keyCode64";
		public const string KeyCodeValueName = "keyCode";
		public const string LogFormPrefix = "logForm_";
		/// <summary>
		/// LocalMachineHive and LocalMachineRoot both hold Registry.LocalMachine, the same
		/// RegistryKey object, so either name reaches the same hive.
		/// </summary>
		public static readonly RegistryKey LocalMachineHive = Registry.LocalMachine;
		/// <summary>
		/// This must stay declared above Vp360KeyPath and Xp260KeyPath. Static field initializers
		/// run in textual order, so if it came later it would still be null when they are
		/// concatenated, and string.Concat would leave only the suffixes.
		/// </summary>
		public static readonly string ComponentServiceEventsPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Component Service Events";
		public static readonly string Vp360KeyPath = string.Concat(ComponentServiceEventsPath, "\\COM_SRV_VP360.XPR_VP360");
		public static readonly string Xp260KeyPath = string.Concat(ComponentServiceEventsPath, "\\COM_SRV_XP260.XPR_RP260");
		public static readonly RegistryKey LocalMachineRoot = Registry.LocalMachine;
		public static readonly RegistryKey CurrentUserRoot = Registry.CurrentUser;

		public struct VersionRegistryKeys
		{
			public const string ClientInstallerVersionValue = "ClientInstallerVersionOnServer";
			public const string MajorValueName = "Major";
			public const string MinorValueName = "Minor";
			public const string BuildValueName = "Build";
		}

		public struct IpcRegistryKeys
		{
			public const string ClientIpcKeyName = "Client_IPC";
			public const string WmsGuidStrValueName = "wmsGuidStr";
			public const string WorkstationClassPath = "Software\\Classes\\Workstation.NT4.WORKGROUP";
			public const string WindowStationValueName = "WindowStation";
			public const string AcsValueName = "ACS";
			public const string AcuValueName = "ACU";
			public const string ShutdownInProgressValueName = "shutdownInProgress";
		}

		public struct CacheRegistryKeys
		{
			public const string WmsInstanceKeyName = "WMS_I";
			public const string ClientCacheKeyName = "ClientCache";
		}

		public struct GroupRegistryKeys
		{
			public const string ClientGroupsKeyName = "ClientGroups";
		}

		public struct ProtocolRegistryKeys
		{
			public const string CppValueName = "CPP";
			public const string NpValueName = "NP";
			public const string FpValueName = "FP";
		}
	}

	public struct TimingSettings
	{
		/// <summary>
		/// 45000 ms is 45 seconds. The connect and read timeouts are separate constants, so either
		/// can change alone.
		/// </summary>
		public const int ConnectTimeoutMs = 45000;
		public const int ReadTimeoutMs = 45000;
		public const string LastSessionName = "Last Session";
		public const int RetryIntervalSeconds = 60;
		public const int ShortDelayMs = 500;
		public const int PollDelayMs = 1000;
		public const int ShortPollMs = 500;
		public const int LongDelayMs = 10000;
		/// <summary>
		/// new TimeSpan(0, 1, 0) reads hours, minutes, seconds, giving one minute; OneMinuteTimeout
		/// below holds the same value in a separate field.
		/// </summary>
		public static readonly TimeSpan OneMinuteInterval = new TimeSpan(0, 1, 0);
		public static readonly string ClientUpdateLastRanValueName = "tmrAutomaticUpdates_Client_LastRanTime";
		public static readonly string WmsUpdateLastRanValueName = "updateTimer_WMS_LastRanTime";
		public static readonly TimeSpan OneMinuteTimeout = new TimeSpan(0, 1, 0);
		/// <summary>
		/// In the same hours, minutes, seconds order, (0, 0, 50) is 50 seconds, (0, 0, 20) is 20
		/// and (0, 0, 2) is 2.
		/// </summary>
		public static readonly TimeSpan FiftySecondTimeout = new TimeSpan(0, 0, 50);
		public static readonly TimeSpan TwentySecondTimeout = new TimeSpan(0, 0, 20);
		public static readonly TimeSpan TwoSecondTimeout = new TimeSpan(0, 0, 2);
	}

	public struct FileNames
	{
		public const string ServerBackupInfoFileName = "ServerBackupInformation.xml";
		public const string ServerRegistrationBackupFileName = "ServerRegistrationBackup.xml";
		public const string ServerOptionsFileName = "ServerOptions.xml";
		public const string ServerBulkOptionsFileName = "ServerBulkOptions.zip";
		public const string ClientBackupsFileName = "ClientBackups.zip";
		public const string KeyCodeFileName = "KeyCode";
		/// <summary>
		/// These two colours sit among file names but, like the UiSettings statics, are writable
		/// fields shared across the process.
		/// </summary>
		public static Color LightGrayColor = Color.LightGray;
		public static Color PinkColor = Color.Pink;

		public struct UserAccountNames
		{
			public const string DefaultAccountName = "DEFAULT";
			public const string UnknownAccountName = "UNKNOWN";
			/// <summary>
			/// The square brackets in this name are in UiSettings.InvalidNameChars, so no name free
			/// of those characters can equal it.
			/// </summary>
			public const string AllGroupsName = "[ALL GROUPS]";
		}
	}

	public struct TimeoutSettings
	{
		/// <summary>
		/// 30000 ms is 30 seconds, shorter than the 45000-ms connect and read timeouts in
		/// TimingSettings.
		/// </summary>
		public const int ConnectionTimeoutMs = 30000;
	}

	public struct InstallerFileNames
	{
		public const string Installer32FileName = "JalmerixInstaller32.msi";
		public const string Installer64FileName = "JalmerixInstaller64.msi";
		public const string PlatformSpecificInstallerName = "JalmerixInstaller_PlatformSpecific.msi";
		public const string ServerInstallerExeName = "JalmerixServerInstaller.exe";
		public const string ServerInstallersFolder = "Server Installers";
		public const string ClientInstallersFolder = "Client Installers";
	}

	public struct ProductNames
	{
		public const string ProductName = "Jalmerix";
		public const string ClientWord = "Client";
		public const string ServerWord = "Server";
		public const string ClientProductName = "JalmerixClient";

		public struct ServiceNames
		{
			public const string NotifyServiceName = "WNotify";
			public const string WmcServiceName = "WMC";
		}

		public struct ExecutableNames
		{
			public const string ControlPanelExe = "WControlPanel.exe";
			public const string NotifyExe = "WNotify.exe";
			public const string CleanStartExe = "WCleanStart.exe";
			public const string WmcExe = "WMC.exe";
			public const string ShellCleanExe = "WShellClean.exe";
		}

		public struct CleaningCommands
		{
			public const string AcuCommand = "acu";
			public const string AcsCommand = "acs";
			public const string CleanAllUsersCommand = "cleanAllUsers";
			public const string CleanSystemCommand = "cleanSystem";
			public const string CleanAllUsersAndSystemCommand = "cleanAllUsersAndSystem";
			public const string ShutdownCommand = "shutdown";
			public const string RestartCommand = "restart";
		}
	}

	public struct ServiceStrings
	{
		public const string MulticastJoinFailedMessage = "Failed to Join Multicast Group for Corporate Networking. Is a Network Switch or Router connected (not just a Hub?) ";
		public const string MulticastLeaveFailedMessage = "Failed to leave MULTICAST group. ";
		public const string AutoSubmitErrorUrl = "http://autosubmit.softvendor.example/d2w/errorlookup.d2w";
		public const string VersionCheckUrl = "http://www.softvendor.example/d2w/versioncheck.d2w";
		public const string LicenseUrl = "https://secure.softvendor.example/d2ws/license.d2w";
		public const string BuyNowUrl = "http://www.softvendor.example/d2w/buynow.d2w";
		public const string RsaKeyXml = "<RSAKeyValue>RSA_KEY_XML_PLACEHOLDER</RSAKeyValue>";

		public struct PrimaryMulticast
		{
			public const string PrimaryGuid = "C81572EF-DC87-4FAE-B538-8C226A787CA8";
			public const string PrimaryMulticastAddress = "225.215.217.254";
			public const int PrimaryPollSeconds = 20;
			/// <summary>
			/// PrimaryPort, SecondaryPort, ControlPort and WmsPort are four distinct numbers, so
			/// nothing bound from them competes for the same port.
			/// </summary>
			public const int PrimaryPort = 12771;
			public const int PrimaryTimeoutSeconds = 60;
		}

		public struct SecondaryMulticast
		{
			public const int SecondaryRetryCount = 16;
			public const string SecondaryGuid = "71F7FCEA-9BC9-4945-B0C2-C631CD69760F";
			public const string SecondaryMulticastAddress = "225.215.217.75";
			public const int SecondaryPort = 12755;
			public const int SecondaryPollSeconds = 20;
			public const int SecondaryRetryLimit = 3;
			public const int SecondaryTimeoutSeconds = 60;
			public const int SecondaryWaitSeconds = 15;
		}

		public struct RemotingPrefixes
		{
			public const string ChannelPrefix = "JALMERIX_";
		}

		public struct RemotingSettings
		{
			public const int MaxRetries = 5;
			public const int MinRetries = 1;
			public const int ThreadCount = 10;
			public const int QueueLength = 10;
			public const string SecureRemotingExceptionName = "SecureRemotingException";

			public struct ControlChannelNames
			{
				public const string ControlClientChannelName = "Jalmerix_RSVC_CT";
				/// <summary>
				/// The channel names in this group end in _CT, matching the control group; the
				/// client and server names differ only in RSVC versus RSRV.
				/// </summary>
				public const int ControlPort = 12900;
				public const string ControlServerChannelName = "Jalmerix_RSRV_CT";
				public const int ControlRetryCount = 3;
			}

			public struct RemotingTimeouts
			{
				/// <summary>
				/// These are milliseconds: 300 ms, 2 s, 5.05 s and 30 s.
				/// </summary>
				public const int ShortTimeoutMs = 300;
				public const int MediumTimeoutMs = 2000;
				public const int LongTimeoutMs = 5050;
				public const int VeryLongTimeoutMs = 30000;
			}

			public struct GuidKeyNames
			{
				public const string ClientGuidKey = "WD_GUID_CLIENT";
				public const string ServerGuidKey = "WD_GUID_SERVER";
				public const string ClientIpKey = "WD_IP_CLIENT";
			}

			public struct ControlPanelChannelNames
			{
				public const string ControlPanelClientChannel = "Jalmerix_RSVC_CP";
				public const string ControlPanelServerChannel = "Jalmerix_RSRV_CP";
			}

			public struct WmsChannelNames
			{
				public const string WmsTestChannel = "Jalmerix_RSRV_WMS_T";
				public const int WmsPort = 12790;
				public const string WmsInstanceChannel = "Jalmerix_RSVC_WMS_I";
				public const string WmsServerChannel = "Jalmerix_RSRV_WMS";
			}

			public struct NotifyChannelNames
			{
				public const string NotifyClientChannel = "Jalmerix_RSVC_NF";
				public const string NotifyServerChannel = "Jalmerix_RSRV_NF";
			}
		}
	}

	public struct VersionStrings
	{
		public const string VersionText = "1.0.23.0";
		public const string CodeSignCertPath = "..\\Included Files\\Jalmerix CodeSign Cert\\JalmerixCodeSign.pfx";

		public struct VersionNumbers
		{
			/// <summary>
			/// CVersionData.GetMinimumServerVersion copies these three numbers. Raising them
			/// therefore raises the lowest version that IsArgumentVersionUpToDateWithThisOne
			/// accepts when called on that result.
			/// </summary>
			public const int MajorNumber = 1;
			public const int MinorNumber = 0;
			public const int BuildNumber = 23;
		}
	}

	public struct DataFileNames
	{
		public const string ProgressFileName = "PROGRESS";
		public const string DataFile1Name = "Jalmerix Data 1";
		public const string DataFile2Name = "Jalmerix Data 2";
		public const string TempFolderName = "__temp";
		public const string LockedFilesFileName = "LockedFiles.dat";
		public const string BackupInfoFileName = "BackupInformation.xml";
		public const string LicenseAuthorizationFileName = "JalmerixLicenseAuthorization.xml";
		public const string OptionsBackupFileName = "OptionsBackup.xml";
		public const string Rds32Name = "RDS252572025P_32";
		public const string Rds64Name = "RDS252572025P_64";
		public const string DriverFileName = "elrawdsk.sys";
	}

	public struct FileSuffixes
	{
		public const string KeyCodeSuffix = "_KC";
		public const string MainSuffix = "_MAIN";
		public const string VersionFileSuffix = "_VF";
		public const string SkeasSuffix = "_SKEAS";
	}

	public struct OptionNames
	{
		public const string UsersFolderName = "Users";
		/// <summary>
		/// Like AllGroupsName, these bracketed names cannot equal any name free of the characters
		/// in UiSettings.InvalidNameChars.
		/// </summary>
		public const string AllUsersOptionName = "[All Users]";
		public const string DefaultBulkSetName = "[Default Bulk Options Set]";
		public const string LastDeployedBulkSetName = "[Last Deployed Bulk Options Set]";
		/// <summary>
		/// 254 characters.
		/// </summary>
		public const int MaxOptionNameLength = 254;
		public const string OptionsName = "Options";
		public const string WmcBulkOptionsName = "WMC Bulk Options";
		public const string ScheduledConfigsFileName = "Scheduled Configurations.xml";
		public const string RemoveKeyOption = "Remove Key";
		public const string RemoveKeyContentsOption = "Remove Key Contents";
		public const string RemoveValueOption = "Remove Value";

		public struct OptionSectionNames
		{
			public const string ManagementSection = "Management";
			public const string LocalPreferencesSection = "Local Preferences";
			public const string SystemCleanSection = "System Clean";
			public const string SchedulingSection = "Scheduling";
			public const string DefaultSection = "Default";
			public const string UsersSection = "Users";
			public const string UsersFilterSection = "Users Filter";
			public const string ProfileControlSection = "Profile Control";
			public const string ServerOptionsSection = "Server Options";
		}
	}
}
