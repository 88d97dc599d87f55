/*
 * The
 * account action (check, browse, authenticate) waiting for the save that precedes it, and the
 * account type it is for. It travels as the ValueOptions tag of the account check read.
 */
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageAccounts
{
    public class CheckAccountProperties
    {
        public CheckAccountProperties(OperationEn operation, ConfAccountSettingsTypeEn type)
        {
            Operation = operation;
            Type = type;
        }

        public OperationEn Operation { get; }

        public ConfAccountSettingsTypeEn Type { get; }
    }
}
