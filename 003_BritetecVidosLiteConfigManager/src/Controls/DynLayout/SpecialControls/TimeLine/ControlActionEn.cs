/*
 * Names control actions, numbered from zero in declaration order.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine
{
    public enum ControlActionEn
    {
        Click,
        MouseDown,
        MouseUp,
        Stop,
        Change,
    }
}
