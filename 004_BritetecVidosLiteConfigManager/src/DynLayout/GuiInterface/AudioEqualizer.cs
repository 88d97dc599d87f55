/*
 * One row of
 * the 14 audio equalizer bands of the audio alarm page, as a slider per band (0-255). The trigger
 * row also has a check box per band (band on/off), shows the live level of each band and marks
 * the bands whose alarm flag is set; the sensitivity row has sliders only. UpdateConfig writes the
 * row's values into an audio processor configuration (a band switched off gets trigger level 0).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GuiInterface
{
    public class AudioEqualizer : UserControl
    {
        public class Item
        {
            public byte Value { get; set; }
            public bool Multiple { get; set; }
        }

        private readonly bool m_trigger;
        private readonly List<TrackBar> m_sliders = new List<TrackBar>();
        private readonly List<CheckBox> m_checks = new List<CheckBox>();
        private readonly List<ProgressBar> m_levels = new List<ProgressBar>();
        private readonly Label m_average = new Label { Dock = DockStyle.Bottom, Height = 16 };
        private bool m_updating;
        private int m_flags;

        public event EventHandler OnCheckChanged;
        /// <summary>A band's value was changed: (new value, band).</summary>
        public event Action<int, int> OnValueChanged;

        public AudioEqualizer(string name, bool trigger)
        {
            Name = name;
            m_trigger = trigger;
            Height = trigger ? 180 : 140;
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = AudioAlarm.BandsCount, RowCount = trigger ? 3 : 1 };
            // the sliders take the row's height; the trigger row's check boxes and live levels take their own
            if (trigger)
                table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            if (trigger)
                table.RowStyles.Add(new RowStyle(SizeType.Absolute, 12));
            for (int band = 0; band < AudioAlarm.BandsCount; band++)
            {
                int b = band;
                Items.Add(new Item());
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / AudioAlarm.BandsCount));
                var slider = new TrackBar { Orientation = Orientation.Vertical, Minimum = 0, Maximum = 255, TickStyle = TickStyle.None, Dock = DockStyle.Fill };
                slider.ValueChanged += (s, e) =>
                {
                    if (m_updating) return;
                    Items[b].Value = (byte)slider.Value;
                    Items[b].Multiple = false;
                    OnValueChanged?.Invoke(slider.Value, b);
                };
                m_sliders.Add(slider);
                if (trigger)
                {
                    var check = new CheckBox { ThreeState = false, Dock = DockStyle.Fill };
                    check.CheckedChanged += (s, e) => { if (!m_updating) OnCheckChanged?.Invoke(this, e); };
                    m_checks.Add(check);
                    table.Controls.Add(check, band, 0);
                    table.Controls.Add(slider, band, 1);
                    var level = new ProgressBar { Maximum = 255, Dock = DockStyle.Fill, Height = 8 };
                    m_levels.Add(level);
                    table.Controls.Add(level, band, 2);
                }
                else
                    table.Controls.Add(slider, band, 0);
            }
            Controls.Add(table);
            Controls.Add(m_average);
        }

        public List<Item> Items { get; } = new List<Item>();

        /// <summary>Band on/off of the trigger row.</summary>
        public CheckState[] CheckState
        {
            get { return m_checks.Select(c => c.CheckState).ToArray(); }
            set
            {
                m_updating = true;
                for (int i = 0; i < m_checks.Count && i < value.Length; i++)
                    m_checks[i].CheckState = value[i];
                m_updating = false;
            }
        }

        /// <summary>Alarm flags, one bit per band (bit 0 = band 0): a band in alarm is shown red.</summary>
        public int Flags
        {
            get { return m_flags; }
            set
            {
                m_flags = value;
                for (int i = 0; i < m_checks.Count; i++)
                    m_checks[i].BackColor = (value & (1 << i)) != 0 ? Color.Red : SystemColors.Control;
            }
        }

        /// <summary>Live levels of the bands.</summary>
        public byte[] Levels
        {
            set
            {
                for (int i = 0; i < m_levels.Count && i < value.Length; i++)
                    m_levels[i].Value = value[i];
            }
        }

        /// <summary>Shows the items' values on the sliders and the average value of the bands set.</summary>
        public void CalcAverageTriggerLevel()
        {
            m_updating = true;
            for (int i = 0; i < Items.Count; i++)
                m_sliders[i].Value = Items[i].Value;
            m_updating = false;
            var set = Items.Where(x => !x.Multiple && x.Value > 0).ToList();
            m_average.Text = set.Count > 0 ? string.Format("Ø {0}", (int)set.Average(x => x.Value)) : "";
        }

        public void UpdateConfig(ConfAuprocConfig config)
        {
            byte[] target = m_trigger ? config.TriggerLevels : config.Sensitivities;
            for (int i = 0; i < Items.Count; i++)
            {
                if (m_trigger && m_checks[i].CheckState == System.Windows.Forms.CheckState.Unchecked)
                    target[i] = 0;
                else if (!Items[i].Multiple && !(m_trigger && m_checks[i].CheckState == System.Windows.Forms.CheckState.Indeterminate))
                    target[i] = Items[i].Value;
            }
        }

        public override string ToString()
        {
            return string.Join(";", Items.Select(x => x.Multiple ? "-" : x.Value.ToString()));
        }
    }
}
