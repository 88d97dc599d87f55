// Stand-in for the remote package repository: the packages of a folder. Each package is a manifest
// <packageId>.json ({"version", "file", optional "platforms", "productIds", "names", "releaseDate", "releaseNotes",
// "dependencies": [packageId...]}) beside its artifact file; size and SHA-1/SHA-256 come from the file itself.
// A fingerprint selects the packages of its platform / product id / commercial type name that are newer than its
// current version, newest first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;

namespace PackageRepositoryStandIn
{
    internal sealed class PackageStore
    {
        private readonly string m_folder;
        private readonly string m_artifactBaseUrl;

        internal PackageStore(string folder, string artifactBaseUrl)
        {
            m_folder = folder;
            m_artifactBaseUrl = artifactBaseUrl;
        }

        internal int Count => Load().Count;

        internal Reply Handle(string method, string[] path, string fingerprint, string body)
        {
            Dictionary<string, JsonElement> packages = Load();
            if (path.Length == 3 && method == "GET")
            {
                if (string.IsNullOrEmpty(fingerprint))
                    return Reply.Problem(400, "Bad request", "The query parameter 'fingerprint' is required.");
                using (JsonDocument document = JsonDocument.Parse(fingerprint))
                    return Reply.Ok(200, new Dictionary<string, object> { ["packages"] = Select(packages, document.RootElement).Select(id => Details(packages, id)).ToList() });
            }
            if (path.Length == 3 && method == "POST")
            {
                var result = new Dictionary<string, object>();
                using (JsonDocument document = JsonDocument.Parse(body ?? ""))
                    foreach (JsonProperty system in document.RootElement.EnumerateObject())
                        result[system.Name] = new Dictionary<string, object> { ["packages"] = Select(packages, system.Value).Select(id => Summary(packages, id)).ToList() };
                return Reply.Ok(200, result);
            }
            if (path.Length == 4 && method == "GET")
            {
                string id = Uri.UnescapeDataString(path[3]);
                return packages.ContainsKey(id)
                    ? Reply.Ok(200, Details(packages, id))
                    : Reply.Problem(404, "Package not found", $"Package '{id}' not found.");
            }
            return Reply.Problem(405, "Method not allowed", method + " is not served here.");
        }

        /// <summary>The file of an artifact URL (only files that a manifest names), or null.</summary>
        internal string ArtifactPath(string name)
        {
            bool named = Load().Values.Any(m => m.GetProperty("file").GetString() == name);
            return named && File.Exists(Path.Combine(m_folder, name)) ? Path.Combine(m_folder, name) : null;
        }

        private Dictionary<string, JsonElement> Load()
        {
            var packages = new Dictionary<string, JsonElement>();
            foreach (string file in Directory.GetFiles(m_folder, "*.json"))
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
                    packages[Path.GetFileNameWithoutExtension(file)] = document.RootElement.Clone();
            return packages;
        }

        private static IEnumerable<string> Select(Dictionary<string, JsonElement> packages, JsonElement fingerprint)
        {
            string type = fingerprint.TryGetProperty("fingerprintType", out JsonElement t) ? t.GetString() : null;
            string current = Text(fingerprint, "currentVersion");
            Func<JsonElement, bool> fits;
            if (type == "CameraFingerprint")
            {
                string platform = Text(fingerprint, "platform");
                int? productId = fingerprint.TryGetProperty("productId", out JsonElement p) ? p.GetInt32() : (int?)null;
                fits = m => Allows(m, "platforms", platform) && Allows(m, "productIds", productId?.ToString());
            }
            else if (type == "CameraCommercialTypeName")
            {
                string name = Text(fingerprint, "name") ?? throw new FormatException("A CameraCommercialTypeName needs a name.");
                fits = m => List(m, "names").Contains(name);
            }
            else
                throw new FormatException($"Unknown fingerprintType '{type}'.");

            return packages.Where(kv => fits(kv.Value) && IsNewer(Text(kv.Value, "version"), current))
                .OrderByDescending(kv => Version.TryParse(Text(kv.Value, "version"), out Version v) ? v : new Version())
                .Select(kv => kv.Key).ToList();
        }

        private static bool Allows(JsonElement manifest, string list, string value)
        {
            List<string> values = List(manifest, list);
            return value == null || values.Count == 0 || values.Contains(value);
        }

        private static bool IsNewer(string version, string current)
        {
            if (current == null) return true;
            if (Version.TryParse(version, out Version v) && Version.TryParse(current, out Version c)) return v > c;
            return version != current;
        }

        private object Details(Dictionary<string, JsonElement> packages, string id)
        {
            JsonElement manifest = packages[id];
            var details = (Dictionary<string, object>)Summary(packages, id);
            string file = Path.Combine(m_folder, Text(manifest, "file"));
            byte[] content = File.ReadAllBytes(file);
            var artifact = new Dictionary<string, object>
            {
                ["url"] = m_artifactBaseUrl + Uri.EscapeDataString(Path.GetFileName(file)),
                ["size"] = content.LongLength,
            };
            using (SHA1 sha1 = SHA1.Create()) artifact["sha1"] = Hex(sha1.ComputeHash(content));
            using (SHA256 sha256 = SHA256.Create()) artifact["sha256"] = Hex(sha256.ComputeHash(content));
            details["artifact"] = artifact;
            List<string> dependencies = List(manifest, "dependencies");
            if (dependencies.Count > 0)
                details["dependencies"] = dependencies.Select(d => packages.ContainsKey(d) ? Summary(packages, d) : throw new KeyNotFoundException($"Dependency '{d}' of '{id}' is not in the repository.")).ToList();
            return details;
        }

        private static object Summary(Dictionary<string, JsonElement> packages, string id)
        {
            JsonElement manifest = packages[id];
            var summary = new Dictionary<string, object> { ["packageId"] = id, ["version"] = Text(manifest, "version") };
            if (Text(manifest, "releaseDate") != null) summary["releaseDate"] = Text(manifest, "releaseDate");
            if (Text(manifest, "releaseNotes") != null) summary["releaseNotes"] = Text(manifest, "releaseNotes");
            return summary;
        }

        private static string Text(JsonElement element, string name) =>
            element.TryGetProperty(name, out JsonElement value) && value.ValueKind != JsonValueKind.Null ? value.ToString() : null;

        private static List<string> List(JsonElement element, string name) =>
            element.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.Array
                ? value.EnumerateArray().Select(v => v.ToString()).ToList()
                : new List<string>();

        internal static string Hex(byte[] hash) => BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
    }
}
