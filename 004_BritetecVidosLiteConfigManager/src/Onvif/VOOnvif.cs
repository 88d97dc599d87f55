using System.Collections.Generic;
using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    /// <summary>
    /// The options of one ONVIF
    /// request of OnvifDevice: the operation it belongs to (set when the request is sent), its
    /// parameters, and what the request changes in the SOAP envelope or HTTP transport.
    /// </summary>
    public class VOOnvif : ValueOptions
    {
        public VOOnvif(ISynchronizeInvoke sync, Device.ValueResponseEvent callback, object tag = null)
            : base(sync, callback, tag)
        {
        }

        public OnvifDevice.OnvifOperation Operation { get; set; }

        /// <summary>parameter names and values the answer handler reads back (e.g. the ProfileToken asked for)</summary>
        public List<StringPairObject> Params { get; set; }

        /// <summary>HTTP client to send with instead of the device's own; null for the device's</summary>
        public IAdvHttpClient HttpClient { get; set; }

        /// <summary>service path to post to instead of the service's address; null for that</summary>
        public string UrlPath { get; set; }

        /// <summary>XML added to the SOAP header</summary>
        public string EnvelopeHeaderAuxContent { get; set; }

        /// <summary>more namespaces of the envelope: prefix="uri" pairs separated by blanks</summary>
        public string EnvelopeAuxNamespace { get; set; }
    }
}
