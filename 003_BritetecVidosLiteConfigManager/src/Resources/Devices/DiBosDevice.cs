/*
 * A device subclass for DiBos types that presets the Divar icon set and a proxy program ID and
 * reports the DiBos device class.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;

using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices;

public class DiBosDevice : PhotonFlowDevice
{



	public DiBosDevice(DeviceType type, string name, Url url)
		: base(type, name, url)
	{
		IconSet = Device.IconIndexSet.Divar;
		m_progID = "GCA.DiBos.DeviceProxy";
	}


	public override DeviceClassType DeviceClassType => Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceClassType.DiBos;

	/// <summary>
	/// Both DiBos types share one key; any other type gets an empty string.
	/// </summary>
	public override string GetHwSwKey()
    {
		switch (Type)
		{
			case DeviceType.DiBos_Workstation:
			case DeviceType.DiBos:
				return "DiBos8";

			default: break;
		}
		return "";
    }
}
/// endof class DiBosDevice
