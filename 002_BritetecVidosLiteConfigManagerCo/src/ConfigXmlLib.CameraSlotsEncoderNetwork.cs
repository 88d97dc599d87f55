/*
 * Private handlers in one class respond to three kinds of events: OnValuesReceived fills or locks
 * controls from device values, OnGuiAction reacts to user edits, and OnSave can rewrite a value or
 * cancel the save. They share state only through the base class: the current control's CID and
 * Value, the changed flags read by Changed and set by SetChanged, and the "$buttonset" that most
 * edit handlers enable. Camera slots 25 to 32 each have a pair of handlers that forward the
 * entered address, with the slot's line, stream and preset keys, to DeviceChanged on the matrix
 * page. Some handlers depend on a fixed order: a GUI action marks a field changed so that a later
 * save handler acts on it, and frame-rate maps are filled before the I-frame maps built from them.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib {
	/// <summary>
	/// Every handler reads and writes controls only through inherited calls (Get, Set, Enable,
	/// SetValueMap and so on), so nothing here holds state of its own between events.
	/// </summary>
	public partial class ConfigXmlLib : ConfigXmlLibBase {
		/// <summary>
		/// Camera slot 25, on received values: nothing is forwarded while the selected devices
		/// disagree (MultipleValue is true), so a mixed selection never rewrites the slot with one
		/// device's address.
		/// </summary>
		private void HK_5CA306E0AED7DA2F75AF97345859741B55F09075__OnValuesReceived() {
			if(MultipleValue(CID) == true) {
			} else {
				if(Value != "0.0.0.0") {
					/* If the IP is 0.0.0.0 the DeviceChanged method will create a new instance of the device and apply it to this slot => either don't call a method if the IP is 0.0.0.0 or change the method to not create a new instance if the IP doesn't change */
					ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA25", "cm:CONF_KBD_CONFIG_CAMERA25:Line", "cm:CONF_KBD_CONFIG_CAMERA25:Stream", "cm:CONF_KBD_CONFIG_CAMERA25:Preset");
				}
			}
		}
		private void HK_ED24D9736A450AB8573CE93F26465A4E5E4C468F__OnGuiAction() {
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA25", "cm:CONF_KBD_CONFIG_CAMERA25:Line", "cm:CONF_KBD_CONFIG_CAMERA25:Stream", "cm:CONF_KBD_CONFIG_CAMERA25:Preset");
		}
		/// <summary>
		/// Slot 26 receive handler; same rule as slot 25: skipped when values differ or the address
		/// is 0.0.0.0.
		/// </summary>
		private void HK_BF62A5ED3E3DF25BE83C44C831DECB521A667246__OnValuesReceived() {
			if(MultipleValue(CID) == true) {
			} else {
				if(Value != "0.0.0.0") {
					/* If the IP is 0.0.0.0 the DeviceChanged method will create a new instance of the device and apply it to this slot => either don't call a method if the IP is 0.0.0.0 or change the method to not create a new instance if the IP doesn't change */
					ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA26", "cm:CONF_KBD_CONFIG_CAMERA26:Line", "cm:CONF_KBD_CONFIG_CAMERA26:Stream", "cm:CONF_KBD_CONFIG_CAMERA26:Preset");
				}
			}
		}
		/// <summary>
		/// Slot 26 edit handler; forwards every user value with the slot 26 line, stream and preset
		/// keys.
		/// </summary>
		private void HK_84AB2BDEA4325E641A095527BC50D426D8D080DE__OnGuiAction() {
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA26", "cm:CONF_KBD_CONFIG_CAMERA26:Line", "cm:CONF_KBD_CONFIG_CAMERA26:Stream", "cm:CONF_KBD_CONFIG_CAMERA26:Preset");
		}
		/// <summary>
		/// Slot 27 receive handler, identical in logic to slot 25 apart from the key names.
		/// </summary>
		private void HK_EAB668CA4398FD232D33F194E2EB1CC48D1319A5__OnValuesReceived() {
			if(MultipleValue(CID) == true) {
			} else {
				if(Value != "0.0.0.0") {
					/* If the IP is 0.0.0.0 the DeviceChanged method will create a new instance of the device and apply it to this slot => either don't call a method if the IP is 0.0.0.0 or change the method to not create a new instance if the IP doesn't change */
					ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA27", "cm:CONF_KBD_CONFIG_CAMERA27:Line", "cm:CONF_KBD_CONFIG_CAMERA27:Stream", "cm:CONF_KBD_CONFIG_CAMERA27:Preset");
				}
			}
		}
		/// <summary>
		/// Slot 27 edit handler; the keys passed must match the receive handler's keys, or the two
		/// paths would fill different slots.
		/// </summary>
		private void HK_52668EEFCAA4300DC1A517CE16A4FCA55768BEEE__OnGuiAction() {
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA27", "cm:CONF_KBD_CONFIG_CAMERA27:Line", "cm:CONF_KBD_CONFIG_CAMERA27:Stream", "cm:CONF_KBD_CONFIG_CAMERA27:Preset");
		}
		/// <summary>
		/// Slot 28 receive handler; skipped on mixed selection or on 0.0.0.0.
		/// </summary>
		private void HK_0913799C6566ECF4B2F558B7B76C72E9E9B1F8D8__OnValuesReceived() {
			if(MultipleValue(CID) == true) {
			} else {
				if(Value != "0.0.0.0") {
					/* If the IP is 0.0.0.0 the DeviceChanged method will create a new instance of the device and apply it to this slot => either don't call a method if the IP is 0.0.0.0 or change the method to not create a new instance if the IP doesn't change */
					ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA28", "cm:CONF_KBD_CONFIG_CAMERA28:Line", "cm:CONF_KBD_CONFIG_CAMERA28:Stream", "cm:CONF_KBD_CONFIG_CAMERA28:Preset");
				}
			}
		}
		/// <summary>
		/// Slot 28 edit handler.
		/// </summary>
		private void HK_1951F6A088912F281C04A756A5967F7F87E139C3__OnGuiAction() {
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA28", "cm:CONF_KBD_CONFIG_CAMERA28:Line", "cm:CONF_KBD_CONFIG_CAMERA28:Stream", "cm:CONF_KBD_CONFIG_CAMERA28:Preset");
		}
		/// <summary>
		/// Slot 29 receive handler; skipped on mixed selection or on 0.0.0.0.
		/// </summary>
		private void HK_E88AE7861FD1C10DEF18B8FDF74CFA63E7931352__OnValuesReceived() {
			if(MultipleValue(CID) == true) {
			} else {
				if(Value != "0.0.0.0") {
					/* If the IP is 0.0.0.0 the DeviceChanged method will create a new instance of the device and apply it to this slot => either don't call a method if the IP is 0.0.0.0 or change the method to not create a new instance if the IP doesn't change */
					ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA29", "cm:CONF_KBD_CONFIG_CAMERA29:Line", "cm:CONF_KBD_CONFIG_CAMERA29:Stream", "cm:CONF_KBD_CONFIG_CAMERA29:Preset");
				}
			}
		}
		/// <summary>
		/// Slot 29 edit handler.
		/// </summary>
		private void HK_C185214EEB445CFCB9B133689F5518114675A0D7__OnGuiAction() {
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA29", "cm:CONF_KBD_CONFIG_CAMERA29:Line", "cm:CONF_KBD_CONFIG_CAMERA29:Stream", "cm:CONF_KBD_CONFIG_CAMERA29:Preset");
		}
		/// <summary>
		/// Slot 30 receive handler; skipped on mixed selection or on 0.0.0.0.
		/// </summary>
		private void HK_0038CDEDCFF67E2961DC5A343BCDB654CF6D64D9__OnValuesReceived() {
			if(MultipleValue(CID) == true) {
			} else {
				if(Value != "0.0.0.0") {
					/* If the IP is 0.0.0.0 the DeviceChanged method will create a new instance of the device and apply it to this slot => either don't call a method if the IP is 0.0.0.0 or change the method to not create a new instance if the IP doesn't change */
					ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA30", "cm:CONF_KBD_CONFIG_CAMERA30:Line", "cm:CONF_KBD_CONFIG_CAMERA30:Stream", "cm:CONF_KBD_CONFIG_CAMERA30:Preset");
				}
			}
		}
		/// <summary>
		/// Slot 30 edit handler.
		/// </summary>
		private void HK_6621EC755644112F417365473952359BB7C01BB3__OnGuiAction() {
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA30", "cm:CONF_KBD_CONFIG_CAMERA30:Line", "cm:CONF_KBD_CONFIG_CAMERA30:Stream", "cm:CONF_KBD_CONFIG_CAMERA30:Preset");
		}
		/// <summary>
		/// Slot 31 receive handler; skipped on mixed selection or on 0.0.0.0.
		/// </summary>
		private void HK_01C7A81B47228E6828AD84485CC2B75BDF40E9F2__OnValuesReceived() {
			if(MultipleValue(CID) == true) {
			} else {
				if(Value != "0.0.0.0") {
					/* If the IP is 0.0.0.0 the DeviceChanged method will create a new instance of the device and apply it to this slot => either don't call a method if the IP is 0.0.0.0 or change the method to not create a new instance if the IP doesn't change */
					ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA31", "cm:CONF_KBD_CONFIG_CAMERA31:Line", "cm:CONF_KBD_CONFIG_CAMERA31:Stream", "cm:CONF_KBD_CONFIG_CAMERA31:Preset");
				}
			}
		}
		/// <summary>
		/// Slot 31 edit handler.
		/// </summary>
		private void HK_B837420096C57DD62E36A90E69F207DCA04BB680__OnGuiAction() {
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA31", "cm:CONF_KBD_CONFIG_CAMERA31:Line", "cm:CONF_KBD_CONFIG_CAMERA31:Stream", "cm:CONF_KBD_CONFIG_CAMERA31:Preset");
		}
		/// <summary>
		/// Slot 32 receive handler; skipped on mixed selection or on 0.0.0.0.
		/// </summary>
		private void HK_904F6C05E390F137AF47EF906E41D808856B4F13__OnValuesReceived() {
			if(MultipleValue(CID) == true) {
			} else {
				if(Value != "0.0.0.0") {
					/* If the IP is 0.0.0.0 the DeviceChanged method will create a new instance of the device and apply it to this slot => either don't call a method if the IP is 0.0.0.0 or change the method to not create a new instance if the IP doesn't change */
					ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA32", "cm:CONF_KBD_CONFIG_CAMERA32:Line", "cm:CONF_KBD_CONFIG_CAMERA32:Stream", "cm:CONF_KBD_CONFIG_CAMERA32:Preset");
				}
			}
		}
		/// <summary>
		/// Slot 32 edit handler, the last of the paired slot handlers.
		/// </summary>
		private void HK_1A1CF37E1F0A914D17FC0C59DDCB2B500E979B95__OnGuiAction() {
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA32", "cm:CONF_KBD_CONFIG_CAMERA32:Line", "cm:CONF_KBD_CONFIG_CAMERA32:Stream", "cm:CONF_KBD_CONFIG_CAMERA32:Preset");
		}
		private void HK_A51FE04F98EE13133F50893C295B85123E57D898__OnSave() {
			/* Working around a bug in CE which in some cases causes the loudspeaker outputlevel to be copied to the microphone slot. */
			if(MultipleValue("OutputLevel") == false) {
				// Copies the speaker level into the second output-level key just before writing.
				// This runs only when every selected device has the same OutputLevel, so differing
				// levels are never flattened into one.
				Set(Get("OutputLevel"), "CONF_AUDIO_OUTPUT_LEVEL_N2");
				// Without the changed flag, the copied value would sit in the control but would
				// not be included in the save.
				SetChanged(true, "CONF_AUDIO_OUTPUT_LEVEL_N2");
			}
		}
		private void HK_3F48924F175E37B799EBC4E340A8954A85998D00__OnSave() {
			// Acts only after the selector's GUI action has flagged CONF_APP_OPTION_SET. The code
			// written depends on the hardware choice in CONF_APP_OPTION_SET_CTRL. For example, a
			// selection of 15 writes the fourth code. Any value not listed leaves the option set
			// as it was.
			if(Changed("CONF_APP_OPTION_SET") == true) {
				switch(ConvertToInt32(Get("CONF_APP_OPTION_SET_CTRL"))) {
					/* VIP X1 */
					case 6: Set("02-01.03.00-23E643BB-9BFF13D6-85986C2A-CCA32A01-F88027F5", "CONF_APP_OPTION_SET"); break;
					/* VIP X1E */
					case 10: Set("02-01.03.00-23E643BB-9BFF13D6-85986C2A-CCA32A01-F88027F5", "CONF_APP_OPTION_SET"); break;
					/* VIP X1600 M4S standard encoder */
					case 15: Set("02-01.04.00-1588D5E0-A784BABF-2F1A4877-A480C574-1667E5B0", "CONF_APP_OPTION_SET"); break;
					/* VIP X1 FAST */
					case 23: Set("02-01.03.01-38A31784-A7E39734-E05FD3D1-13FF2DEE-E94E7DF4", "CONF_APP_OPTION_SET"); break;
					/* VIP X1600 M2S standard encoder */
					case 27: Set("02-01.04.01-0578E48A-0D28EEF1-05A7F2E5-E7D49854-670F5A17", "CONF_APP_OPTION_SET"); break;
					/* VIP X1 FAST E */
					case 28: Set("02-01.03.01-38A31784-A7E39734-E05FD3D1-13FF2DEE-E94E7DF4", "CONF_APP_OPTION_SET"); break;
				}
			}
		}
		/// <summary>
		/// Fills the hardware selector that the save handler above reads. Its choices depend on
		/// which device type pairs every selected device matches.
		/// </summary>
		private void HK_F9751061E99BF3C040679A4A0688B212B374E15F__OnValuesReceived() {
			string text = "";
			// The checks are not exclusive. A later match overwrites an earlier one, and when no
			// pair matches, the map stays empty.
			if(AllDeviceTypeIDsMatch(82, 83) == true) {
				text = "15=VIP X1600 M4S|27=VIP X1600 M2S";
			}
			if(AllDeviceTypeIDsMatch(30, 31) == true) {
				text = "6=VideoJet X20|23=VideoJet X20 VCA";
			}
			if(AllDeviceTypeIDsMatch(32, 33) == true) {
				text = "6=VideoJet X20|23=VideoJet X20 VCA";
			}
			SetValueMap(text, CID);
			// A known hardware version id (greater than zero) selects its entry. Otherwise the
			// control shows the mixed-value state, so no code is preselected.
			if(GetHwVerId() > 0) {
				Set(GetHwVerId(), CID);
			} else {
				SetMultipleValue(CID);
			}
		}
		/// <summary>
		/// Clears the selector's own flag so that the selector key itself is not saved. The save
		/// then carries only the option set, which the OnSave handler fills with the matching code.
		/// </summary>
		private void HK_4E281CDB9511D463634F29C43BDC90D3F08FFDF5__OnGuiAction() {
			SetChanged(false, "CONF_APP_OPTION_SET_CTRL");
			SetChanged(true, "CONF_APP_OPTION_SET");
			Enable(true, "$buttonset");
		}
		private void HK_5B14809EEED8F9AF77749E4DE13B88B8381B7B51__OnGuiAction() {
			// Puts the color controls and the spatial filter back to fixed defaults. It writes
			// them to the device at once, then reloads so the page shows what the device now
			// holds.
			Set(128, "Color/Saturation", "Color/Brightness", "Color/Contrast");
			Set(0, "Enhancement/NoiseReduction/SpatialFilter");
			Save("Color/Saturation", "Color/Brightness", "Color/Contrast", "Enhancement/NoiseReduction/SpatialFilter");
			Reload("");
		}
		/// <summary>
		/// Both streams share one frame-rate list, built from the base frame rate and the video
		/// format.
		/// </summary>
		private void HK_FA5EBFACBA9C7B040CF13ACFE00F0BA3D9E746D6__OnValuesReceived() {
			String fpsTemp = GetFpsMap("CONF_VIN_BASE_FRAMERATE", "CONF_VIN_FORMAT");
			SetValueMap(fpsTemp, "1/FrameRate");
			SetValueMap(fpsTemp, "2/FrameRate");
			// Each stream's I-frame list is built from that stream's FrameRate control. It
			// therefore has to run after the frame-rate maps above are set. Note that the list is
			// stored as the valuemap attribute on the H264 controls one level up.
			String iFrameTemp = GetIFrameDistnaceMap("", "CONF_VIN_BASE_FRAMERATE", "1/FrameRate", "CONF_VIN_FORMAT");
			SetAttribute(iFrameTemp, "valuemap", "../H264/1/IFrameDistance");
			iFrameTemp = GetIFrameDistnaceMap("", "CONF_VIN_BASE_FRAMERATE", "2/FrameRate", "CONF_VIN_FORMAT");
			SetAttribute(iFrameTemp, "valuemap", "../H264/2/IFrameDistance");
		}
		private void HK_20CFD5EC778ABABA29151F6B79AB9F421F224326__OnValuesReceived() {
			// The profile choices come from the collection value named viom_s1_kp_value, not from
			// a fixed list.
			String temp = Get("CONF_MPEG4_NAME__COLLECTION","viom_s1_kp_value");
			SetValueMap(temp, "Profile");
		}
		private void HK_15FEE5D79814DA4D1B57C69F6B0CE3D8C5EAD4E4__OnValuesReceived() {
			// Same as the two-stream handler, but for one stream with absolute /Video paths. Here
			// the I-frame list goes straight to a sibling control through SetValueMap.
			String fpsTemp = GetFpsMap("/Video/CONF_VIN_BASE_FRAMERATE", "/Video/CONF_VIN_FORMAT");
			SetValueMap(fpsTemp, "FrameRate");
			String iFrameTemp = GetIFrameDistnaceMap("", "/Video/CONF_VIN_BASE_FRAMERATE", "FrameRate", "/Video/CONF_VIN_FORMAT");
			SetValueMap(iFrameTemp, "IFrameDistance");
		}
		private void HK_4756C1BD21BBCD0BCC0F2B6BA709FE40B78710DD__OnGuiAction() {
			/* AND 258 allows a buffer-multiplier of 1.1 before
			 * setting "AND 258" instead of "AND 256". */
			if(ConvertToInt32(Get("MaxBitrate")) < MathCeiling(ConvertToInt32(Get("TargetBitrate")) * 1.1)) {
				Set(MathCeiling(ConvertToInt32(Get("TargetBitrate")) * 1.1), "MaxBitrate");
				// Flags the raised value so it is saved along with the edit that caused it.
				SetChanged(true, "MaxBitrate");
			}
			Enable(true, "$buttonset");
		}
		private void HK_C665B1C652308894FD6AEB36821A2DF372728945__OnGuiAction() {
			/* AND 258 allows a buffer-multiplier of 1.1 before
			 * setting "AND 258" instead of "AND 256". */
			if(ConvertToInt32(Get("MaxBitrate")) < MathCeiling(ConvertToInt32(Get("TargetBitrate")) * 1.1)) {
				Set(MathCeiling(ConvertToInt32(Get("TargetBitrate")) * 1.1), "MaxBitrate");
				SetChanged(true, "MaxBitrate");
			}
			Enable(true, "$buttonset");
			/* Needed to reload custom page VIP X1. */
			SetChanged(true, "TargetBitrate");
		}
		private void HK_8C608608A48CC163D2A8879177F4C94EFCC4A397__OnValuesReceived() {
			// Frame-rate list for a single-stream page, with no I-frame list attached.
			String fpsTemp = GetFpsMap("CONF_VIN_BASE_FRAMERATE", "CONF_VIN_FORMAT");
			SetValueMap(fpsTemp, "FrameRate");
		}
		private void HK_729663BB75E1159DE5460AC54FF3B5A00B4D05B5__OnGuiAction() {
			// Forces the profile to count as changed, so the whole profile is saved even if the
			// selection did not change.
			SetChanged(true, "ProfileID");
			Enable(true, "$buttonset");
		}
		private void HK_77830D4408FADDD8CE3493A395AAB4AF9A0EBD23__OnSave() {
			// Blocks the save only when both ports are 0. For example, HTTP 0 with HTTPS 443 saves
			// normally.
			if(ConvertToInt32(Get("Port/HTTP")) == 0 && ConvertToInt32(Get("Port/HTTPS")) == 0) {
				/* Port X1E VCA in home format 2CIF wants to disable all ports.
				 * We allow switch off HTTP Port only while HTTPS Port is still active. */
				ShowDialog("MessageBox", tr("You can switch off the HTTP port only if you have activated an HTTPS port."), tr("Warning"), "OK", "Warning");
				// Aborting here stops the entire save, not just the port values.
				Abort("SAVE");
			}
		}
		private void HK_F087650CAD4A06B3AE62BA11ECC14ED900E2FEE7__OnValuesReceived() {
			// Address fields are locked only when all selected devices agree that DHCP is exactly
			// 1. A mixed selection, or any other value, leaves them editable.
			if(MultipleValue("DHCP/1") == false && ConvertToInt32(Get("DHCP/1")) == 1) {
				Enable(false, "IP/1/Address", "IP/1/Mask", "IP/1/Gateway", "DNS/1");
			} else {
				Enable(true, "IP/1/Address", "IP/1/Mask", "IP/1/Gateway", "DNS/1");
			}
		}
		private void HK_927E2A3D8F184057822AE5826EAB8FB02D9BAF39__OnGuiAction() {
			// Reruns the receive handler on DHCP/1 so that a user toggle locks or unlocks the
			// fields at once, without waiting for new device values.
			ExecMethod("DHCP/1", "OnValuesReceived");
			Enable(true, "$buttonset");
		}
		/// <summary>
		/// Shows one flag from the option block as 0 or 1. Byte 23, bit 1, is read only when all
		/// devices agree on the block.
		/// </summary>
		private void HK_26733BDC51F3216AB44D385EAEBE64A165A71A88__OnValuesReceived() {
			if(MultipleValue("CONF_APP_OPTION") == true) {
				SetMultipleValue(CID);
			} else {
				Int32 option = ConvertToInt32(GetByte("CONF_APP_OPTION", 23));
				bool linelock = BitSet(option, 1);
				if(linelock == true) {
					Set(1, CID);
				} else {
					Set(0, CID);
				}
			}
		}
		private void HK_02AC3FA95A39ADD03DF4E04F1FCD218E6D07009F__OnGuiAction() {
			// The checkbox is never saved as itself. Its choice is sent instead as one of two
			// fixed option codes, through the rcpp key below.
			SetChanged(false, CID);
			if(ConvertToInt32(Value) == 0) {
				// Value 0 sends the first code, and any other value sends the second.
				SendVal("02-01.41.00-CA429DA7-E96811A0-BEEE334A-9DF6FEE3-B076EC5C", "rcpp:09E21031n1");
			} else {
				SendVal("02-01.41.01-F02A80E8-7AF66FC4-5AFC276B-2F363FF4-41498CE6", "rcpp:09E21031n1");
			}
		}
		private void HK_D683AD1B2E5A408A8AF3AA5AC40F6D7B1D186580__OnSave() {
			// Same two-port guard as above, reading the ports through the ../Details path from a
			// sibling page.
			if(ConvertToInt32(Get("../Details/Port/HTTP")) == 0 && ConvertToInt32(Get("../Details/Port/HTTPS")) == 0) {
				/* Port X1E VCA in home format 2CIF wants to disable all ports.
				 * We allow switch off HTTP Port only while HTTPS Port is still active. */
				ShowDialog("MessageBox", tr("You can switch off the HTTP port only if you have activated an HTTPS port."), tr("Warning"), "OK", "Warning");
				Abort("SAVE");
			}
		}
		private void HK_E90D8E54A3F0ED012D81E4384458EF3A480B055A__OnValuesReceived() {
			// Same DHCP rule as above, but the address fields live one level up.
			if(MultipleValue("DHCP/1") == false && ConvertToInt32(Get("DHCP/1")) == 1) {
				Enable(false, "../IP/1/Address", "../IP/1/Mask", "../IP/1/Gateway", "../DNS/1");
			} else {
				Enable(true, "../IP/1/Address", "../IP/1/Mask", "../IP/1/Gateway", "../DNS/1");
			}
		}
		/// <summary>
		/// The encryption controls stay disabled unless all three hold: the read succeeded, all
		/// devices agree on the option block, and bit 2 of the byte read at index -1 is set.
		/// </summary>
		private void HK_8712AC33567CA6121DC5B9D191D388705A47360A__OnValuesReceived(Status status) {
			if(status == Status.OK) {
				if(MultipleValue("../CONF_APP_OPTION_VAL_CONT/CONF_APP_OPTION") == true) {
					Enable(false, "Enabled", "AutoKeyInterchange");
				} else {
					if(BitSet(GetByte("../CONF_APP_OPTION_VAL_CONT/CONF_APP_OPTION", -1), 2) == true) {
						Enable(true, "Enabled", "AutoKeyInterchange");
					} else {
						Enable(false, "Enabled", "AutoKeyInterchange");
					}
				}
			} else {
				Enable(false, "Enabled", "AutoKeyInterchange");
			}
		}
		private void HK_3D79AD153A0B4CD5508D1E430CA3AF13F885B1ED__OnGuiAction() {
			// Turning encryption on also forces automatic key exchange on.
			if(ConvertToBool(Get("Enabled")) == true) {
				Set(true, "AutoKeyInterchange");
				Enable(true, "$buttonset");
			} else {
				// Turning it off needs confirmation. Answering No reloads the page, which restores
				// the device's values and so undoes the unchecking.
				DialogResult result = ShowDialog("MessageBox", tr("All keys which are currently saved in the device will be deleted if encryption is turned off. Do you want to turn off encryption now?"), tr("Warning"), "YesNo", "Warning");
				if(result == DialogResult.No) {
					Reload("PAGE");
				} else {
					// After confirmation, automatic key exchange is switched off together with
					// encryption.
					Set(false, "AutoKeyInterchange");
					Enable(true, "$buttonset");
				}
			}
		}
		/// <summary>
		/// On firmware older than the version checked below, nothing happens, so Port and Address
		/// keep whatever state they had.
		/// </summary>
		private void HK_542480E82C297DD0D7B590E83533765426EBE99E__OnValuesReceived() {
			Byte option = 0;
			bool lineLock = false;
			bool ntcip = false;
			/* Device have to support FW version 5.52 and higher */
			if(ConvertToBool(GetSysVal("$fw_version_be(552)")) == true) {
				// Unlike the flag handler above, this one tests bit 0 of the same byte 23.
				option = GetByte("../CONF_APP_OPTION_VAL_CONT/CONF_APP_OPTION", 23);
				lineLock = BitSet(option, 0);
				/* Device have to support FW version 5.90 and higher */
				if(GetSysValBool("$fw_version_be(590)") == true) {
					ntcip = ConvertToBool(GetSysVal("$DevCap.NTCIP"));
				}
				if(ContainsDeviceTypeID(149) == true) {
					ntcip = true;
				}
				// Port and Address are disabled only when the line-lock bit is clear and the
				// NTCIP flag computed above is false.
				if(!(lineLock || ntcip)) {
					Enable(false, "Port", "Address");
				}
			}
		}
		private void HK_5D0B6DC0B1DBDE656F98887E9E9E46A67E191E1B__OnGuiAction() {
			// Each picture control is written to the device as soon as it is edited, without the
			// button set.
			Save("IQ_BRIGHTNESS");
		}
		private void HK_8CBCCC704D7C92210FD9EB1434289572A65C7769__OnGuiAction() {
			Save("IQ_CONTRAST");
		}
		private void HK_834501E2423D07E2CA431D18D163C20738EBEA66__OnGuiAction() {
			Save("IQ_SATURATION");
		}
		private void HK_975A10130906B12096255B8031701A2ABEA3CC19__OnGuiAction() {
			Save("IQ_VIDEO_PREFILTER");
		}
		private void HK_D8D347C62658EC5C428AC6C5D6428ADD1EED36A0__OnGuiAction() {
			// Resets the four picture values to fixed defaults, saves them at once, and reloads
			// the named picture-settings page so it shows the stored values.
			Set(128, "IQ_BRIGHTNESS", "IQ_CONTRAST", "IQ_SATURATION");
			Set(0, "IQ_VIDEO_PREFILTER");
			Save("IQ_BRIGHTNESS", "IQ_CONTRAST", "IQ_SATURATION","IQ_VIDEO_PREFILTER");
			Reload("../PictureSettings_LPFX2_1");
		}
		private void HK_B321445FF8A4C4E5D6BF3F7A40F259EE7425B2C2__OnGuiAction() {
			// Opens a snapshot dialog for the value currently held in IQ_SEL.
			ShowDialog("Snapshot", Get("IQ_SEL"));
		}
		private void HK_5F40E001CED99A44BF751F6B35F8DC909388FC77__OnValuesReceived() {
			// The microphone slider's upper limit comes from the device's reported maximum, not
			// from a fixed constant.
			String maxVal = Get("CONF_AUDIO_MIC_MAX");
			SetMax(maxVal, "MicrophoneLevel");
		}
	}
}
/* EOF */
