/*
 * What KeyStoreGUI needs of the
 * control manager of its subject form: its controls (slaves) by key. DynControlManager<T> has
 * this member (GetSlave).
 */
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    public interface IControlManager
    {
        IDynControl GetSlave(string key);
    }
}
