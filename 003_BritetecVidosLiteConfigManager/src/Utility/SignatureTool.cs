/*
 * Checks a file's Authenticode signature, then loads its signer certificate, checks the chain and
 * classifies the signer by comparing the certificate's names with a list of expected names. The
 * public ValidateSignature passes a single expected name to the private overload, which calls
 * IsSignatureValid first and opens the certificate only after WinVerifyTrust succeeds. When the
 * certificate's own Verify fails, TryGetSigningTimestamp reads the signing time from the signed
 * message's authenticated attributes, with the file creation time as fallback. GetCertificateError
 * then rebuilds the chain at that time. No instance is ever created, because the constructor is
 * private.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Class to verify authenticode signatures. It tries to verify the signature of the given file and checks, if the signer is MIVOTRA B.V.
    /// </summary>
    internal sealed partial class SignatureTool
    {
        // WinVerifyTrust Signature Provider, v2 Action: Verify
        private static readonly Guid Verify2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

        // https://docs.microsoft.com/en-us/windows/win32/api/wincrypt/ns-wincrypt-cmsg_signer_info
        private const int CMSG_ENCODED_MESSAGE = 29;

        // https://docs.microsoft.com/en-us/windows/win32/api/wincrypt/ns-wincrypt-cmsg_signer_info
        private const int CMSG_SIGNER_INFO_PARAM = 6;

        // https://docs.microsoft.com/en-us/windows/win32/seccrypto/object-identifier-string-names
        private const string szOID_RSA_signingTime = "1.2.840.113549.1.9.5";

        /// <summary>
        /// The only name the public overload treats as a known signer. It is compared ordinally, so
        /// case and spacing must match exactly.
        /// </summary>
        private static readonly string MIVOTRABV_COMMON_NAME = "MIVOTRA B.V.";

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        static extern Result WinVerifyTrust([In] IntPtr handle, [In, MarshalAs(UnmanagedType.LPStruct)] Guid action, [In] Data data);

        /// <summary>
        /// Opens the message handle used by TryGetSigningTimestamp. A non-zero handle must be
        /// released with CryptMsgClose, which that method's finally block does.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr CryptMsgOpenToDecode(uint dwMsgEncodingType, uint dwFlags, uint dwMsgType, IntPtr hCryptProv, IntPtr pRecipientInfo, IntPtr pStreamInfo);

        [DllImport("crypt32.dll", SetLastError = true)]
        static extern bool CryptMsgGetParam(IntPtr hCryptMsg, uint dwParamType, uint dwIndex, IntPtr pvData, ref uint pcbData);

        [DllImport("crypt32.dll", SetLastError = true)]
        static extern bool CryptMsgClose(IntPtr hCryptMsg);

        /// <summary>
        /// Called twice per attribute. The first call passes a null buffer to learn the required
        /// size, and the second fills a buffer of that size.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        static extern bool CryptDecodeObject(uint dwCertEncodingType, IntPtr lpszStructType, IntPtr pbEncoded, uint cbEncoded, uint dwFlags, IntPtr pvStructInfo, ref uint pcbStructInfo);

        /// <summary>
        /// Private, so callers reach the class only through its static methods.
        /// </summary>
        private SignatureTool()
        {
        }

        /// <summary>
        /// Sends user-facing messages through the translator under the "SignatureTool" context.
        /// </summary>
        private static String tr(String text)
        {
            return Britetec.Translator.Translate("SignatureTool", text);
        }

        /// <summary>
        /// Validates signature of given file.
        /// </summary>
        /// <param name="path">Path to the file to be verified.</param>
        /// <param name="error">Error message if not valid.</param>
        /// <param name="validationResult">Level of validation result. MIVOTRA B.V. signature when ValidFromKnownCompany.</param>
        /// <param name="actualCommonName">Name from certificate.</param>
        /// <returns>True when signature is valid. False otherwise.</returns>
        public static bool ValidateSignature(string path, out string error, out SignatureValidationResult validationResult, out string actualCommonName)
        {
            return ValidateSignature(path, new string[] { MIVOTRABV_COMMON_NAME }, out error, out validationResult, out actualCommonName);
        }

        /// <summary>
        /// Returns true only when WinVerifyTrust succeeds and either Verify passes or the chain
        /// rebuilt at the signing time reports no error. validationResult then says whether any
        /// non-empty certificate name matched knownCommonNames.
        /// </summary>
        private static bool ValidateSignature(string path, string[] knownCommonNames, out string error, out SignatureValidationResult validationResult, out string actualCommonName)
        {
            // All outputs start at failure values, so every early return and every exception
            // leaves a defined, negative result.
            error = null;
            validationResult = SignatureValidationResult.Invalid;
            actualCommonName = "";

            try
            {
                if (IsSignatureValid(path, out error))
                {
                    using (var cert = X509Certificate.CreateFromSignedFile(path))
                    using (var cert2 = new X509Certificate2(cert.Handle))
                    {
                        // Verify checks the chain under default policy. On failure the chain is
                        // rebuilt at the signing time without revocation checks, and only an error
                        // from that rebuild rejects the file.
                        if (!cert2.Verify())
                        {
                            bool timeValid = TryGetSigningTimestamp(path, out DateTime signTime);
                            error = GetCertificateError(cert2, timeValid, signTime);
                            // A null or empty error means the rebuilt chain was accepted, so
                            // execution continues to the name check.
                            if (!string.IsNullOrEmpty(error))
                            {
                                return false;
                            }
                        }
                        validationResult = SignatureValidationResult.ValidFromUnknownCompany;

                        // Resolve and iterate all name candidates: simple name first, then DNS name as fallback.
                        var nameCandidates = new[] {
                            cert2.GetNameInfo(X509NameType.SimpleName, false),
                            cert2.GetNameInfo(X509NameType.DnsName, false)
                        };
                        // actualCommonName ends as the first matching name, or as the last
                        // non-empty candidate when none matches. For example, with simple name
                        // "A", DNS name "B" and no match, it ends as "B".
                        foreach (var name in nameCandidates.Where(name => !string.IsNullOrEmpty(name)))
                        {
                            actualCommonName = name;
                            if (knownCommonNames.Any(n => string.Equals(n, name, StringComparison.Ordinal)))
                            {
                                validationResult = SignatureValidationResult.ValidFromKnownCompany;
                                break;
                            }
                        }

                        // True is returned even for an unknown signer, so a caller that needs a
                        // known signer must also check validationResult.
                        return true;
                    }
                }
                else
                {
                    error = tr("Signature verification failed");
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while reading the certificate or the signature is reported
                // through error instead of escaping.
                error = ex.Message;
            }

            // Guarantees that a false return always carries a non-empty message.
            if (string.IsNullOrEmpty(error))
            {
                error = tr("Signature is not valid, reason unknown");
            }
            return false;
        }

        private static string GetCertificateError(X509Certificate2 cert, bool timeValid, DateTime verificationTime)
        {
            using (var chain = new X509Chain())
            {
                // Revocation is never checked. When no signing timestamp was found, time validity
                // is ignored entirely, so the fallback VerificationTime (creation time or
                // DateTime.MaxValue) cannot by itself reject the chain.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.VerificationFlags = timeValid ?  0 : X509VerificationFlags.IgnoreNotTimeValid;
                chain.ChainPolicy.VerificationTime = verificationTime;

                bool isValid = chain.Build(cert);

                if (!isValid)
                {
                    foreach (var chainStatus in chain.ChainStatus)
                    {
                        if (chainStatus.Status != X509ChainStatusFlags.NoError)
                        {
                            // Only the first status other than NoError is reported, and line
                            // breaks are removed so the message stays on one line.
                            return string.Format("Certificate error: {0} - {1}", chainStatus.Status.ToString(), chainStatus.StatusInformation).Replace("\r\n","");
                        }
                    }
                }
            }
            // Null means the chain built, or it failed without any status other than NoError.
            return null;
        }

        private static bool TryGetSigningTimestamp(string filePath, out DateTime dateTime)
        {
            // Preset to the fallback time, so the out value is defined on every false return.
            dateTime = GetFileCreationTime(filePath);

            IntPtr hCryptMsg = IntPtr.Zero;
            IntPtr signerInfoPtr = IntPtr.Zero;
            IntPtr unmanagedPointer = IntPtr.Zero;

            try
            {
                byte[] rawData;
                using (var cert2 = new X509Certificate2(filePath))
                {
                    rawData = cert2.RawData;
                }

                hCryptMsg = CryptMsgOpenToDecode(65537, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                // A zero handle aborts the method. The finally block closes only a non-zero
                // handle.
                if (hCryptMsg == IntPtr.Zero)
                {
                    return false;
                }

                uint signerInfoSize = 0;
                // First call of the two-call pattern: with a null buffer it only writes the
                // required size into signerInfoSize.
                if (!CryptMsgGetParam(hCryptMsg, CMSG_SIGNER_INFO_PARAM, 0, IntPtr.Zero, ref signerInfoSize))
                {
                    return false;
                }
                // The buffer is sized from the first call's result and freed in the finally block.
                signerInfoPtr = Marshal.AllocHGlobal((int)signerInfoSize);

                if (!CryptMsgGetParam(hCryptMsg, CMSG_SIGNER_INFO_PARAM, 0, signerInfoPtr, ref signerInfoSize))
                {
                    return false;
                }

                var signerInfo = Marshal.PtrToStructure<CMSG_SIGNER_INFO>(signerInfoPtr);

                // Attributes form a packed array, so attribute i starts at rgAttr plus i times the
                // struct size. For example, with a 24-byte struct, i = 2 starts 48 bytes in.
                for (uint i = 0; i < signerInfo.AuthAttrs.cAttr; i++)
                {
                    var attributeOffset = new IntPtr(signerInfo.AuthAttrs.rgAttr.ToInt64() + (i * Marshal.SizeOf(typeof(CRYPT_ATTRIBUTE))));
                    var attribute = Marshal.PtrToStructure<CRYPT_ATTRIBUTE>(attributeOffset);

                    string szOID = Marshal.PtrToStringAnsi(attribute.pszObjId);

                    // Only the signing-time attribute with at least one value is decoded, and only
                    // its first value is read.
                    if (szOID == szOID_RSA_signingTime && attribute.cValue > 0)
                    {
                        var blobPtr = Marshal.ReadIntPtr(attribute.rgValue);

                        var blobStruct = Marshal.PtrToStructure<CRYPTOAPI_BLOB>(blobPtr);

                        uint pcbStructInfo2 = 0;

                        var lpszStructType = new IntPtr(24);
                        // The same two-call pattern as above: the first decode with a null buffer
                        // yields pcbStructInfo2, and the second fills the allocated buffer.
                        if (CryptDecodeObject(65537u, lpszStructType, blobStruct.pbData, blobStruct.cbData, 0, IntPtr.Zero, ref pcbStructInfo2))
                        { 
                            IntPtr dtPointer = Marshal.AllocHGlobal((int)pcbStructInfo2);
                            try
                            {
                                if (CryptDecodeObject(65537u, lpszStructType, blobStruct.pbData, blobStruct.cbData, 0, dtPointer, ref pcbStructInfo2))
                                { 
                                    // The decoded value is read as a 64-bit file time.
                                    // FromFileTime converts it to local time.
                                    long fileTime = Marshal.ReadInt64(dtPointer);
                                    dateTime = DateTime.FromFileTime(fileTime);
                                    return true;
                                }
                            }
                            finally
                            {
                                // Freed whether or not the second decode succeeds, including on
                                // the early return.
                                Marshal.FreeHGlobal(dtPointer);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. The method then returns false and leaves the
                // fallback time in dateTime.
                Logging.CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.SoftwareUpdateAll, $"Signature time extraction error {ex.Message}");
            }
            finally
            {
                // Runs on every return path, so native buffers are freed and the message handle is
                // closed even after an early return.
                if (signerInfoPtr != IntPtr.Zero) { Marshal.FreeHGlobal(signerInfoPtr); }
                if (unmanagedPointer != IntPtr.Zero) { Marshal.FreeHGlobal(unmanagedPointer); }
                if (hCryptMsg != IntPtr.Zero) { CryptMsgClose(hCryptMsg); }
            }
            return false;
        }

        /// <summary>
        /// Returns DateTime.MaxValue when the file is missing or its information cannot be read.
        /// That value reaches the chain only together with IgnoreNotTimeValid.
        /// </summary>
        private static DateTime GetFileCreationTime(string filePath)
        {
            try
            {
                var fileInfo = new FileInfo(filePath);
                if (fileInfo.Exists)
                {
                    return fileInfo.CreationTime;
                }
            }
            catch { }

            return DateTime.MaxValue;
        }


        /// <summary>
        /// Checks if signature of given file is valid.
        /// </summary>
        /// <param name="fileName">Path to the file.</param>
        /// <param name="err">Error message if signature is not valid.</param>
        /// <returns>True when signature is valid. False otherwise.</returns>
        public static bool IsSignatureValid(string fileName, out string err)
        {
            // err stays null on success, and also for any result without a case below, even though
            // the method then returns false.
            err = null;

            using (var fileInfo = new Info(fileName))
            using (var wvtData = new Data(fileInfo))
            {
                // The handle value -1 tells WinVerifyTrust not to show any user interface while it
                // checks the file.
                Result result = WinVerifyTrust(new IntPtr(-1), Verify2, wvtData);
                switch (result)
                {
                    case Result.ProviderUnknown:
                        err = tr("Unknown Trust Provider used.");
                        break;
                    case Result.ActionUnknown:
                        err = tr("Unsupported action used.");
                        break;
                    case Result.SubjectFormUnknown:
                        err = tr("Unsupported subject form used.");
                        break;
                    case Result.SubjectNotTrusted:
                        err = tr("Subject not trusted.");
                        break;
                    case Result.FileNotSigned:
                        err = tr("Unsigned file used.");
                        break;
                    case Result.SubjectExplicitlyDistrusted:
                        err = tr("Signer is explicitly distrusted.");
                        break;
                    case Result.SignatureOrFileCorrupt:
                        err = tr("Bad signature or file corrupted.");
                        break;
                    case Result.SubjectCertExpired:
                        err = tr("Signer certificate expired.");
                        break;
                    case Result.SubjectCertificateRevoked:
                        err = tr("Signer certificate revoked.");
                        break;
                    case Result.UntrustedRoot:
                        err = tr("Untrusted root certificate.");
                        break;
                }
                // Only Result.Success counts as valid. Every other code, listed or not, gives
                // false.
                return result == Result.Success;
            }
        }
    }
}
