using System;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Tests
{
    /// <summary>
    /// The start: MainStartup.Main in library mode (no splash, no message loop) builds the main
    /// window, which opens the settings and creates the resource views and their pages; it also
    /// registers the crash handler. Main runs once per process. Run under xvfb-run (real forms).
    /// </summary>
    [Collection("Core")]
    public class MainWindowTests
    {
        private static readonly Lazy<ConfigManagerMainWindow> s_window = new Lazy<ConfigManagerMainWindow>(() =>
        {
            TestEnvironment.Ensure();
            MainStartup.m_library = true;
            MainStartup.Main(new[] { "--dontCheckConcurrentApp" });
            return GlobalState.Instance.MainWindow;
        });

        [Fact]
        public void StartCreatesMainWindowWithItsViews()
        {
            ConfigManagerMainWindow window = s_window.Value;
            Assert.NotNull(window);
            Assert.False(window.KilledInConstructor);
            Assert.NotNull(GlobalState.Instance.MainViewResource.DeviceResourceView);
            Assert.NotNull(GlobalState.Instance.MainViewResource.SystemDeviceResourceView);
            Assert.NotNull(GlobalState.Instance.MainViewResource.SystemResourceView);
            Assert.NotNull(GlobalState.Instance.MainViewConfig.GetConfigView(Resources.CM_Resource.Devices));
            Assert.NotNull(GlobalState.Instance.MainViewConfig.GetConfigView(Resources.CM_Resource.Preferences));
        }

        [Fact]
        public void ToolBarOpensTheCommunicationLog()
        {
            ToolStripItem button = s_window.Value.Controls.OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>())
                .Single(i => i.Text == "Communication log");
            button.PerformClick();
            // shown and fed by CmLog until it is closed
            Assert.True(Logging.LogViewer.Instance.Visible);
            Assert.True(Logging.LogViewer.Enabled);
            Logging.LogViewer.Close();
            Assert.False(Logging.LogViewer.Enabled);
        }

        [Fact]
        public void ExceptionOnGuiThreadOpensCrashDialog()
        {
            Assert.NotNull(s_window.Value);
            string shown = null;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // whatever dialog opened is closed, so a missing handler fails instead of hanging
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog == null) return;
                if (dialog is CrashHandlerDialog)
                    shown = dialog.Controls.Find("m_richTextBox", true).FirstOrDefault()?.Text;
                dialog.Close();
            };
            timer.Start();
            Application.OnThreadException(new InvalidOperationException("crash test"));
            timer.Dispose();
            Assert.Contains("crash test", shown);
        }
    }
}
