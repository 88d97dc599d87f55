using System;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    using Controls;
	
    public enum IndicatorTypeEn
    {
        /// <summary>
        /// Normal, Larger width and height
        /// </summary>
        Large = 0,

        /// <summary>
        /// Indicator with larger width and height and Icons
        /// </summary>
        LargeWithIcons = 1,

        /// <summary>
        /// Small, used in camera multi-view
        /// </summary>
        Small = 2
    }

    public enum InfoLineIcon
    {
        /// <summary>
        /// No Icon
        /// </summary>
        None,
        /// <summary>
        /// Asterix Icon
        /// </summary>
        Asterix,
        /// <summary>
        /// Error Icon
        /// </summary>
        Error,
        /// <summary>
        /// Exclamation Icon
        /// </summary>
        Exclamation,
        /// <summary>
        /// Information Icon
        /// </summary>
        Information,
        /// <summary>
        /// Question Icon
        /// </summary>
        Question,
        /// <summary>
        /// Stop Icon
        /// </summary>
        Stop,
        /// <summary>
        /// Warning Icon
        /// </summary>
        Warning,
        /// <summary>
        /// Help Icon
        /// </summary>
        Help,
        /// <summary>
        /// Ok Icon
        /// </summary>
        Ok,
        /// <summary>
        /// Tools Icon
        /// </summary>
        Wrench
    }
    /// <summary>
    /// Indicates invalid chars in setbox textbox
    /// </summary>
    /// <param name="errors">Char length count</param>
    /// <param name="txt">Txt</param>
    public delegate void InvalidCharsHandler(Int32 errors, String txt);

    /// <summary>
    /// Load Xml File Params
    /// </summary>
    [Flags]
    public enum LoadXmlFilesParams
    {
        /// <summary>
        /// DeviceConfig 
        /// </summary>
        DeviceConfig = 1,
        /// <summary>
        /// StorageConfig
        /// </summary>
        StorageConfig = 2,
        /// <summary>
        /// SystemConfig
        /// </summary>
        SystemConfig = 4,
        /// <summary>
        /// All Masks
        /// </summary>
        All = DeviceConfig | StorageConfig | SystemConfig
    };

    public enum PageGroupMode
    {
        SelectedPage,
        AllPages
    }
   
    public enum PageState
    {
        /// <summary>
        /// Page will be updated with its child controls.
        /// Page may request it at appropriate time or whenever page becomes visible.
        /// </summary>
        Idle = 0,

        /// <summary>
        /// Page is waiting for negotiation/handshake with remote entities, e.g. devices.
        /// There could be no active remote entities.
        /// Page may remain in this state if there were no active remote entities until a valid remote entity exists.
        /// 
        /// In this phase, page updates its UI, but all controls are disabled.
        /// 
        /// What Page does here is just update its UI. For example, show busy color and cursor.
        /// </summary>
        Loading = 1,

        /// <summary>
        /// All remote entities have been negotiated/handshaked.
        /// </summary>
        Loaded = 2,

        /// <summary>
        /// There is error occurred while doing UI update.
        /// </summary>
        Error = 3,

        /// <summary>
        /// Page is waiting for querying device and updating its UI.
        /// There could be no remote entities.
        /// Page may remain in this state if there were no remote entities until a valid remote entity exists.
        /// </summary>
        Saving = 4,

        /// <summary>
        /// Page has not started to load its values yet.
        /// </summary>
        NotLoaded = 5
    };

    /// <summary>
    /// Capturing task status.
    /// 
    /// Task may contain several states.
    /// - declared via bitwise OR.
    /// - checked via bitwise AND.
    /// </summary>
    [Flags]
    public enum TaskState
    {
        Created                 = 0x0001,
        Inited                  = 0x0002,
        /// <summary>
        /// Sending command
        /// </summary>
        SendingReq              = 0x0004,
        /// <summary>
        /// Waiting for response after sent command
        /// </summary>
        WaitingForResp          = 0x0008,
        /// <summary>
        /// Finished to send command and receive response. 
        /// 
        /// Operation task is to be finished after this state.
        /// 
        /// Retrieval task may not be finished here because validity of received data is to be check later.
        /// </summary>
        Finished                = 0x0010,
        /// <summary>
        /// Operation task was finished normally.
        /// 
        /// For Retrieval task, it indicates a validity of retrieved data.
        /// 
        /// For Operation task, it indicates a status about floating network settings.
        /// </summary>
        OperationSuccess        = 0x0020,
        OperationFailed         = 0x0040,
        /// <summary>
        /// User cancelled the task.
        /// </summary>
        Canceled                = 0x0080,

        Disposed                = 0x0100
    };

    public enum TaskType
    {
        /// <summary>
        /// Load device's network settings more than once.
        /// </summary>
        LoadValues,
        /// <summary>
        /// Saves device network settings more than once (collection editor).
        /// </summary>
        SaveValues = 2,
        /// <summary>
        /// Reset loaded back, then clear up network history.
        /// </summary>
        ResetValues,
        /// <summary>
        /// Negotiate, then save the network settings once.
        /// </summary>
        Action,

        /// <summary>
        /// Task with undefined type
        /// </summary>
        Unknown         =       0x80
    };

    public enum TreeEn
    {
        Left,
        Right
    }
    public enum ValueChangedAction
    {
        Changed,
        Added,
        Removed,
        TextChanged
    }

    public enum WebControlType
    {
        unknown,
        text,
        number,
        choice,
        boolean,
        action,
        collection,
        resource,
        video,
        scheduler,
        svg,
        onoff,
        group
    }
}
