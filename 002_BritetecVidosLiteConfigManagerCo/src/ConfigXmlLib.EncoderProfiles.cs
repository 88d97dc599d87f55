/*
 * Event hooks for device configuration pages. Each hook reads and writes configuration fields by
 * name or by relative path, such as "../Video2/...", and toggles controls and their attributes.
 * Encoder pages and profile-selection pages are paired. On save, the profile page asks the encoder
 * page's EncoderChanged whether encoder fields changed. If so, it clears the changed marks on its
 * active-profile fields, and the encoder page's OnValuesSended hook saves those fields afterwards.
 * Other hooks mirror preset selections and reset encoder or picture defaults. They also gate
 * stream address, audio level, channel-function and alarm e-mail controls on the values received.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib {
	using System.Windows.Forms;
	
	public partial class ConfigXmlLib : ConfigXmlLibBase {
		private void HK_58821A5BD82A09BD1D836FBCC5D72D9E9D04F5DB__OnSave() {
			if(ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_VIPX2_1_1", "EncoderChanged"))) {
				SetChanged(false, "ENC_1_ACTIVE_PROFILE_STREAM_1","ENC_1_ACTIVE_PROFILE_STREAM_2","../Video2/ENC_2_ACTIVE_PROFILE_STREAM_1","../Video2/ENC_2_ACTIVE_PROFILE_STREAM_2");
			}
		}
		
		/// <summary>
		/// Copies the received selection into the encoder node's preset field so both pages show
		/// the same preset.
		/// </summary>
		private void HK_AF5ACE7AD3CD0E071F3FCC9CBE8979B5AD61221F__OnValuesReceived() {
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX2_1_1/MPEG4_ENCODER_PRESET");
		}
		
		/// <summary>
		/// Same mirroring as on receive, then enables the button set so the user can apply the
		/// change.
		/// </summary>
		private void HK_ED0D6C427A7E705FC1EC36D5B62280CEB7247E9C__OnGuiAction() {
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX2_1_1/MPEG4_ENCODER_PRESET");
			Enable(true,"$buttonset");
		}
		
		private void HK_4E17B540846D996CC485C0C78D886945E4A891D1__OnValuesSended() {
			if(ConvertToBool(ExecMethod("EncoderChanged"))) {
				Save(
					"../Video1/ENC_1_ACTIVE_PROFILE_STREAM_1",
					"../Video1/ENC_1_ACTIVE_PROFILE_STREAM_2",
					"../Video2/ENC_2_ACTIVE_PROFILE_STREAM_1",
					"../Video2/ENC_2_ACTIVE_PROFILE_STREAM_2"
					);
			}
		}
		
		private void HK_6A2C5EE8E3F0AB2E7FA3AEABCC6B7D3E5B08F20E__OnGuiAction() {
			// The defaults flag and the profile selections go out in one Save call, so the
			// selections are written alongside the reset.
			Set(true,"CONF_MPEG4_DEFAULTS");
			Save(
				"CONF_MPEG4_DEFAULTS",
				"../Video1/ENC_1_ACTIVE_PROFILE_STREAM_1",
				"../Video1/ENC_1_ACTIVE_PROFILE_STREAM_2",
				"../Video2/ENC_2_ACTIVE_PROFILE_STREAM_1",
				"../Video2/ENC_2_ACTIVE_PROFILE_STREAM_2"
				);
		}
		
		private void HK_8D6268D7851CAB6279D16F68D1911B439137F546__OnValuesReceived() {
			// Nothing is derived when MultipleValue reports the address field, because no single
			// address can be compared.
			if(MultipleValue("M_ADDRESS_I2S1")) return ;
			bool streamingEnabled = Get("M_ADDRESS_I2S1") != "0.0.0.0";
			Set(streamingEnabled,"ENABLE_STREAMING_I2S1");
			SetAttribute((!streamingEnabled).ToString(), "readonly", "M_ADDRESS_I2S1","M_PORT_I2S1","CONF_VIDEO_ENC_STREAMING_I2S1");
		}
		
		private void HK_E41FC394F2EEDC8895A6178184B42DAF183F4071__OnGuiAction() {
			bool streamingDisabled = !GetBool(CID);
			Set(streamingDisabled?"0.0.0.0":GetResponse("M_ADDRESS_I2S1"),"M_ADDRESS_I2S1");
			if(streamingDisabled) Set(false,"CONF_VIDEO_ENC_STREAMING_I2S1");
			SetAttribute(streamingDisabled.ToString(), "readonly", "M_ADDRESS_I2S1","M_PORT_I2S1","CONF_VIDEO_ENC_STREAMING_I2S1");
			Enable(true,"$buttonset");
		}
		
		private void HK_AA3514BF94A1235A3648455A0598EF3C5D5ECBC0__OnValuesReceived() {
			if(MultipleValue("M_ADDRESS_I2S2")) return ;
			bool streamingEnabled = Get("M_ADDRESS_I2S2") != "0.0.0.0";
			Set(streamingEnabled,"ENABLE_STREAMING_I2S2");
			SetAttribute((!streamingEnabled).ToString(), "readonly", "M_ADDRESS_I2S2","M_PORT_I2S2","CONF_VIDEO_ENC_STREAMING_I2S2");
		}
		
		private void HK_EBC5245DC59EE6EDC0108EF0309AFC06A4A23A09__OnGuiAction() {
			bool streamingDisabled = !GetBool(CID);
			Set(streamingDisabled?"0.0.0.0":GetResponse("M_ADDRESS_I2S2"),"M_ADDRESS_I2S2");
			if(streamingDisabled) Set(false,"CONF_VIDEO_ENC_STREAMING_I2S2");
			SetAttribute(streamingDisabled.ToString(), "readonly", "M_ADDRESS_I2S2","M_PORT_I2S2","CONF_VIDEO_ENC_STREAMING_I2S2");
			Enable(true,"$buttonset");
		}
		
		private void HK_602BC0C3B2C852E346483244F69F4E6D4E30353A__OnSave() {
			// Skipped when OutputLevel holds multiple values. Otherwise its value is copied into
			// CONF_AUDIO_OUTPUT_LEVEL_N2, which is then marked changed so the save includes it.
			if(MultipleValue("OutputLevel")) return ;
			Set(Get("OutputLevel"),"CONF_AUDIO_OUTPUT_LEVEL_N2");
			SetChanged(true,"CONF_AUDIO_OUTPUT_LEVEL_N2");
		}
		
		private void HK_1E1F353FB91F016BB966C5BD5D1756E179D9DF12__OnValuesReceived() {
			// Caps the InputLevel control at the maximum the device reports for input 1.
			SetMax(Get("CONF_AUDIO_INPUT_MAX_1"),"InputLevel");
		}
		
		private void HK_7638EA2F11B979818A7371C049614181E7868ABC__OnValuesReceived() {
			// Same cap for the second input, taken from CONF_AUDIO_INPUT_MAX_2.
			SetMax(Get("CONF_AUDIO_INPUT_MAX_2"),"InputLevel2");
		}
		
		private void HK_7B596A8F50D3083BAF3891F2FCE1718082D8F4FD__OnValuesReceived() {
			// A null or empty resolution list disables the control instead of giving it an empty
			// map.
			string resolutions = SdVideoResolutions("wd");
			if(string.IsNullOrEmpty(resolutions)) {
				Enable(false, "Resolution");
			} else {
				// The value map is set before the value, so the current CONF_MPEG4_RESOLUTION is
				// chosen from the new list.
				SetValueMap(resolutions,"Resolution");
				Set(Get("CONF_MPEG4_RESOLUTION"),"Resolution");
			}
			SetValueMap(GetIFrameDistnaceMap("","CONF_VIN_BASE_FRAMERATE","FrameRate",null,null,30),"IFrameDistance");
		}
		
		private void HK_F7637AEF93D3F08C256615F6B1A1521A922F8B3A__OnValuesReceivedCtrl() {
			// Rebuilds the frame-rate choices from CONF_VIN_BASE_FRAMERATE each time control
			// values arrive.
			SetValueMap(GetFpsMap("CONF_VIN_BASE_FRAMERATE",null,null,30),"FrameRate");
		}
		
		private void HK_6F20AF2F4F67C510B7B8A95C1C4A37949F287EE8__OnGuiAction() {
			Enable(true,"$buttonset");
			// Clears this control's own changed mark and moves the change onto
			// CONF_MPEG4_RESOLUTION, so the save carries that field and not this control.
			SetChanged(false,CID);
			Set(Value,"CONF_MPEG4_RESOLUTION");
			SetChanged(true,"CONF_MPEG4_RESOLUTION");
		}
		
		private void HK_168C0F7AFD0EE7B578579198BAB3BBA4753ECA47__OnGuiAction() {
			// Resets the three picture fields to 128 and saves them. It then reloads the picture
			// page so its controls show the saved values.
			Set(128,"IQ_BRIGHTNESS","IQ_CONTRAST","IQ_SATURATION");
			Save("IQ_BRIGHTNESS", "IQ_CONTRAST", "IQ_SATURATION");
			Reload("../PictureSettings_1");
		}
		
		private void HK_19ADDFDECE1D501B818E95CAE962563DB8D0DB41__OnSave() {
			if(ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_VJ1000_1_1", "EncoderChanged"))) {
				SetChanged(false, "ACTIVE_PROFILE");
			}
		}
		
		private void HK_F9F244CB4D124782C0EF566F4754F65BA00F3619__OnValuesReceived() {
			// Mirrors the received selection into this encoder's preset field.
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VJ1000_1_1/MPEG4_ENCODER_PRESET");
		}
		
		private void HK_A85CB4A1EEE06DC6CBF8AAA38B4134142C8F7A49__OnGuiAction() {
			// Mirrors the chosen preset and enables the button set.
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VJ1000_1_1/MPEG4_ENCODER_PRESET");
			Enable(true,"$buttonset");
		}
		
		private void HK_629790E674A4F367AE0DC7D265288AC9376BF409__OnValuesSended() {
			if(ConvertToBool(ExecMethod("EncoderChanged"))) {
				Save("../ProfileSelection/ACTIVE_PROFILE");
			}
		}
		
		private bool HK_D1B1FDD0CCF9F6DED261EA374F96C96FCF7F2162__EncoderChanged() {
			// Returns true when any listed field changed, including G711 on the sibling
			// AudioStream node. A new encoder field that should refresh profile selections must be
			// added here.
			return Changed("CONF_MPEG4_NAME"
				,"CONF_MPEG4_BANDWIDTH_KBPS"
				,"CONF_MPEG4_I_FRAME_QUANT"
				,"CONF_MPEG4_P_FRAME_QUANT"
				,"CONF_MPEG4_INTRA_FRAME_DISTANCE"
				,"CONF_MPEG4_FRAME_SKIP_RATIO"
				,"CONF_MPEG4_RESOLUTION"
				,"../AudioStream/CONF_AUDIO_G711"
				);
		}
		
		private void HK_F8977C166363E3BC9BC5378B64A315908ECEA1D4__OnGuiAction() {
			// Writes the defaults flag and the single profile selection in one Save call.
			Set(true, "CONF_MPEG4_DEFAULTS");
			Save(
				"CONF_MPEG4_DEFAULTS",
				"../ProfileSelection/ACTIVE_PROFILE"
			);
		}
		
		private void HK_157C3C668857081730EF597FAB871B50BCB84C89__OnGuiAction() {
			// Saves quality as soon as it is changed, without waiting for the button set.
			Save("IQ_QUALITY");
		}
		
		private void HK_67E5B356F42966EA742EFC62E6A4F77958B9F3CF__OnGuiAction() {
			// Unlike the other picture resets, this one also resets and saves IQ_QUALITY.
			Set(128,"IQ_CONTRAST","IQ_SATURATION","IQ_BRIGHTNESS","IQ_QUALITY");
			Save("IQ_CONTRAST", "IQ_SATURATION", "IQ_BRIGHTNESS", "IQ_QUALITY");
			Reload("../PictureSettings_VJ100_1");
		}
		
		private void HK_7D53DAAEC08C48DCF1EDDCD22D8F233BF91EE845__OnSave() {
			if(ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_VIP_VJ_10_1_1", "EncoderChanged"))) {
				SetChanged(false, "ENC_1_ACTIVE_PROFILE_STREAM_1","ENC_1_ACTIVE_PROFILE_STREAM_2");
			}
		}
		
		private void HK_FDB65D5ED15DAAFC055126B33FE6CAD64CC78308__OnValuesReceived() {
			// Mirrors the received selection into this encoder's preset field.
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIP_VJ_10_1_1/MPEG4_ENCODER_PRESET");
		}
		
		private void HK_B9503D691DDA0252231B1E97B5CEE4DA60396342__OnGuiAction() {
			// Mirrors the chosen preset and enables the button set.
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIP_VJ_10_1_1/MPEG4_ENCODER_PRESET");
			Enable(true,"$buttonset");
		}
		
		private void HK_A0CC9C6A7F10E127E996072B6A032CC84DB3510E__OnValuesSended() {
			if(Changed("CONF_MPEG4_NAME"
				,"CONF_MPEG4_BANDWIDTH_KBPS"
				,"CONF_MPEG4_I_FRAME_QUANT"
				,"CONF_MPEG4_P_FRAME_QUANT"
				,"CONF_MPEG4_INTRA_FRAME_DISTANCE"
				,"CONF_MPEG4_FRAME_SKIP_RATIO"
				,"CONF_MPEG4_RESOLUTION"
				,"../AudioStream/CONF_AUDIO_G711"
			)) {
				Save(
					"../ProfileSelection/ENC_1_ACTIVE_PROFILE_STREAM_1",
					"../ProfileSelection/ENC_1_ACTIVE_PROFILE_STREAM_2"
				);
			}
		}
		
		private void HK_F9AD645C6F38CF05D7BCA31E63F43A452BD48B42__OnGuiAction() {
			// Resets the three picture fields to 128, saves them and reloads this page.
			Set(128,"IQ_BRIGHTNESS","IQ_CONTRAST","IQ_SATURATION");
			Save("IQ_BRIGHTNESS", "IQ_CONTRAST", "IQ_SATURATION");
			Reload("../PictureSettings_VJ800_0_4_8_1");
		}
		
		private void HK_8F1B2414934F8F918FAA2D854ED90F4801AF2547__OnSave() {
			// Clears the changed marks on the eight MPEG-2 encoder profile fields when the MPEG-2
			// encoder node reports changes.
			if(ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_VJ8000_1_1", "EncoderChanged"))) {
				SetChanged(false, "ACTIVE_PROFILE_MPEG2_ENC_1","ACTIVE_PROFILE_MPEG2_ENC_2","ACTIVE_PROFILE_MPEG2_ENC_3","ACTIVE_PROFILE_MPEG2_ENC_4","ACTIVE_PROFILE_MPEG2_ENC_5","ACTIVE_PROFILE_MPEG2_ENC_6","ACTIVE_PROFILE_MPEG2_ENC_7","ACTIVE_PROFILE_MPEG2_ENC_8");
			}
		}
		
		private void HK_3C21AC6D93B19A5DDAB2BA3DDDCD6E97B677DE19__OnValuesReceived() {
			// MPEG-2 counterpart of the preset mirroring: the target is MPEG2_ENCODER_PRESET.
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VJ8000_1_1/MPEG2_ENCODER_PRESET");
		}
		
		private void HK_F27FF6721FEECD2D62518EC0E98014639D532552__OnGuiAction() {
			// Mirrors the chosen MPEG-2 preset and enables the button set.
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VJ8000_1_1/MPEG2_ENCODER_PRESET");
			Enable(true,"$buttonset");
		}
		
		private void HK_F35D1E820DD440BCB4182C71E9EE6E9E6B349573__OnValuesSended() {
			if(ConvertToBool(ExecMethod("EncoderChanged"))) {
				Save("../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_1","../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_2","../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_3","../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_4","../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_5","../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_6","../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_7","../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_8");
			}
		}
		
		private bool HK_D0598F178EEC45865CFDCCC5E4C26B36F347C0BE__EncoderChanged() {
			// Changes to any of these MPEG-2 fields make the profile pages refresh their
			// selections.
			return Changed("CONF_MPEG2_NAME"
				,"CONF_MPEG2_BANDWIDTH_KBPS"
				,"CONF_MPEG2_BITRATE_CTRL"
				,"CONF_MPEG2_GOP_STRUCTURE"
				,"CONF_MPEG2_GOP_LENGTH"
				,"CONF_MPEG2_RESOLUTION");
		}
		
		private void HK_649CBB114D6775FC4156A97609AB319BC5FF34E7__OnGuiAction() {
			// Writes the MPEG-2 defaults flag and all eight profile selections in one Save call.
			Set(true, "CONF_MPEG2_DEFAULTS");
			Save(
				"CONF_MPEG2_DEFAULTS",
				"../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_1",
				"../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_2",
				"../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_3",
				"../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_4",
				"../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_5",
				"../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_6",
				"../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_7",
				"../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_8"
			);
		}
		
		private void HK_0113B70185E032250C9E2B31A7145D7BB82B1D90__OnGuiAction() {
			// Only EncoderChannel 8 enables InputFunction; channel 3, for example, disables it.
			if(ConvertToInt32(Get("EncoderChannel")) == 8) Enable(true,"InputFunction");
			else Enable(false,"InputFunction");
			Enable(true,"$buttonset");
		}
		
		private void HK_31E29017EEA7A1ADB3C21345246625D333CC9B51__OnValuesReceived() {
			// On receive, the two controls lock each other: channel 8 enables InputFunction, and
			// InputFunction 1 disables EncoderChannel.
			if(ConvertToInt32(Get("EncoderChannel")) == 8) Enable(true,"InputFunction");
			else Enable(false,"InputFunction");
			if(ConvertToInt32(Get("InputFunction")) == 1) Enable(false,"EncoderChannel");
			else Enable(true,"EncoderChannel");
		}
		
		private void HK_EC90C2413C45F107CD21A70D2C65113CF0554FDF__OnGuiAction() {
			// Only InputFunction 0 re-enables EncoderChannel from the GUI; any other value
			// disables it.
			if(ConvertToInt32(Get("InputFunction")) == 0) Enable(true,"EncoderChannel");
			else Enable(false,"EncoderChannel");
			Enable(true,"$buttonset");
		}
		
		private void HK_EFC41D191FBDD7D1B8A396362EF6C6CE1270B911__OnGuiAction() {
			// Channel 8 enables OutputFunction and sets it to 1. Any other channel disables it and
			// forces 0, so a disabled control never keeps a non-zero value.
			if(ConvertToInt32(Get("DecoderChannel")) == 8) {
				Enable(true,"OutputFunction");
				Set(1,"OutputFunction");
			}
			else {
				Enable(false,"OutputFunction");
				Set(0,"OutputFunction");
			}
			Enable(true,"$buttonset");
		}
		
		private void HK_398A88ACC93EE70F6C582B5E0907BA3481AA26FD__OnValuesReceived() {
			// On receive, only the enabled state is updated, so the OutputFunction value from the
			// device is kept.
			if(ConvertToInt32(Get("DecoderChannel")) == 8) Enable(true,"OutputFunction");
			else Enable(false,"OutputFunction");
		}
		
		private void HK_FB2ED420F7F2DAEF704A4554C7DE12635880AA70__OnSave() {
			if(ConvertToBool(ExecMethod("../MPEG_4_ENCODER_VJ8004_1_1", "EncoderChanged"))) {
				SetChanged(false, "ACTIVE_PROFILE_ENC_1","ACTIVE_PROFILE_ENC_2","ACTIVE_PROFILE_ENC_3","ACTIVE_PROFILE_ENC_4","ACTIVE_PROFILE_ENC_5","ACTIVE_PROFILE_ENC_6","ACTIVE_PROFILE_ENC_7","ACTIVE_PROFILE_ENC_8");
			}
		}
		
		private void HK_F37A636A32DAAE905233279412FA448786BF76B6__OnValuesReceived() {
			// Mirrors the received selection into this encoder's preset field.
			Set(Value, "../MPEG_4_ENCODER_VJ8004_1_1/MPEG4_ENCODER_PRESET");
		}
		
		private void HK_09A31D8B747FA4947375004C8E41AA3215397D78__OnGuiAction() {
			// Mirrors the chosen preset and enables the button set.
			Set(Value, "../MPEG_4_ENCODER_VJ8004_1_1/MPEG4_ENCODER_PRESET");
			Enable(true,"$buttonset");
		}
		
		private void HK_778FC8BA0534B51E2407173C4CB8661B4558990B__OnValuesSended() {
			if(ConvertToBool(ExecMethod("EncoderChanged"))) {
				Save("../ProfileSelection/ACTIVE_PROFILE_ENC_1","../ProfileSelection/ACTIVE_PROFILE_ENC_2","../ProfileSelection/ACTIVE_PROFILE_ENC_3","../ProfileSelection/ACTIVE_PROFILE_ENC_4","../ProfileSelection/ACTIVE_PROFILE_ENC_5","../ProfileSelection/ACTIVE_PROFILE_ENC_6","../ProfileSelection/ACTIVE_PROFILE_ENC_7","../ProfileSelection/ACTIVE_PROFILE_ENC_8");
			}
		}
		
		private void HK_632767BB2846BCA69543B5C6FC1699FFD2DC3318__OnGuiAction() {
			// Writes the defaults flag and all eight profile selections in one Save call.
			Set(true, "CONF_MPEG4_DEFAULTS");
			Save(
				"CONF_MPEG4_DEFAULTS",
				"../ProfileSelection/ACTIVE_PROFILE_ENC_1",
				"../ProfileSelection/ACTIVE_PROFILE_ENC_2",
				"../ProfileSelection/ACTIVE_PROFILE_ENC_3",
				"../ProfileSelection/ACTIVE_PROFILE_ENC_4",
				"../ProfileSelection/ACTIVE_PROFILE_ENC_5",
				"../ProfileSelection/ACTIVE_PROFILE_ENC_6",
				"../ProfileSelection/ACTIVE_PROFILE_ENC_7",
				"../ProfileSelection/ACTIVE_PROFILE_ENC_8"
			);
		}
		
		private void HK_86FB214ACB8FF93B0A07D8F16E51F94655300F5E__OnSave() {
			// The second stream's field lives on the sibling ProfileSelectionStream2 node, so it
			// is reached by path.
			if(ConvertToBool(ExecMethod("../MPEG_4_ENCODER_VJ8008_1_1", "EncoderChanged"))) {
				SetChanged(false, "ACTIVE_PROFILE_ENC_1","../ProfileSelectionStream2/ACTIVE_PROFILE_ENC_2");
			}
		}
		
		private void HK_75D2AF941A417F2BD04C91A4B2C5DB3827EA0B97__OnValuesReceived() {
			// Mirrors the received selection into this encoder's preset field.
			Set(Value, "../MPEG_4_ENCODER_VJ8008_1_1/MPEG4_ENCODER_PRESET");
		}
		
		private void HK_D943D21FBC5D43B1A3F99BC14D394A1845CC2D79__OnGuiAction() {
			// Mirrors the chosen preset and enables the button set.
			Set(Value, "../MPEG_4_ENCODER_VJ8008_1_1/MPEG4_ENCODER_PRESET");
			Enable(true,"$buttonset");
		}
		
		private void HK_901565167937A5F65163119CD65C1DA5C1761D00__OnValuesSended() {
			if(ConvertToBool(ExecMethod("EncoderChanged"))) {
				Save("../ProfileSelectionStream1/ACTIVE_PROFILE_ENC_1","../ProfileSelectionStream2/ACTIVE_PROFILE_ENC_2");
			}
		}
		
		private void HK_AB922D285964EC085A3437D502C4992FFFD58E51__OnGuiAction() {
			// Writes the defaults flag and both stream selections in one Save call.
			Set(true, "CONF_MPEG4_DEFAULTS");
			Save(
				"CONF_MPEG4_DEFAULTS",
				"../ProfileSelectionStream1/ACTIVE_PROFILE_ENC_1",
				"../ProfileSelectionStream2/ACTIVE_PROFILE_ENC_2"
			);
		}
		
		private void HK_9268849308417C016FACF21A46BFF2FA6817F390__OnValuesReceived() {
			// ALARM_MAIL_CAMERAS is enabled only when the layout field holds a single value equal
			// to 1. Multiple values or any other layout disable it.
			if(MultipleValue("ALARM_EMAIL_LAYOUT_VAL")) {
				Enable(false, "ALARM_MAIL_CAMERAS");
			} else if(ConvertToInt32(Get("ALARM_EMAIL_LAYOUT_VAL")) == 1) {
				Enable(true, "ALARM_MAIL_CAMERAS");
			} else {
				Enable(false, "ALARM_MAIL_CAMERAS");
			}
		}
	}
}
