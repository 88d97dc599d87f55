/*
 * Reads and writes the files of the
 * configuration repository (meta_data.info of a backup, settings snapshots) as XML serialised
 * objects, written AES-encrypted in the format of the encrypted system database (marker, IV, data)
 * with the key of the database password (SystemDataFileClient.GetKey). Plain XML files are read too.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Britetec.SystemData;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    /// <summary>
    /// Every file the two methods handle is either plain XML or the marker, a 16-byte IV and AES
    /// ciphertext of the XML, both under the same password-derived key.
    /// </summary>
    public static class MetaData
    {
        /// <summary>
        /// The reader compares a file's first eight bytes with this marker to tell encrypted files
        /// from plain XML.
        /// </summary>
        private static readonly byte[] s_marker = Encoding.ASCII.GetBytes("MDAESv01");

        public static bool WriteXmlAes<T>(string path, T data)
        {
            // With no password set, the key is derived from an empty SecureString, so reader and
            // writer still agree.
            byte[] key = SystemDataFileClient.GetKey(SystemDataFileClient.Password ?? new SecureString());
            try
            {
                using (var aes = Aes.Create())
                using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    // A fresh IV per write is stored in clear right after the marker, where
                    // TryReadFromXml reads its 16 bytes back.
                    aes.GenerateIV();
                    fs.Write(s_marker, 0, s_marker.Length);
                    fs.Write(aes.IV, 0, aes.IV.Length);
                    // Disposing the CryptoStream writes the final padded block; leaving it open
                    // would truncate the ciphertext.
                    using (var cs = new CryptoStream(fs, aes.CreateEncryptor(key, aes.IV), CryptoStreamMode.Write))
                        new XmlSerializer(typeof(T)).Serialize(cs, data);
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException || e is CryptographicException)
            {
                // Only these exception types become false; any other exception reaches the caller.
                return false;
            }
            finally
            {
                // The key is zeroed on every path, success or failure.
                Array.Clear(key, 0, key.Length);
            }
        }

        public static bool TryReadFromXml<T>(string path, out T result)
        {
            result = default;
            // A missing file returns false before any key is derived.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return false;
            byte[] key = SystemDataFileClient.GetKey(SystemDataFileClient.Password ?? new SecureString());
            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    byte[] head = new byte[s_marker.Length];
                    int read = fs.Read(head, 0, head.Length);
                    var serializer = new XmlSerializer(typeof(T));
                    // A file shorter than the marker or with a different head falls through to the
                    // plain-XML branch.
                    if (read == head.Length && Encoding.ASCII.GetString(head) == Encoding.ASCII.GetString(s_marker))
                    {
                        byte[] iv = new byte[16];
                        // A file cut off inside the IV counts as unreadable.
                        if (fs.Read(iv, 0, iv.Length) != iv.Length)
                            return false;
                        using (var aes = Aes.Create())
                        using (var cs = new CryptoStream(fs, aes.CreateDecryptor(key, iv), CryptoStreamMode.Read))
                            result = (T)serializer.Deserialize(cs);
                    }
                    else
                    {
                        // Rewind, because the marker probe consumed up to eight bytes of the XML.
                        fs.Seek(0, SeekOrigin.Begin);
                        result = (T)serializer.Deserialize(fs);
                    }
                }
                // A deserialised null counts as failure, so callers can rely on result when true.
                return result != null;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException || e is CryptographicException)
            {
                // A wrong key or corrupt data shows up as one of these exceptions and yields
                // false.
                return false;
            }
            finally
            {
                Array.Clear(key, 0, key.Length);
            }
        }
    }

    /// <summary>Settings of a device taken with a backup, and the file they were read from.</summary>
    public class SettingsBackup
    {
        public string FileName { get; set; }
        public SettingsSnap Settings { get; set; }
    }
}
