/*
 * Maps a filter string to a member of the nested UPluginsWeb enum and, for a recognised member,
 * runs one private routine that hands registry paths, value names, single files, folders or file
 * patterns to helpers inherited from PluginBase. Validate and Clean both go through Plugin, which
 * parses the text with ParseEnum and turns a parsed member into UNSUPPORTED when CheckVersion does
 * not return RC_OK. CheckVersion passes only when pluginVersion is non-null, and Clean also
 * requires isFullyInitialised before it dispatches through one switch case per member. Each
 * non-constructor method wraps its work in try/catch, logs exceptions through FileLogger and
 * reports failure as a WelbeTix code instead of throwing.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Derives from PluginBase and declares no fields of its own; the helpers, pluginVersion and
/// isFullyInitialised used below all come from the base.
/// </summary>
public class PluginCleaner : PluginBase {

    /// <summary>
    /// Lists the recognised cleaning targets plus two sentinels. The real members start at 1 and
    /// take implicit values that count upward, so UPLUGIN_AVANT_BROWSER is 2 and UPLUGIN_GETRIGHT
    /// is 3. Inserting a member in the middle shifts the numeric value of every member after it,
    /// and each real member needs its own case in Clean or it falls to the default branch.
    /// </summary>
    [Serializable]
    private enum UPluginsWeb
    {
        /// <summary>
        /// Result for text that did not parse or for an exception inside Plugin; Plugin also starts
        /// from this value.
        /// </summary>
        INVALID = -1,
        /// <summary>
        /// Result for a parsed target that CheckVersion rejected. Because it is 0, it is also the
        /// default value of any UPluginsWeb variable that was never assigned.
        /// </summary>
        UNSUPPORTED = 0,
        UPLUGIN_ABSOLUTE_FTP = 1,

        UPLUGIN_AVANT_BROWSER,

        UPLUGIN_GETRIGHT,
        UPLUGIN_GETRIGHT_EXPBAR,
        UPLUGIN_GETRIGHT_DWNMNGR,

        UPLUGIN_GOOGLE_TOOLBAR,
        UPLUGIN_GOOGLE_DESKBAR,
        UPLUGIN_GOOGLE_QSB,
        UPLUGIN_GOOGLE_NAV_CLIENT,
        UPLUGIN_GOOGLE_CLDRSYNC,
        UPLUGIN_GOOGLE_TALK,
        UPLUGIN_GOOGLE_EARTH,

        UPLUGIN_CUTE_FTP_7,
        UPLUGIN_CUTE_FTP_8,
        UPLUGIN_COPERNIC_AGENT,
        UPLUGIN_DOWNLOAD_ACCELERATOR,

        UPLUGIN_EUDORA_MAIL,
        UPLUGIN_GOZILLA_DWNMNGR,

        UPLUGIN_LIMEWIRE_4_8,

        UPLUGIN_MACROMEDIA_FLASH_4,
        UPLUGIN_MACROMEDIA_FLASH_5,
        UPLUGIN_MACROMEDIA_FLASH_MX,
        UPLUGIN_MACROMEDIA_FLASH_MX2004,
        UPLUGIN_MACROMEDIA_HOMESITE_5,
        UPLUGIN_MACROMEDIA_FIREWORKS_6,
        UPLUGIN_MACROMEDIA_DREAMWEAVER_MX,
        UPLUGIN_WEBFERRET_3,

        UPLUGIN_YAHOO_MESSENGER,
        UPLUGIN_YAHOO_TOOLBAR,

        UPLUGIN_WINLIVE_TOOLBAR,
        UPLUGIN_KAZAA,
        UPLUGIN_EMULE,
        UPLUGIN_JAVA,
        UPLUGIN_FRESH_DOWNLOAD,
        UPLUGIN_ACEHTML_5,
        UPLUGIN_LEECHGET,
        UPLUGIN_DWN_ACCPLUS,
        UPLUGIN_MORPHEUS,
        UPLUGIN_VNC_VIEWER_3,
        UPLUGIN_VNC_VIEWER_4,
        UPLUGIN_VUZE,
        UPLUGIN_BITTORRENT,
        /// <summary>
        /// Last member, value 43 under the implicit numbering; a member appended after it takes 44
        /// and needs a matching case in Clean.
        /// </summary>
        UPLUGIN_LOGMEIN

    }

    /// <summary>
    /// Leaves all setup to the parameterless base constructor, so whether pluginVersion and
    /// isFullyInitialised are set afterwards is decided there.
    /// </summary>
    public PluginCleaner() : base() { }

    /// <summary>
    /// Passes the version to the base. CheckVersion, and through it Validate and Clean, accepts a
    /// target only when pluginVersion is non-null.
    /// </summary>
    public PluginCleaner(Version aVersion) : base(aVersion) { }

    /// <summary>
    /// Same as the version-only constructor, with oCRegM and oCFilesM passed on to the base as
    /// given.
    /// </summary>
    public PluginCleaner(Version aVersion, CRegM oCRegM, CFilesM oCFilesM)
        : base(aVersion, oCRegM, oCFilesM) { }

    /// <summary>
    /// Returns RC_OK only when Plugin yields a real target and runs no cleaning step. For example,
    /// if ParseEnum maps the filter to UPLUGIN_JAVA and pluginVersion is set, the result is RC_OK.
    /// With pluginVersion null, the same filter becomes UNSUPPORTED and the result stays RC_ERROR.
    /// </summary>
    public override WelbeTix Validate(string psFilter)
    {

        // Description  : Checks whether the filter names a supported plugin
        // Params       : [IN]psFilter, the filter
        // Returns      : Success or Failure result

        WelbeTix lRes = WelbeTix.RC_ERROR;
        try
        {
            UPluginsWeb lPlugin = Plugin(psFilter);
            // Both sentinels leave lRes at its starting RC_ERROR, so Validate does not tell
            // unparsable text from a rejected target. Clean does tell them apart:
            // RC_PLUGIN_NOTFOUND for the first, RC_OK with a log line for the second.
            if (lPlugin != UPluginsWeb.INVALID &&
                lPlugin != UPluginsWeb.UNSUPPORTED)
            {
                lRes = WelbeTix.RC_OK;
            }
        }
        catch (Exception oEx)
        {
            // Plugin already catches and logs its own exceptions, so this branch only sees a throw
            // from code outside that call.
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    /// <summary>
    /// Turns filter text into a member. The result of ParseEnum is cast to UPluginsWeb, and any
    /// value other than INVALID is then passed to CheckVersion and replaced by UNSUPPORTED if that
    /// check does not return RC_OK. An exception from the parse or the cast is logged and gives
    /// INVALID, the same value as text that did not parse, so callers see one sentinel for both.
    /// </summary>
    private UPluginsWeb Plugin(string psFilter)
    {
        // Starting from INVALID means the catch path and an unparsable filter return the same
        // value.
        UPluginsWeb lPlugin = UPluginsWeb.INVALID;
        try
        {
            lPlugin = (UPluginsWeb)ParseEnum<UPluginsWeb>(psFilter);
            // The INVALID test skips the version check for text that did not parse, which keeps
            // INVALID distinct from UNSUPPORTED. The enum value is boxed when it is passed to the
            // object parameter of CheckVersion.
            if (lPlugin != UPluginsWeb.INVALID && CheckVersion(lPlugin) != WelbeTix.RC_OK)
            {
                lPlugin = UPluginsWeb.UNSUPPORTED;
            }
        }
        catch (Exception oEx)
        {
            lPlugin = UPluginsWeb.INVALID;
            FileLogger.LogException(oEx);
        }
        return lPlugin;
    }

    /// <summary>
    /// Overrides the base check with a type test and a null test only: value must be a boxed
    /// UPluginsWeb and pluginVersion must be non-null. Neither the member passed nor the version
    /// held changes the result, so once a version is set, every member Plugin sends is accepted.
    /// </summary>
    protected override WelbeTix CheckVersion(object value)
    {

        // Description  : Checks the plugin against the version
        // Params       : [IN]value, the value
        // Returns      : Success or Failure result

        WelbeTix lRes = WelbeTix.RC_ERROR;
        try
        {
            // The null test comes first because && short-circuits and GetType on null would throw.
            // GetType().Equals compares exact runtime types, so a boxed int with the same numeric
            // value fails.
            if (value != null &&
                value.GetType().Equals(typeof(UPluginsWeb)) &&
                pluginVersion != null)
            {
                lRes = WelbeTix.RC_OK;
            }
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    /// <summary>
    /// Runs the cleaning routine for the target named by path, which is treated as filter text and
    /// passed to Plugin, not used as a file location. The result is RC_ERROR when
    /// isFullyInitialised is false or an exception escapes, RC_PLUGIN_NOTFOUND for INVALID, and
    /// RC_OK for UNSUPPORTED (logged and skipped) and for every matched target.
    /// </summary>
    public override WelbeTix Clean(string path)
    {

        // Description  : Cleans the plugin
        // Params       : [IN]path, the path
        // Returns      : Success or Failure result

        WelbeTix lRes = WelbeTix.RC_ERROR;
        try
        {
            // Without full initialisation nothing is parsed or logged, and the starting RC_ERROR
            // is returned.
            if (isFullyInitialised)
            {
                UPluginsWeb lPlugin = Plugin(path);
                // RC_OK is set before the switch, and only the default branch changes it. The
                // WelbeTix returned by the called routine is not read; each routine logs its own
                // exceptions and returns instead of throwing.
                lRes = WelbeTix.RC_OK;
                // All 43 real members have a case here. A member added to the enum without a case
                // lands in default and reports RC_PLUGIN_NOTFOUND.
                switch (lPlugin)
                {
                    case UPluginsWeb.UPLUGIN_ABSOLUTE_FTP:
                        {
                            CleanAbsoluteFtp();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_AVANT_BROWSER:
                        {
                            CleanAvantBrowser();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_GETRIGHT:
                        {
                            CleanGetRight();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_GETRIGHT_EXPBAR:
                        {
                            CleanGetRightExplorerBar();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_GETRIGHT_DWNMNGR:
                        {
                            CleanGetRightDownloadManager();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_GOOGLE_TOOLBAR:
                        {
                            CleanGoogleToolbar();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_GOOGLE_DESKBAR:
                        {
                            CleanGoogleDeskbar();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_GOOGLE_QSB:
                        {
                            CleanGoogleQuickSearchBox();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_GOOGLE_NAV_CLIENT:
                        {
                            CleanGoogleNavClient();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_GOOGLE_CLDRSYNC:
                        {
                            CleanGoogleCalendarSync();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_GOOGLE_TALK:
                        {
                            CleanGoogleTalk();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_GOOGLE_EARTH:
                        {
                            CleanGoogleEarth();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_CUTE_FTP_7:
                        {
                            CleanCuteFtp7();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_CUTE_FTP_8:
                        {
                            CleanCuteFtp8();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_COPERNIC_AGENT:
                        {
                            CleanCopernicAgent();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_DOWNLOAD_ACCELERATOR:
                        {
                            CleanDownloadAccelerator();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_EUDORA_MAIL:
                        {
                            CleanEudoraMail();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_GOZILLA_DWNMNGR:
                        {
                            CleanGozillaDownloadManager();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_LIMEWIRE_4_8:
                        {
                            CleanLimeWire();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_MACROMEDIA_FLASH_4:
                        {
                            CleanFlash4();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_MACROMEDIA_FLASH_5:
                        {
                            CleanFlash5();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_MACROMEDIA_FLASH_MX:
                        {
                            CleanFlashMx();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_MACROMEDIA_FLASH_MX2004:
                        {
                            CleanFlashMx2004();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_MACROMEDIA_HOMESITE_5:
                        {
                            CleanHomesite5();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_MACROMEDIA_FIREWORKS_6:
                        {
                            CleanFireworks6();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_MACROMEDIA_DREAMWEAVER_MX:
                        {
                            CleanDreamweaverMx();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_WEBFERRET_3:
                        {
                            CleanWebFerret3();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_YAHOO_MESSENGER:
                        {
                            CleanYahooMessenger();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_YAHOO_TOOLBAR:
                        {
                            CleanYahooToolbar();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_WINLIVE_TOOLBAR:
                        {
                            CleanWindowsLiveToolbar();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_KAZAA:
                        {
                            CleanKazaa();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_EMULE:
                        {
                            CleanEmule();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_JAVA:
                        {
                            CleanJava();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_FRESH_DOWNLOAD:
                        {
                            CleanFreshDownload();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_ACEHTML_5:
                        {
                            CleanAceHtml5();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_LEECHGET:
                        {
                            CleanLeechGet();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_DWN_ACCPLUS:
                        {
                            CleanDownloadAcceleratorPlus();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_MORPHEUS:
                        {
                            CleanMorpheus();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_VNC_VIEWER_3:
                        {
                            CleanVncViewer3();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_VNC_VIEWER_4:
                        {
                            CleanVncViewer4();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_VUZE:
                        {
                            CleanVuze();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_BITTORRENT:
                        {
                            CleanBitTorrent();
                            break;
                        }
                    case UPluginsWeb.UPLUGIN_LOGMEIN:
                        {
                            CleanLogMeIn();
                            break;
                        }
                    // Reached when Plugin turned a parsed target into UNSUPPORTED because
                    // pluginVersion was null, or when the text itself parsed to UNSUPPORTED. The
                    // first placeholder receives lPlugin, so the log shows UNSUPPORTED rather than
                    // the incoming text, and the second shows pluginVersion.
                    case UPluginsWeb.UNSUPPORTED:
                        {
                            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG,
                                "Unsupported plugin '{0}' for version " +
                                "{1} found and skipped from cleaning.",
                                lPlugin, pluginVersion);
                            break;
                        }
                    // Catches INVALID, which comes from unparsable text or an exception in Plugin,
                    // plus any numeric value that has no named member.
                    default:
                        {
                            lRes = WelbeTix.RC_PLUGIN_NOTFOUND;
                            break;
                        }
                }
            }
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;
    }
    // Plugin_Definitions Start

    private WelbeTix CleanAbsoluteFtp()
    {

        // Same shape as every routine below: lRes starts at RC_OK and becomes RC_ERROR only if a
        // step throws. A throw skips the remaining steps, but the steps before it stay done. This
        // routine makes a single call, handing one subkey path under Software to
        // DeleteCurrentUserKey.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Absolute FTP");
            DeleteCurrentUserKey("Software\\Van Dyke Technologies\\AbsoluteFTP\\Recent File List");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;
    }

    private WelbeTix CleanAvantBrowser()
    {

        // Passes four single files, each as a path relative to the APP_DATA root, to
        // DeleteFilesInPaths. If one call throws, the files listed after it are not reached by
        // this routine.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Avant Browser");
            DeleteFilesInPaths(PluginBase.PluginPaths.APP_DATA, "avant browser\\blockedpopups.dat");
            DeleteFilesInPaths(PluginBase.PluginPaths.APP_DATA, "avant browser\\reopen.dat");
            DeleteFilesInPaths(PluginBase.PluginPaths.APP_DATA, "avant browser\\keywords.dat");
            DeleteFilesInPaths(PluginBase.PluginPaths.APP_DATA, "avant browser\\recents.dat");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;
    }

    private WelbeTix CleanGetRight()
    {

        // Passes three subkeys to DeleteCurrentUserKey and one history file relative to
        // PROGRAM_FILES. The MRU subkey is also passed by CleanGetRightDownloadManager, so either
        // target addresses it.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning GetRight");
            DeleteCurrentUserKey("Software\\Headlight\\GetRight\\MRU");
            // Registry key names are case-insensitive, so TypedURLS here and TypedURLs in
            // CleanGetRightDownloadManager name the same subkey.
            DeleteCurrentUserKey("Software\\Headlight\\GetRight\\TypedURLS");
            DeleteCurrentUserKey("Software\\Headlight\\GetRight\\Recent File List");
            // The one file step here is relative to PROGRAM_FILES rather than a per-user root.
            DeleteFilesInPaths(PluginBase.PluginPaths.PROGRAM_FILES, "GetRight\\GetRight.hst");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;
    }

    private WelbeTix CleanGetRightExplorerBar()
    {

        // A single subkey under the VB and VBA Program Settings branch, with no file step.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning GetRight Explorer Bar");
            DeleteCurrentUserKey("Software\\VB and VBA Program Settings\\GetRightExplorerBar\\CachedData");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;
    }

    private WelbeTix CleanGetRightDownloadManager()
    {

        // Shares MRU and TypedURLs with CleanGetRight but adds RecentServers, TypedDescs and
        // FtpSearch, and addresses no file. Selecting one of the two targets therefore does not
        // cover everything the other does.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning GetRight Download Manager");
            DeleteCurrentUserKey("Software\\Headlight\\GetRight\\MRU");
            DeleteCurrentUserKey("Software\\Headlight\\GetRight\\RecentServers");
            DeleteCurrentUserKey("Software\\Headlight\\GetRight\\TypedURLs");
            DeleteCurrentUserKey("Software\\Headlight\\GetRight\\TypedDescs");
            DeleteCurrentUserKey("Software\\Headlight\\GetRight\\FtpSearch");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanGoogleToolbar()
    {

        // Mixes three kinds of step: a subkey passed to DeleteCurrentUserKey, a
        // SetCurrentUserValue call that names a key and a value name but passes no data, and
        // ApplyFileOption on a folder relative to APP_DATA with false as its flag.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Google Toolbar");
            DeleteCurrentUserKey("Software\\Google\\NavClient\\1.1\\History");
            // Only the value named KillPopupCount under Options is addressed; the Options key
            // itself is not passed to any delete helper.
            SetCurrentUserValue("Software\\Google\\NavClient\\1.1\\Options", "KillPopupCount");
            ApplyFileOption(PluginBase.PluginPaths.APP_DATA, "Google\\Local Search History", false);
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;
    }

    private WelbeTix CleanGoogleDeskbar()
    {

        // Passes two sibling history subkeys; their parent key is not passed to any helper.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Google Deskbar");
            DeleteCurrentUserKey("Software\\Google\\Deskbar\\urlhistory");
            DeleteCurrentUserKey("Software\\Google\\Deskbar\\termhistory");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;
    }

    private WelbeTix CleanGoogleQuickSearchBox()
    {

        // Six files in one folder relative to LOCAL_APP_DATA: cache, main and ranking, each once
        // with a .db extension and once with .backup.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Google Quick Search Box");
            DeleteFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "Google\\Quick Search Box\\cache.db");
            DeleteFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "Google\\Quick Search Box\\main.db");
            DeleteFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "Google\\Quick Search Box\\ranking.db");
            DeleteFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "Google\\Quick Search Box\\cache.backup");
            DeleteFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "Google\\Quick Search Box\\main.backup");
            DeleteFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "Google\\Quick Search Box\\ranking.backup");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanGoogleNavClient()
    {

        // Passes the NavClient parent and the name History to DeleteMatchingKeys.
        // CleanGoogleToolbar instead passes the full path of the History subkey under the 1.1 key.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Google Navigation Client");
            DeleteMatchingKeys("Software\\Google\\NavClient", "History");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanGoogleCalendarSync()
    {

        // Passes a folder relative to LOCAL_APP_DATA, the *.log pattern and false to
        // ProcessFilesInPaths. Every ProcessFilesInPaths call in this class passes false.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Google Calendar Sync");
            ProcessFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "Google\\Google Calendar Sync\\logs",
                            "*.log", false);
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;
    }

    private WelbeTix CleanGoogleTalk()
    {

        // Two folders with different patterns: *.txt for the status folder and *.log for the
        // chatlogs folder.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Google Talk");
            ProcessFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "Google\\Google Talk\\status", "*.txt", false);
            ProcessFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "Google\\Google Talk\\chatlogs", "*.log", false);
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;
    }

    private WelbeTix CleanGoogleEarth()
    {

        // Addresses the same two cache file names, dbcache.dat and its .index companion, under
        // three roots: APP_DATA, LOCAL_APP_DATA and LOCAL_LOW. Two search subkeys follow, one per
        // edition key. The file steps run first, so a throw in any of the six file calls leaves
        // both subkeys untouched.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Google Earth");
            DeleteFilesInPaths(PluginBase.PluginPaths.APP_DATA, "Google\\GoogleEarth\\dbcache.dat");
            DeleteFilesInPaths(PluginBase.PluginPaths.APP_DATA, "Google\\GoogleEarth\\dbcache.dat.index");
            DeleteFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "Google\\GoogleEarth\\dbcache.dat");
            DeleteFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "Google\\GoogleEarth\\dbcache.dat.index");
            DeleteFilesInPaths(PluginBase.PluginPaths.LOCAL_LOW, "Google\\GoogleEarth\\dbcache.dat");
            DeleteFilesInPaths(PluginBase.PluginPaths.LOCAL_LOW, "Google\\GoogleEarth\\dbcache.dat.index");
            DeleteCurrentUserKey("Software\\Google\\Google Earth Plus\\Search");
            DeleteCurrentUserKey("Software\\Google\\Google Earth Pro\\Search");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;
    }

    private WelbeTix CleanCuteFtp7()
    {

        // The registry steps do not depend on the version: SetValueForPaths and DeleteMatchingKeys
        // get the same arguments here as in CleanCuteFtp8. Only the four folder paths carry the
        // 7.0 segment, a Cache and a CacheThumbs folder for each of the two product folder names.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Cute FTP 7.0");
            // SetValueForPaths receives the parent branch, a key name and the value name
            // QCHistory; how these three are combined is left to the base helper.
            SetValueForPaths("Software\\GlobalSCAPE", "QCToolbar", "QCHistory");
            DeleteMatchingKeys("Software\\GlobalSCAPE", "Recent");
            ApplyFileOption(PluginBase.PluginPaths.LOCAL_APP_DATA, "GlobalSCAPE\\CuteFTP Pro\\7.0\\Cache", false);
            ApplyFileOption(PluginBase.PluginPaths.LOCAL_APP_DATA, "GlobalSCAPE\\CuteFTP Pro\\7.0\\CacheThumbs", false);
            ApplyFileOption(PluginBase.PluginPaths.LOCAL_APP_DATA, "GlobalSCAPE\\CuteFTP\\7.0\\Cache", false);
            ApplyFileOption(PluginBase.PluginPaths.LOCAL_APP_DATA, "GlobalSCAPE\\CuteFTP\\7.0\\CacheThumbs", false);
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;
    }

    private WelbeTix CleanCuteFtp8()
    {

        // Identical to CleanCuteFtp7 except for the 8.0 folder segment, so choosing both targets
        // sends the same registry arguments twice.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Cute FTP 8.0");
            SetValueForPaths("Software\\GlobalSCAPE", "QCToolbar", "QCHistory");
            DeleteMatchingKeys("Software\\GlobalSCAPE", "Recent");
            ApplyFileOption(PluginBase.PluginPaths.LOCAL_APP_DATA, "GlobalSCAPE\\CuteFTP Pro\\8.0\\Cache", false);
            ApplyFileOption(PluginBase.PluginPaths.LOCAL_APP_DATA, "GlobalSCAPE\\CuteFTP Pro\\8.0\\CacheThumbs", false);
            ApplyFileOption(PluginBase.PluginPaths.LOCAL_APP_DATA, "GlobalSCAPE\\CuteFTP\\8.0\\Cache", false);
            ApplyFileOption(PluginBase.PluginPaths.LOCAL_APP_DATA, "GlobalSCAPE\\CuteFTP\\8.0\\CacheThumbs", false);
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;
    }

    private WelbeTix CleanCopernicAgent()
    {

        // This is the only ApplyFileOption call in this class that passes true as its flag; every
        // other call passes false.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Copernic Agent");
            ApplyFileOption(PluginBase.PluginPaths.APP_DATA, "Copernic\\Agent\\Searches", true);
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;
    }

    private WelbeTix CleanDownloadAccelerator()
    {

        // Passes two folders relative to PROGRAM_FILES and three current-user subkeys.
        // CleanDownloadAcceleratorPlus uses the same ADS\SecondMedia and HistoryCombo subkeys, but
        // sends FileList to DeleteLocalMachineKey and adds a Log folder.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Download Accelerator");
            ApplyFileOption(PluginBase.PluginPaths.PROGRAM_FILES, "DAP\\Ads", false);
            ApplyFileOption(PluginBase.PluginPaths.PROGRAM_FILES, "DAP\\Temp", false);
            DeleteCurrentUserKey("Software\\SpeedBit\\Download Accelerator\\ADS\\SecondMedia");
            DeleteCurrentUserKey("Software\\SpeedBit\\Download Accelerator\\FileList");
            DeleteCurrentUserKey("Software\\SpeedBit\\Download Accelerator\\HistoryCombo");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanEudoraMail()
    {

        // Passes two files that share the base name Trash, a .toc and a .mbx, relative to
        // PROGRAM_FILES; no per-user root is involved.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Eudora Mail");
            DeleteFilesInPaths(PluginBase.PluginPaths.PROGRAM_FILES, "Qualcomm\\Eudora\\Trash.toc");
            DeleteFilesInPaths(PluginBase.PluginPaths.PROGRAM_FILES, "Qualcomm\\Eudora\\Trash.mbx");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanGozillaDownloadManager()
    {

        // Passes three files in one folder under PROGRAM_FILES, each with its own call, so a throw
        // on the first skips the other two.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Gozilla Download Manager");
            DeleteFilesInPaths(PluginBase.PluginPaths.PROGRAM_FILES, "go!zilla\\filelist.gzl");
            DeleteFilesInPaths(PluginBase.PluginPaths.PROGRAM_FILES, "go!zilla\\golog.htm");
            DeleteFilesInPaths(PluginBase.PluginPaths.PROGRAM_FILES, "go!zilla\\leech.hst");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanLimeWire()
    {

        // The only routine here that uses the PROFILE root; it passes two files in a dot-prefixed
        // folder beneath it.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning LimeWire 4.8");
            DeleteFilesInPaths(PluginBase.PluginPaths.PROFILE, ".limewire\\fileurns.cache");
            DeleteFilesInPaths(PluginBase.PluginPaths.PROFILE, ".limewire\\fileurns.bak");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanFlash4()
    {

        // Delegates to MacromediaFlash with 4. MacromediaFlash catches and logs its own
        // exceptions, so this catch only sees a throw from the log call. Its returned WelbeTix is
        // not read, which leaves lRes at RC_OK.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Macromedia Flash 4.0");
            MacromediaFlash(4);
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;


    }

    private WelbeTix CleanFlash5()
    {

        // Same shape as CleanFlash4, passing 5.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Macromedia Flash 5.0");
            MacromediaFlash(5);
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanFlashMx()
    {

        // The MX target maps to the number 6, which MacromediaFlash appends to the key path.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Macromedia Flash MX");
            MacromediaFlash(6);
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanFlashMx2004()
    {

        // Maps to 7, the top of the range MacromediaFlash accepts.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Macromedia Flash MX 2004");
            MacromediaFlash(7);
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;


    }

    /// <summary>
    /// Shared by the four Flash targets. It builds a version-specific key path, passes three subkey
    /// names under it to DeleteMatchingKeys, then addresses one folder under APP_DATA. A version
    /// outside 4 to 7 skips every step and still returns RC_OK.
    /// </summary>
    private WelbeTix MacromediaFlash(int version)
    {

        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            if (version >= 4 && version <= 7)
            {
                // For version 6 the string ends in "Flash 6". int.ToString adds no padding, so 4
                // gives "4", not "04".
                string sUser = "Software\\Macromedia\\Flash " + version.ToString();
                DeleteMatchingKeys(sUser, "Import");
                DeleteMatchingKeys(sUser, "Open Document");
                DeleteMatchingKeys(sUser, "Recent File List");
                // This folder path does not contain the version, so all four Flash targets address
                // the same folder.
                ApplyFileOption(PluginBase.PluginPaths.APP_DATA, "Macromedia\\Flash Player", false);
            }
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;
    }

    private WelbeTix CleanHomesite5()
    {

        // One recent-files subkey; no file step.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Macromedia Homesite 5.0");
            DeleteCurrentUserKey("Software\\Macromedia\\HomeSite5\\RecentFiles");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanFireworks6()
    {

        // One subkey, passed as a full path exactly as spelled; only letter case may differ from
        // the key on the machine.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Macromedia Fireworks 6.0");
            DeleteCurrentUserKey("Software\\Macromedia\\Firework 6\\Recent File List");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanDreamweaverMx()
    {

        // One recent-file-list subkey, passed as a full path; no file step.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Macromedia Dreamweaver MX");
            DeleteCurrentUserKey("Software\\Macromedia\\Dreamweaver MX 2004\\Recent File List");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanWebFerret3()
    {

        // Passes a key path and the value name Search History to SetCurrentUserValue, addressing
        // one named value rather than a whole key.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Web Ferret 3.0");
            SetCurrentUserValue("Software\\FerretSoft\\NetFerret\\CurrentVersion\\Web", "Search History");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanYahooMessenger()
    {

        // Addresses a profiles folder under PROGRAM_FILES, then passes the profiles parent key and
        // a two-level name ending in Recent to DeleteMatchingKeys. This is the only
        // DeleteMatchingKeys call here whose name contains a separator.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Yahoo Messenger");
            ApplyFileOption(PluginBase.PluginPaths.PROGRAM_FILES, "yahoo!\\messenger\\profiles", false);
            DeleteMatchingKeys("Software\\Yahoo\\Pager\\profiles", "IMVironments\\Recent");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanYahooToolbar()
    {

        // One search-history subkey; no file step.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Yahoo Toolbar");
            DeleteCurrentUserKey("Software\\Yahoo\\Companion\\SearchHistory");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanWindowsLiveToolbar()
    {

        // Two value names, History and SearchStrings, under two different keys of the same parent
        // branch; no key is removed.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Windows Live Toolbar");
            SetCurrentUserValue("Software\\Microsoft\\MSN Apps\\SearchBox", "History");
            SetCurrentUserValue("Software\\Microsoft\\MSN Apps\\MSN Toolbar", "SearchStrings");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanKazaa()
    {

        // Two db folders under PROGRAM_FILES, one for each install folder name, then three
        // subkeys: one search key and a recent-file list for each of two editions.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Kazaa");
            ApplyFileOption(PluginBase.PluginPaths.PROGRAM_FILES, "Kazaa Lite\\db", false);
            ApplyFileOption(PluginBase.PluginPaths.PROGRAM_FILES, "Kazaa\\db", false);
            DeleteCurrentUserKey("Software\\Kazaa\\Search");
            DeleteCurrentUserKey("Software\\Kazaa\\Kazaa Lite\\Recent File List");
            DeleteCurrentUserKey("Software\\Kazaa\\KaZaA Media Desktop\\Recent File List");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanEmule()
    {

        // Makes twelve calls. AC_SearchStrings.dat is passed under PROGRAM_FILES, LOCAL_APP_DATA
        // and COMMON_APPDATA; then known.met, known2.met and known2_64.met are passed under each
        // of the same three roots, grouped by root. A throw skips every later call, so the
        // COMMON_APPDATA group, which comes last, is the first to be missed.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning eMule");
            DeleteFilesInPaths(PluginBase.PluginPaths.PROGRAM_FILES, "eMule\\config\\AC_SearchStrings.dat");
            DeleteFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "eMule\\config\\AC_SearchStrings.dat");
            DeleteFilesInPaths(PluginBase.PluginPaths.COMMON_APPDATA, "eMule\\config\\AC_SearchStrings.dat");
            DeleteFilesInPaths(PluginBase.PluginPaths.PROGRAM_FILES, "eMule\\config\\known.met");
            DeleteFilesInPaths(PluginBase.PluginPaths.PROGRAM_FILES, "eMule\\config\\known2.met");
            DeleteFilesInPaths(PluginBase.PluginPaths.PROGRAM_FILES, "eMule\\config\\known2_64.met");
            DeleteFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "eMule\\config\\known.met");
            DeleteFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "eMule\\config\\known2.met");
            DeleteFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "eMule\\config\\known2_64.met");
            DeleteFilesInPaths(PluginBase.PluginPaths.COMMON_APPDATA, "eMule\\config\\known.met");
            DeleteFilesInPaths(PluginBase.PluginPaths.COMMON_APPDATA, "eMule\\config\\known2.met");
            DeleteFilesInPaths(PluginBase.PluginPaths.COMMON_APPDATA, "eMule\\config\\known2_64.met");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanJava()
    {

        // Two cache folders under APP_DATA; the second sits inside the javaws subfolder of the
        // same Deployment parent.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Java");
            ApplyFileOption(PluginBase.PluginPaths.APP_DATA, "Sun\\Java\\Deployment\\cache", false);
            ApplyFileOption(PluginBase.PluginPaths.APP_DATA, "Sun\\Java\\Deployment\\javaws\\cache", false);
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanFreshDownload()
    {

        // One history subkey; no file step.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Fresh Download");
            DeleteCurrentUserKey("Software\\FreshDevices\\FreshDownload\\History");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanAceHtml5()
    {

        // Four sibling subkeys of one parent: Last URLs, Last Projects, Last Open and Last Files.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning AceHTML 5.0 Freeware");
            DeleteCurrentUserKey("Software\\Visicom Media\\AceHTML 5 Freeware\\Last URLs");
            DeleteCurrentUserKey("Software\\Visicom Media\\AceHTML 5 Freeware\\Last Projects");
            DeleteCurrentUserKey("Software\\Visicom Media\\AceHTML 5 Freeware\\Last Open");
            DeleteCurrentUserKey("Software\\Visicom Media\\AceHTML 5 Freeware\\Last Files");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanLeechGet()
    {

        // One history subkey; no file step.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning LeechGet");
            DeleteCurrentUserKey("Software\\Cronosoft\\LeechGet\\History");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanDownloadAcceleratorPlus()
    {

        // The only routine that calls DeleteLocalMachineKey. Its path spells SOFTWARE in capitals,
        // which matches Software because registry names ignore case. The current-user subkeys
        // follow, then three PROGRAM_FILES folders: Temp, Ads and Log.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Download Accelerator Plus");
            DeleteLocalMachineKey("SOFTWARE\\SpeedBit\\Download Accelerator\\FileList");
            DeleteCurrentUserKey("Software\\SpeedBit\\Download Accelerator\\HistoryCombo");
            DeleteCurrentUserKey("Software\\SpeedBit\\Download Accelerator\\ADS\\SecondMedia");
            ApplyFileOption(PluginBase.PluginPaths.PROGRAM_FILES, "DAP\\Temp", false);
            ApplyFileOption(PluginBase.PluginPaths.PROGRAM_FILES, "DAP\\Ads", false);
            ApplyFileOption(PluginBase.PluginPaths.PROGRAM_FILES, "DAP\\Log", false);
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    /// <summary>
    /// One recent-file-list subkey; no file step.
    /// </summary>
    private WelbeTix CleanMorpheus()
    {

        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Morpheus");
            DeleteCurrentUserKey("Software\\Morpheus\\Morpheus\\Recent File List");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanVncViewer3()
    {

        // One MRU subkey. The version 3 and version 4 targets use different parent keys, so each
        // addresses only its own list.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning VNC Viewer 3.0");
            DeleteCurrentUserKey("Software\\ORL\\VNCviewer\\MRU");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanVncViewer4()
    {

        // One MRU subkey under a parent different from the one in CleanVncViewer3.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning VNC Viewer 4.0");
            DeleteCurrentUserKey("Software\\RealVNC\\VNCviewer4\\MRU");
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanVuze()
    {

        // Makes five pattern calls and one folder call: *.bak and *.log in the top-level folder,
        // *.bak in active, *.log in logs and in logs\save, then the tmp folder through
        // ApplyFileOption. Subfolders are named one call each rather than reached through their
        // parent.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning Vuze (Azureus)");
            ProcessFilesInPaths(PluginBase.PluginPaths.APP_DATA, "Azureus", "*.bak", false);
            ProcessFilesInPaths(PluginBase.PluginPaths.APP_DATA, "Azureus", "*.log", false);
            ProcessFilesInPaths(PluginBase.PluginPaths.APP_DATA, "Azureus\\active", "*.bak", false);
            ProcessFilesInPaths(PluginBase.PluginPaths.APP_DATA, "Azureus\\logs", "*.log", false);
            ProcessFilesInPaths(PluginBase.PluginPaths.APP_DATA, "Azureus\\logs\\save", "*.log", false);
            ApplyFileOption(PluginBase.PluginPaths.APP_DATA, "Azureus\\tmp", false);
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanBitTorrent()
    {

        // One pattern, *.old, in one folder under APP_DATA.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning BitTorrent");
            ProcessFilesInPaths(PluginBase.PluginPaths.APP_DATA, "BitTorrent", "*.old", false);
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }

    private WelbeTix CleanLogMeIn()
    {

        // Three patterns in the same LOCAL_APP_DATA folder, one call each for *.log, *.old and
        // *.bak. These are the steps of the routine reached by the last case in the switch.
        WelbeTix lRes = WelbeTix.RC_OK;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_DEBUG, "Cleaning LogMeIn (Hamachi)");
            ProcessFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "LogMeIn Hamachi", "*.log", false);
            ProcessFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "LogMeIn Hamachi", "*.old", false);
            ProcessFilesInPaths(PluginBase.PluginPaths.LOCAL_APP_DATA, "LogMeIn Hamachi", "*.bak", false);
        }
        catch (Exception oEx)
        {
            lRes = WelbeTix.RC_ERROR;
            FileLogger.LogException(oEx);
        }
        return lRes;

    }
    // Plugin_Definitions End
}
