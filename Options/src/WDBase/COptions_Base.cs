/*
 * Holds one mode's option data (System, Bulk or Server) as pairs of static definitions, read
 * through COptions_Lib, and live values condensed from them and then merged with values loaded
 * from folders under an options root. The constructor checks the mode, the read-only flag and the
 * bulk set name, and sets folder paths. SetLicenseInfo must run before any lookup, because it
 * creates the library object, loads static sections, condenses the live data, merges saved data
 * when writable and, in System mode, seeds drive selections. Typed Get and Set calls resolve an
 * enum token, chosen by its enum type, to one static item and one live item, then read or write
 * the live value. Whole buckets pass in and out through EventLogger.DeepCopy, SaveOptions writes
 * the live data back, and one WDLockObject guards the shared dictionaries while the public
 * impersonation fields steer user-level lookups.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;

namespace WDBase {
    /// <summary>
    /// The parameterless constructor leaves every reference field null, including the lock and the
    /// dictionaries, so such an instance holds no usable state until its fields are filled by other
    /// means.
    /// </summary>
    [Serializable]
    public class COptions_Base {
        // ---------------------Members General---------------------------
        protected COptions_Lib _oLib;

        /// <summary>
        /// Set only in the constructor; it decides which dictionaries are loaded, copied, merged
        /// and saved by every method below.
        /// </summary>
        protected OptionsMode _optionsMode;
        /// <summary>
        /// When true, the constructor sets no folder paths, SetLicenseInfo skips LoadLive, and
        /// SetOptions changes memory without writing anything.
        /// </summary>
        protected bool _readOnly;
        /// <summary>
        /// Guards the dictionaries below. Methods that hold it call other methods that acquire it
        /// again, for example SetLicenseInfo calling Reload.
        /// </summary>
        protected WDLockObject _oLock;

        // Storage for loaded options
        protected WD_A_OPTIONDATA _sys;
        /// <summary>
        /// Rebuilt from _sys by Reload, then overlaid with saved System folder data by LoadLive in
        /// Bulk and System modes.
        /// </summary>
        protected WD_A_OPTIONDATA_LIVE _sysl; // Data that has been loaded and will be overwritten by future loads

        /// <summary>
        /// Keyed first by account name, then by section or config name. LoadStatics fills only the
        /// "[All Users]" account, and only in System mode.
        /// </summary>
        protected WD_A_A_OPTIONDATA _users; // Single config Lock but in data use user/config pairs to identify data
        /// <summary>
        /// ResetUsersl builds one entry per account in _users. LoadLive then adds the accounts
        /// listed in _scheduledConfigs that have saved data in the users folder.
        /// </summary>
        protected WD_A_A_OPTIONDATA_LIVE _usersl;

        /// <summary>
        /// Bulk mode static sections; the "Default" definitions are stored here under the key
        /// "Users".
        /// </summary>
        protected WD_A_OPTIONDATA _bo;
        /// <summary>
        /// Condensed from _bo by Reload, then merged with the Bulk folder by LoadLive.
        /// </summary>
        protected WD_A_OPTIONDATA_LIVE _bol; // Data that has been loaded and will be overwritten by future loads

        /// <summary>
        /// Filled by LoadStatics only in Server mode; it stays empty in the other modes, which the
        /// GeneralTokens lookup relies on.
        /// </summary>
        protected WD_A_OPTIONDATA _server; // Data for Jalmerix Server Only
        /// <summary>
        /// Condensed from _server and merged with the Server folder; in Server mode it is the only
        /// live data copied or saved.
        /// </summary>
        protected WD_A_OPTIONDATA_LIVE _serverl; // Data for Jalmerix Server Only

        // Data about discovered configurations for this host, updated by Configure and Scheduler
        // Ignore for live, scheduled configurations require special handling
        protected WD_HASH_SS _scheduledConfigs;

        // Attributes for Informing  higher driver object
        public string accountName_Impersonating;
        /// <summary>
        /// When not null, user-level tokens resolve to this config name instead of the config that
        /// _scheduledConfigs names for the account. DefautToken refuses to run while it is set.
        /// </summary>
        public string config_Impersonating;

        // Internal variables to handle scoping with object referral and paths etc
        protected string _folderOptions;
        /// <summary>
        /// Only stored. SetOptions_Special saves and restores it around a bulk save; nothing else
        /// in this class reads it.
        /// </summary>
        protected string _bulkSetName;

        /// <summary>
        /// This and the other folder paths are derived in SetPath_FolderOptions from the options
        /// root, and stay null for read-only instances until a root is set.
        /// </summary>
        protected string _folderSystem;
        protected string _folderUsers;
        /// <summary>
        /// Set only in Bulk mode; in other modes it keeps its previous value.
        /// </summary>
        protected string _folderBulk;
        protected string _folderServer;
        /// <summary>
        /// Set only in System mode, to "Scheduled Configurations.xml" inside the users folder, so
        /// scheduled configs sit beside the per-account folders.
        /// </summary>
        protected string _fileScheduled; // Full path to the scheduled config file

        /// <summary>
        /// Handed to the COptions_Lib constructor each time SetLicenseInfo runs.
        /// </summary>
        protected LicenseInfo _licenseInfo;

        // ---------------------Constructors----------------------------
        public COptions_Base() {
            // Used for XMLSerialisation Copy Pair 
        }

        /// <summary>
        /// Argument rules: a writable instance needs a folder; Bulk needs a set name when writable
        /// and must have none when read-only; the other modes must never get one. For example,
        /// System with argReadOnly false, a root folder and a null set name passes, while Bulk with
        /// argReadOnly false and a null set name throws "Endpart required ". Any failure is logged,
        /// then rethrown to the caller.
        /// </summary>
        public COptions_Base(OptionsMode argOptionsMode, bool argReadOnly, string argFolderOptions, string argBulkSetName) {
            try {
                if (!argReadOnly && string.IsNullOrEmpty(argFolderOptions)) {
                    throw new WDException("CTOR: folderOptions null");
                }

                _optionsMode = argOptionsMode;
                _readOnly = argReadOnly;

                if (_optionsMode == OptionsMode.Bulk) {
                    if (argReadOnly == true) {
                        if (!string.IsNullOrEmpty(argBulkSetName)) {
                            throw new WDException("Invalid endpart - not required");
                        }
                    } else {
                        if (string.IsNullOrEmpty(argBulkSetName)) {
                            throw new WDException("Endpart required ");
                        }
                    }
                } else {
                    if (!string.IsNullOrEmpty(argBulkSetName)) {
                        throw new WDException("Invalid endpart - not required");
                    }
                }

                // Created before the dictionaries so every later method has a lock to take; only
                // the parameterless constructor skips it.
                _oLock = new WDLockObject();

                // Loaded data initialisations
                // Reduced locking now relies on memory copies of the dictionaries
                _sys = new WD_A_OPTIONDATA();
                // All eight containers are created empty in every mode, so Clear, condenseOptions
                // and the Count tests in the GeneralTokens lookup find empty dictionaries rather
                // than null ones.
                _sysl = new WD_A_OPTIONDATA_LIVE();

                _users = new WD_A_A_OPTIONDATA();
                _usersl = new WD_A_A_OPTIONDATA_LIVE();

                _bo = new WD_A_OPTIONDATA();
                _bol = new WD_A_OPTIONDATA_LIVE();

                _server = new WD_A_OPTIONDATA();
                _serverl = new WD_A_OPTIONDATA_LIVE();

                // Other modes leave this null. The uses in ResetUsersl, the bucket copies,
                // SaveOptions and LoadLive sit behind System checks, and the private lookup by
                // account name reports Failure when it meets null.
                if (_optionsMode == OptionsMode.System) {
                    _scheduledConfigs = new WD_HASH_SS();
                }

                // Internal variable initialisation
                if (argReadOnly == false) {
                    // The paths are derived only for writable instances; a read-only instance
                    // keeps null folders and a null set name.
                    SetPath_FolderOptions(argFolderOptions);
                    SetBulkSetName(argBulkSetName);
                }
            } catch (Exception f) {
                // Logged here, then rethrown so the caller still sees the construction failure.
                FileLogger.LogException(f);
                throw f;
            }
        }

        // ---------------------Messages----------------------------
        public void SetLicenseInfo(LicenseInfo argLicenseInfo) {
            // The order inside the lock matters. _oLib must exist before LoadStatics reads
            // definitions. Reload condenses those definitions, so it must follow them. LoadLive
            // merges saved files into the condensed live data. ConfigureDiskSelections reads the
            // GLOBAL_DRIVES live value, so it needs all of the steps before it.
            using (LockScope lc = LockScope.Acquire(_oLock)) {
                _licenseInfo = argLicenseInfo;
                // A new library object is created on every call, so calling SetLicenseInfo again
                // re-reads the statics and rebuilds the live data from scratch before merging.
                _oLib = new COptions_Lib(_licenseInfo);

                // Load the names from the dll files
                LoadStatics();

                // Set and load the names
                Reload();

                // Load and merge live data only for configure based editable options
                if (!_readOnly) {
                    // Read-only instances keep only the condensed defaults and never read saved
                    // files.
                    LoadLive();
                }

                // Routine for GlobalConfigureExecute
                if (_optionsMode == OptionsMode.System) {
                    // Runs after LoadLive, so drives saved on disk win over the automatic
                    // selection.
                    ConfigureDiskSelections();
                }
            }
        }

        // Internal sets
        public void SetPath_FolderOptions(string folderOptions) {
            // An empty root is rejected before any field changes, so a failed call leaves the
            // previous paths in place.
            if (string.IsNullOrEmpty(folderOptions))
                throw new WDException("folderOptions null");

            _folderOptions = folderOptions;

            // Each subfolder name is the enum member name joined to the root with
            // EventLogger.CombinePath; a root R gives R plus "System", R plus "Users" and R plus
            // "Server".
            _folderSystem = EventLogger.CombinePath(folderOptions, OptionsRoots.System.ToString());
            _folderUsers = EventLogger.CombinePath(folderOptions, OptionsRoots.Users.ToString());
            _folderServer = EventLogger.CombinePath(folderOptions, OptionsRoots.Server.ToString());

            if (_optionsMode == OptionsMode.Bulk) {
                // Only Bulk mode gets a bulk folder; LoadLive and SaveOptions use it only in that
                // mode.
                _folderBulk = EventLogger.CombinePath(folderOptions, OptionsRoots.Bulk.ToString());
            }

            if (_optionsMode == OptionsMode.System) {
                // Built from _folderUsers, so it must follow the assignment of _folderUsers above.
                _fileScheduled = EventLogger.CombinePath(_folderUsers, "Scheduled Configurations.xml");
            }
        }

        /// <summary>
        /// Accepts null; the constructor's checks are not repeated here.
        /// </summary>
        public void SetBulkSetName(string bulkSetName) {
            _bulkSetName = bulkSetName;
        }

        // Gets and Immutable sets
        public void GetPath_FolderOptions(out string folderOptions) {
            // Yields null for a read-only instance whose root was never set.
            folderOptions = _folderOptions;
        }

        // ---------------------Private (need to lock)----------------------------
        private void LoadStatics() {
            // Static definitions exist even when the user has never saved anything; each
            // readOptions result is stored under its own section name, except for the Bulk
            // "Default" read. The first switch picks server or system sections, and the second
            // adds user or bulk sections.
            try {
                // This placeholder is replaced by each readOptions out parameter before it is
                // used.
                COptionData oD = new COptionData();

                // We have to load options from the static data because 
                // options only exist when they're saved by the user
                switch (_optionsMode) {
                    // Server mode reads only "Server Options" and leaves _sys as the empty
                    // dictionary made by the constructor.
                    case OptionsMode.Server:
                        _oLib.readOptions(out oD, "Server Options");
                        _server[oD.section] = oD;

                        // Validate required tokens
                        this.Validate(_server);

                        break;
                    default:
                        // System and Bulk modes start from a fresh dictionary, so sections from an
                        // earlier call are dropped before the four system sections are read.
                        _sys = new WD_A_OPTIONDATA();

                        _oLib.readOptions(out oD, "Management");
                        _sys[oD.section] = oD;

                        _oLib.readOptions(out oD, "Local Preferences");
                        _sys[oD.section] = oD;

                        _oLib.readOptions(out oD, "System Clean");
                        _sys[oD.section] = oD;

                        _oLib.readOptions(out oD, "Scheduling");
                        _sys[oD.section] = oD;

                        // Validate required tokens
                        this.Validate(_sys);

                        break;
                }

                // Server mode adds nothing here. System mode gets the all-users defaults, and Bulk
                // mode gets its three bulk sections.
                switch (_optionsMode) {
                    case OptionsMode.System:
                        _oLib.readOptions(out oD, "Default");
                        // A fresh dictionary replaces any earlier "[All Users]" entry. The lookups
                        // elsewhere expect the default section to be reachable under the key
                        // "Default".
                        _users["[All Users]"] = new WD_A_OPTIONDATA();
                        _users["[All Users]"][oD.section] = oD;

                        // Validate required tokens
                        this.Validate(_users["[All Users]"]);

                        break;
                    case OptionsMode.Bulk:
                        _oLib.readOptions(out oD, "Default");
                        // The section is renamed before it is stored, so the "Default" definitions
                        // are found in _bo under "Users".
                        oD.section = "Users";
                        _bo[oD.section] = oD;

                        _oLib.readOptions(out oD, "Users Filter");
                        _bo[oD.section] = oD;

                        _oLib.readOptions(out oD, "Profile Control");
                        _bo[oD.section] = oD;

                        // Validate required tokens
                        this.Validate(_bo);

                        break;
                }
            } catch (Exception f) {
                // Every failure is wrapped with the method name. SetLicenseInfo does not catch it,
                // so it reaches the caller.
                throw new WDException("_LoadStatics", f);
            }
        }

        /// <summary>
        /// Top-level items are passed with insideSection false, so they keep their own display and
        /// superitem; only children of a section item are changed. Returns Failure only when an
        /// exception was caught and logged.
        /// </summary>
        private WelbeTix Validate(WD_A_OPTIONDATA staticOD) {
            WelbeTix result = WelbeTix.Success;

            try {
                foreach (KeyValuePair<string, COptionData> looprow in staticOD) {
                    Validate(looprow.Value.options, false, null);
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                FileLogger.LogException(f);
            }

            return result;
        }

        /// <summary>
        /// Items under a section item are forced to read-only display and inherit that section's
        /// own superItemToken. For example, section S with superItemToken "X" holding item A: A
        /// becomes ro with superItemToken "X". Because A's display is set before its children are
        /// checked, A's children are not stamped, even if A was itself a section.
        /// </summary>
        private WelbeTix Validate(List<COptionDataItem> items, bool insideSection, string superItemToken) {
            WelbeTix result = WelbeTix.Success;

            try {
                foreach (COptionDataItem item in items) {
                    // Items inside a section take the display and the superitem of that section
                    if (insideSection) {
                        item.display = COptionDataItem.Display.ro;
                        item.superItemToken = superItemToken;
                    }

                    // If item is a section, it might have subitems that need validating as well
                    if (item.subitems.Count > 0) {
                        // The recursion passes the section's own superitem, not the section's
                        // token. A child therefore depends on whatever S depends on.
                        Validate(item.subitems, item.display == COptionDataItem.Display.section, item.superItemToken);
                    }
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                FileLogger.LogException(f);
            }

            return result;
        }

        /// <summary>
        /// Each live dictionary is cleared and then replaced through condenseOptions' out
        /// parameter. An exception stops the remaining steps, leaving later dictionaries as they
        /// were, and Failure is returned after logging.
        /// </summary>
        private WelbeTix Reload() {
            WelbeTix result = WelbeTix.Success;

            try {
                using (LockScope lc = LockScope.Acquire(_oLock)) {
                    // Clear the dictionaries
                    _sysl.Clear();
                    _oLib.condenseOptions(_sys, out _sysl);
                    // Also rewrites the System-mode scheduled config names, as a side effect of
                    // ResetUsersl.
                    ResetUsersl();

                    _bol.Clear();
                    _oLib.condenseOptions(_bo, out _bol);

                    _serverl.Clear();
                    _oLib.condenseOptions(_server, out _serverl);

                    //  Scheduled configs has its own session and is updated separately
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                FileLogger.LogException(f);
            }

            return result;
        }

        /// <summary>
        /// Condenses each account's static sections into _usersl under the same account key; the
        /// clear first keeps Add from meeting a duplicate key. In System mode every account in
        /// _users is mapped to the config name "Default". After LoadStatics, for example, only
        /// "[All Users]" exists, so _scheduledConfigs holds "[All Users]" mapped to "Default".
        /// </summary>
        protected WelbeTix ResetUsersl() {
            WelbeTix result = WelbeTix.Success;

            try {
                _usersl.Clear();
                foreach (KeyValuePair<string, WD_A_OPTIONDATA> looprow in _users) {
                    string key = looprow.Key;
                    WD_A_OPTIONDATA_LIVE value;

                    _oLib.condenseOptions(looprow.Value, out value);
                    _usersl.Add(key, value);

                    // Set string default configs to Default string
                    if (_optionsMode == OptionsMode.System) {
                        // Overwrites any config name already stored for that account; LoadLive
                        // later replaces the whole map when the scheduled file exists.
                        _scheduledConfigs[key] = "Default";
                    }
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                FileLogger.LogException(f);
            }

            return result;
        }

        // Abstraction of Access
        public WelbeTix GetOptions_ForEditing(ref COptionsBucket_ForEditing argData) {
            // The caller's bucket is replaced, never merged. Server mode fills server and serverl.
            // Other modes fill sys, users, sysl and usersl; Bulk adds bo, bol and the static drive
            // letters, and System adds scheduledConfigs. On failure the error is logged and the
            // bucket may be only partly filled.
            WelbeTix result = WelbeTix.Success;

            try {
                using (LockScope lc = LockScope.Acquire(_oLock)) {
                    // Reset the out bucket
                    argData = new COptionsBucket_ForEditing();

                    // Easiest method to create an editing bucket from an enity bucket
                    if (_optionsMode == OptionsMode.Server) {
                        EventLogger.DeepCopy<WD_A_OPTIONDATA>(_server, out argData.server);
                    } else {
                        EventLogger.DeepCopy<WD_A_OPTIONDATA>(_sys, out argData.sys);
                        EventLogger.DeepCopy<WD_A_A_OPTIONDATA>(_users, out argData.users);

                        if (_optionsMode == OptionsMode.Bulk) {
                            EventLogger.DeepCopy<WD_A_OPTIONDATA>(_bo, out argData.bo);

                            EventLogger.GetDriveLettersStatic(out argData.drivesStatic);
                        }
                    }

                    // Copy with attached definitons
                    if (_optionsMode == OptionsMode.Server) {
                        EventLogger.DeepCopy<WD_A_OPTIONDATA_LIVE>(_serverl, out argData.serverl);
                    } else {
                        EventLogger.DeepCopy<WD_A_OPTIONDATA_LIVE>(_sysl, out argData.sysl);
                        EventLogger.DeepCopy<WD_A_A_OPTIONDATA_LIVE>(_usersl, out argData.usersl);

                        if (_optionsMode == OptionsMode.Bulk) {
                            EventLogger.DeepCopy<WD_A_OPTIONDATA_LIVE>(_bol, out argData.bol);
                        }

                        if (_optionsMode == OptionsMode.System) {
                            EventLogger.DeepCopy<WD_HASH_SS>(_scheduledConfigs, out argData.scheduledConfigs);
                        }
                    }

                    // Set only when every copy above succeeded, since an exception skips it.
                    argData.machineName = Environment.MachineName;
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                FileLogger.LogException(f);
            }

            return result;
        }

        /// <summary>
        /// Copies only the live dictionaries that the mode uses; static definitions are not
        /// included. The bucket is created before the lock is taken, so on failure the caller gets
        /// a bucket that may be only partly filled rather than null.
        /// </summary>
        public WelbeTix GetOptions_DataOnly(out COptionsBucket_DataOnly argData) {
            WelbeTix result = WelbeTix.Success;
            argData = null;

            try {
                // Copy the bucket
                argData = new COptionsBucket_DataOnly();

                using (LockScope lc = LockScope.Acquire(_oLock)) {
                    if (_optionsMode == OptionsMode.Server) {
                        EventLogger.DeepCopy<WD_A_OPTIONDATA_LIVE>(_serverl, out argData.serverl);
                    } else {
                        EventLogger.DeepCopy<WD_A_OPTIONDATA_LIVE>(_sysl, out argData.sysl);
                        EventLogger.DeepCopy<WD_A_A_OPTIONDATA_LIVE>(_usersl, out argData.usersl);

                        if (_optionsMode == OptionsMode.Bulk) {
                            EventLogger.DeepCopy<WD_A_OPTIONDATA_LIVE>(_bol, out argData.bol);
                        }

                        if (_optionsMode == OptionsMode.System) {
                            EventLogger.DeepCopy<WD_HASH_SS>(_scheduledConfigs, out argData.scheduledConfigs);
                        }

                        if (_optionsMode == OptionsMode.Server) {
                            EventLogger.DeepCopy<WD_A_OPTIONDATA_LIVE>(_serverl, out argData.serverl);
                        }
                    }
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                FileLogger.LogException(f);
            }

            return result;
        }

        /// <summary>
        /// Memory is updated first and the save follows only for writable instances, so a read-only
        /// instance changes memory and writes nothing. The returned status then comes from
        /// SaveOptions.
        /// </summary>
        public WelbeTix SetOptions(ref COptionsBucket_DataOnly argData) {
            WelbeTix result = WelbeTix.Success;

            try {
                // Read the input to the local variables
                SetOptions_Local(ref argData);
                if (!_readOnly) {
                    // Save the local variables
                    result = SaveOptions();
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                FileLogger.LogException(f);
            }

            return result;
        }

        // Special version for bulk edits
        public void SetOptions_Special(ref COptionsBucket_DataOnly argData, string bulkAccountName, string bulkSetName) {
            // Write the options to memory
            SetOptions_Local(ref argData);

            // The current root and set name are kept so the save can target bulkAccountName as an
            // options root, and the instance can point back afterwards.
            string swapSetName = _bulkSetName;
            string swapFolderOptions = _folderOptions;

            // Set to the file location of the sets
            SetPath_FolderOptions(bulkAccountName);
            // An empty bulkAccountName makes the path call above throw after memory was already
            // updated, and nothing is restored.
            SetBulkSetName(bulkSetName);

            // Write to output 
            SaveOptions();

            // Revert back to the sets
            if (!string.IsNullOrEmpty(swapFolderOptions)) {
                // When the instance had no root before (read-only), the paths stay pointed at
                // bulkAccountName, because SetPath_FolderOptions rejects empty roots. The set name
                // is restored even when it was null. SaveOptions catches its own failures, so
                // these restores run after a failed save too.
                SetPath_FolderOptions(swapFolderOptions);
            }
            SetBulkSetName(swapSetName);
        }

        /// <summary>
        /// Replaces the live fields with EventLogger.DeepCopy results taken from the bucket's
        /// fields for this mode; bucket fields for other modes are ignored and static definitions
        /// stay untouched. Failures are logged and reported as Failure.
        /// </summary>
        private WelbeTix SetOptions_Local(ref COptionsBucket_DataOnly argData) {
            WelbeTix result = WelbeTix.Success;

            try {
                using (LockScope lc = LockScope.Acquire(_oLock)) {
                    if (_optionsMode == OptionsMode.Server) {
                        EventLogger.DeepCopy<WD_A_OPTIONDATA_LIVE>(argData.serverl, out _serverl);
                    } else {
                        EventLogger.DeepCopy<WD_A_OPTIONDATA_LIVE>(argData.sysl, out _sysl);
                        EventLogger.DeepCopy<WD_A_A_OPTIONDATA_LIVE>(argData.usersl, out _usersl);

                        if (_optionsMode == OptionsMode.Bulk) {
                            EventLogger.DeepCopy<WD_A_OPTIONDATA_LIVE>(argData.bol, out _bol);
                        }

                        if (_optionsMode == OptionsMode.System) {
                            EventLogger.DeepCopy<WD_HASH_SS>(argData.scheduledConfigs, out _scheduledConfigs);
                        }

                        if (_optionsMode == OptionsMode.Server) {
                            EventLogger.DeepCopy<WD_A_OPTIONDATA_LIVE>(argData.serverl, out _serverl);
                        }
                    }
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                FileLogger.LogException(f);
            }

            return result;
        }

        // Immutable sets and gets
        // T can only be bool, Int32 or string (careful for POST XMLSerialisation handling)
        public void DefautToken<T>(Enum token, out T value, string accountName) {
            // Reads one token as a given account by setting accountName_Impersonating for the call
            // and clearing it in finally. Throws if either impersonation field is already set, and
            // throws for any T other than bool, Int32 or string. For example,
            // DefautToken<int>(token, out v, "bob") resolves through Get(token, out Int32). Since
            // the lock is held throughout, callers that take the lock never see the temporary
            // account.
            value = default(T);

            using (LockScope lc = LockScope.Acquire(_oLock)) {
                try {
                    // Cant have an accountName if its already set
                    if (!string.IsNullOrEmpty(this.accountName_Impersonating)) {
                        throw new WDException("Accountname was not null when specific accountName requested. Invalid usage of function: " + this.accountName_Impersonating + "|" + accountName);
                    }

                    // Cant include config_Impersonating if its already set
                    if (!string.IsNullOrEmpty(this.config_Impersonating)) {
                        throw new WDException("Config was not null when specific accountName requested for Scheduled config. Invalid usage of function: " + this.accountName_Impersonating + "|" + this.config_Impersonating);
                    }

                    // The Enum lookup reads this field and falls back to "[All Users]" when the
                    // account has no live data.
                    this.accountName_Impersonating = accountName;

                    Type intType = typeof(T);

                    if (intType == typeof(Boolean)) {
                        // bool is [bool]
                        // force return type
                        bool valueBool;
                        Get(token, out valueBool);
                        // Boxing through Object is needed because a generic T cannot be cast
                        // directly from bool; the same holds for the two branches below.
                        value = (T)(Object)valueBool;
                    } else if (intType == typeof(Int32)) {
                        // int is [int]
                        // force return type
                        Int32 valueInt32;
                        Get(token, out valueInt32);
                        value = (T)(Object)valueInt32;
                    } else if (intType == typeof(String)) {
                        // string is [string]
                        // force return type
                        string valueString;
                        Get(token, out valueString);
                        value = (T)(Object)valueString;
                    } else {
                        throw new WDException("Type not recognised for enum: " + token.ToString());
                    }
                } catch (Exception f) {
                    throw f;
                } finally {
                    this.accountName_Impersonating = null;
                }
            }
        }

        /// <summary>
        /// Fetches the value as text with a bool type check, then parses it; "True" and "False"
        /// parse case-insensitively. Any failure, including a missing token, is wrapped as "Failed
        /// to get options token" and thrown; unlike Set, these getters do not return a status.
        /// </summary>
        public void Get(Enum argToken, out bool argValueOut) {
            try {
                // default bool
                argValueOut = false;

                string value;
                Get(argToken, out value, typeof(bool));

                if (!bool.TryParse(value, out argValueOut)) {
                    throw new WDException("bool parse failed " + argToken.ToString());
                }
            } catch (Exception f) {
                WDException cf = new WDException("Failed to get options token: " + argToken.ToString(), f);
                throw cf;
            }
        }

        /// <summary>
        /// The text is parsed with Int32.TryParse, so "30" gives 30 and "abc" throws with the token
        /// name.
        /// </summary>
        public void Get(Enum argToken, out Int32 argValueOut) {
            try {
                // default Int32
                argValueOut = 0;

                string value;
                Get(argToken, out value, typeof(Int32));

                if (!Int32.TryParse(value, out argValueOut)) {
                    throw new WDException("Int parse failed " + argToken.ToString());
                }
            } catch (Exception f) {
                WDException cf = new WDException("Failed to get options token: " + argToken.ToString(), f);
                throw cf;
            }
        }

        /// <summary>
        /// Strings need no parsing, but an "s" type check and a non-null live value are still
        /// required by the private overload.
        /// </summary>
        public void Get(Enum argToken, out string argValueOut) {
            try {
                // default string
                argValueOut = null;

                Get(argToken, out argValueOut, typeof(String));
            } catch (Exception f) {
                WDException cf = new WDException("Failed to get options token: " + argToken.ToString(), f);
                throw cf;
            }
        }

        /// <summary>
        /// Core of the scalar getters. It finds the static and live items, rejects section items,
        /// and evaluates the item's superitem before any type check, so a failing superitem lookup
        /// fails this read as well. Any other ValueType leaves the output null, but only bool,
        /// Int32 and String are passed in.
        /// </summary>
        private void Get(Enum argToken, out string argValueOut, Type ValueType) {
            argValueOut = null;

            COptionDataItem oD;
            COptionDataItem_Live oDL;
            using (LockScope lc = LockScope.Acquire(_oLock)) {
                this.Get(argToken, out oD, out oDL);

                if (oD.display == COptionDataItem.Display.section) {
                    throw new WDException("Cannot call GET on radiogroup");
                }

                // We have to check if the current item is required by a superitem and if so is the superitem active?
                bool superItemValue = true;
                if (oD.superItemToken != null) {
                    string superToken = oD.superItemToken;
                    Enum superItem;
                    CTokenEnums.GetEnumForTokenString_(superToken, out superItem);
                    // The superitem is read as a bool through the public getter, so it must be a
                    // b-type item. Superitems of superitems are followed recursively until an item
                    // has none.
                    Get(superItem, out superItemValue);
                }

                if (ValueType == typeof(bool)) {
                    // Type checks
                    if (oD.type != "b") {
                        throw new WDException("Item Type != b " + oD.token);
                    }

                    // is there even anything to process
                    if (oDL.value == null) {
                        throw new WDException("Type b value does not exist for token: " + oD.token);
                    }

                    // if the superitem ISNT active then default to false for boolean values
                    if (oD.superItemToken != null && superItemValue == false) {
                        argValueOut = bool.FalseString;
                    } else {
                        argValueOut = oDL.value;
                    }
                } else if (ValueType == typeof(Int32)) {
                    // Type checks
                    if (oD.type != "i") {
                        throw new WDException("Item Type != i " + oD.token);
                    }

                    // is there even anything to process
                    if (oDL.value == null) {
                        throw new WDException("Type i value does not exist for token: " + oD.token);
                    }

                    // i tokens arent allowed to depend on superitems because they cannot provide default values if the superitem is false
                    if (oD.superItemToken != null && superItemValue == false) {
                        throw new WDException("Illegal get i call where sv false for: " + oD.token);
                    }

                    argValueOut = oDL.value;
                } else if (ValueType == typeof(String)) {
                    // Type checks
                    if (oD.type != "s") {
                        throw new WDException("Item Type != s " + oD.token);
                    }

                    // is there even anything to process
                    if (oDL.value == null) {
                        throw new WDException("Type s value does not exist for token: " + oD.token);
                    }

                    // s tokens arent allowed to depend on superitems because they cannot provide default values if the superitem is false
                    if (oD.superItemToken != null && superItemValue == false) {
                        throw new WDException("Illegal get s call where sv false for: " + oD.token);
                    }

                    argValueOut = oDL.value;
                }
            }
        }

        /// <summary>
        /// bool.ToString gives "True" or "False", the form that the bool getter and the drive
        /// checks compare against. Like every Set overload, this one reports failure through the
        /// return value and the log instead of throwing.
        /// </summary>
        public WelbeTix Set(Enum argToken, bool argValueIn) {
            WelbeTix result = WelbeTix.Success;

            try {
                if (this.Set_(argToken, argValueIn.ToString()) != WelbeTix.Success) {
                    throw new WDException("Failed to Set Boolean, check previous exception.");
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                WDException cf = new WDException("Failed to set options token: " + argToken.ToString(), f);
                FileLogger.LogException(cf);
            }

            return result;
        }

        /// <summary>
        /// The number is stored in its ToString form, e.g. 30 becomes "30", which the Int32 getter
        /// parses back.
        /// </summary>
        public WelbeTix Set(Enum argToken, Int32 argValueIn) {
            WelbeTix result = WelbeTix.Success;

            try {
                if (this.Set_(argToken, argValueIn.ToString()) != WelbeTix.Success) {
                    throw new WDException("Failed to Set Int32, check previous exception.");
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                WDException cf = new WDException("Failed to set options token: " + argToken.ToString(), f);
                FileLogger.LogException(cf);
            }

            return result;
        }

        /// <summary>
        /// A null or empty string is rejected by Set_, so a string option can never be cleared to
        /// empty through this call.
        /// </summary>
        public WelbeTix Set(Enum argToken, string argValueIn) {
            WelbeTix result = WelbeTix.Success;

            try {
                if (this.Set_(argToken, argValueIn) != WelbeTix.Success) {
                    throw new WDException("Failed to Set String, check previous exception.");
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                WDException cf = new WDException("Failed to set options token: " + argToken.ToString(), f);
                FileLogger.LogException(cf);
            }

            return result;
        }

        /// <summary>
        /// Writes into the live item object found by the lookup, in memory only; SaveOptions writes
        /// it to disk. The static item's type is not consulted here, so the text must already be in
        /// the form the matching getter parses. Empty values and section items are rejected, and
        /// the failure is logged and returned as Failure.
        /// </summary>
        public WelbeTix Set_(Enum argToken, string argValueIn) {
            WelbeTix result = WelbeTix.Success;

            try {
                COptionDataItem oD;
                COptionDataItem_Live oDL;
                using (LockScope lc = LockScope.Acquire(_oLock)) {
                    if (string.IsNullOrEmpty(argValueIn)) {
                        throw new WDException("Invalid value is passed to be set");
                    }

                    this.Get(argToken, out oD, out oDL);

                    if (oD.display == COptionDataItem.Display.section) {
                        throw new WDException("Cannot call SET on radiogroup");
                    }

                    oDL.value = argValueIn;
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                FileLogger.LogException(f);
            }

            return result;
        }

        /// <summary>
        /// Returns the GLOBAL_DRIVES keys whose value is exactly bool.TrueString and whose drive
        /// reports ready. For example, C: "True", D: "False" and E: "True" with E not ready give
        /// ["C:"] and one log line for E. A pair not marked as a bool string throws, and exceptions
        /// are not caught here.
        /// </summary>
        public List<string> GetSelectedDrives() {
            List<string> drives = new List<string>();

            CSettings cset;
            Get(STokens.GLOBAL_DRIVES, out cset);

            foreach (CPair p in cset.pairs) {
                // Validate appropriate key and value types
                if (!p.valueIsBoolString) {
                    throw new WDException("Value should be bool for drives");
                }

                // This is an exact string comparison, so a stored "true" in lowercase is not
                // selected.
                if (p.v == bool.TrueString) {
                    // extract the relevant values
                    string driveLetter = p.k;

                    // DriveInfo throws for a key that is not a valid drive name, and that
                    // exception propagates to the caller.
                    DriveInfo info = new DriveInfo(driveLetter);
                    if (info.IsReady) {
                        drives.Add(driveLetter);
                    } else {
                        FileLogger.LogFormatted(WDLogLevel.Stats_Drive_Not_Ready, "Drive not ready: {0}", driveLetter);
                    }
                }
            }

            return drives;
        }

        /// <summary>
        /// Returns the EventLogger.DeepCopy result of the live item's settings. Unlike the scalar
        /// getters, it applies no type, section or superitem check.
        /// </summary>
        public void Get(Enum argToken, out CSettings argValueOut) {
            argValueOut = null;

            try {
                COptionDataItem oD;
                COptionDataItem_Live oDL;

                using (LockScope lc = LockScope.Acquire(_oLock)) {
                    this.Get(argToken, out oD, out oDL);

                    EventLogger.DeepCopy<CSettings>(oDL.settings, out argValueOut);
                }
            } catch (Exception f) {
                throw new WDException("Failed to get settings for token: " + argToken.ToString(), f);
            }
        }

        /// <summary>
        /// Replaces the live item's settings with the DeepCopy result of the input, in memory only.
        /// No section check applies here, and failures are logged and returned as Failure.
        /// </summary>
        public WelbeTix Set(Enum argToken, CSettings argValueIn) {
            WelbeTix result = WelbeTix.Success;

            try {
                COptionDataItem oD;
                COptionDataItem_Live oDL;
                using (LockScope lc = LockScope.Acquire(_oLock)) {
                    this.Get(argToken, out oD, out oDL);

                    EventLogger.DeepCopy<CSettings>(argValueIn, out oDL.settings);
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                FileLogger.LogException(f);
            }

            return result;
        }

        // Utility functions
        public void Get(Enum argToken, out COptionDataItem oD, out COptionDataItem_Live oDL) {
            oD = null;
            oDL = null;

            // Do lookups
            string name = "";
            name = argToken.ToString();

            // An impersonated account without live data falls back to all users
            string accountName = this.accountName_Impersonating;
            if (!string.IsNullOrEmpty(accountName) && !_usersl.ContainsKey(accountName))
                accountName = "[All Users]";

            Get(name, out oD, out oDL, accountName, this.config_Impersonating);
        }

        // Internals
        public void Get(string argName, out COptionDataItem oD, out COptionDataItem_Live oDL, string accountName, string configToLookup) {
            oD = null;
            oDL = null;

            // Do a lookup
            WelbeTix resultStatic = WelbeTix.Failure;
            WelbeTix resultLive = WelbeTix.Failure;

            if (Enum.IsDefined(typeof(STokens), argName)) {
                // System / Users
                if (resultStatic != WelbeTix.Success) {
                    resultStatic = _oLib.find(_sys, out oD, argName);
                }

                if (resultLive != WelbeTix.Success) {
                    resultLive = _oLib.find(_sysl, out oDL, argName);
                }
            } else if (Enum.IsDefined(typeof(BTokens), argName)) {
                // Bulk
                if (resultStatic != WelbeTix.Success) {
                    resultStatic = _oLib.find(_bo, out oD, argName);
                }

                if (resultLive != WelbeTix.Success) {
                    resultLive = _oLib.find(_bol, out oDL, argName);
                }
            } else if (Enum.IsDefined(typeof(UTokens), argName)) {
                // Remembered Preferences
                // Fail if asking for user level setting and user has not been identified
                // This occasionally occurs when user/account name is not correctly set which is always a serious issue
                if (accountName == null) {
                    throw new WDException("No account name to lookup token: " + argName);
                }

                // User-level static definitions always come from the "[All Users]" account's
                // "Default" section, whichever account's live value is read.
                resultStatic = COptions_Lib.find(_users["[All Users]"]["Default"].options, out oD, argName);
                // Without an impersonated config, the account's scheduled config name is used.
                // After Reload in System mode, "[All Users]" maps to "Default", so the live item
                // comes from _usersl["[All Users]"]["Default"].
                if (configToLookup == null) {
                    if (Get(accountName, out configToLookup) != WelbeTix.Success) {
                        throw new WDException("Failed to obtain default config for accountName: " + configToLookup);
                    }
                }

                if (!_usersl.ContainsKey(accountName)) {
                    throw new WDException("Usersl is missing the key: " + accountName);
                }

                if (!_usersl[accountName].ContainsKey(configToLookup)) {
                    throw new WDException("Usersl accountName: " + accountName + " is missing the configToLookup: " + configToLookup);
                }

                resultLive = COptions_Lib.find(_usersl[accountName][configToLookup].options, out oDL, argName);
            } else if (Enum.IsDefined(typeof(ServerTokens), argName)) {
                // Server 
                if (resultStatic != WelbeTix.Success) {
                    resultStatic = _oLib.find(_server, out oD, argName);
                }

                if (resultLive != WelbeTix.Success) {
                    resultLive = _oLib.find(_serverl, out oDL, argName);
                }
            } else if (Enum.IsDefined(typeof(GeneralTokens), argName)) {
                // Server and System sometimes have the same token names, system takes priority
                if (_sys.Count > 0) {
                    if (resultStatic != WelbeTix.Success) {
                        resultStatic = _oLib.find(_sys, out oD, argName);
                    }
                    if (resultLive != WelbeTix.Success) {
                        resultLive = _oLib.find(_sysl, out oDL, argName);
                    }
                }

                if (resultLive != WelbeTix.Success && _server.Count > 0) {
                    if (resultStatic != WelbeTix.Success) {
                        resultStatic = _oLib.find(_server, out oD, argName);
                    }

                    if (resultLive != WelbeTix.Success) {
                        resultLive = _oLib.find(_serverl, out oDL, argName);
                    }
                }
            } else {
                throw new WDException("Unknown token: " + argName);
            }

            if (resultStatic != WelbeTix.Success) {
                throw new WDException("Failed static lookup token: " + argName);
            }

            if (resultLive != WelbeTix.Success) {
                throw new WDException("Failed live lookup token: " + argName);
            }
        }

        /// <summary>
        /// Writes live data only; static definitions are never saved. Each dictionary goes to its
        /// mode's folder. Nothing here checks _readOnly: SetOptions does, while SetOptions_Special
        /// calls this directly.
        /// </summary>
        private WelbeTix SaveOptions() {
            WelbeTix result = WelbeTix.Success;

            try {
                using (LockScope lc = LockScope.Acquire(_oLock)) {
                    if (_optionsMode == OptionsMode.Server) {
                        // Server mode writes only the server live data and none of the user or
                        // system folders.
                        result = _oLib.saveOptions(_serverl, _folderServer);
                    } else {
                        result = _oLib.saveOptions(_sysl, _folderSystem);
                        // The users live data is written with the extra flag set. The writes go
                        // system first, then users, then bulk or scheduled. A write that fails
                        // makes the result Failure and the others still run; only the scheduled
                        // write throws, which skips nothing after it.
                        if (_oLib.saveOptions(_usersl, _folderUsers, true) != WelbeTix.Success) {
                            result = WelbeTix.Failure;
                        }

                        if (_optionsMode == OptionsMode.Bulk && _oLib.saveOptions(_bol, _folderBulk) != WelbeTix.Success) {
                            result = WelbeTix.Failure;
                        }

                        if (_optionsMode == OptionsMode.System) {
                            File_Configurations.Save(_scheduledConfigs, _fileScheduled);
                        }
                    }
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                FileLogger.LogException(f);
            }

            return result;
        }

        /// <summary>
        /// Merges saved files into the condensed live data. A folder whose load does not return
        /// Success is skipped silently, but a failed merge throws and stops all remaining steps.
        /// Any exception is logged and turned into Failure. Per-account user folders are read only
        /// in System mode, for the accounts named in _scheduledConfigs.
        /// </summary>
        public WelbeTix LoadLive() {
            WelbeTix result = WelbeTix.Success;

            try {
                using (LockScope lc = LockScope.Acquire(_oLock)) {
                    WD_A_OPTIONDATA_LIVE loadedOD;

                    // Bulk mode also merges the System folder, because it edits system options
                    // alongside its bulk ones.
                    if (_optionsMode == OptionsMode.Bulk || _optionsMode == OptionsMode.System) {
                        if (_oLib.loadOptions(_folderSystem, out loadedOD) == WelbeTix.Success) {
                            if (_oLib.update(_sysl, loadedOD) != WelbeTix.Success) {
                                throw new WDException("Failed to merge System data from " + _folderSystem);
                            }
                        }
                    }

                    if (_optionsMode == OptionsMode.Bulk) {
                        if (_oLib.loadOptions(_folderBulk, out loadedOD) == WelbeTix.Success) {
                            if (_oLib.update(_bol, loadedOD) != WelbeTix.Success) {
                                throw new WDException("Failed to merge Bol data from " + _folderBulk);
                            }
                        }
                    }

                    if (_optionsMode == OptionsMode.Server) {
                        if (_oLib.loadOptions(_folderServer, out loadedOD) == WelbeTix.Success) {
                            if (_oLib.update(_serverl, loadedOD) != WelbeTix.Success) {
                                throw new WDException("Failed to merge serverl data from " + _folderServer);
                            }
                        }
                    }

                    // Need special handling to load scheduled configurations because it also has an admin file
                    if (_optionsMode == OptionsMode.System) {
                        // A present file replaces the whole map, including the "Default" names
                        // that ResetUsersl stored. A missing file only logs a warning and keeps
                        // the map that ResetUsersl built.
                        if (File_Configurations.Exists(_fileScheduled) == WelbeTix.Success) {
                            if (File_Configurations.Load(out _scheduledConfigs, _fileScheduled) != WelbeTix.Success) {
                                throw new WDException("Failed to load scheduled configurations from " + _fileScheduled);
                            }
                        } else {
                            FileLogger.LogFormatted(WDLogLevel.Gen_Warning_NonCritical, "Scheduled configurations not found. Please open, check and save Options in Jalmerix Control Panel");
                        }

                        // Load special
                        if (_scheduledConfigs.Count > 0) {
                            if (!_users.ContainsKey("[All Users]")) {
                                throw new WDException("Users does not contain required key : [All Users]");
                            }

                            if (!_users["[All Users]"].ContainsKey("Default")) {
                                throw new WDException("users[All Users] does not contain key: Default");
                            }

                            // Make a single default reference for all the default override checking
                            COptionData_Live defaultDataCheck = new COptionData_Live();
                            // One template is taken from the all-users live defaults and reused
                            // for every config created below, so new configs start from the same
                            // values.
                            EventLogger.DeepCopy<COptionData_Live>(_usersl["[All Users]"]["Default"], out defaultDataCheck);

                            foreach (string loopAccount in _scheduledConfigs.Keys) {
                                string accountName = loopAccount;
                                // The account name is made file-name safe for the folder path
                                // only; the _usersl keys below still use the unchanged name in
                                // loopAccount.
                                if (EventLogger.ReplaceInvalidFileNameCharacters(ref accountName, true) != WelbeTix.Success) {
                                    throw new WDException("Failed to translate user account path: " + accountName);
                                }

                                // Now load the options in that directory
                                string folderToLoad = EventLogger.CombinePath(_folderUsers, accountName);

                                WD_A_OPTIONDATA_LIVE loadedDataBySubConfig;

                                // An account whose folder fails to load or holds no configs is
                                // skipped without creating any live entry.
                                if (_oLib.loadOptions(folderToLoad, out loadedDataBySubConfig) == WelbeTix.Success && loadedDataBySubConfig.Count > 0) {
                                    if (!_users.ContainsKey("[All Users]")) {
                                        throw new WDException("Users does not contain required key : [All Users]");
                                    }

                                    if (!_users["[All Users]"].ContainsKey("Default")) {
                                        throw new WDException("users[All Users] does not contain key: Default");
                                    }

                                    // The static default's version is the newest data this build
                                    // accepts. With a reference of 2.0, a saved config at 2.1
                                    // aborts the whole load, while one at 1.9 is merged.
                                    double userDataReferenceVersion = _users["[All Users]"]["Default"].wd_data_version;

                                    foreach (KeyValuePair<string, COptionData_Live> looprow in loadedDataBySubConfig) {
                                        COptionData_Live loadedDataBySubConfig_byOptionDict = looprow.Value;

                                        // Do an integrity check because we are expecting default user options to be preloaded
                                        if (loadedDataBySubConfig_byOptionDict.wd_data_version > userDataReferenceVersion) {
                                            throw new WDException(
                                                string.Format("Data version error, live load failed in section {0} : The Source data {1} is newer than this Applications version {2}. Please Update this application to its latest version.",
                                                loadedDataBySubConfig_byOptionDict.section,
                                                loadedDataBySubConfig_byOptionDict.wd_data_version,
                                                userDataReferenceVersion));
                                        }

                                        // Create an empty record for an account that has no live data yet
                                        if (!_usersl.ContainsKey(loopAccount)) {
                                            FileLogger.LogFormatted(WDLogLevel.Gen_Debug, "Creating live key for accountName: {0}", loopAccount);
                                            _usersl[loopAccount] = new WD_A_OPTIONDATA_LIVE();
                                        }

                                        // Always create the config that has been loaded to make options page save tidier
                                        if (!_usersl[loopAccount].ContainsKey(looprow.Key)) {
                                            // Create derived from default
                                            COptionData_Live mergeIntoMe = new COptionData_Live();
                                            // A config missing from live data is built from the
                                            // default template, takes the loaded section and
                                            // version, and is then merged, so any option absent
                                            // from the file keeps its default value.
                                            EventLogger.DeepCopy<COptionData_Live>(defaultDataCheck, out mergeIntoMe);

                                            // Set the requisite info
                                            mergeIntoMe.section = loadedDataBySubConfig_byOptionDict.section;
                                            mergeIntoMe.wd_data_version = loadedDataBySubConfig_byOptionDict.wd_data_version;

                                            // Merge the loaded data into the live data
                                            _oLib.update(mergeIntoMe, loadedDataBySubConfig_byOptionDict);
                                            _usersl[loopAccount][looprow.Key] = mergeIntoMe;
                                        } else {
                                            // Merge the loaded data into the live data
                                            COptionData_Live ml_looprow_fromSource =_usersl[loopAccount][looprow.Key];
                                           // An existing live config is merged in place. The
                                           // update result is not checked here, unlike the folder
                                           // merges above.
                                           _oLib.update(ml_looprow_fromSource, loadedDataBySubConfig_byOptionDict);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                FileLogger.LogException(f);
            }

            return result;
        }

        /// <summary>
        /// Only an empty GLOBAL_DRIVES selection is filled, so a selection saved by the user is
        /// left alone. For example, an empty setting on a host with static drives C: and D: becomes
        /// two pairs, both "True". The change stays in memory until a save, and a failed token
        /// lookup throws to the caller.
        /// </summary>
        public void ConfigureDiskSelections() {
            // Automatically select all the disks for a default configuration
            CSettings drstn=new CSettings();
            // The new CSettings above is replaced by the copy that this Get produces.
            Get(STokens.GLOBAL_DRIVES, out drstn);
            if (drstn.pairs.Count == 0) {
                List<string> DrivesStatic;
                EventLogger.GetDriveLettersStatic(out DrivesStatic);

                foreach (string drive in DrivesStatic) {
                    CPair p = new CPair();
                    p.valueIsBoolString = true;
                    p.k = drive;
                    p.v = bool.TrueString;
                    drstn.pairs.Add(p);
                }
                Set(STokens.GLOBAL_DRIVES, drstn);
            }
        }

        // Private Functions
        private WelbeTix Get(string argAccountKey, out string scheduledConfigName) {
            WelbeTix result = WelbeTix.Success;
            scheduledConfigName = null;

            try {
                if (!_scheduledConfigs.ContainsKey(argAccountKey)) {
                    result = WelbeTix.Failure;
                } else {
                    scheduledConfigName = _scheduledConfigs[argAccountKey];
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                FileLogger.LogException(f);
            }

            return result;
        }

        // Utility functions to allow the service to update logging on the fly
        public void SyncLoggingOptions() {
            bool logFlag = false; // Force false predefault logging
            int logLevelInt;
            WDLogLevel logLevel = WDLogLevel.Gen_Warning_NonCritical; // Predefault log level
            int logFileTimeout = 0; // Force low log settings predefault

            // Get the current token setting
            Get(STokens.LOG_RETENTION, out logFlag);
            if (logFlag == true) {
                Get(STokens.LOG_LEVEL, out logLevelInt);
                logLevel = (WDLogLevel)logLevelInt;
                Get(STokens.LOG_DAYSTOKEEPFOR, out logFileTimeout);
            }

            CLogSettings logSettings = new CLogSettings(logFlag, logLevel, logFileTimeout);
            FileLogger.ApplySettings(logSettings);
        }

        /// <summary>
        /// All three server tokens are read whatever the retention flag says, so each must have a
        /// valid value. The initial values are placeholders only, since each Get overwrites them or
        /// throws.
        /// </summary>
        public void SyncLoggingOptions_Service() {
            // Syncs all With same old options locs for service
            bool logFlag = false;
            Get(ServerTokens.SERVER_LOG_RETENTION, out logFlag);

            int logLevelInt;
            Get(ServerTokens.SERVER_LOG_LEVEL, out logLevelInt);
            WDLogLevel logLevel = (WDLogLevel)logLevelInt;

            int logFileTimeout = 0;
            Get(ServerTokens.SERVER_LOG_DAYSTOKEEPFOR, out logFileTimeout);

            CLogSettings logSettings = new CLogSettings(logFlag, logLevel, logFileTimeout);
            FileLogger.ApplySettings(logSettings);
        }

        /// <summary>
        /// Returns the settings instead of applying them. Directory and timeout are filled only
        /// when both Allow_Logging and Allow_Prologue are true. Because these are GeneralTokens,
        /// system data is consulted before server data.
        /// </summary>
        public void SyncLoggingOptions(out bool logEnable, out string logDirectory, out int logFileTimeout) {
            logEnable = false; // Force false default logging
            logDirectory = null; // Force low log settings default
            logFileTimeout = 0; // Force low log settings default

            // Get the current token settings
            Get(GeneralTokens.Allow_Logging, out logEnable);
            if (logEnable) {
                bool logFlag;
                Get(GeneralTokens.Allow_Prologue, out logFlag);
                if (logFlag) {
                    Get(GeneralTokens.Folder_Logging, out logDirectory);
                    Get(GeneralTokens.Allow_LogFileTimeout, out logFileTimeout);
                }
            }
        }

        // Returns Success when any option is marked for a bulk edit or a profile control option is enabled
        public static WelbeTix HasBulkSelections(WD_A_OPTIONDATA_LIVE argSysl, WD_A_OPTIONDATA_LIVE argBol) {
            WelbeTix result = WelbeTix.Failure;

            try {
                foreach (KeyValuePair<string, COptionData_Live> looprow in argSysl) {
                    // Testing at the top of each pass stops the scan after the first section that
                    // reports a selection.
                    if (result == WelbeTix.Success) {
                        break;
                    }

                    COptionData_Live data = looprow.Value;
                    result = HasBulkSelections(data.options);
                }

                foreach (KeyValuePair<string, COptionData_Live> looprow in argBol) {
                    if (result == WelbeTix.Success) {
                        break;
                    }

                    COptionData_Live data = looprow.Value;
                    result = HasBulkSelections(data.options);
                }

                if (result != WelbeTix.Success) {
                    for (int i = 0; i < argBol["Profile Control"].options.Count; i++) {
                        if (argBol["Profile Control"].options[i].value == bool.TrueString) {
                            result = WelbeTix.Success;
                            break;
                        }
                    }
                }
            } catch (Exception f) {
                FileLogger.LogException(f);
                result = WelbeTix.Failure;
            }

            return result;
        }

        /// <summary>
        /// Searches depth-first and stops at the first item marked for bulk editing, including
        /// items found in subitems. A null subitem list is simply not descended into.
        /// </summary>
        private static WelbeTix HasBulkSelections(List<COptionDataItem_Live> items) {
            WelbeTix result = WelbeTix.Failure;

            try {
                foreach (COptionDataItem_Live item in items) {
                    if (result == WelbeTix.Success) {
                        break;
                    }

                    if (item.bulkChecked || item.bulkCheckedSettings) {
                        result = WelbeTix.Success;
                    }

                    // Look into the subitems as well
                    if (result != WelbeTix.Success && item.subitems != null) {
                        result = HasBulkSelections(item.subitems);
                    }
                }
            } catch (Exception f) {
                FileLogger.LogException(f);
                result = WelbeTix.Failure;
            }

            return result;
        }

        // Reads an embedded XML resource into an object of type T
        public static WelbeTix ReadXmlResource<T>(string resourceName, out T value) {
            WelbeTix result = WelbeTix.Success;
            value = default(T);

            try {
                Assembly assembly = Assembly.GetExecutingAssembly();
                Stream stream = assembly.GetManifestResourceStream(resourceName);
                XmlTextReader reader = new XmlTextReader(stream);
                reader.XmlResolver = null;
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                value = (T)serializer.Deserialize(reader);
            } catch (Exception f) {
                result = WelbeTix.Failure;
                FileLogger.LogException(new WDException("\r\n - Failed to read XML resource named: " + resourceName, f));
                throw f;
            }

            return result;
        }

        // Reads an embedded text resource
        public static WelbeTix ReadStringResource(string resourceName, out string value) {
            WelbeTix result = WelbeTix.Success;
            value = string.Empty;

            try {
                Assembly assembly = Assembly.GetExecutingAssembly();
                using (Stream stream = assembly.GetManifestResourceStream(resourceName)) {
                    using (StreamReader reader = new StreamReader(stream)) {
                        value = reader.ReadToEnd();
                    }
                }
            } catch (Exception f) {
                result = WelbeTix.Failure;
                FileLogger.LogFormatted(WDLogLevel.Gen_Error, "\r\n - Failed to read String resource named: " + resourceName);
                FileLogger.LogException(f);
                throw f;
            }

            return result;
        }
    }
}
