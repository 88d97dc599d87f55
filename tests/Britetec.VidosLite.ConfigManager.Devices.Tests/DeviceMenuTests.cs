using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Devices.Tests
{
    /// <summary>The device commands of the Devices tab tree's context menu (DeviceTreeContextMenu) on device stand-ins.</summary>
    public class DeviceMenuTests : IClassFixture<StandIns>
    {
        private readonly StandIns m_standIns;

        public DeviceMenuTests(StandIns standIns)
        {
            m_standIns = standIns;
            MainWindowHost.Ensure();
        }

        private static T Gui<T>(Func<T> function)
        {
            return (T)((ISynchronizeInvoke)Settings.Settings.GuiThreadSynchronizingObject).Invoke(function, null);
        }

        /// <summary>Lists the device alone in the Devices tab as a scan does, selects it, opens the tree's menu and clicks
        /// the item in a later turn of the GUI thread (the command may hold it in a dialog).</summary>
        private static ToolStripMenuItem Click(IDevice device, string text)
        {
            device.ZombieTTL = Device.ZombieTTL_Discovered;
            return Gui(() =>
            {
                var tree = (NSTreeListView)((IFormsResourceView)GlobalState.Instance.MainViewResource.GetIResourceView(CM_Resource.Devices)).Tree;
                tree.ClearTree();
                tree.Update(new[] { device });
                tree.SelectTargets(new IoTarget(new[] { device }));
                tree.ContextMenuStrip.Show(tree, Point.Empty);
                ToolStripMenuItem item = tree.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
                tree.ContextMenuStrip.Close();
                if (item.Enabled)
                    tree.BeginInvoke(new Action(item.PerformClick));
                return item;
            });
        }

        private static T OpenForm<T>(Func<T, bool> condition = null) where T : Form
        {
            T form = null;
            Assert.True(ProgramHost.WaitFor(() => (form = Gui(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => condition == null || condition(f)))) != null));
            return form;
        }

        private static void EnterPassword(PasswordInputDialog dialog, string password)
        {
            Gui(() =>
            {
                dialog.PasswordControl.Password = password;
                ((IButtonControl)dialog.AcceptButton).PerformClick();
                return true;
            });
        }

        [Fact]
        public void LogInTellsOfARefusedPasswordAndLogsInWithTheRightOne()
        {
            IDevice device = DeviceJobTests.Add(m_standIns, null, m_standIns.RcpPort1);
            Assert.Equal(DeviceStatus.Online, device.Status);
            Click(device, "Log in...");
            EnterPassword(OpenForm<PasswordInputDialog>(), "wrong");
            PasswordInputDialog again = OpenForm<PasswordInputDialog>(d => Gui(() => d.Controls.OfType<Label>().Any(l => l.Text.Contains("refused"))));
            EnterPassword(again, StandIns.Password);
            Assert.True(ProgramHost.WaitFor(() => device.Status == DeviceStatus.Authenticated));
            Assert.Empty(Gui(() => Application.OpenForms.OfType<PasswordInputDialog>().ToArray()));
        }

        [Fact]
        public void DefaultsReachTheDevice()
        {
            IDevice device = DeviceJobTests.Add(m_standIns, StandIns.Password2, m_standIns.RcpPort2);
            Assert.True(Click(device, "Defaults").Enabled);
            Assert.True(ProgramHost.WaitFor(() => !RebootTests.Listening(m_standIns.RcpPort2)));
            Assert.True(ProgramHost.WaitFor(() => RebootTests.Listening(m_standIns.RcpPort2)));
        }

        [Fact]
        public void NetworkSettingsShowTheDevicesAddress()
        {
            IDevice device = DeviceJobTests.Add(m_standIns, StandIns.Password, m_standIns.RcpPort1);
            Click(device, "Network settings...");
            DeviceNetworkSettingsDialog dialog = OpenForm<DeviceNetworkSettingsDialog>(d => Gui(() => d.Visible));
            string[] row = Gui(() =>
            {
                DataGridViewRow first = dialog.Controls.OfType<DataGridView>().Single().Rows[0];
                dialog.Close();
                return first.Cells.Cast<DataGridViewCell>().Select(c => c.Value?.ToString()).ToArray();
            });
            Assert.Equal(new[] { "Camera One", "127.0.0.1", "255.0.0.0", "0.0.0.0" }, row);
        }

        [Fact]
        public void DeviceInfoShowsTheSerialNumber()
        {
            IDevice device = DeviceJobTests.Add(m_standIns, StandIns.Password, m_standIns.RcpPort1);
            Click(device, "Device info...");
            DeviceInfoDialog dialog = OpenForm<DeviceInfoDialog>();
            string serial = Gui(() =>
            {
                ListViewItem row = dialog.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(i => i.Text == "Serial number");
                dialog.Close();
                return row.SubItems[1].Text;
            });
            Assert.Equal("044012345601", serial);
        }
    }
}
