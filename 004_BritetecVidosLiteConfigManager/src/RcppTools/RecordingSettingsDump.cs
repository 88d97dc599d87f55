using System;
using System.Collections;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// The partition table of a
    /// device's recording medium (HD_PARTITION_GEO): 8 bytes per partition, big-endian u32 start
    /// and u32 size; a partition of size 0 is unused.
    /// </summary>
    public class HDPartitionGeo
    {
        private readonly List<KeyValuePair<uint, uint>> m_partitions = new List<KeyValuePair<uint, uint>>();

        public void Set(byte[] arr)
        {
            m_partitions.Clear();
            for (int i = 0; arr != null && i + 8 <= arr.Length; i += 8)
            {
                m_partitions.Add(new KeyValuePair<uint, uint>(ConvertArray.ToUInt32(arr, i), ConvertArray.ToUInt32(arr, i + 4)));
            }
        }

        public int GetCountOfPartitions()
        {
            return m_partitions.FindAll(p => p.Value != 0).Count;
        }

        /// <summary>size of partition <paramref name="partition"/> (1-based), 0 when there is none</summary>
        public uint GetSize(int partition)
        {
            return partition >= 1 && partition <= m_partitions.Count ? m_partitions[partition - 1].Value : 0;
        }
    }

    /// <summary>
    /// The properties of one
    /// recording partition (HD_PARTITION_PROP, one value per partition number); Size is the
    /// partition's size from the partition table.
    /// </summary>
    public class HDPartitionProp
    {
        public HDPartitionProp(byte[] data, uint size)
        {
            Data = data;
            Size = size;
        }

        public byte[] Data { get; }

        public uint Size { get; }
    }

    /// <summary>
    /// The recording settings an
    /// older encoder (firmware before 4.0) reports, kept as RcppDevice receives them: partition
    /// table, partition properties (by partition number) and the raw values of the other
    /// recording records (by record and partition number).
    /// </summary>
    public class RecordingSettingsDump : IDisposable
    {
        public HDPartitionGeo HDPartitionGeo { get; } = new HDPartitionGeo();

        /// <summary>HDPartitionProp by partition number (ushort)</summary>
        public Hashtable HDPartitionProp { get; } = new Hashtable();

        public Dictionary<ushort, byte[]> HDPartitionPropSecondary { get; } = new Dictionary<ushort, byte[]>();
        public Dictionary<ushort, byte[]> HDPartitionFileInfo { get; } = new Dictionary<ushort, byte[]>();
        public Dictionary<ushort, byte[]> HDRecorderTimetable { get; } = new Dictionary<ushort, byte[]>();
        public Dictionary<ushort, byte[]> HDAlarmTimetable { get; } = new Dictionary<ushort, byte[]>();
        public Dictionary<ushort, byte[]> SpanPartitionPropAlarm { get; } = new Dictionary<ushort, byte[]>();

        public int PartitionCount => HDPartitionGeo.GetCountOfPartitions();

        public void ParseHDPartitionGeo(byte[] arr)
        {
            HDPartitionGeo.Set(arr);
        }

        public void ParseHDPartitionProp(RcpPlusValue value, ushort numDesc)
        {
            HDPartitionProp[numDesc] = new HDPartitionProp(value.GetByteArray(numDesc), HDPartitionGeo.GetSize(numDesc));
        }

        public void ParseHDPartitionPropSecondary(RcpPlusValue value, ushort numDesc)
        {
            HDPartitionPropSecondary[numDesc] = value.GetByteArray(numDesc);
        }

        public void ParseHDPartitionFileInfo(RcpPlusValue value, ushort numDesc)
        {
            HDPartitionFileInfo[numDesc] = value.GetByteArray(numDesc);
        }

        public void ParseHDRecorderTimetable(RcpPlusValue value, ushort numDesc)
        {
            HDRecorderTimetable[numDesc] = value.GetByteArray(numDesc);
        }

        public void ParseHDAlarmTimetable(RcpPlusValue value, ushort numDesc)
        {
            HDAlarmTimetable[numDesc] = value.GetByteArray(numDesc);
        }

        public void ParseSpanPartitionPropAlarm(RcpPlusValue value, ushort numDesc)
        {
            SpanPartitionPropAlarm[numDesc] = value.GetByteArray(numDesc);
        }

        public void Dispose()
        {
            HDPartitionProp.Clear();
            HDPartitionPropSecondary.Clear();
            HDPartitionFileInfo.Clear();
            HDRecorderTimetable.Clear();
            HDAlarmTimetable.Clear();
            SpanPartitionPropAlarm.Clear();
        }
    }
}
