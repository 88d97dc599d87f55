/*
 * The program's text box. Besides
 * the Windows Forms text box it carries a label, a watermark shown while it is empty, buttons at its
 * right end (AddButton; a click raises ButtonClicked), a minimum length (shorter text shows the
 * error status), optional trimming when the user leaves it, and a status (error/warning colour;
 * TextStyle.WarningRect reserves the area for it), a border that can be hidden and a back colour
 * that can be forced.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Icons;
using ButtonInfo = Britetec.VidosLite.ConfigManager.Controls.ButtonInfo;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
    public class TextBox : System.Windows.Forms.TextBox, IIxdalinControl, IStatus
    {
        public enum TextStyle
        {
            Standard,
            WarningRect
        }

        private const int EM_SETCUEBANNER = 0x1501;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

        private readonly IxdalinStyle m_style;
        private readonly TextStyle m_textStyle;
        private readonly ToolTip m_toolTip = new ToolTip() { ShowAlways = true };
        private ControlStatus m_status = ControlStatus.Default;
        private string m_watermark;
        private Color m_forcedBackColor = Color.Empty;

        public event Action<ButtonInfo> ButtonClicked;

        public IxdalinStyle Style => m_style;

        public string Label { get; set; }

        public bool HasStatusArea => m_textStyle == TextStyle.WarningRect;

        public ControlStatus Status => m_status;

        public int MinLength { get; set; }

        /// <summary>Shows or hides the box's border.</summary>
        public bool BorderVisible
        {
            get { return BorderStyle != BorderStyle.None; }
            set { BorderStyle = value ? BorderStyle.Fixed3D : BorderStyle.None; }
        }

        /// <summary>A back colour kept also when read-only or without status (Color.Empty: the usual one).</summary>
        public Color ForcedBackColor
        {
            get { return m_forcedBackColor; }
            set { m_forcedBackColor = value; BackColor = value.IsEmpty ? SystemColors.Window : value; }
        }

        /// <summary>Removes leading and trailing blanks when the user leaves the box.</summary>
        public bool Trim { get; set; }

        public string Watermark
        {
            get { return m_watermark; }
            set
            {
                m_watermark = value;
                if (IsHandleCreated && Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    SendMessage(Handle, EM_SETCUEBANNER, IntPtr.Zero, value ?? string.Empty);
                }
            }
        }

        public TextBox() : this(TextStyle.Standard)
        {
        }

        public TextBox(TextStyle textStyle)
        {
            m_textStyle = textStyle;
            m_style = new IxdalinStyle(this, IxdalinStyle.Size.Tiny);
        }

        public void AddButton(ButtonInfo info)
        {
            System.Windows.Forms.Button button = new System.Windows.Forms.Button
            {
                Image = IconManager.GetImageFromIxdalinFont(info.Icon, Math.Max(8, ClientSize.Height - 2)),
                Dock = DockStyle.Right,
                Width = ClientSize.Height,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Default
            };
            button.FlatAppearance.BorderSize = 0;
            if (!string.IsNullOrEmpty(info.ToolTip))
            {
                m_toolTip.SetToolTip(button, info.ToolTip);
            }
            button.Click += (s, e) => ButtonClicked?.Invoke(info);
            Controls.Add(button);
        }

        public void SetDisplayStatus(ControlStatus state, string message)
        {
            // A box that shows no colour keeps its own back colour (read-only boxes are grey); a cleared mark gives it back.
            bool coloured = (m_status & (ControlStatus.Error | ControlStatus.Warning)) != 0 || !m_forcedBackColor.IsEmpty;
            m_status = state;
            m_toolTip.SetToolTip(this, message);
            if (coloured || (state & (ControlStatus.Error | ControlStatus.Warning)) != 0)
                BackColor = (state & ControlStatus.Error) != 0 ? Color.MistyRose
                    : (state & ControlStatus.Warning) != 0 ? Color.LightYellow
                    : m_forcedBackColor;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (m_watermark != null)
            {
                Watermark = m_watermark;
            }
        }

        protected override void OnLeave(EventArgs e)
        {
            if (Trim && Text != Text.Trim())
            {
                Text = Text.Trim();
            }
            base.OnLeave(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            if (MinLength > 0)
            {
                bool tooShort = Text.Length < MinLength;
                if (tooShort || (m_status & ControlStatus.Error) != 0)
                {
                    SetDisplayStatus(tooShort ? ControlStatus.Error : ControlStatus.Default,
                        tooShort ? string.Format(Translator.Translate("TextBox", "At least {0} characters"), MinLength) : null);
                }
            }
            base.OnTextChanged(e);
        }
    }
}
