/*
 * Decides whether connections to devices and web hosts meet the configured security policy, using
 * static, process-wide state. Init loads the encryption requirement, certificate verification
 * level, password policy and seal check from settings. A certificate check goes through
 * DefaultValidationSettings, which can raise the level for strict hosts, and then the private
 * ValidateRemoteCertificate. That method checks stored per-host trust exceptions and the embedded
 * trusted certificates, then calls CalculateTrustLevel, which builds an X509Chain configured for
 * the level. EncryptionPassed maps the resulting TrustLevel to a ConnectionReqStatus under the
 * encryption setting. Trust exceptions live in a known-hosts file that is loaded lazily under a
 * lock and extended after the user confirms in a certificate dialog. Seal checks against backups
 * and certificate display helpers are also here.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Britetec.VidosLite.ConfigManager.Certificates;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.OnlineUpdate;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Every method, property and field here is static, so one policy and one set of caches is
    /// shared by the whole process; changes made through the setters affect all later validations.
    /// </summary>
    public class CMSecurity
    {
        /// <summary>
        /// Encryption method for device connections 
        /// </summary>
        public enum EncryptionEn
        {
            /// <summary>
            /// With Optional, EncryptionPassed accepts a non-https protocol as Success and accepts
            /// any trust level.
            /// </summary>
            Optional,
            /// <summary>
            /// With Preferred, a non-https protocol or a certificate that is not Trusted yields
            /// Warning instead of Failed; it is also the only setting under which GetTrustWarning
            /// produces connection warnings.
            /// </summary>
            Preferred,
            /// <summary>
            /// With Required, a non-https protocol yields Failed, and only a Trusted certificate
            /// passes (Warning if trusted by exception).
            /// </summary>
            Required
        }

        public struct HttpCertificateVaidationResult
        {
            public bool Applied;
            public ConnectionReqStatus Encryption;
            public TrustLevel TrustLevel;
            public SslPolicyErrors SslPolicyErrors;
            public string Error;
        }

        /// <summary>
        /// Signature shared by the public ValidateRemoteCertificate and ValidateStrictMode, so
        /// either can be installed as ValidationWithCmPolicies.
        /// </summary>
        public delegate ValidationResult CertificateValidation(string url, X509Certificate2 certificate,
            IEnumerable<X509Certificate2> chain,
            SslPolicyErrors sslPolicyErrors, ITLS tls);

        /// <summary>
        /// Stays null until ValidationWithCmPolicies is first read or assigned; Init also
        /// overwrites it.
        /// </summary>
        private static CertificateValidation s_certValidationCallback = null;

        /// <summary>
        /// Returns callback for HttpHandler callback, which tries to apply security policies.
        /// </summary>
        internal static CertificateValidation ValidationWithCmPolicies
        {
            get
            {
                // Lazy default, so readers never get null unless a caller explicitly assigns null,
                // and even then the next read restores the default.
                if (s_certValidationCallback == null)
                {
                    s_certValidationCallback = ValidateRemoteCertificate;
                }
                return s_certValidationCallback;
            }
            set { s_certValidationCallback = value; }
        }


        /// <summary>
        /// Entries starting with "*." match any host whose name ends with the text after those two
        /// characters; other entries must equal the parsed host exactly (see
        /// DefaultValidationSettings).
        /// </summary>
        internal static List<string> s_strictValidationList = new List<string>
        {
            "*.cbs.boschsecurity.com",
            "*.remote.boschsecurity.com",
            "*.mozorg.cdn.mozilla.net",
            "*.cbs.vendor.example",
            "*.cbs.mivotra.com",
        };

        /// <summary>
        /// Hosts where strict validation has to be applied, regardless to configuration
        /// </summary>
        private static IEnumerable<string> HostsWithStrictValidation
        {
            // An iterator, so the setting and the update server URL are read again on every
            // enumeration and later changes are picked up without a restart.
            get
            {
                foreach (string h in s_strictValidationList)
                {
                    yield return h;
                }
                // Appended after the fixed entries; DefaultValidationSettings compares it with the
                // parsed host using plain equality unless it starts with "*.".
                yield return Settings.Settings.GetString("/config/ConfigManager/Network/IxdalinRemotePortalURL", true, true);

                yield return CheckUpdate.ServerUrl;
            }
        }

        /// <summary>
        /// Translates the text in the "CMSecurity" context; returns whatever the translator returns
        /// for the current language.
        /// </summary>
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("CMSecurity", text);
        }

        /// <summary>
        /// Guards the lazy load, so both certificate lists are filled once and together by
        /// GetTrustedCerts even when several threads validate at the same time.
        /// </summary>
        private static object Lock = new object();
        /// <summary>
        /// CA certificates from embedded resources; extra chain material for TrustedChain and
        /// AnyChain, and the accepted roots for the Trusted level in IgonreChainStatus.
        /// </summary>
        private static List<X509Certificate2> s_trustedCAcerts = null;
        /// <summary>
        /// Non-CA certificates from embedded resources; at strict hosts a leaf equal to one of them
        /// is accepted without chain building.
        /// </summary>
        private static List<X509Certificate2> s_trustedCerts = null;

        /// <summary>
        /// Builds a chain from a supplied certificate
        /// </summary>
        public static X509Chain TrustedChain(IEnumerable<X509Certificate2> chainOfCertficates)
        {
            // Chain for the Trusted level. It sets no AllowUnknownCertificateAuthority, and
            // revocation is checked offline over the whole chain.
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreRootRevocationUnknown;
            chain.ChainPolicy.VerificationTime = DateTime.Now;
            // Network retrieval is limited to three seconds, so validation callbacks do not block
            // for long on unreachable issuer URLs.
            chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 3);
            if (chainOfCertficates != null)
            {
                // The peer's own intermediates let the platform build the path even when those
                // issuers are not installed locally.
                chain.ChainPolicy.ExtraStore.AddRange(chainOfCertficates.ToArray());
            }
            // Reading TrustedCACerts triggers the one-time resource load if it has not happened
            // yet.
            if (TrustedCACerts.Count() > 0)
                chain.ChainPolicy.ExtraStore.AddRange(TrustedCACerts.ToArray());

            return chain;
        }

        /// <summary>
        /// Accepted certificates for Trusted and IssuedByThisCA validation
        /// </summary>
        public static IEnumerable<X509Certificate2> TrustedCACerts
        {
            get
            {
                // The null check and the load run inside the lock so two first callers cannot both
                // start filling the lists.
                lock (Lock)
                {
                    if (s_trustedCAcerts == null)
                        GetTrustedCerts();
                    return s_trustedCAcerts;
                }
            }
        }

        private static List<X509Certificate2> TrustedCerts
        {
            get
            {
                lock (Lock)
                {
                    if (s_trustedCerts == null)
                        GetTrustedCerts();
                    return s_trustedCerts;
                }
            }
        }
        /// <summary>
        /// Must run under Lock; both properties call it that way. Lists are created before any
        /// resource is read, so a failed resource still leaves usable, possibly partial, lists.
        /// </summary>
        private static void GetTrustedCerts()
        {
            s_trustedCAcerts = new List<X509Certificate2>();
            s_trustedCerts = new List<X509Certificate2>();
            // Only manifest resources whose name starts with the TrustedCerts content prefix are
            // imported, so adding a certificate means embedding it under that prefix.
            foreach (string x in System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames().Where(x => x.StartsWith("Britetec.VidosLite.ConfigManager.Content.TrustedCerts")))
            {
                try
                {
                    using (Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(x))
                    {
                        byte[] bytes = new byte[s.Length];
                        s.Read(bytes, 0, (int)s.Length);
                        X509Certificate2 cert = new X509Certificate2();
                        cert.Import(bytes);
                        if (cert != null)
                        {
                            // CertificateCache.IsCA decides the split; a CA goes to the chain
                            // extra store and root matching, anything else to the direct-match
                            // list.
                            if (CertificateCache.IsCA(cert))
                            {
                                s_trustedCAcerts.Add(cert);
                            }
                            else
                            {
                                s_trustedCerts.Add(cert);
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Creates x509 chain which is expected to contain single CA root and any intermediate CA.
        /// If chainOfCerficates contains such certificates, these are copied to ExtraStore, otherwise only default MicroCa is used.
        /// MicroCa is alvways copied to ExtraStore.
        /// </summary>
        /// <param name="chainOfCertficates">leaf ...[ intermediates]... [root] certificate chain</param>
        public static X509Chain AnyChain(IEnumerable<X509Certificate2> chainOfCertificates)
        {
            // Chain for the Valid level and for ShowCertificate. It adds the peer certificates,
            // the embedded CAs and the MicroCA certificate when one is configured, and checks
            // revocation offline for the end certificate only.
            X509Chain chain = new X509Chain();

            chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
            // CalculateTrustLevel ignores the result of Build and judges the ChainStatus entries
            // itself, so whether UntrustedRoot or PartialChain counts is decided in
            // IgonreChainStatus.
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority
                | X509VerificationFlags.IgnoreRootRevocationUnknown;
            chain.ChainPolicy.VerificationTime = DateTime.Now;
            chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 3);

            if (chainOfCertificates != null)
            {
                chain.ChainPolicy.ExtraStore.AddRange(chainOfCertificates.ToArray());
            }
            if (TrustedCACerts.Count() > 0)
                chain.ChainPolicy.ExtraStore.AddRange(TrustedCACerts.ToArray());

            // When no MicroCA certificate is configured, the chain is built only from the peer's
            // certificates and the embedded CAs.
            if (MicroCA.CertificateInfo.Certificate != null)
                chain.ChainPolicy.ExtraStore.Add(MicroCA.CertificateInfo.Certificate);

            return chain;
        }

        /// <summary>
        /// Certificate chain validation requirering root CA to be issued by current CA info from configuration
        /// </summary>
        /// <param name="chainOfCertficates"></param>
        /// <returns></returns>
        public static X509Chain ThisCAChain(IEnumerable<X509Certificate2> chainOfCertficates)
        {
            // Chain for the IssuedByThisCA level. Unlike the other two it leaves out the embedded
            // CAs, so only the peer's certificates and the MicroCA certificate can complete the
            // path.
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
            // An UntrustedRoot entry is accepted later only when the built root equals the MicroCA
            // certificate (see IgonreChainStatus).
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority
                | X509VerificationFlags.IgnoreRootRevocationUnknown;

            if (chainOfCertficates != null)
            {
                chain.ChainPolicy.ExtraStore.AddRange(chainOfCertficates.ToArray());
            }
            if (MicroCA.CertificateInfo.Certificate != null)
                chain.ChainPolicy.ExtraStore.Add(MicroCA.CertificateInfo.Certificate);
            chain.ChainPolicy.VerificationTime = DateTime.Now;
            chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 3);
            return chain;
        }

        /// <summary>
        /// Default protocol for new connections
        /// </summary>
        public static String DefaultProtocol
        {
            get
            {
                return "https";
            }
        }

        /// <summary>
        /// Applies until Init reads the Encryption setting.
        /// </summary>
        private static EncryptionEn m_connectionEncryption = EncryptionEn.Required;

        /// <summary>
        /// Protocol encryption.
        /// </summary>
        /// <returns></returns>
        public static EncryptionEn EncryptConnection
        {
            get { return m_connectionEncryption; }
            set { m_connectionEncryption = value; }
        }

        private static bool m_sealIntegrity = false;

        public static bool SealCheckEnabled
        {
            get { return m_sealIntegrity; }
            set { m_sealIntegrity = value; }
        }

        public enum SealIntegrity
        {
            CanNotCheck,
            Integral,
            Broken
        }
        /// <summary>
        /// Returns at once; the check runs as a task from TaskFactory.Instance.Factory, so the
        /// callback runs off the caller's thread and the caller must marshal any UI work itself.
        /// </summary>
        public static void CheckSealIntegrity(RcppDevice device, Action<SealIntegrity, string> action, bool sealSet)
        {
            TaskFactory.Instance.Factory.StartNew(() =>
            {
                CheckSealIntegrityPrivate(device, action, sealSet);
            });
        }

        /// <summary>
        /// Compares the device's current seal state with the first backup that holds data for this
        /// device. If sealSet is false, a seal recorded in that backup means Broken, otherwise
        /// CanNotCheck. If sealSet is true, the live seal is read and compared, giving Integral on
        /// a match or Broken with a message otherwise. A backup without a seal, or no backup at
        /// all, leaves CanNotCheck.
        /// </summary>
        private static async void CheckSealIntegrityPrivate(RcppDevice device, Action<SealIntegrity, string> action, bool sealSet)
        {
            // Devices whose SWVersionInt is 1616 or lower cannot report their seal, so they get
            // CanNotCheck without any backup lookup.
            if (device == null || device.SWVersionInt <= 1616) // Limited to 9.0.16.0; getting of seal status is limited to 1616 too
            {
                action?.Invoke(SealIntegrity.CanNotCheck, null);
                return;
            }
            SoftwareSeal seal = null;
            if (sealSet)
            {
                seal = new SoftwareSeal(device);
                // The live seal status must be loaded before its SealData is compared with the
                // backup below.
                await seal.GetSealStatus();
            }
            SealIntegrity si = SealIntegrity.CanNotCheck;
            string error = null;

            // Backups are checked in the enumeration order of BackupsByFile; null entries are
            // dropped, and the first one holding data for the device decides the result.
            foreach (BackupData bd in BackupData.BackupsByFile.Select(x => x.Value).Where(x => x != null))
            {
                DeviceBackupData dbd;
                if (bd.TryGetByDevice(device, out dbd))
                {
                    if (!sealSet)
                    {
                        if (dbd.HasSeal)
                        {
                            si = SealIntegrity.Broken;
                            error = string.Format(tr("Seal from {0} stored in backup from {1} is no more set!"), dbd.SealSetTimestamp, bd.DateTime);
                        }
                        // Stops at the first matching backup whether or not it recorded a seal.
                        break;
                    }
                    else if (dbd.HasSeal)
                    {
                        si = SealIntegrity.Broken;
                        // The device timestamp goes through DeviceBackupData.GetSealTime so it is
                        // in the same form as the stored one; both the time and the random value
                        // must match.
                        if (dbd.SealSetTimestamp == DeviceBackupData.GetSealTime(seal.SealData.SealSetTimestamp)
                            && dbd.SealRandom == seal.SealData.SealRandom)
                        {
                            si = SealIntegrity.Integral;
                        }
                        else
                        {
                            error = string.Format(tr("Seal from {0} stored in backup from {1} is not the same as current one!"), dbd.SealSetTimestamp, bd.DateTime);
                        }
                    }
                    // Only the first backup holding data for the device is considered, even when
                    // that backup has no seal.
                    break;
                }
            }

            // The error stays null unless the result is Broken.
            action(si, error);
        }

        //true = modification of connection parameters is forbidden, false = default value, devices are connectable
        private static bool m_passwordPolicy = true;

        /// <summary>
        /// Enabled password policy
        /// </summary>
        public static bool PasswordPolicy
        {
            get { return m_passwordPolicy; }
            set { m_passwordPolicy = value; }
        }

        public enum X509CertificateVerification
        {
            /// <summary>
            /// No validation of the certificate is done.
            /// </summary>
            None,
            /// <summary>
            /// This level checks for presence for root CA certificate and that it is non-root
            /// CA certificate signed with this root CA certificate.
            /// </summary>
            Valid,
            /// <summary>
            /// This level also checks partial and full chain for validity.
            /// </summary>
            Trusted,
            /// <summary>
            /// This level make sure, that root CA certificate is imported from Vidos LITE installation only,
            /// which cuts possible MIM attack on certificate signing service.
            /// </summary>
            IssuedByThisCA
        }

        /// <summary>
        /// Trusted applies until Init, or any other caller, assigns a level.
        /// </summary>
        static X509CertificateVerification m_authenticateCertificate = X509CertificateVerification.Trusted;
        /// <summary>
        /// Current value of certificate verification level.
        /// </summary>
        public static X509CertificateVerification CertificateVerificationLevel
        {
            get { return m_authenticateCertificate; }
            // Any assignment marks the settings as loaded, so after the first assignment
            // CalculateTrustLevel no longer calls Init, even when that assignment did not come
            // from Init.
            set
            {
                m_authenticateCertificate = value;
                if (initialized)
                {
                    List<IDevice> devices = new List<IDevice>(DeviceManager.Devices);
                }
                initialized = true;
            }
        }

        /// <summary>
        /// Display text for the current level; a value outside the enum, for example one cast from
        /// a bad setting, gives "Unknown".
        /// </summary>
        public static string CertVerificationLevel
        {
            get
            {
                switch (CertificateVerificationLevel)
                {
                    case X509CertificateVerification.None: return tr("No validation");
                    case X509CertificateVerification.Valid: return tr("Valid");
                    case X509CertificateVerification.IssuedByThisCA: return tr("Issued by this CA");
                    case X509CertificateVerification.Trusted: return tr("Trusted");
                }

                return tr("Unknown");
            }
        }

        /// <summary>
        /// Decides on the protocol alone. "https" in any case gives Success; otherwise the
        /// encryption setting decides, and a setting value outside the enum gives Unknown.
        /// </summary>
        public static ConnectionReqStatus EncryptionPassed(string protocol)
        {
            // if https then let's say it's all ok
            if (String.Compare(protocol, "https", true) == 0)
                return ConnectionReqStatus.Success;

            switch (EncryptConnection)
            {
                case EncryptionEn.Required: return ConnectionReqStatus.Failed;
                case EncryptionEn.Preferred: return ConnectionReqStatus.Warning;
                case EncryptionEn.Optional: return ConnectionReqStatus.Success;
            }

            return ConnectionReqStatus.Unknown;
        }

        /// <summary>
        /// Uses the device's stored server certificates (leaf first) and trust exception flag,
        /// together with its TrustLevel, and computes name errors against the device's IP address,
        /// host and domain name.
        /// </summary>
        public static ConnectionReqStatus EncryptionPassed(IDevice device)
        {
            X509Certificate2 cert = null;
            List<X509Certificate2> certList = new List<X509Certificate2>();
            bool trustException = false;

            // Without TLS data, or with no server certificates, cert stays null and no trust
            // exception is assumed, which the mapping treats as a missing certificate.
            if (device.TLS != null && device.TLS.ServerCertificate.Count() > 0)
            {
                cert = device.TLS.ServerCertificate.FirstOrDefault();
                certList.AddRange(device.TLS.ServerCertificate);
                // The certificate-changed flag is discarded; only whether an exception currently
                // matches matters for the status.
                trustException = device.TLS.TrustException(out bool _);
            }
            // A reachable device that has no trust result yet and uses a protocol other than
            // lowercase "https" is rejected at once under Required, before the certificate
            // mapping.
            if (EncryptConnection == EncryptionEn.Required
                && device.TrustLevel == TrustLevel.Unknown
                && device.Status != DeviceStatus.Unreachable
                && device.URL.Protocol != "https")
            {
                return ConnectionReqStatus.Failed;
            }

            return EncryptionPassed(device.TrustLevel, trustException, device.URL.URL, cert,
                certList,
                GetSslPolicyErrors(cert, device.URL.IpAddress, device.URL.Host, device.URL.DomainName));
        }

        /// <summary>
        /// Performs a full validation for the URL, with the strict-host level applied, and maps the
        /// resulting trust level; trustLevel and error give the details behind the returned status.
        /// </summary>
        public static ConnectionReqStatus EncryptionPassed(string urlString,
                    X509Certificate2 cert,
                    IEnumerable<X509Certificate2> chain,
                    SslPolicyErrors sslPolicyErrors, ITLS tls, out CMSecurity.TrustLevel trustLevel, out string error)
        {
            bool ui;
            var certificateVerificationLevel = DefaultValidationSettings(urlString, out ui);
            trustLevel = ValidateRemoteCertificate(certificateVerificationLevel, ui, urlString, cert, chain, sslPolicyErrors, tls, out error, out bool trustException);
            return EncryptionPassed(trustLevel, trustException, urlString, cert, chain, sslPolicyErrors);
        }

        private static ConnectionReqStatus EncryptionPassed(TrustLevel trustLevel,
            bool trustException,
            string urlString,
            X509Certificate2 cert,
            IEnumerable<X509Certificate2> chain,
            SslPolicyErrors sslPolicyErrors)
        {
            bool certificatePresent = cert != null;

            switch (EncryptConnection)
            {
                case EncryptionEn.Required:
                    if (trustLevel == TrustLevel.Unknown)
                    {
                        return urlString.StartsWith("https") ? ConnectionReqStatus.Unknown : ConnectionReqStatus.Failed;
                    }
                    // - we require CA verified certificate
                    if (!certificatePresent || trustLevel != CMSecurity.TrustLevel.Trusted)
                        return ConnectionReqStatus.Failed;

                    if (trustLevel == CMSecurity.TrustLevel.Trusted)
                    {
                        return trustException ? ConnectionReqStatus.Warning : ConnectionReqStatus.Success;
                    }
                    break;
                case EncryptionEn.Preferred:
                    if (!certificatePresent || trustLevel != CMSecurity.TrustLevel.Trusted || trustException)
                    {
                        // i.e. we prefer certificate, but there's none
                        // or substitute certificate
                        return ConnectionReqStatus.Warning;
                    }
                    if (trustLevel == CMSecurity.TrustLevel.Trusted)
                    {
                        return ConnectionReqStatus.Success;
                    }
                    break;
                case EncryptionEn.Optional:
                    return ConnectionReqStatus.Success;
            }

            return ConnectionReqStatus.Unknown;
        }

        /// <summary>
        /// Called for certificate validating for HttpClient.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        public static bool RemoteCertificateValidationCallback(object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // Adapter for HttpClient certificate callbacks. It uses the platform's chain elements
            // as the chain; the leaf appears twice but is de-duplicated by thumbprint in
            // ValidateRemoteCertificate.
            List<X509Certificate2> certs = new List<X509Certificate2>();

            foreach (X509ChainElement ce in chain.ChainElements)
            {
                certs.Add(ce.Certificate);
            }
            X509Certificate2 cert = new X509Certificate2(certificate);
            bool giveUserOption = false;
            var certificateVerificationLevel = CertificateVerificationLevel;
            string url = string.Empty;
            {
                // Only an HttpRequestMessage sender provides a URL; with any other sender the
                // global level is used, no user prompt is possible, and the URL is empty.
                var sndr = sender as System.Net.Http.HttpRequestMessage;
                if (sndr != null)
                {
                    url = sndr.RequestUri.Scheme + "://" + sndr.RequestUri.Authority;
                    certificateVerificationLevel = DefaultValidationSettings(url, out giveUserOption);
                }
            }
            var trustLevel = ValidateRemoteCertificate(certificateVerificationLevel, giveUserOption, url, cert, certs, sslPolicyErrors, null,
                out string error, out bool trustException);

            // A certificate accepted by a stored exception, or judged Trusted by this policy, is
            // accepted even when the platform reported SSL errors.
            if (trustException || trustLevel == TrustLevel.Trusted)
            {
                // accept by exception
                return true;
            }
            // standard validation, using certstores
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Returns true under Optional or Preferred; under Required, false as soon as any device
        /// URL uses a protocol other than lowercase "https". Each element must be an IDevice,
        /// otherwise the foreach cast throws InvalidCastException.
        /// </summary>
        public static bool EncryptionPassed(ArrayList deviceList)
        {
            // if not Required then it's all ok
            if (CMSecurity.EncryptConnection != EncryptionEn.Required)
                return true;

            foreach (IDevice dev in deviceList)
                if (dev.URL.Protocol != "https")
                    return false;
            return true;
        }

        /// <summary>
        /// Compares only the last element of a built chain, which is the root or the highest
        /// certificate found, with caCert by thumbprint and then by Equals. A null argument or an
        /// empty chain gives false.
        /// </summary>
        public static bool RootMatching(X509Chain chain, X509Certificate2 caCert)
        {
            if (caCert == null || chain == null || chain.ChainElements.Count == 0)
                return false;
            var selfSigned = chain.ChainElements[chain.ChainElements.Count - 1];

            return ContainsCert(new List<X509Certificate2> { selfSigned.Certificate
            }, caCert);
        }

        /// <summary>
        /// Returns true, when certificate signed by leaf of chain
        /// </summary>
        /// <param name="chain"></param>
        /// <param name="caCert"></param>
        /// <returns></returns>
        public static bool AnyCaCertMatching(X509Chain chain, X509Certificate2 caCert)
        {
            if (caCert == null || chain == null || chain.ChainElements.Count <= 1)
                return false;

            return ContainsCert(
                    chain.ChainElements.Cast<X509ChainElement>().Skip(1).Where(c => c != null && c.Certificate != null).Select(c => c.Certificate),
                    caCert);
        }

        /// <summary>
        /// Selects the chain type for a level; None matches no case and returns null, so no chain
        /// is built for it.
        /// </summary>
        private static X509Chain GetChain(IEnumerable<X509Certificate2> chainElements, X509CertificateVerification certificateVerificationLevel)
        {
            X509Chain chain = null;
            switch (certificateVerificationLevel)
            {
                case X509CertificateVerification.Valid:
                    chain = AnyChain(chainElements);
                    break;
                case X509CertificateVerification.Trusted:
                    chain = TrustedChain(chainElements);
                    break;
                case X509CertificateVerification.IssuedByThisCA:
                    chain = ThisCAChain(chainElements);
                    break;
            }
            return chain;
        }
                
        /// <summary>
        /// Compares label by label after splitting on dots, case-insensitively; a "*" label in the
        /// certificate name matches exactly one label at any position. For example, "*.example.com"
        /// matches "cam.example.com" (three labels each), but not "a.cam.example.com" (four labels
        /// against three).
        /// </summary>
        public static bool IsHostMatching(string certName, params string[] urls)
        {
            if (string.IsNullOrEmpty(certName))
                return false;

            string[] san = certName.Split(".".ToCharArray());
            foreach (string u in urls)
            {
                if (!string.IsNullOrEmpty(u))
                {
                    string[] u1 = u.Split(".".ToCharArray());
                    // Names with different label counts never match, so a wildcard cannot cover
                    // several labels or an empty one.
                    if (u1.Length == san.Length)
                    {
                        bool add = true;
                        for (int i = 0; i < u1.Length; i++)
                        {
                            if (san[i] != "*" && !san[i].Equals(u1[i], StringComparison.OrdinalIgnoreCase))
                            {
                                add = false;
                                break;
                            }
                        }
                        if (add)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Discovers all dns names in ASN1 certificate extension
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private static List<string> FindExtension(Asn1Stream stream)
        {
            List<string> san = null;
            while (!stream.Empty && !stream.EOF)
            {
                int tag = stream.ReadTag();
                if (tag == 0x30) // SEQUENCE
                {
                    san = FindExtension(stream.ReadSequence());
                    if (san != null)
                        return san;
                }

                if (tag == 0x03) // BIT STRING
                {
                    san = FindExtension(new Asn1Stream(stream.ReadTagRaw(tag)));
                    if (san != null)
                        return san;
                }
                else if (tag == 0x31) // EKST_GENERAL_NAMES
                {
                    byte[] tmp = stream.ReadTagRaw(0x31);
                    if (tmp == null)
                        return null;
                    san = FindExtension(new Asn1Stream(tmp));
                    if (san != null)
                        return san;
                }
                else if ((tag & 0x80) == 0x80) // GeneralName found
                {
                    byte[] tmp = stream.ReadTagRaw(tag);
                    if (san == null)
                        san = new List<string>();
                    try
                    {
                        switch (tag & 0x0F)
                        {
                            case 0x02:
                                san.Add(Encoding.UTF8.GetString(tmp));
                                break;
                            case 0x07:
                                san.Add(new System.Net.IPAddress(tmp).ToString());
                                break;
                        }
                    }
                    catch { }
                }
                else
                    stream.SkipAny();
            }
            return san;
        }

        /// <summary>
        /// The method does not check certificate validity, it used to give user the clue, what is wrong with cert.
        /// ALWAYS call IsTrustedByException first. Browser check SSL error status first and then connect to the host with admin consent..
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public static SslPolicyErrors GetSslPolicyErrors(X509Certificate2 certificate, params string[] urls)
        {
            SslPolicyErrors spe = SslPolicyErrors.None;
            if (certificate == null)
            {
                spe = SslPolicyErrors.RemoteCertificateNotAvailable;
            }
            else
            {
                var names = new X509NameType[]
                {
                    X509NameType.DnsFromAlternativeName,
                    X509NameType.DnsName,
                    X509NameType.SimpleName,
                    X509NameType.UrlName
                };

                // Subject names of four kinds are gathered; empty results are harmless because
                // IsHostMatching rejects empty names.
                List<string> userNames = names.Select(n => certificate.GetNameInfo(n, false)).ToList();

                if (certificate.Extensions != null)
                {
                    X509Extension ext = certificate.Extensions.Cast<X509Extension>()
                        .FirstOrDefault(e => e.Oid.Value.Equals("2.5.29.17"));
                    // SAN 
                    if (ext != null)
                    {
                        // The raw extension bytes are parsed with FindExtension, so DNS names and
                        // IP addresses from the alternative-name list are also compared, including
                        // IP entries that GetNameInfo does not return.
                        List<string> uNames = FindExtension(new Asn1Stream(ext.RawData));
                        if (uNames != null)
                            userNames.AddRange(uNames);
                    }
                }

                // Every collected name is tried against every URL; one match anywhere clears the
                // error.
                if (!userNames.Any(n => IsHostMatching(n, urls)))
                {
                    spe = SslPolicyErrors.RemoteCertificateNameMismatch;
                }
            }
            return spe;
        }

        /// <summary>
        /// Validate certificate for strict mode origins.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="cert"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <param name="tls"></param>
        /// <returns></returns>
        public static ValidationResult ValidateStrictMode(string url,
            X509Certificate2 cert,
            IEnumerable<X509Certificate2> chain,
            SslPolicyErrors sslPolicyErrors, ITLS tls)
        {
            var tl = ValidateRemoteCertificate(X509CertificateVerification.Trusted, true, url, cert, chain, sslPolicyErrors, tls,
                out string error, out bool trustException);
            return new ValidationResult()
            {
                Trust = tl,
                ErrorMessage = error,
                TrustException = trustException
            };
        }

        /// <summary>
        /// Global certificate validation (with global or device-specific settings). Global configuration is stored in Configuration File.
        /// </summary>
        /// <param name="url">*.*.* string form or IP address</param>
        /// <param name="cert">Leaf certificate that provides the URL</param>
        /// <param name="chain">.cer files to be the complete certificate chain</param>
        /// <returns></returns>
        public static ValidationResult ValidateRemoteCertificate(string url,
            X509Certificate2 cert,
            IEnumerable<X509Certificate2> chain,
            SslPolicyErrors sslPolicyErrors, ITLS tls)
        {
            var tl = ValidateRemoteCertificate(DefaultValidationSettings(url, out bool ui), ui,
                url, cert, chain, sslPolicyErrors, tls, out string error, out bool trustException);
            return new ValidationResult()
            {
                Trust = tl,
                ErrorMessage = error,
                TrustException = trustException
            };
        }

        /// <summary>
        /// For example, with a strict entry "*.sub.example.com", the host "cam.sub.example.com"
        /// ends with "sub.example.com", so the level becomes Trusted and askUser is true. For any
        /// other host the configured level is returned and askUser is false.
        /// </summary>
        private static CMSecurity.X509CertificateVerification DefaultValidationSettings(string url, out bool askUser)
        {
            var certificateVerificationLevel = CertificateVerificationLevel;
            var parsedURL = new Url(url);
            askUser = false;
            if (HostsWithStrictValidation.Any(x => (x.StartsWith("*.") && parsedURL.Host.EndsWith(x.Substring(2))) || parsedURL.Host == x))
            {
                certificateVerificationLevel = X509CertificateVerification.Trusted;
                askUser = true;
            }
            return certificateVerificationLevel;
        }

        /// <summary>
        /// Order of decisions: a matching stored exception wins; then, if prompting is allowed, a
        /// leaf equal to an embedded non-CA certificate is Trusted; otherwise the chain is
        /// evaluated, and a NotTrusted result may still become Trusted if the user accepts an
        /// exception.
        /// </summary>
        private static TrustLevel ValidateRemoteCertificate(X509CertificateVerification certificateVerificationLevel,
            bool askUser, // certificate validation, with trust level from certificateVerificationLevel
            string url,
            X509Certificate2 cert,
            IEnumerable<X509Certificate2> chain,
            SslPolicyErrors sslPolicyErrors,
            ITLS tls,
            out string error, out bool trustException)
        {
            error = null;
            trustException = false;

            TrustLevel trustLevel = TrustLevel.Unknown;

            // Working list with the leaf first, followed by the unique chain certificates;
            // CalculateTrustLevel relies on this order to take the first entry as the certificate
            // to build.
            List<X509Certificate2> tl = new List<X509Certificate2>();

            if (cert != null)
                tl.Add(cert);

            if (chain != null)
            {
                // avoid duplicates
                foreach (var c in chain)
                {
                    bool found = false;
                    foreach (var cc in tl)
                    {
                        // Thumbprints are compared as character sequences, so a certificate
                        // repeated in the chain, such as the leaf that the platform chain also
                        // contains, is added only once.
                        if (cc.Thumbprint.SequenceEqual(c.Thumbprint))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                        tl.Add(c);
                }
            }
            var certToValidate = tl.FirstOrDefault();

            Url parsedUrl = new Url(url);
            var urlID = parsedUrl.ID;
            // The device lookup tries the URL ID first, then the IP address, and then, for valid
            // hosts, the domain name; a found device provides the URL ID that keys the exception,
            // so the same device shares one exception whichever address was used.
            var device = DeviceManager.GetDeviceByUrlID(parsedUrl.ID);
            if (device == null)
                device = DeviceManager.GetDeviceByIpAddress(parsedUrl.IpAddress);
            if (device == null && parsedUrl.IsValidHost)
                device = DeviceManager.GetDeviceByDomainName(parsedUrl.Host);

            if (device != null)
            {
                if (tls == null)
                    tls = device.TLS;
                urlID = device.URL.ID;
            }
            // The certificate-changed flag is not needed here; a changed key simply fails the
            // exception check and validation continues.
            if (IsTrustedByException(tl, urlID, out bool chagedCert))
            {
                trustException = true;

                return TrustLevel.Trusted;
            }
            else if (askUser && ContainsCert(TrustedCerts, certToValidate))
            {
                return TrustLevel.Trusted;
            }

            CalculateTrustLevel(certificateVerificationLevel, tl, sslPolicyErrors,
                out X509Certificate2Collection certList, out trustLevel, out error);

            // The prompt appears only for NotTrusted; NoCertificate or Unknown never prompts. The
            // call blocks until the user answers on the main window thread.
            if (askUser && trustLevel == TrustLevel.NotTrusted && AddCerificateException(tl, urlID))
            {
                trustException = true;
                return TrustLevel.Trusted;
            }
            return trustLevel;
        }

        /// <summary>
        /// An empty collection or a null certificate gives false; certs itself must not be null.
        /// The thumbprint is compared first, then Equals.
        /// </summary>
        public static bool ContainsCert(IEnumerable<X509Certificate2> certs, X509Certificate2 cert)
        {
            if (certs.Count() == 0 || cert == null)
                return false;
            foreach (var c in certs)
            {
                try
                {
                    if (c.Thumbprint == cert.Thumbprint && cert.Equals(c))
                    {
                        return true;
                    }
                }
                catch (System.Security.Cryptography.CryptographicException cex)
                {
                    CmLog.Log(LoggingType.Security, "ValidateRemoteCertificate :" + cex.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// More simple interface for calculating trust level
        /// </summary>
        /// <param name="chainOfCerts"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <param name="onValidated"></param>
        /// <param name="device"></param>
        public static void CalculateTrustLevel(IEnumerable<X509Certificate2> chainOfCerts,
            SslPolicyErrors sslPolicyErrors,
            Action<X509Certificate2Collection, TrustLevel, string> onValidated,
            IDevice device = null)
        {
            TaskFactory.Instance.Factory.StartNew(() =>
            {
                CalculateTrustLevel(CertificateVerificationLevel,
                chainOfCerts, sslPolicyErrors,
                out var certs, out var result, out var error);

                onValidated?.Invoke(certs, result, error);
            });
        }

        /// <summary>
        /// Validate certificates, if matched with CA chain or certificate validation lever.
        /// </summary>
        /// <param name="certificateVerificationLevel"></param>
        /// <param name="chainOfCerts"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <param name="certCollection">usable certificate part of chain (self-signed roots and intermediate chain certificates are removed)</param>
        /// <param name="result"></param>
        /// <param name="errorMessage"></param>
        private static void CalculateTrustLevel(
            X509CertificateVerification certificateVerificationLevel,
            IEnumerable<X509Certificate2> chainOfCerts,
            SslPolicyErrors sslPolicyErrors,
            out X509Certificate2Collection certCollection, out TrustLevel result, out string errorMessage)
        {
            var certs = chainOfCerts.Where(c => c != null).ToList();
            certCollection = new X509Certificate2Collection(certs.ToArray());

            result = TrustLevel.NoCertificate;
            errorMessage = null;
            if (chainOfCerts.Count() == 0)
            {
                errorMessage = tr("Missing certificate");
                return;
            }
            // Settings are loaded on first use here, but only if no level has been assigned yet.
            if (!initialized)
            {
                Init();
            }

            StringBuilder errorBuilder = new StringBuilder();

            if (certs.Count() > 0)
            {
                result = TrustLevel.NotTrusted;
                X509Certificate2 cert = certs.First();

                X509Chain chain = null;

                // The first certificate is built, and the rest only supply extra store material
                // for the chain.
                chain = GetChain(certs.Skip(1),
                    certificateVerificationLevel);

                // Level None has no chain (GetChain returns null) and is Trusted without any name
                // or chain check.
                if (certificateVerificationLevel == X509CertificateVerification.None)
                {
                    // we don't care about cert, everything is valid
                    result = CMSecurity.TrustLevel.Trusted;
                }
                else
                {
                    bool nameMismatch = sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch);

                    // A name mismatch decides NotTrusted at once; clearing the chain skips Build,
                    // so only the mismatch message is reported.
                    if (nameMismatch)
                    {
                        result = CMSecurity.TrustLevel.NotTrusted;
                        errorBuilder.Append(tr("Remote certificate name mismatch"));
                        // no use for checking against host
                        chain = null;
                    }
                }
                if (chain != null)
                {
                    bool buildFailed = false;
                    try
                    {
                        // An exception from Build is recorded and forces a non-Trusted result, but
                        // the ChainStatus entries are still reported below.
                        chain.Build(cert);
                    }
                    catch (Exception ex)
                    {
                        buildFailed = true;
                        errorBuilder.Append(ex.Message);
                    }

                    // Statuses that IgonreChainStatus accepts for this level are filtered out, and
                    // Trusted requires that none remain.
                    var statuses = chain.ChainStatus.Where(x => !IgonreChainStatus(chain, certificateVerificationLevel, x));
                    if (!buildFailed && statuses.Count() == 0)
                    {
                        result = TrustLevel.Trusted;
                    }
                    else
                    {
                        foreach (var chainStatus in statuses)
                        {
                            if (errorBuilder.Length > 0)
                                errorBuilder.Append("\r\n");
                            // At IssuedByThisCA an unaccepted UntrustedRoot means the root is not
                            // the MicroCA certificate, so that message replaces the platform text.
                            if (chainStatus.Status == X509ChainStatusFlags.UntrustedRoot
                                && certificateVerificationLevel == X509CertificateVerification.IssuedByThisCA)
                                errorBuilder.Append(tr("Certificate has not been issued by current MicroCA."));
                            else
                                errorBuilder.Append(chainStatus.StatusInformation);
                        }
                    }
                }
            }
            else
            {
                result = TrustLevel.NoCertificate;
                errorBuilder.Append(StatusTrustLevel[TrustLevel.NoCertificate]);
            }

            if (errorBuilder.Length > 0)
            {
                errorMessage = errorBuilder.ToString();
            }

        }


        /// <summary>
        /// NoError and the two revocation statuses are always ignored because revocation is checked
        /// offline. UntrustedRoot is ignored at IssuedByThisCA only if the root equals the MicroCA
        /// certificate, at Valid always, and at Trusted only if the root equals an embedded CA.
        /// PartialChain is ignored only at Valid, and every other status counts.
        /// </summary>
        private static bool IgonreChainStatus(X509Chain chain, X509CertificateVerification certificateVerificationLevel, X509ChainStatus status)
        {
            if (status.Status == X509ChainStatusFlags.NoError)
                return true;
            if (status.Status == X509ChainStatusFlags.RevocationStatusUnknown)
                return true;
            if (status.Status == X509ChainStatusFlags.OfflineRevocation)
                return true;
            if (status.Status == X509ChainStatusFlags.UntrustedRoot)
            {
                if (certificateVerificationLevel == CMSecurity.X509CertificateVerification.IssuedByThisCA)
                {
                    return RootMatching(chain, MicroCA.CertificateInfo.Certificate);
                }
                else if (certificateVerificationLevel < CMSecurity.X509CertificateVerification.Trusted)
                {
                    return true;
                }
                else // check custom certificates (added by a sales partner)
                {
                    if (TrustedCACerts.Count() > 0 && TrustedCACerts.Any(c => RootMatching(chain, c)))
                        return true;
                }
                return false;
            }

            if (certificateVerificationLevel == X509CertificateVerification.Valid
                && status.Status == X509ChainStatusFlags.PartialChain)
                return true;
            return false;
        }

        /// <summary>
        /// Returns null for an unreachable device or one with an error. A Trusted device gets a
        /// warning only if trusted by exception. Other warnings are produced only under Preferred:
        /// a non-https connection or NoCertificate gives NotSecureConnection, and NotTrusted gives
        /// CertificateTrustIssue, plus the changed line if certChanged. Unknown gives null.
        /// </summary>
        public static string GetTrustWarning(IDevice device, bool trustByExeption, bool certChanged)
        {
            if (device.Status == DeviceStatus.Unreachable)
                return null;
            if (!string.IsNullOrEmpty(device.Error))
                return null;

            if (device.TrustLevel == CMSecurity.TrustLevel.Trusted)
            {
                if (trustByExeption)
                    return tr("Security exception found - insecure connection possible.");
                return null;
            }

            if (EncryptConnection != EncryptionEn.Preferred) // only warn us, not mean to allow for weak encryption
                return null;

            // The concatenation with an empty string leaves "https", so this is an exact,
            // case-sensitive comparison.
            if (device.URL.Protocol != "https" + @"" || device.TrustLevel == TrustLevel.NoCertificate)
                return NotSecureConnection;

            if (device.TrustLevel == TrustLevel.NotTrusted)
            {
                string error = CertificateTrustIssue;
                if (certChanged)
                {
                    error += "\r\n" + CertificateChangedWarning;
                }
                return error;
            }
            return null;
        }

        /// <summary>
        /// The exception and changed flags are read from the device's TLS data; without TLS, both
        /// stay false.
        /// </summary>
        public static string GetTrustWarning(IDevice device)
        {
            bool certChanged = false;
            bool trustByExeption = device.TLS != null && device.TLS.TrustException(out certChanged);
            return GetTrustWarning(device, trustByExeption, certChanged);
        }


        /// <summary>
        /// Wraps a single certificate so it is shown through the chain-aware overload; null is
        /// ignored.
        /// </summary>
        public static void ShowCertificate(X509Certificate2 cert, nint hwndParent)
        {
            if (cert == null)
                return;
            ShowCertificate(new X509Certificate2Collection { cert
            }, hwndParent);
        }

        public static void ShowClientCerts(IEnumerable<IDevice> devices, nint hwndParent)
        {
            foreach (var d in devices)
            {
                // A null device or missing TLS data gives null, which every ShowCertificate
                // overload ignores.
                ShowCertificate(d?.TLS?.ClientCertificate, hwndParent);
            }
        }

        public static void ShowServerCerts(IEnumerable<IDevice> devices, nint hwndParent)
        {
            foreach (var d in devices)
            {
                ShowCertificate(d?.TLS?.ServerCertificate, hwndParent);
            }
        }

        /// <summary>
        /// The first certificate is displayed; the others are added to the current user's personal
        /// store only for the time the dialog is shown, so the issuer chain in the dialog can be
        /// resolved through the store.
        /// </summary>
        public static void ShowCertificate(IEnumerable<X509Certificate2> certs, nint hwndParent)
        {
            if (certs == null || certs.Count() == 0)
                return;

            var cert = certs.First();

            try
            {
                var chain = CMSecurity.AnyChain(certs);

                chain.Build(cert);

                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);

                try
                {
                    List<X509Certificate2> added = new List<X509Certificate2>();

                    try
                    {
                        foreach (var ca in certs.Skip(1))
                        {
                            // Only certificates missing from the store are added and tracked, so
                            // certificates already there are never removed afterwards.
                            if (!store.Certificates.Contains(ca))
                            {
                                store.Add(ca);
                                added.Add(ca);
                            }
                        }

                        X509Certificate2UI.DisplayCertificate(cert);
                    }
                    finally
                    {
                        // Removal runs after the dialog closes, even if it throws, so the store
                        // ends up as it was before.
                        added.ForEach(c =>
                        {
                            store.Remove(c);
                        });
                    }
                }
                finally
                {
                    store.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public static void ShowCertificate(X509Certificate2Collection chainOfCerts, nint hwndParent)
        {
            if (chainOfCerts == null)
                return;
            ShowCertificate(new List<X509Certificate2>(chainOfCerts.Cast<X509Certificate2>()), hwndParent);
        }

        #region trusted by exception

        /// <summary>
        /// Guards loading, reading and rewriting of the known-hosts data.
        /// </summary>
        private static object s_trustedHostLock = new object();
        /// <summary>
        /// Null until IsTrustedByException first runs. Keys are URL IDs and values are the raw
        /// public key bytes of the accepted leaf, one per host; a new exception for the same ID
        /// replaces the old one.
        /// </summary>
        private static Dictionary<string, byte[]> s_trustedHosts = null;

        /// <summary>
        /// If Trust is Unknown, check if host is trusted by exception
        /// </summary>
        /// <param name="certs"></param>
        /// <param name="urlID"></param>
        /// <returns></returns>
        public static bool IsTrustedByException(IEnumerable<X509Certificate2> certs, string urlID, out bool certChanged)
        {
            certChanged = false;
            lock (s_trustedHostLock)
            {
                if (s_trustedHosts == null)
                {
                    s_trustedHosts = new Dictionary<string, byte[]>();
                    try
                    {
                        // Each line is "urlID base64key". Lines that do not split into exactly two
                        // parts at a single space, or whose key is not valid base64, are skipped,
                        // and a later line for the same ID overwrites an earlier one.
                        if (File.Exists(Config.GetKnwonHostsPath()))
                        {
                            using (var fs = File.OpenRead(Config.GetKnwonHostsPath()))
                            {
                                using (var rd = new StreamReader(fs, Encoding.UTF8, true, 8192))
                                {
                                    string line = null;
                                    while ((line = rd.ReadLine()) != null)
                                    {
                                        try
                                        {
                                            var s = line.Split(" ".ToCharArray());
                                            if (s.Length != 2)
                                                continue;
                                            var crt = Convert.FromBase64String(s[1]);
                                            s_trustedHosts[s[0]] = crt;
                                        }
                                        catch { }
                                    }
                                }
                            }

                        }
                    }
                    catch { }
                }

                if (certs.Count() == 0 || s_trustedHosts.Count == 0)
                    return false;

                var cert = certs.FirstOrDefault();
                if (cert == null)
                    return false;

                if (s_trustedHosts.TryGetValue(urlID, out byte[] Cert))
                {
                    certChanged = !Cert.SequenceEqual(cert.PublicKey.EncodedKeyValue.RawData);
                    return !certChanged;
                }
                return false;
            }
        }

        /// <summary>
        /// Requires the dictionary to be loaded already, which ValidateRemoteCertificate ensures by
        /// calling IsTrustedByException first. It stores the first certificate's public key and
        /// rewrites the whole file from the dictionary.
        /// </summary>
        private static void AddTrustedByException(IEnumerable<X509Certificate2> certs, string urlID)
        {
            lock (s_trustedHostLock)
            {
                s_trustedHosts[urlID] = certs.FirstOrDefault().PublicKey.EncodedKeyValue.RawData;
                using (var wr = new StreamWriter(Config.GetKnwonHostsPath()))
                {
                    foreach (var it in s_trustedHosts)
                    {
                        wr.WriteLine(string.Format("{0} {1}", it.Key, Convert.ToBase64String(it.Value)));
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the main window thread: calls from other threads are sent there with Invoke and
        /// block until the user answers, and the boolean comes back through its string form.
        /// Returns true only after the user selects the certificate in the dialog and the exception
        /// is saved.
        /// </summary>
        public static bool AddCerificateException(IEnumerable<X509Certificate2> certs, string urlID)
        {
            ConfigManagerMainWindow parent = GlobalState.Instance.MainWindow;

            if (parent.InvokeRequired)
            {
                return parent.Invoke(new Func<IEnumerable<X509Certificate2>, string, bool>(AddCerificateException), new object[] { certs, urlID }).ToString() == true.ToString();
            }

            bool isTrusted = false;
            if (certs == null || certs.Count() == 0 || certs.FirstOrDefault() == null)
                return false;

            // Issuer certificates are added to the chain's extra store so Build can link them to
            // the leaf.
            X509Chain chain = new X509Chain();
            if (certs.Count() > 1)
            {
                foreach (var c in certs.Skip(1))
                {
                    chain.ChainPolicy.ExtraStore.Add(c);
                }
            }
            chain.Build(certs.FirstOrDefault());

            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);

            X509Certificate2Collection storeCerts = new X509Certificate2Collection();

            try
            {
                store.Open(OpenFlags.ReadWrite);
                // As in ShowCertificate, issuers missing from the personal store are added only
                // for the dialog and removed in the finally block.
                foreach (var c in certs.Skip(1))
                {
                    if (!store.Certificates.Contains(c))
                    {
                        store.Add(c);
                        storeCerts.Add(c);
                    }
                }
                var branch = new X509Certificate2Collection(certs.FirstOrDefault());

                string cnfrm = tr("Do you want to allow conntection to the host {0} by add security exception for the certificate listed below?");
                cnfrm = string.Format(cnfrm, urlID);
                lock (s_trustedHostLock)
                {
                    // If an exception already exists for this ID with a different key, the prompt
                    // starts with the certificate-changed warning so the user knows the host's key
                    // changed.
                    if (s_trustedHosts.TryGetValue(urlID, out byte[] Cert))
                    {
                        if (!Cert.SequenceEqual(certs.FirstOrDefault().PublicKey.EncodedKeyValue.RawData))
                        {
                            cnfrm = CertificateChangedWarning + "\r\n" + cnfrm;
                        }
                    }
                }

                // Only the leaf is offered; choosing it counts as consent, and closing or
                // cancelling the dialog gives an empty selection.
                var selection = X509Certificate2UI.SelectFromCollection(branch,
                      tr("The connection is not secure!"), cnfrm,
                      X509SelectionFlag.SingleSelection, parent.Handle);

                isTrusted = selection != null && selection.Count > 0;

                if (isTrusted)
                {
                    AddTrustedByException(certs, urlID);
                }
            }
            finally
            {
                try
                {
                    store.RemoveRange(storeCerts);
                    store.Close();
                }
                catch { }
            }

            return isTrusted;

        }
        #endregion

        /// <summary>
        /// Loads security settings from configuration
        /// </summary>
        public static void Init()
        {
            int encryption = Settings.Settings.GetInt("/config/ConfigManager/Security/Encryption");
            int trust = Settings.Settings.GetInt("/config/ConfigManager/Security/Trust");
            // Any non-zero setting value turns the password policy on.
            PasswordPolicy = Convert.ToBoolean(Settings.Settings.GetInt("/config/ConfigManager/Security/PasswordPolicy"));
            m_connectionEncryption = (EncryptionEn)encryption;
            // Assigning through the property marks the settings as loaded, so CalculateTrustLevel
            // does not call Init again.
            CertificateVerificationLevel = (X509CertificateVerification)trust;
            m_sealIntegrity = Settings.Settings.GetBool("/config/ConfigManager/Security/SealIntegrity");
            // Replaces any callback assigned earlier, so a custom ValidationWithCmPolicies must be
            // set again after Init.
            ValidationWithCmPolicies = ValidateRemoteCertificate;
        }

        /// <summary>
        /// Texts here are not translated; CalculateTrustLevel uses the NoCertificate entry as the
        /// error message when every input certificate is null.
        /// </summary>
        public static Dictionary<TrustLevel, string> StatusTrustLevel = new Dictionary<TrustLevel, string>
        {
            {CMSecurity.TrustLevel.Trusted, "Trusted"},
            {CMSecurity.TrustLevel.NotTrusted, "Not trusted"},
            {CMSecurity.TrustLevel.NoCertificate, "No certificate"},
            {CMSecurity.TrustLevel.Unknown, "Unknown"}
        };


        public enum ConnectionReqStatus
        {
            Unknown,
            Failed,
            AllowedBySpecificExceptions,
            Success,
            Warning
        }


        public enum TrustLevel
        {
            /// <summary>
            /// No eecure connection established yet
            /// </summary>
            Unknown,
            /// <summary>
            /// No client certificate presented
            /// </summary>
            NoCertificate,
            /// <summary>
            /// certificate is not trusted by device
            /// </summary>
            NotTrusted,
            /// <summary>
            /// Alias with the same value as NotTrusted, so both names compare equal and match the
            /// same switch case.
            /// </summary>
            Untrusted = NotTrusted,
            /// <summary>
            /// The device is verified.
            /// </summary>
            Trusted
        }
        /// <summary>
        /// Holder of validation result after certificate trust level check
        /// </summary>
        public struct ValidationResult
        {
            public TrustLevel Trust;
            public string ErrorMessage;
            public bool TrustException;
        }

        /// <summary>
        /// Set by the first assignment to CertificateVerificationLevel, not by Init itself.
        /// </summary>
        static bool initialized = false;

        /// <summary>
        /// Translated once during static initialization, so a language change later is not
        /// reflected in these texts.
        /// </summary>
        public static string CertificateChangedWarning = tr("Existing trust exeption is not matching current certificate.");
        /// <summary>
        /// Text - TrustLevel.NoCertificate
        /// </summary>
        public static string NotSecureConnection = tr("Connection to this device is not secure.");
        /// <summary>
        /// Text - TrustLevel.NotTrusted
        /// </summary>
        public static string CertificateTrustIssue = tr("The certificate is not trusted.");
    }
}
