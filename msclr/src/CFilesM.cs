/*
 * Deletes files and folders on request. RemoveFolder works depth first: it clears each subfolder,
 * hands its own files to RemoveFiles, then calls DeleteDirectory. RemoveFiles lists the matching
 * files and feeds each one to RemoveFile. RemoveFile validates the name and consults the skip
 * lists; outside force mode it then checks access, moves the file into a hidden disposal folder on
 * its own drive and wipes it there. Initialize must run first, because it builds the skip lists
 * and stores the stop object that the loops poll between items. Files that cannot be moved are
 * offered to Event_FileLocked subscribers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

[Serializable]
public partial class CFilesM {
    /// <summary>
    /// When false, a path of three characters or fewer, such as "C:\", is refused as a whole-drive
    /// delete by RemoveFolder and DeleteDirectory, and by RemoveFiles when the pattern is "*.*".
    /// </summary>
    private bool _ALLOW_ENTIRE_DRIVES;
    /// <summary>
    /// When set, Initialize rejects a repetition count below 1.
    /// </summary>
    private bool _SECURE_FILE_DELETE;
    private bool _SECURE_FILE_DELETE_SIZES;
    private int _SECURE_MODE;
    private int _SECURE_REPETITIONS;
    /// <summary>
    /// Stays null when Initialize got no SecurityIdentifier, and CheckFolderAccess then lets every
    /// folder through.
    /// </summary>
    private FileAccessChecker _checkAccess;
    /// <summary>
    /// These three case-insensitive skip rules are read by CheckSkipList: file-name prefixes,
    /// whole-path suffixes and parent-folder suffixes.
    /// </summary>
    private List<string> _skipFileNameStarts;
    private List<string> _skipPathEnds;
    private List<string> _skipFolderPathEnds;
    /// <summary>
    /// Holds the text form of the SID from SetSid and is passed to file-locked handlers. It is null
    /// until SetSid runs.
    /// </summary>
    private string _SIDStrOrNull;
    /// <summary>
    /// Polled between files and between folders, so a stop request ends work after the current
    /// item. It is also handed to DeleteFolderContents.
    /// </summary>
    private CStop _stop;
    private CStop _emergencyStop;
    private FileLockedHandler fileLockedHandlers;

    /// <summary>
    /// The add and remove accessors are Synchronized, so they lock on this instance and concurrent
    /// subscriptions do not lose handlers.
    /// </summary>
    public event FileLockedHandler Event_FileLocked {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add {
            fileLockedHandlers = (FileLockedHandler) Delegate.Combine(fileLockedHandlers, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove {
            fileLockedHandlers = (FileLockedHandler) Delegate.Remove(fileLockedHandlers, value);
        }
    }

    protected WelbeTix RaiseFileLocked(string path, string sidString) {
        // The field is read into a local once, so a handler removed on another thread between the
        // null test and the call cannot cause a null invocation. With several handlers, the last
        // one's result is returned.
        FileLockedHandler handler = this.fileLockedHandlers;
        if (handler != null) {
            return handler(path, sidString);
        }
        // default(WelbeTix) means no handler was attached, and RelocateFile reports that case as
        // locked and inaccessible.
        return default(WelbeTix);
    }

    /// <summary>
    /// Returns rcr_OK, the result of FileAccessChecker.TryCreate when an identifier is given, or
    /// rcr_ExceptionEncountered. The repetition check runs before any field is set, so a rejected
    /// call leaves the object as it was. A failing TryCreate is returned after the settings and
    /// empty skip lists are already stored.
    /// </summary>
    public WelbeTix Initialize([MarshalAs(UnmanagedType.U1)] bool aLLOW_ENTIRE_DRIVES, [MarshalAs(UnmanagedType.U1)] bool sEC_FILE_DELETE, [MarshalAs(UnmanagedType.U1)] bool sEC_FILE_DELETE_SIZES, int sEC_MODE, int sEC_REPS, ref CStop stop, ref CStop emergencyStop, SecurityIdentifier iD) {
        Exception exception = null;
        WelbeTix ret = WelbeTix.rcr_OK;
        try {
            if (sEC_FILE_DELETE && (sEC_REPS < 1)) {
                throw new WDException("CFM - Reps < 1, invalid setting");
            }
            this._ALLOW_ENTIRE_DRIVES = aLLOW_ENTIRE_DRIVES;
            this._SECURE_FILE_DELETE = sEC_FILE_DELETE;
            this._SECURE_FILE_DELETE_SIZES = sEC_FILE_DELETE_SIZES;
            this._SECURE_MODE = sEC_MODE;
            this._SECURE_REPETITIONS = sEC_REPS;
            // With empty lists, no list rule skips anything until SetSkipLists replaces them.
            this._skipFileNameStarts = new List<string>();
            this._skipPathEnds = new List<string>();
            this._skipFolderPathEnds = new List<string>();
            this._stop = stop;
            this._emergencyStop = emergencyStop;
            if (iD != null) {
                ret = FileAccessChecker.TryCreate(iD, false, out this._checkAccess);
            }
        }
        catch (Exception exception2) {
            exception = exception2;
            ret = WelbeTix.rcr_ExceptionEncountered;
            FileLogger.LogException(exception);
        }
        return ret;
    }

    /// <summary>
    /// Stores the caller's lists as given. A null list makes CheckSkipList throw, which it reports
    /// as a skip, so every file would then be skipped.
    /// </summary>
    public void SetSkipLists(List<string> skipFileNameStarts, List<string> skipPathEnds, List<string> skipFolderPathEnds) {
        this._skipFileNameStarts = skipFileNameStarts;
        this._skipPathEnds = skipPathEnds;
        this._skipFolderPathEnds = skipFolderPathEnds;
    }

    public void SetSid(SecurityIdentifier sID) {
        // A null sID throws NullReferenceException, and nothing here catches it.
        this._SIDStrOrNull = sID.ToString();
    }

    /// <summary>
    /// Returns rcr_NotProcessed when the name is invalid, the path is a directory, the file is
    /// missing or MakeFileRemovable fails. Returns rcr_Skipped for skip-list hits, and otherwise
    /// what the access, relocation or wipe step returned. Every outcome is appended to one
    /// StringBuilder and logged as a single line.
    /// </summary>
    public WelbeTix RemoveFile(string path, [MarshalAs(UnmanagedType.U1)] bool filesOnly, [MarshalAs(UnmanagedType.U1)] bool force) {
        WelbeTix retVal = WelbeTix.rcr_NotProcessed;
        Exception exception = null;
        StringBuilder sb = null;
        string validationMessage = null;
        try {
            sb = new StringBuilder();
            sb.AppendFormat("Removing file: '{0}' ... ", path);
            if (filesOnly) {
                sb.AppendFormat("[contents only]", new object[0]);
            }
            // The checks run in order, and the first one that fails only appends its reason,
            // leaving retVal at rcr_NotProcessed.
            if (FileNameValidator.ValidateFileName(path, ref validationMessage) != WelbeTix.rcr_OK) {
                sb.AppendFormat(validationMessage, new object[0]);
            }
            else if (EventLogger.DirectoryExists(path) == WelbeTix.rcr_OK) {
                sb.AppendFormat("<Incorrect attempt to remove directory>", new object[0]);
            }
            else if (EventLogger.FileExists(path) != WelbeTix.rcr_OK) {
                sb.AppendFormat("<File does not exist>", new object[0]);
            }
            else if (this.CheckSkipList(path) != WelbeTix.rcr_OK) {
                sb.AppendFormat("<Skipped known system file>", new object[0]);
                retVal = WelbeTix.rcr_Skipped;
            }
            else if (EventLogger.MakeFileRemovable(path) == WelbeTix.rcr_OK) {
                // filesOnly uses the three-argument WipeFile and skips both the access check and
                // the move.
                if (filesOnly) {
                    retVal = this.WipeFile(path, filesOnly, sb);
                }
                else if (!force) {
                    // Outside force mode the order is CheckFileAccess, then moving the file into
                    // the disposal folder, then WipeFile. path is passed by reference, so later
                    // steps work on the moved copy.
                    retVal = this.CheckFileAccess(ref path, sb);
                    if (retVal == WelbeTix.rcr_OK) {
                        retVal = this.RelocateFile(ref path, sb);
                        if (retVal == WelbeTix.rcr_OK) {
                            retVal = this.WipeFile(path, sb);
                        }
                    }
                }
                else {
                    // Force mode wipes the file where it lies, with no access check and no move.
                    retVal = this.WipeFile(path, sb);
                }
            }
            // Reached for every outcome except an exception; in that case the catch logs the
            // partial report instead.
            FileLogger.LogFormatted(WDLogLevel.ll_Highlight, sb.ToString(), new object[0]);
        }
        catch (Exception exception2) {
            exception = exception2;
            FileLogger.LogFormatted(WDLogLevel.ll_Error, "RemoveFile Failed, exception follows: " + sb.ToString(), new object[0]);
            FileLogger.LogException(exception);
        }
        return retVal;
    }

    public WelbeTix RemoveFile(string path, [MarshalAs(UnmanagedType.U1)] bool filesOnly) {
        return this.RemoveFile(path, filesOnly, false);
    }

    public WelbeTix RemoveFile(string path) {
        return this.RemoveFile(path, false, false);
    }

    /// <summary>
    /// Returns rcr_OK when every attempted file returned rcr_OK, including when nothing matched.
    /// Any other result from RemoveFile, even rcr_Skipped, turns the total into
    /// rcr_ExceptionEncountered, though the loop goes on. An exception thrown inside the loop
    /// abandons the remaining files.
    /// </summary>
    public WelbeTix RemoveFiles(string path, string pattern, [MarshalAs(UnmanagedType.U1)] bool recursive, [MarshalAs(UnmanagedType.U1)] bool filesOnly, [MarshalAs(UnmanagedType.U1)] bool filesSessionOnly, DateTime filesSinceDateTime) {
        string singleFilePath;
        WelbeTix retVal = WelbeTix.rcr_OK;
        List<string> resultFiles = null;
        Exception exception = null;
        singleFilePath = null;
        try {
            uint numOfFiles;
            // Trimming comes first, so the drive guard also catches " C:\ ".
            path = path.Trim();
            pattern = pattern.Trim();
            FileLogger.LogFormatted(WDLogLevel.ll_Highlight, "Scanning path {0} for mask {1} ...", new object[] { path, pattern });
            // The call is refused only when both conditions hold: the path has three characters or
            // fewer, such as "C:\", and the pattern is exactly "*.*".
            if ((path.Length <= 3) && ((pattern == "*.*") && !this._ALLOW_ENTIRE_DRIVES)) {
                throw new WDException("Attempted to delete files across an entire drive. Not allowed in the Preferences (Allow Entire Drives)");
            }
            resultFiles = new List<string>();
            EventLogger.GetMatchingFiles(out resultFiles, path, pattern, recursive);
            numOfFiles = (uint) resultFiles.Count;
            FileLogger.LogFormatted(WDLogLevel.ll_Highlight, "Files found: {0}", new object[] { numOfFiles });
            if (numOfFiles == 0) {
                return WelbeTix.rcr_OK;
            }
            DateTime fileCreationDateTime = DateTime.MinValue;
            using (List<string>.Enumerator enumerator = resultFiles.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    singleFilePath = enumerator.Current;
                    // Checked before each file, so the file in progress always finishes, and files
                    // after the stop are left untouched.
                    if (this._stop.Flag) {
                        FileLogger.LogFormatted(WDLogLevel.ll_Highlight, "Stop requested during enumerating files to remove", new object[0]);
                        break;
                    }
                    bool flag = true;
                    if (filesSessionOnly) {
                        FileInfo info = new FileInfo(singleFilePath);
                        fileCreationDateTime = info.CreationTimeUtc;
                        // Times are compared by ticks with Kind ignored, so filesSinceDateTime
                        // should be UTC. With a start of 09:00, a file created at 09:05 is left in
                        // place and one created at 08:59 goes on to RemoveFile.
                        if (fileCreationDateTime.CompareTo(filesSinceDateTime) > 0) {
                            FileLogger.LogFormatted(WDLogLevel.ll_Highlight, string.Format("File skipped because newer than current session: {0}", singleFilePath), new object[0]);
                            flag = false;
                        }
                    }
                    if (flag && (this.RemoveFile(singleFilePath, false, filesOnly) != WelbeTix.rcr_OK)) {
                        retVal = WelbeTix.rcr_ExceptionEncountered;
                    }
                }
            }
        }
        catch (Exception exception2) {
            exception = exception2;
            retVal = WelbeTix.rcr_ExceptionEncountered;
            FileLogger.LogException(exception);
        }
        return retVal;
    }

    public WelbeTix RemoveFiles(string path, string pattern, [MarshalAs(UnmanagedType.U1)] bool recursive) {
        return this.RemoveFiles(path, pattern, recursive, false, false, DateTime.MinValue);
    }

    /// <summary>
    /// Returns rcr_OK for a missing folder, the checker's code when access is refused, and
    /// rcr_ExceptionEncountered on any exception. Otherwise it returns the result of RemoveFiles on
    /// this folder's own files.
    /// </summary>
    public WelbeTix RemoveFolder(string path, [MarshalAs(UnmanagedType.U1)] bool deleteSelf, [MarshalAs(UnmanagedType.U1)] bool filesOnly, [MarshalAs(UnmanagedType.U1)] bool filesSessionOnly, DateTime filesSessionStartDateTime) {
        WelbeTix retVal;
        List<CDirectory> subDirs = null;
        Exception exception = null;
        CDirectory thisDir = null;
        retVal = WelbeTix.rcr_OK;
        try {
            if (EventLogger.DirectoryExists(path) != WelbeTix.rcr_OK) {
                FileLogger.LogFormatted(WDLogLevel.ll_Highlight, string.Format("Folder does not exist: {0}", path), new object[0]);
                return retVal;
            }
            retVal = this.CheckFolderAccess(path);
            if (retVal != WelbeTix.rcr_OK) {
                FileLogger.LogFormatted(WDLogLevel.ll_Highlight, string.Format("Access denied to folder: {0}, with error: {1}", path, retVal.ToString()), new object[0]);
                return retVal;
            }
            bool flag = true;
            // A folder created after filesSessionStartDateTime is left whole, and none of its
            // subfolders or files are touched.
            if (filesSessionOnly) {
                DirectoryInfo atts = new DirectoryInfo(path);
                DateTime createDateTime = atts.CreationTimeUtc;
                if (createDateTime.CompareTo(filesSessionStartDateTime) > 0) {
                    FileLogger.LogFormatted(WDLogLevel.ll_Highlight, string.Format("Path skipped because newer than current session: {0} ...", path), new object[0]);
                    flag = false;
                }
            }
            if (flag) {
                FileLogger.LogFormatted(WDLogLevel.ll_Highlight, string.Format("Removing path {0} ...", path), new object[0]);
                // The drive-root guard of DeleteDirectory, before any subfolder goes.
                if ((path.Length <= 3) && !this._ALLOW_ENTIRE_DRIVES) {
                    throw new WDException("Attempted to delete files across an entire drive. Not allowed in the Preferences (Allow Entire Drives)");
                }
                subDirs = new List<CDirectory>();
                EventLogger.AddSubfolders(ref subDirs, path);
                if (subDirs.Count > 0) {
                    using (List<CDirectory>.Enumerator enumerator = subDirs.GetEnumerator()) {
                        while (enumerator.MoveNext()) {
                            thisDir = enumerator.Current;
                            if (this._stop.Flag) {
                                FileLogger.LogFormatted(WDLogLevel.ll_UnusualCondition, "Stop requested during enumerating DIRs", new object[0]);
                                break;
                            }
                            // Each subfolder is cleared depth first, through the two-argument
                            // overload with deleteSelf true, before this folder's own files.
                            this.RemoveFolder(thisDir.fullPath, true);
                        }
                    }
                }
                // Checked again after the subfolders and after the files, so a stop keeps this
                // folder and whatever it still holds in place.
                if (this._stop.Flag) {
                    FileLogger.LogFormatted(WDLogLevel.ll_UnusualCondition, "Stop requested before removing files in DIR", new object[0]);
                }
                else {
                    // Only this folder's own files are handled here; the subfolders were handled
                    // above.
                    retVal = this.RemoveFiles(path, "*.*", false, filesOnly, filesSessionOnly, filesSessionStartDateTime);
                    if (this._stop.Flag) {
                        FileLogger.LogFormatted(WDLogLevel.ll_UnusualCondition, "Stop requested before removing root DIR", new object[0]);
                    }
                    else {
                        // DeleteDirectory's result is only logged inside it, so retVal keeps the
                        // RemoveFiles result.
                        this.DeleteDirectory(path, deleteSelf);
                    }
                }
            }
        }
        catch (Exception exception2) {
            exception = exception2;
            retVal = WelbeTix.rcr_ExceptionEncountered;
            FileLogger.LogException(exception);
        }
        return retVal;
    }

    public WelbeTix RemoveFolder(string path, [MarshalAs(UnmanagedType.U1)] bool deleteSelf) {
        return this.RemoveFolder(path, deleteSelf, false, false, DateTime.MinValue);
    }

    /// <summary>
    /// Repeats the existence, access and drive-root checks, because it is public and can be called
    /// without RemoveFolder. The removal itself is done by EventLogger.DeleteFolderContents, which
    /// receives the stop object by reference. The logged line ends in &lt;DELETED&gt; or
    /// &lt;FAIL&gt;.
    /// </summary>
    public WelbeTix DeleteDirectory(string path, [MarshalAs(UnmanagedType.U1)] bool deleteSelf) {
        WelbeTix retVal = WelbeTix.rcr_OK;
        string resStr = null;
        Exception exception = null;
        try {
            string str;
            if (EventLogger.DirectoryExists(path) != WelbeTix.rcr_OK) {
                FileLogger.LogFormatted(WDLogLevel.ll_Highlight, string.Format("Folder does not exist: {0}", path), new object[0]);
                return retVal;
            }
            retVal = this.CheckFolderAccess(path);
            if (retVal != WelbeTix.rcr_OK) {
                FileLogger.LogFormatted(WDLogLevel.ll_Highlight, "Access denied to folder: " + path + ", with error: " + retVal.ToString(), new object[0]);
                return retVal;
            }
            resStr = string.Format("Deleting directory {0}", path);
            if ((path.Length <= 3) && !this._ALLOW_ENTIRE_DRIVES) {
                throw new WDException("Attempted to delete files across an entire drive. Not allowed in the Preferences (Allow Entire Drives)");
            }
            retVal = EventLogger.DeleteFolderContents(path, deleteSelf, ref this._stop);
            if (retVal == WelbeTix.rcr_OK) {
                str = "<DELETED>";
            }
            else {
                str = "<FAIL>";
            }
            resStr = resStr + str;
            FileLogger.LogFormatted(WDLogLevel.ll_Highlight, resStr, new object[0]);
        }
        catch (Exception exception2) {
            exception = exception2;
            retVal = WelbeTix.rcr_ExceptionEncountered;
            FileLogger.LogException(exception);
        }
        return retVal;
    }

    /// <summary>
    /// newDiskRoot may be any rooted path, because only its root is used. For example,
    /// "D:\docs\a.txt" gives the root "D:\". Both work folders are ensured there, and the result is
    /// "D:\Windisk Data 2\" plus a random name generated with size 100, regenerated while a file of
    /// that name exists. On failure it returns rcr_ExceptionEncountered, and nonTempPath may keep
    /// its old value.
    /// </summary>
    public static WelbeTix GetDisposalPath(string newDiskRoot, ref string nonTempPath) {
        PathInfo info = null;
        string rootPath = null;
        WelbeTix retVal = WelbeTix.rcr_OK;
        Exception exception = null;
        try {
            string s = null;
            if (EventLogger.SplitPath(newDiskRoot, out info) != WelbeTix.rcr_OK) {
                throw new WDException("Unable to obtain information for specified path. Path may be corrupt");
            }
            // A path without a root is refused, because the disposal folder is placed on that
            // root.
            if (!info.isRooted) {
                throw new WDException("Path not rooted, cannot delete: '{0}' Should begin eg. C:\\ " + newDiskRoot);
            }
            // The work folders are created first, so the disposal folder exists before a name
            // inside it is chosen.
            OverwriteHelper.CreateWorkFolders(info.pathRoot);
            rootPath = EventLogger.CombinePath(info.pathRoot, "Windisk Data 2");
            int safeNonTempFileNameSize = 100;
            EventLogger.GenerateRandomName(safeNonTempFileNameSize, false, ref s);
            nonTempPath = EventLogger.CombinePath(rootPath, s);
            while (EventLogger.FileExists(nonTempPath) == WelbeTix.rcr_OK) {
                EventLogger.GenerateRandomName(safeNonTempFileNameSize, false, ref s);
                nonTempPath = EventLogger.CombinePath(rootPath, s);
            }
        }
        catch (Exception exception2) {
            exception = exception2;
            retVal = WelbeTix.rcr_ExceptionEncountered;
            FileLogger.LogException(exception);
        }
        return retVal;
    }

    /// <summary>
    /// Moves the file into the disposal folder on its own drive. On success it rewrites
    /// singleFilePath, so RemoveFile wipes the moved copy. When the move throws, the file-locked
    /// event is raised and its answer decides which note is appended. The return is then
    /// rcr_GeneralExceptionOccurred, which stops RemoveFile before the wipe.
    /// </summary>
    private WelbeTix RelocateFile(ref string singleFilePath, StringBuilder errorReport) {
        WelbeTix retVal;
        WelbeTix moveResult;
        Exception exception = null;
        string nonTempFilePath = null;
        retVal = WelbeTix.rcr_ExceptionEncountered;
        try {
            GetDisposalPath(singleFilePath, ref nonTempFilePath);
            try {
                // The target lies under the same drive root as the source, because GetDisposalPath
                // derives it from this path.
                File.Move(singleFilePath, nonTempFilePath);
                singleFilePath = nonTempFilePath;
                retVal = WelbeTix.rcr_OK;
            }
            catch (Exception exception3) {
                exception = exception3;
                FileLogger.LogFormatted(WDLogLevel.ll_UnusualCondition, "Failed to relocate file '{0}' because: {1}", new object[] { singleFilePath, exception.Message });
                retVal = WelbeTix.rcr_GeneralExceptionOccurred;
                // Handlers get the original, unchanged path and the SID text, which is null if
                // SetSid never ran.
                moveResult = this.RaiseFileLocked(singleFilePath, this._SIDStrOrNull);
                if (moveResult == WelbeTix.rcr_OK) {
                    errorReport.AppendFormat("<LOCKED, MARKED FOR LATER REMOVAL>", new object[0]);
                }
                else if (moveResult == default(WelbeTix)) {
                    errorReport.AppendFormat("<LOCKED AND INACCESSIBLE. THIS FILE MAY BE REMOVED BY LISTING IT IN THE MAIN APPLICATION OPTIONS>", new object[0]);
                }
                else {
                    errorReport.AppendFormat("[Unknown result from file move: {0}]", moveResult);
                }
            }
        }
        catch (Exception exception2) {
            exception = exception2;
            retVal = WelbeTix.rcr_ExceptionEncountered;
            FileLogger.LogException(exception);
        }
        return retVal;
    }

    /// <summary>
    /// Returns rcr_OK to let the file through, and any other value means skip. Matching lowercases
    /// both sides, so a prefix "ntuser" in the first list matches "...\NTUSER.DAT". An exception
    /// also returns a non-OK value, so RemoveFile reports it as a skip.
    /// </summary>
    private WelbeTix CheckSkipList(string path) {
        WelbeTix retVal = WelbeTix.rcr_OK;
        string fileName = null;
        string dirName = null;
        Exception exception = null;
        try {
            string str;
            // A desktop.ini anywhere in a path that also contains "recycled" or "recycler" is
            // skipped, whatever the lists say.
            if (path.ToUpper().Contains("DESKTOP.INI")) {
                str = path.ToLower();
                if (str.Contains("recycled") || str.Contains("recycler")) {
                    retVal = WelbeTix.rcr_ExceptionEncountered;
                }
            }
            fileName = Path.GetFileName(path);
            fileName = fileName.ToLower();
            // Path.GetFileName gives an empty name for a path ending in a separator, so such a
            // path throws here and counts as skipped.
            if (fileName.Length == 0) {
                throw new WDException("No file name to test in path: " + path);
            }
            dirName = Path.GetDirectoryName(path);
            dirName = dirName.ToLower();
            if (dirName.Length == 0) {
                throw new WDException("No dir name to test in path: " + path);
            }
            // A match does not break the loop, and once set the skip result is never reset, so one
            // match in any list is enough.
            foreach (string str4 in this._skipFileNameStarts) {
                if (fileName.StartsWith(str4.ToLower())) {
                    retVal = WelbeTix.rcr_ExceptionEncountered;
                }
            }
            foreach (string str3 in this._skipPathEnds) {
                if (path.ToLower().EndsWith(str3.ToLower())) {
                    retVal = WelbeTix.rcr_ExceptionEncountered;
                }
            }
            foreach (string str2 in this._skipFolderPathEnds) {
                if (dirName.EndsWith(str2.ToLower())) {
                    retVal = WelbeTix.rcr_ExceptionEncountered;
                }
            }
        }
        catch (Exception exception2) {
            exception = exception2;
            retVal = WelbeTix.rcr_ExceptionEncountered;
            FileLogger.LogException(exception);
        }
        return retVal;
    }

    /// <summary>
    /// With no checker stored by Initialize, every folder passes; otherwise the checker's code is
    /// returned unchanged.
    /// </summary>
    private WelbeTix CheckFolderAccess(string path) {
        WelbeTix retVal = WelbeTix.rcr_OK;
        Exception exception = null;
        try {
            if (this._checkAccess != null) {
                retVal = this._checkAccess.CheckPathAccess(path);
            }
        }
        catch (Exception exception2) {
            exception = exception2;
            retVal = WelbeTix.rcr_ExceptionEncountered;
            FileLogger.LogException(exception);
        }
        return retVal;
    }
}
