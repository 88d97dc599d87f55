/*
 * Builds X.500 subject names from a dynamic form, creates self-signed or CA certificates, and
 * signs certificate requests with the MicroCA key, which may sit in a PFX file, a smart card
 * reader or a software key store. GenerateAndSignKeyPair runs the whole flow: it shows the subject
 * dialog, caches the input, generates a key pair in the target store, builds a CSR, signs it
 * through GetCACertAndSingCSR and writes the certificate back. GetMicroCaCngKeyData finds the CA
 * key by polling the store, then prompts the user until a certificate matching the CA's subject
 * and hash turns up or the user cancels. All methods share the static s_cache and the WaitCursor
 * setter, which moves cursor changes onto the UI thread. Failures come back as null results with
 * out messages or as message boxes, not as exceptions.
 */
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Certificates;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    /// <summary>
    /// Configuration KeyStore - SmartCard, AppData, CuminCA
    /// </summary>
    public class KeyStoreGUI
    {
        /// <summary>
        /// Keys of the controls in the control manager that hold the subject table and its Create
        /// and Cancel buttons.
        /// </summary>
        public const string TableSubject = "TableSubject";
        public const string SubjectCreate = "SubjectCreate";
        public const string SubjectCancel = "SubjectCancel";
        public const string Subject_CN = "Subject_CN";
        private const string KeyType = "KeyType";

        /// <summary>
        /// The order here sets the order of the attributes in the subject. GetSubjectName cuts off
        /// the first 8 characters ("Subject_"), so every entry must keep that prefix: "Subject_OU"
        /// becomes "OU".
        /// </summary>
        public static List<string> subjectKeys = new List<string> { Subject_CN, "Subject_O", "Subject_OU", "Subject_L", "Subject_S", "Subject_C" };

        /// <summary>
        /// Translate
        /// </summary>
        /// <param name="text">Original</param>
        /// <returns>Translated</returns>
        static private string tr(string text)
        {
            // Looks the text up in the "KeyStore" translation context.
            return Translator.Translate("KeyStore", text);
        }
        /// <summary>
        /// Translated once, when the type is first initialized.
        /// </summary>
        public static string Error = tr("Error");

        /// <summary>
        /// Holds the last subject values, the key type and the KeyPinCache value. CacheData fills
        /// it after the dialog, and SetFromCache writes it back into the form on the next call.
        /// </summary>
        private static Dictionary<string, string> s_cache = new Dictionary<string, string>();

        /// <summary>
        /// Get Subject name
        /// </summary>
        /// <param name="cm">Control manager</param>
        /// <returns>Subject name</returns>
        static private string GetSubjectName(IControlManager cm)
        {
            var builder = new StringBuilder();

            foreach (var key in subjectKeys)
            {
                string value = cm.GetSlave(key).ValueString;
                // Empty fields are left out of the name entirely, so no attribute is written with
                // an empty value.
                if (!string.IsNullOrEmpty(value))
                {
                    // Commas separate the attributes, so a comma inside a value is turned into a
                    // space. For example, CN "cam1" and OU "Site, North" give "CN=cam1,OU=Site
                    // North" (with two spaces).
                    if (builder.Length > 0)
                        builder.Append(',');
                    builder.Append(key.Substring(8));
                    builder.Append('=');
                    builder.Append(value.Replace(',', ' '));
                }
            }

            return builder.ToString();
        }
        /// <summary>
        /// From base 64
        /// </summary>
        /// <param name="text">Base64 text</param>
        /// <returns>Data</returns>
        public static byte[] FromBase64(string text)
        {
            // If starts with arrows this could be from a PEM file.
            if (text.StartsWith("--"))
            {
                // Remove header.
                int start = text.IndexOf('\n');
                // Skip white space
                while (start < text.Length && char.IsWhiteSpace(text[start]))
                    ++start;

                // Remove footer.
                int end = text.LastIndexOf('=');
                // Points at the last character before the first dash after the body, i.e. just
                // before the footer. For "-----BEGIN X-----\nAAAA\n-----END X-----", the body runs
                // from the first 'A' to the newline before "-----END". Convert.FromBase64String
                // ignores that whitespace.
                end = text.IndexOf('-', start) - 1;
                // IndexOf returns -1 when no footer dash follows, which makes end -2; the method
                // then returns null.
                if (end < 0)
                    return null;

                text = text.Substring(start, end - start + 1);
            }

            // Input that does not start with dashes is decoded as plain Base64. Invalid text
            // throws a FormatException, and the string-based SignCSR overload turns it into an
            // error message.
            return Convert.FromBase64String(text);
        }

        /// <summary>
        /// Takes PEM or Base64 text, decodes it and delegates to the byte overload. Any exception
        /// from decoding or signing becomes the error text, with a null result.
        /// </summary>
        public static byte[] SignCSR(out string error,string pem, string alternateName = null, CngKeyData keyData = null)
        {
            error = null;
            byte[] result = null;
            try
            {
                result = SignCSR(FromBase64(pem), alternateName, keyData, out error);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return result;   
        }

        /// <summary>
        /// Returns the first entry, across all stores, whose certificate equals the configured
        /// MicroCA certificate by both subject and certificate hash. The entry must also carry a
        /// private key, because the result is used for signing.
        /// </summary>
        private static bool ContainsCACertificate(IEnumerable<KeyStore> keyStores, out CngKeyData resultKeyData)
        {
            resultKeyData = null;
            foreach (var keyStore in keyStores)
            {
                foreach (var kv in keyStore.GetKeys(null))
                {
                    if (kv.Value.Certificate != null && kv.Value.Key != null &&
                        MicroCA.CertificateInfo.Certificate.Subject == kv.Value.Certificate.Subject &&
                        MicroCA.CertificateInfo.Certificate.GetCertHash().SequenceEqual(kv.Value.Certificate.GetCertHash()))
                    {
                        resultKeyData = kv.Value;
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Unlike the overload above, this one matches the CA certificate even without a private
        /// key. WaitForCardWithoutCA uses it to reject any card that holds the CA certificate.
        /// </summary>
        private static bool ContainsCACertificate(IEnumerable<KeyStore> keyStores, out X509Certificate2 cert, out CngKey key)
        {
            cert = null;
            key = null;
            foreach (var keyStore in keyStores)
            {
                foreach (var kv in keyStore.GetKeys(null))
                {
                    if (kv.Value.Certificate != null &&
                        MicroCA.CertificateInfo.Certificate.Subject == kv.Value.Certificate.Subject &&
                        MicroCA.CertificateInfo.Certificate.GetCertHash().SequenceEqual(kv.Value.Certificate.GetCertHash()))
                    {
                        cert = kv.Value.Certificate;
                        key = kv.Value.Key;
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Sign CSR
        /// </summary>
        /// <param name="csr">CSR</param>
        /// <returns>Signed CSR</returns>
        public static byte[] SignCSR(byte[] csr, string alternateName, CngKeyData keyData, out string errorMEssage)
        {
            errorMEssage = null;
            // Signing needs a configured MicroCA certificate. Without one, the method returns null
            // with a message.
            if (MicroCA.CertificateInfo.Certificate == null)
            {
                errorMEssage = tr("MicroCA not configured!");
                return null;
            }
            // A supplied keyData is used as is. Otherwise the CA key is searched for in the
            // configured store, which may prompt the user. Validity runs from now for
            // SignatureValidity days; for example, 365 gives one year.
            if (keyData != null) // MicroCA is stored on SmartCard
                return SingCSR(out errorMEssage, keyData, csr, alternateName, DateTime.UtcNow, DateTime.UtcNow.AddDays(KeyStoreCM.AppConfigInfo.SignatureValidity));
            else
                return GetCACertAndSingCSR(out errorMEssage, csr, alternateName, DateTime.UtcNow, DateTime.UtcNow.AddDays(KeyStoreCM.AppConfigInfo.SignatureValidity));
        }

        /// <summary>
        /// Needs a non-empty common name. Returns the certificate, or null on any failure; errors
        /// are shown in message boxes on the UI thread instead of being thrown.
        /// </summary>
        public static async Task<X509Certificate2> CreateSelfSignedCertificate( IControlManager cm, KeyStore targetKeyStore, string keyID, DateTime from, DateTime to, string password, bool isCA, CngKeyUsages cngKeyUsage = CngKeyUsages.Signing)
        {
            X509Certificate2 certificate = null;
            // BeginInvoke queues the error box on the UI thread and returns at once, so the method
            // returns null before the box appears.
            if (string.IsNullOrEmpty(cm.GetSlave(Subject_CN).ValueString))
            {
                DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
                {
                    TopMostMessageBox.Show(tr("The Common Name must be non-empty."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }), null);
                return certificate;
            }

            var distinguishedName = new X500DistinguishedName(GetSubjectName(cm));
            string subject = string.Empty;
            WaitCursor = true;
            try
            {
                CngAlgorithm cngAlgorithm = null;
                int keySize = 0;
                string curve = string.Empty;
                // The boolean result is ignored; a null algorithm, checked below, is what marks
                // failure.
                targetKeyStore.TryGetCngAlgorithm(keyID, out cngAlgorithm, out keySize, out curve);

                // When the additional store's Name equals the curve returned for this key ID, that
                // store becomes the target.
                if (targetKeyStore.AdditionalStore?.Name == curve)
                    targetKeyStore = targetKeyStore.AdditionalStore;


                if (cngAlgorithm == null)
                    throw new Exception(tr("Unsupported algorithm specified."));

                // The main window handle is passed to the creation call as its parent window.
                var hWnd = GlobalState.Instance.MainWindow.Handle;
                var created = isCA ? Crypto.CreateCACertificate(distinguishedName, targetKeyStore, cngAlgorithm, keySize, curve, from, to, password, cngKeyUsage, hWnd) :
                Crypto.CreateSelfSignedCertificate(distinguishedName, targetKeyStore, cngAlgorithm, keySize, curve, from, to, password, cngKeyUsage, hWnd);
                // Any exception, whether the await rethrows it or it is taken from the task's
                // AggregateException, goes to the catch below. There it is shown and the method
                // returns null.
                var createdCertificate = await created;

                if (created.IsFaulted && created.Exception != null) // we rethrow exceptions
                    throw created.Exception.Flatten().InnerException ?? created.Exception;

                certificate = createdCertificate;
            }
            catch (Exception ex)
            {
                DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
                {
                    TopMostMessageBox.Show(ex.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }), null);
            }
            finally
            {
                // Resets the cursor in finally, so the wait cursor is cleared on every path,
                // including errors.
                WaitCursor = false;
            }

            return certificate;
        }

        /// <summary>
        /// Resolves where the CA key is kept from the application config, then polls and prompts
        /// until it is found. The result is null when the CA is not configured, when the mode is
        /// not one of the four handled here, or when the user cancels; only the last case sets
        /// cancelled.
        /// </summary>
        public static CngKeyData GetMicroCaCngKeyData(Store store, out bool cancelled)
        {
            cancelled = false;
            if (MicroCA.CertificateInfo == null || MicroCA.CertificateInfo.Certificate == null)
            {
                return null;
            }

            // The CA's DNS name is used only in the prompt text.
            var micrcaDnsName = MicroCA.CertificateInfo.Certificate.GetNameInfo(X509NameType.DnsName, false); // micro CA

            Store.KeyLocation keyLocationType = KeyStoreCM.AppConfigInfo.ModeAppConfig;
            string target = string.Empty;
            // The target depends on the mode: the PFX path for File, the reader name for
            // SmartCard, or a software key store scope.
            if (keyLocationType == Store.KeyLocation.File)
                target = KeyStoreCM.AppConfigInfo.PfxPath;

            else if (keyLocationType == Store.KeyLocation.SmartCard)
                target = KeyStoreCM.AppConfigInfo.Reader;
            else if (keyLocationType == Store.KeyLocation.SoftKeyStore)
            {
                target = SoftwareKeyStore.CurrentUser;
            }
            else if (keyLocationType == Store.KeyLocation.LocalMachineSoftKeyStore)
            {
                // The local-machine software store is queried through the SoftKeyStore location
                // with the LocalMachine target.
                keyLocationType = Store.KeyLocation.SoftKeyStore;
                target = SoftwareKeyStore.LocalMachine;
            }
            else
            {
                return null;    // data error mode or reader,...
            }
            CngKeyData cngKeyData = null;
            WaitCursor = true;   
            try
            {
                var keyStores = store.GetStores(keyLocationType, target, true);
                // If any store reports m_cancelled while opening, the whole search stops as
                // cancelled.
                if (!keyStores.Any(x => x.m_cancelled))
                {
                    bool first = true;
                    string tipText = keyLocationType == Store.KeyLocation.SmartCard ?
                        string.Format(s_insertSmartCard, micrcaDnsName) :
                                string.Format(s_insertRemovableDevice, micrcaDnsName, target);
                    // Smart cards get 5 silent retries before the user is prompted; other
                    // locations prompt at once. Until the first prompt, "first" stays true, so
                    // those retries wait 2000 ms each (about 10 s). After a Retry they wait 500 ms
                    // each (2.5 s).
                    int attempts = keyLocationType == Store.KeyLocation.SmartCard ? 5 : 0;
                    // When every returned store is a DummyKeyStore, the method waits 2 s and
                    // queries once more before it starts matching.
                    if (keyStores.All(x => x is DummyKeyStore))
                    {
                        Task.Delay(2000).Wait();
                        keyStores = store.GetStores(keyLocationType, target, true);
                    }
                    while (!ContainsCACertificate(keyStores, out cngKeyData))
                    {
                        WaitCursor = true;
                        if (attempts-- > 0)
                        {
                            Task.Delay(first ? 2000 : 500).Wait();
                            keyStores = store.GetStores(keyLocationType, target, true);
                        }
                        else
                        {
                            // Queries again before prompting, so a cancellation raised during the
                            // retries ends the loop without showing a dialog.
                            keyStores = store.GetStores(keyLocationType, target, true);
                            WaitCursor = false;
                            if (keyStores.Any(x => x.m_cancelled))
                            {
                                cancelled = true;
                                break;
                            }
                            // The first prompt offers OK/Cancel and later prompts offer
                            // Retry/Cancel. Any answer except Cancel restores the retry budget and
                            // searches again.
                            var result = TopMostMessageBox.Show(tipText, "Information", first ? MessageBoxButtons.OKCancel : MessageBoxButtons.RetryCancel, MessageBoxIcon.Information);
                            first = false;
                            if (result == DialogResult.Cancel)
                            {
                                cancelled = true;
                                break;
                            }
                            else
                                attempts = keyLocationType == Store.KeyLocation.SmartCard ? 5 : 0;
                        }
                    }
                }
                else
                {
                    cancelled = true;
                }
            }
            finally
            {
                WaitCursor = false;
            }
            return cngKeyData;
        }
        /// <summary>
        /// Sign CSR
        /// </summary>
        /// <param name="errorMessage">Error message</param>
        /// <param name="keyData">Key data</param>
        /// <param name="csr">CSR</param>
        /// <param name="alternateName">Alternate name</param>
        /// <param name="validFrom">Valid from</param>
        /// <param name="validUntil">Valid until</param>
        /// <returns></returns>
        static private byte[] SingCSR(out string errorMessage, CngKeyData keyData, byte[] csr, string alternateName, DateTime validFrom, DateTime validUntil, string configKey = null, X509ExtensionCollection collection = null)
        {
            // Signs with a CA key the caller already holds. A missing key or certificate gives a
            // null result with no error message, so a caller cannot tell it from success by the
            // message alone.
            byte[] result = null;
            errorMessage = null;
            WaitCursor = true;
            try
            {
                if (keyData == null || keyData.Key == null || keyData.Certificate == null)
                    return result;
                // The request is signed with SHA-256 and the CA certificate as issuer.
                result = Crypto.SignCSR(csr, keyData.Certificate, CngAlgorithm.Sha256, validFrom, validUntil, alternateName, keyData.Key, configKey, collection);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            finally
            {
                WaitCursor = false;
            }
            return result;
        }
        /// <summary>
        /// Get CA certificate and sing CSR
        /// </summary>
        /// <param name="error">Error message</param>
        /// <param name="csr">CS</param>
        /// <param name="alternateName">Alternate name</param>
        /// <param name="validFrom">Valid from</param>
        /// <param name="validUntil">Valid until</param>
        /// <param name="configKey">key for configuration</param>
        /// <returns></returns>
        public static byte[] GetCACertAndSingCSR(out string error, byte[] csr, string alternateName, DateTime validFrom, DateTime validUntil, string configKey = null, X509ExtensionCollection collection = null)
        {
            // Opens the Store singleton and closes it in finally. If the user cancels the CA
            // search, both data and error stay null. GenerateAndSignKeyPair then reports "Error
            // signing certificate".
            error = null;
            byte[] data = null;
            Store store = Store.Instance;
            store.Open();
            try
            {
                bool cancelled = false;
                var result = GetMicroCaCngKeyData(store, out cancelled);
                if (cancelled == false)
                {
                    // The lookup finished without a cancel but found no usable CA certificate and
                    // key, so this is reported as not configured.
                    if (result == null || result.Certificate == null || result.Key == null)
                    {
                        error = tr("MicroCA not configured");
                        return data;
                    }
                    WaitCursor = true;
                    var key = result.Key;
                    // Signing runs in every mode. In File mode only the key argument changes: it
                    // is null, and Crypto.SignCSR receives just the certificate loaded from the
                    // PFX.
                    if (KeyStoreCM.AppConfigInfo.ModeAppConfig == Store.KeyLocation.File)
                        key = null;
                        data = Crypto.SignCSR(csr, result.Certificate, CngAlgorithm.Sha256, validFrom, validUntil, alternateName, key, configKey, collection);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                store.Close(false);
                WaitCursor = false;
            }
            return data;
        }

        public static void ClearCache() => s_cache.Clear();

        /// <summary>
        /// Clears first because Dictionary.Add throws on a duplicate key. Empty values are stored
        /// too, but SetFromCache skips them, so restoring never blanks a field.
        /// </summary>
        private static void CacheData(IControlManager cm)
        {
            s_cache.Clear();
            foreach (var key in subjectKeys)
                s_cache.Add(key, cm.GetSlave(key).ValueString);
            s_cache.Add(KeyType, cm.GetSlave(KeyType).ValueString);
            s_cache.Add("KeyPinCache", cm.GetSlave("KeyPinCache").ValueString);
        }

        private static void SetFromCache(IControlManager cm)
        {
            foreach (var row in s_cache)
            {
                if (!string.IsNullOrEmpty(row.Value))
                {
                    cm.GetSlave(row.Key).ValueString = row.Value;
                }
            }
        }

        /// <summary>
        /// Prompt templates: {0} is the CA DNS name, a key name or a common name, and {1} is the
        /// PFX path.
        /// </summary>
        static private string s_insertSmartCardNoCa = tr("Insert a smart card without CA certificate for {0}.");
        static private string s_insertSmartCardWithKey = tr("Insert a smart card with private key for {0}.");

        static private string s_insertSmartCard = tr("Insert a smart card with CA certificate for {0}.");
        static private string s_insertRemovableDevice = tr("Insert a removable device with CA certificate for {0}.\r\n Path to certificate file: {1}");

        /// <summary>
        /// Without keyName, waits for a card in reader target that does not hold the CA
        /// certificate. With keyName, waits for a card that contains that key, naming it in the
        /// prompt by commonNameForKeyName when given. Returns the card, or null when the user
        /// cancels.
        /// </summary>
        private static KeyStore WaitForCardWithoutCA(string target, string keyName = null, string commonNameForKeyName = null)
        {
            X509Certificate2 certCheck = null;
            CngKey keyCheck = null;
            Store store = Store.Instance;
            store.Open();
            KeyStore card = null;
            bool flagOk = false;
            store.Open();
            string tipText = string.Empty;
            if (string.IsNullOrEmpty(keyName))
            {
                tipText = string.Format(s_insertSmartCardNoCa, MicroCA.CertificateInfo.Certificate.GetNameInfo(X509NameType.DnsName, false));
            }
            else if (string.IsNullOrEmpty(commonNameForKeyName))
            {
                tipText = string.Format(s_insertSmartCardWithKey, keyName);
            }
            else
            {
                tipText = string.Format(s_insertSmartCardWithKey, commonNameForKeyName);
            }
            do
            {
                // The store is read again on each pass, so a card swap made between prompts is
                // seen.
                card = store.GetStore(Store.KeyLocation.SmartCard, target, true);
                flagOk = false;
                // The presence of the key is checked by key name in the dictionary the card
                // returns.
                if (!string.IsNullOrEmpty(keyName))
                    flagOk = card.GetKeys(null).Keys.Contains(keyName);
                else if (!ContainsCACertificate(new List<KeyStore> { card }, out  certCheck, out keyCheck))
                    flagOk = true;

                if (!flagOk || !card.Online)
                {
                    var answer = TopMostMessageBox.Show(tipText, "Information", MessageBoxButtons.RetryCancel, MessageBoxIcon.Information);
                    if (answer == DialogResult.Cancel)
                    {
                        flagOk = false;
                        break;
                    }
                }
            } while (!card.Online || !flagOk);
            store.Close(false);
            if (flagOk)
            {
                return card;
            }
            return null;
        }

        /// <summary>
        /// Uses the picker's value when the control is a date-time picker; otherwise the
        /// certificate starts now.
        /// </summary>
        private static DateTime GetValidFrom(IDynControl ctrl)
        {
            if (ctrl is IDynDateTimePicker)
                return (ctrl as IDynDateTimePicker).Value;
            else
                return DateTime.UtcNow;
        }

        /// <summary>
        /// Falls back to now plus SignatureValidity days when the control is not a date-time
        /// picker.
        /// </summary>
        private static DateTime GetValidUntil(IDynControl ctrl)
        {
            if (ctrl is IDynDateTimePicker)
                return (ctrl as IDynDateTimePicker).Value;
            else
                return DateTime.UtcNow.AddDays(KeyStoreCM.AppConfigInfo.SignatureValidity);
        }

        /// <summary>
        /// Shows a message box only when there is a message; a cancel returns false silently.
        /// </summary>
        public static bool GenerateAndSignKeyPair(IControlManager cm, KeyStore targetKeyStore, Action<string> creationStarted = null)
        {
            string message = string.Empty;
            var result = GenerateAndSignKeyPair(cm, targetKeyStore, out message, creationStarted) != null;
            if (result == false && string.IsNullOrEmpty(message) == false)
            {
                TopMostMessageBox.Show(message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return result;
        }

        /// <summary>
        /// Sets the cursor for the current call, for the main window when it exists, and for the
        /// whole application, so all three agree.
        /// </summary>
        public static void SetWait(bool wait)
        {
            if (wait)
            {
                Cursor.Current = Cursors.WaitCursor;
                if (GlobalState.Instance.MainWindow != null)
                {
                    GlobalState.Instance.MainWindow.Cursor = Cursors.WaitCursor;
                }
                Application.UseWaitCursor = true;
            }
            else
            {
                Cursor.Current = Cursors.Default;
                if (GlobalState.Instance.MainWindow != null)
                {
                    GlobalState.Instance.MainWindow.Cursor = Cursors.Default;
                }
                Application.UseWaitCursor = false;
            }
        }

        /// <summary>
        /// Write-only. When called off the UI thread, the change is queued with BeginInvoke and
        /// runs later, because SetWait touches Windows Forms objects.
        /// </summary>
        public static bool WaitCursor
        {
            set
            {
                if (DeviceManager.SynchronizingObject != null && DeviceManager.SynchronizingObject.InvokeRequired)
                {
                    DeviceManager.SynchronizingObject.BeginInvoke(new Action(() => { SetWait(value); }), null);
                }
                else SetWait(value);
            }
        }
        #region GenerateAndSignKeyPair
        
        /// <summary>
        /// Vygeneruj a podpiš klíč
        /// </summary>
        /// <param name="cm">Kontrolní manažer</param>
        /// <param name="targetKeyStore">Klíčované úložiště cíle</param>
        /// <param name="creationStarted">Akce při zahájení tvorby</param>
        /// <returns>Dvojice CNG</returns>
        public static CngKeyData GenerateAndSignKeyPair(IControlManager cm, KeyStore targetKeyStore, out string message, Action<string> creationStarted = null, bool setFromCache = true)
        {
            // Returns the key data with its new certificate installed, or null with message set. A
            // null message means the user cancelled.
            message = null;
            CngKeyData cngData;
            bool removed = false;
            // Only File and SmartCard modes give a CA target here; in other modes target stays
            // empty.
            Store.KeyLocation mode = KeyStoreCM.AppConfigInfo.ModeAppConfig; ;
            string target = string.Empty;

            if (mode == Store.KeyLocation.File)
                target = KeyStoreCM.AppConfigInfo.PfxPath;
            else if (mode == Store.KeyLocation.SmartCard)
                target = KeyStoreCM.AppConfigInfo.Reader;
            // cannot create a key and sign on a card that is also an certificate autority
            // EXCEPT if MicroCA is in smart card and key is in the smartcard
            if (target == targetKeyStore.Target)
            {
                // If the CA is on a smart card, the same reader is allowed by swapping cards
                // (removed). For a file CA, the same target is refused.
                if (mode == Store.KeyLocation.SmartCard)
                    removed = true;
                else
                {
                    message = tr("Target key store must be different than Certificate Authority key store.");
                    return null;
                }
            }


            var tableSubject = cm.GetSlave(TableSubject);
            // Refills the form from the previous run before the dialog opens.
            if (setFromCache)
                SetFromCache(cm);

            var subKeyCm = cm.GetSlave(Subject_CN);
            var createKey = cm.GetSlave(SubjectCreate);
            var cancelKey = cm.GetSlave(SubjectCancel);

            // When the store list changes, for example when a card is inserted or removed, the
            // Cancel control is flagged as changed on the UI thread. Removing the handler before
            // adding it prevents a double subscription.
            Action changeStoreList = new Action(() =>
            {
                DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
                {
                    if (cancelKey != null)
                        cancelKey.IsValueChanged = true;
                }), null);
            });
            Store.Instance.storeListChanged -= changeStoreList;
            Store.Instance.storeListChanged += changeStoreList;

            if (tableSubject != null && tableSubject.Control != null)
            {
                FormsDynTabPage storeToControl = tableSubject.Info.IDynParentControl as FormsDynTabPage;
                Control parentControl = storeToControl != null ? storeToControl.TabPage as Control : null;

                // The subject table is detached from its current parent so the dialog can host it.
                if (tableSubject.Control.Parent != null)
                    tableSubject.Control.Parent.Controls.Remove(tableSubject.Control); // remove from teparent

                List<IDynControl> controls = new List<IDynControl>();
                
                foreach (var key in subjectKeys)
                    controls.Add(cm.GetSlave(key));

                bool allValid = controls.All(c => c.IsValidData());

                // Create stays disabled until every subject field is valid and CN is non-empty.
                // The handler below also requires a password when the target is a FileKeyStore.
                createKey.AlwaysDisabled = !allValid || string.IsNullOrEmpty(subKeyCm.ValueString);

                DynLayoutDefs.ValueChangedDelegate valChanged = new DynLayoutDefs.ValueChangedDelegate((t) =>
                {
                    allValid = controls.All(c => c.IsValidData());
                    bool v = true;
                    if (targetKeyStore is FileKeyStore)
                        v = !string.IsNullOrEmpty(cm.GetSlave("Password").ValueString);
                    createKey.AlwaysDisabled = !allValid || string.IsNullOrEmpty(subKeyCm.ValueString) || !v;
                });
                controls.ForEach(c =>
                {
                    c.valueChanged -= valChanged;
                    c.valueChanged += valChanged;
                });
                var passwordCtrl = cm.GetSlave("Password");
                passwordCtrl.valueChanged -= valChanged;
                passwordCtrl.valueChanged += valChanged;
                // Blocks until the dialog closes. The handlers are removed right afterwards, so
                // the controls no longer call back into this method.
                DialogResult dialogResult;
                try
                {
                    dialogResult = EditMultipleValuesDialog.CreateGenericAutoSizeDialog(tr("Generate and sign key pair"), tableSubject.Control, cm.GetSlave(SubjectCreate), cm.GetSlave(SubjectCancel), parentControl);
                }
                finally
                {
                    controls.ForEach((c) => { c.valueChanged -= valChanged; });
                    passwordCtrl.valueChanged -= valChanged;
                    Store.Instance.storeListChanged -= changeStoreList;
                }

                if (dialogResult != DialogResult.OK)
                {
                    return null;
                }
            }
            else
                Store.Instance.storeListChanged -= changeStoreList;
            // Caches the input before validating it, so rejected input still reappears next time.
            CacheData(cm);

            string cn = cm.GetSlave(Subject_CN).ValueString;
            if (string.IsNullOrEmpty(cn))
            {
                message = tr("The Common Name must be non-empty.");
                return null;
            }
            
            var validFrom = GetValidFrom(cm.GetSlave("ValidFrom"));
            var validUntil = GetValidUntil(cm.GetSlave("ValidUntil"));
            // Enhanced key usage OIDs come "|"-separated; empty entries are skipped. For example,
            // "a|b|" gives two OIDs in one non-critical extension, while an empty string adds no
            // extension.
            var extensions = cm.GetSlave("Extensions").ValueString.Split("|".ToCharArray());
            string keyType = cm.GetSlave(KeyType).ValueString;
            string password = cm.GetSlave("Password").ValueString;

            
            X509ExtensionCollection collection = new X509ExtensionCollection();
            if (extensions.Length > 0)
            {
                OidCollection oids = new OidCollection();
                foreach (var ext in extensions)
                {
                    if(!string.IsNullOrEmpty(ext))
                        oids.Add(new Oid(ext));
                }
                if(oids.Count > 0)
                    collection.Add(new X509EnhancedKeyUsageExtension(oids, false));
            }

            var subject = string.Empty;
            var subjectName = GetSubjectName(cm);
            CngAlgorithm cngAlgorithm = null;
            int keySize = 0;
            string curve = string.Empty;
            // The CA key sits on the card in this reader, so the user is asked for another card.
            // In expert mode the user may confirm keeping the same card; otherwise a cancel
            // aborts.
            if (removed) // active MicroCA is stored on the same SmartCard (not certificate) as the generated key -> we ask for another smart card
            {
                KeyStore retval = WaitForCardWithoutCA(target);
                if (retval == null)
                {
                    if (Settings.Settings.ExpertMode)
                    {
                        if (TopMostMessageBox.Show("Expert only! Use same card?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        {
                            return null;
                        }
                    }
                    else
                        return null;



                }
                else
                    targetKeyStore = retval;
            }


            // The key type chosen in the form selects the algorithm, key size and curve of the
            // target store.
            targetKeyStore.TryGetCngAlgorithm(keyType, out cngAlgorithm, out keySize, out curve);

            if (cngAlgorithm == null)
            {
                message = tr("Unsupported algorithm specified.");
                return null;
            }

            // Set CngKeyUsages.Signing because CA has always this usage.
            CngKeyUsages cngKeyUsage = CngKeyUsages.Signing;

            // For smart cards with this exact ATR and an RSA algorithm, the usage becomes
            // Decryption when KeyPinCache parses as true.
            if (targetKeyStore is SmartCardStore card)
            {
                if (card.CardATR == "3B-7F-96-00-00-80-31-80-65-B0-85-03-00-EF-12-0F-FE-82-90-00" && cngAlgorithm.Algorithm.StartsWith("RSA"))
                {
                    bool isKeyAndPinCache = false;
                    if (bool.TryParse(cm.GetSlave("KeyPinCache").ValueString, out isKeyAndPinCache) && isKeyAndPinCache)
                        cngKeyUsage = CngKeyUsages.Decryption;
                }
            }

            if (creationStarted != null)
            {
                // The callback receives the common name just before key creation.
                creationStarted(cn);
            }
            WaitCursor = true;
            // On failure, subject holds the error text, which is returned below.
            bool retVal = targetKeyStore.CreateKeyPair(cngAlgorithm, keySize, curve, GlobalState.Instance.MainWindow.Handle, out cngData, out subject, cngKeyUsage);
            WaitCursor = false;
            if (retVal)
            {
                byte[] sign = null;
                byte[] csr = null;
                // The key name is kept so the same key can be found again after the cards are
                // swapped.
                string keyName = cngData.Key.KeyName;
                try
                {
                    // The request is signed with the new private key using SHA-256, over the same
                    // subject built from the form.
                    csr = CSR.GetCSR(cngData.Key, subjectName, CngAlgorithm.Sha256);
                    if (csr != null && csr.Length > 0)
                    {
                        // The CN is passed as the config key, together with the extension
                        // collection and the validity from the form. This lookup may prompt for
                        // the CA card.
                        sign = GetCACertAndSingCSR(out message, csr, string.Empty, validFrom, validUntil, cn, collection);

                        if (sign == null && !string.IsNullOrEmpty(message))
                        {
                            WaitCursor = false;
                            Crypto.NCryptDeleteKey(cngData.Key.Handle, 0);
                            return null; // Error
                        }
                    }
                    else
                    {
                        message = tr("Error creating certificate sign request");
                        Crypto.NCryptDeleteKey(cngData.Key.Handle, 0);
                        WaitCursor = false;
                        return null; // Error
                    }
                    if (sign != null && sign.Length > 0)
                    {
                        try
                        {
                            X509Certificate2 signCert = new X509Certificate2(sign);
                            // The signed certificate is added to the certificate cache before it
                            // is installed.
                            CacheKeyStore.AddToCache(signCert);

                            // The CA card was needed for signing, so the user is asked to reinsert
                            // the card holding the generated key. The key data is read again from
                            // that card before the certificate is set.
                            if (removed)
                            {
                                string cachedCN = string.Empty;
                                s_cache.TryGetValue(Subject_CN, out cachedCN);
                                var cardWithCertificate = WaitForCardWithoutCA(target, keyName, cachedCN);
                                if (cardWithCertificate != null)
                                {
                                    targetKeyStore = cardWithCertificate;
                                    var keys2 = targetKeyStore.GetKeys(null);
                                    if (keys2.ContainsKey(keyName))
                                        cngData = keys2[keyName];
                                }
                            }
                            WaitCursor = true;
                            // The password is passed with the certificate when it is written into
                            // the target store. On failure, subject carries the error text.
                            bool setCertRet = targetKeyStore.SetCertificate(cngData, signCert, out subject, password);
                            WaitCursor = false;
                            if (!setCertRet)
                            {
                                message = subject;
                                Crypto.NCryptDeleteKey(cngData.Key.Handle, 0);
                                WaitCursor = false;
                                return null;
                            }
                        }
                        catch (Exception ex)
                        {
                            message = ex.Message;
                            Crypto.NCryptDeleteKey(cngData.Key.Handle, 0);
                            WaitCursor = false;
                            return null;
                        }
                    }
                    else
                    {
                        message = tr("Error signing certificate");
                        Crypto.NCryptDeleteKey(cngData.Key.Handle, 0);
                        WaitCursor = false;
                        return null; // Error
                    }
                }
                catch (Exception ex)
                {
                    // Deletes the newly created key through its handle, so a failed CSR or signing
                    // step leaves no orphaned key.
                    Crypto.NCryptDeleteKey(cngData.Key.Handle, 0);
                    message = ex.Message;
                    return null;
                }
                return cngData;
            }

            // The key pair was not created; subject holds the store's message.
            message = subject;
            return null;
        }
        #endregion
    }
}
