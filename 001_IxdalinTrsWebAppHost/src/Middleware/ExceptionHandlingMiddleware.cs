/*
 * Wraps the rest of the pipeline and turns any exception into a logged 503 problem response. If
 * the response has already started, it rethrows the exception instead.
 */
using System.Net.Http;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Ixdalin.Trs.WebApp.Host.Helpers;

namespace Ixdalin.Trs.WebApp.Host.Middleware;

internal sealed class ExceptionHandlingMiddleware
{
    private readonly RequestDelegate next;
    private readonly ILogger<ExceptionHandlingMiddleware> logger;

    public ExceptionHandlingMiddleware(RequestDelegate next, ILoggerFactory loggerFactory)
    {
        this.next = next ?? throw new ArgumentNullException(nameof(next));
        this.logger = loggerFactory.CreateLogger<ExceptionHandlingMiddleware>();
    }

    public async Task InvokeAsync(HttpContext context)
    {
        try
        {
            await next(context).ConfigureAwait(false);
        }
        catch (System.Exception ex)
        {
            var additionalMessage = string.Empty;
            logger.LogError(ex, "Unhandled exception while processing request {Path} {Message}", context.Request.Path, additionalMessage);
            // Once bytes are sent the status cannot change, so the hosting layer receives the
            // original exception.
            if (context.Response.HasStarted)
            {
                throw; // cannot modify response anymore, let hosting layer deal with it
            }

            var result = ProblemDetailsFactory.CreateResult(StatusCodes.Status503ServiceUnavailable, "Service unavailable", additionalMessage, context);

            // Clear drops the status, headers and buffered body, including headers appended
            // earlier in the pipeline.
            context.Response.Clear();
            context.Response.StatusCode = result.StatusCode ?? StatusCodes.Status503ServiceUnavailable;
            context.Response.ContentType = Mime.Application.ProblemJson;

            // Newtonsoft.Json with default settings is used here, not the System.Text.Json options
            // that other middleware reads from services.
            await context.Response.WriteAsync(JsonConvert.SerializeObject(result.Value), context.RequestAborted).ConfigureAwait(false);
        }
    }
}
