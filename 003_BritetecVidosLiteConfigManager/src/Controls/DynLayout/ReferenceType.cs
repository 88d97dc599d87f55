/*
 * Names the kinds of reference, with Unknown as the zero default.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout
{
    public enum ReferenceType
    {
        Unknown = 0,
        NumDescriptor = 1,
        GroupNumDescriptor = 2,
        Attribute = 3
    }
}
