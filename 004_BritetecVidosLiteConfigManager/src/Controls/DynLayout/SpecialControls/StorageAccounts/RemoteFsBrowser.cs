/*
 * Stand-in: the browser of the folders of a device's remote storage account (FTP server, Dropbox).
 * Browsing a remote storage service is not rebuilt: the dialog says so and takes the folder path
 * typed by the user.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageAccounts
{
    public class RemoteFsBrowser : Form
    {
        private readonly TextBox m_path = new TextBox { Dock = DockStyle.Top };

        public RemoteFsBrowser(ushort account, ConfAccountSettingsTypeEn type, IDevice device)
        {
            Text = string.Format("{0} account {1}", type, account);
            Width = 400;
            Height = 150;
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(okButton);
            Controls.Add(m_path);
            Controls.Add(new Label { Text = "Browsing the remote storage is not available; enter the folder path.", Dock = DockStyle.Top, Height = 40 });
            AcceptButton = okButton;
        }

        public string Path
        {
            get { return m_path.Text; }
        }
    }
}
