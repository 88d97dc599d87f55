/*
 * A value class that lists, per row,
 * the member name and its label; RcppValueView reads the members named in VVItems by reflection.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public interface IValueView
    {
        string[,] VVItems { get; }
    }
}
