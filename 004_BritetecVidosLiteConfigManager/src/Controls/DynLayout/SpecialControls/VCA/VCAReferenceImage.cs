using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Net;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using System.Linq;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public class VCAReferenceImage : DynControl<VCAReferenceImageControl>
    {
        /// <summary>
        /// Firmware version used in the &gt;= check that chooses between the two flags for the
        /// listed device types.
        /// </summary>
        private const uint FirmwareVersionVcaV2 = 1104;

        private static ClassInfo m_classInfo;

        private bool m_isHD;
        /// <summary>
        /// Reset sets both counters to 0, LoadValues raises the target to 1, and each
        /// m_imageChecked value raises the loaded count. When the two match, the target goes back
        /// to -1 and the parent is notified.
        /// </summary>
        private int m_valuesLoaded = -1;
        private int m_valuesToLoad = -1;

        /// <summary>
        /// Value id used to route a fetched image back through AddValue.
        /// </summary>
        public const string m_imageChecked = "img:imageChecked";
        private ushort m_videoLineID = 1;

        private WebImageLoader m_webImageLoader;

        private IDevice m_device;
        public override Britetec.VidosLite.ConfigManager.DynLayout.ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static IDynControl CreateDynControl(Britetec.VidosLite.ConfigManager.DynLayout.Attributes a)
        {
            return new VCAReferenceImage();
        }

        public static ClassInfo GetClassInfo()
        {
            // Built once on first use and shared by all instances; it registers the control's name
            // and the factory that creates it.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("vcaReferenceImage");
                m_classInfo.SetProperties(DCProperties.UserPrivileges);
                m_classInfo.createControl = CreateDynControl;
            }
            return m_classInfo;
        }

        public VCAReferenceImage()
        {
            m_control = new VCAReferenceImageControl(this);
        }
        private void CheckIfImageExists(IDevice device, string path)
        {
            if (m_webImageLoader == null)
            {
                // The loader is created once with its callbacks wired to this control, then reused
                // for later fetches.
                m_webImageLoader = new WebImageLoader(Control);
                m_webImageLoader.imageReceived = new System.Action<object, System.Drawing.Image>(WebImageLoaderImageReceived);
                m_webImageLoader.error = new System.Action<object, string>(WebImageLoaderError);
            }
         
            m_webImageLoader.LoadPicture(path, device);
        }

        private void WebImageLoaderImageReceived(object sender, System.Drawing.Image image)
        {
            // A frozen control discards the result. An image with no width or height is dropped
            // without counting as loaded.
            if (State == ControlState.Freeze) return;

            if (image != null && image.Width > 0 && image.Height > 0)
            {
                AddValue(m_imageChecked, image as object, new ValueOptions());
            }
        }
        private void WebImageLoaderError(object sender, string message)
        {
            // On a failed fetch the parent still hears that values were received, even though no
            // image arrived.
            SendEventValueReceived();
        }

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            if (State == ControlState.Freeze) return;

            // The VCACONFIG reply is treated as a file name under /ext/vol_2/ on the selected
            // device, and that file is fetched.
            if (RcppUtil.IsEqualTag(id, OpCode.VCACONFIG))
            {
                CheckIfImageExists(m_device, "/ext/vol_2/" + val.ToString());
            }

            if (id == m_imageChecked)
            {
                // A null image still counts as loaded.
                if (val != null)
                {
                    DControl.SetReferenceImage(val as Image);
                }
                m_valuesLoaded++;
            }
            // With a target of 1 and one image counted, the values match: the target is reset to
            // -1 so that later calls do not fire again, and the parent is notified.
            if (m_valuesToLoad == m_valuesLoaded)
            {
                m_valuesToLoad = -1;
                SendEventValueReceived();
            }
        }

        string tr(string text)
        {
            return Translator.Translate("VCA", text);
        }

        public override void LoadValues()
        {
            if (State == ControlState.Freeze) return;
            // Reset shows the default background and zeroes the counters before any early exit.
            Reset();
            // Each early exit locks the control with a message and still notifies the parent, so
            // no read is left pending.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null ||
                Info.IDynParentControl.IResourceView.Targets.Devices.Count() == 0)
            {
                LockControl(tr("No device selected."));
                SendEventValueReceived();
                return;
            }

            if (Info.IDynParentControl.IResourceView.Targets.Devices.Count() > 1)
            {
                LockControl(tr("Multiselection"));
                SendEventValueReceived();
                return;
            }

            m_device = Info.IDynParentControl.IResourceView.Targets.Devices.First();
            ConfCapabilityList common;
            if (!m_device.Capabilities.TryGetCommon(out common))
            {
                LockControl(tr("Device capability unknown."));
                SendEventValueReceived();
                return;
            }
            bool isMperc = false;
            bool isOtherDev = false;
            bool isNonMPEG = false;
            bool supportVCAv2 = RcppUtil.IsDeviceFirmwareVersion(m_device, ">=", FirmwareVersionVcaV2);
            // For the listed types, firmware at or above FirmwareVersionVcaV2 sets isMperc and
            // older firmware sets isNonMPEG; every other type sets isOtherDev.
            switch (m_device.Type)
            {
                case DeviceType.MPercHD:
                case DeviceType.MPerc5x5:
                case DeviceType.MPerc6000:
                case DeviceType.MPercHD_X:
                case DeviceType.MPercmmX:
                case DeviceType.MPercmm2x:
                    if (supportVCAv2)
                        isMperc = true;
                    else
                        isNonMPEG = true;
                    break;
                default:
                    isOtherDev = true;
                    break;
            }
            if (!(isMperc || isOtherDev || isNonMPEG))
            {
                LockControl(tr("No device selected."));
                SendEventValueReceived();
                return;
            }
            if (m_device.Capabilities.VideoInputCount <= 0)
            {
                LockControl("Video input count is 0.");
                SendEventValueReceived();
                return;
            }
            m_isHD = m_device.Capabilities.IsHD;

            ValueOptions vo = GetValueOptions(null);
            // Raises the target to 1 for the single read issued below.
            m_valuesToLoad++;
            m_device.ReadDeviceValue(OpCode.VCACONFIG, m_videoLineID, vo);
        }

        public override void Reset()
        {
            DControl.SetDefaultBG();
            m_valuesLoaded = 0;
            m_valuesToLoad = 0;
            base.Reset();
        }
    }
}
