/*
 * Tracks alarm states reported by camera devices and shows them on picture boxes and labels
 * supplied from outside. A caller plugs the UI elements in through write-only properties, calls
 * Init with the cameras to reset each one to OFF, then feeds device values to Set, which
 * dispatches by opcode. VCA input states are stored per camera and folded into one overall alarm
 * label, while the detail images reflect only the latest value's flag bits. Motion alarm values
 * and the reference image countdown update their label directly.
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.VdnAppearance;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public class AlarmStateHandler
    {
        internal enum State { OFF, ON, ERROR };
        private DynPictureBox? m_labelAlarm = null;
        private System.Windows.Forms.PictureBox? m_pictureBoxGlobalChange = null;
        private System.Windows.Forms.PictureBox? m_pictureBoxUseReference = null;
        private System.Windows.Forms.PictureBox? m_pictureBoxToBright = null;
        private System.Windows.Forms.PictureBox? m_pictureBoxToDark = null;
        private System.Windows.Forms.PictureBox? m_pictureBoxToNoisy = null;
        private System.Windows.Forms.Label? m_labelSecondsToAlarm = null;

        /// <summary>
        /// Latest state per camera; only cameras added by Init are tracked, and values for any
        /// other camera do not change the stored states.
        /// </summary>
        private Dictionary<Camera, State> m_alarmState = new();

        public DynPictureBox? LabelAlarm
        {
            set { m_labelAlarm = value; }
        }
        public System.Windows.Forms.PictureBox? PictureBoxGlobalChange
        {
            set { m_pictureBoxGlobalChange = value; }
        }
        public System.Windows.Forms.PictureBox? PictureBoxUseReference
        {
            set { m_pictureBoxUseReference = value; }
        }
        public System.Windows.Forms.PictureBox? PictureBoxToBright
        {
            set { m_pictureBoxToBright = value; }
        }
        public System.Windows.Forms.PictureBox? PictureBoxToDark
        {
            set { m_pictureBoxToDark = value; }
        }
        public System.Windows.Forms.PictureBox? PictureBoxToNoisy
        {
            set { m_pictureBoxToNoisy = value; }
        }
        public System.Windows.Forms.Label? LabelSecondsToAlarm
        {
            set { m_labelSecondsToAlarm = value; }
        }

        /// <summary>
        /// Translates UI text using the runtime class name as the translation context.
        /// </summary>
        string tr(string text)
        {
            return Translator.Translate(this.GetType().Name, text);
        }

        /// <summary>
        /// Clears all stored states and sets each camera to OFF; a camera listed twice keeps a
        /// single OFF entry.
        /// </summary>
        public void Init(IEnumerable<Resources.Devices.ISubDevice> keys)
        {
            m_alarmState.Clear();
            foreach (Camera key in keys)
            {
                if (m_alarmState.ContainsKey(key))
                {
                    m_alarmState[key] = State.OFF;
                }
                else
                {
                    m_alarmState.Add(key, State.OFF);
                }
            }
        }

        /// <summary>
        /// Opcodes other than these three are ignored; only vca_in_state uses the camera key.
        /// </summary>
        public void Set(OpCode opcode, object? val, Resources.Devices.Camera key)
        {
            switch (opcode)
            {
                case OpCode.vca_in_state:
                    SetAlarmStateViproc(val, key);
                    break;
                case OpCode.motionalarm_state:
                    SetAlarmStateMotionAlarm(val);
                    break;
                case OpCode.referenceimagecheck_state:
                    SetReferenceImageCheckInfoMessage(val);
                    break;
            }
        }

        void SetAlarmStateViproc(object? val, Resources.Devices.Camera key)
        {
            if (val == null)
                return;
            var rawValue = (byte[])val;
            if (rawValue == null || rawValue.Length < 2)
                return;

            // Builds a 16-bit big-endian number from the first two bytes; arrays shorter than two
            // bytes were rejected above.
            UInt32 value = ((UInt32)rawValue[0] << 8) + (UInt32)rawValue[1];

            if (m_alarmState.ContainsKey(key))
            {
                // Zero means OFF; otherwise a set 0x80 bit means ERROR and a clear one means ON.
                // Example: bytes 0x41 0x00 give 0x4100, which is nonzero with 0x80 clear, so ON.
                m_alarmState[key] = (value == 0) ? State.OFF : ((value & 0x80) == 0) ? State.ON : State.ERROR;
            }

            // Overall state across all cameras: any ERROR wins at once, else ON if any camera is
            // on, else OFF.
            State overallState = State.OFF;
            foreach (var StateValue in m_alarmState.Values)
            {
                if (StateValue == State.ERROR)
                {
                    overallState = StateValue;
                    break;
                }
                if (StateValue == State.ON)
                    overallState = StateValue;
            }
            if (m_labelAlarm != null)
                SetAlarmLabel(overallState);

            // These images use only the value just received, not the overall state. Bit 0x4000
            // drives GlobalChange, 0x2000 ToBright, 0x1000 ToDark, 0x400 ToNoisy and 0x100
            // UseReference; with 0x4100 only GlobalChange and UseReference get the active image.
            if (m_pictureBoxGlobalChange != null)
                m_pictureBoxGlobalChange.Image = ((value & 0x4000) != 0) ? Appearance.GetImage("Event_24.png") : Appearance.GetImage("EventInactive_24.png");

            if (m_pictureBoxToBright != null)
                m_pictureBoxToBright.Image = ((value & 0x2000) != 0) ? Appearance.GetImage("Event_24.png") : Appearance.GetImage("EventInactive_24.png");

            if (m_pictureBoxToDark != null)
                m_pictureBoxToDark.Image = ((value & 0x1000) != 0) ? Appearance.GetImage("Event_24.png") : Appearance.GetImage("EventInactive_24.png");

            if (m_pictureBoxToNoisy != null)
                m_pictureBoxToNoisy.Image = ((value & 0x400) != 0) ? Appearance.GetImage("Event_24.png") : Appearance.GetImage("EventInactive_24.png");

            if (m_pictureBoxUseReference != null)
                m_pictureBoxUseReference.Image = ((value & 0x100) != 0) ? Appearance.GetImage("Event_24.png") : Appearance.GetImage("EventInactive_24.png");
        }

        /// <summary>
        /// The value is taken as a boolean and sets the label directly, bypassing the per-camera
        /// states.
        /// </summary>
        void SetAlarmStateMotionAlarm(object? val)
        {
            if (val == null)
                return;

            if (m_labelAlarm != null)
                SetAlarmLabel((bool)val ? State.ON : State.OFF);
        }

        /// <summary>
        /// Reassigns the icon only when it differs, then sets the colors, invalidates the control
        /// so it repaints, and puts the translated text under a translated heading in the tooltip.
        /// </summary>
        internal void SetAlarm(string text, string icon, System.Drawing.Color back, System.Drawing.Color fore)
        {
            if (m_labelAlarm!.DControl.Icon != icon)
                m_labelAlarm.DControl.Icon = icon;

            m_labelAlarm.DControl.BackColor = back;
            m_labelAlarm.DControl.ForeColor = fore;
            m_labelAlarm.DControl.Invalidate();
            m_labelAlarm.SetAttribute("tooltip", tr("Alarm status") + ":\r\n" + text);
        }

        internal void SetAlarmLabel(State on)
        {
            if (on == State.ON)
                SetAlarm(tr("On"), "\uE1F6", IxdalinColors2.IxdalinRed, IxdalinColors2.IxdalinWhite);
            else if (on == State.ERROR)
                SetAlarm(tr("Error"), "\uEB09", IxdalinColors2.IxdalinRed, IxdalinColors2.IxdalinWhite);
            else
                SetAlarm(tr("Off"), "\uE1F5", IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinDarkBlue);
        }

        /// <summary>
        /// Walks up the parent chain to the first control whose color is neither Transparent nor
        /// Empty, falling back to ColorScheme.TabPageBackgroundColor past the top.
        /// </summary>
        private System.Drawing.Color GetParentBG(System.Windows.Forms.Control? c)
        {
            if (c == null)
                return ColorScheme.TabPageBackgroundColor;
            if (c.BackColor != System.Drawing.Color.Transparent && c.BackColor != System.Drawing.Color.Empty)
                return c.BackColor;
            return GetParentBG(c.Parent);
        }

        void SetReferenceImageCheckInfoMessage(object? val)
        {
            if (val == null)
                return;
            var rawValue = (byte[])val;
            // Needs at least five bytes; ConvertArray.ToInt16 reads the seconds count starting at
            // offset 3.
            if (rawValue == null || rawValue.Length < 5)
                return;

            var secondsToAlarm = ConvertArray.ToInt16(rawValue, 3);
            if (m_labelSecondsToAlarm != null)
            {
                m_labelSecondsToAlarm.Text = tr("Seconds to alarm:") + " " + secondsToAlarm.ToString();
            }
        }
    }

}
