/*
 * ONVIF schema element and item type codes, a contract for collections filled from a Deserializer
 * and identified by Key, and an internal contract that builds POST XML for an operation on an
 * OnvifDevice.
 */
namespace Britetec.VidosLite.ConfigManager.Onvif
{
    using Logging;
    using Utility;
    using Resources.Devices;
    
    using System;
    using Net;

    /// <summary>
    /// Data type of an ONVIF schema element
    /// </summary>
    public enum OnvifSchemaItemElementTypeEn
    {
        Unknown         = 0,
        String          = 1,
        StringList      = 2,
        Boolean         = 3,
        /// <summary>
        /// Integer (4) and Int (5) are separate codes, so code that maps types must handle both.
        /// </summary>
        Integer         = 4,
        Int             = 5,
        UnsignedInt     = 6,
        Long            = 7,
        UnsignedLong    = 8,
        Short           = 9,
        UnsignedShort   = 10,
        Float           = 11,
        Double          = 12,
        Decimal         = 13,
        Duration        = 14,
        Enum            = 15
    }

    /// <summary>
    /// Simple is zero, the default item type.
    /// </summary>
    public enum OnvifSchemaItemTypeEn
    {
        Simple      =   0,
        Complex     =   1,
        Add         =   2
    };

    /// <summary>
    /// Interface for deserialized collections
    /// </summary>
    public interface IDeserializedCollection
    {
        string Key { get; }
        void Deserialize(Deserializer ds);
    }

    internal interface IOnvifRules
    {
        string CreatePostXmlData(OnvifDevice device, OnvifDevice.OnvifOperation onvifOperation);
    }
}
