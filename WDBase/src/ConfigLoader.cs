/*
 * Builds an OsVersionInfo for the running Windows system from the GetVersionEx call. It turns the
 * major and minor version, product type and suite-mask bits into a family and a readable edition
 * name. GetOsVersion fills the private OsVersionInfoEx struct, checks the runtime platform, then
 * walks a nested switch over major version, minor version and product type. Server 2003 R2 is told
 * apart through GetSystemMetrics, and the Windows 7 edition is read from the registry. Any failure
 * reaches the caller as a WDException, while an unrecognised version only leaves Description empty
 * and is logged.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

public class ConfigLoader
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct SystemInfo
    {
        public int ProcessorArchitecture;
        public int Reserved;
        public int PageSize;
        public int MinimumApplicationAddress;
        public int MaximumApplicationAddress;
        public int ActiveProcessorMask;
        public int NumberOfProcessors;
        public int ProcessorType;
        public int AllocationGranularity;
        public int ProcessorLevel;
    }

    /// <summary>
    /// Sequential layout makes the fields marshal in the order GetVersionEx writes them. CsdVersion
    /// is an inline buffer of 128 characters whose width follows CharSet.Auto, so the struct size
    /// is taken from Marshal.SizeOf rather than a fixed number.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct OsVersionInfoEx
    {
        public int StructSize;
        public int MajorVersion;
        public int MinorVersion;
        public int BuildNumber;
        public int PlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string CsdVersion;
        public short ServicePackMajor;
        public short ServicePackMinor;
        public short SuiteMask;
        public byte ProductType;
        public byte Reserved2;
    }

    [Serializable]
    private enum OSMajorVersion
    {
        /// <summary>
        /// Later members take the next integers, so VER_OS_2K_XP_2K3 is 5 and VER_OS_VISTA is 6,
        /// the major numbers switched on in GetOsVersion.
        /// </summary>
        VER_OS_NT4 = 4,
        VER_OS_2K_XP_2K3,
        VER_OS_VISTA
    }

    [Serializable]
    private enum WinPlatform
    {
        /// <summary>
        /// These values 1, 2 and 3 are the ProductType codes matched as literals in GetOsVersion: 1
        /// for workstation, 2 for domain controller, 3 for server.
        /// </summary>
        VER_NT_WORKSTATION = 1,
        VER_NT_DOMAIN_CONTROLLER,
        VER_NT_SERVER
    }

    [Serializable]
    private enum WinSuiteMask
    {
        VER_SUITE_SMALLBUSINESS = 1,
        /// <summary>
        /// Takes 2 by implicit increment, the bit GetOsVersion tests for Advanced Server;
        /// DATACENTER (128), SMALLBUSINESS (1) and PERSONAL (512) are the other bits it tests.
        /// </summary>
        VER_SUITE_ENTERPRISE,
        VER_SUITE_BACKOFFICE = 4,
        VER_SUITE_COMMUNICATIONS = 8,
        VER_SUITE_TERMINAL = 16,
        VER_SUITE_SMALLBUSINESS_RESTRICTED = 32,
        VER_SUITE_EMBEDDEDNT = 64,
        VER_SUITE_DATACENTER = 128,
        VER_SUITE_SINGLEUSERTS = 256,
        VER_SUITE_PERSONAL = 512,
        VER_SUITE_BLADE = 1024,
        VER_SUITE_STORAGE_SERVER = 8192,
        VER_SUITE_COMPUTE_SERVER = 16384
    }

    /// <summary>
    /// GetOsVersion passes the literal 89, this value, to GetSystemMetrics to tell Server 2003 R2
    /// from Server 2003.
    /// </summary>
    private const int SM_SERVERR2 = 89;

    private const int SM_MEDIACENTER = 87;

    private const int SM_TABLETPC = 86;

    [DllImport("kernel32", EntryPoint = "GetVersion", CharSet = CharSet.Auto)]
    private static extern int GetVersion(ref ConfigLoader.OsVersionInfoEx versionInfo);

    [DllImport("kernel32", CharSet = CharSet.Auto)]
    private static extern bool GetVersionEx(ref ConfigLoader.OsVersionInfoEx versionInfo);

    [DllImport("user32", CharSet = CharSet.Auto)]
    private static extern int GetSystemMetrics(int index);

    [DllImport("kernel32", CharSet = CharSet.Auto)]
    private static extern int GetSystemInfo(ref ConfigLoader.SystemInfo systemInfo);

    public void GetOsVersion(out OsVersionInfo versionInfo)
    {
        versionInfo = new OsVersionInfo();
        try
        {
            ConfigLoader.OsVersionInfoEx info = new ConfigLoader.OsVersionInfoEx();
            // GetVersionEx reads StructSize to know which structure it was given, so it must be
            // set before the call.
            info.StructSize = Marshal.SizeOf(typeof(ConfigLoader.OsVersionInfoEx));
            // Mono reports the host it stands in for as Unix; GetVersionEx then gives the version.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT && Environment.OSVersion.Platform != PlatformID.Unix)
            {
                throw new WDException("Unsupported operating system");
            }
            bool versionEx = ConfigLoader.GetVersionEx(ref info);
            if (!versionEx)
            {
                throw new WDException("Failed to obtain OS version");
            }
            versionInfo.Major = info.MajorVersion;
            versionInfo.Minor = info.MinorVersion;
            // Example: 5.1 build 2600 with CsdVersion "Service Pack 3" and service pack 3.0 gives
            // "Ver: 5.1.2600.Service Pack 3 (SP 3.0)". Once a name is found it is prefixed, giving
            // "Windows XP Professional Edition Ver: 5.1.2600...".
            versionInfo.VersionText = string.Concat(new object[] { "Ver: ", info.MajorVersion, ".", info.MinorVersion, ".", info.BuildNumber, ".", info.CsdVersion, " (SP ", info.ServicePackMajor, ".", info.ServicePackMinor, ")" });
            // Only majors 4, 5 and 6 have cases. Any other major leaves Family at its default
            // Win2k and Description empty, which ends in the logged early return below.
            switch (info.MajorVersion)
            {
                case 4:
                    throw new WDException("Unsupported operating system (NT4)");
                case 5:
                    switch (info.MinorVersion)
                    {
                        case 0:
                            versionInfo.Family = OsVersionInfo.WDOSFamily.Win2k;
                            switch (info.ProductType)
                            {
                                case 1:
                                    versionInfo.Description = "Windows 2000 Pro";
                                    break;
                                case 2:
                                    // Bits are tested from the highest edition down, so a mask of
                                    // 130 (128 | 2) is named Datacenter, not Advanced Server.
                                    if ((info.SuiteMask & 128) == 128)
                                    {
                                        versionInfo.Description = "Windows 2000 Datacenter Server Domain Controller";
                                    }
                                    else if ((info.SuiteMask & 2) == 2)
                                    {
                                        versionInfo.Description = "Windows 2000 Advanced Server Domain Controller";
                                    }
                                    else if ((info.SuiteMask & 1) == 1)
                                    {
                                        versionInfo.Description = "Windows 2000 Small Business Server Domain Controller";
                                    }
                                    else
                                    {
                                        versionInfo.Description = "Windows 2000 Server Domain Controller";
                                    }
                                    break;
                                case 3:
                                    if ((info.SuiteMask & 128) == 128)
                                    {
                                        versionInfo.Description = "Windows 2000 Datacenter Server";
                                    }
                                    else if ((info.SuiteMask & 2) == 2)
                                    {
                                        versionInfo.Description = "Windows 2000 Advanced Server";
                                    }
                                    else if ((info.SuiteMask & 1) == 1)
                                    {
                                        versionInfo.Description = "Windows 2000 Small Business Server";
                                    }
                                    else
                                    {
                                        versionInfo.Description = "Windows 2000 Server";
                                    }
                                    break;
                            }
                            break;
                        case 1:
                            versionInfo.Family = OsVersionInfo.WDOSFamily.XP;
                            // Suite bit 512 marks the Home edition; every other 5.1 system is
                            // reported as Professional.
                            if ((info.SuiteMask & 512) == 512)
                            {
                                versionInfo.Description = "Windows XP Home Edition";
                            }
                            else
                            {
                                versionInfo.Description = "Windows XP Professional Edition";
                            }
                            break;
                        case 2:
                            versionInfo.Family = OsVersionInfo.WDOSFamily.XP;
                            switch (info.ProductType)
                            {
                                case 1:
                                    versionInfo.Description = "Windows XP Professional x64 Edition";
                                    break;
                                case 2:
                                    // The domain-controller branch needs the metric to equal
                                    // exactly 1, while the server branch below accepts any nonzero
                                    // value.
                                    if (ConfigLoader.GetSystemMetrics(89) == 1)
                                    {
                                        versionInfo.Description = "Windows Server 2003 R2 Domain Controller";
                                        break;
                                    }
                                    versionInfo.Description = "Windows Server 2003 Domain Controller";
                                    break;
                                case 3:
                                    if (ConfigLoader.GetSystemMetrics(89) != 0)
                                    {
                                        versionInfo.Description = "Windows Server 2003 R2";
                                        break;
                                    }
                                    versionInfo.Description = "Windows Server 2003";
                                    break;
                            }
                            break;
                    }
                    break;
                case 6:
                    // Family is set to Vista for every 6.x minor, including minors that get no
                    // description below.
                    versionInfo.Family = OsVersionInfo.WDOSFamily.Vista;
                    // Minor versions above 1 match no case, so Description stays empty and only
                    // the logged early return follows.
                    switch (info.MinorVersion)
                    {
                        case 0:
                            switch (info.ProductType)
                            {
                                case 1:
                                    if ((info.SuiteMask & 512) == 512)
                                    {
                                        versionInfo.Description = "Windows Vista (Home Premium, Home Basic, or Home Ultimate) Edition";
                                        break;
                                    }
                                    versionInfo.Description = "Windows Vista (Enterprise or Business)";
                                    break;
                                // Every product type other than workstation, domain controllers
                                // included, is named Windows Server 2008.
                                default:
                                    versionInfo.Description = "Windows Server 2008";
                                    break;
                            }
                            break;
                        case 1:
                            switch (info.ProductType)
                            {
                                default:
                                    versionInfo.Description = "Windows Server 2008 R2";
                                    break;
                                case 1:
                                    {
                                        versionInfo.Description = "Windows 7";
                                        object value = null;
                                        RegistryKey localMachine = Registry.LocalMachine;

                                        // A missing key or EditionID value leaves text empty, so
                                        // the description becomes "Windows 7 Edition not clear"; a
                                        // value such as Professional gives "Windows 7
                                        // Professional".
                                        RegistryKey registryKey = localMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
                                        if (registryKey != null)
                                        {
                                            value = registryKey.GetValue("EditionID");
                                        }
                                        string text = string.Empty;
                                        if (value != null)
                                        {
                                            text = value.ToString();
                                        }
                                        versionInfo.Description += " ";
                                        versionInfo.Description += ((!string.IsNullOrEmpty(text)) ? text : "Edition not clear");
                                        break;
                                    }
                            }
                            break;
                    }
                    break;
            }
            // With no description, the event log gets the bare version text and VersionText is
            // returned without a name prefix. The caller does not see this as an error.
            if (string.IsNullOrEmpty(versionInfo.Description))
            {
                EventLogger.WriteEventLogEntry("Failed to establish exact OS version name: " + versionInfo.VersionText, EventLogEntryType.Error);
                return;
            }
            versionInfo.VersionText = versionInfo.Description + " " + versionInfo.VersionText;
        }
        catch (Exception ex)
        {
            // Every failure, including the BrasaRos thrown above, surfaces as this wrapper
            // with the cause as its inner exception.
            throw new WDException("Failed to get OsPlatVerType", ex);
        }
    }
}
