using System;

namespace EVVELOR
{
    /// <summary>
    /// Text helpers for command failures and server answers.
    /// </summary>
    public static class General
    {
        /// <summary>The technical details of a failed command, for the error box's details.</summary>
        public static string BuildCommandFailDescription_(string commandName, string targetMachineAndIP, string errorVerboseOrNull)
        {
            string description = "Command: " + commandName + "\r\nTarget: " + targetMachineAndIP;
            if (!string.IsNullOrEmpty(errorVerboseOrNull))
            {
                description += "\r\n" + errorVerboseOrNull;
            }
            return description;
        }

        /// <summary>Reads the value of a "TOKEN=value" line from a server answer.</summary>
        public static WelbeTix GetTokenValue_(string text, string token, ref string value)
        {
            foreach (string line in text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith(token + "=", StringComparison.OrdinalIgnoreCase))
                {
                    value = line.Substring(token.Length + 1).Trim();
                    return WelbeTix.OK;
                }
            }
            return WelbeTix.Fail;
        }
    }
}
