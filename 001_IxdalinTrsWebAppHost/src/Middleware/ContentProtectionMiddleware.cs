/*
 * Blocks files under /apps/{appId}/ whose hash the security catalog rejects. InvokeAsync derives
 * the app id and relative path from the request path, resolves the physical file through the web
 * root provider and asks the catalog about it. A failed check ends the pipeline with a 403
 * problem+json body. Everything else, and every request when no catalog is registered, reaches the
 * next delegate unchanged.
 */
using System.Text.Json;
using Microsoft.Extensions.Options;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Services;

namespace Ixdalin.Trs.WebApp.Host.Middleware;

/// <summary>
/// Middleware that enforces webapp content protection via the SecurityCatalogService.
/// Runs before UseStaticFiles — files under /apps/{appId}/ whose hash is not valid
/// according to the catalog return 403.
/// </summary>
internal sealed class ContentProtectionMiddleware
{
    /// <summary>
    /// Null means no catalog was registered, and InvokeAsync then forwards every request without
    /// checking it.
    /// </summary>
    private ISecurityCatalogService? securityCatalogService;
    private readonly RequestDelegate next;
    private readonly IHostingEnvironment environment;
    private readonly ILogger<ContentProtectionMiddleware> logger;

    public ContentProtectionMiddleware(RequestDelegate next, 
        IHostingEnvironment environment, 
        ILoggerFactory loggerFactory,
        ISecurityCatalogService? securityCatalogService = null)
    {
        this.securityCatalogService = securityCatalogService;
        this.next = next ?? throw new ArgumentNullException(nameof(next));
        this.environment = environment ?? throw new ArgumentNullException(nameof(environment));
        this.logger = loggerFactory.CreateLogger<ContentProtectionMiddleware>();
    }

    public async Task InvokeAsync(HttpContext context)
    {
        // If no catalog service is loaded, pass through to UseStaticFiles
        if (securityCatalogService == null)
        {
            await next(context).ConfigureAwait(false);
            return;
        }

        // Only intercept requests to /apps/{appId}/... paths
        var path = context.Request.Path.Value ?? string.Empty;
        if (!path.StartsWith("/apps/", StringComparison.OrdinalIgnoreCase))
        {
            await next(context).ConfigureAwait(false);
            return;
        }

        // Extract appId and relative file path from /apps/{appId}/{relativePath}
        var appsSegments = path.Split(PathSeparator, StringSplitOptions.RemoveEmptyEntries);
        // Both /apps/app1 and /apps/app1/ yield two segments. Only the check uses index.html; the
        // request path itself is not rewritten.
        if (appsSegments.Length == 2) // appId without file path -> serve "index.html"
        {
            appsSegments = [.. appsSegments, ..DefaultFileSegment];
        }

        if (appsSegments.Length < 3)
        {
            await next(context).ConfigureAwait(false);
            return;
        }

        var appId = appsSegments[1];
        // Path.Combine joins with the platform separator, so js/a.js becomes js\a.js on Windows,
        // and the catalog receives that form.
        var relativePath = Path.Combine(appsSegments.Skip(2).ToArray());

        // Rejoined without a leading slash, e.g. apps/app1/js/a.js, relative to the web root.
        var fileInfo = environment.WebRootFileProvider.GetFileInfo(string.Join("/", appsSegments));
        var filePath = fileInfo.PhysicalPath;

        // Missing files, and files without a physical path, are left for later middleware to
        // answer.
        if (!fileInfo.Exists || string.IsNullOrEmpty(filePath))
        {
            await next(context).ConfigureAwait(false);
            return;
        }

        if (!securityCatalogService.IsHashValid(appId, relativePath, filePath))
        {
            logger.LogWarning("Forbidden request for webapp '{WebApp}' and path '{Path}'", appId, relativePath);
            await WriteForbiddenResponseAsync(context).ConfigureAwait(false);
            return;
        }

        await next(context).ConfigureAwait(false);
    }

    private static async Task WriteForbiddenResponseAsync(HttpContext context)
    {
        // Once sending has begun, the status and headers can no longer change, so the 403 is
        // silently skipped.
        if (context.Response.HasStarted)
        {
            return;
        }

        var problemDetails = ProblemDetailsFactory.Create(
            StatusCodes.Status403Forbidden,
            "Forbidden",
            "The requested file is not allowed.",
            context);

        context.Response.StatusCode = StatusCodes.Status403Forbidden;
        context.Response.ContentType = Mime.Application.ProblemJson;
        context.Response.ContentLength = null;

        // The registered options are copied rather than changed, so the shared instance keeps its
        // null handling elsewhere. Without a registration, the serializer falls back to its
        // defaults.
        var jsonOptions = context.RequestServices.GetService<JsonSerializerOptions>();
        if (jsonOptions != null)
        {
            // skip null values
            jsonOptions = new JsonSerializerOptions(jsonOptions) 
            {
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            };
        }
        
        var json = JsonSerializer.Serialize(problemDetails, jsonOptions);
        await context.Response.WriteAsync(json).ConfigureAwait(false);
    }

    private static readonly string[] DefaultFileSegment = [ "index.html" ];
    private static readonly char[] PathSeparator = [ '/' ];
}
