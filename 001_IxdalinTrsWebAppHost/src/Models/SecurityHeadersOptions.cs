/*
 * Holds the security headers sent with each response: an optional allowed origin, a content
 * security policy that starts as the default, and extra headers by name.
 */
using Ixdalin.Trs.WebApp.Host.Services;
using Mivotra.Config.Openface.Generated;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Hosting;
using System.Diagnostics.CodeAnalysis;
namespace Ixdalin.Trs.WebApp.Host.Models
{
    public class SecurityHeadersOptions
    {
        public string? AccessControlAllowOrigin { get; set; }
        public string ContentSecurityPolicy { get; set; } = DefaultCSP;
        public Dictionary<string, string> CustomHeaders { get; } = [];
        /// <summary>
        /// The directives are joined with semicolons into a single header value, and a new string
        /// is built on each read.
        /// </summary>
        public static string DefaultCSP => string.Join(
            ";",
            "default-src 'none'",
            "script-src 'self' 'report-sample' 'unsafe-eval'",
            "worker-src 'self' blob:",
            "style-src 'self' 'unsafe-inline'",
            "connect-src 'self' blob: data: ws://localhost:* wss://localhost:* ws://127.0.0.1:* wss://127.0.0.1:*",
            "img-src 'self' blob: data:",
            "font-src 'self'",
            "frame-src 'self' blob:",
            "frame-ancestors 'none'",
            "base-uri 'self'",
            "upgrade-insecure-requests"
        );
        /// <summary>
        /// Replaces all settings with the other instance's. Custom headers are cleared first so
        /// none of the old ones survive, and entries are copied into this instance's own dictionary
        /// because the property has no setter.
        /// </summary>
        public void CopyFrom(SecurityHeadersOptions other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            ContentSecurityPolicy = other.ContentSecurityPolicy;
            AccessControlAllowOrigin = other.AccessControlAllowOrigin;
            CustomHeaders.Clear();
            foreach (var customHeader in other.CustomHeaders)
            {
                CustomHeaders.Add(customHeader.Key, customHeader.Value);
            }
        }
    }
}
