/*
 * Shows a dialog that uploads a list of firmware files to several devices, one row per device with
 * status text and a progress bar. Each row is a DeviceNode that holds its own upload state: which
 * file it is on, the read position in that file's data and the progress counters. Pressing Start
 * begins a chain for every device. Upload writes one block, and the write response calls
 * ValueWritten, which calls Upload again, until the file is used up. After a boot file, a
 * one-second timer counts the device down, a two-second timer pings it until it answers, and only
 * then does the next matching file start. Closing the dialog sets an abort flag that makes every
 * later callback return early.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Timers;
using DevComponents.DotNetBar.Controls;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.RcpPlus;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.Forms;
using Britetec.VidosLite.ConfigManager.Icons;


namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
	public class FirmwareComponentUploadDialog : Form
	{
		/// <summary>
		/// Looks up the text in the translation table under this dialog's context name; the nested
		/// DeviceNode has its own copy with the same context.
		/// </summary>
		private string tr (string text) { return Translator.Translate ("FirmwareComponentUploadDialog", text); }

		// declarations of the columns
		public enum TreeViewCol
		{
			/// <summary>
			/// The member order is used as the column index into ColumnTabs, ColumnDataType, the
			/// node's SetText and Controls arrays, so it must match the order of the column headers
			/// built in the constructor.
			/// </summary>
			IpAddress,
			MacAddress,
			Type,
			Name,
			Action,
			Status,
			Progress
		}

		// represents a line (device and its attribute) in the tree
		private class DeviceNode : TreeNode
		{
			/// <summary>
			/// A tree row for one device that also carries that device's upload state. The dialog
			/// advances it with SetFirmwareFileForUpload, Upload and the timer handlers.
			/// </summary>
			public enum StatusEn { Idle, InProgress, Finished, Error, Incompletely, Aborted, Waiting };

			private IDevice m_device;
			private ProgressBarX m_progressBar;
			private StatusEn m_status;
			/// <summary>
			/// Family IDs of the device's subcomponents that also appear in the dialog's family ID
			/// list; a file is uploaded to this device only if it names one of these.
			/// </summary>
			private ArrayList m_requiredModules;
			/// <summary>
			/// True when the current file is a boot file, so the device must be given time to
			/// re-initialize before the next file.
			/// </summary>
			private bool m_waitAfterUpload;
			/// <summary>
			/// Counts one-second ticks after a boot file upload; the device is pinged when it
			/// reaches AfterUploadTicks.
			/// </summary>
			private int m_afterUploadTicksCount;

			/// <summary>
			/// False once no further matching file remains; Upload, ValueWritten and RWError ignore
			/// the node then.
			/// </summary>
			private bool m_uploadFirmware;
			// representing the current running file transfer
			private int m_currentFirmwareFile = -1;
			/// <summary>
			/// The file currently assigned to this device, or null when the file list is used up.
			/// </summary>
			private FirmwareFile m_firmwareFile;
			private int m_filePointer; // current position within the data array of the firmware file
			/// <summary>
			/// Percent added per written block; zero also marks a file whose upload has not started
			/// yet, which Upload checks.
			/// </summary>
			private double m_progressStep;
			/// <summary>
			/// Accumulated percent as a double, so fractional steps such as 0.4 add up before being
			/// cast to the bar's integer value.
			/// </summary>
			private double m_progress;

			string tr (string text) { return Translator.Translate ("FirmwareComponentUploadDialog", text); }

			public DeviceNode (IDevice device, MultiColumnTreeView treeView)
			{
				m_device = device;
				// Tab-separated cell texts for each column in TreeViewCol order. The three
				// trailing tabs leave Action and Status empty and put "0%" in the Progress column.
				this.Text = m_device.URL.ID + "\t" + m_device.MacAddress + "\t" + m_device.TypeStringOEM +
					"\t" + m_device.Name + "\t\t\t0%";

				m_progressBar = new ProgressBarX ();
				m_progressBar.Minimum = 0;
				m_progressBar.Maximum = 100;
				m_progressBar.Step = 1;
				m_progressBar.Value = 0;

				m_progressBar.Height = treeView.View.LineHeight;
				// Stretches the bar from the Progress column's tab stop to the right edge of the
				// view, with 2 pixels to spare.
				m_progressBar.Width = treeView.Width - treeView.View.ColumnTabs[(int) TreeViewCol.Progress] - 2;
				m_progressBar.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;

				// One slot per column, with only the Progress slot filled, so the tree view draws
				// the bar in that column.
				Control [] controls = new Control [(int) TreeViewCol.Progress + 1];
				controls [(int) TreeViewCol.Progress] = m_progressBar;
				Controls = controls;
			}

			public IDevice Device
			{
				get { return m_device; }
				set { m_device = value; }
			}

			public ProgressBarX ProgressBar
			{
				get { return m_progressBar; }
			}

			public int ProgressBarValue
			{
				get
				{
					return m_progressBar.Value;
				}

				// Values above Maximum (100) and unchanged values are ignored, so the status text
				// is only rewritten on a real change. For example, 37 shows "37% completed".
				set
				{
					if (value <= m_progressBar.Maximum)
					{
						if (m_progressBar.Value != value)
						{
							m_progressBar.Value = value;
							// Any exception from writing the status cell is swallowed, so a
							// drawing problem cannot stop the upload chain that sets this value.
							try
							{
								SetText ((int) FirmwareComponentUploadDialog.TreeViewCol.Status, (m_progressBar.Value*100/m_progressBar.Maximum) + tr ("% completed"));
							}
							catch {}
						}
					}
				}
			}

			public string Action
			{
				set { SetText ((int) TreeViewCol.Action, value); }
			}

			public StatusEn Status
			{
				get { return m_status; }
				// Each assignment immediately rewrites the Status column text through
				// UpdateStatus.
				set
				{
					m_status = value;
					UpdateStatus ();
				}
			}

			public ArrayList RequiredModules
			{
				get { return m_requiredModules; }
				set { m_requiredModules = value; }
			}

			public bool WaitAfterUpload
			{
				get { return m_waitAfterUpload; }
				set { m_waitAfterUpload = value; }
			}

			public int AfterUploadTicksCount
			{
				get { return m_afterUploadTicksCount; }
				set { m_afterUploadTicksCount = value; }
			}

			public bool UploadFirmware
			{
				get { return m_uploadFirmware; }
				set { m_uploadFirmware = value; }
			}

			public int CurrentFirmwareFile
			{
				get { return m_currentFirmwareFile; }
				set { m_currentFirmwareFile = value; }
			}

			public FirmwareFile FirmwareFile
			{
				get { return m_firmwareFile; }
				set { m_firmwareFile = value; }
			}

			public int FilePointer
			{
				get { return m_filePointer; }
				set { m_filePointer = value; }
			}

			public double ProgressStep
			{
				get { return m_progressStep; }
				set { m_progressStep = value; }
			}

			public double Progress
			{
				get { return m_progress; }
				set { m_progress = value; }
			}

			/// <summary>
			/// Maps the status to its translated text; InProgress shows the bar's current
			/// percentage instead of a fixed word.
			/// </summary>
			private void UpdateStatus ()
			{
				switch (m_status)
				{
					case StatusEn.Idle:
						SetText ((int)TreeViewCol.Status, tr("Idle"));
						break;

					case DeviceNode.StatusEn.InProgress:
						try
						{
							SetText ((int) TreeViewCol.Status, (m_progressBar.Value*100/m_progressBar.Maximum) + tr("% completed"));
						}
						catch {}
						break;

					case StatusEn.Finished:
						SetText ((int) TreeViewCol.Status, tr("Finished"));
						break;

					case StatusEn.Error:
						SetText ((int) TreeViewCol.Status, tr("Error"));
						break;

					case StatusEn.Aborted:
						SetText ((int) TreeViewCol.Status, tr("Aborted"));
						break;

					case StatusEn.Incompletely:
						SetText ((int) TreeViewCol.Status, tr("Incomplete"));
						break;

					case StatusEn.Waiting:
						SetText ((int) TreeViewCol.Status, tr("Waiting"));
						break;
				}
			}
		}
		//////////////////////////////////////////////////

		public const int AfterUploadTicks = 20;

		/// <summary>
		/// Maps each IDevice to its DeviceNode; the write and ping callbacks only receive the
		/// device and use this table to find the row.
		/// </summary>
		private Hashtable m_deviceNodes = new Hashtable ();
		/// <summary>
		/// Ordered list of firmware files; each node walks it by index through CurrentFirmwareFile.
		/// </summary>
		private ArrayList m_firmwareFiles;
		private MultiColumnTreeView m_treeView;
		private Design.GalvoBex.Button m_buttonClose;
		private Design.GalvoBex.Button m_buttonStart;
		private System.ComponentModel.Container components;


		/// <summary>
		/// Builds the tree view and one row per non-null device, reads the G4i files and assigns
		/// each device its first matching file. Start stays disabled if a file cannot be read.
		/// </summary>
		public FirmwareComponentUploadDialog (IEnumerable<IDevice> devices, ArrayList firmwareFiles, ArrayList familyIDs)
		{
			InitializeComponent ();
			Icon = IconManager.CmIcon;
			this.BackColor = ColorScheme.DialogBackgroundColor;
			
			Text = tr("Firmware Component Upload");
			m_buttonStart.Text = tr("Start");
			m_buttonClose.Text = tr("Cancel");

			string [] columnHeaders = new string [] { tr ("IP address"), tr ("MAC address"), tr ("Type"), tr ("Name"), 
				tr ("Action"), tr ("Status"), tr ("Progress") };
			m_treeView = new MultiColumnTreeView (columnHeaders);
			m_treeView.UseWindowsLookXP ();
			m_treeView.Location = new Point (8, 8);
			m_treeView.View.LineHeight = AfterUploadTicks;
			// Fills the form width and ends half a rem above the Close button, whose position
			// InitializeComponent has already set.
			m_treeView.Size = new Size (Width - 30, m_buttonClose.Top - m_treeView.Top - WinUtil.REM_0_5);
			m_treeView.View.TabIndex = 0;
			m_treeView.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

			// Tab stops are cumulative offsets: IP 0, MAC 125, Type 235, Name 355, Action 505,
			// Status 705, Progress 805.
			m_treeView.View.ColumnTabs = new int [(int)TreeViewCol.Progress + 1];
			m_treeView.View.ColumnTabs [(int) TreeViewCol.IpAddress] = 0;
			m_treeView.View.ColumnTabs [(int) TreeViewCol.MacAddress] = m_treeView.View.ColumnTabs [(int) TreeViewCol.IpAddress] + 125;
			m_treeView.View.ColumnTabs [(int) TreeViewCol.Type] = m_treeView.View.ColumnTabs [(int) TreeViewCol.MacAddress] + 110;
			m_treeView.View.ColumnTabs [(int) TreeViewCol.Name] = m_treeView.View.ColumnTabs [(int) TreeViewCol.Type] + 120;
			m_treeView.View.ColumnTabs [(int) TreeViewCol.Action] = m_treeView.View.ColumnTabs [(int) TreeViewCol.Name] + 150;
			m_treeView.View.ColumnTabs [(int) TreeViewCol.Status] = m_treeView.View.ColumnTabs [(int) TreeViewCol.Action] + 200;
			m_treeView.View.ColumnTabs [(int) TreeViewCol.Progress] = m_treeView.View.ColumnTabs [(int) TreeViewCol.Status] + 100;

			// Per-column data types let the view sort the IP column as addresses and all the other
			// columns as text.
			m_treeView.View.AdvancedSorting = true; 
			m_treeView.View.ColumnDataType = new Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType[(int) TreeViewCol.Progress + 1];
			m_treeView.View.ColumnDataType[(int) TreeViewCol.IpAddress] = Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.IPAddress;
			m_treeView.View.ColumnDataType[(int) TreeViewCol.MacAddress] = Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.AlphaNumeric;
			m_treeView.View.ColumnDataType[(int) TreeViewCol.Type] = Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.AlphaNumeric;
			m_treeView.View.ColumnDataType[(int) TreeViewCol.Name] = Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.AlphaNumeric;
			m_treeView.View.ColumnDataType[(int) TreeViewCol.Action] = Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.AlphaNumeric;
			m_treeView.View.ColumnDataType[(int) TreeViewCol.Status] = Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.AlphaNumeric;
			m_treeView.View.ColumnDataType[(int) TreeViewCol.Progress] = Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.AlphaNumeric;
			
			Controls.Add (m_treeView);
			
			m_firmwareFiles = firmwareFiles;
			
#region fill list of devices
			// With a null device list the constructor stops here, so no file is read, no timer
			// handler is attached and the list stays empty.
			if (devices == null)
				return;
			foreach (IDevice device in devices)
			{
				if (device == null)
					continue;
				
				// the device is used always, even if it has no module that matches a module in the firmware file
				DeviceNode deviceNode = new DeviceNode (device, m_treeView);
				m_treeView.Nodes.Add (deviceNode);
				// Hashtable.Add throws on a key that is already present, so the same device must
				// not appear twice in the list.
				m_deviceNodes.Add (device, deviceNode);
				// A device without BiCom capabilities gets an empty list, matches no file and is
				// marked Finished by the first call to SetFirmwareFileForUpload below.
				deviceNode.RequiredModules = GetListOfRequiredModules (device, familyIDs);
			}
			// Sorts the rows; the dictionary, not row order, drives the upload.
			m_treeView.View.Sort ();
#endregion			
			
			for (IEnumerator e = m_firmwareFiles.GetEnumerator (); e.MoveNext (); )
			{
				FirmwareFile ff = (FirmwareFile) e.Current;
				if (ff == null)
					continue;

				if (ff.Type == FirmwareFile.FFType.G4i)
				{
					// Only G4i files are loaded here; their Data array is what Upload later cuts
					// into blocks.
					if (!ff.ReadDataFromFile ())
					{
						Logger.LogError ("Could not read file " + ff.FileInfo.FullName);
						TopMostMessageBox.Show (tr ("Could not read the following file:") + " " + ff.FileInfo.FullName,
							tr ("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
						// A single unreadable file blocks the whole upload, though the rows stay
						// visible.
						m_buttonStart.Enabled = false;
					}
				}
			}

			// timers for waiting until the device has finished re-initializing and for pinging it afterwards
			m_afterUploadTimer.Elapsed += new ElapsedEventHandler (AfterUploadTimerEventInvoke);
			// System.Timers handlers run on a thread-pool thread: the after-upload handler
			// marshals itself to the UI thread, while the ping handler runs on that thread and
			// only touches the locked queue.
			m_pingTimer.Elapsed += new ElapsedEventHandler (PingTimerEvent);
		
			// initialize the progress bars and every firmware file selection
			for (IDictionaryEnumerator e = m_deviceNodes.GetEnumerator (); e.MoveNext (); )
			{
				DeviceNode deviceNode = (DeviceNode) e.Value;
				if (deviceNode == null)
					continue;
		
				// Moves each node from index -1 to its first matching file, or to Finished if none
				// matches.
				SetFirmwareFileForUpload (deviceNode);
			}
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose ();
				}
			}
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FirmwareComponentUploadDialog));
			this.m_buttonClose = new Design.GalvoBex.Button();
			this.m_buttonStart = new Design.GalvoBex.Button();
			this.SuspendLayout();
			// 
			// m_buttonClose
			// 
			this.m_buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.m_buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonClose.Location = new System.Drawing.Point(912, 312);
			this.m_buttonClose.Name = "m_buttonClose";
			this.m_buttonClose.TabIndex = 3;
			this.m_buttonClose.Text = "Cancel";
			this.m_buttonClose.Click += new System.EventHandler(this.m_buttonClose_Click);
			// 
			// m_buttonStart
			// 
			this.m_buttonStart.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.m_buttonStart.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonStart.Location = new System.Drawing.Point(832, 312);
			this.m_buttonStart.Name = "m_buttonStart";
			this.m_buttonStart.TabIndex = 2;
			this.m_buttonStart.Text = "Start";
			this.m_buttonStart.Click += new System.EventHandler(this.m_buttonStart_Click);
			// 
			// FirmwareComponentUploadDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(990, 344);
			this.Controls.Add(this.m_buttonClose);
			this.Controls.Add(this.m_buttonStart);
			this.Name = "FirmwareComponentUploadDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Firmware Component Upload";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FirmwareComponentUploadDialog_Closing);
			this.ResumeLayout(false);

		}
		#endregion

		
		// set the firmware file for the upload process ...
		private void SetFirmwareFileForUpload (DeviceNode deviceNode)
		{
			if (deviceNode == null)
				return;

			deviceNode.FirmwareFile = null;
			// The index starts at -1, so the first call looks at file 0. With files [A, B, C] and
			// only C matching, the recursion skips A and B and stops at index 2; the next call
			// reaches 3, which equals Count, and marks the device Finished.
			deviceNode.CurrentFirmwareFile ++;
			// the current firmware file for the connected device is known
			if (deviceNode.CurrentFirmwareFile < m_firmwareFiles.Count)
			{
				deviceNode.FirmwareFile = (FirmwareFile) m_firmwareFiles [deviceNode.CurrentFirmwareFile];
				// if modules in the firmware file match the device, use this file, otherwise use the next
				if (ContainsModule (deviceNode.RequiredModules, deviceNode.FirmwareFile.G4iSettings.Devicetypes))
				{
					deviceNode.UploadFirmware = true;
					deviceNode.FilePointer = 0;
					deviceNode.Status = DeviceNode.StatusEn.Idle;
					// Resetting the pointer, progress and a zero ProgressStep makes the next
					// Upload call treat this file as a fresh start.
					deviceNode.ProgressBar.Value = 0;
					deviceNode.Progress = 0;
					deviceNode.ProgressStep = 0;
					deviceNode.ProgressBar.ColorTable = DevComponents.DotNetBar.eProgressBarItemColor.Normal;

					// after uploading a boot firmware file, wait until the device has re-initialized
					deviceNode.WaitAfterUpload = FirmwareFile.IsBootFile (deviceNode.FirmwareFile);
					deviceNode.Action = tr ("Ready to upload:") + " " + deviceNode.FirmwareFile.FileInfo.Name;
				}
				// not matching, search for the next file
				else
				{
					// Recursion advances the index until a match or the end of the list; it goes
					// at most as deep as the number of remaining files.
					SetFirmwareFileForUpload (deviceNode);
					return;
				}
			}
			// no further firmware files of the selected file list
			else
			{
				deviceNode.FirmwareFile = null;
				deviceNode.UploadFirmware = false;
				deviceNode.FilePointer = 0;
				deviceNode.Action = tr ("Done");
				deviceNode.Status = DeviceNode.StatusEn.Finished;
				// A finished device may complete the whole batch, so the overall state is checked
				// at once.
				CheckUploadStatus ();
			}
			m_treeView.Refresh ();
		}

		// the firmware upload is within the process of running
		bool m_processRunning;
		// the user has killed the process
		bool m_abortProcess;
		// the user has started the upload
		bool m_actionPerformed;
		
		// wait for the device to re-initialize after uploading a boot file
		System.Timers.Timer m_afterUploadTimer = new System.Timers.Timer (1000);
		ArrayList m_afterUploadDeviceNodes = new ArrayList ();
		// ping the devices that have finished re-initializing
		System.Timers.Timer m_pingTimer = new System.Timers.Timer (2000);
		Queue m_pingQueue = new Queue ();

		private void StartUpload ()
		{
			// Set before any write, so that closing the dialog asks for confirmation from here on.
			m_processRunning = true;
			
			for (IDictionaryEnumerator e = m_deviceNodes.GetEnumerator (); e.MoveNext (); )
			{
				DeviceNode deviceNode = (DeviceNode) e.Value;
				if (deviceNode != null)
					Upload (deviceNode.Device);
			}
			// Catches the case where every device was already Finished or Error and no chain was
			// started.
			CheckUploadStatus ();
		}

		public void AfterUploadTimerEventInvoke (object source, ElapsedEventArgs e)
		{
			// Runs the tick handling on the form's UI thread, since it changes tree rows and the
			// tree view.
			AfterUploadDelegate d = new AfterUploadDelegate (OnAfterUpload);
			this.BeginInvoke (d);
		}

		private delegate void AfterUploadDelegate ();

		private void OnAfterUpload ()
		{
			if (m_abortProcess)
				return;

			ArrayList cloneList = new ArrayList ();

			// Stopping the auto-resetting timer keeps ticks from piling up while this one is
			// handled; it is restarted below only if some device is still counting.
			m_afterUploadTimer.Enabled = false;
			bool restartTimer = false;
			
			lock (m_afterUploadDeviceNodes.SyncRoot)
			{
				for (IEnumerator e = m_afterUploadDeviceNodes.GetEnumerator (); e.MoveNext (); )
				{
					DeviceNode deviceNode = (DeviceNode) e.Current;
					if (deviceNode == null)
						continue;

					// The counter goes from 1 to 20 over twenty ticks. Ticks 1 to 19 show a
					// countdown from 19 down to 1; on tick 20 the device is queued for pinging and
					// leaves the list.
					if (++(deviceNode.AfterUploadTicksCount) != AfterUploadTicks)
					{
						deviceNode.Action = tr ("Re-initializing device") + " " + (AfterUploadTicks - deviceNode.AfterUploadTicksCount).ToString ();
						restartTimer = true;
					}
					else
					{
						cloneList.Add (deviceNode);
						deviceNode.Action = tr ("Pinging device");

						lock (m_pingQueue.SyncRoot)
						{
							m_pingQueue.Enqueue (deviceNode.Device);
						}
					}
				}

				// remove timed-out devices from the list
				// forEach is not allowed, because it's not possible to modify the collection which is enumerated
				for (IEnumerator e = cloneList.GetEnumerator (); e.MoveNext (); )
				{
					DeviceNode deviceNode = (DeviceNode) e.Current;
					// Nodes are removed only after enumeration ends, because removing during
					// enumeration makes the ArrayList enumerator throw.
					if (deviceNode != null && m_afterUploadDeviceNodes.Contains (deviceNode))
					{
						m_afterUploadDeviceNodes.Remove (deviceNode);
					}
				}
			}

			// re-start the 1-sec-timer outside the lock
			if (restartTimer)
				m_afterUploadTimer.Enabled = true;

			// Starts pinging only if it is not already running, so newly queued devices join the
			// pending round.
			if (m_pingQueue.Count > 0 && !m_pingTimer.Enabled)
				m_pingTimer.Enabled = true;

			m_treeView.Refresh ();
		}

		private void PingTimerEvent (object source, ElapsedEventArgs e)
		{
			// Disabled first so that a slow round of pings does not overlap the next tick; OnPing
			// turns it back on when a device fails to answer.
			m_pingTimer.Enabled = false;
			IDevice device = null;

			lock (m_pingQueue.SyncRoot)
			{
				while (m_pingQueue.Count > 0)
				{
					device = (IDevice) m_pingQueue.Dequeue ();
					if (device != null)
					{
						ValueOptions vo = new ValueOptions (this, new Device.ValueResponseEvent (OnPing), null);
						// Sends a BiCom ping whose answer arrives in OnPing. The queue is emptied
						// in this round, so each queued device is pinged once per tick.
						device.Ping (PingProtocolEn.BiCom, vo);
					}
				}
			}
		}

		private void OnPing (string id, object success, ValueOptions vo)
		{
			// Only a boxed true counts as an answer; null, a non-bool value or false all mean the
			// device is still unreachable.
			bool found = success != null && success is bool && (bool) success;
			IDevice device = vo.Device;

			if (m_abortProcess || device == null)
				return;

			DeviceNode deviceNode = (DeviceNode) m_deviceNodes [device];
			if (deviceNode == null)
				return;

			// An unreachable device goes back into the queue and is pinged again two seconds
			// later, with no limit on retries.
			if (!found)
			{
				lock (m_pingQueue.SyncRoot)
				{
					m_pingQueue.Enqueue (device);
				}
				
				if (!m_pingTimer.Enabled)
					m_pingTimer.Enabled = true;
			}
			else
			{
				// The device is back, so the chain moves to the next matching file and starts
				// writing it.
				SetFirmwareFileForUpload (deviceNode);
				Upload (device);
			}
		}

		// set up the file upload, write the upload values
		private void Upload (IDevice device)
		{
			if (device == null)
				return;
			if (m_abortProcess)
				return;

			DeviceNode deviceNode = (DeviceNode) m_deviceNodes [device];
			if (deviceNode == null)
				return;
			if (!deviceNode.UploadFirmware)
				return;
			if (deviceNode.FirmwareFile == null)
				return;
			if (deviceNode.FirmwareFile.Data == null)
				return;

			// Each write carries at most 1000 bytes; the last block may be shorter.
			int blockSize = 1000;

			// Status, the step and the log line are set only once per file; later calls in the
			// same chain skip this block.
			if (deviceNode.ProgressStep == 0) // at start
			{
				deviceNode.Status = DeviceNode.StatusEn.InProgress;
				// The step is 100 divided by the whole number of blocks. For 250000 bytes that is
				// 250 blocks and 0.4 percent per write; for files under 1000 bytes the divisor is
				// clamped to 1.
				deviceNode.ProgressStep = 100.0/Math.Max (1, deviceNode.FirmwareFile.Data.Length/blockSize);
				deviceNode.Progress = 0;
				Logger.LogInfo ("Device " + device.URL.ID + ", uploading file " + deviceNode.FirmwareFile.FileInfo.Name + " ...");
				deviceNode.Action = tr ("Uploading file:") + " " + deviceNode.FirmwareFile.FileInfo.Name;
			}
			
			// don't draw the status, in case of finished with errors, otherwise the status would be overwritten
			if (deviceNode.Status != DeviceNode.StatusEn.Error)
			{
				// Reads up to blockSize bytes from FilePointer on; an empty or null result means
				// the file has been fully sent.
				byte [] write = ConvertArray.Read (deviceNode.FirmwareFile.Data, deviceNode.FilePointer, blockSize);
				if (write != null && write.Length > 0)
				{
					deviceNode.FilePointer += write.Length;
					ValueOptions vo = new ValueOptions (this, new Device.ValueResponseEvent (ValueResponse), null);
					// Only one block per device is in flight: the next block is sent from the
					// response handler of this write, which may take up to 20 seconds.
					vo.WriteTimeout = 20000;
					device.WriteDeviceValue(OpCode.FwTftpBlock, 0, write, vo);
				}
				// 0 or less bytes to write
				else
				{
					// after transferring a boot firmware file, wait for boot cycle and reinitialize device
					if (deviceNode.WaitAfterUpload)
					{
						// The list is shared with OnAfterUpload, so additions are made under the
						// same lock.
						lock (m_afterUploadDeviceNodes.SyncRoot)
						{
							// keep the node in the queue for AfterUploadTicks timer ticks while the device re-initializes
							m_afterUploadDeviceNodes.Add (deviceNode);
							deviceNode.AfterUploadTicksCount = 0;
							if (!m_afterUploadTimer.Enabled)
								m_afterUploadTimer.Enabled = true;
						}
					}
					// for firmware files other than boot firmware, upload next file immediately
					else
					{
						// Moves the non-boot chain on without waiting: the next matching file is
						// assigned and its first block is sent at once.
						SetFirmwareFileForUpload (deviceNode);
						Upload (device);
					}
					return;
				}
			}

			// Reached after a block write or on an Error node; Finished and Error are the only
			// states that let the batch complete.
			if (deviceNode.Status == DeviceNode.StatusEn.Finished || deviceNode.Status == DeviceNode.StatusEn.Error)
				CheckUploadStatus ();		
		}

		// for each device an amount of firmware files is available for upload. When the file upload was sucessfull, 
		// the next backup file matching the module list of the device is taken for upload
		private void ValueWrittenInvoke (IDevice device, string id, ValueOptions vo)
		{
			ValueWrittenDelegate d = new ValueWrittenDelegate (ValueWritten);
			object [] list = new object [3] { device, id, vo };
			this.BeginInvoke (d, list);
		}

		private delegate void ValueWrittenDelegate (IDevice device, string id, ValueOptions vo);

		public void ValueWritten (IDevice device, string id, ValueOptions vo)
		{
			if (m_abortProcess)
				return;
			// unrelated response
			if (!"rcpp:09C90C31n0".Equals (id))
				return;

			// Only write responses for the firmware block id get this far; any other id returned
			// above.
			DeviceNode deviceNode = (DeviceNode) m_deviceNodes [device];
			if (deviceNode == null)
				return;
			if (!deviceNode.UploadFirmware)
				return;

			// Adds one step per written block. With a step of 0.4, the bar changes only on every
			// second or third block, and the tree view is redrawn only then.
			deviceNode.Progress += deviceNode.ProgressStep;
			if (deviceNode.ProgressBarValue != (int) (deviceNode.Progress))
			{
				deviceNode.ProgressBarValue = (int) (deviceNode.Progress);
				m_treeView.Refresh ();
			}

			Upload (device);
		}

		// read and write value response of the file upload
		private void ValueResponse (string id, object val, ValueOptions vo)
		{
			// Errors go to RWError and successful writes to ValueWritten; successful read
			// responses are ignored.
			if (vo.Error)
			{
				RWError (vo.Device, id, vo);
				return;
			}

			if (!vo.IsReadOperation)
				ValueWritten (vo.Device, id, vo);
		}

		// read and write error during the file upload
		private void RWError (IDevice device, string id, ValueOptions vo)
		{
			if (m_abortProcess)
				return;
			// unrelated error
			if (!"rcpp:09C90C31n0".Equals (id))
				return;

			DeviceNode deviceNode = (DeviceNode) m_deviceNodes [device];
			if (deviceNode == null)
				return;
			if (!deviceNode.UploadFirmware)
				return;
			
			// The Error status makes the Upload call below skip further writes, so this device's
			// chain stops and the batch completion check runs.
			deviceNode.Status = DeviceNode.StatusEn.Error;
			deviceNode.ProgressBar.ColorTable = DevComponents.DotNetBar.eProgressBarItemColor.Error;
			m_treeView.Refresh ();
			Logger.LogError ("Uploading firmware file failed for device " + device.URL.ID);

			Upload (device);
		}

		private void m_buttonStart_Click (object sender, System.EventArgs e)
		{
			// Marks that an upload was started so that closing returns OK, and relabels Close as
			// Abort while it runs.
			m_actionPerformed = true;
			m_buttonStart.Enabled = false;
			m_buttonClose.Text = tr ("Abort");
			StartUpload ();
		}

		private void m_buttonClose_Click (object sender, System.EventArgs e)
		{
			// All confirmation and cleanup happens in the Closing handler.
			Close ();
		}

		private void FirmwareComponentUploadDialog_Closing (object sender, System.ComponentModel.CancelEventArgs e)
		{
			// confirm aborting the file upload only in case the file transfer is in progress
			if (m_processRunning)
			{
				// The question is only asked while m_processRunning is set, that is, from Start
				// until every device is Finished or Error.
				string text = tr ("Upload in progress.") + "\n" +
					tr ("If you abort the upload device(s) will stand in inconsistent state.") + "\n\n" +
					tr ("Do you want to abort the firmware upload?");
				DialogResult result = TopMostMessageBox.Show (text, tr ("Warning"), 
					MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
				if (result == DialogResult.No)
				{
					// Answering No cancels the close and leaves the upload running.
					e.Cancel = true;
					return;
				}
				Logger.LogInfo ("Upload firmware components aborted.");
			}

			// Both timers are stopped and the ping queue is emptied whether or not an upload was
			// running, so no tick or pending ping runs after closing.
			m_afterUploadTimer.Enabled = false;
			m_pingTimer.Enabled = false;
			lock (m_pingQueue.SyncRoot)
			{
				m_pingQueue.Clear ();
			}

			// Sets the abort flag, so that responses still arriving from the devices are ignored.
			if (m_processRunning)
				CloseRunningProcess ();

			// The dialog result is Abort after a cancelled upload, OK once Start was pressed and
			// Cancel otherwise.
			if (m_abortProcess)
				DialogResult = DialogResult.Abort;
			else if (m_actionPerformed)
				DialogResult = DialogResult.OK;
			else
				DialogResult = DialogResult.Cancel;
		}

		// change status to aborted, the rest of the file is already written to
		// the device, the device sits in boot & has no or corrupted application code image
		private void CloseRunningProcess ()
		{
			// Every callback in the chain checks this flag first, so no further block, ping or
			// file change follows.
			m_abortProcess = true;

			// Only nodes in the middle of writing a file are relabelled Aborted; nodes that are
			// waiting, pinging or already done keep their status.
			foreach (DeviceNode deviceNode in m_treeView.Nodes)
			{
				if (deviceNode != null && deviceNode.Status == DeviceNode.StatusEn.InProgress)
					deviceNode.Status = DeviceNode.StatusEn.Aborted;
			}
		}

		// check whether the upload has completed for all devices
		private void CheckUploadStatus ()
		{
			// Locking the form keeps two completions from running the check at once.
			lock (this)
			{
				// Stays true when no node is left that is neither Finished nor Error, including
				// when the dialog has no devices.
				bool finished = true;
				for (IDictionaryEnumerator e = m_deviceNodes.GetEnumerator (); e.MoveNext (); )
				{
					DeviceNode deviceNode = (DeviceNode) e.Value;
					if (deviceNode != null &&
						deviceNode.Status != DeviceNode.StatusEn.Finished && deviceNode.Status != DeviceNode.StatusEn.Error)
					{
						finished = false;
						break;
					}
				}

				// Clearing the running flag makes a later close skip the abort question and return
				// without aborting.
				if (finished)
				{
					m_processRunning = false;
					m_buttonClose.Text = tr ("Close");
				}
			}
		}

		// return a list of file family ids - the list is used to find out, whether the device
		// is responsible for an attached tft display (client) or capture board (IVA)
		private ArrayList GetListOfRequiredModules (IDevice device, ArrayList familyIDs)
		{
			// Holds one entry per matching pair of subcomponent and family ID, so duplicate IDs in
			// either list give duplicate entries.
			ArrayList list = new ArrayList ();
			
			BiComDeviceProperties biCom;
			// Devices without BiCom capabilities return an empty list.
			if (device.Capabilities.TryGetBiCom (out biCom))
			{
				foreach (BiComSubcomponent subcomp in biCom.SubcomponentCollection.Subcomponents)
				{
					foreach (object familyID in familyIDs)
					{
						// Family IDs arrive as untyped objects and are converted to int before the
						// comparison.
						if (subcomp.FamilyID == Convert.ToInt32 (familyID))
						{
							list.Add (subcomp.FamilyID);
						}
					}
				}
			}
			
			return list;
		}

		// find out whether one of the modules in a firmware file match one of the modules that is responsible
		// for a tft display or a capture board
		private bool ContainsModule (ArrayList requiredModules, short[] modulesInFile)
		{
			// A node with no list never matches, so it moves through the files to Finished without
			// an upload.
			if (requiredModules == null)
				return false;

			for (IEnumerator e = requiredModules.GetEnumerator (); e.MoveNext (); )
			{
				int requiredModule = (int) e.Current;
				for (int i=0; i<modulesInFile.Length; i++)
				{
					// Module entries of zero or less in the file never match, even if the required
					// list holds such a value.
					if (modulesInFile [i] > 0 && modulesInFile [i] == requiredModule)
						return true;
				}
			}
			return false;
		}
	}
}
