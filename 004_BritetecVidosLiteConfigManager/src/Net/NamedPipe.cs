/*
 * The client end of the local pipe
 * over which a second start of the program hands a sign-in callback URL to the instance that is
 * already running (MainStartup, --url ...openidc/<pipe>/...). Write connects to the pipe of that
 * name on this machine and sends the text as UTF-8. unprotect is the function the receiving end
 * uses to open protected data; it is kept for that end.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class NamedPipe
    {
        private const int ConnectTimeoutMs = 5000;

        private readonly string m_name;
        private readonly Func<byte[], byte[]> m_unprotect;
        private readonly CancellationToken m_cancellationToken;

        public NamedPipe(string name, Func<byte[], byte[]> unprotect, CancellationToken cancellationToken)
        {
            m_name = name;
            m_unprotect = unprotect;
            m_cancellationToken = cancellationToken;
        }

        /// <summary>Sends text to the pipe; throws when no end listens on it.</summary>
        public void Write(string text)
        {
            m_cancellationToken.ThrowIfCancellationRequested();
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", m_name, PipeDirection.Out))
            {
                client.Connect(ConnectTimeoutMs);
                byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
                client.Write(data, 0, data.Length);
                client.Flush();
            }
        }
    }
}
