/*
 * Static checks on path strings run before any deletion. ValidateFileName demands a rooted path,
 * strips the root, splits the rest on both slash kinds and hands each part to ValidateComponent,
 * returning a bracketed reason alongside the code. ValidatePath only tests for the platform's
 * invalid path characters.
 */
using System;

public partial class FileNameValidator {
    /// <summary>
    /// Construction always throws; the members shown are static.
    /// </summary>
    public FileNameValidator() {
        throw new WDException("Invalid CTOR CValidateChars");
    }

    /// <summary>
    /// Every early exit returns rcr_ExceptionEncountered with a reason in resultMessage, which is
    /// reset to empty on entry. For example, "C:\dir\f.txt\" loses "C:\" and its trailing slash,
    /// and then "dir" and "f.txt" are checked. A relative path such as "dir\f.txt" matches no root
    /// rule, so tempFn stays null and the call fails as empty without a root.
    /// </summary>
    public static WelbeTix ValidateFileName(string fileName, ref string resultMessage) {
        WelbeTix retVal = WelbeTix.rcr_ExceptionEncountered;
        char[] pathSplitChars = null;
        string tempFn = null;
        string[] components = null;
        Exception exception = null;
        resultMessage = string.Empty;
        try {
            char ch;
            char ch2;
            string componentFn;
            pathSplitChars = new char[] { '\\', '/' };
            if (string.IsNullOrEmpty(fileName)) {
                resultMessage = "<Empty filename>";
                return retVal;
            }
            if (fileName.Contains("*")) {
                resultMessage = "<Invalid path contains *>";
                return retVal;
            }
            if (fileName.Contains("?")) {
                resultMessage = "<Invalid path contains ?>";
                return retVal;
            }
            if (fileName.Length < 4) {
                resultMessage = "<Filename too short>";
                return retVal;
            }
            // "\\server\share" keeps "server\share". The drive form needs a letter, a colon and a
            // backslash, so "C:f.txt" is not treated as rooted here.
            if (fileName.StartsWith(@"\\") && (fileName.Length > 2)) {
                tempFn = fileName.Substring(2);
            }
            if (char.IsLetter(fileName[0]) && ((fileName.Length > 3) && (ch = fileName[1]).Equals(':'))) {
                ch2 = fileName[2];
                if (ch2.Equals('\\')) {
                    tempFn = fileName.Substring(3);
                }
            }
            // Mono on Unix: a rooted path such as "/tmp/f" has neither a drive letter nor a UNC prefix.
            if ((Environment.OSVersion.Platform == PlatformID.Unix) && System.IO.Path.IsPathRooted(fileName)) {
                tempFn = fileName.Substring(1);
            }
            if (string.IsNullOrEmpty(tempFn)) {
                resultMessage = "<Filename empty without root path>";
                return retVal;
            }
            // Trimmed first so that a trailing separator does not produce an empty last part.
            tempFn = tempFn.TrimEnd(pathSplitChars);
            components = tempFn.Split(pathSplitChars);
            foreach (string str3 in components) {
                componentFn = str3;
                retVal = ValidateComponent(componentFn);
                if (retVal != WelbeTix.rcr_OK) {
                    resultMessage = "<Invalid characters in fileName>";
                    return retVal;
                }
            }
            return WelbeTix.rcr_OK;
        }
        catch (Exception exception2) {
            exception = exception2;
            retVal = WelbeTix.rcr_ExceptionEncountered;
            FileLogger.LogException(exception);
        }
        return retVal;
    }

    public static WelbeTix ValidatePath(string inputPath) {
        WelbeTix retVal = WelbeTix.rcr_OK;
        Exception exception = null;
        try {
            // A null inputPath throws, which is caught and returned as rcr_ExceptionEncountered.
            if (inputPath.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0) {
                retVal = WelbeTix.rcr_ExceptionEncountered;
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
