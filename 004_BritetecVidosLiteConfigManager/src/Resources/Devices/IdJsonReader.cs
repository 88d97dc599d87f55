/*
 * Reads the device catalog that
 * DeviceTypes loads at start (product id, variant ids, device class, name and project of each
 * device type). The catalog is conf/id.json beside the program: a JSON array of items with the
 * fields of IdJsonReaderItem. Without the file Open() returns false and the built-in table stays
 * as it is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Newtonsoft.Json;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class IdJsonReaderItem
    {
        public uint ProductId { get; set; }

        public List<uint> VariantId { get; set; } = new List<uint>();

        /// <summary>FixedCamera, MovingCamera, MultiSensorCamera or PanoramicCamera</summary>
        public string DeviceClass { get; set; }

        public string MaterialDescription { get; set; }

        public string Project { get; set; }

        public DTPlatform Platform { get; set; }

        public string PlatformSubType { get; set; }

        public TypeSchemeEn TypeScheme => TypeSchemeEn.RcppDeviceIDjson;
    }

    public class IdJsonReader
    {
        public static string CatalogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "conf", "id.json");

        private List<IdJsonReaderItem> m_items = new List<IdJsonReaderItem>();

        /// <summary>reads the catalog; false when there is none or it cannot be read</summary>
        public bool Open()
        {
            if (!File.Exists(CatalogPath))
            {
                return false;
            }
            try
            {
                m_items = JsonConvert.DeserializeObject<List<IdJsonReaderItem>>(File.ReadAllText(CatalogPath)) ?? new List<IdJsonReaderItem>();
                return true;
            }
            catch (Exception)
            {
                m_items = new List<IdJsonReaderItem>();
                return false;
            }
        }

        /// <summary>one DeviceTypeInfo per catalog item, keyed by the type of its product id without variant</summary>
        public IEnumerable<KeyValuePair<DeviceTypeInfo, IdJsonReaderItem>> CreateDeviceTypeInfo()
        {
            foreach (IdJsonReaderItem item in m_items)
            {
                DeviceType deviceType = DeviceTypes.ComposeDeviceType(item.ProductId, 0);
                yield return new KeyValuePair<DeviceTypeInfo, IdJsonReaderItem>(
                    new DeviceTypeInfo(deviceType, item.Platform, item.PlatformSubType, item), item);
            }
        }

        public void Clear()
        {
            m_items.Clear();
        }
    }
}
