/*
 * RCP+ read codes of the camera's
 * default scene parameters that DynLayoutTools reads (P_OCTET, per camera line):
 * DefaultScene_H3D_Contrast byte 2 holds the rotate/mirror setting (bit 0 mirror),
 * DefaultScene_WDR_Ref byte 0 is non-zero when regions of interest are supported.
 * The code gives no values: these were chosen (free tags, read type 0x0C30).
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public static class CameraRcpp
    {
        public const OpCode DefaultScene_H3D_Contrast = (OpCode)0xF4C20C30;
        public const OpCode DefaultScene_WDR_Ref = (OpCode)0xF4C30C30;
    }
}
