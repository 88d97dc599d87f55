/*
 * The weekly scene-mode schedule of a device, kept as the device's event script: one line
 * "day hh:mm mode" for each change of scene mode (day 0 = Sunday, as in HDRecordSchedule). The
 * schedule is read from the script the device sent (or, without a script, filled with the
 * device's current scene mode); EventScript writes the current schedule back as a script.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class SceneModeSchedule : HDRecordSchedule
    {
        private const int UnitsPerDay = HDRecordScheduleItem.BytesCount * 2;

        public SceneModeSchedule(string eventScript, ushort sceneMode)
            : base(null)
        {
            OrginalEventScript = eventScript ?? string.Empty;
            var changes = new SortedDictionary<int, byte>();
            foreach (string line in OrginalEventScript.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = line.Trim().Split(' ');
                if (parts.Length == 3 && int.TryParse(parts[0], out int day) && day >= 0 && day < 7 &&
                    TimeSpan.TryParseExact(parts[1], "hh\\:mm", CultureInfo.InvariantCulture, out TimeSpan time) &&
                    byte.TryParse(parts[2], out byte mode))
                {
                    changes[day * UnitsPerDay + (int)time.TotalMinutes / 15] = mode;
                }
            }
            byte current = changes.Count > 0 ? changes.Last().Value : (byte)sceneMode;
            for (int unit = 0; unit < 7 * UnitsPerDay; unit++)
            {
                if (changes.TryGetValue(unit, out byte mode))
                    current = mode;
                Schedule[unit / UnitsPerDay].SetEntry(unit % UnitsPerDay, current);
            }
        }

        public string OrginalEventScript { get; }

        public string EventScript
        {
            get
            {
                byte[] week = GetOneBytePerValueRepresentation();
                StringBuilder script = new StringBuilder();
                for (int unit = 0; unit < week.Length; unit++)
                {
                    if (unit == 0 || week[unit] != week[unit - 1])
                        script.AppendFormat("{0} {1:D2}:{2:D2} {3}\n", unit / UnitsPerDay, unit % UnitsPerDay / 4, unit % 4 * 15, week[unit]);
                }
                return script.ToString();
            }
        }

        /// <summary>The scene modes the week uses, in order of first use.</summary>
        public List<byte> UsedModes
        {
            get { return GetOneBytePerValueRepresentation().Distinct().ToList(); }
        }
    }
}
