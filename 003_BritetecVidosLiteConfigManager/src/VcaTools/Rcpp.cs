/*
 * Collects named OpCode constants, each cast from a raw number, so callers can use the VCA-related
 * operations by name instead of by literal.
 */
using Britetec.RcpPlus;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;

namespace Britetec.VidosLite.ConfigManager.VcaTools
{
    public class Rcpp
    {
        public const OpCode ViprocDllNameList   = (OpCode) 0x8081030;
        public const OpCode ViprocParams        = (OpCode) 0x8020C30;
        public const OpCode LoadedViprocConfig  = (OpCode) 0xA3D0830;
        public const OpCode ActiveViprocConfig  = (OpCode) 0xA3F0830;
        public const OpCode ViprocId            = (OpCode) 0x8030C30;
        public const OpCode ViprocTaggedConfig  = (OpCode) 0xA420C30;
        public const OpCode SetVcaLine          = (OpCode) 0x0130;
        public const OpCode StartViprocEditing  = (OpCode) 0xA380830;

    }
}
