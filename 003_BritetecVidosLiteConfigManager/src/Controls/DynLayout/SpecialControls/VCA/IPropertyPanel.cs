/*
 * Declares a panel that raises configuration and selection events and exposes a native window
 * handle.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public interface IPropertyPanel
    {
        event ConfigChanged configurationChanged;
        event SelectionChanged selectionChanged;
        System.IntPtr Handle { get; }
    }
}
