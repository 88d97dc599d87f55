/*
 * Controls whether requests must present a valid access key; it is required by default.
 */
namespace Ixdalin.Trs.WebApp.Host.Authentication;

#pragma warning disable SA1600

internal sealed class ApiKeyAuthOptions
{
    public bool RequireApiKey { get; set; } = true;
}
