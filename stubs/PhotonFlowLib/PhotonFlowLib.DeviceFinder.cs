/*
 * Stand-in for PhotonFlowLib (the COM video SDK), part three: the device finder types that the
 * program's NetworkScanPhotonFlow names, with only the members it reads. The program creates no
 * finder (the COM class is not available here), so nothing implements them.
 */
namespace PhotonFlowLib
{
	public enum DeviceTypeEnum
	{
		Photon,
		Emphotus,
		IKON,
		Generation5,
		Generation51,
		Autodome,
		EmphotusEx,
		Divar700,
		Autodome700,
		SkyTross,
		Cpp4,
		Cpp6,
		Cpp7,
		Cpp7_3,
		ONVIF
	}

	public interface IDeviceInfo
	{
		DeviceTypeEnum DeviceType { get; }
		string ProgID { get; }
		string Name { get; }
		string Description { get; }
		string IPAddress { get; }
		string MacAddress { get; }
		string URL { get; }
	}

	public interface IDeviceInfo2 : IDeviceInfo
	{
		string[] AllURLs { get; }
	}

	public interface IDeviceInfo4 : IDeviceInfo2
	{
		string SoftwareVersion { get; }
	}

	/// <summary>The finder's list of devices; the index starts at 1, as COM collections do.</summary>
	public interface IDeviceInfos
	{
		int Count { get; }
		IDeviceInfo this[int index] { get; }
	}

	public interface IDeviceFinder2
	{
		bool IsDetecting { get; }
		IDeviceInfos DeviceInfos { get; }
		void AddProgIDFilter(string filter);
		void StopDetect();
	}

	public interface _IDeviceFinderEvents_Event
	{
	}
}
