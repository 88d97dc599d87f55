/*
 * Reads and writes a nested tag-length-value layout for streaming gateway devices. Each record
 * starts with a 16-bit length that counts its own 4-byte header, followed by a 16-bit tag. The top
 * level expects a configuration-mode record first, then Device records. Each VSGDevice parses its
 * own sub-records, and hands Camera, Input and Relay payloads to parsers that follow the same
 * pattern. Parsing keeps the first entry for each ID and stops quietly at a bad length.
 * GetByteArray at each level rebuilds the records through CreateTagItem, writing only the fields
 * the device protocol uses.
 */
using System;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfStreamingGatewayDevices : ConfBase, IValueView, IReflectionAware
    {
        private VSGConfigurationModeEn m_configurationMode;

        /// <summary>
        /// Keyed by device ID; Set skips duplicate IDs from the input.
        /// </summary>
        private Dictionary<int, VSGDevice> m_devices = new Dictionary<int, VSGDevice>();

        public string[,] VVItems
        {
            get
            {
                return new string[,]
                {
                    { "Items", "Items" }
                };
            }
        }

        /// <summary>
        /// Builds the display tree by hand rather than through RcppValueView: first a
        /// ConfigurationMode node, then one expanded Device node per entry, holding the device's
        /// fields plus a child node for each camera, input and relay.
        /// </summary>
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfStreamingGatewayDevices instance = new ConfStreamingGatewayDevices(value);
            List<ValueViewItem> items = new List<ValueViewItem>();

            ValueViewItem item = new ValueViewItem("ConfigurationMode", instance.ConfigurationMode);
            items.Add(item);

            foreach (KeyValuePair<int, VSGDevice> kvp in instance.Devices)
            {
                ValueViewItem itemDevice = new ValueViewItem("Device", "");
                itemDevice.Expand = true;
                itemDevice.Nodes = new List<ValueViewItem>();
                itemDevice.Nodes.Add(new ValueViewItem("Id", kvp.Value.ID));
                itemDevice.Nodes.Add(new ValueViewItem("URL", kvp.Value.URL));
                itemDevice.Nodes.Add(new ValueViewItem("Name", kvp.Value.Name));
                itemDevice.Nodes.Add(new ValueViewItem("Protocol", kvp.Value.Protocol));
                itemDevice.Nodes.Add(new ValueViewItem("Subscribe to event", kvp.Value.SubscribeToEvent));

                //Cameras
                foreach (KeyValuePair<int, VSGCamera> cameraKvp in kvp.Value.Cameras)
                {
                    ValueViewItem itemCamera = new ValueViewItem("Camera", "");
                    itemCamera.Expand = true;
                    itemCamera.Nodes = new List<ValueViewItem>();
                    itemCamera.Nodes.Add(new ValueViewItem("Id", cameraKvp.Value.ID));
                    itemCamera.Nodes.Add(new ValueViewItem("Connection type", cameraKvp.Value.ConnectionType));
                    itemCamera.Nodes.Add(new ValueViewItem("Onvif profile token", cameraKvp.Value.OnvifProfileToken));
                    itemCamera.Nodes.Add(new ValueViewItem("Onvif video token", cameraKvp.Value.OnvifVideoToken));
                    itemCamera.Nodes.Add(new ValueViewItem("Jpeg frame rate", cameraKvp.Value.JpegFrameRate));
                    itemCamera.Nodes.Add(new ValueViewItem("Rcp line number", cameraKvp.Value.RcpLineNumber));
                    itemCamera.Nodes.Add(new ValueViewItem("Rcp stream number", cameraKvp.Value.RcpStreamNumber));

                    itemDevice.Nodes.Add(itemCamera);
                }

                //Inputs
                foreach (KeyValuePair<int, VSGInput> inputKvp in kvp.Value.Inputs)
                {
                    ValueViewItem itemInput = new ValueViewItem("Input", "");
                    itemInput.Expand = true;
                    itemInput.Nodes = new List<ValueViewItem>();
                    itemInput.Nodes.Add(new ValueViewItem("Id", inputKvp.Value.ID));
                    itemInput.Nodes.Add(new ValueViewItem("Profile token", inputKvp.Value.InputToken));

                    itemDevice.Nodes.Add(itemInput);
                }

                //Relays
                foreach (KeyValuePair<int, VSGRelay> relayKvp in kvp.Value.Relays)
                {
                    ValueViewItem itemRelay = new ValueViewItem("Relay", "");
                    itemRelay.Expand = true;
                    itemRelay.Nodes = new List<ValueViewItem>();
                    itemRelay.Nodes.Add(new ValueViewItem("Id", relayKvp.Value.ID));
                    itemRelay.Nodes.Add(new ValueViewItem("Profile token", relayKvp.Value.RelayToken));

                    itemDevice.Nodes.Add(itemRelay);
                }

                items.Add(itemDevice);
            }

            return items;
        }

        public VSGConfigurationModeEn ConfigurationMode
        {
            get
            {
                return m_configurationMode;
            }
        }

        public Dictionary<int, VSGDevice> Devices
        {
            get
            {
                return m_devices;
            }
        }

        /// <summary>
        /// Parses right away. On malformed input, the object keeps the default mode and whatever
        /// devices were read before the bad record.
        /// </summary>
        public ConfStreamingGatewayDevices(byte[] arr)
        {
            Set(arr);
        }

        /// <summary>
        /// The fixed leading bytes form the five-byte configuration-mode record that Set requires
        /// first, with the mode as its last byte. One record per device follows.
        /// </summary>
        public byte[] GetByteArray()
        {
            List<byte> res = new List<byte>();
            res.AddRange(new byte[] { 0, 5, 16, 0, (byte)m_configurationMode });

            foreach (KeyValuePair<int, VSGDevice> kvp in m_devices)
            {
                res.AddRange(kvp.Value.GetByteArray());
            }
            return res.ToArray();
        }

        public void Set(byte[] arr)
        {
            // At least the 5-byte mode record is required; shorter input leaves the object empty.
            if (arr == null || arr.Length < 5)
            {
                return;
            }
            int pos = 0;
            // pos is passed by reference and moves past each 16-bit read, so after the length and
            // tag it points at the payload.
            int len = GetUInt16(arr, ref pos);
            // A first record of length 4 or less cannot hold the mode byte.
            if (len <= 4)
            {
                return;
            }
            VSGDevicesTagEn tag = (VSGDevicesTagEn)GetUInt16(arr, ref pos);
            if (tag != VSGDevicesTagEn.ConfigurationMode)
            {
                return;
            }
            // Reads only the single mode byte; the device loop starts right after it.
            m_configurationMode = (VSGConfigurationModeEn)arr[pos];
            ++pos;

            while (pos + 4 <= arr.Length)
            {
                len = GetUInt16(arr, ref pos);
                // A length under 5 ends the loop, because a device record here must carry at least
                // one payload byte.
                if (len < 5)
                {
                    break;
                }
                UInt16 tagNo = GetUInt16(arr, ref pos);
                // A payload that would run past the array also ends parsing, so a truncated
                // trailing record is dropped.
                if (pos + (len - 4) > arr.Length)
                {
                    break;
                }
                if (tagNo == (UInt16)VSGDevicesTagEn.Device)
                {
                    VSGDevice device = new VSGDevice(arr, pos, len - 4);
                    if (device == null)
                    {
                        break;
                    }
                    // The first device with a given ID wins. Later duplicates are still stepped
                    // over, but are not stored.
                    if (!m_devices.ContainsKey(device.ID))
                    {
                        m_devices.Add(device.ID, device);
                    }
                }
                // Records with other tags are skipped by their payload length.
                pos += (len - 4);
            }
        }
    }

    public class VSGDevice : ConfBase
    {
        /// <summary>
        /// Stays 0 when there is no DeviceId sub-record with a 2-byte payload.
        /// </summary>
        public int ID = 0;

        public string URL = "";

        public string Name = "";

        public VSGDeviceProtocolEn Protocol;

        /// <summary>
        /// 0xFF means unset here: GetByteArray writes this field only when it is 0 or 1.
        /// </summary>
        public byte SubscribeToEvent = 0xFF;

        public Dictionary<int, VSGCamera> Cameras = new Dictionary<int, VSGCamera>();

        public Dictionary<int, VSGInput> Inputs = new Dictionary<int, VSGInput>();

        public Dictionary<int, VSGRelay> Relays = new Dictionary<int, VSGRelay>();

        /// <summary>
        /// Walks the sub-records between start and start+length, clipped to the array. Each case
        /// reads only what it needs, and pos is then forced to the end of the record, so short
        /// fields and unknown tags are skipped.
        /// </summary>
        public VSGDevice(byte[] arr, int start, int length)
        {
            int pos = start;
            int len = 0;
            int end = Math.Min(start + length, arr.Length);
            while (pos + 4 <= end)
            {
                len = GetUInt16(arr, ref pos);
                VSGDevicesTagEn tag = (VSGDevicesTagEn)GetUInt16(arr, ref pos);
                int itemEnd = pos + (len - 4);
                // A length below 4 would step backwards. A record that runs past the end stops
                // parsing of this device, but keeps the fields already read.
                if (len < 4 || itemEnd > end)
                {
                    break;
                }
                switch (tag)
                {
                    case VSGDevicesTagEn.DeviceId:
                        {
                            // An ID needs a 2-byte payload, which makes a total length of at least
                            // 6.
                            if (len >= 6)
                            {
                                ID = GetUInt16(arr, ref pos);
                            }
                        }
                        break;
                    case VSGDevicesTagEn.DeviceUrl:
                        {
                            // A string takes the whole payload, decoded as UTF-8.
                            URL = GetStringUTF8(arr, ref pos, (len - 4));
                        }
                        break;
                    case VSGDevicesTagEn.DeviceName:
                        {
                            Name = GetStringUTF8(arr, ref pos, (len - 4));
                        }
                        break;
                    case VSGDevicesTagEn.DeviceProtocol:
                        {
                            if (len >= 5)
                            {
                                Protocol = (VSGDeviceProtocolEn)arr[pos];
                                ++pos;
                            }
                        }
                        break;
                    case VSGDevicesTagEn.SubscribeToEvent:
                        {
                            if (len >= 5)
                            {
                                SubscribeToEvent = arr[pos];
                                ++pos;
                            }
                        }
                        break;
                    // Camera, Input and Relay payloads go to their own parsers over the same
                    // array; for duplicate IDs the first entry is kept.
                    case VSGDevicesTagEn.Camera:
                        {
                            VSGCamera camera = new VSGCamera(arr, pos, (len - 4));
                            if (!Cameras.ContainsKey(camera.ID))
                            {
                                Cameras.Add(camera.ID, camera);
                            }
                            pos += (len - 4);
                        }
                        break;
                    case VSGDevicesTagEn.Input:
                        {
                            VSGInput input = new VSGInput(arr, pos, (len - 4));
                            if (!Inputs.ContainsKey(input.ID))
                            {
                                Inputs.Add(input.ID, input);
                            }
                            pos += (len - 4);
                        }
                        break;
                    case VSGDevicesTagEn.Relay:
                        {
                            VSGRelay relay = new VSGRelay(arr, pos, (len - 4));
                            if (!Relays.ContainsKey(relay.ID))
                            {
                                Relays.Add(relay.ID, relay);
                            }
                            pos += (len - 4);
                        }
                        break;
                }
                // Moves pos to the end of the record no matter how many bytes the case consumed.
                pos = itemEnd;
            }
        }

        /// <summary>
        /// Always writes the ID. The other fields are written only when a URL and a nonzero
        /// protocol are set, so an incomplete device serializes as an ID-only record. Inputs and
        /// relays are written only for Onvif devices.
        /// </summary>
        public byte[] GetByteArray()
        {
            List<byte> res = new List<byte>();

            res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.DeviceId, ConvertArray.FromUInt16((ushort)ID)));

            if (!string.IsNullOrEmpty(URL) && (byte)Protocol != 0)
            {
                res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.DeviceName, ConvertArray.FromStringUTF8(Name)));
                res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.DeviceUrl, ConvertArray.FromStringUTF8(URL)));
                res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.DeviceProtocol, new byte[] { (byte)Protocol }));

                // Values above 1, including the 0xFF default, leave this record out.
                if (SubscribeToEvent <= 1)
                {
                    res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.SubscribeToEvent, new byte[] { SubscribeToEvent }));
                }

                foreach (KeyValuePair<int, VSGCamera> cameraKvp in Cameras)
                {
                    // Each camera takes the device as an argument so it knows which protocol's
                    // fields to write.
                    res.AddRange(cameraKvp.Value.GetByteArray(this));
                }
                if (Protocol == VSGDeviceProtocolEn.Onvif)
                {
                    foreach (KeyValuePair<int, VSGInput> inputKvp in Inputs)
                    {
                        res.AddRange(inputKvp.Value.GetByteArray());
                    }
                    foreach (KeyValuePair<int, VSGRelay> relayKvp in Relays)
                    {
                        res.AddRange(relayKvp.Value.GetByteArray());
                    }
                }
            }

            // The collected sub-records become the payload of one Device record, which Set reads
            // back using that record's length.
            return CreateTagItem((ushort)VSGDevicesTagEn.Device, res.ToArray());
        }
    }

    public class VSGCamera : ConfBase
    {
        public int ID = 0;
        public VSGCameraConnectionTypeEn ConnectionType;

        /// <summary>
        /// The token fields are written only for Onvif devices, and at most one of the two is
        /// written.
        /// </summary>
        public string OnvifProfileToken = "";

        public string OnvifVideoToken = "";

        public byte JpegFrameRate;

        public byte RcpLineNumber = 0;

        public byte RcpStreamNumber = 0;

        /// <summary>
        /// Same walking pattern as VSGDevice, applied to camera sub-records; ID stays 0 when its
        /// record is missing or too short.
        /// </summary>
        public VSGCamera(byte[] arr, int start, int length)
        {
            int pos = start;
            int len = 0;
            int end = Math.Min(start + length, arr.Length);
            while (pos + 4 <= end)
            {
                len = GetUInt16(arr, ref pos);
                VSGDevicesTagEn tag = (VSGDevicesTagEn)GetUInt16(arr, ref pos);
                int itemEnd = pos + (len - 4);
                if (len < 4 || itemEnd > end)
                {
                    break;
                }
                switch (tag)
                {
                    case VSGDevicesTagEn.CameraID:
                        {
                            if (len >= 6)
                            {
                                ID = GetUInt16(arr, ref pos);
                            }
                        }
                        break;
                    case VSGDevicesTagEn.CameraConnectionType:
                        {
                            if (len >= 5)
                            {
                                ConnectionType = (VSGCameraConnectionTypeEn)arr[pos];
                                ++pos;
                            }
                        }
                        break;
                    case VSGDevicesTagEn.OnvifProfileToken:
                        {
                            OnvifProfileToken = GetStringUTF8(arr, ref pos, (len - 4));
                        }
                        break;
                    case VSGDevicesTagEn.OnvifVideoToken:
                        {
                            OnvifVideoToken = GetStringUTF8(arr, ref pos, (len - 4));
                        }
                        break;
                    case VSGDevicesTagEn.JpegFrameRate:
                        {
                            if (len >= 5)
                            {
                                JpegFrameRate = arr[pos];
                                ++pos;
                            }
                        }
                        break;
                    case VSGDevicesTagEn.RcpLineNumber:
                        {
                            if (len >= 5)
                            {
                                RcpLineNumber = arr[pos];
                                ++pos;
                            }
                        }
                        break;
                    case VSGDevicesTagEn.RcpStreamNumber:
                        {
                            if (len >= 5)
                            {
                                RcpStreamNumber = arr[pos];
                                ++pos;
                            }
                        }
                        break;
                }
                pos = itemEnd;
            }
        }

        /// <summary>
        /// Which fields are written depends on device.Protocol. Onvif writes the connection type
        /// and one token. Ixdalin writes the connection type plus the line and stream numbers. Jpeg
        /// writes only the frame rate, and Rtsp only the connection type. Any other protocol gets
        /// just the ID.
        /// </summary>
        public byte[] GetByteArray(VSGDevice device)
        {
            List<byte> res = new List<byte>();

            res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.CameraID, ConvertArray.FromUInt16((ushort)ID)));

            switch (device.Protocol)
            {
                case VSGDeviceProtocolEn.Onvif:
                    {
                        res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.CameraConnectionType, new byte[] { (byte)ConnectionType }));
                        // The video token is written only when the profile token is empty.
                        if (!string.IsNullOrEmpty(OnvifProfileToken))
                        {
                            res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.OnvifProfileToken, ConvertArray.FromStringUTF8(OnvifProfileToken)));
                        }
                        else if (!string.IsNullOrEmpty(OnvifVideoToken))
                        {
                            res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.OnvifVideoToken, ConvertArray.FromStringUTF8(OnvifVideoToken)));
                        }
                    }
                    break;
                case VSGDeviceProtocolEn.Ixdalin:
                    {
                        res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.CameraConnectionType, new byte[] { (byte)ConnectionType }));
                        res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.RcpLineNumber, new byte[] { RcpLineNumber }));
                        res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.RcpStreamNumber, new byte[] { RcpStreamNumber }));
                    }
                    break;
                case VSGDeviceProtocolEn.Jpeg:
                    {
                        res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.JpegFrameRate, new byte[] { JpegFrameRate }));
                    }
                    break;
                case VSGDeviceProtocolEn.Rtsp:
                    {
                        res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.CameraConnectionType, new byte[] { (byte)ConnectionType }));
                    }
                    break;
            }

            return CreateTagItem((ushort)VSGDevicesTagEn.Camera, res.ToArray());
        }
    }

    public class VSGInput : ConfBase
    {
        public int ID = 0;

        public string InputToken = "";

        /// <summary>
        /// Same parsing pattern as VSGDevice. ID stays 0 and the token stays empty when their
        /// sub-records are absent.
        /// </summary>
        public VSGInput(byte[] arr, int start, int length)
        {
            int pos = start;
            int len = 0;
            int end = Math.Min(start + length, arr.Length);
            while (pos + 4 <= end)
            {
                len = GetUInt16(arr, ref pos);
                VSGDevicesTagEn tag = (VSGDevicesTagEn)GetUInt16(arr, ref pos);
                int itemEnd = pos + (len - 4);
                if (len < 4 || itemEnd > end)
                {
                    break;
                }
                switch (tag)
                {
                    case VSGDevicesTagEn.InputID:
                        {
                            if (len >= 6)
                            {
                                ID = GetUInt16(arr, ref pos);
                            }
                        }
                        break;
                    case VSGDevicesTagEn.InputProfileToken:
                        {
                            InputToken = GetStringUTF8(arr, ref pos, (len - 4));
                        }
                        break;
                }
                pos = itemEnd;
            }
        }

        /// <summary>
        /// Creates an input directly, without parsing, for serialization.
        /// </summary>
        public VSGInput(int id, string inputToken)
        {
            ID = id;
            InputToken = inputToken;
        }

        /// <summary>
        /// Both the ID and the token are always written, even when the token is empty.
        /// </summary>
        public byte[] GetByteArray()
        {
            List<byte> res = new List<byte>();

            res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.InputID, ConvertArray.FromUInt16((ushort)ID)));
            res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.InputProfileToken, ConvertArray.FromStringUTF8(InputToken)));

            return CreateTagItem((ushort)VSGDevicesTagEn.Input, res.ToArray());
        }
    }

    public class VSGRelay : ConfBase
    {
        public int ID = 0;

        public string RelayToken = "";

        /// <summary>
        /// Same parsing pattern as VSGInput, over the relay ID and token tags.
        /// </summary>
        public VSGRelay(byte[] arr, int start, int length)
        {
            int pos = start;
            int len = 0;
            int end = Math.Min(start + length, arr.Length);
            while (pos + 4 <= end)
            {
                len = GetUInt16(arr, ref pos);
                VSGDevicesTagEn tag = (VSGDevicesTagEn)GetUInt16(arr, ref pos);
                int itemEnd = pos + (len - 4);
                if (len < 4 || itemEnd > end)
                {
                    break;
                }
                switch (tag)
                {
                    case VSGDevicesTagEn.RelayID:
                        {
                            if (len >= 6)
                            {
                                ID = GetUInt16(arr, ref pos);
                            }
                        }
                        break;
                    case VSGDevicesTagEn.RelayProfileToken:
                        {
                            RelayToken = GetStringUTF8(arr, ref pos, (len - 4));
                        }
                        break;
                }
                pos = itemEnd;
            }
        }

        public VSGRelay(int id, string relayToken)
        {
            ID = id;
            RelayToken = relayToken;
        }

        /// <summary>
        /// Mirrors VSGInput.GetByteArray using the Relay tags, so an empty token is still written.
        /// </summary>
        public byte[] GetByteArray()
        {
            List<byte> res = new List<byte>();

            res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.RelayID, ConvertArray.FromUInt16((ushort)ID)));
            res.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.RelayProfileToken, ConvertArray.FromStringUTF8(RelayToken)));

            return CreateTagItem((ushort)VSGDevicesTagEn.Relay, res.ToArray());
        }
    }


}
