using Xunit;

namespace Britetec.VidosLite.ConfigManager.Tests
{
    /// <summary>
    /// The start: MainStartup.Main in library mode (no splash, no message loop) builds the main
    /// window, which opens the settings and creates the resource views and their pages.
    /// Run under xvfb-run (the window is a real form).
    /// </summary>
    public class MainWindowTests
    {
        [Fact]
        public void StartCreatesMainWindowWithItsViews()
        {
            TestEnvironment.Ensure();
            MainStartup.m_library = true;
            MainStartup.Main(new[] { "--dontCheckConcurrentApp" });

            ConfigManagerMainWindow window = GlobalState.Instance.MainWindow;
            Assert.NotNull(window);
            Assert.False(window.KilledInConstructor);
            Assert.Same(window, GlobalState.Instance.MainWindow);
            Assert.NotNull(GlobalState.Instance.MainViewResource.DeviceResourceView);
            Assert.NotNull(GlobalState.Instance.MainViewResource.SystemDeviceResourceView);
            Assert.NotNull(GlobalState.Instance.MainViewResource.SystemResourceView);
            Assert.NotNull(GlobalState.Instance.MainViewConfig.GetConfigView(Resources.CM_Resource.Devices));
        }
    }
}
