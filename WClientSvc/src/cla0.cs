using System;

/// <summary>
/// A licence authorization issued by the vendor's licence server for a request: whether it is
/// granted (and why not), the licence type, expiry and the request it answers.
/// </summary>
[Serializable]
public class cla0
{
    public bool s00;
    public string fr0;
    public bool EXT25;
    public clr0 LR7R7494J78G75H;
    public int LED880P38SGS00090001;
    public OperationCode LT2000034G39BBG;
    public int MSR44R0GW49800003;
}
