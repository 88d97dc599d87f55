/*
 * Stand-in for PhotonFlowLib (the COM video SDK), part two: the device, stream and picture types
 * that the program's TimeLineControl names, with only the members it calls. Nothing here
 * connects to a device or shows video.
 */
using System;

namespace PhotonFlowLib
{
	public enum ConnectResultEnum
	{
		Success,
		SUCCESS,
		ConnectResult_Succeeded,
		ConnectResult_SucceededPartial,
		BusyToBusy,
		ConnectionLost,
		CommunicationAbort,
		AccessGenericDevice,
		INTERNAL,
		INVALID_VERSION
	}

	public enum VcaConfigStateEnum
	{
		HasActiveConfig,
		unknown,
		connecting,
		connectingConfig,
		connected,
		configSet,
		configError,
		Disconnected,
		Uninitialized,
		Error,
		ConfigOk,
		AuthenticationError,
		CryptErr,
		XMLErr,
		PluginConfigFailed,
		VCA_CONFIG_NOT_STARTED,
		VCA_RUNNING,
		VcaConfigStateConnectionOK,
		VcaConfigStateInitPluginContext,
		VcaConfigStatePluginAttached,
		VcaConfigStateSetupState,
		VcaConfigurationRdy,
		VcaConfigurationUpload,
		BRITETEC_STATE_UNINITIALIZED,
		BRITETEC_STATE_PREPARING,
		BRITETEC_STATE_INITIALIZED,
		BRITETEC_STATE_READY,
		BRITETEC_STATE_BUSY,
		BRITETEC_STATE_ERROR,
		britetecIdle,
		britetecOnline,
		britetecOffline,
		britetecNoConnection,
		britetecMirrorConnected,
		britetecError
	}

	public interface ICameoInformation
	{
		DateTime Time { get; }
	}

	/// <summary>The video window; CameoInformation describes the picture it shows.</summary>
	public interface ICameo
	{
		ICameoInformation CameoInformation { get; }
		short VideoResolutionWidth { get; }
		short VideoResolutionHeight { get; }
		OverlayModeEnum OverlayMode { get; set; }
		bool EnableInWinPTZ { get; set; }
		ImageFormatEnum CaptureFormat { get; set; }
		object VcaConfig { get; }
		void SetVideoStream(IDataStream stream);
		bool CaptureSingleFrame(string path);
		void FreezeFrame(bool freeze, bool freezeVca);
	}

	public enum StreamingProtocolEnum
	{
		StreamingProtocol_Default,
		StreamingProtocol_HTTP
	}

	public interface IDataStream
	{
		StreamingProtocolEnum Protocol { get; set; }
		int Volume { get; set; }
	}

	public delegate void _IDataStreamEvents_ConnectionStateChangedEventHandler(IDataStream pDataStream, ConnectResultEnum State);

	public interface _IDataStreamEvents_Event
	{
		event _IDataStreamEvents_ConnectionStateChangedEventHandler ConnectionStateChanged;
	}

	public interface IVideoInput
	{
		ICameraController CameraController { get; }
	}

	public interface IAudioInput
	{
		IDataStream Stream { get; }
	}

	/// <summary>Inputs of a connected device; the indexer counts from 1, as the COM collections do.</summary>
	public interface IInputs<T>
	{
		int Count { get; }
		T this[int index] { get; }
	}

	public interface IDeviceProxy
	{
		IInputs<IVideoInput> VideoInputs { get; }
		IInputs<IAudioInput> AudioInputs { get; }
		void Disconnect();
	}

	public interface _IDeviceProxyEvents_Event
	{
	}

	public interface IDeviceConnector
	{
		void ConnectAsync(string url, string progID);
	}

	public delegate void _IDeviceConnectorEvents_ConnectResultEventHandler(ConnectResultEnum ConnectResult, string URL, IDeviceProxy pDeviceProxy);

	public interface _IDeviceConnectorEvents_Event
	{
		event _IDeviceConnectorEvents_ConnectResultEventHandler ConnectResult;
	}

	public interface IMediaSession
	{
	}
}
