/*
 * Event handlers for one configuration template; the comment above each method ties it to a node
 * path and an event such as OnLoad, OnValuesReceived, OnGuiAction, OnSave, OnValuesSended or
 * OnValuesSaved. Received handlers translate device parameters into GUI controls, while GUI-action
 * and save handlers translate back, mostly through Set, SetChanged, Save and Reload on string IDs,
 * with paths such as ../ reaching sibling nodes. Shared encoder-stream helpers are called by name
 * through ExecMethod with object arrays. A recurring rule is that when a source reports a multiple
 * value, the target control is marked multiple instead of being given a value.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
	public partial class ConfigXmlLib : ConfigXmlLibBase
	{
		//HK_DE1F0EEC4BBABB22C19A48416D7450779467DC0E__CLASS(CONF_TEMPLATE)
		//HK_DE1F0EEC4BBABB22C19A48416D7450779467DC0E__DECL()
		//HK_DE1F0EEC4BBABB22C19A48416D7450779467DC0E__METHOD(FwTemplate::userMode::serialport::mode::OnLoad|HK_DE1F0EEC4BBABB22C19A48416D7450779467DC0E__OnLoad)
		private void HK_DE1F0EEC4BBABB22C19A48416D7450779467DC0E__OnLoad()
		{
			/*OnLoadStart:*/
			string valueMap = tr("Off=Off|Connect=Connection");
			// valueMap is a pipe-separated list of key=label pairs; entries are appended in a
			// fixed order, and at the end the result replaces the choices of the Follow control.
			// Video loss is added only when $iscamera is false, while Off, Connection and Analysis
			// alarm are always present.
			bool b;
			if(!(b = GetSysValBool("$iscamera")))
			{
				valueMap += tr("|VideoAlarm1=Video loss");
			}
			valueMap += tr("|Motion1=Analysis alarm");
			int dc = GetSysValInt("$digitalinputcount");
			// Adds one Input entry per local digital input, numbered from 1. A $digitalinputcount
			// of 2 adds |Input1=Local input 1|Input2=Local input 2, and a count of 0 or less adds
			// nothing.
			for(int i = 1; i <= dc; i++)
			{
				// The pipe is concatenated outside tr, so the translated format string carries
				// only the key=label pair, with {0} filled in both the key and the label.
				valueMap += "|" + string.Format(tr("Input{0}=Local input {0}"), i);
			}
			valueMap += tr("|Remote1=Remote input 1|Remote2=Remote input 2|Remote3=Remote input 3|Remote4=Remote input 4");
			valueMap += tr("|VirtualAlarm1=Virtual alarm 1|VirtualAlarm2=Virtual alarm 2|VirtualAlarm3=Virtual alarm 3|VirtualAlarm4=Virtual alarm 4");
			int im = GetSysValInt("$nbrofmanipulationalarms");
			if(im > 0)
			{
				// Manipulation alarms follow the same pattern, with keys ManipulationAlarm1
				// through ManipulationAlarm{im}; when im is 0 or negative, the guard skips the
				// loop.
				for(int i = 1; i <= im; i++)
				{
					valueMap += "|" + string.Format(tr("ManipulationAlarm{0}=Manipulation alarm {0}"), i);
				}
			}
			// Day/Night appears only when the image pipe reports the DayNightSwitch feature and
			// $DevCap.FireDetection is false.
			if(GetImagePipeFeature("DayNightSwitch") && !GetSysValBool("$DevCap.FireDetection"))
			{
				valueMap += tr("|NightMode=Day/Night");
			}
			SetValueMap(valueMap,"Follow");
			/*OnLoadEnd:*/
		}

		//HK_F07BCBEB6080B9EE577729B8A4EB2023B666593E__CLASS(CONF_TEMPLATE)
		//HK_F07BCBEB6080B9EE577729B8A4EB2023B666593E__DECL()
		//HK_F07BCBEB6080B9EE577729B8A4EB2023B666593E__METHOD(Parameter::serialport::OnLoad|HK_F07BCBEB6080B9EE577729B8A4EB2023B666593E__OnLoad)
		private void HK_F07BCBEB6080B9EE577729B8A4EB2023B666593E__OnLoad()
		{
			/*OnLoadStart:*/
			bool b;
			// The two baud lists differ only in 38400, which is offered only when
			// $fw_version_be(400) converts to true. In both lists, keys and labels are the same
			// numbers.
			if(b = ConvertToBool(GetSysVal("$fw_version_be(400)")))
			{
				string valueMap = "600=600|1200=1200|2400=2400|4800=4800|9600=9600|19200=19200|38400=38400|57600=57600|115200=115200";
				SetValueMap(valueMap,"BaudRate");
			}
			else
			{
				string valueMap = "600=600|1200=1200|2400=2400|4800=4800|9600=9600|19200=19200|57600=57600|115200=115200";
				SetValueMap(valueMap,"BaudRate");
			}
			// Function choices are replaced only if a Function control exists. The branches are
			// checked in order, so $isipmatrixavailable takes precedence over $fw_version_be(950).
			// Only the IP-matrix list includes 251=Keyboard, and the fallback list offers 1
			// instead of 0.
			if(b = Exists(new string[]{"Function"}))
			{
				if(b = ConvertToBool(GetSysVal("$isipmatrixavailable")))
				{
					string valueMap = "0=Terminal|255=Transparent data|251=Keyboard";
					SetValueMap(valueMap,"Function");
				}
				else if(b = ConvertToBool(GetSysVal("$fw_version_be(950)")))
				{
					string valueMap = "0=Terminal|255=Transparent data";
					SetValueMap(valueMap,"Function");
				}
				else
				{
					string valueMap = "1=Sony EVI-D30/31|255=Transparent data";
					SetValueMap(valueMap,"Function");
				}
			}
			/*OnLoadEnd:*/
		}

		//HK_7E79891C86CE0A9537665BF188DEF64F0AED1E76__CLASS(CONF_TEMPLATE)
		//HK_7E79891C86CE0A9537665BF188DEF64F0AED1E76__DECL()
		//HK_7E79891C86CE0A9537665BF188DEF64F0AED1E76__METHOD(Parameter::serialport::OnValuesReceived|HK_7E79891C86CE0A9537665BF188DEF64F0AED1E76__OnValuesReceived)
		private void HK_7E79891C86CE0A9537665BF188DEF64F0AED1E76__OnValuesReceived()
		{
			/*OnValuesReceivedStart:*/
			bool b;
			// The GUI Mode control packs two device parameters into one value. If either parameter
			// reports a multiple value, Mode is shown as multiple and kept enabled, and no other
			// branch runs.
			if(b = MultipleValue("CONF_SERIAL_PORT_MODE_VAL") || MultipleValue("CONF_SERIAL_PORT_HD_MODE_VAL"))
			{
				SetMultipleValue("Mode");
				Enable(true,"Mode");
			}
			else if(b = ConvertToInt32(Get("CONF_SERIAL_PORT_MODE_VAL")) == 1)
			{
				// A MODE_VAL of 1 on its own means Mode 1, whatever HD_MODE_VAL holds.
				Set(1,"Mode");
			}
			else if(b = ConvertToInt32(Get("CONF_SERIAL_PORT_HD_MODE_VAL")) == 0)
			{
				// For any MODE_VAL other than 1, only HD_MODE_VAL is inspected: 0 gives Mode 2, 1
				// gives 3 and 2 gives 4, while any other value leaves Mode as it was. This is the
				// inverse of the table in the OnSave handler below.
				Set(2,"Mode");
			}
			else if(b = ConvertToInt32(Get("CONF_SERIAL_PORT_HD_MODE_VAL")) == 1)
			{
				Set(3,"Mode");
			}
			else if(b = ConvertToInt32(Get("CONF_SERIAL_PORT_HD_MODE_VAL")) == 2)
			{
				Set(4,"Mode");
			}
			/*OnValuesReceivedEnd:*/
		}

		//HK_B8CD7EBF8A63A4FDF282139D38A3C4CC1F239E42__CLASS(CONF_TEMPLATE)
		//HK_B8CD7EBF8A63A4FDF282139D38A3C4CC1F239E42__DECL()
		//HK_B8CD7EBF8A63A4FDF282139D38A3C4CC1F239E42__METHOD(Parameter::serialport::OnSave|HK_B8CD7EBF8A63A4FDF282139D38A3C4CC1F239E42__OnSave)
		private void HK_B8CD7EBF8A63A4FDF282139D38A3C4CC1F239E42__OnSave()
		{
			/*OnSaveStart:*/
			bool b;
			// Nothing is written when Mode is multiple or unchanged. Otherwise Mode's own changed
			// flag is cleared, and the switch below flags the two device parameters it maps to as
			// changed instead.
			if(b = MultipleValue("Mode"))
			{
				return;
			}
			else if(b = Changed("Mode"))
			{
				SetChanged(false,"Mode");
			}
			else
			{
				return;
			}
			// Only when no Function control exists is value 1 sent to rcpp:01F10130n1, and this
			// happens before the mode parameters are set.
			if(b = !Exists(new string[]{"Function"}))
				SendVal(1,"rcpp:01F10130n1");
			// Mode maps to (MODE_VAL, HD_MODE_VAL) as follows: 1 gives (1,0), 2 gives (2,0), 3
			// gives (2,1) and 4 gives (2,2). In every case both parameters are set and flagged
			// changed together. Any other Mode value sets nothing, although Mode's changed flag
			// has already been cleared.
			switch(ConvertToInt32(Get("Mode")))
			{
				case 1:
					Set(1,"CONF_SERIAL_PORT_MODE_VAL");
					Set(0,"CONF_SERIAL_PORT_HD_MODE_VAL");
					SetChanged(true,new string[]{"CONF_SERIAL_PORT_MODE_VAL","CONF_SERIAL_PORT_HD_MODE_VAL"});
					break;
				case 2:
					Set(2,"CONF_SERIAL_PORT_MODE_VAL");
					Set(0,"CONF_SERIAL_PORT_HD_MODE_VAL");
					SetChanged(true,new string[]{"CONF_SERIAL_PORT_MODE_VAL","CONF_SERIAL_PORT_HD_MODE_VAL"});
					break;
				case 3:
					Set(2,"CONF_SERIAL_PORT_MODE_VAL");
					Set(1,"CONF_SERIAL_PORT_HD_MODE_VAL");
					SetChanged(true,new string[]{"CONF_SERIAL_PORT_MODE_VAL","CONF_SERIAL_PORT_HD_MODE_VAL"});
					break;
				case 4:
					Set(2,"CONF_SERIAL_PORT_MODE_VAL");
					Set(2,"CONF_SERIAL_PORT_HD_MODE_VAL");
					SetChanged(true,new string[]{"CONF_SERIAL_PORT_MODE_VAL","CONF_SERIAL_PORT_HD_MODE_VAL"});
					break;
			}
			/*OnSaveEnd:*/
		}

		//HK_B3FF3B13E33BBE131AFD57C873D7E3921406FED7__CLASS(CONF_TEMPLATE)
		//HK_B3FF3B13E33BBE131AFD57C873D7E3921406FED7__DECL()
		//HK_B3FF3B13E33BBE131AFD57C873D7E3921406FED7__METHOD(Parameter::serialport::OnValuesSaved|HK_B3FF3B13E33BBE131AFD57C873D7E3921406FED7__OnValuesSaved)
		private void HK_B3FF3B13E33BBE131AFD57C873D7E3921406FED7__OnValuesSaved()
		{
			/*OnValuesSavedStart:*/
			if(ConvertToBool(GetSysVal("$isipmatrixavailable")))
				Reload(new string[]{"SEL_DEVICES"});
			/*OnValuesSavedEnd:*/
		}

		//HK_270C63CD350561E958492ABD4912F6A7640A7918__CLASS(CONF_TEMPLATE)
		//HK_270C63CD350561E958492ABD4912F6A7640A7918__DECL()
		//HK_270C63CD350561E958492ABD4912F6A7640A7918__METHOD(FwTemplate::userMode::serialport::mode::OnGuiAction|HK_270C63CD350561E958492ABD4912F6A7640A7918__OnGuiAction)
		private void HK_270C63CD350561E958492ABD4912F6A7640A7918__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			Set(1,new string[]{"Mode"});
			// Mode is forced back to 1 before $buttonset is enabled; the next handler, on the same
			// mode node, only enables $buttonset.
			Enable(true,new string[]{"$buttonset"});
			/*OnGuiActionEnd:*/
		}

		//HK_0AD3CD430E04CC1CA29EFBE8175A8E8E64F7F0D5__CLASS(CONF_TEMPLATE)
		//HK_0AD3CD430E04CC1CA29EFBE8175A8E8E64F7F0D5__DECL()
		//HK_0AD3CD430E04CC1CA29EFBE8175A8E8E64F7F0D5__METHOD(FwTemplate::userMode::serialport::mode::OnGuiAction#1|HK_0AD3CD430E04CC1CA29EFBE8175A8E8E64F7F0D5__OnGuiAction)
		private void HK_0AD3CD430E04CC1CA29EFBE8175A8E8E64F7F0D5__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			Enable(true,new string[]{"$buttonset"});
			/*OnGuiActionEnd:*/
		}

		//HK_536F0715D7EA845C26A11B10ABAFFD39A3272826__CLASS(CONF_TEMPLATE)
		//HK_536F0715D7EA845C26A11B10ABAFFD39A3272826__DECL()
		//HK_536F0715D7EA845C26A11B10ABAFFD39A3272826__METHOD(FwTemplate::userMode::wb::OnValuesReceived|HK_536F0715D7EA845C26A11B10ABAFFD39A3272826__OnValuesReceived)
		private void HK_536F0715D7EA845C26A11B10ABAFFD39A3272826__OnValuesReceived()
		{
			/*OnValuesReceivedStart:*/
			bool bMultipleValue = MultipleValue("WhiteBalance/Mode");
			// A non-zero WhiteBalance/Mode enables the R, G and B gain controls. When the mode is
			// multiple, the gains are marked multiple and disabled whatever the mode value,
			// because the enable flag is bEnable && !bMultipleValue.
			bool bEnable = GetInt("WhiteBalance/Mode") != 0;
			if(bMultipleValue)
			{
				SetMultipleValue(new string[]{"WhiteBalance/RGain","WhiteBalance/GGain","WhiteBalance/BGain"});
			}
			Enable(bEnable && !bMultipleValue,new string[]{"WhiteBalance/RGain","WhiteBalance/GGain","WhiteBalance/BGain"});
			/*OnValuesReceivedEnd:*/
		}

		//HK_200D6BD680D6BD44AE6BAAB07AD2F21C11CCF8D6__CLASS(CONF_TEMPLATE)
		//HK_200D6BD680D6BD44AE6BAAB07AD2F21C11CCF8D6__DECL()
		//HK_200D6BD680D6BD44AE6BAAB07AD2F21C11CCF8D6__METHOD(Advanced Settings/Advanced::userMode::wb::OnGuiAction|HK_200D6BD680D6BD44AE6BAAB07AD2F21C11CCF8D6__OnGuiAction)
		private void HK_200D6BD680D6BD44AE6BAAB07AD2F21C11CCF8D6__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			Save(new string[]{CID});
			// Saves only the current control CID and then calls Reload with a single empty-string
			// ID, unlike the store handler below, which reloads just CID.
			Reload(new string[]{""});
			/*OnGuiActionEnd:*/
		}

		//HK_38416D04AA7B57F4B42C0227E58917ADF2A6EAA9__CLASS(CONF_TEMPLATE)
		//HK_38416D04AA7B57F4B42C0227E58917ADF2A6EAA9__DECL()
		//HK_38416D04AA7B57F4B42C0227E58917ADF2A6EAA9__METHOD(Advanced Settings/Advanced::userMode::wb::user::reset::OnGuiAction|HK_38416D04AA7B57F4B42C0227E58917ADF2A6EAA9__OnGuiAction)
		private void HK_38416D04AA7B57F4B42C0227E58917ADF2A6EAA9__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			SendVal(0,"bicom:0004046208us");
			// Seven bicom parameters are each sent the value 0, one SendVal per parameter, and
			// only after the last send is the page reloaded, so the controls show the values after
			// the reset.
			SendVal(0,"bicom:0004046308us");
			SendVal(0,"bicom:0004046108us");
			SendVal(0,"bicom:0004019308ss");
			SendVal(0,"bicom:0004019508ss");
			SendVal(0,"bicom:0004019408ss");
			SendVal(0,"bicom:0004019108us");
			Reload(new string[]{""});
			/*OnGuiActionEnd:*/
		}

		//HK_858F0A5123E9CFC2066A32ACD7CF5531B0850B14__CLASS(CONF_TEMPLATE)
		//HK_858F0A5123E9CFC2066A32ACD7CF5531B0850B14__DECL()
		//HK_858F0A5123E9CFC2066A32ACD7CF5531B0850B14__METHOD(Advanced Settings/Advanced::userMode::wb::user::store::OnGuiAction|HK_858F0A5123E9CFC2066A32ACD7CF5531B0850B14__OnGuiAction)
		private void HK_858F0A5123E9CFC2066A32ACD7CF5531B0850B14__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			Save(new string[]{CID});
			// Both the save and the reload are limited to the current control CID.
			Reload(new string[]{CID});
			/*OnGuiActionEnd:*/
		}

		//HK_EF9D3F0C5D953A42356E1A1A4663FD3B0B9A4A7C__CLASS(CONF_TEMPLATE)
		//HK_EF9D3F0C5D953A42356E1A1A4663FD3B0B9A4A7C__DECL()
		//HK_EF9D3F0C5D953A42356E1A1A4663FD3B0B9A4A7C__METHOD(FwTemplate::userMode::vstandard::OnValuesReceived|HK_EF9D3F0C5D953A42356E1A1A4663FD3B0B9A4A7C__OnValuesReceived)
		private void HK_EF9D3F0C5D953A42356E1A1A4663FD3B0B9A4A7C__OnValuesReceived()
		{
			/*OnValuesReceivedStart:*/
			string valueMap = "";
			bool b;
			// The option parameter is read as a counted byte list: byte 0 holds the count and
			// bytes 1..count hold the format codes. When the list is multiple, BaseFramerate keeps
			// its current map and value.
			if(b = !MultipleValue("CONF_VIDEO_INPUT_FORMAT_EX_OPTIONS"))
			{
				for(int i=0;i<GetByte("CONF_VIDEO_INPUT_FORMAT_EX_OPTIONS",0);i++)
				{
					// Codes without a case are skipped. Several codes share a label, for example
					// 3, 8, 12 and 15 all read 30 ips, so the keys stay unique while the labels
					// repeat.
					switch(GetByte("CONF_VIDEO_INPUT_FORMAT_EX_OPTIONS",i+1))
					{
						case 3:
							valueMap += "|3=30 ips";
							break;
						case 7:
							valueMap += "|7=25 ips";
							break;
						case 8:
							valueMap += "|8=30 ips";
							break;
						case 9:
							valueMap += "|9=50 ips";
							break;
						case 10:
							valueMap += "|10=60 ips";
							break;
						case 11:
							valueMap += "|11=25 ips";
							break;
						case 12:
							valueMap += "|12=30 ips";
							break;
						case 13:
							valueMap += "|13=12 ips";
							break;
						case 14:
							valueMap += "|14=25 ips";
							break;
						case 15:
							valueMap += "|15=30 ips";
							break;
					}
				}
				// Each entry starts with a pipe, and Substring(1) removes the first one. Bytes
				// [2,7,9] build |7=25 ips|9=50 ips, which becomes 7=25 ips|9=50 ips; with no
				// matching codes the map is empty.
				string VMap = valueMap.Length > 0 ? valueMap.Substring(1) : "";
				SetValueMap(VMap,new string[]{"BaseFramerate"});

				// The current frame rate comes from the Format key of CONF_VIDEO_INPUT_FORMAT_EX,
				// which is the same key the baseframerate handler writes.
				if(b = MultipleValue("CONF_VIDEO_INPUT_FORMAT_EX"))
				{
					SetMultipleValue(new string[]{"BaseFramerate"});
				}
				else
				{
					string fr = Get("CONF_VIDEO_INPUT_FORMAT_EX","Format");
					Set(fr,new string[]{"BaseFramerate"});
				}
			}
			if(b = ConvertToBool(GetSysVal("$DevCap.Vout")))
			{
				// Analog output is handled only when $DevCap.Vout is true. If either output
				// parameter is multiple, AnalogOutput is disabled rather than marked multiple.
				if(b = MultipleValue("CONF_VIDEO_OUT_STANDARD") || MultipleValue("CONF_VIDEO_OUT_DISPLAY_FORMAT"))
				{
					Enable(false,new string[]{"AnalogOutput"});
				}
				else if(b = ConvertToInt32(Get("CONF_VIDEO_OUT_STANDARD")) == 255)
				{
					Set(255,new string[]{"AnalogOutput"});
				}
				else
				{
					string vp = Get("CONF_VIDEO_OUT_DISPLAY_FORMAT");
					Set(vp,new string[]{"AnalogOutput"});
				}
			}
			/*OnValuesReceivedEnd:*/
		}

		//HK_3A9E53B83497E17EF890B8442F6B8678E4C540BD__CLASS(CONF_TEMPLATE)
		//HK_3A9E53B83497E17EF890B8442F6B8678E4C540BD__DECL()
		//HK_3A9E53B83497E17EF890B8442F6B8678E4C540BD__METHOD(FwTemplate::userMode::vstandard::baseframerate::OnGuiAction|HK_3A9E53B83497E17EF890B8442F6B8678E4C540BD__OnGuiAction)
		private void HK_3A9E53B83497E17EF890B8442F6B8678E4C540BD__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			Enable(false,new string[]{"$buttonset"});
			// $buttonset is disabled before the immediate save: the chosen Value goes into the
			// Format key of CONF_VIDEO_INPUT_FORMAT_EX, only that parameter is saved, and then the
			// whole PAGE reloads.
			SetByKey(Value,"Format",new string[]{"CONF_VIDEO_INPUT_FORMAT_EX"});
			Save(new string[]{"CONF_VIDEO_INPUT_FORMAT_EX"});
			Reload(new string[]{"PAGE"});
			/*OnGuiActionEnd:*/
		}

		//HK_141E56EEE54B3657777ED44BB82ADA7C4534E035__CLASS(CONF_TEMPLATE)
		//HK_141E56EEE54B3657777ED44BB82ADA7C4534E035__DECL()
		//HK_141E56EEE54B3657777ED44BB82ADA7C4534E035__METHOD(FwTemplate::userMode::vstandard::analogout::OnGuiAction|HK_141E56EEE54B3657777ED44BB82ADA7C4534E035__OnGuiAction)
		private void HK_141E56EEE54B3657777ED44BB82ADA7C4534E035__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			if(ConvertToInt32(Value) == 255)
			{
				// A choice of 255 is written to the standard only, leaving
				// CONF_VIDEO_OUT_DISPLAY_FORMAT as it was.
				Set(Value,new string[]{"CONF_VIDEO_OUT_STANDARD"});
			}
			else
			{
				// Any other choice sets the standard to 0 and stores the choice as the display
				// format.
				Set(0,new string[]{"CONF_VIDEO_OUT_STANDARD"});
				Set(Value,new string[]{"CONF_VIDEO_OUT_DISPLAY_FORMAT"});
			}
			Enable(false,new string[]{"$buttonset"});
			// Both parameters are saved in one call whichever branch ran, and then the PAGE is
			// reloaded.
			Save(new string[]{"CONF_VIDEO_OUT_STANDARD","CONF_VIDEO_OUT_DISPLAY_FORMAT"});
			Reload(new string[]{"PAGE"});
			/*OnGuiActionEnd:*/
		}

		//HK_C482173AD42599312B5B2234645A828F574F07A9__CLASS(CONF_TEMPLATE)
		//HK_C482173AD42599312B5B2234645A828F574F07A9__DECL()
		//HK_C482173AD42599312B5B2234645A828F574F07A9__METHOD(FwTemplate::userMode::vstandard::lenswizard::OnGuiAction|HK_C482173AD42599312B5B2234645A828F574F07A9__OnGuiAction)
		private void HK_C482173AD42599312B5B2234645A828F574F07A9__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			ushort[] ids = new ushort[]	{ 56, 58 };
			// When AllDeviceTypeIDsMatch accepts the IDs 56 and 58, lenswizard.htm is opened;
			// otherwise backfocus.htm is opened. Both pages are opened relative to
			// $device_http_url.
			if(AllDeviceTypeIDsMatch(ids))
			{
				OpenInBrowser(GetSysVal("$device_http_url"),"lenswizard.htm");
			}
			else
			{
				OpenInBrowser(GetSysVal("$device_http_url"),"backfocus.htm");
			}
			/*OnGuiActionEnd:*/
		}

		//HK_37FD9A04149BA5485D7C193EEE6D10B93137EC65__CLASS(CONF_TEMPLATE)
		//HK_37FD9A04149BA5485D7C193EEE6D10B93137EC65__DECL()
		//HK_37FD9A04149BA5485D7C193EEE6D10B93137EC65__METHOD(FwTemplate::userMode::vstandard::resetall::OnGuiAction|HK_37FD9A04149BA5485D7C193EEE6D10B93137EC65__OnGuiAction)
		private void HK_37FD9A04149BA5485D7C193EEE6D10B93137EC65__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			DialogResult result;
			// Only Yes sends true to rcpp:093D0031n0, and unlike the scene reset handler, no
			// reload follows.
			if((result = ShowDialog("MessageBox",tr("Do you really want to reset all camera settings?"),tr("Warning"),"YesNo","Warning")) == DialogResult.Yes)
			{
				SendVal(true,"rcpp:093D0031n0");
			}
			/*OnGuiActionEnd:*/
		}

		//HK_61D4B354C20FDFC32907A05560696596CA3A59A3__CLASS(CONF_TEMPLATE)
		//HK_61D4B354C20FDFC32907A05560696596CA3A59A3__DECL()
		//HK_61D4B354C20FDFC32907A05560696596CA3A59A3__METHOD(FwTemplate::userMode::videocoder::conv::stream1::OnValuesReceived|HK_61D4B354C20FDFC32907A05560696596CA3A59A3__OnValuesReceived)
		private void HK_61D4B354C20FDFC32907A05560696596CA3A59A3__OnValuesReceived()
		{
			/*OnValuesReceivedStart:*/
			if(!MultipleValue("ACTIVE_PROFILE_STREAM_1_VC"))
			{
				// The multiple check is made on ACTIVE_PROFILE_STREAM_1_VC, but the value copied
				// into the sibling node's preset selector comes from ACTIVE_PROFILE_STREAM_1.
				Set(Get("ACTIVE_PROFILE_STREAM_1"),new string[]{"../MPEG_4_ENCODER_PROFILE_CONF_AUTODETECT/MPEG4_ENCODER_PRESET"});
			}
			else
			{
				SetMultipleValue(new string[]{"../MPEG_4_ENCODER_PROFILE_CONF_AUTODETECT/MPEG4_ENCODER_PRESET"});
			}
			/*OnValuesReceivedEnd:*/
		}

		//HK_26EDF402D155E894F95B02098DE5E98585F215A1__CLASS(CONF_TEMPLATE)
		//HK_26EDF402D155E894F95B02098DE5E98585F215A1__DECL()
		//HK_26EDF402D155E894F95B02098DE5E98585F215A1__METHOD(FwTemplate::userMode::videocoder::conv::stream1::OnSave|HK_26EDF402D155E894F95B02098DE5E98585F215A1__OnSave)
		private void HK_26EDF402D155E894F95B02098DE5E98585F215A1__OnSave()
		{
			/*OnSaveStart:*/
			if(ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_AUTODETECT","EncoderChanged")))
			{
				// When the sibling's EncoderChanged returns true, the changed flags of both stream
				// profile controls are cleared. The preset handler's OnValuesSended saves controls
				// with the same names after encoder values are sent, when its own EncoderChanged
				// is true.
				SetChanged(false,new string[]{"ACTIVE_PROFILE_STREAM_1_VC","ACTIVE_PROFILE_STREAM_2_VC"});
			}
			/*OnSaveEnd:*/
		}

		//HK_AB75280E92A97112DB491141CD66FB895A1F4525__CLASS(CONF_TEMPLATE)
		//HK_AB75280E92A97112DB491141CD66FB895A1F4525__DECL()
		//HK_AB75280E92A97112DB491141CD66FB895A1F4525__METHOD(FwTemplate::userMode::videocoder::conv::stream1::SetControlValuesOnReceived|HK_AB75280E92A97112DB491141CD66FB895A1F4525__SetControlValuesOnReceived)
		private void HK_AB75280E92A97112DB491141CD66FB895A1F4525__SetControlValuesOnReceived(string mpeg4namecollection, string streamctrl, string mpeg4curpar)
		{
			/*OnParameterMethodStart:*/
			SetValueMap(Get(mpeg4namecollection,"viom_s1_value"),new string[]{streamctrl});
			// Both streams use this helper through ExecMethod: streamctrl is the control to fill
			// and mpeg4curpar is the parameter to read. Choices always come from the viom_s1_value
			// key of the name collection, for stream 2 as well. A multiple mpeg4curpar marks
			// streamctrl as multiple; otherwise its value is copied across.
			if(MultipleValue(mpeg4curpar))
			{
				SetMultipleValue(new string[]{streamctrl});
			}
			else
			{
				Set(Get(mpeg4curpar),new string[]{streamctrl});
			}
				/*OnParameterMethodEnd:*/
		}

		//HK_762A87AF23AE091ABAE84E60114C0691D0C07DEC__CLASS(CONF_TEMPLATE)
		//HK_762A87AF23AE091ABAE84E60114C0691D0C07DEC__DECL()
		//HK_762A87AF23AE091ABAE84E60114C0691D0C07DEC__METHOD(FwTemplate::userMode::videocoder::conv::stream1::SetControlValuesOnGuiAction|HK_762A87AF23AE091ABAE84E60114C0691D0C07DEC__SetControlValuesOnGuiAction)
		private void HK_762A87AF23AE091ABAE84E60114C0691D0C07DEC__SetControlValuesOnGuiAction(int actprofstream, string streamctrl, string mpeg4curpar)
		{
			/*OnParameterMethodStart:*/
			Set(actprofstream,new string[]{"../MPEG_4_ENCODER_PROFILE_CONF_AUTODETECT/MPEG4_ENCODER_PRESET"});
			// This is the reverse of SetControlValuesOnReceived. The stream handlers pass
			// actprofstream as GetInt(CID), and it selects the preset in the sibling node. Then
			// $buttonset is enabled, and the edited control's value is copied into mpeg4curpar and
			// flagged changed.
			Enable(true,new string[]{"$buttonset"});
			Set(Get(streamctrl),new string[]{mpeg4curpar});
			SetChanged(true,new string[]{mpeg4curpar});
				/*OnParameterMethodEnd:*/
		}

		//HK_74DC7A56EDD52320936B62CE7DA671B8F96F49F4__CLASS(CONF_TEMPLATE)
		//HK_74DC7A56EDD52320936B62CE7DA671B8F96F49F4__DECL()
		//HK_74DC7A56EDD52320936B62CE7DA671B8F96F49F4__METHOD(FwTemplate::userMode::videocoder::conv::stream1::SetCoderVideoOperationModeValueMap|HK_74DC7A56EDD52320936B62CE7DA671B8F96F49F4__SetCoderVideoOperationModeValueMap)
		private void HK_74DC7A56EDD52320936B62CE7DA671B8F96F49F4__SetCoderVideoOperationModeValueMap(string scrcid)
		{
			/*OnParameterMethodStart:*/
			int v;
			bool vb;
			// H.264 is offered only when bit 7 of APP_OPTION's byte at index -1 is clear. If
			// MultipleBits reports that bit as multiple, only MPEG-4 SH++ is offered, the same as
			// when the bit is set.
			if(vb = MultipleBits("APP_OPTION",-1,7,1))
			{
				SetValueMap("1=MPEG-4 SH++",new string[]{scrcid});
			}
			else
			{
				v = ConvertToInt32(GetByte("APP_OPTION",-1));
				if(vb = BitSet(v,7))
				{
					SetValueMap("1=MPEG-4 SH++",new string[]{scrcid});
				}
				else
				{
					SetValueMap("1=MPEG-4 SH++|2=H.264",new string[]{scrcid});
				}
			}
				/*OnParameterMethodEnd:*/
		}

		//HK_E84A1E40E5790F9983BEDA1256676CE7A88C751B__CLASS(CONF_TEMPLATE)
		//HK_E84A1E40E5790F9983BEDA1256676CE7A88C751B__DECL()
		//HK_E84A1E40E5790F9983BEDA1256676CE7A88C751B__METHOD(FwTemplate::userMode::videocoder::conv::stream1::OnValuesReceived|HK_E84A1E40E5790F9983BEDA1256676CE7A88C751B__OnValuesReceived)
		private void HK_E84A1E40E5790F9983BEDA1256676CE7A88C751B__OnValuesReceived()
		{
			/*OnValuesReceivedStart:*/
			ExecMethod("","SetControlValuesOnReceived",new object[]{"CONF_MPEG4_NAME__COLLECTION","ACTIVE_PROFILE_STREAM_1","ACTIVE_PROFILE_STREAM_1_VC"});
			/*OnValuesReceivedEnd:*/
		}

		//HK_7A0A4D6F4DC29F2D41E3E77F515F8BDDD955BBE0__CLASS(CONF_TEMPLATE)
		//HK_7A0A4D6F4DC29F2D41E3E77F515F8BDDD955BBE0__DECL()
		//HK_7A0A4D6F4DC29F2D41E3E77F515F8BDDD955BBE0__METHOD(FwTemplate::userMode::videocoder::conv::stream1::OnGuiAction|HK_7A0A4D6F4DC29F2D41E3E77F515F8BDDD955BBE0__OnGuiAction)
		private void HK_7A0A4D6F4DC29F2D41E3E77F515F8BDDD955BBE0__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			ExecMethod("","SetControlValuesOnGuiAction",new object[]{GetInt(CID),"ACTIVE_PROFILE_STREAM_1","ACTIVE_PROFILE_STREAM_1_VC"});
			/*OnGuiActionEnd:*/
		}

		//HK_97519E9B616557C82765C671E38B1B7463B0D161__CLASS(CONF_TEMPLATE)
		//HK_97519E9B616557C82765C671E38B1B7463B0D161__DECL()
		//HK_97519E9B616557C82765C671E38B1B7463B0D161__METHOD(FwTemplate::userMode::videocoder::conv::vom1::OnValuesReceived|HK_97519E9B616557C82765C671E38B1B7463B0D161__OnValuesReceived)
		private void HK_97519E9B616557C82765C671E38B1B7463B0D161__OnValuesReceived()
		{
			/*OnValuesReceivedStart:*/
			ExecMethod("","SetCoderVideoOperationModeValueMap",new object[]{"CTRL_CODER_VIDEO_OPERATION_MODE_S1"});
			// SetCoderVideoOperationModeValueMap fills the map of
			// CTRL_CODER_VIDEO_OPERATION_MODE_S1 before its value is set. The node's own CID
			// decides whether that control is marked multiple or given Value.
			if(MultipleValue(CID))
			{
				SetMultipleValue(new string[]{"CTRL_CODER_VIDEO_OPERATION_MODE_S1"});
			}
			else
			{
				Set(Value,new string[]{"CTRL_CODER_VIDEO_OPERATION_MODE_S1"});
			}
			/*OnValuesReceivedEnd:*/
		}

		//HK_885965E6ED6F9B0DB4664F6D54B765E236736CBB__CLASS(CONF_TEMPLATE)
		//HK_885965E6ED6F9B0DB4664F6D54B765E236736CBB__DECL()
		//HK_885965E6ED6F9B0DB4664F6D54B765E236736CBB__METHOD(FwTemplate::userMode::videocoder::conv::vom1::OnGuiAction|HK_885965E6ED6F9B0DB4664F6D54B765E236736CBB__OnGuiAction)
		private void HK_885965E6ED6F9B0DB4664F6D54B765E236736CBB__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			SetChanged(false,new string[]{CID});
			// The node's own changed flag is cleared and the choice is moved to
			// CODER_VIDEO_OPERATION_MODE_S1, which lacks the CTRL_ prefix used when values are
			// received, and that parameter is flagged changed in its place.
			Set(Value,new string[]{"CODER_VIDEO_OPERATION_MODE_S1"});
			SetChanged(true,new string[]{"CODER_VIDEO_OPERATION_MODE_S1"});
			Enable(true,new string[]{"$buttonset"});
			/*OnGuiActionEnd:*/
		}

		//HK_C7E3164BB12DAE67302A8009F7AB80A95C2EF374__CLASS(CONF_TEMPLATE)
		//HK_C7E3164BB12DAE67302A8009F7AB80A95C2EF374__DECL()
		//HK_C7E3164BB12DAE67302A8009F7AB80A95C2EF374__METHOD(FwTemplate::userMode::videocoder::conv::stream2::OnValuesReceived|HK_C7E3164BB12DAE67302A8009F7AB80A95C2EF374__OnValuesReceived)
		private void HK_C7E3164BB12DAE67302A8009F7AB80A95C2EF374__OnValuesReceived()
		{
			/*OnValuesReceivedStart:*/
			ExecMethod("../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT","SetControlValuesOnReceived",new object[]{"CONF_MPEG4_NAME__COLLECTION","ACTIVE_PROFILE_STREAM_2","ACTIVE_PROFILE_STREAM_2_VC"});
			/*OnValuesReceivedEnd:*/
		}

		//HK_BDC333584B2F5E9D89CAB03BAAF1A8AC0E770074__CLASS(CONF_TEMPLATE)
		//HK_BDC333584B2F5E9D89CAB03BAAF1A8AC0E770074__DECL()
		//HK_BDC333584B2F5E9D89CAB03BAAF1A8AC0E770074__METHOD(FwTemplate::userMode::videocoder::conv::stream2::OnGuiAction|HK_BDC333584B2F5E9D89CAB03BAAF1A8AC0E770074__OnGuiAction)
		private void HK_BDC333584B2F5E9D89CAB03BAAF1A8AC0E770074__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			ExecMethod("../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT","SetControlValuesOnGuiAction",new object[]{GetInt(CID),"ACTIVE_PROFILE_STREAM_2","ACTIVE_PROFILE_STREAM_2_VC"});
			/*OnGuiActionEnd:*/
		}

		//HK_7F427349A796E0DB3F73095E892EDDECEA165746__CLASS(CONF_TEMPLATE)
		//HK_7F427349A796E0DB3F73095E892EDDECEA165746__DECL()
		//HK_7F427349A796E0DB3F73095E892EDDECEA165746__METHOD(FwTemplate::userMode::videocoder::conv::vom2::OnValuesReceived|HK_7F427349A796E0DB3F73095E892EDDECEA165746__OnValuesReceived)
		private void HK_7F427349A796E0DB3F73095E892EDDECEA165746__OnValuesReceived()
		{
			/*OnValuesReceivedStart:*/
			ExecMethod("../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT","SetCoderVideoOperationModeValueMap",new object[]{"CTRL_CODER_VIDEO_OPERATION_MODE_S2"});
			// Works like the stream 1 handler, except that the helper runs on the
			// ../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT node and fills the S2 control.
			if(MultipleValue(CID))
			{
				SetMultipleValue(new string[]{"CTRL_CODER_VIDEO_OPERATION_MODE_S2"});
			}
			else
			{
				Set(Value,new string[]{"CTRL_CODER_VIDEO_OPERATION_MODE_S2"});
			}
			/*OnValuesReceivedEnd:*/
		}

		//HK_E15356C0635884290D7F5DF7EEAD3D6F4EB6911D__CLASS(CONF_TEMPLATE)
		//HK_E15356C0635884290D7F5DF7EEAD3D6F4EB6911D__DECL()
		//HK_E15356C0635884290D7F5DF7EEAD3D6F4EB6911D__METHOD(FwTemplate::userMode::videocoder::conv::vom2::OnGuiAction|HK_E15356C0635884290D7F5DF7EEAD3D6F4EB6911D__OnGuiAction)
		private void HK_E15356C0635884290D7F5DF7EEAD3D6F4EB6911D__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			SetChanged(false,new string[]{CID});
			// Stream 2 mirror of the stream 1 handler: the changed flag moves from CID to
			// CODER_VIDEO_OPERATION_MODE_S2.
			Set(Value,new string[]{"CODER_VIDEO_OPERATION_MODE_S2"});
			SetChanged(true,new string[]{"CODER_VIDEO_OPERATION_MODE_S2"});
			Enable(true,new string[]{"$buttonset"});
			/*OnGuiActionEnd:*/
		}

		//HK_DB3CDBAB73C4CB9F7848FD35801756B4E2036D18__CLASS(CONF_TEMPLATE)
		//HK_DB3CDBAB73C4CB9F7848FD35801756B4E2036D18__DECL()
		//HK_DB3CDBAB73C4CB9F7848FD35801756B4E2036D18__METHOD(FwTemplate::userMode::videocoder::conv::preset::OnValuesReceived|HK_DB3CDBAB73C4CB9F7848FD35801756B4E2036D18__OnValuesReceived)
		private void HK_DB3CDBAB73C4CB9F7848FD35801756B4E2036D18__OnValuesReceived()
		{
			/*OnValuesReceivedStart:*/
			SetValueMap(Get("../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT/CONF_MPEG4_NAME__COLLECTION","viom_s1_kp_value"),new string[]{"MPEG4_ENCODER_PRESET"});
			/*OnValuesReceivedEnd:*/
		}

		//HK_FCE7EBBD379A96C7468A476459160FDD29C24E24__CLASS(CONF_TEMPLATE)
		//HK_FCE7EBBD379A96C7468A476459160FDD29C24E24__DECL()
		//HK_FCE7EBBD379A96C7468A476459160FDD29C24E24__METHOD(FwTemplate::userMode::videocoder::conv::preset::OnValuesSended|HK_FCE7EBBD379A96C7468A476459160FDD29C24E24__OnValuesSended)
		private void HK_FCE7EBBD379A96C7468A476459160FDD29C24E24__OnValuesSended()
		{
			/*OnValuesSendedStart:*/
			if(ConvertToBool(ExecMethod("EncoderChanged")))
			{
				// Runs after values are sent. If EncoderChanged, called by name, reports that any
				// of its eight encoder parameters changed, both stream profile controls of the
				// SEL_AUTODETECT sibling are saved too.
				Save(new string[]{"../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT/ACTIVE_PROFILE_STREAM_1_VC","../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT/ACTIVE_PROFILE_STREAM_2_VC"});
			}
			/*OnValuesSendedEnd:*/
		}

		//HK_40DEA9FB40B677062F080EFBBDB332C509BD62AF__CLASS(CONF_TEMPLATE)
		//HK_40DEA9FB40B677062F080EFBBDB332C509BD62AF__DECL()
		//HK_40DEA9FB40B677062F080EFBBDB332C509BD62AF__METHOD(FwTemplate::userMode::videocoder::conv::preset::EncoderChanged|HK_40DEA9FB40B677062F080EFBBDB332C509BD62AF__EncoderChanged)
		private bool HK_40DEA9FB40B677062F080EFBBDB332C509BD62AF__EncoderChanged()
		{
			/*OnParameterMethodStart:*/
			return Changed("CONF_MPEG4_NAME","CONF_MPEG4_BANDWIDTH_KBPS","CONF_MPEG4_BANDWIDTH_KBPS_SOFT_LIMIT","CONF_MPEG4_AVC_DEBLOCKING_ENABLE","CONF_VIDEO_QUALITY",
										   "CONF_MPEG4_INTRA_FRAME_DISTANCE","CONF_MPEG4_FRAME_SKIP_RATIO","CONF_MPEG4_RESOLUTION");
				/*OnParameterMethodEnd:*/
		}

		//HK_0768C8B792F02C116F9F38AEDAEB79E9D7F7540E__CLASS(CONF_TEMPLATE)
		//HK_0768C8B792F02C116F9F38AEDAEB79E9D7F7540E__DECL()
		//HK_0768C8B792F02C116F9F38AEDAEB79E9D7F7540E__METHOD(FwTemplate::userMode::videocoder::conv::preset::reset::OnGuiAction|HK_0768C8B792F02C116F9F38AEDAEB79E9D7F7540E__OnGuiAction)
		private void HK_0768C8B792F02C116F9F38AEDAEB79E9D7F7540E__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			Set(true,new string[]{"CONF_MPEG4_DEFAULTS"});
			// CONF_MPEG4_DEFAULTS is set true and saved in the same Save call as both stream
			// profile controls of the sibling node.
			Save(new string[]{"CONF_MPEG4_DEFAULTS","../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT/ACTIVE_PROFILE_STREAM_1_VC","../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT/ACTIVE_PROFILE_STREAM_2_VC"});
			/*OnGuiActionEnd:*/
		}

		//HK_2E3995D426919F3F38D901CE233AFEC32BDA38FE__CLASS(CONF_TEMPLATE)
		//HK_2E3995D426919F3F38D901CE233AFEC32BDA38FE__DECL()
		//HK_2E3995D426919F3F38D901CE233AFEC32BDA38FE__METHOD(FwTemplate::user::algo::scenes::reset_scene::OnGuiAction|HK_2E3995D426919F3F38D901CE233AFEC32BDA38FE__OnGuiAction)
		private void HK_2E3995D426919F3F38D901CE233AFEC32BDA38FE__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			DialogResult result;
			// Only on Yes is one bicom command sent, after which the whole PAGE reloads.
			if((result = ShowDialog("MessageBox",tr("Do you want to set the settings of the current scene mode to their default values?"),tr("Question"),"YesNo","Question")) == DialogResult.Yes)
			{
				Send(new string[]{"bicom:0004020080us"});
				Reload(new string[]{"PAGE"});
			}
			/*OnGuiActionEnd:*/
		}

		//HK_3EB8CAD3BAB96E4B221B005977FFA2061FA17A2D__CLASS(CONF_TEMPLATE)
		//HK_3EB8CAD3BAB96E4B221B005977FFA2061FA17A2D__DECL()
		//HK_3EB8CAD3BAB96E4B221B005977FFA2061FA17A2D__METHOD(FwTemplate::user::algo::exposure::shuttertime::default::mode::OnGuiAction|HK_3EB8CAD3BAB96E4B221B005977FFA2061FA17A2D__OnGuiAction)
		private void HK_3EB8CAD3BAB96E4B221B005977FFA2061FA17A2D__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			Save(new string[]{"Mode"});
			// Saving Mode is followed by a reload that includes SHUTTER_SPEED and SHUTTER_AUTO,
			// which the timevalue handler below reads to fill DefaultShutterTime.
			Reload(new string[]{"SHUTTER_SPEED","SHUTTER_AUTO","Mode","DefaultShutterTime", "Sensitivity"});
			/*OnGuiActionEnd:*/
		}

		//HK_D7C0D035E154101B8435EA9B0921AC188D39BFF6__CLASS(CONF_TEMPLATE)
		//HK_D7C0D035E154101B8435EA9B0921AC188D39BFF6__DECL()
		//HK_D7C0D035E154101B8435EA9B0921AC188D39BFF6__METHOD(FwTemplate::user::algo::exposure::shuttertime::default::timevalue::OnValuesReceived|HK_D7C0D035E154101B8435EA9B0921AC188D39BFF6__OnValuesReceived)
		private void HK_D7C0D035E154101B8435EA9B0921AC188D39BFF6__OnValuesReceived()
		{
			/*OnValuesReceivedStart:*/
			bool b;
			// A Value of 0 shows the fixed shutter from SHUTTER_SPEED with Sensitivity disabled. A
			// Value of 1 enables both controls and shows SHUTTER_AUTO. A Value of 2 disables both
			// but still shows SHUTTER_AUTO. Any other Value changes nothing.
			if(b = ConvertToInt32(Value) == 0)
			{
				Enable(true, new string[]{"DefaultShutterTime"});
				Enable(false, new string[]{"Sensitivity"});
				SetLabel(tr("Fixed shutter"), "DefaultShutterTime");
				// The map turns a shutter value into an index: a SHUTTER_SPEED of 250 gives 2,
				// while 50 and 60 both give 0, and 100 and 120 both give 1.
				Set(GetFromValueMap(Get("SHUTTER_SPEED"),"50=0|60=0|100=1|120=1|250=2|500=3|1000=4|2000=5|5000=6|10000=7"), new string[]{"DefaultShutterTime"});
			}
			else if(b = ConvertToInt32(Value) == 1)
			{
				Enable(true, new string[]{"DefaultShutterTime"});
				Enable(true, new string[]{"Sensitivity"});
				SetLabel(tr("Default shutter"), "DefaultShutterTime");
				Set(GetFromValueMap(Get("SHUTTER_AUTO"),"50=0|60=0|100=1|120=1|250=2|500=3|1000=4|2000=5|5000=6|10000=7"), new string[]{"DefaultShutterTime"});
			}
			else if(b = ConvertToInt32(Value) == 2)
			{
				Enable(false, new string[]{"DefaultShutterTime"});
				Enable(false, new string[]{"Sensitivity"});
				SetLabel(tr("Default shutter"), "DefaultShutterTime");
				Set(GetFromValueMap(Get("SHUTTER_AUTO"),"50=0|60=0|100=1|120=1|250=2|500=3|1000=4|2000=5|5000=6|10000=7"), new string[]{"DefaultShutterTime"});
			}
			/*OnValuesReceivedEnd:*/
		}

		//HK_1B9A3EAD1E8E1A34A33C18C385B6E811D86F6D4E__CLASS(CONF_TEMPLATE)
		//HK_1B9A3EAD1E8E1A34A33C18C385B6E811D86F6D4E__DECL()
		//HK_1B9A3EAD1E8E1A34A33C18C385B6E811D86F6D4E__METHOD(FwTemplate::user::algo::exposure::shuttertime::default::saveddefaultshuttertime::OnGuiAction|HK_1B9A3EAD1E8E1A34A33C18C385B6E811D86F6D4E__OnGuiAction)
		private void HK_1B9A3EAD1E8E1A34A33C18C385B6E811D86F6D4E__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			bool b = false;
			SetChanged(false, new string[]{"DefaultShutterTime"});
			// The changed flag is cleared, and the index is written back through the reverse map,
			// where 0 gives 50 and 1 gives 100, so a received 60 or 120 is saved as 50 or 100.
			// Mode 0 writes SHUTTER_SPEED, and every other Mode, including 2, writes SHUTTER_AUTO.
			if(b = ConvertToInt32(Get("Mode")) == 0)
			{
				Set(GetFromValueMap(Get("DefaultShutterTime"),"0=50|1=100|2=250|3=500|4=1000|5=2000|6=5000|7=10000"), new string[]{"SHUTTER_SPEED"});
				Save(new string[]{"SHUTTER_SPEED"});
			}
			else
			{
				Set(GetFromValueMap(Get("DefaultShutterTime"),"0=50|1=100|2=250|3=500|4=1000|5=2000|6=5000|7=10000"), new string[]{"SHUTTER_AUTO"});
				Save(new string[]{"SHUTTER_AUTO"});
			}
			/*OnGuiActionEnd:*/
		}

		//HK_515EC34C098CB7C8B84199C353F49D5D75954B0F__CLASS(CONF_TEMPLATE)
		//HK_515EC34C098CB7C8B84199C353F49D5D75954B0F__DECL()
		//HK_515EC34C098CB7C8B84199C353F49D5D75954B0F__METHOD(FwTemplate::user::algo::exposure::sensitivity::default::mode::OnGuiAction|HK_515EC34C098CB7C8B84199C353F49D5D75954B0F__OnGuiAction)
		private void HK_515EC34C098CB7C8B84199C353F49D5D75954B0F__OnGuiAction()
		{
			/*OnGuiActionStart:*/
			Save(new string[]{"Sensitivity"});
			/*OnGuiActionEnd:*/
		}
	}
}
