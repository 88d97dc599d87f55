/*
 * A camera's encoder base
 * operation mode capabilities (CMD_BASEOPERATIONMODECAPS), as EncoderStreamsControlManager walks
 * them: the stream count (4 bytes, big-endian), then the allowed associations, each one mode ID
 * (4 bytes) per stream, stream 1 first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class H264OperationModeCaps
    {
        public H264OperationModeCaps(byte[] value)
        {
            ByteConfig = value ?? new byte[0];
            StreamCount = ByteConfig.Length >= 4 ? (int)ConvertArray.ToUInt32(ByteConfig, 0) : 0;
        }

        public byte[] ByteConfig { get; }

        public int StreamCount { get; }

        /// <summary>The associations: one mode ID per stream (index 0 is stream 1).</summary>
        private IEnumerable<uint[]> Associations()
        {
            if (StreamCount <= 0)
            {
                yield break;
            }
            for (int a = 4; a + StreamCount * 4 <= ByteConfig.Length; a += StreamCount * 4)
            {
                uint[] modes = new uint[StreamCount];
                for (int s = 0; s < StreamCount; s++)
                {
                    modes[s] = ConvertArray.ToUInt32(ByteConfig, a + s * 4);
                }
                yield return modes;
            }
        }

        /// <summary>
        /// The modes targetStream can take in the associations where changedStream has the mode
        /// changedValue (-1: any mode), each once, in the order listed. Streams count from 1.
        /// </summary>
        public List<int> GetModes(int changedStream, int targetStream, int changedValue)
        {
            if (changedStream < 1 || targetStream < 1 || changedStream > StreamCount || targetStream > StreamCount)
            {
                return new List<int>();
            }
            return Associations()
                .Where(m => changedValue == -1 || m[changedStream - 1] == (uint)changedValue)
                .Select(m => (int)m[targetStream - 1])
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Names a mode of a stream by the resolutions the other streams get with it (from the
        /// verbose mode descriptions), as in "1280 x 720 + 640 x 360"; empty when the mode is in no
        /// association or no other stream's mode is described.
        /// </summary>
        public string GetModeName(uint modeId, int stream, Dictionary<uint, EncModeDesc> encModeDesc)
        {
            if (stream < 1 || stream > StreamCount)
            {
                return string.Empty;
            }
            uint[] association = Associations().FirstOrDefault(m => m[stream - 1] == modeId);
            if (association == null || encModeDesc == null)
            {
                return string.Empty;
            }
            List<string> others = new List<string>();
            for (int s = 0; s < association.Length; s++)
            {
                EncModeDesc desc;
                if (s != stream - 1 && encModeDesc.TryGetValue(association[s], out desc) && !desc.Copy)
                {
                    others.Add(EncModeDesc.ResolutionName(desc.Width, desc.Height));
                }
            }
            return string.Join(" + ", others);
        }
    }
}
