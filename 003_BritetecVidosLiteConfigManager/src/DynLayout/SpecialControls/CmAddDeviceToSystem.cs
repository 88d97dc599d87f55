/*
 * Lets the user add the devices selected in a resource view to the root system configuration: into
 * the local configuration (add or update), or, when the root is of type CBS, through the CmCBS
 * control. LoadValues first queries user-option limits from devices whose firmware supports them,
 * and InitGUI then fills the User, Password, Group and Info slaves and builds one
 * DeviceTaskCollection per device. Pressing AddToSystem leads to SaveValues, which queues each
 * device's tasks and calls StartTasks. Each task's completion callback calls TaskFinished and then
 * CheckTask, which runs that device's next queued task and refreshes the Info status until every
 * device is done or has failed. ConfigsList fills the target-group combo of the dialog opened by
 * the Group slave's button.
 */
using Ixdalin.VideoSDK3;
using CommandLine;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Britetec.Controls;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls.PasswordEdit;
using Britetec.VidosLite.ConfigManager.ConfigFirmwares;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex.TextBox;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Setup;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	//---------------------------------------------------------------------------
	public class CmAddDeviceToSystem : DynControlManager<object>
	{
		//-----------------------------------------------------------------------
		public enum TaskEn
		{
			None,
			/// <summary>
			/// Queued by SaveValues ahead of the add, update or CBS step whenever the device was in
			/// force-password mode when InitGUI ran.
			/// </summary>
			SetInitialPassword,
			AddToLocal,
			UpdateInLocal,
			AddToCBS
		}

		//-----------------------------------------------------------------------
		public class CIDs
		{
			/// <summary>
			/// These strings equal the slave names, but the code below passes the same names to
			/// GetSlave as literals, so renaming one here alone changes nothing.
			/// </summary>
			public const string URL = "URL";
			public const string User = "User";
			public const string Password = "Password";
			public const string Group = "Group";
			public const string AddToSystem = "AddToSystem";
			public const string Info = "Info";
			public const string PasswordPolicy = "PasswordPolicy";
		}

		//-----------------------------------------------------------------------
		public class DeviceTaskCollection
		{
			/// <summary>
			/// InitGUI passes the device's force-password flag and whether the root configuration
			/// already knows the device; SaveValues uses these two flags to decide which tasks to
			/// queue.
			/// </summary>
			public DeviceTaskCollection(bool initPassword, bool attached)
			{
				this.InitPassword = initPassword;
				this.IsAttached = attached;
			}

			public string UserName { get; set; }
			public SecureString Password { get; set; }
			public string Group { get; set; } = "";
			/// <summary>
			/// The head of this list is the next task ProcessTask runs; TaskFinished removes
			/// entries from the list as they succeed.
			/// </summary>
			public List<TaskEn> Tasks { get; set; } = [];
			public bool Done { get; private set; }
			public bool Error { get; private set; }
			public bool InitPassword { get; private set; }
			public bool IsAttached { get; private set; }

			/// <summary>
			/// A failure sets Error and leaves the task in the list, and ProcessTask then stops for
			/// this device because it returns on Error. A success removes the task, and Done
			/// becomes true once the list is empty. Example: [SetInitialPassword, AddToLocal]
			/// becomes [AddToLocal] after the password succeeds, and becomes empty (Done) after the
			/// add succeeds.
			/// </summary>
			public void TaskFinished(TaskEn task, bool Success)
			{
				if (!Success)
				{
					Error = true;
					return;
				}

				Tasks.Remove(task);
				if (Tasks.Count == 0)
					Done = true;
			}
		}

		//-----------------------------------------------------------------------
		public class ConfigInfo
		{
			/// <summary>
			/// Used for entries built by AddPath; poolID is -1 when no pool applies.
			/// </summary>
			public ConfigInfo(ISystemConfig systemConfig, string path, int poolID)
			{
				this.m_systemConfig = systemConfig;
				this.m_path         = path;
				this.m_poolID       = poolID;
			}

			/// <summary>
			/// Used for device-group entries; Path stays unset until AddDeviceGroups assigns it,
			/// and the pool ID keeps its default of -1.
			/// </summary>
			public ConfigInfo(ISystemConfig systemConfig, string groupID)
			{
				this.m_systemConfig = systemConfig;
				this.GroupID        = groupID;
			}

			public string Path
			{
				get => m_path;
				set => m_path = value;
			}

			public ISystemConfig SystemConfig => m_systemConfig;
			public string GroupID { get; set; } = "";
			public int PoolID => m_poolID;

			private ISystemConfig m_systemConfig;
			private string        m_path;
			/// <summary>
			/// -1 means no pool; SetDeviceCreator copies the pool ID to the creator only when it is
			/// 0 or greater.
			/// </summary>
			public  int           m_poolID = -1;
		}

		//-----------------------------------------------------------------------
		public class ConfigsList
		{
			//-------------------------------------------------------------------
			public ConfigsList(ComboBox comboBoxGroup)
			{
				// Fills the combo with one entry per writable target (server, pool, device-group
				// path), adds an empty entry, restores the last selection and widens the drop-down
				// to fit the longest entry.
				m_comboBoxGroup = comboBoxGroup;

				// add all BRIS and SystemManager configs
				foreach (ISystemConfig systemConfig in SystemConfigCollection.SystemDataServerDictionary.Values)
				{
					// Null and read-only configurations are never offered as targets.
					if (systemConfig == null)                      continue;
					if (systemConfig.ReadOnly)                     continue;

					// Adds the configuration's root path ("") once per pool, or once without a
					// pool when the configuration has no pools.
					if(systemConfig.SCPoolCollection != null && systemConfig.SCPoolCollection.Count > 0)
					{
						foreach(var pool in systemConfig.SCPoolCollection.Elements)
						{
							AddPath(systemConfig, "", pool);
						}
					}
					else
						AddPath(systemConfig, "", null);

					// Configurations with device groups list their leaf groups; the others rebuild
					// the group hierarchy from the "|"-separated Group strings of their devices.
					if (systemConfig.SupportDeviceGroups)
					{
						foreach (SCDeviceGroup deviceGroup in systemConfig.SCDeviceGroupCollection.Elements)
							AddDeviceGroups(systemConfig, deviceGroup, "");
					}
					else
					{
						SCDeviceCollection deviceCollection = systemConfig.SCDeviceCollection;
						foreach (SCDevice scDevice in deviceCollection.Devices)
						{
							if (scDevice == null)
								continue;

							// check device
							ISystemData systemData = systemConfig.GetConfigFileRef();
							if (systemData == null)
								continue;

							// A device is used only if the configuration file also contains a
							// device node with the same ID.
							XmlNode node = systemData.GetElementAsNode("/system/devices/device[@id='" + scDevice.ID + "']");
							if (node == null)
								continue;
							string url = scDevice.URL.URL;

							if ((scDevice.ID.Length == 0)
								||
								string.IsNullOrEmpty(url)
								||
								(url == "0.0.0.0")
								||
								(scDevice.Group.Length <= 0))
								continue;

							char[]   delim   = { '|' };
							// Each prefix of the group is added. Example: Group "A|B" adds pathDB
							// "", then "|A" (GUI form "A"), then "|A|B" (GUI form "A>B"). The loop
							// stops after the full path because the length check comes after
							// AddPath.
							string[] levels  = scDevice.Group.Split(delim);
							string   pathDB  = "";
							int      lindex  = 0;
							SCPool   scPool  = null;
							if (systemConfig.SupportPools && systemConfig.SCPoolCollection != null)
								scPool = systemConfig.SCPoolCollection.GetPool(scDevice.PoolID);
							while (true)
							{
								string pathGui = GetGuiFormat(pathDB);
								AddPath(systemConfig, pathGui, scPool);
								if (levels.Length <= lindex)
									break;
								pathDB += "|" + levels[lindex++];
							}
						}
					}
				}

				// The empty item lets the user pick a blank entry, which SetListStyle turns into
				// an editable combo so a new group name can be typed.
				if (!SystemConfigCollection.RootSystemConfig.ReadOnly)
					m_comboBoxGroup.Items.Add(new ComboBoxItem(""));

				if (m_comboBoxGroup.Items.Count > 0)
				{
					// The last chosen group is looked up with FindString, which matches by prefix;
					// when nothing matches or no name is stored, the first item is selected.
					string nameLastGroup = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/AddDeviceToSystem/LastSelectedGroup",  "");
					if (nameLastGroup.Length == 0)
					{
						m_comboBoxGroup.SelectedIndex = 0;
					}
					else
					{
						int index = m_comboBoxGroup.FindString(nameLastGroup);
						if (index >= 0)
							m_comboBoxGroup.SelectedIndex = index;
						else
							m_comboBoxGroup.SelectedIndex = 0;
					}
				}

				SetListStyle(m_comboBoxGroup);

				// calculate max. text length
				float maxLength = 0;
				// Measures every item's text in the combo's font so DropDownWidth fits the widest
				// entry; an empty list leaves the width unchanged.
				using (Graphics g = Graphics.FromHwnd(m_comboBoxGroup.Handle))
				{
					foreach (ComboBoxItem item in m_comboBoxGroup.Items)
					{
						float length = g.MeasureString(item.Text, m_comboBoxGroup.Font).Width;
						if (length > maxLength)
							maxLength = length;
					}
				}

				if (maxLength > 0)
					m_comboBoxGroup.DropDownWidth = (int)maxLength;
			}

			//-------------------------------------------------------------------
			public ConfigInfo GetConfigInfo(string path)
			{
				// A known path returns its stored ConfigInfo. Text typed by the user, which has no
				// entry, yields a root-configuration ConfigInfo whose Path is the combo text and
				// whose pool is -1.
				ConfigInfo ci = null;

				if (!m_configInfos.TryGetValue(path, out ci))
					ci = new ConfigInfo(SystemConfigCollection.RootSystemConfig, m_comboBoxGroup.Text, -1); // New device group to add to the einzelgeräte domain

				return ci;

			}

			//-------------------------------------------------------------------
			public static string GetDbFormat(string pathGuiFormat)
			{
				// Converts "A > B" display form to "A|B" storage form. Each ">"-separated level is
				// trimmed, passed through StringTools.KillChars with the separator and quote
				// characters listed, and skipped if it ends up empty, so " A > > B" also gives
				// "A|B".
				string pathDB = "";
				string[] levels = pathGuiFormat.Split(">".ToCharArray());
				foreach(string level in levels)
				{
					string text = level.Trim();
					text = StringTools.KillChars(text, "<>|&^§'\"");
					if (text.Length == 0)
						continue;
					if(pathDB.Length == 0)
						pathDB = text;
					else
						pathDB += "|" + text;
				}

				return pathDB;
			}

			//-------------------------------------------------------------------
			string GetGuiFormat(string pathDbFormat)
			{
				// Inverse of GetDbFormat. An empty leading level leaves pathGui empty, so the next
				// level starts the string: "|A|B" gives "A>B" and "" gives "".
				string pathGui = "";
				string[] levels = pathDbFormat.Split("|".ToCharArray());
				foreach (string level in levels)
				{
					if(pathGui.Length == 0)
						pathGui = level;
					else
						pathGui += ">" + level;
				}

				return pathGui;
			}

			//-------------------------------------------------------------------
			public static void SetListStyle(ComboBox cb)
			{
				// An empty combo text switches to the editable DropDown style so a new group name
				// can be typed; any other text uses the fixed DropDownList style. The style is
				// assigned only when it differs, with the combo disabled during the switch.
				ComboBoxStyle style = ComboBoxStyle.DropDownList;
				if (cb.Text == string.Empty)
					style = ComboBoxStyle.DropDown;
				if (cb.DropDownStyle != style)
				{
					cb.Enabled = false;
					cb.DropDownStyle = style;
					cb.Enabled = true;
				}
			}

			//-------------------------------------------------------------------
			public void AddPath(ISystemConfig config, string path, SCPool scPool)
			{
				// A null configuration adds nothing.
				if (config == null)
					return;

				int poolId = -1;
				// If scPool.ID does not parse, int.TryParse sets poolId to 0, not -1.
				if(scPool != null)
					int.TryParse(scPool.ID, out poolId);
				// The ConfigInfo keeps the unprefixed path; only the display text and dictionary
				// key get the server or "Configuration Manager: " prefix.
				ConfigInfo configInfo = new ConfigInfo(config, path, poolId);
				if (configInfo.SystemConfig.Type == SCDBType.Server)
				{
					string server = "";
					if (configInfo.SystemConfig.Device != null)
						server = configInfo.SystemConfig.Device.TypeInfo.Name + " (" + configInfo.SystemConfig.Device.Name + "): ";

					string pool = "";
					if (scPool != null)
						pool = scPool.Name + ">";

					// Example: a server device named "Rec1" of type "X" with pool "P" and path
					// "A>B" gives "X (Rec1): P>A>B".
					path = server + pool + path;
				}
				else
				{
					// CM
					path = "Configuration Manager: " + path;
				}

				// The display text is the key, so a repeated prefix from the loop in the
				// constructor is added once and the first ConfigInfo wins.
				if (!m_configInfos.ContainsKey(path))
				{
					m_comboBoxGroup.Items.Add(new ComboBoxItem(path));
					m_configInfos.Add(path, configInfo);
				}
			}

			//-------------------------------------------------------------------
			public void AddDeviceGroups(ISystemConfig systemConfig, SCDeviceGroup group, string path)
			{
				// Builds the ">"-joined name path while descending, e.g. "Site>Floor". Only leaf
				// groups become entries, and they carry their ConfigInfo in the item Tag. Here the
				// dictionary key is the unprefixed path, while the displayed text has the
				// "Configuration Manager: " prefix.
				if (path.Length > 0)
					path += ">";
				path += group.Name;

				if (group.ChildGroups.Count == 0)
				{
					ConfigInfo configInfo = new ConfigInfo(systemConfig, group.ID);
					if (!m_configInfos.ContainsKey(path))
					{
						configInfo.Path = path;
						m_comboBoxGroup.Items.Add(new ComboBoxItem("Configuration Manager: " + path, configInfo));
						m_configInfos.Add(path, configInfo);
					}
				}
				else
				{
					foreach (SCDeviceGroup child in group.ChildGroups)
						AddDeviceGroups(systemConfig, child, path);
				}
			}

			//-------------------------------------------------------------------
			ComboBox m_comboBoxGroup = null;

			/// <summary>
			/// Keyed by display text for AddPath entries and by unprefixed group path for
			/// AddDeviceGroups entries; GetConfigInfo looks up with the combo text.
			/// </summary>
			Dictionary<string, ConfigInfo> m_configInfos = [];
		}

		//-----------------------------------------------------------------------
		#region Locals
		private static ClassInfo m_classInfo;
		/// <summary>
		/// Set by Freeze; StartTasks, CheckTask and every completion callback return early while it
		/// is true.
		/// </summary>
		private bool m_freeze   = false;
		/// <summary>
		/// One entry per device to be processed. InitGUI fills it, SaveValues queues the tasks, and
		/// Reset clears it; all status counts are taken over its entries.
		/// </summary>
		Dictionary<IDevice, DeviceTaskCollection> m_deviceTasks = [];
		/// <summary>
		/// DeviceCreator instances still running; accessed under a lock on the list itself because
		/// completion can arrive before it is marshalled to the UI thread.
		/// </summary>
		ArrayList m_deviceCreator = [];
		Dialogs.ComboBoxDialog m_editTargetGroupDialog = null;
		ConfigsList m_configList = null;
		ConfigInfo m_groupConfigInfo = null;

		/// <summary>
		/// Devices whose queue head reached AddToCBS; the CBS batch starts only when this holds
		/// every device in m_deviceTasks.
		/// </summary>
		HashSet<IDevice> m_readyForAddToCBS = [];
		/// <summary>
		/// Ensures the "more" button and its click handler are added to the Group control only once
		/// across repeated LoadValues calls.
		/// </summary>
		bool             m_editGroupIconAdded;
		DynTextBoxControl m_ctrlEditGroup;

		// CBS ///
		CmCBS m_cmCBS = null;
		/// <summary>
		/// Set when the CBS batch starts so it cannot be started twice; only Reset clears it.
		/// </summary>
		bool m_addtoCBSRunning = false;

		#endregion Locals
		#region Public members
		/// <summary>
		/// Filled with one value per queried device by OnForwarderValueLoaded; InitGUI reads
		/// ValueMin, ValueCount and MultipleValue from them.
		/// </summary>
		public UInt32ValueContainer	m_maxUserNameLength		= new UInt32ValueContainer();
		public UInt32ValueContainer	m_maxPasswordLength		= new UInt32ValueContainer();
		public BoolValueContainer	m_passwordUserSupport	= new BoolValueContainer();
		#endregion Public members

		// Functions ////////////////////////////////////////////////////////////
		public CmAddDeviceToSystem()
		{
			// The manager has no control of its own, so a plain object fills m_control.
			m_control = new object();
		}

		//---------------------------------------------------------------------------
		protected override void OnValueChanged(IDynControl iDynControl)
		{
			iDynControl.IsValueChanged = false; // always execute event below
			base.OnValueChanged(iDynControl);
			CmTarget target = ControlManagerTools.Parse(iDynControl);
			string name = target.Name;

			switch (name)
			{
				case "URL":
					break;
				case "User":
					break;
				case "Password":
					break;
				case "Group":
					break;
				case "Info":
					break;
				// Pressing the button marks the manager as changed and asks the parent resource
				// view to save; the other slave names need no action here.
				case "AddToSystem":
					{
						SetValueChanged();
						ParentControl.Info.IDynParentControl.IResourceView.Save(false);
					}
					break;

			}
		}

		//---------------------------------------------------------------------------
		private static bool IsConfAdvUserOptionsSupported(IDevice device)
		{
			// Only RcppDevice instances qualify: CPPx cameras from software version 0x600 and
			// DEC-platform devices from 0x950. LoadValues queries only these devices, and InitGUI
			// counts them as deviceFwSupport.
			RcppDevice rcppDevice = device as RcppDevice;
			if (rcppDevice != null)
			{
				if (rcppDevice.TypeInfo.IsCPPxCamera && rcppDevice.SWVersionInt >= 0x600)
					return true;
				if (rcppDevice.TypeInfo.Platform == DTPlatform.DEC && rcppDevice.SWVersionInt >= 0x950)
					return true;
			}
			return false;
		}

		//---------------------------------------------------------------------------
		private void BlockGui()
		{
			// Disables every registered slave and shows a loading text while device values are
			// requested. InitGUI later re-enables AddToSystem and sets the enabled state of User,
			// Password and Group itself.
			foreach (IDynControl dc in m_registeredControlsByKey.Values)
				dc.AlwaysDisabled = true;

			IDynControl info = GetSlave("Info");
			IDynControl passwordPolicy = GetSlave("PasswordPolicy");

			info.SetAttribute("icon", "information");
#pragma warning disable CLS0003 // Ungültiger Zeichentyp in der Bezeichnerkette. Umgestellt in CLSCompliant-Attribut, da die Assembly als CLSCompliant gekennzeichnet ist.
            info.ValueString			= Components.Repository.LiveCompare.LoadingText;
#pragma warning restore CLS0003 // Ungültiger Zeichentyp in der Bezeichnerkette. Umgestellt in CLSCompliant-Attribut, da die Assembly als CLSCompliant gekennzeichnet ist.
            passwordPolicy.Visible		= false;
		}

		//---------------------------------------------------------------------------
		private void InitGUI()
		{
			var URLControl			= GetSlave("URL");
			var UserControl			= GetSlave("User");
			var PasswordControl		= GetSlave("Password");
			var PasswordEdit		= PasswordControl as DynPasswordEdit;
			var GroupControl		= GetSlave("Group");
			var InfoControl			= GetSlave("Info");
			var PasswordPolicy		= GetSlave("PasswordPolicy");
			var AddToSystemControl	= GetSlave("AddToSystem");
			var DPasswordPolicy		= PasswordPolicy as DynPasswordPolicy;

			// Collects each attached device's group name; if they differ, MultipleValue is set and
			// the Group slave shows the "multiple" text.
			StringValueContainer groups			= new StringValueContainer();
			StringBuilder        sbInfo			= new StringBuilder();
			int                  forcePwdDevices = 0;
			int                  notAttached     = 0;
			int                  alreadyAttached = 0;
			int                  noCBS           = 0;      // number of devices that do not support CBS functionalities

			bool showPasswordPolicy	= false;
			bool showUserName		= true;
			bool showPassword		= true;
			bool showChangeGroup	= true;
			bool showEditGroupIcon	= true;

			bool enabledUserName	= true;
			bool enabledPassword	= true;
			bool enabledChangeGroup = true;
			bool enabledEditGroup	= true;

			// deviceCount counts only RcppDevice targets, while deviceFwSupport counts only those
			// passing the firmware check.
			int deviceCount     = Info.IDynParentControl.IResourceView.Targets.Devices.Count(d => d is RcppDevice);
			int deviceFwSupport = Info.IDynParentControl.IResourceView.Targets.Devices.Count(d => IsConfAdvUserOptionsSupported(d));

			string attachedSingleDevice  = tr("Device is attached to system");
			string attachedMultipleDevices = tr("Some devices are already attached to system");
			string attachedAllDevices    = tr("All devices are already attached to system");
			string info1                 = tr("Some devices are in factory default state");
			string info2                 = tr("Some device(s) are not supported by Ixdalin Remote Portal");
			string errorNoPasswordPolicy = tr("Not all selected devices support password authentication");

			if (deviceFwSupport > 0)
			{
				// If any queried device reported no password-user support, or the devices
				// disagree, the error is shown and the method returns before any task is created.
				// AddToSystem then stays disabled from BlockGui, which always runs when a device
				// was queried.
				if (((m_passwordUserSupport.ValueCount > 0) && !m_passwordUserSupport.Value) || m_passwordUserSupport.MultipleValue)
				{
					AddErrorMessage(errorNoPasswordPolicy);
					SetErrorMessageInGroup(this.ParentControl);
					return;
				}
			}

			AddToSystemControl.AlwaysDisabled = false;

			var rootConfig = SystemConfigCollection.RootSystemConfig;
			foreach (IDevice dev in Info.IDynParentControl.IResourceView.Targets.Devices)
			{
				// One AddValue per device, so slaves showing several devices hold one value per
				// device; an empty username defaults to "service".
				URLControl.AddValue("", dev.URL.URL, null);
				UserControl.AddValue("", string.IsNullOrEmpty(dev.URL.Username) ? "service" : dev.URL.Username, null);
				PasswordControl.AddValue("", "", null);

				// A device counts as already attached if the root configuration knows its URL ID,
				// or failing that its MAC address.
				var scDev = rootConfig.GetDeviceByUrlID(dev.URL.ID);
				if (scDev == null)
					scDev = rootConfig.GetDeviceByMAC(dev.MacAddress);

				if (scDev != null)
				{
					string grp = scDev.Group;
					// With device groups, scDev.Group holds a group ID, which is resolved to the
					// group name; an unknown ID gives an empty name.
					if(rootConfig.SupportDeviceGroups && rootConfig.SCDeviceGroupCollection != null)
					{
						grp = rootConfig.SCDeviceGroupCollection.GetGroup(scDev.Group)?.Name ?? string.Empty;
					}
					groups.Value = grp ?? string.Empty;

					alreadyAttached++;
				}
				else
				{
					notAttached++;
				}

				bool supportsCbs = DynLayoutTools.DevSupportCBS(dev);
				if(!supportsCbs)
					noCBS++;

				// For a CBS root, only devices that support CBS get a task or count toward
				// force-password mode; the others only raise noCBS.
				if (rootConfig.Type == SCDBType.CBS)
				{
                    var devicesSupportedByCBS = supportsCbs;
                    if (devicesSupportedByCBS)
					{
						if (dev.Capabilities.IsInForcePwdMode)
							forcePwdDevices++;
					}

					// just add valid devices
                    if(devicesSupportedByCBS)
                        m_deviceTasks.Add(dev, new DeviceTaskCollection(dev.Capabilities.IsInForcePwdMode, scDev != null));

                }
				else
				{
					if (dev.Capabilities.IsInForcePwdMode)
						forcePwdDevices++;
					m_deviceTasks.Add(dev, new DeviceTaskCollection(dev.Capabilities.IsInForcePwdMode, scDev != null));
				}
			}
			// The password policy is shown only if some device is in force-password mode and at
			// least one device is not yet attached.
			if (forcePwdDevices > 0)
			{
				AppendInfoText(sbInfo, info1);
				if (notAttached > 0) showPasswordPolicy = true;
			}
			else
			{
				showPasswordPolicy = false;
			}

			// The single-device text is checked first. Example with 3 selected devices: 1 attached
			// gives the single text, 3 give the "all" text, 2 give the "some" text.
			if (alreadyAttached > 0)
			{
                string attachedDevice = attachedMultipleDevices;
				if (alreadyAttached == 1)                       attachedDevice = attachedSingleDevice;
                else if (alreadyAttached == Info.IDynParentControl.IResourceView.Targets.Devices.Count()) attachedDevice = attachedAllDevices;
               
                    AppendInfoText(sbInfo, attachedDevice);
            
            }

			// On a CBS root, one unsupported device is enough to hide and disable user, password
			// and group editing; AddToSystem is hidden further down for the same case.
			if(SystemConfigCollection.RootSystemConfig.Type == SCDBType.CBS && noCBS > 0)
			{
				enabledEditGroup = false;
				enabledChangeGroup = false;
				showEditGroupIcon = false;
				showChangeGroup = false;
				enabledPassword = false;
				showPassword = false;
				enabledUserName = false;
				showUserName = false;
				AppendInfoText(sbInfo, info2);
			}

			//---------------------
			int maxPasswordLength = 31;
			int maxUserLength = 31;
			if (deviceCount > 0)
			{
				maxPasswordLength = 19;
				if(deviceFwSupport == deviceCount && m_maxPasswordLength.ValueCount == deviceCount)
					maxPasswordLength = (int)m_maxPasswordLength.ValueMin;

				if (deviceFwSupport == deviceCount && m_maxUserNameLength.ValueCount == deviceCount)
					maxUserLength = (int)m_maxUserNameLength.ValueMin;
			}
			UserControl.SetAttribute("maxval", maxUserLength.ToString());
			// Asking for password confirmation follows the same condition as showing the policy.
			PasswordControl.SetAttribute("ConfirmPassword", showPasswordPolicy.ToString());
			PasswordControl.SetAttribute("maxval", maxPasswordLength.ToString());
			PasswordPolicy.Visible = showPasswordPolicy;

			// The policy check is wired only when both slaves are the specific password types and
			// the policy is shown.
			if (PasswordEdit != null && DPasswordPolicy != null && showPasswordPolicy)
			{
				PasswordEdit.DControl.PolicyCheckEnabled = true;
				DPasswordPolicy.DControl.Init(PasswordEdit, InvalidStatus.Clear, PolicyCheck.ShowAll);
			}
			UserControl		.Visible		= showUserName;
			UserControl		.AlwaysDisabled	= !enabledUserName;
			// empty user name is interpreted as "service"
			if (string.IsNullOrEmpty(UserControl.ValueString))
				UserControl.ValueString = "service";

			PasswordControl	.Visible		= showPassword;
			PasswordControl	.AlwaysDisabled = !enabledPassword;
			GroupControl	.Visible		= showChangeGroup;
			GroupControl	.AlwaysDisabled	= !enabledChangeGroup;
			if (groups.MultipleValue)
				GroupControl.ValueString = Translations.Multiple;
			else
				GroupControl.ValueString = groups.Value ?? string.Empty;

			if (m_ctrlEditGroup != null)
			{
				m_ctrlEditGroup.Visible = showEditGroupIcon;
				m_ctrlEditGroup.Enabled = enabledEditGroup;
			}
			InfoControl.SetAttribute("icon", (sbInfo.Length > 0) ? "information" : "none");
			InfoControl.ValueString		= sbInfo.ToString();

            bool showAddToSystem = true;
            if (SystemConfigCollection.RootSystemConfig.Type == SCDBType.CBS && noCBS > 0)
                showAddToSystem = false;

            // The label is chosen from the attached and not-attached counts; with no devices none
            // of the branches matches and the label stays unchanged.
            int dcount = Info.IDynParentControl.IResourceView.Targets.Devices.Count();
			if (alreadyAttached == dcount && alreadyAttached > 0)
				AddToSystemControl.SetAttribute("name", tr("Update in system"));
			else if (alreadyAttached > 0 && notAttached > 0)
				AddToSystemControl.SetAttribute("name", tr("Add to/update in system"));
			else if (alreadyAttached == 0 && notAttached > 0)
				AddToSystemControl.SetAttribute("name", tr("Add to system"));

			AddToSystemControl.Visible = showAddToSystem;

			// Wichtig: Geänderte Settings im GUI müssen ggf. an die Parent Group (Device Dialog) gemeldet werden
			SendEventValueReceived();
		}


		//---------------------------------------------------------------------------
		public override void LoadValues()
		{
			// A null device list leaves the control untouched, without a Reset.
			if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
				return;

			if (!m_editGroupIconAdded)
			{
				m_editGroupIconAdded = true;

				Control c = GetSlave("Group").Control as Control;
				m_ctrlEditGroup = c as DynTextBoxControl;
				if (m_ctrlEditGroup != null)
				{
					m_ctrlEditGroup.AddButton(new ButtonInfo("\uE152", null)); // More... ( Three dots )
					m_ctrlEditGroup.ButtonClicked += OnEditGroup_ButtonClicked;
				}
			}

			// Reset clears the tasks and the limit containers before values are collected again.
			Reset();
			var devs = Info.IDynParentControl.IResourceView.Targets.Devices.Where(d => IsConfAdvUserOptionsSupported(d));
			// Without any supporting device there is nothing to wait for, so InitGUI runs
			// immediately with the default limits.
			if (devs.Count() == 0)
			{
				InitGUI();
				return;
			}

			BlockGui();

			BeginLoad(0);

			// One request per device. OnForwarderValueLoaded counts ReceivedCount up and calls
			// InitGUI when it reaches RequestCount.
			RequestCount += devs.Count();

			Hashtable ht = new Hashtable();
			// Only the CONF_ADV_USER_OPTIONS value is requested, keyed by its RCP+ tag code.
			ht.Add(RcpPlusValue.GetRcppTagCode(Opcodes.CONF_ADV_USER_OPTIONS), new ForwarderValue(Opcodes.CONF_ADV_USER_OPTIONS, 0, 1));

			foreach (RcppDevice rcppDevice in devs)
				new ValueForwarderLoadTask(this, rcppDevice, ht, OnForwarderValueLoaded);

			EndLoad();
		}

		//---------------------------------------------------------------------------
		protected void OnForwarderValueLoaded(IDevice device, ValueForwarderEventArgs eArgs)
		{
			// Responses that arrive while the control state is Freeze are dropped and are not
			// counted.
			if (State == ControlState.Freeze)
				return;

			uint     maxUserNameLength  = 19;
			uint     maxPasswordLength  = 19;
			bool     passwordUserSupport = true;


			RcpPlusValue rcppValue		  = device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(Opcodes.CONF_ADV_USER_OPTIONS));
			ConfAdvUserOptions options = null;
			if (rcppValue != null)
			{
				byte[] data = rcppValue.GetByteArray(0);
				if (data != null && data.Length > 0)
				{
					// The three values come from the device's CONF_ADV_USER_OPTIONS bytes; an
					// empty or missing array leaves options null.
					options			= new ConfAdvUserOptions(data);
					maxUserNameLength  = options.MaxUserNameLength;
					maxPasswordLength  = options.MaxPasswordLength;
					passwordUserSupport = options.PasswordUserSupport;
				}
			}

			if (options == null)
			{
				// Without option data, platforms ordered at or after DEC get 31 and the rest get
				// 19 for both lengths, and password-user support is assumed.
				uint val = (device.TypeInfo.Platform >= DTPlatform.DEC) ? (uint)31 : (uint)19;
				maxUserNameLength  = val;
				maxPasswordLength  = val;
				passwordUserSupport = true;
			}

			m_maxUserNameLength		.Value = maxUserNameLength;
			m_maxPasswordLength		.Value = maxPasswordLength;
			m_passwordUserSupport	.Value = passwordUserSupport;

			// The prefix increment counts this response before the comparison, so the last
			// response to arrive triggers InitGUI.
			if (++ReceivedCount == RequestCount)
				this.InitGUI();
		}

		//---------------------------------------------------------------------------
		public override void SaveValues()
		{
			// Set all disabled to prevent that user input is changed during write tasks
			GetSlave("User"			).AlwaysDisabled = true;
			GetSlave("Password"		).AlwaysDisabled = true;
			GetSlave("Group"		).AlwaysDisabled = true;
			GetSlave("AddToSystem"	).AlwaysDisabled = true;

			IDynControl info = GetSlave("Info");
			// Values are read after the slaves are locked so they match what the tasks will use.
			string      userName = GetSlave("User"    ).ValueString;
			string      password = GetSlave("Password").ValueString;
			bool        multipleVal_password = GetSlave("Password").MultipleValue;

			// For a CBS root, only the password is stored on each task; UserName stays unset, so a
			// SetInitialPassword task falls back to the default username in ProcessTask.
			if (SystemConfigCollection.RootSystemConfig.Type == SCDBType.CBS)
			{
				// Store the login data in the password vault
				PasswordVault.Set("Add device to system", new NetworkCredential(userName, password));

				// create tasks
				foreach (KeyValuePair<IDevice, DeviceTaskCollection> device in m_deviceTasks)
				{
					IDevice            dev  = device.Key;
					DeviceTaskCollection dtc = device.Value;
					dev.URL.Password		= password;
					dtc.Password			= SecureStringTools.SecureString(password, false);
					if (dtc.InitPassword)
						dtc.Tasks.Add(TaskEn.SetInitialPassword);
					dtc.Tasks.Add(TaskEn.AddToCBS);
				}
			}
			else
			{
				// populate user data
				if (m_groupConfigInfo == null)
					m_groupConfigInfo = new ConfigInfo(SystemConfigCollection.RootSystemConfig, "", -1);

				// addToLocal or updateInLocal: check licenses
				if(!DeviceTools.EnoughLicensedChannels(m_deviceTasks.Keys, true, m_groupConfigInfo.SystemConfig))
				{
					info.SetAttribute("icon", "exclamation");
					info.ValueString = tr("Not enough licensed channels");
					return;
				}

				// addToLocal: create device group if needed
				string group = "";
				// Server targets get an empty group string. Group-capable configurations use the
				// group ID, and the others the storage form of the path, e.g. Path "A>B" gives
				// "A|B".
				if (m_groupConfigInfo.SystemConfig.Type != SCDBType.Server)
				{
					if (m_groupConfigInfo.SystemConfig.SupportDeviceGroups)
						group = m_groupConfigInfo.GroupID;
					else
						group = ConfigsList.GetDbFormat(m_groupConfigInfo.Path);
				}

				// create tasks
				foreach (KeyValuePair<IDevice, DeviceTaskCollection> device in m_deviceTasks)
				{
					IDevice            dev  = device.Key;
					DeviceTaskCollection dtc = device.Value;
					dev.URL.Username		= userName;
					dev.URL.Password		= password;
					dtc.UserName			= userName;
					dtc.Password			= SecureStringTools.SecureString(password, false);
					dtc.Group				= group;
					if (dtc.InitPassword)
						dtc.Tasks.Add(TaskEn.SetInitialPassword);
					// Devices the root configuration already knows are updated rather than added
					// again.
					dtc.Tasks.Add(dtc.IsAttached ? TaskEn.UpdateInLocal : TaskEn.AddToLocal);
				}
			}

			StartTasks();
		}

		//---------------------------------------------------------------------------
		public override void Reset()
		{
			// Clears the limits, tasks and target selection and detaches from CmCBS, so a later
			// LoadValues starts fresh and no old CBS event reaches this instance.
			base.Reset();
			m_maxPasswordLength		.Reset();
			m_maxUserNameLength		.Reset();
			m_passwordUserSupport	.Reset();

			m_deviceTasks		.Clear();
			m_deviceCreator		.Clear();
			m_editTargetGroupDialog = null;
			m_configList = null;
			m_groupConfigInfo = null;

			if (m_cmCBS != null)
			{
				m_cmCBS.dbchanged    -= OnCmCBS_changedEvent;
				m_cmCBS               = null;
			}
			m_readyForAddToCBS.Clear();
			m_addtoCBSRunning = false;
		}
		#region LightweightControl
		//-------------------------------------------------------------------
		public static IDynControl CreateDynControl(Attributes a)
		{
			// Each call creates a new, independent manager; the attributes are not used.
			return new CmAddDeviceToSystem();
		}

		//---------------------------------------------------------------------------
		public static IDynControl CreateDynControlParams()
		{
			return new CmAddDeviceToSystem();
		}

		//---------------------------------------------------------------------------
		public static ClassInfo GetClassInfo()
		{
			// Created lazily once and shared by all instances; the desktop and web factories both
			// point to CreateDynControl.
			if (m_classInfo == null)
			{
				m_classInfo = new ClassInfo();
				m_classInfo.SetName("CMAddDeviceToSystem");
				m_classInfo.createControl = CreateDynControl;
				m_classInfo.createWebControl = CreateDynControl;
			}

			return m_classInfo;
		}

		//---------------------------------------------------------------------------
		public override ClassInfo ClassInfo
		{
			get
			{
				return GetClassInfo();
			}
		}

		//----------------------------------------------------------------------------
		public override void Freeze(bool on)
		{
			// Only stores the flag; the task and callback methods check it on entry.
			m_freeze = on;
		}

		//---------------------------------------------------------------------------
		private static string tr(string text)
		{
			// Translates under this class's own translation context.
			return Britetec.Translator.Translate("CmAddDeviceToSystem", text);
		}

		//---------------------------------------------------------------
		private DeviceTaskCollection GetDeviceTask(IDevice device)
		{
			DeviceTaskCollection dev = null;
			if (m_deviceTasks.TryGetValue(device, out dev))
				return dev;
			return null;
		}

		//---------------------------------------------------------------
		public static void SetDeviceCreator(DeviceCreator dc, ConfigInfo ci)
		{
			if (dc != null)
			{
				if (ci.PoolID >= 0)
					dc.PoolID = ci.PoolID;
				if (ci.SystemConfig is SystemConfigServer)
					dc.RecordingFlag = 1; // to derive the server's default windows app in case the device is not specified
				else
					dc.RecordingFlag = 0;
			}
		}

		//---------------------------------------------------------------------------
		private void SetStatus()
		{
			// Example: 5 devices with 2 done and 1 failed show 2 successful, 1 not attached and 2
			// remaining.
			int error = m_deviceTasks.Where(d => d.Value.Error).Count();
			int done = m_deviceTasks.Where(d => d.Value.Done).Count();
			GetSlave("Info").ValueString = tr("Devices successfully attached:") + " " + done.ToString() + "\r\n" + tr("Not attached:") + " " + error.ToString() + "\r\n" + tr("Remaining for allocation:") + " " + (m_deviceTasks.Count - done - error);

			if (error > 0)
			{
				// Resetting IsValueChanged makes SetState report the Error state even if it was
				// set before.
				IsValueChanged = false; // always set Error
				SetState(ControlState.Error);
			}
		}

		//---------------------------------------------------------------------------
		private void SetAddToCBSError()
		{
			// Detaches from CmCBS and fails the AddToCBS step of every device in m_deviceTasks,
			// since the CBS batch covers them all.
			if (m_cmCBS != null)
			{
				m_cmCBS.dbchanged    -= OnCmCBS_changedEvent;
				m_cmCBS               = null;
			}

			foreach (var device in m_deviceTasks)
			{
				var deviceTask = device.Value;
				deviceTask.TaskFinished(TaskEn.AddToCBS, false);
			}

			SetStatus();
		}

		//---------------------------------------------------------------
		void AppendInfoText(StringBuilder sb, string text)
		{
			// Messages are separated by CRLF; the first message gets no leading separator.
			if (sb.Length > 0)
				sb.Append("\r\n");
			sb.Append(text);
		}

		#endregion

		//---------------------------------------------------------------------------
		private void AddDevicesToCBS()
		{
			// The running flag is set before the CmCBS lookup, so a second call returns early even
			// if the lookup fails.
			if (m_addtoCBSRunning)
				return;

			m_addtoCBSRunning = true;

			if (m_cmCBS == null)
			{
				IDynControl cbsControl = GetControl("CBS", "cmcbs");
				if (cbsControl != null)
					m_cmCBS = (CmCBS)cbsControl;
			}

			if (m_cmCBS == null)
				return;

			// Hands all task devices to CmCBS and subscribes before LoadValues, which later raises
			// "ValuesReceived" through OnCmCBS_changedEvent.
			m_cmCBS.Set("devices", m_deviceTasks.Keys.ToList());
			m_cmCBS.dbchanged      += OnCmCBS_changedEvent;
			m_cmCBS.IsControlLocked = false;
			m_cmCBS.LoadValues();
		}

		//---------------------------------------------------------------------------
		private void StartTasks()
		{
			// Runs each device's first task in turn; asynchronous tasks continue later through
			// their callbacks, and SetStatus refreshes the counts after each device.
			if (m_freeze)
				return;

			GetSlave("Info").ValueString = tr("Attaching devices to system...");

			CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Starting tasks for {m_deviceTasks.Count} device(s)");

            foreach (var device in m_deviceTasks)
            {
                ProcessTask(device.Key, device.Value);
                SetStatus();
            }
        }

		//---------------------------------------------------------------------------
		private void ProcessTask(IDevice device, DeviceTaskCollection taskCollection)
		{
			// Runs only the head of the queue. Synchronous steps call CheckTask directly, which
			// calls back into ProcessTask for the next step, so a device's whole queue can finish
			// within one call.
			if (taskCollection.Tasks.Count == 0 || taskCollection.Done || taskCollection.Error)
				return;

			ISystemConfig rootConfig = SystemConfigCollection.RootSystemConfig;
			string deviceInfo = device.URL.ID + " (" + device.Name + ")";

			switch (taskCollection.Tasks[0])
			{
				//--- set initial password ---
				case TaskEn.SetInitialPassword:
					CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Setting initial password for device: {deviceInfo}");

					ConfAdvUserSettings settings = new ConfAdvUserSettings();
					// When no username was stored (always the case for a CBS root),
					// storage-manager family devices use "srvadmin" and all others use "service".
					var userName = string.IsNullOrEmpty(taskCollection.UserName) ? ((RcppDevice.IsStorageManagerFamilyT(device.Type)) ? "srvadmin" : "service") : taskCollection.UserName;
					settings.UserName        = userName;
					settings.UserPassword    = taskCollection.Password;
					settings.UserGroup       = ConfAdvUserSettings.UserGroupsEn.Service;
					settings.UserType        = ConfAdvUserSettings.UserTypeEn.Password;
					settings.SyncNeeded      = true;

					// The response arrives in OnDevice_ValueResponse, which finishes this task and
					// moves the device on.
					ValueOptions valOpt = GetValueOptions(OnDevice_ValueResponse, settings);
					device.WriteDeviceValue(Opcodes.CONF_ADV_USER_SETTINGS, 0, settings.GetArray(), valOpt);
					break;

				//--- add to local configuration ---
				case TaskEn.AddToLocal:
					CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Adding device to local system: {deviceInfo}, Group: {taskCollection.Group}");

					// The creator receives the target configuration ID and the group string
					// prepared in SaveValues; SetDeviceCreator adds the pool and the recording
					// flag.
					DeviceCreator deviceCreator = new DeviceCreator(m_groupConfigInfo.SystemConfig.ID, device, taskCollection.Group, 0, false);
					SetDeviceCreator(deviceCreator, m_groupConfigInfo);

					lock (m_deviceCreator)
					{
						m_deviceCreator.Add(deviceCreator);
					}
					// Subscribed before Start so that a completion raised during Start is still
					// handled.
					deviceCreator.completed += CreateDeviceFinishedInvoke;
					deviceCreator.Start();
					break;

				//--- update in local configuration ---
				case TaskEn.UpdateInLocal:
					CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Updating device in local system: {deviceInfo}");

					// Looked up again by URL ID, then MAC, because the configuration may have
					// changed since InitGUI; a missing device fails this task at once.
					SCDevice scDevice = rootConfig.GetDeviceByUrlID(device.URL.ID);
					if (scDevice == null)
						scDevice = rootConfig.GetDeviceByMAC(device.MacAddress);
					if (scDevice == null)
					{
						CmLog.Log(LoggingType.Error, $"CmAddDeviceToSystem: Error updating device - device not found in system: {deviceInfo}");
						taskCollection.TaskFinished(TaskEn.UpdateInLocal, false);
						CheckTask(device);
						break;
					}

					var url = scDevice.UpdatableURL;
					url.Username = taskCollection.UserName;
					url.SecurePassword = taskCollection.Password;
					var success = false;
					// The new username and password are applied to the updatable URL, and the
					// callback receives its string form. An identical stored URL counts as success
					// without a write; otherwise success is the result of SetValue.
					url.Use(u =>
					{
						var pathToCompare = "/system/devices/device[@id='" + scDevice.ID + "']/url";
						var valueFromLocalSystem = rootConfig.GetValue(pathToCompare, string.Empty);

						if (u.Equals(valueFromLocalSystem, StringComparison.Ordinal))
						{
							CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Device URL is already up to date: {deviceInfo}");
							success = true;
						}
						else
							success = rootConfig.SetValue(pathToCompare, u);
					});

					if (success)
						CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Successfully updated device in local system: {deviceInfo}");
					else
						CmLog.Log(LoggingType.Error, $"CmAddDeviceToSystem: Error updating device in local system: {deviceInfo}");

					taskCollection.TaskFinished(TaskEn.UpdateInLocal, success);
					CheckTask(device);
					break;

				//--- add device to CBS ---
				case TaskEn.AddToCBS:
					CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Preparing device for CBS attachment: {deviceInfo}");

					// Devices wait here until all of them reach AddToCBS. Example: with 2 devices,
					// one reaching AddToCBS in StartTasks waits at count 1 of 2; the other gets
					// there after its password response, and the batch starts.
					m_readyForAddToCBS.Add(device);

					bool somethingToAddToCBS = (m_readyForAddToCBS.Count > 0);
					if (somethingToAddToCBS && (m_readyForAddToCBS.Count == m_deviceTasks.Count ) && !m_addtoCBSRunning)
					{
						m_readyForAddToCBS.Clear();
						AddDevicesToCBS();
					}
					break;
			}
		}

		//---------------------------------------------------------------------------
		private void CheckTask(IDevice device)
		{
			// Returns for unknown devices. Once done and failed devices together equal the total,
			// the saved event is sent, and a CBS root is reconnected.
			if (m_freeze)
				return;

			DeviceTaskCollection ta = null;
			if (!m_deviceTasks.TryGetValue(device, out ta))
				return;

			ProcessTask(device, ta);

			int done = m_deviceTasks.Where(d => d.Value.Done).Count();
			SetStatus();
			if (done + m_deviceTasks.Where(d => d.Value.Error).Count() == m_deviceTasks.Count)
			{
				// Resetting IsValueChanged makes SendEventValueSaved report even if nothing else
				// changed.
				IsValueChanged = false; // always set Saved
				SendEventValueSaved();

				int error = m_deviceTasks.Where(d => d.Value.Error).Count();
				CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: All tasks completed. Total: {m_deviceTasks.Count}, Successful: {done}, Errors: {error}");

				if (SystemConfigCollection.RootSystemConfig.Type == SCDBType.CBS)
				{
					// reconnect to CBS
					SystemConfigCollection.RootSystemConfig.Connect();
				}
			}
		}

		//---------------------------------------------------------------------------
		private void OnEditGroup_ButtonClicked(ButtonInfo obj)
		{
			EditTargetGroup();
		}

		//---------------------------------------------------------------------------
		private void CreateDeviceFinishedInvoke(DeviceCreator dc, DCEventArgs e)
		{
			// Completion may arrive on another thread; the handler re-posts itself to the UI
			// thread through Info.Sync and then runs there.
			if (m_freeze || (this.Info.Sync == null))
				return;

			if (Info.Sync.InvokeRequired)
			{
				Info.Sync.BeginInvoke(new Action(() => { CreateDeviceFinishedInvoke(dc, e); }));
				return;
			}

			// Unsubscribes and removes the creator first, so each creator is handled once even if
			// its device has no task.
			dc.completed -= CreateDeviceFinishedInvoke;
			dc.DisconnectEvents();
			lock (m_deviceCreator)
			{
				if (m_deviceCreator.Contains(dc))
					m_deviceCreator.Remove(dc);
			}

			DeviceTaskCollection task = GetDeviceTask(dc.Device);
			dc.Device.LoadInitialValues(LoadInitialValuesMode.All);
			// A newly added storage-manager family device gets a server configuration, which is
			// connected asynchronously if its database is not open.
			if (dc.Device.IsStorageManagerFamily)
			{
				ISystemConfig systemConfig = SystemConfigCollection.GetCreateConfigServer(dc.Device);
				if (systemConfig != null)
				{
					if (!systemConfig.IsDBOpen)
						systemConfig.ConnectAsync(); // connect to new added server instance
				}
			}

			// Devices no longer in m_deviceTasks, e.g. after Reset, stop here.
			if (task == null)
				return;

			if (e.Success)
			{
				CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Device successfully added to local system: {dc.Device.URL.ID}");
			}
			else
			{
				CmLog.Log(LoggingType.Error, $"CmAddDeviceToSystem: Error adding device to local system: {dc.Device.URL.ID}. {e.ErrorMessage}");
			}

			task.TaskFinished(TaskEn.AddToLocal, e.Success);
			CheckTask(dc.Device);
		}

		//---------------------------------------------------------------------------
		private void OnDevice_ValueResponse(string id, object val, ValueOptions vo)
		{
			if (m_freeze)
				return;

			DeviceTaskCollection task = GetDeviceTask(vo.Device);
			if (task == null)
				return;

			// Only the CONF_ADV_USER_SETTINGS write started by ProcessTask is handled; other IDs
			// are ignored.
			if (id == RcpPlusValue.GetRcppTagCode(Opcodes.CONF_ADV_USER_SETTINGS))
			{
				if (!vo.Error)
				{
					CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Initial password successfully set for device: {vo.Device.URL.ID}");

					ConfDeviceCapabilities deviceCapabilities;
					// On success the cached force-password flag is cleared and the device is
					// disconnected, so it no longer reports force-password mode.
					if (vo.Device.Capabilities.TryGetRcpp(out deviceCapabilities))
						deviceCapabilities.IsInForcePwdMode = false;
					vo.Device.Disconnect();
				}
				else
				{
					CmLog.Log(LoggingType.Error, $"CmAddDeviceToSystem: Error setting initial password for device: {vo.Device.URL.ID}. {vo.ErrorMessage}");
				}

				task.TaskFinished(TaskEn.SetInitialPassword, !vo.Error);
				CheckTask(vo.Device);
			}
		}

		//---------------------------------------------------------------------------
		private void EditTargetGroup()
		{
			// Opens a modal, topmost dialog whose left edge sits 600 pixels left of the cursor and
			// 90 pixels above it; e.g. a cursor at (1000, 500) places it at (400, 410).
			m_editTargetGroupDialog = new ComboBoxDialog(null, tr("Set target group"), tr("Group"));
			m_editTargetGroupDialog.TopMost = true;
			m_editTargetGroupDialog.StartPosition = FormStartPosition.Manual;
			m_editTargetGroupDialog.Width = 600;
			m_editTargetGroupDialog.Location = new Point(Cursor.Position.X - m_editTargetGroupDialog.Width, Cursor.Position.Y - 90);
			// ConfigsList fills the dialog's combo; the selection-change handler keeps the combo
			// style in step with the chosen text.
			m_configList = new ConfigsList(m_editTargetGroupDialog.ComboBox);
			m_editTargetGroupDialog.ComboBox.Sorted = true;
			m_editTargetGroupDialog.ComboBox.SelectedIndexChanged += m_comboBoxGroup_SelectedIndexChanged;
			EditTargetGroupDialogSetListStyle();
			if (m_editTargetGroupDialog.ShowDialog() == DialogResult.OK)
			{
				// Group entries carry their ConfigInfo in Tag; AddPath entries and typed text are
				// resolved through GetConfigInfo by the combo text.
				var csi = m_editTargetGroupDialog.ComboBox.SelectedItem as ComboBoxItem;
				if (csi != null && csi.Tag != null)
					m_groupConfigInfo = (ConfigInfo)csi.Tag;

				else
					m_groupConfigInfo = m_configList.GetConfigInfo(m_editTargetGroupDialog.ComboBox.Text);
			}
			// Cancelling keeps the previous target, and the Group slave is still refreshed from
			// it. Server targets show the full combo text, and the others show the stored path.
			if (m_groupConfigInfo != null)
			{
				switch (m_groupConfigInfo.SystemConfig.Type)
				{
					case SCDBType.Server:
						GetSlave("Group").ValueString = m_editTargetGroupDialog.ComboBox.Text;
						break;
					default:
						GetSlave("Group").ValueString = m_groupConfigInfo.Path;
						break;
				};
			}
			// The handler is removed before Dispose, and the dialog and list fields are cleared so
			// later events find them null and return.
			m_editTargetGroupDialog.ComboBox.SelectedIndexChanged -= m_comboBoxGroup_SelectedIndexChanged;
			m_editTargetGroupDialog.Dispose(); m_editTargetGroupDialog = null;
			m_configList = null;
		}

		//---------------------------------------------------------------------------
		private void m_comboBoxGroup_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_editTargetGroupDialog == null)
				return;

			if (!m_editTargetGroupDialog.IsHandleCreated)
				return;

			// Deferred with BeginInvoke so the style switch runs after the selection-change
			// handling returns, not inside the combo's own event.
			m_editTargetGroupDialog.BeginInvoke(new System.Action(EditTargetGroupDialogSetListStyle));
		}

		//---------------------------------------------------------------------------
		private void EditTargetGroupDialogSetListStyle()
		{
			if (m_editTargetGroupDialog == null)
				return;
			// The OK button is re-enabled on every style update.
			m_editTargetGroupDialog.ButtonOK.Enabled = true;

			ConfigsList.SetListStyle(m_editTargetGroupDialog.ComboBox);
		}

		//---------------------------------------------------------------------------
		void OnCmCBS_changedEvent(string name, object value)
		{
			if (m_freeze)
				return;

			// The CBS flow is driven by events: "ValuesReceived" leads to the socket-knocker
			// check, "ValuesSaved" leads to attachment, and "CbsStatus" carries the per-device
			// results. Any failure fails all devices through SetAddToCBSError.
			switch (name)
			{
				// Called after a call to CmCBS.LoadValues()
				case "ValuesReceived":
				{
					var received = Utility.GuardedConvert.ToBoolean(value);
					if (!received)
					{
						CmLog.Log(LoggingType.Error, $"CmAddDeviceToSystem: Error receiving CBS values");
						SetAddToCBSError();
						break;
					}

					CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: CBS values received successfully");
					CheckSocketKnockerMode();
				}
				break;

                // Called after a call to CmCBS.SaveValues()
				case "ValuesSaved":
				{
					var saved = Utility.GuardedConvert.ToBoolean(value);
					if (!saved)
					{
						CmLog.Log(LoggingType.Error, $"CmAddDeviceToSystem: Error saving CBS values");
                        SetAddToCBSError();
						break;
					}

					CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: CBS values saved successfully");
                    AttachDevicesToCBS();
                }
                break;

                //---
                case "CbsStatus":
                {
	                if (value == null)
		                break;
	                CheckCbsStatus((Dictionary<IDevice, byte[]>)value);
                }
                break;
            }
		}

		//---------------------------------------------------------------------------
		private void CheckSocketKnockerMode()
		{
			if (m_cmCBS == null)
				return;

			var onoffList = true;
			// Unless every device reports SocketKnockerMode 1, CmCBS.SaveValues is called and
			// attachment waits for the "ValuesSaved" event; otherwise attachment starts at once.
			foreach (var valueCollection in m_cmCBS.DeviceValueCollectionP)
			{
				CmCBS.ValueCollection vc = valueCollection.Value;
				if(vc.SocketKnockerMode != 1)
				{
					onoffList = false;
					break;
				}
			}

			if (!onoffList)
			{
				CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Setting socket knocker mode to ON");

				m_cmCBS.SaveValues();
			}
			else
			{
				CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Socket knocker mode already ON, proceeding with CBS attachment");
				AttachDevicesToCBS();
			}
		}

		//---------------------------------------------------------------------------
		private void AttachDevicesToCBS()
		{
			CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Starting CBS device attachment process");

			// Uses the stored "Remote Portal" credential whose username equals the root
			// configuration's User; with an empty User, no stored credential is checked.
			NetworkCredential password = null;
			// Get all stored login data for the remote portal
			Dictionary<string, NetworkCredential> saved = PasswordVault.GetAllDict("Remote Portal");

			// Search for a stored password for this CBS
			string user = SystemConfigCollection.RootSystemConfig.User;
			if (!string.IsNullOrEmpty(user))
			{
				foreach (KeyValuePair<string, NetworkCredential> s in saved)
				{
					if (s.Value.UserName == user)
					{
						password = s.Value;
						break;
					}
				}
			}

			// If no password was found, ask the user.
			if (password == null)
			{
				var dialog = new StringInputDialog("", tr("Password"), tr("Password for Ixdalin Remote Portal"));
				dialog.PasswordChar = '*';
				dialog.TopMost = true;
				// Cancelling the prompt fails the CBS step of every device.
				if (dialog.ShowDialog() != DialogResult.OK)
				{
					dialog.Dispose();
					CmLog.Log(LoggingType.Warning, $"CmAddDeviceToSystem: CBS attachment cancelled by user");
					SetAddToCBSError();
					return;
				}
				password = new NetworkCredential(user, dialog.Value);
				dialog.Dispose();
			}

			// Payload: a leading byte 1, the UTF-8 username, a 0 terminator, the UTF-8 password,
			// and a 0 terminator.
			byte[] sendData = ConvertArray.Concat(new byte[][]
				{
					[1],
					ConvertArray.FromStringUTF8(password.UserName),
					[0],
					ConvertArray.FromStringUTF8(password.Password),
					[0]
				});
			m_cmCBS.WriteRcppValue(Opcodes.CONF_CONNECT_PORTAL_CBS, 1, "IgnoreEvent", sendData);
			// Enabling the status events makes CmCBS raise "CbsStatus", which CheckCbsStatus
			// evaluates per device.
			m_cmCBS.SendEventCbsStatus = true;
        }

        //---------------------------------------------------------------------------
		private void CheckCbsStatus(Dictionary<IDevice, byte[]> cbsStatus)
		{
			if (m_freeze)
				return;

			// Null or empty reports are ignored; entries for devices outside the tasks, or with
			// fewer than 2 bytes, are skipped.
			if (cbsStatus == null || cbsStatus.Count == 0)
				return;

			foreach (KeyValuePair<IDevice, byte[]> kvp in cbsStatus)
			{
				// Check if this device belongs to our add to system task
				DeviceTaskCollection task = null;
				if (!m_deviceTasks.TryGetValue(kvp.Key, out task))
					continue;

				if (kvp.Value == null || kvp.Value.Length < 2)
					continue;

				var device = kvp.Key;
				var deviceInfo = device.URL.ID + " (" + device.Name + ")";

                // Byte 0 selects the outcome. Code 0 finishes the task once, guarded by Done, and
                // code 2 fails it once when byte 1 is above 1, guarded by Error. Other
                // combinations leave the device waiting for a later report.
                switch (kvp.Value[0])
                { 
                    case 0://attach succeeded
                        {
                            if (!task.Done)
                            {
                                CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Device successfully attached to CBS: {deviceInfo}");
                                task.TaskFinished(TaskEn.AddToCBS, true);
                                CheckTask(device);
                            }
                        }
                        break;

                    case 2://attach failed
                        {
                            if (kvp.Value[1] > 1)
                            {
                                if (!task.Error)
                                {
                                    CmLog.Log(LoggingType.Error, $"CmAddDeviceToSystem: Error attaching device to CBS: {deviceInfo}. Status: {kvp.Value[0]}, Error code: {kvp.Value[1]}");
                                    task.TaskFinished(TaskEn.AddToCBS, false);
                                    CheckTask(device);
                                }
                            }
                        }
                        break;
                }
			}
		}
	}
}
