/*
 * Authenticates each request by comparing a presented access key with the key from
 * IApiKeyProvider. The key is looked for first in the query string, then in the request headers,
 * then in the subprotocol list of a WebSocket upgrade. Every success returns the same claimless
 * ticket under the ApiKey scheme. When RequireApiKey is off, a missing or wrong key is only logged
 * and the request still succeeds.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;

namespace Ixdalin.Trs.WebApp.Host.Authentication;

#pragma warning disable SA1600

internal sealed class ApiKeyAuthenticationHandler :
    AuthenticationHandler<AuthenticationSchemeOptions>
{
    private readonly IApiKeyProvider _apiKeyProvider;
    private readonly ILogger<ApiKeyAuthenticationHandler> logger;
    private readonly ApiKeyAuthOptions options;

    public ApiKeyAuthenticationHandler(
        IOptionsMonitor<AuthenticationSchemeOptions> options,
        ILoggerFactory loggerFactory,
        UrlEncoder encoder,
        ISystemClock clock,
        IApiKeyProvider apiKeyProvider,
        IOptions<ApiKeyAuthOptions> apiKeyOptions)
        : base(options, loggerFactory, encoder, clock)
    {
        _apiKeyProvider = apiKeyProvider;
        logger = loggerFactory.CreateLogger<ApiKeyAuthenticationHandler>();
        // Access-key options are read once here. They are separate from the scheme options that
        // the constructor's options argument passes to the base handler.
        this.options = apiKeyOptions.Value;
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        // One ticket serves every success path, so an authenticated caller carries no identity
        // beyond the scheme name.
        var ticket = new AuthenticationTicket(
            new ClaimsPrincipal(new ClaimsIdentity(Constants.ApiKeyScheme)),
            Constants.ApiKeyScheme);
        // The remote address and port are used only in log messages.
        var clientInfo = $"{Context.Connection.RemoteIpAddress}:{Context.Connection.RemotePort}";
        string clientUserAgent;
        if (!Context.Request.Headers.TryGetValue("User-Agent", out var currentUserAgent))
        {
            clientUserAgent = "unknown";
        }
        else
        {
            clientUserAgent = currentUserAgent.ToString();
        }

        // A key counts as missing only when none of the three sources yields one. A query entry
        // with an empty value still counts as found and then fails the comparison.
        if (!TryGetApiKey(Request.Query, Request.Headers, Response.Headers, out var providedApiKey))
        {
            if (!this.options.RequireApiKey)
            {
                return Task.FromResult(AuthenticateResult.Success(ticket));
            }

            this.logger.LogWarning(
                "Missing API Key header in request from client {Client} with user agent {UserAgent}",
                clientInfo,
                clientUserAgent);
            return Task.FromResult(AuthenticateResult.Fail("Missing API Key header"));
        }

        // This is reached only when a key was presented. An empty expected key fails here even
        // when RequireApiKey is off.
        var expectedApiKey = this._apiKeyProvider.ApiKey;

        if (string.IsNullOrEmpty(expectedApiKey))
        {
            this.logger.LogError("Expected API Key is not configured");
            return Task.FromResult(AuthenticateResult.Fail("API Key configuration missing"));
        }

        // The comparison is ordinal and case-sensitive. With RequireApiKey off, a wrong key is
        // logged and falls through to success.
        if (providedApiKey != expectedApiKey)
        {
            this.logger.LogWarning(
                "Invalid API Key value provided in request from client {Client} with user agent {UserAgent}",
                clientInfo,
                clientUserAgent);
            if (this.options.RequireApiKey)
            {
                return Task.FromResult(AuthenticateResult.Fail("Invalid API Key"));
            }
        }

        this.logger.LogDebug(
            "API Key authentication succeeded in request from client {Client} with user agent {UserAgent}",
            clientInfo,
            clientUserAgent);
        return Task.FromResult(AuthenticateResult.Success(ticket));
    }

    /// <summary>
    /// Order decides precedence: a query value wins over a header, and the subprotocol list is read
    /// only when neither is present. StringValues.ToString joins repeated values with commas, so
    /// values a and b become "a,b" and fail the comparison.
    /// </summary>
    private static bool TryGetApiKey(
        IQueryCollection queryParams,
        IDictionary<string, StringValues> requestHeaders,
        IDictionary<string, StringValues> responseHeaders,
        out string value)
    {
        if (queryParams.TryGetValue(Constants.ApiKeyHeader, out var apiKeyFromQuery))
        {
            value = apiKeyFromQuery.ToString();
            return true;
        }

        if (TryGetHeaderValue(requestHeaders, Constants.ApiKeyHeader, out var apiKeyHeader))
        {
            value = apiKeyHeader.ToString();
            return true;
        }

        if (IsWebSocket(requestHeaders) &&
            TryGetHeaderValue(requestHeaders, "Sec-WebSocket-Protocol", out var protocolHeader) &&
            ParseCommaSeparatedPairs(protocolHeader.ToString())
                .TryGetValue(Constants.ApiKeyHeader, out var apiKeyFromProtocol))
        {
            // A WebSocket handshake completes only if the server echoes one of the offered
            // subprotocols. The key's name is echoed here, never its value.
            responseHeaders.Add("Sec-WebSocket-Protocol", Constants.ApiKeyHeader);
            value = apiKeyFromProtocol;
            return true;
        }

        value = string.Empty;
        return false;
    }

    /*
     * Simplified key/value parsing similar to cookies / headers.
     * Format is "key, value, key2, value2"
     */
    private static Dictionary<string, string> ParseCommaSeparatedPairs(string input)
    {
        var parts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        if (string.IsNullOrWhiteSpace(input))
        {
            return parts;
        }

        // Empty entries between adjacent commas are dropped before pairing, so "a,,b" still pairs
        // a with b.
        var split = input.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
        // Entries are read in pairs and a trailing odd entry is ignored. For example, "X-API-Key,
        // k1, chat" yields only X-API-Key mapped to k1. A repeated key keeps its last value, and
        // keys match regardless of case.
        for (var i = 0; i + 1 < split.Length; i += 2)
        {
            var key = split[i].Trim();
            var value = split[i + 1].Trim();

            parts[key] = value;
        }

        return parts;
    }

    private static bool IsWebSocket(IDictionary<string, StringValues> headers)
    {
        // Connection only needs to contain Upgrade, as in "keep-alive, Upgrade", while Upgrade
        // must equal websocket exactly, ignoring case.
        return TryGetHeaderValue(headers, "Connection", out var connection) &&
               connection.ToString().IndexOf("Upgrade", StringComparison.OrdinalIgnoreCase) >= 0 &&
               TryGetHeaderValue(headers, "Upgrade", out var upgrade) &&
               upgrade.ToString().Equals("websocket", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Scans linearly with case-insensitive names and returns the first match. When the header is
    /// absent, value is the default, empty StringValues.
    /// </summary>
    private static bool TryGetHeaderValue(IDictionary<string, StringValues> headers, string headerName, out StringValues value)
    {
        foreach (var header in headers)
        {
            if (header.Key.Equals(headerName, StringComparison.OrdinalIgnoreCase))
            {
                value = header.Value;
                return true;
            }
        }

        value = default;
        return false;
    }
}
