namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib {
    using System.Windows.Forms;

    public partial class ConfigXmlLib : ConfigXmlLibBase {

        /// <summary>
        /// Runs when values arrive: fills the choice list of ENC_4_ACTIVE_PROFILE_STREAM_2 from the
        /// viom_s1_value column of the profile-name collection on the sibling selection page, then
        /// shows the stored profile from the _VC field.
        /// </summary>
        private void HK_427794586B75692D048953C5032ECDC137CF3DC9__OnValuesReceived() {
            SetValueMap(Get("../MPEG_4_ENCODER_PROFILE_SEL_VIPX1600_3_0/CONF_MPEG4_NAME__COLLECTION", "viom_s1_value"), "ENC_4_ACTIVE_PROFILE_STREAM_2");
            // If the _VC field holds differing values, the shown field is put into its
            // multiple-value state instead of showing one of them.
            if (MultipleValue("ENC_4_ACTIVE_PROFILE_STREAM_2_VC")) {
                SetMultipleValue("ENC_4_ACTIVE_PROFILE_STREAM_2");
            }else {
				Set(Get("ENC_4_ACTIVE_PROFILE_STREAM_2_VC"), "ENC_4_ACTIVE_PROFILE_STREAM_2");
}
        }
        /// <summary>
        /// Runs when the user picks a profile: writes the choice to the preset on the profile
        /// configuration page and mirrors the shown field into its _VC companion.
        /// </summary>
        private void HK_F78DEA7C54D78EE22FA91803B99DC77B0D6C8BAF__OnGuiAction() {
            Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX_3_0/MPEG4_ENCODER_PRESET");
            // Enabling the button set lets the user send the change; without it the page gives no
            // way to apply the new choice.
            Enable(true, "$buttonset");  
            Set(Get("ENC_4_ACTIVE_PROFILE_STREAM_2"), "ENC_4_ACTIVE_PROFILE_STREAM_2_VC");
            // Marking the _VC field changed makes it part of the next send, so the mirrored value
            // is written even though the user touched only the shown field.
            SetChanged(true, "ENC_4_ACTIVE_PROFILE_STREAM_2_VC");
        }
        /// <summary>
        /// Fills the choice list of MPEG4_ENCODER_PRESET from the viom_s1_kp_value column of the
        /// same collection that the stream profile handler uses.
        /// </summary>
        private void HK_BED628DE385A7AE08AF4D5D2D0020E6E18CAC48D__OnValuesReceived() {
            SetValueMap(Get("../MPEG_4_ENCODER_PROFILE_SEL_VIPX1600_3_0/CONF_MPEG4_NAME__COLLECTION", "viom_s1_kp_value"), "MPEG4_ENCODER_PRESET");
            Set(Get("MPEG4_ENCODER_PRESET"), "MPEG4_ENCODER_PRESET");
        }
        /// <summary>
        /// Runs after values have been sent; the eight _VC fields are saved only when the
        /// EncoderChanged method reports true, so a plain send with no encoder change writes
        /// nothing extra.
        /// </summary>
        private void HK_B27B13CCB66877E4FCE5C10DAFC91CE7BDF87165__OnValuesSended() {
			// All four channels and both streams are saved in one call, so a change that touches
			// several channels goes out together rather than one channel at a time.
			if(ConvertToBool(ExecMethod("EncoderChanged")))
				Save("../Video1/ENC_1_ACTIVE_PROFILE_STREAM_1_VC", "../Video1/ENC_1_ACTIVE_PROFILE_STREAM_2_VC", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_1_VC", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_2_VC", "../Video3/ENC_3_ACTIVE_PROFILE_STREAM_1_VC", "../Video3/ENC_3_ACTIVE_PROFILE_STREAM_2_VC", "../Video4/ENC_4_ACTIVE_PROFILE_STREAM_1_VC", "../Video4/ENC_4_ACTIVE_PROFILE_STREAM_2_VC");
        }
        /// <summary>
        /// Requests the encoder defaults: the flag is set to true first and then saved in the same
        /// call as all eight _VC fields, so the profile fields are written along with the request.
        /// </summary>
        private void HK_B1CCCE68CF9DF7A5172464E0058378D620FAA5E5__OnGuiAction() {
            Set(true, "CONF_MPEG4_DEFAULTS");
            Save("CONF_MPEG4_DEFAULTS", "../Video1/ENC_1_ACTIVE_PROFILE_STREAM_1_VC", "../Video1/ENC_1_ACTIVE_PROFILE_STREAM_2_VC", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_1_VC", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_2_VC", "../Video3/ENC_3_ACTIVE_PROFILE_STREAM_1_VC", "../Video3/ENC_3_ACTIVE_PROFILE_STREAM_2_VC", "../Video4/ENC_4_ACTIVE_PROFILE_STREAM_1_VC", "../Video4/ENC_4_ACTIVE_PROFILE_STREAM_2_VC");
        }
        /// <summary>
        /// Sends a fixed command string to the device and then reloads this page so the controls
        /// show the values that follow from it.
        /// </summary>
        private void HK_0BBB6747FA60C67463C4321031B0E76DCB1F76E3__OnGuiAction() {
            Send("bicom:0004042008us");
            Reload("PAGE");
        }
        /// <summary>
        /// Sends the same command string as the handler above, but reloads the
        /// PictureSettings_VOT_320V_v2 page instead of this one.
        /// </summary>
        private void HK_766C9626DE7C6BD9C208F87D3FD3D5EBD81C04AA__OnGuiAction() {
            Send("bicom:0004042008us");
            Reload("../PictureSettings_VOT_320V_v2");
        }
		/// <summary>
		/// Asks for confirmation before rebooting; ResetDevice(0) runs only on Yes, and No or
		/// closing the box leaves the device untouched.
		/// </summary>
		private void HK_6ECF51047E5BDF7DC7BF3D63CCB343B91081578C__OnGuiAction() {
			DialogResult result = ShowDialog("MessageBox", tr("Do you really want to reboot the device?"), tr("Warning"), "YesNo", "Warning");

			if (result == DialogResult.Yes)
				ResetDevice(0);
		}
        /// <summary>
        /// Uses the InfoText.SettingToDefaults message and resets the device to its defaults only
        /// when the user answers Yes.
        /// </summary>
        private void HK_28E4550827E1A40A9DEA8982466087530D97E222__OnGuiAction() {
            DialogResult result = ShowDialog("MessageBox", InfoText.SettingToDefaults, tr("Warning"), "YesNo", "Warning");
            if (result == DialogResult.Yes)
                SetDeviceToDefaults();
        }
        /// <summary>
        /// Unpacks the low sixteen bits of CONF_VIDEO_ENC_STREAMING into one boolean field per bit;
        /// bit i-1 feeds field I{i}.
        /// </summary>
        private void HK_001F2D84B3DF19EDE6546AE1C5098E16119A774F__OnValuesReceived() {
            uint val = (uint)GetInt("CONF_VIDEO_ENC_STREAMING");
            for (int i = 1; i <= 16; i++) {
                // Example: for i = 3 the mask is 4; with val = 5 (binary 101), (5 & 4) >> 2 is 1,
                // so CONF_VIDEO_ENC_STREAMING_I3 is set true, while I2 gets (5 & 2) >> 1 = 0 and
                // is set false.
                uint mask = ((uint)1 << (i - 1));
                bool b = ((val & mask) >> (i - 1)) == 1;
                string label = string.Format("CONF_VIDEO_ENC_STREAMING_I{0}", i);
                // Pages that show fewer than sixteen flags simply skip the missing labels, so the
                // same handler works for any number of rows up to sixteen.
                if (Exists(label)) {
                    Set(b, label);
                }
            }
        }
        /// <summary>
        /// Packs the flags back on save, starting from the current value of
        /// CONF_VIDEO_ENC_STREAMING so that bits 16 to 31, and the bits of labels that do not exist
        /// on the page, keep what they held.
        /// </summary>
        private void HK_B7721048217D7420A5CD559A3EF166F078745349__OnSave() {
            uint val = (uint)GetInt("CONF_VIDEO_ENC_STREAMING");
            for (int i = 1; i <= 16; i++) {
                string label = string.Format("CONF_VIDEO_ENC_STREAMING_I{0}", i);
                // Example: starting from val = 5 with I1 unchecked and I2 checked, I1 clears bit 0
                // to give 4 and I2 sets bit 1 to give 6, which is written back below.
                if (Exists(label)) {
                    uint mask = (uint)1 << (i - 1);
                    bool b = GetBool(label);
                    if (b)
                        val |= mask;
                    else
                        val &= (~mask & 0xFFFFFFFF);
                }
            }
            // The packed word is written only once, after the whole loop, so a single change of
            // CONF_VIDEO_ENC_STREAMING carries all sixteen flags.
            Set(val, "CONF_VIDEO_ENC_STREAMING");
        }
        private void HK_668FA0892FB962FF31676DA3554E44B53803AE55__OnValuesReceived() {
            // If the address field holds differing values, the checkbox and read-only state are
            // left as they are, since no single address decides them.
            if (MultipleValue("M_ADDRESS_I1"))
                return;

            bool b = Get("M_ADDRESS_I1") == "0.0.0.0";

            Set(!b, "ENABLE_STREAMING_I1");
            // b.ToString() gives "True" or "False", so an off row locks its address, port and
            // streaming flag while an on row leaves them editable.
            SetAttribute(b.ToString(), "readonly", "M_ADDRESS_I1", "M_PORT_I1", "CONF_VIDEO_ENC_STREAMING_I1");
        }
        /// <summary>
        /// Runs when the user toggles ENABLE_STREAMING_I1: switching on puts back the address from
        /// GetResponse for M_ADDRESS_I1, switching off writes 0.0.0.0.
        /// </summary>
        private void HK_C99372E1330796A867A42563B14185C0D420105D__OnGuiAction() {
            bool b = ConvertToBool(Value);
            if (b) {
                Set(GetResponse("M_ADDRESS_I1"), "M_ADDRESS_I1");
            }else {
                Set("0.0.0.0", "M_ADDRESS_I1");
                // Clearing the streaming flag here means the save handler above also clears bit 0
                // of CONF_VIDEO_ENC_STREAMING, so a disabled row cannot stay marked as streaming.
                Set(false, "CONF_VIDEO_ENC_STREAMING_I1");
            }
            // The checkbox itself is marked unchanged; the change is carried by the address and
            // streaming fields set above.
            SetChanged(false, "ENABLE_STREAMING_I1");
            // The read-only state is the inverse of the new checkbox value, matching what the
            // received handler derives from the address.
            SetAttribute((!b).ToString(), "readonly", "M_ADDRESS_I1", "M_PORT_I1", "CONF_VIDEO_ENC_STREAMING_I1");
            Enable(true, "$buttonset");
        }
        private void HK_93A877A9136938F906F5E73D44D364B785FB6EB0__OnValuesReceived() {
            if (MultipleValue("M_ADDRESS_I2"))
                return;

            bool b = Get("M_ADDRESS_I2") == "0.0.0.0";

            Set(!b, "ENABLE_STREAMING_I2");
            SetAttribute(b.ToString(), "readonly", "M_ADDRESS_I2", "M_PORT_I2", "CONF_VIDEO_ENC_STREAMING_I2");
        }
        /// <summary>
        /// Toggling row 2 restores or blanks M_ADDRESS_I2, and switching it off also clears
        /// CONF_VIDEO_ENC_STREAMING_I2, which feeds bit 1 on save.
        /// </summary>
        private void HK_128ED48196DA0399104995B6428987DD795AC44A__OnGuiAction() {
            bool b = ConvertToBool(Value);
            if (b) {
                Set(GetResponse("M_ADDRESS_I2"), "M_ADDRESS_I2");
            }else {
                Set("0.0.0.0", "M_ADDRESS_I2");
                Set(false, "CONF_VIDEO_ENC_STREAMING_I2");
            }
            SetChanged(false, "ENABLE_STREAMING_I2");
            SetAttribute((!b).ToString(), "readonly", "M_ADDRESS_I2", "M_PORT_I2", "CONF_VIDEO_ENC_STREAMING_I2");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Received handler for row 3; nothing is changed while M_ADDRESS_I3 holds differing
        /// values.
        /// </summary>
        private void HK_618BBD190DAEE1A1A959F9492F8BE4C394F98AA2__OnValuesReceived() {
            if (MultipleValue("M_ADDRESS_I3"))
                return;

            bool b = Get("M_ADDRESS_I3") == "0.0.0.0";

            Set(!b, "ENABLE_STREAMING_I3");
            SetAttribute(b.ToString(), "readonly", "M_ADDRESS_I3", "M_PORT_I3", "CONF_VIDEO_ENC_STREAMING_I3");
        }
        /// <summary>
        /// GUI handler for row 3; switching off clears the flag that feeds bit 2 of the packed
        /// streaming word.
        /// </summary>
        private void HK_13B4C35CC5D336F0F52B69E17C99630AF081F0F2__OnGuiAction() {
            bool b = ConvertToBool(Value);
            if (b) {
                Set(GetResponse("M_ADDRESS_I3"), "M_ADDRESS_I3");
            }else {
                Set("0.0.0.0", "M_ADDRESS_I3");
                Set(false, "CONF_VIDEO_ENC_STREAMING_I3");
            }
            SetChanged(false, "ENABLE_STREAMING_I3");
            SetAttribute((!b).ToString(), "readonly", "M_ADDRESS_I3", "M_PORT_I3", "CONF_VIDEO_ENC_STREAMING_I3");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Received handler for row 4, deriving ENABLE_STREAMING_I4 from whether M_ADDRESS_I4 is
        /// 0.0.0.0.
        /// </summary>
        private void HK_EE87381D44F0B87ED48DCF8DE0EF6938AAE13961__OnValuesReceived() {
            if (MultipleValue("M_ADDRESS_I4"))
                return;

            bool b = Get("M_ADDRESS_I4") == "0.0.0.0";

            Set(!b, "ENABLE_STREAMING_I4");
            SetAttribute(b.ToString(), "readonly", "M_ADDRESS_I4", "M_PORT_I4", "CONF_VIDEO_ENC_STREAMING_I4");
        }
        /// <summary>
        /// GUI handler for row 4; the button set is enabled last so the change can be sent.
        /// </summary>
        private void HK_97B13BB4E54B62506CA22EF8B658EB6B931F6F2E__OnGuiAction() {
            bool b = ConvertToBool(Value);
            if (b) {
                Set(GetResponse("M_ADDRESS_I4"), "M_ADDRESS_I4");
            }else {
                Set("0.0.0.0", "M_ADDRESS_I4");
                Set(false, "CONF_VIDEO_ENC_STREAMING_I4");
            }
            SetChanged(false, "ENABLE_STREAMING_I4");
            SetAttribute((!b).ToString(), "readonly", "M_ADDRESS_I4", "M_PORT_I4", "CONF_VIDEO_ENC_STREAMING_I4");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Received handler for row 5, locking the row when its address is 0.0.0.0.
        /// </summary>
        private void HK_B227BDD0D247C564F4199A88545AF61251EFBE75__OnValuesReceived() {
            if (MultipleValue("M_ADDRESS_I5"))
                return;

            bool b = Get("M_ADDRESS_I5") == "0.0.0.0";

            Set(!b, "ENABLE_STREAMING_I5");
            SetAttribute(b.ToString(), "readonly", "M_ADDRESS_I5", "M_PORT_I5", "CONF_VIDEO_ENC_STREAMING_I5");
        }
        /// <summary>
        /// GUI handler for row 5; switching off clears the flag that feeds bit 4.
        /// </summary>
        private void HK_F89FF9C02172FEC758F54C3D44FCA608D0DB0AE3__OnGuiAction() {
            bool b = ConvertToBool(Value);
            if (b) {
                Set(GetResponse("M_ADDRESS_I5"), "M_ADDRESS_I5");
            }else {
                Set("0.0.0.0", "M_ADDRESS_I5");
                Set(false, "CONF_VIDEO_ENC_STREAMING_I5");
            }
            SetChanged(false, "ENABLE_STREAMING_I5");
            SetAttribute((!b).ToString(), "readonly", "M_ADDRESS_I5", "M_PORT_I5", "CONF_VIDEO_ENC_STREAMING_I5");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Received handler for row 6.
        /// </summary>
        private void HK_82AF921939D012216599D1166F4599C568EA9832__OnValuesReceived() {
            if (MultipleValue("M_ADDRESS_I6"))
                return;

            bool b = Get("M_ADDRESS_I6") == "0.0.0.0";

            Set(!b, "ENABLE_STREAMING_I6");
            SetAttribute(b.ToString(), "readonly", "M_ADDRESS_I6", "M_PORT_I6", "CONF_VIDEO_ENC_STREAMING_I6");
        }
        /// <summary>
        /// GUI handler for row 6; switching off clears the flag that feeds bit 5.
        /// </summary>
        private void HK_08F7A352668EDDA4F73F12343569D393084C766C__OnGuiAction() {
            bool b = ConvertToBool(Value);
            if (b) {
                Set(GetResponse("M_ADDRESS_I6"), "M_ADDRESS_I6");
            }else {
                Set("0.0.0.0", "M_ADDRESS_I6");
                Set(false, "CONF_VIDEO_ENC_STREAMING_I6");
            }
            SetChanged(false, "ENABLE_STREAMING_I6");
            SetAttribute((!b).ToString(), "readonly", "M_ADDRESS_I6", "M_PORT_I6", "CONF_VIDEO_ENC_STREAMING_I6");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Received handler for row 7.
        /// </summary>
        private void HK_3331C1C2992BF7FB4409B8EA331140A609164653__OnValuesReceived() {
            if (MultipleValue("M_ADDRESS_I7"))
                return;

            bool b = Get("M_ADDRESS_I7") == "0.0.0.0";

            Set(!b, "ENABLE_STREAMING_I7");
            SetAttribute(b.ToString(), "readonly", "M_ADDRESS_I7", "M_PORT_I7", "CONF_VIDEO_ENC_STREAMING_I7");
        }
        /// <summary>
        /// GUI handler for row 7; switching off clears the flag that feeds bit 6.
        /// </summary>
        private void HK_517277BDF2C797F71A7A80DA856E6AE428A0A8D3__OnGuiAction() {
            bool b = ConvertToBool(Value);
            if (b) {
                Set(GetResponse("M_ADDRESS_I7"), "M_ADDRESS_I7");
            }else {
                Set("0.0.0.0", "M_ADDRESS_I7");
                Set(false, "CONF_VIDEO_ENC_STREAMING_I7");
            }
            SetChanged(false, "ENABLE_STREAMING_I7");
            SetAttribute((!b).ToString(), "readonly", "M_ADDRESS_I7", "M_PORT_I7", "CONF_VIDEO_ENC_STREAMING_I7");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Received handler for row 8.
        /// </summary>
        private void HK_02EB5E2DDD934FA6B75156A0313C8925658EDE58__OnValuesReceived() {
            if (MultipleValue("M_ADDRESS_I8"))
                return;

            bool b = Get("M_ADDRESS_I8") == "0.0.0.0";

            Set(!b, "ENABLE_STREAMING_I8");
            SetAttribute(b.ToString(), "readonly", "M_ADDRESS_I8", "M_PORT_I8", "CONF_VIDEO_ENC_STREAMING_I8");
        }
        /// <summary>
        /// GUI handler for row 8; switching off clears the flag that feeds bit 7.
        /// </summary>
        private void HK_816BCF549C8D3BDEDBF65247E7D071B8FC96123A__OnGuiAction() {
            bool b = ConvertToBool(Value);
            if (b) {
                Set(GetResponse("M_ADDRESS_I8"), "M_ADDRESS_I8");
            }else {
                Set("0.0.0.0", "M_ADDRESS_I8");
                Set(false, "CONF_VIDEO_ENC_STREAMING_I8");
            }
            SetChanged(false, "ENABLE_STREAMING_I8");
            SetAttribute((!b).ToString(), "readonly", "M_ADDRESS_I8", "M_PORT_I8", "CONF_VIDEO_ENC_STREAMING_I8");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Received handler for row 9.
        /// </summary>
        private void HK_F750A9989AC7B3E83F33CB1AEAE65FF96D2E6504__OnValuesReceived() {
            if (MultipleValue("M_ADDRESS_I9"))
                return;

            bool b = Get("M_ADDRESS_I9") == "0.0.0.0";

            Set(!b, "ENABLE_STREAMING_I9");
            SetAttribute(b.ToString(), "readonly", "M_ADDRESS_I9", "M_PORT_I9", "CONF_VIDEO_ENC_STREAMING_I9");
        }
        /// <summary>
        /// GUI handler for row 9; switching off clears the flag that feeds bit 8.
        /// </summary>
        private void HK_BADB667AEC63DA021133E2C38B2C8FF82013F349__OnGuiAction() {
            bool b = ConvertToBool(Value);
            if (b) {
                Set(GetResponse("M_ADDRESS_I9"), "M_ADDRESS_I9");
            }else {
                Set("0.0.0.0", "M_ADDRESS_I9");
                Set(false, "CONF_VIDEO_ENC_STREAMING_I9");
            }
            SetChanged(false, "ENABLE_STREAMING_I9");
            SetAttribute((!b).ToString(), "readonly", "M_ADDRESS_I9", "M_PORT_I9", "CONF_VIDEO_ENC_STREAMING_I9");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Received handler for row 10; the label suffix I10 matches the label the packing loop
        /// builds for i = 10.
        /// </summary>
        private void HK_3F1B78D81157DC49CD72B3752E61E29FA6AAC3EA__OnValuesReceived() {
            if (MultipleValue("M_ADDRESS_I10"))
                return;

            bool b = Get("M_ADDRESS_I10") == "0.0.0.0";

            Set(!b, "ENABLE_STREAMING_I10");
            SetAttribute(b.ToString(), "readonly", "M_ADDRESS_I10", "M_PORT_I10", "CONF_VIDEO_ENC_STREAMING_I10");
        }
        /// <summary>
        /// GUI handler for row 10; switching off clears the flag that feeds bit 9.
        /// </summary>
        private void HK_8FF827F18F6A20C837CC5084EAF6091B6BA5DD87__OnGuiAction() {
            bool b = ConvertToBool(Value);
            if (b) {
                Set(GetResponse("M_ADDRESS_I10"), "M_ADDRESS_I10");
            }else {
                Set("0.0.0.0", "M_ADDRESS_I10");
                Set(false, "CONF_VIDEO_ENC_STREAMING_I10");
            }
            SetChanged(false, "ENABLE_STREAMING_I10");
            SetAttribute((!b).ToString(), "readonly", "M_ADDRESS_I10", "M_PORT_I10", "CONF_VIDEO_ENC_STREAMING_I10");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Received handler for row 11.
        /// </summary>
        private void HK_6F68A020DC241BF6FD2D80DAD2230A954369616A__OnValuesReceived() {
            if (MultipleValue("M_ADDRESS_I11"))
                return;

            bool b = Get("M_ADDRESS_I11") == "0.0.0.0";

            Set(!b, "ENABLE_STREAMING_I11");
            SetAttribute(b.ToString(), "readonly", "M_ADDRESS_I11", "M_PORT_I11", "CONF_VIDEO_ENC_STREAMING_I11");
        }
        /// <summary>
        /// GUI handler for row 11; switching off clears the flag that feeds bit 10.
        /// </summary>
        private void HK_CB760BB3CEA7E30EB6274A2FFDBA893F86A6A636__OnGuiAction() {
            bool b = ConvertToBool(Value);
            if (b) {
                Set(GetResponse("M_ADDRESS_I11"), "M_ADDRESS_I11");
            }else {
                Set("0.0.0.0", "M_ADDRESS_I11");
                Set(false, "CONF_VIDEO_ENC_STREAMING_I11");
            }
            SetChanged(false, "ENABLE_STREAMING_I11");
            SetAttribute((!b).ToString(), "readonly", "M_ADDRESS_I11", "M_PORT_I11", "CONF_VIDEO_ENC_STREAMING_I11");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Received handler for row 12.
        /// </summary>
        private void HK_8D8BC206D877D016B6CFAC15142452AA29AD9D2B__OnValuesReceived() {
            if (MultipleValue("M_ADDRESS_I12"))
                return;

            bool b = Get("M_ADDRESS_I12") == "0.0.0.0";

            Set(!b, "ENABLE_STREAMING_I12");
            SetAttribute(b.ToString(), "readonly", "M_ADDRESS_I12", "M_PORT_I12", "CONF_VIDEO_ENC_STREAMING_I12");
        }
        /// <summary>
        /// GUI handler for row 12; switching off clears the flag that feeds bit 11.
        /// </summary>
        private void HK_EE94987A17608ADF148D96C359D495862EB862D4__OnGuiAction() {
            bool b = ConvertToBool(Value);
            if (b) {
                Set(GetResponse("M_ADDRESS_I12"), "M_ADDRESS_I12");
            }else {
                Set("0.0.0.0", "M_ADDRESS_I12");
                Set(false, "CONF_VIDEO_ENC_STREAMING_I12");
            }
            SetChanged(false, "ENABLE_STREAMING_I12");
            SetAttribute((!b).ToString(), "readonly", "M_ADDRESS_I12", "M_PORT_I12", "CONF_VIDEO_ENC_STREAMING_I12");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Received handler for row 13; like the others it sets ENABLE_STREAMING_I13 and locks
        /// M_ADDRESS_I13, M_PORT_I13 and CONF_VIDEO_ENC_STREAMING_I13 when the address is 0.0.0.0.
        /// </summary>
        private void HK_4133EC47D605009F8675F8E6F2F9E62884F3B19A__OnValuesReceived() {
            if (MultipleValue("M_ADDRESS_I13"))
                return;

            bool b = Get("M_ADDRESS_I13") == "0.0.0.0";

            Set(!b, "ENABLE_STREAMING_I13");
            SetAttribute(b.ToString(), "readonly", "M_ADDRESS_I13", "M_PORT_I13", "CONF_VIDEO_ENC_STREAMING_I13");
        }
    }
}
