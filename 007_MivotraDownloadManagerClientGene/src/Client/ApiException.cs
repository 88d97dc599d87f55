/*
 * Holds the reason phrase, status code and raw body of an HTTP response as an exception, and
 * builds its message from the reason phrase or, failing that, the body.
 */
using System;
using System.Net;

namespace Mivotra.DownloadManager.Client.Generated.Client;

/// <summary>
/// API Exception
/// </summary>
public class ApiException : Exception
{
    /// <summary>
    /// Gets or sets the reason phrase
    /// </summary>
    public string ReasonPhrase { get; }

    /// <summary>
    /// Gets or sets the status code.
    /// </summary>
    public HttpStatusCode StatusCode { get; }

    /// <summary>
    /// Gets or sets the raw content
    /// </summary>
    public string RawContent { get; }

    /// <summary>
    /// Construct the exception
    /// </summary>
    public ApiException(
        string reasonPhrase,
        HttpStatusCode statusCode,
        string rawContent
    ) : base(reasonPhrase ?? rawContent)
    {
        // The base message is the reason phrase, or the raw content when the phrase is null; for
        // example, with no phrase and a JSON error body, the message is that body, while the
        // properties keep the values as they were passed.
        this.ReasonPhrase = reasonPhrase;
        this.StatusCode = statusCode;
        this.RawContent = rawContent;
    }
}
