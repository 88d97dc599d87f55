/*
 * Reads and writes device values for the "rcpp:" protocol, whose control IDs carry an opcode and a
 * number descriptor. Each call is fanned out over the cameras or the devices of an I/O target.
 * LoadValue and SaveValue first parse the control ID. They then choose per-line or per-device mode
 * and work out the descriptor for each target. Stream-specific settings get the video coder ID.
 * Each target receives its own copy of the value options, carrying a command ID built from the
 * opcode and that descriptor. Reads of more than 100 targets are split into one group per
 * processor and run as parallel tasks, and the call waits for all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Protocol handler chosen by the "rcpp:" prefix; it builds per-target descriptors and command
    /// IDs and passes the actual reads and writes to the devices.
    /// </summary>
    public class RcpPlusProtocolManager : ProtocolManager
    {
        public override string Protocol
        {
            get { return "rcpp:"; }
        }

        /// <summary>
        /// Opcodes, with the low nibble cleared, whose descriptor is combined with the coder ID
        /// instead of replaced by it when a control supplies its own index; see
        /// GetNumDescForCamera.
        /// </summary>
        private OpCode[] ProfilePresetCommands = { OpCode.New_stream_profile_settings,
                OpCode.Preset_flags,
                OpCode.Preset_mode,
                OpCode.Preset_update,
                OpCode.Profile_set,
                OpCode.Preset_flags,
                OpCode.Preset_Q_100,
                OpCode.Preset_Q_200,
                OpCode.Preset_Framerate,
                OpCode.Preset_Width_Set,
                OpCode.Preset_Smart_Noise_Reduction_intensity,
                OpCode.Preset_Smart_Noise_Reduction_noise_removal,
                OpCode.Preset_recording_noise_reduction,
                OpCode.Preset_recording_sharpness_ajustment,
                OpCode.Preset_Smart_Sharpness_Enhancement,
                OpCode.Preset_Smart_Sharpness_Enhancement_noise_removal,
                OpCode.Preset_Smart_Sharpness_Enhancement_sharpness_ajustment,
                OpCode.Preset_pipline_history_size,
                OpCode.Preset_Sampling,
                OpCode.Preset_Pipe_H2,
                OpCode.Preset_Pipe_uHead,
                OpCode.Preset_Pipe_uProfile,
                OpCode.Preset_Pipe_uGOP,
                OpCode.Preset_Enable_B_Frame,
                OpCode.Preset_Encoder_adaptive_intra_frame_processing,
                OpCode.Preset_Pipe_ColorPurity,
                OpCode.Preset_Pipe_IFrameFIFO,
                OpCode.Preset_Pipe_MEVariation_high,
                OpCode.Preset_Pipe_MEVariation_low
            };

        public RcpPlusProtocolManager(IResourceView resourceView) : base(resourceView) { }
  

        /// <summary>
        /// Parses the control ID, takes an index from the control if it has one, and sends a read
        /// to every camera or every device of the target. A null target falls back to the shared
        /// Targets, and an ID that cannot be parsed is logged and ignored.
        /// </summary>
        public override void LoadValue(string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            if (ioTarget == null)
            {
                ioTarget = Targets;
            }

            uint opCode = 0;
            ushort numDescr = 0;
            int externalNumDesc = -1;
            string parameter;

            if (!RcpPlusValue.ParseControlId(id, ref opCode, ref numDescr, out parameter))
            {
                Logging.CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Protocol, "Error parsing opcode: " + id);
                return;
            }
            // A value of -1 or below means the control gives no index, so the descriptor from the
            // ID is used.
            externalNumDesc = GetIdIndex(dynControl);

            if (IsVideoLineMode(vo, ioTarget, dynControl))
            {
                // Above 100 cameras the reads are run in parallel groups; the method still returns
                // only after all of them have been issued.
                if (ioTarget.Cameras.Count() > 100)
                {
                    LoadForVideoLinesTask(ioTarget.Cameras, externalNumDesc, vo, opCode, numDescr, parameter);
                }
                else
                {
                    LoadForVideoLines(ioTarget.Cameras, externalNumDesc, vo, opCode, numDescr, parameter);
                }
            }
            else
            {
                // Keeps the descriptor parsed from the ID, so LoadForDevices can tell whether a
                // command ID passed in by the caller still matches the descriptor actually used.
                var commandNumDescr = numDescr;
                if (ioTarget.Devices.Count() > 100)
                {
                    LoadForDevicesTask(ioTarget.Devices, externalNumDesc, vo, commandNumDescr, opCode, numDescr, parameter);
                }
                else
                {
                    LoadForDevices(ioTarget.Devices, externalNumDesc, vo, commandNumDescr, opCode, numDescr, parameter);
                }
            }
        }


        /// <summary>
        /// Works out the descriptor for one camera. It starts from the camera ID, or from the
        /// control's index when that is 0 or more. With a stream set, the coder ID either replaces
        /// that value or, for preset commands with an index, goes into the high byte. Example:
        /// index 3 and coder ID 5 give 3 | (5 &lt;&lt; 8) = 0x0503 = 1283.
        /// </summary>
        private ushort GetNumDescForCamera(Camera cam, ValueOptions vo, uint opCode, int externalNumDesc)
        {
            var numDescr = (ushort)cam.ID;
            if (externalNumDesc >= 0)
            {
                numDescr = (ushort)externalNumDesc;
            }

            if (vo.StreamID > 0)
            {
                var videoCoderId = cam.Device.GetVideoCoderId((ushort)cam.ID, vo.StreamID);

                // The mask drops the opcode's lowest hex digit before the lookup, so any value of
                // that digit matches the listed opcode.
                if (ProfilePresetCommands.Contains((OpCode)(opCode & 0xFFFFFFF0)) && externalNumDesc >= 0)
                {
                    numDescr = (ushort)(numDescr | (videoCoderId << 8));
                }
                else
                {
                    numDescr = (ushort)videoCoderId;
                }
            }

            return numDescr;
        }


        /// <summary>
        /// Sends one read per camera, each with its own copy of the options, so the shared vo is
        /// never changed. This matters because several task groups use the same vo at once.
        /// </summary>
        private void LoadForVideoLines(IEnumerable<ISubDevice> cameras, int externalNumDesc, ValueOptions vo, uint opCode, ushort numDescr, string parameter)
        {
            foreach (Camera camera in cameras)
            {
                object param = null;
                if (parameter != null)
                {
                    // The token "$line" is replaced by the camera ID and the result is parsed as
                    // hex into bytes. A parameter without the token is passed through as a string.
                    if (parameter.Contains("$line"))
                    {
                        param = Ut.ParseAsciiHexToByteArr(parameter.Replace("$line", string.Format("{0}", camera.ID)), 0, 0);
                    }
                    else
                    {
                        param = parameter;
                    }
                }
                if (camera != null)
                {
                    var useNumDescr = GetNumDescForCamera(camera, vo, opCode, externalNumDesc);

                    var myVo = new ValueOptions(vo);
                    // A command ID given by the caller is kept only while it still names the same
                    // descriptor. Otherwise it is rebuilt so that the answer is filed under the
                    // descriptor that was really read.
                    if (string.IsNullOrEmpty(myVo.CommandID) || (useNumDescr != numDescr))
                    {
                        myVo.CommandID = RcpPlusValue.GetCmd(opCode, useNumDescr);
                    }

                    camera.Device.ReadDeviceValue((OpCode)opCode, useNumDescr, param, RcppDataType.POctet, myVo);
                }
            }
        }

        /// <summary>
        /// Splits the cameras into at most one group per processor. Example: 250 cameras on 8
        /// processors give a group size of ceil(250/8) = 32 and ceil(250/32) = 8 groups: seven of
        /// 32 and a last one of 26.
        /// </summary>
        private void LoadForVideoLinesTask(IEnumerable<ISubDevice> cameras, int externalNumDesc, ValueOptions vo, uint opCode, ushort numDescr, string parameter)
        {
            int numTasks;
            var cameraCount = (double)cameras.Count();
            int cameraGroupSize = Convert.ToInt32(Math.Ceiling(cameraCount / Environment.ProcessorCount));
            numTasks = cameraGroupSize == 0 ? 0 : Convert.ToInt32(Math.Ceiling(cameraCount / cameraGroupSize));

            List<ISubDevice>[] partitions = new List<ISubDevice>[numTasks];

            var cameraGroup = new List<ISubDevice>();
            int currPartitionIndex = 0, currGroupCounter = 0;
            // Fills each group up to the group size; a partly filled group is stored after the
            // loop, so the number of stored groups always equals numTasks.
            foreach (var cameraObj in cameras)
            {
                cameraGroup.Add(cameraObj);
                if(++currGroupCounter == cameraGroupSize)
                {
                    partitions[currPartitionIndex++] = cameraGroup;
                    cameraGroup = new List<ISubDevice>();
                    currGroupCounter = 0;
                }
            }
            if(currGroupCounter > 0)
            {
                partitions[currPartitionIndex++] = cameraGroup;
            }

            Task[] valTasks = new Task[numTasks];
            for(int dCounter = 0; dCounter < partitions.Count(); dCounter++)
            {
                // The copy of the loop counter gives every lambda its own index; the lambdas run
                // later, when the loop counter has already moved on.
                int currentTask = dCounter;
                valTasks[currentTask] = Utility.DBTaskFactory.Instance.Factory.StartNew(() =>
                {
                    LoadForVideoLines(partitions[currentTask], externalNumDesc, vo, opCode, numDescr, parameter);
                });
            }
            // Blocks until every group has finished; an exception thrown in any task reaches the
            // caller wrapped in an AggregateException.
            Task.WaitAll(valTasks);
        }

        /// <summary>
        /// Per-device counterpart of LoadForVideoLines. Here the descriptor comes from the ID or
        /// the control index, not from a camera, and with a stream set it is turned into that
        /// device's coder ID.
        /// </summary>
        private void LoadForDevices(IEnumerable<IDevice> devices, int externalNumDesc, ValueOptions vo, ushort commandNumDescr, uint opCode, ushort numDescr, string parameter)
        {
            foreach (var device in devices)
            {
                // The control's index replaces the parsed descriptor only when it is 0 or more.
                if (externalNumDesc != -1 && externalNumDesc >= 0)
                {
                    numDescr = (ushort)externalNumDesc;
                }

                var useNumDescr = numDescr;
                if (vo.StreamID > 0)
                {
                    useNumDescr = device.GetVideoCoderId(numDescr, vo.StreamID);
                }

                var myVo = new ValueOptions(vo);
                // The comparison is made with the descriptor parsed from the ID, not with
                // numDescr, because numDescr may already hold the control's index.
                if (string.IsNullOrEmpty(myVo.CommandID) || (commandNumDescr != useNumDescr))
                {
                    myVo.CommandID = RcpPlusValue.GetCmd(opCode, useNumDescr);
                }
                device.ReadDeviceValue((OpCode)opCode, useNumDescr, parameter, RcppDataType.POctet, myVo);
            }
        }

        /// <summary>
        /// Same split as LoadForVideoLinesTask, applied to devices: at most one group per
        /// processor, each read by LoadForDevices in its own task.
        /// </summary>
        private void LoadForDevicesTask(IEnumerable<IDevice> devices, int externalNumDesc, ValueOptions vo, ushort commandNumDescr, uint opCode, ushort numDescr, string parameter)
        {

            int numTasks;
            var deviceCount = (double)devices.Count();
            int deviceGroupSize = Convert.ToInt32(Math.Ceiling(deviceCount / Environment.ProcessorCount));
            numTasks = deviceGroupSize == 0 ? 0 : Convert.ToInt32(Math.Ceiling(deviceCount / deviceGroupSize));

            List<IDevice>[] partitions = new List<IDevice>[numTasks];

            var deviceGroup = new List<IDevice>();
            int currPartitionIndex = 0, currGroupCounter = 0;
            foreach (var deviceObj in devices)
            {
                deviceGroup.Add(deviceObj);
                if (++currGroupCounter == deviceGroupSize)
                {
                    partitions[currPartitionIndex++] = deviceGroup;
                    deviceGroup = new List<IDevice>();
                    currGroupCounter = 0;
                }
            }
            if (currGroupCounter > 0)
            {
                partitions[currPartitionIndex++] = deviceGroup;
            }

            Task[] valTasks = new Task[numTasks];
            for (int dCounter = 0; dCounter < partitions.Count(); dCounter++)
            {
                int currentTask = dCounter;
                valTasks[currentTask] = Utility.DBTaskFactory.Instance.Factory.StartNew(() =>
                {
                    LoadForDevices(partitions[currentTask], externalNumDesc, vo, commandNumDescr, opCode, numDescr, parameter);
                });
            }
            Task.WaitAll(valTasks);
        }


        /// <summary>
        /// Sends a value to every camera or device of the target, using the same descriptor rules
        /// as LoadValue. A control ID that cannot be parsed makes the call return without writing
        /// anything.
        /// </summary>
        public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            if (ioTarget == null)
            {
                ioTarget = Targets;
            }

            uint opCode = 0;
            ushort numDescr = 0;
            int externalNumDesc = -1;

            if (!RcpPlusValue.ParseControlId(id, ref opCode, ref numDescr))
            {
                return;
            }
            // The opcode is converted to its write form before the descriptor lookup and before
            // the command ID is built, so both use the converted opcode.
            opCode = RcppDevice.ConvertOpCodeToWriteRUint(opCode);

            externalNumDesc = GetIdIndex(dynControl);

            if (IsVideoLineMode(vo, ioTarget, dynControl))
            {
                foreach (Camera cam in ioTarget.Cameras)
                {
                    if (cam != null)
                    {
                        var useNumDescr = GetNumDescForCamera(cam, vo, opCode, externalNumDesc);

                        var myVo = new ValueOptions(vo);
                        // Unlike the read path, the command ID is always rebuilt, so it always
                        // names the write opcode and the descriptor actually used.
                        myVo.CommandID = RcpPlusValue.GetCmd(opCode, useNumDescr);
                        cam.Device.WriteDeviceValue((OpCode)opCode, useNumDescr, val, myVo);
                    }
                }
            }
            else
            {
                foreach (var device in ioTarget.Devices)
                {
                    if (externalNumDesc != -1 && externalNumDesc >= 0)
                    {
                        numDescr = (ushort)externalNumDesc;
                    }

                    var useNumDescr = numDescr;
                    if (vo.StreamID > 0)
                    {
                        useNumDescr = device.GetVideoCoderId(numDescr, vo.StreamID);
                    }

                    var myVo = new ValueOptions(vo);
                    myVo.CommandID = RcpPlusValue.GetCmd(opCode, useNumDescr);
                    device.WriteDeviceValue((OpCode)opCode, useNumDescr, val, myVo);
                }
            }
        }

        /// <summary>
        /// Shortcut that writes to the shared Targets, because a null target falls back to them.
        /// </summary>
        private void SaveValue(object val, string id, ValueOptions vo, IDynControl dynControl = null)
        {
            SaveValue(val, id, vo, null, dynControl);
        }

        /// <summary>
        /// Returns the value as text only when every device of the target holds it and all of them
        /// give the same text. It returns "" if any device lacks the value, if the values differ,
        /// if the ID cannot be parsed, or if there are no devices.
        /// </summary>
        public override string GetRawValue(string command, int StreamID, IIoTarget ioTarget, IDynControl dynControl)
        {
            string strRet = "";
            string baseCommand = command;
            bool firstRead = true;
            foreach (var device in ioTarget.Devices)
            {
                if (StreamID > 0)
                {
                    uint opCode = 0;
                    ushort numDescr = 0;

                    if (!RcpPlusValue.ParseControlId(baseCommand, ref opCode, ref numDescr))
                    {
                        return "";
                    }

                    // With a stream set, the descriptor in the ID is replaced by this device's
                    // coder ID before the cached value is looked up.
                    numDescr = device.GetVideoCoderId(numDescr, StreamID);
                    command = ProtocolManagerTools.ConvertValueID(baseCommand, numDescr);
                }

                if (command.Length == 0)
                {
                    return "";
                }

                // Device values are cached by tag code, the upper 16 bits of the opcode, and the
                // descriptor is read from the text of the command.
                RcpPlusValue rv = device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(command));
                if (rv == null)
                {
                    return "";
                }
                if (firstRead)
                {
                    strRet = rv.GetString(RcpPlusValue.GetRcppNumDescr(command));
                    firstRead = false;
                }
                else
                {
                    string deviceStr = rv.GetString(RcpPlusValue.GetRcppNumDescr(command));
                    // One value that differs from the first device's value is enough to give "".
                    if (strRet != deviceStr)
                    {
                        return "";
                    }
                }
            }
            return strRet;
        }

    }
}
