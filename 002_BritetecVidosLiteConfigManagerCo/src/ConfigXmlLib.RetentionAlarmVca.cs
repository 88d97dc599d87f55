/*
 * Event handlers for configuration pages covering retention time, storage accounts, alarm inputs,
 * image-processing options and video content analysis (VCA). Each handler is looked up by its name
 * suffix (OnSave, OnValuesReceived, OnGuiAction, UpdateLock and so on) and works on controls
 * addressed by ID strings, often relative paths like "../X". Several handlers call each other
 * through ExecMethod: page handlers trigger "../VIDEO_LINE_SELECTION" CheckDisabledCondition,
 * which reads the profile lock state and forwards it to "../LOCK_SCRIPT" UpdateLock, where the
 * text is shown as an INFO message. Alarm-input pages pack two stored fields into one
 * two-character combo value on receive and split it back on GUI action.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
  public partial class ConfigXmlLib: ConfigXmlLibBase
  {
    private void  HK_49ABBA56EDA72E9A49A7A89829B72792DF24F364__OnSave()
    {
      // Validation runs only when one of the bounds was edited. A Maximum of 0 skips the
      // comparison, so Maximum 0 with Minimum 5 still saves, while Maximum 3 with Minimum 5 shows
      // the warning and aborts.
      if (Changed("Maximum") || Changed("Minimum"))
      {
        if (ConvertToInt32(Get("Maximum")) < ConvertToInt32(Get("Minimum")))
          if (ConvertToInt32(Get("Maximum")) != 0)
          {
                        ShowDialog("MessageBox", tr("The maximum retention time is less than the minimum retention time.\n\nThe retention time values will not be saved. "), tr("Retention time"), "OK", "Exclamation");
                        // Aborting the save and reloading the control makes the page show the
                        // current values again, and the early return skips the second check below.
                        Abort("SAVE");
                        Reload(CID);
                        return;
                }
      }

      if (Changed("Maximum"))
      {
        // The value from GetInt is compared with the one from GetResponse; when the GetResponse
        // value is larger and the GetInt value is nonzero, the user must confirm. Cancel aborts
        // the save and reloads; OK lets the save continue.
        int _oldMax = GetInt("Maximum");
        if (ConvertToInt32(GetResponse("Maximum")) > _oldMax)
          if (_oldMax != 0)
          {
              System.Windows.Forms.DialogResult _dr =
                  ShowDialog("MessageBox", tr("Decrease of the retention time leads to the loss of all data that exceed the new time limit. Click 'OK' to confirm the change. Click 'Cancel' if you want to back up important recordings first."), tr("Retention time"), "OKCancel", "Exclamation");
                if (_dr == System.Windows.Forms.DialogResult.Cancel)
                {
                  Abort("SAVE");
                  Reload(CID);
                }
          }
      }
    }

    private void  HK_95180374D0F1AA47C5230FCF83FBF0229BA3C60E__LockControls()
    {
        // A mixed Lock state across several selected items is treated like a set lock, so both
        // bounds stay disabled until there is a single unlocked value.
        if (MultipleValue("Lock"))
        {
            Enable(false, "Maximum");
            Enable(false, "Minimum");
        }
        else if (ConvertToBool(Get("Lock")))
        {
            Enable(false, "Maximum");
            Enable(false, "Minimum");
        }
        else
        {
            Enable(true, "Maximum");
            Enable(true, "Minimum");
        }
    }

    private void  HK_F9BE238DAE2924346BDB439E9C22734DE465079E__OnValuesReceived()
    {
        ExecMethod("LockControls");
    }

    /// <summary>
    /// Lock is flagged as changed by hand and the button set is enabled so the save can go through;
    /// OnValuesSaved clears the flag again afterwards.
    /// </summary>
    private void  HK_53493166FABF54E5F81BAD3D613F61216A673ABE__OnGuiAction()
    {
        ExecMethod("LockControls");
        SetChanged(true, "Lock");
        Enable(true, "$buttonset");
    }

    private void  HK_40FCE041ED6E0FD0001BA317905D6D75D1B26765__OnValuesSaved()
    {
        SetChanged(false, "Lock");
    }
    private void  HK_1D5A6E0DDA797937C54FD3C7110FA6E22311454B__OnAction(Britetec.VidosLite.ConfigManager.ConfigXmlLib.ConfigXmlLibBase.ActionType action, string parameter)
    {
    }

    private void HK_77BC7F85EB9CD8318928A70C93663AB899E1B1CF__OnValuesReceivedCtrl()
    {
        // The name-to-name account map is always applied; the id-to-name map for the face
        // detection account is added only when the BestFace system capability reads true.
        SetValueMap(Get("STORAGE_ACCOUNT_CONTAINER", "valuemap_key_name_val_name"), "Account");

        if (ConvertToBool(GetSysVal("$DevCap.BestFace")))
            SetValueMap(Get("STORAGE_ACCOUNT_CONTAINER", "valuemap_key_id_val_name"), "FaceDetection/Account");
    }

    private void  HK_1F3D8D523E5DA2F474922CF0A007000B2C8DCF2A__OnValuesReceived()
    {
        SetValueMap(GetValueMap("rcpp:0C990C30n1"),
            "Format");
    }

    private void  HK_D1E2CAE548C91DC26F5F0D149F217A5D14F57046__OnValuesReceived()
    {
        SetValueMap(GetValueMap("rcpp:0D090C30n1"),
            "Format");
    }

    private void  HK_231AE4589C150F54A2D70B43D8A263DA6E1003D1__OnGuiAction()
    {
        ShowPage("Accounts");
    }

    private void  HK_39C2AC3E107FBF5AED65A9362C386A74D01D306F__OnValuesReceived()
    {
        // The Active combo shows one code built from two stored fields: the LH value and the
        // supervised flag. For example LH "1" and supervised "0" give "10".
        SetValueMap(GetValueMap("CONF_ALARM_INPUT_008D_0B87", "0"), "Active");

        #region [set data in Active combobox]
        // If either field differs across a multi-selection, a joined code would be meaningless, so
        // the combo shows the multiple-value state instead.
        if (MultipleValue("CONF_ALARM_INPUT_LH_VAL_1") || MultipleValue("CONF_ALARM_INPUT_SUPERVISED_1"))
        {
            SetMultipleValue("Active");
        }
        else
        {
            string _val = Get("CONF_ALARM_INPUT_LH_VAL_1") + Get("CONF_ALARM_INPUT_SUPERVISED_1");
            Set(_val, "Active");
        }
        #endregion

        #region[set data in Action combobox]
        string _modename = Get("VCOL_MODENAME", "viom_s1_value");

        // An empty mode name hides both mode selectors and also keeps "Switch mode" out of the
        // Action list below.
        if (String.IsNullOrEmpty(_modename))
        {
            Visible(false, "ActiveMode", "InactiveMode");
        }
        else
        {
            SetValueMap(_modename, "ActiveMode", "InactiveMode");
        }
        
        List<string> _attrib_list = new List<string>();

        if (GetImagePipeFeature("DayNightSwitch") || ContainsProductID(90, 107))
        { _attrib_list.Add("1=Monochrome"); }

        if (!String.IsNullOrEmpty(_modename))
        { _attrib_list.Add("2=Switch mode"); }

        // Action options are built from what the device offers. With both features present the map
        // becomes "0=None|1=Monochrome|2=Switch mode"; with neither, the Action control is hidden.
        if (_attrib_list.Count == 0)
        {
            Visible(false, "Action");
        }
        else
        {
            SetValueMap("0=None|" + String.Join("|", _attrib_list), "Action");
        }
        #endregion
    }

    /// <summary>
    /// Splits the two-character combo value back into the two stored fields, the reverse of what
    /// the receive handler builds. The combo's own changed flag is cleared so only the underlying
    /// fields count as edited. Value must hold at least two characters, or Substring throws.
    /// </summary>
    private void  HK_264A4774468CA276157C81B009C9A846A5B405D0__OnGuiAction()
    {
        SetChanged(false, CID);
        Enable(true, "$buttonset");
        Set(Value.Substring(0, 1), "CONF_ALARM_INPUT_LH_VAL_1");
        Set(Value.Substring(1, 1), "CONF_ALARM_INPUT_SUPERVISED_1");
        SetChanged(true, "CONF_ALARM_INPUT_LH_VAL_1", "CONF_ALARM_INPUT_SUPERVISED_1");
    }

    private void  HK_F20F67D5873D27F0B13B73CA9D75FC04D83A9E2C__OnValuesReceived()
    {
        SetValueMap(GetValueMap("CONF_ALARM_INPUT_008D_0B87", "1"), "Active");

        #region [set data in Active combobox]
        // _state keeps "0" only on the multiple-value path, where it is not read again.
        string _state = "0";

        if (MultipleValue("CONF_ALARM_INPUT_LH_VAL_2") || MultipleValue("CONF_ALARM_INPUT_SUPERVISED_2"))
        {
            SetMultipleValue("Active");
        }
        else
        {
            _state = Get("CONF_ALARM_INPUT_LH_VAL_2") + Get("CONF_ALARM_INPUT_SUPERVISED_2");
            Set(_state, "Active");
        }
        #endregion
    }

    /// <summary>
    /// Same split as for the first input, writing the second input's LH and supervised fields; "11"
    /// sets both to "1".
    /// </summary>
    private void  HK_89E28299C817BCEAE9A96B3C6464EC88BEB0B963__OnGuiAction()
    {
        SetChanged(false, CID);
        Enable(true, "$buttonset");
        Set(Value.Substring(0, 1), "CONF_ALARM_INPUT_LH_VAL_2");
        Set(Value.Substring(1, 1), "CONF_ALARM_INPUT_SUPERVISED_2");
        SetChanged(true, "CONF_ALARM_INPUT_LH_VAL_2", "CONF_ALARM_INPUT_SUPERVISED_2");
    }

    private void  HK_AF4328B48332626E7EBB4D81684BBC94AAB296BC__CheckDisabledCondition(object val)
    {
        // A non-empty lockState means the profile is locked. The whole page is then disabled, and
        // the same text is passed on to the lock script's UpdateLock.
        string _state = Get("../VIDEO_LINE_SELECTION/VCA_PROFILE_SELECT", "lockState");

        Enable(String.IsNullOrEmpty(_state), "$page");

        if (String.IsNullOrEmpty(_state))
        {
            // With no lock, an INFO message explains that the profile is only activated here for a
            // while; the UpdateLock handlers set the same "msg" attribute.
            SetAttribute(tr("Note that the VCA profile is only temporarily activated here for configuration purposes. When you leave this page, VCA again follows the 'Main Operation' settings."), "msg", "INFO");
        }

        ExecMethod("../LOCK_SCRIPT", "UpdateLock", _state);
    }

    private void  HK_BBA794A8F7671D8BE4DD8953F5BA768FD6FE7FAB__OnAction()
    {
        ExecMethod("../VIDEO_LINE_SELECTION", "CheckDisabledCondition", true);
    }

    /// <summary>
    /// The lock text becomes the INFO message, and the INFO control is visible only while that text
    /// is non-empty.
    /// </summary>
    private void  HK_AFC2DB3B517BF50C301F81301F1CE53D24C535D4__UpdateLock(string state)
    {
        SetAttribute(state, "msg", "INFO");
        Visible(state != "", "INFO");
    }

    private void  HK_4A8D6291CF9E99D71B0448F75F1285FB8AE53F96__OnValuesReceivedCtrl()
    {
        SetAttribute("1", "editmode", "VCA_PLUGIN_TASKS");
    }

    private void  HK_BC9D7B09FA658849D0DC05DB8D2B9429A4CAD3AD__UpdateLock(string state)
    {
    }
    private void  HK_B7D85901681FBCBFB242361E7CC6E9701BFE8FA4__OnValuesReceivedCtrl()
    {
        // With one cell or fewer the size, sensitivity and debounce controls are disabled.
        // Otherwise the cell count becomes MinObjectSize's maximum, for example 16 cells allow
        // values up to 16.
        if (GetInt("Cells") <= 1)
        {
            Enable(false, "MinObjectSize", "Sensitivity", "DebounceTime");
        }
        else
        {
            SetAttribute(Get("Cells"), "maxval", "MinObjectSize");
        }
    }

    private void HK_701CD84820AA7D78ED172CE10D9008DD37F013B5__UpdateLock(string state)
    {
        SetAttribute(state, "msg", "INFO");
        Visible(state != "", "INFO");
    }

    private void  HK_42B9234B16DE2BFF9E8135D1BF6534EEFBF00844__OnValuesReceivedCtrl()
    {
        SetAttribute("1", "editmode", "VCA_PLUGIN_IP");
    }

    private void  HK_D7D3A370F045A7827CEFF4585D5E1EB6CE473F6D__UpdateLock(string warning)
    {
        // Only a non-empty warning is written to the message; visibility of the "" target then
        // follows whether a warning exists.
        if (warning == "")
        {
            bool onlyConfigured = Get("../VIDEO_LINE_SELECTION/VCA_PROFILE_SELECT", "hasConfig") == "True";
        }
        else
            SetAttribute(warning, "msg", "INFO");
        Visible(warning != "", "");
    }
    private void  HK_800231600200A3F58511BBC1B94F63D6861FFFBB__OnValuesReceivedCtrl()
    {
        try
        {
            string productId = Get(CID);
            var hasPerimeter = ConvertToBool(GetSysVal("$has_perimeter"));

            // The literal "False" means there is no numeric ID to parse. Convert.ToByte throws on
            // non-numeric or out-of-range text, and the empty catch then leaves the noise
            // suppression options as they are.
            if (productId == "False")
                return;

            byte val = Convert.ToByte(productId);

            // Only IDs 0 to 4, 11 and 12 change the noise suppression map.
            if (val < 5 || val == 11 || val == 12)
            {
                bool reduced;
                // IDs 2, 3 and 12 always get the full three-level map. For the rest, the reduced
                // map applies unless the perimeter capability is on and the ID is 0, 1 or 4. So ID
                // 0 with perimeter gets the full map, ID 0 without it gets the reduced map, and ID
                // 11 always gets the reduced map.
                switch (val)
                {
                    case 2:
                    case 3:
                    case 12:
                        reduced = false;
                        break;
                    default:
                        reduced = !hasPerimeter || !(val == 0 || val == 1 || val == 4);
                        break;
                }

                if (!reduced)
                {
                    SetValueMap(tr("0=Off|1=Medium|2=Strong"), "../General/NoiseSuppression");
                }
                else
                {
                    // In the reduced case a stored 1 still displays as "Strong", but only 0 and 2
                    // can be picked.
                    SetAttribute(tr("0=Off|1=Strong|2=Strong"), "displaymap", "../General/NoiseSuppression");
                    SetValueMap(tr("0=Off|2=Strong"), "../General/NoiseSuppression");
                }
            }
        }
        catch (Exception)
        {
        }

    }

    private void  HK_438623BE9F34415A9E6E1B85CF3F2CE354ECA816__EnableIVA(string iva)
    {
        bool isEnabled = false;
        try
        {
            // Convert.ToBoolean accepts "True" or "False" in any case and gives false for null.
            // Other text throws, the error is swallowed, and every listed control ends up
            // disabled.
            isEnabled = Convert.ToBoolean(iva);
        }
        catch (Exception)
        { }

        if (Exists("Color"))
        {
            Enable(isEnabled, "Color");
        }

        // One flag enables or disables the object options on this page together with the
        // stationary and idle/removed settings on sibling pages, so turning the feature off greys
        // out all dependent controls at once.
        Enable(
            isEnabled, "Color", "Polygon", "FaceDetection", "Snapshot", "SeparateTrailer"
            , "FlexibleShape", "Sensitivity", "NoiseSuppression", "MinObjectAreaM", "MinObjectAreaP"
            , "../Stationary/StoppedDebounceTime", "../IdleRemoved/IdleDebounceTime"
            , "../Stationary/StationaryVehicle", "../Stationary/StationaryPerson"
            , "../Stationary/StartedStopped", "../IdleRemoved", "../IdleRemoved/MinStaticObjectAreaP"
            , "../IdleRemoved/MaxStaticObjectAreaP", "../IdleRemoved/MinStaticObjectAreaM"
            , "../IdleRemoved/MaxStaticObjectAreaM");
    }

    private void  HK_4CC4C79B643A4196473F9CE1A51DDA424BAE02A2__OnValuesReceivedCtrl()
    {
        // On receive and on GUI action this control's own value is passed as the enable flag; the
        // GUI path also enables the button set so the change can be saved.
        ExecMethod(".", "EnableIVA", Get(CID));
    }

    private void  HK_49E3F265DF19FED55A2E8E84925D12DA46314D8C__OnGuiAction()
    {
        ExecMethod(".", "EnableIVA", Get(CID));
        Enable(true, "$buttonset");
    }

    private void  HK_F52F3A5AA936BAA8B0B9A35959B8143813B3CCB0__EnablePlacedTaken(string enable)
    {
        bool isEnabled = false;
        try
        {
            // Parse failures leave the idle/removed controls disabled, like in EnableIVA.
            isEnabled = Convert.ToBoolean(enable);
        }
        catch (Exception)
        { }
        Enable(isEnabled, "IdleDebounceTime", "MinStaticObjectAreaP", "MaxStaticObjectAreaP", "MinStaticObjectAreaM", "MaxStaticObjectAreaM");
    }

    private void  HK_2308F6B01EAB8AD424D7E945DF1005D8847D02D4__OnValuesReceivedCtrl()
    {
        ExecMethod(".", "EnablePlacedTaken", Get(CID));

    }

    private void  HK_F5328CC761839BF49CCC5CF98F20D305C7B7CA87__OnGuiAction()
    {
        ExecMethod(".", "EnablePlacedTaken", Get(CID));
        Enable(true, "$buttonset");
    }

    private void  HK_B138A188E15BDF454A4BAB62F85C1B73FC2DDEE8__UpdateLock(string state)
    {
        SetAttribute(state, "msg", "INFO");
        Visible(state != "", "INFO");
    }

    private void  HK_2AF2F07C13B41E0D90AA14B404B3A7BFBA88DF87__OnValuesReceivedCtrl()
    {
        SetAttribute("1", "editmode", "VCA_PLUGIN_METADATA");
    }

    private void  HK_2847154DCC6C889D3F8449215FF4E2330773161F__UpdateLock(string warning)
    {
        if (warning == "")
        {
            bool onlyConfigured = Get("../VIDEO_LINE_SELECTION/VCA_PROFILE_SELECT", "hasConfig") == "True";
            // When there is no warning, each sibling section is shown only if the profile reports
            // hasConfig "True"; the Exists checks let the same script serve pages that lack some
            // of the sections.
            if (Exists("../SceneQuality"))
                Visible(onlyConfigured, "../SceneQuality");
            if (Exists("../GlobalChangeISuddenSceneChanges"))
                Visible(onlyConfigured, "../GlobalChangeISuddenSceneChanges");
            if (Exists("../GlobalChangeIIReferenceImageCheck"))
                Visible(onlyConfigured, "../GlobalChangeIIReferenceImageCheck");
            if (Exists("../GlobalChangeIII"))
                Visible(onlyConfigured, "../GlobalChangeIII");
            if (Exists("../TamperEdit"))
                Visible(onlyConfigured, "../TamperEdit");
            if (onlyConfigured)
            {
                // Control states are adjusted only when a configuration exists and no thermal line
                // is selected.
                if (!GetSysValBool("$isthermallineselected"))
                {
                    if (!GetSysValBool("$fw_version_be(610)"))
                    {
                        // Below the firmware check, the trigger delay, sensitivity and edge-check
                        // controls are enabled according to the UseReferenceImage value.
                        Enable(Get("../GlobalChangeIIReferenceImageCheck/UseReferenceImage"),
                        "../GlobalChangeIIReferenceImageCheck/TriggerDelay",
                        "../GlobalChangeIIReferenceImageCheck/ReferenceImageSensitivity",
                        "../GlobalChangeIIReferenceImageCheck/VCA_EDGE_CHECK");
                    }

                    if (GetSysValBool("$fw_version_be(630)"))
                    {
                        // An algorithm name starting with "viproc_c" disables the too-noisy scene
                        // controls; this check runs only under the firmware condition.
                        if (Get("../GlobalChangeISuddenSceneChanges/VCA_ALGORITHM").StartsWith("viproc_c"))
                            Enable(false, "../SceneQuality/SceneTooNoisyEnabled", "../SceneQuality/SceneTooNoisy");
                        else
                            Enable(true, "../SceneQuality/SceneTooNoisyEnabled", "../SceneQuality/SceneTooNoisy");
                    }

                    Enable(true,
                           "../SceneQuality/SceneTooBrightEnabled",
                           "../SceneQuality/SceneTooDarkEnabled");

                    // The same "viproc_c" check also disables the sudden scene change controls,
                    // here without any firmware condition.
                    if (Get("../GlobalChangeISuddenSceneChanges/VCA_ALGORITHM").StartsWith("viproc_c"))
                        Enable(false,
                                "../GlobalChangeISuddenSceneChanges/Enabled",
                               "../GlobalChangeISuddenSceneChanges/Changed",
                               "../GlobalChangeISuddenSceneChanges/VCASensitivity");
                    else
                        Enable(true,
                                "../GlobalChangeISuddenSceneChanges/Enabled",
                               "../GlobalChangeISuddenSceneChanges/Changed",
                               "../GlobalChangeISuddenSceneChanges/VCASensitivity");

                    Enable(true, "../GlobalChangeIIReferenceImageCheck/SET_REFERENCE");
                }
            }
        }
        else
            SetAttribute(warning, "msg", "INFO");
        Visible(warning != "", "");
    }

    private void HK_DDB639C1EC46D0A31701A5ED0208D3F28F57F3C3__OnValuesReceived()
    {
        // The sensitivity sliders are shown only while this control's boolean value is true.
        Visible(GetBool(CID), "TooBrightSensitivity", "TooDarkSensitivity");
    }

    private void  HK_212B33355EF65BA539BE1FA985D8C011E5870C15__OnValuesReceivedCtrl()
    {
        ExecMethod("../VIDEO_LINE_SELECTION", "CheckDisabledCondition", true);
    }

    private void  HK_DB45C85D119EC8787B310846EF935D0AE89305DF__OnSave()
    {
        Reload(500, "ORIENTATION_REF", "ORIENTATION");
    }

    private void  HK_B69353D0A5A7439ACB53D67F9640A7C988D85059__OnValuesReceivedCtrl()
    {
        var val = Get(CID);
        // Any value other than this literal enables CameraMoved. The literal disables both
        // orientation controls and puts an explanatory note in OrientationDeviation.
        if (val != "000000000000000000000000")
        {
            Enable(true, "CameraMoved");
        }
        else
        {
            Enable(false, "OrientationDeviation");
            Set(tr("No reference position is set."), "OrientationDeviation");
            Enable(false, "CameraMoved");
        }
    }

    private void  HK_24B1BEBF5D70C85EACE75549EC0EDDAE32B6D5E2__OnValuesReceived(
        Britetec.VidosLite.ConfigManager.ConfigXmlLib.ConfigXmlLibBase.Status status)
    {
        // Only the control-script status resets the orientation controls to the no-reference
        // state; other statuses leave them untouched.
        if (status == Status.EXEC_CTRLSCRIPT)
        {
            Enable(false, "OrientationDeviation");
            Set(tr("No reference position is set."), "OrientationDeviation");
            Enable(false, "CameraMoved");
        }
    }
    private void HK_07982B5087432883CC61CDB4416820275FB8541D__OnLoad()
    {
        }

    private void HK_9CD57646F0153A6FA1F9F8566861409AF710D355__OnGuiAction()
    {
        ExecMethod("../VIDEO_LINE_SELECTION", "CheckDisabledCondition", true);
        // The chosen value is stored under key "RiF" of the lock script's CONF_VAM. The disabled
        // condition is rechecked first, and the button set is enabled so the change can be saved.
        SetByKey(Value, "RiF", "../LOCK_SCRIPT/CONF_VAM");
        Enable(true, "$buttonset");
    }

    private void HK_3272EA545B3EA4E4F29BF1FBE8061A77D9C6A87A__OnGuiAction()
    {
        ExecMethod("../VIDEO_LINE_SELECTION", "CheckDisabledCondition", true);
    }

    private void  HK_26860A564A0106707BAF519FD49EE6A52517AC37__OnSave()
    {
        Reload(500, "../TamperEdit/VCA_TAMPER_EDIT");
    }

    private void  HK_89EDF7F0E85410D4CABA7955D41877BBCCCDFF5A__OnValuesReceivedCtrl()
    {
        ExecMethod("../VIDEO_LINE_SELECTION", "CheckDisabledCondition", true);
    }

    private void HK_495E4905F9014E0CF2CF229559A1D9D56D747C01__OnValuesReceived()
    {
        string _attrib_val = "";

        // A tag of 90 with SOD false gives a fixed "Camera Trainer is disabled." message; in every
        // other case the message is empty and INFO is hidden.
        if (ConvertToByte(Get(CID, "Tag")) == 90 && !GetBool(CID, "SOD"))
        {
            _attrib_val = tr("Camera Trainer is disabled.");
        }

        SetAttribute(_attrib_val, "msg", "INFO");

        Visible(_attrib_val != "", "INFO");
    }

    private void  HK_7F4684B33243A5D21A5520EA62C69B827F528A7D__UpdateLock(string state)
    {
        // This check overrides any incoming lock text, so the trainer message wins over the lock
        // state. The Samples section is shown according to hasConfig only when no message is left.
        if (ConvertToByte(Get("Output", "Tag")) == 90 && !GetBool("Output", "SOD"))
        {
            state = tr("Camera Trainer is disabled.");
        }

        SetAttribute(state, "msg", "INFO");

        Visible(state != "", "INFO");

        if (state == "")
        {
            bool onlyConfigured = Get("../VIDEO_LINE_SELECTION/VCA_PROFILE_SELECT", "hasConfig") == "True";

            if (Exists("../Samples"))
                Visible(onlyConfigured, "../Samples");
        }
    }

    private void  HK_052A062C039997147C2B9A652D2188A4C6342B75__UpdateLock(string state)
    {
        SetAttribute(state, "msg", "INFO");
        Visible(state != "", "INFO");
    }

    private void  HK_7DCDEB821F0C8365CDC6ED86D6C5E1B563DAE299__OnValuesReceived()
    {
    
            // Sensitivity and verification time are visible only while Enabled is true, and
            // Automask stays enabled while either this detector or Smoke is enabled.
            Visible(GetBool("Enabled"), "Sensitivity", "VerificationTime");

		    Enable(GetBool("Enabled") || GetBool("../Smoke/Enabled"), "../FireDetection/Automask");
    }

    private void  HK_38B0CB0ED419EA95E6ECA2CF070F7321F46FB226__OnValuesReceived()
    {
        // Same rule as above, keyed on this control's own value instead of "Enabled".
        Visible(GetBool(CID), "Sensitivity", "VerificationTime");

        Enable(GetBool(CID) || GetBool("../Smoke/Enabled"), "../FireDetection/Automask");
    }

  }
}
