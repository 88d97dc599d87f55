/*
 * A handler of a local change of a
 * system-data value (path, new value or null when removed, the store that changed).
 */
namespace Britetec.SystemData
{
    public delegate void Callback(string path, string value, ISystemData sender);
}
