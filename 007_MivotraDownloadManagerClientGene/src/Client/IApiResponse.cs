/*
 * The members every API response offers, and one interface per HTTP status that an operation
 * documents: IsX tells whether the response has that status, X() reads its body, TryX reads it and
 * says whether a body came.
 */
using System;
using System.Net;
using System.Net.Http.Headers;

namespace Mivotra.DownloadManager.Client.Generated.Client
{
    /// <summary>
    /// Any response of the API
    /// </summary>
    public interface IApiResponse
    {
        /// <summary>The status code of the HTTP response</summary>
        HttpStatusCode StatusCode { get; }

        /// <summary>True if the HTTP status is 2xx</summary>
        bool IsSuccessStatusCode { get; }

        /// <summary>The reason phrase of the HTTP response</summary>
        string ReasonPhrase { get; }

        /// <summary>The body as text (null when it was kept as a stream)</summary>
        string RawContent { get; }

        /// <summary>When the response was received</summary>
        DateTime DownloadedAt { get; }

        /// <summary>When the request was sent</summary>
        DateTime RequestedAt { get; }

        /// <summary>The path template of the operation</summary>
        string Path { get; }

        /// <summary>The headers of the HTTP response</summary>
        HttpResponseHeaders Headers { get; }

        /// <summary>The URI that was requested</summary>
        Uri RequestUri { get; }
    }

    /// <summary>A response that may be 200 OK</summary>
    public interface IOk<TType> : IApiResponse
    {
        /// <summary>True if the status is 200</summary>
        bool IsOk { get; }
        /// <summary>The body of a 200 response, else default</summary>
        TType Ok();
        /// <summary>Reads the body of a 200 response</summary>
        bool TryOk(out TType result);
    }

    /// <summary>A response that may be 202 Accepted</summary>
    public interface IAccepted<TType> : IApiResponse
    {
        /// <summary>True if the status is 202</summary>
        bool IsAccepted { get; }
        /// <summary>The body of a 202 response, else default</summary>
        TType Accepted();
        /// <summary>Reads the body of a 202 response</summary>
        bool TryAccepted(out TType result);
    }

    /// <summary>A response that may be 400 Bad Request</summary>
    public interface IBadRequest<TType> : IApiResponse
    {
        /// <summary>True if the status is 400</summary>
        bool IsBadRequest { get; }
        /// <summary>The body of a 400 response, else default</summary>
        TType BadRequest();
        /// <summary>Reads the body of a 400 response</summary>
        bool TryBadRequest(out TType result);
    }

    /// <summary>A response that may be 403 Forbidden</summary>
    public interface IForbidden<TType> : IApiResponse
    {
        /// <summary>True if the status is 403</summary>
        bool IsForbidden { get; }
        /// <summary>The body of a 403 response, else default</summary>
        TType Forbidden();
        /// <summary>Reads the body of a 403 response</summary>
        bool TryForbidden(out TType result);
    }

    /// <summary>A response that may be 404 Not Found</summary>
    public interface INotFound<TType> : IApiResponse
    {
        /// <summary>True if the status is 404</summary>
        bool IsNotFound { get; }
        /// <summary>The body of a 404 response, else default</summary>
        TType NotFound();
        /// <summary>Reads the body of a 404 response</summary>
        bool TryNotFound(out TType result);
    }

    /// <summary>A response that may be 409 Conflict</summary>
    public interface IConflict<TType> : IApiResponse
    {
        /// <summary>True if the status is 409</summary>
        bool IsConflict { get; }
        /// <summary>The body of a 409 response, else default</summary>
        TType Conflict();
        /// <summary>Reads the body of a 409 response</summary>
        bool TryConflict(out TType result);
    }

    /// <summary>A response that may be 503 Service Unavailable</summary>
    public interface IServiceUnavailable<TType> : IApiResponse
    {
        /// <summary>True if the status is 503</summary>
        bool IsServiceUnavailable { get; }
        /// <summary>The body of a 503 response, else default</summary>
        TType ServiceUnavailable();
        /// <summary>Reads the body of a 503 response</summary>
        bool TryServiceUnavailable(out TType result);
    }
}
