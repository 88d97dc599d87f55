/*
 * Builds a decoder settings page that reads its data from the device in three chained stages and
 * then fills the controls. LoadValues starts stage 1, and each OnValuesReceived call starts the
 * next stage: first the line count, then the layouts of each line, then the camera and salvo links
 * of each monitor. InitGUI then fills the display and layout choices, and InitGUICamerasSequences
 * builds one camera-or-sequence row per monitor of the chosen layout. User edits are collected in
 * m_changedControls, and SaveValues turns them into writes for the display shown. The Info
 * control and most edits also write the reconnect value, whose response is shown in Info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Runs the page for one decoder; the fields below carry state between the load stages, the GUI
    /// setup and the save.
    /// </summary>
    public class CmIpMatrixInitialization : CmIpMatrixBase
    {
        /// <summary>
        /// Shared by all instances and created once by GetClassInfo.
        /// </summary>
        protected static ClassInfo m_classInfo;
        /// <summary>
        /// Holds the largest monitor count over all layouts of each line, indexed by line minus
        /// one; stage 3 uses it to decide how many monitor keys to request per line.
        /// </summary>
        List<int> m_maxMonitorCount = new List<int>();

        /// <summary>
        /// Tells OnValuesReceived which stage the incoming values belong to: 1 to 3 while loading,
        /// 0 once everything has arrived.
        /// </summary>
        int m_loadStage;
        int m_lineCount;
        /// <summary>
        /// Number of monitor rows for the layout currently selected; GetMonitorCount sets it and
        /// InitGUICamerasSequences uses it.
        /// </summary>
        int m_selMonitorCount;
        /// <summary>
        /// The display whose monitor rows are shown; InitGUICamerasSequences sets it, and SaveValues
        /// writes the edits to it.
        /// </summary>
        int m_selLine;
        /// <summary>
        /// Value maps for the camera and sequence lists, built in InitGUICamerasSequences and
        /// reused whenever a row switches its source type.
        /// </summary>
        string m_valMapCamera = "";
        string m_valMapSalvo = "";

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // Ignores changes until InitGUI has finished, so the values it sets while building the
            // page are not recorded as user edits.
            if (!m_guiInitialized) return;

            CmTarget t = ControlManagerTools.Parse(iDynControl);
            switch (t.Name)
            {
                case "Display":
                    // When the user chooses to save pending edits, the page is saved and read
                    // again, which builds it for the newly chosen display; otherwise the pending
                    // edits are discarded and the page is rebuilt for the newly chosen display.
                    if (ShallSaveValues()) return;
                    iDynControl.IsValueChanged = false;
                    InitGUILayout();
                    break;
                case "Layout":
                    SetValueChanged();
                    // The layout value is parsed as a decimal ushort and turned into a layout
                    // item, so the monitor rows can be rebuilt to match its tile count.
                    ConfDecoderLayoutList.Item layout = new ConfDecoderLayoutList.Item(GuardedConvert.ToUInt16(GetSlave("Layout").ValueString, 10));
                    m_selMonitorCount = GetMonitorCount(layout);
                    InitGUICamerasSequences(GuardedConvert.ToInt32(GetSlave("Display").ValueString)); 
                    m_changedControls.Add(t.Index, t.Name, iDynControl.ValueString);
                    break;
                case "MonSrcIsSequence":
                    SetValueChanged();
                    // Swaps the row's list between cameras and sequences and resets its choice to
                    // 0.
                    SwitchCameraSequence(t.Index, GuardedConvert.ToBoolean(iDynControl.ValueString));
                    m_changedControls.Add(t.Index, t.Name, iDynControl.ValueString);
                    break;
                case "Info":
                    iDynControl.IsValueChanged = false;
                    // Only acts when the Info control has text, and only writes reconnect once per
                    // load; after the flag is set, later clicks change nothing.
                    if (String.IsNullOrEmpty(iDynControl.ValueString)) return;
                    if (m_valueCollection.Reconnect) break;

                    m_valueCollection.Reconnect = true;
                    SetReconnect();
                    break;
                default:
                    // Every other control (the per-monitor camera choices) is recorded for
                    // SaveValues and also writes reconnect.
                    SetValueChanged();
                    SetReconnect();
                    m_changedControls.Add(t.Index, t.Name, iDynControl.ValueString);
                    break;
            }
        }

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        /// <summary>
        /// Both factories ignore their input and return a new page with empty state; values come in
        /// only through LoadValues.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmIpMatrixInitialization();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmIpMatrixInitialization();
        }

        /// <summary>
        /// Creates the shared class info lazily on first call, with the same factory for the
        /// desktop and web controls.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmipmatrixinitialization");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        public override void LoadValues()
        {
            // Clears everything from an earlier load, so that counts and value maps are not mixed
            // with new data.
            m_lineCount = 0;
            m_maxMonitorCount.Clear();
            m_selMonitorCount = 0;
            m_valMapCamera = "";
            m_valMapSalvo = "";
            m_changedControls.Clear();

            // Stage 1 requests four values; OnValuesReceived then reads the line count from the
            // decoder group and moves on to stage 2.
            m_loadStage = 1;
            m_receiveValuesDone = false;

            List<KeyValuePair<OpCode, ushort>> vars = new List<KeyValuePair<OpCode, ushort>>();
            vars.Add(new KeyValuePair<OpCode, ushort>(RcppOpCodes.CONF_DECODER_GROUP_r, 0x0000)); 
            // DecoderGroup
            vars.Add(new KeyValuePair<OpCode, ushort>(RcppOpCodes.CONF_KBD_CONFIG_r, 0x0005)); 
            vars.Add(new KeyValuePair<OpCode, ushort>(RcppOpCodes.CONF_KBD_LICENSED_CHANNELS_IN_DECODER_GROUP, 0x0000)); 
            // Reconnect
            vars.Add(new KeyValuePair<OpCode, ushort>(RcppOpCodes.RECONNECT_r, 0x0000)); 

            LoadValues(vars);
        }

        /// <summary>
        /// Requests the layout list and current layout for every line from 1 to m_lineCount, using
        /// the line number as the key.
        /// </summary>
        void LoadValuesS2()
        {
            // DecoderLayoutList,DecoderLayout
            m_loadStage = 2;
            List<RWValueContainer> vars = new List<RWValueContainer>();
            for (ushort i = 1; i <= m_lineCount; ++i)
            {
                vars.Add(new RWValueContainer(RcppOpCodes.DECODER_LAYOUT_LIST, i));
                vars.Add(new RWValueContainer(RcppOpCodes.DECODER_LAYOUT_r, i));
            }
            LoadValues(vars);
        }

        /// <summary>
        /// Requests a camera link and a salvo link for every monitor key of every line, up to the
        /// line's largest layout. For example, maximum counts of 4 and 9 give 2 × (4 + 9) = 26
        /// requests.
        /// </summary>
        void LoadValuesS3()
        {
            // KbdConnectCamera, KbdConnectSalvo
            m_loadStage = 3;
            List<RWValueContainer> vars = new List<RWValueContainer>();
            for (ushort l = 1; l <= m_lineCount; ++l)
            {
                for (ushort m = 1; m <= m_maxMonitorCount[l - 1]; ++m)
                {
                    // The monitor number is sent as a byte array key together with the line
                    // number.
                    byte[] monKey = ConvertArray.FromUInt16(m);
                    vars.Add(new RWValueContainer(RcppOpCodes.KBD_CONNECT_CAMERA_r, l, monKey, RcppDataType.POctet)); // KbdConnectCamera
                    vars.Add(new RWValueContainer(RcppOpCodes.KBD_CONNECT_SALVO_r, l, monKey, RcppDataType.POctet)); // KbdConnectSalvo
                }
            }
            // Set here, before the stage 3 request is sent, not when its reply arrives.
            m_receiveValuesDone = true;
            LoadValues(vars);
        }

        /// <summary>
        /// Writes only what the user changed, and only for the display whose rows are shown.
        /// </summary>
        public override void SaveValues()
        {
            int line = m_selLine;
            List<RWValueContainer> vars = new List<RWValueContainer>();
            List<ChangedControl> cControls = new List<ChangedControl>(m_changedControls.Values);

            // Only the first recorded layout change is written; it is taken out of the list so its
            // index is not treated as a monitor row below.
            foreach (ChangedControl cc in cControls.Where(d => d.ControlId == "Layout"))
            {
                // DecoderLayout
                vars.Add(new RWValueContainer(RcppOpCodes.DECODER_LAYOUT_w, (ushort)line, 
                    ConvertArray.FromUInt16(GuardedConvert.ToUInt16(cc.Value, 10)), RcppDataType.None));
                cControls.Remove(cc);
                break;
            }

            // Collects the distinct row indices of the remaining changes, so each monitor is
            // written once even if several of its controls changed.
            HashSet<int> indices = new HashSet<int>();
            foreach (ChangedControl cc in cControls)
            {
                indices.Add(cc.ControlIndex);
            }
            foreach (int idx in indices)
            {
                // Reads the current values from the controls rather than from the recorded
                // changes, so the last state of each row is the one saved.
                bool isSequence = GuardedConvert.ToBoolean(GetSlave(ControlManagerTools.ComposeTarget(idx, "MonSrcIsSequence")).ValueString);
                ushort cameraSalvoKey = GuardedConvert.ToUInt16(GetSlave(ControlManagerTools.ComposeTarget(idx, "CameraOrSequence")).ValueString, 10);

                // Both links of a monitor are written, and the source that is not in use gets 0.
                // The monitor key is the zero-based row index plus one, so row 0 is monitor 1. A
                // sequence row writes the camera link as 0 and then the salvo; a camera row writes
                // the salvo as 0 and then the camera.
                if (isSequence)
                {
                    // KbdConnectCamera
                    vars.Add(new RWValueContainer(RcppOpCodes.KBD_CONNECT_CAMERA_w, (ushort)line, ConvertArray.Concat(ConvertArray.FromUInt16((ushort)(idx  + 1)), ConvertArray.FromUInt16(0)), RcppDataType.None));
                    // KbdConnectSalvo
                    vars.Add(new RWValueContainer(RcppOpCodes.KBD_CONNECT_SALVO_w, (ushort)line, ConvertArray.Concat(ConvertArray.FromUInt16((ushort)(idx + 1)), ConvertArray.FromUInt16(cameraSalvoKey)), RcppDataType.None));
                }
                else
                {
                    // KbdConnectSalvo
                    vars.Add(new RWValueContainer(RcppOpCodes.KBD_CONNECT_SALVO_w, (ushort)line, ConvertArray.Concat(ConvertArray.FromUInt16((ushort)(idx + 1)), ConvertArray.FromUInt16(0)), RcppDataType.None));
                    // KbdConnectCamera
                    vars.Add(new RWValueContainer(RcppOpCodes.KBD_CONNECT_CAMERA_w, (ushort)line, ConvertArray.Concat(ConvertArray.FromUInt16((ushort)(idx + 1)), ConvertArray.FromUInt16(cameraSalvoKey)), RcppDataType.None));
                }
            }

            SaveValues(vars);
        }

        /// <summary>
        /// Counts the tiles of a layout. Without thumbnails, 1×1 gives 1, and otherwise (array +
        /// extra column) × array, so array 2 with extra column 1 gives 3 × 2 = 6. With thumbnails,
        /// each extra column adds one tile per (thumbnails / 2 + 1) lines, so array 1, thumbnails
        /// 5, extra column 1 gives lineCnt 3, 5 + 3 = 8 and 9 tiles in all.
        /// </summary>
        int GetMonitorCount(ConfDecoderLayoutList.Item layout)
        {
            if (layout.vThumbnails == 0)
            {
                if (layout.vArray == 1) return 1;
                return (layout.vArray + layout.vExtraColumn) * layout.vArray;
            }
      
            // extra column filled with thumbnails
            int thIncreasedByExtraCol = 0;
            if (layout.vExtraColumn > 0)
            {
                int lineCnt = (layout.vThumbnails / 2) + 1;
                thIncreasedByExtraCol = layout.vThumbnails + (lineCnt * layout.vExtraColumn);
            }
            else
            {
                thIncreasedByExtraCol = layout.vThumbnails;
            }

            return layout.vArray + thIncreasedByExtraCol;
        }

        /// <summary>
        /// Called once values are loaded. Shows the reconnect hint only while reconnect is off,
        /// offers displays 1 to m_lineCount, selects the display chosen before the load (display 1
        /// on the first load) and builds the layout and monitor rows for it.
        /// </summary>
        protected override void InitGUI()
        {
            int l = GuardedConvert.ToInt32(GetSlave("Display").ValueString);
            if (l < 1 || l > m_lineCount) l = 1;
            if (!m_valueCollection.Reconnect)
            {
                GetSlave("Info").Visible = true;
                GetSlave("Info").ValueString = tr("Reconnect on restart is disabled. Click here to enable it.");
                GetSlave("Info").SetAttribute("icon", "exclamation");
            }
            else
            {
                GetSlave("Info").Visible = false;
            }

            ValueMapCreator creator = new ValueMapCreator();
            for (int i = 1; i <= m_lineCount; ++i)
            {
                creator.Add(i.ToString());
            }
            
            GetSlave("Display").SetAttribute("valuemap", creator.Create(1));
            GetSlave("Display").ValueString = l.ToString();
            // m_guiInitialized is set only after the full build, so the values set during the
            // build do not count as changes.
            InitGUILayout();
            m_guiInitialized = true;
        }

        /// <summary>
        /// Fills the layout list of the chosen display and selects its saved layout. If the display
        /// has no layout list, nothing is changed and the monitor rows stay as they were.
        /// </summary>
        void InitGUILayout()
        {
            int selDis = GuardedConvert.ToInt32(GetSlave("Display").ValueString);
            ConfDecoderLayoutList lLis = null;
            if (!m_valueCollection.DecoderLayoutList.TryGetValue(selDis, out lLis)) return;

            ValueMapCreator creator = new ValueMapCreator();
            foreach (ConfDecoderLayoutList.Item l in lLis.Items)
            {
                string name = "";
                // The label uses the same arithmetic as GetMonitorCount: a grid reads "3x2", and a
                // thumbnail layout reads "array+tiles", such as "1+8" for the example there.
                if (l.vThumbnails == 0)
                {
                    if (l.vArray == 1)
                    {
                        name = tr("Single");
                    }
                    else
                    {
                        name = string.Format("{0}x{1}", l.vArray + l.vExtraColumn, l.vArray);
                    }
                }
                else
                {
                    int thIncreasedByExtraCol = 0;
                    if (l.vExtraColumn > 0)
                    {
                        int lineCnt = (l.vThumbnails / 2) + 1;
                        thIncreasedByExtraCol = l.vThumbnails + (lineCnt * l.vExtraColumn);
                    }
                    else
                    {
                        thIncreasedByExtraCol = l.vThumbnails;
                    }

                    name = string.Format("{0}+{1}", l.vArray, thIncreasedByExtraCol);
                }
                creator.Add(name, l.Value.ToString());
            }
            GetSlave("Layout").SetAttribute("valuemap", creator.Create(1));

            // When no saved layout exists for the display, 0 is selected.
            ushort l2 = 0;
            m_valueCollection.DecoderLayout.TryGetValue(selDis, out l2);
            GetSlave("Layout").ValueString = l2.ToString();

            ConfDecoderLayoutList.Item layout = new ConfDecoderLayoutList.Item(l2);
            m_selMonitorCount = GetMonitorCount(layout);
            InitGUICamerasSequences(selDis); 
        }

        /// <summary>
        /// Builds one row per monitor of the selected layout for the given line and fills each row
        /// from the loaded links. Layout is suspended meanwhile so the many control updates are
        /// laid out in one pass.
        /// </summary>
        void InitGUICamerasSequences(int line)
        {
            m_selLine = line;
            SuspendLayout();
            ValueMapCreator creator = new ValueMapCreator();
            int cIndex = 0;
            // Row indices 0 to m_selMonitorCount − 1 are handed to the base class as a value map.
            for (int i = 0; i < m_selMonitorCount; ++i)
            {
                creator.Add(cIndex.ToString());
                cIndex += 1;
            }
            SetValmapControls(creator.Create(1));

            ValueMapCreator valMapCameras = new ValueMapCreator();
            // Camera keys 1 to 128 are listed only if the camera exists and its key is within
            // LicensedChannelsInDecoderGroup; with 16 licensed channels, camera 20 is left out
            // even when configured.
            for (ushort c = 1; c <= 128; ++c)
            {
                ConfKbdConfigCameraStr cam = m_valueCollection.KbdConfig.GetCameraByKey(c);
                if (cam != null)
                {
                    string name = string.Format("{0}) {1}", c, GetCameraName(cam));
                    if (c <= m_valueCollection.LicensedChannelsInDecoderGroup)
                    {
                        valMapCameras.Add(name, c.ToString());
                    }
                }
            }
            // Both lists end with a "None" entry of value 0, which SwitchCameraSequence and
            // SaveValues rely on as the empty choice.
            valMapCameras.Add(tr("None"), "0");
            m_valMapCamera = valMapCameras.Create(1);

            ValueMapCreator valMapSalvos = new ValueMapCreator();
            for (ushort s = 1; s <= 32; ++s)
            {
                ConfKbdConfigSalvo2 sal = m_valueCollection.KbdConfig.GetSalvoByKey(s);
                if (sal != null)
                {
                    valMapSalvos.Add(string.Format(tr("Sequence {0}"), sal.Key), s.ToString());
                }
            }
            valMapSalvos.Add(tr("None"), "0");
            m_valMapSalvo = valMapSalvos.Create(1);

            cIndex = 0;
            List<KdbConnectItem> cameraList = null;
            List<KdbConnectItem> salvoList = null;

            m_valueCollection.KbdConnectCamera.TryGetValue(line, out cameraList);
            m_valueCollection.KbdConnectSalvo.TryGetValue(line, out salvoList);

            // Monitor i uses control index i − 1. A salvo link takes precedence: the camera link
            // is checked only when no usable salvo link was found.
            for (int i = 1; i <= m_selMonitorCount; ++i)
            {
                GetSlave(ControlManagerTools.ComposeTarget(cIndex, "Monitor")).ValueString = i.ToString();
                bool isSequence = false;
                // find saved salvo connection to Monitor
                if (salvoList != null)
                {
                    foreach (KdbConnectItem item in salvoList)
                    {
                        if (item.MonitorKey == i)
                        {
                            // A salvo key of 65535 ends the search without marking the row as a
                            // sequence, so the camera link decides the row.
                            if (item.CameraSalvoKey == 65535) break;

                            GetSlave(ControlManagerTools.ComposeTarget(cIndex, "CameraOrSequence")).SetAttribute("valuemap", m_valMapSalvo);
                            GetSlave(ControlManagerTools.ComposeTarget(cIndex, "CameraOrSequence")).ValueString = item.CameraSalvoKey.ToString();
                            GetSlave(ControlManagerTools.ComposeTarget(cIndex, "MonSrcIsSequence")).ValueString = "True";
                            isSequence = true;
                            break;
                        }
                    }
                }
                if (!isSequence && cameraList != null)
                {
                    // find saved camera connection to Monitor
                    foreach (KdbConnectItem item in cameraList)
                    {
                        if (item.MonitorKey == i)
                        {
                            GetSlave(ControlManagerTools.ComposeTarget(cIndex, "MonSrcIsSequence")).ValueString = "False";
                            GetSlave(ControlManagerTools.ComposeTarget(cIndex, "CameraOrSequence")).SetAttribute("valuemap", m_valMapCamera);
                            // A camera key of 65535 is shown as 0, the "None" entry.
                            if (item.CameraSalvoKey != 65535)
                            {
                                GetSlave(ControlManagerTools.ComposeTarget(cIndex, "CameraOrSequence")).ValueString = item.CameraSalvoKey.ToString();
                            }
                            else
                            {
                                GetSlave(ControlManagerTools.ComposeTarget(cIndex, "CameraOrSequence")).ValueString = "0";
                            }
                            break;
                        }
                    }
                }
                cIndex += 1;
            }
            ResumeLayout();
        }

        /// <summary>
        /// Returns true only when edits are pending and the user agrees to save them, in which case
        /// the page is saved as the tool bar's Save does, and read again. A "No" throws the pending
        /// edits away, and the page holds no changes then.
        /// </summary>
        private bool ShallSaveValues()
        {
            if (m_changedControls.Count == 0)
            {
                return false;
            }
            if (TopMostMessageBox.Show(tr("Settings contain unsaved changes.") + "\n" +
                FormsDynTabPage.InfoText.DoYouWantToSave, FormsDynTabPage.InfoText.Warning,
                System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) != System.Windows.Forms.DialogResult.Yes)
            {
                m_changedControls.Clear();
                Info.IDynParentControl.ClearValuesChanged();
                return false;
            }

            Info.IDynParentControl.IResourceView.Save(false);

            return true;
        }

        void SwitchCameraSequence(int ctrlIndex, bool isSequence)
        {
            IDynControl cActor = GetSlave(ControlManagerTools.ComposeTarget(ctrlIndex, "CameraOrSequence"));
            cActor.SetAttribute("valuemap", isSequence ? m_valMapSalvo : m_valMapCamera);
            cActor.ValueString = "0";
        }

        /// <summary>
        /// Writes the value 1 under the reconnect code, and the response arrives in
        /// OnValueResponse.
        /// </summary>
        void SetReconnect()
        {
            ValueOptions vOpt = GetValueOptions(OnValueResponse);
            m_device.WriteDeviceValue(RcppOpCodes.RECONNECT_w, 0x0000, 1, vOpt);
        }

        void OnValueResponse(string id, object val, ValueOptions vo)
        {
            // The response is handled through DeviceManager.SynchronizingObject, so the Info
            // control is updated on that object's thread. An error stays visible as text, and
            // success hides the hint.
            DeviceManager.SynchronizingObject.BeginInvoke(new Action(
                delegate
                {
                    if (!String.IsNullOrEmpty(vo.ErrorMessage))
                    {
                        GetSlave("Info").ValueString = String.Format(tr("Error save value: {0}"), vo.ErrorMessage);
                    }
                    else
                    {
                        GetSlave("Info").Visible = false;
                    }
                }), null);
        }

        /// <summary>
        /// Moves the load through its stages. Each stage's request is sent only after the previous
        /// stage's values are in, because each needs the counts found before.
        /// </summary>
        protected override void OnValuesReceived()
        {
            switch (m_loadStage)
            {
                case 1:
                    ConfDecoderGroup lIsc = m_valueCollection.DecoderGroup;
                    // With no decoder group or no items, loading stops here and no later stage
                    // runs.
                    if (lIsc == null || lIsc.Items.Count == 0) return;
                    // The screen count of the first group item is used as the number of lines
                    // (displays).
                    m_lineCount = lIsc.Items[0].Screens;

                    LoadValuesS2();
                    break;

                case 2:
                    ConfDecoderLayoutList lLis = null;
                    // A line without a layout list counts 0 monitors, so each line keeps its own
                    // entry in m_maxMonitorCount.
                    for (int i = 1; i <= m_lineCount; ++i)
                    {
                        if (m_valueCollection.DecoderLayoutList.TryGetValue(i, out lLis))
                        {
                            int maxMon = 0;
                            foreach (ConfDecoderLayoutList.Item l in lLis.Items)
                            {
                                int cnt = GetMonitorCount(l);
                                if (cnt > maxMon)
                                {
                                    maxMon = cnt;
                                }
                            }
                            m_maxMonitorCount.Add(maxMon);
                        }
                        else
                        {
                            m_maxMonitorCount.Add(0);
                        }
                    }
                    LoadValuesS3();
                    break;

                // All Datas received 
                case 3:
                    // Stage 0 marks the load as complete, so a later call changes nothing until
                    // LoadValues runs again.
                    m_loadStage = 0;
                    break;
            }
        }
    }
}
