/*
 * Drives a firmware upload over RCP+ and reports its progress to a callback as
 * FirmwareUploadEventArgs. The constructor subscribes the device to the upload-related opcodes,
 * and Dispose unsubscribes them. StartFirmwareUploadArgs carries the target file into
 * StartFirmwareUpload, which starts the transfer through the device's RcpClient. Incoming status
 * messages are turned into an integer and mapped to a status: values above 100 count as device
 * error codes, and exactly 100 counts as completion.
 */
using System;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload;

public class StartFirmwareUploadArgs
{
    /// <summary>
    /// The file to be updated. Must not be null.
    /// </summary>
    public Dialogs.NetworkDataTransfer.TargetFile File
    {
        get;
        private set;
    }

    /// <summary>
    /// The http client
    /// </summary>
    public IFirmwareUpload Client { get; set; }

    public StartFirmwareUploadArgs(Dialogs.NetworkDataTransfer.TargetFile file)
    {
        File = file;
    }
}

// This class handles the upload mechanism via RCPP
public class RcppFirmwareUpload : IFirmwareUpload, IDisposable, IMessageConsumer
{
    /// <summary>
    /// Subscribe and unsubscribe use the same array, so an opcode added here is both received and
    /// released.
    /// </summary>
    internal static readonly OpCode[] OpCodes = { OpCode.UPLOAD_FIRMWARE_STATUS, OpCode.UPLOAD_FIRMWARE_STATUS2, OpCode.ARE_YOU_THERE_STR, OpCode.UPLOAD_FIRMWARE_DONE, OpCode.UPLOAD_FIRMWARE_ERROR };

    protected long m_messageSubId;
    protected Resources.Devices.RcppDevice m_device;
    protected FirmwareUploadStatusEn m_lastState;
    protected Action<FirmwareUploadEventArgs> m_eventHander;

    public RcppFirmwareUpload(Resources.Devices.RcppDevice device, Action<FirmwareUploadEventArgs> eventHander)
    {
        m_device = device;
        m_eventHander = eventHander;
        device.SubscribeMessage(this, OpCodes,Resources.Devices.DeviceManager.SynchronizingObject);
    }

    /// <summary>
    /// Only the two status opcodes carry a value. Any other opcode, or a payload that is null or
    /// not IConvertible, passes -1, which the mapping below never copies into Progress.
    /// </summary>
    public void MessageReceived(IDevice device, OpCode opCode, ushort num, object val)
    {
        int rcvVal = -1;
        if (val != null)
        {
            IConvertible c = val as IConvertible;
            if (c != null)
            {
                switch (opCode)
                {
                    case OpCode.UPLOAD_FIRMWARE_STATUS:
                    case OpCode.UPLOAD_FIRMWARE_STATUS2:
                        {
                            rcvVal = c.ToInt32(null);
                            break;
                        }
                }
            }
        }
        MessageReceived( opCode, rcvVal);
    }

    void MessageReceived( OpCode opCode, int val)
    {
        if (m_device == null)
        {
            return;
        }
        // Status stays Unknown for any opcode the switch does not handle, and Progress stays 0 for
        // the opcodes that are not status messages.
        FirmwareUploadEventArgs e = new FirmwareUploadEventArgs(m_device, FirmwareUploadStatusEn.Unknown);
        switch (opCode)
        {
            case OpCode.UPLOAD_FIRMWARE_STATUS:
                e.Progress = val;
                e.FirmwareUploadStatus = FirmwareUploadStatusEn.UpdatingDevice;
                break;

            case OpCode.UPLOAD_FIRMWARE_STATUS2:
                e.Progress = val;
                e.FirmwareUploadStatus = FirmwareUploadStatusEn.UpdatingDevice;
                break;

            case OpCode.ARE_YOU_THERE_STR:
                e.FirmwareUploadStatus = FirmwareUploadStatusEn.Connecting;
                Util.Logger.LogInfo("Firmware upload connecting for device " + m_device.URL.ID);
                break;

            case OpCode.UPLOAD_FIRMWARE_DONE:
                e.FirmwareUploadStatus = FirmwareUploadStatusEn.Completed;
                break;

            case OpCode.UPLOAD_FIRMWARE_ERROR:
                e.FirmwareUploadStatus = FirmwareUploadStatusEn.Failed;
                break;
        }

        // if val is > 100 then it is an error code from the device
        if (e.Progress > 100)
        {
            // A status value of 105, for example, becomes Failed with ErrorCode 105 and a message
            // from ConfUploadProgress, which also sets MessageIsSet; exactly 100 on a status
            // opcode is reported as Completed.
            e.FirmwareUploadStatus = FirmwareUploadStatusEn.Failed;
            e.Message = ConfUploadProgress.GetErrorString(e.Progress);
            e.ErrorCode = e.Progress;
            CmLog.Log( Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "Error on firmware upload for device " + m_device.URL.ID + ", Error " + val.ToString() + ", " + e.Message);
        }
        else if (e.Progress == 100)
        {
            e.FirmwareUploadStatus = FirmwareUploadStatusEn.Completed;
        }

        if (e.FirmwareUploadStatus != FirmwareUploadStatusEn.Unknown)
        {
            // Unknown events leave the last known state in place, though the callback below still
            // receives them.
            m_lastState = e.FirmwareUploadStatus;
        }

        if (m_eventHander != null)
        {
            m_eventHander(e);
        }
    }

    // IDispose
    public virtual void Dispose()
    {
        m_device.UnSubscribeMessage(this, OpCodes);
    }

    /// <summary>
    /// Returns the client's result, or -1 when the device has no client.
    /// </summary>
    public virtual int StartFirmwareUpload( StartFirmwareUploadArgs args )
    {
        int result = -1;

        RcpClient client = m_device.Client;
        if (client != null)
        {
            result = client.startFirmwareUpload( args.File.FullPath );
        }
        return result;
    }

    public virtual void TerminateFirmwareUpload()
    {
        // Does nothing when the device has no client.
        RcpClient client = m_device.Client;
        if (client != null)
        {
            client.abortFirmwareUpload();
        }

    }
}
