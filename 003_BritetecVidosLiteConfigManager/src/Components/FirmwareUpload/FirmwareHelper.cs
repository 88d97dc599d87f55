/*
 * Decides whether a device can take a firmware upload and builds the list of firmware files to
 * offer it. FirmwareHelper opens each firmware file path through FirmwareFileRcpp and files every
 * header with a known platform into m_firmwareByPlatform, grouped by version. Each file becomes a
 * Firmware object, which pairs a path with an optional header. IsPossibleFirmwareUpload runs the
 * device checks and, for CPPx cameras, calls CheckFirmwareFiles to keep only versions above the
 * current and minimum version. It also enforces the intermediate versions required by the
 * dependency JSON. InitFirmwareList fills an IFirmwareUpdate through TryGetMatchingFirmwares, or
 * falls back to every file with a version taken from its file name.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using DevComponents.DotNetBar;

using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;

using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;

using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.Components.FirmwareUpload
{
    /// <summary>
    /// Holds a short status text plus an optional tooltip. Both start as empty strings, so callers
    /// can read them even when no check set them.
    /// </summary>
    internal class Message
    {
        public string Short { get; set; }
        public string ToolTip { get; set; }

        public Message()
        {
            Short = string.Empty;
            ToolTip = string.Empty;
        }
    }

    /// <summary>
    /// A firmware file path, optionally tied to one header inside that file. A null header marks
    /// the file as a whole-file image without product/variant filtering.
    /// </summary>
    internal class Firmware
    {
        public string Path { get; private set; }

        private Header m_header;

        public bool HasHeader => m_header != null;

        public TargetFile TargetFile
        {
            get
            {
                // A usable slice needs a header with a non-negative start and a positive length.
                // Anything else falls back to the whole-file form (-1, 0), the same form that
                // InitFirmwareList uses for its file-name fallback.
                if (m_header != null && m_header.StartPosition >= 0 && m_header.LengthWithHeader > 0)
                {
                    return new TargetFile(Path, m_header.Version, m_header.Platform, m_header.StartPosition, m_header.LengthWithHeader);
                }
                else
                {
                    return new TargetFile(Path, -1, 0);
                }
            }
        }

        public Firmware(string path, Header header)
        {
            Path = path;
            m_header = header;
        }

        public bool IsSuitableFor(uint productId, uint variantId)
        {
            if (m_header == null)
            {
                // Without a header there is nothing to check against, so the firmware counts as
                // suitable for every product and variant.
                return true;
            }
            return m_header.IsSuitableFor(productId, variantId);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is Firmware))
            {
                return false;
            }

            Firmware other = (Firmware)obj;

            // Paths compare case-insensitively. Two objects are then equal if both lack a header,
            // or if both headers share the same start position and length. This is what lets
            // ConfigurePlatformLookup skip duplicates through List.Contains.
            if (!string.Equals(this.Path, other.Path, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (this.m_header == null && other.m_header == null)
            {
                return true;
            }
            if (this.m_header == null || other.m_header == null)
            {
                return false;
            }

            return this.m_header.StartPosition == other.m_header.StartPosition &&
                   this.m_header.LengthWithHeader == other.m_header.LengthWithHeader;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                // The hash uses the lower-cased path to match the case-insensitive Equals. It
                // leaves out LengthWithHeader, which still keeps equal objects on equal hashes,
                // because equal objects always share start position and path.
                hash = hash * 23 + (Path?.ToLowerInvariant().GetHashCode() ?? 0);
                hash = hash * 23 + (m_header?.StartPosition.GetHashCode() ?? 0);
                return hash;
            }
        }
    }

    /// <summary>
    /// Owns the set of known firmware paths and the platform/version index built from them, and
    /// answers the upload checks against that index.
    /// </summary>
    public class FirmwareHelper
    {
        /// <summary>
        /// The reasons are combined with |= across versions in CheckFirmwareFiles. If both occur,
        /// the value is 3, matches neither single reason, and leads to the generic message.
        /// </summary>
        private enum ExcludeReason { None = 0, LowerThanCurrent = 1, LowerThanMinimum = 2 };

        #region variables

        private string[] m_firmwareFiles;

        /// <summary>
        /// The dependency file is parsed in the field initializer, which runs on every
        /// construction. A missing file or invalid JSON therefore makes the constructor throw
        /// (FileNotFoundException or InvalidOperationException).
        /// </summary>
        private FirmwareDependencies m_dependencies = FirmwareDependencyParser.ParseFromFile(System.IO.Path.Combine(Config.GetConfPathAppRoot(), "firmware-depedencies.json"));

        /// <summary>
        /// Maps each platform to versions sorted ascending, and each version to the firmware files
        /// or file slices that carry it. Only ConfigurePlatformLookup adds to it.
        /// </summary>
        Dictionary<FirmwarePlatform, SortedList<Version, List<Firmware>>> m_firmwareByPlatform = new Dictionary<FirmwarePlatform, SortedList<Version, List<Firmware>>>();

        #endregion

        #region properties

        internal bool HasFirmwares => m_firmwareFiles != null && m_firmwareFiles.Length > 0;

        #endregion

        #region methods


        /// <summary>
        /// Translates UI text under the "FirmwareUploadDialog" context. Every user-facing message
        /// in this class goes through here, except the literal "Not supported".
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("FirmwareUploadDialog", text);
        }

        public FirmwareHelper(string[] firmwarePaths)
        {
            // Starting from an empty array lets AddFirmwareFiles treat the initial paths like any
            // later addition.
            m_firmwareFiles = new string[0];
            AddFirmwareFiles(firmwarePaths);
        }

        internal void AddFirmwareFiles(params string[] firmwarePaths)
        {
            if (firmwarePaths == null || firmwarePaths.Length == 0)
            {
                return;
            }

            var existingFirmwareFiles = m_firmwareFiles ?? new string[0];
            // Blank entries are dropped and duplicates removed case-insensitively, both within the
            // input and against the known files. Example: existing {"a.fw"}, input {"A.FW",
            // "b.fw", "b.fw", " "} leaves only {"b.fw"}.
            var newFirmwarePaths = firmwarePaths.Where(path => !string.IsNullOrWhiteSpace(path)).Distinct(System.StringComparer.OrdinalIgnoreCase).Where(path => !existingFirmwareFiles.Contains(path, System.StringComparer.OrdinalIgnoreCase)).ToArray();
            if (newFirmwarePaths.Length == 0)
            {
                return;
            }

            m_firmwareFiles = existingFirmwareFiles.Concat(newFirmwarePaths).ToArray();
            // Only the newly added paths are opened and indexed, so files already known are never
            // read twice.
            ConfigurePlatformLookup(newFirmwarePaths);
        }

        private void ConfigurePlatformLookup(string[] paths)
        {
            if (paths == null)
            {
                return; 
            }

            // Each file is opened and its headers are visited in order. The isIntermediate flag is
            // per file and, once set, stays set for every later header of that file.
            foreach (var path in paths.Where(path => !string.IsNullOrWhiteSpace(path)))
            {
                var isIntermediate = false;
                var rcf = new FirmwareFileRcpp(path);
                foreach (var header in rcf.Headers)
                {
                    var platform = header.Platform;
                    if (header.Platform == FirmwarePlatform.Unknown)
                    {
                        // For a stacked file, all headers after the first are inspected. The file
                        // counts as intermediate if any of them has a SigKeyId other than 2, if
                        // they all share one platform, or if there are exactly two headers in
                        // total.
                        if (header.Target == UploadTarget.UPLOAD_TARGET_STACKED_FILE)
                        {
                            var otherHeaders = rcf.Headers.Skip(1);
                            if (otherHeaders.Any(h => h.SigKeyId != 2u))
                            {
                                isIntermediate = true;
                            }
                            var platforms = otherHeaders.Select(h => h.Platform).Distinct();
                            if (platforms.Count() == 1)
                            {
                                isIntermediate = true; // only valid Platform is intermediate
                            }
                            if (rcf.Headers.Count == 2)
                            {
                                isIntermediate = true; // intermediate with top-header only (has not been observed but possible)
                            }
                        }
                        else
                        {
                            isIntermediate = true;
                        }
                        // Headers with an unknown platform are never indexed; they only influence
                        // isIntermediate for the headers that follow.
                        continue;
                    }
                    else
                    {
                        if (platform == FirmwarePlatform.CPP6 || platform == FirmwarePlatform.CPP6E)
                        {
                            // Headers of the CPP6 and CPP6E platforms always mark the file as
                            // intermediate.
                            isIntermediate = true;
                        }
                        
                        // Add to main platform list
                        if (!m_firmwareByPlatform.ContainsKey(platform))
                        {
                            m_firmwareByPlatform[platform] = new SortedList<Version, List<Firmware>>();
                        }
                        if (!m_firmwareByPlatform[platform].ContainsKey(header.Version))
                        {
                            m_firmwareByPlatform[platform].Add(header.Version, new List<Firmware>());
                        }

                        // Intermediate files are stored without a header. Their TargetFile is then
                        // the whole file and IsSuitableFor always passes. Equality then depends on
                        // the path alone, so a second header of the same file at the same version
                        // is not added again.
                        var firmware = new Firmware(path, isIntermediate == true ? null : header); 
                        if (!m_firmwareByPlatform[platform][header.Version].Contains(firmware))
                        {
                            m_firmwareByPlatform[platform][header.Version].Add(firmware);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Runs the checks in order and returns false at the first failure, with message explaining
        /// it. Passing all of them, or skipping the firmware checks when they do not apply, returns
        /// true with an empty message.
        /// </summary>
        internal bool IsPossibleFirmwareUpload(bool checkFirmwareCompatibility, IDevice device, Version minFwVersion, out Message message)
        {
            message = new Message();

            if (device == null || device.URL == null || device.URL.IpAddress == "192.168.0.1")
            {
                message.Short = tr("Invalid IP address.");
                return false;
            }

            if (device.Type == DeviceType.Unknown)
            {
                message.Short = tr("Unknown type");
                return false;
            }

            switch (device.DeviceClassType)
            { 
                case DeviceClassType.Divar:
                case DeviceClassType.DiBos:
                case DeviceClassType.Bvms:
                    message.Short = tr("Device not supported");
                    return false;
                case DeviceClassType.DivarAN3k5k:
                    var dtype = device.Type;
                    if ((dtype == DeviceType.DinionIpFlex7k) ||
                        (dtype == DeviceType.DinionIpFlex7kDtp) ||
                        (dtype == DeviceType.DinionIpFlex7k12Mp360Dt) ||
                        (dtype == DeviceType.DinionIpFlex7k9Mp360Dt)
                        || (dtype == DeviceType.Flexidome5100i)
                        || (dtype == DeviceType.Autodome7000i50hz)
                        || (dtype == DeviceType.Autodome7000i60hz))
                    { // exceptions
                        // These device types are the only DivarAN3k5k types that continue to the
                        // remaining checks. Every other type in that class is reported as not
                        // supported.
                        break;
                    }
                    message.Short = tr("Device not supported");
                    return false;
                default:
                    break;
            }

            if (device.Status == DeviceStatus.Unreachable)
            {
                // An unreachable device gets one ping attempt first, so the status check below can
                // see a refreshed status.
                device.Ping(PingProtocolEn.Default, null);
            }
            if (device.Status != DeviceStatus.Authenticated)
            {
                message.Short = tr("Invalid authentication");
                return false;
            }

            if (device.Type == DeviceType.OnvifCamera && device.OnvifDeviceClass != null &&
                device.OnvifDeviceClass.OnvifDeviceInfo != null && !device.OnvifDeviceClass.OnvifDeviceInfo.HttpFirmwareUpgrade)
            {
                message.Short = "Not supported";
                message.ToolTip = tr("Firmware upgrade not supported by device");
                return false;
            }

            if (device.RcppDeviceClass != null && device.TypeInfo.IsCPPxCamera && checkFirmwareCompatibility)
            {
                // CheckFirmwareFiles returns only versions above both the current and the minimum
                // version, after product/variant and thermal filtering. The intermediate check
                // below searches only among those.
                if (!CheckFirmwareFiles(device, minFwVersion, out message, out FirmwarePlatform platform, out Version currentVersion, out var cppFwFiles))
                {
                    return false;
                }

                // check intermediate versions required 
                if (m_dependencies != null && m_dependencies.TryGetValue(platform, out var platformFw))
                {
                    foreach (var required in platformFw.Intermediate)
                    {
                        // Example: current 7.10.0 and required 7.80. Since 7.80 > 7.10.0, some
                        // candidate with major 7 and minor 80, such as 7.80.0098, must be present,
                        // or the upload is refused and the tooltip names 7.80.
                        if (required > currentVersion)
                        {
                            // current version older then required, so we need at least one intermediate version
                            if (cppFwFiles.Select(kvp => kvp.Key).Count(provided => provided.Major == required.Major && provided.Minor == required.Minor) == 0)
                            {
                                message.Short = tr("Intermediate firmware required");
                                message.ToolTip = string.Format(tr("Intermediate firmware version {0} update to required"), required.ToString());
                                return false;
                            }
                        }
                    }
                }

            }

            return true;
        }

        /// <summary>
        /// Tries the compatibility-aware selection first. update.FirmwareFiles is only replaced
        /// when that selection succeeds, so a failure keeps whatever list the update already holds.
        /// </summary>
        public void InitFirmwareList(IDevice device, IFirmwareUpdate update, Boolean checkFirmwareCompatibility)
        {
            var platform = device.GetFirmwarePlatform();
            if (device.RcppDeviceClass != null && m_firmwareByPlatform.TryGetValue(platform, out var allFirmwares))
            {
                if (TryGetMatchingFirmwares(device.RcppDeviceClass, checkFirmwareCompatibility, update.MinVersion, platform, allFirmwares, out SortedList<Version, TargetFile> firmwares))
                {
                    update.FirmwareFiles = firmwares;
                }
            }

            // Fallback when nothing was selected: every known file is listed whole, in the order
            // files were added, with its version taken from the file name.
            if (update.FirmwareFiles.Count == 0)
            {
                for (int i = 0; i < m_firmwareFiles.Count(); i++)
                {
                    string path = m_firmwareFiles[i];
                    var version = ExtractVersionFromFileName(System.IO.Path.GetFileNameWithoutExtension(path), platform);
                    if (version == null)
                    {
                        // A file without a usable version in its name gets 0.0.i, with i its
                        // position in m_firmwareFiles. This keeps those keys distinct from each
                        // other; the third file, for example, becomes 0.0.2.
                        version = new Version(0, 0, i);
                    }
                    if (update.FirmwareFiles.ContainsKey(version))
                    {
                        // Two files whose names yield the same version abort the whole list with
                        // an exception instead of silently dropping one.
                        throw new Exception($"Duplicate firmware version {version.ToString()} detected for file {path}. Please ensure unique versions for each firmware file.");
                    }
                    update.FirmwareFiles.Add(version, new TargetFile(path, -1, 0));
                }
            }
        }

        private bool CheckFirmwareFiles(IDevice device, Version minFirmwareVersion, out Message message, out FirmwarePlatform platform, out Version currentFirmwareVersion, out SortedDictionary<Version, List<Firmware>> firmwareFiles)
        {
            message = new Message();
            firmwareFiles = new SortedDictionary<Version, List<Firmware>>();
            currentFirmwareVersion = null;
            platform = device.GetFirmwarePlatform();

            // The device's human-readable software version must parse as a Version. Otherwise no
            // comparison is possible and the device is rejected with the raw text in the tooltip.
            if (!Version.TryParse(device.RcppDeviceClass.SWVersionHR, out currentFirmwareVersion))
            {
                message.Short = tr("Invalid firmware version");
                message.ToolTip = string.Format(tr("Current device firmware {0} cannot be correctly interpreted."), device.RcppDeviceClass.SWVersionHR);
                return false;
            }

            if (!m_firmwareByPlatform.TryGetValue(platform, out SortedList<Version, List<Firmware>> cppFwFiles) || cppFwFiles.Count == 0)
            {
                message.Short = tr("No updates detected");
                message.ToolTip = string.Format(tr("Firmware files for the device platform {0} not found"), device.TypeInfo.PlatformSubType);
                return false;
            }

            // A device counts as thermal if its feature set has the Thermal flag or its type name
            // contains "THERMAL" in any letter case.
            var isThermal = device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Thermal);
            isThermal |= device.TypeInfo.Name.IndexOf("THERMAL", StringComparison.OrdinalIgnoreCase) >= 0;

            ExcludeReason exclude = ExcludeReason.None;
            var hasProductVariantID = TryGetProductVariantID(device, out uint productID, out uint variantID);
            foreach (var kvp in cppFwFiles)
            {
                // firmware checking
                var firmwareVersionMajorMinor = new Version(kvp.Key.Major, kvp.Key.Minor);
                // Only the major and minor parts of a file version are compared with the minimum.
                // The full version is compared with the current firmware, and a version equal to
                // the current one is excluded as well.
                if (minFirmwareVersion != null && firmwareVersionMajorMinor < minFirmwareVersion)
                {
                    exclude |= ExcludeReason.LowerThanMinimum;
                }
                else if (kvp.Key <= currentFirmwareVersion)
                {
                    exclude |= ExcludeReason.LowerThanCurrent;
                }
                else
                {
                    var cppFwFileNames = new List<Firmware>();
                    foreach (Firmware cppFwFile in kvp.Value)
                    {
                        // Product/variant filtering applies only when the device reported its IDs.
                        // Firmware without a header always passes it.
                        if (hasProductVariantID && !cppFwFile.IsSuitableFor(productID, variantID))
                        {
                            continue; 
                        }
                        // Innotrace Thermal firmware exclusion
                        if (!isThermal)
                        {
                            var fileNameFirmware = Path.GetFileNameWithoutExtension(cppFwFile.Path);
                            if (fileNameFirmware.IndexOf("THERMAL", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                continue;
                            }
                        }
                        cppFwFileNames.Add(cppFwFile);
                    }
                    // A version is kept only if at least one file survives the filters, so
                    // firmwareFiles never holds an empty list.
                    if (cppFwFileNames.Count > 0)
                    {
                        firmwareFiles.Add(kvp.Key, cppFwFileNames);
                    }
                }
            }

            if (firmwareFiles.Count() == 0)
            {
                // The message reports why nothing remained. It names a specific reason only when
                // exactly one exclusion reason was recorded; otherwise it uses the generic
                // platform message.
                if (exclude == ExcludeReason.LowerThanCurrent)
                {
                    message.Short = tr("No updates detected");
                    message.ToolTip = string.Format(tr("No firmware update found greater than current version {0}."), currentFirmwareVersion.ToString());
                }
                else if (exclude == ExcludeReason.LowerThanMinimum)
                {
                    message.Short = tr("No updates detected");
                    message.ToolTip = string.Format(tr("No firmware update found greater than minimum required version {0}."), minFirmwareVersion.ToString());
                }
                else
                {
                    message.Short = tr("No updates detected");
                    message.ToolTip = string.Format(tr("No suitable firmware update found for the device platform {0}. Firmware verification may be disabled if the input is known to be valid."), device.TypeInfo.PlatformSubType);
                }
                return false;
            }

            return true;
        }

        private bool TryGetProductVariantID(IDevice device, out uint productID, out uint variantID)
        {
            productID = (uint)0;
            variantID = (uint)0;

            // The IDs come from the CONF_DEVICE_TYPE_IDS value. The product ID is read at offset 0
            // and the variant ID at offset 4, and only a byte array of at least 12 bytes is
            // accepted. Otherwise both stay 0 and false is returned.
            RcpPlusValue rcpPlusValue = device.GetDeviceValue(RcppOpCodes.CONF_DEVICE_TYPE_IDS);
            if (rcpPlusValue != null)
            {
                var bytes = rcpPlusValue.GetByteArray(0);
                if (bytes != null && bytes.Length >= 12)
                {
                    productID = ConvertArray.ToUInt32(bytes, 0);
                    variantID = ConvertArray.ToUInt32(bytes, 4);
                    return true;
                }
            }
            return false;
        }

        private bool TryGetMatchingFirmwares(
            RcppDevice device,
            Boolean checkFirmwareCompatibility,
            Version minFirmwareVersion,
            FirmwarePlatform platform,
            SortedList<Version, List<Firmware>> allFirmwares,
            out SortedList<Version, TargetFile> firmwares)
        {
            firmwares = new SortedList<Version, TargetFile>();

            if (checkFirmwareCompatibility && device != null && device.TypeInfo.IsCPPxCamera)
            {

                // The platform parameter is replaced by the one CheckFirmwareFiles reads from the
                // device. The candidates are already filtered against current, minimum,
                // product/variant and thermal rules.
                if (!CheckFirmwareFiles(device, minFirmwareVersion, out Message message, out platform, out Version currentVersion, out var cppFwFiles))
                {
                    return false;
                }

                bool ourResult = TryGetProductVariantID(device, out uint productID, out uint variantID);

                // check intermediate versions required 
                if (m_dependencies != null && m_dependencies.TryGetValue(platform, out var platformFw))
                {
                    foreach (var required in platformFw.Intermediate)
                    {
                        if (required > currentVersion)
                        {
                            bool matchFound = false;
                            // Candidates are in ascending order, so each required intermediate
                            // takes the lowest candidate with the same major and minor, using that
                            // version's first file. If any required step has no match, the whole
                            // selection fails.
                            foreach (var firmwareVersion in cppFwFiles)
                            {
                                if (firmwareVersion.Key.Major == required.Major && firmwareVersion.Key.Minor == required.Minor)
                                {
                                    var firmwareFile = firmwareVersion.Value.FirstOrDefault();
                                    firmwares.Add(firmwareVersion.Key, firmwareFile.TargetFile);
                                    matchFound = true;
                                    break;
                                }
                            }
                            if (!matchFound)
                            {
                                return false;
                            }
                        }
                    }
                }
                // Get the first firmware path instead of the entire list
                var highestVersion = cppFwFiles.LastOrDefault();
                if (highestVersion.Value != null && !firmwares.ContainsKey(highestVersion.Key))
                {
                    var firmwareFile = highestVersion.Value.FirstOrDefault();
                    firmwares.Add(highestVersion.Key, firmwareFile.TargetFile);
                }
            }
            else
            {
                // Without the compatibility check, or for devices that are not CPPx cameras, every
                // indexed version of the platform is offered through the first file stored for it.
                foreach (KeyValuePair<Version, List<Firmware>> kvp in allFirmwares)
                {
                    var firmwareFile = kvp.Value.FirstOrDefault(); 
                    firmwares.Add(kvp.Key, firmwareFile.TargetFile);
                }
            }
            return true;
        }

        /// <summary>
        /// Matches two to four number groups separated by '.', '_' or '-'. The first group has one
        /// or two digits and the later groups up to four. The look-behind stops a match from
        /// starting in the middle of a longer number.
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex versionRegex = new System.Text.RegularExpressions.Regex(@"(?<!\d)(\d{1,2}([._-]\d{1,4}){2,3})", System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// Matches a case-insensitive "CPP" prefix at the start of the name, with a one- or
        /// two-digit major, an optional minor after '.' or '_', and then the end of the name or a
        /// separator.
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex platformRegex = new System.Text.RegularExpressions.Regex(@"(?i)^CPP(?<major>\d{1,2})(?:[._](?<minor>\d{1,2}))?(?=$|[_\-.])", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// A platform prefix that names a different platform yields null, so the caller falls back
        /// to its positional version. A name without a prefix is accepted for any platform.
        /// Example: "update_7.80.0098" has no prefix, and its one match becomes Version 7.80.98.
        /// </summary>
        public static Version ExtractVersionFromFileName(string fileName, FirmwarePlatform platform)
        {
            var platformMatch = platformRegex.Match(fileName);
            if (platformMatch.Success && !IsMatchingFirmwarePlatform(platformMatch, platform))
            {
                return null;
            }

            var versionMatches = versionRegex.Matches(fileName);

            if (versionMatches.Count > 0)
            {
                // Take the last version found (most likely to be the actual version)
                var lastMatch = versionMatches.Cast<System.Text.RegularExpressions.Match>().LastOrDefault();
                // Convert _ to . for consistency
                var versionString = lastMatch.Groups[1].Value.Replace('_', '.').Replace('-', '.');

                if (Version.TryParse(versionString, out Version version))
                {
                    return version;
                }
            }
            return null;
        }

        private static bool IsMatchingFirmwarePlatform(System.Text.RegularExpressions.Match platformMatch, FirmwarePlatform platform)
        {
            if (!int.TryParse(platformMatch.Groups["major"].Value, out int major))
            {
                return false;
            }

            var minorGroup = platformMatch.Groups["minor"];
            int minor = 0;
            // The minor only counts if its group matched and parsed. Without it, minor stays 0 and
            // hasMinor is false.
            bool hasMinor = minorGroup.Success && int.TryParse(minorGroup.Value, out minor);

            switch (major)
            {
                case 7:
                    // Major 7 maps to CPP7 without a minor and to CPP7_3 only with minor 3. Any
                    // other minor, such as "CPP7.1", matches no platform.
                    return (!hasMinor && platform == FirmwarePlatform.CPP7) ||
                           (hasMinor && minor == 3 && platform == FirmwarePlatform.CPP7_3);
                case 14:
                    if (!hasMinor)
                    {
                        // A bare "CPP14" prefix is accepted for every listed CPP14 variant. With
                        // minor 1, 2 or 3, only the corresponding variant matches.
                        return platform == FirmwarePlatform.CPP14_1 || platform == FirmwarePlatform.CPP14_2 || platform == FirmwarePlatform.CPP14_3 || platform == FirmwarePlatform.CPP14_M;
                    }
                    return (minor == 1 && platform == FirmwarePlatform.CPP14_1) ||
                           (minor == 2 && platform == FirmwarePlatform.CPP14_2) ||
                           (minor == 3 && platform == FirmwarePlatform.CPP14_3);
                case 15:
                    return !hasMinor && platform == FirmwarePlatform.CPP15;
                case 16:
                    return !hasMinor && platform == FirmwarePlatform.CPP16;
                case 3:
                    return !hasMinor && platform == FirmwarePlatform.CPP3;
                case 4:
                    return !hasMinor && platform == FirmwarePlatform.CPP4;
                case 5:
                    return !hasMinor && platform == FirmwarePlatform.CPP5;
                case 6:
                    return !hasMinor && platform == FirmwarePlatform.CPP6;
                // The other listed majors match their platform only without a minor. Any unlisted
                // major, such as 13, never matches, so ExtractVersionFromFileName returns null for
                // it.
                default:
                    return false;
            }
        }
        #endregion
    }
}
