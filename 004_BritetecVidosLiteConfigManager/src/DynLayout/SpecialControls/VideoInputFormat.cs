/*
 * Reads, shows and writes the video input format settings of one or more devices: frame rate
 * format, maximum frame rate by resolution, rotation, mirror, image stabilization and video
 * output. LoadValues resets state and starts one load task per device. ValueForwarderDoneRead
 * counts the replies, and OnValuesLoaded then fills the slave controls from the values the devices
 * now hold. Edits arrive in OnValueChanged, which may ask for confirmation before calling
 * SaveValues to write each selected line. After the writes, OnValuesSaved either resets the
 * devices or starts a reload timer, which pings every device and reloads everything once they
 * answer.
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Manager whose slave controls are looked up by the CID_ keys below. It has no real control
    /// object of its own, so the constructor sets m_control to a plain object.
    /// </summary>
    public class VideoInputFormat : DynControlManager<object>
    {
        #region Container
        /// <summary>
        /// Width and height pair used as the key of m_frameRatesForResolution. Equals compares both
        /// sides, so formats of the same size from different devices or lines land in one bucket.
        /// ToString gives e.g. "1920x1080", which is stored as the max frame rate control's value
        /// and matched again in SaveValues.
        /// </summary>
        private class Resolution
        {
            public uint W;
            public uint H;

            public override string ToString()
            {
                return String.Format("{0}x{1}", W, H);
            }

            public override bool Equals(object obj)
            {
                Resolution resolution = obj as Resolution;
                if (resolution == null)
                {
                    return false;
                } 
                return resolution.W == W && resolution.H == H;
            }

            public override int GetHashCode()
            {
                // Equal resolutions give equal hashes, e.g. 1920x1080 gives 19201080.
                return (int)W * 10000 + (int)H;
            }

            public Resolution(uint w, uint h)
            {
                this.W = w;
                this.H = h;
            }
        }

        /// <summary>
        /// One selectable format of a resolution. Format is the device format ID and FPS is the
        /// frame rate times 1000: FramerateInMHz from the verbose list, or fpsx1000 from the legacy
        /// table. So 25 fps is stored as 25000.
        /// </summary>
        private class FPSInfo
        {
            public ushort Format;
            public uint FPS;

            public FPSInfo(ushort format, uint fps)
            {
                this.Format = format;
                this.FPS = fps;
            }

            public override string ToString()
            {
                // Gives e.g. "25000@11" for 25 fps in format 11.
                return String.Format("{0}@{1}", FPS, Format);
            }

            public override bool Equals(object obj)
            {
                FPSInfo fpsinfo = obj as FPSInfo;
                if (fpsinfo == null)
                {
                    return false;
                }
                return fpsinfo.Format == Format && fpsinfo.FPS == FPS;
            }

            public override int GetHashCode()
            {
                // Rate plus format may collide for different pairs; Equals still compares both
                // fields.
                return (int)FPS + Format;
            }
        }

        /// <summary>
        /// Per-device cache of parsed values, keyed by device instance. GetValueCollection only
        /// looks up, while GetAddValueCollection creates an empty ValueCollection on first use.
        /// Code that needs the entry to exist uses the latter, and Reset empties the whole map.
        /// </summary>
        public class DeviceValueCollection
        {
            public bool GetValueCollection(IDevice device, out ValueCollection valueCollection)
            {
                return m_valueCollection.TryGetValue(device, out valueCollection);
            }

            public void GetAddValueCollection(IDevice device, out ValueCollection valueCollection)
            {
                if (m_valueCollection.TryGetValue(device, out valueCollection))
                {
                    return;
                }

                valueCollection = new ValueCollection();
                m_valueCollection.Add(device, valueCollection);
            }

            public void Clear()
            {
                m_valueCollection.Clear();
            }

            Dictionary<IDevice, ValueCollection> m_valueCollection = new Dictionary<IDevice, ValueCollection>();
        }

        /// <summary>
        /// Data read for one device. It holds the parsed verbose format list, which OnValuesLoaded
        /// sets and SaveValues and GetRotations need. It also holds, per video input line, the
        /// sensor roll rounded to a multiple of 90 and the rotation currently configured.
        /// </summary>
        public class ValueCollection
        {
            public ConfVideoInputFormatExVerbose VideoInputFormatExVerbose; 
            public Dictionary<int, uint> SensorOrientationCurRoll = new Dictionary<int, uint>();
            public Dictionary<int, int> SensorOrientationRotation = new Dictionary<int, int>();

            /// <summary>
            /// Drops only the verbose format list; the per-line roll and rotation dictionaries are
            /// kept.
            /// </summary>
            public void Clear()
            {
                VideoInputFormatExVerbose = null;
            }
        }
        #endregion

        /// <summary>
        /// Keys under which the slave controls are registered; GetSlave, SlaveExists and
        /// m_registeredControlsByKey are all queried with these strings.
        /// </summary>
        const string CID_BaseFramerate = "BaseFramerate"; 
        const string CID_RotateImage = "RotateImage";
        const string CID_RotationInfo = "RotationInfo";
        const string CID_RotationButton = "RotationButton";
        const string CID_MirrorImage = "MirrorImage";
        const string CID_MaxFramerate = "MaxFramerate";
        const string CID_EIS = "EIS";
        /// <summary>
        /// Prefix of the Get keys that ask which rotations a format supports, e.g.
        /// "rotationsForId_11" for format 11. The fps constant is the Get key that asks for the
        /// current base frame rate's label.
        /// </summary>
        const string rotationByID = "rotationsForId_";
        const string fps = "fps";

        const string CID_AnalogOutput = "AnalogOutput";
        const string CID_OutputLineCrop = "OutputLineCrop";

        /// <summary>
        /// Snapshot of the view's target devices, taken in LoadValues. Value-change, save and timer
        /// callbacks all loop over this list, so it must be loaded before any of them runs.
        /// </summary>
        List<IDevice> m_devices;
        /// <summary>
        /// True when the highest firmware among the devices is at least 0x630. It selects the
        /// verbose read path and enables rotation, mirror and the rotation-aware format byte when
        /// saving.
        /// </summary>
        private bool m_fwVersionBe630;
        /// <summary>
        /// Started after a save that needs no reboot. Its tick starts m_checkOnlineTimer, which
        /// pings the devices before everything is reloaded.
        /// </summary>
        private System.Windows.Forms.Timer m_reloadTimer;
        const int DefaultReloadTimerInterval = 2000;
        /// <summary>
        /// Mirrors the last Freeze call so the reload tick can end the reload chain while frozen.
        /// </summary>
        private bool m_freeze;
        /// <summary>
        /// Value map for the base frame rate control. It is rebuilt on every OnValuesLoaded and
        /// read by Get for the fps key.
        /// </summary>
        private ValueMapCreator m_vmcBaseFramerate;
        private System.Windows.Forms.Timer m_checkOnlineTimer;

        /// <summary>
        /// Set when the rotation button is pressed. SaveValues then writes each line's measured
        /// sensor roll instead of the angle chosen in the rotation control. Reset clears it.
        /// </summary>
        bool m_rotationButtonActive = false; 
        /// <summary>
        /// Numbers of video-out devices on CPP14, CPP15 or CPP16 and on CPP3 to CPP7_3.
        /// CreateForwarderValues counts them and GetOutputFormat compares them with
        /// m_devices.Count.
        /// </summary>
        int m_cpp14DevicesCount;
        int m_rtosDevicesCount;

        /// <summary>
        /// Reacts to an edit of any slave control, then saves. A max frame rate edit only needs the
        /// warning confirmed. Any other edit first works out whether the write requires a reboot
        /// and, if so, asks. Declining either prompt calls Reset and OnValuesLoaded, which re-fill
        /// the controls and drop the edit without writing anything.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);

            string controlKey = GetKey(iDynControl);
            // Only edits whose parent has the Forms config type count as user changes, and only
            // those trigger the max frame rate warning.
            bool changedByUser = iDynControl.Info.IDynParentControl.ConfigType == ConfigType.Forms;

            //controls for calculating list of possible rotation angle.
            if (controlKey == CID_RotationButton)
            {
                // Marks the manager dirty so SaveValues does not return early, and makes it use
                // the measured roll per line.
                IsValueChanged = true;
                m_rotationButtonActive = true;
            }

            //if the max frame rate has been changed, there are new base frame rates.
            if (controlKey == CID_MaxFramerate)
            {
                if (changedByUser && TopMostMessageBox.Show(ConfigXmlLibBase.InfoText.ChangingMaxFrameRate, tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                {
                    Reset();
                    OnValuesLoaded();
                    return;
                }
            }
            else
            {
                if (controlKey == CID_OutputLineCrop)
                {
                    // Remembered for SaveValues, which reads and writes the crop value only when
                    // this flag is set.
                    m_cropChanged = true;
                }

                // Recomputed for each edit. True makes OnValuesSaved reset the devices instead of
                // starting the reload timer.
                m_needReset = false;

                foreach (IDevice device in m_devices)
                {
                    ValueCollection valueCollection;
                    // Makes sure an entry exists. Devices read on the pre-0x630 path have no
                    // verbose list, and the check below skips them.
                    m_deviceValueCollection.GetAddValueCollection(device, out valueCollection);
                    if (valueCollection != null
                        && valueCollection.VideoInputFormatExVerbose != null)
                    {
                        foreach (ConfVideoInputFormatExVerboseItem item in valueCollection.VideoInputFormatExVerbose.Items)
                        {
                            // Only a base frame rate edit looks at the verbose items. An item with
                            // Tag 0 adds its RebootRequired flag and sets the later reload wait to
                            // 17 seconds.
                            if (item.Tag == 0 && iDynControl.Info.ControlID == CID_BaseFramerate)
                            {
                                m_needReset |= item.RebootRequired;

                                m_reloadTimerInterval = 17000;
                            }
                        }
                    }
                    // Once one device needs a reboot the answer is known, so the remaining devices
                    // are not checked.
                    if (m_needReset)
                    {
                        break;
                    }

                    // A nonzero byte 7 in a selected line's current input format also counts as
                    // needing a reboot. Lines with fewer than 8 bytes are ignored.
                    foreach (int line in GetSelectedVideoInputs(device))
                    {
                        byte[] values = null;
                        if (GetBytes(device.GetDeviceValue(RcppOpCodes.CONF_VIDEO_INPUT_FORMAT_EX_r), line, ref values)
                            && values.Length >= 8)
                        {
                            m_needReset |= values[7] != 0x00;
                        }
                    }
                }

                // One prompt covers all devices. Any answer other than Yes restores the loaded
                // values and writes nothing.
                if (m_needReset
                    && TopMostMessageBox.Show(tr("To change this setting the device must be rebooted. Do you want to change the setting and reboot the device now?")
                    , tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                {
                    Reset();
                    OnValuesLoaded(); 
                    return;
                }
            }

            // SaveValues returns at once when nothing is marked as changed.
            SaveValues();
        }

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        /// <summary>
        /// Returns a new manager on every call. GetClassInfo registers it for both desktop and web
        /// creation.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new VideoInputFormat();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new VideoInputFormat();
        }

        static ClassInfo m_classInfo = null;

        /// <summary>
        /// Builds the registration info on first use and keeps it in the static field. It registers
        /// under the name "videoinputformat" with CoverGroupOnError.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("videoinputformat");
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }

        /// <summary>
        /// Starts an asynchronous read of all devices, doing nothing until the view has a device
        /// list. Reset runs first so counters and caches from an earlier load don't carry over.
        /// BeginLoad gets the device count, one load task is created per device, and each task
        /// reports to ValueForwarderDoneRead.
        /// </summary>
        public override void LoadValues()
        {
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
            {
                //view not initialized.
                return;
            }

            Reset();

            // Read values

            m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();
            BeginLoad(m_devices.Count);

            // prüfen ob die devices alle kompatiblen firmwarve version haben
            m_fwVersionBe630 = RcppUtil.GetMaximalFirmwareVersion(m_devices) >= 0x630;

            // Devices below 0x630 cannot be edited together with devices at or above it. Every
            // control is locked with a message and the receive event is sent, and nothing is read.
            if (RcppUtil.GetMinimalFirmwareVersion(m_devices) < 0x630 && m_fwVersionBe630)
            {
                string msg = tr("Not all of the selected devices have compatible firmware version.");
                foreach (KeyValuePair<string, IDynControl> control in m_registeredControlsByKey)
                {
                    control.Value.LockControl(msg);
                }
                SendEventValueReceived();
                return;
            }

            foreach (IDevice device in m_devices)
            {
                // The task is not stored. It gets this manager, the table of values to read and
                // the completion callback.
                new ValueForwarderLoadTask(this, device, CreateForwarderValues(device, GetSelectedVideoInputs(device)), ValueForwarderDoneRead);
            }
            EndLoad();
        }

        /// <summary>
        /// Builds the table of values to read for one device, keyed by tag code, each for the given
        /// input lines. Firmware at or above 0x630 reads the verbose format list and older firmware
        /// a format options list. The current input format is read in both cases. It also counts
        /// the device's output platform family for GetOutputFormat, so it must run once per device
        /// per load, after Reset.
        /// </summary>
        private Hashtable CreateForwarderValues(IDevice device, List<int> numDescriptors)
        {
            Hashtable hashtable = new Hashtable();

            if (m_fwVersionBe630)
            {
                hashtable.Add(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_VIDEO_INPUT_FORMAT_EX_VERBOSE), new ForwarderValue(RcppOpCodes.CONF_VIDEO_INPUT_FORMAT_EX_VERBOSE, numDescriptors));
                ConfDeviceCapabilities capabilities;
                if (device.Capabilities.TryGetRcpp(out capabilities) && capabilities.ImuTag > 0)
                {
                    List<int> vewInputs = new List<int>();

                    if (device.TypeInfo.ProductID == (int)VCProductId.VCCC9010V_DNV
                        && numDescriptors.Contains(0x01))
                    {
                        vewInputs.Add(0x01);
                    }
                    if (vewInputs.Count > 0)
                    {
                        hashtable.Add(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_SENSOR_ORIENTATION), new ForwarderValue(RcppOpCodes.CONF_SENSOR_ORIENTATION, vewInputs));
                    }
                }
            }
            else
            {
                hashtable.Add(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_VIDEO_INPUT_FORMAT_EX_OPTIONS), new ForwarderValue(RcppOpCodes.CONF_VIDEO_INPUT_FORMAT_EX_OPTIONS, numDescriptors));
            }
            hashtable.Add(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_VIDEO_INPUT_FORMAT_EX_r), new ForwarderValue(RcppOpCodes.CONF_VIDEO_INPUT_FORMAT_EX_r, numDescriptors));

            ConfDeviceCapabilities capab;
            // Output values are read only when the capabilities report video out. CPP14, CPP15 and
            // CPP16 add standard options and cropping. CPP3 to CPP7_3 add the display format.
            // Other platforms read only the output standard and are counted in neither family.
            if (device.Capabilities.TryGetRcpp(out capab) && capab.Vout)
            {
                hashtable.Add(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_VIDEO_OUT_STANDARD_r), new ForwarderValue(RcppOpCodes.CONF_VIDEO_OUT_STANDARD_r, numDescriptors));
                switch (device.TypeInfo.Platform)
                {
                    case DTPlatform.CPP14:
                    case DTPlatform.CPP16:
                    case DTPlatform.CPP15:
                        hashtable.Add(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_VIDEO_OUT_STANDARD_OPTIONS), new ForwarderValue(RcppOpCodes.CONF_VIDEO_OUT_STANDARD_OPTIONS, numDescriptors));
                        hashtable.Add(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_VIDEO_OUT_CROPPING_r), new ForwarderValue(RcppOpCodes.CONF_VIDEO_OUT_CROPPING_r, numDescriptors));
                        m_cpp14DevicesCount++;
                        break;
                    case DTPlatform.CPP3:
                    case DTPlatform.CPP4:
                    case DTPlatform.CPP5:
                    case DTPlatform.CPP6:
                    case DTPlatform.CPP7:
                    case DTPlatform.CPP7_3:
                        hashtable.Add(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_VIDEO_OUT_DISPLAY_FORMAT_r), new ForwarderValue(RcppOpCodes.CONF_VIDEO_OUT_DISPLAY_FORMAT_r, numDescriptors));
                        m_rtosDevicesCount++;
                        break;
                    
                }

            }
            return hashtable;
        }

        /// <summary>
        /// Writes the edits to every selected line of every device. It stops a pending reload,
        /// takes the format list from the base or max frame rate control, and reads rotation,
        /// mirror and EIS where they are single-valued. Per line it writes the input format, then
        /// output settings that depend on the command set. Each write raises m_requestCount first.
        /// </summary>
        public override void SaveValues()
        {
            if (!IsValueChanged)
            {
                return ;
            }
            m_reloadTimer.Stop();
            BeginSave();

            string basefrStr = this.GetSlave(CID_BaseFramerate).ValueString;
            byte[] frSet = new byte[1];
            string frStr = String.Empty; 
            bool fr = true;

            // By default the only format to try is the chosen base frame rate ID.
            frSet[0] = GuardedConvert.ToByte(basefrStr);

            // Stays -1 when the EIS control is missing or shows mixed values, which leaves the EIS
            // bit as read.
            int EISvalue = -1;
            if (this.SlaveExists(CID_EIS))
            {
                IDynControl eisControl = this.GetSlave(CID_EIS);
                if (!eisControl.MultipleValue)
                {
                    EISvalue = GuardedConvert.ToInt32(eisControl.ValueString);
                }
            }

            IDynControl maxFrameControl;
            // A changed, single-valued max frame rate holds a resolution string such as
            // "1920x1080". That resolution's formats replace frSet, fastest first, so frSet[0] is
            // its highest rate. fr then becomes false, and each line gets that format without a
            // rotation search.
            if (m_registeredControlsByKey.TryGetValue(CID_MaxFramerate, out maxFrameControl))
            {
                if (maxFrameControl.IsValueChanged
                    && !maxFrameControl.MultipleValue)
                {
                    frStr = maxFrameControl.ValueString;
                    if (!String.IsNullOrEmpty(frStr))
                    {
                        foreach (KeyValuePair<Resolution, List<FPSInfo>> item in m_frameRatesForResolution)
                        {
                            if (item.Key.ToString() == frStr)
                            {
                                frSet = (from fps in item.Value
                                         orderby fps.FPS descending
                                         select (byte)fps.Format).ToArray();  
                                break;
                            }
                        }
                    }

                    fr = false;
                }

            }

            // The group shows a warning status telling the user to wait until the device is done.
            SetStatus(Design.GalvoBex.ControlStatus.Warning, tr("Save settings and wait until the device is finished..."), null);
            SetErrorMessageInGroup(ParentControl);

            // Cleared before the writes, so an edit that arrives during the save marks the manager
            // dirty again.
            IsValueChanged = false;
            BeginSave();

            byte[] values = null;

            // The rotation and mirror values stay -1 when their controls show mixed values or are
            // empty. A negative angle switches the rotation-aware encoding off for every line.
            byte rotation = 0;
            byte rotationMask = 0;
            int rotataionType = -1;
            int mirror = -1;


            if (m_fwVersionBe630)
            {
                if (!GetSlave(CID_RotateImage).MultipleValue)
                {
                    string rotateImageText = GetSlave(CID_RotateImage).ValueString;
                    if (!String.IsNullOrEmpty(rotateImageText))
                    {
                        rotataionType = GuardedConvert.ToInt32(rotateImageText);
                    }
                }

                if (!GetSlave(CID_MirrorImage).MultipleValue)
                {
                    string mirrorImage = GetSlave(CID_MirrorImage).ValueString;
                    if (!String.IsNullOrEmpty(mirrorImage))
                    {
                        // Mirror becomes 1 or 0, the value of the low bit of the rotation byte.
                        mirror = GuardedConvert.ToBoolean(mirrorImage) ? 0x01 : 0x00;
                    }
                }
            }

            foreach (IDevice device in m_devices)
            {
                foreach (int line in GetSelectedVideoInputs(device))
                {

                    ValueCollection lineValueCollection;
                    // A line is written only when its current format bytes exist, a format is
                    // known and the device has a value collection. values holds the line's current
                    // bytes, so any byte not set below is written with the value just read.
                    if (GetBytes(device.GetDeviceValue(RcppOpCodes.CONF_VIDEO_INPUT_FORMAT_EX_r), line, ref values)
                        && frSet.Length > 0
                        && m_deviceValueCollection.GetValueCollection(device, out lineValueCollection))
                    {
                        bool frLocal = fr; 
                        // Without a known angle the line falls back to writing only the format
                        // byte.
                        if (m_fwVersionBe630 && frLocal && rotataionType < 0)
                        {
                            frLocal = false;
                        }

                        int tmpRotateImage = rotataionType;

                        uint currentRolling;
                        // After the rotation button, the line's measured roll replaces the chosen
                        // angle. OnValuesLoaded has already rounded it to 0, 90, 180 or 270.
                        if (m_rotationButtonActive 
                            && lineValueCollection.SensorOrientationCurRoll.TryGetValue(line, out currentRolling)
                            && currentRolling >= 0)
                        {
                            tmpRotateImage = (int)currentRolling;
                        }

                        if (m_fwVersionBe630 && frLocal)
                        {
              
                            // The rotation byte is twice the angle index plus the mirror bit, e.g.
                            // 180 degrees mirrored gives 5, the encoding OnValuesLoaded decodes.
                            // The mask covers the plain and mirrored option bits of that angle,
                            // e.g. 0x30 for 180. Both variables live outside the loops, so an
                            // angle outside these cases keeps the previous line's values, or 0 for
                            // the first line.
                            switch (tmpRotateImage)
                            {
                                case 0:
                                    rotation = (byte)(mirror == 0x01 ? 1 : 0);
                                    rotationMask = 0x03;

                                    break;
                                case 90:
                                    rotation = (byte)(mirror == 0x01 ? 3 : 2);
                                    rotationMask = 0x0C;
                                    break;
                                case 180:
                                    rotation = (byte)(mirror == 0x01 ? 5 : 4);
                                    rotationMask = 0x30;
                                    break;
                                case 270:
                                    rotation = (byte)(mirror == 0x01 ? 7 : 6);
                                    rotationMask = 0xC0;
                                    break;

                            }
                            // Collects the frame rates of the wanted formats. A format with the
                            // same rate but other rotation support can then stand in for them.
                            List<uint> lstMhs = new List<uint>();
                            foreach (ConfVideoInputFormatExVerboseItem item in lineValueCollection.VideoInputFormatExVerbose.Items)
                            {
                                if (frSet.Contains((byte)item.Id))
                                {
                                    lstMhs.Add(item.FramerateInMHz);
                                }
                            }

                            //bestimmte Format-ID mit richtigen rotationsType finden.
                            byte frr = 0;

                            // Among formats with a wanted rate that support the chosen angle, one
                            // equal to frSet[0] wins at once; otherwise the last supporting one is
                            // kept. Example: frSet {11}, format 11 at 30000 lacking 90 degrees and
                            // format 14 at 30000 having it gives 14 for 90 degrees. If nothing
                            // qualifies, frr stays 0.
                            foreach (ConfVideoInputFormatExVerboseItem item in lineValueCollection.VideoInputFormatExVerbose.Items)
                            {
                                if (lstMhs.Contains(item.FramerateInMHz))
                                {
                                    //passende rotationsType bestimmen.
                                    if ((item.RotationOptions & rotationMask) > 0)
                                    {
                                        byte corFormat = (byte)item.Id;
                                        if (corFormat == frSet[0])
                                        {
                                            frr = corFormat;
                                            break;
                                        }

                                        frr = corFormat;
                                    }
                                }
                            }

                            // Byte 0 is cleared, byte 1 gets the chosen format, byte 2 the
                            // rotation and mirror code, and bit 0 of byte 3 the EIS state. EIS is
                            // written only when it was single-valued.
                            values[0] = 0x00;
                            values[1] = frr;
                            values[2] = rotation;
                            if (EISvalue >= 0)
                            {
                                ByteTools.SetBit(0, EISvalue>0, ref values[3]);
                            }
                        }
                        else
                        {
                            // Older firmware, a changed max frame rate or an unknown angle write
                            // only the format. frSet[0] is then the base frame rate or the fastest
                            // format of the chosen resolution.
                            values[0] = 0x00;
                            values[1] = frSet[0];
                        }

                        m_requestCount++;

                        ValueOptions writeOptions = GetValueOptions(null);
                        // The input format write uses a 17000 ms timeout, the same value used as
                        // the reload interval after base frame rate edits.
                        writeOptions.WriteTimeout = 17000;
                        device.WriteDeviceValue(RcppOpCodes.CONF_VIDEO_INPUT_FORMAT_EX_w, (ushort)line, values, writeOptions);

                        bool outputLineCrop = false;

                        // The crop value is taken only when the crop control itself was edited;
                        // otherwise outputLineCrop stays false.
                        if (m_cropChanged)
                        {
                            IDynControl lineCropControl = GetSlave(CID_OutputLineCrop);
                            if (lineCropControl.IsValueChanged)
                            {
                                outputLineCrop = GuardedConvert.ToByte(lineCropControl.ValueString) > 0;
                            }
                        }
                        // The output control's value is read for every line, even when the switch
                        // below writes nothing for a mixed command set.
                        byte out_ = GuardedConvert.ToByte(GetSlave(CID_AnalogOutput).ValueString);

                        OutputFormatCommandSetEn Type = GetOutputFormat();
                        // Rtos: 0xFF and 0xFE go straight into the output standard; any other
                        // value sets the standard to 0 and is written as display format. CPP14:
                        // the value goes into the output standard, and the crop flag is written
                        // when it was edited. Multiple: no output value is written.
                        switch (Type)
                        {
                            case OutputFormatCommandSetEn.Rtos:
                                if(out_ == 0xFF || out_ == 0xFE)
                                {
                                    m_requestCount++;
                                    device.WriteDeviceValue(RcppOpCodes.CONF_VIDEO_OUT_STANDARD_w, (ushort)line, out_, GetValueOptions());
                                    // Nothing follows the switch in this loop body, so continue
                                    // ends this line just as break would.
                                    continue;
                                }
                                m_requestCount++;
                                device.WriteDeviceValue(RcppOpCodes.CONF_VIDEO_OUT_STANDARD_w, (ushort)line, 0, GetValueOptions());
                                m_requestCount++;
                                device.WriteDeviceValue(RcppOpCodes.CONF_VIDEO_OUT_DISPLAY_FORMAT_w, (ushort)line, out_, GetValueOptions());
                                break;
                            case OutputFormatCommandSetEn.CPP14:
                                m_requestCount++;
                                device.WriteDeviceValue(RcppOpCodes.CONF_VIDEO_OUT_STANDARD_w, (ushort)line, out_, GetValueOptions());
                                if (m_cropChanged)
                                {
                                    m_requestCount++;
                                    device.WriteDeviceValue(RcppOpCodes.CONF_VIDEO_OUT_CROPPING_w, (ushort)line, outputLineCrop, GetValueOptions());
                                }
                                break;

                        }
                    }
                }
            }

            EndSave();
        }

        /// <summary>
        /// Formats grouped by resolution. OnValuesLoaded fills it from both the verbose and the
        /// legacy read paths. It builds the max frame rate map and resolves that control's value
        /// when saving.
        /// </summary>
        private Dictionary<Resolution, List<FPSInfo>> m_frameRatesForResolution = new Dictionary<Resolution, List<FPSInfo>>();

        /// <summary>
        /// Set by OnValueChanged and ValueForwarderDoneRead respectively, and cleared by Reset.
        /// </summary>
        bool m_cropChanged = false;
        bool m_receiveError = false;

        /// <summary>
        /// Clears the state tied to the last load before the base reset: grouped frame rates,
        /// per-device caches, the rotation button flag, the platform counters, the reload interval
        /// and both flags. LoadValues calls it before reading, and OnValueChanged calls it before
        /// re-filling controls after a declined edit.
        /// </summary>
        public override void Reset()
        {
            foreach (KeyValuePair<Resolution, List<FPSInfo>> item in m_frameRatesForResolution)
            {
                item.Value.Clear();
            }
            m_frameRatesForResolution.Clear();
            m_deviceValueCollection.Clear();
            m_rotationButtonActive = false;

            m_cpp14DevicesCount = 0;
            m_rtosDevicesCount = 0;
            m_reloadTimerInterval = DefaultReloadTimerInterval;

            m_cropChanged = false;
            m_receiveError = false;
            base.Reset();
        }

        /// <summary>
        /// Per-device cache shared by load, save, Get and the rotation helpers.
        /// </summary>
        DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();

        /// <summary>
        /// Angles indexed by the rotation byte divided by 2, so byte 2 or 3 means 90 degrees.
        /// </summary>
        uint[] possibleRotations = new uint[] { 0, 90, 180, 270 };

        /// <summary>
        /// Both timers are created but not started. Saving starts the reload timer, and its tick
        /// starts the online check.
        /// </summary>
        public VideoInputFormat()
        {
            m_control = new object();

            m_reloadTimer = new System.Windows.Forms.Timer();
            m_reloadTimer.Interval = DefaultReloadTimerInterval;
            m_reloadTimer.Tick += new EventHandler(m_reloadTimer_Tick);

            m_checkOnlineTimer = new System.Windows.Forms.Timer();
            m_checkOnlineTimer.Interval = 1000;
            m_checkOnlineTimer.Tick += new EventHandler(OnCheckOnlineTimer_Tick);
        }

        /// <summary>
        /// Bits in a format's RotationOptions that mark an angle as supported without mirroring.
        /// Each mirrored bit in rotateFilterMirror is the next higher bit, so one angle's pair
        /// forms a two-bit mask such as 0x0C for 90 degrees. The mirrored bits together make 0xAA.
        /// </summary>
        static Dictionary<uint, byte> rotateFilterNoMirror = new Dictionary<uint, byte>()
        {
            {(uint)0, 0x01},  //0° Normal
            {(uint)90, 0x04}, //90° Clockwise
            {(uint)180, 0x10},//180° Horizontal Mirror
            {(uint)270, 0x40} //270° Anti-Clockwise
        };

        static Dictionary<uint, byte> rotateFilterMirror = new Dictionary<uint, byte>()
        {
            {(uint)0, 0x02},  //0° Vertical Mirror
            {(uint)90, 0x08}, //90° Anti-Clockwise
            {(uint)180, 0x20},//180° Vertical Mirror
            {(uint)270, 0x80} //270° Clockwise
        };

        /// <summary>
        /// Called when a device's load task finishes; while frozen the reply is ignored. Each call
        /// counts one reply and sets m_receiveError if any value came back with a receive error.
        /// When the last expected reply arrives with an error flagged, ReadWriteError is set and
        /// CheckReceiveStatus is skipped. In every other case CheckReceiveStatus runs.
        /// </summary>
        void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            if (this.State == ControlState.Freeze)
            {
                return;
            }

            ReceivedCount++;
            foreach (var kv in args.Values)
            {
                if (kv.Value.RcpPlusValueStatus.ReceiveError > 0)
                {
                    m_receiveError = true;
                }
            }

            if (ReceivedCount == RequestCount)
            {
                bool hasError = false;
                foreach (IDevice device2 in m_devices)
                {
                    if (!hasError)
                    {
                        if (m_receiveError)
                        {
                            ReadWriteError = true;
                            hasError = true;
                        }
                    }
                }

                if (hasError)
                {
                    return;
                }
            }
            CheckReceiveStatus();
        }

        /// <summary>
        /// Also stops a pending reload so no ping round starts while frozen; the ping handlers
        /// check State themselves.
        /// </summary>
        public override void Freeze(bool on)
        {
            base.Freeze(on);
            m_freeze = on;
            m_reloadTimer.Stop();
        }

        /// <summary>
        /// Decides what follows the writes. When a reboot was confirmed, all devices of the view
        /// are reset and the user is told. Otherwise the reload timer starts with the interval
        /// chosen during the edit: 2000 ms by default or 17000 ms after a base frame rate change.
        /// </summary>
        protected override void OnValuesSaved()
        {
            SavedCount = 0;
            if (m_needReset)
            {
                m_needReset = false;
                DeviceTools.ResetDevices(Info.IDynParentControl.IResourceView, 0);
                Info.IDynParentControl.ShowResetDevicesMessage();
            }
            else
            {
                m_reloadTimer.Interval = m_reloadTimerInterval;
                m_reloadTimer.Start();
            }
        }

        /// <summary>
        /// Reload delay for the next save. Base frame rate edits raise it to 17000 and Reset
        /// restores the 2000 default.
        /// </summary>
        private int m_reloadTimerInterval = DefaultReloadTimerInterval;

        /// <summary>
        /// Translates UI text in the "VideoInputFormat" context. Whole value map strings such as
        /// "255=Off" also pass through it.
        /// </summary>
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("VideoInputFormat", text);
        }

        /// <summary>
        /// Answers string queries from the layout. A "rotationsForId_&lt;format&gt;" key yields the
        /// angles that format supports on every selected line of every device, joined by "|", e.g.
        /// "0|180". The "fps" key yields the text after "&lt;current id&gt;=" in the first matching
        /// base frame rate map entry. Unknown keys, unparseable IDs and empty intersections give an
        /// empty string.
        /// </summary>
        public override object Get(string key)
        {
            string returnValue = string.Empty;

            if (key.StartsWith(rotationByID))
            {
                byte format = 0;
                bool mirror = false;
                IDynControl mirrorUpDown = this.GetSlave(CID_MirrorImage);
                if (m_fwVersionBe630)
                {
                    bool.TryParse(mirrorUpDown.ValueString, out mirror);
                }

                List<uint> lastResult = null;
                if (byte.TryParse(key.Substring(rotationByID.Length), out format))
                {
                    foreach (IDevice device in m_devices)
                    {
                        foreach (int line in GetSelectedVideoInputs(device))
                        {
                            // When the mirror control shows mixed values, each line's own mirror
                            // bit from the device is used; the returned format is not needed.
                            if (m_fwVersionBe630 && mirrorUpDown.MultipleValue)
                            {
                                byte formatIgnore;
                                TryGetFormatMirror(device, line, out formatIgnore, out mirror);
                            }

                            List<uint> result = GetRotations(device, format, mirror);

                            if (lastResult == null)
                            {
                                lastResult = result;
                            }
                            else
                            {
                                // Only angles every line supports survive, e.g. {0, 90, 180} and
                                // {0, 180} give {0, 180}.
                                lastResult = lastResult.Intersect(result).ToList();
                            }
                        }
                    }
                }
                if (lastResult != null && lastResult.Count > 0)
                {
                    returnValue = string.Join("|", lastResult.Select(r => r.ToString()));
                }
            }

            if (key == fps)
            {
                string value = this.GetSlave(CID_BaseFramerate).ValueString + "=";

                //ValueMap for baseFramerateView is m_vmcBaseFramerate
                if (m_vmcBaseFramerate != null)
                {
                    foreach (var item in m_vmcBaseFramerate.Items)
                    {
                        if (item.Key.StartsWith(value))
                        {
                            returnValue = item.Key.Substring(value.Length);
                            break;
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Lists the angles, in 0, 90, 180, 270 order, whose bit for the given mirror state is set
        /// in the RotationOptions of the verbose format with this ID. Example: options 0x11 without
        /// mirror give 0 and 180. Returns an empty list when the device has no cached verbose list
        /// or no format with that ID.
        /// </summary>
        private List<uint> GetRotations(IDevice device, byte format, bool mirror)
        {
            List<uint> result = new List<uint>();

            ValueCollection valueCollection = null;
            if (!m_deviceValueCollection.GetValueCollection(device, out valueCollection)
                || valueCollection == null
                || valueCollection.VideoInputFormatExVerbose == null)
            {
                return result;
            }

            ConfVideoInputFormatExVerboseItem videoFormat = valueCollection.VideoInputFormatExVerbose.Items.FirstOrDefault(x => (byte)x.Id == format);

            if (videoFormat == null)
            {
                return result;
            }

            int rotOptions = videoFormat.RotationOptions;
            foreach (uint key in possibleRotations)
            {
                byte rotation = mirror ? rotateFilterMirror[key] : rotateFilterNoMirror[key];
                if ((rotOptions & rotation) > 0)
                {
                    result.Add(key);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads a line's current format ID from byte 1 and, on firmware at or above 0x630, the
        /// mirror flag from the low bit of byte 2. Without data it returns false with format 0 and
        /// no mirror. GetRotationsValues uses the outputs either way, so such a line looks up
        /// format 0.
        /// </summary>
        private bool TryGetFormatMirror(IDevice device, int line, out byte format, out bool mirror)
        {
            format = 0;
            mirror = false;
            byte[] values = null;
            if (!GetBytes(device.GetDeviceValue(RcppOpCodes.CONF_VIDEO_INPUT_FORMAT_EX_r), line, ref values))
            {
                return false;
            }
            format = values[1];
            if (m_fwVersionBe630)
            {
                mirror = (values[2] % 2) == 1;
            }
            return true;
        }

        /// <summary>
        /// Chooses one output command set for the whole selection. Rtos is chosen when every device
        /// is in the CPP3 to CPP7_3 family, CPP14 when every device is in the CPP14/15/16 family,
        /// and Multiple otherwise. Example: two CPP4 devices and one CPP15 give Multiple. The
        /// counters come from CreateForwarderValues, so the answer reflects the last load.
        /// </summary>
        private OutputFormatCommandSetEn GetOutputFormat()
        {
            if (m_rtosDevicesCount == m_devices.Count)
            {
                return OutputFormatCommandSetEn.Rtos;
            }
            else if (m_cpp14DevicesCount == m_devices.Count)
            {
                return OutputFormatCommandSetEn.CPP14;
            }
            else 
            {
                return OutputFormatCommandSetEn.Multiple; 
            }
        }

        public enum OutputFormatCommandSetEn
        {
            Rtos = 0,
            CPP14 = 1,
            Multiple = 2,
        }

        /// <summary>
        /// Builds the rotation control's value map from the angles every selected line of every
        /// device supports, e.g. "0=0 degree|180=180 degree" after translation. No devices or no
        /// lines give an empty map.
        /// </summary>
        private string GetRotataionsValueMap()
        {
            List<uint> intersectRotations = null;
            foreach (IDevice device in m_devices)
            {
                GetRotationsValues(device, GetSelectedVideoInputs(device), ref intersectRotations);
            }

            StringBuilder result = new StringBuilder();

            foreach (uint item in intersectRotations ?? new List<uint>())
            {
                if (result.Length > 0)
                {
                    result.Append("|");
                }

                result.Append(String.Format("{0}=", item) + String.Format(tr("{0} degree"), item));
            }
            return result.ToString();
        }

        /// <summary>
        /// Intersects the running result with each line's supported angles for its current format
        /// and mirror state. A null result takes the first line's list as it is, so callers pass
        /// null to mean not yet set.
        /// </summary>
        private void GetRotationsValues(IDevice device, List<int> videoInputs, ref List<uint> result)
        {
            foreach (int line in videoInputs)
            {
                byte format;
                bool mirror;
                TryGetFormatMirror(device, line, out format, out mirror);
                List<uint> rotationResult = GetRotations(device, format, mirror);

                if (result == null)
                {
                    result = rotationResult;
                }
                else
                {
                    result = result.Intersect(rotationResult).ToList();
                }
            }
        }

        /// <summary>
        /// Collects the IDs of the non-virtual cameras among the view's targets. Reads and writes
        /// use these IDs as line numbers.
        /// </summary>
        List<int> GetSelectedVideoInputs(IDevice device)
        {
            List<int> channels = new List<int>();
            foreach (ISubDevice subDevice in Info.IDynParentControl.IResourceView.Targets.Cameras)
            {
                if (!subDevice.VirtualLine)
                {
                    channels.Add(subDevice.ID);
                }
            }
            return channels;
        }

        /// <summary>
        /// Fills every control from the values the devices delivered. A first pass over the lines
        /// collects the current format, rotation, mirror, EIS and sensor roll into value containers
        /// that note when lines differ. A second pass reads the format lists, groups them by
        /// resolution and builds the base frame rate map. The max frame rate, base frame rate,
        /// rotation, mirror, EIS and output controls are then set, shown as mixed or hidden where
        /// lines differ or lack support.
        /// </summary>
        protected override void OnValuesLoaded()
        {
            LockControls(false);

            byte[] values = null;

            m_vmcBaseFramerate = new ValueMapCreator();

            ByteValueContainer framrate = new ByteValueContainer();
            Int32ValueContainer rotation = new Int32ValueContainer();
            BoolValueContainer mirror = new BoolValueContainer();
            BoolValueContainer fwSupportRotationMirror = new BoolValueContainer();
            BoolValueContainer eisSupported = new BoolValueContainer();
            BoolValueContainer eis = new BoolValueContainer();
            StringValueContainer rotationInfo = new StringValueContainer();

            m_frameRatesForResolution = new Dictionary<Resolution, List<FPSInfo>>();

            foreach (IDevice device in m_devices)
            {
                ValueCollection lineValueCollection;
                m_deviceValueCollection.GetAddValueCollection(device, out lineValueCollection);

                foreach (int line in GetSelectedVideoInputs(device))
                {
                    // At least four bytes are needed because bytes 1 to 3 are read here; bit 0 of
                    // byte 3 holds the EIS state.
                    if (GetBytes(device.GetDeviceValue(RcppOpCodes.CONF_VIDEO_INPUT_FORMAT_EX_r), line, ref values) && values != null && values.Length >= 4)
                    {
                        int tmpRotation = 0;

                        framrate.Value = values[1];
                        if (m_fwVersionBe630)
                        {
                            // Byte 2 packs the angle index and the mirror bit, e.g. 5 gives
                            // possibleRotations[2] = 180 with mirror on.
                            uint rotationTemp = possibleRotations[values[2] / 2];
                            rotation.Value = (int)rotationTemp;
                            mirror.Value = (values[2] % 2) == 1;
                            tmpRotation = (int)rotationTemp;


                            // Kept per line so the measured roll can later be compared with the
                            // configured rotation for the recommendation text.
                            if (!lineValueCollection.SensorOrientationRotation.ContainsKey(line))
                            {
                                lineValueCollection.SensorOrientationRotation.Add(line, tmpRotation);
                            }
                            else
                            {
                                lineValueCollection.SensorOrientationRotation[line] = tmpRotation;
                            }
                        }

                        //EIS
                        eis.Value = (values[3] & 1) > 0;

                        //roll Support
                        if (GetBytes(device.GetDeviceValue(RcppOpCodes.CONF_SENSOR_ORIENTATION), line, ref values))
                        {
                            // From here on values holds the line's sensor orientation bytes, not
                            // its format bytes.
                            ConfSensorOrientation confSensorOrientation = new ConfSensorOrientation(values);

                            if (confSensorOrientation.Items.Count > 0)
                            {
                                SensorOrientationItem item;
                                if (confSensorOrientation.Items.TryGetValue(SensorOrientationTagEn.CurrentRoll, out item))
                                {
                                    // A current-roll entry is used only when it has exactly two
                                    // values. The first is rounded to the nearest multiple of 90,
                                    // with Math.Round sending halves to the even multiple, and 360
                                    // is folded to 0. Example: 100 gives 90, and 315 gives 360,
                                    // then 0.
                                    if (item.Values.Count == 2)
                                    {
                                        uint curr = item.Values[0];
                                        curr = (uint)(Math.Round(curr / 90d) * 90);
                                        if (curr == 360)
                                        {
                                            curr = 0;
                                        }

                                        if (!lineValueCollection.SensorOrientationCurRoll.ContainsKey(line))
                                        {
                                            lineValueCollection.SensorOrientationCurRoll.Add(line, curr);
                                        }
                                        else
                                        {
                                            lineValueCollection.SensorOrientationCurRoll[line] = curr;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }

            foreach (IDevice device in m_devices)
            {
                ValueCollection valueCollection = null;
                m_deviceValueCollection.GetAddValueCollection(device, out valueCollection);

                foreach (int line in GetSelectedVideoInputs(device))
                {
                    if (GetBytes(device.GetDeviceValue(RcppOpCodes.CONF_VIDEO_INPUT_FORMAT_EX_r), line, ref values))
                    {

                        if (m_fwVersionBe630)
                        {
                            if (GetBytes(device.GetDeviceValue(RcppOpCodes.CONF_VIDEO_INPUT_FORMAT_EX_VERBOSE), line, ref values))
                            {

                                bool mirrorSupported = false;

                                // The parsed list is cached per device, so with several lines the
                                // last line's list remains.
                                valueCollection.VideoInputFormatExVerbose = new ConfVideoInputFormatExVerbose(values);

                                // Resolution text is left out for CoreIP devices and the
                                // RTI_IP_7000 product. When the list has more than one entry, the
                                // choice is made again: resolution is shown if two neighbouring
                                // entries differ in size. showAisp is set if they differ in HDR
                                // exposure count or HDR X mode. Example: two 1920x1080 entries
                                // show no resolution.
                                bool showResolution = true;
                                if (device.TypeInfo.DeviceType == DeviceType.CoreIP)
                                {
                                    showResolution = false;
                                }

                                if (device.TypeInfo.ProductID == (int)CP3ProductId.RTI_IP_7000)
                                {
                                    showResolution = false;
                                }

                                bool showAisp = false;

                                if (valueCollection.VideoInputFormatExVerbose.Items.Count > 1)
                                {
                                    showResolution = false;
                                    showAisp = false;
                                    for (int i = 1; i < valueCollection.VideoInputFormatExVerbose.Items.Count; i++)
                                    {
                                        ConfVideoInputFormatExVerboseItem item0 = valueCollection.VideoInputFormatExVerbose.Items[i - 1];
                                        ConfVideoInputFormatExVerboseItem item1 = valueCollection.VideoInputFormatExVerbose.Items[i];
                                        Resolution r0 = new Resolution(item0.Width, item0.Height);
                                        Resolution r1 = new Resolution(item1.Width, item1.Height);

                                        if (r0.W != r1.W || r0.H != r1.H)
                                        {
                                            showResolution = true;
                                        }

                                        if (item0.NrOfHDRExposure != item1.NrOfHDRExposure
                                            || item0.HDRXMode != item1.HDRXMode)
                                        {
                                            showAisp = true;
                                        }
                                    }
                                }


                                // The label style, and the last flag passed to the newer label
                                // builder, depend on the device software version reaching
                                // VCC_1912_MASTER_122.
                                bool validVersionForRotationStaticScene = (device.SWVersionInt >= (uint)FirmwarePkgTypeEn.VCC_1912_MASTER_122);
                                foreach (ConfVideoInputFormatExVerboseItem item in valueCollection.VideoInputFormatExVerbose.Items)
                                {
                                    Resolution frameRateKey = new Resolution(item.Width, item.Height);

                                    // Every format is filed under its resolution. Formats from
                                    // several devices or lines add to the same list, repeats
                                    // included.
                                    if (!m_frameRatesForResolution.ContainsKey(frameRateKey))
                                    {
                                        m_frameRatesForResolution.Add(frameRateKey, new List<FPSInfo>());
                                    }
                                    m_frameRatesForResolution[frameRateKey].Add(new FPSInfo((ushort)item.Id, item.FramerateInMHz));

                                    //base framerate list
                                    string fpsString = "";
                                    if (device.SWVersionInt >= (uint)FirmwarePkgTypeEn.VCC_1912_MASTER_122)
                                    {
                                        fpsString = GetVideoInputFormatLabel(item, showResolution, showAisp, validVersionForRotationStaticScene);
                                    }
                                    else
                                    {
                                        fpsString = GetVideoInputFormatLabelLegacy(item, showAisp);
                                    }

                                    // EIS counts as supported from the entry matching a single
                                    // current format; with mixed formats it is forced off.
                                    if (framrate.MultipleValue)
                                    {
                                        eisSupported.Value = false;
                                    }
                                    else if (framrate.Value == item.Id)
                                    {
                                        eisSupported.Value = item.ElectronicImageStabiliziation;
                                    }

                                    byte rot = item.RotationOptions;

                                    //If rotation is 0 and mirror is false(no relevant values)
                                    if (rotation.MultipleValue == false
                                        && mirror.MultipleValue == false)
                                    {

                                        // With a single rotation and mirror state, only formats
                                        // supporting that combination are offered, e.g. 90 degrees
                                        // without mirror needs bit 0x04. With mixed states every
                                        // format is listed.
                                        int origRotation = rotation.Value;
                                        bool mirrorBool = mirror.Value;
                                        //Current rotation.
                                        byte rotationType = 0;
                                        (mirrorBool ? rotateFilterMirror : rotateFilterNoMirror).TryGetValue((uint)origRotation, out rotationType);

                                        if ((rot & rotationType) > 0)
                                        {
                                            m_vmcBaseFramerate.Add(fpsString, item.Id.ToString());
                                        }
                                    }
                                    else
                                    {
                                        m_vmcBaseFramerate.Add(fpsString, item.Id.ToString());
                                    }


                                    //Mirror.
                                    if ((item.RotationOptions & (0xAA)) > 0)
                                    {
                                        // Any mirrored bit (0x02, 0x08, 0x20 or 0x80, together
                                        // 0xAA) marks mirroring as supported for this line.
                                        mirrorSupported = true;
                                    }
                                }
                                fwSupportRotationMirror.Value = mirrorSupported;
                            }
                        }
                        else
                        {
                            // Older firmware: byte 0 is a count, followed by that many format IDs.
                            // Each known ID maps to a fixed resolution and rate from the table
                            // below, adds a translated rate label to the base frame rate map and
                            // is filed by resolution. Unknown IDs get neither. Example: ID 9 gives
                            // 1280x720 at 50000.
                            if (GetBytes(device.GetDeviceValue((ushort)0x0B9B), line, ref values))
                            {
                                for (int i = 0; i < values[0]; i++)
                                {
                                    Resolution resolution = null;
                                    uint fpsx1000 = 0;
                                    byte format = values[i + 1];
                                    switch (format)
                                    {
                                        case 3:
                                            resolution = new Resolution(640, 480);
                                            fpsx1000 = 30 * 1000;
                                            m_vmcBaseFramerate.Add(tr("30 ips"), values[i + 1].ToString());
                                            break;
                                        //720p
                                        case 7:
                                            resolution = new Resolution(1280, 720);
                                            fpsx1000 = 25 * 1000;
                                            m_vmcBaseFramerate.Add(tr("25 ips"), values[i + 1].ToString());
                                            break;
                                        case 8:
                                            resolution = new Resolution(1280, 720);
                                            fpsx1000 = 30 * 1000;
                                            m_vmcBaseFramerate.Add(tr("30 ips"), values[i + 1].ToString());
                                            break;
                                        case 9:
                                            resolution = new Resolution(1280, 720);
                                            fpsx1000 = 50 * 1000;
                                            m_vmcBaseFramerate.Add(tr("50 ips"), values[i + 1].ToString());
                                            break;
                                        case 10:
                                            resolution = new Resolution(1280, 720);
                                            fpsx1000 = 60 * 1000;
                                            m_vmcBaseFramerate.Add(tr("60 ips"), values[i + 1].ToString());
                                            break;
                                        //1080p
                                        case 11:
                                            resolution = new Resolution(1920, 1080);
                                            fpsx1000 = 25 * 1000;
                                            m_vmcBaseFramerate.Add(tr("25 ips"), values[i + 1].ToString());
                                            break;
                                        case 12:
                                            resolution = new Resolution(1920, 1080);
                                            fpsx1000 = 30 * 1000;
                                            m_vmcBaseFramerate.Add(tr("30 ips"), values[i + 1].ToString());
                                            break;
                                        case 13:
                                            resolution = new Resolution(2592, 1944);
                                            fpsx1000 = 12 * 1000;
                                            m_vmcBaseFramerate.Add(tr("12 ips"), values[i + 1].ToString());
                                            break;
                                        case 14:
                                            resolution = new Resolution(1440, 1080);
                                            fpsx1000 = 25 * 1000;
                                            m_vmcBaseFramerate.Add(tr("25 ips"), values[i + 1].ToString());
                                            break;
                                        case 15:
                                            resolution = new Resolution(1440, 1080);
                                            fpsx1000 = 30 * 1000;
                                            m_vmcBaseFramerate.Add(tr("30 ips"), values[i + 1].ToString());
                                            break;
                                        case 16:
                                            resolution = new Resolution(640, 480);
                                            fpsx1000 = 25 * 1000;
                                            m_vmcBaseFramerate.Add(tr("25 ips"), values[i + 1].ToString());
                                            break;
                                        case 17:
                                            resolution = new Resolution(1280, 1024);
                                            fpsx1000 = 25 * 1000;
                                            m_vmcBaseFramerate.Add(tr("25 ips"), values[i + 1].ToString());
                                            break;
                                        case 18:
                                            resolution = new Resolution(1280, 1024);
                                            fpsx1000 = 30 * 1000;
                                            m_vmcBaseFramerate.Add(tr("30 ips"), values[i + 1].ToString());
                                            break;
                                        case 19:
                                            resolution = new Resolution(2704, 2032);
                                            fpsx1000 = 25 * 1000;
                                            m_vmcBaseFramerate.Add(tr("25 ips"), values[i + 1].ToString());
                                            break;
                                        case 20:
                                            resolution = new Resolution(2704, 2032);
                                            fpsx1000 = 30 * 1000;
                                            m_vmcBaseFramerate.Add(tr("30 ips"), values[i + 1].ToString());
                                            break;
                                        case 21:
                                            resolution = new Resolution(2992, 1680);
                                            fpsx1000 = 25 * 1000;
                                            m_vmcBaseFramerate.Add(tr("25 ips"), values[i + 1].ToString());
                                            break;
                                        case 22:
                                            resolution = new Resolution(2992, 1680);
                                            fpsx1000 = 30 * 1000;
                                            m_vmcBaseFramerate.Add(tr("30 ips"), values[i + 1].ToString());
                                            break;
                                        case 23:
                                            resolution = new Resolution(3840, 2160);
                                            fpsx1000 = 15 * 1000;
                                            m_vmcBaseFramerate.Add(tr("15 ips"), values[i + 1].ToString());
                                            break;
                                        case 24:
                                            resolution = new Resolution(3840, 2160);
                                            fpsx1000 = 25 * 1000;
                                            m_vmcBaseFramerate.Add(tr("25 ips"), values[i + 1].ToString());
                                            break;
                                        case 25:
                                            resolution = new Resolution(3840, 2160);
                                            fpsx1000 = 30 * 1000;
                                            m_vmcBaseFramerate.Add(tr("30 ips"), values[i + 1].ToString());
                                            break;
                                        case 26:
                                            resolution = new Resolution(4000, 3000);
                                            fpsx1000 = 15 * 1000;
                                            m_vmcBaseFramerate.Add(tr("15 ips"), values[i + 1].ToString());
                                            break;
                                        case 27:
                                            resolution = new Resolution(4000, 3000);
                                            fpsx1000 = 20 * 1000;
                                            m_vmcBaseFramerate.Add(tr("20 ips"), values[i + 1].ToString());
                                            break;
                                        case 28:
                                            resolution = new Resolution(1280, 960);
                                            fpsx1000 = 25 * 1000;
                                            m_vmcBaseFramerate.Add(tr("25 ips"), values[i + 1].ToString());
                                            break;
                                        case 29:
                                            resolution = new Resolution(1280, 960);
                                            fpsx1000 = 30 * 1000;
                                            m_vmcBaseFramerate.Add(tr("30 ips"), values[i + 1].ToString());
                                            break;
                                        case 30:
                                            resolution = new Resolution(3648, 2160);
                                            // 12.5 fps is stored as 12500, scaled like the other
                                            // rates.
                                            fpsx1000 = (uint)(12.5f * 1000);
                                            m_vmcBaseFramerate.Add(tr("12.5 ips"), values[i + 1].ToString());
                                            break;
                                        case 31:
                                            resolution = new Resolution(3648, 2160);
                                            fpsx1000 = (uint)(25 * 1000);
                                            m_vmcBaseFramerate.Add(tr("25 ips"), values[i + 1].ToString());
                                            break;
                                        case 32:
                                            resolution = new Resolution(3648, 2160);
                                            fpsx1000 = 30 * 1000;
                                            m_vmcBaseFramerate.Add(tr("30 ips"), values[i + 1].ToString());
                                            break;
                                        case 33:
                                            resolution = new Resolution(2640, 2640);
                                            fpsx1000 = (uint)(12.5f * 1000);
                                            m_vmcBaseFramerate.Add(tr("12.5 ips"), values[i + 1].ToString());
                                            break;
                                        case 34:
                                            resolution = new Resolution(2640, 2640);
                                            fpsx1000 = (uint)(25 * 1000);
                                            m_vmcBaseFramerate.Add(tr("25 ips"), values[i + 1].ToString());
                                            break;
                                        case 35:
                                            resolution = new Resolution(2640, 2640);
                                            fpsx1000 = (uint)(30 * 1000);
                                            m_vmcBaseFramerate.Add(tr("30 ips"), values[i + 1].ToString());
                                            break;
                                        case 36:
                                            resolution = new Resolution(1792, 1792);
                                            fpsx1000 = 15 * 1000;
                                            m_vmcBaseFramerate.Add(tr("15 ips"), values[i + 1].ToString());
                                            break;
                                        default:
                                            break;
                                    }
                                    if (resolution != null)
                                    {
                                        FPSInfo fps = new FPSInfo(values[i + 1], fpsx1000);

                                        if (!m_frameRatesForResolution.ContainsKey(resolution))
                                        {
                                            m_frameRatesForResolution.Add(resolution, new List<FPSInfo>());
                                        }
                                        m_frameRatesForResolution[resolution].Add(fps);
                                    }
                                }
                            }
                        }

                    }
                }
            }

            // The max frame rate control is offered only when more than one resolution exists;
            // otherwise it is disabled and hidden. With a single current format, the base frame
            // rate map is rebuilt from the last resolution that holds that format. Its labels come
            // from FPS / 1000, e.g. 12500 gives "12.5 fps".
            if (m_registeredControlsByKey.ContainsKey(CID_MaxFramerate))
            {
                IDynControl max = this.GetSlave(CID_MaxFramerate);
                if (m_frameRatesForResolution.Count > 1)
                {
                    if (!framrate.MultipleValue)
                    {
                        foreach (KeyValuePair<Resolution, List<FPSInfo>> item in m_frameRatesForResolution)
                        {
                            bool flagFound = false;

                            foreach (FPSInfo info in item.Value)
                            {
                                if (info.Format == framrate.Value)
                                {
                                    flagFound = true;
                                    break;
                                }
                            }

                            if (flagFound)
                            {
                                m_vmcBaseFramerate = new ValueMapCreator();

                                foreach (FPSInfo info in item.Value)
                                {
                                    m_vmcBaseFramerate.Add(string.Format(tr("{0} fps"), (Convert.ToDecimal(info.FPS) / new decimal(1000)).ToString("0.#")), info.Format.ToString());
                                }
                            }
                        }

                        // Entries are listed tallest resolution first, labelled with all of its
                        // rates joined by "/", e.g. "25/30 fps (up to 1920x1080)", and valued by
                        // the resolution string. The entry holding the current format is selected,
                        // or nothing if none holds it.
                        ValueMapCreator vmcMaxFramerate = new ValueMapCreator();

                        string selectedValue = string.Empty; 
                        foreach (KeyValuePair<Resolution, List<FPSInfo>> item in from k in m_frameRatesForResolution orderby k.Key.H descending select k)
                        {
                            StringBuilder fps = new StringBuilder();
                            foreach (FPSInfo val in item.Value)
                            {
                                if (fps.Length > 0)
                                {
                                    fps.Append("/");
                                }
                                fps.Append((Convert.ToDecimal(val.FPS) / new decimal(1000)).ToString("0.#"));

                                if (val.Format == framrate.Value)
                                {
                                    selectedValue = item.Key.ToString();
                                }
                            }

                            vmcMaxFramerate.Add(string.Format(tr("{0} fps (up to {1})"), fps.ToString(), item.Key.ToString()), item.Key.ToString());
                        }
                        max.SetAttribute("valuemap", vmcMaxFramerate.Create(vmcMaxFramerate.GetMaxCount())); 
                        max.ValueString = selectedValue; 
                    }
                    else
                    {
                        max.MultipleValue = true;
                    }
                }
                else
                {
                    max.AlwaysDisabled = true;
                    max.Visible = false;
                }
            }

            if (this.SlaveExists(CID_BaseFramerate))
            {
                // A mixed current format shows the control as mixed; otherwise the current ID
                // selects its entry in the map just set.
                IDynControl fr = GetSlave(CID_BaseFramerate);
                fr.SetAttribute("valuemap", m_vmcBaseFramerate.Create(m_vmcBaseFramerate.GetMaxCount()));
                if (framrate.MultipleValue)
                {
                    fr.MultipleValue = true;
                }
                else
                {
                    fr.ValueString = framrate.Value.ToString();
                }
            }

            if (m_fwVersionBe630)
            {
                if (this.SlaveExists(CID_RotateImage))
                {
                    IDynControl rot = GetSlave(CID_RotateImage);
                    String rotationsMap = GetRotataionsValueMap();
                    rot.SetAttribute("valuemap", rotationsMap);
                    if (rotation.MultipleValue)
                    {
                        rot.MultipleValue = true;
                    }
                    else
                    {
                        rot.ValueString = rotation.Value.ToString();
                    }

                    // Fewer than two common angles leave nothing to choose, so the rotation
                    // control is disabled and hidden.
                    if (ValueMapCreator.ParseValueMap(rotationsMap).Count <= 1)
                    {
                        rot.AlwaysDisabled = true;
                        rot.Visible = false;
                    }

                    foreach (IDevice device in m_devices)
                    {
                        ValueCollection valueCollection;
                        m_deviceValueCollection.GetAddValueCollection(device, out valueCollection);

                        foreach (int line in GetSelectedVideoInputs(device))
                        {
                            // A line with both a measured roll and a configured rotation gets a
                            // recommendation when they differ and the roll is among that line's
                            // supported angles, e.g. roll 180 against rotation 0.
                            if (valueCollection.SensorOrientationCurRoll.ContainsKey(line) && valueCollection.SensorOrientationRotation.ContainsKey(line))
                            {
                                List<uint> intersectRotations = null;

                                List<int> videoInputs = new List<int>();
                                videoInputs.Add(line); 

                                GetRotationsValues(device, videoInputs, ref intersectRotations);

                                if ((int)valueCollection.SensorOrientationCurRoll[line] != valueCollection.SensorOrientationRotation[line] && intersectRotations != null && intersectRotations.Contains(valueCollection.SensorOrientationCurRoll[line]))
                                {
                                    rotationInfo.Value = String.Format(tr("Recommended {0} degree"), valueCollection.SensorOrientationCurRoll[line]);
                                }
                            }
                        }
                    }

                    // The info label and the rotation button appear only when at least one
                    // recommendation was made. Differing recommendations show a generic text
                    // instead of an angle.
                    bool visible = rotationInfo.ValueCount > 0;

                    if (!rotationInfo.MultipleValue)
                    {
                        this.GetSlave(CID_RotationInfo).ValueString = rotationInfo.Value;

                    }
                    else
                    {
                        this.GetSlave(CID_RotationInfo).ValueString = tr("Recommended values");
                    }
                    this.GetSlave(CID_RotationInfo).Visible = visible;
                    this.GetSlave(CID_RotationButton).Visible = visible;
                }

                // The mirror row is hidden unless every line's format list supports mirroring.
                if (fwSupportRotationMirror.MultipleValue || !fwSupportRotationMirror.Value)
                {
                    SetControlRowVisible(GetSlave(CID_MirrorImage), false);
                }
                else if (mirror.MultipleValue)
                {
                    GetSlave(CID_MirrorImage).MultipleValue = true;
                }
                else
                {
                    GetSlave(CID_MirrorImage).ValueString = mirror.Value.ToString().ToLower();
                }
            }

            if (SlaveExists(CID_EIS))
            {
                IDynControl eisControl = GetSlave(CID_EIS);

                // EIS is hidden unless every line's current format supports it; mixed on and off
                // states show as mixed.
                if (eisSupported.MultipleValue || !eisSupported.Value)
                {
                    eisControl.AlwaysDisabled = true;
                    eisControl.Visible = false;

                }
                else if (eis.MultipleValue)
                {
                    eisControl.MultipleValue = true;
                }
                else
                {
                    eisControl.ValueString = eis.Value ? "1" : "0";
                }
            }

            // Output controls are filled only when every device reports video out; otherwise the
            // crop control is hidden.
            bool allDevicesSupportsVout = true;
            foreach (IDevice device in m_devices)
            {
                ConfDeviceCapabilities capab;
                if (!device.Capabilities.TryGetRcpp(out capab) || !capab.Vout)
                {
                    allDevicesSupportsVout = false;
                    break;
                }
            }
            IDynControl outputLineCropControl = GetSlave(CID_OutputLineCrop);

            if (allDevicesSupportsVout)
            {
                IDynControl outputControl = GetSlave(CID_AnalogOutput);
                BoolValueContainer outputAnalog = new BoolValueContainer();
                BoolValueContainer outputLineCrop = new BoolValueContainer();
                OutputFormatCommandSetEn outputTypeHandling = GetOutputFormat();

                // multiple is true when all devices share one command set. It is set back to false
                // when their output types differ, which leaves the output control disabled and
                // mixed.
                Boolean multiple = outputTypeHandling != OutputFormatCommandSetEn.Multiple;

                if (multiple) //Analog and HDMI
                {   //SubCase Multiple support
                    Int32ValueContainer outputType = new Int32ValueContainer();
                    foreach (IDevice device in m_devices)
                    {
                        // The option with ID 0 gives the output type: flag 0x04 set gives 0,
                        // labelled analog, else 1, labelled HDMI. Its flag 0x08 decides whether
                        // cropping applies. The cropping state comes from byte 1 of the cropping
                        // value.
                        RcpPlusValue value = device.GetDeviceValue((ushort)0x0D0E);
                        if (value != null)
                        {
                            ConfVideoOutStandardOptions configOption = new ConfVideoOutStandardOptions(value.GetByteArray(0x01)); //Byte 2 is index 1 is relevant
                            foreach (ConfVideoOutStandardOptionsItem item in configOption.Get())
                            {
                                if (item.ID == 0x00)
                                {
                                    outputType.Value = (item.Flags & 0x04) > 0 ? 0 : 1;
                                    outputAnalog.Value = (item.Flags & 0x08) > 0;
                                    break;
                                }
                            }
                        }
                        value = device.GetDeviceValue(RcppOpCodes.CONF_VIDEO_OUT_CROPPING_r);
                        if (value != null)
                        {
                            outputLineCrop.Value = value.GetByte(0x01) > 0;
                        }
                    }

                    if (outputType.MultipleValue)
                    {
                        multiple = false;
                        outputControl.SetAttribute("labelText", tr("multiple output type"));
                    }
                    else
                    {
                        outputControl.SetAttribute("labelText", outputType.Value == 0 ? tr("Analog output") : tr("HDMI output"));
                    }

                }
                else
                {
                    outputControl.SetAttribute("labelText", tr("Output"));
                }


                // Cropping is hidden unless all devices flag it; differing crop states show as
                // mixed.
                if (outputAnalog.MultipleValue || !outputAnalog.Value)
                {
                    outputLineCropControl.Visible = false;
                }
                else if (outputLineCrop.MultipleValue)
                {
                    GetSlave(CID_OutputLineCrop).MultipleValue = true;
                }
                else
                {
                    GetSlave(CID_OutputLineCrop).ValueString = outputLineCrop.Value ? "1" : "0";
                }

                if (!multiple)
                {
                    outputControl.MultipleValue = true;
                    outputControl.AlwaysDisabled = true;
                }
                else
                {
                    // Each line's current output is added to the control. With Rtos, 0xFE and 0xFF
                    // are added as they are and other values are replaced by the line's display
                    // format. With CPP14, a stored 0 is shown as 1.
                    outputControl.SetAttribute("valuemap", GetValueMap_VideoOutputFormat());
                    foreach (IDevice device in m_devices)
                    {
                        foreach (int line in GetSelectedVideoInputs(device))
                        {
                            RcpPlusValue value = device.GetDeviceValue(RcppOpCodes.CONF_VIDEO_OUT_STANDARD_r); //selection returns 0xFF Off or 0xFE No Output
                            if (value != null)
                            {
                                byte rtoutput = value.GetByte((ushort)line);
                                switch (outputTypeHandling)
                                {
                                    case OutputFormatCommandSetEn.Rtos:
                                        if (rtoutput == 0xFE || rtoutput == 0xFF)
                                        {
                                            outputControl.AddValue("", rtoutput);
                                        }
                                        else
                                        {
                                            value = device.GetDeviceValue(RcppOpCodes.CONF_VIDEO_OUT_DISPLAY_FORMAT_r);
                                            if (value == null)
                                            {
                                                // A device without a display format value
                                                // contributes nothing for this line.
                                                continue;
                                            }
                                            ushort SyncMode = value.GetUInt16((ushort)line);
                                            outputControl.AddValue("", SyncMode);
                                        }
                                        break;
                                    case OutputFormatCommandSetEn.CPP14:
                                        if (rtoutput == 0x00)//Old vaule is 0x00.
                                        {
                                            rtoutput = 0x01;
                                        }


                                        outputControl.AddValue("", rtoutput);

                                        break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                outputLineCropControl.Visible = false; 
            }
        }

        /// <summary>
        /// Gets the byte array of the given line if possible.
        /// </summary>
        private bool GetBytes(RcpPlusValue rcppVal, int line, ref byte[] retArr)
        {
            if (rcppVal == null)
            {
                return false;
            }

            // On failure retArr may already hold the null or empty array returned here, so callers
            // rely on the return value, not on the array.
            retArr = rcppVal.GetByteArray((ushort)line);
            if (retArr == null || retArr.Length == 0)
            {
                return false;
            }

            return true;
        }



        /// <summary>
        /// Returns the dynamic value map for video output format.
        /// </summary>
        private string GetValueMap_VideoOutputFormat()
        {
            // The map depends on the device mix. When all are Linux devices it is built from each
            // device's option list. When none are, it is a fixed list chosen by firmware (at least
            // 0x760) and the current encoder aspect ratio. A mix leaves it empty.
            int linuxDeviceCount = DeviceTypes.LinuxDeviceCount(m_devices);
            ArrayList items = m_devices.ToArrayList();
            string arrayListPossibleVideoOutputFormats = "";
            if (linuxDeviceCount == m_devices.Count())
            {
                ValueMapCreator vmc = new ValueMapCreator();
                foreach (IDevice device in m_devices)
                {
                    RcpPlusValue value = device.GetDeviceValue((ushort)0x0D0E);
                    if (value != null)
                    {
                        ConfVideoOutStandardOptions configOption = new ConfVideoOutStandardOptions(value.GetByteArray(0x01)); //Byte 2 is index 1 is relevant
                        foreach (ConfVideoOutStandardOptionsItem item in configOption.Get())
                        {
                            // Option 0 is skipped. Options flagged 0x01 become "Off" and options
                            // flagged 0x02 are left out. The rest with a size get labels such as
                            // "1920x1080 60Hz" for MHz 60000, or no rate when MHz is 0.
                            if (item.ID != 0x00)
                            {
                                if ((item.Flags & 0x01) > 0)
                                {
                                    vmc.Add(tr("Off"), item.ID.ToString());
                                    continue;
                                }
                                if ((item.Flags & 0x02) > 0)
                                {
                                    continue;
                                }

                                if (item.Width != 0 && item.Height != 0)
                                {
                                    string resolution = (item.MHz > 0 ? String.Format(" {0}Hz", item.MHz / 1000) : "");
                                    vmc.Add(String.Format("{0}x{1}{2}", item.Width, item.Height, resolution), item.ID.ToString());
                                }
                            }
                        }
                    }
                }
                arrayListPossibleVideoOutputFormats = vmc.Create(m_devices.Count());
            }
            else if (linuxDeviceCount == 0)
            {
                if (RcppUtil.FwVersionBE(0x760, items))
                {
                    arrayListPossibleVideoOutputFormats = tr("254=Permanently inactive|255=Automatic mode");
                }
                else
                {
                    arrayListPossibleVideoOutputFormats = tr("255=Off");
                }
                // 4:3 and 16:9 append pillar- or letterbox choices, leaving out the extended
                // variants when a CPP6 device is present. 1:1 replaces the whole map with On and
                // Off. Any other ratio keeps just the base entries.
                switch (DynLayoutTools.GPV_aspectratio_conf_enc_cur_res(items, null, null))
                {
                    case "4:3":
                        arrayListPossibleVideoOutputFormats += tr("|1=4:3|2=16:9 pillarbox");
                        if (!RcppUtil.ContainsDevicePlatform(items, "CPP6"))
                        {
                            arrayListPossibleVideoOutputFormats += tr("|3=16:9 pillarbox extended");
                        }

                        break;
                    case "16:9":
                        arrayListPossibleVideoOutputFormats += tr("|1=4:3 letterbox");
                        if (!RcppUtil.ContainsDevicePlatform(items, "CPP6"))
                        {
                            arrayListPossibleVideoOutputFormats += tr("|3=16:9 letterbox extended");
                        }
                        arrayListPossibleVideoOutputFormats += tr("|2=16:9");

                        break;
                    case "1:1":
                        arrayListPossibleVideoOutputFormats = tr("1=On|255=Off");
                        break;
                }
            }
            return arrayListPossibleVideoOutputFormats;
        }

        /// <summary>
        /// Builds a base frame rate label for a verbose entry, picking a template by priority. A
        /// rate range comes first when the minimum differs and is nonzero, then AISP text when
        /// showAisp is set for an AISP format, then HDR or HDR X when showHdr is set. Otherwise it
        /// shows the rate, with resolution if asked. Example: 1920x1080 at 25000 with resolution
        /// gives "25 fps - HD 1080p 16:9".
        /// </summary>
        private string GetVideoInputFormatLabel(ConfVideoInputFormatExVerboseItem format, bool showResolution, bool showHdr, bool showAisp)
        {
            // Convert fps from mHz to fps with one decimal place
            double fps = (Math.Round(format.FramerateInMHz / 100d) / 10);
            // Rates are rounded to one decimal, e.g. 29970 gives round(299.7) / 10 = 30 and 12500
            // gives 12.5.
            double minFps = (Math.Round(format.MinFramerateInMHz / 100d) / 10);

            // Determine aspect ratio
            string aspectRatioText = "";
            // 704x576 and 704x480 are fixed to 4:3 because their ratios round to 1.2 and 1.5. The
            // other checks compare ratios rounded to one decimal, e.g. 1920/1080 and 16/9 both
            // give 1.8.
            if (format.Width == 704 && format.Height == 576 || format.Width == 704 && format.Height == 480)
            {
                aspectRatioText = "4:3";
            }
            else if (ToPrecision((double)format.Width / format.Height, 1) == ToPrecision(16.0 / 9, 1))
            {
                aspectRatioText = "16:9";
            }
            else if (ToPrecision((double)format.Width / format.Height, 1) == ToPrecision(4.0 / 3, 1))
            {
                aspectRatioText = "4:3";
            }
            else if (ToPrecision((double)format.Width / format.Height, 1) == ToPrecision(5.0 / 4, 1))
            {
                aspectRatioText = "5:4";
            }
            else if (ToPrecision((double)format.Width / format.Height, 1) == ToPrecision(1, 1))
            {
                aspectRatioText = "1:1";
            }


            // Megapixels to one decimal, e.g. 2592x1944 gives 5. 1280x720 would give 0.9 and is
            // set to 1.
            double megaPixels = Math.Round(format.Width * format.Height / 100000d) / 10;

            if (format.Width == 1280 && format.Height == 720)
            {
                megaPixels = 1;
            }

            string res = "%x x %y";
            string mp = "%mp MP";
            string resolutionText = res.Replace("%x", String.Format("{0}", format.Width)).Replace("%y", String.Format("{0}", format.Height));
            // Common sizes get names; other sizes of at least 1 MP use the megapixel text, and
            // smaller ones keep "W x H".
            if (format.Width == 1280 && format.Height == 720)
            {
                resolutionText = "HD 720p";
            }
            else if (format.Width == 1920 && format.Height == 1080)
            {
                resolutionText = "HD 1080p";
            }
            else if ((format.Width == 4096 || format.Width == 3840) && format.Height == 2160)
            {
                resolutionText = "4K UHD";
            }
            else if (megaPixels >= 1)
            {
                resolutionText = mp.Replace("%mp", String.Format("{0}", megaPixels));
            }


            string f = "%fps fps - %reso %ar";
            string f2 = "%fps fps";
            string f3 = "%minfps fps - %maxfps fps - %reso %ar";
            string f4 = "%fps fps AISP (" + tr("HDR X - Motion Optimized") + ")";
            string f5 = "%fps fps - %reso %ar - %hdr";
            string f6 = "%fps fps - %hdr";
            string formatString = showResolution ? f : f2;

            if (format.MinFramerateInMHz != format.FramerateInMHz && format.MinFramerateInMHz > 0)
            {
                formatString = f3;
            }
            else if ((format.Aisp && showAisp))
            {
                formatString = f4;
            }
            else if ((format.NrOfHDRExposure > 0 || format.HDRXMode) && showHdr)
            {
                formatString = showResolution ? f5 : f6;
                formatString = formatString.Replace("%hdr", format.HDRXMode ? tr("HDR X") : tr("HDR"));
            }

            // %minfps and %maxfps are replaced before %fps, and %reso comes last so its inserted
            // text is not replaced again.
            string result = formatString
                .Replace("%minfps", minFps.ToString()).Replace("%maxfps", fps.ToString())
                .Replace("%fps", fps.ToString()).Replace("%x", format.Width.ToString()).Replace("%y", format.Height.ToString())
                .Replace("%ar", aspectRatioText).Replace("%mp", megaPixels.ToString()).Replace("%reso", resolutionText);
            // Motion-optimized formats that are not AISP get a suffix; AISP labels already name it
            // in their template.
            if (!format.Aisp
                && format.MotionOptimized)
            {
                result += " - " + tr("Motion Optimized");
            }
            return result;
        }

        // Returns the label for a video input format on older firmware.
        private string GetVideoInputFormatLabelLegacy(ConfVideoInputFormatExVerboseItem format, bool showHdr)
        {
            // Convert fps from mHz to fps with one decimal place
            double fps = (Math.Round(format.FramerateInMHz / 100d) / 10);

            // Determine aspect ratio
            string aspectRatioText = "";
            // Uses the same aspect ratio rules as GetVideoInputFormatLabel. The legacy label
            // always has rate, megapixels and ratio, e.g. "30 fps - 2.1 MP 16:9" for 1920x1080 at
            // 30000. It adds the HDR mode when showHdr is set and the format uses HDR.
            if (format.Width == 704 && format.Height == 576 || format.Width == 704 && format.Height == 480)
            {
                aspectRatioText = "4:3";
            }
            else if (ToPrecision((double)format.Width / format.Height, 1) == ToPrecision(16.0 / 9, 1))
            {
                aspectRatioText = "16:9";
            }
            else if (ToPrecision((double)format.Width / format.Height, 1) == ToPrecision(4.0 / 3, 1))
            {
                aspectRatioText = "4:3";
            }
            else if (ToPrecision((double)format.Width / format.Height, 1) == ToPrecision(5.0 / 4, 1))
            {
                aspectRatioText = "5:4";
            }
            else if (ToPrecision((double)format.Width / format.Height, 1) == ToPrecision(1, 1))
            {
                aspectRatioText = "1:1";
            }


            double megaPixels = Math.Round(format.Width * format.Height / 100000d) / 10;

            if (format.Width == 1280 && format.Height == 720)
            {
                megaPixels = 1;
            }

            string mode = "";
            if ((format.NrOfHDRExposure > 0 || format.HDRXMode) && showHdr)
            {
                mode = format.HDRXMode ? tr("HDR X") : tr("HDR");
            }

            string formatLabel = "%fps fps - %mp MP %ar";

            if ((showHdr && !String.IsNullOrEmpty(mode)))
            {
                formatLabel += " - %hdr";
            }

            string res = formatLabel
                .Replace("%fps", fps.ToString()).Replace("%mp", megaPixels.ToString()).Replace("%ar", aspectRatioText).Replace("%hdr", mode);

            return res;
        }

        /// <summary>
        /// Rounds to the given number of decimals with Math.Round's default half-to-even rule, e.g.
        /// (1.777, 1) gives 1.8 and (1.25, 1) gives 1.2.
        /// </summary>
        private static double ToPrecision(double value, int precision)
        {
            double factor = Math.Pow(10d, precision);
            return Math.Round(value * factor) / factor;
        }

        /// <summary>
        /// Sets AlwaysDisabled on every registered control; OnValuesLoaded clears it before filling
        /// them.
        /// </summary>
        private void LockControls(bool _lock)
        {
            foreach (KeyValuePair<string, IDynControl> control in m_registeredControlsByKey)
            {
                control.Value.AlwaysDisabled = _lock;
            }
        }

        /// <summary>
        /// Fires once per save: the timer stops on its first tick, and the online check starts only
        /// when not frozen.
        /// </summary>
        private void m_reloadTimer_Tick(object sender, EventArgs e)
        {
            m_reloadTimer.Stop();
            if (m_freeze)
            {
                return;
            }
            m_checkOnlineTimer.Start();
        }

        /// <summary>
        /// Successful ping answers in the current round; reset at each round start.
        /// </summary>
        int m_pingSuccessfull;

        /// <summary>
        /// Also fires once. It resets the success count and pings every device with a 1 second read
        /// timeout.
        /// </summary>
        private void OnCheckOnlineTimer_Tick(object sender, EventArgs e)
        {
            m_checkOnlineTimer.Stop();

            if (this.State == ControlState.Freeze)
            {
                return;
            }

            m_pingSuccessfull = 0;
            foreach (IDevice device in m_devices)
            {
                device.Ping(PingProtocolEn.Default, new ValueOptions(OnPingResponseResponse, null) { ReadTimeout = 1000 });
            }
        }

        /// <summary>
        /// Handles each ping answer, moving to the UI thread through Info.Sync when needed. A true
        /// answer counts one success, and the full reload starts when the count reaches the device
        /// count. A false answer pings that device again. Null or non-bool answers are ignored.
        /// </summary>
        void OnPingResponseResponse(string id, object value, ValueOptions vo)
        {
            if (this.State == ControlState.Freeze)
            {
                return;
            }

            // Frozen state is checked again inside the action because it may change before a
            // queued action runs.
            Action act = () =>
            {
                if (this.State == ControlState.Freeze)
                {
                    return;
                }

                if (value != null && value.GetType() == typeof(bool))
                {
                    if (GuardedConvert.ToBoolean(value))
                    {
                        m_pingSuccessfull++;
                        if (m_pingSuccessfull == m_devices.Count)
                        {
                            DeviceTools.ReloadAll(false, true);
                        }
                    }
                    else
                    {
                        if (vo.Device != null)
                        {
                            vo.Device.Ping(PingProtocolEn.Default, new ValueOptions(OnPingResponseResponse, null) { ReadTimeout = 1000 });
                        }
                    }
                }
            };

            if (Info.Sync.InvokeRequired)
            {
                Info.Sync.BeginInvoke(act, null);
            }
            else
            {
                act();
            }
        }
    }
}
