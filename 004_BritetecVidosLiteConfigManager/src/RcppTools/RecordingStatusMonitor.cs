/*
 * The recording-status displays that are open (each one a RecordingStatusLogic) and the trigger
 * that makes them read again: a device reports a started recording (RcppDevice
 * OnRecordingManagerStatusChanged) and CheckStatus polls every display that shows that device.
 * A display registers its logic while it is shown.
 */
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public static class RecordingStatusMonitor
    {
        private static readonly Dictionary<RecordingStatusLogic, IEnumerable<string>> s_logics = new Dictionary<RecordingStatusLogic, IEnumerable<string>>();

        /// <summary>Registers a display's logic with the URL IDs of the devices it shows.</summary>
        public static void Register(RecordingStatusLogic logic, IEnumerable<string> deviceUrlIds)
        {
            lock (s_logics)
                s_logics[logic] = deviceUrlIds.ToList();
        }

        public static void Unregister(RecordingStatusLogic logic)
        {
            lock (s_logics)
                s_logics.Remove(logic);
        }

        public static void CheckStatus(string deviceUrlId)
        {
            List<RecordingStatusLogic> logics;
            lock (s_logics)
                logics = s_logics.Where(kv => kv.Value.Contains(deviceUrlId)).Select(kv => kv.Key).ToList();
            foreach (RecordingStatusLogic logic in logics)
                logic.CheckStatus();
        }
    }
}
