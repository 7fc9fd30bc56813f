/*
 * Holds one parsed log record as display strings (a running line number, level name, formatted
 * time, thread id and message text) plus two flags for multi-line messages, and is marked
 * serializable.
 */
using System;

namespace EVVELOR
{
    [Serializable()]
    public class CLogBrowserDS
    {
        private String _LogLineCntr;
        private String _LogLevel;
        private String _LogDateTime;
        private String _LogTID;
        private String _LogMsg;
        /// <summary>
        /// The analyzer sets this when the trimmed message still holds a line break after its first
        /// character.
        /// </summary>
        private Boolean _Multiline;
        /// <summary>
        /// The analyzer leaves this false; it records whether a multi-line message is shown in
        /// full.
        /// </summary>
        private Boolean _Expanded;

        public String LogLineCntr
        {
            set { _LogLineCntr = value; }
            get { return _LogLineCntr; }
        }
        public String LogLevel
        {
            set { _LogLevel = value; }
            get { return _LogLevel; }
        }
        public String LogDateTime
        {
            set { _LogDateTime = value; }
            get { return _LogDateTime; }
        }
        public String LogTID
        {
            set { _LogTID = value; }
            get { return _LogTID; }
        }
        public String LogMsg
        {
            set { _LogMsg = value; }
            get { return _LogMsg; }
        }
        public Boolean Multiline
        {
            set { _Multiline = value; }
            get { return _Multiline; }
        }
        public Boolean Expanded
        {
            set { _Expanded = value; }
            get { return _Expanded; }
        }

    }
}
