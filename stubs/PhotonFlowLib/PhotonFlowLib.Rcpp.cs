/*
 * Stand-in for PhotonFlowLib (the COM video SDK), part six: the connection to an RCP+ device
 * (rcpp:// or http(s)://, over the RCP+ replacement library). It shows no video: a video input's
 * stream carries nothing. Its video inputs are the ones the device names (VideoInputName, num =
 * input, counted from 1 until the device has no such input); a video input's camera controller
 * is controllable where the device reports a PTZ controller on it (IP_VIDEO_INPUT_PTZ_AVAILABLE)
 * and sends each command to the device as one RCP+ write of CAMERA_CONTROL (num = video input),
 * a record of 8 bytes: u8 command (1 pan/tilt/zoom, 2 focus, 3 iris, 4 go to preset, 5 set
 * preset), u8 mode (0 absolute, 1 normalized), i16 pan (or the focus/iris speed or preset
 * number), i16 tilt, i16 zoom; big-endian. Its recording store holds the recordings each video
 * input lists (RECORDING_LIST, num = input); playback keeps the time and speed it is given, and a replay
 * connection's stream shows the picture at the playback time of the device's media session.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;

namespace PhotonFlowLib
{
	public class DataStreamClass : IDataStream
	{
		public StreamingProtocolEnum Protocol { get; set; }
		public int Volume { get; set; }
		/// <summary>The playback of a media session's stream (null for live video): its picture is at its time.</summary>
		internal IPlaybackController Playback { get; set; }
	}

	internal class Inputs<T> : IInputs<T>
	{
		private readonly List<T> m_items;

		public Inputs(List<T> items)
		{
			m_items = items;
		}

		public int Count => m_items.Count;
		public T this[int index] => m_items[index - 1];
	}

	/// <summary>A connected RCP+ device: its video inputs and the recordings they hold (RECORDING_LIST, see
	/// OpCode.cs), searched as the device's recording store; no audio inputs. A recording is a track of its video
	/// input: track id (recording - 1) &lt;&lt; 17 | video input, as the timeline matches tracks to recordings.</summary>
	public class RcppDeviceProxy : IDeviceProxy, _IDeviceProxyEvents_Event
	{
		private const int Timeout = 5000;
		private const int MaxVideoInputs = 16;
		private readonly RcpClient m_client;

		private RcppDeviceProxy(RcpClient client)
		{
			m_client = client;
		}

		public IInputs<IVideoInput> VideoInputs { get; private set; }
		public IInputs<IAudioInput> AudioInputs { get; } = new Inputs<IAudioInput>(new List<IAudioInput>());
		public IMediaDatabase MediaDatabase { get; } = new MediaDatabaseClass();
		/// <summary>The playback of the device's recordings: one session per device address, which the streams of
		/// its replay connections (the RTSP tunnel of a recording, "rtsp_tunnel?rec=") show.</summary>
		public IMediaSession MediaSession { get; private set; }
		private static readonly Dictionary<string, IMediaSession> s_sessions = new Dictionary<string, IMediaSession>();

		/// <summary>Logs in with the URL's credentials and reads the video inputs; null when the device does not answer.</summary>
		internal static RcppDeviceProxy Connect(string url)
		{
			var uri = new Uri(url);
			string[] userInfo = Uri.UnescapeDataString(uri.UserInfo).Split(new[] { ':' }, 2);
			var credential = new NetworkCredential(userInfo[0], userInfo.Length > 1 ? userInfo[1] : "");
			var proxy = new RcppDeviceProxy(new RcpClient(uri.Scheme + "://" + uri.Host + (uri.Port > 0 ? ":" + uri.Port : ""), credential));
			lock (s_sessions)
			{
				if (!s_sessions.TryGetValue(uri.Authority, out IMediaSession session))
					s_sessions[uri.Authority] = session = new MediaSessionClass();
				proxy.MediaSession = session;
			}
			bool replay = uri.AbsolutePath.EndsWith("/rtsp_tunnel") && uri.Query.Contains("rec=");
			var inputs = new List<IVideoInput>();
			for (ushort num = 1; num <= MaxVideoInputs && proxy.Read(OpCode.VideoInputName, num) != null; num++)
			{
				byte[] ptz = proxy.Read(OpCode.IP_VIDEO_INPUT_PTZ_AVAILABLE, num);
				inputs.Add(new RcppVideoInput(new RcppCameraController(proxy, num, ptz != null && ptz.Length > 0 && ptz[0] != 0),
					replay ? proxy.MediaSession.VideoStream : new DataStreamClass()));
				proxy.ReadRecordings(num);
			}
			if (inputs.Count == 0)
			{
				proxy.Disconnect();
				return null;
			}
			proxy.VideoInputs = new Inputs<IVideoInput>(inputs);
			return proxy;
		}

		/// <summary>Each recording of the video input holds the recorded video, and the alarm or motion recording
		/// its flags tell; the recording store finds the track's recordings under those event types.</summary>
		private void ReadRecordings(ushort videoInput)
		{
			byte[] list = Read(OpCode.RECORDING_LIST, videoInput) ?? new byte[0];
			var database = (MediaDatabaseClass)MediaDatabase;
			for (int i = 0; i + 12 <= list.Length; i += 12)
			{
				DateTime start = UnixEpoch.AddSeconds(BigEndian(list, i, 4)), end = UnixEpoch.AddSeconds(BigEndian(list, i + 4, 4));
				int track = (int)((BigEndian(list, i + 8, 2) - 1) << 17) | videoInput;
				uint flags = BigEndian(list, i + 10, 2);
				database.AddRecording(track, EventTypeEnum.RecordingAvailable, start, end);
				database.AddRecording(track, EventTypeEnum.EventTypeVideoRecord, start, end);
				if ((flags & 1) != 0)
					database.AddRecording(track, EventTypeEnum.EventTypeAlarmRecord, start, end);
				if ((flags & 2) != 0)
				{
					database.AddRecording(track, EventTypeEnum.EventTypeMotionRecord, start, end);
					database.AddRecording(track, EventTypeEnum.EventTypeMotion, start, end);
				}
			}
		}

		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private static uint BigEndian(byte[] data, int offset, int length)
		{
			uint value = 0;
			for (int i = 0; i < length; i++)
				value = (value << 8) | data[offset + i];
			return value;
		}

		/// <summary>The value, or null where the device answers with an error.</summary>
		internal byte[] Read(OpCode opcode, ushort num)
		{
			byte[] value = null;
			using (var done = new ManualResetEvent(false))
			{
				m_client.sendRequest(Timeout, opcode, 0, num, (state, hdr, payload) =>
				{
					if (hdr.status == 0)
					{
						value = new byte[payload.available()];
						payload.read(value, 0, value.Length);
					}
					done.Set();
				}, null);
				done.WaitOne(Timeout + 1000);
			}
			return value;
		}

		internal void Write(OpCode opcode, ushort num, byte[] value)
		{
			var payload = new RcpOutputStream();
			payload.write(value, 0, value.Length);
			m_client.sendRequest(Timeout, opcode, 0, num, payload, null, null);
		}

		public void Disconnect()
		{
			m_client.disconnect();
		}
	}

	internal class RcppVideoInput : IVideoInput
	{
		public RcppVideoInput(ICameraController controller, IDataStream stream)
		{
			CameraController = controller;
			Stream = stream;
		}

		public ICameraController CameraController { get; }
		public IDataStream Stream { get; }
	}

	/// <summary>Sends each command of one video input to the device (see the head of this file).</summary>
	public class RcppCameraController : ICameraController
	{
		private const byte CommandPTZ = 1, CommandFocus = 2, CommandIris = 3, CommandGotoPreset = 4, CommandSetPreset = 5;
		private readonly RcppDeviceProxy m_proxy;
		private readonly ushort m_videoInput;

		internal RcppCameraController(RcppDeviceProxy proxy, ushort videoInput, bool controllable)
		{
			m_proxy = proxy;
			m_videoInput = videoInput;
			IsControllable = controllable;
		}

		public bool IsControllable { get; }
		public IEnumerable<INameValuePair> Parameters => new INameValuePair[0];

		public void PTZ(int pan, int tilt, int zoom, PTZModeEnum mode)
		{
			Send(CommandPTZ, mode == PTZModeEnum.Normalized ? (byte)1 : (byte)0, pan, tilt, zoom);
		}

		public void Focus(int speed) { Send(CommandFocus, 0, speed, 0, 0); }
		public void Iris(int speed) { Send(CommandIris, 0, speed, 0, 0); }
		public void GotoPreset(int preset) { Send(CommandGotoPreset, 0, preset, 0, 0); }
		public void SetPreset(int preset) { Send(CommandSetPreset, 0, preset, 0, 0); }

		private void Send(byte command, byte mode, int a, int b, int c)
		{
			m_proxy.Write(OpCode.CAMERA_CONTROL_SET, m_videoInput, new[]
			{
				command, mode, (byte)(a >> 8), (byte)a, (byte)(b >> 8), (byte)b, (byte)(c >> 8), (byte)c
			});
		}
	}
}
