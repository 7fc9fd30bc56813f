/*
 * Serializable message types for server discovery, network scans and pings. A DiscoveryRequest is
 * built from a client's CClientStatus plus its public key, and a DiscoveryResponse carries back a
 * server GUID, TCP port and version. DiscoveryRequestList keys requests by string, ignoring letter
 * case.
 */
using System;
using System.Net;
using System.Collections.Generic;

[Serializable()]
public class DiscoveryResponse
{
    public string wmsGuidStr;
    public Int32 wmsTCPPort;
    public CVersionData wmsVersion;
    public System.Net.IPAddress wmsIp;
    public List<Object> reserved;

    /// <summary>
    /// The constructor leaves wmsIp and reserved unset, so they stay null until they are assigned.
    /// </summary>
    public DiscoveryResponse(string in_wmsGuidStr, Int32 in_wmsTCPPort, CVersionData in_wmsVersion)
    {
        this.wmsGuidStr = in_wmsGuidStr;
        this.wmsTCPPort = in_wmsTCPPort;
        this.wmsVersion = in_wmsVersion;
    }
}

[Serializable()]
public class DiscoveryRequest
{
	[Serializable()]
	public enum RequestType
	{
		DiscoverAllWMS,		// from client to all wms [ client->all wms ]
		/// <summary>
		/// An alias shares its value with the member above it: ServerDiscovery equals
		/// DiscoverAllWMS (0) and ServerPing equals SeekWMS (1), while Available is 2 and
		/// ServerVersion is 3.
		/// </summary>
		ServerDiscovery = DiscoverAllWMS,
		SeekWMS,			// from client to specific wms
		ServerPing = SeekWMS,
		Available,			// from wms to client		[ wms->(specific client) ]
		ServerVersion
	}

	public delegate WelbeTix dPassMe(DiscoveryRequest rt);

	public RequestType type;
	public string clientGuidStr;
	public CVersionData versionData;
    public string clientMachineName;
    public string clientDomainName;
	public string clientPublicKey;
    public Int32 clientPortTCP;

	public string wmsGuidStr;
	public CVersionData minimumServerVersion;

    public Int32 clientIs_x64;
    public IPEndPoint clientIPE;

    private Object reserved1;
    private Object reserved2;

    public DiscoveryRequest() {}
    public DiscoveryRequest(DiscoveryRequest.RequestType passed_type, CClientStatus cs, string clientPublicKey)
    {
        // Every request type except DiscoverAllWMS needs a non-zero cs.clientPortTCP; a zero port
        // throws before any field is copied.
        if (passed_type != DiscoveryRequest.RequestType.DiscoverAllWMS && cs.clientPortTCP == 0)
            throw new WDException("Zero client TCP port during DR CTOR. Local port is not ready for Discovery to commence");

        this.type = passed_type;
        this.clientGuidStr = cs.clientGuidStr;
        this.versionData = cs.versionData;
        this.minimumServerVersion = cs.minimumServerVersion;
        this.clientIs_x64 = cs.clientIs_x64;
        this.clientMachineName = cs.clientMachineName;
        this.clientDomainName = cs.clientDomainName;
        this.clientPortTCP = cs.clientPortTCP;
        this.wmsGuidStr = cs.wmsGuidStr;
        this.clientPublicKey = clientPublicKey;
        this.reserved1 = new System.Object();
        this.reserved2 = new System.Object();
    }
}

[Serializable()]
public class DiscoveryRequestList : SortedList<string, DiscoveryRequest>
{
    /// <summary>
    /// With this comparer, keys that differ only in letter case count as the same key, so adding
    /// both throws an ArgumentException as a duplicate.
    /// </summary>
    public DiscoveryRequestList() : base(StringComparer.CurrentCultureIgnoreCase) { }
}

[Serializable()]
public class NetworkScanRequest
{
	public Int32 delaySeconds;
    public string wmsGuidStr;
}

[Serializable()]
public class PingRequest
{
	public String pingGuid;
}

[Serializable()]
public class PingResponse
{
    public String pingGuid;
}
