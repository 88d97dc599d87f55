/*
 * The two local stores of CBSLicensing: which system info and licence set each device
 * fingerprint last had (device database), and the descriptions of the products the service
 * offers (available-products database). Both live for the session.
 */
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Components.CBSLicensing
{
    public class CBSLicensingDeviceDatabase
    {
        /// <summary>
        /// Entries are keyed by device fingerprint, one merged item per fingerprint.
        /// </summary>
        private readonly Dictionary<string, CBSUpdateItem> m_devices = new Dictionary<string, CBSUpdateItem>();

        public void Open()
        {
            m_devices.Clear();
        }

        public void Update(List<CBSUpdateItem> items)
        {
            foreach (CBSUpdateItem item in items)
            {
                // The fingerprint comes from the system info file first and from the cloud
                // licences otherwise. Items carrying neither are skipped.
                string fingerprint = item.SystemInfoFile?.Fingerprint ?? item.LicensesCloud?.Fingerprint;
                if (string.IsNullOrEmpty(fingerprint))
                    continue;
                if (!m_devices.TryGetValue(fingerprint, out CBSUpdateItem known))
                {
                    m_devices[fingerprint] = known = new CBSUpdateItem();
                }
                // Only non-null parts overwrite the stored entry, so an item with only licences
                // keeps the system info read earlier for that fingerprint.
                known.SystemInfoFile = item.SystemInfoFile ?? known.SystemInfoFile;
                known.LicensesCloud = item.LicensesCloud ?? known.LicensesCloud;
            }
        }
    }

    public class CBSLicensingAvailableProductsDatabase
    {
        private readonly Dictionary<string, string> m_descriptions = new Dictionary<string, string>();

        public void Open()
        {
            m_descriptions.Clear();
        }

        /// <summary>
        /// Each call replaces all stored descriptions with those of the given product names.
        /// </summary>
        public void Update(Dictionary<string, List<CBSProduct>> availableProducts, HashSet<string> fingerprints)
        {
            m_descriptions.Clear();
            foreach (var pair in availableProducts)
            {
                // Takes the first non-empty description among the products listed under a name, or
                // "" when none has one.
                m_descriptions[pair.Key] = pair.Value.Select(p => p.Description).FirstOrDefault(s => !string.IsNullOrEmpty(s)) ?? "";
            }
        }

        public string GetProductDescription(string name)
        {
            // An unknown name gives "" rather than null.
            return m_descriptions.TryGetValue(name, out string description) ? description : "";
        }
    }
}
