/*
 * Carries HTTP requests to a device inside RCP messages and turns the RCP replies back into HTTP
 * responses. SendAsync writes the request line, the default headers and, if there is one, the body
 * into an RcpOutputStream and sends it with OpHTTP. CallbackWrite then handles each reply: it
 * parses header lines, writes body bytes into the response stream, and finishes when the reply
 * action is not keep-alive. Each request is tracked by a RequestData entry in m_active, which owns
 * the request's callback, timeout protection and response until it is sent, done or retried.
 * Retries go through retrySendAsync, which adds the retry header so that a second failure ends in
 * ServiceUnavailable.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Britetec.RcpPlus;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;


namespace Britetec.VidosLite.ConfigManager.Net
{
  class RcpHttpClient :  IHttpClient, IDisposable
  {
    private RcpClient m_rcpClient;
    /// <summary>
    /// Shared by all instances and incremented in InitNewClient, so each replacement RcpClient gets
    /// a new session id.
    /// </summary>
    private static uint sessionId = 0;
    private RcppDevice m_device;
    /// <summary>
    /// OpHTTP carries the request head, and also the body when ExpectContinue is off. OpHttpData
    /// carries the body only after a 100 status reply.
    /// </summary>
    private const OpCode OpHTTP = (OpCode)0xFFFF0020u;
    private const OpCode OpHttpData = (OpCode)0xFFFF0022u;
    private const int RcpStatusOk = 0;
    private const int RcpStatusContinue = 100;
    /// <summary>
    /// Status values from RcpStatusTimedOut through RcpStatusLastError are handled as transport
    /// errors in CallbackWrite, and RcpStatusTimedOut itself is reported as 408.
    /// </summary>
    private const int RcpStatusTimedOut = 257;
    private const int RcpStatusLastError = 324;
    private const int RcpStatusUnauthorized = 401;
    private const int RcpReplyKeepAlive = 129;
    public HttpRequestHeaders DefaultRequestHeaders { get; set; }
    private HttpClientHandler m_handler;
    public HttpClientHandler HttpClientHandler => m_handler;
    public string DeviceHttpUrl => m_device == null ? string.Empty : m_device.HttpUrl;          
    /// <summary>
    /// Timeout applies to each sendRequest call and to each request's timeout protection. The
    /// live-check interval takes whole seconds only, so 1.9 s becomes 1.
    /// </summary>
    public void SetTimeout(TimeSpan timeout)
    {
      Timeout = timeout;
      m_rcpClient?.setLiveCheckInterval((int)timeout.TotalSeconds);

    }
    private TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);

    private List<RequestData> m_active = new List<RequestData>();

    /// <summary>
    /// The live check starts disabled, and DefaultRequestHeaders comes from a fresh
    /// HttpRequestMessage. An invalid host is only logged. ExpectContinue is turned off so bodies
    /// go out together with the request head.
    /// </summary>
    public RcpHttpClient(HttpClientHandler handler, IDevice dev)
    {
      m_handler = handler;
      m_device = dev as RcppDevice;
      DefaultRequestHeaders = new HttpRequestMessage().Headers;

      // The RCP endpoint is the device HTTP URL with "/http1" appended, and the device URL
      // credentials are used.
      m_rcpClient = new RcpClient(dev.HttpUrl + "/http1", new NetworkCredential(dev.URL.Username, dev.URL.SecurePassword));
      m_rcpClient.setLiveCheckInterval(0);
      try
      {
        DefaultRequestHeaders.Host = dev.URL.Host;
      }
      catch (Exception ex)
      {
        CmLog.Log(LoggingType.Error, $"Error setting RcpHttpClient DefaultRequestHeaders Host: {dev.URL.Host} {ex.Message}");
      }
      DefaultRequestHeaders.Add("Connection", "Keep-Alive");
      DefaultRequestHeaders.ExpectContinue = false;
    }

    public void Dispose()
    {
      m_rcpClient?.disconnect();
      m_rcpClient = null;
    }

    /// <summary>
    /// Cancelling each RequestData makes Cancelled() true, so CallbackWrite ignores any later
    /// replies and the watchdog task ends without reporting a timeout.
    /// </summary>
    public void CancelPendingRequests()
    {
      m_rcpClient.disconnect();
      lock (m_active)
      {
        foreach (RequestData rd in m_active)
          rd.Cancel();
      }
    }

    private void GCCollect()
    {
      GC.Collect();
      GC.WaitForPendingFinalizers();
      GC.Collect();
    }


    /// <summary>
    /// Used only when the device answers with a 401 Basic challenge. The header is built from
    /// m_device, then two full collections run with finalizers between them.
    /// </summary>
    private AuthHeader BasicAuthHeader()
    {
      AuthHeader authHeader = AuthHeader.BasicAuthHeader(m_device);
      GCCollect();
      return authHeader;
    }

    
    /// <summary>
    /// AdvStreamContent streams are rewound when they can seek and are returned as they are, so a
    /// retry reads them again from the start. Any other content is copied into a MemoryStream
    /// synchronously. The caller reads Length, so the stream must support it.
    /// </summary>
    private Stream GetRequestContent(HttpRequestMessage req)
    {
      if (req.Content is AdvStreamContent)
      {
        Stream s = (req.Content as AdvStreamContent).Stream;
        if (s.CanSeek)
          s.Seek(0, SeekOrigin.Begin);
        return s;
      }

      MemoryStream ms = new MemoryStream();
      req.Content.CopyToAsync(ms, null).GetAwaiter().GetResult();
      ms.Seek(0, SeekOrigin.Begin);
      return ms;
    }

    /// <summary>
    /// The task completes only when a callback response reports Completed. Progress responses are
    /// still passed to the callback but leave the task pending. An exception thrown by the callback
    /// faults the task.
    /// </summary>
    public Task<AdvHttpClientResponse> SendAsyncTask(HttpRequestMessage request,
      AdvHttpClient.Response callback, AdvHttpClientResponse resp, CancellationToken token)
    {
      TaskCompletionSource<AdvHttpClientResponse> tcs = new TaskCompletionSource<AdvHttpClientResponse>();

      if (token.IsCancellationRequested)
      {
        tcs.TrySetCanceled();
        return tcs.Task;
      }

      // Cancelling the token cancels only the returned task. The RCP request that was already sent
      // keeps running.
      CancellationTokenRegistration registration = token.Register(() => tcs.TrySetCanceled());

      AdvHttpClient.Response cb = new AdvHttpClient.Response(response =>
      {
        try
        {
          callback?.Invoke(response);

          if (response.Completed)
            tcs.TrySetResult(response);
        }
        catch (Exception ex)
        {
          tcs.TrySetException(ex);
        }
        finally
        {
          registration.Dispose();
        }
      });

      try
      {
        SendAsync(request, cb, resp, token);
      }
      catch (Exception ex)
      {
        registration.Dispose();
        tcs.TrySetException(ex);
      }
      return tcs.Task;
    }

    /// <summary>
    /// Builds a new RcpClient from the current one with the next session id. This is called when
    /// the HTTP method changes, before a body is sent with ExpectContinue on, and before an
    /// authorization retry.
    /// </summary>
    internal void InitNewClient()
    {
      m_rcpClient = new RcpClient(m_rcpClient, ++sessionId);
    }
    private static readonly string PayloadTooLarge = "Payload too large";
    private HttpMethod lastMethod;
    public void SendAsync(HttpRequestMessage request,
      AdvHttpClient.Response callback, AdvHttpClientResponse response, CancellationToken token)
    {            
      if (token.IsCancellationRequested)
        return;

      ITimeoutProtection tp = TimeoutProtectionFactory.Create(Timeout, token, callback, response);

      RequestData rd = null; 
      // The wrapper removes the request from m_active once it is completed. It forwards responses
      // only until a completed one has gone out, so at most one completed response reaches the
      // caller through it.
      rd = new RequestData(this, response, request,
        new AdvHttpClient.Response(r =>
        {
          if (r.Completed)
            lock (m_active)
              m_active.Remove(rd);

          if (!tp.ResponseSend)
            callback?.Invoke(r);

          if (r.Completed)
            tp.ResponseSend = true;
        }),
        tp);

      lock (m_active)
        m_active.Add(rd);

      // Client is null after Dispose has cleared m_rcpClient.
      if (rd.Client == null)
      {
        rd.sendLocked(HttpStatusCode.BadRequest, "Secure connection required");
        return;
      }

      // Only POST and PUT send a body. Content on any other method is ignored.
      if (request.Method == HttpMethod.Post || request.Method == HttpMethod.Put)
      {
        rd.stream = GetRequestContent(request);
      }

      StringBuilder header = new StringBuilder();
      header.Append(request.Method);
      header.Append(' ');
      try
      {
        header.Append(request.RequestUri.IsAbsoluteUri ?
          request.RequestUri.PathAndQuery : request.RequestUri.OriginalString);
      }
      catch (Exception ex)
      {
        CmLog.Log(LoggingType.Error, "RcpHttpClient.SendAsync: " + ex.Message);
        rd.sendLocked(HttpStatusCode.BadRequest, ex.Message);
        return;
      }
      header.Append(" HTTP/1.1\r\n");

      if (rd.stream != null)
      {
        AppendHeader(header, "Content-Length", rd.stream.Length.ToString());
        if (request.Content.Headers.ContentType != null)
          AppendHeader(header, "Content-Type", request.Content.Headers.ContentType.ToString());

        // With ExpectContinue on, the body is held back until the device replies with status 100
        // (see CallbackWrite).
        if (DefaultRequestHeaders.ExpectContinue.Value)
          InitNewClient();
      }

      // A change of HTTP method between requests starts a new RCP session.
      if (lastMethod != null &&
        lastMethod != request.Method)
        InitNewClient();

      lastMethod = request.Method;

      // Only DefaultRequestHeaders are written to the wire; request.Headers, such as the retry
      // marker, are not. Multiple values are joined with spaces. A Basic Authorization header is
      // refused unless the URI scheme is https.
      foreach (KeyValuePair<string, IEnumerable<string>> entry in DefaultRequestHeaders)
      {
        string hv = string.Join(" ", entry.Value);
        if (entry.Key == "Authorization" && hv.StartsWith("Basic") &&
          request.RequestUri.Scheme != "https")
        {
          rd.sendLocked(HttpStatusCode.BadRequest, "Secure connection required");
          return;
        }
        AppendHeader(header, entry.Key, string.Join(" ", hv));
      }
      // The empty line ends the header block. CallbackWrite relies on the same rule when it splits
      // replies.
      header.Append("\r\n");
      string str = header.ToString();
      byte[] headerBytes = Encoding.ASCII.GetBytes(str);

      RcpOutputStream os = new RcpOutputStream();
      os.write(headerBytes, 0, headerBytes.Length);

      // The header text may hold Authorization credentials, so both copies are wiped once they
      // have been written into os.
      Array.Clear(headerBytes, 0, headerBytes.Length);
      SecureStringTools.Overwrite(str);

      // The body is appended right after the headers in 1024-byte chunks until Read returns 0.
      if (!DefaultRequestHeaders.ExpectContinue.Value && rd.stream != null)
      {
        int cnt = 0;
        byte[] buf = new byte[1024];
        do
        {
          cnt = rd.stream.Read(buf, 0, buf.Length);
          if (cnt > 0)
            os.write(buf, 0, cnt);
        }
        while (cnt > 0);
      }

      rd.Client.sendRequest((int)Timeout.TotalMilliseconds, OpHTTP, os, CallbackWrite, rd);
    }

    /// <summary>
    /// Runs once for each RCP reply, with the RequestData passed as state. Replies for cancelled or
    /// finished requests are dropped before any data is read.
    /// </summary>
    private void CallbackWrite(object o, RcpHeader h, RcpInputStream p)
    {
      if (!(o is RequestData rd))
        return;

      if (rd.Cancelled())
        return;

      HttpRequestMessage request = rd.Message;
      ITimeoutProtection tp =  rd.TimeoutProtection;
      AdvHttpClientResponse response =  rd.Response;

      if (rd.Finished)
        return;

      if (!CheckCert(request))
      {
        rd.sendLocked(HttpStatusCode.HttpVersionNotSupported, "Connection to this device is not secure.");
        return;
      }
      int len = p.available();
      byte[] buffer = new byte[len];
      if (len > 0)
        p.read(buffer, 0, len);

      // The timeout is reset on every reply, so Timeout limits the gap between replies rather than
      // the whole transfer.
      tp.ResetTimeout();
      // Locking tp serializes this work with sendLocked, which locks the RequestData and then tp,
      // and with the watchdog timeout.
      lock (tp)
      {
        if (rd.Finished)
          return;
        // A reply with a nonzero status carries HTTP headers, possibly followed by body bytes. A
        // reply with status 0 carries only body bytes and goes to the write at the end.
        if (h.status != RcpStatusOk)
        {
          if (h.status == RcpStatusContinue && rd.stream != null)
          {
            // continue response

            RcpOutputStream os = new RcpOutputStream();
            int cnt = 0;
            byte[] buf = new byte[1024];
            do
            {
              cnt = rd.stream.Read(buf, 0, buf.Length);
              if (cnt > 0)
                os.write(buf, 0, cnt);
            }
            while (cnt > 0);

            rd.Client.sendRequest((int)Timeout.TotalMilliseconds, OpHttpData, os);

            return;
          }
          // For example, status 257 becomes 408 RequestTimeout, while a status such as 401 is used
          // directly as the HTTP status.
          response.HttpResponseMessage.StatusCode = (HttpStatusCode)(h.status == RcpStatusTimedOut ? (int)HttpStatusCode.RequestTimeout : h.status);

          // A transport error on a GET counts as success when the received byte count matches
          // Content-Length, or when no length was given. Otherwise the request is retried once; if
          // it already carries the retry header, it ends with 503.
          if (h.status >= RcpStatusTimedOut && h.status <= RcpStatusLastError)
          {
            bool success = rd.responseLength == -1 || rd.responseLength == response.BytesTransmitted;
            if ((rd.Message.Method == HttpMethod.Get) && success)
            {
              // ignore transmission failure
              response.ErrorMessage = null;
              response.HttpResponseMessage.StatusCode = HttpStatusCode.OK;
            }
            else if (request.Headers.Contains(retryHeader))
            {
              rd.send(HttpStatusCode.ServiceUnavailable, RcppDevice.GetErrorString(h.status, 0));
              return;
            }
            else
            {
              rd.retrySendAsync();
              return;
            }
          }
        
          // headerLength adds up each line plus its '\n' and stops at the first line shorter than
          // 2 chars, which is the blank "\r" line. For "Content-Length: 5\r" followed by "\r",
          // that gives 19 + 2 = 21, so the body starts at offset 21.
          string[] headerLines = Encoding.ASCII.GetString(buffer).Split('\n');

          int headerLength = 0;
          foreach (string headerLine in headerLines)
          {
            headerLength += headerLine.Length + 1;
            if (headerLine.Length < 2)
              break;
            int colon = headerLine.IndexOf(':');
            List<string> fastHeaderCollection = new List<string> { "Server", "WWW-Authenticate", "Connection", "Accept-Ranges", "Expires", "Cache-Control" };

            if (colon > 0)
            {
              int hvalStart = 1 + colon;
              string hname = headerLine.Substring(0, colon);
             
              if (hvalStart >= headerLine.Length)
                continue;
              // The value runs from after the colon up to the line's last char, which drops the
              // trailing '\r', and is then trimmed.
              string hval = headerLine.Substring(hvalStart, headerLine.Length - (1 + hvalStart)).Trim();
              if (response.HttpResponseMessage.Headers != null)
                response.HttpResponseMessage.Headers.TryAddWithoutValidation(hname, hval);

              // An empty content object is created so that content headers have somewhere to go.
              if (response.HttpResponseMessage.Content == null)
                response.HttpResponseMessage.Content = new ByteArrayContent(new byte[0]);

              // The listed names are kept only on the response headers. Every other header is also
              // tried on the content headers, and any failures are ignored.
              if (!fastHeaderCollection.Contains(hname) && response.HttpResponseMessage.Content.Headers != null)
                try 
                { 
                  response.HttpResponseMessage.Content.Headers.TryAddWithoutValidation(hname, hval);
                }
                catch
                { 
                }
            }
            if (colon > 0 && string.Compare(headerLine.Substring(0, colon), "content-length", true) == 0)
            {
              // responseLength feeds both the progress percentage and the transport-error success
              // check.
              int.TryParse(headerLine.Substring(colon + 1).Trim(), out rd.responseLength);
            }
            // A Basic challenge on a request without its own Authorization header is retried once
            // with the device's credentials. This is refused for non-https URIs. The Authorization
            // value is stored in DefaultRequestHeaders, so it is sent on later requests too.
            if (h.status == RcpStatusUnauthorized && headerLine.StartsWith("WWW-Authenticate: Basic") &&
                !request.Headers.Contains("Authorization"))
            {
              if (request.Headers.Contains(retryHeader))
              {
                rd.send(HttpStatusCode.ServiceUnavailable, RcppDevice.GetErrorString(h.status, 0));
                return;
              }
              else
              {
                AuthHeader auth = BasicAuthHeader();
                if (auth.Scheme == AuthenticationSchemes.Basic.ToString() && request.RequestUri.Scheme != "https")
                {
                  rd.sendLocked(HttpStatusCode.BadRequest, "Secure connection required");
                  return;
                }
                InitNewClient();
                DefaultRequestHeaders.Authorization =
                  new AuthenticationHeaderValue(auth.Scheme, SecureStringTools.GetString(auth.Content));

                rd.retrySendAsync();
                return;
              }
            }
          }
          string err;
          // Any bytes after the header block in the same reply are the first part of the body.
          if (len > headerLength)
          {
            if (!rd.tryWrite(buffer, headerLength, len - headerLength, out err))
            {
              rd.send(HttpStatusCode.InternalServerError, err);
              return;
            }
          }
          len = 0;
        }
        if (len > 0)
        {
          if (!rd.tryWrite(buffer, 0, len, out string err))
          {
            rd.send(HttpStatusCode.InternalServerError, err);
            return;            
          }
        }
        // Any reply action other than keep-alive ends the request. Statuses of 400 and above copy
        // ReasonPhrase into ErrorMessage.
        if (h.action != RcpReplyKeepAlive)
        {
          if (response.HttpResponseMessage.StatusCode >= System.Net.HttpStatusCode.BadRequest)
            response.ErrorMessage = response.HttpResponseMessage.ReasonPhrase;

          rd.done();
        }
      }
    }
    private void AppendHeader(StringBuilder sb, string name, string value)
    {
      sb.AppendFormat("{0}: ", name);
      sb.AppendLine(value);
    }

    /// <summary>
    /// The protocol defaults to https. The device URL protocol overrides that default, and the
    /// scheme of an absolute request URI overrides both.
    /// </summary>
    private bool CheckCert(HttpRequestMessage req)
    {
      string prot = "https";
      if (m_device != null && m_device.URL != null &&
        !string.IsNullOrEmpty(m_device.URL.Protocol))
        prot = m_device.URL.Protocol;
      if (req.RequestUri.IsAbsoluteUri)
        prot = req.RequestUri.Scheme;
      if ("https".Equals(prot))
      {
        // Without a device, a name mismatch is assumed. A handler callback, when set, makes the
        // final decision; otherwise the policy errors must be None. Non-https passes unless
        // encryption is Required.
        List<X509Certificate2> certs = m_rcpClient.GetRemoteCertificates();
        SslPolicyErrors policyErrors = SslPolicyErrors.RemoteCertificateNameMismatch;
        if (m_device != null)
          policyErrors = m_device.SslPolicyError(certs.FirstOrDefault());

        if (m_handler != null &&
          m_handler.ServerCertificateCustomValidationCallback != null)
        {
          X509Chain chain = new X509Chain();
          if (certs.Count > 0)
          {
            // The chain is built with AllFlags and no revocation check, with the remote
            // certificates in the extra store. When there are no certificates, an unbuilt chain is
            // passed to the callback.
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.ExtraStore.AddRange((certs).ToArray());

            chain.Build(certs.FirstOrDefault());
          }
          return m_handler.ServerCertificateCustomValidationCallback.Invoke(
            req, 
            certs.FirstOrDefault(), 
            chain, 
            policyErrors);
        }
        return policyErrors == SslPolicyErrors.None;
      }

      return CMSecurity.EncryptConnection != CMSecurity.EncryptionEn.Required;
    }

    /// <summary>
    /// Holds one attempt's state. Finished becomes true once m_response is cleared by resetResponse
    /// or retrySendAsync. The watchdog task waits for either the protection token or m_cts: if the
    /// protection token fires first, it reports a 408, and if m_cts is cancelled it exits quietly.
    /// </summary>
    private class RequestData
    {
      private ITimeoutProtection m_tp;
      private HttpRequestMessage m_message;
      private AdvHttpClientResponse m_response;
      private AdvHttpClient.Response m_callback;
      private CancellationToken m_token;
      private CancellationTokenSource m_cts = new CancellationTokenSource();

      private Task m_task;

      private RcpHttpClient m_client;
      public RcpClient Client => m_client.m_rcpClient;
      public bool Finished => m_response == null;
      public HttpRequestMessage Message => m_message;
      public Stream stream;
      public ITimeoutProtection TimeoutProtection => m_tp;
      public AdvHttpClientResponse Response => m_response;
      public int responseLength = -1;

      public RequestData(RcpHttpClient client, 
        AdvHttpClientResponse response, HttpRequestMessage message, 
        AdvHttpClient.Response callback, ITimeoutProtection tp)
      {
          m_client = client;
        m_response = response;
        m_callback = callback;
        m_tp = tp;
        m_message = message;
        m_token = tp.GetCancellationToken();

        m_response.HttpResponseMessage = new HttpResponseMessage { RequestMessage = message };
        var waitHandles = new WaitHandle[] {
          tp.GetCancellationToken().WaitHandle,
          m_cts.Token.WaitHandle};
        CancellationToken ct = m_cts.Token;
        m_task = Task.Run(() =>
        {

          WaitHandle.WaitAny(waitHandles);

          if (ct.IsCancellationRequested)
            return;

          sendLocked(HttpStatusCode.RequestTimeout, "Connection time outed.");
        }, m_cts.Token);
      }

      public void Cancel()
      {
        m_cts?.Cancel();
      }

      internal bool Cancelled()
      {
        if (m_token.IsCancellationRequested)
              return true;
        if (m_cts?.IsCancellationRequested == true)
          return true;
        return false;
      }

      /// <summary>
      /// Locks the RequestData and then tp, the same order CallbackWrite uses under tp. It does
      /// nothing once resetResponse has cleared m_tp.
      /// </summary>
      public void sendLocked(HttpStatusCode status, string error)
      {
        lock (this)
        {
          if (m_tp == null)
            return;
          lock (m_tp)
            send(status, error);
        }
      }

      /// <summary>
      /// Delivers the response with the error text to the callback, disposes the response stream,
      /// then releases the attempt.
      /// </summary>
      public void send(HttpStatusCode status, string error)
      {
        if (m_response != null)
        {
          m_response.ErrorMessage = error;
          doCallback();
        }
        resetResponse();
      }

      private void doCallback()
      {
        if (m_callback != null)
        {
          m_callback(m_response);
          m_response.Stream.Dispose();
        }
      }

      /// <summary>
      /// Marks the response 100 percent, rewinds the stream after logging so the callback reads it
      /// from the start, then releases the attempt.
      /// </summary>
      public void done()
      {
        if (Cancelled())
          return;
        if (m_response != null)
        {
          m_response.PercentDone = 100;
          m_response.AdjustMemoryStream();
          m_response.Stream.Flush();
          m_response.Stream.Seek(0, SeekOrigin.Begin);
          m_response.Log();
          m_response.Stream.Seek(0, SeekOrigin.Begin);
          doCallback();
        }
        resetResponse();
      }

      /// <summary>
      /// Clearing m_response makes later replies see Finished. Cancelling m_cts lets the watchdog
      /// exit without a timeout.
      /// </summary>
      private void resetResponse()
      {
        lock (this)
        {
          m_response = null;

          try
          {
            m_message?.Dispose();
          }
          catch 
          { 
          }
          m_message = null;

          m_cts?.Cancel();
          m_cts = null;

          m_tp?.Dispose();
          m_tp = null;
        }
      }

      /// <summary>
      /// Captures the send arguments, resets progress and rewinds the response stream, marks this
      /// attempt finished, and tags the message with the retry header. After one second it calls
      /// SendAsync again, which creates a new RequestData.
      /// </summary>
      public void retrySendAsync()
      {
        Action a = null;
        if (Cancelled())
          return;
        if (m_response != null)
        {
          RcpHttpClient clinet  = m_client;
          AdvHttpClient.Response callback = m_callback;
          AdvHttpClientResponse response = m_response;
          CancellationToken token = m_token;
          HttpRequestMessage message = m_message;

          m_response.BytesTransmitted = 0;
          m_response.PercentDone = 0;
          m_response.Stream?.Seek(0, SeekOrigin.Begin);
          a = () => clinet.SendAsync(message, callback, response, token);
         }

        m_response = null;
        if (m_message != null)
          m_message.Headers.Add(retryHeader, "true");
        if (a != null)
          Task.Delay(1000).ContinueWith(t => a());
      }

      /// <summary>
      /// Writes fail when the request is cancelled or TransferAllowed rejects the count. With an
      /// unknown length, the divisor is twice the bytes received, so the percentage stays at 50.
      /// With a known length, 300 of 1200 bytes gives 25. Progress is reported only below 100.
      /// </summary>
      public bool tryWrite(byte[] buffer, int offset, int count, out string error)
      {
        int responseLen = responseLength;
        error = null;

        if (Cancelled())
        {
          error = new OperationCanceledException().Message;
          return false;
        }

        if (m_response != null)
        {
          if (!m_response.TransferAllowed(count))
          {
            error = PayloadTooLarge;
            return false;
          }
          try
          {
            m_response.Stream?.Write(buffer, offset, count);
          }
          catch (Exception ex)
          {
            error = ex.Message;
            return false;
          }
          m_response.BytesTransmitted += count;
          if (responseLen < 0)
            responseLen = (int)m_response.BytesTransmitted * 2;

          m_response.PercentDone = (int)((long)m_response.BytesTransmitted * 100 / responseLen);
          if (m_response.PercentDone < 100)
            m_callback?.Invoke(m_response);
        }
        return true;
      }
    }

    /// <summary>
    /// Present only in request.Headers, never on the wire. It marks a second attempt so that a
    /// repeated failure ends with 503 instead of another retry.
    /// </summary>
    private const string retryHeader = "btcm-retry";
    private const int undefinedContentLength = -1;
  }
}
