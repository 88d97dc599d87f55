/*
 * Handles one configuration page's events: load, save, values received, values saved, messages and
 * GUI actions. Each handler reads and writes named controls, attributes and device values through
 * helpers inherited from ConfigXmlLibBase, with CID standing for the control that raised the event
 * and Value for its current value. Handlers share show/hide and status logic by calling each other
 * by name through ExecMethod, such as "ShowUsbStatus", "SetMessege" and
 * "InitCustomLedModeControls". Many GUI actions follow one pattern: a Yes/No dialog, where
 * declining reloads the page to undo the edit and accepting enables the "$buttonset" or saves and
 * reloads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        /// <summary>
        /// Returns a fixed constant string; nothing in this class computes or checks it.
        /// </summary>
        public override string Signature { get { return "32E910EAC1735C9A0A76FDAAB181B4D85E47B6BC"; } }

        /// <summary>
        /// On save, the current Value is sent to the device address only when the page has no
        /// "UnitName/1" control; otherwise the save sends nothing here.
        /// </summary>
        private void HK_581588AFDAD44A4EAA7CEF40250B1D7382AF2D0F__OnSave()
        {
            if (!Exists("UnitName/1"))
            {
                SendVal(Value, "rcpp:00241430n0", false);
            }
        }

        private void HK_4270E89863F8AB22A6A2F90A0959B5946A2CF69C__OnSave()
        {
            if (Exists("CONF_APP_OPTION_SET_H263_ONLY") && Changed("CONF_APP_OPTION_SET_H263_ONLY"))
            {
                // Value 0 writes the "off" key string and value 1 the "on" key string into the
                // option-set control. Any other value leaves the option-set control unchanged.
                switch (ConvertToInt32(Get("H263_ONLY")))
                {
                    case 0:
                        Set("<H263_ONLY_OFF_OPTION_KEY>", "CONF_APP_OPTION_SET_H263_ONLY");
                        break;
                    case 1:
                        Set("<H263_ONLY_ON_OPTION_KEY>", "CONF_APP_OPTION_SET_H263_ONLY");
                        break;
                }
            }
        }

        private void HK_37A186528EFED0E6C445972A9E7EAA4AE4F929DF__OnValuesReceived()
        {
            // When the selection spans several devices whose bit 7 of APP_OPTION differs, the
            // control shows the multiple-value state instead of a single number.
            if (MultipleBits("APP_OPTION", -1, 7, 1))
            {
                SetMultipleValue(CID);
            }
            else
            {
                // For a single consistent value, the control shows 1 if bit 7 of the APP_OPTION
                // byte is set and 0 otherwise.
                byte value = GetByte("APP_OPTION", -1);
                if (BitSet(value, 7))
                {
                    Set(1, CID);
                }
                else
                {
                    Set(0, CID);
                }
            }
        }

        private void HK_EB8A31BE260ADE7520376CC1EA760C7FFF3D3318__OnGuiAction()
        {
            SetChanged(false, CID);
            SetChanged(true, "CONF_APP_OPTION_SET_H263_ONLY");
            // Enables the save button set so the pending change can be saved.
            Enable(true, "$buttonset");
        }

        private void HK_BF0953DC847EF5D6D7CEBC18C30C6ADE9326D74A__OnValuesReceived()
        {
            // Enables the DeviceAccess control every time values arrive.
            Enable(true, "DeviceAccess");
        }

        private void HK_B3474EB3E408AD96972FCB129668EE1ECC30F4DF__OnGuiAction()
        {
            // Any edit enables the button set. The "/Security/Access/User/1" control, when
            // present, is disabled, so that entry cannot be edited here.
            Enable(true, "$buttonset");

            if (Exists("/Security/Access/User/1"))
            {
                Enable(false, "/Security/Access/User/1");
            }
        }

        private void HK_39372870C9C9C740DE1F6570BD578EE078450CEF__OnValuesSaved()
        {
            // After a successful save, the connection to the device is re-established.
            Reconnect();
        }

        private void HK_FD5D09F46F683791ECA61F1734DD3885AA9D80CE__OnAction()
        {
            // Toggles a boolean attribute on the "../keyStore" control. For example, a stored true
            // is written back as the string "False" (bool.ToString), which hides the subject
            // details.
            bool showDetails = GetBool("../keyStore", "subjectDetailsVisible");
            SetAttribute((!showDetails).ToString(), "subjectDetailsVisible", "../keyStore");
        }

        private void HK_BCF5B34DEFBA10F2BDBAD1F4017F372944B5D68D__OnLoad()
        {
            // The lens wizard control is renamed only when it exists, the device type ID is none
            // of 101, 100 or 276, and the product ID is not 120. Matching devices keep the name
            // the control already has.
            if (Exists("CTRL_LENS_WIZARD") && (!ContainsDeviceTypeID(new ushort[]{101, 100, 276}) && !ContainsProductID(new int[]{120})))
            {
                SetAttribute("Camera View Wizard...", "name", "CTRL_LENS_WIZARD");
            }
        }

        private void HK_F34D57679683374DA07C1918C86A527ABF0323EC__OnValuesReceived()
        {
            if (Exists("CodingStandard") && Exists("CodingStandard_OPTIONS"))
            {
                // The coding-standard drop-down gets a value map built from the options control's
                // value together with the given code string, replacing its items.
                string valueMap = CreateValueMap(Get("CodingStandard_OPTIONS"), "0x0CA3");

                SetValueMap(valueMap, "CodingStandard");
            }

            if (Exists("CameraLED"))
            {
                // The LED drop-down takes its items from the value map read at the given address.
                // The custom-mode controls are then refreshed to match the current LED value.
                SetValueMap(GetValueMap("rcpp:09A60130n"), "CameraLED");
                ExecMethod("InitCustomLedModeControls");
            }

            if (Exists("OutputLine"))
            {
                // Map Videoinput for IRIS360SD as input name for togglebox OutputLine
                SetValueMap(GetValueMap("VideoInputLineNameI0"), "OutputLine");
            }

            // Tooltips for the restore and factory-default controls are refreshed from the base
            // helpers every time values arrive.
            SetAttribute(GetTooltipStringRestoreSettings(), "tooltiptext", "RestoreSettings");
            SetAttribute(GetTooltipStringFactoryDefault(),  "tooltiptext", "FactoryDefault");

            // These three calls recompute USB status text and blur control visibility from the
            // freshly received values.
            ExecMethod("ShowUsbStatus");
            ExecMethod("ShowHideBlurringColorCtrl");
            ExecMethod("ShowHideBlurCtrl");

            if (Exists("StealthMode"))
            {
                // If stealth mode is on, the control is locked with a hint, so the only documented
                // way back is a factory reset.
                var lockVal = GetBool("StealthMode");
                Lock(lockVal, tr("Perform factory reset to disable stealth mode"), "StealthMode");
            }

            if (Exists("DeviceOptimizationProfile"))
            {
                var valueMap = GetValueMap("DeviceOptimizationProfiles");
                // An empty or null map is skipped, so the control keeps the items it already had.
                if (!string.IsNullOrEmpty(valueMap))
                {
                    SetValueMap(valueMap, "DeviceOptimizationProfile");
                }
            }
        }

        private void HK_36954055EC1B337F710A3044D3D086987301BA6B__ShowUsbStatus()
        {
            // Return if no USB port is available
            if (GetSysValInt("$DevCap.NumberOfExternalUsbPorts") == 0)
                return;

            // Hide USB status, if it is not one of the available USB ports
            if (GetInt("UsbPort") == 0)
            {
                // A UsbPort value of 0 hides the status line.
                Visible(false, "InfoUsbPortStatus");
            }
            else
            {
                Visible(true, "InfoUsbPortStatus");

                // Plug status 0 to 3 maps to four fixed messages. Any other code leaves the
                // previous text in place while the line stays visible.
                switch (GetInt("CONF_USB_PORT_PLUG_STATUS"))
                {
                    case 0:
                        Set("No supported USB device detected", "InfoUsbPortStatus");
                        break;
                    case 1:
                        Set("Unsupported USB device detected", "InfoUsbPortStatus");
                        break;
                    case 2:
                        Set("WLAN device detected", "InfoUsbPortStatus");
                        break;
                    case 3:
                        Set("WLAN device disabled by timeout", "InfoUsbPortStatus");
                        break;
                }
            }
        }

        /// <summary>
        /// Show hide the Blurring Color buttons
        /// </summary>
        private void HK_737CFEB4433EC369BA58326FDA0CEB0C031502C1__ShowHideBlurringColorCtrl()
        {
            // Without a BlurringColor control there is nothing to toggle. Otherwise it is visible
            // only while Blurring equals exactly 1.
            if (!(Exists("BlurringColor"))) return;  

            bool showBlurringColor = GetInt("Blurring") == 1;
            Visible(showBlurringColor, "BlurringColor");
        }

        private void HK_5AC22F3687DAE917A8CB2F8F40A21CB12ED79A6E__ShowHideBlurCtrl()
        {
            // Each blur control is handled on its own, so a page may have either, both or none.
            // Each control is shown only while Blurring is 1.
            if (Exists("BlurLevelCtrl"))
            {
                bool showBlurCtrlSettings = GetInt("Blurring") == 1;
                Visible(showBlurCtrlSettings, "BlurLevelCtrl");
            }

            if (Exists("BlurColorCtrl"))
            {
                bool showBlurCtrlSettings = GetInt("Blurring") == 1;
                Visible(showBlurCtrlSettings, "BlurColorCtrl");
            }
        }

        /// <summary>
        /// Build up valuemap arrays and show custom led mode controls
        /// </summary>
        private void HK_021FEBB73E7FA076E8E26908DD060B3C3F2AF657__InitCustomLedModeControls()
        {
            // LED mode 3 is the custom mode. The idle, live, recording and info controls are shown
            // only in that mode and hidden for every other value.
            bool showCustomMode = GetInt("CameraLED") == 3;

            Visible(showCustomMode, "CustomLedModeIdle", "CustomLedModeLive", "CustomLedModeRecording", "CustomLedModeLiveInfo");

            if (showCustomMode)
            {
                // One translated map is shared by all three custom mode drop-downs. It is assigned
                // only when they are visible, so hidden controls keep their old items.
                string valueMap = tr("0=Off|1=Green|4=Blinking green|2=Red|8=Blinking red");
                SetValueMap(valueMap, "CustomLedModeIdle");
                SetValueMap(valueMap, "CustomLedModeLive");
                SetValueMap(valueMap, "CustomLedModeRecording");
            }
        }

        private void HK_A86647F07E5FF548A72AD56D10A054EAC8B5AB47__SaveCustomLedMode()
        {
            Save("CustomLedMode");
            Reload(1000, "PAGE");
        }

        private void HK_824FADCA9C3023992FA2AE708137E69FB424EA3F__OnGuiAction()
        {
            // The H.265 warning logic applies only to device types 101, 276 and 100 when
            // FwVersionBE(1925) is true. Every other device just marks the control as changed.
            if(ContainsDeviceTypeID(new ushort[]{101, 276, 100})&&FwVersionBE(1925))
            {
                var index = Get("BaseFramerate");
                // BaseFramerate is used as an index into an attribute name. For example, index "2"
                // reads "rotationsForId_2", and a value such as "0.180" splits into ["0","180"].
                var rotations = Get("VideoInputFormat", "rotationsForId_" + index);
                var rotationList = new List<string>(rotations.Split('.'));

                string value = Get(CID);
                // Selecting "3" warns only when the current base frame rate has no 90-degree
                // rotation entry. With "0.180" the dialog appears; with "0.90" it is skipped.
                if(value == "3" && !rotationList.Contains("90"))
                {
                    string fps = Get("VideoInputFormat", "fps");

                    string str = tr("{0} together with H.265 will limit the maximum resolution to 1080p. Do you want to continue?");
                    str = string.Format(str, fps);

                    DialogResult dialogResult = ShowDialog("MessageBox", str, tr("Warning"), "YesNo", "Warning");

                    // Anything other than Yes reloads the control, discarding the selection. Yes
                    // marks it as changed so it is saved with the page.
                    if (dialogResult != DialogResult.Yes)
                    {
                        Reload(CID);
                    }
                    else
                    {
                        SetChanged(true, CID);
                    }
                }
                else
                {
                    SetChanged(true, CID);
                }
                
            }
            else
            {
                SetChanged(true, CID);
            }
        }

        private void HK_0344B30DF15DA90910C4EB7256194A2E9C40F9BA__OnGuiAction()
        {
            // Saves this control immediately and reloads it, so the page shows the value the
            // device reports back.
            Save(CID);
            Reload(CID);
        }

        private void HK_8B38953A6DB0F7A5E307E9679DB013121C71715D__OnGuiAction()
        {
            // Runs SaveCustomLedMode on the current target, which saves the group and reloads the
            // page.
            ExecMethod(".", "SaveCustomLedMode");
        }

        private void HK_8B6F8696BBD5E83D3226F765A8AAFF19053FE615__OnGuiAction()
        {
            Save(CID);
            Reload(CID);

            // USB status is recomputed after the reload, because the port selection may now be 0
            // or point to a different port.
            ExecMethod("ShowUsbStatus");
        }

        private void HK_E99999BE9307ECCC2A693993CA4BD1AF0BD56F12__OnGuiAction()
        {
            Save(CID);
            // Initial values and the page are both reloaded before the blurring color visibility
            // is recomputed from the newly read Blurring value.
            Reload("INITIAL_VALUES");
            Reload("PAGE");

            ExecMethod("ShowHideBlurringColorCtrl");
        }

        /// <summary>
        /// Deactivate save buttonset after save
        /// </summary>
        private void HK_D16A67047D3CB93365405634C23D8D881F454CBA__OnGuiAction()
        {
            // The button set is disabled first, so it reads as inactive once this control's save
            // and reload are done.
            Enable(false, "$buttonset");
            Save(CID);
            Reload(CID);
        }
        private void HK_CF47FFE4FECF2D515ECD4DA85FAB771EAAE5AB7E__OnGuiAction()
        {
            // The warning appears only when the switch reads true, meaning stealth mode is being
            // turned on. Turning it off goes straight to enabling the button set.
            if (GetBool("StealthMode"))
            {
                DialogResult res = ShowDialog("MessageBox", tr("Warning: Activating Stealth Mode will render the camera invisible to device discovery protocols, including VMSs and other systems."
             + "\nThis should not impact already established connections, but it will make establishing new connections more difficult."
             + "\nProceed only if you understand and accept this consequence."
             + "\n\nTo revert Stealth Mode, a factory reset or applying a configuration file will be necessary."), tr("Warning"), "YesNo", "Warning");
                // Only an explicit No reloads the page to undo the toggle and returns without
                // enabling saving. Any other dialog result continues.
                if (res == DialogResult.No)
                {
                    Reload("PAGE");
                    return;
                }
            }

            Enable(true, "$buttonset");
        }

        private void HK_95F621554CFAEC70E0CE11CB641CB07321C5A262__OnGuiAction()
        {
            if (!GetBool("DisableWebInterface"))
            {
                DialogResult res = ShowDialog("MessageBox", tr("Warning: The Web-UI and Lens Wizard pages will no longer be accessible after this action "), tr("Warning"), "YesNo", "Warning");
                if (res == DialogResult.No)
                {
                    Reload("PAGE");
                    return;
                }
            }

            Enable(true, "$buttonset");
        }

        private void HK_E1002AE2EC4B089229D8A73D6450F0FD2470837B__OnGuiAction()
        {
            if (!GetBool("OnvifService"))
            {
                // Confirmation is requested only when the ONVIF switch reads false. No reloads the
                // page and leaves the button set as it was.
                DialogResult res = ShowDialog("MessageBox", tr("Do you really want to disable ONVIF service?"), tr("Warning"), "YesNo", "Warning");
                if (res == DialogResult.No)
                {
                    Reload("PAGE");
                    return;
                }
            }

            Enable(true, "$buttonset");
        }
        
        private void HK_70EE94F72B9D82DD63CA7142695DA9C63F00A84E__OnGuiAction()
        {
            // When the DisableWebInterface control is absent, the check fails and the lens wizard
            // opens directly in the browser.
            if (Exists("DisableWebInterface") && !GetBool("DisableWebInterface")) // DisableWebInterface might not exist
            {
                ShowDialog("MessageBox", tr("Re-enable web interface to access this page"), tr("Lens Wizard"), "OK", "Information");
            }
            else
            {
                // The browser URL comes from the base helper GetLensWizardURL.
                OpenInBrowser(GetLensWizardURL());
            }
        }

        private void HK_A5753A3CE7ADF9EB9198405B7CF0E135725912C5__OnGuiAction()
        {
            // Sends the value 1 to the given device address and does not reload anything
            // afterwards.
            SendVal(1, "bicom:000401C902us", false);
        }

        /// <summary>
        /// Open Pixel Counter page in a new Browser window 
        /// </summary>
        private void HK_2818752B30E1D41D9E6A921375110A67F6D79BF2__OnGuiAction()
        {
            // Follows the same web interface check as the lens wizard handler before opening the
            // page.
            if (Exists("DisableWebInterface") && !GetBool("DisableWebInterface")) // DisableWebInterface might not exist
            {
                ShowDialog("MessageBox", tr("Re-enable web interface to access this page"), tr("Pixel Counter"), "OK", "Information");
            }
            else
            {
                // The page path depends on firmware, with the newest threshold tested first. For
                // example, firmware "00000900" fails the "00001070" test, passes "00000780" and
                // opens "Settings.html#pixel_counter". Older firmware keeps "pixelcount.htm".
                var url = "pixelcount.htm";
                if (IsFirmwareVersion(">=", "00001070"))
                {
                    url = "main.html#/settings/pixelcounter";
                }
                else if (IsFirmwareVersion(">=", "00000780"))
                {
                    url = "Settings.html#pixel_counter";
                }
                // The path is combined with the device's HTTP URL taken from the system values.
                OpenInBrowser(GetSysVal("device_http_url"), url);
            }
        }
        private void HK_B91C4ECD66D7F53CC572FA1AF9F10DC564F5090F__OnGuiAction()
        {
            DialogResult DialRes = ShowDialog("MessageBox", tr("Do you really want to reboot the device?"), tr("Warning"), "YesNo", "Warning");

            if (DialRes == DialogResult.Yes)
            {
                // The device is reset only after an explicit Yes; any other answer does nothing.
                ResetDevice(0);
            }
        }

        /// <summary>
        /// Reset the device to default values
        /// </summary>
        private void HK_C1F9DD15C1D5F7FDB9BFA5255FA94A7B90ADE90F__OnGuiAction()
        {
            // The dialog text comes from InfoText.SettingToDefaults, and the defaults are applied
            // only on Yes.
            DialogResult DialRes = ShowDialog("MessageBox", InfoText.SettingToDefaults, tr("Warning"), "YesNo", "Warning");

            if (DialRes == DialogResult.Yes)
            {
                SetDeviceToDefaults();
            }
        }

        private void HK_5E24FDAA0A13C4813E17B08C0A67C3E3E4B9FEA1__OnGuiAction()
        {
            // Asking for and performing the factory default is delegated to the base helper
            // AskFactoryDefault.
            AskFactoryDefault();
        }

        /// <summary>
        /// Extends the drop down values with the DynDNS service selfhost.de depending on the firmware version
        /// </summary>
        private void HK_74A4A7A63317E1304435B8113FD2E94C09D4D189__OnLoad()
        {
            // The provider list always has entries 0 and 1. The entry "2=selfhost.de" is appended
            // only when FwVersionBE(4192) is false, which gives for example
            // "0=dyn.com|1=no-ip.com|2=selfhost.de".
            string valuemap = tr("0=dyn.com|1=no-ip.com");
            if (!FwVersionBE(4192))
                valuemap += "|" + tr("2=selfhost.de");

            SetValueMap(valuemap, "Provider");
        }

        private void HK_B133BB230FD864B27C26BB9A0312132FEA29A069__OnValuesReceived()
        {
            // The DynDNS status text is refreshed each time values arrive.
            ExecMethod("SetMessege");
        }

        /// <summary>
        /// Set the messages
        /// </summary>
        private void HK_0876342B07097E3AC092F7A669208DDD17850C69__OnMessageReceived(object success)
        {
            // Incoming messages refresh the status text the same way. The success argument is not
            // read.
            ExecMethod("SetMessege");
        }

        private void HK_F0F9E9A6D34792F8D4BD99D7A98CCB3E79AC30E6__SetMessege()
        {
            string message = "";
            // The numeric "Message" attribute of this control selects the status text. Codes 2–4,
            // 5/7/253 and 8/9 share texts. An unlisted code such as 10 produces "Registration
            // failed (code: 10)" using the raw attribute text.
            switch (ConvertToInt32(Get(CID, "Message")))
            {
                case 0: message = tr("Registration successful"); break;
                case 1: message = tr("Registration successful without change"); break;
                case 2:
                case 3:
                case 4: message = tr("Registration failed: please verify supplied user name, password and host name"); break;
                case 5:
                case 7:
                case 253: message = tr("Registration failed: system error"); break;
                case 6: message = tr("Registration failed: account is blocked"); break;
                case 8:
                case 9: message = tr("Registration failed: server error, please try again later"); break;
                case 252: message = tr("Registration failed: please check network configuration"); break;
                case 254: message = tr("Registration in progress"); break;
                case 255: message = tr("DynDNS function switched off"); break;
                default: message = tr("Registration failed") + " (code: " + Get(CID, "Message") + ")"; break;
            }
            // The text goes into the "text" attribute of the Status control rather than its value.
            SetAttribute(message, "text", "Status");
        }

        private void HK_4EA72B328A8A012FBABA97739BD0806790F547A1__OnGuiAction()
        {
            // Sends 1 to the given address, then reloads the sibling DynDNS control so the new
            // registration result can be shown.
            SendVal(1, "rcpp:0A5C0130n0", false);

            Reload("../DynDNS_NM");
        }

        private void HK_E2E12C3131EE8576A29F6336477DF359E9C43D8F__OnValuesReceived()
        {
            if (Exists("CopyModeTo")) { Set(1, "CopyModeTo"); }

            // ItemsCount is compared as a string, so only the exact texts "0" and "1" hide the
            // mode control.
            var modesCount = Get("VCOL_MODENAME", "ItemsCount");
            if ((modesCount == "0") || (modesCount == "1"))
            {
                // Hide parent control for IRIS - unused
                Visible(false, "../Mode");
            }
        }

        private void HK_E513E528FCBFD8D9DCAC13B3AB1F2343451C0AA1__OnGuiAction()
        {
            // Saves this control and reloads the device list with a 1000 argument to the reload
            // call.
            Save(CID);
            Reload(1000, "SEL_DEVICES"); // after scene copy the new scene image is needed
        }

        private void HK_0155134A3278A287108E8CECD64B46682C8D6099__OnGuiAction()
        {
            // Copy Combox has ToggleFunction: Send only value while ToggleFunction inactive, otherwise dialog
            int value = GetInt("CopyModeTo");
			
			// Function is only active while selected mode is displayed
            if (value == 1)
                return;

            // The prompt names the target mode using the combo's "selectedtext" attribute.
            DialogResult dialogResult = ShowDialog("MessageBox", string.Format(tr("Do you really want to overwrite scene mode '{0}'?"), Get("CopyModeTo", "selectedtext")), tr("Warning"), "YesNo", "Warning");
            if (dialogResult == DialogResult.Yes)
            {
                // Yes sends the chosen mode index and reloads the page with a 2000 argument. No
                // reloads the page at once, which undoes the combo selection.
                SendVal(value, "bicom:0004020202us&80", false);
                Reload(2000, "PAGE");
            }
            else
                Reload("PAGE");
        }

        private void HK_603A19FC93ACC39DF68F7057C2D1104875E74977__OnGuiAction()
        {
            DialogResult dialogResult = ShowDialog("MessageBox", tr("Do you want to set the settings of the current scene mode to their default values?"), tr("Restore Mode Defaults"), "YesNo", "Warning");

            if (dialogResult == DialogResult.Yes)
            {
                // Sends the fixed command only after Yes, followed by the same 2000-argument page
                // reload as the copy action.
                Send("bicom:0004020080us");
                Reload(2000, "PAGE");
            }
        }

        private void HK_8D6C837B4E9924A23554F956C199BC3175311029__OnValuesReceived()
        {
            var balance = string.Empty;

            // When the mode differs across the selection, the mode and all three gains show the
            // multiple-value state and the gain controls are hidden. The balance variable stays
            // empty, so no values are copied.
            if (MultipleValue("WhiteBalance/Mode"))
            {
                SetMultipleValue("WhiteBalance/Mode", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
                Visible(false, "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
            }
            else if (GetInt("WhiteBalance/Mode") == 5)
            {
                Visible(true, "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");

                // When the firmware check is true, gains are limited to the range -250 to 250;
                // otherwise the controls keep their existing limits.
                if(GetSysValBool("$fw_version_be(592)"))
                {
                    SetMin("-250", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
                    SetMax("250", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
                }
                

                if (Exists("WhiteBalance/Weighted")) { Enable(false, "WhiteBalance/Weighted"); }

                SetLabel(tr("R-gain"), "WhiteBalance/RGain");
                SetLabel(tr("G-gain"), "WhiteBalance/GGain");
                SetLabel(tr("B-gain"), "WhiteBalance/BGain");

                balance = "GAIN";
            }
            else if (Exists("WhiteBalance/Weighted"))
            {
                // In every other mode, if a weighted switch exists the same three controls act as
                // weights. Their range is -50 to 50 when the firmware check is true.
                if (GetSysValBool("$fw_version_be(592)"))
                {
                    SetMin("-50", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
                    SetMax("50", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
                }

                SetLabel(tr("R-weight"), "WhiteBalance/RGain");
                SetLabel(tr("G-weight"), "WhiteBalance/GGain");
                SetLabel(tr("B-weight"), "WhiteBalance/BGain");

                Enable(true, "WhiteBalance/Weighted");

                // Weights are shown and copied only when the weighted switch has one value and it
                // is not 0.
                if (MultipleValue("WhiteBalance/Weighted") || (GetInt("WhiteBalance/Weighted") == 0))
                {
                    Visible(false, "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
                }
                else
                {
                    Visible(true, "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
                    balance = "WEIGHT";
                }
            }
            else
            {
                Visible(false, "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
            }

            // The prefix selects the source control, so "GAIN" reads RGAIN, GGAIN and BGAIN, and
            // "WEIGHT" reads RWEIGHT and so on. Each channel shows either the multiple-value state
            // or its single value.
            if (!string.IsNullOrEmpty(balance))
            {
                if (MultipleValue("R" + balance))
                {
                    SetMultipleValue("WhiteBalance/RGain");
                }
                else
                {
                    Set(Get("R" + balance), "WhiteBalance/RGain");
                }

                if (MultipleValue("G" + balance))
                {
                    SetMultipleValue("WhiteBalance/GGain");
                }
                else
                {
                    Set(Get("G" + balance), "WhiteBalance/GGain");
                }

                if (MultipleValue("B" + balance))
                {
                    SetMultipleValue("WhiteBalance/BGain");
                }
                else
                {
                    Set(Get("B" + balance), "WhiteBalance/BGain");
                }
            }
        }
        private void HK_0C5F9CD9286B6ABB7F3D5997E00C465EBA2585F5__OnValuesReceivedCtrl()
        {
        }

        private void HK_FF9CBFF9C930EE02515A39D2C5F419795B1B57EE__OnGuiAction()
        {
            // Sends 3 to the given address, then reloads with an empty target name.
            SendVal(3, "bicom:0004019103us", false);
            Reload("");
        }

        /// <summary>
        /// Save data of Balance data and WeightedMean
        /// </summary>
        private void HK_68724E7DDD5668A8DB43ED9563CC2498C4E18481__OnGuiAction()
        {
            // The displayed gain control is marked unchanged so it is not saved itself. Its value
            // is copied into the backing control chosen by the same mode 5 test used when values
            // are received.
            SetChanged(false, CID);

            if (GetInt("WhiteBalance/Mode") == 5)
            {
                // In gain mode, Value is written to RGAIN and saved.
                Set(Value, "RGAIN");
                Save("RGAIN");
            }
            else
            {
                // In any other mode, Value is written to RWEIGHT and saved.
                Set(Value, "RWEIGHT");
                Save("RWEIGHT");
            }

        }
    }
}
