/*
 * Turns certificate public keys into importable CNG keys and classifies certificates by algorithm
 * group and key size. GetPublicKeyCNG chooses a path by group. RSA keys are decoded by Crypt32
 * into a generic public blob. EC keys get a header from CreateECTypeLength, a magic number plus
 * the coordinate length, followed by the point coordinates. Names, sizes and groups come from the
 * public-key OID's friendly name, and for EC keys from the curve OID matched against
 * EllipticCurve.EccCurves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using Mivotra.Config.ConfigManager.Shared.Certificates.Asn1;
using Mivotra.Config.ConfigManager.Shared.Constants;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Cng;
using Mivotra.Config.ConfigManager.Shared.Models;
using Mivotra.Config.ConfigManager.Shared.NativeInterop;

namespace Mivotra.Config.ConfigManager.Shared.Extensions
{
  public static class X509Certificate2Extensions
  {
    /// <summary>
    /// Maps public-key friendly names to the magic numbers that start EC public blobs;
    /// CreateECTypeLength also looks up names it builds from the curve size, such as "ECDSA_P384".
    /// </summary>
    private static readonly Dictionary<string, CertificateMagicNumberType> BCryptMagicPubKey = new Dictionary<string, CertificateMagicNumberType>()
    {
      {
        "ECDSA_P256",
        CertificateMagicNumberType.EcdsaPublicP256
      },
      {
        "ECDSA_P384",
        CertificateMagicNumberType.EcdsaPublicP384
      },
      {
        "ECDSA_P521",
        CertificateMagicNumberType.EcdsaPublicP521
      },
      {
        "ECDH_P256",
        CertificateMagicNumberType.EcdhPublicP256
      },
      {
        "ECDH_P384",
        CertificateMagicNumberType.EcdhPublicP384
      },
      {
        "ECDH_P521",
        CertificateMagicNumberType.EcdhPublicP521
      }
    };

    public static CngKey GetPublicKeyCNG(this X509Certificate2 certificate, CngProvider provider, CngAlgorithmGroup algorithmGroup = null)
    {
      CngKeyBlobFormat format = null;
      byte[] publicKeyBlob = null;
      // With no group given, the group comes from the public key only, never from the private key.
      if (algorithmGroup == (CngAlgorithmGroup) null)
        algorithmGroup = certificate.GetAlgorithmGroup(false);
      if (algorithmGroup == CngAlgorithmGroup.Rsa)
        publicKeyBlob = certificate.GetRSAPublicKeyBlob(out format);
      if (algorithmGroup == CngAlgorithmGroup.ECDiffieHellman || algorithmGroup == CngAlgorithmGroup.ECDsa)
        publicKeyBlob = certificate.GetECPublicKeyBlob(out format, algorithmGroup);
      return CngKey.Import(publicKeyBlob, format, provider);
    }

    public static string GetSigAlgOID(this X509Certificate2 caCert, CngAlgorithm hashAlg)
    {
      return hashAlg.GetSigAlgOID(caCert.IsRSA());
    }

    public static bool IsRSA(this X509Certificate2 caCert)
    {
      return CngAlgorithmName.IsRSA(caCert.PublicKey.Oid.FriendlyName);
    }

    private static byte[] GetECPublicKeyBlob(this X509Certificate2 cert, out CngKeyBlobFormat format, CngAlgorithmGroup algGroup)
    {
      format = CngKeyBlobFormat.EccPublicBlob;
      List<byte> range = cert.CreateECTypeLength(algGroup);
      // Drops the first byte of the encoded point, so only the X and Y coordinates follow the
      // header.
      range.AddRange(cert.PublicKey.EncodedKeyValue.RawData.Skip(1));
      return range.ToArray();
    }

    private static byte[] GetRSAPublicKeyBlob(this X509Certificate2 certificate, out CngKeyBlobFormat format)
    {
      format = CngKeyBlobFormat.GenericPublicBlob;
      if (certificate == null)
        throw new ArgumentNullException("CERTIFICATE");
      AsnEncodedData encodedKeyValue = certificate.PublicKey.EncodedKeyValue;
      IntPtr structType = new IntPtr(72);
      IntPtr decoded = Marshal.AllocHGlobal(4000);
      IntPtr encoded = Marshal.AllocHGlobal(encodedKeyValue.RawData.Length);
      Marshal.Copy(encodedKeyValue.RawData, 0, encoded, encodedKeyValue.RawData.Length);
      // Decoding writes into a fixed 4000-byte buffer. pcbDecoded goes in as that capacity and
      // comes back as the number of bytes written, which is how many are copied. Null is returned
      // if decoding fails.
      uint pcbDecoded = 4000;
      if (!Crypt32.CryptDecodeObject(1U, structType, encoded, encodedKeyValue.RawData.Length, 0U, decoded, ref pcbDecoded))
        return null;
      byte[] blob = new byte[(int) pcbDecoded];
      Marshal.Copy(decoded, blob, 0, blob.Length);
      Marshal.FreeHGlobal(decoded);
      Marshal.FreeHGlobal(encoded);
      return blob;
    }

    private static List<byte> CreateECTypeLength(this X509Certificate2 cert, CngAlgorithmGroup algGroup)
    {
      EllipticCurve ellipticCurve = null;
      string oid = cert.PublicKey.Oid.Value;
      // For the generic EC OID, the curve is named by the OID in the key parameters; a curve
      // missing from EccCurves returns null.
      if (oid == "1.2.840.10045.2.1")
        oid = new Asn1Stream(cert.GetKeyAlgorithmParameters()).ReadOID();
      foreach (EllipticCurve eccCurve in EllipticCurve.EccCurves)
      {
        if (oid == eccCurve.OID)
        {
          ellipticCurve = eccCurve;
          break;
        }
      }
      if (ellipticCurve == null)
        return null;
      CertificateMagicNumberType certificateMagicNumberType = 0;
      bool isEcdsa = algGroup == CngAlgorithmGroup.ECDsa;
      // A friendly name found in the table is used as is. Only the name "ECC" falls back to a name
      // built from curve size and group: a P-256 ECDSA key gives "ECDSA_P256".
      if (!X509Certificate2Extensions.BCryptMagicPubKey.TryGetValue(cert.PublicKey.Oid.FriendlyName, out certificateMagicNumberType) && cert.PublicKey.Oid.FriendlyName == "ECC")
      {
        if (isEcdsa)
          X509Certificate2Extensions.BCryptMagicPubKey.TryGetValue("ECDSA_P" + ellipticCurve.KeySize.ToString(), out certificateMagicNumberType);
        else
          X509Certificate2Extensions.BCryptMagicPubKey.TryGetValue("ECDH_P" + ellipticCurve.KeySize.ToString(), out certificateMagicNumberType);
      }
      // Zero means no lookup matched, so the generic ECDSA or ECDH magic is used.
      if (certificateMagicNumberType == 0)
        certificateMagicNumberType = isEcdsa ? CertificateMagicNumberType.EcdsaPublicGeneric : CertificateMagicNumberType.EcdhPublicGeneric;
      byte[] magicBytes = BitConverter.GetBytes((uint) certificateMagicNumberType);
      if (!BitConverter.IsLittleEndian)
        magicBytes = ((IEnumerable<byte>) magicBytes).Reverse<byte>().ToArray<byte>();
      // The length is half the point bytes after the leading byte: a 65-byte P-256 point gives (65
      // - 1) / 2 = 32, written as a four-byte int. Both values are forced to little-endian order.
      byte[] lengthBytes = BitConverter.GetBytes((cert.PublicKey.EncodedKeyValue.RawData.Length - 1) / 2);
      if (!BitConverter.IsLittleEndian)
        lengthBytes = ((IEnumerable<byte>) lengthBytes).Reverse<byte>().ToArray<byte>();
      List<byte> range = new List<byte>();
      range.AddRange(magicBytes);
      range.AddRange(lengthBytes);
      return range;
    }

    public static CngAlgorithmGroup GetAlgorithmGroup(this X509Certificate2 cert, bool fromPrivateKey = false)
    {
      // The private key's own group is used only when asked for and when the key is held by CNG;
      // any failure falls back to the public-key checks.
      if (fromPrivateKey && cert.HasCngKey())
      {
        try
        {
          CngKey privateCngKey = cert.GetCngPrivateKey();
          if (privateCngKey != null)
            return privateCngKey.AlgorithmGroup;
        }
        catch
        {
        }
      }
      if (cert.IsRSA())
        return CngAlgorithmGroup.Rsa;
      // Friendly names are checked in order: RSA, then ECC or ECDSA as ECDsa, then ECDH. Anything
      // else counts as Rsa, so an "ECC" key is never ECDH on this path.
      if (cert.PublicKey.Oid.FriendlyName.Contains("ECC"))
        return CngAlgorithmGroup.ECDsa;
      if (cert.PublicKey.Oid.FriendlyName.Contains("ECDSA"))
        return CngAlgorithmGroup.ECDsa;
      return cert.PublicKey.Oid.FriendlyName.Contains("ECDH") ? CngAlgorithmGroup.ECDiffieHellman : CngAlgorithmGroup.Rsa;
    }

    public static int KeySizeFromCertificate(this X509Certificate2 cert, out CngAlgorithmGroup algGroup)
    {
      // Returns -1 for a null certificate, with the group left at Rsa.
      algGroup = CngAlgorithmGroup.Rsa;
      if (cert == null)
        return -1;
      Oid oid = Oid.FromOidValue(cert.GetKeyAlgorithm(), OidGroup.All);
      int keySize = 0;
      // EC keys take their size from the matching curve and their group from GetAlgorithmGroup,
      // and an unknown curve gives 0. Other keys read the size from the public key object, and get
      // 0 if that throws.
      if (oid.Value == "1.2.840.10045.2.1")
      {
        algGroup = cert.GetAlgorithmGroup();
        string objectId = new Asn1Stream(cert.GetKeyAlgorithmParameters()).ReadOID();
        foreach (EllipticCurve eccCurve in EllipticCurve.EccCurves)
        {
          if (eccCurve.OID == objectId)
          {
            keySize = (int) eccCurve.KeySize;
            break;
          }
        }
      }
      else
      {
        try
        {
          keySize = cert.PublicKey.Key.KeySize;
        }
        catch
        {
        }
      }
      return keySize;
    }

    /// <summary>
    /// Produces labels such as "RSA 2048", "ECDSA P256" or "ECDH P384"; the result is empty for a
    /// null certificate or an EC curve not in the table.
    /// </summary>
    public static string GetCertificateAlgorithm(this X509Certificate2 cert)
    {
      if (cert == null)
        return string.Empty;
      CngAlgorithmGroup algGroup;
      int keySize = X509Certificate2Extensions.KeySizeFromCertificate(cert, out algGroup);
      Oid oid = Oid.FromOidValue(cert.GetKeyAlgorithm(), OidGroup.All);
      string str = oid.FriendlyName;
      if (oid.Value == "1.2.840.10045.2.1")
      {
        string objectId = new Asn1Stream(cert.GetKeyAlgorithmParameters()).ReadOID();
        foreach (EllipticCurve eccCurve in EllipticCurve.EccCurves)
        {
          if (eccCurve.OID == objectId)
          {
            if (algGroup == CngAlgorithmGroup.ECDsa)
              str = "ECDSA P" + eccCurve.KeySize.ToString();
            if (algGroup == CngAlgorithmGroup.ECDiffieHellman)
              str = "ECDH P" + eccCurve.KeySize.ToString();
            return str;
          }
        }
      }
      else
        return string.Format("{0} {1}", str, keySize);
      return string.Empty;
    }

    [SecuritySafeCritical]
    [SecurityCritical]
    public static bool HasCngKey(this X509Certificate2 certificate)
    {
      GC.KeepAlive(certificate);
      // Works on a duplicated context that the using block releases. The result is true only when
      // the key-provider-info property exists and its provider type is zero.
      using (SafeCertContextHandle certContextHandle = Crypt32.CertDuplicateCertificateContext(certificate.Handle))
        return certContextHandle.HasCertificateProperty(CertificateProperty.KeyProvInfo) && certContextHandle.GetCertificateProperty<CryptKeyProvInfo>(CertificateProperty.KeyProvInfo).dwProvType == 0;
    }

    [SecurityCritical]
    public static CngKey GetCngPrivateKey(this X509Certificate2 certificate)
    {
      // Returns null unless the certificate has a private key held by CNG.
      if (!certificate.HasPrivateKey || !certificate.HasCngKey())
        return null;
      GC.KeepAlive(certificate);
      using (SafeCertContextHandle certContextHandle = Crypt32.CertDuplicateCertificateContext(certificate.Handle))
      {
        using (SafeNCryptKeyHandle keyHandleFromCertificate = certContextHandle.AcquireCngPrivateKey())
        {
          // Asserts unrestricted code-access permission before opening a CngKey over the key
          // handle acquired from the context.
          new PermissionSet(PermissionState.Unrestricted).Assert();
          return CngKey.Open(keyHandleFromCertificate, CngKeyHandleOpenOptions.None);
        }
      }
    }
  }
}
