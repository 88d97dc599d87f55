/*
 * An RCP+ entity list request
 * (job list of a storage system): the entity type and the ids of the properties each record is to
 * carry. The same header (type, property count, property ids; ushorts in network order) leads
 * the reply, where the device names the properties its records really carry.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Wrapper;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class EntityListRequest
    {
        public ushort Type { get; private set; }

        public List<ushort> Properties { get; private set; }

        public EntityListRequest(ushort type, ushort[] properties)
        {
            Type = type;
            Properties = new List<ushort>(properties);
        }

        public byte[] Payload
        {
            get
            {
                List<byte> payload = new List<byte>();
                payload.AddRange(ConvertArray.ToUInt16Arr(Type));
                payload.AddRange(ConvertArray.ToUInt16Arr((ushort)Properties.Count));
                foreach (ushort id in Properties)
                {
                    payload.AddRange(ConvertArray.ToUInt16Arr(id));
                }
                return payload.ToArray();
            }
        }

        /// <summary>
        /// Reads the header of a reply; with takeProperties the property list becomes the one the
        /// device names.
        /// </summary>
        public void Parse(RcpInputStream response, bool takeProperties)
        {
            ushort type = response.readUShort();
            ushort count = response.readUShort();
            List<ushort> properties = new List<ushort>();
            for (int i = 0; i < count; i++)
            {
                properties.Add(response.readUShort());
            }
            if (takeProperties)
            {
                Type = type;
                Properties = properties;
            }
        }
    }
}
