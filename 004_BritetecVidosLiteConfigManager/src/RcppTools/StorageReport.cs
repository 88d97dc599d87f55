namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// The device's storage report
    /// (CPP_STORAGE_COMPLETE_REPORT) as RcppDevice last received it. LowerV250 tells that the
    /// firmware sends the shorter layout of firmware before 2.50.
    /// </summary>
    public class StorageReport
    {
        public bool LowerV250 { get; set; }

        /// <summary>the report as received</summary>
        public byte[] Data { get; private set; }

        public void Set(byte[] arr)
        {
            Data = arr;
        }
    }
}
