// Replacement for the maker's RCP+ library (stand-in written from the program's callers): the older
// namespace the 003 files import. Each library type is declared once, in MivoTra.VideoSystems.RcppNet.Abstractions
// and .Wrapper, where the 004 files find them; OpCode, RcpClient and the other shared types must be one type
// for both snapshots (Device.cs declares what RcppDevice overrides), which a second namespace cannot give.
// The 003 files reach them by importing those two namespaces beside this one (see the README, section Stand-ins);
// this namespace holds only what the 003 files name alone, so that the three imports never name a type twice.
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.RcpPlus
{
    /// <summary>Values read after a firmware update reboot (DeviceFirmwareUpdate), the opcodes the program's RcppOpCodes
    /// holds under the same names.</summary>
    public static class FwUpdateReboot
    {
        public const OpCode CONF_BOOT_STATE = (OpCode)0x09E30830;
        public const OpCode CONF_SOFTWARE_VERSION = (OpCode)0x002F1030;
        public const OpCode CONF_FW_MIN_VERSION = (OpCode)0x0BAB0830;
    }
}
