// Replacement for the maker's RCP+ library (stand-in written from the program's callers): the header of a
// reply or message. action 1 = reply to a request, 2 = message pushed by the device; status 0 = OK.
namespace MivoTra.VideoSystems.RcppNet.Abstractions
{
    public interface IRcpHeader
    {
        OpCode opCode { get; set; }
        ushort num { get; set; }
        int action { get; set; }
        int status { get; set; }
    }

    public class RcpHeader : IRcpHeader
    {
        public OpCode opCode { get; set; }
        public ushort num { get; set; }
        public int action { get; set; }
        public int status { get; set; }
    }
}
