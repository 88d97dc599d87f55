using System;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Special form of <see cref="EventHandler"/>
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The arguments</param>
    public delegate void RangeChangedEventHandler(object sender, EventArgs e);
    public delegate void RangeChangingEventHandler(object sender, EventArgs e);

    /// <summary>
    /// Delegate for requests for saving data
    /// </summary>
    public delegate void RequireSaveEvent();

    /// <summary>
    /// Called when the tab index of a control changes (for syncing tab indices)
    /// </summary>
    /// <param name="sender">Should be <see cref="IDynControl"/></param>
    public delegate void TabIndexChangedEvent(object sender);
    public delegate void RenderableTextSet(string text);

    /// <summary>
    /// Event containing relay status information (ON/OFF)
    /// </summary>
    /// <param name="relay">Relay control</param>
    public delegate void StateChangedEvent(IRelay relay, bool _on);

    /// <summary>
    /// Event notifying when a control value changes
    /// </summary>
    /// <param name="idc">The control</param>
    public delegate void ValueChangedEvent(IDynControl idc);
    
    /// <summary>
    /// Event claiming TaskState change.
    /// </summary>
    /// <param name="task">IIoTask</param>
    /// <param name="state">TaskState</param>
    public delegate void TaskStateChangedDelegate(IIoTask task, TaskState state);
}

namespace Britetec.VidosLite.ConfigManager.DynLayout.DynGroupBoxControlNS
{
    public delegate void MessageControlButtonOkClickedEvent();
    public delegate void HeadMouseDownDelegate();
}

namespace Britetec.VidosLite.ConfigManager.DynLayout.DynGroupBoxNS
{
    public delegate void MessageControlButtonOkClickedEvent(FormsDynGroupBox dynGroupBox);
    public delegate void HeadMouseDownDelegate(FormsDynGroupBox dynGroupBox);
}
