/*
 * Adds the configured Content-Security-Policy, Access-Control-Allow-Origin and custom headers to
 * every response before passing the request on, so they are present even on responses that later
 * middleware writes.
 */
using Microsoft.Extensions.Options;
using Ixdalin.Trs.WebApp.Host.Models;

namespace Ixdalin.Trs.WebApp.Host.Middleware;

internal sealed class ContentSecurityPolicyMiddleware(RequestDelegate next, IOptions<SecurityHeadersOptions> options)
{
    private RequestDelegate next = next;
    private readonly SecurityHeadersOptions securityOptions = options.Value;

    public async Task InvokeAsync(HttpContext context)
    {
        if (!string.IsNullOrEmpty(securityOptions.ContentSecurityPolicy))
        {
            context.Response.Headers.Append("Content-Security-Policy", securityOptions.ContentSecurityPolicy);
        }

        if (!string.IsNullOrEmpty(securityOptions.AccessControlAllowOrigin))
        {
            context.Response.Headers.Append("Access-Control-Allow-Origin", securityOptions.AccessControlAllowOrigin);
        }

        // Custom headers are appended without filtering, so an empty value or an already set name
        // yields an extra header value.
        foreach (var header in securityOptions.CustomHeaders)
        {
            context.Response.Headers.Append(header.Key, header.Value);
        }
        
        await next(context).ConfigureAwait(false);
    }
}
