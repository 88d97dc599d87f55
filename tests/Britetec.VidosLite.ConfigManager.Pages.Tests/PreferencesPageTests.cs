using System;
using System.IO;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Pages.Tests
{
    /// <summary>The preferences pages of the shipped layouts (conf/SystemConfig) on a fresh AppConfig.xml.</summary>
    public class PreferencesPageTests
    {
        [Fact]
        public void PreferenceShowsDefaultAndSavesIntoAppConfigForSettings()
        {
            ProgramHost.Ensure();
            var gui = (Control)Settings.Settings.GuiThreadSynchronizingObject;
            // a fresh user folder: AppConfig.xml is copied from the template, which holds no setting
            string root = Path.Combine(Path.GetTempPath(), "cmprefs_" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "appdata"));
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(root, "documents"));
            Config.BinPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Britetec.VidosLite.ConfigManager.exe");
            Config.AbortIfSdSystemNotFound = false;
            Assert.True(Config.Init());
            Assert.True(Config.OpenConfigFile(Config.ConfigFile.AppConfig));
            Assert.True(Settings.Settings.ContinuousNetworkScan);

            // the pages are built once the view sits in a window, as in the main window's Preferences tab
            FormsSystemResourceView view = null;
            gui.Invoke((Action)(() =>
            {
                view = new FormsSystemResourceView();
                var window = new Form();
                window.Controls.Add(view.FormsConfigView.FormsControl);
                Assert.NotEqual(IntPtr.Zero, window.Handle);
            }));
            // the page is built on the GUI thread: look the control up there
            IDynControl box = null;
            Func<IDynControl> find = () => (IDynControl)gui.Invoke((Func<IDynControl>)(() => view.SelectedPage?.GetControlByCID("/General/Scan/RunContinuous")));
            Assert.True(ProgramHost.WaitFor(() => (box = find()) != null && box.State != ControlState.Loading));
            Assert.False(box.ReadWriteError);
            Assert.True(((CheckBox)box.Control).Checked);

            gui.Invoke((Action)(() =>
            {
                ((CheckBox)box.Control).Checked = false;
                view.SelectedPage.SaveValues();
            }));
            // the store replaces the file (written beside it, then moved to its place): for a moment there is none
            Assert.True(ProgramHost.WaitFor(() =>
            {
                try { return File.ReadAllText(Config.AppConfigPath).Contains("<RunContinuous>false</RunContinuous>"); }
                catch (FileNotFoundException) { return false; }
            }));
            Assert.False(Settings.Settings.ContinuousNetworkScan);
            Config.CloseConfigFile(Config.ConfigFile.AppConfig);
        }
    }
}
