using System;

public partial class FileNameValidator {
    /// <summary>
    /// One path component may hold no character that a file name cannot hold.
    /// </summary>
    private static WelbeTix ValidateComponent(string componentFn) {
        if (componentFn.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0) {
            return WelbeTix.rcr_ExceptionEncountered;
        }
        return WelbeTix.rcr_OK;
    }
}
