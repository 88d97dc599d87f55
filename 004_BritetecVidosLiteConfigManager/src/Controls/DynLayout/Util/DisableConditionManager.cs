/*
 * The texts shown for the
 * conditions that disable a control; s_ioError is the status text of a control whose value could
 * not be read or written.
 */
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util
{
    public static class DisableConditionManager
    {
        public static readonly string s_ioError = DynLayoutTools.tr("DisableConditionManager", "The value could not be read or written.");
    }
}
