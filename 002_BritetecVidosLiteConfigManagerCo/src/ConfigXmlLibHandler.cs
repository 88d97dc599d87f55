using System;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;


namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib {
	// ##BEGIN: DEFINITION======================================================
	// class ConfigXmlLib {
	// 	.. EVENT METHODS    ...Raised by the ConfigManager, or the GUI objects.
	// 	.. CONTROL METHODS  ...Raised when the control value is set, changed, received or formated.
	// 	.. CLICK METHODS    ...Raised when a button or a link is clicked.
	// 	.. METHODS          ...Are called from event, control or click methods.
	// 	.. EVENT CALLBACKS  ...Are called by the event manager on certain conditions.
	// 	.. COMM CALLBACKS   ...As Event Callbacks but only called in communication procedures.
	// 	.. METHOD CALLBACKS ...Are called by methods on certain conditions.
	// 	.. PROPERTIES       ...Implement access to the specified node. Includes getter and setter, the return value is validated against null.
	// 	.. FUNCTIONS        ...
	// }
	// ##END: DEFINITION========================================================
	
	
	public partial class ConfigXmlLib : ConfigXmlLibBase {
		
		///
		///Affected elements: /Image/Color/Brightness, /Image/Color/Contrast, /Image/Color/Saturation
		///
	#region    ##### CONTROL METHOD: OnGuiAction ("3E8944B8DA6990A47525FB38CECFB4D015E791C5")
		private void HK_3E8944B8DA6990A47525FB38CECFB4D015E791C5__OnGuiAction() { //set Brightness=128, Contrast=128, Saturation=128 and save
			Set(128, "Brightness", "Contrast", "Saturation");
			Save("Brightness", "Contrast", "Saturation");
			Reload("/Image/Color");
		}
	#endregion ##### CONTROL METHOD: OnGuiAction ("3E8944B8DA6990A47525FB38CECFB4D015E791C5")
		
	#region    ##### CONTROL METHOD: OnGuiAction ("9A24BD2D88BF0DDD14438F6ED8CD86C536C0C668")
		private void HK_9A24BD2D88BF0DDD14438F6ED8CD86C536C0C668__OnGuiAction() { //save the current control
			Save(CID);
		}
	#endregion ##### CONTROL METHOD: OnGuiAction ("9A24BD2D88BF0DDD14438F6ED8CD86C536C0C668")
		
		///
		///Affected elements: /Video/Encoder/CONF_MPEG4_DEFAULTS
		///
	#region    ##### CONTROL METHOD: OnGuiAction ("7AB31C278EB3B2A8E24FC21188D87D59E50C0C6E")
		private void HK_7AB31C278EB3B2A8E24FC21188D87D59E50C0C6E__OnGuiAction() { //set default values and save
			Set(true, "CONF_MPEG4_DEFAULTS");
			Save("CONF_MPEG4_DEFAULTS");
		}
	#endregion ##### CONTROL METHOD: OnGuiAction ("7AB31C278EB3B2A8E24FC21188D87D59E50C0C6E")
		
		///
		///Affected elements: /Video/Color/Brightness, /Video/Color/Contrast, /Video/Color/Saturation
		///
	#region    ##### CONTROL METHOD: OnGuiAction ("C6733CDE7A22705582C4E1F0B7E8081BF8072DB6")
		private void HK_C6733CDE7A22705582C4E1F0B7E8081BF8072DB6__OnGuiAction() { //set Brightness=127, Contrast=127, Saturation=127 and save
			Set(127, "Contrast", "Saturation", "Brightness");
			Save("Contrast", "Saturation", "Brightness");
			Reload("");
		}
	#endregion ##### CONTROL METHOD: OnGuiAction ("C6733CDE7A22705582C4E1F0B7E8081BF8072DB6")
		
		///
		///Affected elements: PlaybackCtrl
		///
	#region    ##### CONTROL METHOD: OnValuesReceived ("C0D191E78A608CAE1119E8DCAB77ADB43D03F269")
		private void HK_C0D191E78A608CAE1119E8DCAB77ADB43D03F269__OnValuesReceived() { 
			if(MultipleValue(CID)) {
				SetMultipleValue("PlaybackCtrl");
			}
			else {
				Set(GetBitFromIntValue(CID, 0), "PlaybackCtrl");
			}
		}
	#endregion ##### CONTROL METHOD: OnValuesReceived ("C0D191E78A608CAE1119E8DCAB77ADB43D03F269")
		
		///
		///Affected elements: CONF_KBD_CONFIG_CAMERA1
		///
	#region    ##### CONTROL METHOD: OnValuesReceived ("C6FF9164F6F745FF95B6258A80CECB46FFC39305")
		private void HK_C6FF9164F6F745FF95B6258A80CECB46FFC39305__OnValuesReceived() {
			if(MultipleValue(CID))
			    return;
			if(Value != "0.0.0.0") {
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", new object[] {Value,"CONF_KBD_CONFIG_CAMERA1","cm:CONF_KBD_CONFIG_CAMERA1:Line","cm:CONF_KBD_CONFIG_CAMERA1:Stream","cm:CONF_KBD_CONFIG_CAMERA1:Preset"});
			}
		}
	#endregion ##### CONTROL METHOD: OnValuesReceived ("C6FF9164F6F745FF95B6258A80CECB46FFC39305")
		
		///
		///Affected elements: CONF_KBD_CONFIG_CAMERA1
		///
	#region    ##### CONTROL METHOD: OnGuiAction ("5FAF3B3A656B623AAC7DB0E59E312AC1890F2F54")
		private void HK_5FAF3B3A656B623AAC7DB0E59E312AC1890F2F54__OnGuiAction() {
	ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", 
		new object[] {this.Value,"CONF_KBD_CONFIG_CAMERA1","cm:CONF_KBD_CONFIG_CAMERA1:Line","cm:CONF_KBD_CONFIG_CAMERA1:Stream","cm:CONF_KBD_CONFIG_CAMERA1:Preset"});
		}
	#endregion ##### CONTROL METHOD: OnGuiAction ("5FAF3B3A656B623AAC7DB0E59E312AC1890F2F54")
		
		///
		///Affected elements: CONF_KBD_CONFIG_CAMERA2
		///
	#region    ##### CONTROL METHOD: OnValuesReceived ("F907DF216C08AE2D5000F08883D8317ADD805E8E")
		private void HK_F907DF216C08AE2D5000F08883D8317ADD805E8E__OnValuesReceived() {
			if(MultipleValue(CID))
			    return;
			if(Value != "0.0.0.0") {
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", new object[] {Value,"CONF_KBD_CONFIG_CAMERA2","cm:CONF_KBD_CONFIG_CAMERA2:Line","cm:CONF_KBD_CONFIG_CAMERA2:Stream","cm:CONF_KBD_CONFIG_CAMERA2:Preset"});
			}
		}
	#endregion ##### CONTROL METHOD: OnValuesReceived ("F907DF216C08AE2D5000F08883D8317ADD805E8E")
		
		///
		///Affected elements: CONF_KBD_CONFIG_CAMERA2
		///
	#region    ##### CONTROL METHOD: OnGuiAction ("A8D06863EE0888D4A2170B6B425357CF2ACBAD7B")
		private void HK_A8D06863EE0888D4A2170B6B425357CF2ACBAD7B__OnGuiAction() {
	ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", 
		new object[] {this.Value,"CONF_KBD_CONFIG_CAMERA2","cm:CONF_KBD_CONFIG_CAMERA2:Line","cm:CONF_KBD_CONFIG_CAMERA2:Stream","cm:CONF_KBD_CONFIG_CAMERA2:Preset"});
		}
	#endregion ##### CONTROL METHOD: OnGuiAction ("A8D06863EE0888D4A2170B6B425357CF2ACBAD7B")
		
		///
		///Affected elements: CONF_KBD_CONFIG_CAMERA3
		///
	#region    ##### CONTROL METHOD: OnValuesReceived ("7A1575E2E9E61E7C3F06E8DED56984465C9FC2E4")
		private void HK_7A1575E2E9E61E7C3F06E8DED56984465C9FC2E4__OnValuesReceived() {
			if(MultipleValue(CID))
			    return;
			if(Value != "0.0.0.0") {
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", new object[] {Value,"CONF_KBD_CONFIG_CAMERA3","cm:CONF_KBD_CONFIG_CAMERA3:Line","cm:CONF_KBD_CONFIG_CAMERA3:Stream","cm:CONF_KBD_CONFIG_CAMERA3:Preset"});
			}
		}
	#endregion ##### CONTROL METHOD: OnValuesReceived ("7A1575E2E9E61E7C3F06E8DED56984465C9FC2E4")
		
		///
		///Affected elements: CONF_KBD_CONFIG_CAMERA3
		///
	#region    ##### CONTROL METHOD: OnGuiAction ("249B2140CAF0BFD9063570468AA0C4918841175C")
		private void HK_249B2140CAF0BFD9063570468AA0C4918841175C__OnGuiAction() {
	ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", 
		new object[] {this.Value,"CONF_KBD_CONFIG_CAMERA3","cm:CONF_KBD_CONFIG_CAMERA3:Line","cm:CONF_KBD_CONFIG_CAMERA3:Stream","cm:CONF_KBD_CONFIG_CAMERA3:Preset"});
		}
	#endregion ##### CONTROL METHOD: OnGuiAction ("249B2140CAF0BFD9063570468AA0C4918841175C")
		////BEGIN: PORTABLE METHOD CALLBACKS==============================================
		
		///---------------------------------------------------------------------------
	#region    ##### METHOD CALLBACK: EncoderChanged ("41974912F9FFF938648E668D3A28323DE43E9821")
		private bool HK_41974912F9FFF938648E668D3A28323DE43E9821__EncoderChanged() { 
			return Changed("CONF_MPEG4_NAME", "CONF_MPEG4_BANDWIDTH_KBPS", "CONF_MPEG4_I_FRAME_QUANT", "CONF_MPEG4_P_FRAME_QUANT", "CONF_MPEG4_INTRA_FRAME_DISTANCE", "CONF_MPEG4_FRAME_SKIP_RATIO", "CONF_MPEG4_RESOLUTION", "CONF_MPEG4_FIELD_MODE", "../AudioStream/CONF_AUDIO_G711");
		}
	#endregion ##### METHOD CALLBACK: EncoderChanged ("41974912F9FFF938648E668D3A28323DE43E9821")
		
		///---------------------------------------------------------------------------
	#region    ##### METHOD CALLBACK: EncoderChanged ("F6F1BFD5D92F33449A0D83E2AC128BBBE7164FFE")
		private bool HK_F6F1BFD5D92F33449A0D83E2AC128BBBE7164FFE__EncoderChanged() { 
			return Changed("CONF_MPEG2_NAME", "CONF_MPEG2_BANDWIDTH_KBPS", "CONF_MPEG2_BITRATE_CTRL", "CONF_MPEG2_GOP_STRUCTURE", "CONF_MPEG2_GOP_LENGTH", "CONF_MPEG2_STREAM_FORMAT", "CONF_MPEG2_RESOLUTION");
		}
	#endregion ##### METHOD CALLBACK: EncoderChanged ("F6F1BFD5D92F33449A0D83E2AC128BBBE7164FFE")
		
		///---------------------------------------------------------------------------
	#region    ##### METHOD CALLBACK: DeviceChanged ("5CF5D5CD5016954A55EE3EAF977CABF5959F9452")
		private void HK_5CF5D5CD5016954A55EE3EAF977CABF5959F9452__DeviceChanged(
			string url, string structCtrl, string ctrlLine, string ctrlStream, string ctrlPreset) { 
			
			Int32 input_count, stream_count_not_jpeg, line, stream;
		
			input_count = ConvertToInt32(GetDevVal(url, "videoinputcount"));
			switch (input_count)
			{
			case 0:
				// The device type 'Encoder x/1' has no inputs
				break;
			case 1:
				SetValueMap("1=1", ctrlLine);
				break;
			case 2:
				SetValueMap("1=1|2=2", ctrlLine);
				break;
			case 4:
				SetValueMap("1=1|2=2|3=3|4=4", ctrlLine);
				break;
			case 8:
				SetValueMap("1=1|2=2|3=3|4=4|5=5|6=6|7=7|8=8", ctrlLine);
				break;
			}
			// Check line control
			line = ConvertToInt32(Get(structCtrl, ctrlLine));
			if(line > input_count) {
				Set(1, ctrlLine);
			} else {
				Set(line, ctrlLine);
			}
			// Finally handle enable/disable on GUI
			if (input_count <= 1) {
				Enable(false, ctrlLine);
			} else {
				Enable(true, ctrlLine);
			}
			
			stream_count_not_jpeg = ConvertToInt32(GetDevVal(url, "streamcountnojpeg"));
			switch (stream_count_not_jpeg)
			{
			case 0:
				break;
			case 1:
				SetValueMap("1=1", ctrlStream);
				break;
			case 2:
				SetValueMap("1=1|2=2", ctrlStream);
				break;
			}
			// Check stream control	
			stream = ConvertToInt32(Get(structCtrl, ctrlStream));
			if(stream > stream_count_not_jpeg) {
				Set(1, ctrlStream);
			} else {
				Set(stream, ctrlStream);
			}
			// Finally handle enable/disable on GUI
			if (stream_count_not_jpeg <= 1) {
				Enable(false, ctrlStream);
			} else {
				Enable(true, ctrlStream);
			}

			Enable(false, ctrlPreset);
		}
	#endregion ##### METHOD CALLBACK: DeviceChanged ("5CF5D5CD5016954A55EE3EAF977CABF5959F9452")
		
		
		////END: PORTABLE METHOD CALLBACKS================================================
		////BEGIN: NON-PORTABLE EVENT CALLBACKS===========================================
		//##############################################################################
		//##############################################################################
		//##### Note: All functions below can be used when device platform is part #####
		//#####         of group "vidosLite" or derived from it.               #####
		//##############################################################################
		//##############################################################################
		
	#region    ##### EVENT CALLBACK: OnValuesSaved ("671118B0BDF47B2D3C0CBF81AF4C15E690E1E69C")
		private void HK_671118B0BDF47B2D3C0CBF81AF4C15E690E1E69C__OnValuesSaved() { 
			Reload("PAGE");
		}
	#endregion ##### EVENT CALLBACK: OnValuesSaved ("671118B0BDF47B2D3C0CBF81AF4C15E690E1E69C")
		
	#region    ##### EVENT CALLBACK: OnLoad ("10C1298C44281A5A38D1EDB247816127FED95CB1")
		private void HK_10C1298C44281A5A38D1EDB247816127FED95CB1__OnLoad() {
			for(int i=1; i<=16; i++) {
				string camLine   = "cm:CONF_KBD_CONFIG_CAMERA" + i + ":Line";
				string camStream = "cm:CONF_KBD_CONFIG_CAMERA" + i + ":Stream";
				
				//Fill in the line combo - But this will be overwritten from the device    
				SetValueMap("1=1|2=2|3=3|4=4|5=5|6=6|7=7|8=8", camLine);
				//Fill in the stream combo - But this will be overwritten from the device 
				SetValueMap("1=1|2=2", camStream);
				//Enable the line control
				Enable(true, camLine);
				//Enable the stream control
				Enable(true, camStream);
				//Enable the preset control
				Enable(true, "cm:CONF_KBD_CONFIG_CAMERA" + i + ":Preset");
			}
		}
	#endregion ##### EVENT CALLBACK: OnLoad ("10C1298C44281A5A38D1EDB247816127FED95CB1")
		
	#region    ##### EVENT CALLBACK: OnSave ("ED0046E6D8B8D36F93A5B782139EA6B3B20B1684")
		private void HK_ED0046E6D8B8D36F93A5B782139EA6B3B20B1684__OnSave() {
			// After the settings are saved the list with the encoder streams are
			// checked for changes. If there are any changes the send of the stream
			// convert is executed. This leads to the send feedback, which is
			// handled in ConfigXmlLib_OnValuesSended by a Save() for the profile
			// selection. 
			// The usage of the list may be not very elegant, but it works.
			
			if(ConvertToBool(ExecMethod("../MPEG_2_ENCODER_VJ1000_1_1", "EncoderChanged")))
				SetChanged(false, "ACTIVE_PROFILE_MPEG2");
		}
	#endregion ##### EVENT CALLBACK: OnSave ("ED0046E6D8B8D36F93A5B782139EA6B3B20B1684")
		
	#region    ##### EVENT CALLBACK: OnValuesReceived ("86F4F0435BA57808A219C1B34FE71F147F51EA06")
		private void HK_86F4F0435BA57808A219C1B34FE71F147F51EA06__OnValuesReceived() {
			Set(Value, "../MPEG_2_ENCODER_VJ1000_1_1/MPEG2_ENCODER_PRESET");
		}
	#endregion ##### EVENT CALLBACK: OnValuesReceived ("86F4F0435BA57808A219C1B34FE71F147F51EA06")
		
	#region    ##### EVENT CALLBACK: OnGuiAction ("07FE783BAB534F15C9590945E835931FE207F003")
		private void HK_07FE783BAB534F15C9590945E835931FE207F003__OnGuiAction() { 
			//Set the Preset value in the mpeg2 encoders
			Set(Value, "../MPEG_2_ENCODER_VJ1000_1_1/MPEG2_ENCODER_PRESET");
			Enable(true, "$buttonset");
		}
	#endregion ##### EVENT CALLBACK: OnGuiAction ("07FE783BAB534F15C9590945E835931FE207F003")
		
	#region    ##### EVENT CALLBACK: OnValuesSended ("8B024E87976E1E14812D4B7EDC7F02CA31A8EB2C")
		private void HK_8B024E87976E1E14812D4B7EDC7F02CA31A8EB2C__OnValuesSended() {
			// When the TOTAL_DATA_RATE value was send the check is handled, whether the
			// encoders are changed. If there are any changes a save is executed which
			// will cause a feedback to the ProfileSelection object. This object will
			// then create a conversion list.
			// The Changed() handling is a 'hard way' since the parameter numbers are fixed
			// inside the function and NOT taken from the table. Since the parameter numbers
			// are NOT changed anymore, I think, this part works.
			if(ConvertToBool(ExecMethod("EncoderChanged")))
				Save("../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2");
		}
	#endregion ##### EVENT CALLBACK: OnValuesSended ("8B024E87976E1E14812D4B7EDC7F02CA31A8EB2C")
		
	#region    ##### EVENT CALLBACK: OnGuiAction ("7B53D8DAA9F2F0F14D7696B9139B0B6DDEAC6D5C")
		private void HK_7B53D8DAA9F2F0F14D7696B9139B0B6DDEAC6D5C__OnGuiAction() {
			Set(true, "CONF_MPEG2_DEFAULTS");
			Save("CONF_MPEG2_DEFAULTS", "../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2");
		}
	#endregion ##### EVENT CALLBACK: OnGuiAction ("7B53D8DAA9F2F0F14D7696B9139B0B6DDEAC6D5C")
		
	#region    ##### EVENT CALLBACK: OnSave ("F03B48A07A5588A92E09D149DBE1F0F679F252FA")
		private void HK_F03B48A07A5588A92E09D149DBE1F0F679F252FA__OnSave() {
			// After the settings are saved the list with the encoder streams is
			// checked for changes. If there are any changes the send of the stream
			// convert is executed. This leads to the send feedback, which is
			// handled in ConfigXmlLib_OnValuesSended by a Save() for the profile
			// selection. 
			// The usage of the list may be not very elegant, but it works.
			if(ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_VIP1000_1_1", "EncoderChanged")))
				SetChanged(false, "ENC_1_ACTIVE_PROFILE_STREAM_1", "ENC_1_ACTIVE_PROFILE_STREAM_2");
		}
	#endregion ##### EVENT CALLBACK: OnSave ("F03B48A07A5588A92E09D149DBE1F0F679F252FA")
		
	#region    ##### EVENT CALLBACK: OnValuesReceivedCtrl ("DA0C3E098337C04D0002E7AFE7C9D57893E68289")
		private void HK_DA0C3E098337C04D0002E7AFE7C9D57893E68289__OnValuesReceivedCtrl() {
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIP1000_1_1/MPEG4_ENCODER_PRESET");
		}
	#endregion ##### EVENT CALLBACK: OnValuesReceivedCtrl ("DA0C3E098337C04D0002E7AFE7C9D57893E68289")
		
	#region    ##### EVENT CALLBACK: OnGuiAction ("71121010B231950776B5C4C99AC9EB65542908F2")
		private void HK_71121010B231950776B5C4C99AC9EB65542908F2__OnGuiAction() {
			//Set the Preset value in the mpeg4 encoders
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIP1000_1_1/MPEG4_ENCODER_PRESET");
			Enable(true, "$buttonset");
		}
	#endregion ##### EVENT CALLBACK: OnGuiAction ("71121010B231950776B5C4C99AC9EB65542908F2")
		
	#region    ##### EVENT CALLBACK: OnValuesSended ("69755688B03971F57BA90C6B9F80AFD2C353C467")
		private void HK_69755688B03971F57BA90C6B9F80AFD2C353C467__OnValuesSended() {
			// When the TOTAL_DATA_RATE value was send the check is handled, whether the
			// encoders are changed. If there are any changes a save is executed which
			// will cause a feedback to the ProfileSelection object. This object will
			// then create a conversion list.
			// 
			// The Changed() handling is a 'hard way' since the parameter numbers are fixed
			// inside the function and NOT taken from the table. Since the parameter numbers
			// are NOT changed anymore, I think, this part works.
			if(ConvertToBool(ExecMethod("EncoderChanged")))
				Save("../ProfileSelection/ENC_1_ACTIVE_PROFILE_STREAM_1", 
				     "../ProfileSelection/ENC_1_ACTIVE_PROFILE_STREAM_2");
		}
	#endregion ##### EVENT CALLBACK: OnValuesSended ("69755688B03971F57BA90C6B9F80AFD2C353C467")
		
	#region    ##### EVENT CALLBACK: OnGuiAction ("EC26A2C990DA07425347CAC146AC528C1C1AB182")
		private void HK_EC26A2C990DA07425347CAC146AC528C1C1AB182__OnGuiAction() {
			Set(true, "CONF_MPEG4_DEFAULTS");
			Save("CONF_MPEG4_DEFAULTS", "../ProfileSelection/ENC_1_ACTIVE_PROFILE_STREAM_1", "../ProfileSelection/ENC_1_ACTIVE_PROFILE_STREAM_2");
		}
	#endregion ##### EVENT CALLBACK: OnGuiAction ("EC26A2C990DA07425347CAC146AC528C1C1AB182")
		
	#region    ##### EVENT CALLBACK: OnSave ("5A0858CEFE346923B54C51D2AC373D603B88E4E8")
		private void HK_5A0858CEFE346923B54C51D2AC373D603B88E4E8__OnSave() {
			// After the settings are saved the list with the encoder streams are
			// checked for changes. If there are any changes the send of the stream
			// convert is executed. This leads to the send feedback, which is
			// handled in ConfigXmlLib_OnValuesSended by a Save() for the profile
			// selection. 
			// The usage of the list may be not very elegant, but it works.
			
			if(ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_DINION_GEN4_VIPX1_1_1", "EncoderChanged")))
				SetChanged(false, "ENC_1_ACTIVE_PROFILE_STREAM_1", "ENC_1_ACTIVE_PROFILE_STREAM_2");
		}
	#endregion ##### EVENT CALLBACK: OnSave ("5A0858CEFE346923B54C51D2AC373D603B88E4E8")
		
	#region    ##### EVENT CALLBACK: OnValuesReceived ("928C487F558DD53995068747247FA76A618D1309")
		private void HK_928C487F558DD53995068747247FA76A618D1309__OnValuesReceived() {
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_DINION_GEN4_VIPX1_1_1/MPEG4_ENCODER_PRESET");
		}
	#endregion ##### EVENT CALLBACK: OnValuesReceived ("928C487F558DD53995068747247FA76A618D1309")
		
	#region    ##### EVENT CALLBACK: OnGuiAction ("E996B09E5BA2CD7CFCAD2F8CC6C270088B5D4F99")
		private void HK_E996B09E5BA2CD7CFCAD2F8CC6C270088B5D4F99__OnGuiAction() { 
			//Set the Preset value in the mpeg4 encoders
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_DINION_GEN4_VIPX1_1_1/MPEG4_ENCODER_PRESET");
			Enable(true, "$buttonset");
		}
	#endregion ##### EVENT CALLBACK: OnGuiAction ("E996B09E5BA2CD7CFCAD2F8CC6C270088B5D4F99")
		
	#region    ##### EVENT CALLBACK: OnValuesSended ("B84A0158135507131C378128D05ED5E56FB66539")
		private void HK_B84A0158135507131C378128D05ED5E56FB66539__OnValuesSended() {
			// When the TOTAL_DATA_RATE value was send the check is handled, whether the
			// encoders are changed. If there are any changes a save is executed which
			// will cause a feedback to the ProfileSelection object. This object will
			// then create a conversion list.
			
			// The Changed() handling is a 'hard way' since the parameter numbers are fixed
			// inside the function and NOT taken from the table. Since the parameter numbers
			// are NOT changed anymore, I think, this part works.
			if(ConvertToBool(ExecMethod("EncoderChanged")))
				Save("ENC_1_ACTIVE_PROFILE_STREAM_1", "ENC_1_ACTIVE_PROFILE_STREAM_2");
		}
	#endregion ##### EVENT CALLBACK: OnValuesSended ("B84A0158135507131C378128D05ED5E56FB66539")
		
	#region    ##### EVENT CALLBACK: OnGuiAction ("FF90ED5467F2609C084C931E0208EDBEA6F6CBCC")
		private void HK_FF90ED5467F2609C084C931E0208EDBEA6F6CBCC__OnGuiAction() {
			Set(true, "CONF_MPEG4_DEFAULTS");
			Save("CONF_MPEG4_DEFAULTS", "ENC_1_ACTIVE_PROFILE_STREAM_1", "ENC_1_ACTIVE_PROFILE_STREAM_2");
		}
	#endregion ##### EVENT CALLBACK: OnGuiAction ("FF90ED5467F2609C084C931E0208EDBEA6F6CBCC")
		
	#region    ##### EVENT CALLBACK: OnValuesSavedCtrl ("579DE555E1E3BC240A8290561A31AD2B58130DF4")
		private void HK_579DE555E1E3BC240A8290561A31AD2B58130DF4__OnValuesSavedCtrl(Status status) {
			ShowResetDevicesMessage();
		}
	#endregion ##### EVENT CALLBACK: OnValuesSavedCtrl ("579DE555E1E3BC240A8290561A31AD2B58130DF4")
		
	#region    ##### EVENT CALLBACK: OnValuesReceived ("EBECEACDD40C1449AE1ADEB5DD3C16A365A71F48")
		private void HK_EBECEACDD40C1449AE1ADEB5DD3C16A365A71F48__OnValuesReceived() {
			if(MultipleValue("CONF_VIDEO_OUT_OVERSCAN")) 
				SetMultipleValue("CONF_VIDEO_OUT_OVERSCAN_CTRL");
			else if(ConvertToInt32(Get("CONF_VIDEO_OUT_OVERSCAN")) == 0)
				Set(0, "CONF_VIDEO_OUT_OVERSCAN_CTRL");
			else
				Set(1, "CONF_VIDEO_OUT_OVERSCAN_CTRL");
		}
	#endregion ##### EVENT CALLBACK: OnValuesReceived ("EBECEACDD40C1449AE1ADEB5DD3C16A365A71F48")
		
	#region    ##### EVENT CALLBACK: OnSave ("601874C01126DEB39F22902A51904D2418BEB1D2")
		private void HK_601874C01126DEB39F22902A51904D2418BEB1D2__OnSave() {
	
			if(!MultipleValue("CONF_VIDEO_OUT_OVERSCAN_CTRL")) {
				Set(Get("CONF_VIDEO_OUT_OVERSCAN_CTRL"), "CONF_VIDEO_OUT_OVERSCAN");
				SetChanged(true, "CONF_VIDEO_OUT_OVERSCAN");
			}
		}
	#endregion ##### EVENT CALLBACK: OnSave ("601874C01126DEB39F22902A51904D2418BEB1D2")
		
	#region    ##### EVENT CALLBACK: OnValuesReceived ("E5FC62AFDF09338274DA0FAF3167501122FBE0FF")
		private void HK_E5FC62AFDF09338274DA0FAF3167501122FBE0FF__OnValuesReceived() {
			if(MultipleBits("CONF_VIDEO_INPUT_FORMAT_EX",0,0,7))
				SetMultipleValue("VideoFormat");
			else if(GetByte("CONF_VIDEO_INPUT_FORMAT_EX",0)==1)
				Set(0,"VideoFormat");
			else if(MultipleBits("CONF_VIDEO_INPUT_FORMAT_EX",1,0,7)) 
				SetMultipleValue("VideoFormat");
			else
				Set(GetByte("CONF_VIDEO_INPUT_FORMAT_EX",1),"VideoFormat");
			
			
			SetAttribute(GetTooltipStringRestoreSettings(),"tooltiptext","RestoreSettings");
			SetAttribute(GetTooltipStringFactoryDefault(),"tooltiptext","FactoryDefault");
		}
	#endregion ##### EVENT CALLBACK: OnValuesReceived ("E5FC62AFDF09338274DA0FAF3167501122FBE0FF")
		
	#region    ##### EVENT CALLBACK: OnGuiAction ("B29F7C935FA5A7E99A026D8BAB5743FDDFF30869")
		private void HK_B29F7C935FA5A7E99A026D8BAB5743FDDFF30869__OnGuiAction() {
				
				SetByte(0, "CONF_VIDEO_INPUT_FORMAT_EX", 0);
			if ( ConvertToInt32(Value) == 0 )
				{ SetByte(1, "CONF_VIDEO_INPUT_FORMAT_EX", 0); }
			else
				{ SetByte(Value, "CONF_VIDEO_INPUT_FORMAT_EX", 1); }
			
			SetChanged(false, CID);
			SetChanged(true,"CONF_VIDEO_INPUT_FORMAT_EX");
			Enable(true,"$buttonset");
		}
	#endregion ##### EVENT CALLBACK: OnGuiAction ("B29F7C935FA5A7E99A026D8BAB5743FDDFF30869")
		
	#region    ##### EVENT CALLBACK: OnValuesReceived ("28B251EB0999A2A9042789432F56E831AA14F931")
		private void HK_28B251EB0999A2A9042789432F56E831AA14F931__OnValuesReceived() {
			Set("", "ActivationKey");
		}
	#endregion ##### EVENT CALLBACK: OnValuesReceived ("28B251EB0999A2A9042789432F56E831AA14F931")
		
	#region    ##### EVENT CALLBACK: OnLoad ("DA12D18D10AA1EF73D33AB9FC5A190BF5BB2529B")
		private void HK_DA12D18D10AA1EF73D33AB9FC5A190BF5BB2529B__OnLoad() {
			// Baudrate 
			if (ConvertToBool(GetSysVal("$fw_version_be(400)")))
				// In VJ4000/CFP firmware 4.00 character-cycle-time and turnaround-time are
				// treated as member of baud-rate. Therefore 38400 baud was added in bevor
				// version. In firmware 4.10 there are this members again.
				SetValueMap("600=600|1200=1200|2400=2400|4800=4800|9600=9600|19200=19200|38400=38400|57600=57600|115200=115200", "BaudRate");
			else
				SetValueMap("600=600|1200=1200|2400=2400|4800=4800|9600=9600|19200=19200|57600=57600|115200=115200", "BaudRate");
			
			if(ConvertToBool(GetSysVal("$isipmatrixavailable")))
				// Function
				SetValueMap("0=Terminal|255=Transparent data|251=Keyboard", "Function");
			else 
				SetValueMap("0=Terminal|255=Transparent data", "Function");
			
		}
	#endregion ##### EVENT CALLBACK: OnLoad ("DA12D18D10AA1EF73D33AB9FC5A190BF5BB2529B")
		
	#region    ##### EVENT CALLBACK: OnValuesReceived ("00EA3689A1ED1EE396776B53492821BAEA381AC0")
		private void HK_00EA3689A1ED1EE396776B53492821BAEA381AC0__OnValuesReceived() {
			string fpsMapStr;
			fpsMapStr = GetFpsMap("/Video/CONF_VIN_BASE_FRAMERATE","/Video/CONF_VIN_FORMAT",null,30);
			SetValueMap(fpsMapStr, "FrameRate");
			
			fpsMapStr = GetIFrameDistnaceMap("", "/Video/CONF_VIN_BASE_FRAMERATE", "FrameRate","/Video/CONF_VIN_FORMAT",null,30);
			SetValueMap(fpsMapStr, "IFrameDistance");
		}
	#endregion ##### EVENT CALLBACK: OnValuesReceived ("00EA3689A1ED1EE396776B53492821BAEA381AC0")
		
	#region    ##### EVENT CALLBACK: OnGuiAction ("9E418135F030648234E6B2B3A213E981E7ABA10B")
		private void HK_9E418135F030648234E6B2B3A213E981E7ABA10B__OnGuiAction() {
			SetBitToIntValue("DECPermissions", 0, ConvertToBool(Value)); 
			SetChanged(false, CID);
			SetChanged(true, "DECPermissions");
		
			Enable(true,"$buttonset");
		}
	#endregion ##### EVENT CALLBACK: OnGuiAction ("9E418135F030648234E6B2B3A213E981E7ABA10B")
		
	#region    ##### EVENT CALLBACK: OnGuiAction ("45A17EC2B8276C6403A38CD82DBC412452032A3A")
		private void HK_45A17EC2B8276C6403A38CD82DBC412452032A3A__OnGuiAction() {
		    object[] p = new object[1];
		    p[0] = 1;
		    ShowDialog("Snapshot", p);
		}
	#endregion ##### EVENT CALLBACK: OnGuiAction ("45A17EC2B8276C6403A38CD82DBC412452032A3A")
		
	#region    ##### EVENT CALLBACK: OnValuesReceived ("42D75F7A139B8932D54D6C69C0BF3DFB4EB639BD")
		private void HK_42D75F7A139B8932D54D6C69C0BF3DFB4EB639BD__OnValuesReceived() {
			// This function can be used for all VP/VJ devices with COM1 which supports HD
			
			// Serial Port Mode
			if(!MultipleValue("CONF_SERIAL_PORT_MODE_VAL") && 
			   !MultipleValue("CONF_SERIAL_PORT_HD_MODE_VAL")) {
				if(ConvertToInt32(Get("CONF_SERIAL_PORT_MODE_VAL")) == 1)
					Set(1, "Mode");			
				else if(ConvertToInt32(Get("CONF_SERIAL_PORT_HD_MODE_VAL")) == 0)
					Set(2, "Mode");			
			} else {
				SetMultipleValue("Mode");
				Enable(true,"Mode");
			}
		}
	#endregion ##### EVENT CALLBACK: OnValuesReceived ("42D75F7A139B8932D54D6C69C0BF3DFB4EB639BD")
		
	#region    ##### EVENT CALLBACK: OnSave ("20A7BD3E875F0CA889E8189C4211424F521D718D")
		private void HK_20A7BD3E875F0CA889E8189C4211424F521D718D__OnSave() {	
			// This function can be used for all VP/VJ devices with COM1 which supports HD
			
			// It is possible, that initial the value of the combobox is invalid/multiple value.
			// In this case it is NOT necessary to do anything.
			if(MultipleValue("Mode"))
				return;		
		
			// Check, if value was realy changed
			if(Changed("Mode"))
				SetChanged(false, "Mode");
			else 
				return;
			
			switch(ConvertToInt32(Get("Mode"))) {
			case 1: // RS232 Mode
				Set(1, "CONF_SERIAL_PORT_MODE_VAL");
				Set(0, "CONF_SERIAL_PORT_HD_MODE_VAL");
				// Set Changed flags
				SetChanged(true, "CONF_SERIAL_PORT_MODE_VAL", "CONF_SERIAL_PORT_HD_MODE_VAL"); 
				break;
			case 2:	// HD Dome Mode
				Set(2, "CONF_SERIAL_PORT_MODE_VAL");
				Set(0, "CONF_SERIAL_PORT_HD_MODE_VAL");
				// Set Changed flags
				SetChanged(true, "CONF_SERIAL_PORT_MODE_VAL", "CONF_SERIAL_PORT_HD_MODE_VAL"); 
				break;
			} 
		}
	#endregion ##### EVENT CALLBACK: OnSave ("20A7BD3E875F0CA889E8189C4211424F521D718D")
		
	#region    ##### EVENT CALLBACK: OnGuiAction ("32576CA76418CCB52D6F84642A6A0BD5F7284029")
		private void HK_32576CA76418CCB52D6F84642A6A0BD5F7284029__OnGuiAction() {
			Set(1, "Mode");
			Enable(true, "$buttonset");
		}
	#endregion ##### EVENT CALLBACK: OnGuiAction ("32576CA76418CCB52D6F84642A6A0BD5F7284029")
		
	#region    ##### EVENT CALLBACK: OnValuesReceived ("4EF0574EB1243886A10D480E10AFDBD789B80411")
		private void HK_4EF0574EB1243886A10D480E10AFDBD789B80411__OnValuesReceived() {
			if(IsFirmwareVersion(">=", "03000622"))
				SetValueMap("0=4:3|1=16:9|2=9:16|3=3:4|100=1:1", "CONF_ASPECT_RATIO_CTRL");
			else
				if(IsFirmwareVersion(">=", "00000600"))
					SetValueMap("0=4:3|1=16:9|2=9:16|3=3:4", "CONF_ASPECT_RATIO_CTRL");
				else 
					SetValueMap("0=4:3|1=16:9", "CONF_ASPECT_RATIO_CTRL");
			
			if(MultipleValue("CONF_ASPECT_RATIO"))
				SetMultipleValue("CONF_ASPECT_RATIO_CTRL");
			else {
				String val = Get("CONF_ASPECT_RATIO");
				Set(val, "CONF_ASPECT_RATIO_CTRL");
			}
		}
	#endregion ##### EVENT CALLBACK: OnValuesReceived ("4EF0574EB1243886A10D480E10AFDBD789B80411")
		
	#region    ##### EVENT CALLBACK: OnGuiAction ("16A2914EF69A756A7C8B094A9D70A81CCFD81A64")
		private void HK_16A2914EF69A756A7C8B094A9D70A81CCFD81A64__OnGuiAction() {
		    string val = Get("InstallationCode");
		    
		    if(!String.IsNullOrEmpty(val))
			System.Windows.Forms.Clipboard.SetText(val);
		}
	#endregion ##### EVENT CALLBACK: OnGuiAction ("16A2914EF69A756A7C8B094A9D70A81CCFD81A64")
		
	#region    ##### EVENT CALLBACK: OnValuesReceived ("4A567E61B973B5CE8E29C98E58FE656F458CA27A")
		private void HK_4A567E61B973B5CE8E29C98E58FE656F458CA27A__OnValuesReceived() {
			//Show each installed license on its own line
			Set(Get(CID).Replace("; ", "\r\n"), "InstalledLicenses");
		}
	#endregion ##### EVENT CALLBACK: OnValuesReceived ("4A567E61B973B5CE8E29C98E58FE656F458CA27A")
		
	#region    ##### EVENT CALLBACK: OnGuiAction ("C6568246B165BE64105633975FC0ECA0F40B6A74")
		private void HK_C6568246B165BE64105633975FC0ECA0F40B6A74__OnGuiAction() {
			Set(Get(CID), "CONF_APP_OPTION_SET");
			SetChanged(true, "CONF_APP_OPTION_SET");
			Enable(true,"$buttonset");
		}
	#endregion ##### EVENT CALLBACK: OnGuiAction ("C6568246B165BE64105633975FC0ECA0F40B6A74")
		
		////END: NON-PORTABLE EVENT CALLBACKS=============================================
		
	}
}
