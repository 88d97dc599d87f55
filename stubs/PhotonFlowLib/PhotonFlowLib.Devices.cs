/*
 * Stand-in for PhotonFlowLib (the COM video SDK), part two: the device, stream and picture types
 * that the program's TimeLineControl and LiveVideo name, with only the members they call. Nothing
 * here shows video; the device connector reaches RCP+ devices through part six (PhotonFlowLib.Rcpp.cs).
 */
using System;

namespace PhotonFlowLib
{
	public enum ConnectResultEnum
	{
		ConnectResult_Succeeded,
		ConnectResult_SucceededPartial,
		BusyToBusy,
		ConnectionLost,
		CommunicationAbort,
		AccessGenericDevice,
		INTERNAL,
		INVALID_VERSION,
		// The program's callers name the success of a connect three ways (the timeline's replay connector Success,
		// the device check SUCCESS, the live video ConnectResult_Succeeded): one result under three names.
		Success = ConnectResult_Succeeded,
		SUCCESS = ConnectResult_Succeeded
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
		VcaConfigStateConnectionOK,
		VcaConfigStateInitPluginContext,
		VcaConfigStatePluginAttached,
		VcaConfigStateSetupState,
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
		britetecError,
		// The program's VCA panel waits for VcaConfigurationRdy where the program itself raises configSet
		// (configuration handed to the plug-in): one state under two names.
		VcaConfigurationRdy = configSet,
		// The video buttons let the timeline open while no analytics configuration is started (no stream: unknown) or
		// while it runs (its configuration handed to the plug-in: configSet), not while it is on its way there.
		VCA_CONFIG_NOT_STARTED = unknown,
		VCA_RUNNING = configSet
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
		IDataStream Stream { get; }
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
		/// <summary>The device's recording store (replay and file connections).</summary>
		IMediaDatabase MediaDatabase { get; }
		/// <summary>Playback of the recording store's tracks.</summary>
		IMediaSession MediaSession { get; }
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
		IPlaybackController PlaybackController { get; }
		IDataStream VideoStream { get; }
	}

	/// <summary>
	/// A proxy handed to Register for a URL prefix answers a connect to a URL starting with it; any
	/// other rcpp:// or http(s):// URL connects to the RCP+ device there (RcppDeviceProxy). The
	/// result comes later, through the caller's message loop: ConnectResult_Succeeded with the
	/// proxy, else CommunicationAbort.
	/// </summary>
	public class DeviceConnectorClass : IDeviceConnector, _IDeviceConnectorEvents_Event
	{
		private static readonly System.Collections.Generic.Dictionary<string, IDeviceProxy> s_proxies = new System.Collections.Generic.Dictionary<string, IDeviceProxy>();

		public event _IDeviceConnectorEvents_ConnectResultEventHandler ConnectResult;

		public static void Register(string urlPrefix, IDeviceProxy proxy)
		{
			lock (s_proxies)
				s_proxies[urlPrefix] = proxy;
		}

		public void ConnectAsync(string url, string progID)
		{
			IDeviceProxy proxy = null;
			lock (s_proxies)
				foreach (var entry in s_proxies)
					if (url != null && url.StartsWith(entry.Key, StringComparison.OrdinalIgnoreCase))
						proxy = entry.Value;
			System.Threading.SynchronizationContext context = System.Threading.SynchronizationContext.Current;
			System.Threading.ThreadPool.QueueUserWorkItem(_ =>
			{
				// a URL of an RCP+ device that no proxy stands for: the device itself
				if (proxy == null && url != null && System.Text.RegularExpressions.Regex.IsMatch(url, "^(rcpp|https?)://", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
					proxy = RcppDeviceProxy.Connect(url);
				ConnectResultEnum result = proxy != null ? ConnectResultEnum.ConnectResult_Succeeded : ConnectResultEnum.CommunicationAbort;
				if (context != null)
					context.Post(__ => ConnectResult?.Invoke(result, url, proxy), null);
				else
					ConnectResult?.Invoke(result, url, proxy);
			});
		}
	}

	/// <summary>A connected device with a recording store and its playback; no video inputs.</summary>
	public class DeviceProxyClass : IDeviceProxy, _IDeviceProxyEvents_Event
	{
		public DeviceProxyClass(IMediaDatabase mediaDatabase)
		{
			MediaDatabase = mediaDatabase;
			MediaSession = new MediaSessionClass();
		}

		public IInputs<IVideoInput> VideoInputs => null;
		public IInputs<IAudioInput> AudioInputs => null;
		public IMediaDatabase MediaDatabase { get; }
		public IMediaSession MediaSession { get; }
		public bool Connected { get; private set; } = true;

		public void Disconnect()
		{
			Connected = false;
		}
	}

	public class MediaSessionClass : IMediaSession
	{
		public MediaSessionClass()
		{
			VideoStream = new DataStreamClass { Playback = PlaybackController };
		}

		public IPlaybackController PlaybackController { get; } = new PlaybackControllerClass();
		public IDataStream VideoStream { get; }
	}
}
