/*
 * Event handlers for one configuration page. Each private method is named by a key and a suffix
 * (OnGuiAction, OnValuesReceived, OnLoad, OnSave or OnValuesSaved) and works through calls such as
 * Get, Set, Enable, SetValueMap, Save and Reload on string keys. Received-value handlers copy
 * device keys into display keys, install value maps, ranges and labels, and enable or disable
 * controls by mode. GUI-action handlers write the acting control's Value back into a backing key,
 * then save, reload or re-arm "$buttonset". Several handlers form pairs that translate keys in
 * opposite directions, so a key renamed in one must be renamed in its partner.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    using Mivotra.Config.ConfigManager;
    
    
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        
        /// <summary>
        /// After a GUI action, runs the two ../Initialization methods, disables the button set,
        /// then saves and reloads the control's own key (CID). The two ExecMethod calls run in the
        /// same order as in the received-values handler that follows.
        /// </summary>
        private void HK_268DDF6C37CC898DDA9F13CB23141CDEFE5F1672__OnGuiAction()
        {
            this.ExecMethod("../Initialization", "UpdateShutterTime");
            this.ExecMethod("../Initialization", "OnExposureChanged");
            this.Enable(false, "$buttonset");
            this.Save(this.CID);
            this.Reload(this.CID);
        }
        
        private void HK_87E1C36AEE095949F52F0DD645DAA96BD16A4BBC__OnValuesReceived()
        {
            this.ExecMethod("../Initialization", "UpdateShutterTime");
            this.ExecMethod("../Initialization", "OnExposureChanged");
        }
        
        /// <summary>
        /// Copies the control's current Value into MinFrameRate and saves only that key. It then
        /// reloads the whole ../Initialization node rather than CID, so sibling values there are
        /// read again as well.
        /// </summary>
        private void HK_0DC1D8C6B62299F8CE843217FA514F3DFB615E50__OnGuiAction()
        {
            this.Enable(false, "$buttonset");
            string val = this.Value;
            this.Set(val, "MinFrameRate");
            this.Save("MinFrameRate");
            this.Reload("../Initialization");
        }
        
        /// <summary>
        /// Same pattern as the MinFrameRate handler, targeting ShutterTime. Set comes before Enable
        /// here, but Enable acts on "$buttonset", not on ShutterTime, so the swapped order does not
        /// change what is saved.
        /// </summary>
        private void HK_5B91805278F8F71CE8A372481B0B32839BD36CDB__OnGuiAction()
        {
            string val = this.Value;
            this.Set(val, "ShutterTime");
            this.Enable(false, "$buttonset");
            this.Save("ShutterTime");
            this.Reload("../Initialization");
        }
        
        private void HK_5B869C5DC2C7C2A096DC2FBE48846213516CD198__OnValuesReceived()
        {
            // Copies the system value straight into ONVIF_PROFILES on every values-received event;
            // nothing is saved.
            string val = this.GetSysVal("$supported_onvif_profiles");
            this.Set(val, "ONVIF_PROFILES");
        }
        
        private void HK_F542EE946008DCCEB646515C5B7ECB2B1EFA9219__OnValuesReceived()
        {
            string val = this.GetSysVal("$supported_onvif_profiles");
            this.Set(val, "ONVIF_PROFILES");
            // ONVIF_SERVICES is filled only where that key exists, so pages without it get no Set
            // on a missing key; profiles are copied unconditionally.
            if (this.Exists("ONVIF_SERVICES"))
            {
                val = this.GetSysVal("$supported_onvif_services");
                this.Set(val, "ONVIF_SERVICES");
            }
        }
        
        /// <summary>
        /// On load, picks the shutter value maps by the "$g4ad_isntsc" system value. Each map is
        /// "raw=label" pairs joined by '|', and the literals are split mid-entry ("180=1/" + "180"
        /// joins to "180=1/180").
        /// </summary>
        private void HK_6E715732FAB14B7128D39CFD0582431D75C4EF63__OnLoad()
        {
            if (this.ConvertToBool(this.GetSysVal("$g4ad_isntsc")))
            {
                // Example: with the flag true, a SHUTTER_SPEED raw value of 250 is shown as
                // "1/250" and 30 as "2x". MaxExposure gets only the four long-exposure entries 4,
                // 8, 15 and 30.
                string map = "1=60x|2=30x|4=15x|8=7.5|15=4x|30=2x|60=1/60|90=1/90|100=1/100|125=1/125|180=1/" +
                    "180|250=1/250|350=1/350|500=1/500|725=1/725|1000=1/1000|1500=1/1500|2000=1/2000" +
                    "|3000=1/3000|4000=1/4000|6000=1/6000|10000=1/10000";
                this.SetValueMap(map, "SHUTTER_SPEED");
                map = "4=15x|8=7.5x|15=4x|30=2x";
                this.SetValueMap(map, "MaxExposure");
            }
            else
            {
                // The false branch uses a different set of raw keys (50, 75, 150 and so on). A raw
                // value present only in the other map, such as 60, has no entry here.
                string map = "1=50x|2=25x|3=16.7x|6=8.3|12=4x|25=2x|50=1/50|75=1/75|100=1/100|120=1/120|150=1/" +
                    "150|215=1/215|300=1/300|425=1/425|600=1/600|1000=1/1000|1250=1/1250|1750=1/1750" +
                    "|2500=1/2500|3500=1/3500|6000=1/6000|10000=1/10000";
                this.SetValueMap(map, "SHUTTER_SPEED");
                map = "3=16.7x|6=8.3x|12=4x|25=2x";
                this.SetValueMap(map, "MaxExposure");
            }
        }
        
        private void HK_D05797F8AC3B55A18894FF79878AA5914E04E60F__OnGuiAction()
        {
            // Saves the control's own key without reloading it, unlike the similar handler that
            // also calls Reload.
            this.Save(this.CID);
        }
        
        /// <summary>
        /// Rebuilds DefaultShutterTime and MAX_FIXED_GAIN from the mode held in this control's
        /// Value (0, 1 or 2). It first chooses the label map for DefaultShutterTime indexes 0..7
        /// from CONF_MAINS_FREQUENCY.
        /// </summary>
        private void HK_0B1CBF82C831746512F2CB8C090581B772691F01__OnValuesReceived()
        {
            // CONF_MAINS_FREQUENCY == 1 selects the map whose index 0 and 1 read "1/50" and
            // "1/100"; any other value, including 0, selects the "1/60" and "1/120" map. Indexes
            // 2..7 read the same in both.
            bool cond = (this.ConvertToInt32(this.Get("CONF_MAINS_FREQUENCY")) == 1);
            if (cond)
            {
                string map = "0=1/50|1=1/100|2=1/250|3=1/500|4=1/1000|5=1/2000|6=1/5000|7=1/10000";
                this.SetValueMap(map, "DefaultShutterTime");
            }
            else
            {
                string map = "0=1/60|1=1/120|2=1/250|3=1/500|4=1/1000|5=1/2000|6=1/5000|7=1/10000";
                this.SetValueMap(map, "DefaultShutterTime");
            }
            // Mode 0 is fixed shutter. DefaultShutterTime stays editable, Sensitivity is disabled,
            // and the value comes from SHUTTER_SPEED instead of SHUTTER_AUTO.
            cond = (this.ConvertToInt32(this.Value) == 0);
            if (cond)
            {
                this.Enable(true, "DefaultShutterTime");
                this.Enable(false, "Sensitivity");
                this.SetLabel(this.tr("Fixed shutter"), "DefaultShutterTime");
                // The inline map turns a raw speed into a 0..7 index. Example: SHUTTER_SPEED 120
                // gives "1", which the 50 Hz-style map shows as "1/100" and the other map as
                // "1/120". Both 50 and 60 fold to index 0.
                string val = this.GetFromValueMap(this.Get("SHUTTER_SPEED"), "50=0|60=0|100=1|120=1|250=2|500=3|1000=4|2000=5|5000=6|10000=7");
                this.Set(val, "DefaultShutterTime");
            }
            else
            {
                // Mode 1 enables both controls and reads SHUTTER_AUTO through the same index map,
                // labelled "Default shutter".
                cond = (this.ConvertToInt32(this.Value) == 1);
                if (cond)
                {
                    this.Enable(true, "DefaultShutterTime");
                    this.Enable(true, "Sensitivity");
                    this.SetLabel(this.tr("Default shutter"), "DefaultShutterTime");
                    string val = this.GetFromValueMap(this.Get("SHUTTER_AUTO"), "50=0|60=0|100=1|120=1|250=2|500=3|1000=4|2000=5|5000=6|10000=7");
                    this.Set(val, "DefaultShutterTime");
                }
                else
                {
                    // Mode 2 shows the SHUTTER_AUTO value but disables both controls. A Value
                    // outside 0..2 leaves the labels, enable states and DefaultShutterTime exactly
                    // as they were.
                    cond = (this.ConvertToInt32(this.Value) == 2);
                    if (cond)
                    {
                        this.Enable(false, "DefaultShutterTime");
                        this.Enable(false, "Sensitivity");
                        this.SetLabel(this.tr("Default shutter"), "DefaultShutterTime");
                        string val = this.GetFromValueMap(this.Get("SHUTTER_AUTO"), "50=0|60=0|100=1|120=1|250=2|500=3|1000=4|2000=5|5000=6|10000=7");
                        this.Set(val, "DefaultShutterTime");
                    }
                }
            }
            // A second pass over the same mode handles gain. Mode 0 shows AGC_MANUAL as "Fixed
            // gain" and mode 1 shows AGC_AUTO_MAX as "Maximum gain". Mode 2 or any other value
            // leaves MAX_FIXED_GAIN untouched.
            cond = (this.ConvertToInt32(this.Value) == 0);
            if (cond)
            {
                this.SetLabel(this.tr("Fixed gain"), "MAX_FIXED_GAIN");
                string val = this.Get("AGC_MANUAL");
                this.Set(val, "MAX_FIXED_GAIN");
            }
            else
            {
                cond = (this.ConvertToInt32(this.Value) == 1);
                if (cond)
                {
                    this.SetLabel(this.tr("Maximum gain"), "MAX_FIXED_GAIN");
                    string val = this.Get("AGC_AUTO_MAX");
                    this.Set(val, "MAX_FIXED_GAIN");
                }
            }
        }
        
        /// <summary>
        /// Sets up the white-balance controls from WhiteBalance/Mode. A LOCAL status disables all
        /// six controls and skips the mode logic entirely.
        /// </summary>
        private void HK_24F7E2D9AD8A5F0AD984AE0BFC7D3F4D963097B6__OnValuesReceived(ConfigXmlLibBase.Status status)
        {
            bool cond = (status == Status.LOCAL);
            if (cond)
            {
                this.Enable(false, "WhiteBalance/Mode", "COLOUR_SPEED", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain", "Saturation");
            }
            else
            {
                // Only modes 0, 3 and 5 are handled. Any other mode changes no enable state, range
                // or value, so whatever the previous event set stays in place.
                int mode = this.GetInt("WhiteBalance/Mode");
                cond = (mode == 0);
                // Mode 0 keeps COLOUR_SPEED enabled and GGain disabled, and shows the *_AUTO red
                // and blue gains.
                if (cond)
                {
                    this.Enable(true, "COLOUR_SPEED");
                    this.Enable(false, "WhiteBalance/GGain");
                    this.Enable(true, "WhiteBalance/Mode");
                    this.Enable(true, "WhiteBalance/RGain");
                    this.Enable(true, "WhiteBalance/BGain");
                    this.Enable(true, "Saturation");
                    // Bounds are set before the gains are written, so each value is placed against
                    // the range of the current mode: ±5 here and in mode 3, ±30 in mode 5.
                    this.SetMin((-5), "WhiteBalance/RGain");
                    this.SetMax(5, "WhiteBalance/RGain");
                    this.SetMin((-5), "WhiteBalance/BGain");
                    this.SetMax(5, "WhiteBalance/BGain");
                    string val = this.Get("RED_GAIN_AUTO");
                    this.Set(val, "WhiteBalance/RGain");
                    val = this.Get("BLUE_GAIN_AUTO");
                    this.Set(val, "WhiteBalance/BGain");
                }
                else
                {
                    // Mode 3 matches mode 0 except that COLOUR_SPEED is disabled and the gains
                    // come from the *_HOLD keys.
                    cond = (mode == 3);
                    if (cond)
                    {
                        this.Enable(false, "COLOUR_SPEED");
                        this.Enable(false, "WhiteBalance/GGain");
                        this.Enable(true, "WhiteBalance/Mode");
                        this.Enable(true, "WhiteBalance/RGain");
                        this.Enable(true, "WhiteBalance/BGain");
                        this.Enable(true, "Saturation");
                        this.SetMin((-5), "WhiteBalance/RGain");
                        this.SetMax(5, "WhiteBalance/RGain");
                        this.SetMin((-5), "WhiteBalance/BGain");
                        this.SetMax(5, "WhiteBalance/BGain");
                        string val = this.Get("RED_GAIN_HOLD");
                        this.Set(val, "WhiteBalance/RGain");
                        val = this.Get("BLUE_GAIN_HOLD");
                        this.Set(val, "WhiteBalance/BGain");
                    }
                    else
                    {
                        // Mode 5 is the only mode that enables GGain, widens the red and blue
                        // range to ±30, and also copies GREEN_GAIN.
                        cond = (mode == 5);
                        if (cond)
                        {
                            this.Enable(false, "COLOUR_SPEED");
                            this.Enable(true, "WhiteBalance/GGain");
                            this.Enable(true, "WhiteBalance/Mode");
                            this.Enable(true, "WhiteBalance/RGain");
                            this.Enable(true, "WhiteBalance/BGain");
                            this.Enable(true, "Saturation");
                            this.SetMin((-30), "WhiteBalance/RGain");
                            this.SetMax(30, "WhiteBalance/RGain");
                            this.SetMin((-30), "WhiteBalance/BGain");
                            this.SetMax(30, "WhiteBalance/BGain");
                            string val = this.Get("RED_GAIN_MANUAL");
                            this.Set(val, "WhiteBalance/RGain");
                            val = this.Get("BLUE_GAIN_MANUAL");
                            this.Set(val, "WhiteBalance/BGain");
                            val = this.Get("GREEN_GAIN");
                            this.Set(val, "WhiteBalance/GGain");
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// After a save with LOCAL status, disables the same six controls that the received-values
        /// handler disables for LOCAL. Any other status leaves the enable states as they are.
        /// </summary>
        private void HK_4F9F8594DB858168962BAC75AAFD1714A9BFDC9A__OnValuesSaved(ConfigXmlLibBase.Status status)
        {
            bool cond = (status == Status.LOCAL);
            if (cond)
            {
                this.Enable(false, "WhiteBalance/Mode", "COLOUR_SPEED", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain", "Saturation");
            }
        }
        
        private void HK_6B0409A2B9B35F22EBDF11FA8DB8E0B404F910AD__OnValuesReceived()
        {
            // Enables .V_PHASE only when .INST_LOCKING converts to 0; any non-zero value disables
            // it. The leading dots distinguish these keys from INST_LOCKING and V_PHASE used by a
            // later handler.
            string val = this.Get(".INST_LOCKING");
            bool cond = (this.ConvertToInt32(val) == 0);
            if (cond)
            {
                this.Enable(true, ".V_PHASE");
            }
            else
            {
                this.Enable(false, ".V_PHASE");
            }
        }
        
        /// <summary>
        /// Asks for confirmation before a full reset. The arguments are text, caption, buttons
        /// "YesNo" and icon "Warning", in that order.
        /// </summary>
        private void HK_F398B430DC7AB0DA807D61CFCD6E6800320B2128__OnGuiAction()
        {
            string dialogName = "MessageBox";
            object[] dialogArgs = new object[4];
            dialogArgs[0] = this.tr("Do you really want to reset all camera settings?");
            dialogArgs[1] = this.tr("Warning");
            dialogArgs[2] = "YesNo";
            dialogArgs[3] = "Warning";
            object result = this.ShowDialog(dialogName, dialogArgs);
            // Only DialogResult.Yes sends the command string; No or closing the box sends nothing.
            bool cond = (((System.Windows.Forms.DialogResult)result) == System.Windows.Forms.DialogResult.Yes);
            if (cond)
            {
                this.Send("bicom:0002017080us");
            }
        }
        
        /// <summary>
        /// Same choice and maps as the earlier OnLoad handler, but installed on ShutterTime and
        /// .MaxExposure instead of SHUTTER_SPEED and MaxExposure.
        /// </summary>
        private void HK_125406414C1D13BB31D6FD46E3B558A917915027__OnLoad()
        {
            if (this.ConvertToBool(this.GetSysVal("$g4ad_isntsc")))
            {
                string map = "1=60x|2=30x|4=15x|8=7.5|15=4x|30=2x|60=1/60|90=1/90|100=1/100|125=1/125|180=1/" +
                    "180|250=1/250|350=1/350|500=1/500|725=1/725|1000=1/1000|1500=1/1500|2000=1/2000" +
                    "|3000=1/3000|4000=1/4000|6000=1/6000|10000=1/10000";
                this.SetValueMap(map, "ShutterTime");
                map = "4=15x|8=7.5x|15=4x|30=2x";
                this.SetValueMap(map, ".MaxExposure");
            }
            else
            {
                string map = "1=50x|2=25x|3=16.7x|6=8.3|12=4x|25=2x|50=1/50|75=1/75|100=1/100|120=1/120|150=1/" +
                    "150|215=1/215|300=1/300|425=1/425|600=1/600|1000=1/1000|1250=1/1250|1750=1/1750" +
                    "|2500=1/2500|3500=1/3500|6000=1/6000|10000=1/10000";
                this.SetValueMap(map, "ShutterTime");
                map = "3=16.7x|6=8.3x|12=4x|25=2x";
                this.SetValueMap(map, ".MaxExposure");
            }
        }
        
        private void HK_CBD7B4C265BBF0D4361716A98FD40DA36EB6E37A__OnGuiAction()
        {
            // Saves and then reloads the control's own key, in that order.
            this.Save(this.CID);
            this.Reload(this.CID);
        }
        
        private void HK_FC0C8C7FEC93560BE9FAC482B360AA1BBC958F95__OnGuiAction()
        {
            // Saves the control's own key only.
            this.Save(this.CID);
        }
        
        private void HK_414BF5FB81F03BDA5617D00817B4D75BDD1415EA__OnValuesReceived()
        {
            // Same rule as the dotted-key handler above, written as one Enable call: V_PHASE is
            // editable only while INST_LOCKING is 0.
            bool cond = (this.ConvertToInt32(this.Get("INST_LOCKING")) == 0);
            this.Enable(cond, "V_PHASE");
        }
        
        private void HK_552F0B17A492BECCCDF8CBC7CA6B568FC16FDF92__OnValuesReceived()
        {
            // cond starts false when WhiteBalance/Mode holds multiple values, so both gains are
            // disabled then. Otherwise they are enabled only for mode 5.
            bool cond = (this.MultipleValue("WhiteBalance/Mode") == false);
            if (cond)
            {
                cond = (this.GetInt("WhiteBalance/Mode") == 5);
            }
            this.Enable(cond, "WhiteBalance/RGain", "WhiteBalance/BGain");
        }
        
        private void HK_FF1C447954EC6E01F68C246463166819A2E3662F__OnValuesReceived()
        {
            // MaxGain is editable whenever AGC is non-zero.
            bool cond = (this.GetInt("AGC") != 0);
            this.Enable(cond, "MaxGain");
            // FREQUENCY 0 installs the 50-series shutter labels and 1 installs the 60-series. Any
            // other value keeps whatever map ShutterTime already had. Unlike the OnLoad maps,
            // these strings pass through tr.
            cond = (this.GetInt("FREQUENCY") == 0);
            if (cond)
            {
                string map = this.tr("1=50x|2=25x|3=16.7x|6=8.3x|12=4x|25=2x|50=1/50|75=1/75|100=1/100|120=1/120|150" +
                        "=1/150|215=1/215|300=1/300|425=1/425|600=1/600|1000=1/1000|1250=1/1250|1750=1/17" +
                        "50|2500=1/2500|3500=1/3500|6000=1/6000|10000=1/10000");
                this.SetValueMap(map, "ShutterTime");
            }
            else
            {
                cond = (this.GetInt("FREQUENCY") == 1);
                if (cond)
                {
                    string map = this.tr("1=60x|2=30x|4=15x|8=7.5x|15=4x|30=2x|60=1/60|90=1/90|100=1/100|125=1/125|180" +
                            "=1/180|250=1/250|350=1/350|500=1/500|725=1/725|1000=1/1000|1500=1/1500|2000=1/20" +
                            "00|3000=1/3000|4000=1/4000|6000=1/6000|10000=1/10000");
                    this.SetValueMap(map, "ShutterTime");
                }
            }
        }
        
        private void HK_D88793BE0171533AB8BD8546F1233E2345F692AA__OnValuesReceived()
        {
            // NoiseReduction/Level is enabled only while NoiseReduction/Enabled is exactly 1.
            bool cond = (this.GetInt("NoiseReduction/Enabled") == 1);
            this.Enable(cond, "NoiseReduction/Level");
        }
        
        private void HK_D3218FD4900185C094C5E0997AFCDBCA0FBA5FD8__OnGuiAction()
        {
            // Applies the same rule as the received-values handler, but reads the acting control's
            // own key (CID) rather than NoiseReduction/Enabled.
            bool cond = (this.GetInt(this.CID) == 1);
            this.Enable(cond, "NoiseReduction/Level");
        }
        
        /// <summary>
        /// Merges BANDING_MODE and MAINS_FREQUENCY into the single FrequencyCompensation/Mode
        /// value. A multiple-value state in either source key is passed on as multiple.
        /// </summary>
        private void HK_2553BAA08FBB0C7490B6398CB8D1C4FFC86E8282__OnValuesReceived()
        {
            bool cond = (this.MultipleValue("BANDING_MODE") == true);
            if (cond)
            {
                this.SetMultipleValue("FrequencyCompensation/Mode");
            }
            else
            {
                // BANDING_MODE 0 shows the mains frequency value itself. Any non-zero banding mode
                // is shown as 2, which the GUI-action handler below maps back.
                cond = (this.GetInt("BANDING_MODE") == 0);
                if (cond)
                {
                    cond = (this.MultipleValue("MAINS_FREQUENCY") == true);
                    if (cond)
                    {
                        this.SetMultipleValue("FrequencyCompensation/Mode");
                    }
                    else
                    {
                        string val = this.Get("MAINS_FREQUENCY");
                        this.Set(val, "FrequencyCompensation/Mode");
                    }
                }
                else
                {
                    this.Set(2, "FrequencyCompensation/Mode");
                }
            }
        }
        
        /// <summary>
        /// Inverse of the received-values handler. Choosing 2 sets BANDING_MODE to 1 and leaves
        /// MAINS_FREQUENCY unchanged; any other choice sets BANDING_MODE to 0 and stores the choice
        /// as MAINS_FREQUENCY. Example: picking 1 stores banding 0 and mains 1, which the received
        /// handler shows as 1 again.
        /// </summary>
        private void HK_86EB470026C46313EE329893051E7D46197F637D__OnGuiAction()
        {
            bool cond = (this.ConvertToInt32(this.Value) == 2);
            if (cond)
            {
                this.Set(1, "BANDING_MODE");
            }
            else
            {
                this.Set(0, "BANDING_MODE");
                string val = this.Value;
                this.Set(val, "MAINS_FREQUENCY");
            }
            // Both keys are saved together before the reload, so the reload reads the pair as
            // written here.
            this.Save("BANDING_MODE", "MAINS_FREQUENCY");
            this.Reload("");
        }
        
        private void HK_18096DFCC36705EB788FAE6A24D3A9A53652C36E__OnValuesReceived()
        {
            // The encoder preset labels come from a collection key read with a second argument.
            // The map is installed first, and ENCODER_PRESET is then written back to itself so
            // that its value is displayed against the new map.
            string map = this.Get("CONF_MPEG4_NAME__COLLECTION", "viom_s1_kp_value");
            this.SetValueMap(map, "ENCODER_PRESET");
            string val = this.Get("ENCODER_PRESET");
            this.Set(val, "ENCODER_PRESET");
        }
        
        private void HK_B1A7CA5E4D336F3E2C3B3E57CAEBA573C94A9673__OnGuiAction()
        {
            bool val = true;
            // Writes true to CONF_MPEG4_DEFAULTS and saves only that key; no reload follows.
            this.Set(val, "CONF_MPEG4_DEFAULTS");
            this.Save("CONF_MPEG4_DEFAULTS");
        }
        
        /// <summary>
        /// Copies audio levels and their maxima into the display controls. SetMax precedes Set for
        /// each control, so the value is written against the device-reported maximum.
        /// </summary>
        private void HK_EE61ED39D9669A798D0E982EC311E90204E4FD8A__OnValuesReceived()
        {
            string val = this.Get("CONF_AUDIO_INPUT_MAX");
            this.SetMax(val, "InputLevel/1");
            // When the level key holds multiple values, the control is marked multiple instead of
            // receiving a value.
            bool cond = (this.MultipleValue("CONF_AUDIO_INPUT_LEVEL") == true);
            if (cond)
            {
                this.SetMultipleValue("InputLevel/1");
            }
            else
            {
                val = this.Get("CONF_AUDIO_INPUT_LEVEL");
                this.Set(val, "InputLevel/1");
            }
            // InputLevel/2 and OutputLevel are filled only where those controls exist, each from
            // its own CONF_* level and maximum.
            cond = this.Exists("InputLevel/2");
            if (cond)
            {
                val = this.Get("CONF_AUDIO_INPUT_MAX");
                this.SetMax(val, "InputLevel/2");
                cond = (this.MultipleValue("CONF_AUDIO_INPUT_LEVEL_2") == true);
                if (cond)
                {
                    this.SetMultipleValue("InputLevel/2");
                }
                else
                {
                    val = this.Get("CONF_AUDIO_INPUT_LEVEL_2");
                    this.Set(val, "InputLevel/2");
                }
            }
            cond = this.Exists("OutputLevel");
            if (cond)
            {
                val = this.Get("CONF_AUDIO_OUTPUT_MAX");
                this.SetMax(val, "OutputLevel");
                cond = (this.MultipleValue("CONF_AUDIO_OUTPUT_LEVEL") == true);
                if (cond)
                {
                    this.SetMultipleValue("OutputLevel");
                }
                else
                {
                    val = this.Get("CONF_AUDIO_OUTPUT_LEVEL");
                    this.Set(val, "OutputLevel");
                }
            }
        }
        
        /// <summary>
        /// Writes the slider value into CONF_AUDIO_INPUT_LEVEL and moves the changed flag from the
        /// control's own key to that backing key, so the backing key is the one flagged. It then
        /// re-enables the button set.
        /// </summary>
        private void HK_B04D9FD6EC18ABDD82391913A354FAB1ACFEFF9A__OnGuiAction()
        {
            string val = this.Value;
            this.Set(val, "CONF_AUDIO_INPUT_LEVEL");
            this.SetChanged(true, "CONF_AUDIO_INPUT_LEVEL");
            this.SetChanged(false, this.CID);
            this.Enable(true, "$buttonset");
        }
        
        /// <summary>
        /// Same as the input-level handler, for CONF_AUDIO_INPUT_LEVEL_2.
        /// </summary>
        private void HK_7FF422A6E836234E4DE0F0E1BDC360064BFECE8D__OnGuiAction()
        {
            string val = this.Value;
            this.Set(val, "CONF_AUDIO_INPUT_LEVEL_2");
            this.SetChanged(true, "CONF_AUDIO_INPUT_LEVEL_2");
            this.SetChanged(false, this.CID);
            this.Enable(true, "$buttonset");
        }
        
        /// <summary>
        /// Same as the input-level handler, for CONF_AUDIO_OUTPUT_LEVEL.
        /// </summary>
        private void HK_5192A13B8E055BE71CD6613FEA5D9C480F78ABFA__OnGuiAction()
        {
            string val = this.Value;
            this.Set(val, "CONF_AUDIO_OUTPUT_LEVEL");
            this.SetChanged(true, "CONF_AUDIO_OUTPUT_LEVEL");
            this.SetChanged(false, this.CID);
            this.Enable(true, "$buttonset");
        }
        
        private void HK_39F6ABA2DFC7A1FC4A8F8C5D70DC444EDE986096__OnGuiAction()
        {
            // Runs the ../Access received-values handler first and disables the DeviceAccess user
            // and password controls afterwards. Those disables are therefore the last change this
            // handler makes to them. Each is touched only if it exists.
            this.ExecMethod("../Access", "OnValuesReceived");
            this.Enable(true, "$buttonset");
            bool cond = this.Exists("../DeviceAccess/User");
            if (cond)
            {
                this.Enable(false, "../DeviceAccess/User");
            }
            cond = this.Exists("../DeviceAccess/Password");
            if (cond)
            {
                this.Enable(false, "../DeviceAccess/Password");
            }
        }
        
        /// <summary>
        /// Splits CONF_DEC_SHOW_FREEZE into an Enable switch and a Sensitivity value. 0 means off,
        /// any other value means on, and that same value is shown as the sensitivity. Example: 3
        /// gives Enable 1 and Sensitivity 3.
        /// </summary>
        private void HK_78C535C8DDD2E330D43D30FACE8E5E91787C02ED__OnValuesReceived()
        {
            bool cond = (this.MultipleValue("CONF_DEC_SHOW_FREEZE") == true);
            // With multiple values, both controls are marked multiple and Enable stays clickable
            // so that a single choice can be made.
            if (cond)
            {
                this.SetMultipleValue("Enable", "Sensitivity");
                this.Enable(true, "Enable");
            }
            else
            {
                cond = (this.ConvertToInt32(this.Get("CONF_DEC_SHOW_FREEZE")) == 0);
                if (cond)
                {
                    this.Set(0, "Enable");
                    this.Enable(false, "Sensitivity");
                }
                else
                {
                    this.Set(1, "Enable");
                    this.Enable(true, "Sensitivity");
                }
                string val = this.Get("CONF_DEC_SHOW_FREEZE");
                this.Set(val, "Sensitivity");
            }
        }
        
        /// <summary>
        /// Before save, folds Sensitivity back into CONF_DEC_SHOW_FREEZE and moves the changed flag
        /// from the two display keys to it. When Enable is still multiple it returns early, so
        /// nothing is written.
        /// </summary>
        private void HK_F00A69D276C88A72DB0FB61B260FD7268BE98963__OnSave()
        {
            bool cond = (this.MultipleValue("Enable") == true);
            if (cond)
            {
                return;
            }
            string val = this.Get("Sensitivity");
            this.Set(val, "CONF_DEC_SHOW_FREEZE");
            this.SetChanged(true, "CONF_DEC_SHOW_FREEZE");
            this.SetChanged(false, "Enable");
            this.SetChanged(false, "Sensitivity");
        }
        
        /// <summary>
        /// Toggling Enable forces Sensitivity to 0 (off, disabled) or 1 (on, enabled) and flags it
        /// changed. The save handler then stores that 0 or 1 as CONF_DEC_SHOW_FREEZE.
        /// </summary>
        private void HK_5B8609E9651A6FC9E56AFC2DA4D6917101DC0211__OnGuiAction()
        {
            bool cond = (this.ConvertToInt32(this.Get("Enable")) == 0);
            if (cond)
            {
                this.Enable(false, "Sensitivity");
                this.Set(0, "Sensitivity");
            }
            else
            {
                this.Enable(true, "Sensitivity");
                this.Set(1, "Sensitivity");
            }
            this.SetChanged(true, "Sensitivity");
            this.Enable(true, "$buttonset");
        }
        
        /// <summary>
        /// Confirms before calling ResetDevice(0); only a Yes answer resets the device.
        /// </summary>
        private void HK_C1437E7A03A96AFC11830EEEBB8A0A98652427CC__OnGuiAction()
        {
            string dialogName = "MessageBox";
            object[] dialogArgs = new object[4];
            dialogArgs[0] = this.tr("Settings will be done after device reset. Reset device now?");
            dialogArgs[1] = this.tr("Warning");
            dialogArgs[2] = "YesNo";
            dialogArgs[3] = "Warning";
            object result = this.ShowDialog(dialogName, dialogArgs);
            bool cond = (((System.Windows.Forms.DialogResult)result) == System.Windows.Forms.DialogResult.Yes);
            if (cond)
            {
                this.ResetDevice(0);
            }
        }
        
        /// <summary>
        /// Opens the image upload dialog with a title and the target name "logo". That same name is
        /// removed by the handler below.
        /// </summary>
        private void HK_B15E889556F5192A8151350A69258C063F51F8F8__OnGuiAction()
        {
            string dialogName = "ShowUploadImageDialog";
            object[] dialogArgs = new object[2];
            dialogArgs[0] = this.tr("Decoder Logo File Upload");
            dialogArgs[1] = "logo";
            this.ShowDialog(dialogName, dialogArgs);
        }
        
        private void HK_982D7F8DC98965D94067AAE06707561BB13A20EB__OnGuiAction()
        {
            // Removes the image uploaded under "logo", matching the name passed to the upload
            // dialog above.
            string methodName = "RemoveDecoderLogo";
            object[] methodArgs = new object[1];
            methodArgs[0] = "logo";
            this.CallMethodInternal(methodName, methodArgs);
        }
        
        /// <summary>
        /// Same upload dialog, targeting "NoCamLogo" with its own title.
        /// </summary>
        private void HK_507150EE256FAFB07448E8F9A544B22DFC40EA63__OnGuiAction()
        {
            string dialogName = "ShowUploadImageDialog";
            object[] dialogArgs = new object[2];
            dialogArgs[0] = this.tr("Decoder Video Loss Logo File Upload");
            dialogArgs[1] = "NoCamLogo";
            this.ShowDialog(dialogName, dialogArgs);
        }
    }
}
