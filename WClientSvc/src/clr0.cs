using System;

/// <summary>
/// A licence request sent to the vendor's licence server: what to do with which key code, and the
/// machine it is for.
/// </summary>
[Serializable]
public class clr0
{
    public enum rt0
    {
        Activate,
        ACTIVATE_0 = Activate,
        Deactivate,
        DEACTIVATE_1 = Deactivate
    }

    public rt0 rt3;
    public string kc3;
    public string ekc2;
    public string hs0;
    public uint wid0;
    public string g1;
}
