/*
 * Shared names for the access-key policy and scheme, and the one name used for the query key,
 * header and subprotocol.
 */
namespace Ixdalin.Trs.WebApp.Host.Authentication;

#pragma warning disable SA1600

public static class Constants
{
    public const string ApiKeyPolicy = "ApiKeyAuth";
    public const string ApiKeyScheme = "ApiKey";
    public const string ApiKeyHeader = "X-API-Key";
}
