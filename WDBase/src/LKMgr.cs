/*
 * Packs license fields into a dash-separated key code in a 32-symbol alphabet, and unpacks and
 * checks such codes. Each field is written as a fixed-width base-32 number. Every value encoded or
 * decoded is added to a shared static checksum, and the last group holds that sum mod 32.
 * EncodeKeyCode and DecodeKeyCode each reset the checksum first, so the per-section calls are
 * meaningful only inside them and in the order shown. Three small helpers map a text prefix to a
 * fatal, non-fatal or failed result.
 */
using System;
using System.Collections.Generic;
using System.Text;

    /// <summary>
    /// Serializable container for the decoded fields; licenseType is stored as an OperationCode and
    /// the rest as plain integers.
    /// </summary>
    [Serializable]
    public class LicenseKeyData
    {
        public OperationCode licenseType = 0;
        public int eval = 0;
        public int softwareExpiryDate = 0;
        public int licenseID = 0;
        public int partner = 0;
    }
    
    
    public class KeyCodeCodec
    {
        /// <summary>
        /// Running sum shared by EncodeNumber and DecodeSection; being static, it is common to all
        /// calls.
        /// </summary>
        static private int checksum;
        
        /// <summary>
        /// Digit symbols, where a symbol's index is its digit value.
        /// </summary>
        static private List<string> alphabet;

        /// <summary>
        /// Builds the 32 symbols: A to Z without O and I (24 letters, indexes 0 to 23), then 1 to 8
        /// (indexes 24 to 31). Index 0 is A, so a zero digit encodes as A, and the character 0
        /// never appears.
        /// </summary>
        static KeyCodeCodec()
        {
            KeyCodeCodec.alphabet = new List<string>();
            int num = 0;
            while (num < 26)
            {
                char value = Convert.ToChar(65 + num);
                KeyCodeCodec.alphabet.Add(value.ToString());
                num++;
            }
            KeyCodeCodec.alphabet.Remove("O");
            KeyCodeCodec.alphabet.Remove("I");
            for (int num2 = 1; num2 < 9; num2++)
            {
                KeyCodeCodec.alphabet.Add(num2.ToString());
            }
        }
        /// <summary>
        /// Produces a code grouped 9-6-7-6-1: type, eval flag and expiry date in the first group,
        /// then a fixed value, the licence ID, the partner and a check character. Each EncodeNumber
        /// call adds its value to checksum, and the check character is that sum mod 32 after the
        /// five fields and the fixed value. A value too large for its width throws WDException.
        /// </summary>
        static public string EncodeKeyCode(LicenseKeyData keyData)
        {
            KeyCodeCodec.checksum = 0;
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(KeyCodeCodec.EncodeNumber((int)keyData.licenseType, 1));
            stringBuilder.Append(KeyCodeCodec.EncodeNumber(keyData.eval, 1));
            stringBuilder.Append(KeyCodeCodec.EncodeNumber(keyData.softwareExpiryDate, 7));
            stringBuilder.Append("-");
            // Fixed value in the second group; decoding reads it into a local that only feeds the
            // checksum.
            stringBuilder.Append(KeyCodeCodec.EncodeNumber(32654431, 6));
            stringBuilder.Append("-");
            stringBuilder.Append(KeyCodeCodec.EncodeNumber(keyData.licenseID, 7));
            stringBuilder.Append("-");
            stringBuilder.Append(KeyCodeCodec.EncodeNumber(keyData.partner, 6));
            stringBuilder.Append("-");
            stringBuilder.Append(KeyCodeCodec.EncodeNumber(KeyCodeCodec.checksum % 32, 1));
            return stringBuilder.ToString();
        }
        
        /// <summary>
        /// Parses a code produced by EncodeKeyCode. The code is trimmed and must split into exactly
        /// five groups, and the first group is cut into 1, 1 and 7 characters. A wrong group count
        /// or a failed section returns Fail, while a short first group or a check mismatch throws
        /// and is caught. Every failure is logged with the key code. keyData is null only for null
        /// or empty input and may otherwise hold partly filled fields.
        /// </summary>
        static public WelbeTix DecodeKeyCode(string keyCode, out LicenseKeyData keyData)
        {
            WelbeTix result = WelbeTix.Fail;
            keyData = null;
            string text = string.Empty;
            int num = 0;
            try
            {
                if (string.IsNullOrEmpty(keyCode))
                {
                    throw new WDException("DKC: Null string");
                }
                keyCode = keyCode.Trim();
                keyData = new LicenseKeyData();
                checksum = 0;
                string strInput = keyCode;
                List<string> list = new List<string>(strInput.Split('-'));
                if (list.Count != 5)
                {
                    FileLogger.LogFormatted(WDLogLevel.Error, "The KeyCode is in an invalid format. Please Activate this software in Jalmerix Control Panel -> Help Menu", new object[0]);
                    result = WelbeTix.Fail;
                }
                else
                {
                    string text2 = list[0];
                    // Substring throws when the first group has fewer than 9 characters; the catch
                    // turns that into Fail.
                    string s = text2.Substring(0, 1);
                    string s2 = text2.Substring(1, 1);
                    string s3 = text2.Substring(2, 7);
                    int val;
                    if (KeyCodeCodec.DecodeSection(s, "LT", out val) == WelbeTix.OK)
                    {
                        keyData.licenseType = (OperationCode)val;
                        if (KeyCodeCodec.DecodeSection(s2, "EVV", out keyData.eval) == WelbeTix.OK && KeyCodeCodec.DecodeSection(s3, "SED", out keyData.softwareExpiryDate) == WelbeTix.OK && KeyCodeCodec.DecodeSection(list[1], "RES", out num) == WelbeTix.OK && KeyCodeCodec.DecodeSection(list[2], "LID", out keyData.licenseID) == WelbeTix.OK && KeyCodeCodec.DecodeSection(list[3], "PTR", out keyData.partner) == WelbeTix.OK)
                        {
                            // Captured before the check group is decoded, because decoding that
                            // group also adds to checksum.
                            int num3 = checksum % 32;
                            int num4;
                            if (KeyCodeCodec.DecodeSection(list[4], "VVD", out num4) == WelbeTix.OK)
                            {
                                if (num4 == num3)
                                {
                                    result = WelbeTix.OK;
                                }
                                else
                                {
                                    throw new WDException("Invalid keycode string");
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                text = ex.Message;
                result = WelbeTix.Fail;
            }
            if (result != WelbeTix.OK)
            {
                FileLogger.LogFormatted(WDLogLevel.Error, "Invalid keycode was detected. Please ensure to COPY/PASTE your KeyCode with CTRL-C/CTRL-V: " + keyCode + " : " + text, new object[0]);
            }
            return result;
        }
        /// <summary>
        /// Writes value as exactly digits base-32 symbols, most significant first, after adding it
        /// to checksum. The upper bound is 32^digits - 1, e.g. 0 to 31 for one digit. Example:
        /// EncodeNumber(33, 2) gives 33/32 = 1 as "B", then the remainder 1 as "B", so "BB";
        /// EncodeNumber(5, 2) pads to "AF".
        /// </summary>
        static public string EncodeNumber(int value, int digits)
        {
            if (digits <= 7)
            {
                StringBuilder stringBuilder = new StringBuilder();
                KeyCodeCodec.checksum += value;
                double num = Math.Pow(32.0, (double)digits);
                if (num == 0.0)
                {
                    throw new WDException("Power calc failure: " + value.ToString() + " : " + digits.ToString());
                }
                num -= 1.0;
                uint num2 = (uint)num;
                if (value > (long)((ulong)num2))
                {
                    throw new WDException("Base number out of range: " + value.ToString() + " : " + num2.ToString() + " : " + digits.ToString());
                }
                for (int i = digits - 1; i >= 0; i--)
                {
                    int num4;
                    if (i > 0)
                    {
                        int num3 = (int)Math.Pow(32.0, (double)i);
                        num4 = value / num3;
                        if (num4 > 32)
                        {
                            throw new WDException("thisOne > 32 EINT ROUTINE");
                        }
                        value %= num3;
                    }
                    else
                    {
                        num4 = value;
                    }
                    stringBuilder.Append(KeyCodeCodec.alphabet[num4]);
                }
                return stringBuilder.ToString();
            }
            throw new WDException("Overflow expected in chars");
        }
        /// <summary>
        /// Reads a base-32 section, most significant symbol first, and adds the result to checksum.
        /// Example: "BB" gives 1×32 + 1 = 33. An exception is logged with the section name and
        /// returns Fail.
        /// </summary>
        static public WelbeTix DecodeSection(string section, string sectionName, out int value)
        {
            WelbeTix result = WelbeTix.OK;
            value = 0;
            try
            {
                for (int i = 0; i < section.Length; i++)
                {
                    int num = KeyCodeCodec.CharIndex(section.Substring(i, 1));
                    int num2 = section.Length - i - 1;
                    if (num2 == 0)
                    {
                        value += num;
                    }
                    else
                    {
                        int num3 = (int)Math.Pow(32.0, (double)num2);
                        value += num * num3;
                    }
                }
                KeyCodeCodec.checksum += value;
            }
            catch (System.Exception ex)
            {
                string text = string.Concat(new string[]
                {
                    "Failed to decode Int from string: '",
                    section,
                    "' Section Error trace: ",
                    sectionName,
                    " Exception: ",
                    ex.Message
                });
                FileLogger.LogFormatted(WDLogLevel.Error, text, new object[0]);
                result = WelbeTix.Fail;
            }
            return result;
        }
        
        /// <summary>
        /// Maps one symbol to its digit value; input that is not exactly one character throws,
        /// which DecodeSection reports as Fail.
        /// </summary>
        static private int CharIndex(string character)
        {
            if (character.Length != 1)
            {
                throw new WDException("Char expected");
            }
            return KeyCodeCodec.alphabet.IndexOf(character);
        }
        /// <summary>
        /// Returns Fail for text of 3 characters or fewer; otherwise Error_Fatal when the text
        /// starts with B or C, and Error_NonFatal for anything else. Example: "BXYZ" gives
        /// Error_Fatal, "AXYZ" Error_NonFatal, and "BXY" Fail.
        /// </summary>
        static public WelbeTix GetResultFromPrefixBC(string text)
        {
            WelbeTix welbeTix = WelbeTix.Fail;
            if (text.Length > 3)
            {
                if (text.StartsWith("B") || text.StartsWith("C"))
                {
                    welbeTix = WelbeTix.Error_Fatal;
                }
                else
                {
                    welbeTix = WelbeTix.Error_NonFatal;
                }
            }
            return welbeTix;
        }

        /// <summary>
        /// Same length rule, but it tests the second character: "XB12" gives Error_Fatal and "BX12"
        /// Error_NonFatal.
        /// </summary>
        static public WelbeTix GetResultFromSwitchPrefix(string text)
        {
            WelbeTix welbeTix = WelbeTix.Fail;
            if (text.Length > 3)
            {
                string a_ = text.Substring(1, 1);
                switch (a_)
                {
                    case "B":
                        {
                            welbeTix = WelbeTix.Error_Fatal;
                        }
                        break;
                    default:
                        {
                            welbeTix = WelbeTix.Error_NonFatal;
                        }
                        break;
                }

            }
            return welbeTix;
        }
        /// <summary>
        /// Same as GetResultFromPrefixBC with only B counted as fatal, so "CXYZ" gives
        /// Error_NonFatal.
        /// </summary>
        static public WelbeTix GetResultFromPrefixB(string text)
        {
            WelbeTix welbeTix = WelbeTix.Fail;
            if (text.Length > 3)
            {
                if (text.StartsWith("B"))
                {
                    welbeTix = WelbeTix.Error_Fatal;
                }
                else
                {
                    welbeTix = WelbeTix.Error_NonFatal;
                }
            }
            return welbeTix;
        }

}
