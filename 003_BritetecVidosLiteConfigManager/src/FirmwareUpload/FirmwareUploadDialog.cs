/*
 * Shows the firmware upload state of a set of devices, one tree row each, and hands them to the
 * shared firmware update queue that performs the upload. The constructor merges the given devices
 * with those already queued and builds a DeviceNode per device. It then waits for every device's
 * current and minimum firmware versions before IsUploadInProgress may enable Start. Each
 * DeviceNode follows its device's update events and refreshes its own cells on the UI thread,
 * while the dialog recounts states for the buttons and status label. AddUploadTargets adds devices
 * and firmware files later, joining a running upload once one exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Threading.Tasks;

using Britetec.Util;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Utility.Comparer;
using DBTreeListViewNode = Britetec.VidosLite.ConfigManager.DBControls.DBTreeListViewNode;

using DevComponents.AdvTree;
using DevComponents.DotNetBar.Controls;
using Microsoft.Extensions.DependencyInjection;
using Britetec.VidosLite.ConfigManager.Components.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Icons;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
	/// <summary>
	/// This class encapsulates the dialog showing the status of the selected devices and handling the firmware upload.
	/// </summary>
	public class FirmwareUploadDialog : System.Windows.Forms.Form
	{
		#region Public interface

		/// <summary>
		/// Root of this dialog's configuration keys; width, height and each column's width are
		/// stored beneath it, e.g. ".../Dialog/Column3Width" for the Name column.
		/// </summary>
		private const string DialogConfigPath = "/config/ConfigManager/FirmwareUpload/Dialog";
		private const string DialogWidthConfigPath = DialogConfigPath + "/Width";
		private const string DialogHeightConfigPath = DialogConfigPath + "/Height";

		/// <summary>
		/// Translates the given text in the context of this dialog.
		/// </summary>
		public static string tr(string text)
		{
			// The dialog name is passed as the translation context, so the same text can be
			// translated differently in other dialogs.
			return Translator.Translate("FirmwareUploadDialog", text);
		}

		/// <summary>
		/// Firmware Upload Status Indexes
		/// </summary>
		public enum TreeColumns
		{
			/// <summary>
			/// These values are cell indexes within a row. Cell 0 holds the node text, and
			/// AddDevices adds MAC, type and name as cells 1 to 3, so current version, target
			/// version, status and the progress bar land at 4 to 7.
			/// </summary>
			CurrentFW = 0x04,
			TargetFW = 0x05,
			Status = 0x06,
			Progress = 0x07
		}

		/// <summary>
		/// devices may be null; targetPaths are the firmware files given to FirmwareHelper, and
		/// without any of them Start is never enabled.
		/// </summary>
		public FirmwareUploadDialog(IEnumerable<IDevice> devices, params string[] targetPaths)
		{
			// Instance is set before anything else so the open dialog can be reached through the
			// static property; OnClosed and Dispose clear it again.
			Instance = this;
			/// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.SuspendLayout();
			this.Icon = IconManager.CmIcon;
			this.BackColor = ColorScheme.DialogBackgroundColor;

			this.Text = tr("Firmware Upload Status");
			m_buttonStart.Text = tr("Start");
			// Start stays disabled until the version requests started at the end of the
			// constructor have all completed.
			m_buttonStart.Enabled = false;
			m_buttonClose.Text = tr("Close");
			m_verify.Label = tr("Verify firmware files before upload");

			m_toolTip = new ToolTip();
			m_toolTip.IsBalloon = true;
			m_toolTip.AutoPopDelay = 5000;
			m_toolTip.ShowAlways = true;
			m_toolTip.ToolTipTitle = "";

			m_toolTip.SetToolTip
				(
					m_verify,
					tr(
						"Checks whether the selected firmware matches the chosen device and ensures it contains a valid upgrade.\r\n" +
                            "Disable this option to allow firmware downgrade."
                    )
				);

			Dialogs.IxdalinDialog.SetStartPosition(this);

			// The checkbox and CheckFirmwareCompatibility start from the stored setting, which
			// defaults to true. The handler is attached only afterwards, so this initial
			// assignment does not write the setting back.
			m_verify.Checked = CheckFirmwareCompatibility = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/FirmwareUpload/CheckFirmwareFiles", true);
			m_verify.CheckedChanged += OnVerifyChanged;
			// Init firmware helper
			m_firmwareHelper = new FirmwareHelper(targetPaths);

			Closing += FirmwareUploadDialog_Closing;

			m_treeView = new DBTreeListView(true, true);
			((System.ComponentModel.ISupportInitialize)(m_treeView)).BeginInit();
			m_treeView.Location = new System.Drawing.Point(8, 8);
			// The tree fills the dialog width minus a margin and reaches down to half a rem above
			// the Close button; with all four anchors it then grows with the dialog.
			m_treeView.Size = new System.Drawing.Size(Width - 30, m_buttonClose.Top - m_treeView.Top - WinUtil.REM_0_5);
			m_treeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			m_treeView.Name = "m_treeView";
			m_treeView.TabIndex = 0;
			m_treeView.DragDropEnabled = false;
			m_treeView.HotTracking = false;
			m_treeView.MultiSelect = true;
			m_treeView.ToolTipEnabled = true;

			m_treeView.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
			m_treeView.ContextMenuStrip.Opening += ContextMenuStrip_Opening;

			Controls.Add(m_treeView);

			m_menuDelete = new ToolStripMenuItem();
			m_menuDelete.Text = tr("Delete");
			m_menuDelete.Image = IconManager.GetImageFromIxdalinFont("\uE118");
			m_menuDelete.Click += m_menuDelete_Click;
			m_treeView.ContextMenuStrip.Items.Add(m_menuDelete);

			AdvTreeColumnHeader colHeader = new AdvTreeColumnHeader();
			colHeader.SortingEnabled = false;
			// Sorting by header click is off, but the IP address comparer stays attached to the
			// first column, which AddDevices sorts in code.
			colHeader.SortComparer = new IpAddressAdvTreeComparer(colHeader, 0);

			// Each column's width comes from configuration, with the given number as the default;
			// indexes 0 to 7 match the keys SaveDialogSettings writes.
			m_treeView.AddColumnHead(DBProperty.UrlID, tr("IP address"), GetColumnWidth(0, 165), true, true, colHeader);
			m_treeView.AddColumnHead(DBProperty.MacAddress, tr("MAC address"), GetColumnWidth(1, 180), true, false);
			m_treeView.AddColumnHead(DBProperty.Type, tr("Type"), GetColumnWidth(2, 315), true, false);
			m_treeView.AddColumnHead(DBProperty.Name, tr("Name"), GetColumnWidth(3, 270), true, false);
			m_treeView.AddColumnHead(tr("Current version"), GetColumnWidth(4, 150), true, false);
			m_treeView.AddColumnHead(tr("Target version"), GetColumnWidth(5, 140), true, false);
			m_treeView.AddColumnHead(tr("Status"), GetColumnWidth(6, 123), true, false);
			m_treeView.AddColumnHead(tr("Progress"), GetColumnWidth(7, 123), true, false);

			((System.ComponentModel.ISupportInitialize)(m_treeView)).EndInit();

			// Add all selected devices
			// Add all queued devices
			var devList = new List<IDevice>(devices ?? Enumerable.Empty<IDevice>());
			// Devices already waiting in the global queue are listed too, after the devices passed
			// in, and a device passed in is not added a second time.
			devList.AddRange(UpdateQueue.GetUpdates().Select(u => u.Device).Where(d => !devList.Contains(d)));
			// AddDevices also drops nulls and duplicates, so the Contains check above only trims
			// the list early.
			AddDevices(devList);

			this.ResumeLayout(false);

			// Not awaited, so the constructor returns at once and Start is enabled later through
			// IsUploadInProgress(true). Overload resolution picks the parameterless overload here.
			this.RequestMinFwVersion();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// This part runs on both the disposing and finalizer paths, so the devices' update
			// objects no longer call back into this form.
			Closing -= FirmwareUploadDialog_Closing;
			if (m_verify != null)
				m_verify.CheckedChanged -= OnVerifyChanged;

			foreach (var kvp in m_deviceNodeByDevice)
				RemoveEventHandlers(kvp.Key);

			if (disposing)
			{
				if (m_toolTip != null)
				{
					m_toolTip.RemoveAll();
					m_toolTip.Dispose();
					m_toolTip = null;
				}

				if (m_treeView != null && !m_treeView.IsDisposed)
				{
					if (m_treeView.SelectedNodes != null && m_treeView.SelectedNodes.Count > 0)
						m_treeView.SelectedNodes.Clear();

					m_treeView.SelectedNode = null;

					if ((m_treeView.Nodes).Count > 0)
					{
						// The nodes are copied to an array first because RemoveNode changes the
						// Nodes collection that is being walked.
						Node[] nodes = new Node[m_treeView.Nodes.Count];
						m_treeView.Nodes.CopyTo(nodes, 0);

						foreach (Node child in nodes)
						{
							m_treeView.RemoveNode(child);
							// The cast matters: DeviceNode declares its own non-virtual Dispose,
							// which detaches its device event handlers first, and a call through
							// the Node type would not reach it.
							DeviceNode node = child as DeviceNode;
							if (node != null)
								node.Dispose();
							else
								child.Dispose();
						}
					}
				}

				if (components != null)
				{
					components.Dispose();
				}
			}

			m_deviceNodeByDevice.Clear();
			// Dispose clears Instance as OnClosed does, so a form that is disposed without being
			// closed does not stay reachable.
			Instance = null;
			base.Dispose(disposing);
		}

		#endregion


		#region Member variables
		/// <summary>
		/// One entry per shown device. Its key set drives every count in IsUploadInProgress and
		/// every hand-off to the queue, and a device is added only after its node is fully built.
		/// </summary>
		private Dictionary<IDevice, DeviceNode> m_deviceNodeByDevice = new Dictionary<IDevice, DeviceNode>();

		private DBTreeListView m_treeView;
		/// <summary>
		/// Set once Start was clicked; from then on, devices added through AddUploadTargets go
		/// straight into the running upload instead of waiting for Start.
		/// </summary>
		private bool m_actionPerformed;
		/// <summary>
		/// Guards DisableStartButton so its selection-blocking handler is attached to the tree only
		/// once.
		/// </summary>
		private bool m_startDisabled;
		private FirmwareHelper m_firmwareHelper;

		private System.Windows.Forms.ToolStripMenuItem m_menuDelete;

		private Design.GalvoBex.Button m_buttonClose;
		private Design.GalvoBex.Button m_buttonStart;
		private Design.GalvoBex.CheckBox m_verify;
		private System.Windows.Forms.Label m_labelStatus;
		private System.Windows.Forms.ToolTip m_toolTip;
		private const int DefaultDialogWidth = 1540;
		private const int DefaultDialogHeight = 400;

		#endregion

		/// <summary>
		/// Gets/Sets whether the incompatible firmware check prior to upload is enabled.
		/// </summary>
		private bool CheckFirmwareCompatibility { get; set; }
		/// <summary>
		/// Global firmware upload queue.
		/// </summary>
		private static IFirmwareUpdateQueue UpdateQueue => GlobalState.Instance.ServiceProvider.GetRequiredService<IFirmwareUpdateQueue>();

		#region Member methods
		/// <summary>
		/// Adds nodes that show the upload status of the given devices.
		/// </summary>
		/// <param name="devices">devices to add.</param>
		/// <returns>Returns the devices that were newly added.</returns>
		private List<IDevice> AddDevices(IEnumerable<IDevice> devices)
		{
			// Returns only the devices that were not shown before; AddUploadTargets uses this list
			// to request access and versions for just those devices.
			var result = new List<IDevice>();
			// A null sequence returns an empty list at once, and the sort below is then skipped as
			// well.
			if (devices == null)
			{
				return result;
			}
			// Null entries are skipped and duplicates collapse, so passing the same device twice
			// adds only one row.
			foreach (IDevice dev in devices.Where(device => device != null).Distinct())
			{
				if (!m_deviceNodeByDevice.ContainsKey(dev))
				{
					// ResetFinishedStates runs before Update reads the device's state, so the row
					// shows the state after the reset.
					dev.FirmwareUpdate.ResetFinishedStates();
					// Add tree node
					DeviceNode node = new DeviceNode(dev);
					// The dialog subscribes in addition to the node's own subscription: the node
					// refreshes its row, while the dialog recounts totals for the buttons and the
					// label.
					dev.FirmwareUpdate.stateChanged += OnUpdateStateChanged;

					m_treeView.AddNode(null, node);

					node.AddCell(dev.MacAddress);
                    node.AddCell(dev.TypeStringOEM);
					node.AddCell(dev.Name);

                    // Rcpp devices show their version in the human-readable VideoJet format with
                    // leading zeros; other devices show SWVersion as it is.
                    if (dev.DeviceClassType == DeviceClassType.Rcpp)
                    {
                        node.AddCell(VersionTools.FormatVersionStringLeadingZeros(VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable, dev.SWVersion)));
                    }
                    else
                    {
                        node.AddCell(dev.SWVersion);
                    }

                    // The target version and status cells start empty and are filled by the node's
                    // event handlers.
                    node.AddCell(string.Empty);
					node.AddCell(string.Empty);
					// The bar's range of 0 to 100 is what the Progress setter checks values
					// against; this control becomes the Progress cell at index 7.
					ProgressBarX pbar = new ProgressBarX();
					pbar.Minimum = 0;
					pbar.Maximum = 100;
					pbar.Step = 1;
					pbar.Value = 0;
					pbar.Height = 20;
					node.AddCell(pbar);

					// Update copies the device's current progress, target version and status into
					// the cells that exist now.
					node.Update();

					// Add to dict at end.
					m_deviceNodeByDevice.Add(dev, node);
					// result collects only the devices that were not already in the map.
					result.Add(dev);
				}
			}

			// Rows are re-sorted by the IP address column in descending order after every call,
			// even when no device was added.
			m_treeView.SortColumnIndex = 0;
			m_treeView.ColumnHeaderSortDirection = eSortDirection.Descending;
			m_treeView.SortNodes(m_treeView.Nodes, false);

			return result;
		}

        /// <summary>
        /// Keeps the property and the stored setting in step with the checkbox; the value is read
        /// when devices are handed to the queue, not earlier.
        /// </summary>
        private void OnVerifyChanged(object sender, EventArgs e)
        {
            CheckFirmwareCompatibility = m_verify.Checked;
            Config.SetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/FirmwareUpload/CheckFirmwareFiles", CheckFirmwareCompatibility);
        }

        /// <summary>
        /// Waits until all devices that added to this dialog at startup have reported there values and then
        /// activates the start button.
        /// </summary>
		private async Task RequestMinFwVersion()
		{
			// Both the minimum and the current firmware version are requested for each shown
			// device, and the method waits for all of them. If any task fails, awaiting WhenAll
			// throws and the call below does not run.
			var getVersionTasks = new List<Task<Version>>(m_deviceNodeByDevice.Keys.Select(d => d.FirmwareUpdate.GetLatestMinFwVersion()));
			getVersionTasks.AddRange(m_deviceNodeByDevice.Keys.Select(d => d.FirmwareUpdate.GetCurrentFwVersion()));
			await Task.WhenAll(getVersionTasks.ToArray());

			// Update inital values.
			this.IsUploadInProgress(true);
		}

		/// <summary>
		/// Waits until all given devices reported thier actual values, so fw verification can be executed
		/// and then adds them to a running upload if requested.
		/// </summary>
		/// <param name="devices">List of the devices for which the upgrade should be started</param>
		/// <param name="addToRunningUpload">whether the devices are added to the running upload.</param>
		private async Task RequestMinFwVersion
		(
			IEnumerable<IDevice> devices = null,
			bool addToRunningUpload = false
		)
		{
			// With no list given, all shown devices are used; nulls and duplicates are removed, so
			// a list of only nulls counts as empty.
			var deviceList =
				(devices ?? m_deviceNodeByDevice.Keys)
					.Where(device => device != null)
					.Distinct()
					.ToList();

			// With nothing to wait for, the buttons are refreshed at once, in startup mode unless
			// the call targets a running upload.
			if (deviceList.Count == 0)
			{
				IsUploadInProgress(!addToRunningUpload);
				return;
			}

			// This is the same waiting as in the parameterless overload, limited to deviceList, so
			// verification works with current versions.
			var getVersionTasks = new List<Task<Version>>(deviceList.Select(d => d.FirmwareUpdate.GetLatestMinFwVersion()));
			getVersionTasks.AddRange(deviceList.Select(d => d.FirmwareUpdate.GetCurrentFwVersion()));
			await Task.WhenAll(getVersionTasks.ToArray());

			// When Start was pressed or the queue is busy, the new devices are queued at once with
			// the current firmware files and verify setting; otherwise they wait for Start.
			if (addToRunningUpload)
			{
				UpdateQueue.Add(
					deviceList.Select(device => device.FirmwareUpdate),
					m_firmwareHelper,
					CheckFirmwareCompatibility);

				// Update inital values.
				IsUploadInProgress(false);
			}
			else
			{
				IsUploadInProgress(true);
			}
		}

		/// <summary>
		/// Activates/Deactivates the buttons as depending on whether an upload is active or not.
		/// </summary>
        private bool IsUploadInProgress(bool first = false)
        {
            // Device events arrive on other threads, so the call is marshalled synchronously to
            // the UI thread and its result is returned.
            if (InvokeRequired)
                return (bool)this.Invoke(new Func<bool, bool>(IsUploadInProgress), first);

            int  nodes     = m_deviceNodeByDevice.Values.Count();
            // Update status
            int  dataReady = m_deviceNodeByDevice.Keys.Count(d =>
                d.FirmwareUpdate.State == FirmwareUpdateState.Done);

            int  dataError = m_deviceNodeByDevice.Keys.Count(d =>
                d.FirmwareUpdate.State == FirmwareUpdateState.Error);

            // A device counts as active once it has reached Preparing or a later state and is not
            // yet finished.
            int  dataRun   = m_deviceNodeByDevice.Keys.Count(d =>
                d.FirmwareUpdate.State >= FirmwareUpdateState.Preparing && !d.FirmwareUpdate.Finished);

            int  dataQueued = m_deviceNodeByDevice.Keys.Count(d =>
                d.FirmwareUpdate.State == FirmwareUpdateState.Queued);

            // dataOverall counts rows whose state is past Waiting; nodes minus this number is how
            // many rows are still at or before Waiting.
            int  dataOverall = m_deviceNodeByDevice.Keys.Count(d =>
                d.FirmwareUpdate.State > FirmwareUpdateState.Waiting);

            int  dataFinished = m_deviceNodeByDevice.Keys.Count(d =>
                d.FirmwareUpdate.Finished);

            // Finished is true when no row is past Waiting or every row reports Finished. For
            // example, 3 rows all Waiting give dataOverall 0, so finished is true and the method
            // returns false.
            bool finished = dataOverall == 0 || dataFinished == nodes;
            // The Close button turns into Abort while at least one device is active.
            m_buttonClose.Text =  dataRun > 0 ? ActionAbort: ActionClose;

            // Without any firmware file, this method never enables Start.
            bool anyFirmwareSet = m_firmwareHelper != null && m_firmwareHelper.HasFirmwares;
            // The single & evaluates both operands; the branch is taken only on startup calls that
            // pass true and only when firmware files exist.
            if(first & anyFirmwareSet){
                // Start is enabled while some row is not past Waiting or all rows are finished.
                // For example, 3 rows with 2 past Waiting give 3 - 2 = 1 and enable Start, while 3
                // rows past Waiting with 1 finished disable it.
                if (nodes-dataOverall > 0 || finished)
                {
                    m_buttonStart.Enabled = true;
                }
                else
                {
                    DisableStartButton();
                }
            }
            else
            {
                // In every other case the checkbox is hidden, which uncovers the status label
                // placed at almost the same spot, and the label shows the four counts.
                m_verify.Visible = false;
                m_labelStatus.Text =
                    string.Format(tr("{0} finished, {1} failed, {2} active, {3} pending"),
                        dataReady,
                        dataError,
                        dataRun,
                        dataQueued);
            }

            // The return value means "still in progress"; the Close button and the Closing handler
            // both rely on it.
            return ! finished;
        }

		/// <summary>
		/// Reads configured integer value for the given name belonging to the 
		/// <see cref="DialogConfigPath"/> configuration node from the application configuration.
		/// </summary>
		/// <param name="name">name of the configuration path.</param>
		/// <param name="defaultValue">default value to use if values was not set.</param>
		/// <returns>Returns the retrieved value from configuration with the given name.</returns>
		private int GetDialogConfigInt32Value(string name, int defaultValue)
		{
			return Config.GetInt32Value(Config.ConfigFile.AppConfig, $"{DialogConfigPath}/{name}", defaultValue);
		}

		/// <summary>
		/// Reads configured width of the column with given index from the application configuration.
		/// </summary>
		/// <param name="column">index of the column to read.</param>
		/// <param name="defaultWidth">default width to use if not configured.</param>
		/// <returns>Returns the retrieved width from configuration.</returns>
		int GetColumnWidth(int column, int defaultWidth)
		{
			// Column indexes give keys such as Column0Width, the same form that SaveDialogSettings
			// writes.
			return GetDialogConfigInt32Value($"Column{column}Width", defaultWidth);
		}

		/// <summary>
		/// Restores height and width of the dialog from configuration after opening the dialog.
		/// </summary>
		private void RestoreDialogSize()
		{
			// The stored size is applied only after the form is shown, so it replaces the size set
			// in InitializeComponent.
			var dialogWidth = Config.GetInt32Value(Config.ConfigFile.AppConfig, DialogWidthConfigPath, DefaultDialogWidth);
			var dialogHeight = Config.GetInt32Value(Config.ConfigFile.AppConfig, DialogHeightConfigPath, DefaultDialogHeight);
			// Sizes are floored at MinimumSize, or at the defaults when no minimum is set. For
			// example, a stored width of 800 with MinimumSize.Width 0 becomes Math.Max(800, 1540)
			// = 1540.
			dialogWidth = Math.Max(dialogWidth, (MinimumSize.Width > 0 ? MinimumSize.Width : DefaultDialogWidth));
			dialogHeight = Math.Max(dialogHeight, (MinimumSize.Height > 0 ? MinimumSize.Height : DefaultDialogHeight));
			Size = new Size(dialogWidth, dialogHeight);
		}

		/// <summary>
		/// Saves dialog size and column widths to configuration.
		/// </summary>
		private void SaveDialogSettings()
		{
			// Width and height are saved before the tree check, so they are stored even when there
			// is no tree.
			Config.SetInt32Value(Config.ConfigFile.AppConfig, DialogWidthConfigPath, this.Width);
			Config.SetInt32Value(Config.ConfigFile.AppConfig, DialogHeightConfigPath, this.Height);

			if (m_treeView == null)
			{
				return;
			}

			for (int i = 0; i < m_treeView.Columns.Count; i++)
			{
				// A column without an absolute width falls back to its relative width, which is
				// written to the same key.
				var width = m_treeView.Columns[i].Width.Absolute;
				if (width <= 0)
				{
					width = m_treeView.Columns[i].Width.Relative;
				}
				Config.SetInt32Value(Config.ConfigFile.AppConfig, $"{DialogConfigPath}/Column{i}Width", width);
			}
		}

        /// <summary>
        /// Only updates that still know their device trigger a recount; the recount passes false,
        /// so it updates the status label and not Start.
        /// </summary>
        private void OnUpdateStateChanged(IFirmwareUpdate fwUpdate, FirmwareUpdateState old, FirmwareUpdateState current)
        {
            IDevice device = fwUpdate.Device;
            if(device == null)
                return;

            // Passing false hides the verify checkbox and shows the status counts from the first
            // state change on.
            IsUploadInProgress(false);
        }
        #endregion
        #region Event handler

        /// <summary>
        /// Load marks the dialog as loaded so that AddUploadTargets requests access itself for
        /// devices added later; the devices present now are handled here.
        /// </summary>
        private void FirmwareUploadDialog_Load(object sender, EventArgs e)
        {
            m_dialogLoaded = true;
            foreach (var device in m_deviceNodeByDevice.Keys)
                RequestDeviceAccess(device);
        }

        private void RequestDeviceAccess(IDevice device)
        {
            // Rcpp devices reached over a protocol other than http or https get a read of the
            // local HTTP port setting; all other devices are pinged.
            if (((IDeviceBase)device).URL.Protocol != "http" && ((IDeviceBase)device).URL.Protocol != "https" &&
                device.DeviceClassType == DeviceClassType.Rcpp)
            {
                // Send dummy request, to grant access to device during upgrade.
                device.ReadDeviceValue(RcppTools.RcppOpCodes.CONF_LOCAL_HTTP_PORT_r, 0, ValueOptions.ReadValueOptions());
            }
            else
            {
                device.Ping();
            }
        }

        /// <summary>
        /// Called on closing the firmware upload dialog.
        ///
        /// Informs that a running upload continues in the background.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FirmwareUploadDialog_Closing(object sender, CancelEventArgs e)
        {
            // Despite its name, complete is true when any shown device was aborted; in that case
            // no notice is shown and the result is Abort.
            bool complete = m_deviceNodeByDevice.Keys.Any(d => d.FirmwareUpdate.State == FirmwareUpdateState.Aborted);
            // Called without an argument, so this call also refreshes the label and hides the
            // checkbox.
            var inProgress = IsUploadInProgress();

            // The notice appears only when nothing was aborted and rows are still unfinished.
            if (!complete & inProgress)
            {
                TopMostMessageBox.Show(
                    tr("A firmware upload is currently in progress.") + "\n" +
                    tr("Closing this dialog will not stop the upload.") + "\n" +
                    tr("The upload will continue running in the background."),
                    tr("Information"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }

            // Handlers are removed while closing, and Dispose repeats this for the devices still
            // in the map.
            foreach (var device in m_deviceNodeByDevice.Keys)
                RemoveEventHandlers(device);

            // Closing runs after the button handlers call Close, so this DialogResult replaces the
            // one they set.
            if (complete)
            {
                this.DialogResult = System.Windows.Forms.DialogResult.Abort;
            }
            else
            {
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            base.BringToFront();
            // The window is brought to the front first and then takes its stored size.
            RestoreDialogSize();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Settings are saved before the base handler runs and before Instance is cleared.
            SaveDialogSettings();
            base.OnClosed(e);
            Instance = null;
        }

        private void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // The menu opens only when rows are selected and no shown device is past Waiting, so
            // rows can be deleted only before any upload begins.
            if (m_treeView.SelectedNodes == null || m_treeView.SelectedNodes.Count == 0 ||
                m_deviceNodeByDevice.Any(d => d.Key.FirmwareUpdate.State > FirmwareUpdateState.Waiting))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Only the dialog's own subscription is removed here; the node's handlers are removed by
        /// DeviceNode.Dispose.
        /// </summary>
        private void RemoveEventHandlers(IDevice device)
        {
            device.FirmwareUpdate.stateChanged -= OnUpdateStateChanged;
        }

        private void m_menuDelete_Click(object sender, EventArgs e)
        {
            if (m_treeView.SelectedNodes == null || m_treeView.SelectedNodes.Count == 0)
                return;

            // Copy nodes to remocve them from tree while loop below.
            List<DeviceNode> nodes = new List<DeviceNode>();
            // Selected nodes are copied first because removing nodes changes SelectedNodes during
            // the loop.
            foreach (DeviceNode n in m_treeView.SelectedNodes)
                nodes.Add(n);

            // exclude selected nodes from upload
            foreach (var node in nodes)
            {
                // The device leaves the upload and the map before its node is removed and
                // disposed.
                if (m_deviceNodeByDevice.ContainsKey(node.Device))
                {
                    RemoveEventHandlers(node.Device);
                    node.Device.FirmwareUpdate.ExcludeFromUplaod();
                    m_deviceNodeByDevice.Remove(node.Device);
                }
                // Remove node from list
                m_treeView.RemoveNode(node);

                node.Dispose();
            }

            // When no rows are left, Start is disabled and row selection is blocked.
            if (m_deviceNodeByDevice.Count == 0)
            {
                DisableStartButton();
            }
        }

        private void DisableStartButton()
        {
            // The flag keeps the lambda from being attached again, since each call would otherwise
            // add one more handler.
            if (!m_startDisabled)
            {
                m_startDisabled = true;
                m_treeView.SelectionPerCell = false;
                m_treeView.SelectedNodes.Clear();
                // Cancelling every selection keeps SelectedNodes empty, so the context menu no
                // longer opens and no row can be deleted.
                m_treeView.BeforeNodeSelect += (s, args) => { args.Cancel = true; };
            }

            // Start is disabled on every call, even when the flag was already set.
            m_buttonStart.Enabled = false;
        }

        private void m_buttonStart_Click(object sender, EventArgs e)
        {
            // From now on, devices added later go into the running upload.
            m_actionPerformed = true;

            DisableStartButton();

            // All shown devices are passed to the queue together with the current firmware files
            // and verify setting.
            UpdateQueue.Add(
                 m_deviceNodeByDevice.Select(kvp => kvp.Key.FirmwareUpdate),
                 m_firmwareHelper,
                 CheckFirmwareCompatibility);

            BringToFront();
        }

        private void m_buttonClose_Click(object sender, EventArgs e)
        {
            // This call both refreshes the counts and tells whether rows are still unfinished.
            if (IsUploadInProgress())
            {
                // Ask to abort if needed
                DialogResult ds = TopMostMessageBox.Show(
                    tr("Upload in progress.") + "\n" +
                    tr("If you abort the upload device(s) will stand in inconsistent state.") + "\n\n" +
                    tr("Do you want to abort the firmware upload?"),
                    tr("Warning"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);

                if (ds == DialogResult.No)
                {
                    return;
                }

                // After Yes, the queue is aborted and the handlers are detached before the form
                // closes.
                UpdateQueue.Abort();
                foreach (var device in m_deviceNodeByDevice.Keys)
                    RemoveEventHandlers(device);

                // Close is disabled so the button cannot be clicked again while the form closes.
                m_buttonClose.Enabled = false;
                // Prevent message box about firmware upload in progress.
                Closing -= FirmwareUploadDialog_Closing;
                // Cancel marks the aborted upload; because the Closing handler was removed, this
                // result is not replaced.
                DialogResult = System.Windows.Forms.DialogResult.Cancel;
                Close();
            }
            else
            {
                // When nothing is running, the Closing handler still runs and sets the final
                // result.
                DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Holds the open dialog, or null once it has been closed or disposed.
        /// </summary>
        public static FirmwareUploadDialog Instance { get; private set; } = null;

        /// <summary>
        /// Both texts are translated once when the type is first used; IsUploadInProgress switches
        /// the Close button between them.
        /// </summary>
        private static readonly string ActionAbort = tr("Abort");
        private static readonly string ActionClose = tr("Close");

        // Adds the given devices to the update queue and starts the upgrade
        public void AddUploadTargets(IEnumerable<IDevice> devices,  params string[] targetPaths)
        {
            // Nulls are dropped and the sequence becomes a list at once, so a lazy sequence from
            // the caller is evaluated on the calling thread.
            var manageableDevices = (devices == null)
                ? new List<IDevice>()
                : devices.Where(device => device != null).ToList();

            // Copy the strings.
            var targets = targetPaths ?? new string[0];

            // From another thread, the work is posted to the UI thread without waiting, passing
            // the filtered list and the target array.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<IEnumerable<IDevice>, string[]>(AddUploadTargets), manageableDevices, targets);
                return;
            }

            // The dialog may have closed before a posted call runs; the call then does nothing.
            if (this.IsDisposed || m_treeView == null || m_treeView.IsDisposed)
            {
                return;
            }

            // Update the firmware files.
            if (targets.Length > 0)
            {
                // New firmware files are added to those the helper already holds.
                m_firmwareHelper.AddFirmwareFiles(targets);
            }

            // Add all devices to update queue
            var addedDevices = AddDevices(manageableDevices);

            // Before Load, the Load handler requests access for all devices, so only devices added
            // later are handled here.
            if (m_dialogLoaded)
            {
                foreach (var device in addedDevices)
                    RequestDeviceAccess(device);
            }

            if (addedDevices.Count > 0)
            {
                // New devices join the running upload when Start was pressed here or the global
                // queue reports running updates.
                bool addToRunningUpload = m_actionPerformed || UpdateQueue.HasRunningUpdates();
                // Not awaited; the devices are queued only after their versions have been
                // received.
                this.RequestMinFwVersion(addedDevices, addToRunningUpload);
            }
            else
            {
                // When no device was added, the buttons and label are refreshed, in startup mode
                // only until Start was pressed.
                this.IsUploadInProgress(!m_actionPerformed);
            }
            this.BringToFront();
        }

        // Kept temporarily to stay backwards compatible.
        public void Add(IEnumerable<IDevice> devices, params string[] targetPaths)
        {
            this.AddUploadTargets(devices, targetPaths);
        }

        /// <summary>
        /// Set in the Load handler and never reset.
        /// </summary>
        private bool m_dialogLoaded;
        #endregion

        #region Overrides

        /// <summary>
        /// One tree row per device. It subscribes to its device's update events when built and must
        /// be disposed through its own Dispose to detach them.
        /// </summary>
        public class DeviceNode : DBTreeListViewNode
        {
            IDevice m_device;

            public IDevice Device { get { return m_device; } set { m_device = value; } }

            /// <summary>
            /// The getter returns 0 while no progress bar cell exists.
            /// </summary>
            public int Progress
            {
                get
                {
                    return ProgressBar?.Value ?? 0;
                }
                set
                {
                    var bar = this.ProgressBar;
                    // Values outside the bar's range are ignored; for example, 101 on a 0 to 100
                    // bar leaves the bar unchanged.
                    if (bar == null || value < bar.Minimum || value > bar.Maximum)
                    {
                        return;
                    }

                    bar.Value = value;
                    // The percentage is written as status text only while the state is Running, so
                    // other states keep their own text.
                    if (Status == FirmwareUpdateState.Running)
                        SetProgressText(value);
                }
            }

            private ProgressBarX ProgressBar
            {
                get
                {
                    // Null when the row has no progress cell yet or when the cell hosts a
                    // different control.
                    return TryGetCellInfo((int)FirmwareUploadDialog.TreeColumns.Progress)?.Cell?.HostedControl as ProgressBarX;
                }
            }

            /// <summary>
            /// The state is read live from the device, so the row never keeps its own copy.
            /// </summary>
            public FirmwareUpdateState Status { get { return m_device.FirmwareUpdate.State; } }

            /// <summary>
            /// The base node gets the device's URL ID as its text, which appears in the IP address
            /// column.
            /// </summary>
            public DeviceNode(IDevice device) : base(device.URL.ID)
            {
                m_device = device;
                // Each subscription here has a matching removal in Dispose.
                m_device.FirmwareUpdate.uploadVersionChanged += OnUploadVersionChanged;
                m_device.FirmwareUpdate.stateChanged += OnUpdateStateChanged;
                m_device.FirmwareUpdate.uploadProgressChanged += OnUploadProgressChanged;
                m_device.FirmwareUpdate.updateMessage += OnUploadMessage;
                m_device.FirmwareUpdate.retry += OnRetryUpdate;
                m_device.initialValuesReceived += OnInitialValuesReceived;
            }

            // Cannot be in constructor, because operation depends on a fully initialized instance
            public void Update()
            {
                // Replays the device's current progress, target version and state, since events
                // raised before the subscription were not received.
                this.Progress = m_device.FirmwareUpdate.Progress;
                this.OnUploadVersionChanged(m_device.FirmwareUpdate, m_device.FirmwareUpdate.CurrentUpload);
                UpdateStatus();
            }

            private void OnRetryUpdate(IFirmwareUpdate obj)
            {
                // Handlers can be raised off the UI thread and are then posted asynchronously
                // through the tree control.
                if (TreeControl.InvokeRequired)
                {
                    TreeControl.BeginInvoke(new Action<IFirmwareUpdate>(OnRetryUpdate), obj);
                    return;
                }

                this.Reset();
            }

            private void OnUploadMessage(IFirmwareUpdate sender, FirmwareUpdateState state, string message, string tooltip)
            {
                if (TreeControl.InvokeRequired)
                {
                    TreeControl.BeginInvoke(new Action<IFirmwareUpdate, FirmwareUpdateState, string, string>(OnUploadMessage), sender, state, message, tooltip);
                    return;
                }

                // Errors go through SetErrorMessage, which also fills the bar and logs; other
                // messages replace only the status text and tooltip that are given.
                if (state == FirmwareUpdateState.Error)
                {
                    this.SetErrorMessage(message, tooltip);
                    return;
                }

                if (message != null)
                {
                    this.SetText(TreeColumns.Status, message);
                }

                if (tooltip != null)
                {
                    (TreeControl as DBTreeListView)?.SetTooltipText(this, $"{m_device.Name} [{m_device.URL.ID}]", tooltip, null);
                }
            }

            private void OnUploadProgressChanged(IFirmwareUpdate sender, int progress)
            {
                if (TreeControl.InvokeRequired)
                {
                    TreeControl.BeginInvoke(new Action<IFirmwareUpdate, int>(OnUploadProgressChanged), sender, progress);
                    return;
                }

                this.Progress = progress;
            }

            private void OnUpdateStateChanged(IFirmwareUpdate instnace, FirmwareUpdateState oldState, FirmwareUpdateState newState)
            {
                // Unlike the other handlers, this one returns when the tree is missing or
                // disposed, and it posts only when the tree has a handle.
                AdvTree tree = (TreeControl as AdvTree);
                if (tree == null || tree.IsDisposed)
                    return;

                if (tree.InvokeRequired)
                {
                    if (tree.IsHandleCreated)
                        tree.BeginInvoke(new Action<IFirmwareUpdate, FirmwareUpdateState, FirmwareUpdateState>(OnUpdateStateChanged), instnace, oldState, newState);
                    return;
                }

                // When Booting ends in Available or Done, the current version column is refreshed
                // from SWVersion.
                if (oldState == FirmwareUpdateState.Booting)
                {
                    if (newState == FirmwareUpdateState.Available || newState == FirmwareUpdateState.Done)
                    {
                        UpdateFirmwareVersion();
                    }
                }

                UpdateStatus();
            }

            /// <summary>
            /// Called when the firmware version to upload has changed.
            /// </summary>
            /// <param name="arg1"></param>
            /// <param name="version"></param>
            private void OnUploadVersionChanged(IFirmwareUpdate arg1, Version version)
            {
                if (TreeControl.InvokeRequired)
                {
                    TreeControl.BeginInvoke(new Action<IFirmwareUpdate, Version>(OnUploadVersionChanged), arg1,  version);
                    return;
                }

                // A null version or one with major 0 clears the target column; for example, 0.5
                // shows nothing, while 6.3 is passed through FormatVersionStringLeadingZeros.
                string newTargetVersion = (version != null) && (version.Major != 0)
                    ? VersionTools.FormatVersionStringLeadingZeros(version.ToString())
                    : string.Empty;
                this.SetText(FirmwareUploadDialog.TreeColumns.TargetFW, newTargetVersion);
            }

            private void OnInitialValuesReceived(IDevice device, bool succeeded)
            {
                // A failed initial read leaves the shown version as it is.
                if(!succeeded)
                    return;

                this.UpdateFirmwareVersion();
            }

            /// <summary>
            /// Detaches every handler added in the constructor, then disposes the node itself
            /// through Component.Dispose.
            /// </summary>
            public void Dispose()
            {
                m_device.FirmwareUpdate.uploadVersionChanged -= OnUploadVersionChanged;
                m_device.FirmwareUpdate.stateChanged -= OnUpdateStateChanged;
                m_device.FirmwareUpdate.uploadProgressChanged -= OnUploadProgressChanged;
                m_device.FirmwareUpdate.updateMessage -= OnUploadMessage;
                m_device.FirmwareUpdate.retry -= OnRetryUpdate;
                m_device.initialValuesReceived -= OnInitialValuesReceived;

                ((Component)this).Dispose();
            }

            /// <summary>
            /// For example, progress 42 gives "42" followed by the translated "% completed".
            /// </summary>
            private void SetProgressText(int progress)
            {
                SetText(TreeColumns.Status, progress.ToString() + tr("% completed"));
            }

            /// <summary>
            /// Updates the status column depending on the current state of the upload.
            /// </summary>
            private void UpdateStatus()
            {
                // States without a case leave the status text and the bar unchanged.
                var bar = this.ProgressBar;
                switch (this.Status)
                {
                    // Booting counts as the end of the transfer: the bar is filled, a tooltip asks
                    // to wait for the reset, and the finish is logged.
                    case FirmwareUpdateState.Booting:
                        if (bar != null)
                        {
                            bar.Value = 100;
                        }

                        this.SetText(TreeColumns.Status, tr("Booting"));
                        (TreeControl as DBTreeListView)?.SetTooltipText(this, $"{m_device.Name} [{m_device.URL.ID}]", tr("Wait for device reset to be finished."), null);
                        Logger.LogInfo("Firmware upload finished for device " + m_device.URL.ID);
                        break;

                    case FirmwareUpdateState.Queued:
                        SetText(TreeColumns.Status, tr("Queued"));
                        break;

                    case FirmwareUpdateState.Running:
                        SetProgressText(this.Progress);
                        break;

                    // Error fills the bar and switches it to the paused colour; Reset switches it
                    // back.
                    case FirmwareUpdateState.Error:
                        if (bar != null)
                        {
                            bar.Value = 100;
                        }
                        SetText(TreeColumns.Status, tr("Error"));
                        if (bar != null)
                        {
                            bar.ColorTable = DevComponents.DotNetBar.eProgressBarItemColor.Paused;
                        }
                        break;

                    case FirmwareUpdateState.Aborted:
                        if (bar != null)
                        {
                            bar.Value = 100;
                        }
                        SetText(TreeColumns.Status, tr("Aborted"));
                        Logger.LogInfo("Firmware upload aborted for device " + m_device.URL.ID);
                        break;

                    // Done is shown as "Available" and refreshes the current version.
                    case FirmwareUpdateState.Done:
                        if (bar != null)
                        {
                            bar.Value = 100;
                        }
                        SetText(TreeColumns.Status, tr("Available"));
                        Logger.LogInfo("Device available after upload " + m_device.URL.ID);

                        this.UpdateFirmwareVersion();

                        break;
                }
            }

            private void UpdateFirmwareVersion()
            {
                string currUploadVersion;

                switch (m_device.DeviceClassType)
                {
                    // Rcpp devices use the VideoJet format here, unlike the human-readable format
                    // AddDevices shows at first, and an empty result keeps the old text.
                    case DeviceClassType.Rcpp:
                        currUploadVersion= VersionTools.FormatVersionStringLeadingZeros(VersionTools.GetString(VersionTools.VersionType.VideoJetFirmware, m_device.SWVersion));
                        if (!string.IsNullOrEmpty(currUploadVersion))
                        {
                            SetText(TreeColumns.CurrentFW, currUploadVersion);
                        }
                        break;
                    
                    default:
                        SetText(TreeColumns.CurrentFW, m_device.SWVersion);
                        break;
                }
            }

            /// <summary>
            /// Sets the given string to the corresponding column of the node.
            /// </summary>
            /// <param name="col"></param>
            /// <param name="val"></param>
            public void SetText(TreeColumns col, string val)
            {
                // The cell is looked up by its TreeColumns value, and the node is invalidated so
                // the change is repainted.
                this.GetCellInfo((int)col).Text = val;
                Invalidate();
            }

            /// <summary>
            /// Returns the text currently in the Status cell.
            /// </summary>
            public string GetStatusText()
            {
                return GetCellInfo((int)TreeColumns.Status).Text;
            }

            /// <summary>
            /// Updates the node to show that an error was occured
            /// and sets error message and tooltip.
            /// </summary>
            /// <param name="message">message to show</param>
            /// <param name="tooltip">additional tooltip to show</param>
            private void SetErrorMessage(string message, string tooltip = null)
            {
                // The bar is filled first; in the Running state this also writes a percentage,
                // which the message below replaces when it is not empty.
                this.Progress = 100;
                if (message == null)
                    message = string.Empty;
                if (tooltip == null)
                    tooltip = string.Empty;
                // A non-empty message becomes the status text, and also the tooltip when none was
                // given; for example, ("Timeout", null) sets both to "Timeout".
                if (message.Length > 0)
                {
                    SetText(TreeColumns.Status, message);
                    if (tooltip.Length == 0)
                        tooltip = message;
                }
                if (tooltip.Length > 0)
                {
                    (TreeControl as DBTreeListView)?.SetTooltipText(this, $"{m_device.Name} [{m_device.URL.ID}]", tooltip, null);
                }

                // The error is logged even when both the message and the tooltip are empty.
                Logger.LogError($"Error on firmware upload for device {m_device.URL.ID} {message} {tooltip}");
                Invalidate();
            }

            /// <summary>
            /// Resets the node to initial state.
            /// </summary>
            public void Reset()
            {
                // Called on a retry: progress goes back to 0, the bar returns to the normal
                // colour, and status and tooltip are cleared so the row can show the new attempt.
                this.Progress = 0;
                var bar = this.ProgressBar;
                if (bar != null)
                {
                    bar.ColorTable = DevComponents.DotNetBar.eProgressBarItemColor.Normal;
                }
                SetText(TreeColumns.Status, string.Empty);
                (TreeControl as DBTreeListView)?.SetTooltipText(this, string.Empty, string.Empty, null);
            }
        }
        #endregion
        #region Windows Form Designer generated code
        /// <summary>
        /// Disposed by Dispose only when disposing is true and the container is not null.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Creates the buttons, the checkbox and the status label; the checkbox and the label sit
        /// at almost the same position, and the constructor adds the tree later.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_buttonClose = new Design.GalvoBex.Button();
            this.m_buttonStart = new Design.GalvoBex.Button();
            this.m_verify = new Design.GalvoBex.CheckBox();
            this.m_labelStatus = new System.Windows.Forms.Label();

            this.SuspendLayout();

            // m_buttonClose
            this.m_buttonClose.AdjustSize = false;
            this.m_buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.m_buttonClose.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.m_buttonClose.DefaultChars = -1;
            this.m_buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonClose.Font = new System.Drawing.Font("Arial", 15F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.m_buttonClose.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(86)))), ((int)(((byte)(145)))));
            this.m_buttonClose.Label = "Close";
            this.m_buttonClose.Location = new System.Drawing.Point(839, 299);
            this.m_buttonClose.Name = "m_buttonClose";
            this.m_buttonClose.ReadOnly = false;
            this.m_buttonClose.Size = new System.Drawing.Size(133, 35);
            this.m_buttonClose.TabIndex = 0;
            this.m_buttonClose.Text = "Close";
            this.m_buttonClose.UseVisualStyleBackColor = false;
            this.m_buttonClose.Click += new System.EventHandler(this.m_buttonClose_Click);

            // m_buttonStart
            this.m_buttonStart.AdjustSize = false;
            this.m_buttonStart.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.m_buttonStart.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.m_buttonStart.DefaultChars = -1;
            this.m_buttonStart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonStart.Font = new System.Drawing.Font("Arial", 15F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.m_buttonStart.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(86)))), ((int)(((byte)(145)))));
            this.m_buttonStart.Label = "Start";
            this.m_buttonStart.Location = new System.Drawing.Point(694, 299);
            this.m_buttonStart.Name = "m_buttonStart";
            this.m_buttonStart.ReadOnly = false;
            this.m_buttonStart.Size = new System.Drawing.Size(133, 35);
            this.m_buttonStart.TabIndex = 1;
            this.m_buttonStart.Text = "Start";
            this.m_buttonStart.UseVisualStyleBackColor = false;
            this.m_buttonStart.Click += new System.EventHandler(this.m_buttonStart_Click);

            // m_verify
            this.m_verify.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.m_verify.AutoCheck = false;
            this.m_verify.AutoSize = true;
            this.m_verify.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.m_verify.Font = new System.Drawing.Font("Arial", 15F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.m_verify.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.m_verify.IsRadioButton = false;
            this.m_verify.Label = "Verify firmware files before upload";
            this.m_verify.Location = new System.Drawing.Point(19, 305);
            this.m_verify.MinimumSize = new System.Drawing.Size(53, 45);
            this.m_verify.Name = "m_verify";
            this.m_verify.ReadOnly = false;
            this.m_verify.Size = new System.Drawing.Size(375, 48);
            this.m_verify.TabIndex = 3;
            this.m_verify.Text = "Verify firmware files before upload";
            this.m_verify.UseVisualStyleBackColor = false;

            // m_labelStatus
            this.m_labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.m_labelStatus.AutoSize = true;
            this.m_labelStatus.Location = new System.Drawing.Point(19, 307);
            this.m_labelStatus.Name = "m_labelStatus";
            this.m_labelStatus.Size = new System.Drawing.Size(0, 20);
            this.m_labelStatus.TabIndex = 2;

            // FirmwareUploadDialog
            this.AutoScaleBaseSize = new System.Drawing.Size(8, 19);
            this.ClientSize = new System.Drawing.Size(984, 344);
            this.Controls.Add(this.m_labelStatus);
            this.Controls.Add(this.m_buttonStart);
            this.Controls.Add(this.m_buttonClose);
            this.Controls.Add(this.m_verify);
            this.Name = "FirmwareUploadDialog";
            this.Text = "Firmware Upload Status";
            this.Load += new System.EventHandler(this.FirmwareUploadDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
