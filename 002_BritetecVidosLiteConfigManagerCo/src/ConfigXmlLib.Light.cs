/*
 * Handles events raised by configuration pages: values received, read errors, GUI actions, saves
 * and finished saves. Each handler reads page fields and system values, then shows, hides,
 * enables, locks or fills fields, often by paths relative to the current node such as
 * "../Flames/Enabled". Some handlers also ask for confirmation before changing or saving settings,
 * or send device commands. Some handlers call others by name through ExecMethod, so a refresh can
 * run several of them in a fixed order, for example UpdateShutterTime before EnableShutterTime.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
	public partial class ConfigXmlLib : ConfigXmlLibBase
	{
	/// <summary>
	/// The two tuning fields are shown only while this node's Enabled is true. Automask stays
	/// enabled while either this detector or the sibling Flames detector is on, so switching one
	/// off does not disable it for the other.
	/// </summary>
	private void HK_88657119A5AF703436B99B766DE45F20E2387F2A__OnValuesReceived()
	{
		Visible(GetBool("Enabled"), "Sensitivity", "VerificationTime");
		Enable(GetBool("Enabled") || GetBool("../Flames/Enabled"), "../FireDetection/Automask");
	}

	/// <summary>
	/// Same rule as the handler above, but the switch is read from the field named by CID instead
	/// of "Enabled".
	/// </summary>
	private void HK_5B2F0BCE1E572860DD11A50E5281CB38F948D2E8__OnValuesReceived()
	{
		Visible(GetBool(CID), "Sensitivity", "VerificationTime");
		Enable(GetBool(CID) || GetBool("../Flames/Enabled"), "../FireDetection/Automask");
	}

	/// <summary>
	/// Recomputes visibility for both the Flames and Smoke groups, then the shared Automask state,
	/// because one GUI change can affect either group. Last, it enables $buttonset.
	/// </summary>
	private void HK_732CB4ED6D7D78E245DAFBFD99D2FF90C65FAAD7__OnGuiAction()
	{
		Visible(GetBool("../Flames/Enabled"), "../Flames/Sensitivity", "../Flames/VerificationTime");
		Visible(GetBool("../Smoke/Enabled"), "../Smoke/Sensitivity", "../Smoke/VerificationTime");
		Enable(GetBool("../Smoke/Enabled") || GetBool("../Flames/Enabled"), "../FireDetection/Automask");
		Enable(true, "$buttonset");
	}

	/// <summary>
	/// With exactly one device selected, the field named by CID gets that device's MAC from
	/// $device_mac. Otherwise the field is marked as a multiple value, since no single MAC applies.
	/// </summary>
	private void HK_9D5025A63797CC5FF90E9EFBE609D1B701943D0F__OnValuesReceived()
	{
		if (ConvertToBool(GetSysVal("$onedeviceselected"))) {
			Set(GetSysVal("$device_mac"), CID);
		} else {
			SetMultipleValue(CID);
		}
	}

	/// <summary>
	/// Repeats the received handler's logic, so the field is still filled when reading values
	/// failed.
	/// </summary>
	private void HK_2675986483C9B36B506720EED3C2721808FEB00F__OnValuesReceiveError()
	{
		if (ConvertToBool(GetSysVal("$onedeviceselected"))) {
			Set(GetSysVal("$device_mac"), CID);
		} else {
			SetMultipleValue(CID);
		}
	}

	private void HK_FE8D6DD3899BFBED515041C5325A58EB5219FDB7__OnValuesReceived()
	{
		// Returns early unless the device platforms include "DEC" and extended configuration mode
		// is off. Only that combination locks Authentication and shows the hint text.
		if (! 
			ContainsDevicePlatform("DEC") || 
			GetSysValBool("$ExtendedConfigurationMode")
		) return; 

		Lock(true, tr("Enable \"Extended (Security) configuration mode\" to configure this settings"), "Authentication");
	}

	private void HK_9088767829F51A22BBBCBD4977DEAB19A520522C__OnGuiAction()
	{
		SelectPage("Certificates");
	}

	/// <summary>
	/// Port and Address are disabled only when the $fw_version_be(552) check passes and neither
	/// line lock nor NTCIP applies. Line lock is bit 0 of the option byte. Example: option 0 on a
	/// device that is not type 149 and reports no NTCIP leads to both fields being disabled.
	/// </summary>
	private void HK_513D57B73D2CC222AA1A9B436D371B580925C0CA__OnValuesReceived()
	{
		byte option = 0;
		bool lineLock = false;
		bool ntcip = false;
		if (!ConvertToBool(GetSysVal("$fw_version_be(552)"))) return;
		option = GetByte("../CONF_APP_OPTION_VAL_CONT/CONF_APP_OPTION", 23);
		lineLock = BitSet(option, 0);
		// The NTCIP capability is read only when the 590 firmware check passes. Device type 149
		// forces it to true regardless of firmware.
		if (GetSysValBool("$fw_version_be(590)")) {
			ntcip = ConvertToBool(GetSysVal("$DevCap.NTCIP"));
		}
		if (ContainsDeviceTypeID(149)) {
			ntcip = true;
		}
		if (lineLock || ntcip) return;
		Enable(false, "Port", "Address");
	}

	private void HK_DD8EF1918448FDB0D0A6CBCF38CF36943563AFB3__OnValuesReceived()
	{
		// Only an Allocated value of exactly zero gets the warning; any other value returns
		// without one.
		if (GetDouble("Allocated") != 0) return;
		SetWarningMessage(tr("Possibly not supported"), "Allocated");
	}

	private void HK_89271C6DC8C0158636FFE5C9FA77641B418B3147__OnSave()
	{
		// Only Cancel aborts the save. OK lets the save continue.
		DialogResult Action = ShowDialog("MessageBox", 
			tr("Note:\n\nNo IPv4 addresses other than the defined and no IPv6 addresses may connect to this device. Double-check the entries and click 'OK' if you want to set these addresses."),
			tr("Warning"),
			"OKCancel",
			"Warning");
		if (Action == DialogResult.Cancel) Abort("SAVE"); 
	}

	private void HK_4272CD16F715D9932D615D7A9E963D4BC0621EBD__OnValuesReceived(Status status)
	{
		// After a failed read, both switches are disabled and no capability checks run.
		if (status != Status.OK) {
			Enable(false, "Enabled", "AutoKeyInterchange");
			return;
		}
		
		// First match wins. The capability flag enables the switches. Otherwise, if MultipleBits
		// holds for CONF_APP_OPTION they are disabled. Otherwise bit 2 of that byte decides.
		if (GetSysValBool("$DevCap.RcpUdpPayloadEncryption")) {
			Enable(true, "Enabled", "AutoKeyInterchange");
		} else if (MultipleBits("CONF_APP_OPTION", -1, 2, 1)) {
			Enable(false, "Enabled", "AutoKeyInterchange");
		} else if (BitSet(GetByte("CONF_APP_OPTION", -1), 2)) {
			Enable(true, "Enabled", "AutoKeyInterchange");
		} else {
			Enable(false, "Enabled", "AutoKeyInterchange");
		}
	}

	private void HK_E443364A5121182AD2E7242693901835C1C8AF58__OnGuiAction()
	{
		DialogResult res;
		// Switching encryption on also turns AutoKeyInterchange on and needs no confirmation.
		if (ConvertToBool(Get("Enabled"))) {
			Set(true, "AutoKeyInterchange");
			Enable(true, "$buttonset");
		} else {
			res = ShowDialog("MessageBox", 
				tr("All keys which are currently saved in the device will be deleted if encryption is turned off. Do you want to turn off encryption now?"), 
				tr("Warning"), 
				"YesNo", 
				"Warning");

			// No reloads the page, which undoes the toggle, and $buttonset is left as it was. Yes
			// clears AutoKeyInterchange.
			if (res == DialogResult.No) {
				Reload("PAGE");
			} else {
				Set(false, "AutoKeyInterchange");
				Enable(true, "$buttonset");
			}
		}
	}

	private void HK_D98CFABD794C4F56814C5C142C9EC2E348086904__OnSave()
	{
		DialogResult Action = ShowDialog("MessageBox", 
			tr("To change this setting the device must be rebooted. Do you want to change the setting and reboot the device now?"),
			tr("Warning"),
			"YesNo",
			"Warning");
		// Yes returns here and lets the save go on. No marks Enable and Password as unchanged,
		// then aborts the save, so neither value is written.
		if (Action != DialogResult.No) return; 
		
		SetChanged(false, "Enable", "Password");
		Abort("SAVE");
	}

	private void HK_AE66675A22212BD5508CC977B45E6F2F2650E434__OnValuesSaved(Status status)
	{
		// Any status other than Status.Error, including partial outcomes, leads to ResetDevice(0).
		if (status == Status.Error) return;
		ResetDevice(0);
	}

	private void HK_48B9188E0AF451BDDB32BF26601C2E50F19FD68F__OnValuesReceivedCtrl()
	{
		// CopyInstCode is enabled only when the field named by CID holds one value for all
		// selected devices.
		Enable(! MultipleValue(CID), "CopyInstCode");
	}

	private void HK_A6D25B096EAC67253FE22F1B34E42F975650D7BC__OnGuiAction()
	{
		string Value_IN = Get("InstallationCode");
		// Clipboard.SetText throws on a null or empty string, so an empty code is skipped.
		if (! string.IsNullOrEmpty(Value_IN)) {
			System.Windows.Forms.Clipboard.SetText(Value_IN);
		}
	}

	private void HK_BB42136308C26B3962DBE025D94D2D092A74E95F__OnValuesReceived()
	{
		// Exists guards devices whose pages lack EnforcePasswordPolicy.
		if (Exists("EnforcePasswordPolicy")) {
			Enable(GetBool("EnforceAccessProtection"), "EnforcePasswordPolicy");
		}
	}

	private void HK_AB7BB4C7D164A5D41517C5DBF9CE09E405E4C13A__OnGuiAction()
	{
		DialogResult Action;
		// Only unchecking protection asks for confirmation. No reloads the page and returns before
		// $buttonset is enabled.
		if (GetBool("EnforceAccessProtection") == false)
		{
			Action = ShowDialog("MessageBox", 
				tr("Removing password enforcement significantly lowers the security barrier of your system. Please acknowledge that you are aware of the risk and consequences as well as potential vulnerabilities."), 
				tr("Warning"), 
				"YesNo", 
				"Warning");
			if (Action == DialogResult.No)
			{
				Reload("PAGE");
				return;
			}
		}
		
		Enable(true, "$buttonset");

		if (Exists("EnforcePasswordPolicy")) {
			// Runs the Compatibility node's received handler before EnforcePasswordPolicy is set
			// to the inverse of EnforceAccessProtection.
			ExecMethod("../Compatibility", "OnValuesReceived");
			Set(!GetBool("EnforceAccessProtection"), "EnforcePasswordPolicy");
		}
	}

	private void HK_0E7C5370E7CFB74939FD19A3C8C248B59F398860__OnValuesReceived()
	{
		// The tooltip texts are rebuilt each time values arrive, not set once.
		SetAttribute(
			GetTooltipStringRestoreSettings(),
			"tooltiptext",
			"RestoreSettings");
		SetAttribute(
			GetTooltipStringFactoryDefault(),
			"tooltiptext",
			"FactoryDefault");
	}

	private void HK_C9C520D7254BE21CA0090CFA32F6E7ABE7407BE3__OnGuiAction()
	{
		DialogResult btnResult = ShowDialog("MessageBox", 
			tr("Reset all settings?"), 
			tr("Warning"), 
			"YesNo", 
			"Warning");
		// Any answer other than Yes, such as No, returns without sending.
		if (btnResult != DialogResult.Yes) return;

		// The FwVersionBE(0x710) check chooses which of the two command strings is sent.
		if (FwVersionBE(0x710)) {
			Send("bicom:0002017082a");
		} else {
			Send("bicom:000201B080a 070128");
		}
	}

	private void HK_9A44B30F4156FBE106620BD3E15CB07614226F35__OnGuiAction()
	{
		DialogResult btnResult = ShowDialog("MessageBox", 
			tr("Clear all memory?"), 
			tr("Warning"), 
			"YesNo", 
			"Warning");
		if (btnResult != DialogResult.Yes) return;
		
		Send("bicom:000201B080a 077403");
	}

	private void HK_AD7692B31A64C7A893A544BC7905980A360BD031__OnGuiAction()
	{
		string SubSite = "pixelcount.htm";
		// Firmware below 00000780 uses pixelcount.htm. Newer firmware uses the pixel_counter
		// anchor on Settings.html. Both are appended to $device_http_url.
		if (IsFirmwareVersion(">=", "00000780")) {
			SubSite = "Settings.html#pixel_counter";
		}
		OpenInBrowser(GetSysVal("$device_http_url"), SubSite);
	}

	private void HK_784E947A082DFC381E77987962F6077D50B64FEC__OnValuesReceived()
	{
		// Derives FrequencyCompensation/Mode from two device fields. A mixed BANDING_MODE gives a
		// multiple value. BANDING_MODE 0 copies MAINS_FREQUENCY, or gives a multiple value if that
		// is mixed. Any other BANDING_MODE gives 2, for example BANDING_MODE 1 → 2.
		if (MultipleValue("BANDING_MODE")) {
			SetMultipleValue("FrequencyCompensation/Mode");
		} else {
			if (GetInt("BANDING_MODE") == 0) {
				if (MultipleValue("MAINS_FREQUENCY")) {
					SetMultipleValue("FrequencyCompensation/Mode");
				} else {
					Set(Get("MAINS_FREQUENCY"), "FrequencyCompensation/Mode");
				}
			} else {
				Set(2, "FrequencyCompensation/Mode");
			}
		}
		// Runs the dependent refreshes after the mode is set, so they see the derived value.
		ExecMethod("", "OnExposureChanged");
		ExecMethod("OnDayNightModeChanged");

		// PIrisMode 0 enables PIrisFStop and mode 1 enables IrisPriority. Each field is touched
		// only if it is loaded.
		if (IsLoaded("PIrisMode")) {
			if (IsLoaded("PIrisFStop")) {
				Enable(GetInt("PIrisMode") == 0, "PIrisFStop");
			}
			if (IsLoaded("IrisPriority")) {
				Enable(GetInt("PIrisMode") == 1, "IrisPriority");
			}
		}
	}

	private void HK_06B784A9B4C060A23B55758A4B43E4DFF1F46D5D__OnExposureChanged()
	{
		// Mode 0 counts as auto. Auto enables ShutterTime and disables AutoShutterMax and
		// DefaultShutterTime; manual reverses all three.
		bool isAuto = ( GetInt("Mode") == 0 );
		if (Exists("AutoShutterMax")) {
			Enable(! isAuto, "AutoShutterMax");
		}
		if (Exists("DefaultShutterTime")) {
			Enable(! isAuto, "DefaultShutterTime");
		}
		if (Exists("ShutterTime")) {
			Enable(isAuto, "ShutterTime");
		}
	}

	private void HK_1BC96B7FDAE44DE296EA1DF64D90FB9FD3387313__OnDayNightModeChanged()
	{
		if (!Exists("DayNight/Mode")) return;

		// Only DayNight/Mode 2 counts as auto, and only then are the two thresholds enabled.
		bool isAuto = (GetInt("DayNight/Mode") == 2);
		if (Exists("DayNight/Threshold")) {
			Enable(isAuto, "DayNight/Threshold");
		}
		if (Exists("DayNight/SwitchBackThreshold")) {
			Enable(isAuto, "DayNight/SwitchBackThreshold");
		}
	}

	private void HK_A8B6CA293CC07CCAA66854936774B639497BB2E3__OnGuiAction()
	{
		string selection = Get(CID);
		// Mirrors the derivation above. Choice "2" sets BANDING_MODE to 1 and leaves
		// MAINS_FREQUENCY unchanged. Any other choice sets BANDING_MODE to 0 and stores the choice
		// as MAINS_FREQUENCY.
		if (selection == "2") {
			Set(1, "BANDING_MODE");
		} else {
			Set(0, "BANDING_MODE");
			Set(selection, "MAINS_FREQUENCY");
		}
		// Both fields are saved together, and the reload re-runs the received handlers so the
		// derived mode is rebuilt from what the device stored.
		Save("MAINS_FREQUENCY", "BANDING_MODE");
		Reload("");
	}

	private void HK_7A2531E033C34B2974956868E12B5C2C890E5331__OnValuesReceived()
	{
		SetValueMap(GetValueMap("HighDynamicRange"), "HighDynamicRange");

		// The label is changed only for product 89 and only when Defog/Mode exists.
		if (Exists("Defog/Mode") && 
			ContainsProductID(89)) {
			SetLabel("Defog", "Defog/Mode");
		}
	}

	private void HK_20267BD27B987E36A5DAFBCDA00B7BABB31E5716__OnValuesReceived()
	{
		string profileMap = GetValueMap("BiComDeviceCapabilities.PictureProfiles");
		// The built-in lists are used only when the device supplies no profile map. The listed
		// device types get the six-entry list. Other devices get five entries, plus Illuminator
		// from firmware 00000611 unless the device is type 72.
		if (string.IsNullOrEmpty(profileMap)) {
			if (ContainsDeviceTypeID(158, 153, 150, 156, 157)) {
				profileMap = tr("1=General|2=Motion|3=Low light|4=Indoor|5=Vibrant|6=Illuminator");
			} else {
				profileMap = tr("1=Outdoor|2=Motion|3=Low light|4=Indoor|5=Vibrant");
				if (IsFirmwareVersion(">=", "00000611") &&
					! ContainsDeviceTypeID(72)) {
					profileMap += "|" + tr("6=Illuminator");
				}
			}
		}
		SetValueMap(profileMap, "ActiveProfile");
	}

	private void HK_D0E0CA1B6BFD626337EBE8DCB51A508CC186ADFD__OnValuesReceived()
	{
		// A mixed mode maps to -1, which hides the gain and sodium fields.
		int Mode = MultipleValue("WhiteBalance/Mode") ? -1 : GetInt("WhiteBalance/Mode");

		bool enableManual = false;
		bool enableValue = false;
		bool isSodium = false;
		bool isValue = false;
		// Mode 5 shows and enables the gains. Mode 7 shows the sodium levels read-only. Mode 8
		// shows and enables the sodium levels. Any other mode shows the gains disabled, because
		// enableManual stays false.
		switch (Mode)
		{
		case -1:
			break;
		case 5: //Manual
			enableManual = true;
			enableValue = true;
			break;
		case 7:
			enableValue = false;
			isValue = true;
			break;
		case 8:
			enableValue = false;
			isSodium = true;
			isValue = true;
			break;
		default:
			enableValue = true;
			break;
		}

		Enable(enableManual, "WhiteBalance/RGain", "WhiteBalance/BGain");
		Visible(enableValue, "WhiteBalance/RGain", "WhiteBalance/BGain");
		Enable(isSodium, "WBSodiumRedLevel", "WBSodiumBlueLevel");
		Visible(isValue, "WBSodiumRedLevel", "WBSodiumBlueLevel");

		if (Exists("Hue")) {
			SetValueMap(GetValueMap("ColorHueRange"), "Hue");
		}
	}

	private void HK_713C1FEB45B3D96665B048C48B895F6FAD872C2A__OnValuesReceivedCtrl()
	{
		// The device-supplied mode map replaces the default only when the capability value is
		// above 0.
		if (GetSysValInt("$DevCap.BiComDeviceCapabilities.WhiteBalanceMode") > 0) {
			string modeMap = GetWhiteBalanceModesMap();
			SetValueMap(modeMap, CID);
		}
	}

	private void HK_E0D72342D6C90C1397A0A1A708461E4CA52AB0E9__OnValuesReceived()
	{
		int AGC = GetInt("AGC");
		// AGC 0 means fixed gain. It enables FixedGain and disables MaxGain and AEResponseSpeed;
		// any nonzero AGC does the reverse.
		Enable(AGC != 0, "MaxGain", "AEResponseSpeed");
		Enable(AGC == 0, "FixedGain");
		// The value maps are rebuilt before the enable states are applied.
		ExecMethod("UpdateShutterTime");
		ExecMethod("EnableShutterTime");
	}

	private void HK_7D46B86558D624862B8231B1368307420CCCDFA9__EnableShutterTime()
	{
		// Mode 0 counts as auto. It enables ShutterTime and disables MaxExposure when that field
		// exists.
		bool isAuto = ( GetInt("Mode") == 0 );
		Enable(isAuto, "ShutterTime");

		if (Exists("MaxExposure")) {
			Enable(! isAuto, "MaxExposure");
		}
	}

	/// <summary>
	/// Fills the shutter value maps from one of three sources. DefaultAutoSpeedAV fills
	/// DefaultShutterTime. SpeedArray fills ShutterTime, DefaultShutterTime and MaxExposure. If
	/// neither array exists, fixed tables are chosen by CONF_VIN_BASE_FRAMERATE.
	/// </summary>
	private void HK_5F40CA2FB64D9359B11A25E0FEBCAB275FCEAE03__UpdateShutterTime()
	{
		string ValueMap = string.Empty;
		string MaxExposure = string.Empty;
		if (Exists("DefaultAutoSpeedAV")) {
			ValueMapCreator Values_Auto = new ValueMapCreator();
			IList<ushort> Speeds_Auto = GetUshortList(GetByteArr("DefaultAutoSpeedAV"));
			// The loop starts at index 1, so the first list element is never offered. Each speed s
			// becomes key s with text "1/s".
			for (int i = 1; i < Speeds_Auto.Count; i++) {
				Values_Auto.Add("1/" + Speeds_Auto[i].ToString(), Speeds_Auto[i].ToString());
			}
			SetValueMap(Values_Auto.Create(1), "DefaultShutterTime");
		}

		if (Exists("SpeedArray")) {
			if (MultipleValue("SpeedArray")) {
				ExecMethod("SetShutterControlsToMultiple");
			} else {
				ValueMapCreator Values = new ValueMapCreator();
				ValueMapCreator Values_Auto = new ValueMapCreator();

				IList<ushort> Speeds = GetUshortList(GetByteArr("SpeedArray"));
				// The current DefaultShutterTime is added first, so it stays selectable even when
				// SpeedArray lacks it.
				if (Exists("DefaultShutterTime")) {
					string DefaultShutterTime = Get("DefaultShutterTime");
					Values_Auto.Add("1/" + DefaultShutterTime, DefaultShutterTime);
				}
				for (int i = 0; i < Speeds.Count; i++) {
					Values.Add("1/" + Speeds[i].ToString(), Speeds[i].ToString());
					if (!Exists("DefaultAutoSpeedAV")) {
						string Item = Speeds[i].ToString();
						// Without DefaultAutoSpeedAV, the auto list keeps only speeds of 50 or
						// more and skips keys already present. Example: speeds [25,50,100] with
						// current value 100 give the entries 100, then 50.
						if (Speeds[i] >= 50 && !Values_Auto.KeyExists(Item)) {
							Values_Auto.Add("1/" + Item, Item);
						}
					}
				}

				ValueMapCreator Values_Max = new ValueMapCreator();
				IList<ushort> MaxSpeeds = GetUshortList(GetByteArr("MaxAutoExposureArray"));
				for (int i = 0; i < MaxSpeeds.Count; i++) {
					Values_Max.Add("1/" + MaxSpeeds[i].ToString(), MaxSpeeds[i].ToString());
				}

				SetValueMap(Values.Create(1), "ShutterTime");
				if (!Exists("DefaultAutoSpeedAV")) {
					SetValueMap(Values_Auto.Create(1), "DefaultShutterTime");
				}
				SetValueMap(Values_Max.Create(1), "MaxExposure");
			}
		} else {
			// A mixed framerate gives all shutter fields a multiple value, because no single table
			// applies.
			if (MultipleValue("CONF_VIN_BASE_FRAMERATE")) {
				SetMultipleValue("ShutterTime");
				if (Exists("MaxExposure")) {
					SetMultipleValue("MaxExposure");
				}
				if (Exists("DefaultShutterTime")) {
					SetMultipleValue("DefaultShutterTime");
				}
			} else {
				int FrequencyMultiplier = GetInt("CONF_VIN_BASE_FRAMERATE");
				if (GetSysValBool("$fw_version_be(590)")) {
					// Values 25000 and 50000 share one table, and any other value uses the second.
					// With the 590 firmware flag the slow speeds are plain fractions and
					// MaxExposure is also filled; otherwise they are the "x" entries.
					switch(FrequencyMultiplier) {
						case (25000):
						case (50000):
							ValueMap = tr("1=1/1|2=1/2|3=1/3|6=1/6|12=1/12|25=1/25|50=1/50|75=1/75|100=1/100|120=1/120|150=1/150|215=1/215|300=1/300|425=1/425|600=1/600|1000=1/1000|1250=1/1250|1750=1/1750|2500=1/2500|3500=1/3500|6000=1/6000|10000=1/10000");
							// Example: 25000 is below 50000, so the choices end at 1/12; 50000
							// adds 1/25.
							MaxExposure = (FrequencyMultiplier < 50000) ? tr("3=1/3|6=1/6|12=1/12") : tr("3=1/3|6=1/6|12=1/12|25=1/25");
							if (Exists("MaxExposure")) {
								SetValueMap(MaxExposure, "MaxExposure");
							}
							break;
						default:
							ValueMap = tr("1=1/1|2=1/2|4=1/4|8=1/8|15=1/15|30=1/30|60=1/60|90=1/90|100=1/100|125=1/125|180=1/180|250=1/250|350=1/350|500=1/500|725=1/725|1000=1/1000|1500=1/1500|2000=1/2000|3000=1/3000|4000=1/4000|6000=1/6000|10000=1/10000");
							// Values below 60000 end at 1/15; 60000 or more adds 1/30.
							MaxExposure = (FrequencyMultiplier < 60000) ? tr("4=1/4|8=1/8|15=1/15") : tr("4=1/4|8=1/8|15=1/15|30=1/30");
							if (Exists("MaxExposure")) {
								SetValueMap(MaxExposure, "MaxExposure");
							}
							break;
					}
				} else {
					switch(FrequencyMultiplier) {
						case (25000):
						case (50000):
							ValueMap = tr("1=50x|2=25x|3=16.7x|6=8.3x|12=4x|25=2x|50=1/50|75=1/75|100=1/100|120=1/120|150=1/150|215=1/215|300=1/300|425=1/425|600=1/600|1000=1/1000|1250=1/1250|1750=1/1750|2500=1/2500|3500=1/3500|6000=1/6000|10000=1/10000");
							break;
						default:
							ValueMap = tr("1=60x|2=30x|4=15x|8=7.5x|15=4x|30=2x|60=1/60|90=1/90|100=1/100|125=1/125|180=1/180|250=1/250|350=1/350|500=1/500|725=1/725|1000=1/1000|1500=1/1500|2000=1/2000|3000=1/3000|4000=1/4000|6000=1/6000|10000=1/10000");
							break;
					}
				}

				// ShutterTime and DefaultShutterTime get the same table.
				SetValueMap(ValueMap, "ShutterTime");
				if (Exists("DefaultShutterTime")) {
					SetValueMap(ValueMap, "DefaultShutterTime");
				}
			}
		}
	}

	private void HK_17F2C976210FA40954CC68700FA82FDB1B694317__OnValuesReceived()
	{
		// Loads the FixedGain choices from the device query named here, with the listed options
		// and a dB suffix.
		SetValueMap(GetValueMap("bicom:0004065101a", "ValueArray", "ItemLength", "2", "GUI_Suffix", "dB"), "FixedGain");
	}

	private void HK_032D5DDD778ACF639AC69BEA7638BE4D05D79C7B__OnValuesReceived()
	{
		SetValueMap(GetValueMap("bicom:0004065301a", "ValueArray", "ItemLength", "2", "GUI_Suffix", "dB"), "MaxGain");
	}

	private void HK_7F89874127C0EF96F1ED5F461AFE7835E80E3DC7__OnValuesReceived()
	{
		int Temp = -11;
		// Snaps Value into four bands. Below -7 gives -11, -7 to 0 gives -3, 1 to 8 gives 4, and 9
		// or more gives 12. Example: 5 becomes 4.
		if (ConvertToInt32(Value) < -7) {
			Temp = -11;
		} else if (ConvertToInt32(Value) < 1) {
			Temp = -3;
		} else if (ConvertToInt32(Value) < 9) {
			Temp = 4;
		} else {
			Temp = 12;
		}
		Set(Temp, "DayNight/SwitchBackThreshold");
	}
	}
}
