using System;
using System.Collections.Generic;
using Ixdalin.Trs.WebApp.Host.Exceptions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

/// <summary>
/// Factory class for creating ProblemDetails instances
/// </summary>
internal static class ProblemDetailsFactory
{
    public static ObjectResult CreateResult(int status, string title, string? detail = null, HttpContext? httpContext = null)
    {
        var problem = Create(status, title, detail, httpContext);
        return CreateResult(problem, status);
    }

    public static ObjectResult CreateResult(ProblemDetails problem, int status)
    {
        var result = new ObjectResult(problem)
        {
            StatusCode = status,
        };
        result.ContentTypes.Add("application/problem+json");
        return result;
    }
    /// <summary>
    /// Creates a basic ProblemDetails instance with status, title, and detail.
    /// </summary>
    /// <param name="status">HTTP status code</param>
    /// <param name="title">Problem title</param>
    /// <param name="detail">Optional detailed description</param>
    /// <param name="context">Optional HTTP context to extract instance information</param>
    /// <returns>ProblemDetails instance</returns>
    public static ProblemDetailsWithExtensions Create(int status, string title, string? detail = null, HttpContext? context = null)
    {
        var problem = new ProblemDetailsWithExtensions
        {
            Status = status,
            Title = title,
            Detail = detail,
            Instance = context?.Request.Path.Value
        };

        string? traceId = context?.TraceIdentifier;
        if (traceId != null && !string.IsNullOrEmpty(traceId))
        {
            problem.Extensions["traceId"] = traceId;
        }

        return problem;
    }

    /// <summary>
    /// Creates ProblemDetails from an exception with appropriate status code and details.
    /// </summary>
    /// <param name="exception">The exception to convert to ProblemDetails</param>
    /// <param name="context">Optional HTTP context to extract instance information</param>
    /// <returns>ProblemDetails instance</returns>
    public static ProblemDetailsWithExtensions Create(Exception exception, HttpContext? context = null)
    {
        if (exception == null)
        {
            throw new ArgumentNullException(nameof(exception));
        }

        return exception switch
        {
            CameraNotFoundException => Create(StatusCodes.Status404NotFound, "Camera was not found", "The requested camera was not found.", context),
            RcpCommandException => Create(StatusCodes.Status500InternalServerError, "RCP command failed", "The camera command could not be completed.", context),
            _ => Create(StatusCodes.Status500InternalServerError, "Internal Server Error", "An unexpected error occurred.", context)
        };
    }
}

/// <summary>
/// Problem details with extensions for additional metadata
/// </summary>
[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
internal sealed class ProblemDetailsWithExtensions : ProblemDetails
{
    [JsonExtensionData]
    [System.Text.Json.Serialization.JsonExtensionData]
    public IDictionary<string, object?> Extensions { get; } = new Dictionary<string, object?>();
}
