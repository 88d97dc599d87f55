/*
 * The camera calibration editor: a panel whose window hosts the native calibration library
 * (CaAPI). The library instance is created with the panel's window and destroyed with it; a
 * project is kept per camera in the user's application data, encrypted with the device password. An info message (rich text) takes
 * the place of the editor where the system cannot run it.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public class CameraCalibrationControl : UserControl
    {
        private IntPtr m_instance = IntPtr.Zero;
        private readonly RichTextBox m_info = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, Visible = false, BorderStyle = BorderStyle.None };
        private string m_projectPath;
        private string m_projectPassword;

        private static string ProjectFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CameraCalibration");

        public CameraCalibrationControl()
        {
            Controls.Add(m_info);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (m_info.Visible)
                return;
            Directory.CreateDirectory(ProjectFolder);
            var desc = new CaAPI.Desc
            {
                host_application_id = Application.ProductName,
                storage_user_cache_path = ProjectFolder,
                storage_user_app_data_path = ProjectFolder,
                language = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
            };
            m_instance = CaAPI.Create(Handle, ref desc);
            CaAPI.SetWindowSize(m_instance, Width, Height, DeviceDpi);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (m_instance != IntPtr.Zero)
            {
                CaAPI.Destroy(m_instance);
                m_instance = IntPtr.Zero;
            }
            base.OnHandleDestroyed(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (m_instance != IntPtr.Zero)
                CaAPI.SetWindowSize(m_instance, Width, Height, DeviceDpi);
        }

        /// <summary>Shows the message instead of the editor (isRtf: the text is rich text).</summary>
        public void SetInfoMessage(string message, bool isRtf)
        {
            if (isRtf)
                m_info.Rtf = message;
            else
                m_info.Text = message;
            m_info.Visible = true;
        }

        /// <summary>Loads the camera's project (one file per camera MAC and video input) or creates it.</summary>
        public void LoadOrCreateCalibrationProject(string name, string uri, string user, string password, int videoInput, string macAddress)
        {
            if (m_instance == IntPtr.Zero)
                return;
            m_projectPath = Path.Combine(ProjectFolder, (macAddress ?? "").Replace(":", "") + "_" + videoInput + ".caproj");
            var desc = new CaAPI.ProjectDesc
            {
                project_name_utf8 = name,
                file_path_abs_utf8 = m_projectPath,
                password_utf8 = password,
                uri_utf8 = uri,
                uri_username_utf8 = user,
                uri_password_utf8 = password,
                mac_address = macAddress,
                video_line = videoInput
            };
            // a copy: the caller wipes its clear text after the call
            m_projectPassword = new string(password.ToCharArray());
            CaAPI.UnloadProject(m_instance);
            CaAPI.LoadOrCreateProject(m_instance, ref desc);
        }

        public CaAPI.ProjectWorkingState GetProjectWorkingState()
        {
            return m_instance == IntPtr.Zero ? CaAPI.ProjectWorkingState.Unknown : (CaAPI.ProjectWorkingState)CaAPI.GetProjectWorkingState(m_instance);
        }

        public void SaveCalibrationProject()
        {
            if (m_instance != IntPtr.Zero && m_projectPath != null)
                CaAPI.SaveProject(m_instance, m_projectPath, m_projectPassword);
        }

        public void ShowCalibrationActivationDialog()
        {
            if (m_instance != IntPtr.Zero)
                CaAPI.ShowCalibrationSaveToDeviceDialog(m_instance);
        }

        public bool IsShowingCalibrationActivationDialog()
        {
            return m_instance != IntPtr.Zero && CaAPI.IsShowingCalibrationSaveToDeviceDialog(m_instance) != 0;
        }

        public bool HasUnsavedChanges()
        {
            return m_instance != IntPtr.Zero && CaAPI.HasUnsavedChanges(m_instance) != 0;
        }

        /// <summary>A frozen editor takes no input.</summary>
        public void Freeze(bool on)
        {
            Enabled = !on;
        }
    }
}
