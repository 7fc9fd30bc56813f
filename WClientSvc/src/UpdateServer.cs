using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;

/// <summary>
/// Talks to the vendor's web services: the licence server, the version check and the installer
/// download. Their addresses come from the program's settings (LicenseUrl, VersionCheckUrl),
/// with the addresses in Constants.ServiceStrings when no setting is given.
/// </summary>
public static class UpdateServer
{
    /// <summary>The newest client versions, as the version check answers.</summary>
    [Serializable]
    public class VersionInfo
    {
        public CVersionData version;
        public CVersionData minimumVersion;
        public string manualURL;
        public string details;
        public string updateURL;
        public string update;
        public int remoteVersion;
    }

    private static string Url(string name, string fallback)
    {
        return ConfigurationManager.AppSettings[name] ?? fallback;
    }

    private static WebClient Client(bool useProxy, string proxy, int port)
    {
        WebClient client = new WebClient();
        if (useProxy)
        {
            client.Proxy = new WebProxy(proxy, port);
        }
        return client;
    }

    /// <summary>Asks the licence server for an authorization of a licence request.</summary>
    public static WelbeTix a(bool useProxy, string proxy, int port, clr0 request, out clap01 packet)
    {
        packet = null;
        string answer;
        try
        {
            StringWriter sw = new StringWriter();
            new XmlSerializer(typeof(clr0)).Serialize(sw, request);
            using (WebClient client = Client(useProxy, proxy, port))
            {
                client.Headers[HttpRequestHeader.ContentType] = "text/xml";
                answer = client.UploadString(Url("LicenseUrl", Constants.ServiceStrings.LicenseUrl), sw.ToString());
            }
        }
        catch (WebException ex)
        {
            FileLogger.LogException(ex);
            return WelbeTix.Fail_License_CouldNotContactLicenseServer;
        }
        try
        {
            packet = (clap01)new XmlSerializer(typeof(clap01)).Deserialize(new StringReader(answer));
            return WelbeTix.OK;
        }
        catch (Exception ex)
        {
            FileLogger.LogException(ex);
            return WelbeTix.Fail_License_CouldNotDecodeLicenseHTTPResponse;
        }
    }

    /// <summary>Asks the version check which client version is current.</summary>
    public static WelbeTix CheckForUpdate(string managementServer, bool useProxy, string proxy, int port, out CVersionData remoteVersion, out CVersionData remoteMinVersion, out string manualURL, out string details, out string updateURL, out string update, out int remoteBuild)
    {
        VersionInfo info = new VersionInfo();
        WelbeTix result = WelbeTix.OK;
        try
        {
            string url = Url("VersionCheckUrl", Constants.ServiceStrings.VersionCheckUrl);
            if (!string.IsNullOrEmpty(managementServer))
            {
                url += "?server=" + Uri.EscapeDataString(managementServer);
            }
            using (WebClient client = Client(useProxy, proxy, port))
            {
                info = (VersionInfo)new XmlSerializer(typeof(VersionInfo)).Deserialize(new StringReader(client.DownloadString(url)));
            }
        }
        catch (Exception ex)
        {
            FileLogger.LogException(ex);
            result = WelbeTix.Fail_Update_VersionCheckDownload;
        }
        remoteVersion = info.version;
        remoteMinVersion = info.minimumVersion;
        manualURL = info.manualURL;
        details = info.details;
        updateURL = info.updateURL;
        update = info.update;
        remoteBuild = info.remoteVersion;
        return result;
    }

    /// <summary>Downloads an installer.</summary>
    public static WelbeTix Download(string url, bool useProxy, string proxy, int port, out byte[] data)
    {
        data = null;
        try
        {
            using (WebClient client = Client(useProxy, proxy, port))
            {
                data = client.DownloadData(url);
            }
            return WelbeTix.OK;
        }
        catch (Exception ex)
        {
            FileLogger.LogException(ex);
            return WelbeTix.Fail_Update_VersionCheckDownload;
        }
    }
}
