/*
 * Reads one selected device's banner ID list and banner salvo settings by RCP+ requests, keeps the
 * replies in a shared value collection, and writes values back in the same way. Derived panels
 * start a load and get each reply through AddValue. They then call DownloadBanners, which fetches
 * each banner's JPEG over HTTP with Basic authentication. The downloads run one after another
 * through a single reused task and a queue of IDs. Completion events are run on the synchronizing
 * object's thread and are ignored while the control is frozen.
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{

    public class CmBannerBase: DynControlManager<object>
    {
        #region Consts
        /// <summary>
        /// Looks up the text under the "CmBannerBase" context, so derived panels share this class's
        /// translation entries.
        /// </summary>
        protected static string tr(string text) { return Translator.Translate("CmBannerBase", text); }

        public class CIDs
        {
            public const string ID = "ID";
            public const string BannerImage = "BannerImage";
            public const string Duration = "Duration";
            public const string Salvos = "Salvos";
            public const string Line = "Line";
            public const string Position = "Position";
            public const string BannerSalvoID = "BannerSalvoID";
            public const string Add = "Add";
            public const string Remove = "Remove";
            public const string Edit = "Edit";
        }
        protected const ushort MaxBannerCount = 10;
        #endregion

        #region Variables

        /// <summary>
        /// Holds the parsed replies from AddValue and the downloaded images, and is emptied by
        /// Reset at the start of each single-device load.
        /// </summary>
        protected ValueCollection m_valueCollection = new ValueCollection();
        protected ChangedControlsCollection m_changedControls = new ChangedControlsCollection();
        protected IDevice m_device;
        /// <summary>
        /// When set, the next completed save reloads the resource view once and then clears the
        /// flag.
        /// </summary>
        protected bool m_reloadResourceView;
        protected bool m_guiInitialized;
        /// <summary>
        /// Queue of banner IDs still to download, where index 0 is the one in progress; it is also
        /// the lock object for the queue and the task.
        /// </summary>
        private List<ushort> m_downloadBannerIDs = new List<ushort>();
        /// <summary>
        /// One task serves every banner in the queue; ClearDownloadTask unsubscribes and drops it.
        /// </summary>
        private HttpNetworkDataTransferTask m_downloadTask;
        #endregion

        #region Constructor
        public CmBannerBase() : base()
        {
            m_control = new object();
        }
        #endregion

        #region Utility Functions

        /// <summary>
        /// Sends valueMap to the first attribute named "valuemap" registered under
        /// "ValmapControls"; if that key is not registered, nothing changes.
        /// </summary>
        protected void SetValmapControls(string valueMap)
        {
            var valmapControls = new List<AttributeInfo>();
            //Update der Valmaps
            if (m_registredAttibutesByKey.TryGetValue("ValmapControls", out valmapControls))
            {
                foreach (var valmapControl in valmapControls)
                {
                    if (valmapControl.AttributeName == "valuemap")
                    {
                        valmapControl.TargetIDynControl.SetAttribute(valmapControl.AttributeName, valueMap);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Issues one read per opcode and number-descriptor pair, and the replies arrive through
        /// AddValue. With no device or more than one selected device it returns before Reset, so
        /// the earlier values stay in place.
        /// </summary>
        protected void LoadValues(List<KeyValuePair<OpCode, ushort>> commands)
        {
            //Only single selection is supported
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null || Info.IDynParentControl.IResourceView.Targets.Devices.Count() != 1)
                return;


            // Clearing first matters because AddValue fills the banner dictionary with Add, which
            // throws on an ID that is already present.
            Reset();
            BeginLoad(0);
            m_device = Info.IDynParentControl.IResourceView.Targets.Devices.First();

            if (m_device == null)
                return;

            foreach (var command in commands)
            {
                // Counts each request before it is sent, so the count already covers every read
                // when EndLoad runs.
                ++m_requestCount;
                m_device.ReadDeviceValue(command.Key, command.Value, GetValueOptions(null));
            }
            EndLoad();
        }

        /// <summary>
        /// Needs m_device from an earlier load; it returns silently otherwise, and each read passes
        /// a value and data type along with the opcode.
        /// </summary>
        protected void LoadValues(List<RWValueContainer> values)
        {
            if (m_device == null)
                return;

            BeginLoad(0);

            // load config
            foreach (var value in values)
            {
                ++m_requestCount;
                m_device.ReadDeviceValue(value.OpCode, value.NumDesc, value.Value, value.DataType, GetValueOptions(null));
            }
            EndLoad();
        }

        /// <summary>
        /// Writes each container's value with its opcode and number descriptor; without a loaded
        /// device nothing is written.
        /// </summary>
        protected void SaveValues(List<RWValueContainer> values)
        {
            if (m_device == null)
                return;

            BeginSave();
            foreach (var value in values)
            {
                ++m_requestCount;
                m_device.WriteDeviceValue(value.OpCode, value.NumDesc, value.Value, GetValueOptions(null));
            }
            EndSave();
        }

        public override void Reset()
        {
            base.Reset();
            m_valueCollection.Clear();
            m_guiInitialized = false;
        }

        /// <summary>
        /// Splits the id into opcode and number descriptor and ignores calls without ValueOptions.
        /// Each of the three handled opcodes increments ReceivedCount even for a null reply, so
        /// that reply still counts as answered, while other opcodes are not counted.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            if (vo == null)
                return;

            var numDesc = RcpPlusValue.GetRcppNumDescr(id);
            var opcode = RcpPlusValue.GetOpCode(id);
            switch ((uint)opcode)
            {
                case (uint)OpCode.B_BannerIDArray:
                    if (val != null)
                    {
                        //Example : [00,01,00,02,00,03,00,04,00,05] ==> BannerIDs 1,2,3,4,5

                        var ids = (byte[])val;
                        // The array holds two bytes per ID; per the example above, [00,01,00,02]
                        // yields IDs 1 and 2. An odd length or a single byte discards the whole
                        // list.
                        if (ids != null && ids.Length > 1 && ids.Length % 2 == 0)
                        {
                            for (int i = 0; i < ids.Length; i += 2)
                                m_valueCollection.Banners.Add(ConvertArray.ToUInt16(ids, i), new Banner());
                        }
                    }
                    ReceivedCount++;
                    break;
                case (uint)OpCode.B_ConnectBannerSalvo:
                    if (val != null)
                    {
                        var salvos = (byte[])val;
                        if (salvos != null)
                            m_valueCollection.Salvos = new ConfBannerSalvos(salvos);
                    }
                    ReceivedCount++;
                    break;
                case (uint)OpCode.B_ConnectBannerSalvo2:
                    if (val != null)
                    {
                        var salvo = (byte[])val;
                        if (salvo != null)
                            m_valueCollection.ConnectBannerSalvo = new ConnectBannerSalvo(salvo);
                    }
                    ReceivedCount++;
                    break;
            }

            CheckReceiveStatus();
        }

        protected virtual void OnValuesReceived()
        {

        }

        protected virtual void OnBannersDownloaded()
        {

        }

        protected virtual void InitGUI()
        {

        }

        /// <summary>
        /// Zeroes the reply counter once a load finishes, so the next load counts from zero.
        /// </summary>
        protected override void OnValuesLoaded()
        {
            ReceivedCount = 0;
        }

        protected override void OnValuesSaved()
        {
            if (m_reloadResourceView)
            {
                m_reloadResourceView = false;
                ParentControl.Info.IDynParentControl.IResourceView.Reload();
            }
        }
        #endregion

        #region Utility
        /// <summary>
        /// Copies the current banner IDs into the queue, and sets a Basic authorization header on
        /// the device's HTTP client once for every download. It then builds the task for the first
        /// ID and starts it. With no banners it calls InitGUI directly, and OnBannersDownloaded is
        /// not called.
        /// </summary>
        protected void DownloadBanners()
        {
            ClearDownloadTask();

            foreach (var banner in m_valueCollection.Banners)
                m_downloadBannerIDs.Add(banner.Key);
            

            if (m_downloadBannerIDs.Count > 0)
            {
                var options = new NetworkDataTransferOptions(NetworkDataTransferOptions.ModeEn.Download);
                // The d2 format pads to two digits: ID 3 gives "Banner03.jpg" and ID 12 gives
                // "Banner12.jpg".
                options.UrlPath = string.Format("Banner{0:d2}.jpg", m_downloadBannerIDs[0]);

                var authHeader = Net.AuthHeader.BasicAuthHeader(m_device);
                m_device.HttpClient.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(authHeader.Scheme, authHeader.Content.GetString());

                m_downloadTask = new HttpNetworkDataTransferTask(options, m_device, m_downloadBannerIDs[0].ToString(), false);
                m_downloadTask.Tag = m_downloadBannerIDs[0];
                m_downloadTask.operationFinished += DownloadTask_operationFinished;

                DownloadBanner();
                
              
            }
            else
                InitGUI();
        }

        /// <summary>
        /// Points the reused task at the head of the queue and starts it; the Done handler removes
        /// the head and calls this again, which chains the downloads.
        /// </summary>
        private void DownloadBanner()
        {
            if (m_downloadBannerIDs.Count == 0)
                return;

            m_downloadTask.TransferOptions.UrlPath = string.Format("Banner{0:d2}.jpg", m_downloadBannerIDs[0]);
            m_downloadTask.Name = m_downloadBannerIDs[0].ToString();
            m_downloadTask.Tag = m_downloadBannerIDs[0];
            m_downloadTask.Start();
        }

        private void DownloadTask_operationFinished(string urlID, NetworkDataTransferDialog.StateEn state, object tag, string errorMessage, System.IO.MemoryStream stream)
        {
            // The frozen state is checked here and again inside the action, because it may change
            // before the queued action runs.
            if (State == ControlState.Freeze)
                return;

            var raisingTask = m_downloadTask;

            Action invokeOperationFinished = () =>
            {
                if (State == ControlState.Freeze)
                    return;

                if (raisingTask == null || raisingTask != m_downloadTask)
                    return;

                switch (state)
                {
                    case NetworkDataTransferDialog.StateEn.Done:
                        var id = (ushort)tag;
                        Banner banner;
                        // An empty or missing stream, or an ID no longer in the dictionary, is
                        // reported as an error, but the queue still advances to the next banner.
                        if (stream == null || stream.Length == 0 || m_valueCollection.Banners.TryGetValue(id, out banner) == false)
                            AddErrorMessage(tr("Error download banner"));
                        else
                        {
                            if (stream != null)
                            {
                                // The raw bytes are stored before decoding, so ImageRaw is kept
                                // even when the Bitmap fails; decoding errors are swallowed and
                                // leave Image and ImageFullSize unset.
                                banner.ImageRaw = stream.ToArray();
                     
                                try
                                {
                                    banner.ImageFullSize = new Bitmap(stream);
                                    // The preview copy is made with CMImageConverter.Resize at 800
                                    // by 800 from the full-size bitmap.
                                    banner.Image = CMImageConverter.Resize(banner.ImageFullSize as Bitmap, 800, 800);
                                }
                                catch
                                {

                                }
                            }
                        }

                        lock (m_downloadBannerIDs)
                        {
                            // Drops the finished ID; the return leaves the action while the next
                            // download runs.
                            m_downloadBannerIDs.RemoveAt(0);

                            if (m_downloadBannerIDs.Count > 0)
                            {
                                DownloadBanner();
                                return;
                            }
                            else
                            {
                                // After the last banner the task is released before the hook runs,
                                // and any further GUI setup is left to the derived
                                // OnBannersDownloaded.
                                ClearDownloadTask();
                                OnBannersDownloaded();
                            }
                        }

                        break;
                    case NetworkDataTransferDialog.StateEn.NotAuthenticated:
                    case NetworkDataTransferDialog.StateEn.Error:
                        // An error or failed authentication empties the whole remaining queue, so
                        // OnBannersDownloaded is never called for this round.
                        lock (m_downloadBannerIDs)
                        {
                            ClearDownloadTask();
                        }

                        string strErrorMessage = tr("Error download banner");
                        if (!String.IsNullOrEmpty(errorMessage))
                        {
                            // For example, a server message is appended on a new line below the
                            // translated "Error download banner".
                            strErrorMessage += "\r\n" + errorMessage;
                        }

                        AddErrorMessage(strErrorMessage);
                        break;
                }
            };

            // Completion may be raised on another thread, so the handling runs through the
            // synchronizing object whenever Invoke is required.
            if (DeviceManager.SynchronizingObject.InvokeRequired)
                DeviceManager.SynchronizingObject.BeginInvoke(invokeOperationFinished, null);
            else
                invokeOperationFinished();
        }

        /// <summary>
        /// Unsubscribing means later events from the dropped task no longer reach the handler.
        /// </summary>
        private void ClearDownloadTask()
        {
            lock (m_downloadBannerIDs)
            {
                m_downloadBannerIDs.Clear();
                if (m_downloadTask != null)
                {
                    m_downloadTask.operationFinished -= DownloadTask_operationFinished;
                    m_downloadTask = null;
                }
            }
        }

        #endregion

        #region Classes

        /// <summary>
        /// Klasse zum Speichern der gelesenen Daten
        /// Für Configwrite dann nach bedarf anlegen
        /// </summary>
        public class ValueCollection : ValueCollectionBase
        {
            public ConfBannerSalvos Salvos { get; set; }
            public ConnectBannerSalvo ConnectBannerSalvo { get; set; }
            public Dictionary<ushort, Banner> Banners { get; set; } = new Dictionary<ushort, Banner>();

            /// <summary>
            /// ConnectBannerSalvo is reset here as well, so no value is kept across a Reset.
            /// </summary>
            public void Clear()
            {
                Banners.Clear();
                Salvos = null;
                ConnectBannerSalvo = null;
            }

            /// <summary>
            /// Returns null for an ID that is not in the list.
            /// </summary>
            public Banner GetBanner(ushort id)
            {
                Banner banner;
                if (Banners.TryGetValue(id, out banner))
                    return banner;

                return null;
            }
        }

        /// <summary>
        /// Describes one read or write request; the two-argument constructor leaves Value null and
        /// DataType None for plain reads.
        /// </summary>
        public class RWValueContainer
        {
            public OpCode OpCode;
            public ushort NumDesc;
            public object Value;
            public RcppDataType DataType = RcppDataType.None;

            public RWValueContainer(OpCode opCode, ushort numDesc)
            {
                OpCode = opCode;
                NumDesc = numDesc;
            }
            public RWValueContainer(OpCode opCode, ushort numDesc, object value, RcppDataType dataType = RcppDataType.None)
            {
                OpCode = opCode;
                NumDesc = numDesc;
                Value = value;
                DataType = dataType;
            }
        }

        /// <summary>
        /// Holds the downloaded bytes, the decoded full-size image and the preview copy of one
        /// banner.
        /// </summary>
        public class Banner
        {
            public byte[] ImageRaw;
            public Image Image;
            public Image ImageFullSize;
            public string FileName;

            public Banner()
            {
            }

            public Banner(Image image, Image imageFullSize, string fileName)
            {
                this.Image = image;
                this.ImageFullSize = imageFullSize;
                this.FileName = fileName;
            }
        }

        #endregion
    }
}
