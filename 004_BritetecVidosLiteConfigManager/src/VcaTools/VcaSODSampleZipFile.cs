/*
 * The object detector's training samples inside the detector parameters container: the payload
 * is a zip archive of the sample folder. Built from a folder, exported into one or more folders.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Britetec.VidosLite.ConfigManager
{
    public class VcaSODSampleZipFile : VcaConfigTag
    {
        public VcaSODSampleZipFile(byte[] data)
            : base((uint)VcaConfiguration.Tags.SOD_DetectorParameters_Samples, data)
        {
        }

        /// <summary>Zips the files of the folder; a missing or empty folder gives an empty tag.</summary>
        public VcaSODSampleZipFile(string path)
            : base((uint)VcaConfiguration.Tags.SOD_DetectorParameters_Samples, null)
        {
            if (!Directory.Exists(path) || Directory.GetFiles(path, "*", SearchOption.AllDirectories).Length == 0)
                return;
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                        zip.CreateEntryFromFile(file, file.Substring(path.Length).TrimStart('\\', '/').Replace('\\', '/'));
                }
                Data = ms.ToArray();
            }
        }

        /// <summary>Unpacks the samples into the folder, overwriting files of the same name.</summary>
        public void Export(string path)
        {
            if (Length == 0)
                return;
            using (ZipArchive zip = new ZipArchive(new MemoryStream(Data), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string target = Path.Combine(path, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (entry.Name.Length > 0)
                        entry.ExtractToFile(target, true);
                }
            }
        }

        public void Export(IEnumerable<string> paths)
        {
            foreach (string path in paths)
                Export(path);
        }
    }
}
