using System.IO;

namespace Mivotra.Net.KaitaiStructs.Interfaces
{
    /// <summary>
    /// A request payload that is sent with an RCP+ write command.
    /// </summary>
    public interface IRcppRequest
    {
        byte[] ToBytes();

        void WriteTo(Stream stream);
    }
}
