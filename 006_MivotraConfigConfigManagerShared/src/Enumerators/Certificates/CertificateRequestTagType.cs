/*
 * Ushort tag numbers for certificate request fields, counting up from 0 in declaration order, so
 * inserting a member renumbers every later one; None is 255.
 */
using System;

namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CertificateRequestTagType : ushort
{
    CertificateKeyLabel = 0,
    KeyType,
    Type,
    CAServerIP,
    CAServerPort,
    CommonName,
    OrganizationName,
    OrganizationalUnitName,
    LocalityName,
    CountryName,
    StateOrProvinceName,
    Password,
    ASN1Extension,
    None = 255
}
