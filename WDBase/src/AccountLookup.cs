/*
 * Resolves Windows accounts to SIDs and back through the advapi32 LookupAccountName and
 * LookupAccountSid calls. GetMachineSid and GetUserSid both go through the name-based Get: the
 * first passes the machine name, and the second does so only on Unix, passing the identity's name.
 * The SID-based Get turns a SecurityIdentifier back into a name and domain. Both Get overloads
 * report failure as WelbeTix.Fail and log caught exceptions, while GetMachineSid turns a failed
 * result into a WDException.
 */
using System;
using System.Text;
using System.Security;
using System.Security.Principal;
using System.Runtime.InteropServices;

/// <summary>
/// Wraps the advapi32 account lookups; failures come back as WelbeTix.Fail and are logged, except
/// GetMachineSid, which throws.
/// </summary>
public static class AccountLookup
{
    const int ERROR_SUCCESS = 0;
    /// <summary>
    /// Win32 error that the SID lookup returns when the name or domain buffer is too small; the
    /// required sizes come back in the ref counts.
    /// </summary>
    const int ERROR_INSUFFICIENT_BUFFER = 122;

    /// <summary>
    /// Members start at 1 and each one after is one higher, so they match the numeric account-type
    /// codes the Win32 calls write into peUse.
    /// </summary>
    public enum SID_NAME_USE : int
    {
        User = 1,
        Group,
        Domain,
        Alias,
        WellKnownGroup,
        DeletedAccount,
        Invalid,
        Unknown,
        Computer
    }

    /// <summary>
    /// CharSet.Auto picks the wide-character entry point on Windows, and SetLastError lets callers
    /// read the failure code with Marshal.GetLastWin32Error after a false return.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern bool LookupAccountName(
        string lpSystemName,
        string lpAccountName,
        [MarshalAs(UnmanagedType.LPArray)] byte[] Sid,
        ref Int32 cbSid,
        StringBuilder ReferencedDomainName,
        ref Int32 cchReferencedDomainName,
        out SID_NAME_USE peUse
        );

    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern bool LookupAccountSid(
        string lpSystemName,
        [MarshalAs(UnmanagedType.LPArray)] byte[] Sid,
        StringBuilder lpName,
        ref uint cchName,
        StringBuilder ReferencedDomainName,
        ref uint cchReferencedDomainName,
        out SID_NAME_USE peUse
        );

    /// <summary>
    /// Get the LM SID (computer name)
    /// </summary>
    public static WelbeTix GetMachineSid(out SecurityIdentifier ptr_LMsid)
    {
        string lm_name = Environment.MachineName;

        string ptr_lm_domain;
        SID_NAME_USE ptr_use;

        // A null system name makes the lookup run on the local machine, so the machine name
        // resolves to this computer's own account SID.
        WelbeTix r = Get(null, lm_name, out ptr_lm_domain, out ptr_use, out ptr_LMsid);
        // Any result other than OK becomes an exception, so this method never hands a Fail result
        // back to its caller.
        if (r != WelbeTix.OK)
            throw new WDException("Failed to get LM SID");
        else
            return r;
    }

    /// <summary>
    /// The identity's SID. Mono cannot give it (User throws there), so there the identity's name is
    /// looked up instead; Windows answers from the token as before.
    /// </summary>
    public static SecurityIdentifier GetUserSid(WindowsIdentity identity)
    {
        // Every platform except Unix answers from the token. On Unix the WelbeTix result of Get is
        // discarded, so the SID returned is whatever Get left in sid.
        if (Environment.OSVersion.Platform != PlatformID.Unix)
            return identity.User;
        string domain;
        SID_NAME_USE use;
        SecurityIdentifier sid;
        Get(null, identity.Name, out domain, out use, out sid);
        return sid;
    }

    internal static WelbeTix Get(string system, string name, out string domain, out SID_NAME_USE use, out SecurityIdentifier sid)
    {
        WelbeTix r = WelbeTix.OK;
        // The out values get defaults up front, so each one is defined even if the try block
        // throws early: a null SID and domain, and Unknown for use.
        sid = null;
        domain = null;
        use = SID_NAME_USE.Unknown;

        try
        {
            // Both buffers are fixed at 1024 and are not resized. The sizes are passed by ref, so
            // the call can overwrite them with the lengths it reports.
            int sidSize = 1024;
            int domainSize = 1024;
            byte[] sidbuffer = new byte[sidSize];
            StringBuilder sb = new StringBuilder(domainSize);
            bool found = LookupAccountName(system, name, sidbuffer, ref sidSize, sb, ref domainSize, out use);
            // Execution continues past a failed lookup. Domain and sid are still filled from the
            // buffers, and if building the SID throws, the catch below logs the exception and the
            // result stays Fail.
            if (!found)
            {
                string error = EventLogger.GetLastWin32ErrorMessage();
                FileLogger.LogFormatted(WDLogLevel.Error, string.Format("Failed to get SID for {0} {1} because {2}", system, name, error), new object[0]);
                r = WelbeTix.Fail;
            }
            domain = sb.ToString();
            // SecurityIdentifier reads the SID from offset 0, and the SID's own length field
            // decides how many bytes it uses, so the unused tail of the 1024-byte buffer is
            // ignored.
            sid = new SecurityIdentifier(sidbuffer, 0);
        }
        catch (Exception ex)
        {
            r = WelbeTix.Fail;
            FileLogger.LogException(ex);
        }

        return r;
    }

    /// <summary>
    /// Reverse lookup. It calls once with default-capacity builders and, on
    /// ERROR_INSUFFICIENT_BUFFER, grows them to the reported sizes and calls a second time.
    /// </summary>
    internal static WelbeTix Get(SecurityIdentifier sid, out string name, out string domain)
    {
        WelbeTix result = WelbeTix.OK;
        name = null;
        domain = null;

        try
        {
            StringBuilder sbname = new StringBuilder();
            // The counts start at the builders' current capacities, so the first call knows how
            // much room it has; when that is too small, it writes back the required lengths.
            uint cchname = (uint)sbname.Capacity;
            StringBuilder sbdom = new StringBuilder();
            uint cchdomain = (uint)sbdom.Capacity;
            SID_NAME_USE use;

            // LookupAccountSid takes the binary form of the SID, so it is copied into an array
            // sized by BinaryLength.
            byte[] byte_array = new byte[sid.BinaryLength];
            sid.GetBinaryForm(byte_array, 0);

            int last_error = 0;

            if (LookupAccountSid(null, byte_array, sbname, ref cchname, sbdom, ref cchdomain, out use) == false)
            {
                last_error = Marshal.GetLastWin32Error();
                // Only the buffer-size error gets a retry; any other error code is kept and ends
                // as Fail.
                if (last_error == ERROR_INSUFFICIENT_BUFFER)
                {
                    sbname.EnsureCapacity((int)cchname);
                    sbdom.EnsureCapacity((int)cchdomain);
                    last_error = 0;
                    if (LookupAccountSid(null, byte_array, sbname, ref cchname, sbdom, ref cchdomain, out use) == false)
                    {
                        last_error = Marshal.GetLastWin32Error();
                    }
                }
            }

            // last_error is 0 only when the first call or the retry succeeded. Any other code
            // leaves name and domain null and returns Fail without logging.
            if (last_error == 0)
            {
                name = sbname.ToString();
                domain = sbdom.ToString();
            }
            else
            {
                result = WelbeTix.Fail;
            }
        }
        catch (Exception ex)
        {
            result = WelbeTix.Fail;
            FileLogger.LogException(ex);
        }

        return result;
    }
}
