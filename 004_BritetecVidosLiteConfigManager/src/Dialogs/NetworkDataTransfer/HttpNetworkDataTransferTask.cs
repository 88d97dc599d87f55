/*
 * Transfer task that uploads a file or bytes to one device, or downloads from it, over HTTP. The
 * request path is the options' UrlPath on the device's HTTP address; uploads go as a plain body,
 * or as one multipart part when MimeInfo is set. Progress, the final state and (for downloads
 * into memory) the received bytes are reported through the base class events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer
{
    /// <summary>
    /// Start builds a new client and fires the request. OnResponse is the client's callback for
    /// both progress steps and completion. Finish closes any download file and raises the status
    /// and finished events.
    /// </summary>
    public class HttpNetworkDataTransferTask : NetworkDataTransferTask
    {
        private readonly IDevice m_device;
        private readonly bool m_useNetClient;
        /// <summary>
        /// Replaced on each Start, so a task can be started again.
        /// </summary>
        private AdvHttpClient m_httpClient;
        private CancellationTokenSource m_cancel;
        /// <summary>
        /// Open only while a download into a file runs. It stays null for uploads and for downloads
        /// kept in memory.
        /// </summary>
        private FileStream m_downloadStream;

        public HttpNetworkDataTransferTask(NetworkDataTransferOptions transferOptions, IDevice device, string name, bool useNetClient)
            : base(transferOptions, device.URL, name)
        {
            m_device = device;
            m_useNetClient = useNetClient;
        }

        public override void Start()
        {
            base.Start();
            m_cancel = new CancellationTokenSource();
            try
            {
                // Disposes the client of an earlier Start before the new one takes its place.
                m_httpClient?.Dispose();
                m_httpClient = new AdvHttpClient(m_device, m_useNetClient);
                // The cast truncates to whole seconds: a 90.7 s timeout becomes 90.
                m_httpClient.Timeout = (int)m_transferOptions.Timeout.TotalSeconds;
                if (m_transferOptions.HeaderOptions != null)
                {
                    foreach (var header in m_transferOptions.HeaderOptions)
                        m_httpClient.Headers.Add(header.Name, header.Value);
                }
                // Leaves exactly one leading slash: "cgi/x", "/cgi/x" and "//cgi/x" all give
                // "/cgi/x", and a null UrlPath gives "/".
                string requestUri = "/" + (m_transferOptions.UrlPath ?? "").TrimStart('/');
                State = NetworkDataTransferDialog.StateEn.Transfering;
                if (m_transferOptions.Mode == NetworkDataTransferOptions.ModeEn.Download)
                {
                    // each device's download goes to its own file: the device's name (the characters a file name may not
                    // hold written as %XX), '_' and the file name
                    m_downloadStream = m_transferOptions.DownloadFile != null
                        ? new FileStream(new TargetFile(Utility.FileTools.EncodeIllegalChars(m_device.Name) + "_" + m_transferOptions.DownloadFile.FileName, m_transferOptions.DownloadFile.FolderPath).FullPath, FileMode.Create, FileAccess.ReadWrite)
                        : null;
                    m_httpClient.GetAsync(requestUri, OnResponse, this, m_downloadStream, m_cancel.Token);
                }
                else
                {
                    AdvStreamContent content = CreateUploadContent();
                    // Upload progress in percent: 512 of 2048 bytes sent gives 25. A total of 0
                    // reports 0 and avoids dividing by zero.
                    content.Progress = (sent, total) => SenTransferProgressChanged(total > 0 ? (int)(sent * 100 / total) : 0, sent);
                    m_httpClient.SendAsync(requestUri, content, OnResponse, this, null, m_cancel.Token);
                }
            }
            catch (Exception ex)
            {
                // A failure while setting up, such as a file that cannot be created, ends the task
                // in Error with the exception's message, and no request is sent.
                Finish(NetworkDataTransferDialog.StateEn.Error, ex.Message, null);
            }
        }

        /// <summary>
        /// A file to upload takes precedence over UploadContent, and with neither the body is
        /// empty. Without MimeInfo the body is raw application/octet-stream; with it, the data
        /// becomes a single multipart part.
        /// </summary>
        private AdvStreamContent CreateUploadContent()
        {
            TargetFile file = m_transferOptions.UploadFile;
            byte[] bytes = m_transferOptions.UploadContent ?? new byte[0];
            MimeInfo mime = m_transferOptions.MimeInfo;
            if (mime == null)
            {
                return file != null ? new AdvStreamContent(file.FullPath, "application/octet-stream") : new AdvStreamContent(bytes, "application/octet-stream");
            }
            AdvMultiPartContent part = file != null
                ? (AdvMultiPartContent)new AdvMultiPartContentFile(file.FullPath, mime.GetContentDispositions(), mime.GetContentTypes())
                : new AdvMultiPartContentMemory(bytes, mime.GetContentDispositions(), mime.GetContentTypes());
            return new AdvStreamContent(new List<AdvMultiPartContent> { part }, null);
        }

        private void OnResponse(AdvHttpClientResponse r)
        {
            // Once the state is Canceled, late callbacks are dropped, so no further progress or
            // finish is reported.
            if (State == NetworkDataTransferDialog.StateEn.Canceled)
                return;
            if (!r.Completed)
            {
                SenTransferProgressChanged(r.PercentDone, r.BytesTransmitted);
                return;
            }
            string error = r.ErrorMessage;
            // A transport error message comes first; otherwise a non-success status becomes its
            // code and reason, for example "404 Not Found".
            if (string.IsNullOrEmpty(error) && r.HttpResponseMessage != null && !r.HttpResponseMessage.IsSuccessStatusCode)
            {
                error = ((int)r.HttpResponseMessage.StatusCode) + " " + r.HttpResponseMessage.ReasonPhrase;
            }
            if (!string.IsNullOrEmpty(error))
            {
                Finish(NetworkDataTransferDialog.StateEn.Error, error, null);
                return;
            }
            // This must be worked out before Finish, because Finish sets m_downloadStream to null.
            bool inMemory = m_downloadStream == null && m_transferOptions.Mode == NetworkDataTransferOptions.ModeEn.Download;
            // the whole transfer is done (the HTTP tunnel of RCP+ sends the body at once and reports no steps)
            SenTransferProgressChanged(100, r.BytesTransmitted);
            // A download kept in memory, or a task with ProvideByteContentOnFinishedEvent set,
            // hands a copy of the body to the listeners; a download into a file hands null.
            Finish(NetworkDataTransferDialog.StateEn.Done, null, inMemory || ProvideByteContentOnFinishedEvent ? r.GetStreamCopy() : null);
        }

        private void Finish(NetworkDataTransferDialog.StateEn state, string error, MemoryStream stream)
        {
            // The file is closed before the events are raised, so listeners find it complete.
            m_downloadStream?.Dispose();
            m_downloadStream = null;
            State = state;
            SendStatusChanged(error ?? Translator.Translate("NetworkDataTransferTask", "Done"));
            SendOperationFinished(state, error, stream);
        }

        public override void Cancel()
        {
            base.Cancel();
            // Cancelling the token stops the pending request; callbacks that still arrive are
            // dropped by the check in OnResponse.
            m_cancel?.Cancel();
        }

        public override void Dispose()
        {
            // Cancels any outstanding request before the client and the file are disposed.
            m_cancel?.Cancel();
            m_httpClient?.Dispose();
            m_downloadStream?.Dispose();
        }
    }
}
