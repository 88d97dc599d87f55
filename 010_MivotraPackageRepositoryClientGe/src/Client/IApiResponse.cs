/*
 * The members every API response offers, and one interface per HTTP status that an operation
 * documents: IsX tells whether the response has that status, X() reads its body, TryX reads it and
 * says whether a body came.
 */
using System;
using System.Net;
using System.Net.Http.Headers;

namespace Mivotra.PackageRepository.Client.Generated.Client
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

    /// <summary>A response that may be 401 Unauthorized</summary>
    public interface IUnauthorized<TType> : IApiResponse
    {
        /// <summary>True if the status is 401</summary>
        bool IsUnauthorized { get; }
        /// <summary>The body of a 401 response, else default</summary>
        TType Unauthorized();
        /// <summary>Reads the body of a 401 response</summary>
        bool TryUnauthorized(out TType result);
    }
}
