namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>Which initial values a load asks for (IDevice.LoadInitialValues, DeviceManager.LoadInitialValues).</summary>
    public enum LoadInitialValuesMode
    {
        All,
        MissingValuesOnly,
        NewDevicesOlny,
        Full,
        Resources_include_Ipv4Config,
    }

    /// <summary>
    /// State of a device's initial values. The order counts: states after FullComplete are results
    /// of a finished load, which a URL change turns back to Off.
    /// </summary>
    public enum InitialValuesState
    {
        None,
        Off,
        NotLoaded,
        Unloaded,
        Loading,
        FullComplete,
        Complete,
        PartialComplete,
        LoadFailed,
        Failed,
        NotAvailable,
        ConnectedAndSucceeded,
        ConnectedAndFailed,
    }

    /// <summary>How IDevice.Ping checks a device: the device's own way, an RCP+ read or a BiCom request.</summary>
    public enum PingProtocolEn
    {
        Default,
        Rcpp,
        BiCom,
    }
}
