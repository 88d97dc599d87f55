/*
 * Holds the settings for one transfer: direction, URL path, timeout, headers, MIME info, the file
 * or bytes to upload, the download target and a start message. The dialog keeps one template and
 * copies it for each device through the copy constructor before creating that device's task.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer
{
    public class NetworkDataTransferOptions
    {
        #region Con-/Destructors
        public NetworkDataTransferOptions(TimeSpan timout)
        {
            Timeout = timout;
        }
        /// <summary>
        /// Timeout keeps its 10 s field default here.
        /// </summary>
        public NetworkDataTransferOptions(ModeEn mode)
        {
            Mode = mode;
        }

        /// <summary>
        /// Copies every field except UseNetClient. HeaderOptions gets a new list, so adding headers
        /// to a copy leaves the template's list unchanged. Writing the backing fields directly
        /// keeps both upload sources, even though the property setters would keep only one.
        /// </summary>
        public NetworkDataTransferOptions(NetworkDataTransferOptions options)
        {
            Mode = options.Mode;
            MimeInfo = options.MimeInfo;
            if (options.HeaderOptions != null)
            {
                HeaderOptions = new List<StringPairObject>(options.HeaderOptions.ToArray());
            }
            UrlPath = options.UrlPath;
            m_uploadFile = options.UploadFile;
            m_uploadContent = options.UploadContent;
            DownloadFile = options.DownloadFile;
            MsgOnStart = options.MsgOnStart;
            Timeout = options.Timeout;
            UpdateMimeInfo = options.UpdateMimeInfo;
            Tag = options.Tag;
        }
        #endregion
        #region Enumerations
        public enum FileNameStyleEn { Original, UrlId_FileName }
        public enum ModeEn { Download, Upload }
        #endregion
        #region Properties
        /// <summary>
        /// Setting either upload source clears the other, so an upload set through these properties
        /// has a file or bytes, never both.
        /// </summary>
        public TargetFile UploadFile { get => m_uploadFile; set { m_uploadFile = value; m_uploadContent = null; } }
        public byte[] UploadContent { get => m_uploadContent; set { m_uploadContent = value; m_uploadFile = null; } }
        public object Tag { get; set; }
        #endregion
        #region Fields
        public ModeEn Mode;
        public string UrlPath = "";
        public TimeSpan Timeout = new TimeSpan(0, 0, 10);
        public bool UseNetClient;
        public MimeInfo MimeInfo;
        public List<StringPairObject> HeaderOptions;
        public TargetFile m_uploadFile;
        public byte[] m_uploadContent;
        public TargetFile DownloadFile;
        public string MsgOnStart;

        /// <summary>
        /// lambda(MimeInfo, Device)
        /// </summary>
        public Action<MimeInfo, IDevice> UpdateMimeInfo;

        #endregion
    }
}
