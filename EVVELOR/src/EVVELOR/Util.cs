using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Principal;

namespace EVVELOR
{
    /// <summary>
    /// Helpers of the options panel: drive captions, the current account, user lists and IP
    /// address checks.
    /// </summary>
    public static class Util
    {
        /// <summary>The caption of a drive in the drive list: its letter, label and type.</summary>
        public static void ToString(CDrive drive, ref string text)
        {
            text = String.Format("{0} {1} ({2})", drive.threeChars, drive.volumeLabel, drive.driveType);
        }

        public static string GetCurrentWindowsAccountName()
        {
            return WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>Splits a ";" separated list; empty entries are dropped when asked.</summary>
        public static void ToList(string text, out List<string> list, bool removeEmpty)
        {
            list = new List<string>(text.Split(new char[] { ';' }, removeEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None));
        }

        /// <summary>OK when the text is an IPv4 or IPv6 address.</summary>
        public static WelbeTix ValidateAndPackageIPV4orIPV6Address(string text)
        {
            IPAddress address;
            return IPAddress.TryParse(text, out address) ? WelbeTix.WD_OK : WelbeTix.WD_FAILUNK;
        }
    }
}
