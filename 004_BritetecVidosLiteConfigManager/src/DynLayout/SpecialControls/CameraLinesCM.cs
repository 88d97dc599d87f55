/*
 * Loads, shows and saves the name text lines of the cameras and encoders chosen in the parent
 * view. LoadValues first reads each encoder's stamping properties, and once every encoder has
 * answered, Response asks each camera for its preset name lines, decodes them with CameraLines and
 * fills the registered line controls and the table's value map. Both RCP callbacks pass each reply
 * to OnValueResponse, which moves it onto the UI thread and routes it to error, write or read
 * handling. SaveValues copies edited control values into CameraLines and sends two requests per
 * camera. ReceivedCount and RequestCount, shared with the base manager, decide when a load or save
 * has finished.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Britetec.VidosLite.ConfigManager;
    using Britetec.VidosLite.ConfigManager.DynLayout;
    using Britetec.VidosLite.ConfigManager.Resources.Devices;
    using Britetec.VidosLite.ConfigManager.Utility;
    using MivoTra.VideoSystems.RcppNet.Abstractions;
    using MivoTra.VideoSystems.RcppNet.Wrapper;
    using MivoTra.VideoSystems.RcppNet;
    using Britetec.VidosLite.ConfigManager.RcppTools;

    public class CameraLinesCM : DynControlManager<object>
    {
        /// <summary>
        /// One ClassInfo is shared by all instances; it is built lazily by GetClassInfo.
        /// </summary>
        private static ClassInfo m_classInfo;
        /// <summary>
        /// Button that reveals hidden line controls. RegisterControl keeps it here and not in the
        /// base registry.
        /// </summary>
        private IDynControl AddButton;
        /// <summary>
        /// Control whose value map lists the selectable line indexes; it is set only for the
        /// ValmapLines key with the valuemap attribute.
        /// </summary>
        private IDynControl TableLayoutPanel;
        private const string ValmapLines = "ValmapLines";
        private const string ValueMap = "valuemap";
        private const string LineName = "LineName";
        private const string Add = "Add";
        private const string MaxValAttr = "maxval";

        public override ClassInfo ClassInfo 
        {
            get 
            {
                return CameraLinesCM.GetClassInfo();
            }
        }

        public static ClassInfo GetClassInfo()
        {
            // Built on first use only, so every later call returns the same instance. Both
            // factories ignore the attributes and create a new manager.
            if (CameraLinesCM.m_classInfo == null) 
            {
                CameraLinesCM.m_classInfo = new ClassInfo();
                CameraLinesCM.m_classInfo.SetName("cameraLinesCM");
                CameraLinesCM.m_classInfo.createControl = new ClassInfo.CreateControlDelegate(attributes => new CameraLinesCM());
                CameraLinesCM.m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(attributes => new CameraLinesCM());
            }
            return CameraLinesCM.m_classInfo;
        }

        /// <summary>
        /// Stamping properties per encoder. CameraLines needs them to know the line count and
        /// width, so they must arrive before any camera's lines are decoded.
        /// </summary>
        private Dictionary<IDevice, ConfEncStampingProperties> m_stampingProperty = new Dictionary<IDevice, ConfEncStampingProperties>();
        /// <summary>
        /// Decoded name lines per camera. These are filled while loading and edited in place while
        /// saving.
        /// </summary>
        private Dictionary<ISubDevice, CameraLines> m_cameraLines = new Dictionary<ISubDevice, CameraLines>();

        public CameraLinesCM()
        {
            // The generic argument is object, so m_control gets a plain object.
            m_control = new object();
        }

        public override void Dispose()
        {
            // Drops cached device data and detaches the Add handler before the base cleanup runs.
            m_stampingProperty.Clear();
            m_cameraLines.Clear();
            if (AddButton != null)
            {
                AddButton.valueChanged -= AddButton_valueChanged;
            }
            base.Dispose();
        }
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            // The value-map table is kept only in this field and is not passed to the base
            // registry.
            if (key == ValmapLines && attibuteName == ValueMap)
            {
                TableLayoutPanel = iDynControl;
            }
            else if (key == Add)
            {
                AddButton = iDynControl;
                // Removing the handler before adding it keeps a single subscription when the same
                // button is registered more than once.
                AddButton.valueChanged -= new DynLayoutDefs.ValueChangedDelegate(this.AddButton_valueChanged);
                AddButton.valueChanged += new DynLayoutDefs.ValueChangedDelegate(this.AddButton_valueChanged);
            }
            else
            {
                base.RegisterControl(iDynControl, attibuteName, key);
            }
        }
        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            // Fields are cleared only when the deregistered control is the same instance that was
            // stored, so removing some other control with the same key leaves them intact.
            base.DeregisterControl(iDynControl, attibuteName, key);
            if (key == ValmapLines && attibuteName == ValueMap && iDynControl == TableLayoutPanel)
            {
                TableLayoutPanel = null;
            }
            else if (key == Add && AddButton == iDynControl)
            {
                AddButton.valueChanged -= AddButton_valueChanged;
                AddButton = null;
            }
        }

        private void AddButton_valueChanged(IDynControl idc)
        {
            // Each click reveals only the first hidden LineName control, in the dictionary's
            // enumeration order. The break stops after that one control.
            foreach (var ctrlKvp in m_registeredControlsByKey) 
            {
                if (GetKey(ctrlKvp.Value).Contains(LineName) && !ctrlKvp.Value.Visible) 
                {
                    ctrlKvp.Value.Visible = true;
                    break;
                }
            }
            // The button hides itself once no hidden line control is left.
            AddButton.Visible = !AllVisible();
        }

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // Changes that arrive while values are being loaded into the controls are ignored, so
            // only user edits made after loading mark the manager as changed.
            if (State != ControlState.Loaded) return;
            IsValueChanged = true;
            base.OnValueChanged(iDynControl);
        }
        private void OnValueResponse(string id, object val, ValueOptions vo)
        {
            // RCP callbacks arrive off the UI thread, so handling is queued onto it. A frozen
            // manager drops the reply.
            Info.Sync.BeginInvoke((Action)(() =>
            {
                if (State == ControlState.Freeze) return;
                if (vo.Error)
                {
                    // An error takes priority. A successful reply that is not a read is treated as
                    // a finished write, and everything else goes to Response.
                    RWError(id, vo);
                }
                else if (!vo.IsReadOperation)
                {
                    ValueWritten(id, vo);
                }
                else
                {
                    Response(id, val, vo);
                }
            }), null);
        }
        private void rcpCallbackWrite(Object obj, IRcpHeader hdr, RcpInputStream payload)
        {
            ValueOptions vo = null;
            if (obj != null)
            {
                try
                {
                    // An obj of the wrong type is swallowed here, and new write options are
                    // created below.
                    vo = (ValueOptions)obj;
                }
                catch
                {
                }
            }
            if (vo == null)
            {
                vo = new ValueOptions() { IsReadOperation = false };
            }
            if (vo.CommandID == null)
            {
                // With no command ID set by the sender, one is derived from the header's opcode
                // and number, so replies can still be routed by tag.
                vo.CommandID = RcpPlusValue.GetCmd(hdr.opCode, hdr.num);
            }
            byte[] value = new byte[0];
            // The payload is kept only for a successful read of preset camera names. Every other
            // reply passes on an empty array.
            if (hdr.status == (uint)RCPSTAT.RCPSTAT_OK && hdr.action == (uint)RCPCODE.READ_ACTION && hdr.opCode == RcppUtil.PresetCameraName)
            {
                try
                {
                    int length = payload.available();
                    value = new byte[length];
                    payload.read(value, 0, length);
                }
                catch
                {
                }
            }
            // Forcing the write flag makes OnValueResponse route this reply to ValueWritten,
            // whatever the options said before.
            vo.IsReadOperation = false;
            vo.Status = hdr.status;
            OnValueResponse(vo.CommandID, value, vo);
        }
        private void rcpCallbackRead(Object obj, IRcpHeader hdr, RcpInputStream payload)
        {
            ValueOptions vo = null;
            if (obj != null)
            {
                try
                {
                    vo = (ValueOptions)obj;
                }
                catch
                {
                }
            }
            if (vo == null)
            {
                // With no usable options, read options are used, so the reply is routed as a read.
                vo = ValueOptions.ReadValueOptions();
            }
            if (vo.CommandID == null)
            {
                vo.CommandID = RcpPlusValue.GetCmd(hdr.opCode, hdr.num);
            }
            byte[] value = new byte[0];
            if (hdr.status == (uint)RCPSTAT.RCPSTAT_OK && hdr.action == (uint)RCPCODE.READ_ACTION && hdr.opCode == RcppUtil.PresetCameraName)
            {
                try
                {
                    int length = payload.available();
                    value = new byte[length];
                    payload.read(value, 0, length);
                }
                catch
                {
                }
            }
            // Unlike the write callback, this keeps the options' read flag unchanged.
            vo.Status = hdr.status;
            OnValueResponse(vo.CommandID, value, vo);
        }

        private void Response(string id, object val, ValueOptions vo = null)
        {
            if (State == ControlState.Freeze) return;
            if (vo == null) return;

            if (RcppUtil.IsEqualTag(id, RcppUtil.EncoderStampingProperties)) 
            {
                // Each encoder reply counts toward RequestCount, even when its data is null and
                // the method returns early.
                ReceivedCount++;
                byte[] data = (byte[])val;
                if (data == null) return;

                m_stampingProperty[vo.Device] = new ConfEncStampingProperties(data);

                // Camera requests go out only once the count equals the number of encoders. This
                // ensures every encoder's stamping properties are stored before any camera's lines
                // are decoded.
                if (ReceivedCount == Info.IDynParentControl.IResourceView.Targets.Devices.Count()) 
                {
                    foreach (ISubDevice subD in Info.IDynParentControl.IResourceView.Targets.Cameras) 
                    {
                        if (subD.Device.RcppDeviceClass != null) 
                        {
                            ValueOptions valueOpts = GetValueOptions(OnValueResponse, subD);
                            valueOpts.Device = subD.Device;
                            valueOpts.IsReadOperation = true;

                            // Cameras whose device has no RCP client are skipped, and no camera
                            // request is sent for them.
                            subD.Device.RcppDeviceClass.Client.sendRequest(5000, RcppUtil.PresetCameraName, 0u, (ushort)subD.ID,
                            new RcpCallback(this.rcpCallbackRead), valueOpts);
                        }
                    }
                }
                
            }
            else if (RcppUtil.IsEqualTag(id, RcppUtil.PresetCameraName)) 
            {
                ReceivedCount++;
                if (val is byte[]) 
                {
                    // The camera is taken from the options tag when present. Otherwise it is found
                    // from the number in the command ID minus one, so a number of 1 looks up
                    // camera 0.
                    ISubDevice camDevice = vo.Tag as ISubDevice;
                    if (camDevice != null)
                    {
                        m_cameraLines[camDevice] = new CameraLines(m_stampingProperty[camDevice.Device], (byte[])val);
                    }
                    else if(vo.Device !=null)
                    {
                        ISubDevice subDevice=null;
                        int camID = RcppUtil.GetValueNumDescr(id)-1;
                        if(vo.Device.TryGetCamera(camID,out subDevice))
                        {
                            m_cameraLines[subDevice] = new CameraLines(m_stampingProperty[vo.Device], (byte[])val);
                        }
                    }
                }

                // RequestCount is the encoder count plus the camera count, so this runs only after
                // the last camera reply.
                if (ReceivedCount == RequestCount)
                {
                    if (!ReadWriteError)
                    {
                        SetState(ControlState.Loaded);
                        if (TableLayoutPanel != null && m_cameraLines.Values.Count > 0)
                        {
                            StringBuilder sb = new StringBuilder();
                            // The value map offers only as many lines as the most limited camera
                            // allows. With MaxLines of 3 and 4 the minimum is 3, so the map is
                            // "0=0|1=1|2=2".
                            ushort maxLines = m_cameraLines.Values.Select(v => v.MaxLines).Min();
                            for (ushort i = 0; i < maxLines; i++) 
                            {
                                if (sb.Length > 0) 
                                {
                                    sb.Append("|");
                                }
                                sb.Append($"{i}={i}");
                            }

                            string valuemap = sb.ToString();
                            TableLayoutPanel.SetAttribute(ValueMap, valuemap);
                        }
                        SetValuesForRegistredControls();
                    }
                    // On a read or write error the group shows an error message, and the controls
                    // are not filled.
                    if (ReadWriteError) SetErrorMessageInGroup(ParentControl);
                }
            }
        }

        public override void LoadValues()
        {
            if (State == ControlState.Freeze) return;
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null) return;
            // Reset clears the cached encoder and camera data, so a reload starts empty.
            Reset();
            SetState(ControlState.Loading);
            // One reply is expected per encoder and one per camera, and Response compares
            // ReceivedCount against this sum.
            RequestCount = Info.IDynParentControl.IResourceView.Targets.Devices.Count() + Info.IDynParentControl.IResourceView.Targets.Cameras.Count(c => c.Device.RcppDeviceClass != null);

            foreach (IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                device.ReadDeviceValue(RcppUtil.EncoderStampingProperties, 0,
                    GetValueOptions(OnValueResponse, null));
            }

            foreach (ISubDevice subDevice in Info.IDynParentControl.IResourceView.Targets.Cameras)
            {

                // This camera-name read uses plain read options, with no response handler passed.
                subDevice.Device.ReadDeviceValue(RcppUtil.CamName, (ushort)subDevice.ID,
                    ValueOptions.ReadValueOptions());
            }
        }
        public override void SaveValues()
        {
            if (State == ControlState.Freeze) return;
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null) return;
            SetState(ControlState.Loading);
            // Two requests are sent per camera, one for the packed lines and one for the camera
            // name, so both write replies are counted.
            RequestCount = m_cameraLines.Count * 2;

            foreach (KeyValuePair<ISubDevice, CameraLines> kvp in m_cameraLines) 
            {
                for (int i = 0; i < kvp.Value.Lines.Count; i++)
                {
                    string key = $"{i}.{LineName}";
                    IDynControl ctrl = null;
                    // A line control is copied only when it shows a single value. A control with
                    // mixed values across cameras leaves each camera's own line untouched, while a
                    // single value is written to every camera.
                    if (m_registeredControlsByKey.TryGetValue(key, out ctrl) && ctrl != null && !ctrl.MultipleValue)
                    {
                        kvp.Value.Lines[i] = ctrl.ValueString;
                    }
                }

                var subDevice = kvp.Key;
                var stream = new RcpOutputStream();
                var swValueOptions = GetValueOptions(OnValueResponse, subDevice);
                swValueOptions.Device = subDevice.Device;

                var save = GetValueOptions(OnValueResponse, subDevice);
                save.Device = subDevice.Device;
                var dataForAction = new RcpOutputStream();
                // The camera name is the first line encoded as big-endian UTF-16. The ushort 0
                // after it ends the string. This text can still hold the zero padding from its
                // fixed-size slot.
                byte[] name = Encoding.BigEndianUnicode.GetBytes(kvp.Value.Lines.Count > 0 ? kvp.Value.Lines[0] : string.Empty);
                dataForAction.write(name, 0, name.Length);
                dataForAction.writeUShort(0);
               

                // The lines go out in the same fixed-slot layout they were read in.
                byte[] array = kvp.Value.GetPayload();
                stream.write(array, 0, array.Length);

                subDevice.Device.RcppDeviceClass.Client.sendRequest(5000, RcppUtil.PresetCameraNameSet, 0u, (ushort)subDevice.ID,
                stream, new RcpCallback(this.rcpCallbackWrite), swValueOptions);

                subDevice.Device.RcppDeviceClass.Client.sendRequest(5000, RcppUtil.CamSet, 0u, (ushort)subDevice.ID,
                dataForAction, new RcpCallback(this.rcpCallbackWrite), save);

            }
        }

        public override void Reset()
        {
            // The caches are cleared before the base reset.
            m_stampingProperty.Clear();
            m_cameraLines.Clear();
            base.Reset();
        }

        /// <summary>
        /// Holds one camera's name lines. Each line uses a fixed slot of UTF16CharsPerLine two-byte
        /// characters in big-endian UTF-16, and at most CamNameLines lines are kept.
        /// </summary>
        private class CameraLines 
        {
            public ushort MaxLines;
            public ushort MaxCahracters;

            private int _mMaxBytesPerLine;
            public List<string> Lines = new List<string>();

            public CameraLines(ConfEncStampingProperties properties, byte[] array)
            {
                MaxLines = properties.CamNameLines;
                MaxCahracters = properties.UTF16CharsPerLine;
                _mMaxBytesPerLine = properties.UTF16CharsPerLine * 2;
                int start = 0;
                int iterator = 0;

                // The payload is cut into whole slots only. With 20 characters per line, each slot
                // is 40 bytes, and a 130-byte array gives three lines; the trailing 10 bytes are
                // dropped. Lines keep their zero padding characters.
                while (start + _mMaxBytesPerLine <= array.Length && iterator<MaxLines)
                {
                    Lines.Add(Encoding.BigEndianUnicode.GetString(array, start, _mMaxBytesPerLine));
                    iterator++;
                    start += MaxCahracters * 2;
                }
            }

            public byte[] GetPayload() 
            {
                // The buffer starts zero-filled and holds MaxLines slots, so short lines stay
                // zero-padded and unused slots stay all zero.
                byte[] array = Enumerable.Repeat((byte)0, MaxLines * _mMaxBytesPerLine).ToArray();
                for (int i = 0; i < MaxLines && i < Lines.Count; i++)
                {
                    var copyString = Encoding.BigEndianUnicode.GetBytes(Lines[i]);
                    // Long text is cut to the slot size. With 20 characters per line, "Gate"
                    // copies 8 bytes and leaves 32 zero bytes in its slot.
                    int length = _mMaxBytesPerLine;
                    if (length > copyString.Length)
                    {
                        length = copyString.Length;
                    }
                    Array.Copy(copyString, 0, array, i * _mMaxBytesPerLine, length);
                }
                return array;
            }
        }

        /// <summary>
        /// Returns true when no LineName control is hidden, including when none is registered.
        /// </summary>
        private bool AllVisible()
        {
            foreach (var ctrlKvp in m_registeredControlsByKey)
            {
                if (GetKey(ctrlKvp.Value).Contains(LineName) && !ctrlKvp.Value.Visible)
                {
                    return false;
                }
            }
            return true;
        }
        private void SetValuesForRegistredControls() 
        {
            // Every line control gets the smallest character limit among the cameras, or 0 when no
            // camera lines were read.
            int maxCharacters = m_cameraLines.Values.Count <= 0 ? 0 : m_cameraLines.Values.Min(l => l.MaxCahracters);
            foreach (var ctrlKvp in m_registeredControlsByKey) 
            {
                var control = ctrlKvp.Value;
                if (control != null) 
                {
                    string key = GetKey(control);
                    if (key.Contains(".")) 
                    {
                        string[] keyArr = key.Split('.');
                        int index = 0;
                        if (keyArr.Length == 2 && Int32.TryParse(keyArr[0], out index) && keyArr[1] == LineName) 
                        {
                            control.Reset();
                            // One value is added per camera, so the control can tell whether all
                            // cameras share one value or not. A camera with fewer lines adds an
                            // empty string.
                            control.RequestCount = m_cameraLines.Count;
                            foreach (var kvp in m_cameraLines) {
                                string temp = string.Empty;
                                if (index < kvp.Value.Lines.Count) {
                                    temp = kvp.Value.Lines[index];
                                    // The zero padding from the fixed-size slot is removed before
                                    // the text is shown.
                                    temp = temp.Replace("\0", "");
                                }
                                control.AddValue(control.Info.ID, temp, null);
                            }
                            // Lines that are empty for all cameras start hidden, and the Add
                            // button reveals them one at a time.
                            control.Visible = control.MultipleValue || !string.IsNullOrEmpty(control.ValueString);
                            control.SetAttribute(MaxValAttr, maxCharacters.ToString());
                        }
                    }
                }
            }

            if (AddButton != null) 
            {
                AddButton.Visible = !AllVisible();
            }
        }
    }
}
