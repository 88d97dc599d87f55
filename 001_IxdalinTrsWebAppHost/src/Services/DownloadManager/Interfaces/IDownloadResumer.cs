using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http.Headers;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;

internal interface IDownloadResumer
{
    /// <summary>
    ///     Sets request headers based on the current download progress to initiate a resume.
    /// </summary>
    void PrepareResumeRequestHeaders(
        HttpRequestHeaders headers,
        long bytesDownloaded,
        string? eTag,
        string? lastModified);

    /// <summary>
    ///     Evaluates a response to determine if a download can be resumed or must be restarted.
    /// </summary>
    ResumptionState CheckResumptionResponse(
        HttpStatusCode statusCode,
        HttpResponseHeaders responseHeaders,
        HttpContentHeaders contentHeaders,
        long bytesDownloaded,
        string? eTag,
        string? lastModified);
}

internal enum ResumptionState
{
    /// <summary>
    ///     No resumption could be verified or invalidated.
    /// </summary>
    None,

    /// <summary>
    ///     Existing download can be resumed.
    /// </summary>
    Resume,

    /// <summary>
    ///     Existing data is invalidated and must be downloaded again.
    /// </summary>
    Restart
}
