/*
 * Base of the program's dialogs: a
 * title line at the top with a divider below it (m_dividerY is where the dialog's own controls may
 * start) and the start position of dialogs, centred on the main window (SetStartPosition).
 */
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Label = Britetec.VidosLite.ConfigManager.Design.GalvoBex.Label;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class IxdalinDialog : IxdalinForm
    {
        protected static readonly int REM_1_5 = WinUtil.REM_1_5;

        private readonly Label m_title;

        /// <summary>Bottom of the title line; the divider is drawn here.</summary>
        protected int m_dividerY;

        public string Title
        {
            get { return m_title.Text; }
            set
            {
                m_title.Text = value;
                Text = value;
            }
        }

        public IxdalinDialog()
        {
            m_title = new Label
            {
                AutoSize = false,
                Location = new Point(REM_1_5, WinUtil.REM_1),
                Height = WinUtil.REM_2,
                Width = ClientSize.Width - 2 * REM_1_5,
                Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right,
                Font = new Font(Font.FontFamily, Font.Size * 1.5f, FontStyle.Bold),
            };
            Controls.Add(m_title);
            m_dividerY = m_title.Bottom + WinUtil.REM_0_5;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen pen = new Pen(IxdalinColors2.IxdalinLightGray))
            {
                e.Graphics.DrawLine(pen, REM_1_5, m_dividerY, ClientSize.Width - REM_1_5, m_dividerY);
            }
        }

        /// <summary>Centres the form on the main window (on the screen while there is none).</summary>
        public static void SetStartPosition(Form form)
        {
            Form main = GlobalState.Instance.MainWindow;
            if (main == null || !main.Visible || main == form)
            {
                form.StartPosition = FormStartPosition.CenterScreen;
                return;
            }
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(main.Left + (main.Width - form.Width) / 2, main.Top + (main.Height - form.Height) / 2);
        }
    }
}
