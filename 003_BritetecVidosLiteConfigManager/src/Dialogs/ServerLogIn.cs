/*
 * Runs a modal login dialog that lists known configuration servers and returns the chosen server
 * with the entered user name and password. Known servers are listed once each, sorted by DeviceID.
 * Pressing OK raises FormClosing. If the combo text matches a listed server by DeviceID or Name,
 * the dialog closes at once. Otherwise closing is cancelled while a device at the typed address
 * loads its initial values. The load result comes back through InitialValuesReceivedInvoke, which
 * marshals to the UI thread. InitialValuesReceived then checks the device type and closes the
 * dialog with either OK or Abort.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public class ServerLogIn : Form
	{
		/// <summary>
		/// Full caller list, kept undeduplicated; FormClosing matches the typed text against it.
		/// </summary>
		private ArrayList m_serverList;
		private ServerInfo m_selectedServer;
		/// <summary>
		/// Device created only to probe an unlisted address; it stays subscribed to
		/// initialValuesReceived until the callback runs.
		/// </summary>
		private IDevice m_serverDevice;

        private System.Windows.Forms.Label m_labelServer;
        private System.Windows.Forms.ComboBox m_comboBoxServer;
        private System.Windows.Forms.Label m_labelUser;
        private System.Windows.Forms.TextBox m_textBoxUser;
        private System.Windows.Forms.Label m_labelPassword;
        private System.Windows.Forms.TextBox m_textBoxPassword;
        private Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button m_buttonOK;
        private Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button m_buttonCancel;
        private System.ComponentModel.Container components = null;

        public ServerInfo SelectedServer
        {
            get { return m_selectedServer; }
        }

        /// <summary>
        /// Selects the combo entry for a URL, adding an entry when no item text starts with its IP
        /// address.
        /// </summary>
        public Url DefaultServer
        {
            set
            {
                if (value == null || string.IsNullOrEmpty(value.URL))
                {
                    return; // Invalid input, Not default to connect the VIDOS server
                }

                if (value.IpAddress.Length == 0)
                {
                    return; // Invalid input, Not default to connect the VIDOS server
                }

                // FindString is a case-insensitive prefix match, so the first item whose text
                // begins with the IP is taken.
                int FoundStringIndex = m_comboBoxServer.FindString(value.IpAddress);
                if (FoundStringIndex >= 0)
                {
                    m_comboBoxServer.SelectedIndex = FoundStringIndex;

                    Britetec.VidosLite.ConfigManager.Net.ServerInfo serverInfo =
                        (ServerInfo)m_comboBoxServer.SelectedItem;

                    if (serverInfo != null &&
                        serverInfo.Device != null &&
                        value.Port > 0)
                    {
                        ((IDeviceBase)serverInfo.Device).URL.Port = value.Port;
                        return;
                    }
                }
                else
                {
                    ServerInfo serverInfo = new ServerInfo(
                        new RcppDevice(Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.CONFIG_SERVER_ID, "", value));

                    m_comboBoxServer.Items.Add(serverInfo);

                    // Re-enters the setter so the found branch above selects the newly added entry
                    // and applies the port.
                    DefaultServer = value;
                }
            }
        }

        public string DefaultUser
        {
            set
            {
                m_textBoxUser.Text = value;
            }
            get
            {
                return m_textBoxUser.Text;
            }
        }

        /// <summary>
        /// Looks the text up under the "ServerLogIn" translation context.
        /// </summary>
        private string tr(string text)
        {
            return Translator.Translate("ServerLogIn", text);
        }

        public ServerLogIn(ArrayList serverList)
        {
            // Required for WinForms Designer support
            InitializeComponent();
            BackColor = ColorScheme.DialogBackgroundColor;

            Icon = IconManager.CmIcon;
            m_serverList = serverList;
            this.Text = tr("Connect to Server");
            m_labelServer.Text = tr("Server");
            m_labelUser.Text = tr("User");
            m_labelPassword.Text = tr("Password");
            m_buttonOK.Text = tr("OK");
            m_buttonCancel.Text = tr("Cancel");

            CancelButton = m_buttonCancel;
            m_buttonOK.DialogResult = DialogResult.OK;
            m_buttonCancel.DialogResult = DialogResult.Cancel;

            IxdalinDialog.SetStartPosition(this);

            // Keyed by DeviceID, so for duplicate IDs the first entry in serverList is kept and
            // items appear in key order.
            SortedList<string, ServerInfo> sortedServers = new SortedList<string, ServerInfo>();
            foreach (ServerInfo server in serverList)
            {
                if (!sortedServers.ContainsKey(server.DeviceID))
                    sortedServers.Add(server.DeviceID, server);
            }

            foreach (KeyValuePair<string, ServerInfo> entry in sortedServers)
                m_comboBoxServer.Items.Add(entry.Value);

            // Setting SelectedIndex raises SelectedIndexChanged, which enables the OK button that
            // starts disabled; with an empty list OK stays disabled until text is typed.
            if (m_comboBoxServer.Items.Count > 0)
                m_comboBoxServer.SelectedIndex = 0;
        }

        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ServerLogIn));
            this.m_labelServer = new System.Windows.Forms.Label();
            this.m_comboBoxServer = new System.Windows.Forms.ComboBox();
            this.m_labelUser = new System.Windows.Forms.Label();
            this.m_textBoxUser = new System.Windows.Forms.TextBox();
            this.m_labelPassword = new System.Windows.Forms.Label();
            this.m_textBoxPassword = new System.Windows.Forms.TextBox();
            this.m_buttonOK = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.SuspendLayout();
            // 
            // m_labelServer
            // 
            this.m_labelServer.AutoSize = true;
            this.m_labelServer.Location = new System.Drawing.Point(8, 16);
            this.m_labelServer.MaximumSize = new System.Drawing.Size(80, 0);
            this.m_labelServer.Name = "m_labelServer";
            this.m_labelServer.Size = new System.Drawing.Size(38, 13);
            this.m_labelServer.TabIndex = 0;
            this.m_labelServer.Text = "Server";
            // 
            // m_comboBoxServer
            // 
            this.m_comboBoxServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_comboBoxServer.Location = new System.Drawing.Point(96, 16);
            this.m_comboBoxServer.Name = "m_comboBoxServer";
            this.m_comboBoxServer.Size = new System.Drawing.Size(216, 21);
            this.m_comboBoxServer.TabIndex = 0;
            this.m_comboBoxServer.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxServer_SelectedIndexChanged);
            this.m_comboBoxServer.TextChanged += new System.EventHandler(this.m_comboBoxServer_TextChanged);
            // 
            // m_labelUser
            // 
            this.m_labelUser.AutoSize = true;
            this.m_labelUser.Location = new System.Drawing.Point(8, 48);
            this.m_labelUser.MaximumSize = new System.Drawing.Size(80, 0);
            this.m_labelUser.Name = "m_labelUser";
            this.m_labelUser.Size = new System.Drawing.Size(29, 13);
            this.m_labelUser.TabIndex = 2;
            this.m_labelUser.Text = "User";
            // 
            // m_textBoxUser
            // 
            this.m_textBoxUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_textBoxUser.Location = new System.Drawing.Point(96, 48);
            this.m_textBoxUser.Name = "m_textBoxUser";
            this.m_textBoxUser.Size = new System.Drawing.Size(216, 20);
            this.m_textBoxUser.TabIndex = 1;
            this.m_textBoxUser.KeyUp += new System.Windows.Forms.KeyEventHandler(this.m_textBoxUser_KeyUp);
            // 
            // m_labelPassword
            // 
            this.m_labelPassword.AutoSize = true;
            this.m_labelPassword.Location = new System.Drawing.Point(8, 80);
            this.m_labelPassword.MaximumSize = new System.Drawing.Size(80, 0);
            this.m_labelPassword.Name = "m_labelPassword";
            this.m_labelPassword.Size = new System.Drawing.Size(53, 13);
            this.m_labelPassword.TabIndex = 4;
            this.m_labelPassword.Text = "Password";
            // 
            // m_textBoxPassword
            // 
            this.m_textBoxPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_textBoxPassword.Location = new System.Drawing.Point(96, 80);
            this.m_textBoxPassword.Name = "m_textBoxPassword";
            this.m_textBoxPassword.PasswordChar = '*';
            this.m_textBoxPassword.Size = new System.Drawing.Size(216, 20);
            this.m_textBoxPassword.TabIndex = 2;
            this.m_textBoxPassword.KeyUp += new System.Windows.Forms.KeyEventHandler(this.m_textBoxPassword_KeyUp);
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonOK.Enabled = false;
            this.m_buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonOK.Location = new System.Drawing.Point(160, 112);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.Size = new System.Drawing.Size(75, 23);
            this.m_buttonOK.TabIndex = 3;
            this.m_buttonOK.Text = "OK";
            this.m_buttonOK.Click += new System.EventHandler(this.m_buttonOK_Click);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonCancel.Location = new System.Drawing.Point(240, 112);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.m_buttonCancel.TabIndex = 4;
            this.m_buttonCancel.Text = "Cancel";
            // 
            // ServerLogIn
            // 
            this.AcceptButton = this.m_buttonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(322, 144);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOK);
            this.Controls.Add(this.m_textBoxPassword);
            this.Controls.Add(this.m_labelPassword);
            this.Controls.Add(this.m_textBoxUser);
            this.Controls.Add(this.m_labelUser);
            this.Controls.Add(this.m_comboBoxServer);
            this.Controls.Add(this.m_labelServer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServerLogIn";
            this.Text = "Connect to Server";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ServerLogIn_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        /// <summary>
        /// Called when the probe device finishes loading, possibly off the UI thread; BeginInvoke
        /// queues the real handling on the form's thread.
        /// </summary>
        public void InitialValuesReceivedInvoke(IDevice device, bool succeeded)
        {
            if (!IsHandleCreated)
                return; // this can happen if Application.Exit() is called before the DialogShow process has been completed. 

            InitialValuesReceivedDelegate d = new InitialValuesReceivedDelegate(InitialValuesReceived);
            this.BeginInvoke(d, new object[] { device, succeeded });
        }

        private delegate void InitialValuesReceivedDelegate(IDevice device, bool succeeded);

        /// <summary>
        /// Unsubscribes first so a later load on the same device cannot call back into this dialog.
        /// </summary>
        private void InitialValuesReceived(IDevice device, bool succeeded)
        {
            m_serverDevice.RcppDeviceClass.initialValuesReceived -= InitialValuesReceivedInvoke;
            if (!succeeded)
            {
                TopMostMessageBox.Show(tr("Connection to server failed."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                DialogResult = DialogResult.Abort;
                Close();
                return;
            }
            if (!Settings.Settings.ExpertMode &&
                device.Type != Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.CONFIG_SERVER_ID)
            {
                TopMostMessageBox.Show(tr("Invalid server type."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Abort makes FormClosing return early, so this Close goes through instead of
                // starting another probe.
                DialogResult = DialogResult.Abort;
                Close();
                return;
            }

            m_selectedServer = new ServerInfo(device, m_textBoxUser.Text, SecureStringTools.SecureString(m_textBoxPassword.Text, false));
            // On this second close, m_selectedServer is already set, so FormClosing lets the form
            // close without probing again.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Cancel, Abort and any result other than OK skip all checks.
        /// </summary>
        private void ServerLogIn_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK)
                return; // User abort request.

            foreach (ServerInfo server in m_serverList)
            {
                if (server.DeviceID == m_comboBoxServer.Text ||
                    server.Name == m_comboBoxServer.Text)
                {
                    m_selectedServer = server;
                    m_selectedServer.User = m_textBoxUser.Text;
                    m_selectedServer.Password = SecureStringTools.SecureString(m_textBoxPassword.Text, false);
                    break;
                }
            }
            // A listed server was found and filled in, so closing goes ahead.
            if (m_selectedServer != null)
                return;

            Url url = new Url(m_comboBoxServer.Text);
            m_serverDevice = new RcppDevice(
                Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.UNDEFINED, "", url);

            m_serverDevice.RcppDeviceClass.initialValuesReceived += InitialValuesReceivedInvoke;
            m_serverDevice.LoadInitialValues(LoadInitialValuesMode.All, null);
            // The form stays open until InitialValuesReceived closes it again.
            e.Cancel = true;
        }

        private void m_comboBoxServer_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_buttonOK.Enabled = true;
        }

        private void m_comboBoxServer_TextChanged(object sender, EventArgs e)
        {
            m_buttonOK.Enabled = true;
        }

        private void m_textBoxUser_KeyUp(object sender, KeyEventArgs e)
        {
            // Return in the user box confirms only when a user name is present; the password box
            // has no such check.
            if (e.KeyCode == Keys.Return && m_buttonOK.Enabled && m_textBoxUser.Text.Length > 0)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void m_textBoxPassword_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return && m_buttonOK.Enabled)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Disabled while a probe runs so OK cannot start a second load; it is enabled again only
        /// by editing or reselecting the server.
        /// </summary>
        private void m_buttonOK_Click(object sender, EventArgs e)
        {
            m_buttonOK.Enabled = false;
        }
    }   
}
