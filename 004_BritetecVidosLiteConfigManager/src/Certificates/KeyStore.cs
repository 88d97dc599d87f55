/*
 * The key stores the web
 * server certificate (WebServerCertificate) and the certificate tools (KeyStoreGUI, CSR) work on,
 * with only the members they call.
 * - Store: the stores by location. SoftKeyStore targets are "<StoreLocation>/<StoreName>" (an
 *   X509Store: keys are certificates with their private keys, by thumbprint); File targets are a
 *   PFX file; smart card readers are not supported here (a DummyKeyStore, offline, no keys).
 * - CngKeyData: a certificate and, where the store holds it as a CNG key, that key.
 * - KeyStoreCM.AppConfigInfo: where the MicroCA key is kept (default: the user's software store,
 *   signatures valid 365 days). MicroCA.CertificateInfo: the configured MicroCA certificate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    public class CngKeyData
    {
        public CngKeyData(X509Certificate2 certificate, CngKey key)
        {
            Certificate = certificate;
            Key = key;
        }

        public X509Certificate2 Certificate { get; internal set; }
        public CngKey Key { get; }
    }

    public abstract class KeyStore
    {
        /// <summary>Set when the user cancelled while the store was opened.</summary>
        public bool m_cancelled;

        protected KeyStore(string target)
        {
            Target = target;
            Name = target;
        }

        public string Name { get; protected set; }
        public string Target { get; }
        public virtual bool Online => true;
        public KeyStore AdditionalStore { get; protected set; }

        /// <summary>The keys by ID; filter (a substring of the ID) may be null.</summary>
        public abstract Dictionary<string, CngKeyData> GetKeys(string filter = null);

        public abstract bool DeleteKey(string keyID);

        /// <summary>Stores a certificate with its private key; false with the error in message.</summary>
        public abstract bool AddCertificate(X509Certificate2 certificate, string password, out string message);

        public bool SetCertificate(CngKeyData keyData, X509Certificate2 certificate, out string message, string password)
        {
            X509Certificate2 withKey = certificate;
            if (!certificate.HasPrivateKey && keyData?.Key != null)
            {
                withKey = keyData.Key.Algorithm.Algorithm.Contains("RSA")
                    ? certificate.CopyWithPrivateKey(new RSACng(keyData.Key))
                    : certificate.CopyWithPrivateKey(new ECDsaCng(keyData.Key));
            }
            if (!AddCertificate(withKey, password, out message))
                return false;
            if (keyData != null) keyData.Certificate = withKey;
            return true;
        }

        /// <summary>"RSA2048", "RSA4096", "ECDSA_P256", "ECDSA_P384", "ECDSA_P521" (the key types the subject dialog offers).</summary>
        public bool TryGetCngAlgorithm(string keyID, out CngAlgorithm algorithm, out int keySize, out string curve)
        {
            algorithm = null;
            keySize = 0;
            curve = string.Empty;
            string id = (keyID ?? string.Empty).ToUpperInvariant().Replace("-", "").Replace("_", "");
            if (id.StartsWith("RSA") && int.TryParse(id.Substring(3), out keySize))
            {
                algorithm = CngAlgorithm.Rsa;
                return true;
            }
            switch (id)
            {
                case "ECDSAP256": algorithm = CngAlgorithm.ECDsaP256; keySize = 256; curve = "nistP256"; return true;
                case "ECDSAP384": algorithm = CngAlgorithm.ECDsaP384; keySize = 384; curve = "nistP384"; return true;
                case "ECDSAP521": algorithm = CngAlgorithm.ECDsaP521; keySize = 521; curve = "nistP521"; return true;
            }
            return false;
        }

        /// <summary>Makes a CNG key pair in this store (Windows CNG only); false with the error in subject.</summary>
        public bool CreateKeyPair(CngAlgorithm algorithm, int keySize, string curve, IntPtr hWnd, out CngKeyData keyData, out string subject, CngKeyUsages usages)
        {
            keyData = null;
            subject = string.Empty;
            try
            {
                var parameters = new CngKeyCreationParameters { KeyUsage = usages, ExportPolicy = CngExportPolicies.AllowPlaintextExport, ParentWindowHandle = hWnd };
                if (algorithm == CngAlgorithm.Rsa)
                    parameters.Parameters.Add(new CngProperty("Length", BitConverter.GetBytes(keySize), CngPropertyOptions.None));
                keyData = new CngKeyData(null, CngKey.Create(algorithm, "ks-" + Guid.NewGuid().ToString("N"), parameters));
                return true;
            }
            catch (Exception ex) when (ex is CryptographicException || ex is PlatformNotSupportedException || ex is NotImplementedException)
            {
                subject = ex.Message;
                return false;
            }
        }
    }

    /// <summary>A certificate store of this machine (X509Store).</summary>
    public class SoftwareKeyStore : KeyStore
    {
        public static string CurrentUser => GetTarget(StoreLocation.CurrentUser, StoreName.My);
        public static string LocalMachine => GetTarget(StoreLocation.LocalMachine, StoreName.My);

        public static string GetTarget(StoreLocation location, StoreName name) => location + "/" + name;

        private readonly StoreLocation m_location;
        private readonly StoreName m_name;

        public SoftwareKeyStore(string target) : base(target)
        {
            string[] parts = (target ?? string.Empty).Split('/');
            if (parts.Length != 2 || !Enum.TryParse(parts[0], out m_location) || !Enum.TryParse(parts[1], out m_name))
                throw new ArgumentException("Invalid software key store: " + target);
        }

        private X509Store OpenStore(OpenFlags flags)
        {
            var store = new X509Store(m_name, m_location);
            store.Open(flags);
            return store;
        }

        public override Dictionary<string, CngKeyData> GetKeys(string filter = null)
        {
            var keys = new Dictionary<string, CngKeyData>();
            var store = OpenStore(OpenFlags.ReadOnly);
            try
            {
                foreach (var cert in store.Certificates)
                    if (cert.HasPrivateKey && (filter == null || cert.Thumbprint.Contains(filter)))
                        keys[cert.Thumbprint] = new CngKeyData(cert, null);
            }
            finally { store.Close(); }
            return keys;
        }

        public override bool DeleteKey(string keyID)
        {
            var store = OpenStore(OpenFlags.ReadWrite);
            try
            {
                var found = store.Certificates.Find(X509FindType.FindByThumbprint, keyID, false);
                if (found.Count == 0) return false;
                store.RemoveRange(found);
                return true;
            }
            finally { store.Close(); }
        }

        public override bool AddCertificate(X509Certificate2 certificate, string password, out string message)
        {
            message = string.Empty;
            try
            {
                // Re-imported as persisted, so the private key stays with the stored certificate.
                var persisted = new X509Certificate2(certificate.Export(X509ContentType.Pfx, password), password,
                    X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable |
                    (m_location == StoreLocation.LocalMachine ? X509KeyStorageFlags.MachineKeySet : X509KeyStorageFlags.UserKeySet));
                var store = OpenStore(OpenFlags.ReadWrite);
                try { store.Add(persisted); }
                finally { store.Close(); }
                return true;
            }
            catch (CryptographicException ex)
            {
                message = ex.Message;
                return false;
            }
        }
    }

    /// <summary>A PFX file holding one certificate with its key.</summary>
    public class FileKeyStore : KeyStore
    {
        public FileKeyStore(string path) : base(path) { }

        public string Password { get; set; }

        public override bool Online => File.Exists(Target);

        public override Dictionary<string, CngKeyData> GetKeys(string filter = null)
        {
            var keys = new Dictionary<string, CngKeyData>();
            if (!Online) return keys;
            var collection = new X509Certificate2Collection();
            collection.Import(Target, Password, X509KeyStorageFlags.Exportable);
            foreach (var cert in collection)
                if (filter == null || cert.Thumbprint.Contains(filter))
                    keys[cert.Thumbprint] = new CngKeyData(cert, null);
            return keys;
        }

        public override bool DeleteKey(string keyID)
        {
            if (!GetKeys().ContainsKey(keyID)) return false;
            File.Delete(Target);
            return true;
        }

        public override bool AddCertificate(X509Certificate2 certificate, string password, out string message)
        {
            message = string.Empty;
            try
            {
                File.WriteAllBytes(Target, certificate.Export(X509ContentType.Pfx, password));
                Password = password;
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is CryptographicException)
            {
                message = ex.Message;
                return false;
            }
        }
    }

    /// <summary>A smart card in a reader (card ATR as "3B-..."); readers are not supported here.</summary>
    public class SmartCardStore : DummyKeyStore
    {
        public SmartCardStore(string reader, string cardATR) : base(reader)
        {
            CardATR = cardATR;
        }

        public string CardATR { get; }
    }

    /// <summary>A store that is not there (e.g. an empty reader): offline, no keys, takes nothing.</summary>
    public class DummyKeyStore : KeyStore
    {
        public DummyKeyStore(string target) : base(target) { }

        public override bool Online => false;

        public override Dictionary<string, CngKeyData> GetKeys(string filter = null) => new Dictionary<string, CngKeyData>();

        public override bool DeleteKey(string keyID) => false;

        public override bool AddCertificate(X509Certificate2 certificate, string password, out string message)
        {
            message = "Key store not available: " + Target;
            return false;
        }
    }

    public class Store
    {
        public enum KeyLocation { File, SmartCard, SoftKeyStore, LocalMachineSoftKeyStore }

        public static Store Instance { get; } = new Store();

        /// <summary>Raised when a store comes or goes (a card is inserted or removed).</summary>
        public event Action storeListChanged;

        private int m_openCount;

        public void Open() => m_openCount++;

        public void Close(bool force)
        {
            m_openCount = force ? 0 : Math.Max(0, m_openCount - 1);
        }

        public KeyStore GetStore(KeyLocation location, string target, bool wait = false)
        {
            return GetStores(location, target, wait).FirstOrDefault();
        }

        public List<KeyStore> GetStores(KeyLocation location, string target, bool wait)
        {
            switch (location)
            {
                case KeyLocation.SoftKeyStore:
                    return new List<KeyStore> { new SoftwareKeyStore(target) };
                case KeyLocation.LocalMachineSoftKeyStore:
                    return new List<KeyStore> { new SoftwareKeyStore(SoftwareKeyStore.LocalMachine) };
                case KeyLocation.File:
                    return new List<KeyStore> { new FileKeyStore(target) };
                default:
                    return new List<KeyStore> { new DummyKeyStore(target) };
            }
        }
    }

    /// <summary>Certificates signed in this session.</summary>
    public static class CacheKeyStore
    {
        private static readonly List<X509Certificate2> s_cache = new List<X509Certificate2>();

        public static void AddToCache(X509Certificate2 certificate)
        {
            lock (s_cache)
            {
                if (!s_cache.Any(c => c.Thumbprint == certificate.Thumbprint))
                    s_cache.Add(certificate);
            }
        }
    }

    public static class KeyStoreCM
    {
        public class AppConfig
        {
            public Store.KeyLocation ModeAppConfig { get; set; } = Store.KeyLocation.SoftKeyStore;
            public string PfxPath { get; set; } = string.Empty;
            public string Reader { get; set; } = string.Empty;
            /// <summary>Days a signed certificate is valid.</summary>
            public int SignatureValidity { get; set; } = 365;
        }

        public static AppConfig AppConfigInfo { get; } = new AppConfig();
    }

    public static class MicroCA
    {
        public static CertificateInfo CertificateInfo { get; set; } = new CertificateInfo(null);
    }
}
