/*
 * Asks for a user name and a
 * password (DeviceTools.SetSessionAuthentication: credentials for the selected devices), with an
 * optional check box under them. With checkChars, OK is refused while the user name or password
 * holds one of CharsDenied. Account is one stored account a sign-in dialog offers
 * (RemotePortalLoginDialog fills them from the password vault).
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class PasswordInputDialog : Form
    {
        /// <summary>
        /// An immutable record of one stored account's id, user name and password.
        /// </summary>
        public class Account
        {
            public Account(string id, string username, string password)
            {
                ID = id;
                Username = username;
                Password = password;
            }

            public string ID { get; }
            public string Username { get; }
            public string Password { get; }
        }

        private readonly System.Windows.Forms.TextBox m_user = new System.Windows.Forms.TextBox { Dock = DockStyle.Top };
        /// <summary>
        /// Hidden until OnOk refuses the entry.
        /// </summary>
        private readonly System.Windows.Forms.Label m_error = new System.Windows.Forms.Label { Dock = DockStyle.Top, ForeColor = Color.Red, AutoSize = true, Visible = false };
        private readonly bool m_checkChars;

        private static string tr(string text)
        {
            return Translator.Translate("PasswordInputDialog", text);
        }

        public PasswordInputDialog(string user, string password, string title, bool userReadOnly, bool checkChars,
                                   IWin32Window owner, bool showCheckBox, bool confirmPassword, string label)
        {
            m_checkChars = checkChars;
            Text = title;
            // The dialog centers on its parent when an owner is given, and on the screen
            // otherwise.
            StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            Width = 360;

            m_user.Text = user ?? string.Empty;
            m_user.ReadOnly = userReadOnly;
            // With ConfirmPassword set, the control also asks for the password a second time,
            // which is why the height grows further down.
            PasswordControl = new PasswordEdit { Dock = DockStyle.Top, ConfirmPassword = confirmPassword, Password = password, Label = tr("Password") };
            CheckBox = new Design.GalvoBex.CheckBox { Dock = DockStyle.Top, Visible = showCheckBox };

            // The OK button has no DialogResult, so a click does not close the dialog by itself;
            // OnOk sets the result only once the check passes.
            System.Windows.Forms.Button ok = new System.Windows.Forms.Button { Text = tr("OK") };
            System.Windows.Forms.Button cancel = new System.Windows.Forms.Button { Text = tr("Cancel"), DialogResult = DialogResult.Cancel };
            ok.Click += OnOk;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);

            // docked top: added last is shown first
            Controls.Add(m_error);
            Controls.Add(CheckBox);
            Controls.Add(PasswordControl);
            Controls.Add(m_user);
            Controls.Add(new System.Windows.Forms.Label { Text = tr("User name"), Dock = DockStyle.Top, AutoSize = true });
            // The optional label is added after the "User name" label, so it stands above
            // everything else. From top to bottom the order is: label, "User name", user box,
            // password, check box, error text.
            if (!string.IsNullOrEmpty(label))
            {
                Controls.Add(new System.Windows.Forms.Label { Text = label, Dock = DockStyle.Top, AutoSize = true });
            }
            // The button row is docked to the bottom, so the order of the top-docked controls does
            // not affect it.
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            // The base height is 260, plus 30 for the confirmation field: 290 when confirmPassword
            // is true.
            Height = 260 + (confirmPassword ? 30 : 0);
        }

        /// <summary>Characters that neither the user name nor the password may hold (with checkChars).</summary>
        public string CharsDenied { get; set; } = string.Empty;

        public Design.GalvoBex.CheckBox CheckBox { get; }

        public PasswordEdit PasswordControl { get; }

        public string User
        {
            get { return m_user.Text; }
        }

        /// <summary>
        /// Comes from PasswordControl, so the caller reads the result here and not from a text box.
        /// </summary>
        public string Password
        {
            get { return PasswordControl.Password; }
        }

        private void OnOk(object sender, EventArgs e)
        {
            // The user name and the password are checked together. For example, CharsDenied ";"
            // with the password "a;b" is refused. An empty CharsDenied turns the check off even
            // when checkChars is set.
            if (m_checkChars && !string.IsNullOrEmpty(CharsDenied) && (User + Password).Any(c => CharsDenied.IndexOf(c) >= 0))
            {
                m_error.Text = string.Format(tr("User name and password may not contain any of: {0}"), CharsDenied);
                m_error.Visible = true;
                return;
            }
            // Setting DialogResult on a modal dialog closes it with OK.
            DialogResult = DialogResult.OK;
        }
    }
}
