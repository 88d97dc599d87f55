/*
 * The root system configuration of
 * the external-devices mode. It has no store: its devices are the ones named with --device, its
 * other collections stay empty, and connecting only opens it.
 */
using System.Linq;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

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

        // /system/devices: a device (id and url: its address) for each device named with --device
        protected override XmlElement GetValueAsNode(string path)
        {
            if (path != XPathDevices)
                return null;
            XmlDocument doc = SCFactory.Instance.Doc;
            XmlElement devices = doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.devices]);
            foreach (string url in MainStartup.Options.Devices.Where(NetUtil.IsValidURL))
            {
                XmlElement device = (XmlElement)devices.AppendChild(doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.device]));
                device.SetAttribute("id", new Url(url).ID);
                device.AppendChild(doc.CreateElement(SCDevice.ChildNodesNames[SCDevice.ChildNodes.url])).InnerText = url;
            }
            return devices;
        }
    }
}
