/*
 * The status a control shows: its
 * category (error, warning, locked...), the message (tooltip) and the details (the line shown with
 * it); MultipleDevices and Protected are the locked states of a control that cannot be edited for
 * the selection.
 */
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class StatusInfo
    {
        public static readonly StatusInfo MultipleDevices =
            new StatusInfo(ControlStatus.Locked, DynLayoutTools.tr("StatusInfo", "This setting cannot be changed for several devices at once."));

        public static readonly StatusInfo Protected =
            new StatusInfo(ControlStatus.Locked, DynLayoutTools.tr("StatusInfo", "This setting is protected."));

        public StatusInfo(ControlStatus category, string message = null, string details = null)
        {
            Category = category;
            Message = message;
            Details = details;
        }

        public ControlStatus Category { get; private set; }
        public string Message { get; private set; }
        public string Details { get; private set; }
    }
}
