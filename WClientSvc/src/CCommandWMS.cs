using System;

/// <summary>
/// A remoting command message between the service and the programs.
/// </summary>
[Serializable]
public class CCommandWMS
{
    public enum CommandType
    {
        LogRequest
    }

    public CommandType commandType;
    public CLogRequest logRequest;

    public CCommandWMS(CommandType commandType)
    {
        this.commandType = commandType;
    }
}
