using System;

/// <summary>
/// An int/int pair, as the error counts of a log summary.
/// </summary>
[Serializable]
public class CPairII
{
    public int k;
    public int v;
}
