/*
 * Reads a JSON document that describes firmware dependencies for each platform and turns it into a
 * FirmwareDependencies map keyed by FirmwarePlatform. ParseFromFile checks that the file exists
 * and reads its text. ParseFromJson walks the top-level object, where each property is one
 * platform, and fills its "files" version map and its "intermediate" version list.
 * ParseFilesElement builds the map from version to file names. Keys or versions that cannot be
 * parsed are logged and skipped rather than aborting the parse.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;

using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.Components.FirmwareUpload
{
    /// <summary>
    /// Lightweight JSON parser for firmware dependency structure
    /// </summary>
    public class FirmwareDependencyParser
    {
        /// <summary>
        /// Parse firmware dependency JSON using minimal System.Text.Json features
        /// </summary>
        public static FirmwareDependencies ParseFromFile(string filePath)
        {
            // A missing path fails early with FileNotFoundException, so no read is attempted.
            // Otherwise the whole file is read as text and handed to ParseFromJson.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"Firmware files file not found: {filePath}");
            }

            var jsonContent = File.ReadAllText(filePath);
            return ParseFromJson(jsonContent);
        }

        private static FirmwareDependencies ParseFromJson(string jsonContent)
        {
            try
            {
                // The using declaration disposes the JsonDocument when the method returns. Every
                // JsonElement read must therefore happen inside this method, which is why the
                // nested elements are converted here instead of being returned.
                using var document = System.Text.Json.JsonDocument.Parse(jsonContent);
                var dependencies = new FirmwareDependencies();

                // Each top-level property name must parse as a FirmwarePlatform name, for example
                // a property named "CPP7". A name that does not parse is logged and the platform's
                // whole entry is skipped.
                foreach (var platformProperty in document.RootElement.EnumerateObject())
                {
                    // Parse platform
                    if (!Enum.TryParse<FirmwarePlatform>(platformProperty.Name, out var platform))
                    {
                        CmLog.Log(LoggingType.ERROR, $"Can not convert firmware platform to {nameof(FirmwarePlatform)} enum: {platformProperty.Name}");
                        continue;
                    }

                    var platformFirmwares = new PlatformFirmwares { Platform = platform };
                    
                    // Parse files section
                    if (platformProperty.Value.TryGetProperty("files", out var filesElement))
                    {
                        // If the "files" property is absent, Firmwares keeps whatever value
                        // PlatformFirmwares gives it by default.
                        platformFirmwares.Firmwares = ParseFilesElement(filesElement);
                    }

                    // Parse intermediate section
                    if (platformProperty.Value.TryGetProperty("intermediate", out var intermediateElement))
                    {
                        foreach (var versionElement in intermediateElement.EnumerateArray())
                        {
                            // Version.TryParse needs two to four numeric components. A single
                            // number such as "7" fails and is only logged, so the intermediate
                            // list just leaves that entry out.
                            if (Version.TryParse(versionElement.GetString(), out var version))
                            {
                                platformFirmwares.Intermediate.Add(version);
                            }
                            else
                            {
                                CmLog.Log(LoggingType.ERROR, $"Can not convert firmware intermediate version to {nameof(Version)}: {versionElement.GetString()}");
                            }
                        }
                    }

                    // Assignment by indexer means a later property for the same platform replaces
                    // the earlier one instead of throwing.
                    dependencies[platform] = platformFirmwares;
                }

                return dependencies;
            }
            catch (System.Text.Json.JsonException ex)
            {
                // Only JsonException is wrapped into InvalidOperationException, with the original
                // kept as the inner exception. Other exceptions pass through unchanged.
                throw new InvalidOperationException($"Failed to parse firmware files JSON: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Each property name is a version string, and its value is either one file name or an
        /// array of file names. Any other value kind produces an empty list for that version.
        /// </summary>
        private static Dictionary<Version, List<string>> ParseFilesElement(System.Text.Json.JsonElement filesElement)
        {
            var files = new Dictionary<Version, List<string>>();

            foreach (var fileProperty in filesElement.EnumerateObject())
            {
                List<string> fileValues = new List<string>();

                if (fileProperty.Value.ValueKind == System.Text.Json.JsonValueKind.String)
                {
                    fileValues.Add(fileProperty.Value.GetString());
                }
                else if (fileProperty.Value.ValueKind == System.Text.Json.JsonValueKind.Array)
                {
                    foreach (var fileElement in fileProperty.Value.EnumerateArray())
                    {
                        fileValues.Add(fileElement.GetString());
                    }
                }

                // Parse version key
                if (Version.TryParse(fileProperty.Name, out var version))
                {
                    // A repeated version key overwrites the earlier list. A key that is not a
                    // valid Version is logged and its file list is dropped.
                    files[version] = fileValues;
                }
                else
                {
                    CmLog.Log(LoggingType.ERROR, $"Can not convert firmware version to System.Version: {fileProperty.Name}");
                }
            }

            return files;
        }
    }
}
