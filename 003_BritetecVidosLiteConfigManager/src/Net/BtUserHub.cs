/*
 * Stand-in: the single sign-on
 * client (OAuth2) of the Remote Portal. The sign-in service is another party's server that this
 * build does not reach, so Connect answers at once with an error and no access token; callers
 * (RemotePortalLoginDialog, SystemConfigCBS) then report that the sign-in failed.
 */
using System.Security;
using System.Threading;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class BtUserHub : IOAuth2
    {
        private readonly string m_authEndpoint;

        public event AccessTokenResponseDelegate accessTokenResponse;

        public BtUserHub(string authEndpoint, bool rememberLogin)
        {
            m_authEndpoint = authEndpoint;
        }

        public string EmailAddress
        {
            get { return string.Empty; }
        }

        public SecureString AccessToken
        {
            get { return null; }
        }

        public void Connect(CancellationToken cancellationToken = default(CancellationToken))
        {
            accessTokenResponse?.Invoke(string.Format("Single sign-on ({0}) is not available in this build.", m_authEndpoint), null);
        }

        public void Disconnect()
        {
        }
    }
}
