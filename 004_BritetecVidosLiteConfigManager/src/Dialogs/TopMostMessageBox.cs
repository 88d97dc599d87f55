/*
 * A message box that stays above
 * every other window, also when the program has no visible window of its own (start-up, logging,
 * background jobs). Without an owner it is shown over a hidden top-most helper window.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public static class TopMostMessageBox
    {
        public static DialogResult Show(string text)
        {
            return Show(text, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.None, null);
        }

        public static DialogResult Show(string text, string caption)
        {
            return Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, null);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            return Show(text, caption, buttons, MessageBoxIcon.None, null);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(text, caption, buttons, icon, null);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, IWin32Window owner)
        {
            if (owner != null)
                return MessageBox.Show(owner, text, caption, buttons, icon);

            using (Form topMost = new Form())
            {
                topMost.TopMost = true;
                topMost.ShowInTaskbar = false;
                topMost.FormBorderStyle = FormBorderStyle.None;
                topMost.StartPosition = FormStartPosition.CenterScreen;
                topMost.Size = new System.Drawing.Size(1, 1);
                topMost.Opacity = 0;
                topMost.Show();
                topMost.Activate();
                return MessageBox.Show(topMost, text, caption, buttons, icon);
            }
        }
    }
}
