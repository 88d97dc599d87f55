using System;
using System.Net;
using System.Net.Mime;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices.ConfigService
{
    /// <summary>
    /// Represents a HTTP Response.
    /// </summary>
    public class HTTPResponse
    {
        /// <summary>
        /// String of body
        /// </summary>
        public string Content;
        /// <summary>
        /// HttpContentType
        /// </summary>
        public ContentType ContentType;
        /// <summary>
        /// HttpStatusCode
        /// </summary>
        public HttpStatusCode Status;

        /// <summary>
        /// Constructor.
        /// </summary>
        public HTTPResponse(string content, ContentType contentType, HttpStatusCode status)
        {
            Content = content;
            ContentType = contentType;
            Status = status;
        }
    }
}
