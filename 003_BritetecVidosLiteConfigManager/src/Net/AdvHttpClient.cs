/*
 * Wraps one inner IHttpClient, picked when the object is built, behind callback-based and
 * task-based send methods. Each send turns a URI and optional body into an HttpRequestMessage
 * through GetHttpMethod and GetRequest, which joins relative paths onto the device URL and logs
 * the request. GetResp then creates the AdvHttpClientResponse that the inner client fills and
 * hands to the callback, and it also sets the shared Expect: 100-continue default. Server
 * certificates pass through one validation callback that raises OnConnectionCertificate with the
 * verdict. LogResponse writes status, headers and, within size and media-type limits, the body,
 * with authorization headers masked.
 */
using System;

using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Utility.CMSecurity;
using System.Collections.Generic;

using System.Text;
using System.Net.Http.Headers;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Net.Http;
using System.Threading;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class AdvHttpClient : IAdvHttpClient
    {
        /// <summary>
        /// Inner transport used by every send method; Create replaces it under a lock and disposes
        /// the previous one.
        /// </summary>
        private IHttpClient Client;
        /// <summary>
        /// Set only by the device constructor and null otherwise; it supplies TLS settings and the
        /// per-device validator for certificate checks, and the log file name.
        /// </summary>
        private IDevice m_device;
        /// <summary>
        /// Base URL for request paths starting with '/'; it stays null with the credential
        /// constructor, so such paths are then used unchanged.
        /// </summary>
        private string m_url;
        /// <summary>
        /// Applies only to non-GET requests, and only when GetResp copies it into the default
        /// headers.
        /// </summary>
        private bool m_expectContinue;

        /// <summary>
        /// When set, its verdict replaces both the CMSecurity check and any per-device validator.
        /// </summary>
        private CertificateValidation certificateValidation;

        /// <summary>
        /// Kept so CookieContainer can reach the handler's cookies when the inner client is not an
        /// RcpHttpClient.
        /// </summary>
        private HttpClientHandler m_handler;

#pragma warning disable 67
        public event Action<TrustLevel, X509Certificate2, X509Chain, SslPolicyErrors, string> OnConnectionCertificate;
#pragma warning restore 67 

        /// <summary>
        /// These are the inner client's default headers, so anything added here goes on every later
        /// request; Create adds User-Agent here.
        /// </summary>
        public HttpRequestHeaders Headers { get { return Client.DefaultRequestHeaders; } }
        public bool ExpectContinue { set { m_expectContinue = value; } }
        /// <summary>
        /// Value is in seconds, so 30 becomes a 30 s TimeSpan; nothing happens without a client,
        /// and any exception from SetTimeout is swallowed.
        /// </summary>
        public int Timeout { set { try { Client?.SetTimeout(new TimeSpan(0, 0, value)); } catch (Exception) { } } }
        /// <summary>
        /// Used as the prefix of every request and response log line.
        /// </summary>
        public string HttpClientClassName
        {
            get
            {
                if (Client == null)
                {
                    return "AdvHttpClient";
                }
                return Client is RcpHttpClient ? "RcpHttpClient" : "HttpClient";
            }
        }

        public bool IsRcppClient { get { return Client != null && Client is RcpHttpClient; } }
        /// <summary>
        /// An RcpHttpClient exposes its own handler, so its container is read from there rather
        /// than from m_handler; null comes back when the matching handler or container is missing.
        /// </summary>
        public CookieContainer CookieContainer
        {
            get
            {
                if (this.Client is RcpHttpClient)
                {
                    var rcpHttpClient = (RcpHttpClient)this.Client;
                    if (rcpHttpClient != null && rcpHttpClient.HttpClientHandler != null)
                    {
                        return rcpHttpClient.HttpClientHandler.CookieContainer;
                    }
                    return null;
                }

                if (m_handler != null && m_handler.CookieContainer != null)
                {
                    return m_handler.CookieContainer;
                }
                return null;
            }
        }

        /// <summary>
        /// Without a device, m_url stays null and Create never chooses RcpHttpClient;
        /// pre-authentication is on only when a credential is given, and experimental selects
        /// SocketHttpClient.
        /// </summary>
        public AdvHttpClient(ICredentials credential, CertificateValidation certValidator = null, bool experimental = false)
        {
            HttpClientHandler httpClientHandler = new HttpClientHandler
            {
                Credentials = credential,
                ClientCertificateOptions = ClientCertificateOption.Automatic,
                PreAuthenticate = credential != null,

                // Proxy
                Proxy = ProxyConfig.Instance.Proxy,
            };
            certificateValidation = certValidator;
            Create(httpClientHandler, null, experimental);
        }

        private bool CertificateCustomValidationCallback(HttpRequestMessage r, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            string requestUri = r.RequestUri.GetLeftPart(UriPartial.Authority);
            List<X509Certificate2> intermediates = new List<X509Certificate2>();
            if (chain != null)
            {
                foreach (var chainElement in chain.ChainElements)
                {
                    if (chainElement != null && chainElement.Certificate != null)
                    {
                        intermediates.Add(chainElement.Certificate);
                    }
                }
            }

            // With a supplied validator only TrustLevel.Trusted is accepted, and the event reports
            // that validator's trust and message.
            if (certificateValidation != null)
            {
                var result = certificateValidation(requestUri, certificate, intermediates, sslPolicyErrors, m_device?.TLS);
                this.OnConnectionCertificate?.Invoke(result.Trust, certificate, chain, sslPolicyErrors, result.ErrorMessage);
                return result.Trust == TrustLevel.Trusted;
            }

            TrustLevel trustLevel;
            string error;
            // Default path: CMSecurity decides first, then a Device with a
            // CustomHttpCertificateValidator may override it. The override replaces status, trust,
            // error and the reported SSL errors, but only when the result says Applied.
            ConnectionReqStatus status = CMSecurity.EncryptionPassed(requestUri, certificate, intermediates, sslPolicyErrors, m_device?.TLS, out trustLevel, out error);
            if (m_device != null && m_device is Device dev && dev.CustomHttpCertificateValidator != null)
            {
                var result = dev.CustomHttpCertificateValidator(requestUri, certificate, intermediates, sslPolicyErrors);
                if (result.Applied)
                {
                    status = result.Encryption;
                    trustLevel = result.TrustLevel;
                    error = result.Error;
                    sslPolicyErrors = result.SslPolicyErrors;
                }
            }

            this.OnConnectionCertificate?.Invoke(trustLevel, certificate, chain, sslPolicyErrors, error);
            // Acceptance depends on enum order: any status at or above Success passes.
            return status >= ConnectionReqStatus.Success;
        }

        /// <summary>
        /// Credentials come from the device URL and are always pre-sent. m_url is assigned after
        /// Create, which does not read it.
        /// </summary>
        public AdvHttpClient(IDevice device, bool forceNetClient = false)
        {
            m_device = device;
            HttpClientHandler httpClientHandler = new HttpClientHandler
            {
                Credentials = new NetworkCredential(device.URL.Username, device.URL.SecurePassword),
                ClientCertificateOptions = ClientCertificateOption.Automatic,
                PreAuthenticate = true,

                // Proxy
                Proxy = ProxyConfig.Instance.Proxy,
            };
            Create(httpClientHandler, device, false, forceNetClient);
            m_url = device.HttpUrl;
        }

        /// <summary>
        /// Disposes only the inner client; the handler is not disposed here.
        /// </summary>
        public void Dispose()
        {
            Client?.Dispose();
        }

        /// <summary>
        /// The handler gets TLS 1.0–1.2 and the validation callback before any client is built with
        /// it, so every client type validates through this class. Selection order: experimental
        /// gives SocketHttpClient, then forceNetClient gives HttpCli. With UseHttpClientType 0, a
        /// device with an RcppDeviceClass gets RcpHttpClient; every other case gets HttpCli.
        /// </summary>
        private void Create(HttpClientHandler handler, IDevice device = null, bool experimental = false, bool forceNetClient = false)
        {
            m_handler = handler;
            handler.SslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
            handler.ServerCertificateCustomValidationCallback += CertificateCustomValidationCallback;

            lock (this)
            {
                // Pending requests on a replaced client are cancelled before it is disposed.
                Client?.CancelPendingRequests();
                Client?.Dispose();
                if (experimental)
                {
                    Client = new SocketHttpClient(handler);
                }
                else if (forceNetClient)
                {
                    Client = new HttpCli(handler);
                }
                else if (Settings.Settings.UseHttpClientType == 0)
                {
                    Client = device?.RcppDeviceClass == null ? (IHttpClient)new HttpCli(handler) : new RcpHttpClient(handler, device);
                }
                else
                {
                    Client = new HttpCli(handler);
                }
                // Identify client
                Headers.Add("User-Agent", string.Format("ConfigurationManager/{0}", VersionInfo.ShortVersion));
            }
        }

        public delegate void Response(AdvHttpClientResponse r);

        /// <summary>
        /// Message texts of freshly created TaskCanceledException and TimeoutException instances,
        /// read once when the type is initialized.
        /// </summary>
        public static string ErrorCanceled = new TaskCanceledException().Message;
        public static string ErrorTimeout = new TimeoutException().Message;

        /// <summary>
        /// The dictionary headers go only on this request, not on the defaults. HttpHeaders.Add
        /// throws for a name that is not valid on a request, and the exception reaches the caller.
        /// </summary>
        public void GetAsyncWithHeaders(string requestUri, Response callback, Dictionary<string, string> headers, object userToken = null, Stream responseStream = null, CancellationToken ct = default(CancellationToken))
        {
            HttpMethod httpMethod = this.GetHttpMethod(null);
            HttpRequestMessage request = this.GetRequest(requestUri, null, httpMethod);
            foreach (var h in headers)
            {
                request.Headers.Add(h.Key, h.Value);
            }
            AdvHttpClientResponse resp = this.GetResp(requestUri, request, httpMethod, userToken, null, responseStream);
            this.Client.SendAsync(request, callback, resp, ct);
        }

        public void GetAsync(string requestUri, Response callback, object userToken = null, Stream responseStream = null, CancellationToken ct = default(CancellationToken))
        {
            this.SendAsync(requestUri, null, callback, userToken, responseStream, ct);
        }

        /// <summary>
        /// Unlike the dictionary overload, a null list is allowed and any header that fails to add
        /// is skipped silently.
        /// </summary>
        public void GetAsync(string requestUri, List<StringPairObject> headers, Response callback, object userToken, Stream responseStream = null, CancellationToken ct = default(CancellationToken))
        {
            HttpMethod httpMethod = this.GetHttpMethod(null);
            HttpRequestMessage request = this.GetRequest(requestUri, null, httpMethod);
            if (headers != null && request != null)
            {
                foreach (var h in headers)
                {
                    try
                    {
                        request.Headers.Add(h.Name, h.Value);
                    }
                    catch
                    {
                    }
                }
            }
            AdvHttpClientResponse resp = this.GetResp(requestUri, request, httpMethod, userToken, null, responseStream);
            this.Client.SendAsync(request, callback, resp, ct);
        }

        /// <summary>
        /// The method is given explicitly and no body is sent, for example a DELETE; GetResp
        /// receives no request, which it does not use anyway.
        /// </summary>
        public void SendEmptyAsync(string requestUri, HttpMethod httpMethod, Response callback, object userToken = null, Stream responseStream = null, CancellationToken ct = default(CancellationToken))
        {
            HttpRequestMessage request = this.GetRequest(requestUri, null, httpMethod);
            AdvHttpClientResponse resp = this.GetResp(requestUri, null, httpMethod, userToken, null, responseStream);
            this.Client.SendAsync(request, callback, resp, ct);
        }

        /// <summary>
        /// The method is inferred from the content: GET without a body, POST with one, unless an
        /// AdvStreamContent carries its own method.
        /// </summary>
        public void SendAsync(string requestUri, HttpContent httpContent, Response callback, object userToken, Stream responseStream = null, CancellationToken ct = default(CancellationToken))
        {
            HttpMethod httpMethod = this.GetHttpMethod(httpContent);
            HttpRequestMessage request = this.GetRequest(requestUri, httpContent, httpMethod);
            AdvHttpClientResponse resp = this.GetResp(requestUri, request, httpMethod, userToken, httpContent, responseStream);
            this.Client.SendAsync(request, callback, resp, ct);
        }

        public void SendAsync(string requestUri, HttpContent httpContent, Response callback, Stream responseStream = null)
        {
            HttpMethod httpMethod = this.GetHttpMethod(httpContent);
            HttpRequestMessage request = this.GetRequest(requestUri, httpContent, httpMethod);
            AdvHttpClientResponse resp = this.GetResp(requestUri, request, httpMethod, null, httpContent, responseStream);
            this.Client.SendAsync(request, callback, resp, default(CancellationToken));
        }

        public void SendAsync(string requestUri, HttpMethod httpMethod, HttpContent httpContent, Response callback, Stream responseStream = null)
        {
            HttpRequestMessage request = this.GetRequest(requestUri, httpContent, httpMethod);
            AdvHttpClientResponse resp = this.GetResp(requestUri, request, httpMethod, null, httpContent, responseStream);
            this.Client.SendAsync(request, callback, resp, default(CancellationToken));
        }

        public void SendAsync(string requestUri, HttpMethod httpMethod, HttpContent httpContent, Response callback, object userToken)
        {
            HttpRequestMessage request = this.GetRequest(requestUri, httpContent, httpMethod);
            AdvHttpClientResponse resp = this.GetResp(requestUri, request, httpMethod, userToken, httpContent, null);
            this.Client.SendAsync(request, callback, resp, default(CancellationToken));
        }

        /// <summary>
        /// The callback still receives progress and completion; the task is whatever the inner
        /// client's SendAsyncTask returns.
        /// </summary>
        public Task<AdvHttpClientResponse> SendAsyncTask(string requestUri, HttpContent httpContent, Response callback, object userToken = null, Stream responseStream = null, CancellationToken ct = default(CancellationToken))
        {
            HttpMethod httpMethod = this.GetHttpMethod(httpContent);
            return this.SendAsyncTask(requestUri, httpMethod, httpContent, callback, userToken, responseStream, ct);
        }

        /// <summary>
        /// Same request and response setup as SendAsync, but the caller also gets the inner
        /// client's task.
        /// </summary>
        public Task<AdvHttpClientResponse> SendAsyncTask(string requestUri, HttpMethod httpMethod, HttpContent httpContent, Response callback, object userToken = null, Stream responseStream = null, CancellationToken ct = default(CancellationToken))
        {
            HttpRequestMessage request = this.GetRequest(requestUri, httpContent, httpMethod);
            AdvHttpClientResponse resp = this.GetResp(requestUri, request, httpMethod, userToken, httpContent, responseStream);
            return this.Client.SendAsyncTask(request, callback, resp, ct);
        }

        /// <summary>
        /// When the inner client derives from System.Net.Http.HttpClient the message goes to it
        /// directly, skipping request logging and the Expect-continue update; every other client
        /// type goes through the callback adapter.
        /// </summary>
        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage message, CancellationToken ct)
        {
            var h = this.Client as System.Net.Http.HttpClient;
            if (h != null)
            {
                return h.SendAsync(message, ct);
            }
            else
            {
                return SendAsyncViaClient(message, ct);
            }
        }

        /// <summary>
        /// Adapts the callback API to a plain HttpResponseMessage. The callback completes t, and
        /// the method awaits both the send task and t, so the result comes from the last completed
        /// callback. Any exception is turned into a 500 response carrying the exception message,
        /// unless the callback already built a result.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsyncViaClient(HttpRequestMessage message, CancellationToken ct)
        {
            HttpResponseMessage result = null;
            AdvHttpClientResponse advR = null;
            TaskCompletionSource<HttpResponseMessage> t = new TaskCompletionSource<HttpResponseMessage>();
            try
            {
                string requestUri = message.RequestUri?.ToString();
                var httpMethod = message.Method;
                HttpContent httpContent = message.Content;

                Response callback = (r) =>
                {
                    // Progress callbacks arrive before completion and are ignored; only the one
                    // with PercentDone 100 or an error message is used.
                    if (!r.Completed)
                    {
                        return;
                    }
                    advR = r;
                    result = r.HttpResponseMessage;
                    if (result != null)
                    {
                        // An error on a response that otherwise looks fine becomes a failure: a
                        // 200 with ErrorMessage "timeout" turns into 500 with reason "timeout",
                        // while a 404 with an error stays 404.
                        if (!string.IsNullOrEmpty(r.ErrorMessage) && result.StatusCode < HttpStatusCode.BadRequest)
                        {
                            result.StatusCode = HttpStatusCode.InternalServerError;
                            result.ReasonPhrase = r.ErrorMessage;
                        }
                        // The body collected in r.Stream replaces the response content. It is
                        // copied from the start into a new MemoryStream, so the returned content
                        // no longer depends on r.Stream's position or lifetime.
                        if (r.Stream != null && r.Stream.Length > 0)
                        {
                            r.Stream.Seek(0, SeekOrigin.Begin);
                            MemoryStream mem = new MemoryStream((int)r.Stream.Length);
                            r.Stream.CopyTo(mem);
                            mem.Seek(0, SeekOrigin.Begin);
                            result.Content = new StreamContent(mem);
                        }
                    }
                    else
                    {
                        // No response message at all, for example after a connection failure, is
                        // reported as 500 with the error text or "Request failed".
                        result = new HttpResponseMessage(HttpStatusCode.InternalServerError)
                        {
                            RequestMessage = message,
                            ReasonPhrase = r.ErrorMessage ?? "Request failed"
                        };
                    }
                    t.TrySetResult(result);
                };
                // This call also sets the Expect-continue default for the message's method,
                // exactly as the other send paths do.
                var resp = GetResp(requestUri, message, httpMethod, null, httpContent);

                await this.Client.SendAsyncTask(message, callback, resp, ct);
                return await t.Task;
            }
            catch (Exception e)
            {
                if (result == null)
                {
                    result = new HttpResponseMessage(HttpStatusCode.InternalServerError)
                    {
                        RequestMessage = message,
                        ReasonPhrase = e.Message
                    };
                }
                return result;
            }
        }
        public void CancelPendingRequests()
        {
            this.Client?.CancelPendingRequests();
        }

        /// <summary>
        /// GET without content, POST with content; an AdvStreamContent with a non-null HttpMethod
        /// overrides both.
        /// </summary>
        private HttpMethod GetHttpMethod(HttpContent httpContent)
        {
            AdvStreamContent advStreamContent = httpContent is AdvStreamContent ? (AdvStreamContent)httpContent : null;
            HttpMethod httpMethod = null;
            if (advStreamContent != null && advStreamContent.HttpMethod != null)
            {
                httpMethod = advStreamContent.HttpMethod;
            }
            else
            {
                httpMethod = ((httpContent == null) ? HttpMethod.Get : HttpMethod.Post);
            }
            return httpMethod;
        }

        /// <summary>
        /// The request argument is not used. The response starts with no error, and with a 100 KB
        /// MemoryStream when no stream is supplied.
        /// </summary>
        private AdvHttpClientResponse GetResp(string requestUri, HttpRequestMessage request, HttpMethod httpMethod, object userToken, HttpContent httpContent = null, Stream responseStream = null)
        {
            AdvHttpClientResponse resp = new AdvHttpClientResponse(requestUri, null, userToken, httpMethod == HttpMethod.Get, this, responseStream);
            // Written to the shared default headers rather than to the request, so it holds for
            // every request sent until the next call changes it; for example, m_expectContinue
            // true with POST gives true, and GET always gives false.
            this.Headers.ExpectContinue = new bool?(m_expectContinue && httpMethod != HttpMethod.Get);
            return resp;
        }

        private HttpRequestMessage GetRequest(string requestUri, HttpContent httpContent, HttpMethod httpMethod)
        {
            if (string.IsNullOrEmpty(requestUri))
            {
                return null;
            }
            AdvStreamContent advStreamContent = httpContent is AdvStreamContent ? (AdvStreamContent)httpContent : null;
            if (requestUri[0] == '/' && m_url != null)
            {
                bool h = false;
                for (int i = Math.Min(m_url.Length, requestUri.Length), j = 2; j <= i; j++)
                {
                    if (m_url.EndsWith(requestUri.Substring(0, j)))
                    {
                        h = true;
                        requestUri = m_url.Substring(0, m_url.Length - j) + requestUri;
                        break;
                    }
                }
                if (!h)
                {
                    requestUri = m_url.TrimEnd(new char[]
                    {
                        '/'
                    }) + requestUri;
                }
            }
            HttpRequestMessage request = new HttpRequestMessage(httpMethod, requestUri);
            if (httpContent != null)
            {
                request.Content = httpContent;
            }
            // Every request built by this method is logged before it is sent.
            LogRequest(requestUri, request, httpMethod, httpContent);
            return request;
        }
        /// <summary>
        /// Builds the log text whether or not HTTP logging is active. It lists the default headers
        /// first, then the request's own headers.
        /// </summary>
        public void LogRequest(string requestUri, HttpRequestMessage request, HttpMethod httpMethod, HttpContent httpContent)
        {
            StringBuilder sbLog = new StringBuilder();
            sbLog.AppendLine(string.Format("{0} Request: {1} \"{2}\"", this.HttpClientClassName, httpMethod.Method, requestUri));

            if (request != null)
            {
                GetHeaders(sbLog, Headers, request.Headers);
            }
            CmLog.Log(LoggingCategory.HTTPClient, sbLog.ToString(), GetFileName(requestUri, this.m_device));
        }

        /// <summary>
        /// Returns early unless HTTPClient logging is on. A missing response message is logged as
        /// status 200. The body is written only when ContentHTTP logging is also on and a
        /// Content-Length is known, not zero and within MaxContentLength.
        /// </summary>
        public void LogResponse(AdvHttpClientResponse resp)
        {
            if (!CmLog.Active.HasFlag(LoggingCategory.HTTPClient))
            {
                return;
            }
            StringBuilder sbLog = new StringBuilder();
            string s = resp.RequestURI;
            int statusCode = resp.HttpResponseMessage != null ? (int)resp.HttpResponseMessage.StatusCode : 200;
            sbLog.Append(string.Format("{0} Response: {1} {2}", this.HttpClientClassName, statusCode, s));
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
            {
                sbLog.AppendLine(string.Format(", ErrorMessage: \"{0}\"", resp.ErrorMessage));
            }
            sbLog.AppendLine(string.Format(", Content: Length: {0}", resp.Stream.Length));

            if (resp.HttpResponseMessage != null)
            {
               GetHeaders(sbLog, null, resp.HttpResponseMessage.Headers);
            }
            var content = resp.HttpResponseMessage?.Content;
            if (CmLog.Active.HasFlag(LoggingCategory.ContentHTTP) && content != null)
            {
                var len = content.Headers?.ContentLength;
                // Skip content logging when size is unknown or exceeds the configured limit.
                if (!len.HasValue)
                {
                    sbLog.AppendLine("[Content logging skipped: streamed/chunked response without Content-Length]");
                }
                else if (len.Value == 0)
                {
                    sbLog.AppendLine("[Empty content]");
                }
                else if (len.Value > Settings.Settings.MaxContentLength)
                {
                    sbLog.AppendLine(string.Format("[Content logging skipped: size {0} bytes exceeds {1} byte limit]", len.Value, Settings.Settings.MaxContentLength));
                }
                else
                {
                    // Only content types that look textual are printed as text: "application/json"
                    // or "text/html" go to StringContent, while "image/jpeg",
                    // "application/octet-stream" or a missing type are dumped as bytes.
                    bool isBinary = false;
                    if (content.Headers != null && content.Headers.ContentType != null)
                    {
                        string mediaType = content.Headers.ContentType.MediaType;
                        if (mediaType == "application/octet-stream")
                        {
                            isBinary = true;
                        }
                        else if (mediaType.Contains("text") || mediaType.Contains("xml") || mediaType.Contains("html") || mediaType.Contains("json") || mediaType.Contains("script") || mediaType.Contains("style"))
                        {
                            isBinary = false;
                        }
                        else
                        {
                            isBinary = true;
                        }
                    }
                    else
                    {
                        isBinary = true;
                    }
                    if (isBinary)
                    {
                        // The dump reads from the stream's current position in rows of 16 bytes,
                        // and the last row holds whatever is left.
                        byte[] bufferConLog = new byte[16];
                        for (int read = resp.Stream.Read(bufferConLog, 0, bufferConLog.Length); read > 0; read = resp.Stream.Read(bufferConLog, 0, bufferConLog.Length))
                        {
                            sbLog.AppendLine(ConvertArray.ToBinAscii(bufferConLog, 0, read));
                        }
                    }
                    else
                    {
                        sbLog.AppendLine(resp.StringContent);
                    }
                }
            }

            // Both dump paths move the stream position, so it is rewound for whoever reads the
            // body next.
            resp.Stream.Seek(0, SeekOrigin.Begin);
            CmLog.Log(LoggingCategory.HTTPClient, sbLog.ToString(), GetFileName(resp.RequestURI, this.m_device));
        }

        /// <summary>
        /// Picks the log file name: the device's URL ID when a device is given, otherwise the IP
        /// address or host name parsed from the URI. Any other kind of address gives an empty
        /// string, and characters invalid in file names are replaced.
        /// </summary>
        public static string GetFileName(string requestUri, IDevice device = null)
        {
            var s = "";
            if (device != null)
            {
                s = device.URL.ID;
            }
            else
            {
                Url url = new Url(requestUri);
                switch (url.IPVersion)
                {
                    case Url.IPVersionEn.ipv4:
                    case Url.IPVersionEn.ipv6:
                        s = url.IpAddress;
                        break;
                    case Url.IPVersionEn.DomainName:
                        s = url.Host;
                        break;
                    default:
                        break;
                }
            }
            if (!string.IsNullOrEmpty(s))
            {
                s = FileTools.ReplaceInvalidFileNameChars(s);
            }
            return s;
        }

        // Helper method for getting the headers
        private void GetHeaders(StringBuilder sbLog, HttpHeaders defHeaders, HttpHeaders contentHeaders)
        {
            // One flag is shared by both header sets, so separators run across them. The closing
            // blank line is written only if at least one header was logged.
            bool contHeaders = false;
            if (defHeaders != null)
            {
                GetHeaders(sbLog, defHeaders, ref contHeaders);
            }
            GetHeaders(sbLog, contentHeaders, ref contHeaders);
            if (contHeaders)
            {
                sbLog.Append("\n\n");
            }
        }

        /// <summary>
        /// Headers after the first start on a new line, and several values of one header are joined
        /// with no separator. Authorization and Proxy-Authorization values are written as "***", so
        /// credentials never reach the log.
        /// </summary>
        private void GetHeaders(StringBuilder sbLog, HttpHeaders ch, ref bool containsHeaders)
        {
            foreach (KeyValuePair<string, IEnumerable<string>> h in ch)
            {
                if (containsHeaders)
                {
                    sbLog.Append("\n");
                }
                containsHeaders = true;
                sbLog.Append(h.Key + ": ");
                if (string.Equals(h.Key, "Authorization", StringComparison.OrdinalIgnoreCase) || string.Equals(h.Key, "Proxy-Authorization", StringComparison.OrdinalIgnoreCase))
                {
                    sbLog.Append("***");
                    continue;
                }
                foreach (string i in h.Value)
                {
                    sbLog.Append(i);
                }
            }
        }
    }
}
