/*
 * Contracts for the network layer. They cover wrappers around HttpClient that report results
 * through AdvHttpClient.Response callbacks or returned tasks, and timeout protection that yields a
 * cancellation token and can be reset. They also cover device discovery begun by Start with a done
 * event, OAuth2 sign-in that delivers tokens through an event, and stream progress. IHttpClient
 * sends prepared request messages, while IAdvHttpClient builds requests from URI strings, content
 * and optional headers, user tokens, response streams and cancellation tokens.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.RcppTools;
using static Britetec.VidosLite.ConfigManager.Utility.CMSecurity;

namespace Britetec.VidosLite.ConfigManager.Net
{
    using Collections;
    using RcppTools;
    using Logging;
    using Utility;

    /// <summary>
    /// Joins disposal with the timeout reset of ITimeoutReset, so a single object both supplies the
    /// token and restarts the timer.
    /// </summary>
    internal interface ITimeoutProtection : IDisposable, ITimeoutReset
    {
        /// <summary>
        /// Has the Event been processed
        /// </summary>
        bool ResponseSend { set; get; }
        /// <summary>
        /// Returns a CancellationToken of the kind that the token parameters of IHttpClient and
        /// IAdvHttpClient accept.
        /// </summary>
        CancellationToken GetCancellationToken();
    }

    /// <summary>
    /// Kept separate so code that only restarts a timeout needs only this one-method view;
    /// ITimeoutProtection extends it.
    /// </summary>
    public interface ITimeoutReset
    {
        void ResetTimeout();
    }

    /// <summary>
    /// Wrapper for HttpClient
    /// </summary>
    public interface IHttpClient : IDisposable
    {
        /// <summary>
        /// Http Headers
        /// </summary>
        HttpRequestHeaders DefaultRequestHeaders { get; }
        /// <summary>
        /// Sets the request Timeout
        /// </summary>
        void                SetTimeout(TimeSpan timeout);

        /// <summary>
        /// Cancel any pending requests
        /// </summary>
        void                CancelPendingRequests();
        /// <summary>
        /// Returns void, so the outcome reaches the caller only through callback or resp, unlike
        /// SendAsyncTask below.
        /// </summary>
        void                SendAsync(HttpRequestMessage request, AdvHttpClient.Response callback, AdvHttpClientResponse resp,
                                CancellationToken token);
        /// <summary>
        /// If operations format a request into a string block it will be send as an empty
        /// response only containing the status without raising an event
        /// </summary>
        Task<AdvHttpClientResponse> SendAsyncTask(HttpRequestMessage request,
                                                    AdvHttpClient.Response callback, AdvHttpClientResponse resp, CancellationToken token);
    }

    /// <summary>
    /// Higher-level client working from URI strings; its overloads differ by HTTP method, headers,
    /// userToken, response stream and cancellation token.
    /// </summary>
    public interface IAdvHttpClient
    {
        CookieContainer     CookieContainer { get; }
        bool                ExpectContinue {set;}
        HttpRequestHeaders  Headers { get; }
        string              HttpClientClassName { get; }
        bool                IsRcppClient { get; }
        /// <summary>
        /// Write-only int with no unit fixed by this contract, whereas IHttpClient.SetTimeout takes
        /// a TimeSpan.
        /// </summary>
        int Timeout { set; }

        void                CancelPendingRequests();
        /// <summary>
        /// Declared directly rather than through IDisposable, so a using statement cannot take an
        /// IAdvHttpClient.
        /// </summary>
        void                Dispose();
        /// <summary>
        /// Omitted optional arguments give a null userToken, a null responseStream and
        /// default(CancellationToken), which is CancellationToken.None and never cancels.
        /// </summary>
        void                GetAsync(string requestUri, AdvHttpClient.Response callback,
                                        object userToken = null, Stream responseStream = null, CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// userToken is required here, unlike in the first overload, and headers come as a list of
        /// pairs.
        /// </summary>
        void                GetAsync(string requestUri, List<StringPairObject> headers, AdvHttpClient.Response callback,
                                        object userToken, Stream responseStream = null, CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Takes headers as a Dictionary, so each header name appears at most once, unlike the
        /// List&lt;StringPairObject&gt; form.
        /// </summary>
        void                GetAsyncWithHeaders(string requestUri, AdvHttpClient.Response callback,
                                        Dictionary<string, string> headers, object userToken = null, Stream responseStream = null, CancellationToken ct = default(CancellationToken));

        void                LogRequest(string requestUri, HttpRequestMessage request, HttpMethod httpMethod,
                                        HttpContent httpContent);
        void                LogResponse(AdvHttpClientResponse resp);

        /// <summary>
        /// Overloads without an HttpMethod parameter leave the method to the implementation.
        /// </summary>
        void                SendAsync(string requestUri, HttpContent httpContent,
                                AdvHttpClient.Response callback, Stream responseStream = null);
        void                SendAsync(string requestUri, HttpContent httpContent,
                                AdvHttpClient.Response callback, object userToken, Stream responseStream = null,
                                CancellationToken ct = default(CancellationToken));
        void                SendAsync(string requestUri, HttpMethod httpMethod,
                                        HttpContent httpContent, AdvHttpClient.Response callback, Stream responseStream = null);
        /// <summary>
        /// This overload takes neither a response stream nor a cancellation token.
        /// </summary>
        void                SendAsync(string requestUri, HttpMethod httpMethod,
                                        HttpContent httpContent, AdvHttpClient.Response callback, object userToken);
        /// <summary>
        /// Returns a task the caller can await for the AdvHttpClientResponse, while still taking a
        /// callback.
        /// </summary>
        Task<AdvHttpClientResponse>
                            SendAsyncTask(string requestUri, HttpContent httpContent,
                                AdvHttpClient.Response callback, object userToken = null, Stream responseStream = null,
                                CancellationToken ct = default(CancellationToken));
        Task<AdvHttpClientResponse>
                            SendAsyncTask(string requestUri, HttpMethod httpMethod,
                                        HttpContent httpContent, AdvHttpClient.Response callback, object userToken = null, Stream responseStream = null,
                                        CancellationToken ct = default(CancellationToken));
        /// <summary>
        /// Has no HttpContent parameter, so the request carries no body.
        /// </summary>
        void                SendEmptyAsync(string requestUri, HttpMethod httpMethod,
                                        AdvHttpClient.Response callback, object userToken = null, Stream responseStream = null, CancellationToken ct = default(CancellationToken));
        /// <summary>
        /// Returns the plain HttpResponseMessage, an IDisposable type, instead of an
        /// AdvHttpClientResponse, and takes no callback.
        /// </summary>
        Task<HttpResponseMessage>
                            SendAsync(HttpRequestMessage message, CancellationToken ct);

        /// <summary>
        /// Subscribers get a TrustLevel, the server certificate, its chain, the SslPolicyErrors
        /// flags (None when the platform found no error) and a string.
        /// </summary>
        event Action<TrustLevel, X509Certificate2, X509Chain, System.Net.Security.SslPolicyErrors, string> OnConnectionCertificate;
    }

    /// <summary>
    /// Type, MacAddress and UnitName are settable; the other identity fields are read-only. Results
    /// are read from Result and ErrorMsg.
    /// </summary>
    public interface IDeviceDiscovery
    {
        #region Events
        event DeviceDiscovery.DoneEvent done;
        #endregion Events

        #region Properties
        RcppTools.Url URL { get; }
        Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType Type { get; set; }
        string HwVersion { get; }
        string SwVersion { get; }
        string MacAddress { get; set; }
        string UnitName { get; set; }
        string Manufacturer { get; }
        ConfCapabilityList DeviceCapability { get; }
        /// <summary>
        /// Camera names keyed by int.
        /// </summary>
        Dictionary<int, string> CameraName { get; }
        bool AuthenticationValid { get; }
        DeviceDiscovery.ResultEn Result { get; }

        string ErrorMsg { get; }
        string GUID { get; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Declared directly rather than through IDisposable, so a using statement cannot take an
        /// IDeviceDiscovery.
        /// </summary>
        void Dispose();

        void Start();

        #endregion Methods
    }

    /// <summary>
    /// The access token is delivered through accessTokenResponse as a SecureString, with an error
    /// string beside it.
    /// </summary>
    public interface IOAuth2
    {
        event               AccessTokenResponseDelegate accessTokenResponse;

        string              EmailAddress { get; }
        SecureString        AccessToken { get; }

        /// <summary>
        /// Without an argument the token is CancellationToken.None, so the connect attempt cannot
        /// be cancelled.
        /// </summary>
        void                Connect(CancellationToken cancellationToken = default(CancellationToken));
        void                Disconnect();
    }
    /// <summary>
    /// Progress is a settable delegate property rather than an event, so each assignment replaces
    /// the earlier handler.
    /// </summary>
    public interface IStreamProgress
    {
        Action<Int64, Int64> Progress { get; set; }
    }
}
