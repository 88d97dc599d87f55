/*
 * Builds a certificate signing request for a CNG key through Windows CryptoAPI and the Asn1Stream
 * writer. GetCSR first assembles the request info: the version, the subject name encoded by
 * CertStrToNameW, and the public key exported with CryptExportPublicKeyInfoEx. It takes those
 * bytes as the data to sign, then appends the signature algorithm and the signature produced by
 * Crypto.Sign. RSA and other keys differ in the OID flags and in how the signature is written.
 * PublicKeyInfoBytes returns only the raw exported key bits.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;
using Britetec.VidosLite.ConfigManager.Certificates;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Certificates
{
    public class CSR
    {
        #region DLL Imports
        private const uint AT_KEYEXCHANGE = 1;
        private const uint AT_SIGNATURE = 2;
        private const uint X509_ASN_ENCODING = 0x00000001;
        private const uint PKCS_7_ASN_ENCODING = 0x00010000;
        private const uint CERT_SIMPLE_NAME_STR = 1;
        private const uint CERT_OID_NAME_STR = 2;
        private const uint CERT_X500_NAME_STR = 3;
        private const uint CERT_NAME_STR_ENABLE_T61_UNICODE_FLAG = 0x00020000;
        private const uint CERT_NAME_STR_ENABLE_UTF8_UNICODE_FLAG = 0x00040000;
        private const uint CERT_NAME_STR_FORCE_UTF8_DIR_STR_FLAG = 0x00080000;
        private const uint CERT_REQUEST_V1 = 0;

        /// <summary>
        /// These structures mirror the native CryptoAPI layouts so that Marshal.PtrToStructure can
        /// read the buffer filled by CryptExportPublicKeyInfoEx; their field order and types must
        /// stay as they are.
        /// </summary>
        public struct CERT_PUBLIC_KEY_INFO
        {
            public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
            public CRYPT_BIT_BLOB PublicKey;
        }

        public struct CRYPT_ALGORITHM_IDENTIFIER
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszObjId;
            public int cbData;
            public IntPtr pbData;
        }

        public struct CRYPT_BIT_BLOB
        {
            public uint cbData;
            public IntPtr pbData;
            public uint cUnusedBits;
        }

        [DllImport("crypt32.dll", SetLastError = true, EntryPoint = "CryptExportPublicKeyInfoEx")]
        public static extern bool CryptExportPublicKeyInfoEx(IntPtr hCryptProvOrNCryptKey, uint dwKeySpec, uint dwCertEncodingType, string pxzPublicKeyObjId, uint dwFlags, IntPtr pvAuxInfo, IntPtr pInfo, ref uint pcbInfo);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "CryptSignAndEncodeCertificate")]
        public static extern bool CryptSignAndEncodeCertificate(
            IntPtr hCryptProvOrNCryptKey,
            uint dwKeySpec,
            uint dwCertEncodingType,
            [MarshalAs(UnmanagedType.LPStr)] string lpszStructType,
            IntPtr pvStructInfo,
            CRYPT_ALGORITHM_IDENTIFIER pSignatureAlgorithm,
            IntPtr pvHashAuxInfo,
            out byte[] pbEncoded,
            ref uint pcbEncoded);

        [DllImport("crypt32.dll", SetLastError = true, EntryPoint = "CertStrToName")]
        public static extern bool CertStrToName(uint dwCertEncodingType, string pszX500, uint dwStrType, IntPtr pvReserved, 
            byte[] pbEncoded, ref uint pcbEncoded, StringBuilder ppszError);
        [DllImport("crypt32.dll", SetLastError = true, EntryPoint = "CertStrToNameA")]
        public static extern bool CertStrToNameA(uint dwCertEncodingType, string pszX500, uint dwStrType, IntPtr pvReserved,
            byte[] pbEncoded, ref uint pcbEncoded, StringBuilder ppszError);
        /// <summary>
        /// The X.500 string is marshaled as UTF-16 to match this wide-character entry point.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, EntryPoint = "CertStrToNameW")]
        public static extern bool CertStrToNameW(uint dwCertEncodingType, [MarshalAs(UnmanagedType.LPWStr)] string pszX500, uint dwStrType, IntPtr pvReserved,
            byte[] pbEncoded, ref uint pcbEncoded, StringBuilder ppszError);
        #endregion

        /// <summary>
        /// Returns only the contents of the public key bit string, without the algorithm
        /// identifier, or null if either export call fails.
        /// </summary>
        public static byte[] PublicKeyInfoBytes(CngKey key)
        {
            byte[] PublicKeyInfo = null;
            Oid oid = Oid.FromFriendlyName(key.Algorithm.Algorithm, OidGroup.PublicKeyAlgorithm);
            uint iLength = 0;
            // Get the real length
            if (CryptExportPublicKeyInfoEx(key.Handle.DangerousGetHandle(), AT_KEYEXCHANGE, X509_ASN_ENCODING, oid.Value, 0, IntPtr.Zero, IntPtr.Zero, ref iLength))
            {
                IntPtr pPubKeyBuff = Marshal.AllocHGlobal((int)iLength);
                if (CryptExportPublicKeyInfoEx(key.Handle.DangerousGetHandle(), AT_KEYEXCHANGE, X509_ASN_ENCODING, oid.Value, 0, IntPtr.Zero, pPubKeyBuff, ref iLength))
                {
                    // The structure's pointers refer into pPubKeyBuff, so the key bytes must be
                    // copied out before that buffer is freed below.
                    CERT_PUBLIC_KEY_INFO PubKeyInfo = (CERT_PUBLIC_KEY_INFO)Marshal.PtrToStructure(pPubKeyBuff, typeof(CERT_PUBLIC_KEY_INFO));

                    PublicKeyInfo = new byte[PubKeyInfo.PublicKey.cbData];
                    Marshal.Copy(PubKeyInfo.PublicKey.pbData, PublicKeyInfo, 0, PublicKeyInfo.Length);
                }
                if (pPubKeyBuff != IntPtr.Zero) Marshal.FreeHGlobal(pPubKeyBuff);
            }
            return PublicKeyInfo;
        }

        private static Asn1Stream PublicKeyInfo(CngKey key, string name)
        {
            // The argument grows with the key: a 2048-bit key gives 2048 / 8 + 128 = 384.
            Asn1Stream writer = new Asn1Stream(key.KeySize / 8 + 128);

            Oid oid = Oid.FromFriendlyName(key.Algorithm.Algorithm, OidGroup.PublicKeyAlgorithm);
            // Elliptic-curve keys are written with two OIDs, the fixed one first and the key's own
            // OID second; any other key gets its own OID alone.
            if (key.AlgorithmGroup == CngAlgorithmGroup.ECDsa ||
                key.AlgorithmGroup == CngAlgorithmGroup.ECDiffieHellman)
            {
                writer.WriteOid(new string[] { "1.2.840.10045.2.1", oid.Value });
            }
            else
            {
                writer.WriteOid(oid.Value, true, false);
            }

            uint iLength = 0;
            // Get the real length
            if (CryptExportPublicKeyInfoEx(key.Handle.DangerousGetHandle(), AT_KEYEXCHANGE, X509_ASN_ENCODING, oid.Value, 0, IntPtr.Zero, IntPtr.Zero, ref iLength))
            {
                IntPtr pPubKeyBuff = Marshal.AllocHGlobal((int)iLength);
                if (CryptExportPublicKeyInfoEx(key.Handle.DangerousGetHandle(), AT_KEYEXCHANGE, X509_ASN_ENCODING, oid.Value, 0, IntPtr.Zero, pPubKeyBuff, ref iLength))
                {
                    CERT_PUBLIC_KEY_INFO PubKeyInfo = (CERT_PUBLIC_KEY_INFO)Marshal.PtrToStructure(pPubKeyBuff, typeof(CERT_PUBLIC_KEY_INFO));
                    byte[] pubkeybytes = new byte[PubKeyInfo.PublicKey.cbData];
                    Marshal.Copy(PubKeyInfo.PublicKey.pbData, pubkeybytes, 0, pubkeybytes.Length);
                    // If either export call fails, the writer is returned holding only the
                    // algorithm identifier, with no key bits.
                    writer.WriteBitstream(pubkeybytes);
                }
                if (pPubKeyBuff != IntPtr.Zero) Marshal.FreeHGlobal(pPubKeyBuff);
            }
            return writer;
        }

        public string Base64CSR = string.Empty;

        /// <summary>
        /// The request info is written in this order: version, subject name, public key info, then
        /// two fixed bytes. The signature is computed over exactly these bytes, so changing the
        /// order changes what it covers.
        /// </summary>
        private static Asn1Stream RequestInfo(CngKey key, string certName)
        {
            var writer = new Asn1Stream(1024*8);

            // The version is CERT_REQUEST_V1, which is zero, passed as the four bytes that
            // BitConverter gives for it.
            writer.WriteInt(BitConverter.GetBytes(CERT_REQUEST_V1));

            // The subject name arrives already encoded by CertStrToNameW and is copied in as raw
            // bytes.
            writer.WriteRaw(GetASN1FromCerName(certName), 0, -1);

            writer.Write(PublicKeyInfo(key, certName));

            writer.WriteRaw(new byte[] { 0xa0, 0x00 }, 0, -1);

            return writer;
        }

        private static Asn1Stream SignatureAlg(CngKey key, CngAlgorithm hashAlg)
        {
            Asn1Stream writer = new Asn1Stream();

            // The key family is chosen by name: any algorithm name containing RSA takes the RSA
            // path, and every other key takes the other one.
            bool isRSA = key.Algorithm.Algorithm.Contains("RSA");

            string oid = Crypto.GetSigAlgOID(isRSA, hashAlg);
            if (isRSA)
            {
                writer.WriteOid(oid, true, true);
            }
            else
            {
                writer.WriteOid(oid, false, true);
            }
            return writer;
        }

        public static byte[] GetCSR(CngKey key, string certName, CngAlgorithm hashAlg)
        {
            Asn1Stream writer = new Asn1Stream(1024*8);

            writer.Write(RequestInfo(key, certName));

            // This snapshot is taken before anything else is appended and is exactly the data that
            // gets signed; the same writer then goes on to receive the algorithm and the
            // signature.
            byte[] reqInfo = writer.ToArray();

            writer.WriteRaw(SignatureAlg(key, hashAlg).ToInnerArray(), 0, -1);
            byte[] bytesSig = Crypto.Sign(key, reqInfo, hashAlg);
            // When Crypto.Sign returns null, nothing more is appended, and the result ends after
            // the signature algorithm.
            if(bytesSig != null)
            {
                // RSA signatures are written directly as a bit string; any other signature goes
                // through Crypto.WriteECSignature, which appends to this writer.
                if (key.Algorithm.Algorithm.Contains("RSA"))
                {
                    writer.WriteBitstream(bytesSig);
                }
                else
                {
                    Crypto.WriteECSignature(writer, bytesSig);
                }
            }

            return writer.ToArray();
        }

        /// <summary>
        /// The private constructor keeps instances from being created outside the class; callers
        /// use the static methods.
        /// </summary>
        private CSR()
        {
        }

        /// <summary>
        /// Returns the encoded name, or null when the sizing call fails, for example when the X.500
        /// string cannot be parsed.
        /// </summary>
        private static byte[] GetASN1FromCerName(string certName)
        {
            byte[] bytes = null;
            uint encodedLen = 0;
            // With a null output buffer, this call only reports the needed length; the second call
            // then fills an array of that length.
            if (CertStrToNameW(X509_ASN_ENCODING, certName, CERT_X500_NAME_STR | CERT_NAME_STR_ENABLE_T61_UNICODE_FLAG | CERT_NAME_STR_ENABLE_UTF8_UNICODE_FLAG, IntPtr.Zero, bytes, ref encodedLen, null))
            {
                bytes = new byte[encodedLen];
                CertStrToNameW(X509_ASN_ENCODING, certName, CERT_X500_NAME_STR | CERT_NAME_STR_ENABLE_T61_UNICODE_FLAG | CERT_NAME_STR_ENABLE_UTF8_UNICODE_FLAG, IntPtr.Zero, bytes, ref encodedLen, null);
            }
            return bytes;
        }
    }
}
