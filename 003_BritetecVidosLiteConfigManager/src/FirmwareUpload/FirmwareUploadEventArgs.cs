/*
 * Carries one device's firmware upload state to event handlers: the device, its status, an
 * optional progress value, and message and tooltip texts. Message and TooltipText each pair with a
 * flag that turns true once the property is assigned. A handler can therefore tell an explicitly
 * set text from one never given, and the constructors assign the texts only for non-empty
 * arguments.
 */
using System;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload;

public class FirmwareUploadEventArgs
{
    /// <summary>
    /// A call with just a device and a status binds to this overload rather than the one with
    /// optional parameters, so both texts stay unset and Progress stays 0.
    /// </summary>
    public FirmwareUploadEventArgs(IDevice device, FirmwareUploadStatusEn status)
    {
        Device = device;
        FirmwareUploadStatus = status;
    }

    public FirmwareUploadEventArgs(IDevice device, FirmwareUploadStatusEn status, string message = "", string tooltipText = "")
    {
        Device = device;
        FirmwareUploadStatus = status;
        if (message.Length > 0)
        {
            Message = message;
        }
        if (!String.IsNullOrEmpty(tooltipText))
        {
            TooltipText = tooltipText;
        }
    }

    public FirmwareUploadEventArgs(IDevice device, FirmwareUploadStatusEn status, int progress, string message = "", string tooltipText = "")
    {
        Device = device;
        FirmwareUploadStatus = status;
        Progress = progress;
        if (message.Length > 0)
        {
            Message = message;
        }
        if (tooltipText.Length > 0)
        {
            TooltipText = tooltipText;
        }
    }

    string m_message = "";
    string m_tooltipText = "";
    bool m_messageIsSet;
    bool m_tooltipTextIsSet;

    public IDevice Device;
    public FirmwareUploadStatusEn FirmwareUploadStatus;
    public int Progress;

    public string Message
    {
        get => m_message;
        set
        {
            m_message = value;
            m_messageIsSet = true;
        }
    }

    public int ErrorCode
    {
        get;
        set;
    }

    public bool MessageIsSet
    {
        get => m_messageIsSet;
    }

    public string TooltipText
    {
        get => m_tooltipText;
        set
        {
            m_tooltipText = value;
            m_tooltipTextIsSet = true;
        }
    }

    public bool TooltipTextIsSet
    {
        get => m_tooltipTextIsSet;
    }

}
