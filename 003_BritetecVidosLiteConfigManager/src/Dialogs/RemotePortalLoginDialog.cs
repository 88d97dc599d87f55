/*
 * Shows a modal login dialog that gets an account by email and password or by single sign-on,
 * fetches the companies linked to that account and lets the user choose one before closing with
 * OK. Create fills it from credentials stored in the password vault and from the last selected
 * user; the constructor then places every control by hand and fills the user list. Connecting by
 * password or by SSO builds a SystemConfigCBS, which requests the company list; OnCompaniesReponse
 * then switches the dialog into its logged-in state. Whether m_systemConfig is null decides
 * whether a Connect click logs in or finishes. Network callbacks are moved to the UI thread with
 * BeginInvoke before they touch controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Label = Britetec.VidosLite.ConfigManager.Controls.Forms.Label;
using GalvoBex = Britetec.VidosLite.ConfigManager.Design.GalvoBex;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// After the dialog returns, callers can read the public properties to get the entered values
    /// and the connected SystemConfigCBS.
    /// </summary>
    public class RemotePortalLoginDialog : IxdalinDialog
    {
        /// <summary>
        /// Stored accounts. They fill the user list, and their ID is used to look up the password
        /// when the user picks one.
        /// </summary>
        private List<PasswordInputDialog.Account> m_accounts;
        /// <summary>
        /// Set only on the SSO path. When present, its EmailAddress replaces the typed user, and
        /// its response event is unsubscribed both on response and on dispose.
        /// </summary>
        private BtUserHub m_oauth;
        /// <summary>
        /// Null means no login has succeeded yet. OnButtonConnect_Click uses this to choose between
        /// logging in and finishing, and a failed company request sets it back to null so the next
        /// click logs in again.
        /// </summary>
        private SystemConfigCBS m_systemConfig;
        /// <summary>
        /// Fallback for RemoteID while the company list has no selected item. It is set only when
        /// exactly one company comes back.
        /// </summary>
        private string m_remoteID;
        /// <summary>
        /// Stays true during construction so that password changes caused by preselecting a user do
        /// not run CheckSettings early; the constructor calls CheckSettings once at its end
        /// instead.
        /// </summary>
        private bool m_init = true;
        /// <summary>
        /// Value of the "all associated companies" item. OnButtonConnect_Click maps it to a null
        /// RemoteID on the system config and skips the default-company call.
        /// </summary>
        internal const string RemoteIDAll = "all";
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Turns each vault entry into an Account, with the vault key as its ID. The preselected
        /// user is the stored setting or, if that is empty, the first account. savePassword is true
        /// whenever a user ends up preselected. Example: the setting is empty and the vault holds
        /// two entries, so the first username is chosen and savePassword is true. If both the
        /// setting and the vault are empty, savePassword stays false.
        /// </summary>
        public static RemotePortalLoginDialog Create(out bool savePassword, bool showAllCompaniesItem = true)
        {
            savePassword = false;
            Dictionary<string, NetworkCredential> credentials = PasswordVault.GetAllDict("Remote Portal");
            List<PasswordInputDialog.Account> userDictionary = new List<PasswordInputDialog.Account>();
            foreach (KeyValuePair<string, NetworkCredential> keyValuePair in credentials)
            {
                userDictionary.Add(new PasswordInputDialog.Account(keyValuePair.Key, keyValuePair.Value.UserName, keyValuePair.Value.Password));
            }
            string lastSelectedUser = Settings.Settings.LastSelectedCBSUser;
            if (string.IsNullOrEmpty(lastSelectedUser) && userDictionary.Count > 0)
                lastSelectedUser = userDictionary[0].Username;
            if (!string.IsNullOrEmpty(lastSelectedUser))
                savePassword = true;
            return new RemotePortalLoginDialog(userDictionary, lastSelectedUser, showAllCompaniesItem);
        }

        /// <summary>
        /// Reads the combo text rather than the selected item, so it also returns an address the
        /// user typed, because the constructor switches the list to the DropDown style.
        /// </summary>
        public string User
        {
            get
            {
                return m_dropDownListUser.Text;
            }
        }

        public string Password
        {
            get
            {
                return m_passwordEdit.Password;
            }
        }

        public bool Remember
        {
            get
            {
                return m_checkBoxRemember.Checked;
            }
        }

        public string AuthEndpoint { get; set; }

        public SystemConfigCBS SystemConfig
        {
            get
            {
                return m_systemConfig;
            }
        }

        /// <summary>
        /// A selected company item wins. Without one, this falls back to m_remoteID, which is null
        /// until a company response with exactly one company arrives.
        /// </summary>
        public string RemoteID
        {
            get
            {
                if (m_dropDownListComapnies.SelectedItem is ValueMapItem valueMapItem)
                {
                    string value = valueMapItem.Value;
                    return value;
                }
                return m_remoteID;
            }
        }

        /// <summary>
        /// The last list passed to OnCompaniesReponse; it stays null before any successful
        /// response.
        /// </summary>
        public IEnumerable<SystemConfigCBS.CbsCompany> Companies { get; private set; }

        private string tr(string text)
        { 
            return Translator.Translate("RemotePortalLoginDialog", text);
        }
        private bool m_showAllCompaniesItem = true;
        /// <summary>
        /// Translates all texts, stacks the controls top to bottom with a lineTop cursor measured
        /// in REM units and text widths, then wires the events, fills the user list, preselects
        /// lastSelectedUser and finally validates so that the Connect button starts in the right
        /// enabled state.
        /// </summary>
        public RemotePortalLoginDialog(List<PasswordInputDialog.Account> accounts, string lastSelectedUser, bool showAllCompaniesItem = true)
        {
            m_accounts = accounts;
            m_showAllCompaniesItem = showAllCompaniesItem;
            
            InitializeComponent();
            Title = tr("Connect to Remote Portal");
            m_labelInfo.Text = tr("Enter your Remote Portal credentials");
            m_labelaccountQuestion.Text = tr("You don't have an account yet?");
            m_dynLinkLabelControlRegister.Text = tr("Register to Remote Portal");
            m_dropDownListUser.Label = tr("Email address");
            m_passwordEdit.Label = tr("Password");
            m_dynLinkLabelControlForgotPassword.Text = tr("Forgot your password?");
            m_checkBoxRemember.Text = tr("Remember");
            m_buttonConnectSSO.Label = tr("Connect via Single Sign-On");
            m_buttonConnect.Label= tr("Connect");
            m_buttonCancel.Label= tr("Cancel");
            m_dropDownListComapnies.Label = tr("Company Account");


            // These links keep any "api." part of the base URL; FixServerUrl removes it only when
            // a link is clicked.
            m_dynLinkLabelControlRegister.HyperLink = Settings.Settings.IxdalinRemotePortalURL + "/signup";
            m_dynLinkLabelControlForgotPassword.HyperLink = Settings.Settings.IxdalinRemotePortalURL + "/recovery";

            this.Padding = new Padding(1, 1, 1, 1);

            double dWidth = 0;
            // Every input field is as wide as fifty measured characters, and the dialog adds
            // REM_3_0 to that width.
            GalvoBex.WinUtil.TryGetSizeDouble("50chars", out dWidth);
            int fieldWidth = (int)dWidth;

            var setHeight = WinUtil.REM_3_0;
            var setSpace = WinUtil.REM_1_5;
            var setWidth = fieldWidth + WinUtil.REM_3_0;
            int ctrlHeight = WinUtil.REM_2;
            int lineHeight = WinUtil.REM_1_5;

            SuspendLayout();

            this.Width = setWidth;

            // Each row is placed at lineTop, and lineTop then moves to that row's bottom, plus
            // spacing where wanted.
            var lineTop = m_dividerY + WinUtil.REM_0_5;
            m_labelInfo.Location = new System.Drawing.Point(setSpace - WinUtil.REM(0.7), lineTop);
            m_labelInfo.Size = new System.Drawing.Size(fieldWidth, lineHeight);

            lineTop = m_labelInfo.Bottom;

            // labelwidth is reused for every later measurement, so when one TryGetSizeDouble call
            // fails, the value from the previous label remains.
            var labelwidth = 0;
            if (GalvoBex.WinUtil.TryGetSizeDouble(m_labelaccountQuestion.Text, "chars", out dWidth))
                labelwidth = (int)dWidth;
            m_labelaccountQuestion.Location = new System.Drawing.Point(setSpace + WinUtil.REM(0.5), lineTop);
            m_labelaccountQuestion.Size = new System.Drawing.Size(labelwidth + WinUtil.REM(0.1), lineHeight);

            if (GalvoBex.WinUtil.TryGetSizeDouble(m_dynLinkLabelControlRegister.Text, "chars", out dWidth))
                labelwidth = (int)dWidth;
            m_dynLinkLabelControlRegister.Size = new System.Drawing.Size(m_labelaccountQuestion.Right + labelwidth, lineHeight);
            // Centres the register link vertically against the question label: half the height
            // difference is taken off lineTop, and then the link is moved down 0.4 rem.
            var top = (m_dynLinkLabelControlRegister.Height - m_labelaccountQuestion.Height) / 2;
            m_dynLinkLabelControlRegister.Location = new System.Drawing.Point(m_labelaccountQuestion.Right + WinUtil.REM(0.1), lineTop - top + WinUtil.REM(0.4));

            lineTop = m_labelaccountQuestion.Bottom + WinUtil.REM(1.8);

            m_dropDownListUser.Location = new System.Drawing.Point(setSpace, lineTop);
            m_dropDownListUser.Size = new System.Drawing.Size(fieldWidth, setHeight);
            m_dropDownListUser.DropDownStyle = ComboBoxStyle.DropDown;

            lineTop = m_dropDownListUser.Bottom + setSpace;

            m_passwordEdit.Location = new System.Drawing.Point(setSpace, lineTop);
            m_passwordEdit.Size = new System.Drawing.Size(fieldWidth, setHeight);

            lineTop = m_passwordEdit.Bottom;
            if (GalvoBex.WinUtil.TryGetSizeDouble(m_dynLinkLabelControlForgotPassword.Text, "chars", out dWidth))
                labelwidth = (int)dWidth;
            m_dynLinkLabelControlForgotPassword.Location = new System.Drawing.Point(setSpace, lineTop);
            m_dynLinkLabelControlForgotPassword.Size = new System.Drawing.Size(labelwidth, lineHeight);

            // The forgot-password link and the remember checkbox share the row under the password
            // field, and the checkbox starts 6.6 rem to the right of the link.
            lineTop = m_passwordEdit.Bottom;
            if (GalvoBex.WinUtil.TryGetSizeDouble(m_checkBoxRemember.Text, "chars", out dWidth))
                labelwidth = (int)dWidth + WinUtil.REM(1);
            m_checkBoxRemember.Location = new System.Drawing.Point(m_dynLinkLabelControlForgotPassword.Right + WinUtil.REM(6.6), lineTop);
            m_checkBoxRemember.Size = new System.Drawing.Size(labelwidth, lineHeight);

            lineTop = m_checkBoxRemember.Bottom + setSpace;

            // message
            m_infoLine.Location = new System.Drawing.Point(setSpace, lineTop);
            m_infoLine.Size = new System.Drawing.Size(fieldWidth, setHeight);
            m_infoLine.Visible = false;

            // The company list takes the same spot as the info line and stays hidden;
            // OnCompaniesReponse moves it below the info line when more than one company is
            // returned.
            m_dropDownListComapnies.Location = new System.Drawing.Point(setSpace, lineTop);
            m_dropDownListComapnies.Size = new System.Drawing.Size(fieldWidth, setHeight);
            m_dropDownListComapnies.Visible = false;

            // loading
            m_loading.Location = new System.Drawing.Point((this.Width - m_loading.Width) / 2, lineTop);
            m_loading.Visible = false;
            // adjust the height
            this.Height = m_loading.Bottom + REM_1_5 * 2 + ctrlHeight;

            // action panel
            int actionTop = this.Height - ctrlHeight - WinUtil.REM_1_5;
            int buttonWidth = WinUtil.REM(6.5);
            // The docked panel holds the three buttons at y = 0 of the panel. Cancel sits on the
            // left, Connect is right-aligned at setWidth - (buttonWidth + setSpace), and SSO sits
            // to its left with a setSpace gap.
            Panel panel = new Panel();
            panel.Height = ctrlHeight + REM_1_5;
            panel.Width = setWidth;
            panel.Controls.Add(m_buttonCancel);
            panel.Controls.Add(m_buttonConnect);
            panel.Controls.Add(m_buttonConnectSSO);
            this.Controls.Add(panel);
            panel.Dock = DockStyle.Bottom;

            m_buttonCancel.Location = new System.Drawing.Point(setSpace, 0);
            m_buttonCancel.Size = new System.Drawing.Size(buttonWidth, ctrlHeight);

            m_buttonConnect.Location = new System.Drawing.Point(setWidth - (buttonWidth + setSpace), 0);
            m_buttonConnect.Size = new System.Drawing.Size(buttonWidth, ctrlHeight);

            if (GalvoBex.WinUtil.TryGetSizeDouble(m_buttonConnectSSO.Text, "chars", out dWidth))
                labelwidth = (int)dWidth + WinUtil.REM(2);
            m_buttonConnectSSO.Size = new System.Drawing.Size(labelwidth, ctrlHeight);
            m_buttonConnectSSO.Location = new System.Drawing.Point(m_buttonConnect.Left- (labelwidth + setSpace), 0);


            this.ResumeLayout(false);
            this.PerformLayout();

            // Handlers are attached before the list is filled and preselected, so a selection here
            // fills in the password while m_init still suppresses validation.
            m_dropDownListUser.SelectedIndexChanged += new EventHandler(OnDropDownListUser_SelectedIndexChanged);
            m_passwordEdit.passwordChanged += new PasswordEdit.PasswordChangedEvent(m_passwordEdit_passwordChanged);

            foreach (PasswordInputDialog.Account account in m_accounts)
            {
                m_dropDownListUser.Items.Add(new ValueMapItem(account.Username, account.ID));
            }

            // Matches by display string; the first match wins. With no match, nothing is selected
            // and the password stays empty.
            if (!string.IsNullOrEmpty(lastSelectedUser))
            {
                foreach (object item in m_dropDownListUser.Items)
                {
                    if ((item as ValueMapItem).DisplayString == lastSelectedUser)
                    {
                        m_dropDownListUser.SelectedItem = item;
                        break;
                    }
                }
            }
            m_init = false;
            CheckSettings(false);
        }

        /// <summary>
        /// The Cancel button gets its DialogResult only once the form is shown.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            this.BringToFront();
            this.Activate();
            m_buttonCancel.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Both checks always run, so when showMessage is true both messages can appear one after
        /// the other. The result also sets whether Connect is enabled.
        /// </summary>
        internal bool CheckSettings(bool showMessage = false)
        {
            bool valid = true;
            string username = m_dropDownListUser.Text;
            if (username.Length == 0)
            {
                if (showMessage)
                {
                    TopMostMessageBox.Show(tr("No user selected!"), tr("Attention"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                }
                valid = false;
            }
            if (!m_passwordEdit.IsValidData)
            {
                if (showMessage)
                {
                    TopMostMessageBox.Show(tr("Password entries do not match or invalid character(s) found!"), tr("Attention"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                }
                valid = false;
            }

            string passwordA = string.Empty;
            string passwordB = string.Empty;
            if (m_passwordEdit != null && m_passwordEdit.TextBoxPassword1 != null)
                passwordA = m_passwordEdit.TextBoxPassword1.Text;
            if (m_passwordEdit != null && m_passwordEdit.TextBoxPassword2 != null)
                passwordB = m_passwordEdit.TextBoxPassword2.Text;
            m_buttonConnect.Enabled = valid;
            return valid;
        }

        private string FixServerUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return "";
            return url.Replace("api.", "");
        }

        /// <summary>
        /// Finds the account whose ID equals the item's Value, which is the vault key, and copies
        /// its password. A typed address that is not a list item gives a null SelectedItem, and
        /// then the password is left unchanged.
        /// </summary>
        private void OnDropDownListUser_SelectedIndexChanged(object sender, EventArgs e)
        {
            ValueMapItem valueMapItem = (ValueMapItem)m_dropDownListUser.SelectedItem;
            if (valueMapItem == null)
                return;
            foreach(PasswordInputDialog.Account account in m_accounts)
            {
                if (account.ID == valueMapItem.Value)
                {
                    m_passwordEdit.Password = account.Password;
                    return;
                }
            }
        }

        private void m_passwordEdit_passwordChanged(PasswordEdit sender)
        {
            if (m_init)
                return;
            CheckSettings(false);
        }

        /// <summary>
        /// Removing a newly created delegate still works because delegates compare equal by target
        /// and method.
        /// </summary>
        private void UnsubscribeCallbacks()
        {
            m_dropDownListUser.SelectedIndexChanged -= new EventHandler(OnDropDownListUser_SelectedIndexChanged);
            m_passwordEdit.passwordChanged -= new PasswordEdit.PasswordChangedEvent(m_passwordEdit_passwordChanged);
            if (m_oauth != null)
                m_oauth.accessTokenResponse -= OnOauthResponse;
        }

        /// <summary>
        /// Shows the spinner, locks the inputs and starts the hub with AuthEndpoint and the
        /// remember flag. The outcome arrives only through OnOauthResponse, possibly on another
        /// thread.
        /// </summary>
        private void m_buttonConnectSSO_Click(object sender, EventArgs e)
        {

            m_loading.Visible = true;
            m_loading.Active = true;
            m_buttonConnect.Enabled = false;
            m_buttonConnectSSO.Enabled = false;

            // dsiable other control
            m_dropDownListUser.Enabled = false;
            m_passwordEdit.Enabled = false;
            m_checkBoxRemember.Enabled = false;

            m_oauth = new BtUserHub(AuthEndpoint, m_checkBoxRemember.Checked);
            m_oauth.accessTokenResponse += new AccessTokenResponseDelegate(OnOauthResponse);

            m_oauth.Connect();            
        }

        /// <summary>
        /// Activates the form now, and again one second later from a thread-pool continuation that
        /// ForceVisible moves back to the UI thread.
        /// </summary>
        private void EnsureVisible()
        {
            this.ForceVisible();
            Task.Delay(1000).ContinueWith(t => { this.ForceVisible(); });
        }
        private void ForceVisible()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new System.Action(ForceVisible));
                return;
            }
            if (!this.IsDisposed && !this.Disposing)
            {
                this.Activate();
                this.BringToFront();
            }
        }

        /// <summary>
        /// Unsubscribes at once so that only one response is handled. On error, SetError first
        /// disables both connect buttons; then SSO is re-enabled and CheckSettings decides whether
        /// Connect is enabled. On success, the hub itself is passed to SystemConfigCBS, which
        /// requests the companies.
        /// </summary>
        private void OnOauthResponse(string error, SecureString accessToken)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<string, SecureString>(OnOauthResponse), error, accessToken);
                return;
            }
            if (m_oauth != null)
                m_oauth.accessTokenResponse -= OnOauthResponse;
            if (this.IsDisposed || !this.IsHandleCreated)
                return;

            m_loading.Visible = false;
            m_loading.Active = false;

            EnsureVisible();

            if (error != null)
            {
                SetError(error);
                m_dropDownListUser.Enabled = true;
                m_passwordEdit.Enabled = true;
                m_checkBoxRemember.Enabled = true;
                m_buttonConnectSSO.Enabled = true;
                CheckSettings(false);
                return;
            }
            m_systemConfig = new SystemConfigCBS(m_oauth);
            m_systemConfig.GetCompanies(OnCompaniesReponse);
        }

        private void SetError(string message)
        {
            SetMessage(message, InfoLineIcon.Error);
        }

        /// <summary>
        /// An error gets a different back colour and disables both connect buttons, so the user
        /// must change something before Connect is enabled again.
        /// </summary>
        public void SetMessage(string errorMessage, InfoLineIcon icon = InfoLineIcon.Information)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<string, InfoLineIcon>(SetMessage), errorMessage, icon);
                return;
            }
            if (m_infoLine == null)
                return;
            m_infoLine.Message = errorMessage;
            m_infoLine.Icon = icon;
            m_infoLine.CustomBackColor = icon == InfoLineIcon.Error ? System.Drawing.Color.FromArgb(0xFF, 0xFF, 0xC6, 0xC6) : Design.IxdalinColors2.IxdalinDarkBlueW75;
            m_infoLine.Visible = true;
            if (icon == InfoLineIcon.Error)
            {
                m_buttonConnect.Enabled = false;
                m_buttonConnectSSO.Enabled = false;
            }
        }
        public void SetCancelButtonState(string message, bool enabled)
        {
            m_buttonCancel.Label = message;
            m_buttonCancel.Enabled = enabled;
        }

        /// <summary>
        /// On error, the message is shown for one second and the dialog still closes with OK. The
        /// delayed close runs on a pool thread, so it must go through BeginInvoke.
        /// </summary>
        private void OnSetDefaultCommissioningCompany(string error)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<string>(OnSetDefaultCommissioningCompany), error);
                return;
            }
            if (this.IsDisposed)
                return;

            if (!string.IsNullOrEmpty(error))
            {
                SetError(error);
                Task.Delay(1000).ContinueWith(t =>
                {
                    this.BeginInvoke(new Action(CloseDialog));
                });
                return;
            }
            this.CloseDialog();
        }

        private void CloseDialog()
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Disposal is checked before marshalling, because BeginInvoke needs a live handle. An
        /// error clears m_systemConfig, so the next Connect click logs in again with the typed
        /// email and password.
        /// </summary>
        private void OnCompaniesReponse(IEnumerable<SystemConfigCBS.CbsCompany> companies, string error)
        {
            if (this.IsDisposed || !this.IsHandleCreated)
                return;

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new System.Action(() => { OnCompaniesReponse(companies, error); }));
                return;
            }
            
            EnsureVisible();

            if (!string.IsNullOrEmpty(error))
            {
                m_systemConfig = null;
                SetError(error);
                return;
            }
            Companies = companies;
            try
            {
                // Cleared so that a company chosen in an earlier response cannot remain. With zero
                // companies, RemoteID stays null and the next Connect click simply closes with OK.
                m_remoteID = null;
                string userEmail = User;
                if (m_oauth != null)
                    userEmail = m_oauth.EmailAddress;

                SetMessage(string.Format(tr("Logged as {0}"), userEmail), InfoLineIcon.Information);
                // update the username
                m_dropDownListUser.Text = userEmail;
                m_dropDownListUser.Enabled = true;
                // The user field is locked read-only so the shown address matches the account that
                // is now logged in.
                m_dropDownListUser.ReadOnly = true;

                // update UI
                m_buttonConnectSSO.Visible = false;
                m_buttonConnect.Enabled = true;
                m_buttonConnect.Text = "Finish and Connect";
                double dWidth;
                if (GalvoBex.WinUtil.TryGetSizeDouble(m_buttonConnect.Text, "chars", out dWidth))
                {
                    // Resizes Connect to its new text plus 1 rem and keeps it right-aligned with a
                    // REM_1_5 margin.
                    m_buttonConnect.Width = (int)dWidth +  WinUtil.REM(1);
                    m_buttonConnect.Left = this.Width- (WinUtil.REM_1_5 + m_buttonConnect.Width);
                }

                if (companies == null || companies.Count() == 0)
                {
                    return;
                }
                if (companies.Count() > 1)
                {
                    // Only with more than one company does the form grow by one list row, and the
                    // list is placed below the info line.
                    this.Height += m_dropDownListComapnies.Height + REM_1_5;
                    m_dropDownListComapnies.Top = m_infoLine.Bottom + REM_1_5;
                    if (m_showAllCompaniesItem)
                        SetMessage(tr("Multiple companies are linked to your account."), InfoLineIcon.Information);
                    else
                        SetMessage(tr("Multiple companies are linked to your account. Select your default commissioning company."), InfoLineIcon.Information);

                    bool hasAllCompaniesItem = false;
                    if (m_showAllCompaniesItem && companies.Count() > 1)
                    {
                        m_dropDownListComapnies.Items.Add(new ValueMapItem(string.Format("{0}", tr("All associated companies")), RemoteIDAll));
                        hasAllCompaniesItem = true;
                    }
                    foreach (var company in companies)
                    {
                        m_dropDownListComapnies.Items.Add(new ValueMapItem(string.Format("{0} ({1})", company.name, company.role), company.remoteId));
                    }

                    // Preselects the first item, which is the "all" item whenever it was added.
                    m_dropDownListComapnies.SelectedIndex = 0;
                    m_dropDownListComapnies.Visible = true;
                }
                else
                    m_remoteID = companies.FirstOrDefault().remoteId;
            }
            catch (Exception ex)
            {
                SetError(ex.Message);
            }
        }
        /// <summary>
        /// Works in three stages: with no config yet, it logs in with the typed credentials. With a
        /// RemoteID, it sets the default company and closes from the callback. Otherwise it closes
        /// with OK. Example: choosing "All associated companies" gives RemoteID "all", so the
        /// config's RemoteID becomes null and OnSetDefaultCommissioningCompany(null) closes the
        /// dialog at once.
        /// </summary>
        private void OnButtonConnect_Click(object sender, EventArgs e)
        {
            if (m_systemConfig == null)
            {
                // in this case user = email
                m_systemConfig = new SystemConfigCBS(new NetworkCredential(User, Password));
                m_buttonConnect.Enabled = false;
                m_systemConfig.GetCompanies(OnCompaniesReponse);
                return;
            }
            if (RemoteID != null && m_systemConfig != null)
            {
                if (RemoteID == RemoteIDAll)
                    m_systemConfig.RemoteID = null;
                else
                    m_systemConfig.RemoteID = RemoteID;
                SetMessage("Setting default commissioning company...");
                m_buttonConnect.Enabled = false;
                m_buttonConnectSSO.Enabled = false;

                // dsiable other control
                m_dropDownListUser.Enabled = false;
                m_passwordEdit.Enabled = false;
                m_checkBoxRemember.Enabled = false;

                m_dropDownListComapnies.Enabled = false;
                if (RemoteID != RemoteIDAll)
                    m_systemConfig.SetDefaultCommissioningCompany(RemoteID, OnSetDefaultCommissioningCompany);
                else
                    OnSetDefaultCommissioningCompany(null);
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// The sender is the clicked link control, whose HyperLink the constructor built.
        /// </summary>
        private void m_dynLinkLabelControlRegister_Click(object sender, EventArgs e)
        {
            DeviceTools.ShowInWebBrowser(FixServerUrl((sender as DynLayout.DynLinkLabelControl).HyperLink));
        }

        private void m_dynLinkLabelControlForgotPassword_Click(object sender, EventArgs e)
        {
            DeviceTools.ShowInWebBrowser(FixServerUrl((sender as DynLayout.DynLinkLabelControl).HyperLink));
        }

        /// <summary>
        /// Unsubscribes before the child components are disposed, so that no late callback reaches
        /// a disposed form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnsubscribeCallbacks();
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The locations, sizes and the user list's DropDownStyle set here are replaced by the
        /// constructor's layout; the remember checkbox starts checked and Connect starts disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_labelInfo = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Label();
            this.m_dynLinkLabelControlRegister = new Britetec.VidosLite.ConfigManager.DynLayout.DynLinkLabelControl();
            this.m_labelaccountQuestion = new Britetec.VidosLite.ConfigManager.Controls.Forms.Label();
            this.m_dropDownListUser = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.DropDownList();
            this.m_passwordEdit = new Britetec.VidosLite.ConfigManager.Controls.PasswordEdit();
            this.m_dynLinkLabelControlForgotPassword = new Britetec.VidosLite.ConfigManager.DynLayout.DynLinkLabelControl();
            this.m_dropDownListComapnies = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.DropDownList();
            this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.m_buttonConnectSSO = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button(Britetec.VidosLite.ConfigManager.Design.GalvoBex.ButtonStyle.ButtonType.Primary, Britetec.VidosLite.ConfigManager.Design.GalvoBex.IxdalinStyle.Size.Tiny);
            this.m_buttonConnect = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button(Britetec.VidosLite.ConfigManager.Design.GalvoBex.ButtonStyle.ButtonType.Primary, Britetec.VidosLite.ConfigManager.Design.GalvoBex.IxdalinStyle.Size.Tiny);
            this.m_checkBoxRemember = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.CheckBox();
            this.m_loading = new Britetec.VidosLite.ConfigManager.DynLayout.FormsDynTabPage.Loading(LayoutManagement.ColorScheme.DialogBackgroundColor);
            this.m_infoLine = new DynLayout.DynInfoLineControl(false);
            this.SuspendLayout();
            // 
            // m_labelInfo
            // 
            this.m_labelInfo.AutoSize = true;
            this.m_labelInfo.Location = new System.Drawing.Point(17, 71);
            this.m_labelInfo.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.m_labelInfo.Name = "m_labelInfo";
            this.m_labelInfo.Padding = new System.Windows.Forms.Padding(18, 16, 18, 0);
            this.m_labelInfo.ReadOnly = true;
            this.m_labelInfo.Size = new System.Drawing.Size(132, 72);
            this.m_labelInfo.Status = Britetec.VidosLite.ConfigManager.Design.GalvoBex.ControlStatus.Default;
            this.m_labelInfo.TabIndex = 0;
            this.m_labelInfo.Text = "Label info";
            // 
            // m_dynLinkLabelControlRegister
            // 
            this.m_dynLinkLabelControlRegister.AutoSize = true;
            this.m_dynLinkLabelControlRegister.HyperLink = null;
            this.m_dynLinkLabelControlRegister.Location = new System.Drawing.Point(311, 123);
            this.m_dynLinkLabelControlRegister.Name = "m_dynLinkLabelControlRegister";
            this.m_dynLinkLabelControlRegister.Padding = new System.Windows.Forms.Padding(18, 16, 18, 0);
            this.m_dynLinkLabelControlRegister.ReadOnly = true;
            this.m_dynLinkLabelControlRegister.Size = new System.Drawing.Size(90, 72);
            this.m_dynLinkLabelControlRegister.Status = Britetec.VidosLite.ConfigManager.Design.GalvoBex.ControlStatus.Default;
            this.m_dynLinkLabelControlRegister.TabIndex = 0;
            this.m_dynLinkLabelControlRegister.Text = "Register";
            this.m_dynLinkLabelControlRegister.Click += new System.EventHandler(this.m_dynLinkLabelControlRegister_Click);
            // 
            // m_labelaccountQuestion
            // 
            this.m_labelaccountQuestion.AutoSize = true;
            this.m_labelaccountQuestion.Location = new System.Drawing.Point(49, 139);
            this.m_labelaccountQuestion.Name = "m_labelaccountQuestion";
            this.m_labelaccountQuestion.Size = new System.Drawing.Size(127, 21);
            this.m_labelaccountQuestion.TabIndex = 0;
            this.m_labelaccountQuestion.Text = "Label question";
            // 
            // m_dropDownListUser
            // 
            this.m_dropDownListUser.CueText = null;
            this.m_dropDownListUser.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_dropDownListUser.FormattingEnabled = true;
            this.m_dropDownListUser.Icon = "\uE147";
            this.m_dropDownListUser.Label = null;
            this.m_dropDownListUser.Location = new System.Drawing.Point(21, 206);
            this.m_dropDownListUser.Name = "m_dropDownListUser";
            this.m_dropDownListUser.ReadOnly = false;
            this.m_dropDownListUser.SendEventSelectedIndexChangedEnabled = true;
            this.m_dropDownListUser.Size = new System.Drawing.Size(590, 36);
            this.m_dropDownListUser.Status = Britetec.VidosLite.ConfigManager.Design.GalvoBex.ControlStatus.Default;
            this.m_dropDownListUser.StatusMessage = null;
            this.m_dropDownListUser.TabIndex = 0;
            // 
            // m_passwordEdit
            // 
            this.m_passwordEdit.CharsAllowed = "";
            this.m_passwordEdit.CharsDenied = "";
            this.m_passwordEdit.ConfirmPassword = false;
            this.m_passwordEdit.Label = "Password";
            this.m_passwordEdit.Location = new System.Drawing.Point(21, 280);
            this.m_passwordEdit.MultiplePassword = false;
            this.m_passwordEdit.Name = "m_passwordEdit";
            this.m_passwordEdit.Password = "";
            this.m_passwordEdit.PolicyCheckEnabled = true;
            this.m_passwordEdit.ReadOnly = false;
            this.m_passwordEdit.Size = new System.Drawing.Size(591, 71);
            this.m_passwordEdit.TabIndex = 1;
            this.m_passwordEdit.UserName = null;
            // 
            // m_dynLinkLabelControlForgotPassword
            // 
            this.m_dynLinkLabelControlForgotPassword.AutoSize = true;
            this.m_dynLinkLabelControlForgotPassword.HyperLink = null;
            this.m_dynLinkLabelControlForgotPassword.Location = new System.Drawing.Point(17, 356);
            this.m_dynLinkLabelControlForgotPassword.Name = "m_dynLinkLabelControlForgotPassword";
            this.m_dynLinkLabelControlForgotPassword.Padding = new System.Windows.Forms.Padding(18, 16, 18, 0);
            this.m_dynLinkLabelControlForgotPassword.ReadOnly = true;
            this.m_dynLinkLabelControlForgotPassword.Size = new System.Drawing.Size(169, 72);
            this.m_dynLinkLabelControlForgotPassword.Status = Britetec.VidosLite.ConfigManager.Design.GalvoBex.ControlStatus.Default;
            this.m_dynLinkLabelControlForgotPassword.TabIndex = 3;
            this.m_dynLinkLabelControlForgotPassword.Text = "Forgot your password?";
            this.m_dynLinkLabelControlForgotPassword.Click += new System.EventHandler(this.m_dynLinkLabelControlForgotPassword_Click);
            // 
            // m_infoLine
            // 
            this.m_infoLine.Location = new System.Drawing.Point(21, 435);
            this.m_infoLine.Name = "m_infoLine";
            this.m_infoLine.Size = new System.Drawing.Size(590, 36);
            this.m_infoLine.Icon = DynLayout.InfoLineIcon.Information;
            // 
            // m_dropDownListComapnies
            // 
            this.m_dropDownListComapnies.CueText = null;
            this.m_dropDownListComapnies.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_dropDownListComapnies.FormattingEnabled = true;
            this.m_dropDownListComapnies.Icon = "\uE147";
            this.m_dropDownListComapnies.Label = null;
            this.m_dropDownListComapnies.Location = new System.Drawing.Point(21, 485);
            this.m_dropDownListComapnies.Name = "m_dropDownListComapnies";
            this.m_dropDownListComapnies.ReadOnly = false;
            this.m_dropDownListComapnies.SendEventSelectedIndexChangedEnabled = true;
            this.m_dropDownListComapnies.Size = new System.Drawing.Size(590, 36);
            this.m_dropDownListComapnies.Status = Britetec.VidosLite.ConfigManager.Design.GalvoBex.ControlStatus.Default;
            this.m_dropDownListComapnies.StatusMessage = null;
            this.m_dropDownListComapnies.TabIndex = 4;
            // 
            // m_loading
            // 
            this.m_loading.Location = new System.Drawing.Point(249, 485);
            this.m_loading.Name = "m_loading";
            this.m_loading.Size = new System.Drawing.Size(70, 70);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.AdjustSize = false;
            this.m_buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_buttonCancel.DefaultChars = -1;
            this.m_buttonCancel.Label = "Cancel";
            this.m_buttonCancel.Location = new System.Drawing.Point(506, 564);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.ReadOnly = false;
            this.m_buttonCancel.Size = new System.Drawing.Size(107, 34);
            this.m_buttonCancel.TabIndex = 4;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = false;
            // 
            // m_buttonConnectSSO
            // 
            this.m_buttonConnectSSO.AdjustSize = false;
            this.m_buttonConnectSSO.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_buttonConnectSSO.DefaultChars = -1;
            this.m_buttonConnectSSO.Label = "Connect via Single Sign-On";
            this.m_buttonConnectSSO.Location = new System.Drawing.Point(21, 564);
            this.m_buttonConnectSSO.Name = "m_buttonConnectSSO";
            this.m_buttonConnectSSO.ReadOnly = false;
            this.m_buttonConnectSSO.Size = new System.Drawing.Size(329, 34);
            this.m_buttonConnectSSO.TabIndex = 2;
            this.m_buttonConnectSSO.Text = "Connect via Single Sign-On";
            this.m_buttonConnectSSO.UseVisualStyleBackColor = false;
            this.m_buttonConnectSSO.Click += new System.EventHandler(this.m_buttonConnectSSO_Click);
            // 
            // m_buttonConnect
            // 
            this.m_buttonConnect.AdjustSize = false;
            this.m_buttonConnect.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_buttonConnect.DefaultChars = -1;
            this.m_buttonConnect.Enabled = false;
            this.m_buttonConnect.Label = "Connect";
            this.m_buttonConnect.Location = new System.Drawing.Point(377, 564);
            this.m_buttonConnect.Name = "m_buttonConnect";
            this.m_buttonConnect.ReadOnly = false;
            this.m_buttonConnect.Size = new System.Drawing.Size(107, 34);
            this.m_buttonConnect.TabIndex = 3;
            this.m_buttonConnect.Text = "Connect";
            this.m_buttonConnect.UseVisualStyleBackColor = false;
            this.m_buttonConnect.Click += new System.EventHandler(this.OnButtonConnect_Click);
            // 
            // m_checkBoxRemember
            // 
            this.m_checkBoxRemember.AutoCheck = false;
            this.m_checkBoxRemember.Checked = true;
            this.m_checkBoxRemember.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_checkBoxRemember.IsRadioButton = false;
            this.m_checkBoxRemember.Label = "Remember";
            this.m_checkBoxRemember.Location = new System.Drawing.Point(361, 356);
            this.m_checkBoxRemember.MinimumSize = new System.Drawing.Size(60, 50);
            this.m_checkBoxRemember.Name = "m_checkBoxRemember";
            this.m_checkBoxRemember.ReadOnly = false;
            this.m_checkBoxRemember.Size = new System.Drawing.Size(429, 60);
            this.m_checkBoxRemember.TabIndex = 5;
            this.m_checkBoxRemember.Text = "Remember";
            this.m_checkBoxRemember.UseVisualStyleBackColor = false;
            // 
            // RemotePortalLoginDialog
            // 
            this.Font = Britetec.VidosLite.ConfigManager.Design.GalvoBex.IxdalinStyle.GetFontContent(Britetec.VidosLite.ConfigManager.Design.GalvoBex.IxdalinStyle.Size.Standard).Font;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(639, 486);
            this.Controls.Add(this.m_checkBoxRemember);
            this.Controls.Add(this.m_buttonConnect);
            this.Controls.Add(this.m_buttonConnectSSO);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_dynLinkLabelControlForgotPassword);
            this.Controls.Add(this.m_passwordEdit);
            this.Controls.Add(this.m_dropDownListUser);
            this.Controls.Add(this.m_dynLinkLabelControlRegister);
            this.Controls.Add(this.m_dropDownListComapnies);
            this.Controls.Add(this.m_labelInfo);
            this.Controls.Add(this.m_labelaccountQuestion);
            this.Controls.Add(this.m_loading);
            this.Controls.Add(this.m_infoLine);
            this.Margin = new System.Windows.Forms.Padding(7);
            this.Name = "RemotePortalLoginDialog";
            this.Text = "5";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Design.GalvoBex.Label m_labelInfo;
        private Label m_labelaccountQuestion;
        private DynLayout.DynLinkLabelControl m_dynLinkLabelControlRegister;
        private Design.GalvoBex.DropDownList m_dropDownListUser;
        private Design.GalvoBex.DropDownList m_dropDownListComapnies;
        private Controls.PasswordEdit m_passwordEdit;
        private DynLayout.DynLinkLabelControl m_dynLinkLabelControlForgotPassword;
        private Design.GalvoBex.Button m_buttonCancel;
        private Design.GalvoBex.Button m_buttonConnectSSO;
        private Design.GalvoBex.Button m_buttonConnect;
        private Design.GalvoBex.CheckBox m_checkBoxRemember;
        private DynLayout.FormsDynTabPage.Loading m_loading;
        /// <summary>
        /// Shared by SetMessage for both status and error text.
        /// </summary>
        private DynLayout.DynInfoLineControl m_infoLine;
    }
}
