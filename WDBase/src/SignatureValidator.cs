using System;
using System.Security.Cryptography.X509Certificates;

    public class SignatureValidator
    {
        
        /// <summary>
        /// Gives OK only when the signer's subject matches exactly and the chain builds. An
        /// unsigned or unreadable file throws inside, and that is logged as Fail.
        /// </summary>
        static public WelbeTix ValidateSignedFile(string filePath)
        {
            WelbeTix welbeTix = WelbeTix.Fail;
            try
            {
                X509Certificate xCertificate = System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile(filePath);
                string text = xCertificate.Subject;
                string text2 = "CN=Jalmerix Ltd, O=Jalmerix Ltd, STREET=Floor 1, STREET=10 Sample Road, L=Exampletown, S=Exampleshire, PostalCode=ZZ1 1ZZ, C=GB";
                // This is an exact, case-sensitive string compare, so a reordered or reformatted
                // subject fails.
                if (text.Equals(text2) && SignatureValidator.BuildCertificateChain(xCertificate))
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

        static private bool BuildCertificateChain(X509Certificate certificate)
        {
            X509Certificate2 certificate2 = new X509Certificate2(certificate);
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
            // Expired certificates are still accepted, and an unknown revocation status is
            // ignored. A certificate known to be revoked still fails the build.
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid
                | X509VerificationFlags.IgnoreEndRevocationUnknown
                | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown
                | X509VerificationFlags.IgnoreRootRevocationUnknown
                | X509VerificationFlags.IgnoreCtlSignerRevocationUnknown;
            return chain.Build(certificate2);
        }
    }
