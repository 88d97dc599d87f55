/*
 * The panel of the user management page (VRMUserManagement): the user accounts of the page's devices.
 * LoadValues reads each device's user list (CONF_ADV_USER_SETTINGS_LIST, records as 012's
 * ConfAdvUserSettingsListResponse reads them) and lists one row per user and device; "Add user" asks for a
 * name, a password and a group and lists the new user as to be added; SaveValues writes each new user to
 * every device (CONF_ADV_USER_SETTINGS, the record of 012's ConfAdvUserSettingsRequest) and raises the
 * owner's saved event once every write is answered.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Kaitai;
using Mivotra.Net.KaitaiStructs;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class VRMUserManagementControl : UserControl
    {
        /// <summary>A user to be written by the next save.</summary>
        private class NewUser
        {
            public ConfAdvUserSettingsRequest Request;
            public ListViewItem Row;
        }

        private readonly VRMUserManagement m_owner;
        private readonly ListView m_listView = new ListView();
        private readonly Button m_addButton = new Button();
        private readonly List<NewUser> m_newUsers = new List<NewUser>();
        private int m_pendingReads;
        private int m_pendingWrites;

        public VRMUserManagementControl(VRMUserManagement owner)
        {
            m_owner = owner;
            m_listView.Dock = DockStyle.Fill;
            m_listView.View = View.Details;
            m_listView.FullRowSelect = true;
            m_listView.Columns.Add("User", 150);
            m_listView.Columns.Add("Group", 100);
            m_listView.Columns.Add("Device", 150);
            m_listView.Columns.Add("Status", 150);
            m_addButton.Text = "Add user";
            m_addButton.Dock = DockStyle.Bottom;
            m_addButton.Click += (s, e) => AskNewUser();
            Controls.Add(m_listView);
            Controls.Add(m_addButton);
            Size = new System.Drawing.Size(560, 200);
        }

        public IEnumerable<string> UserNames
        {
            get { return m_listView.Items.Cast<ListViewItem>().Select(i => i.Text); }
        }

        private IEnumerable<IDevice> Devices
        {
            get { return m_owner.IDynParentControl?.IResourceView?.Targets?.Devices ?? Enumerable.Empty<IDevice>(); }
        }

        /// <summary>A device's user list arrived: one row per user.</summary>
        public void SetValue(string id, object val, ValueOptions vo)
        {
            if (!(val is byte[] data))
            {
                ReadAnswered();
                return;
            }
            var list = new ConfAdvUserSettingsListResponse(new KaitaiStream(data));
            foreach (var user in list.Items)
            {
                m_listView.Items.Add(new ListViewItem(new[] { user.UserName, user.UserGroup.ToString(), vo?.Device?.Name ?? "", "" }));
            }
            ReadAnswered();
        }

        /// <summary>Once every device's list is in, the owner reports its values received.</summary>
        private void ReadAnswered()
        {
            if (--m_pendingReads == 0)
            {
                m_owner.SendEventValueReceived();
            }
        }

        /// <summary>Clears the list and reads the user list of every device of the page.</summary>
        public bool LoadValues()
        {
            m_newUsers.Clear();
            m_listView.Items.Clear();
            var devices = Devices.ToList();
            m_pendingReads = devices.Count + 1;
            foreach (IDevice device in devices)
            {
                device.ReadDeviceValue(RcppTools.RcppOpCodes.CONF_ADV_USER_SETTINGS_LIST, 0, m_owner.GetValueOptions());
            }
            ReadAnswered();
            return true;
        }

        /// <summary>Lists a user to be added (the next save writes it).</summary>
        public void AddUser(string name, string password, ConfAdvUserSettingsResponse.UserGroupEnum group)
        {
            var row = new ListViewItem(new[] { name, group.ToString(), "", "new" });
            m_listView.Items.Add(row);
            m_newUsers.Add(new NewUser { Request = new ConfAdvUserSettingsRequest(name, password, group), Row = row });
            m_owner.SetValueChanged();
        }

        private void AskNewUser()
        {
            string name;
            using (var dlg = new Dialogs.StringInputDialog("", "User name", "Add user", this))
            {
                dlg.DisableOkButtonOnEmptyValue = true;
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                name = dlg.Value;
            }
            if (!Dialogs.StringInputDialog.AskPassword("Password of " + name, out string password))
            {
                return;
            }
            AddUser(name, password, ConfAdvUserSettingsResponse.UserGroupEnum.User);
        }

        /// <summary>Writes each new user to every device of the page; stops at a cancelled token.</summary>
        public void SaveValues(CancellationToken token)
        {
            var writes = (from user in m_newUsers from device in Devices select new { user, device }).ToList();
            m_pendingWrites = writes.Count;
            if (m_pendingWrites == 0)
            {
                m_owner.SendEventValueSaved();
                return;
            }
            foreach (var w in writes)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                w.device.WriteDeviceValue(RcppTools.RcppOpCodes.CONF_ADV_USER_SETTINGS_w, 0, w.user.Request.ToBytes(), m_owner.GetValueOptions(OnWriteResponse, w.user));
            }
        }

        /// <summary>A write was answered: through the owner, as the page's controls report it.</summary>
        private void OnWriteResponse(string id, object val, ValueOptions vo)
        {
            if (vo.Error)
            {
                m_owner.RWError(id, vo);
            }
            else
            {
                m_owner.ValueWritten(id, vo);
            }
        }

        public void ValueWritten(string id)
        {
            WriteAnswered();
        }

        public void RWError(string id, ValueOptions vo)
        {
            if (vo?.Tag is NewUser user)
            {
                user.Row.SubItems[3].Text = vo.ErrorMessage ?? "Error";
                m_owner.AddErrorMessage(vo.ErrorMessage ?? "Error");
                WriteAnswered();
            }
            else
            {
                m_owner.AddErrorMessage(vo?.ErrorMessage ?? "Error");
                ReadAnswered();
            }
        }

        /// <summary>Once every write is answered, the users written are no longer new and the owner reports the save.</summary>
        private void WriteAnswered()
        {
            if (m_pendingWrites > 0 && --m_pendingWrites == 0)
            {
                foreach (var user in m_newUsers.Where(u => u.Row.SubItems[3].Text == "new"))
                {
                    user.Row.SubItems[3].Text = "";
                }
                m_newUsers.Clear();
                m_owner.IsValueChanged = false;
                m_owner.SendEventValueSaved();
            }
        }
    }
}
