/*
 * Describes one part of a multipart body: its Content-Disposition text, its content type, a stream
 * of its data and a length. AdvMultiPartContentMemory backs the part with a byte array. Disposal
 * does nothing by default, and the memory subclass does not override it.
 */
using System;
using System.IO;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public abstract class AdvMultiPartContent : IDisposable
    {
        protected AdvMultiPartContent(string contentDisposition, string contentType)
        {
            this.ContentDisposition = contentDisposition;
            this.ContentType = contentType;
        }

        public string ContentDisposition = "";
        public string ContentType = "";
        public abstract Stream Stream { get; }
        public abstract long Length { get; }

        public virtual void Dispose()
        {
        }
    }

    public class AdvMultiPartContentMemory : AdvMultiPartContent
    {
        private byte[] m_bytes;
        /// <summary>
        /// Adds the character counts of both header strings to the byte count, so 30 plus 10
        /// characters with 100 bytes gives 140.
        /// </summary>
        public override long Length
        {
            get
            {
                long len = ContentDisposition.Length + ContentType.Length;
                if (m_bytes != null)
                {
                    len += m_bytes.Length;
                }
                return len;
            }
        }

        /// <summary>
        /// Each read returns a new MemoryStream over the same array, starting at position 0, or
        /// null when no bytes were given.
        /// </summary>
        public override Stream Stream
        {
            get
            {
                if (m_bytes != null)
                {
                    return new MemoryStream(m_bytes);
                }
                return null;
            }
        }

        public AdvMultiPartContentMemory(byte[] byteContent, string contentDisposition, string contentType)
            : base(contentDisposition, contentType)
        {
            m_bytes = byteContent;
        }
    }

}
