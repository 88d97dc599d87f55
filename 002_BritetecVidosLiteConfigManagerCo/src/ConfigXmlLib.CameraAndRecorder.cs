/*
 * Private handlers fill camera, recorder, video-output, time and e-mail controls from device
 * values in OnLoad or OnValuesReceived. They write edits back in OnGuiAction or OnValuesSaved.
 * Several controls stand for joined strings: the resolution is width, height and refresh rate
 * joined by 'x', the date and time formats are joined by a space, and the time zone and its
 * description by '#'. When selected devices disagree, a read returns "__MULTIPLE__" and the
 * handler shows the mixed state instead of a value. Handlers also call one another by name through
 * ExecMethod, for example SetReceiverCtrlValue, UpdateTimeFormatInCache, SaveFrameFormat,
 * EnableShutterTime and UpdateShutterTime.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib {
    public partial class ConfigXmlLib : ConfigXmlLibBase {
        /// <summary>
        /// Offers dynamic-engine value 2 only when any of four system flags is true. Otherwise the
        /// map skips from 1 to 3, so the remaining entries keep their stored numbers.
        /// </summary>
        private void HK_DC8E095066C4ED4D2BCE00214E4A14D794F334B4__OnLoad() {
            if (ConvertToBool(GetSysVal("$bdt_flexidome_ndn_498_p_iva")) || ConvertToBool(GetSysVal("$bdt_flexidome_ndn_498_p")) || ConvertToBool(GetSysVal("$bdt_nei_30_ir_imager")) || ConvertToBool(GetSysVal("$bdt_dinion_nbn_498_p_iva"))) {
                SetValueMap("0=Off|1=XF Dynamic|2=2X Dynamic|3=Smart BLC", "DynamicEngine");
            }
            else {
                SetValueMap("0=Off|1=XF Dynamic|3=Smart BLC", "DynamicEngine");
            }
        }

        private void HK_E81AE73968F396FCC151E8003697CBCB91F34EDC__OnGuiAction() {
            OpenInBrowser(GetSysVal("$device_http_url"), "lenswizard.htm");
        }

        private void HK_9486DEF53A3E04100C61920F7ACCFCF4CA740697__OnGuiAction() {
            // Asks for confirmation first. Only a Yes answer sends the fixed bicom command, and
            // any other result sends nothing.
            System.Windows.Forms.DialogResult resDlg = ShowDialog("MessageBox", tr("Do you really want to reset all camera settings?"), tr("Warning"), "YesNo", "Warning");
            if (resDlg == System.Windows.Forms.DialogResult.Yes) {
                Send("bicom:0002017080us");
            }
        }

        /// <summary>
        /// Picks the output-source choices by device type. When AllBicomDeviceTypesMatch accepts
        /// the first list, four sources are offered; when it accepts the second list, two are
        /// offered; otherwise the control only shows the mixed state.
        /// </summary>
        private void HK_B850581EF8BE63176A32C56DFB586D7DAE0A0D15__OnValuesReceived() {
            if (AllBicomDeviceTypesMatch(new int[] {0x2C0C1011, 0x2D0C1011, 0x00000C14})) {
                // The map keys are stored values, not positions, so 3 may be listed before 2.
                SetValueMap(tr("0=External device|1=MOTION+/IVA|3=IR filter toggle|2=Monochrome mode"), CID);
                Set(Get("IO_OUTPUT_SOURCE"), CID);
                // The shown value was just copied from the device, so it is not flagged as changed
                // and the button set stays disabled.
                SetChanged(false, CID);
                Enable(false, "$buttonset");
            }
            else if (AllBicomDeviceTypesMatch(new int[] {0x2C0C1213, 0x2D0C1213})) {
                SetValueMap(tr("0=External device|1=MOTION+/IVA"), CID);
                Set(Get("IO_OUTPUT_SOURCE"), CID);
                SetChanged(false, CID);
                Enable(false, "$buttonset");
            }
            else {
                SetMultipleValue(CID);
            }
        }

        /// <summary>
        /// Copies the chosen source into IO_OUTPUT_SOURCE and flags that key rather than the
        /// control, so the next save writes it.
        /// </summary>
        private void HK_298D3BE13EE753ED8A8A95D1A6B96DA79E7C4854__OnGuiAction() {
            Set(Value, "IO_OUTPUT_SOURCE");
            SetChanged(true, "IO_OUTPUT_SOURCE");
        }

        /// <summary>
        /// Builds the shutter list for the video standard. When $g4ad_ispal is true it uses 25, 50
        /// and 100; otherwise it uses 30, 60 and 120. The slowest entry is offered only when WDRBLC
        /// is 0 or 1. For example, $g4ad_ispal true with WDRBLC 2 gives a list that starts at
        /// 50=1/50.
        /// </summary>
        private void HK_213F265F3E7DD37C072FC1C399810ACCBBF8C381__OnValuesReceived() {
            string shutterValMap = "";
            int curWDRBLC = ConvertToInt32(Get("WDRBLC"));
            int curExpMode = GetInt("Mode");
            int curAGC = GetInt("AGC");
            if (ConvertToBool(GetSysVal("$g4ad_ispal"))) {
                if ((curWDRBLC == 0) || (curWDRBLC == 1)) shutterValMap = "25=1/25|";
                shutterValMap += "50=1/50|100=1/100|";
            }
            else {
                if ((curWDRBLC == 0) || (curWDRBLC == 1)) shutterValMap = "30=1/30|";
                shutterValMap += "60=1/60|120=1/120|";
            }
            shutterValMap += "250=1/250|500=1/500|1000=1/1000|2000=1/2000|5000=1/5000|10000=1/10000";

            SetValueMap(shutterValMap, "DefaultShutterTime");

            // Mode 0 shows SHUTTER_SPEED as a fixed shutter and disables Sensitivity. Mode 1 shows
            // SHUTTER_AUTO and enables both controls. Mode 2 shows SHUTTER_AUTO but disables both.
            // Any other mode leaves the labels and enable states unchanged.
            switch (curExpMode) {
                case 0:
                    Enable(true, "DefaultShutterTime");
                    Enable(false, "Sensitivity");
                    SetLabel(tr("Fixed shutter"), "DefaultShutterTime");
                    Set(Get("SHUTTER_SPEED"), "DefaultShutterTime");
                    break;
                case 1:
                    Enable(true, "DefaultShutterTime");
                    Enable(true, "Sensitivity");
                    SetLabel(tr("Default shutter"), "DefaultShutterTime");
                    Set(Get("SHUTTER_AUTO"), "DefaultShutterTime");
                    break;
                case 2:
                    Enable(false, "DefaultShutterTime");
                    Enable(false, "Sensitivity");
                    SetLabel(tr("Default shutter"), "DefaultShutterTime");
                    Set(Get("SHUTTER_AUTO"), "DefaultShutterTime");
                    break;
            }
            // AGC 0 shows AGC_MANUAL as fixed gain and AGC 1 shows AGC_AUTO_MAX. Any other value
            // leaves MaxGain as it was.
            if (curAGC == 0) {
                SetLabel(tr("Fixed gain"), "MaxGain");
                Set(Get("AGC_MANUAL"), "MaxGain");
            }
            else if (curAGC == 1) {
                SetLabel(tr("Maximum gain"), "MaxGain");
                Set(Get("AGC_AUTO_MAX"), "MaxGain");
            }
        }

        private void HK_A83C1CEB4CD0F9E2C4809A89C274BD7A2A25373D__OnValuesSaved() {
            // Reloads the whole ../Exposure page after a save, not only the saved keys.
            Reload("../Exposure");
        }

        private void HK_54218A8AD2AB232FBF60B63E8F7377A85473B410__OnGuiAction() {
            // Writes Mode to the device as soon as it is edited.
            Save("Mode");
        }

        /// <summary>
        /// DefaultShutterTime stands for two keys. Mode 0 stores the edit in SHUTTER_SPEED and any
        /// other mode stores it in SHUTTER_AUTO, and only that key is saved. The control's own flag
        /// is cleared, so the control is not saved itself.
        /// </summary>
        private void HK_A7A6EC437ED3854FEECE95FBE7D84F453645C593__OnGuiAction() {
            SetChanged(false, "DefaultShutterTime");
            if (ConvertToInt32(Get("Mode")) == 0) {
                Set(Value, "SHUTTER_SPEED");
                Save("SHUTTER_SPEED");
            }
            else {
                Set(Value, "SHUTTER_AUTO");
                Save("SHUTTER_AUTO");
            }
        }

        private void HK_7E27114636880F689907CC5B1F1835F020A112BA__OnGuiAction() {
            // Saves AGC, then reloads both gain keys, AGC and MaxGain, so MaxGain is refilled from
            // the key that matches the new AGC value.
            Save("AGC");
            Reload("AGC_AUTO_MAX", "AGC_MANUAL", "AGC", "MaxGain");
        }

        /// <summary>
        /// Same split as for the shutter: AGC 0 stores MaxGain in AGC_MANUAL, and any other value
        /// stores it in AGC_AUTO_MAX.
        /// </summary>
        private void HK_21A0B71E10941D1E582E3FACA2EF0EDB9C8DF14D__OnGuiAction() {
            SetChanged(false, "MaxGain");
            if (ConvertToInt32(Get("AGC")) == 0) {
                Set(Get("MaxGain"), "AGC_MANUAL");
                Save("AGC_MANUAL");
            }
            else {
                Set(Get("MaxGain"), "AGC_AUTO_MAX");
                Save("AGC_AUTO_MAX");
            }
        }

        private void HK_78BF31CA63AF202499AC9F8665C5D7CA6D11FCDE__OnGuiAction() {
            OpenInBrowser(GetSysVal("$device_http_url"), "backfocus.htm");
        }

        private void HK_8E9033428EC2848C977E56E8BDECF12E2128E620__OnValuesReceived() {
            // Shows IO_OUTPUT_SOURCE without changing the value map.
            Set(Get("IO_OUTPUT_SOURCE"), CID);
        }

        private void HK_F119A52D58E165C0B5C2E1D0177DF8CB833AAEBF__OnGuiAction() {
            // Unlike the first output-source handler, this one also enables the button set.
            Set(Value, "IO_OUTPUT_SOURCE");
            SetChanged(true, "IO_OUTPUT_SOURCE");
            Enable(true, "$buttonset");
        }

        private void HK_5897124311863B9D43E852E54A06BF3C2889D9E5__OnGuiAction() {
            // Opens the device URL with "&config_start=1" appended and no page name.
            OpenInBrowser(GetSysVal("$device_http_url") + "&config_start=1");
        }

        private void HK_A58A193615EA3D582363BF6F2B2CE9E55D3A2B84__OnLoad() {
            // An empty $divar_ct_exe value disables the tool button, so ExecApp is not offered
            // without a program.
            if (GetSysVal("$divar_ct_exe").Length == 0) {
                Enable(false, "RUN_DIVAR_CONFIG_TOOL");
            }
        }

        private void HK_BF9283A62C03F13EB1138D90532EAE39D2D3C963__OnGuiAction() {
            ExecApp("divar_ct_exe");
        }

        private void HK_83EFE630343836F0B98CDB4064972D5197CD3E87__OnGuiAction() {
            OpenInBrowser(GetSysVal("$device_http_url"));
        }

        /// <summary>
        /// Joins two CMET flags into one multi-select value. Each flag equal to "1" adds its name,
        /// so both flags set give "DAV|ASF" and neither gives an empty string. A mixed flag shows
        /// the mixed state and returns at once, so DAV is never shown alone while ASF differs.
        /// </summary>
        private void HK_53907C2B664452BC87F211DEF3B62C78C1704BA6__OnValuesReceived() {
            string exportType = "";
            string val = Get("CMET", "ExportType.DAV");
            if (val == "__MULTIPLE__") {
                SetMultipleValue("ExportType");
                return;
            }
            else if (val == "1") {
                exportType = "DAV";
            }
            val = Get("CMET", "ExportType.ASF");
            if (val == "__MULTIPLE__") {
                SetMultipleValue("ExportType");
                return;
            }
            else if (val == "1") {
                if (exportType.Length > 0) exportType += "|";
                exportType += "ASF";
            }
            Set(exportType, "ExportType");
        }

        private void HK_9794E505D5359AA315E3ECEEB1E32CB3F51C8102__OnGuiAction() {
            string val = Value;
            // Splits the selection back: each flag becomes "1" when its name appears in the value
            // and "0" otherwise. The control's own flag is then cleared so that the control is not
            // saved itself.
            SetByKey(val.Contains("DAV") ? "1" : "0", "ExportType.DAV", "CMET");
            SetByKey(val.Contains("ASF") ? "1" : "0", "ExportType.ASF", "CMET");
            SetChanged(false, CID);
        }

        private void HK_08AB52C66E9A946E5AB3264D08344E0DB537E49D__OnGuiAction() {
            System.Windows.Forms.DialogResult resDlg = ShowDialog("MessageBox", tr("Do you really want to reboot the device?"), tr("Warning"), "YesNo", "Warning");
            // Reboots with ResetDevice(0) only after a Yes answer.
            if (resDlg == System.Windows.Forms.DialogResult.Yes) {
                ResetDevice(0);
            }
        }

        /// <summary>
        /// Joins width, height and refresh rate; for example, 1920, 1080 and 60 give
        /// "1920x1080x60". If any one part differs between devices, the whole control shows the
        /// mixed state.
        /// </summary>
        private void HK_2E654E65973D28C6A36C147B39BB26CB63F68E80__OnValuesReceived() {
            string width = Get("../CMG/CGI", "VideoOut[0].Mode.Width");
            string height = Get("../CMG/CGI", "VideoOut[0].Mode.Height");
            string refRate = Get("../CMG/CGI", "VideoOut[0].Mode.RefreshRate");
            if ((width == "__MULTIPLE__") || (height == "__MULTIPLE__") || (refRate == "__MULTIPLE__")) {
                SetMultipleValue("Resolution");
            }
            else {
                Set(width + "x" + height + "x" + refRate, "Resolution");
            }
        }

        private void HK_C714589BFE61F149082A6829FD80E59593AF444D__OnValuesSaved() {
            // After the resolution is saved, resets the device with an argument of 5000.
            ResetDevice(5000);
        }

        private void HK_3A19233F7151C85C74967474B0231B78069E6660__OnGuiAction() {
            string[] values = Get(CID).Split('x');
            // Reverses the join. A value without exactly three 'x'-separated parts writes nothing.
            if (values.Length != 3) return;
            SetByKey(values[0], "VideoOut[0].Mode.Width", "../CMG/CGI");
            SetByKey(values[1], "VideoOut[0].Mode.Height", "../CMG/CGI");
            SetByKey(values[2], "VideoOut[0].Mode.RefreshRate", "../CMG/CGI");
            SetChanged(false, CID);
        }

        private void HK_A3DAE3435BCE5F8E916E612CD642B1A967E8C6FC__OnValuesReceived() {
            // The time-zone choices come from the device's VMTimeZones value, not from a fixed
            // list.
            SetValueMap(Get("../CMG/CMN", "VMTimeZones"), "TimeZone");

            string val = Get("../CMG/CML", "Locales.TimeFormat");
            if (val == "__MULTIPLE__") {
                SetMultipleValue("DateFormat", "TimeFormat");
            }
            else {
                // Locales.TimeFormat holds the date and time formats separated by one space. A
                // value that does not split into exactly two parts leaves both controls unchanged.
                string[] vals = val.Split(' ');
                if (vals.Length == 2) {
                    Set(vals[0], "DateFormat");
                    Set(vals[1], "TimeFormat");
                }
            }
        }

        private void HK_E0A103BD70035B1ED56C3F93769045EFF5B42774__UpdateTimeFormatInCache() {
            // Rebuilds that string from the two controls. It must use the same single space as the
            // split above, or the next read would fail the two-part check.
            string val = Get("DateFormat") + " " + Get("TimeFormat");
            SetByKey(val, "Locales.TimeFormat", "../CMG/CML");
        }

        private void HK_5E97E7390E506F20C7B4C564EB37794AA93127D3__OnGuiAction() {
            // Runs UpdateTimeFormatInCache on the current page, so an edit to either format writes
            // both parts.
            ExecMethod(".", "UpdateTimeFormatInCache");
        }

        private void HK_458A50F91397F694C965EFCE5284FFB46D10296F__OnGuiAction() {
            string[] values = Get(CID).Split('#');
            // The value holds the zone and its description joined by '#'. Without exactly one '#',
            // nothing is written.
            if (values.Length != 2) return;
            SetByKey(values[0], "NTP.TimeZone", "../CMG/CMN");
            SetByKey(values[1], "NTP.TimeZoneDesc", "../CMG/CMN");
            SetChanged(false, CID);
        }

        private void HK_50A36FF9B56F5D7E91CF45AFADE93E516E3E6306__OnValuesReceived() {
            string timeZone = Get("../CMG/CMN", "NTP.TimeZone");
            string timeZoneDesc = Get("../CMG/CMN", "NTP.TimeZoneDesc");
            // Only NTP.TimeZone is checked for the mixed state, so a description that differs
            // between devices still shows a joined value.
            if (timeZone == "__MULTIPLE__") {
                SetMultipleValue("../DateTime/TimeZone");
            }
            else {
                Set(timeZone + "#" + timeZoneDesc, "../DateTime/TimeZone");
            }
        }

        private void HK_EEB5842BF4B5F1E002B3249DA548D8A123BCC6C4__OnValuesReceived() {
            // Fills the three receiver controls, indexes 0 to 2, through SetReceiverCtrlValue on
            // the current control.
            ExecMethod(CID, "SetReceiverCtrlValue", "0");
            ExecMethod(CID, "SetReceiverCtrlValue", "1");
            ExecMethod(CID, "SetReceiverCtrlValue", "2");
        }

        private void HK_D2A5D415F827F133C161ECBBEDA9754D40F9CB02__SetReceiverCtrlValue(string index) {
            string playoutPath = "Email.Receivers[" + index + "]";
            string dstPath = "Receiver" + index;

            string playoutVal = Get("CGI", playoutPath);
            if (playoutVal == "__MULTIPLE__") {
                SetMultipleValue(dstPath);
            }
            else {
                string val = "";
                // The device value "none" is shown as an empty field, and any other value is shown
                // as it is.
                if (playoutVal != "none") {
                    val = playoutVal;
                }
                Set(val, dstPath);
            }
        }

        private void HK_765AD0AB77D7A7BB17F8D8C5F2CF36A281C1C413__SetReceiverVCValue(string index) {
            string playoutPath = "Email.Receivers[" + index + "]";
            string srcPath = "Receiver" + index;

            string playoutVal = Get(srcPath);
            string val = playoutVal;
            // An empty or null field is stored as "none", which matches the mapping in
            // SetReceiverCtrlValue.
            if (string.IsNullOrEmpty(playoutVal)) {
                val = "none";
            }
            SetByKey(val, playoutPath, "CGI");
            SetChanged(false, srcPath);
        }

        private void HK_AC230692ADD2CF7BFF3DB2870A277DD92788EC06__OnGuiAction() {
            // Each receiver edit writes only its own index, here 0, then 1 and 2 below.
            ExecMethod(".", "SetReceiverVCValue", "0");
        }

        private void HK_5DBBF28E943880BCB555394E361C004C13D6721D__OnGuiAction() {
            ExecMethod(".", "SetReceiverVCValue", "1");
        }

        private void HK_C577B3052DD490747BF999E9A0347468292327E7__OnGuiAction() {
            ExecMethod(".", "SetReceiverVCValue", "2");
        }

        private void HK_05E10CFE142A871C14D68D9E7628B94426096E6E__OnValuesReceived() {
            // Orientation is touched only when the ORIENTATION key exists.
            if (Exists("ORIENTATION")) {
                if (MultipleValue("ORIENTATION"))
                    SetMultipleValue("Orientation");
                else
                    Set(Get("ORIENTATION"), "Orientation");
            }

            if (MultipleValue("CONF_VIDEO_INPUT_FORMAT_EX")) {
                SetMultipleValue("BaseFramerate", "MAX_FRAME_RATE");
            }
            else {
                // Byte 1 of the format block sets both controls. An odd format gives BaseFramerate
                // 0 and an even one gives 1, and formats 9 and 10 give MAX_FRAME_RATE 1. For
                // example, format 11 gives 0 and 0.
                byte format = GetByte("CONF_VIDEO_INPUT_FORMAT_EX", 1);
                Set(format % 2 == 1 ? 0 : 1, "BaseFramerate");
                switch (format) {
                    case 9:
                    case 10:
                        Set(1, "MAX_FRAME_RATE");
                        break;
                    default:
                        Set(0, "MAX_FRAME_RATE");
                        break;
                }
            }

            SetAttribute(GetTooltipStringRestoreSettings(), "tooltiptext", "RestoreSettings");
            SetAttribute(GetTooltipStringFactoryDefault(), "tooltiptext", "FactoryDefault");
        }

        private void HK_C92AF6689D1E559B7CF2CC08468286D3053EA539__SaveFrameFormat() {
            // Writes 0 at index -2 of the block, then maps the pair back to byte 1: (1,0) gives 9,
            // (1,1) gives 10, (0,0) gives 11 and (0,1) gives 12. Read back, these give the same
            // pair, and any other pair leaves byte 1 as it was.
            SetByte(0, "CONF_VIDEO_INPUT_FORMAT_EX", -2);

            int maxFramerate = ConvertToInt32(Get("MAX_FRAME_RATE"));
            int baseFramerate = ConvertToInt32(Get("BaseFramerate"));
            if ((maxFramerate == 1) && (baseFramerate == 0)) {
                SetByte(9, "CONF_VIDEO_INPUT_FORMAT_EX", 1);
            }
            else if ((maxFramerate == 1) && (baseFramerate == 1)) {
                SetByte(10, "CONF_VIDEO_INPUT_FORMAT_EX", 1);
            }
            else if ((maxFramerate == 0) && (baseFramerate == 0)) {
                SetByte(11, "CONF_VIDEO_INPUT_FORMAT_EX", 1);
            }
            else if ((maxFramerate == 0) && (baseFramerate == 1)) {
                SetByte(12, "CONF_VIDEO_INPUT_FORMAT_EX", 1);
            }

            // Flags the block before Save so the edited bytes are included.
            SetChanged(true, "CONF_VIDEO_INPUT_FORMAT_EX");
            Save();
        }

        private void HK_AC098C122702E6D97F65ED07650F5AF1E0C20C14__OnGuiAction() {
            // Clears the control's own flag and leaves the write to SaveFrameFormat on
            // ../Initialization.
            SetChanged(false, CID);
            ExecMethod("../Initialization", "SaveFrameFormat");
        }

        private void HK_E3DD18CD704AE23E6B57E6E920C6469D2BA98654__OnValuesReceived() {
            // The red and blue gains are editable only in white-balance mode 5.
            bool enable = GetInt("WhiteBalance/Mode") == 5;
            Enable(enable, "WhiteBalance/RGain", "WhiteBalance/BGain");
        }

        private void HK_066BCE6C18440CC267085BE057B7462F0BB4DA4E__OnValuesReceived() {
            int curAGC = GetInt("AGC");
            // AGC 0 enables only FixedGain, and any other value enables MaxGain and
            // AEResponseSpeed. EnableShutterTime runs before UpdateShutterTime.
            Enable(curAGC != 0, "MaxGain", "AEResponseSpeed");
            Enable(curAGC == 0, "FixedGain");
            ExecMethod("EnableShutterTime");
            ExecMethod("UpdateShutterTime");

            //DayNight/SwitchBackThreshold
            if (MultipleValue("NIGHT_MODE_SHUTTER")) {
                SetMultipleValue("DayNight/SwitchBackThreshold");
            }
            else {
                // Maps NIGHT_MODE_SHUTTER to four steps: below -7 gives -11, -7 to 0 gives -3, 1
                // to 8 gives 4, and 9 or more gives 12. For example, 5 is shown as 4.
                int val = GetInt("NIGHT_MODE_SHUTTER");
                int map = 0;
                if (val < -7) map = -11;
                else if (val < 1) map = -3;
                else if (val < 9) map = 4;
                else map = 12;
                Set(map, "DayNight/SwitchBackThreshold");
            }
        }

        private void HK_0619044579BFE628C8A64167FBB1121706BFE968__UpdateShutterTime() {
            // With mixed frame rates, ShutterTime shows the mixed state. MaxExposure and
            // DefaultShutterTime show it only when the $fw_version_be(590) check passes.
            if (MultipleValue("CONF_VIN_BASE_FRAMERATE")) {
                SetMultipleValue("ShutterTime");
                if (GetSysValBool("$fw_version_be(590)")) {
                    SetMultipleValue("MaxExposure");
                    SetMultipleValue("DefaultShutterTime");
                }
            }
            else {
                int currentFramerate = GetInt("CONF_VIN_BASE_FRAMERATE");
                string norm = "";
                string maxExposure = "";
                if (GetSysValBool("$fw_version_be(590)")) {
                    // Rates 25000 and 50000 use the 25-based list, and any other rate uses the
                    // 30-based one. MaxExposure gains 1/25 at 50000 or 1/30 at 60000 and up; for
                    // example, 30000 gives only 4, 8 and 15.
                    switch (currentFramerate) {
                        case 25000:
                        case 50000:
                            norm = tr("1=1/1|2=1/2|3=1/3|6=1/6|12=1/12|25=1/25|50=1/50|75=1/75|100=1/100|120=1/120|150=1/150|215=1/215|300=1/300|425=1/425|600=1/600|1000=1/1000|1250=1/1250|1750=1/1750|2500=1/2500|3500=1/3500|6000=1/6000|10000=1/10000");
                            maxExposure = (currentFramerate < 50000) ? tr("3=1/3|6=1/6|12=1/12") : tr("3=1/3|6=1/6|12=1/12|25=1/25");
                            break;

                        default:
                            norm = tr("1=1/1|2=1/2|4=1/4|8=1/8|15=1/15|30=1/30|60=1/60|90=1/90|100=1/100|125=1/125|180=1/180|250=1/250|350=1/350|500=1/500|725=1/725|1000=1/1000|1500=1/1500|2000=1/2000|3000=1/3000|4000=1/4000|6000=1/6000|10000=1/10000");
                            maxExposure = (currentFramerate < 60000) ? tr("4=1/4|8=1/8|15=1/15") : tr("4=1/4|8=1/8|15=1/15|30=1/30");
                            break;
                    }
                    if (Exists("MaxExposure")) {
                        SetValueMap(maxExposure, "MaxExposure");
                    }
                }
                else {
                    // When the firmware check fails, the slowest entries are shown as multipliers
                    // such as 50x instead of fractions, and MaxExposure is not touched.
                    switch (currentFramerate) {
                        case 25000:
                        case 50000:
                            norm = tr("1=50x|2=25x|3=16.7x|6=8.3x|12=4x|25=2x|50=1/50|75=1/75|100=1/100|120=1/120|150=1/150|215=1/215|300=1/300|425=1/425|600=1/600|1000=1/1000|1250=1/1250|1750=1/1750|2500=1/2500|3500=1/3500|6000=1/6000|10000=1/10000");
                            break;

                        default:
                            norm = tr("1=60x|2=30x|4=15x|8=7.5x|15=4x|30=2x|60=1/60|90=1/90|100=1/100|125=1/125|180=1/180|250=1/250|350=1/350|500=1/500|725=1/725|1000=1/1000|1500=1/1500|2000=1/2000|3000=1/3000|4000=1/4000|6000=1/6000|10000=1/10000");
                            break;
                    }
                }
                SetValueMap(norm, "ShutterTime");
                // DefaultShutterTime gets the same list as ShutterTime, but only when that control
                // exists.
                if (Exists("DefaultShutterTime")) {
                    SetValueMap(norm, "DefaultShutterTime");
                }
            }
        }

        private void HK_941C915AF1DE9C718A80A8BB4718E18313DA78FC__EnableShutterTime() {
            // Mode 0 enables only ShutterTime, and any other mode enables MaxExposure and
            // DefaultShutterTime instead.
            Enable(GetInt("Mode") == 0, "ShutterTime");
            Enable(GetInt("Mode") != 0, "MaxExposure", "DefaultShutterTime");
        }

        private void HK_EE9B77B3268E68A7CA20719A8BF9431E434D8FF9__OnGuiAction() {
            // Copies the threshold into NIGHT_MODE_SHUTTER, clears both flags, saves that key,
            // then reloads the whole page.
            Set(Get("DayNight/SwitchBackThreshold"), "NIGHT_MODE_SHUTTER");
            SetChanged(false, CID, "NIGHT_MODE_SHUTTER");
            Save("NIGHT_MODE_SHUTTER");
            Reload("PAGE");
        }

        private void HK_8412A4C81FBD84863313D24F00F260B23A4DA09B__OnValuesReceived() {
            // Defog choices and the sharpness range come from device capabilities. An empty map or
            // a null range leaves the control's own settings.
            Enable(GetInt("NoiseReduction/Enabled") == 1, "NoiseReduction/Level");

            if (Exists("Defog/Mode")) {
                string defogMap = GetValueMap("BiComDeviceCapabilities.Defog");
                if (!string.IsNullOrEmpty(defogMap)) {
                    SetValueMap(defogMap, "Defog/Mode");
                }
            }

            if (Exists("Sharpness/Level")) {
                Britetec.VidosLite.ConfigManager.Collections.RangeInt mm = GetMinMax("BiComDeviceCapabilities.Sharpness/Level");
                if (mm != null) {
                    SetByKey(mm, "range", "Sharpness/Level");
                }
            }
        }
    }
}
