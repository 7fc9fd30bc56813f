/*
 * Helpers for the overwrite step of secure deletion. CreateWorkFolders makes the two hidden work
 * folders on a drive root, which CFilesM.GetDisposalPath relies on. OverwriteBuffer fills a buffer
 * by mode, and AppendModeTag writes the matching short tag to a report so the log line names the
 * pattern used. Both switch on the same mode numbering, which changes with useStego.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

public partial class OverwriteHelper {
    /// <summary>
    /// Each folder is created only if it is missing, but it is marked System and Hidden on every
    /// call. A failed creation throws WDException, which this method leaves to its caller.
    /// </summary>
    public static void CreateWorkFolders(string root) {
        string str2;
        string path = null;
        str2 = null;
        path = EventLogger.CombinePath(root, "Windisk Data 1");
        if ((EventLogger.DirectoryExists(path) != WelbeTix.rcr_OK) && (EventLogger.CreateDirectory(path) != WelbeTix.rcr_OK)) {
            throw new WDException("Failed to create temporary Storage folder: " + path);
        }
        File.SetAttributes(path, FileAttributes.System | FileAttributes.Hidden);
        str2 = EventLogger.CombinePath(root, "Windisk Data 2");
        if ((EventLogger.DirectoryExists(str2) != WelbeTix.rcr_OK) && (EventLogger.CreateDirectory(str2) != WelbeTix.rcr_OK)) {
            throw new WDException("Failed to create temporary Disposal folder: " + str2);
        }
        File.SetAttributes(str2, FileAttributes.System | FileAttributes.Hidden);
    }

    /// <summary>
    /// buffMem must point to at least size writable bytes. Without useStego, mode 0 calls SetMemory
    /// with 0, mode 1 with 0xFF, and mode 2 calls FillRandom. With useStego, mode 0 calls
    /// FillRandom and mode 1 calls SetMemory with 0. Any other mode is logged and returns
    /// rcr_ExceptionEncountered before the buffer is touched.
    /// </summary>
    public static unsafe WelbeTix OverwriteBuffer(int mode, [MarshalAs(UnmanagedType.U1)] bool useStego, byte* buffMem, int size) {
        WelbeTix retVal = WelbeTix.rcr_OK;
        Exception exception = null;
        try {
            if (useStego) {
                switch (mode) {
                    case 0:
                        FillRandom(buffMem, size);
                        break;

                    case 1:
                        Module1.SetMemory(buffMem, 0, (ulong) size);
                        break;

                    default:
                        throw new WDException("Incorrect overwrite mode (g, m)");
                }
            }
            else {
                switch (mode) {
                    case 0:
                        Module1.SetMemory(buffMem, 0, (ulong) size);
                        break;

                    case 1:
                        Module1.SetMemory(buffMem, 0xff, (ulong) size);
                        break;

                    case 2:
                        FillRandom(buffMem, size);
                        break;

                    default:
                        throw new WDException("Incorrect overwrite mode: " + mode.ToString());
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
    /// Tags follow OverwriteBuffer's branch for the same pair: [0] for value 0, [X] for 0xFF and
    /// [R] for FillRandom. The same modes are rejected.
    /// </summary>
    public static WelbeTix AppendModeTag(int mode, [MarshalAs(UnmanagedType.U1)] bool useStego, StringBuilder sb) {
        WelbeTix result = WelbeTix.rcr_OK;
        Exception exception = null;
        try {
            if (useStego) {
                switch (mode) {
                    case 0:
                        sb.AppendFormat("[R]", new object[0]);
                        break;

                    case 1:
                        sb.AppendFormat("[0]", new object[0]);
                        break;

                    default:
                        throw new WDException("Incorrect overwrite mode (g, m)");
                }
            }
            else {
                switch (mode) {
                    case 0:
                        sb.AppendFormat("[0]", new object[0]);
                        break;

                    case 1:
                        sb.AppendFormat("[X]", new object[0]);
                        break;

                    case 2:
                        sb.AppendFormat("[R]", new object[0]);
                        break;

                    default:
                        throw new WDException("Incorrect overwrite mode: " + mode.ToString());
                }
            }
        }
        catch (Exception exception2) {
            exception = exception2;
            result = WelbeTix.rcr_ExceptionEncountered;
            FileLogger.LogException(exception);
        }
        return result;
    }

    public static int GetVersion() {
        int retVal = 0;
        retVal = 1;
        return retVal;
    }
}
