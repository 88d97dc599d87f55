/*
 * Builds a request URL from a base URL and an optional remote file name, and sends it through a
 * new AdvHttpClient created for the device with forceNetClient set. The base class sends no body;
 * the subclasses differ only in the content they attach: a byte array with a content type,
 * multipart parts, or a ready-made AdvStreamContent. Send returns at once and passes the request
 * object itself, the target stream and the token to the client; results arrive through
 * continueWith.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Net
{
	public class HttpFileTransferRequest
	{
		protected IDevice m_device;

		/// <summary>
		/// Kept non-null so RequestUri can test it safely; the two-argument constructor leaves the
		/// remote file empty.
		/// </summary>
		private string m_url = "";

		private string m_remoteFile = "";

		public HttpFileTransferRequest(string url, string remoteFile, IDevice device)
		{
			m_url = url;
			m_remoteFile = remoteFile;
			m_device = device;
		}

		public HttpFileTransferRequest(string url, IDevice device)
		{
			m_url = url;
			m_device = device;
		}

		public virtual void Send(CancellationToken ct, int timeout, AdvHttpClient.Response continueWith, Stream stream)
		{
			AdvHttpClient advHttpClient = new AdvHttpClient(m_device, forceNetClient: true);
			advHttpClient.Timeout = timeout;
			advHttpClient.SendAsync(RequestUri(), (HttpContent)null, continueWith, this, stream, ct);
		}

		protected string RequestUri()
		{
			if (!string.IsNullOrEmpty(m_remoteFile))
			{
				try
				{
					Uri uri = new Uri(m_url.EndsWith("/") ? m_url : m_url + "/");
					Uri uri2 = new Uri(uri, m_remoteFile);
					return uri2.ToString();
				}
				catch (UriFormatException)
				{
					// When the base is not an absolute URI, the two parts are joined as text with
					// exactly one slash between them.
					return m_url.TrimEnd('/') + "/" + m_remoteFile.TrimStart('/');
				}
			}
            return m_url;
		}
	}
	public class HttpFileTransferRequestWithByteArray : HttpFileTransferRequest
	{
		private Tuple<string, byte[]> m_uploadData;

		public HttpFileTransferRequestWithByteArray(string url, string remoteFile, IDevice device, byte[] uploadData, string contentType = null)
			: base(url, remoteFile, device)
		{
			// Without a content type, the bytes are sent as application/octet-stream; null data
			// leaves the field null and the request goes without a body.
			if (contentType != null && uploadData != null)
			{
				m_uploadData = new Tuple<string, byte[]>(contentType, uploadData);
			}
			else if (uploadData != null)
			{
				m_uploadData = new Tuple<string, byte[]>("application/octet-stream", uploadData);
			}
		}

		public override void Send(CancellationToken ct, int timeout, AdvHttpClient.Response continueWith, Stream stream)
		{
			AdvHttpClient advHttpClient = new AdvHttpClient(m_device, forceNetClient: true);
			advHttpClient.Timeout = timeout;
			// Each call wraps the stored bytes in a new AdvStreamContent, so the same request can
			// be sent again.
			advHttpClient.SendAsync(RequestUri(), m_uploadData != null ? new AdvStreamContent(m_uploadData.Item2, m_uploadData.Item1) : null, continueWith, this, stream, ct);
		}
	}
	public class HttpFileTransferRequestWithMultiPart : HttpFileTransferRequest
	{
		private System.Collections.Generic.List<AdvMultiPartContent> m_multipartContent;

		/// <summary>
		/// No remote file is taken, so the URL is used exactly as given.
		/// </summary>
		public HttpFileTransferRequestWithMultiPart(string url, System.Collections.Generic.List<AdvMultiPartContent> multipartContent, IDevice device)
			: base(url, device)
		{
			m_multipartContent = multipartContent;
		}

		public override void Send(CancellationToken ct, int timeout, AdvHttpClient.Response continueWith, Stream stream)
		{
			AdvHttpClient advHttpClient = new AdvHttpClient(m_device, forceNetClient: true);
			advHttpClient.Timeout = timeout;
			advHttpClient.SendAsync(RequestUri(), new AdvStreamContent(m_multipartContent, (System.Collections.Generic.List<StringPairObject>)null), continueWith, this, stream, ct);
		}
	}
	public class HttpFileTransferRequestWithStreamContent : HttpFileTransferRequest
	{
		private AdvStreamContent m_streamContent;

		public HttpFileTransferRequestWithStreamContent(string url, string remoteFile, IDevice device, AdvStreamContent stream)
			: base(url, remoteFile, device)
		{
			m_streamContent = stream;
		}

		public override void Send(CancellationToken ct, int timeout, AdvHttpClient.Response continueWith, Stream stream)
		{
			AdvHttpClient advHttpClient = new AdvHttpClient(m_device, forceNetClient: true);
			advHttpClient.Timeout = timeout;
			// The same content instance is attached on every call to Send.
			advHttpClient.SendAsync(RequestUri(), m_streamContent, continueWith, this, stream, ct);
		}
	}
}
