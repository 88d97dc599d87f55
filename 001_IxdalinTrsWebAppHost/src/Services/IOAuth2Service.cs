/*
 * Obtains an access token as a SecureString; the cancellation token is optional.
 */
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Trs.WebApp.Host.Services;

#pragma warning disable SA1600

public interface IOAuth2Service
{
    Task<SecureString> GetAccessTokenAsync(CancellationToken cancellationToken = default);
}
