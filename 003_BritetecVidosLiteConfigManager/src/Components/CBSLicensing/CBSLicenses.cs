/*
 * Licence data of the cloud licence service: a device's system info file (identified by its
 * fingerprint), the licence keys the service holds for one fingerprint, the JSON parser of the
 * service's answers and the item that carries both into CBSLicensing.Update.
 */
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Britetec.VidosLite.ConfigManager.Components.CBSLicensing
{
    /// <summary>The system info JSON a device gives out; JsonSource is kept as read.</summary>
    public class CBSSystemInfoFile
    {
        public CBSSystemInfoFile(string json)
        {
            JsonSource = json;
            Fingerprint = (string)JObject.Parse(json)["fingerprint"] ?? "";
            Hash = Cryptography.ComputeSHA256(json);
        }

        public string JsonSource { get; }
        public string Fingerprint { get; }
        public string Hash { get; }
    }

    /// <summary>The licence keys the service holds for one device fingerprint.</summary>
    public class CBSLicenses
    {
        public class CBSLicKey
        {
            [JsonProperty("productName")]
            public string ProductName { get; set; } = "";
            [JsonProperty("key")]
            public string Key { get; set; } = "";
        }

        [JsonProperty("fingerprint")]
        public string Fingerprint { get; set; } = "";

        [JsonProperty("licenses")]
        public List<CBSLicKey> Keys { get; set; } = new List<CBSLicKey>();

        [JsonIgnore]
        public string Hash
        {
            get { return Cryptography.ComputeSHA256(GetJson()); }
        }

        public string GetJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public List<CBSLicKey> GetKeysByProductName(string productName)
        {
            return Keys.Where(k => k.ProductName == productName).ToList();
        }
    }

    public class CBSUpdateItem
    {
        public CBSSystemInfoFile SystemInfoFile { get; set; }
        public CBSLicenses LicensesCloud { get; set; }
    }

    public static class CBSLicensingJsonParser
    {
        /// <summary>One licence file as CBSLicenses.GetJson writes it.</summary>
        public static CBSLicenses ParseLicensesCloud(string json)
        {
            return JsonConvert.DeserializeObject<CBSLicenses>(json) ?? new CBSLicenses();
        }

        /// <summary>The answer of /licenses: an array of licence sets, or one; keyed by fingerprint.</summary>
        public static Dictionary<string, CBSLicenses> ParseResponseGetLicenses(string json)
        {
            Dictionary<string, CBSLicenses> ret = new Dictionary<string, CBSLicenses>();
            JToken token = JToken.Parse(json);
            IEnumerable<JToken> items = token is JArray array ? (IEnumerable<JToken>)array : new[] { token };
            foreach (JToken item in items)
            {
                CBSLicenses licenses = item.ToObject<CBSLicenses>();
                if (licenses != null && !string.IsNullOrEmpty(licenses.Fingerprint) && !ret.ContainsKey(licenses.Fingerprint))
                {
                    ret.Add(licenses.Fingerprint, licenses);
                }
            }
            return ret;
        }

        /// <summary>The answer of /availableProducts: an array of products, grouped by product name.</summary>
        public static Dictionary<string, List<CBSProduct>> ParseResponseGetAvailableProducts(string json)
        {
            Dictionary<string, List<CBSProduct>> ret = new Dictionary<string, List<CBSProduct>>();
            foreach (JObject item in JArray.Parse(json).OfType<JObject>())
            {
                CBSProduct product = new CBSProduct
                {
                    Id = (string)item["id"] ?? "",
                    PkId = (string)item["pkId"] ?? "",
                    Name = (string)item["name"] ?? "",
                    CTN = (string)item["ctn"] ?? "",
                    Description = (string)item["description"] ?? "",
                    Quantity = (string)item["quantity"] ?? "",
                    AllowMultipleActivation = (bool?)item["allowMultipleActivation"] ?? false,
                };
                foreach (JToken fp in item["allowedFingerprints"] ?? new JArray())
                {
                    product.AllowedFingerprints.Add((string)fp);
                }
                foreach (JToken feature in item["features"] ?? new JArray())
                {
                    product.Features[(string)feature["name"] ?? ""] = (string)feature["description"] ?? "";
                }
                if (!ret.TryGetValue(product.Name, out List<CBSProduct> list))
                {
                    list = new List<CBSProduct>();
                    ret.Add(product.Name, list);
                }
                list.Add(product);
            }
            return ret;
        }
    }
}
