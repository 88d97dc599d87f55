/*
 * Byte-packed structs for recording status records; Pack 1 removes all padding, so each field sits
 * at a fixed byte offset.
 */
using System;
using System.Runtime.InteropServices;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice
{
    /// <summary>
    /// Packed size is 4 + 1 + 1 + 2 = 8 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    unsafe public struct CurrentRecordingSpan
    {
        public UInt32 m_IP;
        public Byte m_TargetIndex;
        public Byte m_Lun;
        public UInt16 m_SpanIndex;
    };

    /// <summary>
    /// Packed size is 4 bytes of small fields, 8 for the span, 6 × 4 for the UInt32 fields and 2 ×
    /// 8 for the counters: 52 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    unsafe public struct RecordingStatusStruct
    {
        public Byte m_Camera;
        public Byte m_RecordingIndex;
        public Byte m_Status;
        public Byte m_Error;
        public CurrentRecordingSpan m_currentRecordingSpan;
        public UInt32 m_Reserved;
        public UInt32 m_Datarate;
        public UInt32	m_PacketAllocNoWait;	// ms
        public UInt32	m_PacketAllocWait;	    // ms
        public UInt32	m_PacketAllocFailed;	// requests
        public UInt32	m_RecentTimePeriod;	    // ms
        public UInt64	m_PacketsRecorded;      // packets
        public UInt64	m_PacketsLost;          // packets
    };
}
