/*
 * Downloads diagnostic and event logs from the first target device over BiCom reads and writes,
 * renders them as fixed-width text in a read-only rich text box, and lets the user save that text
 * to a file. LoadValues must run first: it takes the device, chooses log version 1 or 2 from its
 * device type, and picks which event counters to read. Pressing Download starts a step machine
 * held in m_downloadProgress. Each step sends a batch of requests, and replies arriving through
 * SetValue, ValueWritten and RWError bump shared counters until CheckReceive or CheckSave sees the
 * batch complete and calls GoToNextDownloadStep. The last step builds the report with InitGUI or
 * InitGUIV2 and enables Save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using Mivotra.Config.ConfigManager.Shared.Converters;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Design.ToolStrip;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	/// <summary>
	/// Summary description for G4adLogControl.
	/// </summary>
	public class G4adLogControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Owning G4adLog; it supplies the target devices, the value options for every request, the
		/// freeze state and the ReadWriteError flag.
		/// </summary>
		private G4adLog m_parent;

		#region Private members

		/// <summary>
		/// False while a batch is being sent, so replies that arrive during sending only count and
		/// cannot finish the batch early; CheckReceive and CheckSave only advance once it is true
		/// again.
		/// </summary>
		private bool m_sendRequestDone = true;
		/// <summary>
		/// Replies counted and replies expected for the current read batch; CheckReceive compares
		/// the two.
		/// </summary>
		private int m_receivedCount = 0;
		private int m_valuesToReceive = 0;
		/// <summary>
		/// Same pair for write batches, checked by CheckSave; only the TABLE_ID write fills it.
		/// </summary>
		private int m_savedCount = 0;
		private int m_valuesToSave = 0;
		/// <summary>
		/// Failures on ids other than the log table and counter ids; they count toward a full batch
		/// only to flag ReadWriteError, never to advance.
		/// </summary>
		private int m_rwErrorCount = 0;
		/// <summary>
		/// Set to 1 or 2 by LoadValues; any value other than 2 takes the version 1 path in
		/// Download, SetValue and GoToNextDownloadStep.
		/// </summary>
		private int m_logVersion = 0;
		
		private IDevice m_device;
		/// <summary>
		/// VCA subcomponent whose log table version 1 reads first; only looked up when PTZ is
		/// available, otherwise null and the VCA steps are skipped.
		/// </summary>
		private BiComSubcomponent m_vcaComponent;

		/// <summary>
		/// Command list of the current batch; rebuilt by DownloadV2, CreateValueList and
		/// CreateValueListEventCounts, and sent by LoadValuesContingent.
		/// </summary>
		private ArrayList m_commands = new ArrayList();

		/// <summary>
		/// Version 1 walks from SetVcaEntries (or SetSysCtrlEntries without a VCA component) to
		/// Done; version 2 only uses GetSysCtrlEntriesLength and GetSysCtrlEntries.
		/// </summary>
		private enum DownloadProgress {None, SetVcaEntries, GetVcaEntriesLength, GetVcaEntries, SetSysCtrlEntries, GetSysCtrlEntriesLength, GetSysCtrlEntries, GetEventCounts, Done}
		private DownloadProgress m_downloadProgress = DownloadProgress.None;
	
		/// <summary>
		/// Event indices whose counters version 1 reads, matching the *_EVENT constants below; the
		/// no-PTZ list leaves out 4 and 5, the homing events. LoadValues points m_eventCountsToRead
		/// at one of them.
		/// </summary>
		private int [] m_eventCountsToReadAll = new int[]{0,1,2,3,4,5,6,7,8,9,10,11};
		private int [] m_eventCountsToReadNoPTZ = new int[]{0,1,2,3,6,7,8,9,10,11};
		private int [] m_eventCountsToRead;

		/// <summary>
		/// Event indices, used as keys of m_eventCounts and as EVENT_COUNTER payloads.
		/// </summary>
		private static int HIGH_TEMPERATURE_EVENT = 0;
		private static int LOW_TEMPERATURE_EVENT = 1;
		private static int SECURITY_ACCESS_EVENT = 2;
		private static int CTFID_ACCESS_EVENT = 3;
		private static int HOMING_EVENT = 4;
		private static int HOMING_FAILED_EVENT = 5;
		private static int RESTART_EVENT = 6;
		private static int POWER_UP_EVENT = 7;
		private static int LOW_VOLTAGE_EVENT = 8;
		private static int VIDEO_LOSS_EVENT = 9;
		private static int EXT_COMM_EVENT = 10;
		private static int LOSS_HOME_EVENT = 11;

		/// <summary>
		/// SetValue ignores any id not starting with this prefix.
		/// </summary>
		private const string BICOM_PREFIX = "bicom:";
		/// <summary>
		/// Writing a component id here selects which table TABLE_LENGTH and TABLE_ENTRIES then
		/// read: the VCA component id, or 0 for the general log.
		/// </summary>
		private const string TABLE_ID = "bicom:0002018701us";
		private const string TABLE_LENGTH = "bicom:0002022101us";
		private const string TABLE_ENTRIES = "bicom:0002022201a";
		private const string EVENT_COUNTER = "bicom:0002022301us";
		private const string HIGHEST_TEMP_COUNTER = "bicom:0002025201ss";
		private const string LOWEST_TEMP_COUNTER = "bicom:0002025301ss";

		/// <summary>
		/// Raw byte[] log entries in reply order, decoded later by CreateEventString.
		/// </summary>
		private ArrayList m_vcaEntries = new ArrayList();
		private ArrayList m_sysCtrlEntries = new ArrayList();
		/// <summary>
		/// Version 1 counts, keyed by event index with ushort values.
		/// </summary>
		private Hashtable m_eventCounts = new Hashtable();
		/// <summary>
		/// Version 2 counts, keyed by the command tag such as "homing".
		/// </summary>
		private Dictionary<string, int> m_logCounter = new Dictionary<string, int>();

		/// <summary>
		/// Raw temperature readings; InitGUI divides them by 10 and treats the result as Celsius.
		/// </summary>
		private Int16 m_intTempHighest = 0;
		private Int16 m_intTempLowest = 0;

		/// <summary>
		/// Entry count from the last TABLE_LENGTH reply; it sizes the next CreateValueList batch.
		/// </summary>
		private UInt16 m_logLength = 0;
		private RichTextBox m_richTextBoxLog;
		private Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button m_buttonDownload;
		private Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button m_buttonSave;
		/// <summary>
		/// Set for device types whose version 2 download also reads the video loss counter, event
		/// 9.
		/// </summary>
		private Boolean m_logCounter_VideoLoss = false;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// One queued BiCom read: the value id, an optional payload, an ID passed as int tag of the
		/// value options, and a Tag passed to GetValueOptions.
		/// </summary>
		public class Command
		{
			public string Cmd = "";
			public bool PayloadSet = false;
			/// <summary>
			/// The default is only sent when PayloadSet is true, which only the payload
			/// constructors set and only for a non-null payload; DownloadV2 passes null for
			/// TABLE_LENGTH so that read goes out without a payload.
			/// </summary>
			public object Payload = (uint)0;
			public int ID = 0;
			public object Tag;

			public Command()
			{
			}

			public Command(string cmd)
			{
				Cmd = cmd;
			}

			public Command(string cmd, int id)
			{
				Cmd = cmd;
				ID = id;
			}

			public Command(string cmd, object payload, int id)
			{
				Cmd = cmd;
				Payload = payload;
				PayloadSet = (Payload != null);
				ID = id;
			}

			public Command(string cmd, object payload, int id, object tag)
			{
				Cmd = cmd;
				Payload = payload;
				PayloadSet = (Payload != null);
				ID = id;
				Tag = tag;
			}
		}

		#endregion

		/// <summary>
		/// Translates UI text in the "G4adLog" context.
		/// </summary>
		static string tr(string text) => Britetec.Translator.Translate("G4adLog", text);

		public G4adLogControl(G4adLog parent)
		{
			InitializeComponent();
			// Translated after InitializeComponent, which sets the untranslated defaults.
			m_buttonDownload.Text = tr("Download");
			m_buttonSave.Text = tr("Save");

			m_parent = parent;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_richTextBoxLog = new System.Windows.Forms.RichTextBox();
			this.m_buttonDownload = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
			this.m_buttonSave = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
			this.SuspendLayout();
			// 
			// m_richTextBoxLog
			// 
			this.m_richTextBoxLog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.m_richTextBoxLog.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.m_richTextBoxLog.Location = new System.Drawing.Point(0, 0);
			this.m_richTextBoxLog.Name = "m_richTextBoxLog";
			this.m_richTextBoxLog.ReadOnly = true;
			this.m_richTextBoxLog.Size = new System.Drawing.Size(296, 344);
			this.m_richTextBoxLog.TabIndex = 0;
			this.m_richTextBoxLog.Text = "";
			// 
			// m_buttonDownload
			// 
			this.m_buttonDownload.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.m_buttonDownload.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonDownload.Name = "m_buttonDownload";
			this.m_buttonDownload.TabIndex = 1;
			this.m_buttonDownload.Text = "Download";
			this.m_buttonDownload.DefaultChars = this.m_buttonDownload.Text.Length;
			this.m_buttonDownload.SizeChanged += new System.EventHandler(this.OnSizeChangedButtons);
			this.m_buttonDownload.AdjustSize = true;
			this.m_buttonDownload.Click += new System.EventHandler(this.m_buttonDownload_Click);
			// 
			// m_buttonSave
			// 
			this.m_buttonSave.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.m_buttonSave.Enabled = false;
			this.m_buttonSave.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonSave.Name = "m_buttonSave";
			this.m_buttonSave.TabIndex = 2;
			this.m_buttonSave.Text = "Save";
			this.m_buttonSave.DefaultChars = this.m_buttonSave.Text.Length;
			this.m_buttonSave.SizeChanged += new System.EventHandler(this.OnSizeChangedButtons);
			this.m_buttonSave.AdjustSize = true;
			this.m_buttonSave.Click += new System.EventHandler(this.m_buttonSave_Click);
			// 
			// G4adLogControl
			// 
			this.Controls.Add(this.m_buttonSave);
			this.Controls.Add(this.m_buttonDownload);
			this.Controls.Add(this.m_richTextBoxLog);
			this.Name = "G4adLogControl";
			this.Size = new System.Drawing.Size(304, 376);
			this.ResumeLayout(false);
		}
		/// <summary>
		/// Runs whenever either button resizes itself: Save goes below the text box at the left
		/// edge, Download to its right, each half a rem apart, and the control ends half a rem
		/// below them.
		/// </summary>
		private void OnSizeChangedButtons(object sender, EventArgs e)
        {
			m_buttonSave.Location = new Point(0, m_richTextBoxLog.Bottom + Britetec.VidosLite.ConfigManager.Design.GalvoBex.WinUtil.REM_0_5);
			m_buttonDownload.Location = new Point((int) m_buttonSave.Right + Britetec.VidosLite.ConfigManager.Design.GalvoBex.WinUtil.REM_0_5, (int)m_buttonSave.Top);

            Height = (int)m_buttonSave.Bottom + Britetec.VidosLite.ConfigManager.Design.GalvoBex.WinUtil.REM_0_5;
        }
        #endregion

        /// <summary>
        /// Write acknowledgement. Only TABLE_ID writes count toward the write batch, and nothing is
        /// counted when there is no parent or it is frozen.
        /// </summary>
        public void ValueWritten(string id)
		{
			if (m_parent == null)
			{
				return;
			}

			if (m_parent.State == ControlState.Freeze)
			{
				return;
			}
			
			if (id.CompareTo(TABLE_ID) == 0)
			{
				m_savedCount++;
				this.CheckSave();
			}
		}

		/// <summary>
		/// Version 1 report: header, event counts with highest and lowest temperature, the general
		/// log and, only when VCA entries were read, the VCA log. Missing counts print as empty.
		/// </summary>
		private void InitGUI()
		{
			StringWriter LogString = new StringWriter();

			LogString.Write(this.CreateHeader());

			LogString.Write(tr("Diagnostic Logs") + "\n\n");
			
			// Write events counts

			LogString.Write(this.FormatLine(tr("Event"), tr("Count") + "\n"));
			LogString.Write(this.FormatLine(tr("High Temperature"), this.GetEventCount(HIGH_TEMPERATURE_EVENT) + "\n"));

			// A reading of 452 gives 45.2 and prints rounded as 45C; with no reply the value stays
			// 0 and prints as 0C.
			double centigradeValue = m_intTempHighest / 10d;
			double fahrenheitValue = TemperatureConverter.CelsiusToFahrenheit(centigradeValue);

			LogString.Write(this.FormatLine(tr("Highest Temp."), Math.Round(fahrenheitValue).ToString() + "F / " + Math.Round(centigradeValue).ToString() + "C\n"));

			LogString.Write(this.FormatLine(tr("Low Temperature"), this.GetEventCount(LOW_TEMPERATURE_EVENT) + "\n"));

			centigradeValue = m_intTempLowest / 10d;
			fahrenheitValue = TemperatureConverter.CelsiusToFahrenheit(centigradeValue);

			LogString.Write(this.FormatLine(tr("Lowest Temp."), Math.Round(fahrenheitValue).ToString() + "F / " + Math.Round(centigradeValue).ToString() + "C\n"));

			LogString.Write(this.FormatLine(tr("Security Access"), this.GetEventCount(SECURITY_ACCESS_EVENT) + "\n"));
			LogString.Write(this.FormatLine(tr("CTFID Access"), this.GetEventCount(CTFID_ACCESS_EVENT) + "\n"));

			// Homing rows appear only with PTZ. Events 4 and 5 are only read then; event 11 is
			// read either way but only shown here.
			if (DynLayoutTools.G4ADIsPTZAvailable(IEnumerableExtensions.ToArrayList(m_parent.Info.IDynParentControl.IResourceView.Targets.Devices)))
			{
				LogString.Write(this.FormatLine(tr("Homing Event"), this.GetEventCount(HOMING_EVENT) + "\n"));
				LogString.Write(this.FormatLine(tr("Homing Failed"), this.GetEventCount(HOMING_FAILED_EVENT) + "\n"));
				LogString.Write(this.FormatLine(tr("Loss Home"), this.GetEventCount(LOSS_HOME_EVENT) + "\n"));
			}

			LogString.Write(this.FormatLine(tr("Restart"), this.GetEventCount(RESTART_EVENT) + "\n"));
			LogString.Write(this.FormatLine(tr("Low Voltage"), this.GetEventCount(LOW_VOLTAGE_EVENT) + "\n"));
			LogString.Write(this.FormatLine(tr("Power Up"), this.GetEventCount(POWER_UP_EVENT) + "\n"));
			LogString.Write(this.FormatLine(tr("Video Loss"), this.GetEventCount(VIDEO_LOSS_EVENT) + "\n"));
			LogString.Write(this.FormatLine(tr("Ext Comm Error Events"), this.GetEventCount(EXT_COMM_EVENT) + "\n"));

			LogString.Write("\n\n");
			LogString.Write(tr("General Logs") + "\n\n");

			LogString.Write(this.FormatLine(tr("Event"), tr("Time") + "\n"));
			LogString.Write(this.CreateEventString(m_sysCtrlEntries));
			
			if (m_vcaEntries.Count > 0)
			{
				LogString.Write("\n\n");

				LogString.Write(tr("VCA Logs") + "\n\n");

				LogString.Write(this.FormatLine(tr("Event"), tr("Time") + "\n"));
				LogString.Write(this.CreateEventString(m_vcaEntries));
			}

			m_richTextBoxLog.Text = LogString.ToString();

			m_buttonSave.Enabled = true;
		}

		/// <summary>
		/// Version 2 report from m_logCounter: homing, homing failed and restart rows always
		/// appear, empty when the counter is missing, while the video loss row only appears when
		/// that counter arrived. No VCA section is written.
		/// </summary>
		private void InitGUIV2()
		{
			string LogString = this.CreateHeader();

			LogString += tr("Diagnostic Logs") + "\n\n";
			
			LogString += FormatLine(tr("Event"), tr("Count") + "\n");
			LogString += FormatLine(tr("Homing Event"), (m_logCounter.ContainsKey("homing") ? m_logCounter["homing"].ToString() : "") + "\n");
			LogString += FormatLine(tr("Homing Failed"), (m_logCounter.ContainsKey("homing_failed") ? m_logCounter["homing_failed"].ToString() : "") + "\n");
			LogString += FormatLine(tr("Restart"), (m_logCounter.ContainsKey("restart") ? m_logCounter["restart"].ToString() : "") + "\n");
			if (m_logCounter.ContainsKey("video_loss"))
				LogString += FormatLine(tr("Video Loss"), m_logCounter["video_loss"].ToString() + "\n");

			LogString += "\n\n";
			LogString += tr("General Logs") + "\n\n";

			LogString += FormatLine(tr("Event"), tr("Time") + "\n");
			LogString += this.CreateEventString(m_sysCtrlEntries);
			
			m_richTextBoxLog.Text = LogString;

			m_buttonSave.Enabled = true;
		}
		
		/// <summary>
		/// Header for both reports: company name, current local date and time, device type, for
		/// version 1 also BiCom model and PAL/NTSC video type, then firmware version and MAC
		/// address.
		/// </summary>
		private string CreateHeader()
		{
			string StrHeader = IxdalinToolStripColorTable.OemCompanyNameFull + "\n";

			StrHeader = StrHeader  + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();
			StrHeader += "\n\n";
			
			StrHeader += FormatLine(tr("Device Type"), m_device.TypeInfo.Name + "\n");

			if (m_logVersion == 1)
			{
				BiComDeviceProperties properties;
				if(m_device.Capabilities.TryGetBiCom(out properties))
				{
					StrHeader += FormatLine(tr("Device Model"), properties.GetDeviceTypeString() + "\n\n");
				}

				if (DynLayoutTools.G4ADIsPAL(IEnumerableExtensions.ToArrayList(m_parent.Info.IDynParentControl.IResourceView.Targets.Devices)))
				{
					StrHeader += FormatLine(tr("Video Type"), tr("PAL") + "\n");
				}
				else
				{
					StrHeader += FormatLine(tr("Video Type"), tr("NTSC") + "\n");
				}
			}

			string StrVers = "";

			// Version 1 takes the firmware version from a subcomponent, trying the second family
			// ID when the first gives an empty string; without BiCom properties it stays empty.
			// Other versions format the device SWVersion.
			if (m_logVersion == 1)
			{
				BiComDeviceProperties properties;
				if(m_device.Capabilities.TryGetBiCom(out properties))
				{
					string StrImageBoard;
					string StrMainBoard;

					if (m_device.Type == DeviceType.BUS_DVR || 
						m_device.Type == DeviceType.BUS_NVR
					)
					{
						StrImageBoard = this.GetComponentVersion(3349); // Image main main board
						if (StrImageBoard.Length == 0)
							StrImageBoard = this.GetComponentVersion(3404); // video board platform image
                        
						StrVers = StrImageBoard + "\n";
					}
					else
					{
						StrMainBoard = this.GetComponentVersion(785);		
						if (StrMainBoard.Length == 0)//VIP550
							StrMainBoard = this.GetComponentVersion(786);

						StrVers = StrMainBoard + "\n";
					}
				}
			}
			else
			{
				StrVers = VersionTools.GetString( VersionTools.VersionType.VideoJetFirmwareHumanReadable, m_device.SWVersion, true, true) + "\n";
			}

			StrHeader += this.FormatLine(tr("Firmware Version"), StrVers);
			
			StrHeader += FormatLine(tr("MAC Address"), m_device.MacAddress + "\n");

			StrHeader += "\n\n";

			return StrHeader;
		}
		
		/// <summary>
		/// Per entry, bytes 4 to 6 big-endian are hours, byte 7 minutes and bytes 8 to 15 the event
		/// text; e.g. 00 01 2C then 1E gives "300 Hrs 30 Mins". Null and empty entries are skipped,
		/// and each non-null entry must be a byte array or the cast throws.
		/// </summary>
		private string CreateEventString(ArrayList arr)
		{
			StringWriter StrEvent = new StringWriter();

			for (int i = 0; i < arr.Count; i++)
			{
				byte [] byArr = (byte []) arr[i];

				if (byArr == null)
				{
					continue;
				}

				if (byArr.Length == 0)
				{
					continue;
				}

				int hours = ConvertArray.ToInt32(byArr, 4, 3, ByteOrder.BigEndian);
				int min = ConvertArray.ToInt32(byArr, 7, 1, ByteOrder.BigEndian);
				string eventMsg = ConvertArray.ToString(byArr, 8, 8);

				StrEvent.Write(this.FormatLine(eventMsg, hours.ToString() + " Hrs " + min.ToString() + " Mins\n"));
			}

			return StrEvent.ToString();
		}

		/// <summary>
		/// Left-aligns s1 in a 20-character column, e.g. "Restart" plus 13 spaces; longer text is
		/// not cut and pushes s2 right. s2 carries its own newline.
		/// </summary>
		private string FormatLine(string s1, string s2)
		{
			return string.Format("{0,-20:G}{1}", s1, s2);
		}

		/// <summary>
		/// The flag is not used; any call just closes the progress dialog.
		/// </summary>
		public void Freeze(bool on)
		{
			ProgressDialog.KillDialog();
		}

		/// <summary>
		/// Prepares a download without reading log data. Skips once the parent's RequestCount
		/// exceeds 1, then sets the device, log version, event list and, for PTZ devices, the VCA
		/// component. Must run before Download, which needs m_device.
		/// </summary>
		public void LoadValues()
		{
			if (m_parent.RequestCount > 1)
			{
				// Contingent load already finished
				return;
			}

			// First throws when there are no target devices.
			m_device = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.First();
			m_vcaComponent = null;

			// For the first model, event-based logs and timestamp-based logs shall be read and displayed.
			// For the second model, only event-based logs shall be read and displayed.
			switch (m_device.Type)
			{
				case DeviceType.S1_Mini:
				case DeviceType.MONITORARRAY_4K:
				case DeviceType.VG4PTZ:
				case DeviceType.VG4:
				case DeviceType.G4SL_ARRAY:
				case DeviceType.G4SL_ARRAY_ASPECT:
				case DeviceType.VJD8000:
				case DeviceType.VG4_GA:
				case DeviceType.ARRAY_SOLUTION:
				case DeviceType.G4SL_ARRAY_148:
				case DeviceType.ARRAY_SOLUTION_TOWER:
						this.m_logCounter_VideoLoss = true;
						this.m_logVersion = 2;
						break;
				case DeviceType.VIDEOJET_10C:
				case DeviceType.VIDEOJET_40C:
				case DeviceType.VIDEOJET_40DC:
				case DeviceType.VIDEOJET_OEM:
				case DeviceType.VIDEOJET_OEM_BW:
				case DeviceType.VIDEOJET_OEM_HI:
					this.m_logVersion = 2;
					break;
				default:
					this.m_logVersion = 1;
					break;
			}

			// Check for PTZ
			if (!DynLayoutTools.G4ADIsPTZAvailable(IEnumerableExtensions.ToArrayList(m_parent.Info.IDynParentControl.IResourceView.Targets.Devices)))
			{
				m_eventCountsToRead = m_eventCountsToReadNoPTZ;
			}
			else
			{
				BiComDeviceProperties properties;
				if(m_device.Capabilities.TryGetBiCom(out properties))
				{
					m_vcaComponent = properties.SubcomponentCollection.GetVcaComponent();
				}
				m_eventCountsToRead = m_eventCountsToReadAll;
			}

			// Reports back to the parent; log data is only requested when Download is pressed.
			m_parent.SendEventValueReceived();
		}

		/// <summary>
		/// Any log version but 2 takes version 1.
		/// </summary>
		private void Download()
		{
			int number = m_logVersion;
			if (number == 2)
			{
				this.DownloadV2();
			}
			else
			{
				this.DownloadV1();
			}
		}

		/// <summary>
		/// Clears earlier results and fires the two temperature reads outside any counted batch, so
		/// they never gate a step; then writes the table id, whose acknowledgement through
		/// ValueWritten and CheckSave drives the next step.
		/// </summary>
		private void DownloadV1()
		{
			m_vcaEntries.Clear();
			m_sysCtrlEntries.Clear();
			m_eventCounts.Clear();

			///
			/// Read static logs
			///

			m_device.ReadBiComValue(HIGHEST_TEMP_COUNTER, m_parent.GetValueOptions(null));
			m_device.ReadBiComValue(LOWEST_TEMP_COUNTER, m_parent.GetValueOptions(null));

			///
			/// Set VCA component id so we can read the VCA logs from that component
			///

			if (m_vcaComponent != null)
			{
				// Without a VCA component the steps jump straight to the general log, selected
				// with table id 0.
				m_downloadProgress = DownloadProgress.SetVcaEntries;
				this.WriteBiComValue(TABLE_ID, (ushort) m_vcaComponent.ID);
			}
			else
			{
				m_downloadProgress = DownloadProgress.SetSysCtrlEntries;
				this.WriteBiComValue(TABLE_ID, 0);
			}
		}

		/// <summary>
		/// One batch reads TABLE_LENGTH plus the homing, homing failed and restart counters (and
		/// video loss when enabled); each counter carries its event index as payload and ID and its
		/// name as tag, which SetValueV2 uses as key. m_eventCounts and m_vcaEntries are left
		/// untouched.
		/// </summary>
		private void DownloadV2()
		{
			m_logCounter.Clear();

			// Clear data structures appropriately
			m_sysCtrlEntries.Clear();
			m_commands.Clear();

			///
			/// Download log counters
			///
			m_receivedCount = 0;

			m_valuesToReceive = 0;
			m_rwErrorCount = 0;

			m_commands.Add(new Command(TABLE_LENGTH, null, 1));
			m_commands.Add(new Command(EVENT_COUNTER, (int)4, 4, "homing"));
			m_commands.Add(new Command(EVENT_COUNTER, (int)5, 5, "homing_failed"));
			m_commands.Add(new Command(EVENT_COUNTER, (int)6, 6, "restart"));
			if (m_logCounter_VideoLoss)
				m_commands.Add(new Command(EVENT_COUNTER, (int)9, 9, "video_loss"));

			m_downloadProgress = DownloadProgress.GetSysCtrlEntriesLength;			
			LoadValuesContingent();
		}
		/// <summary>
		/// Queues one TABLE_ENTRIES read per index 0 to count-1, with the index as ushort payload
		/// and as ID. With count 0 the batch is empty, so LoadValuesContingent completes it at once
		/// and the steps move on.
		/// </summary>
		private void CreateValueList(int count)
		{
			m_commands.Clear();

			m_receivedCount = 0;

			m_valuesToReceive = 0;
			m_rwErrorCount = 0;

			for (int ix = 0; ix < count; ix++)
			{
				m_commands.Add(new Command(TABLE_ENTRIES, (ushort) ix, ix));
			}
		}

		/// <summary>
		/// Queues one EVENT_COUNTER read per listed index: 12 reads with PTZ, 10 without.
		/// </summary>
		private void CreateValueListEventCounts()
		{
			m_commands.Clear();

			m_receivedCount = 0;

			m_valuesToReceive = 0;
			m_rwErrorCount = 0;

			for (int ix = 0; ix < m_eventCountsToRead.Length; ix++)
			{
				m_commands.Add(new Command(EVENT_COUNTER, (ushort) m_eventCountsToRead[ix], m_eventCountsToRead[ix]));
			}
		}

		/// <summary>
		/// Sends each command with a non-empty id and counts it as expected. Replies arriving
		/// meanwhile only count, and the final CheckReceive finishes the batch if all are already
		/// in. m_receivedCount is reset by the list builders, not here.
		/// </summary>
		private void LoadValuesContingent()
		{
			if (m_device == null)
			{
				return;
			}

			m_valuesToReceive = 0;
			m_rwErrorCount = 0;

			m_sendRequestDone = false;

			foreach(Command command in m_commands)
			{
				if (command == null)
				{
					continue;
				}

				if (command.Cmd.Length == 0)
				{
					continue;
				}

				m_valuesToReceive++;

				if (command.PayloadSet)
				{
					// Entry indices go as a one-element UInt16 array, MSB first; other payloads go
					// as they are.
					if (command.Cmd == TABLE_ENTRIES)
					{
						m_device.ReadBiComValue(command.Cmd, ConvertArray.ToUInt16Arr((ushort) command.Payload), ByteOrder.MSBFirst, m_parent.GetValueOptions(command.Tag).IntTag(command.ID));
					}
					else
					{
						m_device.ReadBiComValue(command.Cmd, command.Payload, ByteOrder.MSBFirst, m_parent.GetValueOptions(command.Tag).IntTag(command.ID));
					}
				}
				else
				{
					m_device.ReadBiComValue(command.Cmd, m_parent.GetValueOptions(command.Tag).IntTag(command.ID));
				}
			}

			m_sendRequestDone = true;
			CheckReceive();
		}
		/// <summary>
		/// Single read forming its own batch of one, with the id itself as options tag.
		/// </summary>
		private void ReadBiComValue(string cmd)
		{
			m_receivedCount = 0;

			m_valuesToReceive = 0;

			m_sendRequestDone = false;

			m_valuesToReceive++;
			m_device.ReadBiComValue(cmd, m_parent.GetValueOptions(cmd));

			m_sendRequestDone = true;
			CheckReceive();
		}

		private void ReadBiComValue(string cmd, object val)
		{
			m_receivedCount = 0;

			m_valuesToReceive = 0;

			m_sendRequestDone = false;

			m_valuesToReceive++;
			m_device.ReadBiComValue(cmd, val, ByteOrder.MSBFirst, m_parent.GetValueOptions(cmd));

			m_sendRequestDone = true;
			CheckReceive();
		}

		private void ReadBiComValue(string cmd, object val, string voID)
		{
			m_receivedCount = 0;

			m_valuesToReceive = 0;

			m_sendRequestDone = false;

			m_valuesToReceive++;
			m_device.ReadBiComValue(cmd, val, ByteOrder.MSBFirst, m_parent.GetValueOptions(voID));

			m_sendRequestDone = true;
			CheckReceive();
		}

		/// <summary>
		/// Single write forming a write batch of one; CheckSave advances once ValueWritten or
		/// RWError counts its acknowledgement.
		/// </summary>
		private void WriteBiComValue(string cmd, ushort val)
		{
			m_savedCount = 0;

			m_valuesToSave = 0;

			m_sendRequestDone = false;

			m_valuesToSave++;
			m_device.WriteBiComValue(cmd, val, m_parent.GetValueOptions(cmd));

			m_sendRequestDone = true;
			CheckSave();
		}

		private void GoToNextDownloadStep()
		{
			int number = m_logVersion;
			if (number == 2)
			{
				this.GoToNextDownloadStepV2();
			}
			else
			{
				this.GoToNextDownloadStepV1();
			}
		}

		/// <summary>
		/// Each case sets the next state before sending, because the sending helper's final
		/// CheckReceive or CheckSave may advance again at once. Order: select VCA table, read
		/// length, read entries, select table 0, read length, read entries, read event counts, show
		/// report. Done has no case, so later completions do nothing.
		/// </summary>
		private void GoToNextDownloadStepV1()
		{
			switch(m_downloadProgress)
			{
				case DownloadProgress.SetVcaEntries:
					m_downloadProgress = DownloadProgress.GetVcaEntriesLength;
					// Cleared so a failed length read, which RWError still counts, yields an empty
					// entry batch rather than an old length.
					m_logLength = 0;

					this.ReadBiComValue(TABLE_LENGTH);

					break;
				case DownloadProgress.GetVcaEntriesLength:
					m_downloadProgress = DownloadProgress.GetVcaEntries;

					this.CreateValueList(m_logLength);

					ProgressDialog.Instance.Value = 0;
					ProgressDialog.Instance.Maximum = m_commands.Count;
					ProgressDialog.Instance.Show();

					this.LoadValuesContingent();

					break;
				case DownloadProgress.GetVcaEntries:
					m_downloadProgress = DownloadProgress.SetSysCtrlEntries;

					this.WriteBiComValue(TABLE_ID, 0);

					break;
				case DownloadProgress.SetSysCtrlEntries:
					m_downloadProgress = DownloadProgress.GetSysCtrlEntriesLength;
					m_logLength = 0;

					this.ReadBiComValue(TABLE_LENGTH);

					break;
				case DownloadProgress.GetSysCtrlEntriesLength:
					m_downloadProgress = DownloadProgress.GetSysCtrlEntries;

					this.CreateValueList(m_logLength);

					ProgressDialog.Instance.Value = 0;
					ProgressDialog.Instance.Maximum = m_commands.Count;
					ProgressDialog.Instance.Show();

					this.LoadValuesContingent();

					break;
				case DownloadProgress.GetSysCtrlEntries:
					m_downloadProgress = DownloadProgress.GetEventCounts;

					this.CreateValueListEventCounts();

					ProgressDialog.Instance.Value = 0;
					ProgressDialog.Instance.Maximum = m_commands.Count;
					ProgressDialog.Instance.Show();

					this.LoadValuesContingent();

					break;
				case DownloadProgress.GetEventCounts:
					m_downloadProgress = DownloadProgress.Done;

					ProgressDialog.KillDialog();
					this.InitGUI();

					break;
			}
		}

		/// <summary>
		/// After the length and counters batch, reads that many general log entries, then closes
		/// the progress dialog and shows the report; the state stays GetSysCtrlEntries afterwards.
		/// </summary>
		private void GoToNextDownloadStepV2()
		{
			switch(m_downloadProgress)
			{
				case DownloadProgress.GetSysCtrlEntriesLength:
					m_downloadProgress = DownloadProgress.GetSysCtrlEntries;

					this.CreateValueList(m_logLength);

					ProgressDialog.Instance.Value = 0;
					ProgressDialog.Instance.Maximum = m_commands.Count;
					ProgressDialog.Instance.Show();

					this.LoadValuesContingent();

					break;
				case DownloadProgress.GetSysCtrlEntries:
					ProgressDialog.KillDialog();
					this.InitGUIV2();

					break;
			}
		}
		/// <summary>
		/// Keeps m_logCounter, m_commands, the log version and the device.
		/// </summary>
		public void Reset()
		{
			m_valuesToReceive = 0;
			m_savedCount = 0;
			m_receivedCount = 0;
			m_rwErrorCount = 0;

			m_downloadProgress = DownloadProgress.None;
			m_vcaComponent = null;

			m_vcaEntries.Clear();
			m_sysCtrlEntries.Clear();
			m_eventCounts.Clear();

			ProgressDialog.KillDialog();
		}

		/// <summary>
		/// Entry point for read replies; non-BiCom ids and replies without options are ignored.
		/// </summary>
		public void SetValue(string id, object val, ValueOptions vo)
		{
			if (id.StartsWith(BICOM_PREFIX) == false)
			{
				return;
			}

			if (vo == null)
			{
				return;
			}

			int number = m_logVersion;
			if (number == 2)
			{
				this.SetValueV2(id, val, vo);
			}
			else
			{
				this.SetValueV1(id, val, vo);
			}
		}

		/// <summary>
		/// Length, entry and counter replies count toward the batch and may advance the steps;
		/// temperature replies only store their value. A null value returns before counting, while
		/// a value that fails to convert is still counted.
		/// </summary>
		public void SetValueV1(string id, object val, ValueOptions vo)
		{
			if (id.CompareTo(TABLE_LENGTH) == 0)
			{
				if (val == null)
				{
					return;
				}

				try
				{
					m_logLength = Convert.ToUInt16(val);
				}
				catch 
				{
				}

				m_receivedCount++;
				this.CheckReceive();
			}
			else
				if (id.CompareTo(TABLE_ENTRIES) == 0)
			{
				if (val == null)
				{
					return;
				}

				try
				{
					// Entries are filed by the current step, so the VCA and general tables must be
					// read in separate steps.
					if (m_downloadProgress == DownloadProgress.GetVcaEntries)
					{
						m_vcaEntries.Add(val);
					}
					else if (m_downloadProgress == DownloadProgress.GetSysCtrlEntries)
					{
						m_sysCtrlEntries.Add(val);
					}
				}
				catch 
				{

				}

				m_receivedCount++;
				ProgressDialog.Instance.Value++;
				this.CheckReceive();
			}
			else
				if (id.CompareTo(EVENT_COUNTER) == 0)
			{
				if (val == null)
				{
					return;
				}

				try
				{
					// Keyed by the options' int tag, which must be the event index for
					// GetEventCount to find it. Hashtable.Add throws on a duplicate key, which is
					// swallowed, so the first count wins.
					m_eventCounts.Add(vo.iTag, Convert.ToUInt16(val));
				}
				catch 
				{
				}

				m_receivedCount++;
				ProgressDialog.Instance.Value++;
				this.CheckReceive();
			}
			else
				if (id.CompareTo(HIGHEST_TEMP_COUNTER) == 0)
			{
				if (val == null)
				{
					return;
				}

				try
				{
					m_intTempHighest = Convert.ToInt16(val);
				}
				catch 
				{
				}
			}
			else
				if (id.CompareTo(LOWEST_TEMP_COUNTER) == 0)
			{
				if (val == null)
				{
					return;
				}

				try
				{
					m_intTempLowest = Convert.ToInt16(val);
				}
				catch 
				{
				}
			}
		}

		/// <summary>
		/// Length and entry replies work as in version 1, entries always going to m_sysCtrlEntries;
		/// counter replies are stored under their options Tag string.
		/// </summary>
		public void SetValueV2(string id, object val, ValueOptions vo)
		{
			if (id.CompareTo(TABLE_LENGTH) == 0)
			{
				if (val == null)
				{
					return;
				}

				try
				{
					m_logLength = Convert.ToUInt16(val);
				}
				catch
				{
				}

				m_receivedCount++;
				CheckReceive();
			}
			if (id.CompareTo(EVENT_COUNTER) == 0)
			{
				// Added flexibility in Log Counter, handles new events without hard coding
				string tag;
				int value = 0;

				// A counter without a tag, or whose value cannot convert, is dropped without being
				// counted.
				if (vo.Tag == null)
				{
					return;
				}

				tag = vo.Tag.ToString();

				if (tag.Length == 0)
				{
					return;
				}

				try
				{
					value = Convert.ToInt32( val );
				}
				catch
				{
					return;
				}

				// Unlike version 1, a repeated tag overwrites the earlier value.
				if (!m_logCounter.ContainsKey( tag ))
				{
					m_logCounter.Add( tag, value );
				} 
				else
				{
					m_logCounter[tag] = value;
				}

				m_receivedCount++;
				this.CheckReceive();
			}
			else if (id.CompareTo(TABLE_ENTRIES) == 0)
			{
				if (val == null)
				{
					return;
				}

				try
				{
					m_sysCtrlEntries.Add(val);
				}
				catch 
				{

				}

				m_receivedCount++;
				ProgressDialog.Instance.Value++;
				this.CheckReceive();
			}
		}

		/// <summary>
		/// Empty when no count was stored, e.g. homing events on a device without PTZ, or a failed
		/// counter read.
		/// </summary>
		private string GetEventCount(int iEvent)
		{
			if (m_eventCounts.ContainsKey(iEvent))
			{
				return ((ushort) m_eventCounts[iEvent]).ToString();
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Empty when the device has no BiCom properties or no component with that family ID.
		/// </summary>
		private string GetComponentVersion(int familyID)
		{
			BiComDeviceProperties properties;
			if(m_device.Capabilities.TryGetBiCom(out properties))
			{
				BiComSubcomponent comp =  properties.SubcomponentCollection.GetComponent(familyID);

				if (comp == null)
				{
					return "";
				}

				return BiComDeviceProperties.GetVersionString(comp.Version, 10);
			}
			return string.Empty;
		}

		/// <summary>
		/// For the table and counter ids a failure counts as a reply, so the download goes on with
		/// that value missing. For other ids the progress dialog closes and the error is tallied;
		/// CheckReceive then flags ReadWriteError once replies plus errors reach the expected
		/// count. The tally is only reset when a batch is built or sent.
		/// </summary>
		public void RWError(string id, ValueOptions vo)
		{
			if (id == TABLE_LENGTH || id == TABLE_ENTRIES || id == EVENT_COUNTER || id == TABLE_ID)
			{
				if (vo.IsReadOperation)
				{
					m_receivedCount++;
					this.CheckReceive();
				}
				else
				{
					m_savedCount++;
					this.CheckSave();
				}

				return;
			}

			ProgressDialog.KillDialog();

			m_rwErrorCount++;

			if (vo.IsReadOperation)
			{
				this.CheckReceive();
			}
			else
			{
				this.CheckSave();
			}
		}

		/// <summary>
		/// Needs LoadValues to have run, since the steps use m_device and m_eventCountsToRead.
		/// </summary>
		private void m_buttonDownload_Click(object sender, System.EventArgs e)
		{
			this.Download();
		}

		/// <summary>
		/// Writes the shown report to a chosen file, named by default from the device URL plus
		/// .txt. An existing file is deleted first and any I/O error shows in a message box. Save
		/// stays disabled until a report has been built.
		/// </summary>
		private void m_buttonSave_Click(object sender, System.EventArgs e)
		{
			if (m_device == null)
			{
				return;
			}

			SaveFileDialog fileDlg = new SaveFileDialog();
			fileDlg.InitialDirectory = @"c:\";
			fileDlg.Filter = "All files (*.*)|*.*";
			fileDlg.FilterIndex = 1 ;
			fileDlg.CheckFileExists = false;
			fileDlg.RestoreDirectory = true ;

			fileDlg.FileName = m_device.URL.GetIdAsFileName() + ".txt";

			if (fileDlg.ShowDialog () != DialogResult.OK)
			{
				return;
			}

			string strFileName = fileDlg.FileName;

			if (strFileName.Length == 0)
			{
				return;
			}

			try
			{
				if (File.Exists(strFileName))
				{
					File.Delete(strFileName);
				}

				using (StreamWriter file = File.CreateText(strFileName))
				{
					file.Write(m_richTextBoxLog.Text);

					file.Close();
				}
			}
			catch(Exception ex)
			{
				TopMostMessageBox.Show(ex.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Advances once every expected reply is counted and sending has finished, clearing the
		/// count first so the same batch cannot advance twice. A batch that only fills up with
		/// errors included flags ReadWriteError instead of advancing.
		/// </summary>
		private void CheckReceive()
		{
			if (m_receivedCount == m_valuesToReceive && m_sendRequestDone == true)
			{
				m_receivedCount = 0;

				this.GoToNextDownloadStep();

				return;
			}
			if (m_receivedCount + m_rwErrorCount == m_valuesToReceive && m_sendRequestDone == true)
			{
				m_parent.ReadWriteError = true;
			}
		}

		/// <summary>
		/// Advances once every expected acknowledgement is counted and sending has finished; unlike
		/// CheckReceive it has no error branch.
		/// </summary>
		public void CheckSave()
		{
			if (m_savedCount == m_valuesToSave && m_sendRequestDone == true)
			{
				m_savedCount = 0;

				this.GoToNextDownloadStep();

			return;
			}
		}
	}
}
