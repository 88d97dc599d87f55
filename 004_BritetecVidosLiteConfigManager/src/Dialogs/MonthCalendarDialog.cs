/*
 * Lets the user pick a date or a range of dates on a month calendar, with OK and Cancel buttons.
 * The caller sets up MonthCalendar (limits, selection count) and reads its selection after OK.
 */
using System.Windows.Forms;
using Button = Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class MonthCalendarDialog : Form
    {
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("MonthCalendarDialog", text);
        }

        public MonthCalendarDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;
            MonthCalendar = new MonthCalendar { Location = new System.Drawing.Point(8, 8) };
            Button ok = new Button { Text = tr("OK"), DialogResult = DialogResult.OK, Size = new System.Drawing.Size(100, 30) };
            Button cancel = new Button { Text = tr("Cancel"), DialogResult = DialogResult.Cancel, Size = new System.Drawing.Size(100, 30) };
            ClientSize = new System.Drawing.Size(MonthCalendar.Width + 16 < 224 ? 224 : MonthCalendar.Width + 16, MonthCalendar.Height + 56);
            ok.Location = new System.Drawing.Point(ClientSize.Width - 212, MonthCalendar.Bottom + 10);
            cancel.Location = new System.Drawing.Point(ClientSize.Width - 108, MonthCalendar.Bottom + 10);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { MonthCalendar, ok, cancel });
        }

        public MonthCalendar MonthCalendar { get; }
    }
}
