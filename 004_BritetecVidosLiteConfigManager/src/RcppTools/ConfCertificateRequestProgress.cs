/*
 * The RCP+ record of the state of a certificate or signing request being generated, decoded for
 * the value view (RcppValueView). Layout (big-endian; a shorter value reads 0 for the missing fields):
 * | offset | type | field
 * | 0 | u32 | State (0 idle, 1 running, 2 done, 3 error)
 * | 4 | u32 | Percent done
 */
using System.Collections.Generic;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfCertificateRequestProgress : ConfBase, IValueView, IReflectionAware
    {
        public ConfCertificateRequestProgress(byte[] arr)
            : base(arr)
        {
        }

        public uint State => GetUInt(0, 4, ByteOrder.BigEndian);
        public uint PercentDone => GetUInt(4, 4, ByteOrder.BigEndian);

        public string[,] VVItems => new string[,]
        {
            { "State (0 idle, 1 running, 2 done, 3 error)", "State" },
            { "Percent done", "PercentDone" },
        };

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfCertificateRequestProgress), new ConfCertificateRequestProgress(value));
        }
    }
}
