/*
 * Maps "bilinx:" control ids onto bicom reads and writes for every targeted device or non-virtual
 * video line. Loading runs in stages tracked by one BiComLoadData: LoadValue issues image pipe
 * requests, LoadValuesRange probes support or allowed values, and LoadTargetValue reads max and
 * current values. A final stage derives enabled and visible state from image pipe features. Each
 * request raises RequestCount; OnValueResponse lowers it and calls CheckReceiveStatus, which
 * starts the next stage once the count reaches zero with no read/write error. An operation
 * character written into each command selects how its response is handled.
 */
namespace Britetec.VidosLite.ConfigManager.BiComTools.Bilinx
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
    using API;
    using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
    using Collections;
    using ValueContainer = Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
    using Resources.Devices;
    using DynLayout;
    using RcppTools;
    using Utility;
    using Logging;
    using Britetec.VidosLite.ConfigManager.Controls;

    public class BilinxProtocolManager : ProtocolManager
    {
        /// <summary>
        /// Looks text up in the translator, using the class name as the context key.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate(nameof(BilinxProtocolManager), text);
        }

        /// <summary>
        /// LoadValue strips this prefix; SaveValue swaps it for "bicom:" before writing.
        /// </summary>
        public override string Protocol => "bilinx:";
        /// <summary>
        /// Operation characters written at index 9 of a bicom command by SetBiComOperation and read
        /// back from the response id in OnValueResponse.
        /// </summary>
        private const char _cOpGetCurrent = 'A';
        private const char _cOpGetMinMax = 'B';
        private const char _cOpGetAllowedValues = 'C';
        private const char _cOpGetAll = 'D';

        /// <summary>
        /// Errors on these operations mark the command unsupported instead of reporting a read
        /// failure. GetMinMax and plain reads are not in this set, so their errors set
        /// ReadWriteError and halt the stage chain.
        /// </summary>
        private char[] SuportCheckCommands = new char[] { _cOpGetCurrent, _cOpGetAllowedValues, _cOpGetAll };

        /// <summary>
        /// Cameras whose image pipe request has already been issued. The entry is set when the
        /// request is sent, not when it is answered, so later loads skip it. Only a save with
        /// bicomReloadIPF removes it.
        /// </summary>
        private ConcurrentDictionary<Camera, bool> ImagePipeFeatures = new ConcurrentDictionary<Camera, bool>();

        public BilinxProtocolManager(IResourceView resourceView)
            : base(resourceView)
        {
        }

        /// <summary>
        /// Starts the load chain in the GetValuesRange stage. The control's own RequestCount is the
        /// number of video lines or devices it expects answers from; data.RequestCount counts the
        /// requests of the current stage.
        /// </summary>
        public override void LoadValue(string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            // Without an explicit target, fall back to the targets of the control's parent
            // resource view.
            if (ioTarget == null && dynControl != null) ioTarget = dynControl.Info.IDynParentControl.IResourceView.Targets;

            if (id.StartsWith(Protocol)) id = id.Substring(Protocol.Length);

            BiComLoadData data = new BiComLoadData(this, ioTarget, id, dynControl, LoadStage.GetValuesRange);

            if (dynControl != null)
            {
                // Video line mode expects one answer per non-virtual camera, otherwise one per
                // device.
                dynControl.RequestCount = IsVideoLineMode(vo, ioTarget, dynControl) ? ioTarget.Cameras.Count(c => c.VirtualLine == false) : ioTarget.Devices.Count();
            }

            // Feature is ImagePipe dependent -> Add to request
            foreach (IDevice dev in ioTarget.Devices)
            {
                if (DeviceTools.HasImagePipeFeatures(dev))
                {
                    foreach (var cam in dev.Camera)
                    {
                        // Only with a control, only for real video lines, and only while the
                        // camera is not yet marked in ImagePipeFeatures. The request therefore
                        // goes out at most once per camera until a save clears it.
                        if (dynControl != null && cam.Value.VirtualLine == false && !(ImagePipeFeatures.TryGetValue(cam.Value as Camera, out bool deviceHasImagePipeFeatures) && deviceHasImagePipeFeatures))
                        {
                            data.RequestCount++;
                            // Marked before sending, so a second LoadValue racing this one does
                            // not repeat the request.
                            ImagePipeFeatures.AddOrUpdate(cam.Value as Camera, true, (k, v) => true);

                            // The response reaches OnValueResponse with this command as its tag,
                            // and its count is released there like every other request.
                            dev.ReadBiComValue(@"bicom:0004052001a", dynControl.GetValueOptions(OnValueResponse, new BiComCommandData(data, @"0004052001a")).NoSync().BicomNumDescr((ushort)cam.Key));
                        }
                    }
                }
            }

            data.EndLoad();
        }

        /// <summary>
        /// Second stage. It narrows IsCommandSupported through the bicomIPFDisableControl feature,
        /// then sends one probe per device, or per non-virtual camera of that device when the
        /// control targets video inputs.
        /// </summary>
        private void LoadValuesRange(BiComLoadData data)
        {
            data.StartLoad(LoadStage.GetMinMax);

            if (data.IsCommandSupported)
            {
                bool supported = true;
                // Check is idc is visible
                if (BilinxAttributes.GetAttributeString(data.Control, "bicomIPFDisableControl", out string feature) && !string.IsNullOrEmpty(feature))
                {
                    // Support survives only when every line agrees the disable feature is off. If
                    // CheckAttribute returns null because a lookup failed, support is left as it
                    // was.
                    var bvValue = CheckAttribute(feature, data.Control);
                    if (bvValue != null)
                        supported = !bvValue.MultipleValue && !bvValue.Value;
                }

                data.IsCommandSupported = supported;
            }

            foreach (IDevice device in data.IoTarget.Devices)
            {
                if (data.Control.TargetMode == TargetMode.VideoInputs)
                {
                    foreach (ISubDevice camera in data.Control.Info.IDynParentControl.IResourceView.Targets.Cameras)
                    {
                        // Cameras from the parent resource view are matched to this device by
                        // reference, so only the device's own lines are queried.
                        if (ReferenceEquals(device, camera.Device) && camera.VirtualLine == false)
                        {
                            LoadValuesRange(data, device, camera.ID);
                        }
                    }
                }
                else
                {
                    LoadValuesRange(data, device, 0);
                }
            }

            data.EndLoad();
        }

        /// <summary>
        /// Chooses the probe from the control's "bicomops" attribute. With none, a GetCurrent ('A')
        /// read only checks support: its error clears IsCommandSupported, while its success changes
        /// nothing. An unknown bicomops value sends nothing and adds no count.
        /// </summary>
        private void LoadValuesRange(BiComLoadData data, IDevice device, int numDescr)
        {
            BilinxAttributes.GetAttributeString(data.Control, "bicomops", out string bicomOperation);
            if (string.IsNullOrEmpty(bicomOperation)) // default request
            {
                data.RequestCount++;

                var opCmd = SetBiComOperation(data.Command, _cOpGetCurrent);
                device.ReadBiComValue(
                    "bicom:" + opCmd,
                    data.Control.GetValueOptions(OnValueResponse, new BiComCommandData(data, data.Command)) // fix pass origin command to store answer by valid cmd
                        .NoSync()
                        .BicomNumDescr((ushort)numDescr));
            }
            else
            {
                string opCmd = string.Empty;
                switch (bicomOperation)
                {
                    case "GetAllowedValues":
                        {
                            data.RequestCount++;

                            opCmd = SetBiComOperation(data.Command, _cOpGetAll);
                            // SetBicomType keeps the first ten characters and appends "a", so the
                            // device returns the raw byte array that GetGetAllowedValues splits.
                            opCmd = SetBicomType(opCmd, "a"); // force to return an array
                            device.ReadBiComValue(
                                "bicom:" + opCmd,
                                data.Control.GetValueOptions(OnValueResponse, new BiComCommandData(data, data.Command)) // fix pass origin command to store answer by valid cmd
                                    .NoSync()
                                    .BicomNumDescr((ushort)numDescr));

                            break;
                        }
                    case "GetMinMax":
                        {
                            data.RequestCount++;

                            // The GetAllowedValues operation ('C') is the response that
                            // OnValueResponse writes into "minval". The matching "maxval" read
                            // follows in LoadTargetValue.
                            opCmd = SetBiComOperation(data.Command, _cOpGetAllowedValues);
                            device.ReadBiComValue(
                                "bicom:" + opCmd,
                                data.Control.GetValueOptions(OnValueResponse, new BiComCommandData(data, data.Command)) // fix pass origin command to store answer by valid cmd
                                    .NoSync()
                                    .BicomNumDescr((ushort)numDescr));
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Third stage. It reads the current value per device or line. If an earlier probe marked
        /// the command unsupported, it instead fakes an empty answer and hides the control.
        /// </summary>
        private void LoadTargetValue(BiComLoadData data)
        {
            data.StartLoad(LoadStage.GetTargetValue);

            IDynControl idc = data.Control;
            if (data.IsCommandSupported == false)
            {
                // No response from device. Simulate error response to update visible state
                data.BeginInvoke(
                    new Action(() =>
                    {
                        var state = idc.State;
                        if (state == ControlState.Loading || state == ControlState.Saving)
                        {
                            ValueOptions vo = idc.GetValueOptions(null);
                            vo.Status = 0;
                            vo.IsReadOperation = state == ControlState.Loading;
                            // A single fake response with status 0 and a null value ends a control
                            // still in Loading or Saving state.
                            idc.RequestCount = 1;
                            idc.ValueResponse(data.Control.Info.ID, null, vo);
                        }

                        // The control is hidden whether or not it was still busy.
                        idc.Visible = false;
                    }));

                data.EndLoad();
                return;
            }

            foreach (IDevice device in data.IoTarget.Devices)
            {
                if (idc.TargetMode == TargetMode.VideoInputs)
                {
                    foreach (ISubDevice camera in idc.Info.IDynParentControl.IResourceView.Targets.Cameras)
                    {
                        if (ReferenceEquals(device, camera.Device) && camera.VirtualLine == false)
                        {
                            LoadTargetValue(data, device, camera.ID);
                        }
                    }
                }
                else
                {
                    LoadTargetValue(data, device, 0);
                }
            }

            data.EndLoad();
        }

        /// <summary>
        /// For bicomops "GetMinMax", also sends a GetMinMax ('B') read whose answer becomes
        /// "maxval". Every call adds the plain read of the command, whose answer reaches the
        /// control through the '1' case of OnValueResponse.
        /// </summary>
        private void LoadTargetValue(BiComLoadData data, IDevice device, int numDescr)
        {

            BilinxAttributes.GetAttributeString(data.Control, "bicomops", out string bicomOperation);

            if (!string.IsNullOrEmpty(bicomOperation))
            {
                if (bicomOperation == "GetMinMax")
                {
                    data.RequestCount++;

                    var opCmd = SetBiComOperation(data.Command, _cOpGetMinMax);
                    device.ReadBiComValue(
                        "bicom:" + opCmd,
                        data.Control.GetValueOptions(OnValueResponse, new BiComCommandData(data, opCmd))
                            .BicomNumDescr((ushort)numDescr));
                }
            }
            data.RequestCount++;
            device.ReadBiComValue(
                "bicom:" + data.Command,
                data.Control.GetValueOptions(OnValueResponse, new BiComCommandData(data, data.Command))
                    .BicomNumDescr((ushort)numDescr));
        }

        /// <summary>
        /// Drops everything after index 9 and appends the type code. For example, "xxxxxxxxxDus"
        /// with "a" gives "xxxxxxxxxDa".
        /// </summary>
        private string SetBicomType(string cmd, string type)
        {
            return cmd.Substring(0, 10) + type;
        }

        /// <summary>
        /// Overwrites index 9 with the operation character. For example, "xxxxxxxxx1us" with 'A'
        /// gives "xxxxxxxxxAus". Empty input gives empty, and commands shorter than ten characters
        /// are returned unchanged.
        /// </summary>
        private string SetBiComOperation(string cmd, char op)
        {
            if (string.IsNullOrEmpty(cmd))
                return string.Empty;

            if (cmd.Length < 10)
                return cmd;

            return cmd.Substring(0, 9) + op + cmd.Substring(10);
        }

        /// <summary>
        /// Shapes a value before writing. With a "scale" attribute the control's ValueString is
        /// parsed and floored, so 12.7 is sent as 12. For commands containing "aI" with a
        /// bicomDataType, the text is encoded to bytes. Otherwise the value passes through.
        /// </summary>
        private object GetBiComOutValue(IDynControl idc, string cmd, object value)
        {
            if (BilinxAttributes.GetAttributeDecimal(idc, "scale", out decimal scale))
            {
                decimal dValue = GuardedConvert.ToDecimal(idc.ValueString);
                return Decimal.Floor(dValue);
            }
            if (cmd.Contains("aI") && BilinxAttributes.GetAttributeString(idc, "bicomDataType", out string dataType) && !string.IsNullOrEmpty(dataType))
            {
                return BiComValue.ConvertToByteArray(idc.ValueString, dataType);
            }

            return value;
        }

        /// <summary>
        /// Inverse of GetBiComOutValue for "aI" commands: a byte array answer is decoded by
        /// bicomDataType. Any other value is returned as received.
        /// </summary>
        private object GetBiComValue(IDynControl control, string cmd, object val)
        {
            if (cmd.Contains("aI") && val.GetType() == typeof(byte[]) && BilinxAttributes.GetAttributeString(control, "bicomDataType", out string dataType) && !string.IsNullOrEmpty(dataType))
                val = GetBiComValueFromByteArray((byte[])val, dataType);
            return val;
        }

        /// <summary>
        /// Decodes from offset 0 according to the type code. Array types and unknown codes keep the
        /// raw bytes.
        /// </summary>
        private object GetBiComValueFromByteArray(byte[] valArr, string dataType)
        {
            switch (dataType)
            {
                case "us":
                    return ConvertArray.ToUInt16(valArr, 0);
                case "ss":
                    return ConvertArray.ToInt16(valArr, 0);
                case "uc":
                    return valArr[0];
                case "s":
                    return ConvertArray.ToString(valArr);
                case "ul":
                    return ConvertArray.ToUInt32(valArr, 0);
                case "sl":
                    return ConvertArray.ToInt32(valArr, 0);
                case "as":
                case "al":
                case "a":
                    return valArr;
                default:
                    return valArr;
            }
        }

        /// <summary>
        /// Looks up the image pipe feature set for the line number in the device's Rcpp
        /// capabilities. It reads the named boolean property by reflection. A missing set or
        /// property is logged and returns false, with featureValue false.
        /// </summary>
        private bool GetIPF(string feature, IDevice device, int numDescr, out bool featureValue)
        {
            ImagePipeFeatures ipf = device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities confCap)
                ? confCap.ImagePipeFeaturesCollection.GetItem((ushort)numDescr)
                : null;
            if (ipf == null)
            {
                CmLog.Log(LoggingType.Error, $"CmGenericBiCom:GetIPF: Image pipe feature with num. descr. '{numDescr}' not found");
                featureValue = false;
                return false;
            }

            object val = ReflectionUtils.GetPropertyValue(ipf, new string[] { feature });
            if (val == null)
            {
                CmLog.Log(LoggingType.Error, $"CmGenericBiCom:GetIPF: Unknown image pipe feature '{feature}'");
                featureValue = false;
                return false;
            }

            featureValue = (bool)val;
            return true;
        }

        /// <summary>
        /// Index 15 lines up with the index 9 written by SetBiComOperation once the six-character
        /// "bicom:" prefix is in front. Ids shorter than 16 characters yield '0', which falls to
        /// the default case.
        /// </summary>
        private char GetBiComOperation(string cmd)
        {
            if (string.IsNullOrEmpty(cmd) || cmd.Length < 16)
                return '0';

            return cmd[15];
        }

        /// <summary>
        /// The type code starts at index 10. Two-letter codes are tested before "s" and "a" so that
        /// "ss", "sl", "as" and "al" are not taken for String or Array.
        /// </summary>
        private BiComDataType GetBicomDataType(string cmd)
        {
            if (string.IsNullOrEmpty(cmd))
                return BiComDataType.Unknown;
            if (cmd.Length < 11)
                return BiComDataType.Unknown;

            string type = cmd.Substring(10);
            if (type.StartsWith("us")) return BiComDataType.Usi;
            if (type.StartsWith("ss")) return BiComDataType.Ssi;
            if (type.StartsWith("uc")) return BiComDataType.Uci;
            if (type.StartsWith("ul")) return BiComDataType.Uli;
            if (type.StartsWith("sl")) return BiComDataType.Sli;
            if (type.StartsWith("as")) return BiComDataType.UsArray;
            if (type.StartsWith("al")) return BiComDataType.UlArray;
            if (type.StartsWith("s")) return BiComDataType.String;
            if (type.StartsWith("a")) return BiComDataType.Array;
            return BiComDataType.Unknown;
        }
        /// <summary>
        /// Splits a byte array answer into integers of the command's element size, skipping the
        /// first element as a result status. For example, a "us" type with 6 bytes gives count 3:
        /// offset 0 is skipped and the values come from offsets 2 and 4. Array, string and unknown
        /// types, empty input, and lengths that are not a multiple of the size return null.
        /// </summary>
        private List<int> GetGetAllowedValues(string cmd, object val)
        {
            if (val == null) return null;
            byte[] valArr = (byte[])val;
            BiComDataType type = GetBicomDataType(cmd);

            int size = 0;
            switch (type)
            {
                case BiComDataType.Sli:
                case BiComDataType.Uli: size = sizeof(int); break;
                case BiComDataType.Ssi:
                // Both 16-bit types are read with ToInt16 below, so unsigned values above 32767
                // come out negative.
                case BiComDataType.Usi: size = sizeof(Int16); break;
                case BiComDataType.Uci: size = sizeof(byte); break;
            }

            if (size == 0) return null;

            int index = 0;
            int rem;
            int count = Math.DivRem(valArr.Length, size, out rem);
            if (count == 0 || rem != 0)
                return null;

            List<int> values = new List<int>();

            for (int i = 0; i < count; i++)
            {
                if (i == 0)
                {
                    index += size;     // result status -> skip.
                }
                else
                {
                    switch (size)
                    {
                        case 1:
                            values.Add(valArr[index]);
                            index += 1;
                            break;
                        case 2:
                            values.Add(ConvertArray.ToInt16(valArr, index));
                            index += 2;
                            break;
                        case 4:
                            values.Add(ConvertArray.ToInt32(valArr, index));
                            index += 4;
                            break;
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Rebuilds the control's "valuemap" from the allowed values. It works only on a
        /// DynComboBox that already has items, unless the bicomVMOptions attribute contains "cvm".
        /// </summary>
        private void UpdateControlValueMap(IDynControl idc, string cmd, List<int> allowedValues)
        {
            BilinxAttributes.GetAttributeHashSet(idc, "bicomVMOptions", out HashSet<string> options);

            IList items = idc is DynComboBox ? (idc as DynComboBox).Items : null;
            if (items == null || items.Count == 0)
            {
                if (options == null || !options.Contains("cvm"))
                    return;
            }

            ValueMapCreator vm = new ValueMapCreator();
            // "gtValDiv1024f" shows each value as a fraction. For example, 2048 displays as "1/2"
            // and keeps "2048" as its value.
            if (options != null && options.Contains("gtValDiv1024f"))
            {
                foreach (int val in allowedValues)
                {
                    string disp = String.Format("1/{0}", val / 1024f);
                    vm.Add(disp, val.ToString());
                }
            }
            else
            {
                foreach (var val in allowedValues)
                {
                    bool found = false;
                    // Existing items are matched by their Value string and keep their display
                    // text. Unmatched values get a translated "Unknown item" label and an error
                    // log entry.
                    foreach (ValueMapItem item in items ?? new ArrayList())
                    {
                        if (item.Value == val.ToString())
                        {
                            vm.Add(item.DisplayString, item.Value);
                            found = true;
                            break;
                        }
                    }
                    if (found == false)
                    {
                        vm.Add(String.Format(tr("Unknown item '{0}'"), val), val.ToString());
                        CmLog.Log(LoggingType.Error, String.Format("CmGenericBiCom: Unknown item '{0}' in bicom:{1}", val, cmd));
                    }
                }
            }
            idc.SetAttribute("valuemap", vm.Create(1));
        }

        /// <summary>
        /// Final stage helper. Shows the control only when the feature named by
        /// bicomIPFControlSupported reads true on every line without a mixed result. It does
        /// nothing if the command is unsupported, the attribute is absent, or a lookup failed.
        /// </summary>
        private void CheckVisibleControls(BiComLoadData data)
        {
            if (!data.IsCommandSupported) return;

            // Check if ipf exists
            if (!BilinxAttributes.GetAttributeString(data.Control, "bicomIPFControlSupported", out string feature) || string.IsNullOrEmpty(feature))
                return;

            var bvValue = CheckAttribute(feature, data.Control);
            if (bvValue != null)
            {
                data.BeginInvoke(new Action(() =>
                {
                    data.Control.Visible = !bvValue.MultipleValue && bvValue.Value;
                }));
            }
        }

        /// <summary>
        /// Disables the control permanently when the feature named by bicomIPFDisableControl is
        /// true anywhere or mixed. Unlike visibility, this is set directly rather than posted
        /// through BeginInvoke.
        /// </summary>
        private void CheckEnableControls(BiComLoadData data)
        {
            if (!data.IsCommandSupported) return;

            // Check if ipf exists
            if (!BilinxAttributes.GetAttributeString(data.Control, "bicomIPFDisableControl", out string feature) || string.IsNullOrEmpty(feature))
                return;

            var bvValue = CheckAttribute(feature, data.Control);
            if (bvValue != null)
            {
                data.Control.AlwaysDisabled = bvValue.MultipleValue || bvValue.Value;
            }
        }

        /// <summary>
        /// Collects a feature's value from each device with image pipe features, per non-virtual
        /// line in video input mode, into one BoolValueContainer; callers read its MultipleValue
        /// and Value. Any failed lookup returns null. With no such devices, the untouched container
        /// is returned.
        /// </summary>
        private ValueContainer.BoolValueContainer CheckAttribute(string feature, IDynControl control)
        {
            var bVal = new ValueContainer.BoolValueContainer();
            bool complete = true;

            foreach (var dev in control.Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                // Feature exist only in ImagePipe -> IMX
                if (DeviceTools.HasImagePipeFeatures(dev))
                {
                    if (control.TargetMode == TargetMode.VideoInputs)
                    {
                        foreach (var cam in control.Info.IDynParentControl.IResourceView.Targets.Cameras)
                        {
                            if (ReferenceEquals(dev, cam.Device) && cam.VirtualLine == false)
                            {
                                if (!GetIPF(feature, cam.Device, cam.ID, out bool featureEnabled))
                                {
                                    complete = false;
                                    // This break only leaves the camera loop; the device loop goes
                                    // on, but the result is already null.
                                    break;
                                }
                                bVal.Value = featureEnabled;
                            }
                        }
                    }
                    else
                    {
                        if (!GetIPF(feature, dev, 0, out bool featureEnabled))
                        {
                            complete = false;
                            break;
                        }
                        bVal.Value = featureEnabled;
                    }
                }
            }
            return complete ? bVal : null;
        }

        /// <summary>
        /// Stage dispatcher, called after each response. Once a stage's requests are all answered
        /// without a read/write error, it moves GetValuesRange to LoadValuesRange, then GetMinMax
        /// to LoadTargetValue, then GetTargetValue to the enable and visibility checks. Any other
        /// stage does nothing.
        /// </summary>
        public void CheckReceiveStatus(BiComLoadData data)
        {
            if (data.RequestCount == 0 && !data.ReadWriteError)
            {
                switch (data.Stage)
                {
                    case LoadStage.GetValuesRange:
                        {
                            LoadValuesRange(data);
                        }
                        break;
                    case LoadStage.GetMinMax:
                        {
                            LoadTargetValue(data);
                        }
                        break;
                    case LoadStage.GetTargetValue:
                        {
                            data.StartLoad(LoadStage.End);

                            CheckEnableControls(data);
                            CheckVisibleControls(data);

                            data.EndLoad();
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the value to every non-virtual camera in video line mode, otherwise to every
        /// device. The control's RequestCount is set to the number of writes.
        /// </summary>
        public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            if (ioTarget == null && dynControl != null) ioTarget = dynControl.Info.IDynParentControl.IResourceView.Targets;

            // Replace swaps every occurrence of "bilinx:", not just the leading one.
            if (id.StartsWith(Protocol)) id = id.Replace(Protocol, "bicom:");

            bool reloadIPF = false;
            // With bicomReloadIPF, written cameras are dropped from ImagePipeFeatures so the next
            // LoadValue requests their image pipe data again.
            if (dynControl != null)
                BilinxAttributes.GetAttributeBool(dynControl, "bicomReloadIPF", out reloadIPF);

            val = GetBiComOutValue(dynControl, id, val);

            if (IsVideoLineMode(vo, ioTarget, dynControl))
            {
                if (ioTarget == null) ioTarget = Targets;
                if (dynControl != null) dynControl.RequestCount = ioTarget.Cameras.Count(c => c.VirtualLine == false);
                foreach (Camera camera in ioTarget.Cameras)
                {
                    if (camera.VirtualLine == false)
                    {
                        if (reloadIPF)
                            ImagePipeFeatures.TryRemove(camera, out bool hasIpf);
                        // Only multi-sensor cameras and devices with ProductID 112 get the line
                        // number added; other cameras are written without it.
                        if (camera.Device.TypeInfo.DeviceClass == DeviceClassEn.MultiSensorCamera || camera.Device.TypeInfo.ProductID == 112)
                        {
                            camera.Device.WriteBiComValue(id, val, new ValueOptions(vo) { ConfBicomCommandNumDescr = (ushort)camera.ID });
                        }
                        else
                        {
                            camera.Device.WriteBiComValue(id, val, new ValueOptions(vo));
                        }
                    }
                }
            }
            else
            {
                if (reloadIPF)
                {
                    foreach (Camera camera in ioTarget.Cameras)
                    {
                        if (camera.VirtualLine == false)
                        {
                            if (reloadIPF)
                                ImagePipeFeatures.TryRemove(camera, out bool hasIpf);
                        }
                    }
                }

                if (dynControl != null) dynControl.RequestCount = ioTarget.Devices.Count();
                foreach (IDevice dev in ioTarget != null ? ioTarget.Devices : Targets.Devices)
                {
                    dev.WriteBiComValue(id, val, new ValueOptions(vo));
                }
            }
        }

        /// <summary>
        /// Routes each answer by the operation character in its id and the BiComCommandData tag.
        /// Untagged answers are ignored without touching any count. Every tagged answer, error or
        /// not, lowers RequestCount and re-checks the stage.
        /// </summary>
        private void OnValueResponse(string id, object val, ValueOptions vo)
        {
            char op = GetBiComOperation(id);
            BiComCommandData requestData = vo.Tag as BiComCommandData;
            if (requestData == null || string.IsNullOrEmpty(requestData.Command))
                return;

            IDynControl control = requestData.LoadHelper.Control;

            if (vo.Error)
            {
                if (SuportCheckCommands.Contains(op))
                {
                    // IPF Check error means. IPF not supported
                    requestData.LoadHelper.IsCommandSupported = false;
                }
                else
                {
                    // The control gets a null value through BeginInvoke, and ReadWriteError keeps
                    // CheckReceiveStatus from starting any later stage.
                    requestData.LoadHelper.BeginInvoke(new Action<string, object, ValueOptions>(control.ValueResponse), requestData.Command, null, vo);
                    requestData.LoadHelper.ReadWriteError = true;
                }
            }
            else
            {
                switch (op)
                {
                    case _cOpGetAll:
                    {
                        var allowedValues = GetGetAllowedValues(requestData.Command, val);
                        // An empty or unparsable list counts as unsupported, which later makes
                        // LoadTargetValue hide the control.
                        if (allowedValues == null || allowedValues.Count == 0)
                        {
                            requestData.LoadHelper.IsCommandSupported = false;
                            break;
                        }

                        requestData.LoadHelper.BeginInvoke(new Action(() =>
                        {
                            UpdateControlValueMap(control, requestData.Command, allowedValues);
                        }));
                        break;
                    }
                    case _cOpGetMinMax:
                    case _cOpGetAllowedValues:
                    {
                        var _val = val;
                        // With bicomScaleMinMax and a non-zero scale, the limit is divided by the
                        // scale. For example, 500 with scale 10 becomes 50. Text that does not
                        // parse is kept as received.
                        if (BilinxAttributes.GetAttributeBool(control, "bicomScaleMinMax", out bool enabled) && BilinxAttributes.GetAttributeDecimal(control, "scale", out decimal scale) && scale != Decimal.Zero)
                        {
                            if (Decimal.TryParse(val.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal dVal))
                            {
                                _val = dVal / scale;
                            }
                        }

                        requestData.LoadHelper.BeginInvoke(new Action(() =>
                        {
                            // 'C' answers set the minimum and 'B' answers the maximum.
                            control.SetAttribute(op == _cOpGetAllowedValues ? "minval" : "maxval", _val.ToString());
                        }));
                        break;
                    }
                    case '1':
                    {
                        // Only the plain read, whose tag equals the load's own command, updates
                        // the value. The image pipe request from LoadValue and patched commands
                        // are only counted.
                        if (requestData.Command == requestData.LoadHelper.Command) // update only valid command
                        {
                            requestData.LoadHelper.BeginInvoke(new Action(() =>
                            {
                                control.ValueResponse(requestData.Command, GetBiComValue(requestData.LoadHelper.Control, requestData.Command, val), vo);
                            }));
                        }
                        break;
                    }
                    default:
                        break;
                }
            }
            // Every answered request is released here, so CheckReceiveStatus sees zero only after
            // the stage's last answer.
            requestData.LoadHelper.RequestCount--;
            CheckReceiveStatus(requestData.LoadHelper);
        }
    }
}
