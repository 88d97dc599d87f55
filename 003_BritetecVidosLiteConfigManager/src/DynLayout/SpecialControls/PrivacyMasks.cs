/*
 * Builds a dynamic-layout control that edits privacy masks for the first targeted device. It picks
 * reads from the device type, platform and firmware flags, sends them, and routes each returned
 * value to the page currently selected in the view. Saving is handed to each page's logic.
 * LoadValues either issues the main reads at once or first reads a zone maximum, whose reply in
 * AddValue starts them. Replies then reach InitGUI through OnValuesLoaded or ValueForwarderDone.
 * The device and its flags sit in PMSharedValues, which pages read through SharedValues.
 * FinishControlCreation must run before any load, save or value delivery, because only it sets the
 * view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Mivotra.Config.ConfigManager.Shared.Converters;
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using Mivotra.Config.ConfigManager.Shared.Constants.BiCom;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.RcpPlus;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.PrivacyMasks;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Holds the description of one child control (factory name, id, visibility, label, optional
    /// value) until Create builds the real control; Control is null before Create.
    /// </summary>
    public class PrivacyMaskPageControl
    {
        private string m_controlName;
        /// <summary>
        /// Whatever DynControlFactory returned; the IDynControl property reinterprets it.
        /// </summary>
        private Object m_control;
        private bool m_visible;
        private string m_label;
        private string m_id;
        /// <summary>
        /// Only used by Create, and only as the "name" attribute of a button.
        /// </summary>
        private string m_value;

        public string Name
        {
            get {return m_controlName;}
        }

        public string Label
        {
            get {return m_label;}
        }

        public string ID
        {
            get {return m_id;}
        }

        public string Value
        {
            get {return m_value;}
            set {m_value = value;}
        }

        public bool Visible
        {
            get {return m_visible;}
            set {m_visible = value;}
        }

        public object Control
        {
            get {return m_control;}
            set {m_control = value;}
        }

        /// <summary>
        /// Null both before Create and when the factory result does not implement IDynControl, so
        /// callers must check it.
        /// </summary>
        public IDynControl IDynControl
        {
            get {return m_control as IDynControl;}
        }

        public PrivacyMaskPageControl(string name, string id, bool visible, string label, string value = null)
        {
            m_controlName = name;
            m_id = id;
            m_visible = visible;
            m_label = label;
            m_value = value;
        }

        /// <summary>
        /// Builds the control under the given parent and subscribes the handler to its valueChanged
        /// event. A WebDynLabel gets Label as both its text and its ValueString, even when Label is
        /// null. Other controls get Label as Info.Label only when it is non-null. Value is applied
        /// only to WebDynButton.
        /// </summary>
        public void Create(IDynControlGroup parent, DynLayoutDefs.ValueChangedDelegate delegateValueCahnged)
        {
            m_control = DynControlFactory.CreateDynControl(m_controlName, m_id, parent);
            if (IDynControl != null)
            {
                IDynControl.valueChanged += delegateValueCahnged;
                if (Label != null && !(IDynControl is WebDynLabel))
                    IDynControl.Info.Label = Label;
                else
                if (IDynControl is WebDynLabel)
                {
                    (IDynControl as WebDynLabel).DControl.Text = Label;
                    IDynControl.ValueString = Label;
                }
                if (Value != null && IDynControl is WebDynButton)
                    (IDynControl as WebDynButton).SetAttribute("name", Value);
            }
        }
    }

    /// <summary>
    /// T is the view class. The constructor creates it, so it must be a class with a parameterless
    /// constructor that implements IPrivacyMasksView.
    /// </summary>
    public class PrivacyMasks<T>:DynControl<object>, IPrivacyMaskDynControl where T:class, IPrivacyMasksView, new()
    {
        #region Static

        /// <summary>
        /// Static fields of a generic class exist once per closed type, so each T gets its own
        /// cached ClassInfo.
        /// </summary>
        private static ClassInfo m_classInfo;

        /// <summary>
        /// Ignores the attributes and always builds the FormsPrivacyMasksControl variant, whatever
        /// T the ClassInfo belongs to.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new PrivacyMasks<FormsPrivacyMasksControl>();
        }

        /// <summary>
        /// Built on first call and reused afterwards. It registers the "privacymasks" name, the
        /// UserPrivileges property and CreateDynControl as the factory.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if(m_classInfo == null)
            {
                m_classInfo = new ClassInfo();

                m_classInfo.SetName("privacymasks");
                m_classInfo.SetProperties(DCProperties.UserPrivileges);

                m_classInfo.createControl = CreateDynControl;
            }

            return m_classInfo;
        }


        #endregion

        #region Member

        protected List<IDynControl> m_childControls = new List<IDynControl>();
        /// <summary>
        /// Device, firmware flags, dome flag and zone maximum. LoadValues fills them and pages read
        /// them through SharedValues.
        /// </summary>
        private PMSharedValues m_sharedValues = new PMSharedValues();
        /// <summary>
        /// Filled from the "bicom:0006011A01us" reply in AddValue. InitGUI checks it only when
        /// m_checkOrientation is set.
        /// </summary>
        private UInt16ValueContainer m_orientation = new UInt16ValueContainer();
        /// <summary>
        /// Keyed by page ID, which is the video input number chosen in CreateTabPages.
        /// </summary>
        private Dictionary<int, IPrivacyMasksPage> m_pages = new Dictionary<int, IPrivacyMasksPage>();

        #endregion

        #region Constructor

        /// <summary>
        /// Only creates the view; m_view stays null until FinishControlCreation.
        /// </summary>
        public PrivacyMasks()
        {
            m_control = new T();
        }

        #endregion

        #region Base methods

        public T DControl
        {
            get { return m_control as T; }
        }

        public override void FinishControlCreation()
        {
            // Caches the interface view used by load, save and InitGUI, then lets the view finish
            // its own setup with a reference to this control.
            m_view = (IPrivacyMasksView)DControl;
            DControl.FinishControlCreation(this);
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        #endregion

        #region IDynControlGroup Members

        public IEnumerable<IDynControl> ChildControls
        {
            get { return m_childControls; }
        }

        public void AddControl(IDynControl control)
        {
            // The Contains checks keep the list free of duplicates and make removing an absent
            // control a no-op.
            if (!m_childControls.Contains(control))
                m_childControls.Add(control);
        }

        public void RemoveControl(IDynControl control)
        {
            if (m_childControls.Contains(control))
                m_childControls.Remove(control);
        }

        #endregion

        #region IPrivacyMaskDynControl Members

        /// <summary>
        /// Issues reads for one index only when it differs from the last index loaded, and returns
        /// how many reads it sent. The count is 0 for a repeated index, 4 normally, and 5 for a
        /// dome with IsFwVersionBE560. m_indexLoaded starts at 0 and Reset does not clear it, so a
        /// first call with index 0 returns 0 and reads nothing.
        /// </summary>
        public int LoadSelectedSettings(int index)
        {
            var requestCount = 0;
            if (index != m_indexLoaded)
            {
                m_indexLoaded = index;

                // Each template is turned into a concrete command for the index by BiComConverter
                // before it is read.
                var cmd = BiComConverter.ConvertCommand("bicom:000638.081us", index);
                SharedValues.Device.ReadBiComValue(cmd, GetValueOptions(cmd));

                cmd = BiComConverter.ConvertCommand("bicom:000638.A01us", index);
                SharedValues.Device.ReadBiComValue(cmd, GetValueOptions(cmd));

                cmd = BiComConverter.ConvertCommand("bicom:000638.101us", index);
                SharedValues.Device.ReadBiComValue(cmd, GetValueOptions(cmd));

                cmd = BiComConverter.ConvertCommand("bicom:000638.B01a", index);
                SharedValues.Device.ReadBiComValue(cmd, GetValueOptions(cmd));
                requestCount += 4;

                // The fifth read depends on flags that LoadValues sets, so this method gives
                // correct counts only after a load.
                if (SharedValues.IsDome && SharedValues.IsFwVersionBE560)
                {
                    cmd = BiComConverter.ConvertCommand("bicom:000638.C01us", index);
                    SharedValues.Device.ReadBiComValue(cmd, GetValueOptions(cmd));
                    requestCount++;
                }
            }
            return requestCount;
        }

        public bool Init
        {
            get { return m_init; }
        }

        public Dictionary<int, IPrivacyMasksPage> Pages
        {
            get { return m_pages; }
        }

        public PMSharedValues SharedValues
        {
            get { return m_sharedValues; }
        }

        #endregion

        #region Load/Save/InitGUI

        public override void LoadValues()
        {
            // Returns before Reset, so a frozen control keeps all its previous state.
            if (State == ControlState.Freeze)
                return;

            Reset();
            
            m_sharedValues.Device = null;
            // Only the first target device is used. With no devices, Device stays null and the
            // method returns before BeginLoad, so the view is not disabled.
            var devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList();
            if (devices.Count >= 1)
                m_sharedValues.Device = (IDevice) devices[0];
            if (m_sharedValues.Device == null) 
                return;

            // The view stays disabled until InitGUI enables it again, or stays disabled if a
            // forwarder read reports an error.
            m_view.Enabled = false;
            BeginLoad();

            // A CPPx camera takes the BiCom path (RCP_PLUS); every other device takes the RCPP
            // forwarder path in CompleteLoadValues.
            m_sharedValues.FwType = m_sharedValues.Device.TypeInfo.IsCPPxCamera ? DeviceFirmwareType.RCP_PLUS : DeviceFirmwareType.RCPP;
            m_sharedValues.IsFwVersionBE450 = RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 1104); // BE4.50          -> FW: 1.1.24
            m_sharedValues.IsFwVersionBE550 = RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 1360); // BE5.50 CPP4     -> FW: 1.1.128
            m_sharedValues.IsFwVersionBE552 = RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 1362); // BE5.52 CPP4     -> FW: 1.1.130
            m_sharedValues.IsFwVersionBE560 = RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 1376); // BE5.60 CPP6     -> FW: 1.1.144
            m_sharedValues.IsFwVersionBE570 = RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 1392); // BE5.70 CPP6     -> FW: 1.1.160
            m_sharedValues.IsFwVersionBE572 = RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 1394); // BE5.72 CPP6     -> FW: 1.1.162
            m_sharedValues.IsFwVersionBE580 = RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 1408); // BE5.80 CPP6     -> FW: 1.1.176
            m_sharedValues.IsFwVersionBE590 = RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 1424); // BE5.90 CPP6/7.3 -> FW: 1.1.192

            // Pages are created only on the first load. Later loads reuse them, so the page set
            // reflects the target selection at that first load.
            if (m_pages.Count == 0)
                CreateTabPages();

            switch (m_sharedValues.Device.Type)
            {
                case DeviceType.Dome_BCC_4000_IP:
                case DeviceType.Dome_IP_7000_HD:
                case DeviceType.Dome_IP_Starlight_7000_HD_Basic:
                case DeviceType.Dome_IP_Starlight_8000:
                case DeviceType.Fixed_Dome_CB1:
                case DeviceType.Fixed_Dome_CB2:
                case DeviceType.Fixed_Dome_CB3:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_EDW_GR:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_EDW_PL:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_EDW_RU:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_EDW_UK:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_ERB:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_ERB_GR:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_ERB_RU:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_ERW:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_Flex:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_SU:
                case DeviceType.FlexiDome_IP_micro_3000_HD:
                case DeviceType.FlexiDome_IP_corner_9000_MP:
                case DeviceType.MIC_IP_fusion_9000i:
                case DeviceType.MIC_IP_fusion_9000i_VR:
                case DeviceType.MIC_IP_fusion_9000_MP:
                    m_sharedValues.IsDome = true;
                    break;
                default:
                    m_sharedValues.IsDome = false;
                    break;
            }

            // Orientation is read and checked only for this subset of dome types. Every other type
            // leaves the flag false.
            m_checkOrientation = false;
            switch (m_sharedValues.Device.Type)
            {
                case DeviceType.Dome_BCC_4000_IP:
                case DeviceType.Dome_IP_7000_HD:
                case DeviceType.Dome_IP_Starlight_7000_HD_Basic:
                case DeviceType.Dome_IP_Starlight_8000:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_Flex:
                case DeviceType.FlexiDome_IP_micro_3000_HD:
                case DeviceType.FlexiDome_IP_corner_9000_MP:
                case DeviceType.MIC_IP_fusion_9000i:
                    m_checkOrientation = true;
                    break;
            }

            // Decides whether LoadValuesBiComDome sends the extra masked-video read. Two types
            // need the BE572 firmware flag; unlisted types never send it.
            switch (m_sharedValues.Device.Type)
            {
                case DeviceType.FlexiDome_IP_corner_9000_MP:
                case DeviceType.MIC_IP_fusion_9000i:
                case DeviceType.MIC_IP_fusion_9000i_VR:
                case DeviceType.MIC_IP_fusion_9000_MP:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_ERB:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_ERW:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_SU:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_EDW_GR:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_EDW_PL:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_EDW_RU:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_EDW_UK:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_Flex:
                    m_sharedValues.BiComCmd_MaskedVideo = true;
                    break;
                case DeviceType.Dome_BCC_4000_IP:
                case DeviceType.FlexiDome_IP_micro_3000_HD:
                    m_sharedValues.BiComCmd_MaskedVideo = m_sharedValues.IsFwVersionBE572;
                    break;
                default:
                    m_sharedValues.BiComCmd_MaskedVideo = false;
                    break;
            }

            // Example: a CPP6 device with the BE550 flag that is not in the list below reads
            // "bicom:000403010Bus" first. A MIC_IP_fusion_9000i with the same firmware is forced
            // to false and goes straight to CompleteLoadValues.
            var loadCPP4PMMax = false;
            if (m_sharedValues.IsFwVersionBE550)
            {
                if (m_sharedValues.Device.TypeInfo.Platform == DTPlatform.CPP4 || m_sharedValues.Device.TypeInfo.Platform == DTPlatform.CPP6 || m_sharedValues.Device.TypeInfo.Platform == DTPlatform.CPP7 || m_sharedValues.Device.TypeInfo.Platform == DTPlatform.CPP7_3)
                    loadCPP4PMMax = true;
            }
            switch (m_sharedValues.Device.Type)
            {
                case DeviceType.MIC_IP_fusion_9000i:
                case DeviceType.MIC_IP_fusion_9000i_VR:
                case DeviceType.MIC_IP_fusion_9000_MP:
                case DeviceType.FlexiDome_IP_corner_9000_MP:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_EDW_GR:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_EDW_PL:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_EDW_RU:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_EDW_UK:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_ERB:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_ERB_GR:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_ERB_RU:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_ERW:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_SU:
                case DeviceType.Fixed_Dome_IP_5M_Outdoor_Flex:
                case DeviceType.Fixed_Dome_CB1:
                case DeviceType.Fixed_Dome_CB2:
                case DeviceType.Fixed_Dome_CB3:
                    loadCPP4PMMax = false;
                    break;
            }
            // When the maximum is read first, CompleteLoadValues runs later from AddValue on that
            // reply. The main reads therefore always go out after the zone maximum is stored.
            if (loadCPP4PMMax)
                m_sharedValues.Device.ReadBiComValue("bicom:000403010Bus", GetValueOptions("bicom:000403010Bus"));
            else
                CompleteLoadValues();

            EndLoad();
        }

        private void CompleteLoadValues()
        {
            // Any firmware type other than these two sends no reads at all.
            switch (m_sharedValues.FwType)
            {
                case DeviceFirmwareType.RCPP:
                    LoadValuesRcpp();
                    return;
                case DeviceFirmwareType.RCP_PLUS:
                    LoadValuesBiCom();
                    return;
            }
        }

        private void LoadValuesBiCom()
        {
            if(m_sharedValues.IsDome)
                LoadValuesBiComDome();
            else
                LoadValuesBiComCamera();
        }

        /// <summary>
        /// Sends one general read plus 4 windows × 5 parts = 20 mask reads, 21 in total, each
        /// counted in m_requestCount.
        /// </summary>
        private void LoadValuesBiComCamera()
        {
            m_requestCount++;
            m_sharedValues.Device.ReadBiComValue("bicom:000402F001us", GetValueOptions("bicom:000402F001us"));

            for (int window = 0; window < 4; window++)
            {
                for (int part = 0; part <= 4; part++)
                {
                    m_requestCount++;
                    string cmd = "bicom:000403..01us";
                    // The two dots become the window digit followed by the part digit. For
                    // example, window 2 and part 3 give "bicom:0004032301us".
                    cmd = cmd.Replace("..", window.ToString() + part.ToString());
                    m_sharedValues.Device.ReadBiComValue(cmd, GetValueOptions(cmd));
                }
            }
        }

        /// <summary>
        /// Sends up to three reads: orientation when m_checkOrientation is set, one unconditional
        /// read, and masked video when BiComCmd_MaskedVideo is set.
        /// </summary>
        private void LoadValuesBiComDome()
        {
            if (m_checkOrientation)
            {
                m_requestCount++;
                m_sharedValues.Device.ReadBiComValue("bicom:0006011A01us", GetValueOptions("bicom:0006011A01us"));
            }

            m_requestCount++;
            m_sharedValues.Device.ReadBiComValue("bicom:0006400001us", GetValueOptions("bicom:0006400001us"));

            if (m_sharedValues.BiComCmd_MaskedVideo)
            {
                m_requestCount++;
                m_sharedValues.Device.ReadBiComValue("bicom:00060A4001us", GetValueOptions("bicom:00060A4001us"));
            }
        }

        private void LoadValuesRcpp()
        {
            // One forwarder entry for the privacy-mask opcode, keyed by its RCPP tag code and
            // sized by the device's video input count.
            Hashtable values = new Hashtable() {{RcpPlusValue.GetRcppTagCode(OpCode.RCPP_PRIVACY_MASK), new ForwarderValue(OpCode.RCPP_PRIVACY_MASK, 1, (uint) m_sharedValues.Device.Capabilities.VideoInputCount, 5000, 0)}};
            if (State == ControlState.Freeze)
                return;

            // The result arrives in ValueForwarderDone rather than through AddValue.
            new ValueForwarderLoadTask(this, m_sharedValues.Device, values, ValueForwarderDone);
        }

        /// <summary>
        /// Devices mode creates pages 1 to VideoInputCount; for example, 4 inputs give pages 1–4,
        /// each created with end 4. VideoInputs mode creates one page for the first camera's ID.
        /// With no cameras, or in any other mode, start and end stay 0 and a single page with ID 0
        /// is created.
        /// </summary>
        private void CreateTabPages()
        {
            int start = 0;
            int end = 0;
            switch (Info.IDynParentControl.IResourceView.Targets.SelectionMode)
            {
                case TargetMode.Devices:
                    start = 1;
                    end = m_sharedValues.Device.Capabilities.VideoInputCount;
                    break;
                case TargetMode.VideoInputs:
                    if (Info.IDynParentControl.IResourceView.Targets.Cameras.Count() > 0)
                    {
                        start = Info.IDynParentControl.IResourceView.Targets.Cameras.First().ID;
                        end = start;
                    }
                    break;
            }
            
            for (int pageID = start; pageID <= end; pageID++ ) 
            {
                // Dictionary.Add throws on a duplicate key. The IDs here are distinct and the
                // method only runs on an empty dictionary.
                m_pages.Add(pageID , m_view.CreatePage(pageID, end));
            }
        }

        /// <summary>
        /// Every returned value is checked. Any receive error sets ReadWriteError and skips InitGUI
        /// and the received event, so the view stays disabled.
        /// </summary>
        private void ValueForwarderDone(IDevice device, ValueForwarderEventArgs args)
        {
            if (State == ControlState.Freeze)
                return;

            var isError = false;

            foreach (KeyValuePair<ushort, ForwarderValue> forwarderValue in args.Values)
            {
                if (forwarderValue.Value.RcpPlusValueStatus.ReceiveError > 0)
                {
                    ReadWriteError = true;
                    isError = true; 
                }
            }

            if (isError)
                return;

            InitGUI();
            SendEventValueReceived();
        }


        public void SaveValues(bool autoReload)
        {
            // Read by OnValuesSaved once the save finishes.
            m_autoReload = autoReload;
            SaveValues();
        }

        /// <summary>
        /// Disables the view and lets each page's logic write its own values, in dictionary order.
        /// </summary>
        public override void SaveValues()
        {
            if (State == ControlState.Freeze)
                return;

            m_view.Enabled = false;
            BeginSave();

            foreach (KeyValuePair<int, IPrivacyMasksPage> page in m_pages)
                page.Value.Logic.SaveValues();

            EndSave();
        }

        /// <summary>
        /// Counts the request, then reads through BiCom or the device API depending on the command
        /// prefix. When continueWith is given, options built from that handler replace the default
        /// options for the command.
        /// </summary>
        public void SendValue(string cmd, Device.ValueResponseEvent continueWith = null)
        {
            m_requestCount++;

            var vo = GetValueOptions(cmd);
            if (continueWith != null)
                vo = GetValueOptions(continueWith, null);

            if (cmd.StartsWith("bicom:"))
                m_sharedValues.Device.ReadBiComValue(cmd, vo);
            else if (cmd.StartsWith("rcpp:"))
                m_sharedValues.Device.ReadDeviceValue(cmd, vo);
        }

        /// <summary>
        /// Same as the read overload, but writes val through the matching API.
        /// </summary>
        public void SendValue(string cmd, object val, Device.ValueResponseEvent continueWith = null)
        {
            m_requestCount++;

            var vo = GetValueOptions(cmd);
            if (continueWith != null)
                vo = GetValueOptions(continueWith, null);

            if (cmd.StartsWith("bicom:"))
                m_sharedValues.Device.WriteBiComValue(cmd, val, vo);
            else if (cmd.StartsWith("rcpp:"))
                m_sharedValues.Device.WriteDeviceValue(cmd, val, vo);
        }

        #region Overrides

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            if (State == ControlState.Freeze)
                return;

            // Init reports true while an incoming value is being applied.
            m_init = true;
            // The zone-maximum reply gates the main load. If conversion fails, the previous
            // PrivacyZoneMax is kept, and the main reads start either way.
            if(id == "bicom:000403010Bus")
            {
                try
                {
                    SharedValues.PrivacyZoneMax = Convert.ToUInt16(val);
                }
                catch{}
                CompleteLoadValues();
                CheckReceiveStatus();
                return;
            }

            // Values are handled only when the view's selected page exists in m_pages.
            if (m_pages.ContainsKey(m_view.GetSelectedPageID()))
            {
                // Replies matching either save pattern are treated as write acknowledgements and
                // never reach the page logic.
                if (BiCom.PrivacyMask.RegExPMPosSave.Match(id).Success)
                {
                    ValueWritten(id, vo);
                    return;
                }
                
                if (BiCom.PrivacyMask.RegExPMSave.Match(id).Success)
                {
                    ValueWritten(id, vo);
                    return;
                }
                
                // ReceivedCount rises only when the selected page's logic accepts the value.
                if (m_pages[m_view.GetSelectedPageID()].Logic.SetValue(id, val, vo))
                    ReceivedCount++;

                switch (id)
                {
                    case "bicom:0006012001a":
                        ValueWritten(id, vo);
                        return;
                    // Counted as received whether or not it converts. A null or unconvertible
                    // value keeps the previous orientation.
                    case "bicom:0006011A01us":
                        ReceivedCount++;
                        if(val != null)
                        {
                            try
                            {
                                m_orientation.Value = Convert.ToUInt16(val);
                            }
                            catch{}
                        }
                        break;
                }
            }

            m_init = false;
            // Runs after each delivered value so the base class can tell when all expected replies
            // have arrived.
            CheckReceiveStatus();
        }

        /// <summary>
        /// Only the selected page is affected: freezing deactivates its logic and unfreezing
        /// reactivates it.
        /// </summary>
        public override void Freeze(bool on)
        {
            if (m_pages.ContainsKey(m_view.GetSelectedPageID()))
                m_pages[m_view.GetSelectedPageID()].Logic.Activate(!on);
        }

        public override void Reset()
        {
            // Init is raised while state is cleared, so values reset here are not treated as user
            // edits.
            m_init = true;
            m_orientation.Reset();
            m_checkOrientation = false;
            m_autoReload = false;
            base.Reset();
            m_init = false;
        }

        protected override void OnValuesLoaded()
        {
            InitGUI();
        }

        /// <summary>
        /// Reset clears m_autoReload before the reload starts, so SaveValues(true) causes exactly
        /// one reload.
        /// </summary>
        protected override void OnValuesSaved()
        {
            if (m_autoReload)
            {
                Reset();
                LoadValues();
            }
        }

        public void SetValueChanged()
        {
            // Public entry point that forwards to the base class's SetValueChanged.
            base.SetValueChanged();
        }
        #endregion
        #endregion

        #region Privat
        
        private IPrivacyMasksView m_view;
        /// <summary>
        /// Win32 message number for WM_SETREDRAW, used to pause painting while pages rebuild.
        /// </summary>
        private const int WM_SETREDRAW = 11; 
        private bool m_autoReload;
        private bool m_checkOrientation;
        private bool m_init;
        private int m_indexLoaded;

        /// <summary>
        /// Activates only the page whose logic ID equals currentIndex and deactivates every other
        /// page. If no ID matches, all pages are inactive.
        /// </summary>
        public void ActivatePages(int currentIndex)
        {
            foreach (var page in m_pages)
            {
                page.Value.Logic.Activate(page.Value.Logic.ID == currentIndex);
            }
        }

        /// <summary>
        /// Re-enables the view and, for a Windows Forms view, pauses redraw. Both exit paths
        /// restore redraw and refresh the view.
        /// </summary>
        private void InitGUI()
        {
            m_view.Enabled = true;
            if(m_view is Control)
                FormsPrivacyMasksControl.SendMessage((m_view as Control).Handle, WM_SETREDRAW, false, 0 );

            if (m_checkOrientation)
            {
                // With mixed orientation values, or a value of 1, the MultipleDevices status is
                // set and page initialisation is skipped. For example, orientation 1 leaves every
                // page uninitialised.
                if (m_orientation.MultipleValue || m_orientation.Value == 1)
                {
                    SetStatus(StatusInfo.MultipleDevices, true);
                    if(m_view is Control)
                    {
                        FormsPrivacyMasksControl.SendMessage((m_view as Control).Handle, WM_SETREDRAW, true, 0 );
                        (m_view as Control).Refresh();
                    }
                    return;
                }
            }

            // Every page initialises its GUI, but only the selected page is activated.
            foreach (var page in m_pages)
                page.Value.Logic.InitGUI();

            if (m_pages.ContainsKey(m_view.GetSelectedPageID()))
                m_pages[m_view.GetSelectedPageID()].Logic.Activate(true);

            if(m_view is Control)
            {
                FormsPrivacyMasksControl.SendMessage((m_view as Control).Handle, WM_SETREDRAW, true, 0 );
                (m_view as Control).Refresh();
            }
        }

        #endregion
    }
}
