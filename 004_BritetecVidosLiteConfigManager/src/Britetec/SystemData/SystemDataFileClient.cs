/*
 * The XML store kept in one local
 * file (AppConfig.xml, vdb.xml). It reads the file when created, keeps the document in memory under
 * the shared lock of SystemDataXML, and writes it back shortly after each change (WriteAsync) or at
 * once (WriteSync). A file that starts with the 8-byte marker below is AES-CBC encrypted: marker,
 * 16-byte IV, then the UTF-8 XML, with the key GetKey derives from the password (Reader decodes it).
 * The write hooks of the base class run before and after each write. Changes made to the file by
 * someone else are noticed by a FileSystemWatcher: the document is read again and
 * ExternalDatabaseChanged is raised.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.SystemData
{
    /// <summary>
    /// Two locks work together here: m_writeLock keeps scheduling, writing and the watcher's
    /// own-write check from overlapping, while the base class Lock guards the in-memory document.
    /// WriteSync takes m_writeLock first, then holds the document read lock only long enough to
    /// serialize the document.
    /// </summary>
    public class SystemDataFileClient : SystemDataXML
    {
        /// <summary>First bytes of an encrypted store file.</summary>
        private static readonly byte[] s_encryptedMarker = Encoding.ASCII.GetBytes("SDAESv01");

        /// <summary>Delay between a change and the write it schedules.</summary>
        private const int WriteDelayMs = 300;

        /// <summary>Password of the encrypted stores; set by Reader when a store is opened with storePassword.</summary>
        public static SecureString Password { get; set; }

        private readonly string m_path;
        /// <summary>
        /// Passed to Reader whenever an encrypted file is opened; what it changes is decided inside
        /// Reader.
        /// </summary>
        private readonly bool m_storePassword;
        private readonly object m_writeLock = new object();
        /// <summary>
        /// Created by the first WriteAsync and rescheduled by later ones, so a burst of changes
        /// ends in a single write. Disconnect disposes it and sets it back to null.
        /// </summary>
        private Timer m_writeTimer;
        private FileSystemWatcher m_watcher;
        /// <summary>
        /// Set by WriteAsync and cleared only after a write succeeds. A write that throws therefore
        /// leaves it set, and the next WriteSync(false) tries again.
        /// </summary>
        private bool m_dirty;
        /// <summary>
        /// The file's last-write time right after this client's own write. OnFileChanged compares
        /// against it to ignore the watcher events that those writes raise. It starts at MinValue,
        /// so the first change event after opening is treated as external.
        /// </summary>
        private DateTime m_lastOwnWrite = DateTime.MinValue;

        /// <summary>
        /// Set on every read from the file's first bytes. WriteSync uses it to write the file back
        /// in the same format it was read in.
        /// </summary>
        public bool IsEncrypted { get; private set; }

        /// <summary>True when the encrypted file uses a password that is not empty.</summary>
        public bool IsPasswordProtected { get; private set; }

        /// <summary>
        /// Reload runs before StartWatcher, so the document is in memory before any change event
        /// can arrive. A non-null onWrite is added to the base event, so the caller's hook sees the
        /// Before and After of every write.
        /// </summary>
        public SystemDataFileClient(string path, ReaderWriterLockSlim syncObject, bool storePassword, Func<WriteConfigAction, ISystemDataPriv, bool> onWrite)
            : base(syncObject)
        {
            m_path = path;
            m_storePassword = storePassword;
            if (onWrite != null)
                this.onWrite += onWrite;

            Reload();
            StartWatcher();
        }

        /// <summary>
        /// Read from the file's read-only attribute on every call, so a change made outside the
        /// program shows up at once. Any failure, such as a missing file or denied access, reports
        /// NoAccess instead of throwing.
        /// </summary>
        public override SCDBPermissions XmlPermissions
        {
            get
            {
                try
                {
                    return (File.GetAttributes(m_path) & FileAttributes.ReadOnly) != 0 ? SCDBPermissions.ReadOnly : SCDBPermissions.ReadWrite;
                }
                catch (Exception)
                {
                    return SCDBPermissions.NoAccess;
                }
            }
        }

        /// <summary>
        /// The first 8 bytes choose the format. An exact marker match hands the rest of the stream
        /// to Reader for decryption; anything else, including a file shorter than 8 bytes, is
        /// loaded as plain XML. FileShare.ReadWrite lets the file be read while another process has
        /// it open for writing.
        /// </summary>
        protected override XmlDocument ReadAsDocuemnt()
        {
            XmlDocument doc = new XmlDocument();
            using (BinaryReader br = new BinaryReader(File.Open(m_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                byte[] head = br.ReadBytes(s_encryptedMarker.Length);
                if (head.Length == s_encryptedMarker.Length && StructuralEquals(head, s_encryptedMarker))
                {
                    // With no password set, an empty one is used. This matches files that writeAes
                    // wrote while Password was null, because both sides derive their key from the
                    // same empty input.
                    SecureString password = Password ?? new SecureString();
                    Reader reader = new Reader(doc, m_path, br, m_storePassword);
                    // False means the content could not be decrypted. The exception leaves
                    // IsEncrypted and IsPasswordProtected as they were, because they are only set
                    // after a successful read.
                    if (!reader.ReadXml(password))
                        throw new CryptographicException("Cannot decrypt \"" + m_path + "\".");
                    IsEncrypted = true;
                    IsPasswordProtected = password.Length > 0;
                    return doc;
                }
                // The marker check consumed up to 8 bytes that belong to the plain XML, so the
                // stream is rewound before loading.
                br.BaseStream.Seek(0, SeekOrigin.Begin);
                doc.Load(br.BaseStream);
                IsEncrypted = false;
                IsPasswordProtected = false;
            }
            return doc;
        }

        /// <summary>
        /// Each call restarts the 300 ms delay, so the file is written only once changes pause for
        /// that long. For example, changes at 0, 200 and 400 ms give one write at about 700 ms. The
        /// timer fires once, and errors from its write are swallowed, leaving m_dirty set for a
        /// later retry.
        /// </summary>
        internal override void WriteAsync()
        {
            lock (m_writeLock)
            {
                m_dirty = true;
                if (m_writeTimer == null)
                    m_writeTimer = new Timer(_ => { try { WriteSync(false); } catch (Exception) { } }, null, WriteDelayMs, Timeout.Infinite);
                else
                    m_writeTimer.Change(WriteDelayMs, Timeout.Infinite);
            }
        }

        /// <summary>Writes the document now when it changed since the last write, or always when force is set.</summary>
        internal override void WriteSync(bool force)
        {
            // Serializes timer writes, explicit writes and Disconnect's final write, and keeps
            // OnFileChanged from reading m_lastOwnWrite while a write is in progress.
            lock (m_writeLock)
            {
                if (!m_dirty && !force)
                    return;
                string xml;
                // The document is turned into a string under the read lock, so the file I/O below
                // runs without holding the document lock. Changes made after this point are picked
                // up by the next write.
                Lock.EnterReadLock();
                try
                {
                    // With no document loaded there is nothing to write. This return skips the
                    // hooks and the written event.
                    if (XmlDocument == null)
                        return;
                    xml = XmlDocument.OuterXml;
                }
                finally
                {
                    Lock.ExitReadLock();
                }

                // The Before and After hooks bracket the file write. After runs even when the
                // write throws; the exception then propagates with m_dirty still set.
                onWriteEvent(WriteConfigAction.Before);
                try
                {
                    if (IsEncrypted)
                        writeAes(m_path, xml, Password ?? new SecureString());
                    else
                        WritePlain(m_path, xml);
                    // The new timestamp is recorded so that the watcher events caused by this
                    // write are recognised as this client's own in OnFileChanged.
                    m_lastOwnWrite = File.GetLastWriteTimeUtc(m_path);
                    m_dirty = false;
                }
                finally
                {
                    onWriteEvent(WriteConfigAction.After);
                }
            }
            // Reached only after a real write; both early returns and a failed write skip it. It
            // is raised after m_writeLock has been released.
            sendEventWritten();
        }

        /// <summary>WriteSync that reports failure as false.</summary>
        public bool TryWriteSync()
        {
            // Neither forces a write nor lets any exception through, including exceptions thrown
            // by the write hooks.
            try
            {
                WriteSync(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override void Disconnect()
        {
            // The watcher is stopped first, so the final write below is not reported as an
            // external change. The timer is then disposed under m_writeLock, and pending changes
            // are written once. A failure there is ignored, so base.Disconnect always runs.
            StopWatcher();
            lock (m_writeLock)
            {
                m_writeTimer?.Dispose();
                m_writeTimer = null;
            }
            try
            {
                WriteSync(false);
            }
            catch (Exception)
            {
            }
            base.Disconnect();
        }

        /// <summary>Key of the encrypted stores: SHA-256 of the UTF-8 password.</summary>
        public static byte[] GetKey(SecureString password)
        {
            IntPtr p = IntPtr.Zero;
            // A null password gives an empty array, so the hash below is taken over zero bytes,
            // the same as for an empty password.
            char[] chars = new char[password?.Length ?? 0];
            byte[] bytes = null;
            try
            {
                if (password != null && password.Length > 0)
                {
                    // The unmanaged UTF-16 copy is zeroed and freed in the finally block, and
                    // chars and bytes are cleared there too, even when hashing throws. The 32-byte
                    // hash makes the AES key 256 bits.
                    p = Marshal.SecureStringToGlobalAllocUnicode(password);
                    Marshal.Copy(p, chars, 0, chars.Length);
                }
                bytes = Encoding.UTF8.GetBytes(chars);
                using (SHA256 sha = SHA256.Create())
                    return sha.ComputeHash(bytes);
            }
            finally
            {
                if (p != IntPtr.Zero)
                    Marshal.ZeroFreeGlobalAllocUnicode(p);
                Array.Clear(chars, 0, chars.Length);
                if (bytes != null)
                    Array.Clear(bytes, 0, bytes.Length);
            }
        }

        /// <summary>Writes xml encrypted with the key of password, in the format ReadAsDocuemnt reads.</summary>
        public static void writeAes(string file, string xml, SecureString password)
        {
            // The derived key is cleared in the finally block once the file has been written or
            // the write has failed.
            byte[] key = GetKey(password);
            try
            {
                using (Aes aes = Aes.Create())
                {
                    // A new random IV is made for every write and stored right after the marker.
                    // The file layout is marker (8 bytes), IV (16 bytes), then the ciphertext,
                    // which the read side splits the same way.
                    aes.GenerateIV();
                    string tmp = file + ".tmp";
                    // Everything goes to file.tmp first. Disposing the CryptoStream writes the
                    // final padded block and closes the file before ReplaceFile moves it over the
                    // target. FileMode.Create overwrites a leftover .tmp.
                    using (FileStream fs = new FileStream(tmp, FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(s_encryptedMarker, 0, s_encryptedMarker.Length);
                        fs.Write(aes.IV, 0, aes.IV.Length);
                        using (ICryptoTransform enc = aes.CreateEncryptor(key, aes.IV))
                        using (CryptoStream cs = new CryptoStream(fs, enc, CryptoStreamMode.Write))
                        {
                            byte[] data = Encoding.UTF8.GetBytes(xml);
                            cs.Write(data, 0, data.Length);
                        }
                    }
                    ReplaceFile(tmp, file);
                }
            }
            finally
            {
                Array.Clear(key, 0, key.Length);
            }
        }

        /// <summary>
        /// The XML string is parsed again so it can be written indented as UTF-8 without a BOM.
        /// Malformed XML throws here, before any file is touched.
        /// </summary>
        private static void WritePlain(string file, string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            string tmp = file + ".tmp";
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (XmlWriter w = XmlWriter.Create(tmp, settings))
                doc.Save(w);
            ReplaceFile(tmp, file);
        }

        /// <summary>
        /// File.Move does not overwrite an existing target, so the old file is deleted first.
        /// </summary>
        private static void ReplaceFile(string tmp, string file)
        {
            if (File.Exists(file))
                File.Delete(file);
            File.Move(tmp, file);
        }

        private static bool StructuralEquals(byte[] a, byte[] b)
        {
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i]) return false;
            return true;
        }

        /// <summary>
        /// Watches only this file's name in its directory. LastWrite, Size and FileName catch
        /// in-place edits and a file put in place by create or rename; the .tmp move of this
        /// client's own writes raises these events too. If the watcher cannot be created, m_watcher
        /// stays null and external changes go unnoticed.
        /// </summary>
        private void StartWatcher()
        {
            try
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(m_path));
                m_watcher = new FileSystemWatcher(dir, Path.GetFileName(m_path));
                m_watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.FileName;
                m_watcher.Changed += OnFileChanged;
                m_watcher.Created += OnFileChanged;
                m_watcher.Renamed += OnFileChanged;
                m_watcher.EnableRaisingEvents = true;
            }
            catch (Exception)
            {
                m_watcher = null;
            }
        }

        private void StopWatcher()
        {
            if (m_watcher != null)
            {
                m_watcher.EnableRaisingEvents = false;
                m_watcher.Dispose();
                m_watcher = null;
            }
        }

        /// <summary>
        /// Runs on a watcher thread, and one change often raises several events. Only the first
        /// event for a new timestamp passes the check under m_writeLock; events from this client's
        /// own writes match m_lastOwnWrite and stop there. Reload and the notification run outside
        /// the lock, and any exception is swallowed.
        /// </summary>
        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                lock (m_writeLock)
                {
                    // A missing file, for example between the delete and the move of a replace, is
                    // ignored until a later event.
                    if (!File.Exists(m_path) || File.GetLastWriteTimeUtc(m_path) == m_lastOwnWrite)
                        return;
                    m_lastOwnWrite = File.GetLastWriteTimeUtc(m_path);
                }
                Reload();
                onChangedByExternal(m_path);
            }
            catch (Exception)
            {
            }
        }
    }
}
