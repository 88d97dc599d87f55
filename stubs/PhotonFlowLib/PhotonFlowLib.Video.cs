/*
 * Stand-in for PhotonFlowLib (the COM video SDK), part three: the video display (Cameo) and the
 * live-video, camera-control and VCA types the program's LiveVideo, snapshot views, camera
 * control dialog and VCA pages name, with only the members they call. Nothing here decodes or
 * renders video or connects to a device.
 */
using System;
using System.Collections.Generic;

namespace PhotonFlowLib
{
	public enum MouseEventEnum
	{
		MouseEvent_Click,
		MouseEvent_DblClick,
		MouseEvent_RightClick
	}

	public enum VideoStatusEnum
	{
		VideoStatus_Disconnected,
		VideoStatus_Connected,
		VideoStreamInfoCome,
		VideoPlaying
	}

	public enum OverlayModeEnum
	{
		OVERLAY_MODE_NONE = 0,
		OVERLAY_MODE_MASK = 1
	}

	public enum ImageFormatEnum
	{
		ImageFormat_Auto,
		ImageFormat_Jpeg,
		ImageFormat_Bmp
	}

	[Flags]
	public enum VcaDisplayModesEnum
	{
		None = 0,
		VcaDisplayMode_ShowAlarms = 0x1,
		VcaDisplayMode_ShowRules = 0x2,
		VcaDisplayMode_ShowChangeDetectionMaps = 0x4,
		VcaDisplayMode_ShowChangeDetectionPolygons = 0x8,
		ProfilingResults = 0x10,
		Interactive = 0x20,
		TopLayer = 0x40,
		FreezeOverlay = 0x80,
		vdmConfigOverlays = 0x100,
		displayBoth = 0x200,
		disableVcd = 0x400,
		unknown_VCD = 0x800,
		desroyPanel = 0x1000,
		vdmShowAll = VcaDisplayMode_ShowAlarms | VcaDisplayMode_ShowRules | VcaDisplayMode_ShowChangeDetectionMaps | VcaDisplayMode_ShowChangeDetectionPolygons | vdmConfigOverlays,
		All = 0x1FFF
	}

	public enum PTZModeEnum
	{
		Absolute,
		Normalized
	}

	/// <summary>One named capability of a camera controller (e.g. "Presets", "Focus").</summary>
	public interface INameValuePair
	{
		string Name { get; }
		string Value { get; }
	}

	/// <summary>Pan/tilt/zoom, focus, iris and presets of one video input.</summary>
	public interface ICameraController
	{
		bool IsControllable { get; }
		IEnumerable<INameValuePair> Parameters { get; }
		void PTZ(int pan, int tilt, int zoom, PTZModeEnum mode);
		void Focus(int speed);
		void Iris(int speed);
		void GotoPreset(int preset);
		void SetPreset(int preset);
	}

	/// <summary>
	/// The display: keeps what the caller sets; the picture size stays 0 x 0 and no frame can be
	/// captured (no video).
	/// </summary>
	public class CameoClass : ICameo
	{
		/// <summary>The picture's time: the playback time of the recorded stream shown (none for live video).</summary>
		public ICameoInformation CameoInformation => new CameoInformationClass { Time = (VideoStream as DataStreamClass)?.Playback?.GetCurrentDisplayTime().UTC ?? default(DateTime) };
		public short VideoResolutionWidth { get; set; }
		public short VideoResolutionHeight { get; set; }
		public OverlayModeEnum OverlayMode { get; set; }
		public bool EnableInWinPTZ { get; set; }
		public ImageFormatEnum CaptureFormat { get; set; }
		public object VcaConfig { get; set; } = new VcaConfigHostClass();
		public IDataStream VideoStream { get; private set; }

		public void SetVideoStream(IDataStream stream)
		{
			VideoStream = stream;
			(VcaConfig as VcaConfigHostClass)?.StreamChanged(stream != null);
		}

		public bool CaptureSingleFrame(string path)
		{
			return false;
		}

		/// <summary>No video is shown, so there is no frame to hold.</summary>
		public void FreezeFrame(bool freeze, bool freezeVca)
		{
		}
	}

	public class CameoInformationClass : ICameoInformation
	{
		public DateTime Time { get; set; }
	}

	public interface IAudioReceiver
	{
		void AddStream(IDataStream stream);
		void RemoveStream(IDataStream stream);
	}

	public enum MediaFileFormatEnum
	{
		MEDIAFORMAT_MP4
	}

	public interface IMediaFileWriter
	{
		void StartRecording(IDataStream stream, string fileName, MediaFileFormatEnum format);
		void StopRecording();
	}

	public delegate void _IMediaFileWriterEvents_NewFileCreatedEventHandler(string Filename);

	public interface _IMediaFileWriterEvents_Event
	{
		event _IMediaFileWriterEvents_NewFileCreatedEventHandler NewFileCreated;
	}

	/// <summary>Recorder of a video stream into a file. Nothing is decoded here: the file is created empty.</summary>
	public class MediaFileWriterClass : IMediaFileWriter, _IMediaFileWriterEvents_Event
	{
		public event _IMediaFileWriterEvents_NewFileCreatedEventHandler NewFileCreated;

		public void StartRecording(IDataStream stream, string fileName, MediaFileFormatEnum format)
		{
			System.IO.File.Create(fileName).Dispose();
			NewFileCreated?.Invoke(fileName);
		}

		public void StopRecording()
		{
		}
	}

	/// <summary>Live stream; its timing receiver leads to the latency (smoothness) settings.</summary>
	public interface ILiveDataStream : IDataStream
	{
		IMediaItemTimingReceiver TimingReceiver { get; }
	}

	public interface IMediaItemTimingReceiver
	{
	}

	public interface IBasicLatencyStatisticsEstimator
	{
		IBasicLatencyStatisticsConfig Config { get; }
		ILatencyStatisticsReceiver LatencyStatisticsReceiver { get; }
	}

	public interface IBasicLatencyStatisticsConfig
	{
		int OutlierThreshold { get; set; }
	}

	public interface ILatencyStatisticsReceiver
	{
	}

	public interface IBasicLatencyController
	{
		IBasicLatencyConfig Config { get; }
	}

	public interface IBasicLatencyConfig
	{
		int DebounceThresholdInMs { get; set; }
		int CorrectionWindowInMs { get; set; }
	}
}
