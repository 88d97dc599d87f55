/*
 * Stand-in: hands the web apps host the
 * single sign-on provider of the Remote Portal (the one BtUserHub signs in with). Its authority is the
 * portal's identity server (Settings.IxdalinRemotePortalAuthServer); the answer comes back to this machine
 * (127.0.0.1). The sign-in service is another party's server that this build does not reach, so no answer
 * ever arrives and OnResponse is never raised.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class BtUserHubForwarder : Mivotra.Config.ConfigManager.WebAppsHost.Abstractions.IOAuth2
    {
#pragma warning disable CS0067 // no sign-in answer arrives in this build
        public event EventHandler<string> OnResponse;
#pragma warning restore CS0067

        public string ProviderId => "BtUserHub";

        public string ClientID => "ConfigManager";

        public string Authority => Settings.Settings.IxdalinRemotePortalAuthServer;

        public string ClientSecret => null;

        public string Scopes => "openid profile email";

        public string RedirectUri => "http://127.0.0.1/";
    }
}
