/*
 * Hosts the camera calibration editor as a dynamic-layout control. On load it first checks whether
 * the graphics hardware meets the calibration requirements, caching that answer in a static field,
 * and shows a rich-text explanation instead when it does not. On a supported system it takes the
 * first targeted camera and refuses calibration-dependent inputs on non-PTZ cameras. It loads or
 * creates that camera's project only when the camera differs from the last one loaded. A Windows
 * Forms timer polls the inner control for unsaved changes and an open activation dialog, and
 * drives the control state and the main window's save button from them.
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using JetBrains.Annotations;
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.VdnAppearance;

using OpCode = MivoTra.VideoSystems.RcppNet.Abstractions.OpCode;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public class CameraCalibration : DynControl<CameraCalibrationControl>
    {
        /// <summary>
        /// Shared by every instance; built on the first GetClassInfo call and reused after that.
        /// </summary>
        protected static ClassInfo m_classInfo = null;

        // Periodic timer to update control state
        readonly System.Windows.Forms.Timer m_stateUpdateTimer;

        // The camera for which the currently loaded calibration project applies to
        private Camera? m_loadedCamera = null;

        /// <summary>
        /// Rich-text body shown in the info area when IsSupported returns false; it is passed to
        /// SetInfoMessage unchanged.
        /// </summary>
        private const string UnsupportedGraphicsText =
            "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fswiss Segoe UI;}}{\\colortbl ;\\red0\\green102\\blue204;}\r\n" +
            "\\f0\\fs20\r\n" +
            "{\\b\\fs30 Graphics card not supported by calibration page.}\\par\r\n" +
            "\\par\r\n" +
            "{\\b Minimum Requirements:}\\par\r\n" +
            "\\u8226? Direct3D 11 Feature Level 10.1\\par\r\n" +
            "\\par\r\n" +
            "{\\b Supported GPUs:}\\par\r\n" +
            "\\u8226? Intel HD Graphics >= Gen6\\par\r\n" +
            "\\u8226? NVidia GeForce/Quadro >= Fermi series (2010+)\\par\r\n" +
            "\\u8226? AMD Radeon >= HD3000 series (2010+)\\par\r\n" +
            "\\par\r\n" +
            "Note: Hyper-V is only supported with vGPU enabled\\par\r\n" +
            "\\par\r\n" +
            "\\u8226? {\\b  What is a \"Feature Level\"?}\\par\r\n" +
            "A feature level is a hardware characteristic of your graphics card. Even if you have the latest software (DirectX 12) installed, your hardware may be limited to an older feature level such as 10.1 or 11.0.\\par\r\n" +
            "\\par\r\n" +
            "\\u8226? {\\b How to Fix Error Messages}\\par\r\n" +
            "Try the following steps:\\par\r\n" +
            "\\par\r\n" +
            "1. Update your graphics driver: Install the latest drivers directly from the manufacturer's website (NVIDIA, AMD, or Intel). Often, only an updated driver unlocks support for certain feature levels.\\par\r\n" +
            "\\par\r\n" +
            "2. Run Windows Update: DirectX updates are delivered exclusively through {\\field{\\*\\fldinst{HYPERLINK \"https://support.microsoft.com/en-us/windows/which-version-of-directx-is-on-your-pc-3c688307-6c44-2ff5-9df7-d90d92bf5239\"}}{\\fldrslt{\\ul\\cf1 Windows Update}}} on Windows 10 and 11.\\par\r\n" +
            "\\par\r\n" +
            "3. DirectX End-User Runtimes: Install the {\\field{\\*\\fldinst{HYPERLINK \"https://www.microsoft.com/en-za/download/details.aspx?id=35\"}}{\\fldrslt{\\ul\\cf1 DirectX End-User Runtime Web Installer}}} package from Microsoft. It adds missing libraries that many games require.\\par\r\n" +
            "\\par\r\n" +
            "4. Hardware Check: Press Windows key + R, type dxdiag, and check the Feature Levels section in the Display tab. If 10.1 is not listed there, your current graphics card does not technically support this requirement.\\par\r\n" +
            "\\par\r\n" +
            "Important Note: If your graphics card is physically too old (e.g., only supports Feature Level 10.0), this cannot be changed through software downloads. In this case, only a hardware upgrade will help.\\par\r\n" +
            "}";

        /// <summary>
        /// Calls CaAPI.CheckSystemRequirements only on the first call and caches the outcome in
        /// UnsupportedState; nothing here sets it back to Unknown, so any result other than
        /// RCWRAP_OK counts as unsupported from then on.
        /// </summary>
        public static bool IsSupported()
        {
            if (UnsupportedState == SupportState.Unknown)
                UnsupportedState = CaAPI.CheckSystemRequirements() == Enums.RcWrapperError.RCWRAP_OK
                    ? SupportState.Supported
                    : SupportState.UnmatchedMinRequirements;

            return UnsupportedState == SupportState.Supported;
        }


        #region DynControl overrides

        public CameraCalibration() : this(null)
        {
            Info.Flags |= ControlFlags.BackgroundSaving;
            DisableCondition &= ~DisableConditionEnum.NotConnected_VSDK;
        }

        public CameraCalibration(Attributes? a)
        {
            // Both lines are bit operations, so flags and disable conditions set by the base class
            // stay as they are.
            Info.Flags |= ControlFlags.BackgroundSaving;
            DisableCondition &= ~DisableConditionEnum.NotConnected_VSDK;

            m_control = new CameraCalibrationControl();
            // No Interval is set, so the timer ticks at the Windows Forms default of 100 ms on the
            // UI thread until Dispose stops it.
            m_stateUpdateTimer = new System.Windows.Forms.Timer();
            m_stateUpdateTimer.Tick += OnStateUpdateTimer_Tick;
            m_stateUpdateTimer.Start();
        }

        /// <summary>
        /// Maps the inner control's status onto the control state and the save button; a frozen
        /// control is skipped so the poll cannot overwrite Freeze.
        /// </summary>
        private void OnStateUpdateTimer_Tick(object? sender, EventArgs e)
        {
            if (State == ControlState.Freeze)
                return;

            if (m_control is CameraCalibrationControl ctrl)
            {
                bool hasChanges = ctrl.HasUnsavedChanges();

                if (GlobalState.Instance.MainWindow != null)
                    GlobalState.Instance.MainWindow.SetSaveButtonState(hasChanges);

                if (ctrl.IsShowingCalibrationActivationDialog())
                {
                    // When the activation prompt is open, we are in the Saving
                    // state, since some parts of the app should not yet allow
                    // navigation.
                    SetState(ControlState.Saving);

                    // Overrides the hasChanges value set just above, so the save button stays
                    // disabled while the dialog is open.
                    if (GlobalState.Instance.MainWindow != null)
                        GlobalState.Instance.MainWindow.SetSaveButtonState(false);
                }
                else
                {
                    // Example: the dialog has just closed and unsaved changes remain. The state
                    // first drops from Saving to Loaded here, then is set to Changed below;
                    // without changes it settles on Loaded.
                    if (State == ControlState.Saving || !hasChanges)
                        SetState(ControlState.Loaded);

                    if (hasChanges && State != ControlState.Freeze)
                        SetState(ControlState.Changed);
                }
            }
        }

        public override void Dispose()
        {
            m_loadedCamera = null;

            m_stateUpdateTimer?.Stop();

            base.Dispose();
        }

        public override void Reset()
        {
            base.Reset();
            // Forgetting the loaded camera makes the next LoadValues load the project again, even
            // for the same camera.
            m_loadedCamera = null;
        }

        public override void Freeze(bool on)
        {
            base.Freeze(on);

            if (m_control is CameraCalibrationControl ctrl)
                ctrl.Freeze(on);

            // Freezing also forgets the camera, so the next load after unfreezing loads or creates
            // the project again instead of keeping the one in memory.
            if (on)
                m_loadedCamera = null;
        }

        public override void LoadValues()
        {
            // On unsupported hardware only the explanation is shown, and the method returns before
            // any state change, so the control never enters Loading or Loaded.
            if (!IsSupported())
            {
                // Use Directx11 for Feature level validation
                // https://support.microsoft.com/en-us/windows/feature-level-troubleshooting-techniques-and-workarounds-cbda4fef-cd48-a516-2cfa-436b393de478
                // https://answers.microsoft.com/en-us/windows/forum/all/direct3d-and-direct-display-features-in-directx/c42e5609-bbb9-42e4-893c-80ace23f923c


                const string noFutureLevelMessage = UnsupportedGraphicsText;

                if (m_control is CameraCalibrationControl ctrlUnsupported)
                    ctrlUnsupported.SetInfoMessage(noFutureLevelMessage, true);

                return;
            }

            // Only the first target is used; if it is missing or not a Camera, cam is null, both
            // the checks and the project load are skipped, and the control goes straight to
            // Loaded.
            var targets = Info.IDynParentControl.IResourceView.Targets;
            var cam = targets.Cameras.FirstOrDefault() as Camera;

            if (cam != null && cam.Device.Capabilities.TryGetRcpp(out var devCaps))
            {
                // Calibration is refused when the RCPP capabilities mark this input as calibration
                // dependent, but PTZ cameras are always let through. A device without RCPP
                // capabilities skips the check.
                bool inVcaMode = devCaps.CalibrationLineDependencies.CalibrationDependent(cam.ID);

                if (cam.Device.IsPTZCamera)
                    inVcaMode = false;

                if (inVcaMode)
                {
                    // Returns with the state untouched and no project loaded.
                    AddErrorMessage("Camera or video input cannot be calibrated.");

                    return;
                }
            }

            SetState(ControlState.Loading);

            // Skips the load when the same camera is already loaded; Reset, Freeze(true) and
            // Dispose clear m_loadedCamera to force a fresh load.
            if (cam != null && cam != m_loadedCamera)
            {
                if (m_control is CameraCalibrationControl ctrl)
                {
                    var urlSettings = cam.Device.URL;
                    var deviceUrlHTTP = cam.Device.HttpUrl;
                    int videoInput = cam.ID;
                    var macAddress = cam.MacAddress;

                    SecureStringTools.Use
                    (
                        urlSettings.SecurePassword,
                        (securePwd) => ctrl.LoadOrCreateCalibrationProject(cam.Name, deviceUrlHTTP, urlSettings.Username, securePwd, videoInput, macAddress)
                    );

                    // Recorded only after the load call returns, so an exception there leaves the
                    // previous camera in place and the next LoadValues tries again.
                    m_loadedCamera = cam;
                }
            }

            SetState(ControlState.Loaded);
        }

        /// <summary>
        /// Saves in both branches. For an Available or ActiveOnDevice project it then opens the
        /// activation dialog and leaves the state to the timer, which shows Saving while the dialog
        /// is open.
        /// </summary>
        public override void SaveValues()
        {
            if (m_control is CameraCalibrationControl ctrl)
            {
                var state = ctrl.GetProjectWorkingState();

                if ((state == CaAPI.ProjectWorkingState.Available) || (state == CaAPI.ProjectWorkingState.ActiveOnDevice))
                {
                    ctrl.SaveCalibrationProject();
                    ctrl.ShowCalibrationActivationDialog();
                }
                else
                {
                    ctrl.SaveCalibrationProject();
                    SetState(ControlState.Loaded);
                }
            }
        }

        [NotNull]
        public new static IDynControl CreateDynControl(Attributes a)
            => new CameraCalibration(a);

        #endregion

        #region DynLayoutSpecificControl Members

        public override ClassInfo ClassInfo
            => GetClassInfo();

        /// <summary>
        /// Registers the name cameracalibration and uses CreateDynControl as both the web and the
        /// regular control factory.
        /// </summary>
        [NotNull]
        public static new ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();

                m_classInfo.SetName("cameracalibration");

                m_classInfo.createWebControl = m_classInfo.createControl = CreateDynControl;
            }
            return m_classInfo;
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
        }

        #endregion

        #region Supportedstate

        private enum SupportState
        {
            Unknown,
            Supported,
            UnmatchedMinRequirements
        }

        /// <summary>
        /// Cached outcome of IsSupported: Unknown until the first check, then Supported or
        /// UnmatchedMinRequirements.
        /// </summary>
        private static SupportState UnsupportedState = SupportState.Unknown;

        #endregion
    }
}
