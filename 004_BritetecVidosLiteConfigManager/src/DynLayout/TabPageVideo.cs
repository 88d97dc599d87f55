/*
 * The logic of the analytics page
 * of the selected cameras, created by the "vca" control (VCA) and fed by it with every reply,
 * write confirmation, error and device message. It keeps one DeviceValueContainer per camera, the
 * pre-position (scene) bound to each analytics profile, and the live video of the page's "Video"
 * control, whose analytics helper (Data) holds the configuration the panels edit. It locks the
 * cameras' current analytics profile while the page is loaded (LockManager, owner: the VCA
 * control) and hands every event to its panels (IViprocModeControl). Replies of its own reads carry
 * PageTag; every other reply goes to the panel whose ID it carries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using VcaConfigStateEnum = PhotonFlowLib.VcaConfigStateEnum;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class TabPageVideo
    {
        /// <summary>
        /// The analytics mode a camera reports. Values other than these two are profile indexes
        /// (0-15, 0xFD for the merged profile).
        /// </summary>
        public enum VcaMode : byte
        {
            Off = 0xFE,
            Single = 0xFF
        }

        public static class TranslatedMessages
        {
            public static string ConfigurationInProgress { get { return tr("The analytics configuration is being changed by another user. Please try again later."); } }
        }

        private const int PageTag = 0;
        private const int ManualModeControlID = 1;
        private const string ViprocScene = "rcpp:0A3B0830n0";
        private const string ViprocDefault = "rcpp:0CBB0130n0";
        private const string ViprocParams = "rcpp:08020C30n0";

        public VCA m_parent;
        /// <summary>A tracking mode chosen before the configuration was parsed; the panel applies it once.</summary>
        public byte? m_trackingMode;

        private readonly List<IViprocModeControl> m_modeControls = new List<IViprocModeControl>();
        /// <summary>Pre-position bound to each analytics profile: profile -> scene.</summary>
        private readonly Dictionary<int, int> m_viprocScenes = new Dictionary<int, int>();
        private bool m_layoutDirty;
        private bool m_active;

        public TabPageVideo(VCA parent)
        {
            m_parent = parent;
        }

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("TabPageVideo", text);
        }

        #region properties
        public VCA VCAControl { get { return m_parent; } }

        public Dictionary<DeviceValueKey, DeviceValueContainer> DeviceValueContainer { get; } = new Dictionary<DeviceValueKey, DeviceValueContainer>();

        /// <summary>Analytics helper of the page's live video; null without a "Video" control.</summary>
        public ConfigHelper Data { get; private set; }

        public string CurrentAnalysisType { get; set; } = "";

        public int CurrentScene { get; set; }

        public bool IsDome
        {
            get { return Cameras.Any(c => c.Device.IsPTZCamera); }
        }

        /// <summary>LockedByMe only when this client holds the profile lock of every camera.</summary>
        public LockState LockState
        {
            get
            {
                var cams = Cameras.ToList();
                if (cams.Count == 0)
                    return LockState.Unknown;
                if (cams.Any(c => c.Lock.State == LockState.LockedByOther))
                    return LockState.LockedByOther;
                return cams.All(c => c.Lock.State == LockState.LockedByMe) ? LockState.LockedByMe : LockState.Unknown;
            }
        }

        private IEnumerable<Camera> Cameras
        {
            get
            {
                var targets = m_parent.SharedSettings.Targets;
                return targets == null ? Enumerable.Empty<Camera>() : targets.Cameras.OfType<Camera>();
            }
        }
        #endregion

        #region page
        public void InitControls()
        {
            FillContainers();
            m_modeControls.Add(new ViprocModeControlManual(this, IsDome, ManualModeControlID, true, true));
        }

        public void LoadValues()
        {
            Activate(true);
            m_layoutDirty = false;
            FillContainers();
            ConnectVideo();

            LockManager.LockBasedOnVcaMode(m_parent, Cameras);
            LoadValue(ViprocScene, PageTag);
            LoadValue(ViprocDefault, PageTag);
            LoadValue(ViprocParams, PageTag);
            foreach (var ctrl in m_modeControls)
                ctrl.Init();
        }

        public void SaveValues()
        {
            foreach (var ctrl in m_modeControls)
                ctrl.SaveValues();
        }

        public bool IsValidData(ref string message)
        {
            foreach (var ctrl in m_modeControls)
            {
                if (!ctrl.IsValidData(ref message))
                    return false;
            }
            return true;
        }

        public void Reset()
        {
            foreach (var ctrl in m_modeControls)
                ctrl.Reset();
        }

        /// <summary>Deactivating releases the profile locks and stops listening to the video.</summary>
        public void Activate(bool active)
        {
            if (m_active != active)
            {
                m_active = active;
                if (active)
                {
                    LockManager.lockChanged += OnLockChanged;
                }
                else
                {
                    LockManager.lockChanged -= OnLockChanged;
                    LockManager.UnLock(m_parent);
                    if (Data != null)
                        Data.vcaStateChanged -= OnVcaStateChanged;
                }
            }
            foreach (var ctrl in m_modeControls)
                ctrl.Activate(active);
        }

        /// <summary>Reads all values of the page again.</summary>
        public void Reload()
        {
            var sync = m_parent.Info.Sync;
            if (sync != null && sync.InvokeRequired)
                sync.BeginInvoke(new Action(m_parent.LoadValues), null);
            else
                m_parent.LoadValues();
        }

        public void SetLayoutDirty()
        {
            m_layoutDirty = true;
        }

        /// <summary>Rebuilds the page when its layout depends on a changed value (or when forced).</summary>
        public void ReloadLayout(bool force = false)
        {
            if (!force && !m_layoutDirty)
                return;
            m_layoutDirty = false;
            var page = m_parent.Info.IDynParentControl;
            page?.DynTabControl?.RecreateTabPage(new[] { page.ConfigXmlPage.AbsoluteCID });
        }

        /// <summary>Disables the page's table while a pre-position is being moved to.</summary>
        public void LockControl(bool locked)
        {
            var table = m_parent.GetSlave("TABLE");
            if (table != null)
                table.AlwaysDisabled = locked;
        }

        public void ChangeName(string name)
        {
            var ctrl = m_parent.GetSlave("Name");
            if (ctrl != null)
                ctrl.ValueString = name;
        }

        public void OnWriteError(string message)
        {
            m_parent.AddErrorMessage(message);
            m_parent.SetErrorMessageInGroup(m_parent.ParentControl);
        }
        #endregion

        #region scenes
        public void AddViprocScene(int viprocMode, int scene)
        {
            m_viprocScenes[viprocMode] = scene;
        }

        public bool ContainsScene(int scene)
        {
            return m_viprocScenes.ContainsValue(scene);
        }
        #endregion

        #region values
        public void LoadValue(string id, int voTag)
        {
            m_parent.LoadValue(id, voTag);
        }

        public void LoadDeviceValue(string id, int voTag)
        {
            m_parent.LoadDeviceValue(id, voTag);
        }

        public void AddValue(string id, object val, ValueOptions vo)
        {
            if (!(vo.Tag is int tag) || tag != PageTag)
            {
                foreach (var ctrl in m_modeControls.Where(c => vo.Tag is int t && t == c.ID))
                    ctrl.AddValue(id, val, vo);
                return;
            }
            uint opcode = 0;
            ushort num = 0;
            if (!RcpPlusValue.ParseControlId(id, ref opcode, ref num))
                return;
            DeviceValueContainer container;
            if (!DeviceValueContainer.TryGetValue(new DeviceValueKey(vo.Device, num), out container))
                return;
            switch (RcppUtil.ConvertValueIDTo0(id))
            {
                case ViprocScene:
                    CurrentScene = Convert.ToInt32(val);
                    AddViprocScene(container.ViprocMode, CurrentScene);
                    break;
                case ViprocDefault:
                    container.TemplateScenario = Convert.ToInt32(val);
                    break;
                case ViprocParams:
                    var config = val as byte[];
                    if (config != null && config.Length >= 4)
                        container.ViprocId = new VcaConfiguration(config).Id;
                    break;
            }
        }

        public void ValueWritten(string id, ValueOptions vo)
        {
            foreach (var ctrl in m_modeControls)
                ctrl.ValueWritten(id, vo);
        }

        public void RWError(string id, ValueOptions vo)
        {
            OnWriteError(vo.ErrorMessage);
        }

        public void MessageReceived(IDevice device, OpCode opcode, ushort num, object val)
        {
            foreach (var ctrl in m_modeControls)
                ctrl.MessageReceived(device, opcode, num, val);
        }
        #endregion

        #region private
        /// <summary>One container per selected camera, seeded with the camera's algorithm and profile.</summary>
        private void FillContainers()
        {
            DeviceValueContainer.Clear();
            foreach (Camera cam in Cameras)
            {
                DeviceValueContainer[new DeviceValueKey(cam.Device, cam.ID)] = new DeviceValueContainer
                {
                    ViprocDllName = cam.VCAAlgorithm ?? "",
                    ViprocMode = cam.Lock.CurrentProfile
                };
            }
        }

        /// <summary>Takes the analytics helper of the "Video" control, has it load the configuration and loads the video.</summary>
        private void ConnectVideo()
        {
            var slave = m_parent.GetSlave("Video");
            var video = slave?.Control as DynSnapshotViewControl;
            if (video == null)
                return;
            if (video.LiveVideo == null)
                video.Initialize(MonitorEncoder.MPEG, slave, false);
            var data = video.LiveVideo?.Vca;
            if (data == null)
                return;
            if (Data != null)
                Data.vcaStateChanged -= OnVcaStateChanged;
            Data = data;
            Data.SupportVcaConfig = true;
            Data.vcaStateChanged += OnVcaStateChanged;
            Data.ReloadPlugin(true);
            // the video connects as its layout says (autoconnect); its display's VCA host then takes the configuration
            slave.LoadValues();
        }

        private void OnVcaStateChanged(VcaConfigStateEnum state)
        {
            foreach (var ctrl in m_modeControls)
                ctrl.VcaStateChanged(state);
        }

        private void OnLockChanged(ProfileLock plock, LockState state)
        {
            if (m_parent.State == ControlState.Freeze || !Cameras.Contains(plock.Camera))
                return;
            DeviceValueContainer container;
            if (DeviceValueContainer.TryGetValue(new DeviceValueKey(plock.Camera.Device, plock.Camera.ID), out container))
                container.ViprocMode = plock.CurrentProfile;
            if (state == LockState.LockedByOther)
            {
                OnWriteError(TranslatedMessages.ConfigurationInProgress);
            }
            // Re-applies the panels' enable state, which follows LockState.
            foreach (var ctrl in m_modeControls)
                ctrl.AlwaysDisabled(false);
        }
        #endregion
    }
}
