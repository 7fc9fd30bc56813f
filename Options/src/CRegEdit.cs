using System;

/// <summary>
/// A registry edit of option settings: the key path, the value and what to do with it.
/// </summary>
[Serializable]
public class CRegEdit
{
    public enum Action
    {
        DELETE_KEY,
        DELETE_VALUE,
        SET_VALUE
    }

    public string k;
    public string v;
    public Action action;
}
