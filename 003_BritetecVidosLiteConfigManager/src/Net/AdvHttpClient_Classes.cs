/*
 * Callback delivering an access token result: an error string and a SecureString token.
 */
using System.Security;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public delegate void AccessTokenResponseDelegate(string error,
            SecureString accessToken);
}
