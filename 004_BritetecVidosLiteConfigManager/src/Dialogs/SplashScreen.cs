/*
 * Shows a borderless start-up window that hosts a WPF view inside a Windows Forms form through an
 * ElementHost, with a view model that holds the progress and status text. Progress arrives two
 * ways: by direct SetProgress calls, or by the progressChanged event subscribed in the constructor
 * and dropped again in Dispose. Both paths go through UpdateProgress, which moves to the view's
 * dispatcher thread when needed, updates the view model and then forces a WPF render so the bar
 * moves while the UI thread stays busy.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class SplashScreen : Form
    {
        /// <summary>
        /// Size in pixels at 96 DPI; AutoScaleMode is None, so OnHandleCreated scales it by hand.
        /// </summary>
        private const int DesignWidth = 600;
        private const int DesignHeight = 400;

        private ElementHost m_elementHost;
        private readonly SplashScreenView m_splashView;
        private readonly SplashScreenViewModel m_viewModel;
        private System.ComponentModel.Container components;

        #region Constructors

        public SplashScreen()
        {
            // Must run first because it creates m_elementHost, which receives the WPF view below.
            InitializeComponent();

            BackColor = ColorScheme.DialogBackgroundColor;
            // When the embedded icon resource is not found, the stream is null and the form keeps
            // its default icon.
            using (var iconStream = Assembly.GetAssembly(typeof(ConfigManagerMainWindow)).GetManifestResourceStream("Britetec.VidosLite.ConfigManager.Content.Icons.ConfigurationManagerIcon.ico"))
            {
                if (iconStream != null)
                {
                    Icon = new Icon(iconStream);
                }
            }

            m_viewModel = new SplashScreenViewModel();
            m_splashView = new SplashScreenView
            {
                DataContext = m_viewModel,
            };
            m_elementHost.Child = m_splashView;
            ProgressManager.progressChanged += ProgressManager_progressChanged;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing here means later progress events no longer reach this form once it
                // is disposed.
                ProgressManager.progressChanged -= ProgressManager_progressChanged;

                if (m_elementHost != null)
                {
                    // The WPF view is detached from the host before the host is disposed.
                    m_elementHost.Child = null;
                    m_elementHost.Dispose();
                    m_elementHost = null;
                }

                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            m_elementHost = new ElementHost();
            SuspendLayout();
            // 
            // m_elementHost
            // 
            m_elementHost.BackColor = System.Drawing.Color.Transparent;
            m_elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            m_elementHost.Location = new System.Drawing.Point(0, 0);
            m_elementHost.Name = "m_elementHost";
            m_elementHost.Size = new System.Drawing.Size(DesignWidth, DesignHeight);
            m_elementHost.TabIndex = 0;
            //
            // SplashScreen
            //
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(DesignWidth, DesignHeight);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SplashScreen";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Configuration Manager";
            Controls.Add(m_elementHost);
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // Example: at 144 DPI the scale is 1.5, so 600 x 400 becomes 900 x 600; at 96 DPI the
            // size already matches and the form is not moved.
            var scaledSize = ScaleToDeviceDpi(DesignWidth, DesignHeight);
            if (ClientSize != scaledSize)
            {
                ClientSize = scaledSize;
                // Re-centered because the centered start position was worked out for the old size.
                CenterToScreen();
            }
        }

        private Size ScaleToDeviceDpi(int width, int height)
        {
            double scale = DeviceDpi / 96.0;
            return new Size(
                (int)Math.Round(width * scale),
                (int)Math.Round(height * scale));
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            RenderWpfContent();
        }

        /// <summary>
        /// Hides Control.Update instead of overriding it, so only calls made through a SplashScreen
        /// reference also render the WPF content.
        /// </summary>
        public new void Update()
        {
            base.Update();
            RenderWpfContent();
        }

        private void RenderWpfContent()
        {
            // Returns early once the form is disposing, so no work is pushed to a torn-down view.
            if (m_splashView == null || IsDisposed || Disposing)
            {
                return;
            }

            m_splashView.UpdateLayout();
            if (!m_splashView.Dispatcher.HasShutdownStarted && !m_splashView.Dispatcher.HasShutdownFinished)
            {
                // The empty Invoke at Render priority makes the dispatcher run its queued work of
                // that priority and above before returning, so the WPF view repaints even while
                // the caller holds the UI thread.
                m_splashView.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() => { }));
            }
        }

        /// <summary>
        /// Lets start-up code report progress directly, without raising the progress event.
        /// </summary>
        public void SetProgress(int progress, string message)
        {
            UpdateProgress(progress, message);
        }

        private void ProgressManager_progressChanged(ProgressManagerEventType type, int progress, string message)
        {
            // Only UpdateProgress events are shown; every other event type is ignored.
            if (type != ProgressManagerEventType.UpdateProgress)
            {
                return;
            }

            UpdateProgress(progress, message);
        }

        private void UpdateProgress(int progress, string message)
        {
            if (m_viewModel == null || IsDisposed || Disposing)
            {
                return;
            }

            // When called from another thread, the update is queued to the view's dispatcher with
            // BeginInvoke and this call returns at once, so the method runs again on the right
            // thread; if the dispatcher is shutting down, the update is dropped.
            if (!m_splashView.Dispatcher.CheckAccess())
            {
                if (!m_splashView.Dispatcher.HasShutdownStarted && !m_splashView.Dispatcher.HasShutdownFinished)
                {
                    m_splashView.Dispatcher.BeginInvoke(new Action<int, string>(UpdateProgress), progress, message);
                }

                return;
            }

            // The view model clamps the value to 0..100 before the binding picks it up.
            m_viewModel.UpdateProgress(progress, message);
            RenderWpfContent();
        }
    }
}
