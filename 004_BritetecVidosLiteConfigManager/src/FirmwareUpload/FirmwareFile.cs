/*
 * One firmware file of the
 * component upload (FirmwareUploadManagerTask, FirmwareComponentUploadDialog). The header is read
 * when the object is made; Data (the whole file, header included, as the device takes it) only by
 * ReadDataFromFile. All numbers big-endian.
 *
 * G4i file (FFType.G4i, *.G4i, one BiCom subcomponent image):
 *   0  u32  Softwareversion (four bytes major.minor.build.patch, as BiComDeviceProperties.GetVersionString reads it)
 *   4  u16  flags: bit 0 = boot file (the device restarts after it; the dialog waits)
 *   6  u16  n = number of device types
 *   8  n x i16 Devicetypes (BiCom subcomponent family IDs the image fits; 0 = unused)
 *   then the image.
 * fw file (FFType.fw, *.bin/*.32x/*.fw):
 *   0  u8 VersionMajor, 1 u8 VersionMinor, 2 u8 (not used), 3 u8 Build, then the image.
 * A file too short for its header keeps the defaults (version 0, no device types).
 */
using System;
using System.Collections;
using System.IO;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    public class FirmwareFile
    {
        public enum FFType { fw, G4i }

        public class G4iFileSettings
        {
            public int Softwareversion;
            public bool BootFile;
            public short[] Devicetypes = new short[0];
        }

        public class FwFileSettings
        {
            public int VersionMajor;
            public int VersionMinor;
            public int Build;
        }

        public FFType Type { get; }
        public FileInfo FileInfo { get; }
        public byte[] Data { get; private set; }
        public G4iFileSettings G4iSettings { get; } = new G4iFileSettings();
        public FwFileSettings FWSettings { get; } = new FwFileSettings();

        public FirmwareFile(FFType type, FileInfo fileInfo)
        {
            Type = type;
            FileInfo = fileInfo;
            try
            {
                using (var stream = fileInfo.OpenRead())
                {
                    byte[] head = new byte[8];
                    int read = stream.Read(head, 0, head.Length);
                    if (type == FFType.fw)
                    {
                        if (read < 4) return;
                        FWSettings.VersionMajor = head[0];
                        FWSettings.VersionMinor = head[1];
                        FWSettings.Build = head[3];
                        return;
                    }
                    if (read < 8) return;
                    int count = (head[6] << 8) | head[7];
                    byte[] types = new byte[count * 2];
                    if (stream.Read(types, 0, types.Length) < types.Length) return;
                    G4iSettings.Softwareversion = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
                    G4iSettings.BootFile = (head[5] & 1) != 0;
                    G4iSettings.Devicetypes = new short[count];
                    for (int i = 0; i < count; i++)
                        G4iSettings.Devicetypes[i] = (short)((types[2 * i] << 8) | types[2 * i + 1]);
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>Reads the whole file into Data; false when it cannot be read.</summary>
        public bool ReadDataFromFile()
        {
            try
            {
                Data = File.ReadAllBytes(FileInfo.FullName);
                return true;
            }
            catch (Exception)
            {
                Data = null;
                return false;
            }
        }

        public static bool IsBootFile(FirmwareFile file)
        {
            return file != null && file.Type == FFType.G4i && file.G4iSettings.BootFile;
        }

        /// <summary>Boot files first, the rest after them, each group in the order given.</summary>
        public static ArrayList GetUploadOrderG4i(ArrayList firmwareFiles)
        {
            var ordered = new ArrayList();
            foreach (FirmwareFile f in firmwareFiles)
                if (IsBootFile(f)) ordered.Add(f);
            foreach (FirmwareFile f in firmwareFiles)
                if (!IsBootFile(f)) ordered.Add(f);
            return ordered;
        }
    }
}
