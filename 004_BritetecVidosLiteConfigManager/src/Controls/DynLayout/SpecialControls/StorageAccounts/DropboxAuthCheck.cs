/*
 * The
 * state of one Dropbox authentication run on a device: whether it runs, the authorisation address
 * the device sent (and how often it came), and the last status the device reported.
 * The status numbers are the byte the device sends in CONF_DROPBOX_AUTH_STATUS (order assumed).
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageAccounts
{
    public class DropboxAuthCheck
    {
        public enum AuthStatusEn : byte
        {
            NotAuthenticated = 0,
            Authenticated = 1,
            AuthenticationSessionTimedOut = 2,
            Failed = 3
        }

        public bool Running { get; set; }

        public int UrlSetCnt { get; set; }

        public string URL { get; set; } = "";

        public AuthStatusEn AuthStatus { get; set; }

        public void Reset()
        {
            Running = false;
            UrlSetCnt = 0;
            URL = "";
            AuthStatus = AuthStatusEn.NotAuthenticated;
        }
    }
}
