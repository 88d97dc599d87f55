/*
 * Drives a privacy-mask settings page. It fills the view's combo boxes and check boxes according
 * to device type and firmware family, loads mask geometry and flags from the device into eight
 * areas that it shares with a grid editor, and writes edits back. InitGUI must run first: it sets
 * ZoneCount, which bounds every later loop over zones, and it loads current values through
 * GetValues. SetValue applies values pushed from the device, and the On... handlers record in
 * m_changed which parts the user edited. SaveValues then picks a BiCom or RCPP writer from FwType,
 * and m_init is raised during construction, InitGUI, Reset and SetValue so that view events fired
 * by those updates are ignored.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using System;
    using System.Drawing;
    using System.Collections.Generic;
    using Shared = Mivotra.Config.ConfigManager.Shared;

    public class PrivacyMasksPageLogic
    {
        /// <summary>
        /// View the page reads from and writes to; every check box, combo box and the optional
        /// GridBox are reached through it.
        /// </summary>
        private IPrivacyMasksPage m_view;
        /// <summary>
        /// Supplies SharedValues (device, firmware type, zone count), SendValue, SetValueChanged
        /// and LoadSelectedSettings.
        /// </summary>
        private IPrivacyMaskDynControl m_logic;
        /// <summary>
        /// Index passed by the owner; used as the key into the RCPP device value and appended to
        /// the RCPP write command.
        /// </summary>
        private int m_id = 0;
        /// <summary>
        /// True while the code itself changes view controls; every On... handler that checks it
        /// returns at once, so those changes are not recorded as user edits.
        /// </summary>
        private bool m_init = false;
        private bool m_active = false;
        /// <summary>
        /// Zero-based index of the mask chosen in PrivacyMaskComboBox, stored as the item id minus
        /// one.
        /// </summary>
        private int m_lastSelectedPrivacyMask = 0;
        /// <summary>
        /// Set in InitGUI for a fixed list of device types; it narrows the dome pattern list and
        /// makes SaveValuesBiCom send the pattern even when it was not edited.
        /// </summary>
        private bool m_fixedPattern = false;
        private bool m_checkBoxZoomThresholdChanged = false;
        private bool m_checkBoxIVABehindMasks = false;
        /// <summary>
        /// Set by OnClearAll and consumed by SaveValuesRcpp, which then sends an all-zero block and
        /// clears the flag.
        /// </summary>
        private bool m_clearAll = false;

        /// <summary>
        /// Dirty flags read by SaveValuesBiCom: index 0 is the pattern, 1 to 4 go with active-mask
        /// check boxes 0 to 3 (index 1 is also set by the enable check box), and 5 is the area
        /// geometry.
        /// </summary>
        private bool[] m_changed = new bool[10];
        /// <summary>
        /// One rectangle per zone. The grid editor gets this array in InitGUI, and SaveValuesBiCom
        /// takes the grid's array back after an area edit.
        /// </summary>
        private Britetec.VidosLite.ConfigManager.Controls.Area[] m_privacyZonePos = new Britetec.VidosLite.ConfigManager.Controls.Area[8];

        public bool Active { get { return m_active; } }
        public bool Init { get { return m_init; } }
        public int ID { get { return m_id; } }

        /// <summary>
        /// Looks up the display text for a label under the "PrivacyMasks" translation context.
        /// </summary>
        public static string tr(string text)
        {
            return Britetec.Translator.Translate("PrivacyMasks", text);
        }

        public PrivacyMasksPageLogic(IPrivacyMasksPage view, IPrivacyMaskDynControl logic, int id)
        {
            // m_init is set while the check boxes are created so that any change event they raise
            // is ignored.
            m_view = view;
            m_init = true;
            m_logic = logic;
            m_id = id;

            int yPosition = 0;

            // Builds all eight areas, even when ZoneCount later turns out to be 4, and places one
            // check box per area 40 units apart, at y = 0, 40, …, 280.
            for (int i = 0; i < 8; i++)
            {
                m_privacyZonePos[i] = new Britetec.VidosLite.ConfigManager.Controls.Area();
                m_privacyZonePos[i].Text = string.Format(tr("Mask {0}"), i + 1);
                m_privacyZonePos[i].ID = "Area" + i;
                m_view.InitCheckBox(i, yPosition);
                yPosition += 40;
            }

            m_init = false;
        }

        /// <summary>
        /// Prepares the page for the current device. It picks control visibility, the mask count
        /// and the pattern list by device type and firmware, requests per-mask state, loads values,
        /// sets the grid scale and hands the areas to the grid. Everything runs under m_init.
        /// </summary>
        public void InitGUI()
        {
            m_init = true;

            ShowHideControls();

            // The mask list is filled only when empty, so a repeated call does not add duplicate
            // items.
            int _privMaskCount = m_view.GetItemCountForComboBox(PageElements.PrivacyMaskComboBox);

            if (_privMaskCount == 0)
            {
                // 15 is the count for device types the switch does not list; listed types raise it
                // to 24, and IP4 and HD960 depend on the firmware check.
                _privMaskCount = 15;
                switch (m_logic.SharedValues.Device.Type)
                {
                    case Shared.Enumerators.Devices.DeviceType.Binary_xNetEnDecoder_FW:
                    case Shared.Enumerators.Devices.DeviceType.Binary_X2_FW:
                    case Shared.Enumerators.Devices.DeviceType.Binary_X2_7AV_FW:
                    case Shared.Enumerators.Devices.DeviceType.Binary_X1_FW:
                    case Shared.Enumerators.Devices.DeviceType.Binary_XF3_FW:
                    case Shared.Enumerators.Devices.DeviceType.Binary_XEnc4_FW:
                    case Shared.Enumerators.Devices.DeviceType.Binary_XF4_CY:
                    case Shared.Enumerators.Devices.DeviceType.Binary_XF4_Black_FW:
                    case Shared.Enumerators.Devices.DeviceType.Binary_XF5_Black_FW:
                    case Shared.Enumerators.Devices.DeviceType.Binary_XF5_CY:
                    case Shared.Enumerators.Devices.DeviceType.Binary_XENC_EX_FW:
                    case Shared.Enumerators.Devices.DeviceType.Binary_XSeries2_FW:
                    case Shared.Enumerators.Devices.DeviceType.Binary_IP_Micro:
                    case Shared.Enumerators.Devices.DeviceType.Binary_IP_Micro_Indoor:
                    case Shared.Enumerators.Devices.DeviceType.Binary_X3_FW:
                    case Shared.Enumerators.Devices.DeviceType.Binary_V4Lite:
                    case Shared.Enumerators.Devices.DeviceType.Binary_VG4_Mono:
                    case Shared.Enumerators.Devices.DeviceType.Binary_IPPSOC:
                        _privMaskCount = 24;
                        break;
                    case Shared.Enumerators.Devices.DeviceType.Binary_IP4:
                        if (m_logic.SharedValues.IsFwVersionBE552)
                        {
                            _privMaskCount = 24;
                        }
                        break;
                    case Shared.Enumerators.Devices.DeviceType.Binary_HD960:
                        if (m_logic.SharedValues.IsFwVersionBE552)
                        {
                            _privMaskCount = 24;
                        }
                        else
                        {
                            // HD960 on older firmware gets 8 masks instead of keeping 15.
                            _privMaskCount = 8;
                        }
                        break;
                    default:
                        break;
                }

                // Item ids are 1-based (text "1" has id 1), which is why GetPrivacyMaskID and the
                // selection handler subtract one.
                for (int i = 1; i <= _privMaskCount; i++)
                {
                    m_view.AddItemToComboBox(PageElements.PrivacyMaskComboBox, i.ToString(), i);
                }
            }

            // One callback is shared by all requests sent below. It counts each response, keeps
            // the tag of every mask whose value is above zero with no error, and reports the list
            // once the count reaches _privMaskCount. Failed responses still count, but if a
            // response never arrives SetDefinedMasks is not called.
            Britetec.VidosLite.ConfigManager.Resources.Devices.Device.ValueResponseEvent evt = null;
            int loaded = 0;
            List<int> valid = new List<int>();
            evt = new Britetec.VidosLite.ConfigManager.Resources.Devices.Device.ValueResponseEvent((string id, object val, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo) =>
            {
                ++loaded;

                if (!vo.Error && Convert.ToInt32(val) > 0)
                {
                    // vo.iTag is the index attached through IntTag(i) in the loop below, so valid
                    // holds zero-based mask indexes.
                    valid.Add(vo.iTag);
                }

                if (loaded == _privMaskCount)
                {
                    m_view.SetDefinedMasks(valid);
                }
            });

            for (int i = 0; i < _privMaskCount; i++)
            {
                // The command template and the mask index go through ConvertCommand, one read per
                // mask, from 0 up to _privMaskCount - 1.
                var cmd = Shared.Converters.BiComConverter.ConvertCommand("bicom:000638.101us", i);
                m_logic.SharedValues.Device.ReadBiComValue(cmd, m_logic.GetValueOptions(evt).IntTag(i));
            }

            // If the device reports RCPP capabilities, the live video button follows the PtzCamera
            // flag. Otherwise the listed types hide it and all other types leave it as it was.
            if (m_logic.SharedValues.Device.Capabilities.TryGetRcpp(out var rcpp))
            {
                m_view.SetControlVisible(PageElements.LiveVideoButton, rcpp.PtzCamera);
            }
            else
            {
                switch (m_logic.SharedValues.Device.Type)
                {
                    case Shared.Enumerators.Devices.DeviceType.Binary_NBN_995N_FW:
                    case Shared.Enumerators.Devices.DeviceType.Binary_NBN_995S_FW:
                    case Shared.Enumerators.Devices.DeviceType.Binary_HD960:
                    case Shared.Enumerators.Devices.DeviceType.Binary_RelAdapter_FW:
                    case Shared.Enumerators.Devices.DeviceType.Binary_Gen6000FW:
                    case Shared.Enumerators.Devices.DeviceType.Binary_IP_Mini:
                    case Shared.Enumerators.Devices.DeviceType.Binary_NBN_732_AP:
                    case Shared.Enumerators.Devices.DeviceType.Binary_NBN_832:
                    case Shared.Enumerators.Devices.DeviceType.Binary_IP_HD:
                        m_view.SetControlVisible(PageElements.LiveVideoButton, false);
                        break;
                    default:
                        break;
                }
            }

            // Only the three listed types show the Clear All button; all others hide it.
            switch (m_logic.SharedValues.Device.Type)
            {
                case Shared.Enumerators.Devices.DeviceType.Binary_XF4_FW:
                case Shared.Enumerators.Devices.DeviceType.Binary_XF5_FW:
                case Shared.Enumerators.Devices.DeviceType.Binary_XENC_FW:
                    m_view.SetControlVisible(PageElements.ClearAllButton, true);
                    break;
                default:
                    m_view.SetControlVisible(PageElements.ClearAllButton, false);
                    break;
            }

            switch (m_logic.SharedValues.Device.Type)
            {
                case Shared.Enumerators.Devices.DeviceType.Binary_xNetEnDecoder_FW:
                case Shared.Enumerators.Devices.DeviceType.Binary_IP4:
                case Shared.Enumerators.Devices.DeviceType.Binary_HD960:
                case Shared.Enumerators.Devices.DeviceType.Binary_X2_FW:
                case Shared.Enumerators.Devices.DeviceType.Binary_X2_7AV_FW:
                case Shared.Enumerators.Devices.DeviceType.Binary_X1_FW:
                case Shared.Enumerators.Devices.DeviceType.Binary_XF3_FW:
                case Shared.Enumerators.Devices.DeviceType.Binary_XF5_Black_FW:
                case Shared.Enumerators.Devices.DeviceType.Binary_XF5_CY:
                case Shared.Enumerators.Devices.DeviceType.Binary_XENC_EX_FW:
                case Shared.Enumerators.Devices.DeviceType.Binary_XSeries2_FW:
                case Shared.Enumerators.Devices.DeviceType.Binary_IP_Micro:
                case Shared.Enumerators.Devices.DeviceType.Binary_IP_Micro_Indoor:
                case Shared.Enumerators.Devices.DeviceType.Binary_X3_FW:
                case Shared.Enumerators.Devices.DeviceType.Binary_V4Lite:
                case Shared.Enumerators.Devices.DeviceType.Binary_VG4_Mono:
                case Shared.Enumerators.Devices.DeviceType.Binary_IPPSOC:
                    m_fixedPattern = true;
                    break;
                default:
                    m_fixedPattern = false;
                    break;
            }

            // ZoneCount is set here and bounds every later zone loop, the check-box visibility,
            // GetValues, SetPrivacyZoneColors and the save paths. For RCP_PLUS it is 4, and for
            // any other FwType it keeps whatever value it had before.
            switch (m_logic.SharedValues.FwType)
            {
                case Shared.Enumerators.BiCom.DeviceFirmwareType.RCP_PLUS:
                    m_logic.SharedValues.ZoneCount = 4;

                    // Pattern items are added only when the combo box is empty. The item id, not
                    // its position, is what later gets sent, and the same label has different ids
                    // in different lists: Gray is 2 for domes but 1 for non-domes.
                    if (m_view.GetItemCountForComboBox(PageElements.PatternItemsComboBox) == 0)
                    {
                        if (m_logic.SharedValues.Device.Type == Shared.Enumerators.Devices.DeviceType.Binary_NBN_921_FW || m_logic.SharedValues.Device.Type == Shared.Enumerators.Devices.DeviceType.Binary_NTI_VG4_FW)
                        {
                            m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, tr("Black"), 0);
                        }
                        else if (m_logic.SharedValues.IsDome)
                        {
                            // For fixed-pattern domes only Gray (plus Mosaic on the three types
                            // with SWVersionInt at least 1586) is offered. The combo box stays
                            // disabled unless Mosaic was added.
                            if (m_fixedPattern)
                            {
                                m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, tr("Gray"), 2);
                                var hasMosaicOption = false;
                                switch (m_logic.SharedValues.Device.Type)
                                {
                                    case Shared.Enumerators.Devices.DeviceType.Binary_X1_FW:
                                    case Shared.Enumerators.Devices.DeviceType.Binary_XSeries2_FW:
                                    case Shared.Enumerators.Devices.DeviceType.Binary_X3_FW:
                                        if (m_logic.SharedValues.Device.SWVersionInt >= 1586)
                                        {
                                            m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, tr("Mosaic"), 3);
                                            hasMosaicOption = true;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                m_view.SetSelectedIndexForComboBox(PageElements.PatternItemsComboBox, 0);
                                m_view.SetControlEnabled(PageElements.PatternItemsComboBox, hasMosaicOption);
                            }
                            else
                            {
                                m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, tr("Black"), 0);
                                m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, tr("White"), 1);
                                m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, tr("Gray"), 2);
                            }
                        }
                        else
                        {
                            m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, tr("Black"), 0);
                            m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, tr("Gray"), 1);
                            m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, tr("White"), 2);

                            // Noise is offered when the BE450 check is false or the BE550 check is
                            // true, except on the device types listed below.
                            if (!m_logic.SharedValues.IsFwVersionBE450 || m_logic.SharedValues.IsFwVersionBE550)
                            {
                                switch (m_logic.SharedValues.Device.Type)
                                {
                                    case Shared.Enumerators.Devices.DeviceType.Binary_NBN_995N_FW:
                                    case Shared.Enumerators.Devices.DeviceType.Binary_NBN_995S_FW:
                                    case Shared.Enumerators.Devices.DeviceType.Binary_RelAdapter_FW:
                                    case Shared.Enumerators.Devices.DeviceType.Binary_Gen6000FW:
                                    case Shared.Enumerators.Devices.DeviceType.Binary_NBN_498_FW:
                                    case Shared.Enumerators.Devices.DeviceType.Binary_NBN_499_FW:
                                    case Shared.Enumerators.Devices.DeviceType.Binary_NBN_732_AP:
                                    case Shared.Enumerators.Devices.DeviceType.Binary_NBN_832:
                                    case Shared.Enumerators.Devices.DeviceType.Binary_NBN_833_AP:
                                    case Shared.Enumerators.Devices.DeviceType.Binary_NBN_834_AP:
                                    case Shared.Enumerators.Devices.DeviceType.Binary_NBN_923_AP:
                                    case Shared.Enumerators.Devices.DeviceType.Binary_NBN_924_AP:
                                    case Shared.Enumerators.Devices.DeviceType.Binary_NBN_733_AP:
                                    case Shared.Enumerators.Devices.DeviceType.Binary_NBN_873_AP:
                                    case Shared.Enumerators.Devices.DeviceType.Binary_IP_HD:
                                        break;
                                    default:
                                        m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, tr("Noise"), 3);
                                        break;
                                }
                            }
                        }
                    }
                    break;
                case Shared.Enumerators.BiCom.DeviceFirmwareType.RCPP:
                    // XF4 gets 8 zones only when the BE590 firmware check passes, otherwise 4.
                    // Every other RCPP device gets 8.
                    if (m_logic.SharedValues.Device.Type == Shared.Enumerators.Devices.DeviceType.Binary_XF4_FW)
                    {
                        if (m_logic.SharedValues.IsFwVersionBE590)
                        {
                            m_logic.SharedValues.ZoneCount = 8;
                        }
                        else
                        {
                            m_logic.SharedValues.ZoneCount = 4;
                        }
                    }
                    else
                    {
                        m_logic.SharedValues.ZoneCount = 8;
                    }

                    if (m_view.GetItemCountForComboBox(PageElements.PatternItemsComboBox) == 0)
                    {
                        switch (m_logic.SharedValues.Device.Type)
                        {
                            case Shared.Enumerators.Devices.DeviceType.Binary_IP_PZ20:
                            case Shared.Enumerators.Devices.DeviceType.Binary_XF5_FW:
                            case Shared.Enumerators.Devices.DeviceType.Binary_XENC_FW:
                                m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, tr("Off"), 0);
                                m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, tr("Gray"), 3);
                                break;
                            default:
                                m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, tr("Off"), 0);
                                m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, tr("Black"), 1);
                                m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, tr("White"), 2);
                                m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, tr("Gray"), 3);
                                break;
                        }
                    }
                    break;
                default:
                    break;
            }

            // Shows one active-mask check box per zone; it only makes check boxes visible and
            // hides none.
            for (int i = 0; i < m_logic.SharedValues.ZoneCount; i++)
            {
                m_view.SetCheckBoxAMVisible(i, true);
            }

            // Values are loaded before the grid is set up so that the areas from the device are in
            // place when handed to the grid below.
            GetValues();

            int width = 0;
            int height = 0;
            // The grid height is fixed by the HD capability: 297 for HD, 432 otherwise.
            if (IsHD())
            {
                if (m_view.GridBox != null)
                {
                    m_view.GridBox.Height = 297;
                }
            }
            else
            {
                if (m_view.GridBox != null)
                {
                    m_view.GridBox.Height = 432;
                }
            }

            // A positive PrivacyZoneMax sets a square coordinate range. Without it the range comes
            // from firmware type, dome flag, firmware checks and PAL. If TryGetBiCom fails or
            // FwType is neither RCP_PLUS nor RCPP, width and height stay 0.
            if (m_logic.SharedValues.PrivacyZoneMax > 0)
            {
                width = m_logic.SharedValues.PrivacyZoneMax;
                height = m_logic.SharedValues.PrivacyZoneMax;
            }
            else
            {
                switch (m_logic.SharedValues.FwType)
                {
                    case Shared.Enumerators.BiCom.DeviceFirmwareType.RCP_PLUS:
                        if (m_logic.SharedValues.Device.Type != Shared.Enumerators.Devices.DeviceType.Binary_RelAdapter_FW && m_logic.SharedValues.Device.Type != Shared.Enumerators.Devices.DeviceType.Binary_Gen6000FW)
                        {
                            if (m_logic.SharedValues.IsDome)
                            {
                                width = 10000;
                                height = 10000;
                            }
                            else
                            {
                                if (m_logic.SharedValues.IsFwVersionBE450)
                                {
                                    if (m_logic.SharedValues.Device.Capabilities.TryGetBiCom(out var biCom))
                                    {
                                        if (biCom.IsPAL())
                                        {
                                            width = 83;
                                            height = 57;
                                        }
                                        else
                                        {
                                            width = 83;
                                            height = 53;
                                        }
                                    }
                                }
                                else
                                {
                                    if (m_logic.SharedValues.Device.Capabilities.TryGetBiCom(out var biCom))
                                    {
                                        if (biCom.IsPAL())
                                        {
                                            width = 83;
                                            height = 58;
                                        }
                                        else
                                        {
                                            width = 84;
                                            height = 49;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            width = 8200;
                            height = 8200;
                        }
                        break;
                    case Shared.Enumerators.BiCom.DeviceFirmwareType.RCPP:
                        width = 255;
                        height = 255;
                        break;
                    default:
                        break;
                }
            }

            if (m_view.GridBox != null)
            {
                // Maps the grid's pixel size onto the device coordinate range chosen above, e.g.
                // 255 by 255 for RCPP.
                m_view.GridBox.Logic.SetSettings(0, 0, m_view.GridBox.Width, m_view.GridBox.Height, width, height);
            }

            // Colours are set from the check boxes GetValues just updated.
            SetPrivacyZoneColors();

            // Normalises each zone so that X1 ≤ X2 and Y1 ≤ Y2. For example, X1 = 50 and X2 = 20
            // become X1 = 20 and X2 = 50. Only the first ZoneCount entries are touched.
            for (int i = 0; i < m_logic.SharedValues.ZoneCount; i++)
            {
                if (m_privacyZonePos[i].X1 > m_privacyZonePos[i].X2)
                {
                    int temp = m_privacyZonePos[i].X2;
                    m_privacyZonePos[i].X2 = m_privacyZonePos[i].X1;
                    m_privacyZonePos[i].X1 = temp;
                }

                if (m_privacyZonePos[i].Y1 > m_privacyZonePos[i].Y2)
                {
                    int temp = m_privacyZonePos[i].Y2;
                    m_privacyZonePos[i].Y2 = m_privacyZonePos[i].Y1;
                    m_privacyZonePos[i].Y1 = temp;
                }
            }

            if (m_view.GridBox != null)
            {
                m_view.GridBox.Logic.Area = m_privacyZonePos;
            }

            if (m_view.GridBox != null)
            {
                m_view.GridBox.Refresh();
            }

            // Domes edit one mask at a time, so the last chosen mask is selected again and its
            // settings are loaded.
            if (m_logic.SharedValues.IsDome)
            {
                m_view.SetSelectedIndexForComboBox(PageElements.PrivacyMaskComboBox, m_lastSelectedPrivacyMask);
                m_logic.LoadSelectedSettings(m_lastSelectedPrivacyMask);
            }

            m_view.Enabled = true;
            m_init = false;
        }

        /// <summary>
        /// Stores the active state and passes it to the view's timer control.
        /// </summary>
        public void Activate(bool active)
        {
            m_active = active;
            m_view.ControlTimer(active);
        }

        /// <summary>
        /// Clears the check boxes, dirty flags, zone coordinates and the clear-all flag under
        /// m_init, so no handler marks anything as changed. Only the first ZoneCount zones are
        /// zeroed.
        /// </summary>
        public void Reset()
        {
            m_init = true;

            m_view.SetCheckBoxChecked(PageElements.HideMasksCheckBox, false, 0);
            m_view.SetCheckBoxChecked(PageElements.PrivacyMaskCheckBox, false, 0);
            m_view.SetCheckBoxChecked(PageElements.ZoomThresholdCheckBox, false, 0);

            m_checkBoxZoomThresholdChanged = false;

            for (int i = 0; i < m_changed.Length; i++)
            {
                m_changed[i] = false;
            }

            for (int i = 0; i < m_logic.SharedValues.ZoneCount; i++)
            {
                m_privacyZonePos[i].X1 = 0;
                m_privacyZonePos[i].X2 = 0;
                m_privacyZonePos[i].Y1 = 0;
                m_privacyZonePos[i].Y2 = 0;

                m_view.SetCheckBoxChecked(PageElements.AMCheckBox, false, i);
            }

            m_clearAll = false;

            m_init = false;
        }

        /// <summary>
        /// Applies one value received from the device to the view or to the zone array and returns
        /// whether the id was handled. A null value returns false before m_init is touched.
        /// Conversion errors are swallowed by the empty catch blocks.
        /// </summary>
        public bool SetValue(string id, object val, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo)
        {
            switch (val)
            {
                case null:
                    return false;
            }

            m_init = true;
            var found = false;

            switch (id)
            {
                // This id is accepted without changing anything on the page.
                case "bicom:000402F001us":
                    found = true;
                    break;
                case "bicom:0006400001us":
                    try
                    {
                        // The stored value is the reverse of the check box: 1 leaves Hide Masks
                        // unchecked, any other number checks it. OnCheckBoxHideMasksCheckedChanged
                        // writes the same mapping back.
                        if (Convert.ToInt32(val) == 1)
                        {
                            m_view.SetCheckBoxChecked(PageElements.HideMasksCheckBox, false, 0);
                        }
                        else
                        {
                            m_view.SetCheckBoxChecked(PageElements.HideMasksCheckBox, true, 0);
                        }
                    }
                    catch { }
                    finally
                    {
                        found = true;
                    }
                    break;
                case "bicom:00060A4001us":
                    try
                    {
                        // Here 0 checks the IVA check box and any other number clears it, matching
                        // the second byte written by OnCheckBoxIVABehindMasksChanged.
                        if (Convert.ToInt32(val) == 0)
                        {
                            m_view.SetCheckBoxChecked(PageElements.IVABehindMasksCheckBox, true, 0);
                        }
                        else
                        {
                            m_view.SetCheckBoxChecked(PageElements.IVABehindMasksCheckBox, false, 0);
                        }
                    }
                    catch { }
                    finally
                    {
                        found = true;
                    }
                    break;
                default:
                    // The id is tested against the pattern-style, enable, threshold, mask-geometry
                    // and zone expressions in that order, and only the first match is used. The
                    // enable and threshold branches do not set found, so SetValue returns false
                    // for them.
                    if (Shared.Constants.BiCom.BiCom.PrivacyMask.RegExPMStyle.Match(id).Success == true)
                    {
                        try
                        {
                            var tmp = Convert.ToInt32(val);
                            m_view.SelectComboBoxItemById(PageElements.PatternItemsComboBox, tmp);
                        }
                        catch { }
                        finally
                        {
                            found = true;
                        }
                    }
                    else if (Shared.Constants.BiCom.BiCom.PrivacyMask.RegExPMEnable.Match(id).Success == true)
                    {
                        try
                        {
                            if (Convert.ToInt32(val) > 0)
                            {
                                m_view.SetCheckBoxChecked(PageElements.PrivacyMaskCheckBox, true, 0);
                            }
                            else
                            {
                                m_view.SetCheckBoxChecked(PageElements.PrivacyMaskCheckBox, false, 0);
                            }
                        }
                        catch { }
                    }
                    else if (Shared.Constants.BiCom.BiCom.PrivacyMask.RegExPMThreshold.Match(id).Success == true)
                    {
                        try
                        {
                            if (Convert.ToInt32(val) > 0)
                            {
                                m_view.SetCheckBoxChecked(PageElements.ZoomThresholdCheckBox, true, 0);
                            }
                            else
                            {
                                m_view.SetCheckBoxChecked(PageElements.ZoomThresholdCheckBox, false, 0);
                            }
                        }
                        catch { }
                    }
                    else if (Shared.Constants.BiCom.BiCom.PrivacyMask.RegExPM.Match(id).Success == true)
                    {
                        // An 8-byte payload holds four 16-bit values at offsets 0, 2, 4 and 6 for
                        // X1, X2, Y1 and Y2, the same order SavePrMask writes. It always lands in
                        // slot 0, the single area a dome edits. Any other length is ignored.
                        byte[] tmp = (byte[])val;
                        if (tmp != null && tmp.Length == 8)
                        {
                            m_privacyZonePos[0].X1 = Utility.ConvertArray.ToInt16(tmp, 0);
                            m_privacyZonePos[0].X2 = Utility.ConvertArray.ToInt16(tmp, 2);
                            m_privacyZonePos[0].Y1 = Utility.ConvertArray.ToInt16(tmp, 4);
                            m_privacyZonePos[0].Y2 = Utility.ConvertArray.ToInt16(tmp, 6);

                            // Slot 0 is labelled with the 1-based number of the mask currently
                            // selected.
                            m_privacyZonePos[0].Text = (m_lastSelectedPrivacyMask + 1).ToString();
                        }
                    }
                    else if (Shared.Constants.BiCom.BiCom.PrivacyMask.RegExPrivacyZone.Match(id).Success == true)
                    {
                        // In an id shaped like those SaveMask builds, e.g. "bicom:0004032302us",
                        // the character at index 12 is the zone digit (2) and the one at index 13
                        // is the field digit (3). A digit that fails to parse leaves -1.
                        int item = -1;
                        int outID = -1;
                        try
                        {
                            item = Convert.ToInt32(id.Substring(12, 1));
                        }
                        catch { }

                        try
                        {
                            outID = Convert.ToInt32(id.Substring(13, 1));
                        }
                        catch { }

                        // Field 0 is the zone's active check box. Fields 1 to 4 are X1, Y1, X2 and
                        // Y2, the same order SaveMask uses, and they are accepted only for zones 0
                        // to 3.
                        if (outID == 0)
                        {
                            m_view.SetCheckBoxChecked(PageElements.AMCheckBox, Convert.ToInt32(val) != 0, item);
                        }
                        else if ((item >= 0 && item < 4) == true && outID > 0 && outID <= 4)
                        {
                            try
                            {
                                switch (outID)
                                {
                                    case 1:
                                        m_privacyZonePos[item].X1 = Convert.ToInt32(val);
                                        break;
                                    case 2:
                                        m_privacyZonePos[item].Y1 = Convert.ToInt32(val);
                                        break;
                                    case 3:
                                        m_privacyZonePos[item].X2 = Convert.ToInt32(val);
                                        break;
                                    case 4:
                                        m_privacyZonePos[item].Y2 = Convert.ToInt32(val);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            catch { }
                        }

                        found = true;
                    }
                    break;
            }

            m_init = false;

            return found;
        }

        /// <summary>
        /// Loads the current pattern, and for RCPP also the active masks and zone rectangles, from
        /// values the device object already holds. It returns early, leaving the view as it was,
        /// when a value is missing or the RCPP block is not exactly 36 bytes.
        /// </summary>
        private void GetValues()
        {
            switch (m_logic.SharedValues.FwType)
            {
                case Shared.Enumerators.BiCom.DeviceFirmwareType.RCP_PLUS:
                    var tmpBiCom = m_logic.SharedValues.Device.GetBiComValue("bicom:000402F001us");
                    if (tmpBiCom == null)
                    {
                        return;
                    }

                    // The 16-bit value is used directly as the pattern item id; negative values
                    // are ignored by SetComboBoxPattern.
                    int pastIndex = tmpBiCom.GetInt16();
                    SetComboBoxPattern(pastIndex);
                    break;

                case Shared.Enumerators.BiCom.DeviceFirmwareType.RCPP:
                    var tmp = m_logic.SharedValues.Device.GetDeviceValue(0x0AB7);
                    if (tmp == null)
                    {
                        return;
                    }

                    // The block is keyed by m_id. Byte 0 is the pattern id, byte 1 the active-mask
                    // bits, and bytes 4 to 35 are eight zones of four bytes each. Bytes 2 and 3
                    // are not read.
                    var arr = tmp.GetByteArray((ushort)m_id);
                    if (arr == null || arr.Length != 36)
                    {
                        return;
                    }

                    SetComboBoxPattern(arr[0]);
                    SetActiveMasks(arr[1]);
                    SetPrivacyZones(arr);
                    break;

                default:
                    break;
            }
        }

        private bool IsHD()
        {
            return m_logic.SharedValues.Device.Capabilities.IsHD;
        }

        /// <summary>
        /// Turns the selected 1-based item id into a zero-based mask index; for example, the item
        /// "3" gives 2.
        /// </summary>
        private int GetPrivacyMaskID()
        {
            return m_view.GetIdOfSelectesComboBoxItem(PageElements.PrivacyMaskComboBox) - 1;
        }

        private void SetComboBoxPattern(int patternId)
        {
            if (patternId < 0)
            {
                return;
            }

            m_view.SelectComboBoxItemById(PageElements.PatternItemsComboBox, patternId);
        }

        /// <summary>
        /// Bit n of the mask checks zone n's box. For example, 5 (binary 101) checks boxes 0 and 2
        /// and clears the rest up to ZoneCount.
        /// </summary>
        private void SetActiveMasks(int mask)
        {
            int i = 1;
            for (int n = 0; n < m_logic.SharedValues.ZoneCount; n++)
            {
                m_view.SetCheckBoxChecked(PageElements.AMCheckBox, (mask & i) == i, n);
                i <<= 1;
            }
        }

        /// <summary>
        /// Zone n reads bytes 4+4n to 7+4n as X1, Y1, X2 and Y2, each plus one, so zone 7 ends at
        /// byte 35. Stored coordinates are one lower than the area values, and SaveValuesRcpp
        /// subtracts the one again.
        /// </summary>
        private void SetPrivacyZones(byte[] arr)
        {
            int k = 4;
            for (int n = 0; n < m_logic.SharedValues.ZoneCount; n++)
            {
                m_privacyZonePos[n].X1 = arr[k] + 1;
                m_privacyZonePos[n].Y1 = arr[k + 1] + 1;
                m_privacyZonePos[n].X2 = arr[k + 2] + 1;
                m_privacyZonePos[n].Y2 = arr[k + 3] + 1;

                // A zone whose four bytes are all zero becomes 1,1,1,1 after the shift. It is
                // replaced by a placeholder 25 wide and 20 high placed by zone index; zone 2, for
                // example, becomes (68,10)–(93,30), so empty zones do not stack on one point.
                if (m_privacyZonePos[n].X1 == 1 && m_privacyZonePos[n].Y1 == 1 && m_privacyZonePos[n].X2 == 1 && m_privacyZonePos[n].Y2 == 1)
                {
                    m_privacyZonePos[n].X1 = 8 + 30 * n;
                    m_privacyZonePos[n].Y1 = 10;
                    m_privacyZonePos[n].X2 = m_privacyZonePos[n].X1 + 25;
                    m_privacyZonePos[n].Y2 = m_privacyZonePos[n].Y1 + 20;
                }

                k += 4;
            }
        }

        /// <summary>
        /// Red marks zones whose active check box is checked, black all others. The grid shows the
        /// new colours only after a Refresh.
        /// </summary>
        public void SetPrivacyZoneColors()
        {
            for (int i = 0; i < m_logic.SharedValues.ZoneCount; i++)
            {
                m_privacyZonePos[i].Color = m_view.GetCheckBoxChecked(PageElements.AMCheckBox, i) ? Color.Red : Color.Black;
            }
        }

        /// <summary>
        /// Domes hide the active-mask controls and show the zoom-threshold controls when the BE560
        /// check passes, except on HD960. Non-domes hide the hide-masks and per-mask enable
        /// controls. The IVA controls follow BiComCmd_MaskedVideo in both cases.
        /// </summary>
        private void ShowHideControls()
        {
            if (m_logic.SharedValues.IsDome)
            {
                m_view.SetControlVisible(PageElements.ActiveMasksLabel, false);
                m_view.SetControlVisible(PageElements.ActiveMasksPanel, false);

                if (m_logic.SharedValues.IsFwVersionBE560)
                {
                    switch (m_logic.SharedValues.Device.Type)
                    {
                        case Shared.Enumerators.Devices.DeviceType.Binary_HD960:
                            break;
                        default:
                            m_view.SetControlVisible(PageElements.ZoomThresholdLabel, true);
                            m_view.SetControlVisible(PageElements.ZoomThresholdCheckBox, true);
                            break;
                    }
                }
            }
            else
            {
                m_view.SetControlVisible(PageElements.HideMasksLabel, false);
                m_view.SetControlVisible(PageElements.HideMasksCheckBox, false);
                m_view.SetControlVisible(PageElements.PrivacyMaskLabel, false);
                m_view.SetControlVisible(PageElements.PrivacyMaskPanel, false);
            }

            m_view.SetControlVisible(PageElements.IVABehindMasksLabel, m_logic.SharedValues.BiComCmd_MaskedVideo);
            m_view.SetControlVisible(PageElements.IVABehindMasksCheckBox, m_logic.SharedValues.BiComCmd_MaskedVideo);

            m_view.ResizePanels();
        }

        /// <summary>
        /// Writes the page back using the path that matches the firmware family. For RCP_PLUS,
        /// domes that pass the BE570 check use the per-mask writer and all other RCP_PLUS devices
        /// use SaveValuesBiCom.
        /// </summary>
        public void SaveValues()
        {
            switch (m_logic.SharedValues.FwType)
            {
                case Shared.Enumerators.BiCom.DeviceFirmwareType.RCP_PLUS:
                    if (m_logic.SharedValues.IsFwVersionBE570)
                    {
                        if (m_logic.SharedValues.IsDome)
                        {
                            SaveValuesBiComDomeV570();
                        }
                        else
                        {
                            SaveValuesBiCom();
                        }
                    }
                    else
                    {
                        SaveValuesBiCom();
                    }
                    break;
                case Shared.Enumerators.BiCom.DeviceFirmwareType.RCPP:
                    SaveValuesRcpp();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sends geometry, style, enable flag and threshold for the selected mask whether or not
        /// they were edited.
        /// </summary>
        private void SaveValuesBiComDomeV570()
        {
            SavePrMask();
            SavePrMaskStyle();
            SavePrMaskEnable();
            SaveMaskPos();

            int threshold = (m_view.GetCheckBoxChecked(PageElements.ZoomThresholdCheckBox, 0) == true ? 1 : 0);

            SavePrMaskThreshold(threshold);
        }

        /// <summary>
        /// For each zone from from to to, inclusive, sends X1, Y1, X2 and Y2 in that order. Each
        /// command comes from the template by replacing ".." with the zone and field digits; zone
        /// 2, field 3 gives "bicom:0004032302us". Zone numbers above 9 would add extra characters.
        /// </summary>
        private void SaveMask(int from, int to)
        {
            for (int i = from; i <= to; i++)
            {
                for (int j = 1; j <= 4; j++)
                {
                    string cmd = "bicom:000403..02us";
                    cmd = cmd.Replace("..", i.ToString() + j.ToString());

                    switch (j)
                    {
                        case 1:
                            m_logic.SendValue(cmd, m_privacyZonePos[i].X1, null);
                            break;
                        case 2:
                            m_logic.SendValue(cmd, m_privacyZonePos[i].Y1, null);
                            break;
                        case 3:
                            m_logic.SendValue(cmd, m_privacyZonePos[i].X2, null);
                            break;
                        case 4:
                            m_logic.SendValue(cmd, m_privacyZonePos[i].Y2, null);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sends only the parts whose dirty flags are set, except the pattern, which is always sent
        /// when m_fixedPattern is true. The flags are not cleared here; Reset clears them.
        /// </summary>
        private void SaveValuesBiCom()
        {
            if (m_changed[5])
            {
                if (m_view.GridBox != null)
                {
                    // Picks up the grid's area array, which may hold the user's edits, before
                    // sending geometry.
                    m_privacyZonePos = m_view.GridBox.Logic.Area;
                }

                if (m_logic.SharedValues.IsDome)
                {
                    SavePrMask();
                    SaveMaskPos();
                }
                else
                {
                    // Non-domes send all four zone rectangles after an area edit.
                    SaveMask(0, 3);
                }
            }

            if (m_changed[0] || m_fixedPattern)
            {
                var id = m_view.GetIdOfSelectesComboBoxItem(PageElements.PatternItemsComboBox);

                if (id != -1)
                {
                    if (m_logic.SharedValues.IsDome)
                    {
                        SavePrMaskStyle();
                    }
                    else
                    {
                        // Non-domes send the selected pattern id through one fixed command; domes
                        // send it per mask through SavePrMaskStyle.
                        m_logic.SendValue("bicom:000402F002us", m_view.GetIdOfSelectesComboBoxItem(PageElements.PatternItemsComboBox), null);
                    }
                }
            }

            if (m_changed[1])
            {
                if (m_logic.SharedValues.IsDome)
                {
                    SavePrMaskEnable();
                }
                else
                {
                    // Flag 1 goes with check box 0 and zone 0. Each of the following blocks pairs
                    // flag k with check box k-1 and re-sends that zone's rectangle.
                    m_logic.SendValue("bicom:0004030002us", (m_view.GetCheckBoxChecked(PageElements.AMCheckBox, 0) == true ? 1 : 0), null);
                    SaveMask(0, 0);
                }
            }

            if (m_changed[2])
            {
                m_logic.SendValue("bicom:0004031002us", (m_view.GetCheckBoxChecked(PageElements.AMCheckBox, 1) == true ? 1 : 0), null);
                SaveMask(1, 1);
            }

            if (m_changed[3])
            {
                m_logic.SendValue("bicom:0004032002us", (m_view.GetCheckBoxChecked(PageElements.AMCheckBox, 2) == true ? 1 : 0), null);
                SaveMask(2, 2);
            }

            if (m_changed[4])
            {
                m_logic.SendValue("bicom:0004033002us", (m_view.GetCheckBoxChecked(PageElements.AMCheckBox, 3) == true ? 1 : 0), null);
                SaveMask(3, 3);
            }
        }

        /// <summary>
        /// Packs slot 0's rectangle into 8 bytes as unsigned 16-bit values at offsets 0, 2, 4 and
        /// 6, in X1, X2, Y1, Y2 order. Values outside 0 to 65535 wrap in the cast. It then sends
        /// them with a command built for the selected mask.
        /// </summary>
        public void SavePrMask()
        {
            var tmp = new byte[8];

            Utility.ConvertArray.FromUInt16(ref tmp, 0, (ushort)m_privacyZonePos[0].X1);
            Utility.ConvertArray.FromUInt16(ref tmp, 2, (ushort)m_privacyZonePos[0].X2);
            Utility.ConvertArray.FromUInt16(ref tmp, 4, (ushort)m_privacyZonePos[0].Y1);
            Utility.ConvertArray.FromUInt16(ref tmp, 6, (ushort)m_privacyZonePos[0].Y2);

            var cmd = Shared.Converters.BiComConverter.ConvertCommand("bicom:000638.B01a", GetPrivacyMaskID());
            // Every "01a" in the converted command is rewritten to "02a" before sending.
            cmd = cmd.Replace("01a", "02a");

            m_logic.SendValue(cmd, tmp, null);
        }

        /// <summary>
        /// Does nothing when no pattern is selected (id -1) or when the device is not a dome.
        /// </summary>
        public void SavePrMaskStyle()
        {
            var id = m_view.GetIdOfSelectesComboBoxItem(PageElements.PatternItemsComboBox);

            if (id != -1 && m_logic.SharedValues.IsDome)
            {
                var cmd = Shared.Converters.BiComConverter.ConvertCommand("bicom:000638.A01us", GetPrivacyMaskID());
                cmd = cmd.Replace("1us", "2us");

                m_logic.SendValue(cmd, (m_view.GetIdOfSelectesComboBoxItem(PageElements.PatternItemsComboBox)), null);
            }
        }

        public void SavePrMaskEnable()
        {
            // Uses the same template as the per-mask requests in InitGUI, with every "1us"
            // rewritten to "2us", and sends 1 or 0 from the enable check box.
            var cmd = Shared.Converters.BiComConverter.ConvertCommand("bicom:000638.101us", GetPrivacyMaskID());
            cmd = cmd.Replace("1us", "2us");

            m_logic.SendValue(cmd, (m_view.GetCheckBoxChecked(PageElements.PrivacyMaskCheckBox, 0) == true ? 1 : 0), null);
        }

        public void SaveMaskPos()
        {
            var cmd = Shared.Converters.BiComConverter.ConvertCommand("bicom:000638.080us", GetPrivacyMaskID());

            m_logic.SendValue(cmd, null);
        }

        /// <summary>
        /// Writes the threshold flag for the selected mask. When val is 1, a chain of callbacks
        /// runs after that write is confirmed: it marks the write done, sends a further request
        /// with only a callback, and writes the value that callback receives into thresholdVal. The
        /// last confirmation is posted through DeviceManager.SynchronizingObject.
        /// </summary>
        public void SavePrMaskThreshold(int val)
        {
            var threshold = Shared.Converters.BiComConverter.ConvertCommand("bicom:000638.C01us", GetPrivacyMaskID());
            var thresholdVal = Shared.Converters.BiComConverter.ConvertCommand("bicom:0006380D03a", GetPrivacyMaskID());

            Britetec.VidosLite.ConfigManager.Resources.Devices.Device.ValueResponseEvent rsp = null;

            if (val == 1)
            {
                rsp = new Britetec.VidosLite.ConfigManager.Resources.Devices.Device.ValueResponseEvent((cmd, obj, vo) =>
                {
                    m_logic.ValueWritten(threshold, vo);
                    m_logic.SendValue("bicom:0006012001a", (cmd2, zoom, vo2) =>
                    {
                        m_logic.ValueWritten("bicom:0006012001a", vo2);
                        m_logic.SendValue(thresholdVal, zoom, (cmd3, val3, vo3) =>
                        {
                            Resources.Devices.DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
                            {
                                m_logic.ValueWritten(thresholdVal, vo3);
                            }), null);
                        });
                    });
                });
            }

            // When val is 0, rsp stays null and only the flag is written.
            m_logic.SendValue(threshold, val, rsp);
        }

        /// <summary>
        /// Builds a 36-byte block laid out as GetValues reads it and sends it for m_id. Nothing is
        /// sent when the pattern list is empty. With m_clearAll set, the block stays all zero.
        /// </summary>
        private void SaveValuesRcpp()
        {
            if (m_view.GetItemCountForComboBox(PageElements.PatternItemsComboBox) == 0)
            {
                return;
            }

            byte[] data = new byte[36];

            if (m_clearAll == false)
            {
                if (m_view.GetIdOfSelectesComboBoxItem(PageElements.PatternItemsComboBox) != -1)
                {
                    // The selected pattern id is cast to a byte. With no selection, the id of item
                    // 0 is used.
                    data[0] = (byte)m_view.GetIdOfSelectesComboBoxItem(PageElements.PatternItemsComboBox);
                }
                else
                {
                    data[0] = (byte)m_view.GetIdOfSelectesComboBoxItem(PageElements.PatternItemsComboBox, 0);
                }

                int mask = 0;
                int i = 1;

                // Sets bit n for every checked zone. With zones 0 and 2 checked the mask is 5, the
                // same layout SetActiveMasks decodes.
                for (int n = 0; n < m_logic.SharedValues.ZoneCount; n++)
                {
                    if (m_view.GetCheckBoxChecked(PageElements.AMCheckBox, n))
                    {
                        mask |= i;
                    }

                    i <<= 1;
                }

                data[1] = (byte)mask;

                int index = 0;

                for (int n = 0; n < m_logic.SharedValues.ZoneCount; n++)
                {
                    // index moves to 4+4n before zone n is written, so zone 0 fills bytes 4 to 7.
                    // A zone left at 1,1,1,1 keeps zero bytes, which equals what 1 minus 1 would
                    // give. Values outside 1 to 256 wrap in the byte cast.
                    index += 4;

                    if (m_privacyZonePos[n].X1 != 1 || m_privacyZonePos[n].Y1 != 1 || m_privacyZonePos[n].X2 != 1 || m_privacyZonePos[n].Y2 != 1)
                    {
                        data[index] = (byte)(m_privacyZonePos[n].X1 - 1);
                        data[index + 1] = (byte)(m_privacyZonePos[n].Y1 - 1);
                        data[index + 2] = (byte)(m_privacyZonePos[n].X2 - 1);
                        data[index + 3] = (byte)(m_privacyZonePos[n].Y2 - 1);
                    }
                }
            }

            // Clear-all applies to one save only, so the flag is reset before sending.
            m_clearAll = false;

            m_logic.SendValue("rcpp:0AB70C31n" + m_id.ToString(), data, null);
        }

        public void OnComboBoxPatternSelectedIndexChanged()
        {
            if (m_init == true)
            {
                return;
            }
            m_changed[0] = true;
            m_logic.SetValueChanged();
        }

        /// <summary>
        /// index is used directly as a dirty-flag slot; SaveValuesBiCom reads slots 1 to 4 for
        /// check boxes 0 to 3. The zone colours and grid are refreshed at once so the change shows
        /// before saving.
        /// </summary>
        public void OnCheckBoxAMCheckedChanged(int index)
        {
            if (m_init == true)
            {
                return;
            }
            m_changed[index] = true;
            SetPrivacyZoneColors();

            if (m_view.GridBox != null)
            {
                m_view.GridBox.Refresh();
            }

            m_logic.SetValueChanged();
        }

        public void OnGridBoxEditorAreaChanged()
        {
            if (m_init == true)
            {
                return;
            }
            m_changed[5] = true;
            m_logic.SetValueChanged();
        }

        /// <summary>
        /// Writes at once instead of waiting for SaveValues. The payload is two bytes, and the
        /// second is 1 when the box is unchecked, the reverse mapping of SetValue's reading.
        /// </summary>
        public void OnCheckBoxHideMasksCheckedChanged(bool isChecked)
        {
            if (m_init == true)
            {
                return;
            }

            byte[] data = new byte[2];
            data[0] = 0;
            data[1] = 0;

            if (isChecked == false)
            {
                data[1] = 1;
            }
            m_logic.SharedValues.Device.WriteBiComValue("bicom:0006400001us", data, new Utility.ValueOptions(m_logic, null));
        }

        /// <summary>
        /// Also written at once. The second byte is 1 when unchecked, so a checked box sends 0,
        /// which SetValue turns back into a checked box.
        /// </summary>
        public void OnCheckBoxIVABehindMasksChanged(bool isChecked)
        {
            if (m_init == true)
            {
                return;
            }

            byte[] data = new byte[2];
            data[0] = 0;
            data[1] = 0;

            if (isChecked == false)
            {
                data[1] = 1;
            }

            m_logic.SharedValues.Device.WriteBiComValue("bicom:00060A4001us", data, new Utility.ValueOptions(m_logic, null));
        }

        /// <summary>
        /// Stores the zero-based index of the chosen 1-based item and asks the logic to load that
        /// mask's settings.
        /// </summary>
        public void OnComboBoxPrivacyMaskSelectedIndexChanged(int id)
        {
            if (m_init == true)
            {
                return;
            }
            m_lastSelectedPrivacyMask = id - 1;
            m_logic.LoadSelectedSettings(m_lastSelectedPrivacyMask);
        }

        /// <summary>
        /// Enabling or disabling a mask marks both the enable flag and the geometry flag, so
        /// SaveValuesBiCom sends both for domes.
        /// </summary>
        public void OnCheckBoxPrivacyMaskEnabledCheckedChanged()
        {
            if (m_init == true)
            {
                return;
            }
            m_changed[1] = true;
            m_changed[5] = true;
            m_logic.SetValueChanged();
        }

        public void OncheckBoxZoomThresholdCheckedChanged()
        {
            if (m_init == true)
            {
                return;
            }
            m_checkBoxZoomThresholdChanged = true;
            m_logic.SetValueChanged();
        }

        public void OncheckBoxIVABehindMasksCheckedChanged()
        {
            if (m_init == true)
            {
                return;
            }
            m_checkBoxIVABehindMasks = true;
            m_logic.SetValueChanged();
        }

        /// <summary>
        /// Sets the flag before calling SaveValues(true) on the logic. The shown code reads the
        /// flag only in SaveValuesRcpp, which sends an all-zero block, and in Reset.
        /// </summary>
        public void OnClearAll()
        {
            m_clearAll = true;
            m_logic.SaveValues(true);
        }
    }
}
