/*
 * RCP+ read codes of the video
 * analytics (IVA) values that DynLayoutTools reads per camera, each under its name as a nested
 * class with its OpCode. Both are one byte per camera (T_OCTET, num descriptor = camera line);
 * IVA_MODE_SOURCE 0xFD means no analytics on that camera.
 * The code gives no values: these were chosen (free tags, read type 0x0130).
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public static class GDnc_C
    {
        public static class IVA_MODE_SOURCE
        {
            public const uint OpCode = 0xF4C00130;
        }

        public static class IVA_VCA_ON_WHICH_CHANNEL
        {
            public const uint OpCode = 0xF4C10130;
        }
    }
}
