/*
 * Builds a certificate signing request by hand from a CNG key, writing ASN.1 through Asn1Stream
 * and signing through the CNG wrappers. GetCSR drives the flow. GetRequestInfo assembles the
 * version, subject name and the public-key info from GetPublicKeyInfo. GetSignatureAlgorithm picks
 * the algorithm identifier, and Sign signs the request-info bytes. Public-key bytes come from
 * CryptExportPublicKeyInfoEx, which is called once for the size and again to fill an unmanaged
 * buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Mivotra.Config.ConfigManager.Shared.Certificates.Asn1;
using Mivotra.Config.ConfigManager.Shared.Models;
using Mivotra.Config.ConfigManager.Shared.NativeInterop;

namespace Mivotra.Config.ConfigManager.Shared.Extensions
{
  public static class CngKeyExtensions
  {
    public static byte[] GetCSR(this CngKey key, X500DistinguishedName certName, CngAlgorithm hashAlg)
    {
      Asn1Stream asn1Stream = new Asn1Stream(8192);
      asn1Stream.Write(GetRequestInfo(key, certName));
      // This snapshot is taken before the algorithm identifier is appended, because the signature
      // must cover only the request info; taking it later would sign the wrong bytes.
      byte[] requestInfo = asn1Stream.ToArray();
      asn1Stream.WriteRaw(GetSignatureAlgorithm(key, hashAlg).ToInnerArray());
      byte[] signature = Sign(key, requestInfo, hashAlg);
      // When Sign returns null, because the key group is unsupported or the ECDH-as-ECDSA attempt
      // failed, no signature is written.
      if (signature != null)
      {
        if (key.Algorithm.IsRSA())
          asn1Stream.WriteBitStream(signature);
        else
          asn1Stream.WriteECSignature(signature);
      }
      return asn1Stream.ToArray();
    }

    /// <summary>
    /// Returns only the raw key bits from the exported public-key info, without the algorithm
    /// identifier; null when either export call fails.
    /// </summary>
    public static byte[] GetPublicKeyInfoBytes(this CngKey key)
    {
      byte[] publicKey = null;
      Oid oid = Oid.FromFriendlyName(key.Algorithm.Algorithm, OidGroup.PublicKeyAlgorithm);
      uint pcbPublicKeyInfo = 0U;
      if (Crypt32.CryptExportPublicKeyInfoEx(key.Handle.DangerousGetHandle(), 1U, 1U, oid.Value, 0U, IntPtr.Zero, IntPtr.Zero, ref pcbPublicKeyInfo))
      {
        IntPtr ptr = Marshal.AllocHGlobal((int) pcbPublicKeyInfo);
        if (Crypt32.CryptExportPublicKeyInfoEx(key.Handle.DangerousGetHandle(), 1U, 1U, oid.Value, 0U, IntPtr.Zero, ptr, ref pcbPublicKeyInfo))
        {
          CertPublicKeyInfo certPublicKeyInfo = (CertPublicKeyInfo) Marshal.PtrToStructure(ptr, typeof (CertPublicKeyInfo));
          publicKey = new byte[(int) certPublicKeyInfo.PublicKey.cbData];
          Marshal.Copy(certPublicKeyInfo.PublicKey.pbData, publicKey, 0, publicKey.Length);
        }
        if (ptr != IntPtr.Zero)
          Marshal.FreeHGlobal(ptr);
      }
      return publicKey;
    }

    public static byte[] Sign(this CngKey privateKey, byte[] data, CngAlgorithm HashAlgorithm)
    {
      return privateKey.Sign(data, HashAlgorithm, IntPtr.Zero);
    }

    public static byte[] Sign(this CngKey privateKey, byte[] data, CngAlgorithm HashAlgorithm, IntPtr parentWindowHandle)
    {
      byte[] signature = null;
      // Set on the key so that any UI CNG shows for this key is owned by that window; IntPtr.Zero
      // leaves it unowned.
      privateKey.ParentWindowHandle = parentWindowHandle;
      // RSA keys sign with PKCS#1 v1.5 padding and the hash named by HashAlgorithm, and ECDsa keys
      // sign through ECDsaCng. ECDH keys are tried as ECDSA, with any failure swallowed. Every
      // other group returns null.
      if (privateKey.AlgorithmGroup == CngAlgorithmGroup.Rsa)
      {
        using (RSACng rsaCng = new RSACng(privateKey))
          signature = rsaCng.SignData(data, new HashAlgorithmName(HashAlgorithm.Algorithm), RSASignaturePadding.Pkcs1);
      }
      else if (privateKey.AlgorithmGroup == CngAlgorithmGroup.ECDsa)
      {
        using (ECDsaCng ecDsaCng = new ECDsaCng(privateKey))
        {
          ecDsaCng.HashAlgorithm = HashAlgorithm;
          signature = ecDsaCng.SignData(data);
        }
      }
      else if (privateKey.AlgorithmGroup == CngAlgorithmGroup.ECDiffieHellman)
      {
        try
        {
          using (var ecDsaCng = new ECDsaCng(privateKey))
          {
            ecDsaCng.HashAlgorithm = HashAlgorithm;
            signature = ecDsaCng.SignData(data);
          }
        }
        catch
        {
        }
      }
      return signature;
    }

    private static Asn1Stream GetPublicKeyInfo(this CngKey key)
    {
      // The capacity comes from the key size: a 2048-bit key gives 256 + 128 = 384 bytes.
      Asn1Stream asn1Stream = new Asn1Stream((key.KeySize / 8) + 128);
      Oid oid = Oid.FromFriendlyName(key.Algorithm.Algorithm, OidGroup.PublicKeyAlgorithm);
      // EC keys write the generic EC public-key OID paired with the OID looked up from the key's
      // algorithm name; other keys write their own algorithm OID.
      if (key.AlgorithmGroup == CngAlgorithmGroup.ECDsa || key.AlgorithmGroup == CngAlgorithmGroup.ECDiffieHellman)
        asn1Stream.WriteOid("1.2.840.10045.2.1", oid.Value);
      else
        asn1Stream.WriteOid(oid.Value, true, false);
      uint pcbPublicKeyInfo = 0;
      if (Crypt32.CryptExportPublicKeyInfoEx(key.Handle.DangerousGetHandle(), 1U, 1U, oid.Value, 0U, IntPtr.Zero, IntPtr.Zero, ref pcbPublicKeyInfo))
      {
        IntPtr ptr = Marshal.AllocHGlobal((int) pcbPublicKeyInfo);
        if (Crypt32.CryptExportPublicKeyInfoEx(key.Handle.DangerousGetHandle(), 1U, 1U, oid.Value, 0U, IntPtr.Zero, ptr, ref pcbPublicKeyInfo))
        {
          CertPublicKeyInfo certPublicKeyInfo = (CertPublicKeyInfo) Marshal.PtrToStructure(ptr, typeof (CertPublicKeyInfo));
          byte[] destination = new byte[(int) certPublicKeyInfo.PublicKey.cbData];
          Marshal.Copy(certPublicKeyInfo.PublicKey.pbData, destination, 0, destination.Length);
          // The key bytes follow the identifier as a bit string; if either export call fails, only
          // the identifier is written.
          asn1Stream.WriteBitStream(destination);
        }
        if (ptr != IntPtr.Zero)
          Marshal.FreeHGlobal(ptr);
      }
      return asn1Stream;
    }

    private static Asn1Stream GetRequestInfo(this CngKey key, X500DistinguishedName certName)
    {
      Asn1Stream asn1Stream = new Asn1Stream(8192);
      // The version field is zero.
      asn1Stream.WriteInt(BitConverter.GetBytes(0U));
      asn1Stream.WriteRaw(certName.RawData);
      asn1Stream.Write(key.GetPublicKeyInfo());
      // A fixed two-byte element closes the request info after the key info.
      asn1Stream.WriteRaw(new byte[2] { 160, 0 });
      return asn1Stream;
    }

    private static Asn1Stream GetSignatureAlgorithm(this CngKey key, CngAlgorithm hashAlg)
    {
      Asn1Stream asn1Stream = new Asn1Stream();
      bool isRsa = key.Algorithm.IsRSA();
      string sigAlgOid = CngAlgorithmExtensions.GetSigAlgOID(hashAlg, isRsa);
      if (isRsa)
        asn1Stream.WriteOid(sigAlgOid, true, true);
      else
        asn1Stream.WriteOid(sigAlgOid, false, true);
      return asn1Stream;
    }
  }
}
