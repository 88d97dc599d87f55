/*
 * A page control without a GUI
 * object. A page logic creates one to stand for a value that has no row of its own (its path in
 * Info.AbsoluteCID, its name in Info.Label, its value in ValueString), so that the value's saved
 * event and audit entry can be raised like those of any other control.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DummyDynControl : DynControl<object>
    {
    }
}
