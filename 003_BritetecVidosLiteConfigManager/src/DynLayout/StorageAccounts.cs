/*
 * Edits one numbered storage account (FTP, Dropbox, Amazon S3 or Amazon Kinesis) on one or more
 * devices at once, and runs the account's login check and Dropbox authorization. LoadValues asks
 * every device for the account data. ValueForwarderDoneRead waits until each device has answered,
 * and InitGUI then fills the page controls, preferring the tagged CONF_ACCOUNT_SETTINGS2 format
 * over the older fixed structure. SaveValues writes the edited fields back per device; once all
 * writes are acknowledged, ValueForwarderDoneWrite runs any check, authenticate or browse action
 * queued in m_checkAccountProperties. Replies arrive through AddValue and, for Dropbox, through
 * subscribed messages in MessageReceived, tied together by m_accountLoginTest,
 * m_authenticationValid and the DropboxAuthCheck state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Timers;
using System.ComponentModel;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageAccounts;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Tools;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using TextBox = Britetec.VidosLite.ConfigManager.Design.GalvoBex.TextBox;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	/// <summary>
	/// Description of StorageAccounts
	/// </summary>
	public class StorageAccounts : DynControlManager<object>, IMessageConsumer
	{
		/// <summary>
		/// Every tag must have a unique Id
		/// </summary>
		public enum TagID : ushort
		{
			/// <summary>
			/// Numbering starts at 1, so the members run Type = 1 through MaxBitrate = 15, with
			/// LAST = 16, Authentication = 17 and Check = 18. These values are the tag ids written
			/// into the CONF_ACCOUNT_SETTINGS2 stream.
			/// </summary>
			Type = 1,
			AccountName,
			URL,
			UserName,
			Password,
			Path,
			Encryption,
			AccessKey,
			AccessKeySecret,
			BucketName,
			Region,
			CameraID,
			FileDuration,
			StreamName,
			MaxBitrate,
			/// <summary>
			/// Boundary marker: only tags below LAST are account data written to the device and
			/// cleared on layout changes. Authentication and Check sit above it, so they stay page
			/// buttons and are never serialized.
			/// </summary>
			LAST,
			Authentication,
			Check
		}
		
		#region application spezific variables and methods
		/// <summary>
		/// Holds the device list that every load, save, check and subscription step iterates or
		/// takes its first device from.
		/// </summary>
		private SASharedValues m_sharedValues = new SASharedValues();

		public SASharedValues SharedValues
		{
			get { return m_sharedValues; }
		}

		/// <summary>
		/// Message opcodes subscribed while a Dropbox authorization is in progress;
		/// ConnectDropboxMessages and DisconnectDropboxMessages both pass this same array.
		/// </summary>
		public OpCode[] CONF_DROPBOX_SUBSCRIPTION =
		{
			OpCode.CONF_DROPBOX_AUTH_ADDR,
			OpCode.CONF_DROPBOX_AUTH_STATUS
		};

		/// <summary>
		/// Per-device copy of the legacy fixed-layout settings, filled in InitGUI only for devices
		/// without tagged data. SaveValues patches only changed fields into it, so unchanged fields
		/// keep the values read from the device.
		/// </summary>
		private Dictionary<IDevice, ConfAccountSettings> m_confAccountSettings = new Dictionary<IDevice, ConfAccountSettings>();
		/// <summary>
		/// Per-device tagged settings, filled in InitGUI from CONF_ACCOUNT_SETTINGS2. Like the
		/// legacy map, it is cleared on every LoadValues.
		/// </summary>
		private Dictionary<IDevice, ConfAccountSettings2> account = new Dictionary<IDevice, ConfAccountSettings2>();

		/// <summary>
		/// Tracks one Dropbox authorization session: whether it is running, how many authorization
		/// URLs arrived, the URL and the last status.
		/// </summary>
		private DropboxAuthCheck m_dropboxAuthCheck = new DropboxAuthCheck();

		/// <summary>
		/// Status shown on the account name control by SetAuthStatus; this is separate from the
		/// device's own Dropbox status enum.
		/// </summary>
		private enum AuthStatus { Checking = 0, Invalid, Aborted, Valid }

		/// <summary>
		/// Editing any of these controls makes an earlier successful check stale, so OnValueChanged
		/// clears m_authenticationValid and the shown status.
		/// </summary>
		private TagID[] InvalidateAuth = { TagID.AccessKey, TagID.AccessKeySecret, TagID.BucketName, TagID.Password, TagID.Type, TagID.URL, TagID.UserName, TagID.Authentication };

		#endregion

		static ClassInfo m_classInfo = null;
		StorageAccountsPage Page;
		/// <summary>
		/// One-shot delay after the Dropbox token is written. Its handler disables it before
		/// polling the authorization status once.
		/// </summary>
		private System.Timers.Timer m_checkStatusTimer;

		public StorageAccounts()
		{
			// Auto-save is off, so values reach the devices only through an explicit SaveValues
			// call.
			m_control = new object();
			SupportAutoSave = false;
			Page = new StorageAccountsPage(m_registeredControlsByKey);

			m_checkStatusTimer = new System.Timers.Timer();
			m_checkStatusTimer.Interval = 1000;
			m_checkStatusTimer.Elapsed += CheckStatusTimer_Tick;
		}

		/// <summary>
		/// Account number of this instance. It is matched against the number descriptor of incoming
		/// ids and used as the index for every device value read or written.
		/// </summary>
		public int ID
		{
			get { return IndexCtrl.IdIndex; }
		}

		#region Control
		public override bool IsValidData()
		{
			if (IsValueChanged)
			{
				if (!Page[TagID.Type].MultipleValue && !Page[TagID.UserName].MultipleValue)
				{
					switch (SelectedAccount)
					{
						case ConfAccountSettingsTypeEn.FTP:
							if (!Page[TagID.URL].MultipleValue && Page[TagID.URL].ValueString.Length > 0 && Page[TagID.UserName].ValueString.Length == 0)
							{
								AddErrorMessage(String.Format(tr("Enter a valid server login for {0}."), GetAccountName(ID)));
								return false;
							}
							if (!Page[TagID.Password].MultipleValue && Page[TagID.UserName].ValueString.Length > 0 && Page[TagID.Password].ValueString.Length == 0)
							{
								AddErrorMessage(String.Format(tr("Enter a valid server password for {0}."), GetAccountName(ID)));
								return false;
							}
							break;
					}
				}
				if (Page[TagID.UserName].ValueString.Length > 0 && Page[TagID.AccountName].ValueString.Length == 0)
				{
					AddErrorMessage(String.Format(tr("Enter a name for {0}."), GetAccountName(ID)));
					return false;
				}
			}
			return true;
		}

		public override void SaveValues()
		{
			// A frozen control writes nothing and leaves its state unchanged.
			if (State == ControlState.Freeze)
				return;
			SetState(ControlState.Saving);

			ParentControl.AlwaysDisabled = true;
			m_savedCount = 0;
			// ValueForwarderDoneWrite counts one answer per device
			RequestCount = SharedValues.Devices.Count();

			// One save task covers all devices; each device's queue gets up to three writes, and
			// ValueForwarderDoneWrite is called back per device.
			ValueForwarderSaveTasks readerWriter = new ValueForwarderSaveTasks(this, m_sharedValues.Devices, ValueForwarderDoneWrite);
			foreach (IDevice device in SharedValues.Devices)
			{
				ConfAccountSettings cur_cass = null;
				// Legacy structure: only fields whose controls changed are copied in, so values
				// that differ across devices are not overwritten unless the user edited them.
				if (!Page[TagID.Type].MultipleValue && m_confAccountSettings.TryGetValue(device, out cur_cass))
				{
					cur_cass.Type = (byte)SelectedAccount;
					if(Page[TagID.Type].IsValueChanged)
					{
						// The baseline type is moved to the new selection, so the encryption flag
						// below is written for a type just switched to FTP. A later Authentication
						// click also treats this type as already saved.
						m_InitialConfAccountSettingsType = SelectedAccount;
					}
					if (Page[TagID.AccountName].IsValueChanged)
					{
						cur_cass.Name = Page[TagID.AccountName].ValueString;
					}
					if (Page[TagID.URL].IsValueChanged)
					{
						cur_cass.URL = Page[TagID.URL].ValueString;
					}
					if (Page[TagID.UserName].IsValueChanged)
					{
						cur_cass.UserName = Page[TagID.UserName].ValueString;
					}
					if (Page[TagID.Password].IsValueChanged)
					{
						cur_cass.Password = Page[TagID.Password].ValueString;
					}
					if (Page[TagID.Path].IsValueChanged)
					{
						cur_cass.Path = Page[TagID.Path].ValueString;
					}
					if (FtpEncryptionAvailable && m_InitialConfAccountSettingsType == ConfAccountSettingsTypeEn.FTP && !Page[TagID.Encryption].MultipleValue && Page[TagID.Encryption].IsValueChanged)
					{
						cur_cass.Flags = (ConfAccountSettingsFlagsEn)EnumTools.SetFlag(cur_cass.Flags, Britetec.VidosLite.ConfigManager.RcppTools.ConfAccountSettingsFlagsEn.Encryption, GuardedConvert.ToBoolean(Page[TagID.Encryption].ValueString));
					}
					RcpPlusValue acc = device.GetDeviceValue(OpCode.CONF_ACCOUNT_SETTINGS);
					if (acc != null)
					{
						acc.SetValue((UInt16)ID, cur_cass.GetByteArr());
						readerWriter[device].Add(0, OpCode.CONF_ACCOUNT_SETTINGS, ID, 0, 0, null);
					}
				}

				ConfAccountSettings2 account_tag = null;
				// The tagged format is rebuilt from scratch. Every data tag shown for the selected
				// account type is written, whether it changed or not.
				if (!Page[TagID.Type].MultipleValue && account.TryGetValue(device, out account_tag))
				{
					MemoryStream TagStream = new MemoryStream();
					var tags = from x in Page.GetControlsByAccount(SelectedAccount) where x.Key < TagID.LAST select x;

					foreach (KeyValuePair<TagID, IDynControl> tag in tags)
					{
						// A tag whose value cannot be written is left out of the stream, and the
						// remaining tags are still written.
						try
						{
							account_tag.WriteTag(TagStream, (ushort)tag.Key, tag.Value.ValueString);
						}
						catch (Exception e) { }
					}
					byte[] data = TagStream.ToArray();
					RcpPlusValue acc_tag = device.GetDeviceValue(OpCode.CONF_ACCOUNT_SETTINGS2);
					if (acc_tag != null)
					{
						acc_tag.SetValue((UInt16)ID, data);
						readerWriter[device].Add(0, OpCode.CONF_ACCOUNT_SETTINGS2, ID, 0, 0, null);
					}
				}

				// Max bitrate text that is not a valid unsigned number is written as 0; for
				// example, "abc" becomes 0.
				if (Page[TagID.MaxBitrate].IsValueChanged)
				{
					RcpPlusValue maxBitRate = device.GetDeviceValue(OpCode.CONF_ACCOUNT_MAX_BITRATE);
					if (maxBitRate != null)
					{
						var mBitrate = 0U;
						try
						{
							mBitrate = Convert.ToUInt32(Page[TagID.MaxBitrate].ValueString);
						}
						catch (Exception exc)
						{
						}
						maxBitRate.SetValue((UInt16)ID, mBitrate);
						readerWriter[device].Add(0, OpCode.CONF_ACCOUNT_MAX_BITRATE, ID, 0, 0, null);
					}

				}
			}
			// Start is called only after every device's queue has been filled.
			readerWriter.Start();
		}

		public override void LoadValues()
		{
			// Old per-device settings are dropped before the frozen check, so even a frozen
			// control keeps no data from a previous load.
			Reset();
			m_confAccountSettings.Clear();
			account.Clear();

			if (State == ControlState.Freeze)
				return;

			ParentControl.AlwaysDisabled = true;

			if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
			{
				return;
			}

			m_sharedValues.Devices = new List<IDevice>();

			IEnumerable<IDevice> enumerable = Info.IDynParentControl.IResourceView.Targets.Devices;
			if (enumerable == null)
				return;

			// Devices becomes a deferred Concat over the target sequence, so later Count and First
			// calls enumerate the targets again.
			m_sharedValues.Devices = m_sharedValues.Devices.Concat(enumerable);

			Hashtable tasks = new Hashtable();

			// If every device is at V7_00 or later, only the tagged settings are read. A single
			// older device switches the whole group to the legacy structure plus max bitrate.
			if (enumerable.All(x => x.SWVersionInt >= DeviceVersion.V7_00.Number))
			{
				tasks.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_ACCOUNT_SETTINGS2), new ForwarderValue(OpCode.CONF_ACCOUNT_SETTINGS2, 1));
			}
			else
			{
				tasks.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_ACCOUNT_SETTINGS), new ForwarderValue(OpCode.CONF_ACCOUNT_SETTINGS, 1));
				tasks.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_ACCOUNT_MAX_BITRATE), new ForwarderValue(OpCode.CONF_ACCOUNT_MAX_BITRATE, 1));
			};

			foreach (IDevice device in m_sharedValues.Devices)
			{
				// One load task per device, all sharing the same request table.
				// ValueForwarderDoneRead counts the answers.
				ValueForwarderLoadTask readerRot = new ValueForwarderLoadTask(
									this, device, tasks, ValueForwarderDoneRead);
			}
		}

		/// <summary>
		/// The id text after its first 14 characters must parse as this control's index; any id
		/// that fails to parse is ignored.
		/// </summary>
		public override void ValueWritten(string id, ValueOptions vo)
		{
			if (State == ControlState.Freeze)
				return;
			int index = 0;

			try
			{
				index = Convert.ToInt32(id.Substring(14));
			}
			catch
			{
				return;
			}

			if (IndexCtrl != null && IndexCtrl.IdIndex == index)
			{
				if (RcpPlusValue.GetRcppNumDescr(id) != ID)
					return;

				OpCode opCode = RcpPlusValue.GetOpCode(id);
				// A confirmed token write starts the one-second timer, which then polls
				// CONF_DROPBOX_AUTH_STATUS.
				if (opCode == OpCode.CONF_DROPBOX_AUTH_TOKEN)
				{
					m_checkStatusTimer.Enabled = true;
				}
			}
		}

		public override void RWError(string id, ValueOptions vo)
		{
			if (State == ControlState.Freeze)
				return;

			// Read/write errors for ids with this prefix are fed to AddValue as the value 1, so
			// they take the same opcode dispatch as a normal device reply.
			if (id.StartsWith("rcpp:0B360430n"))
			{
				AddValue(id, 1, vo);
			}
		}

		/// <summary>
		/// Freezing drops the Dropbox subscription and stops a pending status poll; unfreezing
		/// subscribes again.
		/// </summary>
		public override void Freeze(bool on)
		{
			base.Freeze(on);
			if (on)
			{
				DisconnectDropboxMessages();
				m_checkStatusTimer.Enabled = false;
			}
			else
			{
				ConnectDropboxMessages();
			}
		}
		#endregion

		#region EventHandling
		/// <summary>
		/// Browses the remote file system through the first device only. On OK with a non-empty
		/// path, it stores that path as an edited value and raises a change notification.
		/// </summary>
		private void ShowRemoteFsBrowser(ConfAccountSettingsTypeEn type)
		{
			if (SharedValues.Devices.Count() == 0)
				return;

			RemoteFsBrowser frm = new RemoteFsBrowser((ushort)ID, type, SharedValues.Devices.First());
			DialogResult result = frm.ShowDialog();
			if (result == DialogResult.OK && Page[TagID.Path].State != ControlState.Freeze && frm.Path.Length > 0)
			{
				if (Page[TagID.Path] != null || (Page[TagID.Path].Control != null && Page[TagID.Path].Control.IsHandleCreated && !Page[TagID.Path].Control.IsDisposed))
				{
					Page[TagID.Path].ValueString = frm.Path;
					Page[TagID.Path].IsValueChanged = true;
				}
				OnValueChanged(null);
			}
			frm.Dispose();
		}

		/// <summary>
		/// Clears the login controls and starts a Dropbox check. That check requests the
		/// authorization URL, which AddValue or MessageReceived later pass to OpenDropboxPopup.
		/// </summary>
		private void DoAuthentication()
		{
			ParentControl.AlwaysDisabled = true;
			Page[TagID.URL].Reset();
			Page[TagID.UserName].Reset();
			Page[TagID.Password].Reset();

			m_checkAccountProperties = new CheckAccountProperties(OperationEn.Check, ConfAccountSettingsTypeEn.Dropbox);
			CheckAccount(m_checkAccountProperties);

			m_dropboxAuthCheck.Reset();
			m_dropboxAuthCheck.Running = true;
		}

		/// <summary>
		/// The browser opens only for the first URL of a session, and only for an absolute http or
		/// https address. The token dialog is shown on each call.
		/// </summary>
		private void OpenDropboxPopup(string val, ushort numDescr)
		{
			m_dropboxAuthCheck.UrlSetCnt++;
			if (m_dropboxAuthCheck.UrlSetCnt == 1)
			{
				m_dropboxAuthCheck.URL = val;
				if (m_dropboxAuthCheck.URL.Length > 0)
				{
					try
					{
						Uri authUri;
						if (Uri.TryCreate(m_dropboxAuthCheck.URL, UriKind.Absolute, out authUri) && (authUri.Scheme == Uri.UriSchemeHttps || authUri.Scheme == Uri.UriSchemeHttp))
							System.Diagnostics.Process.Start(authUri.AbsoluteUri);
					}
					catch { }
				}
			}
			CmLog.Log(LoggingType.Trace, string.Format("StorageAccountsPage.MessageReceived: CONF_DROPBOX_AUTH_ADDR, NumDescr: {0}, value: {1}", numDescr, m_dropboxAuthCheck.URL));
			ShowAccessTokenDlg();
		}

		/// <summary>
		/// Cancelling shows "aborted" on the account name, and an empty token writes nothing.
		/// Otherwise the token goes to the first device, and ValueWritten starts the status poll.
		/// </summary>
		private void ShowAccessTokenDlg()
		{
			string token = "";
			using (StringInputDialog dlg = new StringInputDialog("", tr("Please enter the token you got from the Dropbox Website."), tr("Access Token")))
			{
				dlg.TopMost = true;

				if (dlg.ShowDialog() != DialogResult.OK)
				{
					SetAuthStatus(true, AuthStatus.Aborted);
					return;
				}
				token = dlg.Value;
			}

			if (string.IsNullOrEmpty(token))
				return;
			SharedValues.Devices.First().WriteDeviceValue(OpCode.CONF_DROPBOX_AUTH_TOKEN, (ushort)ID, token, GetValueOptions(null));
		}
		#endregion

		#region helper functions

		/// <summary>
		/// The Type control holds the numeric valuemap key, so "5" parses to the member with value
		/// 5. The result is None when devices disagree or the text does not parse.
		/// </summary>
		protected ConfAccountSettingsTypeEn SelectedAccount
		{
			get
			{
				var ctrl = Page[TagID.Type];
				ConfAccountSettingsTypeEn selectedAccount = ConfAccountSettingsTypeEn.None;

				if (!ctrl.MultipleValue && !Enum.TryParse<ConfAccountSettingsTypeEn>(ctrl.ValueString, out selectedAccount))
				{
					selectedAccount = ConfAccountSettingsTypeEn.None;
				}
				return selectedAccount;
			}
		}

		/// <summary>
		/// With one type across all devices, shows only the controls that belong to that type and
		/// empties visible data controls that were not loaded. It hides Check when login data
		/// differs and sets the URL label and length limit: 127 for S3, 63 otherwise.
		/// </summary>
		private void CheckEnableControls()
		{
			var ctrl = Page[TagID.Type];
			Page[TagID.AccountName].SetAttribute("readonly", ctrl.MultipleValue.ToString());

			if (!ctrl.MultipleValue)
			{
				var selTags = Page.GetControlsByAccount(SelectedAccount);

				foreach (TagID tag in Enum.GetValues(typeof(TagID)))
				{
					#region Type & Account Name
					if (tag == TagID.Type || tag == TagID.AccountName)
						continue;
					#endregion

					var curCtrl = Page[tag];

					curCtrl.Visible = selTags.ContainsKey(tag);
					// Only data tags are cleared; the Authentication and Check buttons above LAST
					// keep their state.
					if (tag < TagID.LAST && curCtrl.Visible && curCtrl.State != ControlState.Loaded)
					{
						curCtrl.ValueString = string.Empty;
					}
				}

				var multipleLogInData = MultipleLogInData();
				Page.Check.Visible &= !multipleLogInData;

				Page[TagID.Encryption].Visible = FtpEncryptionAvailable;

				Page[TagID.URL].Info.Label = SelectedAccount == ConfAccountSettingsTypeEn.AmazonS3 ? tr("URL to S3 storage") : tr("IP address");
				Page[TagID.URL].SetAttribute("maxval", SelectedAccount == ConfAccountSettingsTypeEn.AmazonS3 ? "127" : "63");
			}
			else
			{
				foreach (var ctrl1 in Page.All(TagID.Type, TagID.AccountName))
				{
					ctrl1.Visible = false;
				}
			}
		}

		/// <summary>
		/// Uses the device's account-type flags when it reports any. Without flags, every device
		/// type except MVS_TABLET counts as Dropbox-capable.
		/// </summary>
		private bool HasDropBox(IDevice device)
		{
			ConfDeviceCapabilities cdc;
			if (device.Capabilities.TryGetRcpp(out cdc))
			{
				if (cdc.AccountTypeSupport != ConfDeviceCapabilities.AccountTypeSupportEn.NoType)
					return cdc.AccountTypeSupport.HasFlag(ConfDeviceCapabilities.AccountTypeSupportEn.Dropbox);
			}
			return device.Type != DeviceType.MVS_TABLET;
		}

		/// <summary>
		/// Flags win when reported. Without flags, only S3 and Kinesis have their own capability
		/// booleans, and any other type, or a device with no capabilities, counts as supported.
		/// </summary>
		private bool HasAccount(IDevice device, ConfDeviceCapabilities.AccountTypeSupportEn account)
		{
			ConfDeviceCapabilities cdc;
			if (device.Capabilities.TryGetRcpp(out cdc))
			{
				if (cdc.AccountTypeSupport != ConfDeviceCapabilities.AccountTypeSupportEn.NoType)
				{
					return cdc.AccountTypeSupport.HasFlag(account);
				}
				switch (account)
				{
					case ConfDeviceCapabilities.AccountTypeSupportEn.AwsS3:
						return cdc.AmazonS3;
					case ConfDeviceCapabilities.AccountTypeSupportEn.Kinesis:
						return cdc.AmazonKinesis;
				}
			}
			return true;
		}

		/// <summary>
		/// Called once all devices have answered. Each control expects one value per device, and
		/// authentication is allowed only for exactly one device.
		/// </summary>
		public void InitGUI()
		{
			ParentControl.AlwaysDisabled = false;
			SuspendLayout();

			int requestCount = SharedValues.Devices.Count();

			foreach(var ctrl in Page.All())
			{
				ctrl.RequestCount = requestCount;
			}
			Page.Authentication.AlwaysDisabled = requestCount != 1;

			// A type is offered only if every device supports it. For example, if one of two
			// devices lacks Kinesis, the map becomes "0=Not configured|1=FTP|2=Dropbox|5=Amazon
			// S3".
			string valuemap = "0=" + tr("Not configured");
			if(SharedValues.Devices.All(d => HasAccount(d, ConfDeviceCapabilities.AccountTypeSupportEn.FTP)))
				valuemap += "|" + "1=FTP";
			if(SharedValues.Devices.All(d => HasDropBox(d)))
				valuemap += "|" + "2=Dropbox";
			if (SharedValues.Devices.All(d => HasAccount(d, ConfDeviceCapabilities.AccountTypeSupportEn.Kinesis)))
			{
				valuemap += "|" + "6=Amazon Kinesis";
			}
			if (SharedValues.Devices.All(d => HasAccount(d, ConfDeviceCapabilities.AccountTypeSupportEn.AwsS3)))
			{
				valuemap += "|" + "5=Amazon S3";
			}
			Page[TagID.Type].SetAttribute("valuemap", valuemap);

			BoolValueContainer fEnc = new BoolValueContainer();

			foreach (IDevice device in SharedValues.Devices)
			{
				RcpPlusValue acc = device.GetDeviceValue(OpCode.CONF_ACCOUNT_SETTINGS2);
				// Tagged data takes precedence; when it is present, continue skips the legacy
				// structure for this device.
				if (acc != null && acc.GetByteArray((ushort)ID) != null)
				{
					account[device] = new ConfAccountSettings2(acc.GetByteArray((ushort)ID));
					var safavilable = account[device].GetAvailableTags();
					foreach (var tag in safavilable)
					{
						Page[tag].AddValue(null, account[device].Get(tag).GetValue());

						if (tag == TagID.Encryption && Page[tag].ValueString != "0")
							fEnc.Value = true;
					}

					foreach (var curctrl in Page.GetControlsByAccount(SelectedAccount))
					{
						// Data controls of the selected type that this device's tags do not
						// contain are emptied, so they do not keep stale text.
						if (curctrl.Key < TagID.LAST && !safavilable.Contains(curctrl.Key))
						{
							curctrl.Value.ValueString = string.Empty;
						}
					}
					continue;
				}

				acc = device.GetDeviceValue(OpCode.CONF_ACCOUNT_SETTINGS);
				if (acc != null && acc.GetByteArray((ushort)ID) != null)
				{
					ConfAccountSettings cas = new ConfAccountSettings(acc.GetByteArray((ushort)ID), (ushort)ID);

					if (!m_confAccountSettings.ContainsKey(device))
						m_confAccountSettings.Add(device, cas);

					m_InitialConfAccountSettingsType = (ConfAccountSettingsTypeEn)cas.Type;

					// Each device adds its own value, so devices that differ show the control as
					// having multiple values.
					Page[TagID.Type].AddValue(null, cas.Type.ToString());
					Page[TagID.AccountName].AddValue(null, cas.Name);
					Page[TagID.URL].AddValue(null, cas.URL);
					Page[TagID.UserName].AddValue(null, cas.UserName);
					Page[TagID.Password].AddValue(null, cas.Password);
					Page[TagID.Path].AddValue(null, cas.Path);

					fEnc.Value = cas.FlagsAvailable;
					if (cas.FlagsAvailable)
					{
						Page[TagID.Encryption].AddValue(null, cas.Flags.HasFlag(Britetec.VidosLite.ConfigManager.RcppTools.ConfAccountSettingsFlagsEn.Encryption));
					}

					acc = device.GetDeviceValue(OpCode.CONF_ACCOUNT_MAX_BITRATE);
					if (acc != null)
					{
						Page[TagID.MaxBitrate].AddValue(null, acc.GetUInt32((ushort)ID).ToString());
					}
				}
			}

			// An account with no name gets the default "Account N", for example "Account 3" when
			// ID is 3.
			if (string.IsNullOrEmpty(Page[TagID.AccountName].ValueString))
			{
				Page[TagID.AccountName].ValueString = GetAccountName(ID);
			}

			SetAuthStatus(false);

			// For Dropbox the current authorization state is read at once; the reply arrives in
			// AddValue.
			if (SelectedAccount == ConfAccountSettingsTypeEn.Dropbox)
			{
				SharedValues.Devices.First().ReadDeviceValue(OpCode.CONF_DROPBOX_AUTH_STATUS, (ushort)ID, GetValueOptions(null));
			}

			CheckEnableControls();
			ResumeLayout();
		}

		/// <summary>
		/// With visible false, the status on the account name control is cleared and status is
		/// ignored.
		/// </summary>
		private void SetAuthStatus(bool visible, AuthStatus status = AuthStatus.Invalid)
		{
			IDynControl ctrl = Page[TagID.AccountName];
			if (ctrl == null)
				return;

			if (!visible)
			{
				ctrl.SetStatus(ControlStatus.Default, null, null);
				return;
			}
			switch (status)
			{
				case AuthStatus.Checking:
					ctrl.SetStatus(ControlStatus.Warning, tr("Authenticating..."));
					break;
				case AuthStatus.Invalid:
					ctrl.SetStatus(ControlStatus.Error, tr("Authentication failed"));
					break;
				case AuthStatus.Valid:
					ctrl.SetStatus(ControlStatus.Validated, tr("Authentication successful"));
					break;
				case AuthStatus.Aborted:
					ctrl.SetStatus(ControlStatus.Warning, tr("Operation aborted "));
					break;
			}
		}

		public void SetErrorMessageInGroup()
		{
			SetErrorMessageInGroup(ParentControl);
		}

		/// <summary>
		/// All texts are translated in the "StorageAccounts" context.
		/// </summary>
		private static string tr(string text)
		{
			return Translator.Translate("StorageAccounts", text);
		}
		#endregion

		protected override void OnValueChanged(IDynControl iDynControl)
		{
			base.OnValueChanged(iDynControl);

			// If devices disagree on URL, user or password, the account counts as None, which
			// blocks Check and Authentication.
			var selAcc = SelectedAccount;
			if (MultipleLogInData())
				selAcc = ConfAccountSettingsTypeEn.None;

			if(InvalidateAuth.Select(t => Page[t]).Any(c => c == iDynControl))
			{
				m_authenticationValid = false;
				SetAuthStatus(false);
			}

			// A type change may add a default name and re-lays out the controls for the new type.
			if (iDynControl == Page[TagID.Type])
			{
				SuspendLayout();

				if (Page[TagID.AccountName].ValueString.Length == 0)
				{
					Page[TagID.AccountName].ValueString = GetAccountName(ID);
					Page[TagID.AccountName].IsValueChanged = true;
				}

				CheckEnableControls();

				SetAuthStatus(false);
				SendEventValueChanged();
				ResumeLayout();
			}
			else if(iDynControl == Page.Check)
			{
				if(selAcc == ConfAccountSettingsTypeEn.None)
					return;

				// Check first saves the current values. Once every write is acknowledged,
				// ValueForwarderDoneWrite runs the queued check.
				iDynControl.AlwaysDisabled = true;
				m_checkAccountProperties = new CheckAccountProperties(OperationEn.Check, selAcc);

				SaveValues();
			}
			else if(iDynControl == Page.Authentication)
			{
				if (selAcc == ConfAccountSettingsTypeEn.None)
					return;

				// If the type on the page differs from the baseline type, it is saved first and
				// the authorization follows after the save; otherwise authorization starts at
				// once.
				if (selAcc != m_InitialConfAccountSettingsType)
				{
					m_checkAccountProperties = new CheckAccountProperties(OperationEn.Authenticate, selAcc);
					SaveValues();
				}
				else
				{
					DoAuthentication();
				}
			}
			else
			{
				SendEventValueChanged();
			}
		}

		/// <summary>
		/// Without a successful check, the values are saved and a Browse check is queued. The
		/// browser opens later from CheckAccountReply for FTP or from MessageReceived for Dropbox.
		/// </summary>
		private void BrowseClicked(Britetec.VidosLite.ConfigManager.Controls.ButtonInfo obj)
		{
			var selAcc = SelectedAccount;
			if (MultipleLogInData())
				selAcc = ConfAccountSettingsTypeEn.None;

			if (selAcc == ConfAccountSettingsTypeEn.None)
				return;

			if (!m_authenticationValid)
			{
				Page[TagID.Path].AlwaysDisabled = true;
				m_checkAccountProperties = new CheckAccountProperties(OperationEn.Browse, selAcc);
				SaveValues();
			}
			else
			{
				ShowRemoteFsBrowser(selAcc);
			}
		}

		public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
		{
			base.RegisterControl(iDynControl, attibuteName, key);
			// The Path text box gets a browse button wired to BrowseClicked; DeregisterControl
			// removes that handler again.
			if (iDynControl == Page[TagID.Path])
			{
				TextBox ctrl = iDynControl.Control as TextBox;
				if (ctrl != null)
				{
					ctrl.AddButton(new Britetec.VidosLite.ConfigManager.Controls.ButtonInfo("\uE152", null)); // More... ( Three dots )
					ctrl.ButtonClicked += this.BrowseClicked;
				}
			}
		}

		public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
		{
			base.DeregisterControl(iDynControl, attibuteName, key);
			if (iDynControl == Page[TagID.Path])
			{
				TextBox ctrl = iDynControl.Control as TextBox;
				if (ctrl != null)
					ctrl.ButtonClicked -= this.BrowseClicked;
			}
		}

		#region Parameter from Device
		public static string GetAccountName(int index)
		{
			return String.Format(tr("Account {0}"), index);
		}
		#endregion

		#region ValueForwarder
		/// <summary>
		/// Read errors are collected per device, and the page is built only after the last device
		/// answers. A receive error on any device shows the group error instead.
		/// </summary>
		public void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
		{
			if (State == ControlState.Freeze)
				return;

			AddErrorMessages(args);

			foreach (var val in args.Values)
			{
				if (val.Value.RcpPlusValueStatus.ReceiveError > 0)
					ReadWriteError = true;
			}

			if (++ReceivedCount != SharedValues.Devices.Count())
				return;

			if (ReadWriteError)
			{
				SetErrorMessageInGroup();
			}
			else
			{
				InitGUI();
				SendEventValueReceived();
			}
		}

		/// <summary>
		/// Runs the queued check action, re-enables the page and reports the save only after every
		/// device has answered.
		/// </summary>
		public void ValueForwarderDoneWrite(IDevice device, ValueForwarderEventArgs args)
		{
			if (State == ControlState.Freeze)
				return;

			++SavedCount;
			AddErrorMessages(args);

			if (SavedCount == RequestCount)
			{
				foreach (IDevice dev in SharedValues.Devices)
				{
					if (!args.Success)
					{
						ReadWriteError = true;
						SetErrorMessageInGroup();
						return;
					}
				}
				if (m_checkAccountProperties != null)
				{
					CheckAccountActionAfterSave();
				}
				ParentControl.AlwaysDisabled = false;
				SetState(ControlState.Loaded);
				// the page hears a control's save by this event
				SendEventValueSaved();
			}
		}
		#endregion

		#region CheckAccount

		CheckAccountProperties m_checkAccountProperties;

		/// <summary>
		/// Uses the same id parsing as ValueWritten, then dispatches device replies for this
		/// account number by opcode.
		/// </summary>
		public override void AddValue(string id, object val, ValueOptions vo = null)
		{
			if (State == ControlState.Freeze)
				return;

			int index = 0;

			try
			{
				index = Convert.ToInt32(id.Substring(14));
			}
			catch
			{
				return;
			}

			if (IndexCtrl != null && IndexCtrl.IdIndex == index)
			{
				if (RcpPlusValue.GetRcppNumDescr(id) != ID)
					return;

				OpCode opCode = RcpPlusValue.GetOpCode(id);
				switch (opCode)
				{
					case OpCode.CONF_ACCOUNT_CHECK:
						CheckAccountReply(val, vo);
						break;
					case OpCode.CONF_DROPBOX_AUTH_STATUS:
						if (val != null)
						{
							// Only Authenticated counts as valid; every other status marks
							// authentication invalid.
							DropboxAuthCheck.AuthStatusEn authStatus = (DropboxAuthCheck.AuthStatusEn)(Byte)val;
							if(authStatus == DropboxAuthCheck.AuthStatusEn.Authenticated)
							{
								m_authenticationValid = true;
								SetAuthStatus(true, AuthStatus.Valid);
							}
							else
							{
								m_authenticationValid = false;
								SetAuthStatus(true, AuthStatus.Invalid);
							}
						}
						break;
					case OpCode.CONF_DROPBOX_AUTH_ADDR:
						if (val != null)
						{
							OpenDropboxPopup(val.ToString(), RcpPlusValue.GetRcppNumDescr(id));
						}
						break;
				}
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="checkAccountProperties"></param>
		private void CheckAccount(CheckAccountProperties checkAccountProperties)
		{
			if (SharedValues.Devices.Count() == 0)
				return;
			
			// Subscribes before the reads, so Dropbox messages triggered by them are not missed.
			ConnectDropboxMessages();

			m_accountLoginTest = true;
			m_authenticationValid = false;
			ValueOptions vo = GetValueOptions(checkAccountProperties);
			vo.ReadTimeout = 60000;
			SharedValues.Devices.First().ReadDeviceValue(OpCode.CONF_ACCOUNT_CHECK, (ushort)ID, vo);

			if (SelectedAccount == ConfAccountSettingsTypeEn.Dropbox)
			{
				vo = GetValueOptions(null);
				SetAuthStatus(true, AuthStatus.Checking);
				SharedValues.Devices.First().ReadDeviceValue(OpCode.CONF_DROPBOX_AUTH_ADDR, (ushort)ID, vo);
			}
		}

		bool m_accountLoginTest = false;
		bool m_authenticationValid = false;
		private ConfAccountSettingsTypeEn m_InitialConfAccountSettingsType;

		/// <summary>
		/// Check and Path are re-enabled first, so they are usable again even when the reply cannot
		/// be used.
		/// </summary>
		public void CheckAccountReply(object val, ValueOptions vo)
		{
			Page.Check.AlwaysDisabled = false;
			Page[TagID.Path].AlwaysDisabled = false;
			if (vo == null)
				return;

			string str = "";
			bool error = false;
			CheckAccountProperties checkAccountProperties = null;

			try
			{
				checkAccountProperties = (CheckAccountProperties)vo.Tag;
			}
			catch
			{
				return;
			}

			if (checkAccountProperties == null)
				return;

			int iVal = 0;
			try
			{
				iVal = Convert.ToInt32(val);
				// FTP maps reply codes 0 to 5 to messages, and only 0 counts as success; for
				// example, 2 means the login was rejected. For Dropbox a non-zero reply is a
				// timeout, and 0 shows nothing here because the authorization continues through
				// messages.
				switch (checkAccountProperties.Type)
				{
					case ConfAccountSettingsTypeEn.FTP:
						m_accountLoginTest = false;
						switch (iVal)
						{
							case 0:
								str = tr("Connection to FTP server successful.");
								m_authenticationValid = true;
								break;
							case 1:
								str = tr("Connection to FTP server failed. IP address may not be valid or server is not reachable.");
								error = true;
								break;
							case 2:
								str = tr("Authentication on FTP server failed. User name or password may not be valid.");
								error = true;
								break;
							case 3:
								str = tr("Changing directory on FTP server failed.");
								error = true;
								break;
							case 4:
								str = tr("A general error occurred.");
								error = true;
								break;
							case 5:
								str = tr("LIST command failed on FTP server.");
								error = true;
								break;
							default:
								str = String.Format(tr("Connection to FTP server failed: {0}"), iVal);
								error = true;
								break;
						}
						break;
					case ConfAccountSettingsTypeEn.Dropbox:
						if (iVal != 0)
						{
							m_accountLoginTest = false;
							str = tr("Request timeout.");
							error = true;
						}
						break;
				}
			}
			catch
			{
			}

			// Errors are always shown. A successful result is shown only for a plain Check; a
			// successful FTP Browse goes on to open the browser instead.
			if ((error || checkAccountProperties.Operation == OperationEn.Check) && str.Length > 0)
			{
				TopMostMessageBox.Show(str, tr("Account Login Test"), MessageBoxButtons.OK, error ? MessageBoxIcon.Warning : MessageBoxIcon.Information, null);
				return;
			}
			if (checkAccountProperties.Operation == OperationEn.Browse && checkAccountProperties.Type == ConfAccountSettingsTypeEn.FTP)
				ShowRemoteFsBrowser(checkAccountProperties.Type);
		}

		private void CheckStatusTimer_Tick(object sender, EventArgs e)
		{
			// Disabling first makes the timer fire once per token write.
			m_checkStatusTimer.Enabled = false;

			if (State == ControlState.Freeze)
				return;
			SharedValues.Devices.First().ReadDeviceValue(OpCode.CONF_DROPBOX_AUTH_STATUS, (ushort)ID, GetValueOptions(null));
		}

		/// <summary>
		/// Runs the action queued before a save. Dropbox authentication clears the queue first,
		/// because DoAuthentication queues its own Check; any other action passes the queued
		/// properties to CheckAccount and then clears the queue.
		/// </summary>
		public void CheckAccountActionAfterSave()
		{
			if (m_checkAccountProperties != null)
			{
				if (m_checkAccountProperties.Operation == OperationEn.Authenticate && m_checkAccountProperties.Type == ConfAccountSettingsTypeEn.Dropbox)
				{
					m_checkAccountProperties = null;
					DoAuthentication();
				}
				else
				{
					CheckAccount(m_checkAccountProperties);
					m_checkAccountProperties = null;
				}
			}
		}
		#endregion

		private bool MultipleLogInData()
		{
			// True when any of the three login values differs across the selected devices.
			return Page[TagID.URL].MultipleValue || Page[TagID.UserName].MultipleValue || Page[TagID.Password].MultipleValue;
		}

		/// <summary>
		/// True only when every device has tagged settings and all of them have the type whose
		/// number matches FTP.
		/// </summary>
		public bool FtpEncryptionAvailable
		{
			get
			{
				foreach (var device in SharedValues.Devices)
				{
					if (device.GetDeviceValue(OpCode.CONF_ACCOUNT_SETTINGS2) == null)
						return false;
				}

				if (!Page[TagID.Type].MultipleValue)
					return Page[TagID.Type].ValueString == ((int)ConfAccountSettingsTypeEn.FTP).ToString();
				return false;
			}
		}
		/// <summary>
		/// Accepts only messages for this account number, and only while an authorization or login
		/// test is running.
		/// </summary>
		public void MessageReceived(IDevice device, OpCode opCode, ushort num, object val)
		{
			if (State == ControlState.Freeze)
				return;
			if ((ushort)ID != num)
				return;
			if (State == ControlState.Freeze)
				return;
			if (!m_dropboxAuthCheck.Running && !m_accountLoginTest)
				return;
			if (val == null)
				return;
			// The first accepted message ends the login test, so afterwards only a running Dropbox
			// session lets messages through.
			m_accountLoginTest = false;

			switch (opCode)
			{
				case OpCode.CONF_DROPBOX_AUTH_ADDR:
					OpenDropboxPopup(val.ToString(), num);

					break;
				case OpCode.CONF_DROPBOX_AUTH_STATUS:
					m_dropboxAuthCheck.AuthStatus = (DropboxAuthCheck.AuthStatusEn)(Byte)val;

					string str = "";
					MessageBoxIcon icon = MessageBoxIcon.Information;
					switch (m_dropboxAuthCheck.AuthStatus)
					{
						case DropboxAuthCheck.AuthStatusEn.NotAuthenticated:
							SetAuthStatus(true, AuthStatus.Invalid);
							str = tr("Not authenticated.");
							break;
						case DropboxAuthCheck.AuthStatusEn.Authenticated:
							m_authenticationValid = true;
							SetAuthStatus(true, AuthStatus.Valid);
							// During a Browse, success opens the browser directly and shows no
							// message box, so the session is reset here.
							if (m_checkAccountProperties != null && m_checkAccountProperties.Operation == OperationEn.Browse)
							{
								if (m_checkAccountProperties.Type == ConfAccountSettingsTypeEn.Dropbox)
								{
									m_dropboxAuthCheck.Reset();
									ShowRemoteFsBrowser(m_checkAccountProperties.Type);
								}
							}
							else
							{
								str = tr("Connection to Dropbox server successful.");
							}
							break;
						case DropboxAuthCheck.AuthStatusEn.AuthenticationSessionTimedOut:
							SetAuthStatus(true, AuthStatus.Invalid);
							str = tr("Connection to Dropbox server failed: Timeout.");
							icon = MessageBoxIcon.Hand;
							break;
						case DropboxAuthCheck.AuthStatusEn.Failed:
							SetAuthStatus(true, AuthStatus.Invalid);
							str = tr("Connection to Dropbox server failed. Maybe the server is not reachable or the network settings are not correct.");
							icon = MessageBoxIcon.Hand;
							break;
					}

					CmLog.Log(LoggingType.Trace, string.Format("StorageAccountsPage.MessageReceived: CONF_DROPBOX_AUTH_STATUS, NumDescr: {0}, value: {1}", num, m_dropboxAuthCheck.AuthStatus.ToString()));
					// Any message ends the session, re-enables the page and shows the result.
					if (str.Length > 0)
					{
						m_dropboxAuthCheck.Reset();
						ParentControl.AlwaysDisabled = false;

						TopMostMessageBox.Show(str, tr("Authentication"), MessageBoxButtons.OK, icon, null);
					}
					break;
			}
		}

		/// <summary>
		/// Subscribes only when exactly one device is selected; with several devices no Dropbox
		/// messages are received.
		/// </summary>
		public void ConnectDropboxMessages()
		{
			if (m_sharedValues.Devices.Count() != 1)
				return;
			var dev = m_sharedValues.Devices.First();
			dev.SubscribeMessage(this, CONF_DROPBOX_SUBSCRIPTION, Info.IDynParentControl.Sync);
		}

		public void DisconnectDropboxMessages()
		{
			if (m_sharedValues.Devices.Count() != 1)
				return;
			var dev = m_sharedValues.Devices.First();

			dev.UnSubscribeMessage(this, CONF_DROPBOX_SUBSCRIPTION);
		}

		public static IDynControl CreateDynControl(Attributes a)
		{
			return new StorageAccounts();
		}

		/// <summary>
		/// Built once and shared. The same factory serves both the desktop and the web control.
		/// </summary>
		public static ClassInfo GetClassInfo()
		{
			if (m_classInfo == null)
			{
				m_classInfo = new ClassInfo();

				m_classInfo.SetName("storageaccounts");
				m_classInfo.SetProperties(DCProperties.UserPrivileges);
				m_classInfo.createControl = m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
			}

			return m_classInfo;
		}

		public override ClassInfo ClassInfo
		{
			get { return GetClassInfo(); }
		}
	}
}
