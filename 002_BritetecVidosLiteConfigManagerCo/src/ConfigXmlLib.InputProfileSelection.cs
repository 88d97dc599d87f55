using Mivotra.Config.ConfigManager;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
  public partial class ConfigXmlLib : ConfigXmlLibBase
  {
	#region Handlers

	/// <summary>
	/// Enables the camera list only when the layout value converts to 1; every other value disables
	/// it. Both fields are then marked changed and "$buttonset" is enabled whichever branch ran, so
	/// any layout action counts as an edit.
	/// </summary>
	private void HK_D9FA0FF38B79E0597AC5FE794E7FC51D85EB0DE7__OnGuiAction()
	{
		if (ConvertToInt32(Get("ALARM_EMAIL_LAYOUT_VAL")) == 1)
		{
			Enable (true, "ALARM_MAIL_CAMERAS");
			
		}
		else
		{
			Enable (false, "ALARM_MAIL_CAMERAS");
			
		}

		SetChanged (true, "ALARM_EMAIL_LAYOUT_VAL");
		SetChanged (true, "ALARM_MAIL_CAMERAS");
		Enable (true, "$buttonset");
		
	}

	/// <summary>
	/// Picks the alarm destination port from the SSL flag: 443, the standard HTTPS port, when set,
	/// otherwise 80 for HTTP. Any port typed by hand is overwritten each time this handler runs.
	/// </summary>
	private void HK_1C73464CBAE66E3F9A10C602696621F0593B975B__OnGuiAction()
	{
		if (GetBool("ALARM_CONNECTION_USE_SSL"))
		{
			Set(443, "ALARM_CONNECTION_DESTINATION_PORT");
			
		}
		else
		{
			Set(80, "ALARM_CONNECTION_DESTINATION_PORT");
			
		}

		// Both fields are flagged so the derived port goes out together with the SSL setting.
		SetChanged (true, "ALARM_CONNECTION_DESTINATION_PORT");
		SetChanged (true, "ALARM_CONNECTION_USE_SSL");
		Enable (true, "$buttonset");
		
	}

	/// <summary>
	/// When the profile page's EncoderChanged returns true, the four active-profile _VC fields for
	/// both inputs are unmarked here. The OnValuesSended handler below saves those same fields
	/// explicitly under the same condition, so they are not also carried as ordinary changes.
	/// </summary>
	private void HK_C0275A8C1AC05FEECD810B28736B1A2F68B2F4E0__OnSave()
	{
		if (ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_VJX20_3_0", "EncoderChanged", new object[]{})))
		{
			SetChanged (false, "ENC_1_ACTIVE_PROFILE_STREAM_1_VC", "ENC_1_ACTIVE_PROFILE_STREAM_2_VC", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_1_VC", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_2_VC");
			
		}

	}

	/// <summary>
	/// Fills the stream list's value map from the "viom_s1_value" column of the local profile-name
	/// collection before any selection is applied, so the stored value is shown against the current
	/// profile names.
	/// </summary>
	private void HK_CC814C34312BC71F7C489DFE67EC0A6628960018__OnValuesReceived()
	{
		string ValueMap_ENC_1_ACTIVE_PROFILE_STREAM_1;
		ValueMap_ENC_1_ACTIVE_PROFILE_STREAM_1 = Get("CONF_MPEG4_NAME__COLLECTION", "viom_s1_value");
		SetValueMap(ValueMap_ENC_1_ACTIVE_PROFILE_STREAM_1, "ENC_1_ACTIVE_PROFILE_STREAM_1");
		// When MultipleValue is true for the stored _VC field, the list is put into its
		// multiple-value state instead of showing one selection, and the profile page preset is
		// left untouched.
		if (MultipleValue("ENC_1_ACTIVE_PROFILE_STREAM_1_VC"))
		{
			SetMultipleValue("ENC_1_ACTIVE_PROFILE_STREAM_1");
		}
		else
		{
			string value;
			value = Get("ENC_1_ACTIVE_PROFILE_STREAM_1_VC");
			Set(value, "ENC_1_ACTIVE_PROFILE_STREAM_1");
			// Only the stream-1 handler of input 1 also pushes the selection to the profile page
			// preset; it forwards Value, not the local copy read just above.
			value = Value;
			Set(value, "../MPEG_4_ENCODER_PROFILE_CONF_VJX20_3_0/MPEG4_ENCODER_PRESET");
			
		}
		
	}

	/// <summary>
	/// Runs when the user picks a profile for input 1 stream 1. The profile page preset follows the
	/// pick and "$buttonset" is enabled. The pick is then copied into the _VC field and marked
	/// changed so that it is written on save.
	/// </summary>
	private void HK_C42F6742088F01DBA8B5D49C5135F262EB03A236__OnGuiAction()
	{
		string Preset;
		Preset = Value;
		Set(Preset, "../MPEG_4_ENCODER_PROFILE_CONF_VJX20_3_0/MPEG4_ENCODER_PRESET");
		
		Enable(true, "$buttonset");
		
		// The _VC field takes the list field's current value, the same field the received handler
		// filled from it, so the two stay in step.
		string value;
		value = Get("ENC_1_ACTIVE_PROFILE_STREAM_1");
		Set(value, "ENC_1_ACTIVE_PROFILE_STREAM_1_VC");
		SetChanged(true, "ENC_1_ACTIVE_PROFILE_STREAM_1_VC");
		

	}

	/// <summary>
	/// Loads the list the same way as for stream 1 of input 1, but never touches the profile page
	/// preset.
	/// </summary>
	private void HK_C013CAA2F5460B1BFABFBD19F981843F3F7E48B0__OnValuesReceived()
	{
		string ValueMap_ENC_1_ACTIVE_PROFILE_STREAM_2;
		ValueMap_ENC_1_ACTIVE_PROFILE_STREAM_2 = Get("CONF_MPEG4_NAME__COLLECTION", "viom_s1_value");
		SetValueMap(ValueMap_ENC_1_ACTIVE_PROFILE_STREAM_2, "ENC_1_ACTIVE_PROFILE_STREAM_2");
		if (MultipleValue("ENC_1_ACTIVE_PROFILE_STREAM_2_VC"))
		{
			SetMultipleValue("ENC_1_ACTIVE_PROFILE_STREAM_2");
		}
		else
		{
			string value;
			value = Get("ENC_1_ACTIVE_PROFILE_STREAM_2_VC");
			Set(value, "ENC_1_ACTIVE_PROFILE_STREAM_2");
			
		}
		
	}

	/// <summary>
	/// Stream 2 counterpart of the stream 1 pick handler. It writes the same single preset field,
	/// so the profile page follows whichever stream was picked last.
	/// </summary>
	private void HK_5537AFD571528483F79AE0266DADC9E7414D00FF__OnGuiAction()
	{
		string Preset;
		Preset = Value;
		Set(Preset, "../MPEG_4_ENCODER_PROFILE_CONF_VJX20_3_0/MPEG4_ENCODER_PRESET");
		
		Enable(true, "$buttonset");
		
		string value;
		value = Get("ENC_1_ACTIVE_PROFILE_STREAM_2");
		Set(value, "ENC_1_ACTIVE_PROFILE_STREAM_2_VC");
		SetChanged(true, "ENC_1_ACTIVE_PROFILE_STREAM_2_VC");
		

	}

	/// <summary>
	/// Input 2 lists take their names from the profile selection page's collection through a
	/// relative path, not from a local collection.
	/// </summary>
	private void HK_D48C1DED3F3D9BE0F4574FC6C51FE9A7063CE0E6__OnValuesReceived()
	{
		string ValueMap_ENC_2_ACTIVE_PROFILE_STREAM_1;
		ValueMap_ENC_2_ACTIVE_PROFILE_STREAM_1 = Get("../MPEG_4_ENCODER_PROFILE_SEL_VJX20_3_0/CONF_MPEG4_NAME__COLLECTION", "viom_s1_value");
		SetValueMap(ValueMap_ENC_2_ACTIVE_PROFILE_STREAM_1, "ENC_2_ACTIVE_PROFILE_STREAM_1");
		if (MultipleValue("ENC_2_ACTIVE_PROFILE_STREAM_1_VC"))
		{
			SetMultipleValue("ENC_2_ACTIVE_PROFILE_STREAM_1");
		}
		else
		{
			string value;
			value = Get("ENC_2_ACTIVE_PROFILE_STREAM_1_VC");
			Set(value, "ENC_2_ACTIVE_PROFILE_STREAM_1");
			
		}
		
	}

	/// <summary>
	/// Input 2 stream 1 pick: the same three steps as for input 1, writing
	/// ENC_2_ACTIVE_PROFILE_STREAM_1_VC.
	/// </summary>
	private void HK_311B6819DCEBECCB9C27060219C3BCDE0491BCDC__OnGuiAction()
	{
		string Preset;
		Preset = Value;
		Set(Preset, "../MPEG_4_ENCODER_PROFILE_CONF_VJX20_3_0/MPEG4_ENCODER_PRESET");
		
		Enable(true, "$buttonset");
		
		string value;
		value = Get("ENC_2_ACTIVE_PROFILE_STREAM_1");
		Set(value, "ENC_2_ACTIVE_PROFILE_STREAM_1_VC");
		SetChanged(true, "ENC_2_ACTIVE_PROFILE_STREAM_1_VC");
		

	}

	/// <summary>
	/// Loads input 2 stream 2 from the same relative collection; a stored value with MultipleValue
	/// true leaves the list in its multiple-value state.
	/// </summary>
	private void HK_38F57A8156222EB3B618A3725A8ACA572B302A1C__OnValuesReceived()
	{
		string ValueMap_ENC_2_ACTIVE_PROFILE_STREAM_2;
		ValueMap_ENC_2_ACTIVE_PROFILE_STREAM_2 = Get("../MPEG_4_ENCODER_PROFILE_SEL_VJX20_3_0/CONF_MPEG4_NAME__COLLECTION", "viom_s1_value");
		SetValueMap(ValueMap_ENC_2_ACTIVE_PROFILE_STREAM_2, "ENC_2_ACTIVE_PROFILE_STREAM_2");
		if (MultipleValue("ENC_2_ACTIVE_PROFILE_STREAM_2_VC"))
		{
			SetMultipleValue("ENC_2_ACTIVE_PROFILE_STREAM_2");
		}
		else
		{
			string value;
			value = Get("ENC_2_ACTIVE_PROFILE_STREAM_2_VC");
			Set(value, "ENC_2_ACTIVE_PROFILE_STREAM_2");
			
		}
		
	}

	/// <summary>
	/// Input 2 stream 2 pick; the preset written last wins on the shared profile page field.
	/// </summary>
	private void HK_17E40CB65597B3F01AFE832EBE38B7A214C9A630__OnGuiAction()
	{
		string Preset;
		Preset = Value;
		Set(Preset, "../MPEG_4_ENCODER_PROFILE_CONF_VJX20_3_0/MPEG4_ENCODER_PRESET");
		
		Enable(true, "$buttonset");
		
		string value;
		value = Get("ENC_2_ACTIVE_PROFILE_STREAM_2");
		Set(value, "ENC_2_ACTIVE_PROFILE_STREAM_2_VC");
		SetChanged(true, "ENC_2_ACTIVE_PROFILE_STREAM_2_VC");
		

	}

	/// <summary>
	/// After values are sent, runs this page's own EncoderChanged by name. If any profile setting
	/// changed, it saves the four _VC fields through their page paths. This pairs with the OnSave
	/// handler above, which unmarks them.
	/// </summary>
	private void HK_54EDCCD39F03E2C0FD902DBA03964E013EACCFA3__OnValuesSended()
	{
		if (ConvertToBool(ExecMethod("EncoderChanged", new object[]{})))
		{
			Save("../Video1/ENC_1_ACTIVE_PROFILE_STREAM_1_VC", "../Video1/ENC_1_ACTIVE_PROFILE_STREAM_2_VC", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_1_VC", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_2_VC");
			
		}

	}

	/// <summary>
	/// Returns true when any of the eight profile settings is changed; a change to another field on
	/// the page does not count. Callers reach it by name through ExecMethod and convert the result
	/// with ConvertToBool.
	/// </summary>
	private bool HK_A06370F493A6C8607A0CD4DBED1FA6885E517787__EncoderChanged()
	{
		return Changed("CONF_MPEG4_NAME", "CONF_MPEG4_BANDWIDTH_KBPS", "CONF_MPEG4_BANDWIDTH_KBPS_SOFT_LIMIT", "CONF_MPEG4_I_FRAME_QUANT", "CONF_MPEG4_P_FRAME_QUANT", "CONF_MPEG4_INTRA_FRAME_DISTANCE", "CONF_MPEG4_FRAME_SKIP_RATIO", "CONF_MPEG4_RESOLUTION");
	}

	/// <summary>
	/// Sets the defaults flag and saves it at once together with all four _VC fields, so the reset
	/// and the current profile selections go out in one Save call.
	/// </summary>
	private void HK_F7D9641387E8F4906CE381719B1309E73277DEFB__OnGuiAction()
	{
		Set(true, "CONF_MPEG4_DEFAULTS");
		Save("CONF_MPEG4_DEFAULTS", "../Video1/ENC_1_ACTIVE_PROFILE_STREAM_1_VC", "../Video1/ENC_1_ACTIVE_PROFILE_STREAM_2_VC", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_1_VC", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_2_VC");
		

	}

	private void HK_AC66EA2FF6653858E58BFC57C6FBB6DC1A28F52E__OnValuesReceived()
	{
		// With MultipleValue true for the address there is no single address to test, so the
		// handler returns and leaves the checkbox and readonly state as they were.
		if (MultipleValue("M_ADDRESS_I3S1"))
		{
			return;
			
		}

		bool ENABLE_STREAMING;
		ENABLE_STREAMING = Get("M_ADDRESS_I3S1") != "0.0.0.0";
		Set(ENABLE_STREAMING, "ENABLE_STREAMING_I3S1");
		// Readonly takes the negated flag as text, so the three fields are editable only while
		// streaming is on.
		SetAttribute((!ENABLE_STREAMING).ToString(), "readonly", "M_ADDRESS_I3S1", "M_PORT_I3S1", "CONF_VIDEO_ENC_STREAMING_I3S1");
		
	}

	private void HK_C6E4FA0E9BD52F2B2DD8D1717E7184EA10383CB2__OnGuiAction()
	{
		bool ENABLE_STREAMING;
		ENABLE_STREAMING = !GetBool(CID);
		string value;
		value = (ENABLE_STREAMING!=false)?"0.0.0.0":GetResponse("M_ADDRESS_I3S1");
		Set(value, "M_ADDRESS_I3S1");
		
		// A cleared box also sets the encoder streaming field to false; ticking the box leaves
		// that field as it is.
		if (ENABLE_STREAMING)
		{
			Set(false, "CONF_VIDEO_ENC_STREAMING_I3S1");
			
		}

		// Unlike the received handler, readonly here takes ENABLE_STREAMING unnegated, because
		// that variable already holds the inverted control value.
		SetAttribute(ENABLE_STREAMING.ToString(), "readonly", "M_ADDRESS_I3S1", "M_PORT_I3S1", "CONF_VIDEO_ENC_STREAMING_I3S1");
		
		Enable(true, "$buttonset");
		
	}

	/// <summary>
	/// Same derivation for input 4 stream 1, with the same early return when MultipleValue is true.
	/// </summary>
	private void HK_30EC7CB5E061B6CE7E5DDDA1F164D79F19D512CF__OnValuesReceived()
	{
		if (MultipleValue("M_ADDRESS_I4S1"))
		{
			return;
			
		}

		bool ENABLE_STREAMING;
		ENABLE_STREAMING = Get("M_ADDRESS_I4S1") != "0.0.0.0";
		Set(ENABLE_STREAMING, "ENABLE_STREAMING_I4S1");
		SetAttribute((!ENABLE_STREAMING).ToString(), "readonly", "M_ADDRESS_I4S1", "M_PORT_I4S1", "CONF_VIDEO_ENC_STREAMING_I4S1");
		
	}

	/// <summary>
	/// Input 4 stream 1 checkbox handler; true in ENABLE_STREAMING again means the box was cleared.
	/// </summary>
	private void HK_D09217712726D784E4FF1B21E668835C84408129__OnGuiAction()
	{
		bool ENABLE_STREAMING;
		ENABLE_STREAMING = !GetBool(CID);
		string value;
		value = (ENABLE_STREAMING!=false)?"0.0.0.0":GetResponse("M_ADDRESS_I4S1");
		Set(value, "M_ADDRESS_I4S1");
		
		if (ENABLE_STREAMING)
		{
			Set(false, "CONF_VIDEO_ENC_STREAMING_I4S1");
			
		}

		SetAttribute(ENABLE_STREAMING.ToString(), "readonly", "M_ADDRESS_I4S1", "M_PORT_I4S1", "CONF_VIDEO_ENC_STREAMING_I4S1");
		
		Enable(true, "$buttonset");
		
	}

	/// <summary>
	/// Input 3 stream 2 counterpart of the received handler above.
	/// </summary>
	private void HK_56BCE7CE73C69050639084E537B42260C489DEA3__OnValuesReceived()
	{
		if (MultipleValue("M_ADDRESS_I3S2"))
		{
			return;
			
		}

		bool ENABLE_STREAMING;
		ENABLE_STREAMING = Get("M_ADDRESS_I3S2") != "0.0.0.0";
		Set(ENABLE_STREAMING, "ENABLE_STREAMING_I3S2");
		SetAttribute((!ENABLE_STREAMING).ToString(), "readonly", "M_ADDRESS_I3S2", "M_PORT_I3S2", "CONF_VIDEO_ENC_STREAMING_I3S2");
		
	}

	private void HK_A18FE17D5B6E09D48AFC27EBEA4B88A91F0DBD63__OnGuiAction()
	{
		bool ENABLE_STREAMING;
		ENABLE_STREAMING = !GetBool(CID);
		string value;
		value = (ENABLE_STREAMING!=false)?"0.0.0.0":GetResponse("M_ADDRESS_I3S2");
		Set(value, "M_ADDRESS_I3S2");
		
		if (ENABLE_STREAMING)
		{
			Set(false, "CONF_VIDEO_ENC_STREAMING_I3S2");
			
		}

		SetAttribute(ENABLE_STREAMING.ToString(), "readonly", "M_ADDRESS_I3S2", "M_PORT_I3S2", "CONF_VIDEO_ENC_STREAMING_I3S2");
		
		Enable(true, "$buttonset");
		
	}

	private void HK_D97B1F51253A25E837DBAAA5164F3B0B3EBBCAC9__OnValuesReceived()
	{
		if (MultipleValue("M_ADDRESS_I4S2"))
		{
			return;
			
		}

		bool ENABLE_STREAMING;
		ENABLE_STREAMING = Get("M_ADDRESS_I4S2") != "0.0.0.0";
		Set(ENABLE_STREAMING, "ENABLE_STREAMING_I4S2");
		SetAttribute((!ENABLE_STREAMING).ToString(), "readonly", "M_ADDRESS_I4S2", "M_PORT_I4S2", "CONF_VIDEO_ENC_STREAMING_I4S2");
		
	}

	/// <summary>
	/// Input 4 stream 2 checkbox handler, with the same steps and the same inverted variable.
	/// </summary>
	private void HK_0031B66861EFA999072D48E907BC4BB1D87B4C6F__OnGuiAction()
	{
		bool ENABLE_STREAMING;
		ENABLE_STREAMING = !GetBool(CID);
		string value;
		value = (ENABLE_STREAMING!=false)?"0.0.0.0":GetResponse("M_ADDRESS_I4S2");
		Set(value, "M_ADDRESS_I4S2");
		
		if (ENABLE_STREAMING)
		{
			Set(false, "CONF_VIDEO_ENC_STREAMING_I4S2");
			
		}

		SetAttribute(ENABLE_STREAMING.ToString(), "readonly", "M_ADDRESS_I4S2", "M_PORT_I4S2", "CONF_VIDEO_ENC_STREAMING_I4S2");
		
		Enable(true, "$buttonset");
		
	}

	/// <summary>
	/// Counterpart of the earlier OnSave for the other profile page path. When that page's
	/// EncoderChanged is true, the eight _VC fields of four inputs, two streams each, are unmarked
	/// here.
	/// </summary>
	private void HK_520B2D979D10E16C950E95120E6A648D7F352EB1__OnSave()
	{
		if (ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_VIPX_3_0", "EncoderChanged", new object[]{})))
		{
			SetChanged (false, "ENC_1_ACTIVE_PROFILE_STREAM_1_VC", "ENC_1_ACTIVE_PROFILE_STREAM_2_VC", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_1_VC", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_2_VC", "../Video3/ENC_3_ACTIVE_PROFILE_STREAM_1_VC", "../Video3/ENC_3_ACTIVE_PROFILE_STREAM_2_VC", "../Video4/ENC_4_ACTIVE_PROFILE_STREAM_1_VC", "../Video4/ENC_4_ACTIVE_PROFILE_STREAM_2_VC");
			
		}

	}

	/// <summary>
	/// Loads input 1 stream 1 for the four-input variant. As in the two-input version, only this
	/// handler forwards Value to the profile page preset, and only when the stored value is not
	/// multiple.
	/// </summary>
	private void HK_F7A037A34E3A9F093863973F7D023876E120F5BF__OnValuesReceived()
	{
		string ValueMap_ENC_1_ACTIVE_PROFILE_STREAM_1;
		ValueMap_ENC_1_ACTIVE_PROFILE_STREAM_1 = Get("CONF_MPEG4_NAME__COLLECTION", "viom_s1_value");
		SetValueMap(ValueMap_ENC_1_ACTIVE_PROFILE_STREAM_1, "ENC_1_ACTIVE_PROFILE_STREAM_1");
		if (MultipleValue("ENC_1_ACTIVE_PROFILE_STREAM_1_VC"))
		{
			SetMultipleValue("ENC_1_ACTIVE_PROFILE_STREAM_1");
		}
		else
		{
			string value;
			value = Get("ENC_1_ACTIVE_PROFILE_STREAM_1_VC");
			Set(value, "ENC_1_ACTIVE_PROFILE_STREAM_1");
			value = Value;
			Set(value, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX_3_0/MPEG4_ENCODER_PRESET");
			
		}
		
	}

	/// <summary>
	/// Pick handler for input 1 stream 1 in the four-input variant, writing the preset on that
	/// variant's profile page path.
	/// </summary>
	private void HK_5B2C55556E4519072C8D3A14BE0DFAE2E97D9497__OnGuiAction()
	{
		string Preset;
		Preset = Value;
		Set(Preset, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX_3_0/MPEG4_ENCODER_PRESET");
		
		Enable(true, "$buttonset");
		
		string value;
		value = Get("ENC_1_ACTIVE_PROFILE_STREAM_1");
		Set(value, "ENC_1_ACTIVE_PROFILE_STREAM_1_VC");
		SetChanged(true, "ENC_1_ACTIVE_PROFILE_STREAM_1_VC");
		

	}

	/// <summary>
	/// Input 1 stream 2 pick; the _VC copy is marked changed unconditionally, even when the same
	/// entry is picked again.
	/// </summary>
	private void HK_476D540738FCE44AD49273E9BCAF525CADB14989__OnGuiAction()
	{
		string Preset;
		Preset = Value;
		Set(Preset, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX_3_0/MPEG4_ENCODER_PRESET");
		
		Enable(true, "$buttonset");
		
		string value;
		value = Get("ENC_1_ACTIVE_PROFILE_STREAM_2");
		Set(value, "ENC_1_ACTIVE_PROFILE_STREAM_2_VC");
		SetChanged(true, "ENC_1_ACTIVE_PROFILE_STREAM_2_VC");
		

	}

	/// <summary>
	/// Inputs 2 to 4 in this variant share one selection-page collection reached by a relative
	/// path.
	/// </summary>
	private void HK_7C4DD2AF9E05854AC72984DCFCB9B16BE22B45E7__OnValuesReceived()
	{
		string ValueMap_ENC_2_ACTIVE_PROFILE_STREAM_1;
		ValueMap_ENC_2_ACTIVE_PROFILE_STREAM_1 = Get("../MPEG_4_ENCODER_PROFILE_SEL_VIPX1600_3_0/CONF_MPEG4_NAME__COLLECTION", "viom_s1_value");
		SetValueMap(ValueMap_ENC_2_ACTIVE_PROFILE_STREAM_1, "ENC_2_ACTIVE_PROFILE_STREAM_1");
		if (MultipleValue("ENC_2_ACTIVE_PROFILE_STREAM_1_VC"))
		{
			SetMultipleValue("ENC_2_ACTIVE_PROFILE_STREAM_1");
		}
		else
		{
			string value;
			value = Get("ENC_2_ACTIVE_PROFILE_STREAM_1_VC");
			Set(value, "ENC_2_ACTIVE_PROFILE_STREAM_1");
			
		}
		
	}

	/// <summary>
	/// Input 2 stream 1 pick; like every pick handler, it points the single shared preset at this
	/// stream's choice.
	/// </summary>
	private void HK_6200AA377E309DF8D9323C7E64560162BDC81948__OnGuiAction()
	{
		string Preset;
		Preset = Value;
		Set(Preset, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX_3_0/MPEG4_ENCODER_PRESET");
		
		Enable(true, "$buttonset");
		
		string value;
		value = Get("ENC_2_ACTIVE_PROFILE_STREAM_1");
		Set(value, "ENC_2_ACTIVE_PROFILE_STREAM_1_VC");
		SetChanged(true, "ENC_2_ACTIVE_PROFILE_STREAM_1_VC");
		

	}

	/// <summary>
	/// Input 2 stream 2 loading: the value map is set first, then the stored selection or the
	/// multiple-value state.
	/// </summary>
	private void HK_F21B9EC0EC2FA5984C9201077B63AF85F1B60B6C__OnValuesReceived()
	{
		string ValueMap_ENC_2_ACTIVE_PROFILE_STREAM_2;
		ValueMap_ENC_2_ACTIVE_PROFILE_STREAM_2 = Get("../MPEG_4_ENCODER_PROFILE_SEL_VIPX1600_3_0/CONF_MPEG4_NAME__COLLECTION", "viom_s1_value");
		SetValueMap(ValueMap_ENC_2_ACTIVE_PROFILE_STREAM_2, "ENC_2_ACTIVE_PROFILE_STREAM_2");
		if (MultipleValue("ENC_2_ACTIVE_PROFILE_STREAM_2_VC"))
		{
			SetMultipleValue("ENC_2_ACTIVE_PROFILE_STREAM_2");
		}
		else
		{
			string value;
			value = Get("ENC_2_ACTIVE_PROFILE_STREAM_2_VC");
			Set(value, "ENC_2_ACTIVE_PROFILE_STREAM_2");
			
		}
		
	}

	/// <summary>
	/// Input 2 stream 2 pick, copied into ENC_2_ACTIVE_PROFILE_STREAM_2_VC and marked changed.
	/// </summary>
	private void HK_EE6900F568394F341BBEED71BB9ED4BC8B608B08__OnGuiAction()
	{
		string Preset;
		Preset = Value;
		Set(Preset, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX_3_0/MPEG4_ENCODER_PRESET");
		
		Enable(true, "$buttonset");
		
		string value;
		value = Get("ENC_2_ACTIVE_PROFILE_STREAM_2");
		Set(value, "ENC_2_ACTIVE_PROFILE_STREAM_2_VC");
		SetChanged(true, "ENC_2_ACTIVE_PROFILE_STREAM_2_VC");
		

	}

	/// <summary>
	/// Input 3 stream 1 loading from the shared collection.
	/// </summary>
	private void HK_C502D6EC190F7FC59DC0C48F8800C11F06C3A2CE__OnValuesReceived()
	{
		string ValueMap_ENC_3_ACTIVE_PROFILE_STREAM_1;
		ValueMap_ENC_3_ACTIVE_PROFILE_STREAM_1 = Get("../MPEG_4_ENCODER_PROFILE_SEL_VIPX1600_3_0/CONF_MPEG4_NAME__COLLECTION", "viom_s1_value");
		SetValueMap(ValueMap_ENC_3_ACTIVE_PROFILE_STREAM_1, "ENC_3_ACTIVE_PROFILE_STREAM_1");
		if (MultipleValue("ENC_3_ACTIVE_PROFILE_STREAM_1_VC"))
		{
			SetMultipleValue("ENC_3_ACTIVE_PROFILE_STREAM_1");
		}
		else
		{
			string value;
			value = Get("ENC_3_ACTIVE_PROFILE_STREAM_1_VC");
			Set(value, "ENC_3_ACTIVE_PROFILE_STREAM_1");
			
		}
		
	}

	/// <summary>
	/// Input 3 stream 1 pick, copied into its _VC field.
	/// </summary>
	private void HK_4E8A093F21EA9232CDAB8E719722C8DC9C79D742__OnGuiAction()
	{
		string Preset;
		Preset = Value;
		Set(Preset, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX_3_0/MPEG4_ENCODER_PRESET");
		
		Enable(true, "$buttonset");
		
		string value;
		value = Get("ENC_3_ACTIVE_PROFILE_STREAM_1");
		Set(value, "ENC_3_ACTIVE_PROFILE_STREAM_1_VC");
		SetChanged(true, "ENC_3_ACTIVE_PROFILE_STREAM_1_VC");
		

	}

	/// <summary>
	/// Input 3 stream 2 loading, in the same order as the others.
	/// </summary>
	private void HK_48615752AF9CBE2AA091EF039B8AD366C0703A75__OnValuesReceived()
	{
		string ValueMap_ENC_3_ACTIVE_PROFILE_STREAM_2;
		ValueMap_ENC_3_ACTIVE_PROFILE_STREAM_2 = Get("../MPEG_4_ENCODER_PROFILE_SEL_VIPX1600_3_0/CONF_MPEG4_NAME__COLLECTION", "viom_s1_value");
		SetValueMap(ValueMap_ENC_3_ACTIVE_PROFILE_STREAM_2, "ENC_3_ACTIVE_PROFILE_STREAM_2");
		if (MultipleValue("ENC_3_ACTIVE_PROFILE_STREAM_2_VC"))
		{
			SetMultipleValue("ENC_3_ACTIVE_PROFILE_STREAM_2");
		}
		else
		{
			string value;
			value = Get("ENC_3_ACTIVE_PROFILE_STREAM_2_VC");
			Set(value, "ENC_3_ACTIVE_PROFILE_STREAM_2");
			
		}
		
	}

	/// <summary>
	/// Input 3 stream 2 pick, copied into its _VC field.
	/// </summary>
	private void HK_EB93F81CF0EBEF8BCFBBEC6B2C4C76286547A986__OnGuiAction()
	{
		string Preset;
		Preset = Value;
		Set(Preset, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX_3_0/MPEG4_ENCODER_PRESET");
		
		Enable(true, "$buttonset");
		
		string value;
		value = Get("ENC_3_ACTIVE_PROFILE_STREAM_2");
		Set(value, "ENC_3_ACTIVE_PROFILE_STREAM_2_VC");
		SetChanged(true, "ENC_3_ACTIVE_PROFILE_STREAM_2_VC");
		

	}

	/// <summary>
	/// Input 4 stream 1 loading; its _VC field is among the eight that this variant's OnSave
	/// handler unmarks.
	/// </summary>
	private void HK_9F5292FFEB39CBD3D93E4B458094F1D82EAF883B__OnValuesReceived()
	{
		string ValueMap_ENC_4_ACTIVE_PROFILE_STREAM_1;
		ValueMap_ENC_4_ACTIVE_PROFILE_STREAM_1 = Get("../MPEG_4_ENCODER_PROFILE_SEL_VIPX1600_3_0/CONF_MPEG4_NAME__COLLECTION", "viom_s1_value");
		SetValueMap(ValueMap_ENC_4_ACTIVE_PROFILE_STREAM_1, "ENC_4_ACTIVE_PROFILE_STREAM_1");
		if (MultipleValue("ENC_4_ACTIVE_PROFILE_STREAM_1_VC"))
		{
			SetMultipleValue("ENC_4_ACTIVE_PROFILE_STREAM_1");
		}
		else
		{
			string value;
			value = Get("ENC_4_ACTIVE_PROFILE_STREAM_1_VC");
			Set(value, "ENC_4_ACTIVE_PROFILE_STREAM_1");
			
		}
		
	}

	/// <summary>
	/// Input 4 stream 1 pick; the _VC field marked here is unmarked again on save when a profile
	/// setting changed.
	/// </summary>
	private void HK_14079F7E3847C29B0CFD8D6D0D912F19F7300C3F__OnGuiAction()
	{
		string Preset;
		Preset = Value;
		Set(Preset, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX_3_0/MPEG4_ENCODER_PRESET");
		
		Enable(true, "$buttonset");
		
		string value;
		value = Get("ENC_4_ACTIVE_PROFILE_STREAM_1");
		Set(value, "ENC_4_ACTIVE_PROFILE_STREAM_1_VC");
		SetChanged(true, "ENC_4_ACTIVE_PROFILE_STREAM_1_VC");
		

	}

	#endregion
  }
}
