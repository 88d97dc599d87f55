/*
 * Client of the cloud licence service (REST, /rest/swlicense/v1/...). Requests run on the thread
 * pool through AdvHttpClient; each answer is handed to apiRequestResponse with the request, as
 * TelemetryClient does. The service address is the setting IxdalinRemotePortalLicensingURL.
 */
using System.Net;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.CBSLicensing
{
    public class CBSLicensingClient
    {
        private readonly AdvHttpClient m_httpClient;

        public delegate void ApiRequestResponseDelegate(ApiRequest apiRequest, bool successfull, object data, string errorMessage);

        public event ApiRequestResponseDelegate apiRequestResponse;

        public CBSLicensingClient(ICredentials credential)
        {
            ServerUrl = Settings.Settings.IxdalinRemotePortalLicensingURL;
            m_httpClient = new AdvHttpClient(credential, CMSecurity.ValidateStrictMode);
        }

        public string ServerUrl { get; set; }

        public void RequestAsync(ApiRequest apiRequest)
        {
            ThreadPool.QueueUserWorkItem((object s) =>
            {
                CmLog.Log(LoggingCategory.CBSLicensing, $"CBSLicensingClient: Request \"{apiRequest.ApiCall}\"");
                if (apiRequest.StreamContent != null)
                {
                    m_httpClient.SendAsync(ServerUrl + apiRequest.ApiCall, apiRequest.StreamContent, OnHttpClientResponse, apiRequest);
                }
                else
                {
                    m_httpClient.GetAsync(ServerUrl + apiRequest.ApiCall, OnHttpClientResponse, apiRequest);
                }
            });
        }

        private void OnHttpClientResponse(AdvHttpClientResponse r)
        {
            if (!r.Completed)
                return;
            ApiRequest apiRequest = r.UserToken as ApiRequest;
            CmLog.Log(LoggingCategory.CBSLicensing, $"CBSLicensingClient: Response \"{apiRequest?.ApiCall}\", error: \"{r.ErrorMessage}\"");
            apiRequestResponse?.Invoke(apiRequest, !r.Error, r.StringContent, r.ErrorMessage);
        }
    }

    /// <summary>One call of the licence service: the path, the caller's tag and, for a POST, the body.</summary>
    public class ApiRequest
    {
        public ApiRequest(string apiCall)
            : this(apiCall, null, null)
        {
        }

        public ApiRequest(string apiCall, object tag, AdvStreamContent streamContent)
        {
            ApiCall = apiCall;
            Tag = tag;
            StreamContent = streamContent;
        }

        public string ApiCall { get; }
        public object Tag { get; }
        public AdvStreamContent StreamContent { get; }
    }
}
