/*
 * Handlers for a camera settings page covering blanking and no-white-light fields 6 to 9 and A to
 * F, user field locking, access and scene-analysis enabling, orientation, stealth mode, stream
 * limits, metadata merging, white balance, gain and shutter choices. Received handlers copy device
 * values into display controls, often checking MultipleValue first so that differing values are
 * shown as such. GUI handlers copy a control back into its device field, mark that field changed
 * and enable $buttonset so the user can send. Several handlers build value maps from strings,
 * device type or firmware checks before the controls show them.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Xml.XPath;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        /// <summary>
        /// Writes the current control's checkbox state as 1 or 0 into BLANKING6, marks it changed
        /// and enables $buttonset; the same three steps repeat for BLANKING7 to BLANKINGF below.
        /// </summary>
        private void HK_1FBBF03B2821C67456CA6D21AB7323DBC573D5AE__OnGuiAction()
        {
            Set(GetBool(CID) ? 1 : 0, "BLANKING6");
            SetChanged(true, "BLANKING6");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Passes the current control's bool straight into NO_WHITE_LIGHT6CTRL, whereas the
        /// BLANKING received handlers compare the stored integer with 1.
        /// </summary>
        private void HK_C2E4A04D67D8371E50649702A4BEC5BD18A619BB__OnValuesReceived()
        {
            Set(GetBool(CID), "NO_WHITE_LIGHT6CTRL");
        }

        /// <summary>
        /// Reads the new GUI Value rather than GetBool(CID), stores 1 or 0 in NO_WHITE_LIGHT6 and
        /// marks it changed so the next send includes it.
        /// </summary>
        private void HK_C99AB8457D45E1B23F2A36EA6C0377014EF0571C__OnGuiAction()
        {
            if(ConvertToBool(Value))
                Set(1, "NO_WHITE_LIGHT6");
            else
                Set(0, "NO_WHITE_LIGHT6");
            SetChanged(true, "NO_WHITE_LIGHT6");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Only an exact 1 checks BLANKING7CTRL; any other integer, such as 0 or 2, leaves it
        /// unchecked.
        /// </summary>
        private void HK_0282F7DB0EAE56A49D8E4D4C2E8A6CF5CB36C3B4__OnValuesReceived()
        {
            Set(GetInt(CID) == 1, "BLANKING7CTRL");
        }

        /// <summary>
        /// Same write-back as for BLANKING6, here for the field that BLANKING7CTRL displays.
        /// </summary>
        private void HK_94729B7C9434866D7D76967A39C403D9E8D11438__OnGuiAction()
        {
            Set(GetBool(CID) ? 1 : 0, "BLANKING7");
            SetChanged(true, "BLANKING7");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Field 7 no-white-light display, mirroring the field 6 handler.
        /// </summary>
        private void HK_D3A167AD9BAB3118C82C3A9FFEFA1FB23F44B0A5__OnValuesReceived()
        {
            Set(GetBool(CID), "NO_WHITE_LIGHT7CTRL");
        }

        /// <summary>
        /// Field 7 no-white-light write-back; both branches end with the field marked changed and
        /// $buttonset enabled.
        /// </summary>
        private void HK_3B27FDD540D334B518127BD41331EB0C4F7E1A87__OnGuiAction()
        {
            if(ConvertToBool(Value))
                Set(1, "NO_WHITE_LIGHT7");
            else
                Set(0, "NO_WHITE_LIGHT7");
            SetChanged(true, "NO_WHITE_LIGHT7");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// From field 8 on, each field repeats the same four handlers: received integer check, GUI
        /// write-back, received bool mirror and GUI Value write-back.
        /// </summary>
        private void HK_F20C636974DE45EF3E04051BF517EBC2FAA8ADFB__OnValuesReceived()
        {
            Set(GetInt(CID) == 1, "BLANKING8CTRL");
        }

        private void HK_A694DF1D643B6456F2418A3147EA4DBB64131A90__OnGuiAction()
        {
            Set(GetBool(CID) ? 1 : 0, "BLANKING8");
            SetChanged(true, "BLANKING8");
            Enable(true, "$buttonset");
        }
        private void HK_070D7BFBBBCBD9D8A35D73F68C80AB0AF4EDBC9D__OnValuesReceived()
        {
            Set(GetBool(CID), "NO_WHITE_LIGHT8CTRL");
        }

        private void HK_C4869EB13A33723C67EB790E544EDCA5826AC772__OnGuiAction()
        {
            if(ConvertToBool(Value))
                Set(1, "NO_WHITE_LIGHT8");
            else
                Set(0, "NO_WHITE_LIGHT8");
            SetChanged(true, "NO_WHITE_LIGHT8");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Field 9 display; a stored 1 checks the box.
        /// </summary>
        private void HK_F36098DDD838385EE18712575A13A3F15BD94E7F__OnValuesReceived()
        {
            Set(GetInt(CID) == 1, "BLANKING9CTRL");
        }

        private void HK_95DD32B434E465C3F7B4FCD136096FAC75151B42__OnGuiAction()
        {
            Set(GetBool(CID) ? 1 : 0, "BLANKING9");
            SetChanged(true, "BLANKING9");
            Enable(true, "$buttonset");
        }
        private void HK_F78708F6F55DBC7ECBDB2E832A3118F56E646941__OnValuesReceived()
        {
            Set(GetBool(CID), "NO_WHITE_LIGHT9CTRL");
        }

        private void HK_489F595158B7912374A952F3A1655AA0508CCF4E__OnGuiAction()
        {
            if(ConvertToBool(Value))
                Set(1, "NO_WHITE_LIGHT9");
            else
                Set(0, "NO_WHITE_LIGHT9");
            SetChanged(true, "NO_WHITE_LIGHT9");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Field A display; the field names run on from 9 to A through F.
        /// </summary>
        private void HK_8D1A109F3377727E66D7423A80E051673B3E0497__OnValuesReceived()
        {
            Set(GetInt(CID) == 1, "BLANKINGACTRL");
        }

        private void HK_7A4161919D14AE7A8D0D9BBF8FDA1BB8C04EF970__OnGuiAction()
        {
            Set(GetBool(CID) ? 1 : 0, "BLANKINGA");
            SetChanged(true, "BLANKINGA");
            Enable(true, "$buttonset");
        }
        private void HK_26C575CED9DB0769C41D51FC373C9C1B35BB90A6__OnValuesReceived()
        {
            Set(GetBool(CID), "NO_WHITE_LIGHTACTRL");
        }

        private void HK_DA772B76A147D81F86C1685EF582BE2498EFA79C__OnGuiAction()
        {
            if(ConvertToBool(Value))
                Set(1, "NO_WHITE_LIGHTA");
            else
                Set(0, "NO_WHITE_LIGHTA");
            SetChanged(true, "NO_WHITE_LIGHTA");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Field B display, same exact-1 check.
        /// </summary>
        private void HK_851D38990D924EB304415B98C1E1468A9ED870DB__OnValuesReceived()
        {
            Set(GetInt(CID) == 1, "BLANKINGBCTRL");
        }

        private void HK_2C785B1F484386E7A0CEE0DF63B3A6D6FB0BAF0C__OnGuiAction()
        {
            Set(GetBool(CID) ? 1 : 0, "BLANKINGB");
            SetChanged(true, "BLANKINGB");
            Enable(true, "$buttonset");
        }
        private void HK_DAE95CAB81236B8EEF7A54218777598956FB1729__OnValuesReceived()
        {
            Set(GetBool(CID), "NO_WHITE_LIGHTBCTRL");
        }

        private void HK_1885EC29276C806751A58BDA303A634026BB42F5__OnGuiAction()
        {
            if(ConvertToBool(Value))
                Set(1, "NO_WHITE_LIGHTB");
            else
                Set(0, "NO_WHITE_LIGHTB");
            SetChanged(true, "NO_WHITE_LIGHTB");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Field C display, same exact-1 check.
        /// </summary>
        private void HK_20BD465D7A823E39ADB5F056FBD9F8C928D8C992__OnValuesReceived()
        {
            Set(GetInt(CID) == 1, "BLANKINGCCTRL");
        }

        private void HK_53640F3041AF18A0CE5A5B28932E394DFA91C4D0__OnGuiAction()
        {
            Set(GetBool(CID) ? 1 : 0, "BLANKINGC");
            SetChanged(true, "BLANKINGC");
            Enable(true, "$buttonset");
        }
        private void HK_539C0BCD0BE7C3C3C0D7AAAC667925EC837E1442__OnValuesReceived()
        {
            Set(GetBool(CID), "NO_WHITE_LIGHTCCTRL");
        }

        private void HK_700E013A766CCDD906C0C1B4D2693D0EA10D2E33__OnGuiAction()
        {
            if(ConvertToBool(Value))
                Set(1, "NO_WHITE_LIGHTC");
            else
                Set(0, "NO_WHITE_LIGHTC");
            SetChanged(true, "NO_WHITE_LIGHTC");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Field D display, same exact-1 check.
        /// </summary>
        private void HK_0DC08FAACD3624F1D9D2DA3360395BA3C5BBAEB1__OnValuesReceived()
        {
            Set(GetInt(CID) == 1, "BLANKINGDCTRL");
        }

        private void HK_0494ACEC7131AC51FEDCA84F3394317217B28D18__OnGuiAction()
        {
            Set(GetBool(CID) ? 1 : 0, "BLANKINGD");
            SetChanged(true, "BLANKINGD");
            Enable(true, "$buttonset");
        }
        private void HK_F3F690768A3B59026147034B223F918FD63C2483__OnValuesReceived()
        {
            Set(GetBool(CID), "NO_WHITE_LIGHTDCTRL");
        }

        private void HK_1A8D7A304CA149AFF3DEA4F7D8262DEC49A0155E__OnGuiAction()
        {
            if(ConvertToBool(Value))
                Set(1, "NO_WHITE_LIGHTD");
            else
                Set(0, "NO_WHITE_LIGHTD");
            SetChanged(true, "NO_WHITE_LIGHTD");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Field E display, same exact-1 check.
        /// </summary>
        private void HK_C81CD7267F8DBA76ECF3DF0B61AB50EBBEA9BD41__OnValuesReceived()
        {
            Set(GetInt(CID) == 1, "BLANKINGECTRL");
        }

        private void HK_E6E4C2A607B1DAB2E0C441C8320B8815E4105E5D__OnGuiAction()
        {
            Set(GetBool(CID) ? 1 : 0, "BLANKINGE");
            SetChanged(true, "BLANKINGE");
            Enable(true, "$buttonset");
        }
        private void HK_797E57AC1DC46F51E410EFE62C026D1580C6C826__OnValuesReceived()
        {
            Set(GetBool(CID), "NO_WHITE_LIGHTECTRL");
        }

        private void HK_202BAE6E0C896CFBA7EBEA740BCED41487992EC6__OnGuiAction()
        {
            if(ConvertToBool(Value))
                Set(1, "NO_WHITE_LIGHTE");
            else
                Set(0, "NO_WHITE_LIGHTE");
            SetChanged(true, "NO_WHITE_LIGHTE");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Field F display, the last of the series.
        /// </summary>
        private void HK_1282EFD041619F862B8FA12CC881259B5400D4DF__OnValuesReceived()
        {
            Set(GetInt(CID) == 1, "BLANKINGFCTRL");
        }

        private void HK_28D45CA58835F47182973385982168983284E21F__OnGuiAction()
        {
            Set(GetBool(CID) ? 1 : 0, "BLANKINGF");
            SetChanged(true, "BLANKINGF");
            Enable(true, "$buttonset");
        }
        private void HK_4968D8C42F08A5021C40F6104728D8E8B28B98B9__OnValuesReceived()
        {
            Set(GetBool(CID), "NO_WHITE_LIGHTFCTRL");
        }

        /// <summary>
        /// Last no-white-light write-back, for field F.
        /// </summary>
        private void HK_1091DBF1F620B18C5219610919B10836BFD30F60__OnGuiAction()
        {
            if(ConvertToBool(Value))
                Set(1, "NO_WHITE_LIGHTF");
            else
                Set(0, "NO_WHITE_LIGHTF");
            SetChanged(true, "NO_WHITE_LIGHTF");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Makes User/1 editable and chains read-only state: User/2 is read-only when User/1 is
        /// empty or holds differing values, and User/3 when either earlier field qualifies. For
        /// example, User/1 = "admin" with User/2 empty leaves User/2 editable but makes User/3
        /// read-only.
        /// </summary>
        private void HK_57E5EADC19FB9BB677A518E556879556F2293971__OnValuesReceived()
        {
            Enable(true, "User/1");
            int length = Get("User/1").Length;
            bool readOnly = MultipleValue("User/1") || length == 0;
            // bool.ToString gives "True" or "False", the form the readonly attribute is given
            // here.
            SetAttribute((readOnly).ToString(), "readonly", "User/2");

            int length2 = Get("User/2").Length;
            bool readOnly2 = MultipleValue("User/2") || length2 == 0;
            SetAttribute((readOnly || readOnly2).ToString(), "readonly", "User/3");
        }

        /// <summary>
        /// Reruns the Access page's received handler so that page refreshes after the change, then
        /// enables $buttonset; DeviceAccess is disabled only if that control exists.
        /// </summary>
        private void HK_A28083A54FC59D5A116556672BC31A4B521528D8__OnGuiAction()
        {
            ExecMethod("../Access", "OnValuesReceived");
            Enable(true, "$buttonset");

            if (Exists("../DeviceAccess/DeviceAccess"))
            {
                Enable(false, "../DeviceAccess/DeviceAccess");
            }
        }

        /// <summary>
        /// Same as the handler above but leaves DeviceAccess alone.
        /// </summary>
        private void HK_19F182DC3C718600E7A087F5809822D934C8F917__OnGuiAction()
        {
            ExecMethod("../Access", "OnValuesReceived");
            Enable(true, "$buttonset");
        }
        /// <summary>
        /// Any non-empty state enables the scene quality and reference image controls; an empty
        /// string changes nothing.
        /// </summary>
        private void HK_4601498C11F0CAD21441CA1908E242563ECC20BF__UpdateLock(string state)
        {
            if (state != "")
            {
                // The reference image controls follow UseReferenceImage only when
                // $fw_version_be(610) reads false; otherwise they keep their current enabled
                // state.
                if(!GetSysValBool("$fw_version_be(610)"))
                {
                    Enable((Get("../GlobalChangeIIReferenceImageCheck/UseReferenceImage")), "../GlobalChangeIIReferenceImageCheck/TriggerDelay", "../GlobalChangeIIReferenceImageCheck/ReferenceImageSensitivity", "../GlobalChangeIIReferenceImageCheck/VCA_EDGE_CHECK");

                }
                Enable((true), "../SceneQuality/SceneTooBrightEnabled", "../SceneQuality/SceneTooDarkEnabled");
                // An algorithm name starting with viproc_c disables the sudden scene change and
                // noise controls; any other name enables them.
                if (Get("../GlobalChangeISuddenSceneChanges/VCA_ALGORITHM").StartsWith("viproc_c"))
                {
                    Enable(false, "../GlobalChangeISuddenSceneChanges/Enabled", "../GlobalChangeISuddenSceneChanges/Changed", "../SceneQuality/SceneTooNoisyEnabled", "../SceneQuality/SceneTooNoisy", "../GlobalChangeISuddenSceneChanges/VCASensitivity");
                }
                else
                {
                    Enable((true), "../GlobalChangeISuddenSceneChanges/Enabled", "../GlobalChangeISuddenSceneChanges/Changed", "../SceneQuality/SceneTooNoisyEnabled", "../SceneQuality/SceneTooNoisy", "../GlobalChangeISuddenSceneChanges/VCASensitivity");
                }
                Enable(true, "../GlobalChangeIIReferenceImageCheck/SET_REFERENCE");
            }
        }

        /// <summary>
        /// When control values arrive, asks VIDEO_LINE_SELECTION to recheck its disabled condition,
        /// passing true as the single argument.
        /// </summary>
        private void HK_F44D1CF0C26DFF252C1F6967575559D4CDCFE53C__OnValuesReceivedCtrl()
        {
            ExecMethod("../VIDEO_LINE_SELECTION", "CheckDisabledCondition", new object[] { true });
        }

        /// <summary>
        /// Builds the Orientation choices: Normal and Inverted always, plus Canted only when all
        /// device type IDs match 156 and ContainsDevicePlatform("CPP13") is false.
        /// </summary>
        private void HK_E6668AD0B4784387425D808379292C728B5927AD__OnLoad()
        {
            String mapping = tr("0=Normal|1=Inverted");
            
            if(AllDeviceTypeIDsMatch(156) && !ContainsDevicePlatform("CPP13"))
            {
                // The result is then 0=Normal|1=Inverted|2=Canted, with each part translated
                // separately by tr.
                mapping += "|" + tr("2=Canted");
            }

            if (Exists("Orientation"))
            {
                SetValueMap(mapping, "Orientation");
            }

            // Lock receives the current StealthMode bool, so the lock and its factory-reset hint
            // follow the stored value.
            if (Exists("StealthMode"))
            {
                Lock(GetBool("StealthMode"), tr("Perform factory reset to disable stealth mode"), "StealthMode");
            }
        }

        /// <summary>
        /// Refreshes several controls when values arrive, guarding most steps with Exists so that
        /// pages lacking a control skip that step.
        /// </summary>
        private void HK_0038C15BA12FC324840CD9FB90958EB8685AB1BB__OnValuesReceived()
        {
            if (Exists("CodingStandard") && Exists("CodingStandard_OPTIONS"))
            {
                String regValMapping = CreateValueMap(Get("CodingStandard_OPTIONS"), "0x0CA3");
                SetValueMap(regValMapping, "CodingStandard");
            }
            if(Exists("Orientation"))
            {
                // Orientation copies ORIENTATION, or enters the multiple-value state when
                // ORIENTATION holds differing values.
                if(MultipleValue("ORIENTATION"))
                    SetMultipleValue("Orientation");
                else
                    Set(Get("ORIENTATION"), "Orientation");
            }
            int viprocMode = GetInt("ViprocMode");
            if (Exists("MergeMetaDataCtrl"))
            {
                // MergeMetaDataCtrl is shown only when ViprocMode holds a single value that is not
                // 253.
                Visible(!MultipleValue("ViprocMode") && (viprocMode != 253), "MergeMetaDataCtrl");
            }
            SetAttribute(GetTooltipStringRestoreSettings(), "tooltiptext", "RestoreSettings");
            SetAttribute(GetTooltipStringFactoryDefault(), "tooltiptext", "FactoryDefault");

            if (Exists("CameraLED"))
            {
                SetValueMap(GetValueMap(new string[] { "rcpp:09A60130n" }), "CameraLED");
            }
        }
        /// <summary>
        /// Counts modes by the '=' signs, so "0=A|1=B" splits into 3 parts and gives 2 modes, while
        /// an empty map gives 0. StreamLimits stays visible only with at least two modes.
        /// </summary>
        private void HK_55549B053AE8555E697742FB07B0E0F113826996__OnValuesReceived()
        {
            String valMap = GetStreamLimitsMap();
            int numberOfModes = valMap.Split('=').Length - 1;
            SetValueMap(GetStreamLimitsMap(), "StreamLimits");
            Visible(numberOfModes > 1, "StreamLimits");
        }
        /// <summary>
        /// Copies the current control into StreamLimits, or puts StreamLimits into the
        /// multiple-value state when the source holds differing values.
        /// </summary>
        private void HK_8DF83D5C76FD0CDAC0254D2B0FC6406A1CABA55F__OnValuesReceived()
        {
            if (MultipleValue(CID))
                SetMultipleValue("StreamLimits");
            else
                Set(Get(CID), "StreamLimits");
        }

        /// <summary>
        /// The shown control is marked unchanged and its value is copied into
        /// CONF_VIDEO_H264_ENC_BASE_OPERATION_MODE, so the change is carried by that field.
        /// </summary>
        private void HK_1001721B2EAC6447D1CCEA63EBFC21A1CA1EA8B3__OnGuiAction()
        {
            SetChanged(false,CID);
            Set(Get(CID), "CONF_VIDEO_H264_ENC_BASE_OPERATION_MODE");
        }
        private void HK_9A6A7154057DD4A951B239A3BA56148B47FD40E7__OnGuiAction()
        {
            SetChanged(false, CID);
            // The five-byte value has four fixed bytes and a last byte of 128 (bit 7 set) when
            // MergeMetaDataCtrl is checked, and 0 otherwise.
            byte[] val = new byte[] {1, 88, 0, 1, GetBool("MergeMetaDataCtrl") ? (byte)(1 << 7) : (byte)(0)};
            SendVal(val, "rcpp:0c680C30n1", true);
        }

        /// <summary>
        /// With $isiravailable or $isvlavailable set, switches between Inverted (1) and Normal or
        /// Canted (0, 2) are refused. For example, stored 0 with chosen 1 shows the message and
        /// reloads Initialization without saving, while stored 0 with chosen 2 is saved.
        /// </summary>
        private void HK_7E69592C07ACD38328BA5EE80FB014B2D0ACDA6E__OnGuiAction()
        {
            int oldOrientation = ConvertToInt32(Get("ORIENTATION"));
            int switchOrientation = 0;

            if ((GetSysVal("$isiravailable", false) || GetSysVal("$isvlavailable", false)))
            {
                if ((oldOrientation == 0 || oldOrientation == 2)
                    && (ConvertToInt32(Value) == 1))
                {
                    switchOrientation = 1;
                }
                else if ((oldOrientation == 1)
                    && ((ConvertToInt32(Value) == 0) || (ConvertToInt32(Value) == 2)))
                {
                    switchOrientation = 1;
                }

                if (switchOrientation > 0)
                {
                    ShowDialog("MessageBox", tr("Changing orientation is not possible because of the mounted illuminators."), tr("Information"), "OK", "Information");
                    Reload(new string [] {"../Initialization"});
                    return;
                }
            }

            SetChanged(false, CID);
            // Unlike most handlers here, the orientation is saved at once rather than waiting for
            // $buttonset.
            Set(Value, "ORIENTATION");
            Save("ORIENTATION");
            Reload(new string [] {"../Initialization"});
        }

        /// <summary>
        /// The warning appears only while StealthMode reads true. No reloads the page and returns
        /// before $buttonset is enabled, so the choice cannot be sent.
        /// </summary>
        private void HK_358E4654A5BEE12A6C318500D0FAE64B8BB50BA6__OnGuiAction()
        {
            if (GetBool("StealthMode"))
            {
                DialogResult confirmation = ShowDialog("MessageBox", tr("Warning: Activating Stealth Mode will render the camera invisible to device discovery protocols, including VMSs and other systems.\n"
                    + "This should not impact already established connections, but it will make establishing new connections more difficult.\n"
                    + "Proceed only if you understand and accept this consequence.\n\n"
                    + "To revert Stealth Mode, a factory reset or applying a configuration file will be necessary."),
                    tr("Warning"), "YesNo", "Warning");
                if (confirmation == DialogResult.No)
                {
                    Reload("PAGE");
                    return;
                }
            }

            Enable(true, "$buttonset");
        }

        /// <summary>
        /// Opens the pixel counter at the device HTTP URL: firmware at or above 00000780 uses the
        /// Settings.html anchor, and older firmware uses pixelcount.htm.
        /// </summary>
        private void HK_C72C3008A802BD89018E10E7EC8C59BD666065A2__OnGuiAction()
        {
            string path = "pixelcount.htm";
            if (IsFirmwareVersion(">=", "00000780"))
            {
                path = "Settings.html#pixel_counter";
            }
            OpenInBrowser(GetSysVal("device_http_url"), path);
        }

        /// <summary>
        /// RGain and BGain are editable only when WhiteBalance/Mode holds a single value equal to
        /// 5.
        /// </summary>
        private void HK_C8CDD3CB343E43B9330C16A83E80F38FA7AD74CF__OnValuesReceived()
        {
            bool osdManualWB = !MultipleValue("WhiteBalance/Mode") && GetInt("WhiteBalance/Mode") == 5;
            Enable(osdManualWB, "WhiteBalance/RGain", "WhiteBalance/BGain");
        }

        /// <summary>
        /// MaxGain is editable while AGC is nonzero. The shutter list defaults to the 60-based
        /// entries and switches to the 50-based ones only when CONF_VIN_BASE_FRAMERATE is 25000 or
        /// 50000.
        /// </summary>
        private void HK_42C749352A17133D5FAAA60EDB9D948C8F15DF72__OnValuesReceived()
        {
            bool osdMaximumGain = GetInt("AGC") != 0;
            Enable(osdMaximumGain, "MaxGain");

            string mapping = tr("1=60x|2=30x|4=15x|8=7.5x|15=4x|30=2x|60=1/60|90=1/90|100=1/100|125=1/125|180=1/180|250=1/250|350=1/350|500=1/500|725=1/725|1000=1/1000|1500=1/1500|2000=1/2000|3000=1/3000|4000=1/4000|6000=1/6000|10000=1/10000");
            int vinBaseFramerate = GetInt("CONF_VIN_BASE_FRAMERATE");
            if(vinBaseFramerate==25000||vinBaseFramerate==50000)
                mapping = tr("1=50x|2=25x|3=16.7x|6=8.3x|12=4x|25=2x|50=1/50|75=1/75|100=1/100|120=1/120|150=1/150|215=1/215|300=1/300|425=1/425|600=1/600|1000=1/1000|1250=1/1250|1750=1/1750|2500=1/2500|3500=1/3500|6000=1/6000|10000=1/10000");
            SetValueMap(mapping, "ShutterTime");
        }

        /// <summary>
        /// NoiseReduction/Level is editable only when NoiseReduction/Enabled equals 1.
        /// </summary>
        private void HK_4C89824E5EE896DCD6D2B7412EC3C41BDE9BB243__OnValuesReceived()
        {
            bool osdLevel = GetInt("NoiseReduction/Enabled") == 1;
            Enable(osdLevel, "NoiseReduction/Level");
        }

        /// <summary>
        /// Profile's choice list is taken from the viom_s1_kp_value column of the current control.
        /// </summary>
        private void HK_943848909805C00A9885BA5EB1E118E06A9DA548__OnValuesReceived()
        {
            string mapping = Get(CID, "viom_s1_kp_value");
            SetValueMap(mapping, "Profile");
        }
    }
}
