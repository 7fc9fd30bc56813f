using System;
using System.IO;
using System.Text;

public partial class CFilesM {
    // Told of every file this manager deletes.
    private SignalHandler _fileHandlers;

    public void AddHandler(SignalHandler handler) {
        this._fileHandlers += handler;
    }

    public void RemoveHandler(SignalHandler handler) {
        this._fileHandlers -= handler;
    }

    /// <summary>
    /// Overwrites the file in place with the wipe patterns, as CRegN does for registry values: for
    /// each of the SECURE_REPETITIONS passes, every pattern of SECURE_MODE (mode 3 is the
    /// random-then-zero pair), each flushed to disk. Contents-only runs always overwrite and keep
    /// the file; a removal overwrites only when secure delete is on, then deletes the file.
    /// </summary>
    private unsafe WelbeTix WipeFile(string path, bool filesOnly, StringBuilder sb) {
        WelbeTix retVal = WelbeTix.rcr_OK;
        Exception exception = null;
        try {
            if (filesOnly || this._SECURE_FILE_DELETE) {
                int type = this._SECURE_MODE;
                bool doOneCompl = false;
                if (type == 3) {
                    type = 1;
                    doOneCompl = true;
                }
                byte[] buff = new byte[0x10000];
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.None)) {
                    fixed (byte* p = buff) {
                        for (int r = 1; r <= this._SECURE_REPETITIONS; ++r) {
                            sb.AppendFormat("[PASS {0}]", r);
                            for (int t = 0; t <= type; ++t) {
                                OverwriteHelper.AppendModeTag(t, doOneCompl, sb);
                                fs.Position = 0;
                                for (long left = fs.Length; left > 0; left -= buff.Length) {
                                    int n = (int) Math.Min(left, buff.Length);
                                    OverwriteHelper.OverwriteBuffer(t, doOneCompl, p, n);
                                    fs.Write(buff, 0, n);
                                }
                                fs.Flush(true);
                            }
                        }
                    }
                }
            }
            if (!filesOnly) {
                File.Delete(path);
                sb.AppendFormat("<DELETED>", new object[0]);
                if (this._fileHandlers != null) {
                    this._fileHandlers(path);
                }
            }
        }
        catch (Exception exception2) {
            exception = exception2;
            retVal = WelbeTix.rcr_ExceptionEncountered;
            sb.AppendFormat("<FAIL>", new object[0]);
            FileLogger.LogException(exception);
        }
        return retVal;
    }

    private WelbeTix WipeFile(string path, StringBuilder sb) {
        return this.WipeFile(path, false, sb);
    }

    /// <summary>
    /// Before a file leaves its folder, the user it is removed for must hold the rights to it, as
    /// for the folder removals; without a SID every file passes.
    /// </summary>
    private WelbeTix CheckFileAccess(ref string path, StringBuilder sb) {
        WelbeTix retVal = this.CheckFolderAccess(path);
        if (retVal != WelbeTix.rcr_OK) {
            sb.AppendFormat("<Access denied: {0}>", retVal);
        }
        return retVal;
    }
}
