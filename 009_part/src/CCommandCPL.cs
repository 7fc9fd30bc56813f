using System;

/// <summary>
/// A remoting command message between the service and the programs.
/// </summary>
[Serializable]
public class CCommandCPL
{
}
