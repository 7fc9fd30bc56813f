using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

/// <summary>
/// Reads, checks and saves signed licence authorizations. An authorization counts only when its
/// signature verifies against the vendor's public key in Constants.ServiceStrings.RsaKeyXml.
/// </summary>
public static class LicenseService
{
    /// <summary>Loads a saved authorization file.</summary>
    public static WelbeTix a(string path, out clap01 packet)
    {
        packet = null;
        if (!File.Exists(path))
        {
            return WelbeTix.Fail_File_NotExist;
        }
        try
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                packet = (clap01)new XmlSerializer(typeof(clap01)).Deserialize(fs);
            }
            return WelbeTix.OK;
        }
        catch (Exception ex)
        {
            FileLogger.LogException(ex);
            return WelbeTix.Fail_License_CouldNotDecodeLicenseHTTPResponse;
        }
    }

    /// <summary>Verifies an authorization's signature and reads the authorization from it.</summary>
    public static WelbeTix a(clap01 packet, out cla0 authorization)
    {
        authorization = null;
        try
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(Constants.ServiceStrings.RsaKeyXml);
                byte[] data = Encoding.UTF8.GetBytes(packet.authorizationXml);
                if (!rsa.VerifyData(data, new SHA1CryptoServiceProvider(), Convert.FromBase64String(packet.signature)))
                {
                    return WelbeTix.Fail_License_CannotVerifyLicensePacket;
                }
            }
            authorization = (cla0)new XmlSerializer(typeof(cla0)).Deserialize(new StringReader(packet.authorizationXml));
            return WelbeTix.OK;
        }
        catch (Exception ex)
        {
            FileLogger.LogException(ex);
            return WelbeTix.Fail_License_CannotVerifyLicensePacket;
        }
    }

    /// <summary>Saves an authorization so it is found again at the next start.</summary>
    public static void a(string path, clap01 packet)
    {
        using (FileStream fs = new FileStream(path, FileMode.Create))
        {
            new XmlSerializer(typeof(clap01)).Serialize(fs, packet);
        }
    }

    /// <summary>The name a key code is recorded under: its SHA-256 hash, so the key is not stored.</summary>
    public static string a(string keyCode)
    {
        using (SHA256 sha = SHA256.Create())
        {
            return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(keyCode)));
        }
    }
}
