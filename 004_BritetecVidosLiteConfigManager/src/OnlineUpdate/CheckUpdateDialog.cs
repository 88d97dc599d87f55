/*
 * The window of the online update check (CheckUpdate.CheckNow / Finished). ShowInstance shows the
 * one window for a CheckUpdate run; it follows the run's checkUpdateResult event and lists the
 * released files (name, version, address, release note) once the result is in.
 */
using System;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.OnlineUpdate
{
    public class CheckUpdateDialog : Form
    {
        private static CheckUpdateDialog s_instance;
        private readonly TextBox m_text;
        private CheckUpdate m_check;

        private CheckUpdateDialog()
        {
            Text = "Check for updates";
            Width = 600;
            Height = 400;
            m_text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
            Controls.Add(m_text);
            FormClosed += (s, e) => { Attach(null); s_instance = null; };
        }

        public static void ShowInstance(CheckUpdate checkUpdate)
        {
            // Finished calls this from the HTTP callback: the window is made on the UI thread.
            Form ui = s_instance ?? (Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null);
            if (ui != null && ui.InvokeRequired)
            {
                ui.BeginInvoke(new Action(() => ShowInstance(checkUpdate)));
                return;
            }
            if (s_instance == null)
                s_instance = new CheckUpdateDialog();
            s_instance.Attach(checkUpdate);
            s_instance.Show();
            s_instance.BringToFront();
        }

        private void Attach(CheckUpdate checkUpdate)
        {
            if (m_check != null)
                m_check.checkUpdateResult -= OnResult;
            m_check = checkUpdate;
            if (m_check == null)
                return;
            m_check.checkUpdateResult += OnResult;
            m_text.Text = "Checking for updates...";
            if (m_check.FileInfoList.Count > 0)
                ShowResult(CheckUpdateStatus.UpdateAvailable);
        }

        private void OnResult(CheckUpdateStatus status)
        {
            if (InvokeRequired)
                BeginInvoke(new Action(() => ShowResult(status)));
            else
                ShowResult(status);
        }

        private void ShowResult(CheckUpdateStatus status)
        {
            string text = status.ToString() + Environment.NewLine;
            foreach (StoreFileInfo info in m_check.FileInfoList)
                text += Environment.NewLine + info.Name + " " + info.Version + Environment.NewLine + info.URL + Environment.NewLine + info.ReleaseNote + Environment.NewLine;
            m_text.Text = text;
        }
    }
}
