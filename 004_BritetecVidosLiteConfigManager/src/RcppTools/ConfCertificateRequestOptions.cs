/*
 * The RCP+ record of what a certificate signing request may hold, decoded for
 * the value view (RcppValueView). Layout (big-endian; a shorter value reads 0 for the missing fields):
 * | offset | type | field
 * | 0 | u32 | Key types (bit mask)
 * | 4 | u32 | Max common name length
 */
using System.Collections.Generic;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfCertificateRequestOptions : ConfBase, IValueView, IReflectionAware
    {
        public ConfCertificateRequestOptions(byte[] arr)
            : base(arr)
        {
        }

        public uint KeyTypes => GetUInt(0, 4, ByteOrder.BigEndian);
        public uint MaxCommonNameLength => GetUInt(4, 4, ByteOrder.BigEndian);

        public string[,] VVItems => new string[,]
        {
            { "Key types (bit mask)", "KeyTypes" },
            { "Max common name length", "MaxCommonNameLength" },
        };

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfCertificateRequestOptions), new ConfCertificateRequestOptions(value));
        }
    }
}
