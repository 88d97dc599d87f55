/*
 * Edits the list of banner sequences (salvos) in the shared value collection. Each row shows a
 * sequence ID and its cycle duration, and buttons add, remove or edit a sequence. LoadValues reads
 * banners and salvos from the device, OnValuesLoaded builds the rows through InitGUI, and
 * SaveValues writes the whole salvo list back. The first request for the drag-and-drop editor
 * starts a banner download instead of opening it. OnBannersDownloaded then starts a one-shot timer
 * whose tick opens the editor for the remembered ID, and later requests open it directly. All
 * edits change the shared salvo objects in place and call SetValueChanged so they can be saved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using MivoTra.VideoSystems.RcppNet.Abstractions;

using Britetec.VidosLite.ConfigManager.Collections;

using Britetec.VidosLite.ConfigManager.Controls;
using static Britetec.VidosLite.ConfigManager.Controls.DoubleTreeEditor;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Dialogs;

using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmBannerSalvo : CmBannerBase
    {
        #region
        /// <summary>
        /// The class information instance. Holds information about the
        /// extrinsic properties of a class to verify distributed servers.
        /// </summary>
        protected static ClassInfo m_classInfo;
        #endregion

        /// <summary>
        /// State of the one-time banner download. In this class it only moves from None to
        /// Downloading to Finished and is never reset.
        /// </summary>
        public enum DownloadBannerStateEn
        {
            None = 0,
            Downloading, 
            Finished
        }

        /// <summary>
        /// Upper bound for the IDs that Add hands out, so IDs run from 1 to 16 and at most 16
        /// sequences can exist.
        /// </summary>
        public const ushort MaxSalvoIDs = 16;

        /// <summary>
        /// Set by the drag handler when a drop shifts step positions in the right tree.
        /// Editor_dragDropDone renumbers the step column while it is set.
        /// </summary>
        private bool m_updateEditorRightTreeSteps;
        /// <summary>
        /// Non-null only while EditSalvo shows the dialog, so the drag handler can enable its OK
        /// button and ignores calls at any other time.
        /// </summary>
        private DoubleTreeEditorDialog m_editDlg;
        private DownloadBannerStateEn m_bannerState;
        /// <summary>
        /// Salvo ID whose editor should open once banners are downloaded. 0 means no request is
        /// pending, since Add never creates ID 0.
        /// </summary>
        private ushort m_editSalvoID;

        private const string DOWNLOAD_BANNERS_INFO_DLG = "DOWNLOAD_BANNERS_INFO_DLG";

        /// <summary>
        /// One-shot timer: OnBannersDownloaded starts it, and its first tick stops it and opens the
        /// pending editor.
        /// </summary>
        private Timer m_dlgTimer;

        #region Overrides
        /// <summary>
        /// Overridden OnValueChanged handling.
        /// </summary>
        /// <param name="iDynControl">Instance of dynamic control.</param>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // Events raised while InitGUI fills the controls are ignored, so loading values does
            // not mark the page as changed.
            if (!m_guiInitialized)
            {
                return;
            }
            // Call base method.
            base.OnValueChanged(iDynControl);
            // The target index is the salvo ID that InitGUI used when composing the row's control
            // names.
            CmTarget target = ControlManagerTools.Parse(iDynControl);
            switch (target.Name)
            {
                case "Add":
                    {
                        // Button presses reset IsValueChanged, so a click alone does not count as
                        // an edited value.
                        iDynControl.IsValueChanged = false;
                        Add();
                    } return;

                case "Remove":
                    {
                        iDynControl.IsValueChanged = false;
                        Remove((ushort)target.Index);
                    } return;

                case "Salvos":
                    {
                        iDynControl.IsValueChanged = false;
                        // Downloading has no case, so further clicks are ignored until the
                        // download has finished.
                        switch(m_bannerState)
                        {
                            case DownloadBannerStateEn.None:
                                {
                                    // The first click only remembers the ID and starts the
                                    // download. The editor opens later from the timer tick.
                                    m_bannerState = DownloadBannerStateEn.Downloading;
                                    m_editSalvoID = (ushort)target.Index;
                                    DownloadBanners();
                                    // This info dialog stays open until OnBannersDownloaded
                                    // removes it by the same key.
                                    FlyingInfoDialogManager.Add(DOWNLOAD_BANNERS_INFO_DLG, CmBannerBase.tr("Banner Sequences"), CmBannerBase.tr("Downloading banners..."), -1, FormStartPosition.CenterScreen);
                                } break;

                            case DownloadBannerStateEn.Finished:
                                {
                                    EditSalvo((ushort)target.Index);
                                } break;
                        }
                    } return;

                case "Edit":
                    {
                        iDynControl.IsValueChanged = false;
                        EditBannerSalvo((ushort)target.Index);
                    } return;

                // Any other control counts as an edit. Only Duration is stored back: for example,
                // text "10" in salvo 3's Duration row sets that salvo's CycleTime to 10.
                default:
                    {
                        SetValueChanged();
                        ConfBannerSalvo salvo = m_valueCollection.Salvos.GetSalvo((ushort)target.Index);
                        if (salvo != null)
                        {
                            if (target.Name == "Duration")
                            {
                                salvo.CycleTime = GuardedConvert.ToUInt16(iDynControl.ValueString, 10);
                            }
                        }
                    } return;
            } // switch (target.Name)
        }
        #endregion


        /// <summary>
        /// Getter method to return the class information.
        /// </summary>
        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }


        #region Constructor and Tools

        public CmBannerSalvo()
        {
            // The 500 ms interval sets the delay between the download finishing and the editor
            // opening.
            m_dlgTimer = new Timer();
            m_dlgTimer.Tick += new EventHandler(ProgressTimerEventProcessor);
            m_dlgTimer.Interval = 500;
        }

        /// <summary>
        /// This method is called through the reflection assembly search and registration.
        /// It will instantiate a class and initialize its class member.
        /// </summary>
        /// <param name="a">An Attributes instance.</param>
        /// <returns>CmBannerSalvo instance.</returns>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmBannerSalvo();
        }

        /// <summary>
        /// This method is called through the reflection assembly search and registration.
        /// It will instantiate a class and initialize its class member.
        /// </summary>
        /// <returns>CmBannerSalvo instance.</returns>
        public static IDynControl CreateDynControlParams()
        {
            // Due to the nature of this control, this method is equal to CreateDynControl.
            return new CmBannerSalvo();
        }

        /// <summary>
        /// Method to create a "trivial instance" , a "sample component". This instance doesn't
        /// load any real configuration but just the layout. This method exists once in any
        /// static class instance.
        /// </summary>
        /// <returns>The common class info instance of this static class instance.</returns>
        public static ClassInfo GetClassInfo()
        {
            // Created once on first use and shared by every instance through the static field.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmbannersalvo");
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }
        #endregion


        #region RCPP Interface read and write

        public override void LoadValues()
        {
            // Banners are read as well as salvos because Add picks a banner ID from them and the
            // editor lists them with their images.
            List<KeyValuePair<OpCode, ushort>> listItemsToRead = new List<KeyValuePair<OpCode, ushort>>();
            listItemsToRead.Add(new KeyValuePair<OpCode, ushort>(OpCode.ConfBanner, 0));
            listItemsToRead.Add(new KeyValuePair<OpCode, ushort>(OpCode.ConfBannerSalvo, 0));
            LoadValues(listItemsToRead);
        }

        public override void SaveValues()
        {
            m_reloadResourceView = true;
            List<RWValueContainer> listItemsToWrite = new List<RWValueContainer>();
            // The whole salvo collection is serialised into one container at index 0, so every
            // save sends all sequences, not only the changed ones.
            listItemsToWrite.Add(new RWValueContainer(OpCode.ConfBannerSalvoEntry, 0, m_valueCollection.Salvos.GetByteArray(), RcppDataType.None));
            SaveValues(listItemsToWrite);
        }

        /// <summary>
        /// In a left node, both the ID and the text are the banner ID, and the banner image is used
        /// as the tooltip.
        /// </summary>
        private CNode CreateNodeTreeLeft(ushort id, Image img)
        {
            // Tree left: columns = banner ID
            return new CNode(id.ToString(), id.ToString(), null)
            {
                ToolTipTextHeader = id.ToString(),
                ToolTipBodyImage = img
            };
        }

        /// <summary>
        /// The node ID stays the banner ID, which EditSalvo reads back on OK. Column 0 and Tag
        /// carry the 1-based step.
        /// </summary>
        private CNode CreateNodeTreeRight(int step, ushort id, Image img)
        {
            // Tree right: columns = step, banner ID
            return new CNode(id.ToString(), id.ToString(), null)
            {
                ColText = new SortedList<int, string>() { { 0, step.ToString() }, { 1, id.ToString() } },
                ToolTipTextHeader = "ID " + id.ToString(),
                ToolTipBodyImage = img,
                Tag = step
            };
        }
        #endregion

        #region GUI

        protected override void OnValuesLoaded()
        {
            base.OnValuesLoaded();

            InitGUI();
        }

        protected override void OnBannersDownloaded()
        {
            // Returns without changing state when no editor request is pending.
            if (m_editSalvoID == 0)
            {
                return;
            }

            m_bannerState = DownloadBannerStateEn.Finished;
            FlyingInfoDialogManager.Remove(DOWNLOAD_BANNERS_INFO_DLG);
            
            // The editor is not opened here. The timer's first tick opens it about 500 ms later,
            // after the info dialog has been removed.
            m_dlgTimer.Start();
        }

        protected override void InitGUI()
        {
            // One valmap entry per salvo ID makes the layout build one row per sequence, indexed
            // by that ID.
            ValueMapCreator multiSelectValmaps = new ValueMapCreator();
            foreach (ConfBannerSalvo salvo in m_valueCollection.Salvos.Items)
            {
                multiSelectValmaps.Add(salvo.BannerIdentiefer.ToString());
            }

            SuspendLayout();

            // set default valmaps
            SetValmapControls("");

            // now generate new valmaps
            SetValmapControls(multiSelectValmaps.Create(1));

            // load control values
            foreach (ConfBannerSalvo salvo in m_valueCollection.Salvos.Items)
            {
                // Rows are addressed by salvo ID, not by list position, matching the index that
                // OnValueChanged parses back.
                GetSlave(ControlManagerTools.ComposeTarget(salvo.BannerIdentiefer, "ID")).ValueString = salvo.BannerIdentiefer.ToString();
                GetSlave(ControlManagerTools.ComposeTarget(salvo.BannerIdentiefer, "Duration")).ValueString = salvo.CycleTime.ToString();
            }

            // The add button is disabled in case of no banners available.
            GetSlave("Add").AlwaysDisabled = m_valueCollection.Banners.Count == 0;

            ResumeLayout();

            // OnValueChanged only acts on events once this flag is set.
            m_guiInitialized = true;
        }
        #endregion

        #region Sequence Actions
        private void Add()
        {
            HashSet<ushort> inUseValues = new HashSet<ushort>();
            foreach (ConfBannerSalvo item in m_valueCollection.Salvos.Items)
            {
                inUseValues.Add(item.BannerIdentiefer);
            }

            ushort nextFreeVal = 0;
            // Looks for an unused ID between 1 and MaxSalvoIDs. When all 16 are taken, Add returns
            // without changing anything.
            if (!Ut.GetFirstFreeValue(ref nextFreeVal, inUseValues, 1, MaxSalvoIDs))
            {
                return;
            }

            // For the new salvo the banner 1 is the banner with the lowest id.
            ushort bannerID = 1;
            // Without banners, ID 1 is used. InitGUI disables the Add button in that case anyway.
            if (m_valueCollection.Banners.Count > 0)
            {
                bannerID = m_valueCollection.Banners.FirstOrDefault().Key;
            }

            m_valueCollection.Salvos.Items.Add(new ConfBannerSalvo(1, nextFreeVal, bannerID, 5));
            // Rebuilds the list ordered by ID so rows appear in ascending order. SortedList.Add
            // throws on a duplicate key, which the free-ID search rules out for the new entry.
            SortedList<ushort, ConfBannerSalvo> sortedList = new SortedList<ushort, ConfBannerSalvo>();
            foreach (ConfBannerSalvo item in m_valueCollection.Salvos.Items)
            {
                sortedList.Add(item.BannerIdentiefer, item);
            }

            m_valueCollection.Salvos.Items.Clear();
            foreach (KeyValuePair<ushort, ConfBannerSalvo> item in sortedList)
            {
                m_valueCollection.Salvos.Items.Add(item.Value);
            } // foreach (KeyValuePair<ushort, ConfBannerSalvo> item in sortedList)

            // Rebuilds the rows so the new sequence gets its own row before the page is marked
            // changed.
            InitGUI();
            SetValueChanged();
        }

        private void Remove(ushort id)
        {
            ConfBannerSalvo salvo = m_valueCollection.Salvos.GetSalvo(id);
            if (salvo == null)
            {
                return;
            }
            // Nothing changes unless the user confirms with Yes.
            if (TopMostMessageBox.Show(string.Format(CmBannerBase.tr("Do you want to remove sequence \"{0}\"?"), salvo.BannerIdentiefer), CmBannerBase.tr("Remove Sequence"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            m_valueCollection.Salvos.Remove(id);
            InitGUI();
            SetValueChanged();
        }

        private void EditBannerSalvo(ushort id)
        {
            ConfBannerSalvo salvo = m_valueCollection.Salvos.GetSalvo(id);
            if (salvo == null)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            // Joins the banner IDs with commas, so a salvo with banners 2, 5 and 7 is shown as
            // "2,5,7".
            foreach(ushort bannerID in salvo.BannerIDs)
            {
                if(sb.Length > 0)
                {
                    sb.Append(",");
                }
                sb.Append(bannerID.ToString());
            }

            TextViewer viewer = new TextViewer(sb.ToString(), 3, false, false);
            viewer.Width = 1000;
            viewer.Text = CmBannerBase.tr("Edit banner sequence");
            string val;

            // The viewer is disposed on both paths. Cancel leaves the salvo untouched.
            if (viewer.ShowDialog() == DialogResult.OK)
            {
                val = viewer.Value;
                viewer.Dispose();
            }
            else
            {
                viewer.Dispose();
                return;
            }

            // Parts that are not numbers after trimming spaces are dropped: "2, x,7" becomes 2 and
            // 7, and empty text clears the sequence.
            string[] bannerIDsStr = val.Split(",".ToCharArray());
            salvo.BannerIDs.Clear();
            foreach (string bannerIDStr in bannerIDsStr)
            {
                string id2 = bannerIDStr.Trim(' ');
                if (StringTools.IsNumber(id2))
                {
                    salvo.BannerIDs.Add(GuardedConvert.ToUInt16(id2, 10));
                }
            }

            SetValueChanged();
        }

        /// <summary>
        /// Opens a two-tree editor, with all banners on the left and this salvo's steps in order on
        /// the right. On OK, the salvo's BannerIDs are replaced by the right tree's node IDs in
        /// their displayed order, and Cancel leaves them unchanged.
        /// </summary>
        private void EditSalvo(ushort id)
        {
            ConfBannerSalvo salvo = m_valueCollection.Salvos.GetSalvo(id);
            if (salvo == null)
            {
                return;
            }

            m_editDlg = new DoubleTreeEditorDialog(
                new Controls.DoubleTreeEditor.InitialParams(ControlCapabilitiesEn.CreateLabel, null),
                new Controls.DoubleTreeEditor.InitialParams(ControlCapabilitiesEn.CreateLabel, null));
            m_editDlg.Width = 700;
            m_editDlg.Text = tr("Edit banner sequence");
            m_editDlg.Editor.SplitContainer.SplitterDistance = 300;

            m_editDlg.Editor.LabelLeft.Text = tr("Available banners");
            m_editDlg.Editor.LabelRight.Text = tr("Allocated banners");
            m_editDlg.Editor.dragDropHandleNodes += new Controls.DoubleTreeEditor.DragDropHandleNodesDelegate(Editor_dragDropHandleNodes);
            m_editDlg.Editor.dragDropDone += new Controls.DoubleTreeEditor.DragDropDoneDelegate(Editor_dragDropDone);
            
            // Disable the ok button. Source and destination of the drag and drop operation
            // must be enabled first to activate the ok button.
            m_editDlg.ButtonOK.Enabled = false;
            
            // Left tree:
            m_editDlg.Editor.TreeControlLeft.TreeView.MultiSelect = false;
            // drag drop support
            m_editDlg.Editor.TreeControlLeft.AllowDrop = true;
            m_editDlg.Editor.TreeControlLeft.DragDropEnabled = false;
            // The left tree only serves as a source: drops onto it from its own nodes are refused,
            // and drops onto child nodes are refused in both trees, so the lists stay flat.
            m_editDlg.Editor.TreeControlLeft.NoDropToOwnTree = true;
            m_editDlg.Editor.TreeControlLeft.NoDropToChildNodes = true;
            m_editDlg.Editor.TreeControlLeft.ToolTipEnabled = true;
            List<KeyValuePair<string, int>> columns = new List<KeyValuePair<string, int>>();
            columns.Add(new KeyValuePair<string, int>(CmBannerBase.tr("Banner ID"), 100));
            m_editDlg.Editor.TreeControlLeft.AddColumnHeads(columns);
            
            // Add all banners
            List<CNode> nodes = new List<CNode>();
            foreach(KeyValuePair<ushort, Banner> banner in m_valueCollection.Banners)
            {
                nodes.Add(CreateNodeTreeLeft(banner.Key, banner.Value.Image));
            }
            m_editDlg.Editor.TreeControlLeft.AddNodes(nodes, true);

            // Right tree:
            m_editDlg.Editor.TreeControlRight.TreeView.MultiSelect = true;

            // drag drop support
            m_editDlg.Editor.TreeControlRight.AllowDrop = true;
            m_editDlg.Editor.TreeControlRight.DragDropEnabled = false;
            m_editDlg.Editor.TreeControlRight.NoDropToChildNodes = true;
            m_editDlg.Editor.TreeControlRight.ToolTipEnabled = true;
            columns.Clear();
            columns.Add(new KeyValuePair<string, int>(CmBannerBase.tr("Step"), 100));
            columns.Add(new KeyValuePair<string, int>(CmBannerBase.tr("Banner ID"), 100));
            m_editDlg.Editor.TreeControlRight.AddColumnHeads(columns);
            
            // Add all banners of this salvo.
            nodes.Clear();
            // Steps are numbered from 1 in the order of BannerIDs.
            ushort step = 1;
            foreach (ushort bannerID in salvo.BannerIDs)
            {
                Banner banner;
                // A banner missing from the loaded collection still gets a node with its ID, just
                // without a tooltip image.
                m_valueCollection.Banners.TryGetValue(bannerID, out banner);

                nodes.Add(CreateNodeTreeRight(step, bannerID, banner != null ? banner.Image : null));
                step++;
            } // foreach (ushort bannerID in salvo.BannerIDs)
            m_editDlg.Editor.TreeControlRight.AddNodes(nodes, true);

            List<CNode> newBannerSalvo = null;
            if (m_editDlg.ShowDialog() == DialogResult.OK)
            {
                // Nodes are read before the dialog is disposed.
                newBannerSalvo = m_editDlg.Editor.TreeControlRight.GetNodes();
            }
            m_editDlg.Dispose();
            // Cleared so that later drag callbacks return null.
            m_editDlg = null;

            if (newBannerSalvo == null)
            {
                return;
            }
            salvo.BannerIDs.Clear();
            foreach (CNode node in newBannerSalvo)
            {
                // Each node ID is a banner ID set in CreateNodeTreeRight, so the tree order
                // becomes the sequence order.
                salvo.BannerIDs.Add(GuardedConvert.ToUInt16(node.ID, 10));
            }
            SetValueChanged();
        }

        /// <summary>
        /// Builds one result per dragged node to tell the editor how to change the trees. Only
        /// drops into the right tree are shaped here, and all other drops get a default result.
        /// </summary>
        List<DragDropHandleNodesResult> Editor_dragDropHandleNodes(DragDropHandleNodesEventArgs e)
        {
            if (m_editDlg == null)
            {
                return null;
            }
            
            // This gets called if a real drag starts. Enable the ok button of the dialog.
            m_editDlg.ButtonOK.Enabled = true;

            List<DragDropHandleNodesResult> result = new List<DragDropHandleNodesResult>();

            foreach (CNode sourceNode in e.SourceNodes)
            {
                DragDropHandleNodesResult item = new DragDropHandleNodesResult(sourceNode);
                result.Add(item);

                // drop node to right tree
                if (e.DestinationTree.Name == "TreeControlRight")
                {
                    if (e.SourceTree.Name == "TreeControlRight")
                    {
                        // drag from right tree (owntree) to right tree
                        if (e.DestinationNode == null)
                        {
                            // Dropping on empty space within the right tree moves the node, and
                            // the step column is renumbered afterwards.
                            item.NewDestinationNode = CreateNodeTreeRight(
                                    (ushort)(sourceNode.Index + 1),
                                    GuardedConvert.ToUInt16(sourceNode.ID, 10),
                                    sourceNode.ToolTipBodyImage);

                            m_updateEditorRightTreeSteps = true;
                        }
                        else
                        {
                            // Dropping on another node swaps the banners and keeps the steps. If
                            // step 2 (ID 7) is dropped on step 4 (ID 3), step 2 becomes ID 3 and
                            // step 4 becomes ID 7, so no renumbering is needed.
                            item.NewSourceNode = CreateNodeTreeRight(
                                    (ushort)(sourceNode.Index + 1),
                                    GuardedConvert.ToUInt16(e.DestinationNode.ID, 10),
                                    e.DestinationNode.ToolTipBodyImage);
                            item.ReplaceSourceNode = sourceNode;
                            item.NewDestinationNode = CreateNodeTreeRight(
                                (ushort)(e.DestinationNode.Index + 1),
                                GuardedConvert.ToUInt16(sourceNode.ID, 10),
                                sourceNode.ToolTipBodyImage);
                            item.ReplaceDestinationNode = e.DestinationNode;
                        }
                    }
                    else
                    {
                        if (e.DestinationNode == null)
                        {
                            // A banner from the left tree dropped on empty space is appended as
                            // the next step: with 3 steps present it becomes step 4.
                            item.NewDestinationNode = CreateNodeTreeRight(
                                    (ushort)(e.DestinationTree.TreeView.Nodes.Count + 1),
                                    GuardedConvert.ToUInt16(sourceNode.ID, 10),
                                    sourceNode.ToolTipBodyImage);
                        }
                        else
                        {
                            // Dropped onto a node, it is inserted at that node's step, so the
                            // following steps must be renumbered.
                            item.NewDestinationNode = CreateNodeTreeRight(
                                (ushort)(e.DestinationNode.Index+1), 
                                GuardedConvert.ToUInt16(sourceNode.ID, 10),
                                sourceNode.ToolTipBodyImage);

                            m_updateEditorRightTreeSteps = true;
                        }
                        // The banner stays in the left tree so it can be used in several steps.
                        item.RemoveSourceNode = false;
                    }
                }
            }
            return result;
        }

        void Editor_dragDropDone(DoubleTreeEditor editor)
        {
            if(!m_updateEditorRightTreeSteps)
            {
                return;
            }
            // Rewrites each node's text with its 1-based position, so the steps read 1..n again
            // after a move or insert.
            int index = 1;
            foreach (DBTreeListViewNode node in editor.TreeControlRight.TreeView.Nodes)
            {
                node.Text = index.ToString();
                index++;
            }
        }

        private void ProgressTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            // Stopping first makes the timer fire only once per download.
            m_dlgTimer.Stop();

            if (m_editSalvoID == 0)
            {
                return;
            }

            // The pending ID is cleared after the editor closes, so later ticks or download
            // notifications open nothing.
            EditSalvo(m_editSalvoID);
            m_editSalvoID = 0;
        }
        
        #endregion
    }
}
