/*
 * Describes a named elliptic curve by its key size in bits and its object identifier, and keeps a
 * static catalogue of known curves. The catalogue holds several aliases for the same curve:
 * x962P256v1, secP256r1 and nistP256 all carry OID 1.2.840.10045.3.1.7 and size 256. A first-match
 * search by OID therefore returns the entry that comes earliest in list order, while a search by
 * name finds each alias separately.
 */
using System.Collections.Generic;

namespace Mivotra.Config.ConfigManager.Shared.Models
{
    public class EllipticCurve
    {
        /// <summary>
        /// Stores the arguments unchanged; nothing checks that the OID is well formed or that the
        /// size fits the curve.
        /// </summary>
        public EllipticCurve(string name, uint size, string oid)
        {
            this.Name = name;
            this.KeySize = size;
            this.OID = oid;
        }

        /// <summary>
        /// The fields are public and writable. This is the only constructor and it overwrites the
        /// string initializers, so a null name or OID passed in stays null.
        /// </summary>
        public string Name = string.Empty;
        /// <summary>
        /// Size in bits as listed, e.g. 521 for secP521r1, not a byte count; being uint, it cannot
        /// be negative.
        /// </summary>
        public uint KeySize;
        public string OID = string.Empty;

        /// <summary>
        /// A public static field holding a mutable List, so adding, removing or reordering entries
        /// changes what every caller sees. Entries are grouped by family (x962, wtls, sec, nist,
        /// wapi, brainpool), not sorted by OID.
        /// </summary>
        public static List<EllipticCurve> EccCurves = new List<EllipticCurve>()
        {
            new EllipticCurve(name: "x962P256v1", size: 256, oid: "1.2.840.10045.3.1.7"),
            new EllipticCurve(name: "x962P239v3", size: 239, oid: "1.2.840.10045.3.1.6"),
            new EllipticCurve(name: "x962P239v2", size: 239, oid: "1.2.840.10045.3.1.5"),
            new EllipticCurve(name: "x962P239v1", size: 239, oid: "1.2.840.10045.3.1.4"),
            new EllipticCurve(name: "x962P192v3", size: 192, oid: "1.2.840.10045.3.1.3"),
            new EllipticCurve(name: "x962P192v2", size: 192, oid: "1.2.840.10045.3.1.2"),
            new EllipticCurve(name: "x962P192v1", size: 192, oid: "1.2.840.10045.3.1.1"),
            new EllipticCurve(name: "wtls9", size: 160, oid: "2.23.43.1.4.9"),
            new EllipticCurve(name: "wtls7", size: 160, oid: "1.3.132.0.30"),
            new EllipticCurve(name: "wtls12", size: 224, oid: "1.3.132.0.33"),
            new EllipticCurve(name: "secP521r1", size: 521, oid: "1.3.132.0.35"),
            new EllipticCurve(name: "secP384r1", size: 384, oid: "1.3.132.0.34"),
            new EllipticCurve(name: "secP256r1", size: 256, oid: "1.2.840.10045.3.1.7"),
            new EllipticCurve(name: "secP256k1", size: 256, oid: "1.3.132.0.10"),
            new EllipticCurve(name: "secP224r1", size: 224, oid: "1.3.132.0.33"),
            new EllipticCurve(name: "secP224k1", size: 224, oid: "1.3.132.0.32"),
            new EllipticCurve(name: "secP192r1", size: 192, oid: "1.2.840.10045.3.1.1"),
            new EllipticCurve(name: "secP192k1", size: 192, oid: "1.3.132.0.31"),
            new EllipticCurve(name: "secP160r1", size: 160, oid: "1.3.132.0.8"),
            new EllipticCurve(name: "secP160k1", size: 160, oid: "1.3.132.0.9"),
            new EllipticCurve(name: "nistP521", size: 521, oid: "1.3.132.0.35"),
            new EllipticCurve(name: "nistP256", size: 256, oid: "1.2.840.10045.3.1.7"),
            new EllipticCurve(name: "nistP224", size: 224, oid: "1.3.132.0.33"),
            new EllipticCurve(name: "nistP192", size: 192, oid: "1.2.840.10045.3.1.1"),
            new EllipticCurve(name: "ec192wapi", size: 192, oid: "1.2.156.11235.1.1.2.1"),
            new EllipticCurve(name: "brainpoolP512t1", size: 512, oid: "1.3.36.3.3.2.8.1.1.14"),
            new EllipticCurve(name: "brainpoolP512r1", size: 512, oid: "1.3.36.3.3.2.8.1.1.13"),
            new EllipticCurve(name: "brainpoolP384t1", size: 384, oid: "1.3.36.3.3.2.8.1.1.12"),
            new EllipticCurve(name: "brainpoolP384r1", size: 384, oid: "1.3.36.3.3.2.8.1.1.11"),
            new EllipticCurve(name: "brainpoolP320t1", size: 320, oid: "1.3.36.3.3.2.8.1.1.10"),
            new EllipticCurve(name: "brainpoolP256t1", size: 256, oid: "1.3.36.3.3.2.8.1.1.8"),
            new EllipticCurve(name: "brainpoolP256r1", size: 256, oid: "1.3.36.3.3.2.8.1.1.7"),
            new EllipticCurve(name: "brainpoolP224t1", size: 224, oid: "1.3.36.3.3.2.8.1.1.6"),
            new EllipticCurve(name: "brainpoolP224r1", size: 224, oid: "1.3.36.3.3.2.8.1.1.5"),
            new EllipticCurve(name: "brainpoolP192t1", size: 192, oid: "1.3.36.3.3.2.8.1.1.4"),
            new EllipticCurve(name: "brainpoolP192r1", size: 192, oid: "1.3.36.3.3.2.8.1.1.3"),
            new EllipticCurve(name: "brainpoolP160t1", size: 160, oid: "1.3.36.3.3.2.8.1.1.2"),
            new EllipticCurve(name: "brainpoolP160r1", size: 160, oid: "1.3.36.3.3.2.8.1.1.1"),
        };
    }
}
