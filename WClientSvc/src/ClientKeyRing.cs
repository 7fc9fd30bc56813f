using System;
using System.Security.Cryptography;

/// <summary>
/// The client's own RSA key pair, kept in the client settings store, which the management server
/// uses to tell this client apart; backups carry it so a restored client keeps its identity.
/// </summary>
public static class ClientKeyRing
{
    /// <summary>Replaces the key pair with a new one.</summary>
    public static void a()
    {
        using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
        {
            a(rsa.ToXmlString(true));
        }
    }

    /// <summary>The key pair as XML, with or without its private part; a first use creates it.</summary>
    public static void a(out string keyXml, bool includePrivate)
    {
        string stored;
        if (AppEnvironment.ClientSettingsStore.GetRegistryValue(Constants.RegistryPaths.PublicKeyRingValueName, out stored) != WelbeTix.OK || string.IsNullOrEmpty(stored))
        {
            a();
            AppEnvironment.ClientSettingsStore.GetRegistryValue(Constants.RegistryPaths.PublicKeyRingValueName, out stored);
        }
        using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
        {
            rsa.FromXmlString(stored);
            keyXml = rsa.ToXmlString(includePrivate);
        }
    }

    /// <summary>Installs a key pair given as XML.</summary>
    public static void a(string keyXml)
    {
        AppEnvironment.ClientSettingsStore.SetRegistryValue(Constants.RegistryPaths.PublicKeyRingValueName, keyXml);
    }
}
