/*
 * A tagged VCA configuration: a 4-byte big-endian id, then tags (tag, length, payload), ended by
 * four zero bytes. Parsing stops at the end marker or where a tag would run past the buffer.
 * A container is a tag whose payload is again a tagged configuration. The complete configuration
 * of a camera (BuildContainer) holds one container item per device value it is written to, the
 * item's tag being the number of that RCP+ command (upper 16 bits of its opcode, as the camera's
 * tagged profile read uses 0x0802 for the viproc parameters): the viproc parameters (0x0802), the
 * operator parameters (0x0A1B), the alarm mask (0x0A23), the alarm aggregation time (0x0ACA), the
 * motion debounce time (0x0ACB) and the object detector parameters (0x0C96).
 * The id of a plug-in's configuration names the plug-in: display 0x000F0001, tamper 0x00050001,
 * ONVIF 0xFA000001 and object detector 0x02000001 are the device's; motion 0x00010001, IVA
 * 0x00020001, flow 0x00030001 and fire 0x00040001 are chosen beside them, as is
 * tag 71 (beside the tracking settings) for the task script (UTF-8 text).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalibID = Britetec.VidosLite.ConfigManager.Tags.CalibCameraTags.CalibCameraTag.FullID;

namespace Britetec.VidosLite.ConfigManager
{
    public class VcaConfiguration : IVcaConfiguration
    {
        /// <summary>Tag numbers of containers and their tags.</summary>
        public enum Tags : uint
        {
            TrackingSettings = 70,
            Script = 71,
            Viproc = 0x0802,
            Operator = 0x0A1B,
            AlarmMask = 0x0A23,
            AggregationTime = 0x0ACA,
            MotionDebounceTime = 0x0ACB,
            SOD = 0x0C96,
            SOD_DetectorParameters = 0x0C96,
            SOD_DetectorParameters_Samples = 0x0C97
        }

        /// <summary>Plug-in id of the object detector; its parameters are a container of their own.</summary>
        public const uint SodPluginId = 0x02000001;

        public const uint MotionPluginId = 0x00010001;
        public const uint IvaPluginId = 0x00020001;
        public const uint FlowPluginId = 0x00030001;
        public const uint FirePluginId = 0x00040001;

        private readonly List<VcaConfigTag> m_tags = new List<VcaConfigTag>();

        public VcaConfiguration(byte[] buffer)
        {
            if (buffer == null || buffer.Length < 4)
                return;
            Id = ReadUInt(buffer, 0);
            if (Id == SodPluginId)
                ContainerTag = (uint)Tags.SOD_DetectorParameters;
            int pos = 4;
            while (pos + VcaConfigTag.HeaderSize <= buffer.Length)
            {
                uint tag = (uint)(buffer[pos] << 8 | buffer[pos + 1]);
                int len = buffer[pos + 2] << 8 | buffer[pos + 3];
                if (tag == 0 && len == 0)
                    break;
                pos += VcaConfigTag.HeaderSize;
                if (pos + len > buffer.Length)
                    break;
                byte[] data = new byte[len];
                Array.Copy(buffer, pos, data, 0, len);
                m_tags.Add(CreateTag(tag, data));
                pos += len;
            }
        }

        /// <summary>An empty container for the given tag number.</summary>
        public VcaConfiguration(uint id)
        {
            Id = id;
        }

        public uint Id { get; set; }

        /// <summary>The tag this configuration is stored under as a container (0: unknown).</summary>
        public uint ContainerTag { get; set; }

        public IEnumerable<VcaConfigTag> TagList => m_tags;

        public byte[] Buffer
        {
            get
            {
                byte[] buf = new byte[8 + m_tags.Sum(t => t.Length + VcaConfigTag.HeaderSize)];
                buf[0] = (byte)(Id >> 24);
                buf[1] = (byte)(Id >> 16);
                buf[2] = (byte)(Id >> 8);
                buf[3] = (byte)Id;
                int pos = 4;
                foreach (VcaConfigTag tag in m_tags)
                    pos += tag.CopyTo(buf, pos);
                return buf;
            }
        }

        public int Length => Buffer.Length;

        /// <summary>The tag class that reads a tag's payload; plain VcaConfigTag for others.</summary>
        public static VcaConfigTag CreateTag(uint id, byte[] data)
        {
            switch (id)
            {
                case (uint)Tags.SOD_DetectorParameters_Samples:
                    return new VcaSODSampleZipFile(data);
                case VcaTags.ROIProfileCount:
                    return new VcaSODDetectorName(data);
                case (uint)Tags.TrackingSettings:
                    return new VcaTrackingSettings(data);
                case (uint)Tags.AlarmMask:
                    return new VcaConfigAlarmBitMask(data);
                case CalibID.Orientation:
                    return new CalibCameraOrientation(data);
                case CalibID.Position:
                    return new CalibCameraPosition(data);
                case CalibID.FocalLength:
                case CalibID.InternalFocalLength:
                    return new CalibCameraFocalLength(id, data);
                case CalibID.Surrounding:
                    return new CalibCameraSurrounding(data);
                case CalibID.GlobalElevation:
                    return new CalibCameraGlobalElevation(data);
                case CalibID.CalibrationElements:
                    return new CalibCameraCalibrationElements(data);
                case CalibID.ErrorDescription:
                    return new CalibCameraErrorDescription(data);
                case CalibID.SensorInfo:
                    return new CalibCameraSensorOrientationInfo(data);
                case CalibID.MovingPlatform:
                    return new CalibCameraMovingPlatformOrientation(data);
                default:
                    return new VcaConfigTag(id, data);
            }
        }

        public VcaConfigTag GetTag(uint id)
        {
            return m_tags.FirstOrDefault(t => t.ID == id);
        }

        /// <summary>The tag in the container containerId (the plug-in's own tags when it is its id: this configuration, or the
        /// viproc parameters item of a container).</summary>
        public VcaConfigTag GetTag(uint id, uint containerId)
        {
            if (containerId == Id && HasContainer())
                containerId = (uint)Tags.Viproc;
            return containerId == Id ? GetTag(id) : GetContainer(containerId)?.GetTag(id);
        }

        public List<VcaConfigTag> GetTags(uint id)
        {
            List<VcaConfigTag> tags = m_tags.Where(t => t.ID == id).ToList();
            return tags.Count == 0 ? null : tags;
        }

        /// <summary>The tags of any of the numbers, in order, in the container containerId (0 or Id: this configuration); null when none.</summary>
        public List<VcaConfigTag> GetTags(uint[] ids, uint containerId)
        {
            IVcaConfiguration c = containerId == 0 || containerId == Id ? this : GetContainer(containerId);
            List<VcaConfigTag> tags = c == null ? new List<VcaConfigTag>() : ((VcaConfiguration)c).m_tags.Where(t => ids.Contains(t.ID)).ToList();
            return tags.Count == 0 ? null : tags;
        }

        public void AddTag(VcaConfigTag tag)
        {
            m_tags.Add(tag);
        }

        /// <summary>Replaces the first tag of the same number, or adds the tag.</summary>
        public void InsertTag(VcaConfigTag tag)
        {
            int ix = m_tags.FindIndex(t => t.ID == tag.ID);
            if (ix < 0)
                m_tags.Add(tag);
            else
                m_tags[ix] = tag;
        }

        /// <summary>Replaces or adds the tag in the container containerId (as GetTag(id, containerId) finds it).</summary>
        public void InsertTag(VcaConfigTag tag, uint containerId)
        {
            if (containerId == Id && HasContainer())
                containerId = (uint)Tags.Viproc;
            if (containerId == Id)
            {
                InsertTag(tag);
                return;
            }
            IVcaConfiguration container = GetContainer(containerId) ?? new VcaConfiguration(containerId) { ContainerTag = containerId };
            container.InsertTag(tag);
            AddContainer(container);
        }

        public void RemoveTag(uint id)
        {
            m_tags.RemoveAll(t => t.ID == id);
        }

        public IVcaConfiguration GetContainer(uint id)
        {
            VcaConfigTag tag = GetTag(id);
            return tag == null ? null : new VcaConfiguration(tag.Data) { ContainerTag = id };
        }

        /// <summary>Stores the container under its tag, replacing an earlier copy.</summary>
        public void AddContainer(IVcaConfiguration container)
        {
            uint tag = (container as VcaConfiguration)?.ContainerTag ?? 0;
            if (tag == 0)
                throw new ArgumentException("VCA configuration container without a tag");
            InsertTag(new VcaConfigTag(tag, container.Buffer));
        }

        /// <summary>True for a configuration of the object detector (camera trainer) plug-in.</summary>
        public bool IsCameraTrainer()
        {
            return Id == SodPluginId;
        }

        public bool IsMotion() => Id == MotionPluginId;

        public bool IsFlow() => Id == FlowPluginId;

        public bool IsFire() => Id == FirePluginId;

        public bool IsIVA() => Id == IvaPluginId;

        /// <summary>True when the viproc parameters hold the camera's calibration elements.</summary>
        public bool IsCalibrated => GetViproc().GetTag(CalibID.CalibrationElements) != null;

        /// <summary>The task script tag; null when the configuration has no script.</summary>
        public VcaConfigTag GetScriptTag()
        {
            return GetTag((uint)Tags.Script);
        }

        public void SetScript(string script)
        {
            InsertTag(new VcaConfigTag((uint)Tags.Script, Encoding.UTF8.GetBytes(script)));
        }

        /// <summary>True when the configuration is a container of the camera's device values.</summary>
        public bool HasContainer()
        {
            return GetTag((uint)Tags.Viproc) != null;
        }

        /// <summary>
        /// Makes this configuration the container: its tags become the viproc parameters item. A
        /// configuration that is a container already stays as it is.
        /// </summary>
        public void BuildContainer()
        {
            if (HasContainer())
                return;
            byte[] viproc = Buffer;
            m_tags.Clear();
            m_tags.Add(new VcaConfigTag((uint)Tags.Viproc, viproc));
        }

        /// <summary>The viproc parameters: the container's item, else this configuration.</summary>
        public IVcaConfiguration GetViproc()
        {
            return HasContainer() ? GetContainer((uint)Tags.Viproc) : this;
        }

        /// <summary>The operator parameters of the container; throws when there are none.</summary>
        public IVcaConfiguration GetOperator()
        {
            IVcaConfiguration op = GetContainer((uint)Tags.Operator);
            if (op == null)
                throw new InvalidOperationException("VCA configuration holds no operator parameters");
            return op;
        }

        public VcaConfigAlarmBitMask GetAlarmMask()
        {
            return GetTag((uint)Tags.AlarmMask) as VcaConfigAlarmBitMask;
        }

        public void SetAlarmMask(byte[] mask)
        {
            InsertTag(new VcaConfigAlarmBitMask(mask));
        }

        public void SetAggregationTime(byte value)
        {
            InsertTag(new VcaConfigTag((uint)Tags.AggregationTime, new[] { value }));
        }

        /// <summary>The alarm aggregation time item (device units); 0 when the container has none.</summary>
        public byte GetAggregationTime()
        {
            VcaConfigTag tag = GetTag((uint)Tags.AggregationTime);
            return tag != null && tag.Length > 0 ? tag.Data[0] : (byte)0;
        }

        /// <summary>The motion debounce time item (seconds); 0 when the container has none.</summary>
        public byte GetMotionDebounceTime()
        {
            VcaConfigTag tag = GetTag((uint)Tags.MotionDebounceTime);
            return tag != null && tag.Length > 0 ? tag.Data[0] : (byte)0;
        }

        public void SetMotionDebounceTime(byte value)
        {
            InsertTag(new VcaConfigTag((uint)Tags.MotionDebounceTime, new[] { value }));
        }

        /// <summary>The capability list (tag 31) of the viproc parameters.</summary>
        public VcaDeviceCapabilities GetCapabilities()
        {
            return new VcaDeviceCapabilities(GetViproc().GetTag(VcaDeviceCapabilities.TagId)?.Data);
        }

        /// <summary>Tags with payload in hex, each cut to maxBytes bytes.</summary>
        public string Print(int maxBytes)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("id 0x{0:X8}, {1} tags", Id, m_tags.Count);
            foreach (VcaConfigTag tag in m_tags)
            {
                byte[] shown = tag.Data.Take(maxBytes).ToArray();
                sb.AppendFormat("\n  0x{0:X4} [{1}] {2}{3}", tag.ID, tag.Length, BitConverter.ToString(shown), tag.Length > maxBytes ? "..." : "");
            }
            return sb.ToString();
        }

        private static uint ReadUInt(byte[] b, int pos)
        {
            return (uint)(b[pos] << 24 | b[pos + 1] << 16 | b[pos + 2] << 8 | b[pos + 3]);
        }
    }
}
