/*
 * Keeps a local, file-backed cache of licensing data for devices: system info files and cloud
 * licence sets keyed by device fingerprint, plus the products offered per licence name, all stored
 * as JSON under a folder in the user's personal path. The shared instance loads every cache folder
 * when it is first built and then opens two databases; Update and UpdateAvailableProducts later
 * refresh memory, disk and database together. The Request methods send calls to a REST licensing
 * service through a caller-supplied client. CBSActivationsRequest uses the cached products to
 * build an activation request body, and CBSActivationsResponse holds the reported progress of such
 * a request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Net;
using System.Windows.Forms;
using System.Net.Http;

namespace Britetec.VidosLite.ConfigManager.Components.CBSLicensing
{
    /// <summary>
    /// Central store for licensing data; most callers reach it through Instance, so the
    /// dictionaries below act as state shared across the program.
    /// </summary>
    public class CBSLicensing
    {
        /// <summary>
        /// Licence ids as numbers; they are the same ids used as keys in the display-name table
        /// built by InitLicenses.
        /// </summary>
        public enum CBSLicenseType
        {
            IVMD_1_0 = 0,
            IVA_Pro_Perimeter = 1,
            Encryption = 2,
            IP_Matrix = 5,
            VCA_on_TI = 6,
            MicroVRM = 8,
            Debug_pages = 9,
            Raw_YUV = 10,
            No_COMIC_fast_clamp = 11,
            Cloud_based_services = 24,
            Extended_CAVLC_bit_rate_limit = 29,
            NTCIP = 64,
            Progressive_mode = 65,
            Fire_detection = 67,
            Proprietary_POE_signaling = 68,
            SIP_disabled = 71,
            Net802_1x_server_cert_check_disabled = 72,
            Secure_mode = 96,
            Audio_disabled = 99,
            Third_party_serial_protocol = 100,
            Local_storage_disabled = 101,
            Full_debug = 105,
            Allow_developer_firmware = 106,
            WLAN_disabled = 107,
            NTCIP_over_serial = 108,
            Allow_downscaling = 109,
            IVA_Man_over_board = 110,
            Camera_Trainer = 113,
            Special_basemode_license = 114,
            Password_enforcement_disabled = 115,
            AWS_iSCSI = 116,
            Long_term_reference_disabled = 117,
            Amazon_services = 121,
            Disable_IP_on_conflict = 123,
            Instore_Analytics = 124,
            IVA_Pro_Traffic = 125,
            RAW_FIR_Image = 126,
            Ubuntu_vanilla_mode = 127,
            Experimental_IVA = 129,
            Enable_Onvif_advance_security_service = 131,
            IVA_Pro_Intelligent_Tracking = 132,
            Blurring = 133,
            Allow_Firmware_and_Operating_System_downgrade = 134,
            Force_external_microphone = 135,
            IVA_Pro_Visual_Gun_Detection = 136,
            IVA_Pro_License_Plate = 138,
            IVA_Pro_Vehicle_Make_Model = 139,
            IVA_Pro_Dangerous_Goods_Signs = 140,
            IVA_Pro_License_Plate_Make_Model = 141,
            IVA_Pro_Personal_Protective_Equipment = 142,
            Low_power_mode = 143,
            IVA_Pro_Appearance = 144,
            Direct_to_cloud = 145,
            Gun_detection_cloud_verification = 147,
            Revert_secure_by_default = 148,
            IVA_Pro_Context = 149,
            Allow_unsigned_OCI_containers = 150,
            Eagle_Eye_Networks_Connector = 151,
            IVA_Pro_Tunnel = 156,
            IVA_Pro_Context_Edge = 157,
            Full_debug_384 = 384,
            Allow_developer_firmware_385 = 385,
            Factory_tester = 386,
            Verify_V3_license_key = 387,
            Allow_app_developer_mode = 388,
            Persistent_logging = 389,
            IAA_Gunshot_Detector = 390,
            IAA_Graffiti_Detector = 391

        }
        /// <summary>
        /// Lazily created on the first read of Instance and then reused, so the constructor's disk
        /// loading runs once for that path.
        /// </summary>
        private static CBSLicensing m_instance = null;
        public static CBSLicensing Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new CBSLicensing();
                }
                return m_instance;
            }
        }

        public CBSLicensingAvailableProductsDatabase   AvailableProductsDatabase { get; private set; }

        public CBSLicensingDeviceDatabase DeviceDatabase { get; private set; }

        /// <summary>
        /// System info files keyed by fingerprint; filled from disk at start-up and kept in step
        /// with the files by Update.
        /// </summary>
        public Dictionary<string, CBSSystemInfoFile> SystemInfoFiles { get; } = new Dictionary<string, CBSSystemInfoFile>();

        /// <summary>
        /// Products offered per licence name, as parsed from products.json or passed to
        /// UpdateAvailableProducts.
        /// </summary>
        public Dictionary<string, List<CBSProduct>> AvailableProducts { get; } = new Dictionary<string, List<CBSProduct>>();
        
        /// <summary>
        /// Cloud licence sets keyed by fingerprint; entries with an empty fingerprint are never
        /// loaded from disk.
        /// </summary>
        public Dictionary<string, CBSLicenses> LicensesCloud = new Dictionary<string, CBSLicenses>();

        /// <summary>
        /// Subfolder names joined onto CBSLicensingPath with backslashes when building every cache
        /// path.
        /// </summary>
        public static string SystemInfoDir = "SystemInfo";
        public static string LicensesCloudDir = "LicensesCloud";
        public static string AvailableProductsDir = "AvailableProducts";
        public static string BackupDir = "Backup";
        /// <summary>
        /// Root cache folder, recomputed from the configured personal path on each read.
        /// </summary>
        public static string CBSLicensingPath
        {
            get
            {
                return Config.GetPersonalPath() + "\\CBSLicensing";
            }
        }

        /// <summary>
        /// Builds the folder tree first so the reads below and later writes find their directories,
        /// then loads three caches, each in its own try block, so a failure stops only the rest of
        /// that block and the others still load.
        /// </summary>
        public CBSLicensing()
        {
            PathFileTools.CreateDirectory(CBSLicensingPath);
            PathFileTools.CreateDirectory(CBSLicensingPath+ "\\" + SystemInfoDir);
            PathFileTools.CreateDirectory(CBSLicensingPath + "\\" + LicensesCloudDir);
            PathFileTools.CreateDirectory(CBSLicensingPath + "\\" + LicensesCloudDir+ "\\" + BackupDir);
            PathFileTools.CreateDirectory(CBSLicensingPath + "\\" + AvailableProductsDir);
            try
            {
                // A file that fails to read or is empty is skipped; when two files carry the same
                // fingerprint, the first one listed is kept.
                DirectoryInfo di = new DirectoryInfo(CBSLicensingPath + "\\" + SystemInfoDir);
                foreach (FileInfo fi in di.GetFiles("*.json"))
                {
                    ReadResult res = FileTools.Read(fi.FullName);
                    if (string.IsNullOrEmpty(res.Error) && !string.IsNullOrEmpty(res.ContentString))
                    {
                        CBSSystemInfoFile siFile = new CBSSystemInfoFile(res.ContentString);
                        if (!SystemInfoFiles.ContainsKey(siFile.Fingerprint))
                        {
                            SystemInfoFiles.Add(siFile.Fingerprint, siFile);
                        }
                    }
                }
            }
            catch
            {
            }

            try
            {
                // Reads the single products.json written by WriteAvailableProducts and adds
                // licence names not yet present, so the first occurrence of a name wins.
                ReadResult res = FileTools.Read(CBSLicensingPath + "\\" + AvailableProductsDir + "\\" + ProductsFileName);
                if (string.IsNullOrEmpty(res.Error) && !string.IsNullOrEmpty(res.ContentString))
                {
                    Dictionary<string, List<CBSProduct>> availableProducts =
                        CBSLicensingJsonParser.ParseResponseGetAvailableProducts(res.ContentString);
                    foreach (var pair in availableProducts)
                    {
                        if (!AvailableProducts.ContainsKey(pair.Key))
                        {
                            AvailableProducts.Add(pair.Key, pair.Value);
                        }
                    }
                }
            }
            catch
            {
            }

            try
            {
                // The fingerprint key comes from the parsed content, not from the file name;
                // parsed sets with no fingerprint are dropped.
                DirectoryInfo di = new DirectoryInfo(CBSLicensingPath + "\\" + LicensesCloudDir);
                foreach (FileInfo fi in di.GetFiles("*.json"))
                {
                    ReadResult res = FileTools.Read(fi.FullName);
                    if (string.IsNullOrEmpty(res.Error) && !string.IsNullOrEmpty(res.ContentString))
                    {
                        string filename = PathFileTools.DecodeIllegalChars(fi.Name).Replace(".json", "");

                        CBSLicenses licenses  =   CBSLicensingJsonParser.ParseLicensesCloud(res.ContentString);
                        if (!string.IsNullOrEmpty(licenses.Fingerprint))
                        {
                            if (!LicensesCloud.ContainsKey(licenses.Fingerprint))
                            {
                                LicensesCloud.Add(licenses.Fingerprint, licenses);
                            }
                        }
                    }
                }
            }
            catch
            {
            }


            // The databases are opened only after the file caches load; if either Open throws, the
            // constructor fails and no instance is created.
            DeviceDatabase = new CBSLicensingDeviceDatabase();
            DeviceDatabase.Open();

            AvailableProductsDatabase = new CBSLicensingAvailableProductsDatabase();
            AvailableProductsDatabase.Open();

        }

        /// <summary>
        /// Returns null for an unknown fingerprint; a null fingerprint makes the dictionary lookup
        /// throw.
        /// </summary>
        public CBSSystemInfoFile GetSystemInfoFile(string fingerprint)
        {
            if (SystemInfoFiles.TryGetValue(fingerprint, out CBSSystemInfoFile ret))
            {
                return ret;
            }
            return null;
        }
        public CBSLicenses GetLicensesCloud(string fingerprint)
        {
            if (LicensesCloud.TryGetValue(fingerprint, out CBSLicenses ret))
            {
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Returns null when no licence set is cached for the fingerprint or the cached value is
        /// null; otherwise the product filtering is left to GetKeysByProductName.
        /// </summary>
        public List<CBSLicenses.CBSLicKey> GetLicensesCloud(string fingerprint, string productName)
        {
            if (!LicensesCloud.TryGetValue(fingerprint, out CBSLicenses ret) || ret == null)
            {
                return null;
            }
            return ret.GetKeysByProductName(productName);
        }

        /// <summary>
        /// Yields an empty string when no products database is set; otherwise the lookup is done by
        /// the database.
        /// </summary>
        public string GetProductDescription(string name)
        {
            if (AvailableProductsDatabase == null)
            {
                return "";
            }
            return AvailableProductsDatabase.GetProductDescription(name);
        }

        /// <summary>
        /// Id-to-display-name table, built on the first call to GetLicenseNameHardcoded; most names
        /// pass through tr, so they follow the translation active at that first call.
        /// </summary>
        private static Dictionary<int, string> m_exLicenses = null;
        private static void InitLicenses()
        {
            m_exLicenses = new Dictionary<int, string>();
            m_exLicenses.Add(0, "IVMD 1.0");
            m_exLicenses.Add(1, "IVA Pro Perimeter");
            m_exLicenses.Add(2, tr("Encryption"));
            m_exLicenses.Add(5, "IP Matrix");
            m_exLicenses.Add(6, "VCA on TI");
            m_exLicenses.Add(8, "MicroVRM");
            m_exLicenses.Add(9, "Debug pages");
            m_exLicenses.Add(10, "Raw YUV");
            m_exLicenses.Add(11, "No COMIC fast clamp");
            m_exLicenses.Add(24, tr("Cloud-based services"));
            m_exLicenses.Add(29, tr("Extended CAVLC bit rate limit"));
            m_exLicenses.Add(64, "NTCIP");
            m_exLicenses.Add(65, tr("Progressive mode"));
            m_exLicenses.Add(67, tr("Fire detection"));
            m_exLicenses.Add(68, tr("Proprietary POE signaling"));
            m_exLicenses.Add(71, tr("SIP disabled"));
            m_exLicenses.Add(72, tr("802.1x server cert check disabled"));
            m_exLicenses.Add(96, tr("Secure mode"));
            m_exLicenses.Add(99, tr("Audio disabled"));
            m_exLicenses.Add(100, tr("Third party serial protocol"));
            m_exLicenses.Add(101, tr("Local storage disabled"));
            m_exLicenses.Add(105, tr("Full debug"));
            m_exLicenses.Add(106, tr("Allow developer firmware"));
            m_exLicenses.Add(107, tr("WLAN disabled"));
            m_exLicenses.Add(108, tr("NTCIP over serial"));
            m_exLicenses.Add(109, tr("Allow downscaling"));
            m_exLicenses.Add(110, tr("IVA - Man over board"));
            m_exLicenses.Add(113, tr("Camera Trainer"));
            m_exLicenses.Add(114, tr("Special basemode license"));
            m_exLicenses.Add(115, tr("Password enforcement disabled"));
            m_exLicenses.Add(116, tr("AWS iSCSI"));
            m_exLicenses.Add(117, tr("Long term reference disabled"));
            m_exLicenses.Add(121, tr("Amazon services"));
            m_exLicenses.Add(123, tr("Disable IP on conflict"));
            m_exLicenses.Add(124, tr("Instore Analytics"));
            m_exLicenses.Add(125, tr("IVA Pro Traffic"));
            m_exLicenses.Add(126, tr("RAW FIR Image"));
            m_exLicenses.Add(127, tr("Ubuntu vanilla mode"));
            m_exLicenses.Add(129, tr("Experimental IVA"));
            m_exLicenses.Add(131, tr("Enable Onvif advance security service"));
            m_exLicenses.Add(132, tr("IVA Pro Intelligent Tracking"));
            m_exLicenses.Add(133, tr("Blurring"));
            m_exLicenses.Add(134, tr("Allow Firmware and Operating System downgrade"));
            m_exLicenses.Add(135, tr("Force external microphone"));
            m_exLicenses.Add(136, tr("IVA Pro Visual Gun Detection"));
            m_exLicenses.Add(138, tr("IVA Pro License Plate"));
            m_exLicenses.Add(139, tr("IVA Pro Vehicle Make Model"));
            m_exLicenses.Add(140, tr("IVA Pro Dangerous Goods Signs"));
            m_exLicenses.Add(141, tr("IVA Pro License Plate + Make Model"));
            m_exLicenses.Add(142, tr("IVA Pro Personal Protective Equipment"));
            m_exLicenses.Add(143, tr("Low power mode"));
            m_exLicenses.Add(144, tr("IVA Pro Appearance"));
            m_exLicenses.Add(145, tr("Direct to cloud"));
            m_exLicenses.Add(147, tr("Gun detection cloud verification"));
            m_exLicenses.Add(148, tr("Revert secure by default"));
            m_exLicenses.Add(149, tr("IVA Pro Context"));
            m_exLicenses.Add(150, tr("Allow unsigned OCI containers"));
            m_exLicenses.Add(151, tr("Eagle Eye Networks Connector"));
            m_exLicenses.Add(156, tr("IVA Pro Tunnel"));
            m_exLicenses.Add(157, tr("IVA Pro Context Edge"));
            m_exLicenses.Add(384, tr("Full debug"));
            m_exLicenses.Add(385, tr("Allow developer firmware"));
            m_exLicenses.Add(386, tr("Factory tester"));
            m_exLicenses.Add(387, tr("Verify V3 license key"));
            m_exLicenses.Add(388, tr("Allow app developer mode"));
            m_exLicenses.Add(389, tr("Persistent logging"));
            m_exLicenses.Add(390, tr("IAA Gunshot Detector"));
            m_exLicenses.Add(391, tr("IAA Graffiti Detector"));
        }
        /// <summary>
        /// Gives the display name for a licence id, or an empty string for an id not in the table,
        /// for example 3.
        /// </summary>
        public static string GetLicenseNameHardcoded(int id)
        {
            if (m_exLicenses == null)
            {
                InitLicenses();
            }
            if (m_exLicenses.TryGetValue(id, out string ret))
            {
                return ret;
            }
            return string.Empty;
        }
        /// <summary>
        /// Looks up text in the "CBSLicensing" translation section; used for every user-facing
        /// string in this file.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("CBSLicensing", text);
        }

        /// <summary>
        /// Applies a batch of downloaded results: the device database gets the whole list first,
        /// then each item's system info and licence set are merged into memory and written to disk.
        /// </summary>
        public void Update(List<CBSUpdateItem> items)
        {
            DeviceDatabase.Update(items);
            foreach (var item in items)
            {
                if (item.SystemInfoFile != null)
                {
                    if (SystemInfoFiles.TryGetValue(item.SystemInfoFile.Fingerprint, out CBSSystemInfoFile existingSiFile))
                    {
                        // Comparing hashes avoids rewriting an unchanged file; only a new
                        // fingerprint or a changed hash causes a write.
                        if (item.SystemInfoFile.Hash != existingSiFile.Hash)
                        {
                            SystemInfoFiles[existingSiFile.Fingerprint] = item.SystemInfoFile;
                            WriteSystemInfo(item.SystemInfoFile);
                        }
                    }
                    else
                    {
                        SystemInfoFiles.Add(item.SystemInfoFile.Fingerprint, item.SystemInfoFile);
                        WriteSystemInfo(item.SystemInfoFile);
                    }

                }
                // Same rule as for system info; WriteLicensesCloud also backs up the file it
                // replaces.
                if (item.LicensesCloud != null)
                {
                    if (LicensesCloud.TryGetValue(item.LicensesCloud.Fingerprint, out CBSLicenses existingLicensesCloud))
                    {
                        if (item.LicensesCloud.Hash != existingLicensesCloud.Hash)
                        {
                            LicensesCloud[existingLicensesCloud.Fingerprint] = item.LicensesCloud;
                            WriteLicensesCloud(item.LicensesCloud);
                        }
                    }
                    else
                    {
                        LicensesCloud.Add(item.LicensesCloud.Fingerprint, item.LicensesCloud);
                        WriteLicensesCloud(item.LicensesCloud);
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the constructor's merge, this replaces the whole in-memory product list, so
        /// licence names missing from the new data disappear.
        /// </summary>
        public void UpdateAvailableProducts(Dictionary<string, List<CBSProduct>> availableProducts, HashSet<string> fingerprints, string availableProductsJson)
        {
            // The raw JSON is saved as given, so the next start-up parses the same data back
            // through ParseResponseGetAvailableProducts.
            WriteAvailableProducts(availableProductsJson);
            AvailableProducts.Clear();
            foreach (var pair in availableProducts)
            {
                AvailableProducts.Add(pair.Key, pair.Value);
            }
            // The fingerprint set is passed only to the database update; the in-memory products
            // are not filtered by it.
            AvailableProductsDatabase.Update(availableProducts, fingerprints);
        }


        /// <summary>
        /// File name is the fingerprint passed through EncodeIllegalChars; a write error is
        /// reported in a message box rather than thrown.
        /// </summary>
        public void WriteSystemInfo(CBSSystemInfoFile systeminfo)
        {
            string error;
            FileTools.WriteFile($"{CBSLicensingPath}\\{SystemInfoDir}\\{PathFileTools.EncodeIllegalChars(systeminfo.Fingerprint)}.json", systeminfo.JsonSource, out error);
            if (!string.IsNullOrEmpty(error))
            {
                TopMostMessageBox.Show(string.Format(tr("Error saving system info file {0}: \"{1}\""), systeminfo.Fingerprint, error), CBSLicensing.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Shared by the start-up read and WriteAvailableProducts so both use the same file.
        /// </summary>
        const string ProductsFileName = "products.json";
        public void WriteAvailableProducts(string availableProductsJson)
        {
            string error;
            FileTools.WriteFile($"{CBSLicensingPath}\\{AvailableProductsDir}\\{ProductsFileName}", availableProductsJson, out error);
            if (!string.IsNullOrEmpty(error))
            {
                TopMostMessageBox.Show(string.Format(tr("Error saving available products json file: \"{0}\""), error), CBSLicensing.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Before overwriting an existing licence file, copies it into the Backup subfolder with a
        /// timestamp down to ten-thousandths of a second.
        /// </summary>
        public void WriteLicensesCloud(CBSLicenses licenses)
        {
            string dir = $"{CBSLicensingPath}\\{LicensesCloudDir}";
            string encodedFilename = PathFileTools.EncodeIllegalChars(licenses.Fingerprint);
            string path = $"{dir}\\{encodedFilename}.json";
            if (File.Exists(path))
            {
                try
                {
                    // A failed copy, such as a name that already exists, is ignored so the new
                    // licences are still written.
                    File.Copy(path, $"{dir}\\{BackupDir}\\{encodedFilename}_{DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss.ffff")}.json");
                }
                catch
                {

                }
            }
            string error;
            // The saved content comes from GetJson, not from the text originally received.
            FileTools.WriteFile(path, licenses.GetJson(), out error);
            if (!string.IsNullOrEmpty(error))
            {
                TopMostMessageBox.Show(string.Format(tr("Error saving license file {0}: \"{1}\""), licenses.Fingerprint, error), CBSLicensing.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Stores the request id in RequestId.txt at the cache root; ReadRequestId reads it back.
        /// </summary>
        public void WriteRequestId(string requestId)
        {
            string error;
            FileTools.WriteFile($"{CBSLicensingPath}\\RequestId.txt", requestId, out error);
            if (!string.IsNullOrEmpty(error))
            {
                TopMostMessageBox.Show(tr("Error saving file \"RequestId.txt\""), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Re-reads the licence folder with ParseResponseGetLicenses, merging every file's entries
        /// with first key kept; any exception is shown to the user and the entries gathered so far
        /// are returned.
        /// </summary>
        public Dictionary<string, CBSLicenses> ReadLicenses()
        {
            Dictionary<string, CBSLicenses> ret = new Dictionary<string, CBSLicenses>();
            try
            {
                DirectoryInfo di = new DirectoryInfo(CBSLicensingPath + "\\" + LicensesCloudDir);
                FileInfo[] fileList = di.GetFiles("*.json");
                foreach (FileInfo fi in fileList)
                {
                    ReadResult readResult = FileTools.Read(fi.FullName);
                    if (string.IsNullOrEmpty(readResult.Error))
                    {
                        // Each file may yield several entries, since this parser returns a
                        // dictionary rather than a single licence set.
                        Dictionary<string, CBSLicenses> tmp = CBSLicensingJsonParser.ParseResponseGetLicenses(readResult.ContentString);
                        foreach (var item in tmp)
                        {
                            if (!ret.ContainsKey(item.Key))
                            {
                                ret.Add(item.Key, item.Value);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                TopMostMessageBox.Show(ex.Message, CBSLicensing.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return ret;
        }



        /// <summary>
        /// Returns an empty string when the file can't be read, for example before any request id
        /// has been saved.
        /// </summary>
        public string ReadRequestId()
        {
            ReadResult readResult = FileTools.Read($"{CBSLicensingPath}\\RequestId.txt");
            if (string.IsNullOrEmpty(readResult.Error))
            {
                return readResult.ContentString;
            }
            return string.Empty;
        }

        /// <summary>
        /// The single system info JSON is wrapped in square brackets so the body is sent as a
        /// one-element array.
        /// </summary>
        public void RequestAvailableProducts(CBSLicensingClient client, string systemInfoJson, object tag)
        {
            RequestPost(client, "/rest/swlicense/v1/availableProducts", "[" + systemInfoJson + "]", tag);
        }

        /// <summary>
        /// These calls pass only a path to the client, with no body; the response is handled
        /// wherever the client delivers results.
        /// </summary>
        public void RequestRequestID(CBSLicensingClient client)
        {
            client.RequestAsync(new ApiRequest("/rest/swlicense/v1/requestId"));
        }

        public void RequestActivations(CBSLicensingClient client, string activationJson)
        {
            RequestPost(client, "/rest/swlicense/v1/activations", activationJson);
        }

        /// <summary>
        /// The request id is appended to the path as a segment.
        /// </summary>
        public void RequestActivationsStatus(CBSLicensingClient client, string requestID)
        {
            client.RequestAsync(new ApiRequest("/rest/swlicense/v1/activations/" + requestID));
        }
        /// <summary>
        /// The fingerprints string is put into the query as given, so the caller must format it.
        /// </summary>
        public void RequestLicenses(CBSLicensingClient client, string fingerprints)
        {
            client.RequestAsync(new ApiRequest("/rest/swlicense/v1/licenses?fingerprints=" + fingerprints));
        }

        /// <summary>
        /// Encodes the JSON as UTF-8 and sends it as an application/json POST; the tag is handed to
        /// ApiRequest unchanged.
        /// </summary>
        private void RequestPost(CBSLicensingClient client, string apiCall, string json, object tag = null)
        {
            byte[] data = Encoding.UTF8.GetBytes(json);
            AdvStreamContent content = new AdvStreamContent(data, "application/json");
            content.HttpMethod = HttpMethod.Post;
            client.RequestAsync(new ApiRequest(apiCall, tag, content));
        }
    }
    /// <summary>
    /// One product offered for a licence name, with text fields defaulting to empty strings rather
    /// than null.
    /// </summary>
    public class CBSProduct
    {                           
        public string Id { get; set; } = "";
        public string PkId { get; set; } = "";
        public string Name { get; set; } = "";
        public string CTN { get; set; } = "";
        public string Description { get; set; } = "";
        public string Quantity { get; set; } = "";
        public bool AllowMultipleActivation
        {
            get;set;
        }
        public HashSet<string> AllowedFingerprints { get; set; } = new HashSet<string>();
        public Dictionary<string, string> Features { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Cached hash; empty means it hasn't been computed yet.
        /// </summary>
        private string m_sha = "";
        /// <summary>
        /// SHA-256 of GetJson, computed on first read and then cached, so it reflects the property
        /// values at that moment and is used to detect changed data.
        /// </summary>
        public string Hash
        {
            get
            {
                if (!string.IsNullOrEmpty(m_sha))
                {
                    return m_sha;
                }
                m_sha = Cryptography.ComputeSHA256(GetJson());
                return m_sha;
            }
        }

        /// <summary>
        /// Builds JSON by string concatenation: values go in between quotes as they are, except
        /// quantity, which is written unquoted as a number.
        /// </summary>
        public string GetJson()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"id\": \"" + Id + "\",\n");
            sb.Append("\"name\": \"" + Name + "\",\n");
            sb.Append("\"quantity\": " + Quantity + ",\n");
            // Lowercasing makes the bool text "True" or "False" into the JSON literals true and
            // false.
            sb.Append("\"allowMultipleActivation\": " + AllowMultipleActivation.ToString().ToLower()+",\n");
            sb.Append("\"ctn\": \"" + CTN + "\",\n");
            sb.Append("\"description\": \"" + Description + "\",\n");
            sb.Append("\"pkId\": \"" + PkId + "\",\n");
            sb.Append("\"allowedFingerprints\": [ "+ StringTools.ToCommaSeparatedItemsString(AllowedFingerprints,true) + "\n],\n");
            // Features become an array of name/description objects; the comma goes before every
            // item after the first, so two features give {…},{…}.
            sb.Append("\"features\": [\n");
            int itemCount = 0;
            foreach (var feature in Features)
            {
                if (itemCount > 0)
                {
                    sb.Append(",");
                }
                sb.Append("{\n\"name\": \"" + feature.Key + "\",\n");
                sb.Append("\"description\": \"" + feature.Value + "\"\n}");
                itemCount++;
            }
            sb.Append("]}");
            return sb.ToString();
        }

    }
    /// <summary>
    /// Collects which products to activate on which device and renders the request body; call Init
    /// before Add, because the licence manager starts empty and returns no products until then.
    /// </summary>
    public class CBSActivationsRequest
    {
        /// <summary>
        /// Pairs a product with how many units of it are still unassigned during the current
        /// request.
        /// </summary>
        public class LicenseManagerItem
        {
            public CBSProduct Product { get; set; }
            public int Quantity { get; set; }

            public LicenseManagerItem(CBSProduct product)
            {
                Product = product;
                // Starts the count at the product's own quantity, converted from text.
                Quantity = GuardedConvert.ToInt32(product.Quantity);
            }
        }

        /// <summary>
        /// Hands out product units per licence name and fingerprint, decrementing counts so one
        /// product can't be given out more times than its quantity.
        /// </summary>
        public class LicenseManager
        {
            private Dictionary<string, List<LicenseManagerItem>> Items = new Dictionary<string, List<LicenseManagerItem>>();
            /// <summary>
            /// Rebuilds the counts from the shared AvailableProducts, so units given out before are
            /// available again.
            /// </summary>
            public void Init()
            {
                Items.Clear();
                foreach (var pair in CBSLicensing.Instance.AvailableProducts)
                {
                    List<LicenseManagerItem> list = new List<LicenseManagerItem>();
                    Items.Add(pair.Key, list);
                    foreach (var prod in pair.Value)
                    {
                        list.Add(new LicenseManagerItem(prod));
                    }
                }
            }

            /// <summary>
            /// Takes the first product under the licence name that allows the fingerprint and has
            /// units left, and uses one unit; for example, a quantity of "2" lets two calls succeed
            /// and the third returns null.
            /// </summary>
            public CBSProduct GetProduct(string licName, string fingerprint)
            {
                if (!Items.TryGetValue(licName, out List<LicenseManagerItem> value))
                {
                    return null;
                }
                foreach (var item in value)
                {
                    if (item.Product.AllowedFingerprints.Contains(fingerprint) &&
                        item.Quantity > 0)
                    {
                        item.Quantity -= 1;
                        return item.Product;
                    }
                }
                return null;
            }

        }


        /// <summary>
        /// Holds remaining quantities across Add calls until the next Init.
        /// </summary>
        private LicenseManager m_licenseManager = new LicenseManager();
        public string RequestId { get; set; } = "";
        public Dictionary<CBSSystemInfoFile, List<CBSProduct>> Activations { get; set; } = new Dictionary<CBSSystemInfoFile, List<CBSProduct>>();

        /// <summary>
        /// Clears the request id and all planned activations and resets product counts, ready for a
        /// new request.
        /// </summary>
        public void Init()
        {
            RequestId = "";
            Activations.Clear();
            m_licenseManager.Init();
        }

        /// <summary>
        /// Does nothing when the fingerprint has no cached system info or no unit of the product is
        /// left; otherwise adds the product under that device's system info.
        /// </summary>
        public void Add(string licName, string fingerprint)
        {
            if (!CBSLicensing.Instance.SystemInfoFiles.TryGetValue(fingerprint, out CBSSystemInfoFile siFile))
            {
                return;
            }
            CBSProduct prod = m_licenseManager.GetProduct(licName, fingerprint);
            if (prod == null)
            {
                return;
            }
            // Activations are grouped by the system info object, creating the list on first use.
            if (!Activations.TryGetValue(siFile, out List<CBSProduct> prodList))
            {
                prodList = new List<CBSProduct>();
                Activations.Add(siFile, prodList);
            }
            prodList.Add(prod);


        }
        /// <summary>
        /// Each device becomes one activation entry carrying its raw system info JSON, and each
        /// assigned product is listed with quantity 1, so a product added twice for a device
        /// appears twice.
        /// </summary>
        public string ToJson()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{ \"requestId\": \"" + RequestId + "\", \"activations\": [");
            int itemCount = 0;
            foreach (var activation in Activations)
            {
                if (itemCount > 0)
                {
                    sb.Append(",");
                }
                itemCount++;

                // JsonSource is inserted unquoted, so it must already be a JSON object.
                sb.Append("{ \"systemInfo\": " + activation.Key.JsonSource);
                sb.Append(", \"installationSite\": \"Configuration Manager\",\"comment\": null, ");
                sb.Append("\"products\": [");
                int itemCount2 = 0;
                foreach (var product in activation.Value)
                {
                    if (itemCount2 > 0)
                    {
                        sb.Append(",");
                    }
                    itemCount2++;
                    sb.Append("{");
                    sb.Append("\"id\": \"" + product.Id + "\",");
                    sb.Append("\"pkId\": \"" + product.PkId + "\",");
                    sb.Append("\"name\": \"" + product.Name + "\",");
                    sb.Append("\"quantity\": 1");
                    sb.Append("}");
                }
                sb.Append("]");

                sb.Append("}");

            }
            sb.Append("] }");
            return sb.ToString();

        }


    }
    /// <summary>
    /// Progress of an activation request as reported back, with counts and per-fingerprint
    /// failures.
    /// </summary>
    public class CBSActivationsResponse
    {
        public enum StatusEn
        {
            None = 0,
            Requested =1,
            Pending=2,
            InProgress=3,
            Done=4
        }
        public StatusEn Status { get; set; }
        /// <summary>
        /// Translated text for the status; None and any unlisted value give an empty string.
        /// </summary>
        public string StatusString
        {
            get
            {
                switch (Status)
                {
                    case StatusEn.Requested:
                        return CBSLicensing.tr("Requested");
                    case StatusEn.Pending:
                        return CBSLicensing.tr("Pending");
                    case StatusEn.InProgress:
                        return CBSLicensing.tr("In progress");
                    case StatusEn.Done:
                        return CBSLicensing.tr("Done");
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Counts of fingerprints in the request and of those already handled.
        /// </summary>
        public int FingerprintsRequested { get; set; }
        public int FingerprintsProcessed { get; set; }

        /// <summary>
        /// Failures stored as string pairs, keyed as the parser fills them.
        /// </summary>
        public Dictionary<string, string> FingerprintActivationFailed { get; set; }
    }

}
