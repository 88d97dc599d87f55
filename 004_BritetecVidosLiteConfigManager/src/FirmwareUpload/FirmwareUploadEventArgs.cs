/*
 * Carries one firmware upload event for a device: its status, a progress value, an optional
 * message and tooltip, and an error code. The Message and TooltipText setters also raise a flag,
 * so a receiver can tell text that was deliberately set, even to an empty string, from the default
 * empty string.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;
namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
	public class FirmwareUploadEventArgs
	{
		public IDevice Device;

		public FirmwareUploadStatusEn FirmwareUploadStatus;

		public int Progress;

		/// <summary>
		/// Stays empty until the Message setter runs, and m_messageIsSet records that it did.
		/// </summary>
		private string m_message = "";

		private bool m_messageIsSet;

		private string m_tooltipText = "";

		private bool m_tooltipTextIsSet;

		public string Message
		{
			get
			{
				return m_message;
			}
			set
			{
				m_message = value;
				m_messageIsSet = true;
			}
		}

		public int ErrorCode { get; set; }

		/// <summary>
		/// True once Message has been assigned, even to an empty string; the constructors assign it
		/// only for non-empty text.
		/// </summary>
		public bool MessageIsSet => m_messageIsSet;

		public string TooltipText
		{
			get
			{
				return m_tooltipText;
			}
			set
			{
				m_tooltipText = value;
				m_tooltipTextIsSet = true;
			}
		}

		/// <summary>
		/// Works like MessageIsSet, but for TooltipText.
		/// </summary>
		public bool TooltipTextIsSet => m_tooltipTextIsSet;

		/// <summary>
		/// Constructor for FirmwareUploadEventArgs
		/// </summary>
		/// <param name="device">The device affected by event</param>
		/// <param name="status">Firmware upload status</param>
		public FirmwareUploadEventArgs(IDevice device, FirmwareUploadStatusEn status)
		{
			Device = device;
			FirmwareUploadStatus = status;
		}

		/// <summary>
		/// Constructor for FirmwareUploadEventArgs
		/// </summary>
		/// <param name="device">The device affected by event</param>
		/// <param name="status">Firmware upload status</param>
		/// <param name="message">The message</param>
		/// <param name="tooltipText">The tooltip text</param>
		public FirmwareUploadEventArgs(IDevice device, FirmwareUploadStatusEn status, string message = "", string tooltipText = "")
		{
			Device = device;
			FirmwareUploadStatus = status;
			// An empty message leaves MessageIsSet false; message must be non-null here because
			// Length is read.
			if (0 < message.Length)
			{
				Message = message;
			}
			if (!string.IsNullOrEmpty(tooltipText))
			{
				TooltipText = tooltipText;
			}
		}

		/// <summary>
		/// Constructor for FirmwareUploadEventArgs
		/// </summary>
		/// <param name="device">The device affected by event</param>
		/// <param name="status">Firmware upload status</param>
		/// <param name="message">The message</param>
		/// <param name="tooltipText">The tooltip text</param>
		/// <param name="progress">The upload progress</param>
		public FirmwareUploadEventArgs(IDevice device, FirmwareUploadStatusEn status, int progress, string message = "", string tooltipText = "")
		{
			Device = device;
			FirmwareUploadStatus = status;
			// Progress is stored as given; RcppFirmwareUpload reads values above 100 as error
			// codes.
			Progress = progress;
			if (0 < message.Length)
			{
				Message = message;
			}
			// Unlike the overload above, this one checks tooltipText by Length, so it must be
			// non-null.
			if (0 < tooltipText.Length)
			{
				TooltipText = tooltipText;
			}
		}
	}
}
