/*
 * Accepts a file only when three checks all pass: the signer certificate's subject equals one
 * fixed string, the certificate chain builds with online revocation checking, and WinVerifyTrust
 * confirms that the Authenticode signature matches the file contents. The checks run in that order
 * and stop at the first failure, so the network-bound chain build and the file hash check run only
 * for the expected signer. Any exception, such as an unsigned file, is logged and returns Fail.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

    public class SignatureValidator
    {
        
        static public WelbeTix ValidateSignedFile(string filePath)
        {
            WelbeTix welbeTix = WelbeTix.Fail;
            try
            {
                X509Certificate xCertificate = System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile(filePath);
                string text = xCertificate.Subject;
                // Compared with ordinal, case-sensitive equality, so every RDN in the subject must
                // match exactly in order and spelling.
                string text2 = "CN=Jalmerix Ltd, O=Jalmerix Ltd, STREET=Floor 1, STREET=10 Sample Road, L=Exampletown, S=Exampleshire, PostalCode=ZZ1 1ZZ, C=GB";
                if (text.Equals(text2) && SignatureValidator.BuildCertificateChain(xCertificate) && SignatureValidator.VerifyFileSignature(filePath))
                {
                    welbeTix = WelbeTix.OK;
                }
                return welbeTix;
            }
            catch (System.Exception ex)
            {
                FileLogger.LogFormatted(WDLogLevel.Error, "Failed to validate cryptographic signature of file: " + filePath + " - " + ex.ToString(), new object[0]);
                welbeTix = WelbeTix.Fail;
                return welbeTix;
            }
        }

        /// <summary>
        /// Builds the chain for the signer with online revocation checks on every certificate
        /// except the root. Expired or not-yet-valid certificates are accepted, and an unknown
        /// revocation status anywhere is ignored. An unreachable revocation server therefore does
        /// not fail the check, while a certificate reported as revoked still does.
        /// </summary>
        static private bool BuildCertificateChain(X509Certificate certificate)
        {
            X509Certificate2 certificate2 = new X509Certificate2(certificate);
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid
                | X509VerificationFlags.IgnoreEndRevocationUnknown
                | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown
                | X509VerificationFlags.IgnoreRootRevocationUnknown
                | X509VerificationFlags.IgnoreCtlSignerRevocationUnknown;
            return chain.Build(certificate2);
        }

        /// <summary>
        /// Layout mirrors the native WINTRUST_FILE_INFO, so field order and types must not change;
        /// the path is marshalled as a Unicode string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Layout mirrors the native WINTRUST_DATA; cbStruct carries its marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
        }

        /// <summary>
        /// Returns 0 when the signature is valid and trusted under the given action; the Guid is
        /// passed by pointer through LPStruct.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        // WINTRUST_ACTION_GENERIC_VERIFY_V2
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// The file's Authenticode signature checked against its contents, so a file changed after
        /// signing fails. Revocation is left to BuildCertificateChain.
        /// </summary>
        static private bool VerifyFileSignature(string filePath)
        {
            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO();
            fileInfo.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            fileInfo.pcwszFilePath = filePath;
            // WINTRUST_DATA holds only a pointer to the file info, so the struct is copied into
            // unmanaged memory first.
            IntPtr pFile = Marshal.AllocHGlobal((int)fileInfo.cbStruct);
            try
            {
                Marshal.StructureToPtr(fileInfo, pFile, false);
                WINTRUST_DATA data = new WINTRUST_DATA();
                data.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
                data.dwUIChoice = 2; // WTD_UI_NONE
                data.fdwRevocationChecks = 0; // WTD_REVOKE_NONE
                data.dwUnionChoice = 1; // WTD_CHOICE_FILE
                data.pFile = pFile;
                // dwStateAction stays 0, so no verification state is kept and no closing call is
                // needed.
                return WinVerifyTrust(IntPtr.Zero, GenericVerifyV2, ref data) == 0;
            }
            finally
            {
                // DestroyStructure frees the unmanaged copy of the path string made by
                // StructureToPtr before the block itself is freed.
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFile);
            }
        }
    }
