/*
 * Shows a grid of camera snapshot thumbnails for the devices in the main window's device views,
 * with a context menu that acts on the selected camera's device. The static methods create, show,
 * hide and close one shared instance, and closing the window by the user only hides it. A scan
 * collects devices and creates one VideoSnapshot per video line, queuing them in m_pending. At
 * most ten of them load at once from m_loading, and each image or error callback frees a slot and
 * pulls the next snapshot from the queue. A five-second watchdog cancels stalled loads and
 * restores the Refresh button once both collections are empty. Every access to the two collections
 * locks m_pending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Dialog that shows device snapshots including context menu functions in a table
    /// </summary>
    public class SnapshotListDialog : Form

    {
        #region Private Fields

        /// <summary>
        /// The single live dialog. The constructor assigns it, and CloseSnapshotListDialog resets
        /// it to null so the next show builds a new form.
        /// </summary>
        private static SnapshotListDialog m_instance = null;

        /// <summary>
        /// Translates text in the "SnapshotListDialog" context. It is static so field initializers
        /// such as DialogTitle can use it.
        /// </summary>
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("SnapshotListDialog", text);
        }

        /// <summary>
        /// Upper bound on snapshots loading at the same time. FillLoadingSlots and the watchdog
        /// refill m_loading only up to this count.
        /// </summary>
        const int MaxConcurrentLoads = 10;

        /// <summary>
        /// Receives every thumbnail. The constructor fixes its size at 256 x 209 with 24-bit
        /// colour, so images are scaled to that when added. An item's ImageIndex is its position in
        /// this list.
        /// </summary>
        private ImageList m_imageList = new ImageList();
        /// <summary>
        /// Snapshots created but not yet started, in creation order. This object is also the lock
        /// that guards both this queue and m_loading.
        /// </summary>
        private Queue<VideoSnapshot> m_pending = new Queue<VideoSnapshot>();
        /// <summary>
        /// Snapshots whose Load has been called and whose image or error has not yet arrived. Its
        /// count is what limits concurrency.
        /// </summary>
        private List<VideoSnapshot> m_loading = new List<VideoSnapshot>();
        /// <summary>
        /// Pending count seen by the previous watchdog tick. If a tick sees the same count again
        /// while loads are running, it treats those loads as stalled.
        /// </summary>
        private int m_pendingCountAtLastTick = 0;
        private System.Timers.Timer m_watchdogTimer;
        /// <summary>
        /// Set on hide so that image and error callbacks arriving after a scan has stopped are
        /// ignored. LoadSnapshots clears it again.
        /// </summary>
        private bool m_freeze;
        /// <summary>
        /// Filter text captured once per scan from the filter control. Edits made during a scan
        /// take effect only on the next refresh.
        /// </summary>
        private string m_filterString = "";
        /// <summary>
        /// Last device view (Devices or SystemDevices) seen selected in the main window. It starts
        /// as All, which means no device view has been seen yet.
        /// </summary>
        private CM_Resource m_lastSelectedResource = CM_Resource.All;
        /// <summary>
        /// Guards CloseSnapshotListDialog against re-entry while it is closing and disposing the
        /// instance.
        /// </summary>
        private static bool m_closeDialogRunning = false;
        /// <summary>
        /// Devices of the current scan, or null when there is nothing to scan or the user declined
        /// the large-scan prompt.
        /// </summary>
        private List<IDevice> m_devices = null;
        /// <summary>
        /// Set while one radio handler changes the other button's Checked state, so the change it
        /// triggers does not run the handler logic again.
        /// </summary>
        bool m_radioButtonsEventLocked = false;
        private ToolStripMenuItem m_menuShowSnapshotDialog;
        private ToolStripMenuItem m_menuShowSettings;

        #endregion

        #region Construction / Destruction / Initialization

        /// <summary>
        /// Translated once per instance. LoadSnapshots appends the page name to it in brackets.
        /// </summary>
        private string DialogTitle = tr("Screenshot Scan");

        /// <summary>
        /// Constructor
        /// </summary>
        public SnapshotListDialog()
        {
            // Must run first because the code below uses m_listView and m_tableLayoutPanelTop,
            // which it creates.
            InitializeComponent();

            Icon = IconManager.GetIcon("snapshot");
            BackColor = ColorScheme.DialogBackgroundColor;
            Text = DialogTitle;

            IxdalinDialog.SetStartPosition(this); // We use restore dialog

            // Registers the instance so that ShowSnapshotListDialog can use it right after
            // constructing it.
            m_instance = this;

            // The handler turns a user close into a hide, so the form and its settings survive.
            Closing += this_Closing;

            m_imageList.ImageSize = new Size(256, 209);
            m_imageList.ColorDepth = ColorDepth.Depth24Bit;

            m_listView.LargeImageList = m_imageList;

            // init menus and also add them to the main window to enable keyboard shortcuts
            InitMenus();

            // Add filter control
            m_filterControl = new FilterControl(true, false, false);
            m_filterControl.Dock = DockStyle.Fill;
            m_filterControl.MinimumSize = new Size(200, WinUtil.REM_3_0);
            m_filterControl.BackColor = Color.White;
            m_tableLayoutPanelTop.Controls.Add(m_filterControl, 0, 0);

            // Path under which the filter control stores its items. WriteSettings saves them
            // through SaveFilterItems.
            m_filterControl.FilterItemPath = "/config/ConfigManager/SnapshotListDialog";

            // All/selected devices radio buttons
            m_checkBoxSelectedDevices = new Design.GalvoBex.CheckBox();
            m_checkBoxSelectedDevices.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            m_checkBoxSelectedDevices.Name = "m_checkBoxSelectedDevices";
            m_checkBoxSelectedDevices.Text = tr("Selected devices");
            m_checkBoxSelectedDevices.UseVisualStyleBackColor = true;
            m_checkBoxSelectedDevices.AutoSize = true;
            m_checkBoxSelectedDevices.IsRadioButton = true;
            // Selected devices is the default scope. The two check boxes act as radio buttons
            // through the handlers below.
            m_checkBoxSelectedDevices.Checked = true;
            m_checkBoxSelectedDevices.CheckStateChanged += CheckBoxSelectedDevices_CheckStateChanged;
            m_tableLayoutPanelTop.Controls.Add(m_checkBoxSelectedDevices, 1, 0);
            m_checkBoxAllDevices = new Design.GalvoBex.CheckBox();
            m_checkBoxAllDevices.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            m_checkBoxAllDevices.Name = "m_checkBoxAllDevices";
            m_checkBoxAllDevices.Text = tr("All devices");
            m_checkBoxAllDevices.UseVisualStyleBackColor = true;
            m_checkBoxAllDevices.AutoSize = true;
            m_checkBoxAllDevices.IsRadioButton = true;
            m_checkBoxAllDevices.CheckStateChanged += CheckBoxAllDevices_CheckStateChanged;
            m_tableLayoutPanelTop.Controls.Add(m_checkBoxAllDevices, 2, 0);
            // One button serves as both Refresh and Cancel. Its text is switched by SetButton and
            // StopScan, and its click handler decides the action from the collections' state.
            m_buttonRefresh = new Design.GalvoBex.Button(ButtonStyle.ButtonType.Secondary, IxdalinStyle.Size.XS);
            m_buttonRefresh.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            m_buttonRefresh.FlatStyle = FlatStyle.System;
            m_buttonRefresh.Name = "m_buttonRefresh";
            m_buttonRefresh.AutoSize = true;
            m_buttonRefresh.TabIndex = 1;
            m_buttonRefresh.Click += m_buttonRefresh_Click;
            m_buttonRefresh.AdjustSize = true;
            m_buttonRefresh.DefaultChars = 10;
            m_buttonRefresh.Text = tr("Refresh");
            m_tableLayoutPanelTop.Controls.Add(m_buttonRefresh, 3, 0);

            // Ticks every 5000 ms but stays disabled until LoadSnapshotsPriv enables it. Elapsed
            // is not marshalled to the UI thread here, which is why the tick calls SetButton for
            // button changes.
            m_watchdogTimer = new System.Timers.Timer(5000);
            m_watchdogTimer.Elapsed += WatchdogTimerEvent;

            // Set minimum dialog size
            MinimumSize = Size;
        }


        /// <summary>
        /// Besides disposing designer components, it detaches the watchdog handler so a later tick
        /// cannot call into the disposed form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            m_watchdogTimer.Elapsed -= WatchdogTimerEvent;

            base.Dispose(disposing);
        }


        /// <summary>
        /// This method is required for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_listView = new System.Windows.Forms.ListView();
            this.m_labelStatus = new System.Windows.Forms.Label();
            this.m_tableLayoutPanelTop = new System.Windows.Forms.TableLayoutPanel();
            this.SuspendLayout();
            // 
            // m_listView
            // 
            this.m_listView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_listView.HideSelection = false;
            this.m_listView.Location = new System.Drawing.Point(13, 63);
            this.m_listView.MultiSelect = false;
            this.m_listView.Name = "m_listView";
            this.m_listView.Size = new System.Drawing.Size(1290, 482);
            this.m_listView.TabIndex = 0;
            this.m_listView.UseCompatibleStateImageBehavior = false;
            this.m_listView.DoubleClick += new System.EventHandler(this.m_listView_DoubleClick);
            this.m_listView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_listView_MouseUp);
            // 
            // m_labelStatus
            // 
            this.m_labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_labelStatus.Location = new System.Drawing.Point(13, 557);
            this.m_labelStatus.Name = "m_labelStatus";
            this.m_labelStatus.Size = new System.Drawing.Size(1290, 33);
            this.m_labelStatus.TabIndex = 3;
            // 
            // m_tableLayoutPanelTop
            // 
            this.m_tableLayoutPanelTop.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tableLayoutPanelTop.ColumnCount = 4;
            this.m_tableLayoutPanelTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 34.1559F));
            this.m_tableLayoutPanelTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 22.57643F));
            this.m_tableLayoutPanelTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 22.57643F));
            this.m_tableLayoutPanelTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20.69123F));
            this.m_tableLayoutPanelTop.Location = new System.Drawing.Point(12, 12);
            this.m_tableLayoutPanelTop.Name = "m_tableLayoutPanelTop";
            this.m_tableLayoutPanelTop.RowCount = 1;
            this.m_tableLayoutPanelTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tableLayoutPanelTop.Size = new System.Drawing.Size(1291, 45);
            this.m_tableLayoutPanelTop.TabIndex = 4;
            // 
            // SnapshotListDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(8, 19);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(1316, 600);
            this.Controls.Add(this.m_tableLayoutPanelTop);
            this.Controls.Add(this.m_labelStatus);
            this.Controls.Add(this.m_listView);
            this.Name = "SnapshotListDialog";
            this.Text = "Snapshot Scan";
            this.Load += new System.EventHandler(this.SnapshotListDialog_Load);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Context menu built by InitMenus and shown by m_listView_MouseUp for a single selected
        /// item.
        /// </summary>
        private ContextMenuStrip m_menuListView;
        private FilterControl m_filterControl;
        /// <summary>
        /// Three separators that split the menu into view, info and device-action groups.
        /// </summary>
        private ToolStripSeparator[] m_menuSeparator = new ToolStripSeparator[3];
        private ToolStripMenuItem m_menuShowInWebBrowser;
        private ToolStripMenuItem m_menuShowSettingsInWebBrowser;
        private ToolStripMenuItem m_menuDeviceInfo;
        private ToolStripMenuItem m_menuBlinkPowerLed;
        private ToolStripMenuItem m_menuReset;
        private System.Windows.Forms.ListView m_listView;
        private Design.GalvoBex.CheckBox m_checkBoxSelectedDevices;
        private Design.GalvoBex.CheckBox m_checkBoxAllDevices;
        private Design.GalvoBex.Button m_buttonRefresh;
        private System.Windows.Forms.Label m_labelStatus;
        private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanelTop;
        private System.ComponentModel.Container components = null;
        #endregion

        #region Menus

        /// <summary>
        /// Builds the list view's context menu in display order. Every item acts on the device
        /// behind the single selected snapshot.
        /// </summary>
        void InitMenus()
        {
            m_menuListView = new ContextMenuStrip();

            m_menuSeparator[0] = new ToolStripSeparator();
            m_menuSeparator[0].Name = "m_menuSeparator0";
            m_menuListView.Items.Add(m_menuSeparator[0]);

            m_menuShowSettings = new ToolStripMenuItem();
            m_menuShowSettings.Text = tr("Show Settings");
            m_menuShowSettings.Click += m_menuShowSettings_Click;
            m_menuListView.Items.Add(m_menuShowSettings);

            m_menuShowSnapshotDialog = new ToolStripMenuItem();
            m_menuShowSnapshotDialog.Text = tr("Show Live Video...");
            m_menuShowSnapshotDialog.Image = IconManager.GetImageFromIxdalinFont("\ue2a8");
            m_menuShowSnapshotDialog.Click += m_menuShowSnapshotDialog_Click;
            m_menuListView.Items.Add(m_menuShowSnapshotDialog);

            m_menuShowInWebBrowser = new ToolStripMenuItem();
            m_menuShowInWebBrowser.Text = tr("Show in Web Browser...");
            m_menuShowInWebBrowser.Image = IconManager.GetImageFromIxdalinFont("\ue2bc");
            m_menuShowInWebBrowser.Click += m_menuShowInWebBrowser_Click;
            m_menuListView.Items.Add(m_menuShowInWebBrowser);

            m_menuShowSettingsInWebBrowser = new ToolStripMenuItem();
            m_menuShowSettingsInWebBrowser.Text = tr("Show Settings in Web Browser...");
            m_menuShowSettingsInWebBrowser.Image = IconManager.GetImageFromIxdalinFont("\ue2bc");
            m_menuShowSettingsInWebBrowser.Click += m_menuShowSettingsInWebBrowser_Click;
            m_menuListView.Items.Add(m_menuShowSettingsInWebBrowser);

            m_menuSeparator[1] = new ToolStripSeparator();
            m_menuSeparator[1].Text = "m_menuSeparator1";
            m_menuListView.Items.Add(m_menuSeparator[1]);

            m_menuDeviceInfo = new ToolStripMenuItem();
            m_menuDeviceInfo.Text = tr("Device Info...");
            m_menuDeviceInfo.Image = IconManager.GetImageFromIxdalinFont("\ue8ab");
            m_menuDeviceInfo.Click += m_menuDeviceInfo_Click;
            m_menuListView.Items.Add(m_menuDeviceInfo);

            m_menuSeparator[2] = new ToolStripSeparator();
            m_menuSeparator[2].Text = "m_menuSeparator2";
            m_menuListView.Items.Add(m_menuSeparator[2]);

            m_menuBlinkPowerLed = new ToolStripMenuItem();
            m_menuBlinkPowerLed.Text = tr("Blink LED");
            m_menuBlinkPowerLed.Click += m_menuBlinkPowerLed_Click;
            m_menuListView.Items.Add(m_menuBlinkPowerLed);

            m_menuReset = new ToolStripMenuItem();
            m_menuReset.Text = tr("Restart");
            m_menuReset.Image = IconManager.GetImageFromIxdalinFont("\ue21e");
            m_menuReset.Click += m_menuReset_Click;
            m_menuListView.Items.Add(m_menuReset);
        }

        #endregion

        #region Get Static Dialog Instance

        /// <summary>
        /// Show the singleton snapshot list dialog
        /// </summary>
        public static void ShowSnapshotListDialog()
        {
            // The constructor stores itself in m_instance, so the local variable is not needed
            // afterwards.
            if (m_instance == null)
            {
                SnapshotListDialog dialog = new SnapshotListDialog();
            }

            m_instance.Show();
            // Every show starts a new scan, because a hide clears the grid.
            m_instance.StartScan();

            // Ensure that dialog is visible
            m_instance.BringToFront();
            if (m_instance.WindowState == FormWindowState.Minimized)
            {
                m_instance.WindowState = FormWindowState.Normal;
            }
        }


        /// <summary>
        /// Freezes first so callbacks arriving during StopScan are dropped. Then it cancels loads,
        /// disposes snapshots and clears the grid before hiding.
        /// </summary>
        public static void HideSnapshotListDialog()
        {
            if (m_instance != null)
            {
                m_instance.m_freeze = true;
                m_instance.StopScan();
                m_instance.Clear();
                m_instance.Hide();
            }
        }


        /// <summary>
        /// The only path that ends the instance. Close raises Closing, whose handler cancels and
        /// hides, so the following Dispose is what tears the form down. Settings are written before
        /// that happens.
        /// </summary>
        public static void CloseSnapshotListDialog()
        {
            if (m_closeDialogRunning)
            {
                return;
            }

            if (m_instance == null)
            {
                return;
            }
            m_closeDialogRunning = true;

            m_instance.WriteSettings();
            m_instance.Close();
            m_instance.Dispose();
            m_instance = null;
            m_closeDialogRunning = false;
        }

        #endregion

        /// <summary>
        /// Stores the window bounds only in the Normal state, so minimized or maximized bounds do
        /// not overwrite the restore rectangle read in SnapshotListDialog_Load.
        /// </summary>
        public void WriteSettings()
        {
            if (WindowState == FormWindowState.Normal)
            {
                Config.SetDialogRect("/config/ConfigManager/SnapshotListDialog", this);
            }

            if (m_filterControl != null)
            {
                m_filterControl.SaveFilterItems();
            }

        }


        /// <summary>
        /// Decides which devices to scan, then hands off to LoadSnapshotsPriv. Every early return
        /// re-enables the Refresh button, which StartScan disabled.
        /// </summary>
        public void LoadSnapshots()
        {
            // Removes the previous scan's items, images and snapshots before a new scan begins.
            Clear();
            m_freeze = false;
            m_filterString = m_filterControl.Value;

            GlobalState gs = GlobalState.Instance;

            CM_Resource selected = gs.MainViewResource.GetSelectedResource();
            // A device view selected in the main window becomes the remembered scope. Any other
            // selection falls back to the view remembered earlier.
            if ((selected == CM_Resource.Devices) ||
                (selected == CM_Resource.SystemDevices))
            {
                m_lastSelectedResource = selected;
            }
            else if (m_lastSelectedResource == CM_Resource.Preferences ||
                     m_lastSelectedResource == CM_Resource.All)
            {
                m_devices = null;
                m_checkBoxSelectedDevices.Enabled = m_checkBoxAllDevices.Enabled = false;
                m_buttonRefresh.Enabled = true;
                return;
            }

            m_devices = null;
            IResourceView resourceView = gs.MainViewResource.GetIResourceView(m_lastSelectedResource);
            // Selected devices uses the view's current targets. All devices uses either a network
            // scan's device list or the devices of the current system configuration.
            if (m_checkBoxSelectedDevices.Checked)
            {
                m_devices = resourceView.Targets.Devices.ToList();
            }
            else
            {
                ISystemConfig systemConfig = resourceView.CurrentISystemConfig;
                if (resourceView is INetworkScanResourceView networkScanView)
                {
                    m_devices = (networkScanView.Devices ?? Array.Empty<IDevice>()).ToList();
                }
                else if (systemConfig != null)
                {
                    List<IDevice> devices = new List<IDevice>();
                    // Maps each configuration entry to a known device by URL ID. Entries without a
                    // matching device are skipped, so the list can be shorter than the
                    // configuration.
                    foreach (SCDevice scDevice in systemConfig.SCDeviceCollection.Elements)
                    {
                        IDevice device = DeviceManager.GetDeviceListByUrlID(scDevice.URL.ID).FirstOrDefault();
                        if (device != null)
                        {
                            devices.Add(device);
                        }
                    }
                    m_devices = devices;
                }
            }
            // Above 250 devices the user must confirm. Answering No leaves the grid empty and the
            // button enabled.
            if (m_devices is not null && m_devices.Count > 250)
            {
                DialogResult dr = TopMostMessageBox.Show(string.Format(tr("Snapshot scan will establish connections to {0} devices. This may take some time.\n\nDo you want to continue?"), m_devices.Count), tr("Performance Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.No)
                {
                    m_buttonRefresh.Enabled = true;
                    m_devices = null;
                    return;
                }
            }

            string pageName;
            // TryGetValue leaves pageName null when the view has no entry, and the title is then
            // left unchanged.
            MainViewResource.PageNames.TryGetValue(m_lastSelectedResource, out pageName);

            if (m_lastSelectedResource == CM_Resource.SystemDevices)
            {
                if (resourceView.CurrentISystemConfig is SystemConfigCBS)
                {
                    pageName = tr("Remote Portal");
                }
            }

            if (!string.IsNullOrEmpty(pageName))
            {
                Text = $"{DialogTitle} [{pageName}]";
            }

            // The scope buttons are usable only when a device list exists.
            m_checkBoxSelectedDevices.Enabled = m_checkBoxAllDevices.Enabled = m_devices is not null;
            if (m_devices is not null)
            {
                LoadSnapshotsPriv();
            }
            else
            {
                m_buttonRefresh.Enabled = true;
            }
        }


        /// <summary>
        /// Resets the queues and the watchdog baseline, then queues snapshots for every device that
        /// passes the filter. With no devices it goes straight back to the Refresh state.
        /// </summary>
        private void LoadSnapshotsPriv()
        {
            lock (m_pending)
            {
                m_pending.Clear();
                m_loading.Clear();
            }
            m_pendingCountAtLastTick = 0;

            if (m_devices is null || m_devices.Count == 0)
            {
                SetButton(tr("Refresh"), true);
                return;
            }

            foreach (IDevice device in m_devices)
            {
                // Devices without an RcppDeviceClass never get a snapshot.
                if (device.RcppDeviceClass is not null)
                {
                    // Filter
                    if (m_filterString.Length <= 0              // no filter
                     || device.Name.Contains(m_filterString)    // device name contains filter
                     || device.URL.ID.Contains(m_filterString)  // device url id contains filter
                     || device.TypeInfo.Name.Contains(m_filterString)) // type name contains filter
                    {
                        CreateSnapshot(device);                // Trigger snapshot creation for the device
                    }
                }
            }
            // Enabled after queuing. Devices still loading initial values add their snapshots
            // later, from the callback in CreateSnapshot.
            m_watchdogTimer.Enabled = true;
            SetButton(tr("Cancel"), true);
        }


        /// <summary>
        /// Callable from any thread. Off the UI thread it re-posts itself through BeginInvoke and
        /// returns, so the change happens asynchronously. It does nothing once the button is
        /// disposed.
        /// </summary>
        private void SetButton(string text, bool enabled)
        {
            if ( DeviceManager.SynchronizingObject.InvokeRequired ) {
                DeviceManager.SynchronizingObject.BeginInvoke((Action)(() => SetButton(text, enabled)), null);
                return;
            }
            if (m_buttonRefresh.IsDisposed)
                return;
            m_buttonRefresh.Text = text;
            m_buttonRefresh.Enabled = enabled;
        }

        /// <summary>
        /// Moves snapshots from the queue into loading until ten are running or the queue is empty.
        /// For example, with 4 loading and 20 queued, it starts 6 and leaves 14 queued. Callers
        /// must hold the m_pending lock.
        /// </summary>
        private void FillLoadingSlots()
        {
            while (m_loading.Count < MaxConcurrentLoads && m_pending.Count > 0)
            {
                VideoSnapshot snapshot = m_pending.Dequeue();
                m_loading.Add(snapshot);
                snapshot.Load();
            }
        }

        /// <summary>
        /// Locked wrapper around FillLoadingSlots, called after each enqueue and after each slot is
        /// freed.
        /// </summary>
        private void LoadSnapshotSpan()
        {
            lock (m_pending)
            {
                FillLoadingSlots();
            }
        }

        /// <summary>
        /// Returns null unless exactly one item is selected. The device is looked up again by the
        /// snapshot's DeviceID instead of being kept from scan time.
        /// </summary>
        private IDevice GetSelectedDevice()
        {
            if ((m_listView.SelectedItems == null) || (m_listView.SelectedItems.Count != 1))
            {
                return null;
            }

            VideoSnapshot snapshot = (VideoSnapshot) m_listView.SelectedItems[0].Tag;
            if (snapshot == null)
            {
                return null;
            }

            IDevice device = DeviceManager.GetDeviceByUrlID(snapshot.DeviceID);
            return device;
        }


        /// <summary>
        /// Wraps the single selected device for the tools that take a sequence. The element is null
        /// when no single item is selected.
        /// </summary>
        private IEnumerable<IDevice> GetSelectedDevices()
        {
            return new IDevice[] { GetSelectedDevice() };
        }

        private VideoSnapshot GetSelectedVideoSnapshot()
        {
            if ((m_listView.SelectedItems == null) || (m_listView.SelectedItems.Count != 1))
            {
                return null;
            }

            VideoSnapshot snapshot = (VideoSnapshot)m_listView.SelectedItems[0].Tag;
            return snapshot;
        }


        /// <summary>
        /// The callbacks are attached before enqueuing so that a load started by LoadSnapshotSpan
        /// reports back into ImageReceived or Error.
        /// </summary>
        private void CreateSnapshot(IDevice device, string url, int cameraID)
        {
            VideoSnapshot snapshot = new VideoSnapshot(device, url, cameraID, this);
            snapshot.imageReceived   = ImageReceived;
            snapshot.Loader.error    = Error;

            lock (m_pending)
            {
                m_pending.Enqueue(snapshot);
            }

            LoadSnapshotSpan();
        }

        /// <summary>
        /// Uses the capability's video input count, then the camera count, then 1. For example, a
        /// device with no capabilities and 3 cameras gives 3, and one reporting neither gives 1.
        /// </summary>
        private int GetLineCount(IDevice device)
        {
            int lineCount = device.Capabilities != null ? device.Capabilities.VideoInputCount : 0;
            if (lineCount == 0 && device.Camera != null)
                lineCount = device.Camera.Count();
            if (lineCount == 0)
                lineCount = 1;
            return lineCount;
        }


        /// <summary>
        /// Queues one snapshot per video line, numbered from 1. If the device's initial values are
        /// not loaded yet, it requests them and defers the queuing to a one-shot handler.
        /// </summary>
        private void CreateSnapshot(IDevice device)
        {
            Device.InitialValuesReceivedEvent onInitialValuesLoaded = null;
            // The handler removes itself before doing anything, so later initial-values events do
            // not queue more snapshots. It queues snapshots whatever the success flag says.
            onInitialValuesLoaded = (IDevice d, bool success) =>
            {
                device.initialValuesReceived -= onInitialValuesLoaded;

                int lineCount = GetLineCount(device);
                for (int lineId = 1; lineId <= lineCount; ++lineId)
                {
                    CreateSnapshot(device, device.GetSnapshotURL(lineId, "S", true), lineId);
                }
            };

            if (device.InitialValuesState == InitialValuesState.Unloaded)
            {
                device.initialValuesReceived += onInitialValuesLoaded;
                device.LoadInitialValues(LoadInitialValuesMode.All, null);
            }
            else
            {
                int lineCount = GetLineCount(device);
                for (int lineId = 1; lineId <= lineCount; ++lineId)
                {
                    CreateSnapshot(device, device.GetSnapshotURL(lineId, "S", true), lineId);
                }
            }
        }

        /// <summary>
        /// Stops the watchdog and empties the grid. Then it disposes every queued and loading
        /// snapshot under the lock. Clearing the image list last makes image indices start again at
        /// 0 for the next scan.
        /// </summary>
        public void Clear()
        {
            m_watchdogTimer.Enabled = false;
            m_listView.Clear();

            lock (m_pending)
            {
                m_labelStatus.Text = string.Empty;

                foreach (VideoSnapshot snapshot in m_pending)
                {
                    if (snapshot is not null)
                    {
                        snapshot.Dispose();
                    }
                }

                m_pending.Clear();

                foreach (VideoSnapshot snapshot in m_loading)
                {
                    if (snapshot is not null)
                    {
                        snapshot.Dispose();
                    }
                }

                m_loading.Clear();
            }
            m_imageList.Images.Clear();
        }


        /// <summary>
        /// Runs on a timer thread. It checks Enabled first so a tick raised just after Clear or
        /// StopScan does nothing.
        /// </summary>
        private void WatchdogTimerEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            if (!m_watchdogTimer.Enabled)
            {
                return;
            }

            lock (m_pending)
            {
                // The scan is finished. The button reverts to Refresh and the watchdog stops.
                if (m_pending.Count == 0 && m_loading.Count == 0)
                {
                    SetButton(tr("Refresh"), true);
                    m_watchdogTimer.Enabled = false;
                    return;
                }

                // Stall detection. For example, with 30 queued on one tick and still 30 with 10
                // loading on the next, the 10 are cancelled, the next 10 start, and 20 remain.
                // With few devices the queue is empty from the start, so the first tick that still
                // finds loads running cancels them.
                if (m_pending.Count == m_pendingCountAtLastTick && m_loading.Count > 0)
                {
                    foreach (VideoSnapshot loadingSnapshot in m_loading)
                    {
                        if (loadingSnapshot is not null)
                        {
                            loadingSnapshot.Cancel();
                        }
                    }
                    m_loading.Clear();
                    while (m_loading.Count < MaxConcurrentLoads && m_pending.Count > 0)
                    {
                        VideoSnapshot snapshot = m_pending.Dequeue();
                        m_loading.Add(snapshot);
                        snapshot.Load();
                    }

                    if (m_pending.Count == 0 && m_loading.Count == 0)
                    {
                        SetButton(tr("Refresh"), true);
                        m_watchdogTimer.Enabled = false;
                        return;
                    }
                }
            }

            // Baseline for the next tick's comparison.
            m_pendingCountAtLastTick = m_pending.Count;
        }


        /// <summary>
        /// Frees the caller's slot, then adds a list item and refills the slots. A null image only
        /// refills, so that camera gets no entry.
        /// </summary>
        public void ImageReceived(object sender, Image image)
        {
            if (m_freeze)
            {
                return;
            }

            VideoSnapshot snapshot = sender as VideoSnapshot;
            if (snapshot is null)
            {
                return;
            }

            lock (m_pending)
            {
                m_loading.Remove(snapshot);
            }

            if (image is null)
            {
                LoadSnapshotSpan();
                return;
            }

            // Stays -1 when the image list rejects the image, and the item is then shown without a
            // thumbnail.
            int imageIndex = -1;
            try
            {
                m_imageList.Images.Add(image);
                imageIndex = m_imageList.Images.Count - 1;
            }
            catch
            {
                // Ignore: Probably the image is too big for the ImageList
            }

            // The label shows the device name, type, URL ID and camera number. The Tag keeps the
            // snapshot so the menu handlers can find the camera and device.
            ListViewItem item = new ListViewItem($"{snapshot.Name} [{DeviceTypes.GetTypeString(snapshot.DeviceType)}, {snapshot.DeviceID}, Camera {snapshot.CameraID}]",  0);
            item.Tag = snapshot;
            item.ImageIndex = imageIndex;
            m_listView.Items.Add(item);
            // The count reflects only cameras that delivered an image.
            m_labelStatus.Text = m_listView.Items.Count.ToString() + " " + tr("cameras found.");
            m_labelStatus.Invalidate();

            LoadSnapshotSpan();
        }

        /// <summary>
        /// A failed load frees its slot without adding an item, so the scan keeps moving through
        /// the queue.
        /// </summary>
        public void Error(object snapshot, string message)
        {
            if (m_freeze)
            {
                return;
            }

            lock (m_pending)
            {
                m_loading.Remove(snapshot as VideoSnapshot);
            }

            LoadSnapshotSpan();
        }

        #region Event Handling

        /// <summary>
        /// Hides instead of closing so the instance and its state are kept. CloseSnapshotListDialog
        /// disposes after its Close call.
        /// </summary>
        private void this_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;    // keep dialog alive -> so scroll operation will not be interrupted
            HideSnapshotListDialog();
        }

        /// <summary>
        /// Acts as Cancel while anything is queued or loading, and otherwise as Refresh. The radio
        /// handlers call it as well, so switching scope during a scan stops the scan instead of
        /// restarting it.
        /// </summary>
        private void m_buttonRefresh_Click(object sender, EventArgs e)
        {
            bool loading = false;
            lock (m_pending)
            {
                loading = (m_pending.Count > 0 || m_loading.Count > 0);
            }

            if (loading)
            {
                StopScan();
            }
            else
            {
                StartScan();
            }
        }

        /// <summary>
        /// Cancels rather than disposes the snapshots, and only Clear disposes them. It sets the
        /// button text directly because it runs from UI handlers here, and it leaves the button's
        /// enabled state unchanged.
        /// </summary>
        private void StopScan()
        {
            lock (m_pending)
            {
                foreach (VideoSnapshot snapshot in m_pending)
                {
                    if (snapshot is not null)
                    {
                        snapshot.Cancel();
                    }
                }
                m_pending.Clear();

                foreach (VideoSnapshot snapshot in m_loading)
                {
                    if (snapshot is not null)
                    {
                        snapshot.Cancel();
                    }
                }
                m_loading.Clear();

                m_watchdogTimer.Enabled = false;
                m_buttonRefresh.Text = tr("Refresh");
            }
        }


        /// <summary>
        /// The button stays disabled until LoadSnapshots returns early or LoadSnapshotsPriv sets it
        /// to an enabled Cancel or Refresh.
        /// </summary>
        private void StartScan()
        {
            m_buttonRefresh.Enabled = false;
            LoadSnapshots();
        }


        /// <summary>
        /// Opens live video for the selected snapshot's camera on its device.
        /// </summary>
        private void m_menuShowSnapshotDialog_Click(object sender, EventArgs e)
        {
            VideoSnapshot snapshot = GetSelectedVideoSnapshot();
            if (snapshot == null)
            {
                return;
            }

            DeviceTools.ShowLiveVideoDialog(GetSelectedDevice(), snapshot.CameraID, false);
        }

        /// <summary>
        /// Activates the main window afterwards so the settings shown there come to the front.
        /// </summary>
        private void m_menuShowSettings_Click(object sender, EventArgs e)
        {
            DeviceTools.ShowSettings(GetSelectedDevice());
            GlobalState.Instance.MainWindow.Activate();
        }

        private void m_menuShowInWebBrowser_Click(object sender, EventArgs e)
        {
            DeviceTools.ShowInWebBrowser(GetSelectedDevice());
        }

        private void m_menuShowSettingsInWebBrowser_Click(object sender, EventArgs e)
        {
            DeviceTools.ShowSettingsInWebBrowser(GetSelectedDevice());
        }

        private void m_menuDeviceInfo_Click(object sender, EventArgs e)
        {
            DeviceTools.DeviceInfo(GetSelectedDevice());
        }

        private void m_menuBlinkPowerLed_Click(object sender, EventArgs e)
        {
            DeviceTools.BlinkPowerLed(GetSelectedDevices());
        }

        private void m_menuReset_Click(object sender, EventArgs e)
        {
            DeviceTools.ResetDevice(GetSelectedDevices());
        }

        /// <summary>
        /// Acts only on right clicks. When the selection is not exactly one item, it disables every
        /// entry and returns without showing the menu.
        /// </summary>
        private void m_listView_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }

            if ((m_listView.SelectedItems == null) || (m_listView.SelectedItems.Count != 1))
            {
                foreach (ToolStripItem item in m_menuListView.Items)
                {
                    item.Enabled = false;
                }
                return;
            }

            foreach (ToolStripItem item in m_menuListView.Items)
            {
                item.Enabled = true;
            }

            m_menuListView.Show(m_listView, e.Location);
        }

        /// <summary>
        /// Double-clicking a thumbnail opens live video for that camera, the same as the menu
        /// entry.
        /// </summary>
        private void m_listView_DoubleClick(object sender, EventArgs e)
        {
            if ((m_listView.SelectedItems != null) && (m_listView.SelectedItems.Count == 1))
            {
                VideoSnapshot snapshot = GetSelectedVideoSnapshot();
                if (snapshot == null)
                {
                    return;
                }

                DeviceTools.ShowLiveVideoDialog(GetSelectedDevice(), snapshot.CameraID, false);
            }
        }

        /// <summary>
        /// Unchecking the checked button re-checks it, so one scope is always selected. Checking it
        /// unchecks the other button and toggles the scan.
        /// </summary>
        private void CheckBoxSelectedDevices_CheckStateChanged(object sender, EventArgs e)
        {
            if (m_radioButtonsEventLocked)
                return;
            m_radioButtonsEventLocked = true;
            if (!m_checkBoxSelectedDevices.Checked)
            {
                m_checkBoxSelectedDevices.Checked = true;
            } 
            else
            {
                m_checkBoxAllDevices.Checked = false;
                m_buttonRefresh_Click(null, null);
            }
            m_radioButtonsEventLocked = false;
        }

        /// <summary>
        /// Mirror of the selected-devices handler. The lock flag stops the programmatic Checked
        /// changes from re-entering either handler.
        /// </summary>
        private void CheckBoxAllDevices_CheckStateChanged(object sender, EventArgs e)
        {
            if (m_radioButtonsEventLocked)
                return;
            m_radioButtonsEventLocked = true;
            if (!m_checkBoxAllDevices.Checked)
            {
                m_checkBoxAllDevices.Checked = true;
            }
            else
            {
                m_checkBoxSelectedDevices.Checked = false;
                m_buttonRefresh_Click(null, null);
            }
            m_radioButtonsEventLocked = false;
        }

        /// <summary>
        /// Restores the rectangle saved by WriteSettings, or the given default when none is stored.
        /// </summary>
        private void SnapshotListDialog_Load(object sender, EventArgs e)
        {
            Config.RestoreDialogRect("/config/ConfigManager/SnapshotListDialog", this, new Rect(200, 200, 744, 568));
        }
        #endregion
    }
}
