using System.IO;
using System.Net;
using System.Net.Http;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Services;

/// <summary>
/// Stateless HTTP request forwarding component.
/// Handles request cloning, response copying, and exception mapping.
/// </summary>
public sealed class HttpRequestForwarder
{
    #region attributes and constructors

    private readonly ILogger<HttpRequestForwarder> _logger;

    public HttpRequestForwarder(ILogger<HttpRequestForwarder> logger)
    {
        _logger = logger;
    }

    #endregion

    #region public methods

    /// <summary>
    /// Forwards an HTTP request to the specified target URI and returns the response as an IActionResult.
    /// Handles request/response copying and exception mapping to standard HTTP status codes.
    /// </summary>
    /// <param name="context">The HttpContext of the incoming request.</param>
    /// <param name="targetUri">The target service URI to forward the request to.</param>
    /// <param name="sendAsync">The function used to send the forwarded request.</param>
    /// <returns>An IActionResult representing the forwarded response, or a 502, 504 or 500 problem result.</returns>
    internal async Task<IActionResult> ForwardAsync(HttpContext context, Uri targetUri, Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> sendAsync)
    {
        try
        {
            using var requestMessage = await BuildTargetRequestMessageAsync(context, targetUri).ConfigureAwait(false);
            using var responseMessage = await sendAsync.Invoke(requestMessage, context.RequestAborted).ConfigureAwait(false);

            return await BuildResultAsync(responseMessage, context).ConfigureAwait(false);
        }
        catch (OperationCanceledException exception) when (!context.RequestAborted.IsCancellationRequested)
        {
            // HTTP timeout.
            _logger.LogWarning(
                exception: exception,
                message: "Timed out forwarding request to {TargetUri}",
                targetUri);

            return ProblemDetailsFactory.CreateResult(
                (int)HttpStatusCode.GatewayTimeout,
                "Gateway Timeout",
                "The target service did not respond within the configured timeout.",
                context);
        }
        catch (OperationCanceledException)
        {
            // The client aborted the request before the forwarded response completed.
            // Let Kestrel/ASP.NET Core observe the cancellation instead of producing a proxy error.
            throw;
        }
        catch (HttpRequestException exception)
        {
            // Invalid URI, certificate errors, HTTP protocol errors, connection refused, etc.
            // Use 502 (Bad Gateway) when an upstream response cannot be obtained.
            _logger.LogError(
                exception: exception,
                message: "Could not forward request to {TargetUri}",
                targetUri);

            return ProblemDetailsFactory.CreateResult(
                (int)HttpStatusCode.BadGateway,
                "Bad Gateway",
                "The request could not be forwarded to the target service.",
                context);
        }
        catch (IOException exception)
        {
            // Reading/copying the upstream response failed.
            _logger.LogError(
                exception: exception,
                message: "Could not read forwarded response from {TargetUri}",
                targetUri);

            return ProblemDetailsFactory.CreateResult(
                (int)HttpStatusCode.BadGateway,
                "Bad Gateway",
                "The request could not be forwarded to the target service.",
                context);
        }
        catch (Exception exception)
        {
            _logger.LogError(
                exception: exception,
                message: "Could not forward request to {TargetUri}",
                targetUri);

            return ProblemDetailsFactory.CreateResult(
                (int)HttpStatusCode.InternalServerError,
                "Internal Server Error",
                "The request could not be forwarded to the target service.",
                context);
        }
    }

    /// <summary>
    /// Builds an HttpRequestMessage from the original HttpContext request, including headers, content, and query parameters.
    /// The returned message is ready to be sent to the target service.
    /// </summary>
    private static async Task<HttpRequestMessage> BuildTargetRequestMessageAsync(HttpContext context, Uri targetUri)
    {
        var requestMessage = new HttpRequestMessage
        {
            Method = new HttpMethod(context.Request.Method),
        };

        // Copy headers and content from original request
        CopyHeaders(context.Request, requestMessage);
        await CopyContentAsync(context.Request, requestMessage, context.RequestAborted).ConfigureAwait(false);

        // Rebuild target URI with query parameters preserved
        CopyQueryParameters(context.Request, ref targetUri);
        RewriteRequestUri(requestMessage, targetUri);

        return requestMessage;
    }

    /// <summary>
    /// Builds an IActionResult from the HttpResponseMessage received from the target service, preserving status code,
    /// headers, and content. Also removes security-sensitive headers before returning.
    /// </summary>
    /// <param name="responseMessage">The HTTP response received from the target service.</param>
    /// <param name="context">The HttpContext of the incoming request, used for response copying.</param>
    /// <returns>An IActionResult representing the forwarded response.</returns>
    private static async Task<IActionResult> BuildResultAsync(HttpResponseMessage responseMessage, HttpContext context)
    {
        CopyHeaders(responseMessage, context.Response);
        CopyContentHeaders(responseMessage, context.Response);
        RemoveSecurityHeaders(context.Response);

        return await CopyStatusCodeAndContentToResultAsync(
                responseMessage,
                context.Response,
                context.RequestAborted)
            .ConfigureAwait(false);
    }

    #endregion

    #region private methods

    /// <summary>
    /// Headers removed from the forwarded response before it is returned to the client.
    /// </summary>
    internal static readonly string[] SecurityHeaders =
    [
        // Connection management made by the ASP.NET Core WebServer.
        "transfer-encoding",         // Hop-by-hop — can't be forwarded

        // Sent by the ASP.NET Core WebServer, not forwarded to the client to avoid revealing underlying technology.
        "server",                    // Server type/version — don't reveal internals
        "x-powered-by",              // Technology fingerprint
        "x-aspnet-version",          // Framework version leak
        "x-aspnetmvc-version",       // Framework version leak

        // Not forwarded to the client for security reasons.
        "authorization",             // Don't leak credentials
        "cookie",                    // Don't forward cookies to client
        "set-cookie",                // Don't forward cookies to client
        "proxy-authorization",       // Don't forward credentials to client
        "www-authenticate",          // Don't forward authentication challenges to client
        "proxy-authenticate",        // Don't forward authentication challenges to client

        // Browser security headers — not meant for proxying
        "x-frame-options",           // Browser frame embedding control
        "content-security-policy",   // CSP — browser-only
        "strict-transport-security", // HSTS — browser-only

        // CORS — only meaningful for browser-facing responses
        "access-control-allow-origin",
        "access-control-allow-credentials",
        "access-control-allow-headers",
        "access-control-allow-methods",
    ];
    #endregion

    #region private methods

    private static void CopyHeaders(HttpRequest original, HttpRequestMessage copy)
    {
        foreach (var header in original.Headers)
        {
            copy.Headers.TryAddWithoutValidation(header.Key, header.Value.ToArray());
        }
    }

    private static async Task CopyContentAsync(HttpRequest original, HttpRequestMessage copy, CancellationToken cancellationToken)
    {
        // Enable buffering to allow re-reading the body stream if needed, which is important for scenarios like retries or logging.
        original.EnableBuffering();

        if (original.Body is null ||
            (original.ContentLength is null && !original.Headers.ContainsKey("Transfer-Encoding")))
        {
            return;
        }

        // Ensure we start reading from the beginning of the stream. Some ASP.NET Core features may have already read the body, leaving the position at the end.
        original.Body.Position = 0;

        // Copy the body stream to a new stream for the outgoing request. This is necessary because we cannot send the same stream to multiple destinations, and it also allows us to reset the position for safety.
        var contentStream = new MemoryStream();

        if (original.ContentLength is null || original.ContentLength > 0)
        {
            await original.Body
                .CopyToAsync(contentStream, 81920, cancellationToken)
                .ConfigureAwait(false);
        }

        // Ensure the outgoing content stream is positioned at the beginning for sending the request.
        contentStream.Position = 0;

        // Set the content stream for the outgoing request.
        copy.Content = new StreamContent(contentStream);

        // It is mandatory to restore the original body stream position to 0 for the Debug Panel or other middlewares
        original.Body.Position = 0;

        // Copy the content type header
        if (original.ContentType is not null)
        {
            copy.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(original.ContentType);
        }
    }

    /// <summary>
    /// Copies query parameters from the original request to the target URI, ensuring they are correctly encoded in the forwarded request.
    /// Modifies the targetUri in place.
    /// </summary>
    private static void CopyQueryParameters(HttpRequest original, ref Uri targetUri)
    {
        var queryString = original.QueryString;
        var queryParameters = QueryHelpers.ParseQuery(queryString.Value);

        foreach (var queryParameter in queryParameters)
        {
            foreach (var value in queryParameter.Value)
            {
                targetUri = new Uri(
                    QueryHelpers.AddQueryString(targetUri.OriginalString, queryParameter.Key, value),
                    targetUri.IsAbsoluteUri ? UriKind.Absolute : UriKind.Relative);
            }
        }
    }

    private static void RewriteRequestUri(HttpRequestMessage copy, Uri targetUri)
    {
        copy.RequestUri = targetUri;

        if (targetUri.IsAbsoluteUri)
        {
            copy.Headers.Host = targetUri.Host;
        }
    }

    private static void CopyHeaders(HttpResponseMessage original, HttpResponse copy)
    {
        foreach (var header in original.Headers)
        {
            copy.Headers[header.Key] = header.Value.ToArray();
        }
    }

    private static void CopyContentHeaders(HttpResponseMessage original, HttpResponse copy)
    {
        if (original.Content is null)
        {
            return;
        }

        foreach (var header in original.Content.Headers)
        {
            copy.Headers[header.Key] = header.Value.ToArray();
        }
    }

    private static void RemoveSecurityHeaders(HttpResponse copy)
    {
        foreach (var header in SecurityHeaders)
        {
            copy.Headers.Remove(header);
        }
    }

    /// <summary>
    /// CASE 1: HTTP failure (the service returns any non-success status code).
    /// Typical origins:
    /// - failed PUT / POST
    /// - Unauthorized (401)
    /// - Forbidden (403)
    /// - Validation error (400)
    /// - 500 Internal Server Error
    /// Action: returns the status code only, without content, Content-Type or Content-Length.
    /// 
    /// CASE 2: HTTP success with no content (no body or a zero Content-Length).
    /// Typical origins: 
    /// - HEAD requests
	/// - Successful PUT requests (e.g., image upload)
	/// - Successful PATCH requests without responses
	/// - Simple health check endpoints
	/// - 204 No Content actions
    /// Action: returns the status code only.
    /// 
    /// CASE 3: Binary responses, usually with image/* or application/octet-stream Content-Type, and any content that is not UTF-8 text.
    /// Action: returns the content as FileStreamResult with the original Content-Type.
    /// 
    /// CASE 4: Any other content.
    /// Action: returns the status code with the content, decoded as UTF-8, as ContentResult with the original Content-Type.
    /// </summary>
    private static async Task<IActionResult> CopyStatusCodeAndContentToResultAsync(HttpResponseMessage original, HttpResponse copy, CancellationToken cancellationToken)
    {
        int statusCode = (int)original.StatusCode;

        // CASE 1: HTTP failure.
        if (!original.IsSuccessStatusCode)
        {
            // Avoid Content-Type header in empty response.
            copy.Headers.Remove("Content-Type");
            copy.Headers.Remove("Content-Length");

            return new StatusCodeResult(statusCode);
        }

        // CASE 2: HTTP success with no content.
        // Null detection and zero-length detection.
        if (original.Content == null || original.Content.Headers.ContentLength == 0)
        {
            return new StatusCodeResult(statusCode);
        }

        string? contentType = original.Content.Headers.ContentType?.ToString();
        byte[] content;

        content = await original.Content.ReadAsByteArrayAsync().ContinueWith(
            completedTask =>
            {
                return completedTask.GetAwaiter().GetResult();
            },
            cancellationToken,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default)
            .ConfigureAwait(false);

        string? text = null;
        try
        {
            text = new System.Text.UTF8Encoding(false, true).GetString(content);
        }
        catch (System.Text.DecoderFallbackException)
        {
        }

        if (contentType != null || text == null)
        {
            // CASE 3: Binary responses, and content that is not UTF-8 text.
            if (text == null ||
                contentType!.StartsWith("application/octet-stream", StringComparison.Ordinal) ||
                contentType.StartsWith("image/", StringComparison.Ordinal))
            {
                // Return the content as FileStreamResult with the original Content-Type (application/octet-stream when it has none).
                copy.StatusCode = statusCode;
                return new FileStreamResult(new MemoryStream(content), contentType ?? "application/octet-stream");
            }
        }

        // CASE 4: Return the status code with the content as ContentResult with the original Content-Type.
        return new ContentResult
        {
            StatusCode = statusCode,
            Content = text,
            ContentType = original.Content.Headers.ContentType?.ToString(),
        };
    }

    #endregion
}
