/*
 * Lets the user assign JPEG banner images to slots 1 to 10 in a two-tree dialog, uploads the
 * assigned images to the device one at a time over HTTP, and then writes the list of slot IDs.
 * Loading reads the ID list first. OnValuesLoaded then calls DownloadBanners, and
 * OnBannersDownloaded rebuilds the thumbnails in InitGUI. Edit fills the left tree from the image
 * folder and the right tree with ten slot nodes. The drag-drop and key handlers rewrite those
 * nodes, and on OK the set slots replace m_valueCollection.Banners. SaveValues starts an upload
 * chain that runs through UploadTask_operationFinished, using m_uploaddBannerIDs as a queue whose
 * head is the transfer in flight; only after the last upload succeeds is the ID array written.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Controls;
using static Britetec.VidosLite.ConfigManager.Controls.DoubleTreeEditor;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmBannerBanners : CmBannerBase
    {
        /// <summary>
        /// Shared by all instances and built once, on the first GetClassInfo call.
        /// </summary>
        protected static ClassInfo m_classInfo = null;

        /// <summary>
        /// Holds a dialog only while Edit is running; the editor handlers return early when it is
        /// null.
        /// </summary>
        private DoubleTreeEditorDialog m_editDlg;

        /// <summary>
        /// One transfer task is reused for every banner in a single save; UploadBanners sets it and
        /// ClearUploadTask drops it.
        /// </summary>
        private HttpNetworkDataTransferTask m_uploadTask;

        /// <summary>
        /// Queue of slot IDs still to upload, whose first entry is the transfer currently running;
        /// it also serves as the lock object for the upload state.
        /// </summary>
        private List<ushort> m_uploaddBannerIDs = new List<ushort>();

        /// <summary>
        /// Static, so every instance in the process shares the chosen folder; Edit reads it lazily
        /// from the app config and Editor_buttonClick writes it back.
        /// </summary>
        private static string m_imagePath = "";

        #region Event Handler
        /// <summary>
        /// Changes are ignored until InitGUI has finished, so values set while the controls are
        /// being built never open the dialog.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            if (!m_guiInitialized)
                return;
            base.OnValueChanged(iDynControl);
            CmTarget path = ControlManagerTools.Parse(iDynControl);
            if (path.Name == "Edit")
            {
                // Clears the flag on the Edit control itself; the real change is recorded by
                // SetValueChanged inside Edit, and only after the user confirms.
                iDynControl.IsValueChanged = false;
                Edit();
            }

        }
        #endregion EventHandler

        #region Properties

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }


        #endregion Properties

        #region Methods

        /// <summary>
        /// Both factories ignore their arguments and return a fresh, empty control.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmBannerBanners();
        }
        public static IDynControl CreateDynControlParams()
        {
            return new CmBannerBanners();
        }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmbannerbanners");
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                m_classInfo.createControl = CreateDynControl;
                // The same factory serves both the desktop and the web variant.
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        public override void LoadValues()
        {
            var opCodes = new List<KeyValuePair<OpCode, UInt16>>();

            // Only the list of slot IDs is read here; the images themselves arrive later through
            // DownloadBanners, called from OnValuesLoaded.
            opCodes.Add(new KeyValuePair<OpCode, ushort>(OpCode.Layout__CmBanner__LayoutBannerID_READ, 0x0));

            LoadValues(opCodes);
        }
        public override void SaveValues()
        {
            // Since Banner id is contained in array banner data, it is not necessary to set IDs
            if (m_valueCollection.Banners.Count == 0)
            {
                // With no banners, an empty ID array is written straight away, which leaves the
                // device with no slots; otherwise the write waits for the uploads.
                SaveValuesRcpp();
            }
            else
            {
                UploadBanners();
            }
        }
        private void UploadBanners()
        {
            // A banner qualifies for upload only if it has a local file name or raw image bytes.
            // Banners with neither are not uploaded, but their IDs are still written later,
            // because SaveValuesRcpp walks the whole collection.
            m_uploaddBannerIDs.Clear();
            foreach (var banner in m_valueCollection.Banners)
            {
                if (!string.IsNullOrEmpty(banner.Value.FileName) || banner.Value.ImageRaw != null)
                    m_uploaddBannerIDs.Add(banner.Key);
            }
            if (m_uploaddBannerIDs.Count > 0)
            {
                var taskOptions = new NetworkDataTransferOptions(NetworkDataTransferOptions.ModeEn.Upload);
                // A single task carries the whole sequence; its finished event advances the queue.
                m_uploadTask = new HttpNetworkDataTransferTask(taskOptions, m_device, "banner", false);
                m_uploadTask.operationFinished += UploadTask_operationFinished;
            }
            if (m_uploaddBannerIDs.Count > 0)
            {
                // Starts only the first upload. Each later one is started from
                // UploadTask_operationFinished, so only one transfer runs at a time.
                UploadBanner(m_uploaddBannerIDs.First());
            }
            else
            {
                SaveValuesRcpp();
            }
        }

        private void UploadBanner(UInt16 id)
        {
            Banner banner;

            if (!m_valueCollection.Banners.TryGetValue(id, out banner))
                return;

            m_uploadTask.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;
            // A new MimeInfo is built for each banner, so the headers of the previous upload are
            // not carried over.
            m_uploadTask.TransferOptions.MimeInfo = new MimeInfo();
            m_uploadTask.TransferOptions.MimeInfo.AddContentDisposition("name", "file");
            // The d2 format pads to two digits: slot 3 gives "Banner03.jpg", and slot 10 stays
            // "Banner10.jpg".
            m_uploadTask.TransferOptions.MimeInfo.AddContentDisposition("filename", "Banner" + String.Format("{0:d2}", id) + ".jpg");
            m_uploadTask.TransferOptions.MimeInfo.AddContentType("application/octet-stream");
            // A local file name takes precedence and is read from the m_imagePath folder;
            // otherwise the banner's raw bytes are sent.
            if (!string.IsNullOrEmpty(banner.FileName))
                m_uploadTask.TransferOptions.UploadFile = new TargetFile(banner.FileName, m_imagePath, -1, 0);
            else
                m_uploadTask.TransferOptions.UploadContent = banner.ImageRaw;
            m_uploadTask.Start();
        }
        private void SaveValuesRcpp()
        {
            m_reloadResourceView = true;
            List<RWValueContainer> values = new List<RWValueContainer>();

            // Two bytes per slot ID: slots 2, 5 and 7 give a 6-byte array, with each ID written at
            // offset 0, 2 and 4.
            byte[] banners = new byte[2 * m_valueCollection.Banners.Count];
            int bannerIdx = 0;
            foreach (var banner in m_valueCollection.Banners)
            {
                ConvertArray.FromUInt16(ref banners, bannerIdx, banner.Key);
                bannerIdx += 2;
            }

            // One write carries the complete ID list, so slots missing from the array are not kept
            // on the device.
            values.Add(new RWValueContainer(OpCode.Layout__CmBanner__LayoutBannerIDArray_WRITE, 0, banners, RcppDataType.None));

            SaveValues(values);
        }
        /// <summary>
        /// Without a device, nothing is built and m_guiInitialized stays false, so OnValueChanged
        /// keeps ignoring changes.
        /// </summary>
        protected override void InitGUI()
        {
            if (m_device == null)
                return;

            SuspendLayout();

            // InitGUI runs again after every download and every edit, and it subscribes the click
            // handler below. The old subscriptions are removed first; otherwise a single click
            // would open several viewers.
            foreach (var controlKV in m_registeredControlsByKey)
            {
                if (controlKV.Key.Contains(".BannerImage"))
                {
                    var pictureBox = controlKV.Value as DynPictureBox;
                    if (pictureBox != null)
                    {
                        pictureBox.clicked -= OnBannerImageClicked;
                    }
                }
            }

            // Generate valmap and remove superflous controls
            ValueMapCreator valueMapCreator = new ValueMapCreator();
            foreach (var banner in m_valueCollection.Banners)
            {
                valueMapCreator.Add(banner.Key.ToString());
            }

            // The value map is first cleared and then rebuilt from the current IDs; the rows of the
            // slots it does not hold are hidden.
            SetValmapControls("");

            SetValmapControls(valueMapCreator.Create(1));
            for (UInt16 id = 1; id <= MaxBannerCount; id++)
                SetControlVisibleByKey(new[] { ControlManagerTools.ComposeTarget(id, "ID"), ControlManagerTools.ComposeTarget(id, "BannerImage") }, valueMapCreator.KeyExists(id.ToString()));

            // Show Banners
            foreach (var banner in m_valueCollection.Banners)
            {
                // Each slot's ID and BannerImage child controls are addressed by the slot number;
                // OnBannerImageClicked later reads the number back from the picture box's
                // ControlID.
                String controlPath = ControlManagerTools.ComposeTarget(banner.Key, "ID");
                IDynControl control = GetSlave(controlPath);
                control.ValueString = banner.Key.ToString();

                controlPath = ControlManagerTools.ComposeTarget(banner.Key, "BannerImage");
                control = GetSlave(controlPath);
                if (control is DynPictureBox)
                {
                    DynPictureBox pictureBox = (DynPictureBox)control;
                    if (banner.Value != null && banner.Value.Image != null)
                    {
                        // The thumbnail is a resized copy fitted within 100 by 100, and the
                        // picture box takes its exact size.
                        var copy = new Bitmap(banner.Value.Image);
                        var image = CMImageConverter.Resize(copy, 100, 100);
                        copy.Dispose();
                        pictureBox.DControl.Width = image.Width;
                        pictureBox.DControl.Height = image.Height;
                        var oldImage = pictureBox.DControl.Image;
                        pictureBox.DControl.Image = image;
                        if (oldImage != null && oldImage != image)
                            oldImage.Dispose();
                        // Only boxes that actually show an image react to clicks.
                        pictureBox.clicked += OnBannerImageClicked;
                    }
                }
            }

            ResumeLayout();
            // Set last, so that changes raised while the controls were being filled are ignored by
            // OnValueChanged.
            m_guiInitialized = true;
        }

        /// <summary>
        /// Left-tree node for an available image, keyed and labelled by its file name, with the
        /// preview shown as a tooltip.
        /// </summary>
        private CNode CreateNodeTreeLeft(Banner banner)
        {
            CNode node = new CNode(banner.FileName, banner.FileName, null)
            {
                ToolTipTextHeader = banner.FileName,
                ToolTipBodyImage = banner.Image,
                Tag = new NodeInfo(false /* no "Set" status for available banners */, banner)
            };
            return node;
        }

        private CNode CreateNodeTreeRight(String id, bool isSet, Banner banner)
        {
            // The node ID is the slot number as text; the drag handler and Edit parse it back with
            // GuardedConvert.ToUInt16.
            CNode node = new CNode(id.ToString(), id, null);
            // Index 1 is "Check_green" and index 0 is "None_17x16", matching the SetImages call in
            // Edit.
            node.ImageIndex = isSet ? 1 : 0;

            if (banner != null && banner.Image != null)
            {
                node.ToolTipTextHeader = "ID " + id;
                node.ToolTipBodyImage = banner.Image;
            }

            node.Tag = new NodeInfo(isSet, banner);
            return node;
        }

        /// <summary>
        /// An empty path does nothing. A folder that cannot be listed is logged and leaves the tree
        /// untouched. Files that fail to load are logged and skipped.
        /// </summary>
        private void LoadImages(string path, DynTreeControl tree)
        {
            if (String.IsNullOrEmpty(path))
                return;

            FileInfo[] files;
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                files = dir.GetFiles("*.jpg");
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "Could not list banner images in '" + path + "': " + ex.Message);
                return;
            }
            var banners = new List<Banner>();
            foreach (var file in files)
            {
                try
                {
                    banners.Add(LoadBanner(file));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
                {
                    CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "Could not load banner image '" + file.FullName + "': " + ex.Message);
                }
            }
            // The tree is cleared only when at least one image loaded, so choosing a folder
            // without readable JPEGs keeps the previous list.
            if (banners.Count > 0)
            {
                tree.RemoveNodes();
                List<CNode> nodes = new List<CNode>();
                foreach (Banner banner in banners)
                {
                    nodes.Add(CreateNodeTreeLeft(banner));
                }
                tree.AddNodes(nodes, true);
            }
        }

        /// <summary>
        /// Returns a Banner holding an 800-pixel preview, a full-size copy and the file name. The
        /// copy is needed because the stream-backed bitmap and its stream are both disposed when
        /// the using blocks end.
        /// </summary>
        internal static Banner LoadBanner(FileInfo file)
        {
            using (FileStream fileStream = file.OpenRead())
            using (Bitmap bitmap = new Bitmap(fileStream))
            {
                // Original image
                Bitmap original = new Bitmap(bitmap);
                try
                {
                    // Return resized version first so that it can be properly
                    // disposed on errors
                    Banner res = new Banner(CMImageConverter.Resize(bitmap, 800, 800),
                                              original,
                                              file.Name);
                    // Ownership of the copy passes to the Banner. Nulling the local stops the
                    // finally block from disposing it, while an exception from Resize or the
                    // constructor still leads to its disposal.
                    original = null;
                    return res;
                }
                finally
                {
                    if (original != null)
                    {
                        original.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Opens a non-modal viewer scaled from the full-size image to at most 1200 pixels. Nothing
        /// happens for an empty slot or a banner without a preview image.
        /// </summary>
        private void ShowBanner(UInt16 id)
        {
            Banner banner = m_valueCollection.GetBanner(id);
            if (banner == null || banner.Image == null)
                return;

            var imageChooser = new ImageViewer(CMImageConverter.Resize(new Bitmap(banner.ImageFullSize), 1200, 1200)) { Text = tr("Banner") + " " + id.ToString() };
            imageChooser.Show();
        }

        #endregion Methods
        #region Additional Methods

        private void Edit()
        {
            // The folder is read from the app config only while no path has been chosen yet in
            // this process.
            if (String.IsNullOrEmpty(m_imagePath))
                m_imagePath = Britetec.VidosLite.Config.GetValue(Britetec.VidosLite.Config.ConfigFile.AppConfig, "/config/ConfigManager/Paths/CmBanner", "");

            var leftParams = new InitialParams(ControlCapabilitiesEn.EditableAndMoveable);
            leftParams.Buttons = new List<DlgButton>();
            leftParams.Buttons.Add(new DlgButton(tr("Image path..."), IconManager.GetImageFromIxdalinFont("\uE17D")));

            // The left tree can be edited and reordered; the right tree is built with the
            // CreateLabel capability.
            m_editDlg = new DoubleTreeEditorDialog(leftParams, new InitialParams(ControlCapabilitiesEn.CreateLabel));

            m_editDlg.Width = 1050;

            m_editDlg.Text = tr("Edit banners");
            m_editDlg.Editor.SplitContainer.SplitterDistance = 750;

            m_editDlg.Editor.LabelLeft.Text = tr("Available banners");
            m_editDlg.Editor.LabelRight.Text = tr("Allocated banners");

            m_editDlg.Editor.dragDropHandleNodes += Editor_dragDropHandleNodes;
            m_editDlg.Editor.treeKeyUp += Editor_treeKeyUp;
            m_editDlg.Editor.buttonClick += Editor_buttonClick;
            // OK stays disabled until a drop or a key press in either tree enables it.
            m_editDlg.ButtonOK.Enabled = false;

            m_editDlg.Editor.TreeControlLeft.TreeView.MultiSelect = true;
            m_editDlg.Editor.TreeControlLeft.AllowDrop = true;
            m_editDlg.Editor.TreeControlLeft.DragDropEnabled = false;
            // Images cannot be dropped back into the list of available files.
            m_editDlg.Editor.TreeControlLeft.NoDropToOwnTree = true;
            m_editDlg.Editor.TreeControlLeft.NoDropToChildNodes = true;
            m_editDlg.Editor.TreeControlLeft.ToolTipEnabled = true;
            List<KeyValuePair<String, Int32>> headerCols = new List<KeyValuePair<String, Int32>>();
            headerCols.Add(new KeyValuePair<String, Int32>(tr("Name"), 700));
            m_editDlg.Editor.TreeControlLeft.AddColumnHeads(headerCols);

            LoadImages(m_imagePath, m_editDlg.Editor.TreeControlLeft);

            m_editDlg.Editor.TreeControlRight.TreeView.MultiSelect = true;
            m_editDlg.Editor.TreeControlRight.AllowDrop = true;
            m_editDlg.Editor.TreeControlRight.DragDropEnabled = false;
            m_editDlg.Editor.TreeControlRight.NoDropToChildNodes = true;
            m_editDlg.Editor.TreeControlRight.ToolTipEnabled = true;
            headerCols.Clear();
            headerCols.Add(new KeyValuePair<String, Int32>(tr("ID"), 200));
            m_editDlg.Editor.TreeControlRight.AddColumnHeads(headerCols);
            m_editDlg.Editor.TreeControlRight.SetImages(new String[] { "None_17x16", "Check_green" });
            List<CNode> nodes = new List<CNode>();

            // The right tree always holds exactly ten slots, 1 to 10, each marked as set when the
            // collection has a banner for that ID.
            for (UInt16 id = 1; id <= 10; id++)
            {
                Banner banner = m_valueCollection.GetBanner(id);
                nodes.Add(CreateNodeTreeRight((id.ToString()), banner != null, banner));
            }

            m_editDlg.Editor.TreeControlRight.AddNodes(nodes, true);

            List<CNode> nodesOutput = null;
            if (m_editDlg.ShowDialog() == DialogResult.OK)
            {
                // The nodes are read before Dispose; after a cancel, nodesOutput stays null and
                // the collection is left unchanged.
                nodesOutput = m_editDlg.Editor.TreeControlRight.GetNodes();
            }

            m_editDlg.Dispose();
            m_editDlg = null;

            if (nodesOutput == null)
                return;

            m_valueCollection.Banners.Clear();
            // Only set slots are kept, and the SortedList puts them in ascending ID order before
            // they are copied into the cleared collection.
            SortedList<UInt16, Banner> banners = new SortedList<UInt16, Banner>();
            foreach (var node in nodesOutput)
            {
                NodeInfo nodeInfo = (NodeInfo)node.Tag;
                if (nodeInfo.IsSet)
                {
                    banners.Add(GuardedConvert.ToUInt16(node.ID, 10), nodeInfo.Banner);
                }
            }
            foreach (var KV in banners)
            {
                    m_valueCollection.Banners.Add(KV.Key, KV.Value);
            }
            // Refreshes the thumbnails and marks the control as changed; the upload itself happens
            // later, in SaveValues.
            InitGUI();
            SetValueChanged();
        }

        /// <summary>
        /// Decides the fate of each dragged node and returns one result per node, which the editor
        /// applies to the trees.
        /// </summary>
        private List<DragDropHandleNodesResult> Editor_dragDropHandleNodes(DragDropHandleNodesEventArgs e)
        {
            if (m_editDlg == null)
                return null;

            m_editDlg.ButtonOK.Enabled = true;

            List<DragDropHandleNodesResult> results = new List<DragDropHandleNodesResult>();

            // -1 means the drop did not land on a node; such drops into the right tree are
            // ignored.
            int destinationNumber = -1;
            if (e.DestinationNode != null)
            {
                destinationNumber = GuardedConvert.ToUInt16(e.DestinationNode.ID, 10);
            }

            foreach (CNode node in e.SourceNodes)
            {
                DragDropHandleNodesResult result = new DragDropHandleNodesResult(node);
                results.Add(result);
                NodeInfo nodeInfo = (NodeInfo)node.Tag;

                if (e.DestinationTree.Name == "TreeControlRight")
                {
                    if (destinationNumber < 0)
                    {
                        result.Result = DragDropHandleNodesResult.ResultEn.Ignore;
                    }
                    else
                    {
                        CNode destNode = e.DestinationTree.GetNode(destinationNumber.ToString());

                        if (destNode == null)
                        {
                            result.Result = DragDropHandleNodesResult.ResultEn.Ignore;
                        }
                        else
                        {
                            // The target slot is replaced by a set node carrying the dragged
                            // node's banner.
                            result.NewDestinationNode = CreateNodeTreeRight(destinationNumber.ToString(), true, nodeInfo.Banner);
                            result.ReplaceDestinationNode = destNode;

                            // A move within the right tree empties the source slot. A drag from
                            // the left tree keeps its source node, so the same image can be
                            // assigned again.
                            if (e.SourceTree.Name == "TreeControlRight")
                            {
                                UInt16 sourceNumber = GuardedConvert.ToUInt16(node.ID, 10);
                                result.NewSourceNode = CreateNodeTreeRight(sourceNumber.ToString(), false, null);
                                result.ReplaceSourceNode = node;
                            }
                            else
                            {
                                result.RemoveSourceNode = false;
                            }

                            // Several dragged nodes fill consecutive slots: three images dropped
                            // on slot 4 land in 4, 5 and 6. Dropped on slot 9, the third finds no
                            // slot 11 and is ignored.
                            ++destinationNumber;
                        }
                    }
                }
                else
                {
                    // A drop into the left tree can only come from the right tree, because the
                    // left tree refuses its own drops; the source slot is replaced by an empty
                    // node with the same ID.
                    UInt16 sourceNumber = GuardedConvert.ToUInt16(node.ID, 10);

                    result.NewSourceNode = CreateNodeTreeRight(sourceNumber.ToString(), false, null);
                    result.ReplaceSourceNode = node;
                }
            }

            return results;
        }

        /// <summary>
        /// Any key press counts as an edit and enables OK; only Delete in the right tree changes
        /// the nodes.
        /// </summary>
        private void Editor_treeKeyUp(DoubleTreeEditor editor,
                                      DynTreeControl tree, KeyEventArgs e)
        {
            if (m_editDlg == null)
                return;

            // Something was edited
            m_editDlg.ButtonOK.Enabled = true;

            if (e.KeyCode != Keys.Delete || tree.Name != "TreeControlRight")
                return;

            foreach (CNode node in tree.GetSelectedNodes())
            {
                // Deleted slots are not removed. Each is replaced by an empty node with the same
                // ID, so all ten slots remain.
                CNode newNode = CreateNodeTreeRight(node.ID, false, null);
                tree.ReplaceNode(node, newNode);
            }
        }

        /// <summary>
        /// The editor has a single button, the image-path button, so buttonID is not checked. A
        /// confirmed folder is stored in the app config and reloads the tree that raised the click.
        /// </summary>
        private void Editor_buttonClick(DoubleTreeEditor editor,
                                        DynTreeControl tree, string buttonID)
        {
            var fbd = new FolderBrowserDialog();
            fbd.Description = tr("Select directory:");
            if (!String.IsNullOrEmpty(m_imagePath))
            {
                fbd.SelectedPath = m_imagePath;
            }
            else
            {
                fbd.SelectedPath = "c:\\";
            }

            // Show the FolderBrowserDialog
            DialogResult result = fbd.ShowDialog();
            if (result == DialogResult.OK)
            {
                m_imagePath = fbd.SelectedPath;
                Britetec.VidosLite.Config.SetValue(Britetec.VidosLite.Config.ConfigFile.AppConfig, "/config/ConfigManager/Paths/CmBanner", m_imagePath);
                LoadImages(m_imagePath, tree);
            }
            fbd.Dispose();
        }

        /// <summary>
        /// Called once per finished transfer, possibly off the UI thread; the work is marshalled to
        /// Info.Sync. A frozen control ignores the result, and this is checked both before and
        /// after marshalling.
        /// </summary>
        private void UploadTask_operationFinished(string urlID, NetworkDataTransferDialog.StateEn state, object Tag, string errorMessage, MemoryStream stream)
        {
            if (State == ControlState.Freeze)
                return;

            Action action = () =>
            {
                if (State == ControlState.Freeze)
                    return;

                switch (state)
                {
                    case NetworkDataTransferDialog.StateEn.Done:
                        lock (m_uploaddBannerIDs)
                        {
                            // The head of the queue is the banner that just finished, so removing
                            // it leaves the next one in front.
                            m_uploaddBannerIDs.RemoveAt(0);
                            if (m_uploaddBannerIDs.Count > 0)
                            {
                                UploadBanner(m_uploaddBannerIDs.First());
                            }
                            else
                            {
                                // The task is released and the ID array written only after the
                                // last upload succeeds.
                                ClearUploadTask();
                                SaveValuesRcpp();
                            }
                        }
                        break;
                    case NetworkDataTransferDialog.StateEn.Abort:
                    case NetworkDataTransferDialog.StateEn.Error:
                        lock (m_uploaddBannerIDs)
                        {
                            // On abort or error, the remaining queue is dropped and the ID array
                            // is never written; the error text is shown instead.
                            ClearUploadTask();
                        }
                        string text = tr("Error upload banner");
                        if (!String.IsNullOrEmpty(errorMessage))
                        {
                            text += "\r\n" + errorMessage;
                        }
                        AddErrorMessage(text);
                        break;
                }
            };

            if (Info.Sync.InvokeRequired)
            {
                Info.Sync.BeginInvoke(action, null);
            }
            else
            {
                action();
            }
        }
        /// <summary>
        /// Unsubscribing before dropping the reference stops the old task from calling back into
        /// this control.
        /// </summary>
        private void ClearUploadTask()
        {
            lock (m_uploaddBannerIDs)
            {
                m_uploaddBannerIDs.Clear();
                if (m_uploadTask != null)
                {
                    m_uploadTask.operationFinished -= UploadTask_operationFinished;
                    m_uploadTask = null;
                }
            }
        }

        protected override void OnValuesLoaded()
        {
            base.OnValuesLoaded();
            // Once the ID list has arrived, the images are fetched, and OnBannersDownloaded then
            // rebuilds the GUI.
            DownloadBanners();
        }

        protected override void OnBannersDownloaded()
        {
            InitGUI();
        }

        private void OnBannerImageClicked(IDynControl control, Keys keys)
        {
            String[] parts = control.Info.ControlID.Split(new char[] { '/' });
            // The ControlID must have exactly two '/'-separated parts, the first being the slot
            // number; any other shape is ignored.
            if (parts.Length != 2)
                return;
            ShowBanner(GuardedConvert.ToUInt16(parts[0], 10));
        }

        /// <summary>
        /// Tag object on tree nodes. IsSet says whether a right-tree slot holds a banner, and Edit
        /// keeps only the nodes where it is true.
        /// </summary>
        public class NodeInfo
        {
            public NodeInfo(bool isSet, CmBannerBase.Banner banner)
            {
                this.IsSet = isSet;
                this.Banner = banner;
            }

            public bool IsSet;
            public CmBannerBase.Banner Banner;
        }

        #endregion Additional Methods
    }
}
