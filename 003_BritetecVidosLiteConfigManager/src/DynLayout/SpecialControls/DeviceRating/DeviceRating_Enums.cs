/*
 * Service status values, and device ratings from APlus (0) down to F (5), with Unknown last at
 * six.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating
{
    public enum ServiceStatusEnum
    {
        Unknown = 0,
        Off = 1,
        On = 2,
        Multiple = 3
    }
    public enum DeviceRating { APlus = 0, A = 1, B = 2, C = 3, D = 4, F = 5, Unknown = 6 };
}
