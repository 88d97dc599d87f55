using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// The device's common
    /// capability list (what RcppDevice reads at connect and stores as DeviceCapability). The
    /// payload is read as: u16 version, u16 section count, then per section u16 section type,
    /// u16 section size in bytes (header included), u16 element count and the elements, all
    /// big-endian. Section 1 video (u16 type 1 encoder/2 decoder, identifier, compression, input,
    /// resolution bits), 2 audio (type 1 input/2 output, identifier, compression), 3 digital I/O
    /// (type 1 input/2 output, identifier), 4 serial ports (type, identifier, compatibility),
    /// 5 camera data (type 1 Bilinx, identifier). Devices without the list (ONVIF, Divar AN,
    /// PhotonFlow) build one from their cameras and counts.
    /// </summary>
    public class ConfCapabilityList
    {
        public const ushort SectionTypeVideo = 1;
        public const ushort SectionTypeAudio = 2;
        public const ushort SectionTypeIO = 3;
        public const ushort SectionTypeSerial = 4;
        public const ushort SectionTypeCameraData = 5;

        /// <summary>all video elements in list order</summary>
        public List<SectionVideo> sectionVideo = new List<SectionVideo>();

        private int m_audioInputCount;
        private int m_audioOutputCount;
        private int m_digitalInputCount;
        private int m_digitalOutputCount;
        private int m_serialPortCount;
        private int m_cameraDataBilinxCount;
        private int m_videoOutputCount;

        public ConfCapabilityList(byte[] arr)
        {
            if (arr == null || arr.Length < 4)
            {
                return;
            }
            int sections = ConvertArray.ToUInt16(arr, 2);
            int pos = 4;
            for (int s = 0; s < sections && pos + 6 <= arr.Length; s++)
            {
                ushort sectionType = ConvertArray.ToUInt16(arr, pos);
                int sectionSize = ConvertArray.ToUInt16(arr, pos + 2);
                int elements = ConvertArray.ToUInt16(arr, pos + 4);
                int end = sectionSize >= 6 ? System.Math.Min(arr.Length, pos + sectionSize) : arr.Length;
                int e = pos + 6;
                int elementSize = ElementSize(sectionType);
                for (int i = 0; i < elements && elementSize > 0 && e + elementSize <= end; i++, e += elementSize)
                {
                    ushort type = ConvertArray.ToUInt16(arr, e);
                    switch (sectionType)
                    {
                        case SectionTypeVideo:
                            AddVideo(new SectionVideo(type, ConvertArray.ToUInt16(arr, e + 2), ConvertArray.ToUInt16(arr, e + 4),
                                ConvertArray.ToUInt16(arr, e + 6), ConvertArray.ToUInt16(arr, e + 8)));
                            break;
                        case SectionTypeAudio:
                            if (type == 1) m_audioInputCount++; else if (type == 2) m_audioOutputCount++;
                            break;
                        case SectionTypeIO:
                            if (type == 1) m_digitalInputCount++; else if (type == 2) m_digitalOutputCount++;
                            break;
                        case SectionTypeSerial:
                            m_serialPortCount++;
                            break;
                        case SectionTypeCameraData:
                            if (type == 1) m_cameraDataBilinxCount++;
                            break;
                    }
                }
                if (sectionSize < 6)
                {
                    break;
                }
                pos += sectionSize;
            }
        }

        /// <summary>one encoder per camera of the device</summary>
        public ConfCapabilityList(IDevice device)
        {
            if (device?.Camera == null)
            {
                return;
            }
            foreach (var camera in device.Camera)
            {
                AddVideo(new SectionVideo(SectionVideo.TypeEncoder, (ushort)camera.Key, 0, (ushort)camera.Key, 0));
            }
        }

        public ConfCapabilityList(IEnumerable<SectionVideo> cameras, int videoOutputCount, int audioInputCount, int audioOutputCount, int digitalInputCount, int digitalOutputCount)
        {
            foreach (var video in cameras ?? Enumerable.Empty<SectionVideo>())
            {
                AddVideo(video);
            }
            SetCounts(videoOutputCount, audioInputCount, audioOutputCount, digitalInputCount, digitalOutputCount);
        }

        /// <summary>cameras by line number (name as value)</summary>
        public ConfCapabilityList(IDictionary<int, string> cameras, int videoOutputCount, int audioInputCount, int audioOutputCount, int digitalInputCount, int digitalOutputCount)
        {
            foreach (var camera in cameras ?? new Dictionary<int, string>())
            {
                AddVideo(new SectionVideo(SectionVideo.TypeEncoder, (ushort)camera.Key, 0, (ushort)camera.Key, 0));
            }
            SetCounts(videoOutputCount, audioInputCount, audioOutputCount, digitalInputCount, digitalOutputCount);
        }

        private static int ElementSize(ushort sectionType)
        {
            switch (sectionType)
            {
                case SectionTypeVideo: return 10;
                case SectionTypeAudio: return 6;
                case SectionTypeIO: return 4;
                case SectionTypeSerial: return 6;
                case SectionTypeCameraData: return 4;
                default: return 0;
            }
        }

        private void SetCounts(int videoOutputCount, int audioInputCount, int audioOutputCount, int digitalInputCount, int digitalOutputCount)
        {
            m_videoOutputCount = videoOutputCount;
            m_audioInputCount = audioInputCount;
            m_audioOutputCount = audioOutputCount;
            m_digitalInputCount = digitalInputCount;
            m_digitalOutputCount = digitalOutputCount;
        }

        private void AddVideo(SectionVideo video)
        {
            sectionVideo.Add(video);
            if (video.Type == SectionVideo.TypeDecoder)
            {
                m_videoOutputCount++;
            }
        }

        private IEnumerable<SectionVideo> Encoders => sectionVideo.Where(v => v.IsEncoder);

        /// <summary>the first encoder stream of each video input, by input number</summary>
        public SortedList<int, SectionVideo> SectionVideoEncoderStream1
        {
            get
            {
                var list = new SortedList<int, SectionVideo>();
                foreach (var video in Encoders)
                {
                    if (!list.ContainsKey(video.InputNo))
                    {
                        list.Add(video.InputNo, video);
                    }
                }
                return list;
            }
        }

        /// <summary>the encoder of stream number <paramref name="stream"/> (1-based) of a video input, or null</summary>
        public SectionVideo GetSectionVideo(int inputNo, int stream)
        {
            return Encoders.Where(v => v.InputNo == inputNo).Skip(stream - 1).FirstOrDefault();
        }

        /// <summary>number of encoder streams of a video input</summary>
        public int GetVideoStreamCount(int inputNo)
        {
            return Encoders.Count(v => v.InputNo == inputNo);
        }

        public int HighestVideoInputNo => Encoders.Select(v => (int)v.InputNo).DefaultIfEmpty(0).Max();

        public int VideoInputCount => Encoders.Select(v => v.InputNo).Distinct().Count();

        public int VideoOutputCount => m_videoOutputCount;

        public int AudioInputCount => m_audioInputCount;

        public int AudioOutputCount => m_audioOutputCount;

        public int DigitalInputCount => m_digitalInputCount;

        public int DigitalOutputCount => m_digitalOutputCount;

        public int SerialPortCount => m_serialPortCount;

        public int CameraDataBilinxCount => m_cameraDataBilinxCount;

        /// <summary>true when a video input has a second encoder stream</summary>
        public bool DualStream => Encoders.GroupBy(v => v.InputNo).Any(g => g.Count() > 1);

        /// <summary>true when an encoder offers 720p or 1080p</summary>
        public bool IsHD()
        {
            return Encoders.Any(v => v.IsResolution(SectionVideo.ResolutionEnum.HD720 | SectionVideo.ResolutionEnum.HD1080));
        }
    }
}
