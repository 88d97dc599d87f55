/*
 * The root system configuration of
 * the external-devices mode. It has no store: its collections start empty and stay in memory, and
 * connecting only opens it.
 */
namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class FixedRootSystemConfig : SystemConfig
    {
        public FixedRootSystemConfig()
            : base(null)
        {
            m_type = SCDBType.File;
            m_isRootConfig = true;
            ID = "external";
        }

        public override void Connect()
        {
            if (ConnectionStatus == SCDBConnectionStatus.Connected)
            {
                HandleAlreadyConnected();
                return;
            }
            m_connectionStatus = SCDBConnectionStatus.Connected;
            OnDBOpened();
        }
    }
}
