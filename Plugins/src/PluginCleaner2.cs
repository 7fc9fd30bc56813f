/*
 * Maps a client plugin ID string to one of a fixed set of application cases, then removes that
 * application's recent-file lists, histories, sessions and log files through registry and file
 * helpers inherited from PluginBase. Validate and Clean both go through GetPluginName, which
 * parses the ID with the inherited ParseEnum and demotes it to UNSUPPORTED when CheckVersion
 * fails. Clean then dispatches to one private helper per case. Each helper runs its steps in order
 * inside its own try, logs any exception and returns a status code. The base-class fields
 * pluginVersion and isFullyInitialised decide whether a version check passes and whether Clean
 * does any work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


public class PluginCleaner2 : PluginBase
{
    [Serializable]
    private enum UPluginsOther : int
    {
        /// <summary>
        /// INVALID marks an ID that could not be mapped, and UNSUPPORTED marks a mapped ID whose
        /// version check failed. Neither has a cleaning helper, and Clean gives them different
        /// result codes.
        /// </summary>
        INVALID = -1,
        UNSUPPORTED = 0,
        /// <summary>
        /// Members from here count up from 1, so the last one, UPLUGIN_EXAMDIFF_PRO, is 22.
        /// Appending a member keeps the earlier values, but inserting one shifts every value after
        /// it.
        /// </summary>
        UPLUGIN_DELPHI_5,
        UPLUGIN_FTP_EXPLORER,
        UPLUGIN_HELIOS_TEXTPAD_4,
        UPLUGIN_HELIOS_TEXTPAD_5,
        UPLUGIN_INSTSHIELD_EXPRESS,
        UPLUGIN_J2_MESSENGER,
        UPLUGIN_ANCESTRAL_FILE,
        UPLUGIN_ROXIO_CD6,
        UPLUGIN_ST_CD_LABELER,
        UPLUGIN_XML_SPY,
        UPLUGIN_INSTSHIELD_DEV7,
        UPLUGIN_DRVCLEANER_PRO,
        UPLUGIN_ISOBUSTER,
        UPLUGIN_ACRONIS_TRUEIMG,
        UPLUGIN_TIVO_DESKTOP,
        UPLUGIN_PERFECTDISK_7,
        UPLUGIN_FOXIT_READER,
        UPLUGIN_OPENOFFICE_1_14,
        UPLUGIN_OPENOFFICE_2,
        UPLUGIN_OPENOFFICE_3,
        UPLUGIN_EXAMDIFF,
        UPLUGIN_EXAMDIFF_PRO,
    }

    // Default constructor
    public PluginCleaner2() : base()
    {
    }

    // Version only constructor
    public PluginCleaner2(Version aPluginVersion)
        : base(aPluginVersion)
    {
    }

    /// <summary>
    /// Only this constructor hands the registry and file objects to the base class. The cleanup
    /// service uses it before cleaning and uses the version-only constructor when it just validates
    /// IDs.
    /// </summary>
    public PluginCleaner2(Version aPluginVersion, CRegM aRegMachine, CFilesM aFilesMachine)
        : base(aPluginVersion, aRegMachine, aFilesMachine)
    {
    }

    /// <summary>
    /// Succeeds only for an ID that GetPluginName maps to a named case. INVALID, UNSUPPORTED and
    /// any thrown exception all give the failure code, so an ID whose version check fails is not
    /// offered as enabled.
    /// </summary>
    public override WelbeTix Validate(string aClientPluginId)
    {
        WelbeTix lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;

        try
        {
            UPluginsOther lPlugins = GetPluginName(aClientPluginId);
            if(lPlugins != UPluginsOther.INVALID && lPlugins != UPluginsOther.UNSUPPORTED)
            {
                lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;
            }
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Works in two stages: ParseEnum turns the string into a member, then CheckVersion may
    /// downgrade any parsed member other than INVALID to UNSUPPORTED. An exception collapses to
    /// INVALID, so Clean then returns the unknown-ID code and the service tries its next cleaner.
    /// For example, a throw gives INVALID, which reaches Clean's default branch and returns
    /// WD_E_PLUGINS_UNKNOWN_CLIENT_PLUGIN_ID.
    /// </summary>
    private UPluginsOther GetPluginName(string aClientPluginId)
    {
        UPluginsOther lResult = UPluginsOther.INVALID;

        try
        {
            lResult = (UPluginsOther)ParseEnum<UPluginsOther>(aClientPluginId);
            if (lResult != UPluginsOther.INVALID)
            {
                // The value passed here is a boxed UPluginsOther, so CheckVersion's type test
                // always passes on this path and the outcome depends only on pluginVersion being
                // non-null.
                if (CheckVersion(lResult) != WelbeTix.WD_S_PLUGK_CALL_SUCCESS)
                {
                    // Unsupported
                    lResult = UPluginsOther.UNSUPPORTED;
                }
            }
        }
        catch (Exception lEx)
        {
            lResult = UPluginsOther.INVALID;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    ////------------------------------------
    protected override WelbeTix CheckVersion(object info)
    {
        WelbeTix lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;

        try
        {
            // Requires the exact runtime type UPluginsOther. GetType on a boxed enum returns the
            // enum type, so a boxed int with the same numeric value fails this test.
            if (info != null && info.GetType().Equals(typeof(UPluginsOther)) && pluginVersion != null)
            {
                // Supported
                lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;
            }
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    ////-------------------------------------
    public override WelbeTix Clean(string aClientPluginID)
    {
        // Stays a failure when not fully initialised; a known plugin, cleaned or unsupported,
        // succeeds. Only INVALID gives the distinct unknown-ID code, and that is the code the
        // caller's fallback chain tests for.
        WelbeTix lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;

        try
        {
            // When not fully initialised, no lookup happens and the generic failure code is
            // returned. That code is not the unknown-ID code, so the service's fallback chain
            // stops at this cleaner.
            if (isFullyInitialised)
            {
                UPluginsOther lPluginName = GetPluginName(aClientPluginID);
                // Success is set before the switch, so every named case and UNSUPPORTED return
                // success whatever the called helper returns.
                lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

                switch (lPluginName)
                {
                    // Each helper's return code is discarded here. Every helper catches and logs
                    // its own exceptions, so none of them reaches the catch of this method.
                    case UPluginsOther.UPLUGIN_DELPHI_5:
                        CleanDelphi5();
                        break;
                    case UPluginsOther.UPLUGIN_FTP_EXPLORER:
                        CleanFTPx();
                        break;
                    case UPluginsOther.UPLUGIN_HELIOS_TEXTPAD_4:
                        CleanTextpad4();
                        break;
                    case UPluginsOther.UPLUGIN_HELIOS_TEXTPAD_5:
                        CleanTextpad5();
                        break;
                    case UPluginsOther.UPLUGIN_INSTSHIELD_EXPRESS:
                        CleanInstallShieldExpress();
                        break;
                    case UPluginsOther.UPLUGIN_J2_MESSENGER:
                        CleanJ2Messenger();
                        break;
                    case UPluginsOther.UPLUGIN_ANCESTRAL_FILE:
                        CleanAncestralFile();
                        break;
                    case UPluginsOther.UPLUGIN_ROXIO_CD6:
                        CleanRoxioCD6();
                        break;
                    case UPluginsOther.UPLUGIN_ST_CD_LABELER:
                        CleanSTCDLabeler();
                        break;
                    case UPluginsOther.UPLUGIN_XML_SPY:
                        CleanXMLSpy();
                        break;
                    case UPluginsOther.UPLUGIN_INSTSHIELD_DEV7:
                        CleanInstallShield7();
                        break;
                    case UPluginsOther.UPLUGIN_DRVCLEANER_PRO:
                        CleanDriverCleaner();
                        break;
                    case UPluginsOther.UPLUGIN_ISOBUSTER:
                        CleanIsobuster();
                        break;
                    case UPluginsOther.UPLUGIN_ACRONIS_TRUEIMG:
                        CleanAcronisTrueImage();
                        break;
                    case UPluginsOther.UPLUGIN_TIVO_DESKTOP:
                        CleanTiVoDesktop();
                        break;
                    case UPluginsOther.UPLUGIN_PERFECTDISK_7:
                        CleanPerfectDisk();
                        break;
                    case UPluginsOther.UPLUGIN_FOXIT_READER:
                        CleanFoxitReader();
                        break;
                    case UPluginsOther.UPLUGIN_OPENOFFICE_1_14:
                        CleanOpenOffice114();
                        break;
                    case UPluginsOther.UPLUGIN_OPENOFFICE_2:
                        CleanOpenOffice2();
                        break;
                    case UPluginsOther.UPLUGIN_OPENOFFICE_3:
                        CleanOpenOffice3();
                        break;
                    case UPluginsOther.UPLUGIN_EXAMDIFF:
                        CleanExamDiff();
                        break;
                    case UPluginsOther.UPLUGIN_EXAMDIFF_PRO:
                        CleanExamDiffPro();
                        break;
                    // Reached when the version check demoted a parsed ID. The ID is logged at info
                    // level and counts as success, so the service does not pass it on to later
                    // cleaners.
                    case UPluginsOther.UNSUPPORTED:
                        FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Unsupported plugin '{0}' for version {1} found and skipped from cleaning.", lPluginName, pluginVersion);
                        break;
                    case UPluginsOther.INVALID:
                    // The default branch also catches any numeric value outside the declared
                    // members, which is then reported as an unknown ID.
                    default:
                        lResult = WelbeTix.WD_E_PLUGINS_UNKNOWN_CLIENT_PLUGIN_ID;
                        break;
                } // End Switch
            }
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Deletes one file under the PROGRAM_FILES root, then three current-user keys for closed
    /// files, closed projects and the session. The result starts at success and switches to failure
    /// only when a call throws. A throw also skips the remaining steps, so the later keys survive
    /// that run.
    /// </summary>
    private WelbeTix CleanDelphi5()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning Delphi 5.0");

            //Files
            DeleteFilesInPaths(PluginBase.PluginPaths.PROGRAM_FILES, @"Borland\Delphi5\Bin\DELPHI32.dsk");

            //Registry
            DeleteCurrentUserKey(@"Software\Borland\Delphi\5.0\Closed Files");
            DeleteCurrentUserKey(@"Software\Borland\Delphi\5.0\Closed Projects");
            DeleteCurrentUserKey(@"Software\Borland\Delphi\5.0\Session");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Has a single step, which removes the recent-file-list key under the current user. An
    /// exception is logged and turns the result into the failure code, which Clean does not read.
    /// </summary>
    private WelbeTix CleanFTPx()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning FTP Explorer (FTPx)");

            //Registry
            DeleteCurrentUserKey(@"Software\FTP Explorer\FTP Explorer\Recent File List");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Removes the recent-file and recent-string keys of the version-4 branch. The next helper is
    /// identical except for the version segment of the key paths.
    /// </summary>
    private WelbeTix CleanTextpad4()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning Helios Textpad 4.0");

            //Registry
            DeleteCurrentUserKey(@"Software\Helios\TextPad 4\Recent File List");
            DeleteCurrentUserKey(@"Software\Helios\TextPad 4\Recent Strings");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Performs the same two deletions as the version-4 helper under the version-5 branch. The two
    /// cases are separate because the keys live under different parents, so cleaning one leaves the
    /// other in place.
    /// </summary>
    private WelbeTix CleanTextpad5()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning Helios Textpad 5.0");

            //Registry
            DeleteCurrentUserKey(@"Software\Helios\TextPad 5\Recent File List");
            DeleteCurrentUserKey(@"Software\Helios\TextPad 5\Recent Strings");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Deletes the recent-file-list key, then passes a key path and the value name LastNewDir to
    /// SetCurrentUserValue. No data argument is given, so that base helper decides what is written.
    /// </summary>
    private WelbeTix CleanInstallShieldExpress()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning Install Shield Express");

            //Registry
            DeleteCurrentUserKey(@"Software\InstallShield\Express\Recent File List");
            SetCurrentUserValue(@"Software\InstallShield\Express\Visual", @"LastNewDir");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Deletes only the recent-file-list key under the current user. How a key that does not exist
    /// is handled is left to DeleteCurrentUserKey.
    /// </summary>
    private WelbeTix CleanJ2Messenger()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning J2 Messenger");

            //Registry
            DeleteCurrentUserKey(@"Software\eFax.com\j2 Messenger\Recent File List");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Uses the same single-key pattern as the previous helper, on a deeper vendor path.
    /// </summary>
    private WelbeTix CleanAncestralFile()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning Personal Ancestral File");

            //Registry
            DeleteCurrentUserKey(@"Software\LDS Church\FamilySearch\Personal Ancestral File\Recent File List");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Deletes two recent-file lists, one in a shared branch and one in a program-specific branch,
    /// then hands the opensave value to SetCurrentUserValue. If the first deletion throws, neither
    /// later step runs.
    /// </summary>
    private WelbeTix CleanRoxioCD6()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning Roxio CD Creator 6.0");

            //Registry
            DeleteCurrentUserKey(@"Software\Roxio\Roxio Shared\Creator API\2.0\Recent File List");
            DeleteCurrentUserKey(@"Software\Roxio\Creator Classic\6.0\Creatorc.exe\Recent File List");
            SetCurrentUserValue(@"Software\Roxio\Creator Classic\6.0\Creatorc.exe\FileDialogDirectories", @"opensave");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Has only a file step, deleting one file under the PROGRAM_FILES root. No registry entry is
    /// touched for this case.
    /// </summary>
    private WelbeTix CleanSTCDLabeler()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning Sure Thing CD Labeler");

            //Files
            DeleteFilesInPaths(PluginBase.PluginPaths.PROGRAM_FILES, @"SureThing\STCD\STCD.app");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Removes the recent-file and recent-project list keys, two siblings under the same parent,
    /// each deleted on its own call.
    /// </summary>
    private WelbeTix CleanXMLSpy()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning XML Spy");

            //Registry
            DeleteCurrentUserKey(@"Software\Altova\XML Spy\Recent File List");
            DeleteCurrentUserKey(@"Software\Altova\XML Spy\Recent Project List");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Deletes the recent-file-list key under the 7.0 branch. The Express case above uses a
    /// different branch and also resets a value.
    /// </summary>
    private WelbeTix CleanInstallShield7()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning InstallShield Developer 7.0");

            //Registry
            DeleteCurrentUserKey(@"Software\InstallShield\Developer\7.0\Recent File List");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Passes the log folder under PROGRAM_FILES to ProcessFilesInPaths with the *.log pattern,
    /// which restricts the call to log files. The meaning of the false flag is set by that base
    /// helper.
    /// </summary>
    private WelbeTix CleanDriverCleaner()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning Driver Cleaner Pro");

            //Direcctory
            ProcessFilesInPaths(PluginBase.PluginPaths.PROGRAM_FILES, @"Driver Cleaner Pro\Log", "*.log", false);
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Deletes nothing: only the ImageFilePath value name is handed to SetCurrentUserValue, so the
    /// key itself stays.
    /// </summary>
    private WelbeTix CleanIsobuster()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning IsoBuster");

            //Registry
            SetCurrentUserValue(@"Software\Smart Projects\IsoBuster", @"ImageFilePath");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Covers two log folders under two roots, APP_DATA and COMMON_APPDATA, which gives four calls
    /// (2 folders × 2 roots). A folder that does not exist is left to ProcessFilesInPaths to
    /// handle. A throw from any call skips the calls after it.
    /// </summary>
    private WelbeTix CleanAcronisTrueImage()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning Acronis True Image");

            //Directory
            ProcessFilesInPaths(PluginBase.PluginPaths.APP_DATA, @"Acronis\TrueImage\Logs", "*.log", false);
            ProcessFilesInPaths(PluginBase.PluginPaths.APP_DATA, @"Acronis\TrueImageHome\Logs", "*.log", false);
            ProcessFilesInPaths(PluginBase.PluginPaths.COMMON_APPDATA, @"Acronis\TrueImage\Logs", "*.log", false);
            ProcessFilesInPaths(PluginBase.PluginPaths.COMMON_APPDATA, @"Acronis\TrueImageHome\Logs", "*.log", false);
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Calls ApplyFileOption on the cache folder under LOCAL_APP_DATA with the flag false. Unlike
    /// the log cases, no file pattern argument is passed.
    /// </summary>
    private WelbeTix CleanTiVoDesktop()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning TiVo Desktop");

            //Direcctory
            ApplyFileOption(PluginBase.PluginPaths.LOCAL_APP_DATA, @"TiVo Desktop\Cache", false);
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Deletes one named log file under the COMMON_APPDATA root rather than a pattern of files.
    /// </summary>
    private WelbeTix CleanPerfectDisk()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning PerfectDisk 7.0");

            //Files
            DeleteFilesInPaths(PluginBase.PluginPaths.COMMON_APPDATA, @"Raxco\PerfectDisk\7.0\PerfectDisk.log");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Deletes the recent-file-list and history keys. Both sit under the same product key, which is
    /// kept.
    /// </summary>
    private WelbeTix CleanFoxitReader()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning Foxit Reader");

            //Registry
            DeleteCurrentUserKey(@"Software\Foxit Software\Foxit Reader\Recent File List");
            DeleteCurrentUserKey(@"Software\Foxit Software\Foxit Reader\History");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// The three office-suite helpers differ only in root and target file. This one is rooted at
    /// PROGRAM_FILES, while the version-2 and version-3 helpers use APP_DATA.
    /// </summary>
    private WelbeTix CleanOpenOffice114()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning OpenOffice 1.14");

            //Files
            DeleteFilesInPaths(PluginBase.PluginPaths.PROGRAM_FILES, @"OpenOffice.org1.1.4\user\registry\data\org\openoffice\Office\Common.xcu");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Works like the previous helper but is rooted at APP_DATA, in a folder whose name carries the
    /// major version.
    /// </summary>
    private WelbeTix CleanOpenOffice2()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning OpenOffice 2.0");

            //Files
            DeleteFilesInPaths(PluginBase.PluginPaths.APP_DATA, @"OpenOffice.org2\user\registry\data\org\openoffice\Office\Common.xcu");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Targets Histories.xcu instead of Common.xcu, in a folder layout where the version is its own
    /// path segment.
    /// </summary>
    private WelbeTix CleanOpenOffice3()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning OpenOffice 3.0");

            //Files
            DeleteFilesInPaths(PluginBase.PluginPaths.APP_DATA, @"OpenOffice.org\3\user\registry\data\org\openoffice\Office\Histories.xcu");
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// Deletes four list keys, then calls SetNumberedValues on the Settings key. The prefix "File "
    /// passed to that call includes its trailing space as part of the string.
    /// </summary>
    private WelbeTix CleanExamDiff()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning ExamDiff");

            //Registry
            DeleteCurrentUserKey(@"Software\PrestoSoft\ExamDiff\AutoPick");
            DeleteCurrentUserKey(@"Software\PrestoSoft\ExamDiff\Recent Find Strings");
            DeleteCurrentUserKey(@"Software\PrestoSoft\ExamDiff\Recent Left Files");
            DeleteCurrentUserKey(@"Software\PrestoSoft\ExamDiff\Recent Right Files");
            SetNumberedValues(@"Software\PrestoSoft\ExamDiff\Settings", "File ", 2, 1);
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }

    /// <summary>
    /// The Pro variant deletes seven keys, adding directory and session lists to those of the plain
    /// variant. It ends with the same SetNumberedValues call on its own Settings key.
    /// </summary>
    private WelbeTix CleanExamDiffPro()
    {
        WelbeTix lResult = WelbeTix.WD_S_PLUGK_CALL_SUCCESS;

        try
        {
            // Log Entry
            FileLogger.LogFormatted(WDLogLevel.WD_LOGLEVEL_INFO, "Cleaning ExamDiff Pro");

            //Registry
            DeleteCurrentUserKey(@"Software\PrestoSoft\ExamDiff Pro\AutoPick");
            DeleteCurrentUserKey(@"Software\PrestoSoft\ExamDiff Pro\Recent Find Strings Bin");
            DeleteCurrentUserKey(@"Software\PrestoSoft\ExamDiff Pro\Recent Left Directories");
            DeleteCurrentUserKey(@"Software\PrestoSoft\ExamDiff Pro\Recent Left Files");
            DeleteCurrentUserKey(@"Software\PrestoSoft\ExamDiff Pro\Recent Right Directories");
            DeleteCurrentUserKey(@"Software\PrestoSoft\ExamDiff Pro\Recent Right Files");
            DeleteCurrentUserKey(@"Software\PrestoSoft\ExamDiff Pro\Recent Session Files");
            SetNumberedValues(@"Software\PrestoSoft\ExamDiff Pro\Settings", "File ", 2, 1);
        }
        catch (Exception lEx)
        {
            lResult = WelbeTix.WD_E_PLUGK_CALL_FAILED;
            FileLogger.LogException(lEx);
        }
        return lResult;
    }
}
