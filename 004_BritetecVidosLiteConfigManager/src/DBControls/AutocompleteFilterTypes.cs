/*
 * The types whose
 * public properties the filter's property search (PropertySolver, ReflectionAutocomplete) offers and
 * matches: devices, iSCSI target nodes and iSCSI nodes. The tree names no member of them and nothing
 * in it implements them or calls PropertySolver.Evaluate, so they declare no property: the search
 * offers no property until the device and storage classes get them.
 */
namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public interface IDeviceAutocompleteFilter
    {
    }

    public interface ITargetNodeAutocompleteFilter
    {
    }

    public interface IIscsiNodeAutocompleteFilter
    {
    }
}
