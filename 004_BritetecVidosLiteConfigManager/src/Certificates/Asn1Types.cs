using System;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    /// <summary>
    /// Set of Asn1 types
    /// </summary>
    public enum Asn1Types
    {
        /// <summary>
        /// Bool
        /// </summary>
        Bool = 0x01,

        /// <summary>
        /// OID
        /// </summary>
        OID = 0x06,

        /// <summary>
        /// UTC time
        /// </summary>
        UTCTime = 0x17,

        /// <summary>
        /// asn1 integer
        /// </summary>
        Integer = 0x02,

        /// <summary>
        /// bit stream
        /// </summary>
        BitStream = 0x03,

        /// <summary>
        /// octet string
        /// </summary>
        OctetString = 0x04,

        /// <summary>
        /// sequence
        /// </summary>
        Sequence = 0x10 | 0x20 | 0x00,

        /// <summary>
        /// set
        /// </summary>
        Set = 0x10 | 0x20 | 0x01,

        /// <summary>
        /// version
        /// </summary>
        Version = 0x80 | 0x20 | 0x00,

        /// <summary>
        /// constructed
        /// </summary>
        Constructed = 0x20,

        /// <summary>
        /// UTF8 string
        /// </summary>
        UTF8STRING = 0x0C,

        /// <summary>
        /// NUMERIC STRING 
        /// </summary>
        NUMERICSTRING = 0x12,

        /// <summary>
        ///  PRINTABLE STRING 
        /// </summary>
        PRINTABLESTRING = 0x13,

        /// <summary>
        ///  TeletexString
        /// </summary>
        TELETEXSTRING = 0x14,

        /// <summary>
        ///  VideotexString
        /// </summary>
        VIDEOTEXSTRING = 0x15,

        /// <summary>
        /// IA5String
        /// </summary>
        IA5STRING = 0x16,

        /// <summary>
        /// GRAPHIC STRING 
        /// </summary>
        GRAPHICSTRING = 0x19,

        /// <summary>
        ///  VISIBLE STRING 
        /// </summary>
        VISIBLESTRING = 0x1A,

        /// <summary>
        /// GENERAL STRING 
        /// </summary>
        GENERALSTRING = 0x1B,

        /// <summary>
        ///  UNIVERSALSTRING 
        /// </summary>
        UNIVERSALSTRING = 0x1C,

        /// <summary>
        ///   BMPSTRING
        /// </summary>
        BMPSTRING = 0x1E
    }
}
