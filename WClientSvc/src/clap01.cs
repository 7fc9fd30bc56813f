using System;

/// <summary>
/// A signed licence authorization as the licence server sends it and as it is saved: the
/// authorization as XML and the server's RSA signature of it.
/// </summary>
[Serializable]
public class clap01
{
    public string authorizationXml;
    public string signature;
}
