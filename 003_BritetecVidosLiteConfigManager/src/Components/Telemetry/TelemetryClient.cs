/*
 * Sends requests to a telemetry server and tracks whether that server can be reached. Callers use
 * the shared instance and call Connect once to create the HTTP client and probe the info endpoint,
 * then queue further ApiRequest objects through RequestAsync. Each request runs on a thread-pool
 * thread, and its ApiRequest travels with the HTTP call as the user token so the response handler
 * can hand it back. The handler moves Status between TryConnect, Available and Error, raising
 * connectionStateChanged on each move, and raises apiRequestResponse for other completed
 * responses.
 */
using System;
using System.Linq;
using System.Threading;
using System.Security.Cryptography.X509Certificates;

using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using System.Net;
using System.Net.Http;

namespace Britetec.VidosLite.ConfigManager.Components.Telemetry
{
    public class TelemetryClient
    {
        /// <summary>
        /// Holds the error text from the latest connection probe or lost connection, which is
        /// logged with each state change and passed to connectionStateChanged.
        /// </summary>
        private string m_connectErrorMessage = "";
        public string ServerUrl { get; private set; } = "https://telemetry.example";
        private static TelemetryClient m_instance;
        public TelemetryClientStatusEn Status { get; private set; }
        private AdvHttpClient m_httpClient;
        private bool m_shutdown = false;

        public delegate void ConnectionStateChangedDelegate(TelemetryClientStatusEn status, string errorMessage);
        public delegate void ApiRequestResponseDelegate(ApiRequest apiRequest, bool successfull, object data, string errorMessage);

        public event ConnectionStateChangedDelegate connectionStateChanged;
        public event ApiRequestResponseDelegate apiRequestResponse;

        /// <summary>
        /// Created lazily on first access and then shared for the rest of the process.
        /// </summary>
        public static TelemetryClient Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new TelemetryClient();
                }
                return m_instance;
            }
        }

        /// <summary>
        /// The HTTP client is created only on the first call, so a repeated Connect reuses it and
        /// only re-runs the info probe. RequestAsync sends through that client, so it depends on
        /// this call having run.
        /// </summary>
        public void Connect()
        {
            if (m_httpClient == null)
                m_httpClient = new AdvHttpClient(null, CMSecurity.ValidateStrictMode);

            // Status must be TryConnect before the probe is queued, because the response handler
            // reads it to treat the reply as a connection check.
            Status = TelemetryClientStatusEn.TryConnect;
            RequestAsync(new ApiRequest(TelemetryApiRequests.Info));
        }

        /// <summary>
        /// Returns at once, and the outcome arrives later through apiRequestResponse or
        /// connectionStateChanged.
        /// </summary>
        public void RequestAsync(ApiRequest apiRequest)
        {
            ThreadPool.QueueUserWorkItem((object s) =>
            {
                RequestAsyncPriv(apiRequest);
            });
        }

        private void RequestAsyncPriv(ApiRequest apiRequest)
        {
            CmLog.Log(LoggingCategory.Telemetry, $"TelemetryClient: Request \"{ apiRequest?.ApiCall }\"");

            // Stream content takes precedence over HttpMethod, and a request with neither is sent
            // as GET. For example, new ApiRequest(TelemetryApiRequests.Delete, tag,
            // HttpMethod.Delete) has no stream content, so it goes through SendEmptyAsync to
            // ServerUrl followed by the Delete path.
            if(apiRequest.StreamContent != null)
            {
                m_httpClient.SendAsync(ServerUrl + apiRequest.ApiCall, apiRequest.StreamContent, OnHttpClientResponse, apiRequest);

            }
            else if (apiRequest.HttpMethod != null)
            {
                m_httpClient.SendEmptyAsync(ServerUrl + apiRequest.ApiCall, apiRequest.HttpMethod, OnHttpClientResponse, apiRequest);
            }
            else
            {
                m_httpClient.GetAsync(ServerUrl + apiRequest.ApiCall, OnHttpClientResponse, apiRequest);
            }
        }

        private void SendResponseEvent(ApiRequest apiRequest, bool successfull, object data = null, string errorMessage = null)
        {
            apiRequestResponse?.Invoke(apiRequest, successfull, data, errorMessage);
        }

        private void LogConnectionStateChanged()
        {
            string moreText = "";
            if (!string.IsNullOrEmpty(m_connectErrorMessage))
                moreText = " Error: " + m_connectErrorMessage;

            CmLog.Log(LoggingCategory.Telemetry, $"TelemetryClient: Connection state changed: {Status}{moreText}");
        }

        private void OnHttpClientResponse(AdvHttpClientResponse r)
        {
            // Responses that did not complete are dropped without raising any event.
            if (m_shutdown || !r.Completed)
                return;

            ApiRequest apiRequest = r.UserToken != null ? (ApiRequest)r.UserToken : null;

            switch (Status)
            {
                // While probing, only HTTP 200 makes the server Available, and any other status or
                // a missing response sets Error. The method returns here, so the probe result
                // reaches listeners only through connectionStateChanged and never through
                // apiRequestResponse.
                case TelemetryClientStatusEn.TryConnect:
                    if (r.HttpResponseMessage != null)
                    {
                        var result = r.HttpResponseMessage.StatusCode;
                        if (result == HttpStatusCode.OK)
                        {
                            Status = TelemetryClientStatusEn.Available;
                        }
                        else
                        {
                            Status = TelemetryClientStatusEn.Error;                            
                        }
                    }
                    else
                    {
                        Status = TelemetryClientStatusEn.Error;                        
                    }
                    m_connectErrorMessage = r.ErrorMessage;
                    LogConnectionStateChanged();
                    connectionStateChanged?.Invoke(Status, m_connectErrorMessage);
                    return;
                case TelemetryClientStatusEn.Available:

                    if (r.HttpResponseMessage != null)
                    {
                        var result = r.HttpResponseMessage.StatusCode;
                        // A 500 counts as a lost connection only when its error text names a send
                        // failure or a transport read failure. Other 500 responses leave Status as
                        // Available, and in both cases the response still goes on to
                        // apiRequestResponse below.
                        if (result == HttpStatusCode.InternalServerError)
                        {
                            if(r.ErrorMessage.Contains("An error occurred while sending the request") || r.ErrorMessage.Contains("Unable to read data from the transport connection"))
                            {
                                Status = TelemetryClientStatusEn.Error;
                                m_connectErrorMessage = r.ErrorMessage;
                                LogConnectionStateChanged();
                                connectionStateChanged?.Invoke(Status, m_connectErrorMessage);
                            }
                        }
                    }

                    break;
            }

            string sucessful = "successfull.";

            // The log line judges success by the error text, while the event's success flag comes
            // from r.Error.
            if (!string.IsNullOrEmpty(r.ErrorMessage))
            {
                sucessful = "failed. ErrorMessage: \"" + r.ErrorMessage + "\"";
            }
            CmLog.Log(LoggingCategory.Telemetry, $"TelemetryClient: Response \"{ apiRequest?.ApiCall }\", status: { sucessful }");

            SendResponseEvent(apiRequest, !r.Error, r.StringContent, r.ErrorMessage);
        }
    }

    public class TelemetryApiRequests
    {
        public const string Info = "/api/config-manager/v1/info";
        public const string Send = "/api/config-manager/v1/audit-trail";
        public const string Delete = "/api/config-manager/v1/";
    }

    /// <summary>
    /// Describes one call: the path, an optional caller tag, and either a stream body or an HTTP
    /// method, which together decide how RequestAsyncPriv sends it.
    /// </summary>
    public class ApiRequest
    {
        public string ApiCall { get; set; } = "";
        public object Tag { get; set; }
        public AdvStreamContent StreamContent { get; set; }
        public HttpMethod HttpMethod { get; set;}

        public ApiRequest(string apiCall)
        {
            ApiCall = apiCall;
        }

        public ApiRequest(string apiCall, object tag)
        {
            ApiCall = apiCall;
            Tag = tag;
        }

        public ApiRequest(string apiCall, object tag, AdvStreamContent streamContent)
        {
            ApiCall = apiCall;
            Tag = tag;
            StreamContent = streamContent;
        }

        public ApiRequest(string apiCall, object tag, HttpMethod httpMethod)
        {
            ApiCall = apiCall;
            Tag = tag;
            HttpMethod = httpMethod;
        }
    }

}
