/*
 * Marker interface of the
 * capability and option classes whose public members are read by reflection. Nothing calls a
 * member on it.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public interface IReflectionAware
    {
    }
}
