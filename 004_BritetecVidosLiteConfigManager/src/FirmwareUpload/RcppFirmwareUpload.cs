/*
 * Turns RCP+ upload messages from one device into FirmwareUploadEventArgs for a handler supplied
 * by the caller, and starts or aborts the upload through the device's client. The constructor
 * subscribes to the five opcodes and Dispose unsubscribes, so an instance keeps receiving messages
 * until it is disposed.
 */
using System;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.Util;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
	public class RcppFirmwareUpload : IFirmwareUpload, IDisposable, IMessageConsumer
	{
		internal static readonly OpCode[] OpCodes = new OpCode[5]
		{
			RcppCommands.ConfUploadProgressUpdate,
			RcppCommands.UpdateSubBlockProgress,
			RcppCommands.FirmwareUploadConnected,
			RcppCommands.FirmwareUploadSucceeded,
			RcppCommands.FirmwareUploadFailed
		};

		protected long m_messageSubId;

		protected RcppDevice m_device;

		protected FirmwareUploadStatusEn m_lastState;

		protected Action<FirmwareUploadEventArgs> m_eventHander;

		public RcppFirmwareUpload(RcppDevice device, Action<FirmwareUploadEventArgs> eventHander)
		{
			m_device = device;
			m_eventHander = eventHander;
			device.SubscribeMessage(this, OpCodes, DeviceManager.SynchronizingObject);
		}

		public void MessageReceived(IDevice device, OpCode opCode, ushort num, object val)
		{
			// Non-progress messages pass -1, which never reaches Progress because only the
			// progress opcodes copy the value.
			int val2 = -1;
			if (val != null)
			{
				switch (opCode)
				{
				case RcppCommands.ConfUploadProgressUpdate:
				case RcppCommands.UpdateSubBlockProgress:
					if (val is IConvertible convertible)
					{
						// A convertible payload becomes an int progress value; any other payload
						// leaves -1.
						val2 = convertible.ToInt32(null);
					}
					break;
				}
			}
			MessageReceived(opCode, val2);
		}

		private void MessageReceived(OpCode opCode, int val)
		{
			if (m_device == null)
			{
				return;
			}
			FirmwareUploadEventArgs e = new FirmwareUploadEventArgs(m_device, FirmwareUploadStatusEn.Unknown);
			if (opCode == RcppCommands.ConfUploadProgressUpdate || opCode == RcppCommands.UpdateSubBlockProgress)
			{
				e.Progress = val;
				e.FirmwareUploadStatus = FirmwareUploadStatusEn.UpdatingDevice;
			}
			else if (opCode == RcppCommands.FirmwareUploadConnected)
			{
				e.FirmwareUploadStatus = FirmwareUploadStatusEn.Connecting;
				Logger.LogInfo("Firmware upload connecting for device " + m_device.URL.ID);
			}
			else if (opCode == RcppCommands.FirmwareUploadSucceeded)
			{
				e.FirmwareUploadStatus = FirmwareUploadStatusEn.Completed;
			}
			else if (opCode == RcppCommands.FirmwareUploadFailed)
			{
				e.FirmwareUploadStatus = FirmwareUploadStatusEn.Failed;
			}
			// Progress above 100 is treated as an error code: the status becomes Failed, the text
			// comes from ConfUploadProgress.GetErrorString and ErrorCode gets the same value.
			// Progress of exactly 100 means Completed, even when it arrives as a progress message.
			if (e.Progress > 100)
			{
				e.FirmwareUploadStatus = FirmwareUploadStatusEn.Failed;
				e.Message = ConfUploadProgress.GetErrorString(e.Progress);
				e.ErrorCode = e.Progress;
				CmLog.Log(LoggingType.Errors, "Error on firmware upload for device " + m_device.URL.ID + ", Error " + val.ToString() + ", " + e.Message);
			}
			else if (e.Progress == 100)
			{
				e.FirmwareUploadStatus = FirmwareUploadStatusEn.Completed;
			}
			// m_lastState records only statuses other than the enum's zero value.
			if (e.FirmwareUploadStatus != 0)
			{
				m_lastState = e.FirmwareUploadStatus;
			}
			m_eventHander?.Invoke(e);
		}

		public virtual void Dispose()
		{
			m_device.UnSubscribeMessage(this, OpCodes);
		}

		public virtual int StartFirmwareUpload(StartFirmwareUploadArgs args)
		{
			// Returns -1 when the device has no client; otherwise it passes the client's result
			// through.
			return m_device.Client?.startFirmwareUpload(args.File.FullPath) ?? (-1);
		}

		public virtual void TerminateFirmwareUpload()
		{
			// Does nothing when the device has no client.
			m_device.Client?.abortFirmwareUpload();
		}
	}
}
