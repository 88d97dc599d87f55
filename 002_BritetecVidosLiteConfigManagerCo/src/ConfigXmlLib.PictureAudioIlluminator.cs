/*
 * Handlers for picture, audio, pan-limit and illuminator controls. OnValuesReceived handlers turn
 * freshly read keys into control values, value maps, ranges, visibility and enablement, and
 * OnGuiAction handlers write a control's value back. Most action handlers only stage an edit: they
 * set the backing key, flag it changed, clear the control's own flag and enable $buttonset, with
 * no Save call. A few save and reload at once. Some controls show a value derived from two keys,
 * such as the recording format, so their receive and action handlers must stay inverse to each
 * other.
 */
using Britetec.VidosLite.ConfigManager.Collections;
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
	public partial class ConfigXmlLib : ConfigXmlLibBase
	{
		/// <summary>
		/// Unlike the staged handlers below, this saves DayNightTreshold immediately and then
		/// reloads PAGE.
		/// </summary>
		private void HK_2A5CDED8812CC9B7B1083BBFB4CBE28AB83A2260__OnGuiAction()
		{
			SetChanged(false, CID);
			Set(Value, "DayNightTreshold");
			Save("DayNightTreshold");
			Reload("PAGE");
		}
		/// <summary>
		/// Each block runs only when its key exists, so controls for absent features are left as
		/// they are.
		/// </summary>
		private void HK_F97A94F74BBD061C5C75EF33D8906B8E5832F602__OnValuesReceived()
		{
			if (Exists("Sharpness/Mode"))
			{
				// Sharpness level is editable only in mode 0.
				bool enabled = GetInt("Sharpness/Mode") == 0;
				Enable(enabled, "Sharpness/Level");
			}
			if (Exists("Defog/Intelligent") && Exists("Defog/Intensity"))
			{
				// Intensity is disabled only when Defog/Intelligent is 2; the same check runs
				// again at the end of the method.
				bool enabled = GetInt("Defog/Intelligent") != 2;
				Enable(enabled, "Defog/Intensity");
			}
			if (Exists("Defog/Mode"))
			{
				// A non-empty capability map replaces the control's value map; an empty one keeps
				// the map already defined for the control.
				string defog_caps = GetValueMap("BiComDeviceCapabilities.Defog");
				if (!string.IsNullOrEmpty(defog_caps))
				{
					SetValueMap(defog_caps, "Defog/Mode");
				}
			}
			if (Exists("Defog/Intelligent"))
			{
				string defog_caps = GetValueMap("BiComDeviceCapabilities.Defog");
				if (!string.IsNullOrEmpty(defog_caps))
				{
					SetValueMap(defog_caps, "Defog/Intelligent");
				}
			}
			if (Exists("Sharpness/Level"))
			{
				// Depending on the Sharpness capabilities
				RangeInt sharpness_level_cap = GetMinMax("BiComDeviceCapabilities.Sharpness/Level");
				// A null result keeps the range from the XML definition.
				if (sharpness_level_cap != null)
				{
					// Overrides the original XML syntax to set the range capabilities
					SetByKey(sharpness_level_cap, "range", "Sharpness/Level");
				}
			}
			// The first branch that applies decides Stabilization: the firmware check, then type
			// and variant lists, then the type list alone. If none applies, or the capability map
			// is empty, the control is hidden.
			if (FwVersionBE(1632U))
			{
				string stabilization_caps = GetValueMap("BiComDeviceCapabilities.StabilizationMode");
				if (!string.IsNullOrEmpty(stabilization_caps))
				{
					SetValueMap(stabilization_caps, "Stabilization");
				}
				else
				{
					Visible(false, "Stabilization");
				}
			}
			else if (AllDeviceTypeIDsMatch(new ushort[] { 68, 69, 150, 153 }) && AllDeviceVariantIDsMatch(new uint[] { 8U, 9U, 12U, 13U }))
			{
				// This three-option map needs both the type-ID check and the variant-ID check to
				// pass.
				SetValueMap(tr("0=Off|1=On|2=Auto"), "Stabilization");
			}
			else if (AllDeviceTypeIDsMatch(new ushort[] { 67, 70, 71, 72 }))
			{
				// A match on type IDs alone gets the two-option map without Auto.
				SetValueMap(tr("0=Off|1=On"), "Stabilization");
			}
			else
			{
				Visible(false, "Stabilization");
			}
			// Intelligent Defog Intensity Control
			if (Exists("Defog/Intelligent") && Exists("Defog/Intensity"))
			{
				bool defog_enabled = GetInt("Defog/Intelligent") != 2;
				Enable(defog_enabled, "Defog/Intensity");
			}
		}
		private void HK_C787EEA73C8C1F86259864C12572DBD12D43EEB8__OnValuesReceived()
		{
			// The code of On depends on firmware: 2 with Auto as 3 when FwVersionBE(1904U) holds,
			// otherwise 1.
			if (Exists("NoiseReduction/Mode"))
			{
				if (FwVersionBE(1904U))
				{
					SetValueMap("2=On|0=Off|3=Auto", "NoiseReduction/Mode");
				}
				else
				{
					SetValueMap("1=On|0=Off", "NoiseReduction/Mode");
				}
				if (Exists("NoiseReduction/Level"))
				{
					int n = GetInt("NoiseReduction/Mode");
					// Codes 1 and 2 are On in either map, so they enable the level; Off (0) and
					// Auto (3) disable it.
					bool enable_level = (n == 2) || (n == 1);
					Enable(enable_level, "NoiseReduction/Level");
				}
				if (Exists("NoiseReduction/Level-2D"))
				{
					// Split 2D/3D level controls go through the named method, which applies the
					// same 1-or-2 rule below.
					ExecMethod("EnableXDNoiseReductionLevelControls");
				}
			}
		}
		private void HK_50E69117D11B51320392307059A05D3E142EC352__EnableXDNoiseReductionLevelControls()
		{
			// Codes 1 and 2 enable both levels; any other code, Auto included, disables them.
			switch (GetInt("NoiseReduction/Mode"))
			{
				case 2:
				case 1:
					Enable(true, "NoiseReduction/Level-2D", "NoiseReduction/Level-3D");
					break;
				default:
					Enable(false, "NoiseReduction/Level-2D", "NoiseReduction/Level-3D");
					break;
			}
		}
		private void HK_4C225412D2BA76875F90656F0ACFB53D02EE1A5D__OnValuesReceived()
		{
			if (Exists("OperationRange"))
			{
				// The OperationalZoomRange map is copied onto OperationRange whenever that key
				// exists.
				string zoom_caps = GetValueMap("OperationalZoomRange");
				SetValueMap(zoom_caps, "OperationRange");
			}
		}
		private void HK_59B4FCC8BADD6D5E8C34503B5FF6D972479A0498__OnValuesReceived()
		{
            // Each enabled channel follows one pattern. The max is set only from a single value,
            // and the level is either copied or the control is marked as holding multiple values.
            if (GetSysValBool("$audioinput1"))
            {
                if (!MultipleValue("CONF_AUDIO_INPUT_MAX_1"))
                    SetMax(Get("CONF_AUDIO_INPUT_MAX_1"), "InputLevel/1");
                if (!MultipleValue("CONF_AUDIO_INPUT_LEVEL_1"))
                    Set(Get("CONF_AUDIO_INPUT_LEVEL_1"), "InputLevel/1");
                else
                    SetMultipleValue("InputLevel/1");
            }

            if (GetSysValBool("$audioinput2"))
            {
                if (!MultipleValue("CONF_AUDIO_INPUT_MAX_2"))
                    SetMax(Get("CONF_AUDIO_INPUT_MAX_2"), "InputLevel/2");
                if (!MultipleValue("CONF_AUDIO_INPUT_LEVEL_2"))
                    Set(Get("CONF_AUDIO_INPUT_LEVEL_2"), "InputLevel/2");
                else
                    SetMultipleValue("InputLevel/2");
            }

            if (GetSysValBool("$audioinput3"))
            {
                if (!MultipleValue("CONF_AUDIO_INPUT_MAX_3"))
                    SetMax(Get("CONF_AUDIO_INPUT_MAX_3"), "InputLevel/3");
                if (!MultipleValue("CONF_AUDIO_INPUT_LEVEL_3"))
                    Set(Get("CONF_AUDIO_INPUT_LEVEL_3"), "InputLevel/3");
                else
                    SetMultipleValue("InputLevel/3");
            }

            if (GetSysValBool("$audioinput4"))
            {
                if (!MultipleValue("CONF_AUDIO_INPUT_MAX_4"))
                    SetMax(Get("CONF_AUDIO_INPUT_MAX_4"), "InputLevel/4");
                if (!MultipleValue("CONF_AUDIO_INPUT_LEVEL_4"))
                    Set(Get("CONF_AUDIO_INPUT_LEVEL_4"), "InputLevel/4");
                else
                    SetMultipleValue("InputLevel/4");
            }

            // The output is gated by $audiooutput1 and uses CONF_AUDIO_OUTPUT_MAX and
            // CONF_AUDIO_OUTPUT_LEVEL_N1.
            if (GetSysValBool("$audiooutput1"))
            {
                if (!MultipleValue("CONF_AUDIO_OUTPUT_MAX"))
                    SetMax(Get("CONF_AUDIO_OUTPUT_MAX"), "OutputLevel");
                if (!MultipleValue("CONF_AUDIO_OUTPUT_LEVEL_N1"))
                    Set(Get("CONF_AUDIO_OUTPUT_LEVEL_N1"), "OutputLevel");
                else
                    SetMultipleValue("OutputLevel");
            }
        }
        
        /// <summary>
        /// Stages input 1's level: the key gets the value and is flagged changed, the control's
        /// flag is cleared and $buttonset is enabled. Nothing is saved here.
        /// </summary>
        private void HK_12C3EDADFB93465D9735168ED1AE357488B97B33__OnGuiAction()
        {
            Set(Value, "CONF_AUDIO_INPUT_LEVEL_1");
            SetChanged(true, "CONF_AUDIO_INPUT_LEVEL_1");
            SetChanged(false, CID);
            Enable(true, "$buttonset");
        }

        /// <summary>
        /// Same staging, for input 2.
        /// </summary>
        private void HK_DDC57D363DCD8FF1AE4A02B7797EB4DCF95677A4__OnGuiAction()
        {
            Set(Value, "CONF_AUDIO_INPUT_LEVEL_2");
            SetChanged(true, "CONF_AUDIO_INPUT_LEVEL_2");
            SetChanged(false, CID);
            Enable(true, "$buttonset");
        }

        /// <summary>
        /// Same staging, for input 3.
        /// </summary>
        private void HK_E4A3547A78E6CB1767BE4C8B113C0B7F5B9501D4__OnGuiAction()
        {
            Set(Value, "CONF_AUDIO_INPUT_LEVEL_3");
            SetChanged(true, "CONF_AUDIO_INPUT_LEVEL_3");
            SetChanged(false, CID);
            Enable(true, "$buttonset");
        }

        /// <summary>
        /// Same staging, for input 4.
        /// </summary>
        private void HK_8B723C8068AACF8C58E8FE4144BF7C695F3FEE1F__OnGuiAction()
        {
            Set(Value, "CONF_AUDIO_INPUT_LEVEL_4");
            SetChanged(true, "CONF_AUDIO_INPUT_LEVEL_4");
            SetChanged(false, CID);
            Enable(true, "$buttonset");
        }

        /// <summary>
        /// Same staging, for the output level.
        /// </summary>
        private void HK_660C70B60482150B33F32606C8267D97CFDA3A81__OnGuiAction()
        {
            Set(Value, "CONF_AUDIO_OUTPUT_LEVEL_N1");
            SetChanged(true, "CONF_AUDIO_OUTPUT_LEVEL_N1");
            SetChanged(false, CID);
            Enable(true, "$buttonset");
        }

        /// <summary>
        /// Shows one combined value. Formats other than 3 appear unchanged, and format 3 is split
        /// by AAC bitrate into 3 (below 64000) or 4 (64000 and up).
        /// </summary>
        private void HK_865BF93125876A88C827578623E6AFA9C4A779FF__OnValuesReceived()
        {
            // When the format is multi-valued, the bitrate is never read.
            if (MultipleValue("CONF_AUDIO_REC_FORMAT"))
            {
                SetMultipleValue(CID);
            }
            else if (GetInt("CONF_AUDIO_REC_FORMAT") != 3)
            {
                Set(Get("CONF_AUDIO_REC_FORMAT"), CID);
            }
            else
            {
                int val = 0;

                if (MultipleValue("CONF_AUDIO_AAC_BITRATE"))
                {
                    SetMultipleValue(CID);
                }
                else
                {
                    // For example, 48000 shows as 3 and 80000 as 4, which matches what the action
                    // handler writes.
                    if (GetInt("CONF_AUDIO_AAC_BITRATE") < 64000)
                    {
                        val = 3;
                    }
                    else
                    {
                        val = 4;
                    }

                    Set(val, CID);
                }
            }
        }

        private void HK_35B3263577998474BA41558FB51F8DB523D8DE81__OnGuiAction()
        {
            // Inverse of the receive handler. Choices 3 and 4 both store format 3, with bitrate
            // 48000 or 80000. Choices up to 2 become the format and leave the bitrate unchanged.
            if (ConvertToInt32(Value) > 2)
            {
                if (ConvertToInt32(Value) == 3)
                {
                    Set(48000, "CONF_AUDIO_AAC_BITRATE");
                }
                else
                {
                    Set(80000, "CONF_AUDIO_AAC_BITRATE");
                }
            }

            // Every choice above 3 collapses to format 3, so choice 4 reads back as 4 only through
            // its bitrate.
            if (ConvertToInt32(Value) > 3)
            {
                Set(3, "CONF_AUDIO_REC_FORMAT");
            }
            else
            {
                Set(Value, "CONF_AUDIO_REC_FORMAT");
            }
            // Both keys are flagged changed, even when only the format was written.
            SetChanged(true, "CONF_AUDIO_REC_FORMAT", "CONF_AUDIO_AAC_BITRATE");
            SetChanged(false, CID);
            Enable(true, "$buttonset");
        }
        
        private void HK_EC175B36A4450B6BB2D3A535A50A82D8C8265064__OnGuiAction()
        {
            OpenInBrowser(GetSysVal("$masterurl_vjt7k"), "Settings.html");
        }
		private void HK_A8755270C23330F00AA6F0307E769C7BABFDFC8C__OnLoad()
		{
			// Both tour states are reset to IDLE on every load.
			Set("IDLE", "STATE_TOUR_A");
			Set("IDLE", "STATE_TOUR_B");
			if (Exists("NumberOfSectors"))
			{
				// Capability 1 offers 4, 8, 12 and 16 sectors, and capability 2 adds 6 and 9. Any
				// other value keeps the existing map.
				switch (GetSysValInt("$DevCap.BiComDeviceCapabilities.ConfigurableNumberOfSectors"))
				{
					case 1:
						SetValueMap("4=4|8=8|12=12|16=16", "NumberOfSectors");
						break;
					case 2:
						SetValueMap("4=4|6=6|8=8|9=9|12=12|16=16", "NumberOfSectors");
						break;
				}
			}
		}
		private void HK_68C589874F159B4E0527382E1B4C9723E82E6031__OnGuiAction()
		{
			// The limit command is sent only after the user answers Yes.
			System.Windows.Forms.DialogResult dlg_result = ShowDialog("MessageBox", tr("Overwrite left pan limit?"), tr("Warning"), "YesNo", "Warning");
			if (dlg_result == System.Windows.Forms.DialogResult.Yes)
			{
				Send("bicom:0006010480us");
			}
		}
		private void HK_B1E402620BF844AA8F01A71286759A68DCB46749__OnGuiAction()
		{
			// Same confirmation flow, with the right-limit command.
			System.Windows.Forms.DialogResult dlg_result = ShowDialog("MessageBox", tr("Overwrite right pan limit?"), tr("Warning"), "YesNo", "Warning");
			if (dlg_result == System.Windows.Forms.DialogResult.Yes)
			{
				Send("bicom:0006010380us");
			}
		}
		private void HK_66B70F3B05C2E563F8156E247AC2F2309EB29CD4__OnValuesReceived()
		{
			// Setups 3, 4 and 5 count as mixed and show column 2 of TABLE_M; every other value
			// hides it.
			int IllumatorSetup = GetInt("ILLUMINATOR_SETUP");
			bool isMixed = (IllumatorSetup == 0x03) || (IllumatorSetup == 0x04) || (IllumatorSetup == 0x05);
			if (isMixed)
			{
				SetAttribute(2, "columnvisible", "TABLE_M");
			}
			else
			{
				SetAttribute(2, "columninvisible", "TABLE_M");
			}
			if (Exists("NumberOfSectors"))
			{
				// Number of available sectors
				int number_of_sectors = GetInt("NumberOfSectors");
				// A count of zero or less leaves every sector control untouched.
				if (number_of_sectors > 0)
				{
					// All 16 sectors are visited. With 6 sectors, 0 to 5 are enabled and 6 to F
					// disabled; a count above 16 enables all of them.
					for (int i = 0; i < 16; i++)
					{
						// A single hex digit, so sector 10 becomes A and names such as TITLEA and
						// BLANKINGACTRL result.
						string id = string.Format("{0:X1}",i);
						// Enables or disables Illuminator components depending on the number of available sectors
						Enable(i < number_of_sectors, "TITLE" + id, "BLANKING" + id + "CTRL");
						Enable(i < number_of_sectors, "NO_WHITE_LIGHT" + id + "CTRL");
					}
				}
			}
		}
		/// <summary>
		/// Per-sector pair: the checkbox is true only when the value is exactly 1, and the action
		/// handler below writes 1 or 0 back as a staged edit.
		/// </summary>
		private void HK_899573571B729C4AC11C8DE46A761EF80FFC9708__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKING0CTRL");
		}
		private void HK_344986DFAA418DCDEB452C16091347EC99EBF38E__OnGuiAction()
		{
			// The checkbox state becomes integer 1 or 0, and BLANKING0 is flagged changed without
			// being saved.
			Set(GetBool(CID) ? 1 : 0, "BLANKING0");
			SetChanged(true, "BLANKING0");
			Enable(true, "$buttonset");
		}
		private void HK_54D95D6A7D241C0B3A2CDB549410D11933BE99CF__OnValuesReceived()
		{
			// No-white-light goes through GetBool instead of a comparison with 1, unlike blanking.
			Set(GetBool(CID), "NO_WHITE_LIGHT0CTRL");
		}
		private void HK_4A1F6DE19620809CD9917A5B4CE2BF196EB0EED3__OnGuiAction()
		{
			// The checkbox value becomes 1 or 0 for NO_WHITE_LIGHT0 and is staged via $buttonset.
			if (ConvertToBool(Value))
			{
				Set(1, "NO_WHITE_LIGHT0");
			}
			else
			{
				Set(0, "NO_WHITE_LIGHT0");
			}
			SetChanged(true, "NO_WHITE_LIGHT0");
			Enable(true, "$buttonset");
		}
		private void HK_3E85BCB2CE506663658327955CB59090D26AFE07__OnValuesReceived()
		{
			// Sector 1 repeats the sector 0 handlers with the digit changed; later sectors do the
			// same.
			Set(GetInt(CID) == 1, "BLANKING1CTRL");	
		}
		private void HK_85D20E2613B7769D1B75D342BCF55EF555E62AD5__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKING1");
			SetChanged(true, "BLANKING1");
			Enable(true, "$buttonset");
		}
		private void HK_75613B244D85460C2CC6D39D7B3E92C968EA6593__OnValuesReceived()
		{
			Set(GetBool(CID), "NO_WHITE_LIGHT1CTRL");
		}
		private void HK_F653B35B4711FD304CFA4559A4EFA3EE34E8E400__OnGuiAction()
		{
			if (ConvertToBool(Value))
			{
				Set(1, "NO_WHITE_LIGHT1");
			}
			else
			{
				Set(0, "NO_WHITE_LIGHT1");
			}
			SetChanged(true, "NO_WHITE_LIGHT1");
			Enable(true, "$buttonset");
		}
		private void HK_2BEEE19125CBD171F4468BE8012B451E799DBE16__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKING2CTRL");
		}
		private void HK_09D6FC5A309280E2D43B25A4DE073A4D0DA0F64A__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKING2");
			SetChanged(true, "BLANKING2");
			Enable(true, "$buttonset");
		}
		private void HK_A2426C71D823401E1F7997675C9EE82347D9FC76__OnValuesReceived()
		{
			Set(GetBool(CID), "NO_WHITE_LIGHT2CTRL");
		}
		private void HK_05AEDB987D9FD1953E20A49D401E5CFBF82D87F8__OnGuiAction()
		{
			if (ConvertToBool(Value))
			{
				Set(1, "NO_WHITE_LIGHT2");
			}
			else
			{
				Set(0, "NO_WHITE_LIGHT2");
			}
			SetChanged(true, "NO_WHITE_LIGHT2");
			Enable(true, "$buttonset");
		}
		private void HK_A36A7FCE86FBD9C111D04F339F81D85AD79EA4E1__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKING3CTRL");
		}
		private void HK_7A032D752BEBFC90B446A436C296F7BD6E11EBDB__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKING3");
			SetChanged(true, "BLANKING3");
			Enable(true, "$buttonset");
		}
		private void HK_5AFED71215E3628ED59923D4485E0BAF71AA0E7D__OnValuesReceived()
		{
			Set(GetBool(CID), "NO_WHITE_LIGHT3CTRL");
		}
		private void HK_A3EED3CAD1CA21A6A449D3C3ACFE020818DB4963__OnGuiAction()
		{
			if (ConvertToBool(Value))
			{
				Set(1, "NO_WHITE_LIGHT3");
			}
			else
			{
				Set(0, "NO_WHITE_LIGHT3");
			}
			SetChanged(true, "NO_WHITE_LIGHT3");
			Enable(true, "$buttonset");
		}
		private void HK_9E25DC38A693D7167435052D13C853CBA2E03010__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKING4CTRL");
		}
		private void HK_17EEF8351B5A70DE152E93C5739241A04B275C14__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKING4");
			SetChanged(true, "BLANKING4");
			Enable(true, "$buttonset");
		}
		private void HK_A02C0788DD8A21E5DF5E43E2B3250C6C5ECC92DB__OnValuesReceived()
		{
			Set(GetBool(CID), "NO_WHITE_LIGHT4CTRL");
		}
		private void HK_F003A842A25A3D9EF341A1FA467D2839D6BF4A33__OnGuiAction()
		{
			if (ConvertToBool(Value))
			{
				Set(1, "NO_WHITE_LIGHT4");
			}
			else
			{
				Set(0, "NO_WHITE_LIGHT4");
			}
			SetChanged(true, "NO_WHITE_LIGHT4");
			Enable(true, "$buttonset");
		}
		private void HK_57177034F0167D22CBD0B6B1C505C8830A8E9E63__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKING5CTRL");
		}
		private void HK_E7F1741B6D73926DD0A92060A233273661E1A7DC__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKING5");
			SetChanged(true, "BLANKING5");
			Enable(true, "$buttonset");
		}
		private void HK_270D20C1ED27B8BD1E7176B5ED84A7ACA6B44BEB__OnValuesReceived()
		{
			Set(GetBool(CID), "NO_WHITE_LIGHT5CTRL");
		}
		private void HK_ABE9F849361A801489C845AED22F8A33BFEBF925__OnGuiAction()
		{
			if (ConvertToBool(Value))
			{
				Set(1, "NO_WHITE_LIGHT5");
			}
			else
			{
				Set(0, "NO_WHITE_LIGHT5");
			}
			SetChanged(true, "NO_WHITE_LIGHT5");
			Enable(true, "$buttonset");
		}
		private void HK_06D48C108FBDE8E8B080C55D67DBF88C876480FB__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKING6CTRL");
		}
	}
}
