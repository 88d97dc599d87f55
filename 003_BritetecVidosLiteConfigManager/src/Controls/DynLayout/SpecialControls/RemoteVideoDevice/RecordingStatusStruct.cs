namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice
{

    public struct CurrentRecordingSpan
    {
        public uint m_IP;
        public byte m_TargetIndex;
        public byte m_Lun;
        public ushort m_SpanIndex;
    };

    public struct RecordingStatusStruct
    {

        public byte m_Camera;
        /* Recording index:
         *   0: 1st HD recording
         *   1: 2nd HD recording
         *   2..n: TPVS SD recordings
         */
        public byte m_RecordingIndex;

        /* RF_IDLE            = 0,
         * RF_RECORDING       = 1,
         * RF_PREALARM        = 2,
         * RF_ALARM           = 3,
         * RF_POSTALARM       = 4,
         * RF_AUTOMATIC       = 5,
         * RF_REHEARSAL       = 6,
         * RF_REHEARSAL_ALARM = 7
         */
        public byte m_Status;


        /* RE_NONE         = 0,
         * RE_TARGET_ERROR = 1,
         * RE_PACKET_LOSS  = 2,
         * RE_NET_MONITOR  = 3,
         * RE_LINE_BUSY    = 4,
         * RE_CODEC_BLOCK  = 5,
         * RE_RECORD_ERROR = 6,
         * RE_NOT_ENOUGH_FREE_CAPACITY = 7,
         * HD_RE_NOT_ENOUGH_FREE_CAPACITY = 8,  // Not enough free capacity for HD recording.
         * SD_FLOW_RATE_EXCEEDED = 9,           // Low Data Rate... disabled for DIVAR/BVMS (left for compatibility with version 2.x)
         * RE_JOURNAL_FAILED = 10,              // Journaling was enabled to create new file partitions, but failed.
         */
        public byte m_Error;
        public CurrentRecordingSpan m_currentRecordingSpan;
        public uint m_Reserved;

        public uint m_Datarate;

        // Statistics about packet buffers
        public uint m_PacketAllocNoWait;
        public uint m_PacketAllocWait;
        public uint m_PacketAllocFailed;
        public uint m_RecentTimePeriod;
        public ulong m_PacketsRecorded;
        public ulong m_PacketsLost;
    };
}
