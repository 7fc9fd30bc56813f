using System;
using System.IO;
using System.Xml.Serialization;

namespace EVVELOR
{
    /// <summary>
    /// The control panel's helpers for the machine's name and its backup files.
    /// </summary>
    public class ClientUtils
    {
        public static string GetHostname()
        {
            return Environment.MachineName;
        }

        public static string GetFileNamePrefix()
        {
            return string.Empty;
        }

        public static string GetDateUtc()
        {
            return DateTime.UtcNow.ToString("yyyyMMdd");
        }

        /// <summary>
        /// Writes the chosen sections as the entries that the restore reads back.
        /// </summary>
        public static void CreateBakFile(string path, CBackupData data)
        {
            CZipper zip = new CZipper(path);
            Add(zip, "BackupInformation.xml", data.info);
            if (data.doClientRegistration)
            {
                Add(zip, "JalmerixLicenseAuthorization.xml", data.clientRegistration);
            }
            if (data.doClientOptions)
            {
                Add(zip, "OptionsBackup.xml", data.clientOptions);
            }
            zip.Finish_();
        }

        private static void Add<T>(CZipper zip, string name, T section)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new XmlSerializer(typeof(T)).Serialize(ms, section);
                zip.WriteBytesToZip_(ms.ToArray(), name);
            }
        }
    }
}
