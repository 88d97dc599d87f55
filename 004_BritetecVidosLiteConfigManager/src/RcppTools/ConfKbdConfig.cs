/*
 * The IP matrix keyboard's
 * configuration (ConfKbdConfig): tagged records (tag 2, length 2, big-endian, then the payload) of
 * cameras (ConfKbdConfigCameraStr), monitors (kept as read) and camera sequences
 * (ConfKbdConfigSalvo2). GetByteArray writes the records of one kind, as the pages save them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfKbdConfig
    {
        public enum TypeEn
        {
            Camera,
            Monitor,
            Salvo
        }

        /// <summary>
        /// Maps each record kind to its tag code, both to sort records on reading and to tag them
        /// again in GetByteArray.
        /// </summary>
        private static readonly Dictionary<TypeEn, ushort> s_tags = new Dictionary<TypeEn, ushort>
        {
            { TypeEn.Camera, (ushort)RcppTagCode.ConfKbdConfigCameraStr },
            { TypeEn.Monitor, (ushort)RcppTagCode.ConfKbdConfigMonitorStr },
            { TypeEn.Salvo, (ushort)ConfTagCode.ConfKbdConfgSalvo2 },
        };

        public ConfKbdConfig(byte[] value)
        {
            // Records are sorted by tag; those with any other tag are skipped and are not written
            // back by GetByteArray.
            foreach (KeyValuePair<ushort, byte[]> record in TagLengthRecords.Read(value))
            {
                if (record.Key == s_tags[TypeEn.Camera])
                {
                    // FromPayload returns null for a payload under 2 bytes (no key), and such a
                    // camera is dropped here.
                    ConfKbdConfigCameraStr camera = ConfKbdConfigCameraStr.FromPayload(record.Value);
                    if (camera != null)
                    {
                        Cameras.Add(camera);
                    }
                }
                else if (record.Key == s_tags[TypeEn.Salvo])
                {
                    Salvos.Add(new ConfKbdConfigSalvo2(record.Value));
                }
                else if (record.Key == s_tags[TypeEn.Monitor])
                {
                    // Monitor records are not decoded; their payloads are kept as read so
                    // GetByteArray(TypeEn.Monitor) can write them back unchanged.
                    Monitors.Add(record.Value);
                }
            }
        }

        public List<ConfKbdConfigCameraStr> Cameras { get; } = new List<ConfKbdConfigCameraStr>();

        public List<ConfKbdConfigSalvo2> Salvos { get; } = new List<ConfKbdConfigSalvo2>();

        private List<byte[]> Monitors { get; } = new List<byte[]>();

        public ConfKbdConfigCameraStr GetCameraByIndex(int index)
        {
            return index >= 0 && index < Cameras.Count ? Cameras[index] : null;
        }

        /// <summary>
        /// Returns the first camera with that key, or null when none has it.
        /// </summary>
        public ConfKbdConfigCameraStr GetCameraByKey(ushort key)
        {
            return Cameras.FirstOrDefault(c => c.Key == key);
        }

        /// <summary>
        /// The index is unsigned, so only the upper bound needs a check; an index past the end
        /// gives null.
        /// </summary>
        public ConfKbdConfigSalvo2 GetSalvoByIndex(ushort index)
        {
            return index < Salvos.Count ? Salvos[index] : null;
        }

        public ConfKbdConfigSalvo2 GetSalvoByKey(ushort key)
        {
            return Salvos.FirstOrDefault(s => s.Key == key);
        }

        /// <summary>
        /// Only records of the given kind are written. Each gets a 4-byte head, the tag then the
        /// payload length, both big-endian; the length counts the payload alone. A 10-byte camera
        /// payload becomes tag high, tag low, 0x00, 0x0A, then the 10 bytes.
        /// </summary>
        public byte[] GetByteArray(TypeEn type)
        {
            IEnumerable<byte[]> payloads = type == TypeEn.Camera ? Cameras.Select(c => c.GetPayload())
                : type == TypeEn.Salvo ? Salvos.Select(s => s.GetPayload())
                : Monitors;
            List<byte> b = new List<byte>();
            ushort tag = s_tags[type];
            foreach (byte[] p in payloads)
            {
                b.AddRange(new[] { (byte)(tag >> 8), (byte)tag, (byte)(p.Length >> 8), (byte)p.Length });
                b.AddRange(p);
            }
            return b.ToArray();
        }

        /// <summary>
        /// Monitors are left out of the view; each camera and sequence is written to its payload
        /// and read again by its own GetValueViewItems.
        /// </summary>
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfKbdConfig c = new ConfKbdConfig(value);
            List<ValueViewItem> items = new List<ValueViewItem>();
            foreach (ConfKbdConfigCameraStr camera in c.Cameras)
            {
                items.Add(new ValueViewItem("Camera", "") { Expand = true, Nodes = ConfKbdConfigCameraStr.GetValueViewItems(camera.GetPayload()) });
            }
            foreach (ConfKbdConfigSalvo2 salvo in c.Salvos)
            {
                items.Add(new ValueViewItem("Sequence", "") { Expand = true, Nodes = ConfKbdConfigSalvo2.GetValueViewItems(salvo.GetPayload()) });
            }
            return items;
        }
    }
}
