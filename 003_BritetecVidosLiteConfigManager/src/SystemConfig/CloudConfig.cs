/*
 * Fetches company and technical-password data from the remote portal's REST service and sets the
 * default commissioning company, whose base URL comes from Settings. All requests go through one
 * lazily created AdvHttpClient. Before each GET, the OAuth access token, when present, is written
 * to that client's Authorization header as a Bearer token, and the header stays there for later
 * requests. Results reach callers only through callbacks that take a value and an error message.
 * Fetched companies are cached for Companies and GetCompanyName. Subclasses react through
 * OnOauthResponse and OnResponse, and the OAuth event subscription moves with Copy and is removed
 * by Disconnect.
 */
using Newtonsoft.Json;
using static Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfigCBS;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Utility.CMSecurity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Net.Security;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class CloudConfig : ICloudConfig
    {
        /// <summary>
        /// Relative REST paths that are appended to CbsUrlServer when each request is built.
        /// </summary>
        private const string CBSUrlComapnies = "/rest/user/companies"; 

        /// <summary>
        /// The trailing slash lets the company remote ID be appended directly as the last path
        /// segment.
        /// </summary>
        private const string CBSUrlSetCompany = @"/rest/user/defaultcompany/";

        public const string CBSUrlTechnicalPassword = @"/rest/video/v3/devices/technicalpassword";
        #region --- attributes ---
        /// <summary>
        /// A null value means no companies have been fetched or assigned yet, and Companies then
        /// yields an empty sequence.
        /// </summary>
        private CbsCompany[] m_companies = null;
        private IOAuth2 m_oauth = null;
        protected NetworkCredential m_credentials = null;

        protected AdvHttpClient m_httpClient = null;
        protected List<string> m_remoID = new List<string>();
        #endregion --- attributes ---

        #region --- property interface ---

        public IEnumerable<CbsCompany> Companies
        {
            get { return m_companies == null ? Enumerable.Empty<CbsCompany>() : m_companies; }
            // ToArray stores a new array, so later changes to the caller's sequence do not reach
            // the cache.
            set { m_companies = value != null ? value.ToArray() : null; }
        }
        public IOAuth2 OAuth2
        {
            get { return m_oauth; }
            set { m_oauth = value; }
        }
        public NetworkCredential NetworkCredential { get { return m_credentials; } }

        public string RemoteID { get; set; }
        public string CbsUrlServer
        {
            get
            {

                return Settings.Settings.IxdalinRemotePortalURL;
            }
        }
        /// <summary>
        /// The client is built on first access, so the credentials and strict certificate
        /// validation in effect at that moment stay fixed for its lifetime, even if Copy later
        /// replaces m_credentials.
        /// </summary>
        protected AdvHttpClient HttpClient
        {
            get
            {
                if (m_httpClient == null)
                {
                    m_httpClient = new AdvHttpClient(m_credentials, new CertificateValidation(ValidateStrictMode), false);
                    m_httpClient.OnConnectionCertificate += OnConnectionCertificate;
                    m_httpClient.Timeout = 60;
                }
                return m_httpClient;
            }
        }

        #endregion --- property interface ---

        /// <summary>
        /// The remoID is sent as a "RemoteId" request header. The callback receives (password,
        /// null) on success and (null, message) when the request fails or the JSON cannot be
        /// deserialized.
        /// </summary>
        public void GetTechnicalPassword(string remoID, Action<string, string> result)
        {
            if (m_oauth != null && m_oauth.AccessToken != null)
            {
                // The header is set on the shared client, so it also applies to any request made
                // afterwards.
                m_oauth.AccessToken.UseUnsafe(t => { HttpClient.Headers.Authorization = new AuthenticationHeaderValue("Bearer", t); });
            }


            HttpClient.GetAsyncWithHeaders(CbsUrlServer + CBSUrlTechnicalPassword, (r) =>
            {
                if (r.Error)
                {
                    if (result != null)
                    {
                        result(null, r.ErrorMessage);
                    }
                }
                else
                {
                    try
                    {

                        CbsTechPass tempsPass = JsonConvert.DeserializeObject<CbsTechPass>(r.StringContent);
                        if (result != null)
                        {
                            result(tempsPass.password, null);
                        }

                    }
                    catch (Exception res)
                    {
                        if (result != null)
                        {
                            result(null, res.Message);
                        }

                    }
                }

            }, new Dictionary<string, string>()
            {
                {"RemoteId", remoID }
            });
        }

        /// <summary>
        /// On failure the cached companies are left as they were and the callback gets an empty
        /// sequence with the error text.
        /// </summary>
        public void GetCompanies(Action<IEnumerable<CbsCompany>, string> resp)
        {
            if (m_oauth != null && m_oauth.AccessToken != null)
            {
                m_oauth.AccessToken.UseUnsafe(t => { HttpClient.Headers.Authorization = new AuthenticationHeaderValue("Bearer", t); });
            }

            HttpClient.GetAsync(CbsUrlServer + CBSUrlComapnies, (r) =>
            {
                if (r.Error)
                {
                    if (resp != null)
                    {
                        resp(Enumerable.Empty<CbsCompany>(), r.ErrorMessage);
                    }
                }
                else
                {
                    try
                    {
                        // A successful response replaces the whole cache.
                        m_companies = JsonConvert.DeserializeObject<CbsCompany[]>(r.StringContent);
                        resp(m_companies, null);
                    }
                    catch (Exception res)
                    {
                        if (resp != null)
                        {
                            resp(Enumerable.Empty<CbsCompany>(), res.Message);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Walks the cached companies in order and returns the first name whose remoteId matches.
        /// It returns "" when there is no match or the cache is empty.
        /// </summary>
        public string GetCompanyName(string remoteID)
        {
            foreach (var x in Companies)
            {
                if (x.remoteId == remoteID)
                {
                    return x.name;
                }
            }
            return "";
        }

        /// <summary>
        /// Sends a PUT with no body and sets no Authorization header itself, so the request carries
        /// the headers already on the shared client. RemoteID changes only when the response
        /// carries no error message, and the callback always receives that message.
        /// </summary>
        public void SetDefaultCommissioningCompany(string remoteID, Action<string> response)
        {
            HttpClient.SendAsync(CbsUrlServer + CBSUrlSetCompany + remoteID, httpMethod: HttpMethod.Put, httpContent: null, callback: (r) =>
            {
                if (string.IsNullOrEmpty(r.ErrorMessage))
                {
                    RemoteID = remoteID;
                }
                if (response != null)
                {
                    response(r.ErrorMessage);
                }
            });
        }

        #region --- methods ---

        /// <summary>
        /// Records the trust level reported for the server certificate. Any level other than
        /// Trusted triggers OnResponse(null) so a subclass can react.
        /// </summary>
        private void OnConnectionCertificate(TrustLevel trustLevel, X509Certificate2 certificate, X509Chain arg2, SslPolicyErrors arg3, string error)
        {
            TrustLevel = trustLevel;

            if (trustLevel != TrustLevel.Trusted)
            {
                OnResponse(null);
            }
        }

        protected virtual void OnResponse(AdvHttpClientResponse r)
        { }

        public CloudConfig(IOAuth2 auth)
        {
            m_oauth = auth;

            if (m_oauth != null)
            {
                m_oauth.accessTokenResponse += OnOauthResponse;
            }
        }

        /// <summary>
        /// The handler is detached from the previous OAuth object before switching, so the old
        /// object stops calling into this instance. Companies are copied into a new array, while
        /// the credential object itself is shared.
        /// </summary>
        public void Copy(ICloudConfig other)
        {
            if (m_oauth != null)
            {
                m_oauth.accessTokenResponse -= OnOauthResponse;
            }
            m_oauth = other.OAuth2;
            if (m_oauth != null)
            {
                m_oauth.accessTokenResponse += OnOauthResponse;
            }
            m_companies = other.Companies.ToArray();
            m_credentials = other.NetworkCredential;
            RemoteID = other.RemoteID;
        }



        protected virtual void OnOauthResponse(string error, SecureString accessToken)
        { }

        /// <summary>
        /// A second call does nothing because m_oauth is already null.
        /// </summary>
        public virtual void Disconnect()
        {
            if (m_oauth != null)
            {
                m_oauth.accessTokenResponse -= OnOauthResponse;
                m_oauth = null;
            }
        }
        #endregion --- methods ---

        /// <summary>
        /// Stays NotTrusted until the certificate callback reports a level.
        /// </summary>
        protected TrustLevel TrustLevel = TrustLevel.NotTrusted;
    }
}
