/*
 * The RCP+ record of the certificate store limits, decoded for
 * the value view (RcppValueView). Layout (big-endian; a shorter value reads 0 for the missing fields):
 * | offset | type | field
 * | 0 | u32 | Max entries
 * | 4 | u32 | Max key length (bit)
 */
using System.Collections.Generic;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfCertificateOptions : ConfBase, IValueView, IReflectionAware
    {
        public ConfCertificateOptions(byte[] arr)
            : base(arr)
        {
        }

        public uint MaxEntries => GetUInt(0, 4, ByteOrder.BigEndian);
        public uint MaxKeyLength => GetUInt(4, 4, ByteOrder.BigEndian);

        public string[,] VVItems => new string[,]
        {
            { "Max entries", "MaxEntries" },
            { "Max key length (bit)", "MaxKeyLength" },
        };

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfCertificateOptions), new ConfCertificateOptions(value));
        }
    }
}
