namespace Ixdalin.StoreManagerUI
{
    using System;
    using System.Security.Cryptography.X509Certificates;

    public delegate void CcSettingsReceivedEvent();

    public delegate void CcUnitIPAddressChangedEvent(string device, string value);

    public delegate void CcUnitNameChangedEvent(string device, string value);

    public delegate void CcUnitPasswordChangedEvent(string device, ushort level, string value);

    /// <summary>
    ///     Delegate for changed commands
    /// </summary>
    /// <param name="device">the device of the command</param>
    /// <param name="id">the id of the command</param>
    /// <param name="val">the new value of the command (this type is not used, but only as interface for the real subtypes)</param>
    public delegate void CcValueChangedEvent(string device, string id, object val);

    public delegate void CcNameChangedEvent(string device, ushort id, string newName);

    public delegate void CcActivityChangedEvent(string type, string device, string info, bool active);

    public delegate void CcLongActivityChangedEvent(string name, bool active);

    // Similar to NameChanged, however support additional data set functionality.
    public delegate void DataChangedHandler(object sender,
                                            ValueType type,
                                            object dataSet);

    public delegate void CcAuditTrailEvent(object sender, AuditTrailEventArgs args);

    public delegate void CcRequireSaveEvent();

    public enum ConnectionStatus
    {
        ConnectPending,
        Connected,
        ConnectionLost,
        ConnectionError,
        Disconnected
    }

    public enum ErrorType
    {
        None,
        NoPrivilege,
        VServer,
        OpenError,
        UnknownError,
        NoAccess,
        NoError
    }

    public delegate void CcConnectionStatusChangedEvent(ConnectionStatus status,
                                                        ErrorType type,
                                                        string message,
                                                        string srvID);

    public interface IAuditTrailTarget
    {
        string URL { get; }
        int InputNumber { get; }
        string Name { get; }
        string DeviceID { get; }
        string DeviceType { get; }
        string CTN { get; }
    }
}
