/*
 * Two serializable enums: the transport kind, and a validation kind whose alias members reuse the
 * values of the XML-named members.
 */
using System;
using System.Xml.Serialization;

[Serializable]
public enum WDProtocol : int
{
    IPC,
    TCP
}

[Serializable]
public enum ValidationTypeODI
{
    [XmlEnum(Name = "NONE")] NONE,
    [XmlEnum(Name = "USERNAMES")] USERNAMES,
    /// <summary>
    /// An alias with the same numeric value as USERNAMES, so the two cannot be told apart at
    /// runtime.
    /// </summary>
    MULTILINE_USERNAMES = USERNAMES,
    [XmlEnum(Name = "IPADDRESS")] IPADDRESS,
    EMAIL_SMTP_IP_ADDRESS = IPADDRESS,
    [XmlEnum(Name = "CONFIG")] CONFIG,
    NONEMPTY = CONFIG
}
