/*
 * Desktop control of the info-message element: draws the item's icon, caption and message and,
 * when the item has a button text, a button that runs its ButtonAction. The page attributes are
 * collected in TmpImi; Init makes them the shown item.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class FormsInfoMessageControl : UserControl, IInfoMessageControl
    {
        /// <summary>
        /// The button is docked to the right and stays hidden until the shown item has a button
        /// text; OnPaint uses its Left edge as the right limit of the message text.
        /// </summary>
        private readonly Button m_button = new Button { Visible = false, AutoSize = true, Dock = DockStyle.Right };
        /// <summary>
        /// Starts as an empty item, so the click handler and OnPaint have an item to read before
        /// Init or the setter runs.
        /// </summary>
        private InfoMessageItem m_item = new InfoMessageItem();

        public FormsInfoMessageControl()
        {
            // Double buffering keeps OnPaint's redraw of icon and text from flickering, and
            // ResizeRedraw repaints on every resize because the message wraps to the current
            // width.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            Height = 60;
            Controls.Add(m_button);
            // The lambda reads m_item at click time, so it runs the action of whichever item is
            // shown then, not the one present at construction; a null ButtonAction does nothing.
            m_button.Click += (s, e) => m_item.ButtonAction?.Invoke();
        }

        /// <summary>
        /// The parent argument is not kept; construction is the same as with the parameterless
        /// constructor.
        /// </summary>
        public FormsInfoMessageControl(IDynControl parent)
            : this()
        {
        }

        /// <summary>
        /// Collects the attributes as the page sets them; nothing of it is shown until Init copies
        /// it into the shown item.
        /// </summary>
        public InfoMessageItem TmpImi { get; set; } = new InfoMessageItem();

        public InfoMessageItem InfoMessageItem
        {
            get { return m_item; }
            set
            {
                // The old item is released before the new one is attached, so later changes to the
                // old item no longer repaint this control; a null value becomes an empty item, and
                // the closing OnItemChanged applies the new item at once because it raises no
                // changed event of its own.
                m_item.m_targetcontrol = null;
                m_item.changed -= OnItemChanged;
                m_item = value ?? new InfoMessageItem();
                m_item.m_targetcontrol = this;
                m_item.changed += OnItemChanged;
                OnItemChanged();
            }
        }

        public void Init()
        {
            // Init shows a fresh copy of TmpImi rather than TmpImi itself, so later edits to
            // TmpImi do not reach the shown item until Init runs again.
            InfoMessageItem item = new InfoMessageItem(TmpImi.Caption, TmpImi.Message, TmpImi.Icon)
            {
                ButtonText = TmpImi.ButtonText,
                ButtonAction = TmpImi.ButtonAction,
                ConfigXML = TmpImi.ConfigXML
            };
            InfoMessageItem = item;
        }

        public void Reset()
        {
            // An empty item has no caption, message or button text, so the button hides and only
            // the icon for the item's default icon value can remain.
            InfoMessageItem = new InfoMessageItem();
        }

        private void OnItemChanged()
        {
            m_button.Text = m_item.ButtonText;
            // A null or "" button text hides the button, which also gives the message the full
            // width up to the control's edge.
            m_button.Visible = !string.IsNullOrEmpty(m_item.ButtonText);
            Invalidate();
        }

        internal static Icon GetIcon(InfoMessageIcon icon)
        {
            // Several icon kinds share one system icon, and Wrench uses the application icon; any
            // other value gives null, so OnPaint draws no icon and starts the text at x 4.
            switch (icon)
            {
                case InfoMessageIcon.Asterix:
                case InfoMessageIcon.Information:
                    return SystemIcons.Information;
                case InfoMessageIcon.Error:
                case InfoMessageIcon.Stop:
                    return SystemIcons.Error;
                case InfoMessageIcon.Exclamation:
                case InfoMessageIcon.Warning:
                case InfoMessageIcon.SecureConnection:
                    return SystemIcons.Warning;
                case InfoMessageIcon.Question:
                case InfoMessageIcon.Help:
                    return SystemIcons.Question;
                case InfoMessageIcon.Wrench:
                    return SystemIcons.Application;
                default:
                    return null;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int left = 4;
            Icon icon = GetIcon(m_item.Icon);
            if (icon != null)
            {
                e.Graphics.DrawIcon(icon, new Rectangle(4, 4, 32, 32));
                // The icon is drawn at 32 px from x 4, so the text starts at 40, leaving a 4 px
                // gap.
                left = 40;
            }
            int right = m_button.Visible ? m_button.Left : Width;
            using (Font bold = new Font(Font, FontStyle.Bold))
            {
                // Caption height is the bold line height plus 2 px, or 0 without a caption so the
                // message starts at the top; with bold height 15, an icon and the button at Left
                // 400, the message box is at (40, 21), 356 wide and 60 - 8 - 17 = 35 high.
                int captionHeight = string.IsNullOrEmpty(m_item.Caption) ? 0 : bold.Height + 2;
                if (captionHeight > 0)
                    TextRenderer.DrawText(e.Graphics, m_item.Caption, bold, new Point(left, 4), ForeColor);
                // WordBreak wraps the message inside that rectangle; text beyond its height is cut
                // off by the rectangle.
                TextRenderer.DrawText(e.Graphics, m_item.Message, Font, new Rectangle(left, 4 + captionHeight, right - left - 4, Height - 8 - captionHeight), ForeColor, TextFormatFlags.WordBreak);
            }
        }
    }

    /// <summary>Web variant: the shown text is the caption and the message.</summary>
    public class WebInfoMessageControl : Controls.Web.Control, IInfoMessageControl
    {
        private InfoMessageItem m_item = new InfoMessageItem();

        public WebInfoMessageControl()
        {
        }

        public WebInfoMessageControl(IDynControl parent)
            : this()
        {
        }

        public InfoMessageItem TmpImi { get; set; } = new InfoMessageItem();

        public InfoMessageItem InfoMessageItem
        {
            get { return m_item; }
            set
            {
                // Same detach-then-attach order as the desktop setter, so only the current item's
                // changes update Text.
                m_item.changed -= OnItemChanged;
                m_item = value ?? new InfoMessageItem();
                m_item.changed += OnItemChanged;
                OnItemChanged();
            }
        }

        public void Init()
        {
            // Shows a fresh copy of TmpImi, so later edits to TmpImi stay unseen until the next
            // Init.
            InfoMessageItem = new InfoMessageItem(TmpImi.Caption, TmpImi.Message, TmpImi.Icon)
            {
                ButtonText = TmpImi.ButtonText,
                ButtonAction = TmpImi.ButtonAction,
                ConfigXML = TmpImi.ConfigXML
            };
        }

        public void Reset()
        {
            InfoMessageItem = new InfoMessageItem();
        }

        private void OnItemChanged()
        {
            // Caption "Note" and message "Saved" give "Note\nSaved"; without a caption only the
            // message is shown.
            Text = string.IsNullOrEmpty(m_item.Caption) ? m_item.Message : m_item.Caption + "\n" + m_item.Message;
        }
    }
}
