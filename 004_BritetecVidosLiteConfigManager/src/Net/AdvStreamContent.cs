/*
 * The body of an AdvHttpClient
 * request: a file, a byte array or a multipart/form-data body made of AdvMultiPartContent parts.
 * It reports the bytes sent through Progress (HttpCli resets its timeout on each report) and may
 * name the HTTP method to use (AdvHttpClient sends POST otherwise).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Collections;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class AdvStreamContent : HttpContent
    {
        /// <summary>
        /// Each call yields a fresh stream positioned at the first byte, so the Stream property and
        /// every send read the whole body anew rather than sharing one consumed stream.
        /// </summary>
        private readonly Func<Stream> m_open;
        /// <summary>
        /// Fixed when the content is built; TryComputeLength reports it and Progress passes it as
        /// the total.
        /// </summary>
        private readonly long m_length;

        /// <summary>Called with (bytes sent, total bytes) while the body is written.</summary>
        public Action<long, long> Progress;

        public HttpMethod HttpMethod { get; set; }

        /// <summary>A new stream over the whole body.</summary>
        public Stream Stream
        {
            // Opens a new stream on each get; the caller owns and must dispose it.
            get { return m_open(); }
        }

        public AdvStreamContent(string file, string contentType)
        {
            m_open = () => File.OpenRead(file);
            // FileInfo.Length throws FileNotFoundException here if the file is missing, although
            // the file itself is only opened when the body is sent.
            m_length = new FileInfo(file).Length;
            Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
        }

        public AdvStreamContent(byte[] data, string contentType)
        {
            // A read-only MemoryStream wraps the caller's array rather than copying it, so later
            // changes to that array show up in what is sent.
            m_open = () => new MemoryStream(data, false);
            m_length = data.Length;
            Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
        }

        public AdvStreamContent(List<AdvMultiPartContent> parts, List<StringPairObject> headers)
        {
            // "----" plus 32 hex digits of a new GUID, 36 characters, which makes it unlikely to
            // occur inside part data.
            string boundary = "----" + Guid.NewGuid().ToString("N");
            // Every part's stream is read once, now, and the whole body is kept in memory.
            byte[] body = BuildMultipart(parts, boundary);
            m_open = () => new MemoryStream(body, false);
            m_length = body.Length;
            Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=" + boundary);
            if (headers != null)
            {
                foreach (StringPairObject header in headers)
                {
                    // Added without format checks; a name that is not allowed on content makes
                    // TryAddWithoutValidation return false, and that header is left out.
                    Headers.TryAddWithoutValidation(header.Name, header.Value);
                }
            }
        }

        /// <summary>
        /// Each part is written as "--boundary", its header lines, a blank line, the data and CRLF,
        /// and the body ends with "--boundary--". An empty list gives only that closing line.
        /// </summary>
        private static byte[] BuildMultipart(List<AdvMultiPartContent> parts, string boundary)
        {
            MemoryStream ms = new MemoryStream();
            foreach (AdvMultiPartContent part in parts)
            {
                StringBuilder head = new StringBuilder();
                head.Append("--").Append(boundary).Append("\r\n");
                head.Append("Content-Disposition: ").Append(part.ContentDisposition).Append("\r\n");
                if (!string.IsNullOrEmpty(part.ContentType))
                {
                    head.Append("Content-Type: ").Append(part.ContentType).Append("\r\n");
                }
                head.Append("\r\n");
                byte[] h = Encoding.UTF8.GetBytes(head.ToString());
                ms.Write(h, 0, h.Length);
                // A part whose Stream is null still gets its header lines and CRLF, with no data
                // between them.
                using (Stream s = part.Stream)
                {
                    s?.CopyTo(ms);
                }
                ms.Write(new byte[] { 13, 10 }, 0, 2);
            }
            byte[] end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
            ms.Write(end, 0, end.Length);
            return ms.ToArray();
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // Progress fires once per chunk of at most 64 KiB; a 150000-byte body reports 65536,
            // 131072 and 150000, each time with total 150000.
            byte[] buffer = new byte[64 * 1024];
            long sent = 0;
            using (Stream source = m_open())
            {
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                {
                    await stream.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                    sent += read;
                    Progress?.Invoke(sent, m_length);
                }
            }
        }

        /// <summary>
        /// Always known, so the request carries a Content-Length instead of chunked encoding.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = m_length;
            return true;
        }
    }

    /// <summary>A multipart part read from a file.</summary>
    public class AdvMultiPartContentFile : AdvMultiPartContent
    {
        private readonly string m_file;

        public override long Length
        {
            // Character counts of both header values plus the file size; with a 10-character
            // disposition, an 8-character type and a 1000-byte file this gives 1018.
            get { return ContentDisposition.Length + ContentType.Length + new FileInfo(m_file).Length; }
        }

        public override Stream Stream
        {
            get { return File.OpenRead(m_file); }
        }

        public AdvMultiPartContentFile(string file, string contentDisposition, string contentType)
            : base(contentDisposition, contentType)
        {
            m_file = file;
        }
    }
}
