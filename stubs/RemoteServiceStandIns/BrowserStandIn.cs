// Stand-in for the system browser of the sign-in: instead of opening a browser it remembers the URL it was asked to
// open; the identity provider's redirect still arrives through the host's /oauth2/{providerId} callback.
using Ixdalin.Trs.WebApp.Host.Services;

namespace RemoteServiceStandIns
{
    public class BrowserStandIn : SystemBrowser
    {
        public string OpenedUrl { get; private set; }

        protected override void OpenBrowser(string url)
        {
            OpenedUrl = url;
        }
    }
}
