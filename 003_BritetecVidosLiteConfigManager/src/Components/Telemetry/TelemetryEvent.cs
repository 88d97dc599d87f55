using System;
using System.Collections.Generic;
using System.Text;
using Ixdalin.StoreManagerUI;

namespace Britetec.VidosLite.ConfigManager.Components.Telemetry
{
    /// <summary>
    /// Event values.
    /// </summary>
    [Serializable]
    public class Value
    {
        /// <summary>
        /// Item identifier.
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Value of the page item, ie. value of the edit box, check box or combo box selected item.
        /// </summary>
        public string value { get; set; }

        /// <summary>
        /// Group of the page
        /// </summary>
        public string pageGroup { get; set; }

        /// <summary>
        /// Page of the page item
        /// </summary>
        public string page { get; set; }

        /// <summary>
        /// Group of the page item
        /// </summary>
        public string group { get; set; }

        /// <summary>
        /// Label of the page item.
        /// </summary>
        public string label { get; set; }

        public Value()
        {

        }

        public Value(AuditTrailEventArgs.Event source)
        {
            id = source.ID;
            value = source.UserInterfaceValue == null ? source.Value : source.UserInterfaceValue;
            pageGroup = source.PageGroup;
            page = source.Page;
            group = source.Group;
            label = source.Label;
        }
    }

    /// <summary>
    /// Device edited by the user.
    /// </summary>
    [Serializable]
    public class Dev
    {
        /// <summary>
        /// Product number.
        /// </summary>
        public string ctn { get; set; }

        /// <summary>
        /// Device type of device edited by user, e.g. 'Camera', 'Encoder'.
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// Edited device ID. Equal to MriId.
        /// </summary>
        public string id { get; set; }
        
        public int line;

        public Dev()
        {

        }

        public Dev(IAuditTrailTarget source)
        {
            ctn = source.CTN;
            type = source.DeviceType;
            id = source.DeviceID.Substring(0, 16);
            line = source.InputNumber;
        }
    }

    /// <summary>
    /// Audit trail data.
    /// </summary>
    [Serializable]
    public class Event
    {
        /// <summary>
        /// Is the device telemetry enabled?
        /// </summary>
        public bool logged { get; set; }
        /// <summary>
        /// Runtime identifier
        /// </summary>
        public string runtime { get; set; }

        /// <summary>
        /// Name of the sending service
        /// </summary>
        public string service { get; set; }
        /// <summary>
        /// Version of the application
        /// </summary>
        public string version { get; set; }

        public List<Dev> devices { get; set; } = new List<Dev>();

        /// <summary>
        /// Values of the changed page items
        /// </summary>
        public List<Value> values { get; set; } = new List<Value>();

        public Event()
        {

        }

        public Event(string runtimeID, AuditTrailEventArgs args)
        {
            runtime = runtimeID;
            service = OpenTelemetryWrapper.SoftName();
            version = VersionInfo.ShortVersion;

            foreach (IAuditTrailTarget target in args.Targets)
            {
                devices.Add(new Dev(target));
            }

            foreach (AuditTrailEventArgs.Event ev in args.Events)
            {
                values.Add(new Value(ev));
            }
        }
    }
}
