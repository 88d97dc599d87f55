using Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;
using System;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager
{
    /// <summary>
    /// Prepares and validates HTTP requests that resume a partial download.
    /// </summary>
    internal class DownloadResumer : IDownloadResumer
    {
        public DownloadResumer() { }

        /// <summary>
        /// Prepares HTTP request headers to resume a file download from a specified byte position.
        /// </summary>
        /// <remarks>If both ETag and LastModified are provided and valid, they are included as
        /// conditional headers to ensure the resource has not changed since the last download. The method does not send 
        /// the request; it only configures the headers on the provided HttpRequestHeaders instance.</remarks>
        /// <param name="headers">The HttpRequestHeaders instance to which the Range and conditional headers will be added.</param>
        /// <param name="bytesDownloaded">The zero-based number of bytes already downloaded. If this parameter is greater than zero, the method adds
        /// a Range header to request only the remaining bytes of the file.</param>
        /// <param name="eTag">The entity tag (ETag) of the previously downloaded resource. If provided, this value is used in an If-Match
        /// header to ensure the resource has not changed since the last download.</param>
        /// <param name="lastModified">The value of the Last-Modified header from the previous download, used to add an If-Unmodified-Since
        /// header for conditional requests.</param>
        public virtual void PrepareResumeRequestHeaders(System.Net.Http.Headers.HttpRequestHeaders headers, long bytesDownloaded, string eTag, string lastModified)
        {
            if (bytesDownloaded > 0)
            {
                bool conditional = false;
                if (!string.IsNullOrEmpty(eTag))
                {
                    headers.IfMatch.Add(new System.Net.Http.Headers.EntityTagHeaderValue(eTag));
                    conditional = true;
                }
                if (!string.IsNullOrEmpty(lastModified) &&
                    DateTimeOffset.TryParse(lastModified, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var lastModifiedDateTimeOffset))
                {
                    headers.IfUnmodifiedSince = lastModifiedDateTimeOffset;
                    conditional = true;
                }

                // Only add the Range header if we are sure there is a resource to compare.
                if (conditional)
                {
                    headers.Range = new System.Net.Http.Headers.RangeHeaderValue(bytesDownloaded, null);
                }
            }
        }

        /// <summary>
        /// Checks the response of a resumption attempt to determine whether the download can be resumed or must be
        /// restarted.
        /// </summary>
        /// <remarks>Use this method to validate server responses when attempting to resume a download
        /// operation, ensuring that the resource has not changed and that the correct range is being requested.</remarks>
        /// <param name="responseStatus">The HTTP status code returned by the server in response to the resumption request.</param>
        /// <param name="responseHeaders">The headers returned by the server in the response.</param>
        /// <param name="contentHeaders">The content headers of the response, used to verify the resource's metadata.</param>
        /// <param name="bytesDownloaded">The number of bytes already downloaded. If greater than zero, expects a partial content response.</param>
        /// <param name="eTag">The expected ETag value for the resource. If provided, must match the response's ETag to allow resumption.</param>
        /// <param name="lastModified">The expected Last-Modified value for the resource. If provided, must match the response's Last-Modified to
        /// allow resumption.</param>
        /// <returns>A <see cref="ResumptionState"/> value indicating whether the download can be resumed, should be restarted
        /// from the beginning, or no resumption is needed.</returns>
        public virtual ResumptionState CheckResumptionResponse(
                                                        System.Net.HttpStatusCode responseStatus,
                                                        System.Net.Http.Headers.HttpResponseHeaders responseHeaders,
                                                        System.Net.Http.Headers.HttpContentHeaders contentHeaders,
                                                        long bytesDownloaded,
                                                        string eTag,
                                                        string lastModified)
        {
            if (responseStatus == System.Net.HttpStatusCode.PreconditionFailed)
            {
                return ResumptionState.Restart;
            }

            if (responseStatus == System.Net.HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                return ResumptionState.Restart;
            }

            if (bytesDownloaded > 0)
            {
                if (responseStatus != System.Net.HttpStatusCode.PartialContent)
                {
                    return ResumptionState.Restart;
                }

                if (!(contentHeaders.ContentRange != null && contentHeaders.ContentRange.HasRange && contentHeaders.ContentRange.From == bytesDownloaded))
                {
                    return ResumptionState.Restart;
                }

                var responseETag = responseHeaders.ETag?.Tag;
                var responseLastModified = contentHeaders.LastModified?.ToString("R");
                if (!string.IsNullOrEmpty(eTag) && !EntityTagsMatch(eTag, responseETag))
                {
                    return ResumptionState.Restart;
                }

                if (!string.IsNullOrEmpty(lastModified) && !string.Equals(lastModified, responseLastModified, StringComparison.Ordinal))
                {
                    return ResumptionState.Restart;
                }

                return ResumptionState.Resume;
            }

            return ResumptionState.None;
        }

        private static bool EntityTagsMatch(string left, string right)
        {
            if (string.IsNullOrEmpty(left) || string.IsNullOrEmpty(right))
            {
                return string.Equals(left, right, StringComparison.Ordinal);
            }

            if (left.StartsWith("W/", StringComparison.Ordinal) || right.StartsWith("W/", StringComparison.Ordinal))
            {
                return false;
            }

            return string.Equals(left, right, StringComparison.Ordinal);
        }
    }
}
