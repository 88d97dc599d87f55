/*
 * Int magic values that tell key blob kinds apart: DSA in two versions, ECDH and ECDSA per curve
 * size in public and private form, RSA public, private and full private, and a key data blob.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CertificateMagicNumberType : int
{
    DsaPublic = 0x42505344,
    DsaPrivate = 0x56505344,
    DsaPublicV2 = 0x32425044,
    DsaPrivateV2 = 0x32565044,
    EcdhPublicP256 = 0x314B4345,
    EcdhPrivateP256 = 0x324B4345,
    EcdhPublicP384 = 0x334B4345,
    EcdhPrivateP384 = 0x344B4345,
    EcdhPublicP521 = 0x354B4345,
    EcdhPrivateP521 = 0x364B4345,
    /// <summary>
    /// The generic ECDH and ECDSA entries sit apart from the per-curve P256, P384 and P521 values.
    /// </summary>
    EcdhPublicGeneric = 0x504B4345,
    EcdhPrivateGeneric = 0x564B4345,
    EcdsaPublicP256 = 0x31534345,
    EcdsaPrivateP256 = 0x32534345,
    EcdsaPublicP384 = 0x33534345,
    EcdsaPrivateP384 = 0x34534345,
    EcdsaPublicP521 = 0x35534345,
    EcdsaPrivateP521 = 0x36534345,
    EcdsaPublicGeneric = 0x50444345,
    EcdsaPrivateGeneric = 0x56444345,
    RsaPublic = 0x31415352,
    RsaPrivate = 0x32415352,
    RsaFullPrivate = 0x33415352,
    KeyDataBlob = 0x4D42444B
};
