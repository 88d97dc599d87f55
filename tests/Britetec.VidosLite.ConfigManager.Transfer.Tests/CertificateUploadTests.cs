/*
 * Runs the network data transfer dialog as the certificate upload and the maintenance log download
 * open it, on two devices shared through the StandIns fixture. Each opener blocks on its modal
 * dialogs, so it is queued on the GUI thread with BeginInvoke and sets a flag when it returns. The
 * test thread polls the open forms. ChooseFileAndStart fills in Mono's file dialog and presses
 * Start in the transfer dialog. The test then waits for the close button to read "Close", clicks
 * it and waits for the flag. Finally it checks each device's certificate list or the entries of
 * the downloaded zip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Transfer.Tests
{
    /// <summary>
    /// The network data transfer as the certificate upload (DeviceTools.ShowUploadCertificatesDialog) opens it: the
    /// chosen .pem file goes to two device stand-ins, each row with its progress, and each device then lists it.
    /// The file is chosen in Mono's own open-file dialog (its file name box and Open button). The maintenance log
    /// download (MaintenanceLog.Download) runs through the same dialog. Run under xvfb-run.
    /// </summary>
    [Collection("Program")]
    public class CertificateUploadTests : IClassFixture<StandIns>
    {
        /// <summary>
        /// PEM text written to a temporary .pem file for upload; after the upload, each device must
        /// list a certificate whose subject common name is gate.example.
        /// </summary>
        private const string Certificate = "-----BEGIN CERTIFICATE-----\n" +
            "MIIBhTCCASugAwIBAgIUXEbOs3Lti3hka/SHTjrgeWtP+NYwCgYIKoZIzj0EAwIw\nFzEVMBMGA1UEAwwMZ2F0ZS5leGFtcGxlMCAXDTI2MTIxODE0MzIzNloYDzIxMjYx\n" +
            "MTI0MTQzMjM2WjAXMRUwEwYDVQQDDAxnYXRlLmV4YW1wbGUwWTATBgcqhkjOPQIB\nBggqhkjOPQMBBwNCAATA3eRl0vaaZ2ujYjqPtvL0oOZ0U3rrm4ngd92KYYzVZdyf\n" +
            "GsAXqRntAJOhFKZZcu8qXEUDi0VvRYMKOa/5D1Pvo1MwUTAdBgNVHQ4EFgQUz7WU\nc5orjxRmdQ9oFw/61hRB0M8wHwYDVR0jBBgwFoAUz7WUc5orjxRmdQ9oFw/61hRB\n" +
            "0M8wDwYDVR0TAQH/BAUwAwEB/zAKBggqhkjOPQQDAgNIADBFAiAKSc9h9c/r+Teq\nJK8mZ1cPfeG9i5gn4HhTxtNFH6ZdSQIhAMrnYAqTxQgR6mMDkiiYZdOZWRxVqhLL\n" +
            "OuNyLfNJ6I+5\n-----END CERTIFICATE-----\n";

        private readonly StandIns m_standIns;

        /// <summary>
        /// xUnit builds a new instance for each test, so Ensure is called before every test of the
        /// class.
        /// </summary>
        public CertificateUploadTests(StandIns standIns)
        {
            m_standIns = standIns;
            ProgramHost.Ensure();
        }

        [Fact]
        public void CertificateUploadReachesEveryDeviceWithProgress()
        {
            // Both devices are connected with their own ports and passwords. The ArrayList is the
            // list the upload opener receives.
            var devices = new ArrayList { m_standIns.Connect(m_standIns.RcpPort1, StandIns.Password), m_standIns.Connect(m_standIns.RcpPort2, StandIns.Password2) };
            // The unique name keeps repeated runs from colliding; the file is deleted once the
            // dialog has closed.
            string file = Path.Combine(Path.GetTempPath(), "gate_" + Guid.NewGuid().ToString("N") + ".pem");
            File.WriteAllText(file, Certificate);
            // Mono's file dialog opens in its last folder, else the desktop, and takes no file while that folder is missing
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            var gui = (Control)Settings.Settings.GuiThreadSynchronizingObject;
            bool returned = false;
            // BeginInvoke, not Invoke. The opener only returns when its dialogs close, so Invoke
            // would block this thread, which has to drive those dialogs. The returned flag marks
            // when it is done.
            gui.BeginInvoke((Action)(() => { DeviceTools.ShowUploadCertificatesDialog(devices, null); returned = true; }));

            NetworkDataTransferDialog transfer = ChooseFileAndStart(gui, file, "Open");
            // every row's bar full, and the batch over (the close button no longer cancels)
            Assert.True(ProgramHost.WaitFor(() => (bool)gui.Invoke((Func<bool>)(() =>
                All(transfer).OfType<ProgressBar>().Count() == 2 && All(transfer).OfType<ProgressBar>().All(p => p.Value == 100)
                && All(transfer).OfType<Button>().Single(b => b.Name == "m_buttonClose").Text == "Close"))),
                string.Join(", ", All(transfer).OfType<ProgressBar>().Select(p => p.Value)));
            // Clicking Close after the batch ends the dialog; it must then report OK.
            gui.Invoke((Action)(() => All(transfer).OfType<Button>().Single(b => b.Name == "m_buttonClose").PerformClick()));
            Assert.True(ProgramHost.WaitFor(() => returned), "still open");
            Assert.Equal(DialogResult.OK, transfer.DialogResult);
            File.Delete(file);

            foreach (IDevice device in devices)
            {
                ValueOptions read = null;
                // The callback stores the options that carry the read value; WaitFor then polls
                // until the callback has run.
                device.ReadDeviceValue((OpCode)0x0BEB0C30, 0, new ValueOptions((id, val, vo) => read = vo));
                Assert.True(ProgramHost.WaitFor(() => read != null));
                // Parses the read bytes as a certificate list. It expects an entry with a
                // SubjectCommonName node equal to the name in the uploaded certificate.
                Assert.Contains(ConfCertificateList.GetValueViewItems((byte[])read.Value), e => e.Nodes.Any(n => n.Name == "SubjectCommonName" && (string)n.Value == "gate.example"));
            }
        }

        [Fact]
        public void MaintenanceLogOfTwoDevicesLandsInTheChosenZipInEachDevicesFolder()
        {
            // Same two devices; the second is renamed below.
            var devices = new ArrayList { m_standIns.Connect(m_standIns.RcpPort1, StandIns.Password), m_standIns.Connect(m_standIns.RcpPort2, StandIns.Password2) };
            // a name that a file name may not hold
            ((RcppDevice)devices[1]).Name = "Cam/Four";
            string zip = Path.Combine(Path.GetTempPath(), "logs_" + Guid.NewGuid().ToString("N") + ".zip");
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            var gui = (Control)Settings.Settings.GuiThreadSynchronizingObject;
            bool returned = false;
            // The download opener is queued on the GUI thread the same way as the upload; its file
            // dialog is a save dialog.
            gui.BeginInvoke((Action)(() => { MaintenanceLog.Download(devices, null); returned = true; }));

            NetworkDataTransferDialog transfer = ChooseFileAndStart(gui, zip, "Save");
            // Only the end of the batch is awaited here; progress bars are not checked.
            Assert.True(ProgramHost.WaitFor(() => (bool)gui.Invoke((Func<bool>)(() => All(transfer).OfType<Button>().Single(b => b.Name == "m_buttonClose").Text == "Close"))));
            gui.Invoke((Action)(() => All(transfer).OfType<Button>().Single(b => b.Name == "m_buttonClose").PerformClick()));
            // the message that the file was created
            Form box = null;
            // Either the opener returns or a message box appears. The box is captured inside the
            // lambda. On timeout the failure message lists every open form.
            Assert.True(ProgramHost.WaitFor(() => returned || (box = Modal(gui, f => f.GetType().Name.Contains("MessageBox"))) != null), Forms(gui));
            // Setting DialogResult on a shown modal form closes it. This runs on the box's own
            // thread and is skipped if the opener returned without a box.
            box?.BeginInvoke((Action)(() => box.DialogResult = DialogResult.OK));
            Assert.True(ProgramHost.WaitFor(() => returned), "still open");

            // Backslashes are turned into slashes and the names sorted, so the check does not
            // depend on the path separator or on entry order.
            using (var archive = System.IO.Compression.ZipFile.OpenRead(zip))
                Assert.Equal(new[] { "maintenance_log/Cam%2FFour/maintenance_log.txt", "maintenance_log/Camera One/maintenance_log.txt" },
                    archive.Entries.Select(e => e.FullName.Replace('\\', '/')).OrderBy(n => n));
            File.Delete(zip);
        }

        /// <summary>Gives Mono's file dialog the file and presses its button, then starts the transfer dialog that follows.</summary>
        private static NetworkDataTransferDialog ChooseFileAndStart(Control gui, string file, string button)
        {
            // Mono's file dialog is found by its type name. Its file name box is the first control
            // whose exact type is ComboBox with the DropDown style.
            Form chooser = null;
            Assert.True(ProgramHost.WaitFor(() => (chooser = Modal(gui, f => f.GetType().Name == "DialogForm")) != null), Forms(gui));
            gui.Invoke((Action)(() =>
            {
                All(chooser).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                // The button is matched by its text with the mnemonic ampersand removed, for
                // example "&Open" becomes "Open".
                All(chooser).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
            }));
            NetworkDataTransferDialog transfer = null;
            // The transfer dialog opens after the file dialog closes; pressing Start begins the
            // transfer of every row.
            Assert.True(ProgramHost.WaitFor(() => (transfer = (NetworkDataTransferDialog)Modal(gui, f => f is NetworkDataTransferDialog)) != null), Forms(gui));
            gui.Invoke((Action)(() => All(transfer).OfType<Button>().Single(b => b.Name == "m_buttonStart").PerformClick()));
            return transfer;
        }

        /// <summary>
        /// Runs on the GUI thread because Application.OpenForms is read there. Returns the first
        /// visible form that matches, or null if none does. The form's Modal property is not
        /// checked.
        /// </summary>
        private static Form Modal(Control gui, Func<Form, bool> match)
        {
            return (Form)gui.Invoke((Func<Form>)(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f))));
        }

        /// <summary>
        /// A failure message listing each open form's type, title and visibility.
        /// </summary>
        private static string Forms(Control gui)
        {
            return (string)gui.Invoke((Func<string>)(() => string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + " " + f.Text + " " + f.Visible))));
        }

        /// <summary>
        /// Depth-first: each child comes before its own descendants. The parent itself is not
        /// included.
        /// </summary>
        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                    yield return d;
            }
        }

    }
}
