/*
 * Carries the state of one request: target URI, caller token, response message, body stream,
 * progress and error text. The stream is either supplied by the caller or a new 100 KB
 * MemoryStream. TransferAllowed caps in-memory bodies at 256 MB, and AdjustMemoryStream trims a
 * memory body to its current position. StringContent decodes and caches the body; Log passes the
 * object to its owning client's LogResponse.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Britetec.VidosLite.ConfigManager.Logging;
using System.Net.Http;
using System.IO;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class AdvHttpClientResponse : IDisposable
    {
        public string RequestURI = "";
        private IAdvHttpClient m_client;
        public HttpResponseMessage HttpResponseMessage;
        public Stream Stream;
        private string m_stringContent = null;
        public object UserToken;
        public long BytesTransmitted;
        public int PercentDone = 0;
        public bool IsGet = true;

        /// <summary>
        /// Any non-null ErrorMessage completes the response, even an empty one, though Error is
        /// true only for a non-empty message.
        /// </summary>
        public bool Completed { get { return PercentDone == 100 || ErrorMessage != null; } }
        private MemoryStream MemoryStream { get { return Stream as MemoryStream; } }

        /// <summary>
        /// Decodes the whole body from its start using the Content-Type charset, or UTF-8 when the
        /// charset is missing or unknown; byte-order marks are not detected. A successful read is
        /// cached, while a failure returns null and is retried on the next call.
        /// </summary>
        public string StringContent
        {
            get
            {
                if (m_stringContent != null)
                {
                    return m_stringContent;
                }
                System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                if (HttpResponseMessage?.Content?.Headers?.ContentType != null && !string.IsNullOrEmpty(HttpResponseMessage.Content.Headers.ContentType.CharSet))
                {
                    try
                    {
                        encoding = System.Text.Encoding.GetEncoding(HttpResponseMessage.Content.Headers.ContentType.CharSet);
                    }
                    catch
                    {
                    }
                }
                try
                {
                    Stream.Seek(0, SeekOrigin.Begin);
                    using (var sr = new StreamReader(Stream, encoding, detectEncodingFromByteOrderMarks: false, bufferSize: 8192, leaveOpen: true))
                    {
                        m_stringContent = sr.ReadToEnd();
                    }
                    // Reset stream position since StreamReader may have advanced it
                    Stream.Seek(0, SeekOrigin.Begin);
                }
                catch (Exception)
                {
                }
                return m_stringContent;
            }
        }

        public string ErrorMessage { get; set; }
        public bool Error { get { return !string.IsNullOrEmpty(ErrorMessage); } }
        public AdvHttpClientResponse(string requestURI, string errorMessage, object userToken, bool isGet, IAdvHttpClient client, Stream responseStream = null)
        {
            RequestURI = requestURI;
            ErrorMessage = errorMessage;
            UserToken = userToken;
            IsGet = isGet;
            m_client = client;
            Stream = responseStream;
            if (Stream == null)
            {
                Stream = new MemoryStream(100 * KB);
            }
        }

        /// <summary>
        /// Sets Length to Position, dropping any bytes past the current position; streams that are
        /// not MemoryStream are left as they are.
        /// </summary>
        internal void AdjustMemoryStream()
        {
            MemoryStream?.SetLength(Stream.Position);
        }

        /// <summary>
        /// Copies from the current position to the end, then rewinds both source and copy to 0.
        /// </summary>
        public MemoryStream GetStreamCopy()
        {
            MemoryStream ms = new MemoryStream((int)Stream.Length);
            Stream.CopyTo(ms);
            Stream.Seek(0, SeekOrigin.Begin);
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }

        /// <summary>
        /// True only for a non-empty FileStream, and path is then that file's name.
        /// </summary>
        public bool ValidFileStream(out string path)
        {
            path = string.Empty;
            if (Stream.Length == 0 || !(Stream is FileStream))
            {
                return false;
            }
            path = (Stream as FileStream).Name;
            return true;
        }

        const int KB = 1024;
        const int MB = 1024 * KB;
        const int MaxSize = 256 * MB;
        /// <summary>
        /// Only memory bodies are capped: Position 255 MB plus count 2 MB exceeds 256 MB, so the
        /// call returns false. Other streams are always allowed.
        /// </summary>
        internal bool TransferAllowed(int count)
        {
            if (MemoryStream != null && MemoryStream.Position + count > MaxSize)
            {
                // Buffer exceeds max size
                return false;
            }
            return true;
        }

        public void Dispose()
        {
            this.HttpResponseMessage?.Dispose();
            this.Stream?.Dispose();
            this.m_stringContent = null;
            this.ErrorMessage = null;
            this.RequestURI = null;
            this.RequestURI = null;
            this.Stream = null;
        }

        public void Log()
        {
            this.m_client.LogResponse(this);
        }

        /// <summary>
        /// Always logs to the Error category. The HTTP log gets a copy only when that category is
        /// active, with the file name taken from the URI alone.
        /// </summary>
        public void LogError(string log)
        {
            CmLog.Log(LoggingCategory.Error, log);
            if (!CmLog.Active.HasFlag(LoggingCategory.HTTPClient))
            {
                return;
            }
            CmLog.Log(LoggingCategory.HTTPClient, log, AdvHttpClient.GetFileName(this.RequestURI, null));
        }
    }
}
