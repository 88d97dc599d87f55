/*
 * More basic controls of the
 * layouts: "slider" (attributes minval, maxval), "datetime" (value as "yyyy-MM-dd HH:mm:ss" or
 * seconds since 1970) and the link label of dialogs and pages (HyperLink is the address it opens).
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Backs the layout "slider" with a TrackBar that has no tick marks. Values are read and
    /// written as invariant-culture integers.
    /// </summary>
    public class DynSlider : DynValueControl<TrackBar>
    {
        private static ClassInfo m_classInfo;

        public static IDynControl CreateDynControl(Attributes a) { return new DynSlider(); }

        public static ClassInfo GetClassInfo()
        {
            // The ClassInfo is built on the first call and reused after that, so every DynSlider
            // shares one. Its createWebControl makes the grid view build a WebDynSlider instead.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo("slider", CreateDynControl) { createWebControl = WebDynSlider.CreateDynControl };
            }
            return m_classInfo;
        }

        public DynSlider() : base(new TrackBar { Width = 200, TickStyle = TickStyle.None })
        {
            DControl.ValueChanged += OnUserChanged;
        }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        public override string ValueString
        {
            get { return DControl.Value.ToString(CultureInfo.InvariantCulture); }
            set
            {
                int v;
                // Text that is not an invariant integer leaves the slider unchanged. Numbers are
                // clamped because TrackBar.Value throws outside Minimum..Maximum. For example,
                // with a range of 0..10, "25" shows 10 and "-3" shows 0.
                if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                    SetShown(() => DControl.Value = Math.Min(DControl.Maximum, Math.Max(DControl.Minimum, v)));
            }
        }

        public override void SetAttribute(string key, string val)
        {
            // The base class handles the shared attributes first. These two bounds are parsed in
            // the current culture, and a value that does not parse leaves the bound as it was.
            base.SetAttribute(key, val);
            int n;
            if (key == "minval" && int.TryParse(val, out n)) DControl.Minimum = n;
            if (key == "maxval" && int.TryParse(val, out n)) DControl.Maximum = n;
        }
    }

    /// <summary>
    /// Backs the layout "datetime" with a DateTimePicker. ValueString writes back in whichever form
    /// the last value arrived in.
    /// </summary>
    public class DynDateTime : DynValueControl<DateTimePicker>, IDynDateTimePicker
    {
        private const string Format = "yyyy-MM-dd HH:mm:ss";
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static ClassInfo m_classInfo;
        /// <summary>
        /// Set by every ValueString assignment. It is false until the first one, so reads start in
        /// the formatted form.
        /// </summary>
        private bool m_seconds;

        public static IDynControl CreateDynControl(Attributes a) { return new DynDateTime(); }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo("datetime", CreateDynControl);
            }
            return m_classInfo;
        }

        /// <summary>A text that a check of the time tells.</summary>
        public class TimeMessage
        {
            public TimeMessage(string message) { Message = message; }
            public string Message { get; private set; }
        }

        /// <summary>How far a device's clock may differ from this computer's before it is shown as inconsistent.</summary>
        public static readonly TimeSpan MaxTimeOffset = TimeSpan.FromMinutes(5);

        /// <summary>
        /// The translated text is fetched once, when the class is first initialised.
        /// </summary>
        public static readonly TimeMessage s_inconstentTime =
            new TimeMessage(DynLayoutTools.tr("DynDateTime", "The time of the device differs from the time of this computer."));

        /// <summary>True when time (UTC when utc is set, else local) is more than MaxTimeOffset away from now.</summary>
        public static bool CheckTimeOffset(DateTime time, bool utc)
        {
            DateTime now = utc ? DateTime.UtcNow : DateTime.Now;
            // Duration makes the check symmetric, and the comparison is strict. A device six
            // minutes ahead or behind gives true; exactly five minutes gives false.
            return (time - now).Duration() > MaxTimeOffset;
        }

        public DynDateTime() : base(new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = Format, Width = 200 })
        {
            DControl.ValueChanged += OnUserChanged;
        }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        public DateTime Value
        {
            get { return DControl.Value; }
            set { DControl.Value = value; }
        }

        /// <summary>As read: seconds since 1970 stay seconds, other values are written as yyyy-MM-dd HH:mm:ss.</summary>
        public override string ValueString
        {
            get
            {
                // The shown value is converted to UTC before the epoch is subtracted, and the cast
                // drops fractional seconds. For example, a value whose UTC time is 1970-01-01
                // 00:01:30.7 gives "90".
                return m_seconds
                    ? ((long)(DControl.Value.ToUniversalTime() - Epoch).TotalSeconds).ToString(CultureInfo.InvariantCulture)
                    : DControl.Value.ToString(Format, CultureInfo.InvariantCulture);
            }
            set
            {
                long seconds;
                DateTime d;
                // Integer text counts as seconds since the epoch and is shown in local time.
                // m_seconds is updated even when the text is then rejected as a date, so a
                // rejected value switches later reads to the formatted form.
                m_seconds = long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds);
                if (m_seconds) d = Epoch.AddSeconds(seconds).ToLocalTime();
                else if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return;
                SetShown(() => DControl.Value = d);
            }
        }
    }

    /// <summary>
    /// A LinkLabel that also carries read-only and status settings alongside the address it opens.
    /// </summary>
    public class DynLinkLabelControl : LinkLabel
    {
        public string HyperLink { get; set; }
        public bool ReadOnly { get; set; }
        public ControlStatus Status { get; set; }
    }
}
