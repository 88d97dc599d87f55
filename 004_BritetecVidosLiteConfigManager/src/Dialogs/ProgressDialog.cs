/*
 * A small window with a text, a
 * progress bar and a Cancel button (its result is Cancel). Callers own their instance (CSV export),
 * or share the one Instance, which KillDialog closes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class ProgressDialog : Form
    {
        /// <summary>
        /// Shared by Instance and KillDialog. Instances that callers create themselves are not kept
        /// here.
        /// </summary>
        private static ProgressDialog s_instance;

        private readonly Label m_label;
        private readonly ProgressBar m_progressBar;

        public ProgressDialog() : this(string.Empty, string.Empty)
        {
        }

        public ProgressDialog(string caption, string text)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 110);

            m_label = new Label { Text = text, Location = new Point(12, 10), Size = new Size(336, 20) };
            m_progressBar = new ProgressBar { Location = new Point(12, 36), Size = new Size(336, 20) };
            // Shown with ShowDialog, a click ends the dialog with Cancel. Callers can also handle
            // ButtonCancel.Click.
            ButtonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, 70), Size = new Size(75, 26) };
            CancelButton = ButtonCancel;
            Controls.AddRange(new Control[] { m_label, m_progressBar, ButtonCancel });
        }

        /// <summary>The shared dialog (a new one after the last was closed).</summary>
        public static ProgressDialog Instance
        {
            get
            {
                // A closed or disposed dialog is replaced, so callers always get a usable window.
                if (s_instance == null || s_instance.IsDisposed)
                    s_instance = new ProgressDialog();
                return s_instance;
            }
        }

        /// <summary>Closes the shared dialog.</summary>
        public static void KillDialog()
        {
            // The field is cleared first, so the next Instance call builds a new dialog even while
            // disposal is still queued.
            ProgressDialog dialog = s_instance;
            s_instance = null;
            if (dialog == null || dialog.IsDisposed)
                return;
            // The dialog is disposed on the thread that owns its handle; from any other thread,
            // the disposal is queued with BeginInvoke.
            if (dialog.InvokeRequired)
                dialog.BeginInvoke(new MethodInvoker(dialog.Dispose));
            else
                dialog.Dispose();
        }

        public Button ButtonCancel { get; }

        public string DisplayText
        {
            get { return m_label.Text; }
            set { m_label.Text = value; }
        }

        public int Minimum
        {
            get { return m_progressBar.Minimum; }
            set { m_progressBar.Minimum = value; }
        }

        public int Maximum
        {
            get { return m_progressBar.Maximum; }
            set { m_progressBar.Maximum = value; }
        }

        /// <summary>Progress value, kept within Minimum..Maximum.</summary>
        public int Value
        {
            get { return m_progressBar.Value; }
            // The value is clamped because ProgressBar throws for values outside its range: with
            // Minimum 0 and Maximum 100, 130 becomes 100 and -5 becomes 0.
            set { m_progressBar.Value = System.Math.Max(Minimum, System.Math.Min(Maximum, value)); }
        }
    }
}
