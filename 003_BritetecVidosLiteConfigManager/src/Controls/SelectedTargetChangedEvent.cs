using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Delegate passing the IIoTarget set as the selected targets.
    /// </summary>
    public delegate void SelectedTargetChangedEvent(IIoTarget targets);
}
