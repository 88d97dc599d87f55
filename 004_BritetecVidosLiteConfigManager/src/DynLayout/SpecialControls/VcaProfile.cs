/*
 * Loads, edits and stores one analytics profile on the first target camera. LoadValues subscribes
 * each target device to alarm-status messages and calls LoadProfile, which sends two tagged-config
 * reads. Replies pass through OnValueResponse into AddValue, which fills m_attribute, m_alarmMask
 * and the camera's rule engine; once every expected reply is counted, it pushes the values into
 * the registered controls. SaveValues sends a store-settings write, and its acknowledgement in
 * ValueWritten sends one write per changed control and then a final store. Alarm-status messages
 * update the camera's alarm bytes, which GetXML uses to mark tasks and detectors in rule-engine
 * XML answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.Text.RegularExpressions;

using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	/// <summary>
	/// Implements IMessageConsumer so that devices subscribed in LoadValues can deliver
	/// ALARM_QUERY_STATUS messages to MessageReceived.
	/// </summary>
	public class VcaProfile : DynControlManager<object>, Britetec.VidosLite.ConfigManager.Resources.Devices.IMessageConsumer
	{
		#region VcaLogging
		private void VcaLog(string m, string x)
		{
		}
		/// <summary>
		/// Looks up text in the "VcaProfile" translation context; used for the default profile name
		/// when the device returns an empty one.
		/// </summary>
		private static string tr(string text)
		{
			return Britetec.Translator.Translate("VcaProfile", text);
		}
		
		#endregion

		/// <summary>
		/// Keys shared by m_attribute, GetValue and the registered controls; the "is" and "enabled"
		/// prefixes choose the branches in GetValue and ValueWritten.
		/// </summary>
		public const string s_isIVA = "isIVA";
		public const string s_isFlow = "isFlow";
		public const string s_isMotion = "isMotion";
		public const string s_isFire = "isFire";
		public const string s_ProfileName = "Name";
		private const string s_AggregationTime = "AggregationTime";
		private const string s_algorithmMap = "algomap";
		private const string s_hasIVA = "hasIVA";
		private const string s_hasFlow = "hasFlow";
		private const string s_hasFire = "hasFire";
		private const string s_hasIVMD = "hasIVMD";
		private const string s_hasMotion = "hasMotion";
		private const string s_enabledTooBright = "enabledTooBright";
		private const string s_enabledTooDark = "enabledTooDark";
		private const string s_enabledTooNoisy = "enabledTooNoisy";
		private const string s_enabledGlobalChange = "enabledGlobalChange";
		private const string s_enabledReferenceImage = "enabledReferenceImage";
		private const string s_setReference = "setReference";
		private const string s_profile = "profile";

		/// <summary>
		/// Holds the alarm-mask payload from the last load; only byte 0 is read or changed. While
		/// it is null, GetValue returns an empty string for "enable" keys and ValueWritten leaves
		/// flags unsent.
		/// </summary>
		private byte[] m_alarmMask = null;
		/// <summary>
		/// Load is complete when m_receivedCount reaches m_valuesToReceive; LoadProfile raises the
		/// target and AddValue counts the replies.
		/// </summary>
		private int m_receivedCount = 0;
		private int m_valuesToReceive = 0;
		private bool m_ruleChanged = false;
		/// <summary>
		/// Number of writes issued in the current save; ValueWritten raises it before each
		/// follow-up write and compares it with m_savedCount.
		/// </summary>
		private int m_valuesToSave = 0;
		Britetec.VidosLite.ConfigManager.Resources.Devices.Camera m_camera = null;

		/// <summary>
		/// Devices are subscribed only to alarm-status messages; they feed camera.VcaAlarmState
		/// through MessageReceived.
		/// </summary>
		private MivoTra.VideoSystems.RcppNet.Abstractions.OpCode[] m_subscribedOpcodes = new MivoTra.VideoSystems.RcppNet.Abstractions.OpCode[] { MivoTra.VideoSystems.RcppNet.Abstractions.OpCode.ALARM_QUERY_STATUS };

		#region DynControl-Handling

		static string s_valueMap = "valuemap";

		/// <summary>
		/// For controls registered under these attribute names, RegisterControl only hooks IndexCtrl's
		/// valueChanged instead of calling the base registration.
		/// </summary>
		private static string[] s_tabControlAttributes = new string[] { s_valueMap, s_algorithmMap, s_ProfileName
													, s_isIVA, s_isFlow, s_isMotion, s_isFire
													, s_hasIVA, s_hasFlow, s_hasMotion, s_hasFire, s_setReference
													, s_enabledTooBright, s_enabledTooDark
													, s_enabledTooNoisy
													, s_enabledGlobalChange
													, s_enabledReferenceImage
		};


		/// <summary>
		/// Marks the profile changed without a source control; reached from SendValuesChanged after
		/// Add has posted an element.
		/// </summary>
		private void OnValueChanged()
		{
			SetValueChanged();
		}

		/// <summary>
		/// For IndexCtrl, the change is dropped when it carries no value map; a non-ValueMap value is
		/// converted through its string form. The set-reference control is forced to changed so the
		/// next save sends its request.
		/// </summary>
		protected override void OnValueChanged(IDynControl iDynControl)
		{
			base.OnValueChanged(iDynControl);


			if (iDynControl == IndexCtrl)
			{

				ValueMap valueMap = null;
				object vobj = IndexCtrl.Get(s_valueMap);
				if (vobj != null)
				{
					if (vobj is ValueMap)
					{
						valueMap = vobj as ValueMap;
					}
					else
					{
						valueMap = new ValueMap(vobj.ToString());
					}
				}

				// Returning here skips SetValueChanged, so a IndexCtrl change without a value map leaves
				// the profile unchanged.
				if (valueMap == null) { return; }
			}
			else if (s_setReference == GetKey(iDynControl))
			{
				// ValueWritten only acts on controls whose IsValueChanged is true, so without this
				// the set-reference request would never be written.
				iDynControl.IsValueChanged = true;
			}

			SetValueChanged();
		}

		public override ClassInfo ClassInfo
		{
			get
			{
				return GetClassInfo();
			}
		}



		private static ClassInfo m_classInfo = null;
		/// <summary>
		/// Builds the shared ClassInfo on first call and returns the same instance afterwards; both
		/// the desktop and the web factory create a plain VcaProfile.
		/// </summary>
		public new static ClassInfo GetClassInfo()
		{
			if (m_classInfo == null)
			{
				m_classInfo = new ClassInfo();
				m_classInfo.SetName("vcaprofile");
				m_classInfo.SetProperties(
										DCProperties.UserPrivileges);

				m_classInfo.createControl = CreateDynControl;
				m_classInfo.createWebControl = CreateDynControl;
			}

			return m_classInfo;
		}




		public static IDynControl CreateDynControl(Attributes a)
		{
			return new VcaProfile();
		}

		public enum ControlID : int { Unknown = 0, DefaultSettings = 1, };

		Dictionary<string, ControlID> m_controlIDByName = new Dictionary<string, ControlID>();
		/// <summary>
		/// Bit of alarm-mask byte 0 for each "enabled" key. Example: with byte 0 = 0x24,
		/// enabledTooBright (0x20) and enabledTooNoisy (0x04) read "True" and enabledTooDark (0x10)
		/// reads "False".
		/// </summary>
		Dictionary<string, byte> maskMap = new Dictionary<string, byte>(){
			{"enabledGlobalChange", 1<<6},
			{"enabledTooBright", 1<<5},
			{"enabledTooDark", 1<<4},
			{"enabledTooNoisy", 1<<2},
			{"enabledReferenceImage", 1<<0}
		};
		/// <summary>
		/// After each completed load, every control here receives the camera's rule engine under
		/// its own ID.
		/// </summary>
		Dictionary<string, IDynControl> m_detector = new Dictionary<string, IDynControl>();
		private System.Collections.Hashtable m_forwarderValues = new System.Collections.Hashtable();

		#region RegisterControl


		/// <summary>
		/// Controls without an ID are ignored, and a missing key falls back to GetKey. The control
		/// registered as "VcaProfiles" becomes m_base. The "Master" control is stored under its
		/// index and receives this object as its "Control" value. Tab attributes only hook IndexCtrl's
		/// event, and everything else goes to the base registration.
		/// </summary>
		public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
		{
			VcaLog("RegisterControl", iDynControl.Info.ID);

			if (String.IsNullOrEmpty(iDynControl.Info.ID))
			{
				return;
			}

			if (String.IsNullOrEmpty(key))
			{
				key = GetKey(iDynControl);
			}

			if (attibuteName == "VcaProfiles")
			{
				m_base = iDynControl as VcaProfiles;
			}
			else if (key == "Master")
			{
				m_registeredControlsByKey[iDynControl.IndexCtrl.IdIndex.ToString()] = iDynControl;
				iDynControl.AddValue("Control", this, null);

				// Removing the handler before adding it keeps a single subscription when the same
				// control is registered more than once.
				IndexCtrl.valueChanged -= OnValueChanged;
				IndexCtrl.valueChanged += OnValueChanged;

			}
			else if (s_tabControlAttributes.Contains(attibuteName))
			{
				IndexCtrl.valueChanged -= OnValueChanged;
				IndexCtrl.valueChanged += OnValueChanged;
			}
			else
			{
				base.RegisterControl(iDynControl, attibuteName, key);
			}
		}

		/// <summary>
		/// The base deregistration runs first. m_base is cleared only when it is the control being
		/// removed. The "Master" slot is set to null instead of being removed, which is why
		/// ValueWritten skips null entries.
		/// </summary>
		public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
		{
			base.DeregisterControl(iDynControl, attibuteName, key);

			if (String.IsNullOrEmpty(key))
			{
				key = GetKey(iDynControl);
			}

			if (attibuteName == "VcaProfiles" && m_base == iDynControl)
			{
				m_base = null;
			}
			else if (key == "Master")
			{
				m_registeredControlsByKey[iDynControl.IndexCtrl.IdIndex.ToString()] = null;
				if (IndexCtrl != null)
				{
					IndexCtrl.valueChanged -= OnValueChanged;
				}
			}
			else if (s_tabControlAttributes.Contains(attibuteName))
			{
				if (IndexCtrl != null)
				{
					IndexCtrl.valueChanged -= OnValueChanged;
				}
			}
		}
		#endregion

		/// <summary>
		/// Runs once all load replies have arrived. Each control is reset and filled from GetValue
		/// with its key, but the set-reference control stays reset because it triggers an action
		/// rather than showing a value. Detector controls then get the rule engine, and attribute
		/// bindings are refreshed last.
		/// </summary>
		private void SetValuesForRegistredControls()
		{
			foreach (var kvp in m_registeredControlsByKey)
			{
				IDynControl control = kvp.Value;
				if (control == null) continue;
				control.Reset();

				string attribute = GetKey(control);
				if (attribute != s_setReference)
				{
					control.ValueString = GetValue(attribute);
				}
			}

			//--set value for the Detector tag

			foreach (var kvp in m_detector)
			{
				kvp.Value.AddValue(kvp.Value.Info.ID, m_camera.RuleEngine, null);
			}

			SetRegistredAttributes();
		}

		/// <summary>
		/// For each attribute binding, writes GetValue of the binding's key into the target
		/// control's attribute; bindings without a target control are skipped.
		/// </summary>
		protected void SetRegistredAttributes()
		{
			foreach (var kvp in m_registredAttibutesByKey)
			{
				foreach (AttributeInfo info in kvp.Value)
				{
					IDynControl iDynControl = info.TargetIDynControl;
					if (iDynControl != null)
					{
						iDynControl.SetAttribute(info.AttributeName, GetValue(kvp.Key).ToString());
					}
				}
			}
		}

		/// <summary>
		/// Mirrors the value into m_attribute only for keys a load already created, so unknown keys
		/// are never added. The value must be a string, or the cast throws InvalidCastException.
		/// </summary>
		public override void Set(string key, object val)
		{
			base.Set(key, val);


			VcaLog("SetValue", key);

			if (m_attribute.ContainsKey(key))
			{
				m_attribute[key] = (string)val;
			}
		}

		private string ignoreSetpath = "";
		/// <summary>
		/// Keys starting with "enable" read their bit from mask byte 0; a missing mask or unknown
		/// key yields "". "Tasks" and "Master" give "", "index" the camera's profile count and
		/// "profile" the current number. Other keys come from m_attribute or default to "false".
		/// </summary>
		public string GetValue(string key)
		{
			VcaLog("GetValue", key);

			string sout = "";
			if (key.StartsWith("enable"))
            {

				try
				{
					sout = ((m_alarmMask[0] & maskMap[key]) != 0).ToString() ;
				}
				catch (Exception)
				{
				}
			}
			else
				switch (key)
				{
					case "Tasks":
					case "Master":
						break;
					case "index":
						sout = m_camera.NumberOfVcaProfiles.ToString();
						break;
					case s_profile:
						sout = m_profile.ToString();
						break;

					default:
						if (m_attribute.ContainsKey(key))
						{
							sout = m_attribute[key];
						}
						else
						{
							sout = "false";
						}
						break;
				}

			return sout;
		}

		/// <summary>
		/// Returns without reading when the id does not parse as an rcpp control id. Otherwise each
		/// target device reads that opcode with number 0. The listed device types get the longer
		/// timeout, and replies go through OnValueResponse.
		/// </summary>
		public void LoadDeviceValue(string id, int voTag = 0)
		{
			VcaLog("LoadDeviceValue", id);
			uint opcode = 0;
			ushort num = 0;

			if (!Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue.ParseControlId(id, ref opcode, ref num))
			{
				return;
			}

			foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device in m_devices)
			{
				var options = GetValueOptions(OnValueResponse, voTag);

				switch (device.Type)
				{
					case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.CPP4_Camera:
					case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.CPP4_E_Camera:
					case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.CPP_ENC:
					case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.ZN_1080p_Camera:
					case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.ZN_4K_Camera:
						options.ReadTimeout = extendedTimeout;
						break;
				}

				device.ReadDeviceValue((OpCode)opcode, 0, options);

			}
		}

		/// <summary>
		/// Does nothing without a camera, so LoadValues then signals completion at once. Otherwise
		/// it sends two tagged-config reads for profile p: one for custom parameters, name and
		/// alarm mask, and one for the operator parameters.
		/// </summary>
		public void LoadProfile(uint p)
		{
			VcaLog("LoadProfile", p.ToString());
			if (m_camera != null)
			{
				var options = GetValueOptions(OnValueResponse, 0);
				var cameraType = m_camera.Device.Type;

				switch (cameraType)
				{
					case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.CPP4_Camera:
					case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.CPP4_E_Camera:
					case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.CPP_ENC:
					case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.ZN_1080p_Camera:
					case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.ZN_4K_Camera:
						options.ReadTimeout = extendedTimeout;
						break;
				}

				// Each requested tag carries a four-byte empty payload; the reply carries the real
				// values, which AddValue decodes tag by tag.
				RcppTools.ViprocTaggedConfig configtag = new RcppTools.ViprocTaggedConfig(p);
				configtag.AddItem((ushort)RcpProtocolDefinitions.VIPRC_CONFIG_TAG.CONF_VIPROC_CUSTOM_PARAMETERS, new Byte[4]);
				configtag.AddItem((ushort)RcpProtocolDefinitions.VIPRC_CONFIG_TAG.CONF_VIPROC_CONFIG_NAME, new Byte[4]);
				configtag.AddItem((ushort)RcpProtocolDefinitions.VIPRC_CONFIG_TAG.CONF_VIPROC_ALARM_MASK, new Byte[4]);

				// The target is raised before each read, so it already includes the request when
				// its reply is counted in AddValue.
				m_valuesToReceive += 1;
				m_camera.Device.ReadDeviceValue((OpCode)RcpProtocolDefinitions.VIPROC_OPCODE.ELEMENT_TYPE_VIPROC_TAGGED_CONFIG,
														 (ushort)m_camera.ID, configtag.GetByteArray(), RcppTools.RcpPlusValue.GetRcppDataType(
																			  (OpCode)RcpProtocolDefinitions.VIPROC_OPCODE.ELEMENT_TYPE_VIPROC_TAGGED_CONFIG),
														 new Britetec.VidosLite.ConfigManager.Utility.ValueOptions(options));

				configtag = new RcppTools.ViprocTaggedConfig(p);
				configtag.AddItem((ushort)RcpProtocolDefinitions.VIPRC_CONFIG_TAG.CONF_VCD_OPERATOR_PARAMS, new Byte[4]);
				m_valuesToReceive += 1;
				m_camera.Device.ReadDeviceValue((OpCode)RcpProtocolDefinitions.VIPROC_OPCODE.ELEMENT_TYPE_VIPROC_TAGGED_CONFIG,
									(ushort)m_camera.ID, configtag.GetByteArray(), RcppTools.RcpPlusValue.GetRcppDataType(
														 (OpCode)RcpProtocolDefinitions.VIPROC_OPCODE.ELEMENT_TYPE_VIPROC_TAGGED_CONFIG),
									new Britetec.VidosLite.ConfigManager.Utility.ValueOptions(options));
			}
		}

		/// <summary>
		/// Binds to the first camera of the parent's resource view, or to none when it has no camera.
		/// </summary>
		public override void FinishControlCreation()
		{
			m_camera = (Info.IDynParentControl.IResourceView.Targets.Cameras.FirstOrDefault() as Britetec.VidosLite.ConfigManager.Resources.Devices.Camera);
		}

		/// <summary>
		/// uint.TryParse sets m_profile to 0 when the "profile" value does not parse; the attribute
		/// is passed to the base either way.
		/// </summary>
		public override void SetAttribute(string key, string val)
		{
			if (key == s_profile)
			{
				uint.TryParse(val, out m_profile);
			}
			base.SetAttribute(key, val);
		}

		/// <summary>
		/// A frozen control keeps its state. Otherwise the counters, cached attributes and device
		/// list are reset. Each target device is subscribed with the parent's Sync. Without a
		/// camera it traces and returns without raising the received event; if LoadProfile
		/// requested nothing, the event is raised immediately.
		/// </summary>
		public override void LoadValues()
		{
			if (State == ControlState.Freeze)
			{
				return;
			}

			Reset();

			VcaLog("LoadValues() ", Info.ID);

			m_devices.Clear();
			m_valuesToReceive = 0;
			m_receivedCount = 0;
			m_attribute.Clear();
			m_devices.AddRange(Info.IDynParentControl.IResourceView.Targets.Devices);

			foreach (var device in m_devices)
			{
				device.SubscribeMessage(this, m_subscribedOpcodes, Info.IDynParentControl.Sync);
			}

			if (Info.IDynParentControl.IResourceView.Targets.Cameras.Count() == 0)
			{
				Trace.WriteLine("VcaProfiles: Device has no camera!");
				return;
			}

			LoadProfile(m_profile);

			if (m_valuesToReceive == 0)
			{
				SendEventValueReceived();
			}
		}

		#region Freeze

		/// <summary>
		/// Freezing unsubscribes every known device; unfreezing does not resubscribe here, because
		/// the next LoadValues does.
		/// </summary>
		public override void Freeze(bool on)
		{
			if (on)
			{
				foreach (var device in m_devices)
				{
					device.UnSubscribeMessage(this, m_subscribedOpcodes);
				}
			}

			base.Freeze(on);
		}

		#endregion

		/// <summary>
		/// Starts a save with one store-settings write for m_profile and a 10000 write timeout. The
		/// remaining writes are only sent when this write is acknowledged in ValueWritten, so
		/// settings are stored before the profile's own changes and final store.
		/// </summary>
		public override void SaveValues()
		{
			var valueOptions = GetValueOptions(OnValueResponse);
			valueOptions.WriteTimeout = 10000;

			m_valuesToSave = 0;
			SavedCount = 0;

			m_valuesToSave++;

			VcaLog("Start Locking", "");
			m_camera.Device.WriteDeviceValue(
						OpCode.PHOTONFLOW_STORE_SETTINGS, (UInt16)m_camera.ID, m_profile, valueOptions);

		}

		/// <summary>
		/// Device callbacks are posted to Info.Sync with BeginInvoke, so the handlers run
		/// asynchronously there. Errors go to RWError, reads to AddValue and writes to
		/// ValueWritten.
		/// </summary>
		private void OnValueResponse(string id, object val, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo)
		{
			Action function = () =>
			{
				if (vo.Error)
				{
					RWError(id, vo);
				}
				else
				{

					if (vo.IsReadOperation)
					{
						AddValue(id, val, vo);
					}
					else
					{
						ValueWritten(id, vo);
					}
				}
			};

			Info.Sync.BeginInvoke(function, null);
		}

		public void RuleEngineChanged(object sender)
		{
		}

		/// <summary>
		/// Every acknowledged write with a parseable id is counted. Example: SaveValues sets the
		/// target to 1; its acknowledgement makes m_savedCount 1, a name change raises the target
		/// to 2 and the final store to 3. The name and store acknowledgements bring the count to 3,
		/// and only then is the saved event raised.
		/// </summary>
		public override void ValueWritten(string id, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo)
		{
			uint opcode = 0;
			ushort num = 0;
			if (!Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue.ParseControlId(id, ref opcode, ref num))
			{
				return;
			}

			m_savedCount += 1;
			bool alarmMaskChanged = false;
			VcaLog("ValuesWritten: ", id + ": " + m_savedCount.ToString() + " of " + m_valuesToSave.ToString());
			switch ((OpCode)opcode)
			{


				case OpCode.PHOTONFLOW_STORE_SETTINGS:
					foreach (var kv in m_registeredControlsByKey)
					{
						string registerKey = kv.Key;

						if (String.IsNullOrEmpty(registerKey)) continue;
						IDynControl iDynControl = kv.Value;
						if (iDynControl != null)
						{
							if (!iDynControl.AlwaysDisabled && iDynControl.IsValueChanged)
							{
								// An algorithm checkbox is written only when it has newly been
								// checked, meaning the loaded value was "false"; it sends the DLL
								// name from m_base. Unchecking sends nothing.
								if (registerKey.StartsWith("is"))
								{
									var valueOptions = GetValueOptions(this.OnValueResponse);

									var checkBoxValue = Boolean.Parse(kv.Value.ValueString);
									if (checkBoxValue && m_attribute[registerKey] == "false")
									{
										m_valuesToSave += 1;
										m_camera.Device.WriteDeviceValue(
																OpCode.IP_VIDEO_INPUT_VCA_DLL_NAME, (UInt16)m_camera.ID, m_base.getDllName(registerKey), valueOptions);
									}
								}
								else if (registerKey.StartsWith("enabled"))
								{
									// Sets or clears the key's bit in mask byte 0. Example: 0x24
									// with enabledTooNoisy unchecked becomes 0x24 & ~0x04 = 0x20.
									// The mask is written once after the loop.
									bool b = Boolean.Parse(kv.Value.ValueString);

									try
									{
										var mk = maskMap[registerKey];
										byte currMask = (byte)(b ? (m_alarmMask[0] | mk) : (m_alarmMask[0] & ~mk));
										if (m_alarmMask[0] != currMask)
										{
											m_alarmMask[0] = currMask;
											alarmMaskChanged = true;
										}
									}
									catch (Exception)
									{
									}
								}
								else if (registerKey == s_setReference)
								{
									var valueOptions = GetValueOptions(this.OnValueResponse);

									m_valuesToSave += 1;
									m_camera.Device.WriteDeviceValue(
															OpCode.IP_VIDEO_INPUT_RULE_ENGINE_PROCESS_IMAGE, (UInt16)m_camera.ID, true, valueOptions);

								}
								else if (registerKey == s_ProfileName)
								{
									var valueOptions = GetValueOptions(this.OnValueResponse);

									m_valuesToSave += 1;
									m_camera.Device.WriteDeviceValue(
															OpCode.IP_VIDEO_INPUT_VCA_CONFIG_NAME, (UInt16)m_camera.ID, kv.Value.ValueString, valueOptions);
								}
								else if (registerKey == s_AggregationTime)
								{
									// Sent as two big-endian bytes, so 300 becomes 0x01, 0x2C.
									// TryParse replaces the initial value with 0 when the string
									// does not parse.
									var valueOptions = GetValueOptions(this.OnValueResponse);

									m_valuesToSave += 1;
									UInt16 value = 10;
									UInt16.TryParse(kv.Value.ValueString, out value);
									byte[] b = new byte[2];
									b[0] = (byte)(value >> 8);
									b[1] = (byte)(value & 0xff);
									m_camera.Device.WriteDeviceValue(
															(OpCode)ViprocOpCode.ALARM_EXT_AGGREGATION_TIME, (UInt16)m_camera.ID, b, valueOptions);
								}

								string valueString = kv.Value.ValueString;
								// Clearing the flag keeps the next save from sending this control
								// again.
								kv.Value.IsValueChanged = false;
							}
						}
					}

					// All flag changes are combined into one mask write.
					if (alarmMaskChanged)
					{
						var valueOptions = GetValueOptions(this.OnValueResponse);

						m_valuesToSave += 1;
						m_camera.Device.WriteDeviceValue(
												OpCode.IP_VIDEO_INPUT_VCA_ALARM_MASK, (UInt16)m_camera.ID, m_alarmMask, valueOptions);
					}

					// Serializes the rule-engine description for this profile and writes it; a
					// missing rule engine raises an internal-server-error exception. Only the CPP4
					// types get the longer timeout here.
					if (m_ruleChanged)
					{
						if (m_camera.RuleEngine == null)
						{
							VcaLog("Error: ", "RuleEngine == null");
							throw new Britetec.VidosLite.ConfigManager.HttpServer.Exceptions.ConfigServiceException(Britetec.VidosLite.ConfigManager.HttpServer.Exceptions.ConfigServiceException.ExceptionType.InternalServerError);
						}
						byte[] data = m_camera.RuleEngine.GetConfiguration(Ixdalin.VCAConfiguration.VcaConfigType.VCA_CONFIGURATION_TYPE_VIPROC_RULE_DESC, (int)m_profile);

						var valueOptions = GetValueOptions(this.OnValueResponse);
						// if CPP4, use an increased timeout
						var cameraType = m_camera.Device.Type;
						switch (cameraType)
						{
							case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.CPP4_Camera:
							case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.CPP4_E_Camera:
								valueOptions.WriteTimeout = extendedTimeout;
								break;

						}
						m_valuesToSave += 1;
						m_camera.Device.WriteDeviceValue(
												OpCode.IP_VIDEO_INPUT_RULE_ENGINE_CONFIGURATION, (UInt16)m_camera.ID, data, valueOptions);
					}

					// The profile store is always issued last in this branch, after every change
					// write has been queued.
					var valueOptions2 = GetValueOptions(this.OnValueResponse);
					m_valuesToSave += 1;
					m_camera.Device.WriteDeviceValue(
										OpCode.IP_VIDEO_INPUT_VCA_STORE_CONFIG, (UInt16)m_camera.ID, (Int32)m_profile, valueOptions2);

					break;
				// Acknowledgements for all other writes are only counted toward the saved event.
				case OpCode.IP_VIDEO_INPUT_VCA_STORE_CONFIG:
					break;

				default:
					break;
			}


			if (m_savedCount == m_valuesToSave)
			{
				SendEventValueSaved();
			}
		}

		/// <summary>
		/// Alarm status for a camera number is ignored when the camera is unknown or the payload is
		/// shorter than five bytes. Bytes 0–3 hold alarm bits and byte 4 the profile, as FillAlarm
		/// and FillAlarmMode read them. The change event is raised only when the bytes differ from
		/// the stored ones.
		/// </summary>
		public void MessageReceived(
						Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device,
						OpCode opcode, UInt16 num, object val)
		{
			if (opcode == OpCode.ALARM_QUERY_STATUS)
			{
				Britetec.VidosLite.ConfigManager.Resources.Devices.Camera camera = null;
				if (!device.TryGetCamera(num, out camera)) return;

				byte[] alarmState = (byte[])val;

				if (camera == null || alarmState == null || alarmState.Length < 5)
				{
					return;
				}

				if (camera.VcaAlarmState == null || !alarmState.SequenceEqual(camera.VcaAlarmState))
				{
					camera.VcaAlarmState = alarmState;
					SendEventValueChanged();
				}
			}
		}

		/// <summary>
		/// Replies that return early here are not counted toward m_valuesToReceive. Number 0 is
		/// treated as camera 1. The converted id chooses between a tagged-config reply and the
		/// loaded-profile number.
		/// </summary>
		public override void AddValue(string id, object val, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo)
		{
			if (vo == null)
			{
				return;
			}
			uint opcode = 0;
			ushort num = 0;
			if (!Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue.ParseControlId(id, ref opcode, ref num))
			{
				return;
			}
			
			if (num == 0)
			{
				num = 1;
			}

			new DeviceValueKey(vo.Device, num);

			Britetec.VidosLite.ConfigManager.Resources.Devices.Camera camera;
			if (!vo.Device.TryGetCamera(num, out camera)) return;

			switch (RcppTools.RcppUtil.ConvertValueIDTo0(id))
			{

				case ViprocTaggedConfig:
				{
						// Each tag is looked up independently, so the two replies from LoadProfile
						// both arrive here and each fills only the fields it carries.
						var config = new Britetec.VidosLite.ConfigManager.RcppTools.ViprocTaggedConfig((byte[])val);
						if (config == null) break;

						// Operator Parameters (RuleEngine)
						RcppTools.ViprocTaggedConfigItem item = config.GetItem((UInt16)RcpProtocolDefinitions.VIPRC_CONFIG_TAG.CONF_VCD_OPERATOR_PARAMS);
						VcaLog("SetValue", id);

						if (item != null)
						{
							VcaLog("SetValue", "CONF_VCD_OPERATOR_PARAMS");

							// The rule engine is created once per camera from the vca_plugins
							// folder in the bin directory and then reused by later replies and by
							// QueryXml.
							if (camera.RuleEngine == null)
							{
								camera.RuleEngine = Ixdalin.VCAConfiguration.CreateVcaConfiguration(Config.GetBinDirectory() + @"\vca_plugins");
							}

							// Configuration id 0 carries no profile, so the rule description is
							// not loaded into the engine.
							if (config.ConfigID > 0)
							{
								camera.RuleEngine.SetConfiguration(item.Payload, Ixdalin.VCAConfiguration.VcaConfigType.VCA_CONFIGURATION_TYPE_VIPROC_RULE_DESC, (int)config.ConfigID);
							}

							var item2 = config.GetItem((UInt16)ViprocOpCode.CONF_VIPROC_ALARM_EXT_AGGREGATION_TIME);
							if (item2 != null)
							{
								VcaLog("SetValue", "CONF_VIPROC_ALARM_EXT_AGGREGATION_TIME");
								// Big-endian decode: payload bytes 0x01, 0x2C give "300".
								m_attribute[s_AggregationTime] = ((UInt16)(((UInt16)item2.Payload[0] << 8) | item2.Payload[1])).ToString();
							}
						}

						// Custom parameters load the algorithm configuration into the engine and
						// set the four "is" flags as lowercase "true" or "false", matching the
						// "false" test in ValueWritten.
						item = config.GetItem((UInt16)RcpProtocolDefinitions.VIPRC_CONFIG_TAG.CONF_VIPROC_CUSTOM_PARAMETERS);
						if (item != null)
						{
							VcaLog("SetValue", "CONF_VIPROC_CUSTOM_PARAMETERS");
							if (camera.RuleEngine == null)
							{
								camera.RuleEngine = Ixdalin.VCAConfiguration.CreateVcaConfiguration(Config.GetBinDirectory() + @"\vca_plugins");
							}


							if (config.ConfigID > 0)
							{
								camera.RuleEngine.SetConfiguration(item.Payload, Ixdalin.VCAConfiguration.VcaConfigType.VCA_CONFIGURATION_TYPE_DLL, (int)config.ConfigID);
								VcaConfiguration vc = new VcaConfiguration(item.Payload);
								m_attribute[s_isMotion] = vc.IsMotion().ToString().ToLower();
								m_attribute[s_isFlow] = vc.IsFlow().ToString().ToLower();
								m_attribute[s_isFire] = vc.IsFire().ToString().ToLower();
								m_attribute[s_isIVA] = vc.IsIVA().ToString().ToLower();
							}
						}

						item = config.GetItem((UInt16)RcpProtocolDefinitions.VIPRC_CONFIG_TAG.CONF_VIPROC_CONFIG_NAME);
						if (item != null)
						{
							VcaLog("SetValue", "CONF_VIPROC_CONFIG_NAME");
							// The name is UTF-16 big-endian with trailing NULs removed; an empty
							// name becomes the translated "Profile" plus " #3" when m_profile is
							// 3.
							m_attribute[s_ProfileName] = UTF8Encoding.BigEndianUnicode.GetString(item.Payload).TrimEnd('\0');
							if (m_attribute[s_ProfileName] == "")
							{
								m_attribute[s_ProfileName] = tr("Profile") + " #" + m_profile.ToString();
							}
						}

						item = config.GetItem((UInt16)RcpProtocolDefinitions.VIPRC_CONFIG_TAG.CONF_VIPROC_ALARM_MASK);
						if (item != null)
						{
							VcaLog("SetValue", "CONF_VIPROC_ALARM_MASK");
							// The payload array itself is kept, and ValueWritten edits its byte 0
							// in place before writing it back.
							m_alarmMask = item.Payload;
						}
					}
					break;

				case LoadedViprocConfig:
					m_loadedProfileNr = System.Convert.ToInt32(val);
					break;

				default:
					break;
			}

			// Every handled reply counts. With LoadProfile's target of 2, the second reply fills
			// the controls and raises the received event.
			m_receivedCount += 1;

			if (m_receivedCount == m_valuesToReceive)
			{
				SetValuesForRegistredControls();

				SendEventValueReceived();
			}

		}

		#region XML stuff...
		/// <summary>
		/// POSTs the node to the rule engine at the collection path plus xPath. When xPath does not
		/// end in digits, the new element's id is appended to the path and returned; for example, a
		/// reply with id="3" gives ".../3" and "3". The result, even an empty one, is cached under
		/// that path for GetXML, and Dictionary.Add throws if the path is already cached.
		/// </summary>
		public string Add(string xPath, string collectionXPath, ref XmlElement xmlNode)
		{
			string updatedPath = collectionXPath;
			if (xPath != "")
			{
				updatedPath = updatedPath + "/" + xPath;
			}
			VcaLog("Add", updatedPath);
			string idVal = "";
			string result = QueryXml("POST", updatedPath, xmlNode.OuterXml);
			if (result != "")
			{
				m_xmlFragment.InnerXml = result;
				if (!Regex.Match(xPath, @"\d+$").Success)
				{
					foreach (XmlAttribute att in m_xmlFragment.FirstChild.Attributes)
					{
						if (att.Name == "id")
						{
							idVal = att.Value;
							updatedPath = updatedPath + "/" + idVal;
							break;
						}
					}
				}
				SendValuesChanged();
			}

			m_attribute.Add(updatedPath, result);
			ignoreSetpath = updatedPath;

			return idVal;
		}

		private void SendValuesChanged()
		{
			OnValueChanged();
		}

		/// <summary>
		/// Acts only when alarm byte 4 matches the profile and the node has a "range" attribute.
		/// The range's 1-based ids form a mask that is tested against alarm bytes 0–3. The node's
		/// existing "class" becomes "alarmed" or "active", and "range" is removed from the output.
		/// </summary>
		private void FillAlarmMode(byte profile, XmlNode alarmnode)
		{
			if (m_camera.VcaAlarmState[4] == profile)
			{
				XmlAttribute attrange = alarmnode.Attributes["range"];

				if (attrange != null)
				{
					string[] ids = attrange.Value.Split(new char[] { ',' });
					UInt32 bits = 0;
					foreach (string s in ids)
					{
						byte id = 0;
						if (byte.TryParse(s, out id))
						{
							// Example: range "1,3" gives bits 0b101 = 5.
							bits |= (UInt32)(1 << (id - 1));
						}
					}

					// Bytes 0–3 form one big-endian value, so byte 3 holds alarms 1–8 and byte 2
					// holds alarms 9–16.
					Int32 alarms = (m_camera.VcaAlarmState[0] << 24) | (m_camera.VcaAlarmState[1] << 16) | (m_camera.VcaAlarmState[2] << 8) | m_camera.VcaAlarmState[3];
					alarmnode.Attributes.Remove(attrange);
					if ((alarms & bits) != 0)
					{
						alarmnode.Attributes["class"].Value = "alarmed";
					}
					else
					{
						alarmnode.Attributes["class"].Value = "active";
					}
				}
			}
		}

		/// <summary>
		/// Ids 1–8 are read from byte 3 and ids 9–16 from byte 2; for example, id 10 tests bit 0x02
		/// of byte 2. The result is written as "true" or "false" text.
		/// </summary>
		private void FillAlarm(byte profile, byte id, XmlNode alarmnode)
		{
			if (m_camera.VcaAlarmState[4] == profile)
			{
				int i = 3;
				if (id > 8)
				{
					--i;
					id -= 8;
				}

				byte val = (byte)(1 << (id - 1));

				string b = ((m_camera.VcaAlarmState[i] & val) != 0).ToString().ToLower();
				alarmnode.InnerText = b;
			}
		}

		/// <summary>
		/// Serves a cached Add result for the path or queries it with GET, then adds alarm marks.
		/// Splitting "/data/Metadata/Profile/2/Task/5" on '/' gives paths[4] = "2" (profile),
		/// paths[5] = "Task" and paths[6] = "5" (task id). A profile below 1 or a task id outside
		/// 1–16 raises a bad-request exception.
		/// </summary>
		public void GetXML(string xPath, XmlWriter xmlWriter, string nodeXPath)
		{
			VcaLog("GetXML", nodeXPath);

			string responseXml = "";
			if (xPath != "")
			{
				nodeXPath = nodeXPath + "/" + xPath;
			}

			if (m_attribute.ContainsKey(nodeXPath))
			{
				responseXml = m_attribute[nodeXPath];
			}
			else
			{
				responseXml = QueryXml("GET", nodeXPath, "");
			}

			m_xmlFragment.InnerXml = responseXml;

			//insert alarm states into xml-responses
			string[] paths = nodeXPath.Split(new char[] { '/' });
			if (m_camera.VcaAlarmState != null
				&& paths.Length > 5
				&& paths[5] == "Task")
			{
				byte profile = 0;
				if (!byte.TryParse(paths[4], out profile) || profile < 1)
				{
					throw new Britetec.VidosLite.ConfigManager.HttpServer.Exceptions.ConfigServiceException(Britetec.VidosLite.ConfigManager.HttpServer.Exceptions.ConfigServiceException.ExceptionType.BadRequestParameters);
				}

				byte id = 0;
				if (paths.Length > 6)
				{
					if (!byte.TryParse(paths[6], out id) || id < 1 || id > 16)
					{
						throw new Britetec.VidosLite.ConfigManager.HttpServer.Exceptions.ConfigServiceException(Britetec.VidosLite.ConfigManager.HttpServer.Exceptions.ConfigServiceException.ExceptionType.BadRequestParameters);
					}
				}

				if (id != 0)
				{
					XmlNode alarmnode = m_xmlFragment.SelectSingleNode("//Alarm");

					if (alarmnode != null)
					{
						FillAlarm(profile, id, alarmnode);
					}
				}
				else
				{
					// Without a task id, each top-level element with a numeric id gets its own
					// Alarm child filled.
					foreach (XmlNode node in m_xmlFragment.ChildNodes)
					{
						XmlAttribute att = node.Attributes["id"];
						if (att != null
							&& byte.TryParse(att.Value, out id))
						{
							XmlNode alarmnode = node.SelectSingleNode("./Alarm");

							if (alarmnode != null)
							{
								FillAlarm(profile, id, alarmnode);
							}
						}
					}
				}
			}

			if (m_camera.VcaAlarmState != null
				&& paths.Length > 5
				&& paths[5] == "Detector")
			{
				byte profile = 0;
				if (!byte.TryParse(paths[4], out profile) || profile < 1)
				{
					throw new Britetec.VidosLite.ConfigManager.HttpServer.Exceptions.ConfigServiceException(Britetec.VidosLite.ConfigManager.HttpServer.Exceptions.ConfigServiceException.ExceptionType.BadRequestParameters);
				}

				XmlNodeList nodes = null;
				// Eight or more segments mark the first element below Detector, seven mark the
				// mode elements named by paths[6], and six mark every Detector child.
				if (paths.Length > 6) //only one mode
				{
					if (paths.Length > 7)
					{
						XmlNode node = m_xmlFragment.SelectSingleNode("//Detector/*");
						if (node != null)
						{
							FillAlarmMode(profile, node);
						}
					}
					else
					{
						nodes = m_xmlFragment.SelectNodes("//Detector/" + paths[6]);
					}
				}
				else //complete Detector
				{
					nodes = m_xmlFragment.SelectNodes("//Detector/*");
				}

				if (nodes != null)
				{
					foreach (XmlNode node in nodes)
					{
						FillAlarmMode(profile, node);
					}
				}
			}

			m_xmlFragment.WriteTo(xmlWriter);
			VcaLog("GetXML End", nodeXPath);
		}

		public string NodeName()
		{
			VcaLog("NodeName", Info.ControlID);
			return Info.ControlID;
		}

		/// <summary>
		/// Returns "" when there is no camera or rule engine. Any engine exception becomes an
		/// internal-server-error exception. A reply that is a single "data" element with a numeric
		/// error attribute is thrown as an exception of that error type. The reply is left parsed
		/// in m_xmlFragment.
		/// </summary>
		public string QueryXml(string type, string path, string xml)
		{
			string responseXml = "";
			if (m_camera != null && m_camera.RuleEngine != null)
			{
				try
				{
					responseXml = m_camera.RuleEngine.QueryXML(type, path, xml);
				}
				catch (Exception)
				{
					throw new Britetec.VidosLite.ConfigManager.HttpServer.Exceptions.ConfigServiceException(Britetec.VidosLite.ConfigManager.HttpServer.Exceptions.ConfigServiceException.ExceptionType.InternalServerError);
				}

				if (responseXml != "")
				{
					m_xmlFragment.InnerXml = responseXml;
					XmlNodeList elemList = m_xmlFragment.ChildNodes;

					// Test, if there is an error
					//<data error="201" date="2018-07-23 22:36:30" />
					if (elemList.Count == 1 && elemList[0].Name == "data")
					{
						int errno = 0;
						if (int.TryParse(elemList.Item(0).Attributes["error"].Value, out errno))
						{
							VcaLog("Error Query: ", type + " " + path + " " + xml + " reason: " + responseXml);
							throw new Britetec.VidosLite.ConfigManager.HttpServer.Exceptions.ConfigServiceException((Britetec.VidosLite.ConfigManager.HttpServer.Exceptions.ConfigServiceException.ExceptionType)errno);
						}
					}
				}
			}

			return responseXml;
		}

		#endregion

		#region ControlID stuff
		private ControlID GetControlID(string id)
		{
			ControlID controlID = ControlID.Unknown;
			if (!m_controlIDByName.TryGetValue(GetControlIDString(id), out controlID))
			{
				return ControlID.Unknown;
			}
			else
			{
				return controlID;
			}
		}

		/// <summary>
		/// "x.y" yields "y", "x" yields "x", and three or more parts yield "".
		/// </summary>
		private string GetControlIDString(string id)
		{
			string[] parts = id.Split(new char[] { '.' });
			if (parts == null)
			{
				return "";
			}

			switch (parts.Length)
			{
				case 1:
					return parts[0];
				case 2:
					return parts[1];
				default:
					return "";
			}
		}
		#endregion

		//keys
		private Dictionary<string, string> m_attribute = new Dictionary<string, string>();
		private string XX_id = Guid.NewGuid().ToString();
		private XmlDocument s_doc = new XmlDocument();

		/// <summary>
		/// The single fragment is overwritten by QueryXml, Add and GetXML, so its content is valid
		/// only until the next of these calls.
		/// </summary>
		public VcaProfile()
		{
			String pat = @"/data/Metadata/Profile/\d+/";
			m_regex = new Regex(pat);
			m_xmlFragment = s_doc.CreateDocumentFragment();
		}

		#region Members

		XmlDocumentFragment m_xmlFragment;
		int m_loadedProfileNr = 0;
		/// <summary>
		/// Profile number from the "profile" attribute; 0 until that attribute parses.
		/// </summary>
		uint m_profile = 0;

		List<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice> m_devices = new List<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice>();

		#endregion

		public enum MasterMode { Standalone, Master, Slave };
		#endregion
		/// <summary>
		/// AddValue's switch compares converted ids against ViprocTaggedConfig and
		/// LoadedViprocConfig.
		/// </summary>
		private const string ViprocMode = "rcpp:0A650130n0"; //OP_VIPROC_mode
		private const string ViprocDllName = "rcpp:08041030n0";//VIPROC_SelectVcAlgo
		private const string ProfileName = "rcpp:0a401430n0";//IP_VIDEO_INPUT_VCA_CONFIG_NAME
		private const string ViprocDllId = "rcpp:08030830n0";//IP_VIDEO_INPUT_VCA_DLL_NAME
		private const string PtzControllerAvailable = "rcpp:0A510030n0";//IP_VIDEO_INPUT_PTZ_AVAILABLE
		private const string ListOfViprocScenes = "rcpp:0A410C30n0";//IP_VIDEO_INPUT_VCA_CONFIG
		private const string EnableVCA = "rcpp:08130030n0"; //OP_VIPROC_enable, set to True (FF) or False (00)
		private const string ViprocSetReferenceImageFileName = "rcpp:08061030n0";   //VIPROC_SET_REFERENCE_IMAGE_FILE_NAME ACTION
		private const string ViprocMotionDebounceTime = "rcpp:0ACB0130n0"; //VIPROC_MOTION_DEBOUNCE_TIME
		private const string VcdOperatorParams = "rcpp:0A1B0C30n0"; //CONF_VCD_OPERATOR_PARAMS Virtual Configuration Data
		private const string LoadedViprocConfig = "rcpp:0A3D0830n0"; //IP_VIDEO_INPUT_LOADED_VIPROC_CONFIG
		private const string ViprocTaggedConfig = "rcpp:0A420C30n0"; //IP_VIDEO_INPUT_VIPROC_TAGGED_CONFIG
		private const string ViprocAlarmMask = "rcpp:0A230C30n0"; //IP_VIDEO_INPUT_VCA_ALARM_MASK
		private const string ViprocAggreationTime = "rcpp:0BA70C30n0"; //IP_VIDEO_INPUT_VCA_ALARM_EXT_AGGREGATION_TIME

		/// <summary>
		/// Timeout used for reads on the listed device types and for rule-engine writes on CPP4
		/// types.
		/// </summary>
		private const int extendedTimeout = 30000;
		/// <summary>
		/// Set by RegisterControl from the "VcaProfiles" control; ValueWritten asks it for the DLL
		/// name of a newly checked algorithm.
		/// </summary>
		VcaProfiles m_base = null;
		
		private System.Text.RegularExpressions.Regex m_regex=null;
	}
}
