// Replacement for the maker's RCP+ library (stand-in written from the program's callers): the action of an
// RCP+ header (RcpHeader.action) as the program's ProfileLock reads it. Request, Response and Message follow
// the framing in Wrapper/RcpFrame.cs; Error is the value for a failed request.
namespace MivoTra.VideoSystems.RcppNet.Abstractions
{
    public enum MessageAction : byte
    {
        Request = 0,
        Response = 1,
        Message = 2,
        Error = 5
    }
}
