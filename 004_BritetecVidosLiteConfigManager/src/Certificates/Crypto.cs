/*
 * The certificate operations of
 * the key stores: self-signed and CA certificates made in a KeyStore, signing a PKCS#10 request
 * with the MicroCA certificate, and the signature helpers CSR uses. RSA keys are made with the
 * platform's RSA; CNG keys (smart cards, CNG key pairs) only work where Windows CNG is there.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    public static class Crypto
    {
        [DllImport("ncrypt.dll")]
        public static extern int NCryptDeleteKey(SafeNCryptKeyHandle hKey, int dwFlags);

        /// <summary>
        /// Generation runs on the thread pool. The new certificate is also added to store, and a
        /// store failure faults the task with a CryptographicException.
        /// </summary>
        public static Task<X509Certificate2> CreateSelfSignedCertificate(X500DistinguishedName subject, KeyStore store, CngAlgorithm algorithm, int keySize, string curve,
            DateTime from, DateTime to, string password, CngKeyUsages usages, IntPtr hWnd, X509Extension[] extensions = null)
        {
            return Task.Run(() => Create(subject, store, algorithm, keySize, curve, from, to, password, usages, extensions, false));
        }

        public static Task<X509Certificate2> CreateCACertificate(X500DistinguishedName subject, KeyStore store, CngAlgorithm algorithm, int keySize, string curve,
            DateTime from, DateTime to, string password, CngKeyUsages usages, IntPtr hWnd, X509Extension[] extensions = null)
        {
            return Task.Run(() => Create(subject, store, algorithm, keySize, curve, from, to, password, usages, extensions, true));
        }

        /// <summary>
        /// Maps the CNG usages to X.509 key usage. Signing gives DigitalSignature; KeyAgreement
        /// gives KeyEncipherment for RSA or KeyAgreement otherwise; Decryption gives
        /// DataEncipherment; a CA also gets KeyCertSign and CrlSign. For example,
        /// Signing|KeyAgreement with RSA gives DigitalSignature|KeyEncipherment.
        /// </summary>
        private static X509Certificate2 Create(X500DistinguishedName subject, KeyStore store, CngAlgorithm algorithm, int keySize, string curve,
            DateTime from, DateTime to, string password, CngKeyUsages usages, X509Extension[] extensions, bool isCA)
        {
            X509KeyUsageFlags keyUsage = X509KeyUsageFlags.None;
            if ((usages & CngKeyUsages.Signing) != 0) keyUsage |= X509KeyUsageFlags.DigitalSignature;
            if ((usages & CngKeyUsages.KeyAgreement) != 0) keyUsage |= algorithm == CngAlgorithm.Rsa ? X509KeyUsageFlags.KeyEncipherment : X509KeyUsageFlags.KeyAgreement;
            if ((usages & CngKeyUsages.Decryption) != 0) keyUsage |= X509KeyUsageFlags.DataEncipherment;
            if (isCA) keyUsage |= X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign;

            X509Certificate2 certificate;
            // Any algorithm other than Rsa takes the ECDsa path, where keySize plays no part and
            // the curve comes from its friendly name, nistP256 by default. The certificate that
            // CreateSelfSigned returns carries its own private key, so disposing the key object
            // here does not affect it.
            if (algorithm == CngAlgorithm.Rsa)
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.KeySize = keySize;
                    var request = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    AddExtensions(request.CertificateExtensions, keyUsage, extensions, isCA);
                    certificate = request.CreateSelfSigned(from, to);
                }
            }
            else
            {
                using (ECDsa ecdsa = ECDsa.Create(ECCurve.CreateFromFriendlyName(string.IsNullOrEmpty(curve) ? "nistP256" : curve)))
                {
                    var request = new CertificateRequest(subject, ecdsa, HashAlgorithmName.SHA256);
                    AddExtensions(request.CertificateExtensions, keyUsage, extensions, isCA);
                    certificate = request.CreateSelfSigned(from, to);
                }
            }
            // The certificate is stored before it is returned; the store's message becomes the
            // exception text.
            if (!store.AddCertificate(certificate, password, out string message))
                throw new CryptographicException(message);
            return certificate;
        }

        private static void AddExtensions(ICollection<X509Extension> target, X509KeyUsageFlags keyUsage, IEnumerable<X509Extension> extensions, bool isCA)
        {
            // Basic constraints are always added and marked critical, with no path-length limit.
            // Key usage is added only when at least one bit is set, and the caller's extensions
            // follow unchanged.
            target.Add(new X509BasicConstraintsExtension(isCA, false, 0, true));
            if (keyUsage != X509KeyUsageFlags.None)
                target.Add(new X509KeyUsageExtension(keyUsage, true));
            if (extensions != null)
                foreach (var extension in extensions)
                    target.Add(extension);
        }

        /// <summary>
        /// Signs a DER PKCS#10 request with the CA certificate (with key, or with the CNG key given) and
        /// returns the DER certificate. alternateName (a DNS name or an IP address) becomes the subject
        /// alternative name; collection adds extensions. configKey is not used.
        /// </summary>
        public static byte[] SignCSR(byte[] csr, X509Certificate2 caCertificate, CngAlgorithm hashAlgorithm, DateTime validFrom, DateTime validUntil,
            string alternateName, CngKey key, string configKey = null, X509ExtensionCollection collection = null)
        {
            // The outer sequence is the whole request; the second ReadSequence steps into the
            // request info (version, subject, public key info, attributes). A wrong tag yields an
            // empty reader, so later reads return null and reach the check below.
            var info = new Asn1Stream(csr).ReadSequence().ReadSequence();
            info.SkipAny(); // version
            // ReadTagRaw returns only the content, so the subject is wrapped in a SEQUENCE again
            // to form a complete Name.
            byte[] subject = Wrap(0x30, info.ReadTagRaw(0x30));
            var spki = info.ReadSequence();
            var algorithm = spki.ReadSequence();
            string oid = DecodeOid(algorithm.ReadTagRaw(0x06));
            int paramTag = algorithm.ReadTag();
            // Missing algorithm parameters are replaced by a DER NULL; present ones are wrapped
            // again as a whole element. The key bits come back from ReadTagRaw without the BIT
            // STRING's unused-bits byte.
            byte[] parameters = paramTag < 0 ? new byte[] { 0x05, 0x00 } : Wrap(paramTag, algorithm.ReadTagRaw(paramTag));
            byte[] keyValue = spki.ReadTagRaw(0x03);
            if (subject == null || oid == null || keyValue == null)
                throw new CryptographicException("Invalid certificate signing request");

            var publicKey = new PublicKey(new Oid(oid), new AsnEncodedData(parameters), new AsnEncodedData(keyValue));
            var hash = new HashAlgorithmName(hashAlgorithm.Algorithm);
            var request = new CertificateRequest(new X500DistinguishedName(subject), publicKey, hash);
            // The issued certificate is never a CA. Text that parses as an IP address becomes an
            // IP entry in the subject alternative name; anything else becomes a DNS name.
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
            if (!string.IsNullOrEmpty(alternateName))
            {
                var san = new SubjectAlternativeNameBuilder();
                if (IPAddress.TryParse(alternateName, out IPAddress ip)) san.AddIpAddress(ip); else san.AddDnsName(alternateName);
                request.CertificateExtensions.Add(san.Build());
            }
            if (collection != null)
                foreach (var extension in collection)
                    request.CertificateExtensions.Add(extension);

            X509SignatureGenerator generator;
            // An explicit CNG key takes priority: an algorithm name containing "RSA" selects RSA
            // PKCS#1, anything else ECDSA. Without one, the CA certificate's RSA private key is
            // tried, then its ECDSA key.
            if (key != null)
                generator = key.Algorithm.Algorithm.Contains("RSA")
                    ? X509SignatureGenerator.CreateForRSA(new RSACng(key), RSASignaturePadding.Pkcs1)
                    : X509SignatureGenerator.CreateForECDsa(new ECDsaCng(key));
            else if (caCertificate.GetRSAPrivateKey() is RSA rsa)
                generator = X509SignatureGenerator.CreateForRSA(rsa, RSASignaturePadding.Pkcs1);
            else if (caCertificate.GetECDsaPrivateKey() is ECDsa ecdsa)
                generator = X509SignatureGenerator.CreateForECDsa(ecdsa);
            else
                throw new CryptographicException("The CA certificate has no private key");

            // The serial is 16 random bytes. Clearing the top bit keeps it a positive integer
            // without a leading zero byte.
            byte[] serial = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(serial);
            serial[0] &= 0x7F;
            // The issuer name comes from the CA certificate. Only the DER bytes leave this method;
            // the certificate object is disposed.
            using (var certificate = request.Create(caCertificate.SubjectName, generator, validFrom, validUntil, serial))
                return certificate.RawData;
        }

        public static string GetSigAlgOID(bool isRSA, CngAlgorithm hashAlgorithm)
        {
            // The comparison ignores case. Any name other than SHA1, SHA384 or SHA512, including
            // SHA256, gets the last OID of its chain.
            string hash = hashAlgorithm.Algorithm.ToUpperInvariant();
            if (isRSA)
                return hash == "SHA1" ? "1.2.840.113549.1.1.5" : hash == "SHA384" ? "1.2.840.113549.1.1.12" : hash == "SHA512" ? "1.2.840.113549.1.1.13" : "1.2.840.113549.1.1.11";
            return hash == "SHA1" ? "1.2.840.10045.4.1" : hash == "SHA384" ? "1.2.840.10045.4.3.3" : hash == "SHA512" ? "1.2.840.10045.4.3.4" : "1.2.840.10045.4.3.2";
        }

        /// <summary>The signature of data with the CNG key (RSA PKCS#1 or ECDSA r||s); null when the key cannot sign.</summary>
        public static byte[] Sign(CngKey key, byte[] data, CngAlgorithm hashAlgorithm)
        {
            try
            {
                // The key's algorithm name chooses RSA; otherwise ECDsaCng signs, which returns r
                // and s as one fixed-size concatenation, the form WriteECSignature expects. Only
                // CryptographicException becomes null; other exceptions pass through.
                if (key.Algorithm.Algorithm.Contains("RSA"))
                    using (var rsa = new RSACng(key))
                        return rsa.SignData(data, new HashAlgorithmName(hashAlgorithm.Algorithm), RSASignaturePadding.Pkcs1);
                using (var ecdsa = new ECDsaCng(key) { HashAlgorithm = hashAlgorithm })
                    return ecdsa.SignData(data);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>Writes an ECDSA signature (r||s) as X.509 wants it: BIT STRING { SEQUENCE { INTEGER r, INTEGER s } }.</summary>
        public static void WriteECSignature(Asn1Stream writer, byte[] signature)
        {
            // The signature is split in half, for example 64 bytes into a 32-byte r and a 32-byte
            // s. Each half becomes a minimal positive INTEGER; the two are wrapped in a SEQUENCE
            // and written as a BIT STRING with no unused bits.
            int half = signature.Length / 2;
            byte[] r = new byte[half], s = new byte[signature.Length - half];
            Array.Copy(signature, 0, r, 0, half);
            Array.Copy(signature, half, s, 0, s.Length);
            var sequence = new List<byte>();
            sequence.AddRange(Wrap(0x02, UnsignedInteger(r)));
            sequence.AddRange(Wrap(0x02, UnsignedInteger(s)));
            writer.WriteBitstream(Wrap(0x30, sequence.ToArray()));
        }

        /// <summary>
        /// Strips leading zeros but keeps at least one byte, then prepends 0 when the top bit is
        /// set so DER does not read the value as negative. For example, 00 00 85 01 gives 00 85 01.
        /// </summary>
        private static byte[] UnsignedInteger(byte[] value)
        {
            int start = 0;
            while (start < value.Length - 1 && value[start] == 0) start++;
            var result = new List<byte>();
            if ((value[start] & 0x80) != 0) result.Add(0);
            for (int i = start; i < value.Length; i++) result.Add(value[i]);
            return result.ToArray();
        }

        /// <summary>
        /// Builds one DER element. A length under 128 takes one byte; a longer one is 0x80 plus the
        /// byte count, then the length in big-endian, so 300 content bytes give 82 01 2C. A null
        /// content stays null, so callers can detect missing parts.
        /// </summary>
        private static byte[] Wrap(int tag, byte[] content)
        {
            if (content == null) return null;
            var result = new List<byte> { (byte)tag };
            if (content.Length < 0x80)
                result.Add((byte)content.Length);
            else
            {
                var length = new List<byte>();
                for (int n = content.Length; n > 0; n >>= 8) length.Insert(0, (byte)n);
                result.Add((byte)(0x80 | length.Count));
                result.AddRange(length);
            }
            result.AddRange(content);
            return result.ToArray();
        }

        /// <summary>
        /// The first byte packs the first two arcs as 40*a+b; later arcs are base-128 with the high
        /// bit marking continuation. For example, 2A 86 48 decodes to 1.2 from 42, then
        /// (6&lt;&lt;7)|72 = 840, giving "1.2.840".
        /// </summary>
        private static string DecodeOid(byte[] content)
        {
            if (content == null || content.Length == 0) return null;
            var sb = new StringBuilder();
            sb.Append(content[0] / 40).Append('.').Append(content[0] % 40);
            long value = 0;
            for (int i = 1; i < content.Length; i++)
            {
                value = (value << 7) | (content[i] & 0x7F);
                if ((content[i] & 0x80) == 0)
                {
                    sb.Append('.').Append(value);
                    value = 0;
                }
            }
            return sb.ToString();
        }
    }
}
