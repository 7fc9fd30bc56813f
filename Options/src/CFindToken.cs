using System;
using System.Collections.Generic;


/// <summary>
/// this class is used for searching a List for the option item whose token matches the search token
/// </summary>
[Serializable()]
public class CFindToken
{
    /// <summary>
    /// Both overloads compare with ==, so the token match is ordinal and case-sensitive; a null
    /// search token matches only items whose token is also null.
    /// </summary>
    private string _searchToken;

    public CFindToken(string searchToken) { _searchToken = searchToken; }

    /// <summary>
    /// Used as a Predicate for List.Find; a null entry in the list is skipped rather than matched.
    /// </summary>
    public bool matches(COptionDataItem x)
    {
        bool rv = false;
        try
        {
            if (x != null)
            {
                rv = x.token == _searchToken;
            }
        }
        catch (Exception ex) { FileLogger.LogException(ex); }
        return rv;
    }

    public bool matches(COptionDataItem_Live x)
    {
        bool rv = false;
        try
        {
            if (x != null)
            {
                rv = x.token == _searchToken;
            }
        }
        catch (Exception ex) { FileLogger.LogException(ex); }
        return rv;
    }

}
