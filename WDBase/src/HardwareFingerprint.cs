/*
 * Derives a short machine fingerprint by querying WMI and hashing the collected text with MD5,
 * returned as Base64. The hashed string is built from every property of each Win32_BaseBoard row
 * in the form "|Name-Value". WMI failures are only logged, so whatever was gathered before a
 * failure is still hashed.
 */
using System;
using System.Management;
using System.Text;
using System.Security.Cryptography;

public class HardwareFingerprint
{
    public static string ComputeHardwareHash()
    {
        StringBuilder stringBuilder = new StringBuilder();
        string text = string.Empty;
        try
        {
            // CPU ID
            string sProcessorID = null;
            ManagementClass managementClass = new ManagementClass("Win32_Processor");
            ManagementObjectCollection instances = managementClass.GetInstances();
            // Breaks out of all three loops once a non-empty ProcessorId has been read, so only
            // the first processor that reports one is read.
            foreach (ManagementObject managementObject in instances)
            {
                foreach (PropertyData propertyData in managementObject.Properties)
                {
                    foreach (QualifierData qualifierData in propertyData.Qualifiers)
                    {
                        if (qualifierData.Name.Equals("ProcessorId"))
                            sProcessorID = managementObject.Properties["ProcessorId"].Value.ToString();
                        if (!string.IsNullOrEmpty(sProcessorID))
                        {
                            // We only need the first processor.
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(sProcessorID))
                    {
                        // We only need the first processor.
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(sProcessorID))
                {
                    break;
                }
            }

            // Motherboard ID
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Product, SerialNumber FROM Win32_BaseBoard");
            if (null != searcher)
            {
                ManagementObjectCollection queryCollection = searcher.Get();

                foreach (ManagementObject mo in queryCollection)
                {
                    foreach (PropertyData pc in mo.Properties)
                    {
                        // Each property adds "|Product-<value>" or "|SerialNumber-<value>"; a null
                        // value formats as an empty string.
                        stringBuilder.Append(string.Format("|{0}-{1}", pc.Name, pc.Value));
                    }
                }
                searcher.Dispose();
            }
        }
        catch (Exception ex)
        {
            FileLogger.LogFormatted(WDLogLevel.Warning, "Failed to get hashed data from string: {0}", new object[] { ex.Message });
        }
        string text2 = stringBuilder.ToString();
        if (string.IsNullOrEmpty(text2))
        {
            // A fixed placeholder keeps the hash input non-empty, so a machine where every query
            // failed still gets a stable fingerprint.
            text2 = "EMPTY";
        }
        // Encoding.Default is the system ANSI code page, so non-ASCII values can hash differently
        // under another code page. The 16-byte MD5 digest always encodes to 24 Base64 characters.
        byte[] bytes = Encoding.Default.GetBytes(text2);
        text = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(bytes));
        return text;
    }
}
