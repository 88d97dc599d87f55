/*
 * Builds the strip of icon buttons that sits under a video view, turns each click into an Actions
 * value, carries out the local part of that action and then raises onAction so the host can react.
 * The buttons sit in three flow panels: left, centered and right. Each button toggles between a
 * default and an alternate action taken from static tables, and the same tables supply its glyph
 * and tooltip. The host pushes state back into the icons through the Set...Active methods.
 * SetModes decides which optional buttons and combo boxes are visible, and SetWidth and UpdateSize
 * turn the visible count into panel widths, panel positions and the control's size. The timeline
 * control is created lazily and takes over the stepping buttons. SetVideoControl and Cleanup move
 * or drop the event subscriptions on the live video.
 */
using PhotonFlowLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using IDevice = Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice;
using Path = System.IO.Path;
using TextBox = Britetec.VidosLite.ConfigManager.Design.GalvoBex.TextBox;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Buttons displayed in the 2nd and 4th line in the stream/playback area
    /// </summary>
    public class VideoButtons : UserControl
    {
        /// <summary>
        /// Actions try to mimic the stream window
        /// </summary>
        public enum Actions
        {
            /// <summary>
            /// Standard window size
            /// </summary>
            SwitchToFloating = 1,

            /// <summary>
            /// Dock in layout window size
            /// </summary>
            SwitchToDocked = 2,

            /// <summary>
            /// Full screen mode
            /// </summary>
            Maximize = 3,

            /// <summary>
            /// Standard size
            /// </summary>
            SetStandardSize = 4,


            /// <summary>
            /// Open/enable File Search
            /// </summary>
            Search = 5,

            /// <summary>
            /// Indicates press of fast backward button
            /// </summary>
            FastBackward = 6,

            /// <summary>
            /// Indicates press of backward button
            /// </summary>
            Backward = 7,

            /// <summary>
            /// Indicates press of play button
            /// </summary>
            Play = 8,

            /// <summary>
            /// Indicates press of pause button
            /// </summary>
            Pause = 9,

            /// <summary>
            /// Indicates press of forward button
            /// </summary>
            Forward = 10,

            /// <summary>
            /// Indicates press of fast forward button
            /// </summary>
            FastForward = 11,

            /// <summary>
            /// Enables audio
            /// </summary>
            AudioSwitchOn = 12,

            /// <summary>
            /// Disables audio
            /// </summary>
            AudioSwitchOff = 13,

            /// <summary>
            /// Raised after Streamcombobox_valueChanged has reconnected the live video to another
            /// stream while the timeline is collapsed; no button produces it.
            /// </summary>
            StreamSwitch = 14,

            /// <summary>
            /// Show/enable time line
            /// </summary>
            TimeLineOn = 15,

            /// <summary>
            /// Hide/disable time line
            /// </summary>
            TimeLineOff = 16,

            /// <summary>
            /// Show PTZ control
            /// </summary>
            ShowPTZ = 17,

            /// <summary>
            /// Indicates start of recording
            /// </summary>
            RecordingOn = 18,

            /// <summary>
            /// Indicates stop of recording
            /// </summary>
            RecordingOff = 19,

            /// <summary>
            /// Exports playback file
            /// </summary>
            Export = 20,

            /// <summary>
            /// Deletes playback file
            /// </summary>
            Delete = 21,

            /// <summary>
            /// Opens exported video file
            /// </summary>
            OpenFile = 22,

            /// <summary>
            /// Raised through OnError when the timeline control reports a non-null error; OnAction
            /// does nothing with it locally and only passes it on to the host.
            /// </summary>
            Error = 23,

            /// <summary>
            /// Raised through OnError when the timeline control reports a null error, after the
            /// picture has been reset with SetPictureAsError(null).
            /// </summary>
            ErrorCleared = 24,

            /// <summary>
            /// Start value in Button_Click; OnAction is never called with it from there, and no
            /// table below maps it to an icon or tooltip.
            /// </summary>
            Undefined = 25
        }

        /// <summary>
        /// All buttons
        /// </summary>
        public enum Buttons
        {
            /// <summary>
            /// Full screen or standard Size
            /// </summary>
            MaxMin,

            /// <summary>
            /// Attach to or detach from layout
            /// </summary>
            Resize,


            /// <summary>
            /// Open recording file
            /// </summary>
            OpenFile,

            /// <summary>
            /// Search button
            /// </summary>
            Search,

            /// <summary>
            /// &lt;&lt; button
            /// </summary>
            BackEnd,

            /// <summary>
            /// &lt; button
            /// </summary>
            Back,

            /// <summary>
            /// Play/Pause button
            /// </summary>
            PlayStop,

            /// <summary>
            /// &gt; button
            /// </summary>
            Forward,

            /// <summary>
            /// &gt;&gt; button
            /// </summary>
            ForwardEnd,

            /// <summary>
            /// Start/Pause recording button
            /// </summary>
            Recording,

            /// <summary>
            /// Decode audio
            /// </summary>
            Audio,

            /// <summary>
            /// PTZ control
            /// </summary>
            PTZ,

            /// <summary>
            /// TimeLine button
            /// </summary>
            TimeLine,

            /// <summary>
            /// Delete recording
            /// </summary>
            Delete,

            /// <summary>
            /// Export recording
            /// </summary>
            Export
        }

        /// <summary>
        /// Selects one of the three FlowLayoutPanels. Left and Center are anchored top-left and
        /// flow left to right; Right is anchored top-right and flows right to left, so its first
        /// child sits at the far right edge.
        /// </summary>
        private enum TargetPanel
        {
            Left,
            Center,
            Right
        }

        /// <summary>
        /// Raised when a command button was pressed
        /// </summary>
        public event Action<Actions> onAction;

        /// <summary>
        /// Filled in the constructor before any button exists, because CreateButton adds each
        /// button to m_panels[targetPanel[mode]]. Cleanup empties it, and after that UpdateSize and
        /// SetWidth, which index it directly, must not run.
        /// </summary>
        private Dictionary<TargetPanel, FlowLayoutPanel> m_panels = new Dictionary<TargetPanel, FlowLayoutPanel>();
        /// <summary>
        /// Holds one control for every Buttons value, all created in the constructor. SetModes,
        /// SetWidth and GetItemsCount index it directly and therefore rely on it being complete.
        /// </summary>
        private Dictionary<Buttons, DynImageButtonControl> m_buttons = new Dictionary<Buttons, DynImageButtonControl>();
        /// <summary>
        /// Holds one ToolTip per button, keyed by the button. CreateButton adds the entries;
        /// UpdateToolTips swaps the whole dictionary for fresh ToolTip objects that carry the same
        /// texts.
        /// </summary>
        private Dictionary<DynImageButtonControl, ToolTip> m_toolTips = new Dictionary<DynImageButtonControl, ToolTip>();

        /// <summary>
        /// Null until the TimeLineControl getter, CreateTimeLine or the TimeLineOn action creates
        /// it. All size and visibility code treats null the same as a collapsed timeline.
        /// </summary>
        private TimeLineControl m_timeLineControl;

        /// <summary>
        /// Only a concrete LiveVideo unlocks the optional buttons, audio, PTZ and file recording;
        /// any other ILiveVideo gets the basic buttons only, because SetModes gates every flag on
        /// this type.
        /// </summary>
        private ILiveVideo m_liveVideo;

        /// <summary>
        /// An empty value means no file recording is running and no local file is selected.
        /// RecordingOn starts only while it is empty. Selecting a local file entry (key above 10)
        /// in the stream combo box sets it, and Export and Delete both read it.
        /// </summary>
        private string m_recordingfileName = string.Empty;
        /// <summary>
        /// Copy taken at the start of Delete. Changing the selection there calls
        /// Streamcombobox_valueChanged, which overwrites m_recordingfileName before the old file is
        /// removed.
        /// </summary>
        private string m_deletefileName = string.Empty;
        /// <summary>
        /// Invoked again on every use, so the current sub device is always read afresh; callers
        /// that use ?.Invoke handle a null result.
        /// </summary>
        private Func<ISubDevice> m_subDevice;

        /// <summary>
        /// Created only for devices that are not ONVIF, and only once the stream selector is
        /// requested. Its value map lists live streams normally and recordings while the timeline
        /// is expanded; see OnAction for TimeLineOn and TimeLineOff.
        /// </summary>
        private DynComboBox m_streamcombobox;
        /// <summary>
        /// Read-only box in the center panel that shows the elapsed recording time; OnTick writes
        /// to it and SetModes clears it.
        /// </summary>
        private TextBox m_recordingtime;
        /// <summary>
        /// Maps combo-box keys to full file paths. Keys start at 11 so they never clash with the
        /// fixed entries 1, 2 and 10 of the timeline value map. TimeLineOn rebuilds it each time it
        /// runs.
        /// </summary>
        private Dictionary<int, string> m_recordingFilesMap = new Dictionary<int, string>();
        /// <summary>
        /// Set when RecordingOn succeeds; OnTick subtracts it from the current time to get the
        /// elapsed span.
        /// </summary>
        private DateTime m_recordingStart;

        /// <summary>
        /// Created together with m_comboBoxProtocol in CreateOnvifControls, so when this is
        /// non-null the protocol combo box exists too, and SetModes and SetWidth rely on that.
        /// </summary>
        internal DynComboBox m_comboBoxProfile;

        /// <summary>
        /// Lists the stream protocols of the ONVIF device; OnOnvifProfileProtocolChanged reads its
        /// value together with the profile to find the stream URL.
        /// </summary>
        internal DynComboBox m_comboBoxProtocol;

        /// <summary>
        /// A new timer is created on every successful RecordingOn. It ticks every 100 ms to refresh
        /// m_recordingtime and is stopped by RecordingOff.
        /// </summary>
        private System.Windows.Forms.Timer m_timer;

        /// <summary>
        /// Looks the text up under the "VideoButtons" context. The static tables below call it in
        /// their initializers, so those tooltips are translated once, when the class is first used.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("VideoButtons", text);
        }

        /// <summary>
        /// Button states, used to mimic the video window
        /// </summary>
        private static Dictionary<Actions, string> iconsToolTips = new Dictionary<Actions, string>()
        {
            { Actions.SwitchToFloating, tr("Detach from layout") },
            { Actions.SwitchToDocked,     tr("Dock in layout") },
            { Actions.Maximize,       tr("Full screen") },
            { Actions.SetStandardSize, tr("Standard size") },
            { Actions.Search, tr("Search") },
            { Actions.FastBackward, "Fast backward" },
            { Actions.Backward, "Single step backward" },
            { Actions.Play, tr("Play") },
            { Actions.Pause, $"{tr("Pause")}\r\n{tr("Response depends on I-frame distance")}" },
            { Actions.Forward, "Single step forward" },
            { Actions.FastForward, "Fast forward" },
            { Actions.AudioSwitchOn, tr("Enable audio") },
            { Actions.AudioSwitchOff, tr("Disable audio") },
            { Actions.TimeLineOff, tr("Hide timeline") },
            { Actions.TimeLineOn, tr("Show timeline") },
            { Actions.ShowPTZ, tr("PTZ control") },
            { Actions.OpenFile, tr("Open exported video file") },

            { Actions.RecordingOff, tr("Stop file recording") },
            { Actions.RecordingOn, tr("Start file recording") },
            { Actions.Export, tr("Export video recording file") },
            { Actions.Delete, tr("Delete video recording file") }
        };

        /// <summary>
        /// Gives each action its glyph and an optional color set; only the two recording actions
        /// carry colors. The tooltip code searches this table by IconText to find the action behind
        /// a shown glyph, and the first match wins. StreamSwitch, Error, ErrorCleared and Undefined
        /// have no entry, so they must never be looked up here.
        /// </summary>
        private static Dictionary<Actions, DynImageButton.Icon> icons = new Dictionary<Actions, DynImageButton.Icon>()
        {

            { Actions.SwitchToFloating, new DynImageButton.Icon() { IconText = "\uE2C3", Colors = null} },
            { Actions.SwitchToDocked,   new DynImageButton.Icon() { IconText = "\uE176", Colors = null} },
            { Actions.Maximize,     new DynImageButton.Icon() { IconText = "\uE184", Colors = null} },
            { Actions.SetStandardSize, new DynImageButton.Icon() { IconText = "\uE186", Colors = null}},

            { Actions.Search,    new DynImageButton.Icon() { IconText = "\uE235", Colors = null} },
            { Actions.FastBackward, new DynImageButton.Icon() { IconText = "\uE0A1", Colors = null} },
            { Actions.Backward,  new DynImageButton.Icon() { IconText = "\uE0A0", Colors = null} },
            { Actions.Play, new DynImageButton.Icon() { IconText = "\uE20B", Colors = null} },
            { Actions.Pause, new DynImageButton.Icon() { IconText = "\uE203", Colors = null}},
            { Actions.Forward, new DynImageButton.Icon() { IconText = "\uE181", Colors = null} },
            { Actions.FastForward, new DynImageButton.Icon() { IconText = "\uE182", Colors = null} },

            //Recording export delete
            { Actions.RecordingOn, new DynImageButton.Icon() { IconText = "\uE481", Colors = new System.Drawing.Color[] { IxdalinColors2.IxdalinRed } } },
            { Actions.RecordingOff, new DynImageButton.Icon() { IconText = "\uE482", Colors =  new System.Drawing.Color[] { IxdalinColors2.IxdalinRed } }},
            { Actions.Export, new DynImageButton.Icon() { IconText = "\uE149", Colors =    null } },
            { Actions.Delete, new DynImageButton.Icon() { IconText = "\uE118", Colors =   null } },
            { Actions.OpenFile, new DynImageButton.Icon() { IconText = "\uE17D", Colors =   null } },

            { Actions.AudioSwitchOn, new DynImageButton.Icon() { IconText = "\uE2AC", Colors =   null}},
            { Actions.AudioSwitchOff, new DynImageButton.Icon() { IconText = "\uE2AD", Colors =   null} },

            { Actions.TimeLineOff, new DynImageButton.Icon() { IconText = "\uE40B", Colors =   null } },
            { Actions.TimeLineOn, new DynImageButton.Icon() { IconText = "\uE40C", Colors =   null } },
            { Actions.ShowPTZ, new DynImageButton.Icon() { IconText = "\uE144", Colors =   null } }
        };

        /// <summary>
        /// The action each button performs from its unchecked state. Its glyph is also the button's
        /// first icon. Button_Click shows the alternate glyph while a button is checked and
        /// performs this default action, so the visible glyph always names the action the next
        /// click will perform. For example, Recording starts on RecordingOn, a click starts
        /// recording, and the glyph becomes RecordingOff.
        /// </summary>
        private static Dictionary<Buttons, Actions> defaultStates = new Dictionary<Buttons, Actions>()
        {
            { Buttons.Resize,  Actions.SwitchToFloating },
            { Buttons.MaxMin, Actions.Maximize },
            { Buttons.Search, Actions.Search },
            { Buttons.OpenFile, Actions.OpenFile },

            { Buttons.BackEnd, Actions.FastBackward },
            { Buttons.Back, Actions.Backward },
            { Buttons.PlayStop, Actions.Pause },
            { Buttons.Forward, Actions.Forward },
            { Buttons.ForwardEnd, Actions.FastForward },


            { Buttons.Recording, Actions.RecordingOn },
            { Buttons.Export, Actions.Export },
            { Buttons.Delete, Actions.Delete },

            { Buttons.PTZ, Actions.ShowPTZ },
            { Buttons.TimeLine, Actions.TimeLineOn },
            { Buttons.Audio, Actions.AudioSwitchOff }
        };

        /// <summary>
        /// The action each button performs from its checked state. Search, OpenFile, the stepping
        /// buttons, Export, Delete and PTZ map to the same action in both tables, so every click on
        /// them raises that one action whatever the check state.
        /// </summary>
        private static Dictionary<Buttons, Actions> alternateStates = new Dictionary<Buttons, Actions>()
        {
            { Buttons.Resize,  Actions.SwitchToDocked },
            { Buttons.MaxMin, Actions.SetStandardSize },
            { Buttons.Search, Actions.Search },
            { Buttons.OpenFile, Actions.OpenFile },

            { Buttons.BackEnd, Actions.FastBackward },
            { Buttons.Back, Actions.Backward },
            { Buttons.PlayStop, Actions.Play },
            { Buttons.Forward, Actions.Forward },
            { Buttons.ForwardEnd, Actions.FastForward },

            { Buttons.Recording, Actions.RecordingOff },
            { Buttons.Export, Actions.Export },
            { Buttons.Delete, Actions.Delete },

            { Buttons.PTZ, Actions.ShowPTZ },
            { Buttons.TimeLine, Actions.TimeLineOff },
            { Buttons.Audio, Actions.AudioSwitchOn }
        };

        /// <summary>
        /// Mapping from buttons to panels
        /// </summary>
        private static Dictionary<Buttons, TargetPanel> targetPanel = new Dictionary<Buttons, TargetPanel>()
        {
            { Buttons.Resize,  TargetPanel.Left },
            { Buttons.MaxMin, TargetPanel.Left },
            { Buttons.Search, TargetPanel.Left },
            { Buttons.OpenFile, TargetPanel.Center },

            { Buttons.BackEnd, TargetPanel.Center },
            { Buttons.Back, TargetPanel.Center },
            { Buttons.PlayStop, TargetPanel.Center },
            { Buttons.Forward, TargetPanel.Center },
            { Buttons.ForwardEnd, TargetPanel.Center },


            { Buttons.Recording, TargetPanel.Center },
            { Buttons.Export, TargetPanel.Right },
            { Buttons.Delete, TargetPanel.Right },


            { Buttons.PTZ, TargetPanel.Right },
            { Buttons.TimeLine, TargetPanel.Right },
            { Buttons.Audio, TargetPanel.Right }
        };


        /// <summary>
        /// Combines the LiveVideo and VCA flags, so each message goes to both logging categories at
        /// once.
        /// </summary>
        static private void Log(string msg)
        {
            CmLog.Log((LoggingCategory.LiveVideo | LoggingCategory.VCA), msg);
        }

        /// <summary>
        /// These four stepping buttons are shown only while the timeline is expanded; SetModes and
        /// SetWidth ignore the mode flags for them. PlayStop is not in this list and therefore
        /// stays visible.
        /// </summary>
        public Buttons[] PlaybackButtons = new Buttons[] { Buttons.BackEnd, Buttons.Back, Buttons.Forward, Buttons.ForwardEnd };

        /// <summary>
        /// Returns the time line control
        /// </summary>
        internal TimeLineControl TimeLineControl
        {
            // Creates the timeline on first access. CreateTimeLine returns without creating
            // anything when the live video is not a LiveVideo, so this getter can still return
            // null.
            get
            {
                if (m_timeLineControl == null)
                {
                    CreateTimeLine();
                }
                return m_timeLineControl;
            }
        }

        /// <summary>
        /// Height of the visible time line control, 0 if there is none
        /// </summary>
        private int TimeLineHeight
        {
            // UpdateSize adds this to the button row's height so that the timeline, docked at the
            // bottom, fits under the buttons; a hidden or missing timeline adds nothing.
            get
            {
                if (m_timeLineControl == null || !m_timeLineControl.Visible)
                {
                    return 0;
                }
                return m_timeLineControl.Height;
            }
        }

        /// <summary>
        /// Constructor with live video and sub device provider
        /// </summary>
        /// <param name="liveVideo"></param>
        /// <param name="getSubDev"></param>
        public VideoButtons(ILiveVideo liveVideo, Func<ISubDevice> getSubDev)
        {
            // SetVideoControl at the end of the constructor removes this subscription and adds it
            // again, so the handler ends up attached once. This also holds when Vca is null.
            m_liveVideo = liveVideo;
            LiveVideo l = liveVideo as LiveVideo;
            if (l != null)
            {
                l.VideoInputChanging += OnVideoInputChanging;
            }
            m_subDevice = getSubDev;

            // set size
            Size bSize = new Size(Enum.GetValues(typeof(Buttons)).Length * WinUtil.REM_3_0, WinUtil.REM_3_0);
            // One REM_3_0 square per Buttons value: the 15 values give a width of 15 × REM_3_0 and
            // a height of one row. UpdateSize later shrinks the width to the visible items and
            // adds the timeline height.
            Size = bSize;
            MinimumSize = bSize;
            // The width may grow without limit, but the height stays at one row until UpdateSize
            // raises the cap by the timeline height.
            MaximumSize = new Size(int.MaxValue, WinUtil.REM_3_0);

            // create flow panels
            FlowLayoutPanel fp = new FlowLayoutPanel();
            // The width follows the table: three buttons (Resize, MaxMin, Search) map to Left,
            // giving 3 × REM_3_0.
            fp.Size = new Size(targetPanel.Count(x => x.Value == TargetPanel.Left) * WinUtil.REM_3_0, WinUtil.REM_3_0);
            fp.Location = new Point(0, 0);
            fp.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            fp.FlowDirection = FlowDirection.LeftToRight;
            fp.Padding = new Padding(0);
            fp.Margin = new Padding(0);
            m_panels.Add(TargetPanel.Left, fp);

            fp = new FlowLayoutPanel();
            // Seven buttons map to Center (OpenFile, the four stepping buttons, PlayStop and
            // Recording), giving 7 × REM_3_0.
            fp.Size = new Size(targetPanel.Count(x => x.Value ==  TargetPanel.Center) * WinUtil.REM_3_0, WinUtil.REM_3_0);
            // Centred against the initial width: with 15 columns in total and 7 here, the panel
            // starts at x = 4 × REM_3_0.
            fp.Location = new Point((Width - fp.Width) / 2, 0);
            fp.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            fp.FlowDirection = FlowDirection.LeftToRight;
            fp.Padding = new Padding(0);
            fp.Margin = new Padding(0);
            m_panels.Add(TargetPanel.Center, fp);

            fp = new FlowLayoutPanel();
            // Five buttons map to Right (Export, Delete, PTZ, TimeLine and Audio); combo boxes
            // added later widen it in SetWidth.
            fp.Size = new Size(targetPanel.Count(x => x.Value == TargetPanel.Right) * WinUtil.REM_3_0, WinUtil.REM_3_0);
            // Aligned to the right edge; UpdateSize repeats this whenever the control's width
            // changes.
            fp.Location = new Point(Width - fp.Width, 0);
            fp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // Right to left: Audio, the first right-hand button in enum order, sits at the edge
            // and Export furthest in. Combo boxes added later therefore appear to the left of all
            // these buttons.
            fp.FlowDirection = FlowDirection.RightToLeft;
            fp.Padding = new Padding(0);
            fp.Margin = new Padding(0);
            m_panels.Add(TargetPanel.Right, fp);

            // Buttons are created in enum order, and that order decides their sequence inside each
            // flow panel.
            foreach (Buttons m in Enum.GetValues(typeof(Buttons)))
            {
                CreateButton(m);
            }


            // add flow panels
            Controls.Add(m_panels[TargetPanel.Left]);
            // The panels are added only after they hold their buttons; the timeline is added later
            // and docks at the bottom.
            Controls.Add(m_panels[TargetPanel.Center]);
            Controls.Add(m_panels[TargetPanel.Right]);

            // Called with the same instance the field already holds, so OnVideoInputChanging is
            // skipped. The call only wires the VCA, playback, audio and input events and sizes the
            // control.
            SetVideoControl(liveVideo);
        }

        /// <summary>
        /// Changes video state, called from the outside
        /// </summary>
        /// <param name="fullScreen">Is full screen</param>
        /// <param name="floating">Is floating</param>
        public void SetVideoState(bool fullScreen, bool floating)
        {
            // Changes only the glyphs; the buttons' Checked state is left untouched, so
            // Button_Click's next icon choice still follows Checked.
            if (m_buttons.TryGetValue(Buttons.MaxMin, out DynImageButtonControl button) && button != null)
            {
                button.Icon = fullScreen ? icons[Actions.SetStandardSize].IconText : icons[Actions.Maximize].IconText; 
                if (iconsToolTips.TryGetValue(icons.FirstOrDefault(x => x.Value.IconText == button.Icon).Key, out string mt) && m_toolTips.TryGetValue(button, out ToolTip mtt))
                {
                    mtt.SetToolTip(button, mt);
                }
            }
            if (m_buttons.TryGetValue(Buttons.Resize, out button) && button != null)
            {
                button.Icon = floating ?  icons[Actions.SwitchToDocked].IconText: icons[Actions.SwitchToFloating].IconText;
            }
            // Reverse lookup: the glyph is matched in icons to get its action, and that action's
            // tooltip text is looked up. If no glyph matches, FirstOrDefault yields the key
            // default value 0, which no table holds, so TryGetValue fails and the tooltip stays
            // unchanged.
            if (button != null)
            {
                string tt = "";
                if(iconsToolTips.TryGetValue(icons.FirstOrDefault(x => x.Value.IconText == button.Icon).Key, out tt))
                {
                    if(m_toolTips.TryGetValue(button,out ToolTip t))
                    {
                        t.SetToolTip(button,tt);
                    }
                }
            }
            // Every ToolTip object is replaced, with each text carried over; see UpdateToolTips.
            UpdateToolTips();
        }

        /// <summary>
        /// Changes playback state (used to react on playback changes from the outside)
        /// </summary>
        /// <param name="active"></param>
        public void SetPlaybackActive(bool active)
        {
            // Active playback shows the Pause glyph, idle playback the Play glyph, so the icon
            // names the next action. Both OnPlayback and the timeline's speed change end up here.
            if (m_buttons.TryGetValue(Buttons.PlayStop, out DynImageButtonControl button))
            {
                button.Icon = active ? icons[Actions.Pause].IconText : icons[Actions.Play].IconText;
                string tt = "";
                if (iconsToolTips.TryGetValue(icons.FirstOrDefault(x => x.Value.IconText == button.Icon).Key, out tt))
                {
                    // The indexer relies on CreateButton having given every button a ToolTip;
                    // after Cleanup the TryGetValue above already fails, so this line is not
                    // reached.
                    m_toolTips[button].SetToolTip(button, tt);
                }
            }
        }

        /// <summary>
        /// Changes audio state (used to react on audio changes from the outside)
        /// </summary>
        /// <param name="active"></param>
        public void SetAudioActive(bool active)
        {
            // SetVideoControl also subscribes this method to LiveVideo.onDecodeAudioClicked, so
            // audio switched elsewhere updates the icon here. While audio is decoded, the glyph
            // offers to disable it.
            if (m_buttons.TryGetValue(Buttons.Audio, out DynImageButtonControl button))
            {
                button.Icon = active ? icons[Actions.AudioSwitchOff].IconText : icons[Actions.AudioSwitchOn].IconText;
                string tt = "";
                if (iconsToolTips.TryGetValue(icons.FirstOrDefault(x => x.Value.IconText == button.Icon).Key, out tt))
                {
                    m_toolTips[button].SetToolTip(button, tt);
                }
            }
        }

        /// <summary>
        /// Changes recording state (used to react on recording changes from the outside)
        /// </summary>
        /// <param name="active"></param>
        public void SetRecordingActive(bool active)
        {
            // Called from the RecordingOn and RecordingOff branches of OnAction itself, and also
            // from outside. True shows the stop glyph.
            if (m_buttons.TryGetValue(Buttons.Recording, out DynImageButtonControl button))
            {
                button.Icon = active ? icons[Actions.RecordingOff].IconText : icons[Actions.RecordingOn].IconText;
                string tt = "";
                if (iconsToolTips.TryGetValue(icons.FirstOrDefault(x => x.Value.IconText == button.Icon).Key, out tt))
                {
                    m_toolTips[button].SetToolTip(button, tt);
                }
            }
        }

        /// <summary>
        /// Set search button visible
        /// </summary>
        /// <param name="active"></param>
        public void SetSearchVisible(bool active)
        {
            // Only the visibility changes; UpdateSize then recomputes the control's size and the
            // panel positions.
            if (m_buttons.TryGetValue(Buttons.Search, out DynImageButtonControl button))
            {
                button.Visible = active;
                UpdateSize();
            }
        }


        /// <summary>
        /// Backing flags for the mode properties. SetModes overwrites all of them with the
        /// requested value ANDed with "live video is a LiveVideo".
        /// </summary>
        bool m_timeline = false;
        bool m_streamSelector = false;
        bool m_ptz = false;
        bool m_recording = false;
        bool m_openFile = false;
        bool m_export = false;
        bool m_delete = false;

        /// <summary>
        /// Show/hide time line
        /// </summary>
        public bool TimeLine
        {
            get
            {
                return m_timeline;
            }
            set
            {
                // The value is stored here and again inside SetModes, gated by the live-video type
                // there, so the getter can return false right after true was set.
                m_timeline = value;
                // Every setter passes the current values of the other six flags, so only this one
                // mode changes.
                SetModes(PtzButton, value, StreamSelector, Recording, Export, Delete, OpenFile);
            }
        }

        /// <summary>
        /// Show/hide stream selector
        /// </summary>
        public bool StreamSelector
        {
            get
            {
                return m_streamSelector;
            }
            set
            {
                m_streamSelector = value;
                SetModes(PtzButton, TimeLine, value, Recording, Export, Delete, OpenFile);
            }
        }

        /// <summary>
        /// Show/hide PTZ button
        /// </summary>
        public bool PtzButton
        {
            get
            {
                return m_ptz;
            }
            set
            {
                m_ptz = value;
                // SetModes gates the flag, and then the LiveVideo is told to switch its PTZ
                // handling. The raw value equals the gated one here, because this branch runs only
                // for a LiveVideo.
                SetModes(value, TimeLine, StreamSelector, Recording, Export, Delete, OpenFile);
                if (m_liveVideo != null && m_liveVideo is LiveVideo)
                {
                    (m_liveVideo as LiveVideo).SetPtz(value);
                }
            }
        }

        /// <summary>
        /// Show/hide recording button
        /// </summary>
        public bool Recording
        {
            get
            {
                return m_recording;
            }
            set
            {
                m_recording = value;
                SetModes(PtzButton, TimeLine, StreamSelector, value, Export, Delete, OpenFile);

            }
        }

        /// <summary>
        /// Show/hide open file button
        /// </summary>
        public bool OpenFile
        {
            get
            {
                return m_openFile;
            }
            set
            {
                m_openFile = value;
                SetModes(PtzButton, TimeLine, StreamSelector, Recording, Export, Delete, value);
            }
        }

        /// <summary>
        /// Show/hide export button
        /// </summary>
        public bool Export
        {
            get
            {
                return m_export;
            }
            set
            {
                m_export = value;
                SetModes(PtzButton, TimeLine, StreamSelector, Recording, value, Delete, OpenFile);
            }
        }

        /// <summary>
        /// Show/hide delete button
        /// </summary>
        public bool Delete
        {
            get
            {
                return m_delete;
            }
            set
            {
                m_delete = value;
                SetModes(PtzButton, TimeLine, StreamSelector, Recording, Export, value, OpenFile);
            }
        }

        /// <summary>
        /// Set modes
        /// </summary>
        /// <param name="ptz"></param>
        /// <param name="timeline"></param>
        /// <param name="stream"></param>
        /// <param name="recording"></param>
        public void SetModes(bool ptz, bool timeline, bool stream, bool recording, bool export, bool delete, bool openFile)
        {
   
            // Every optional mode needs a concrete LiveVideo: with any other ILiveVideo, all seven
            // flags become false whatever was requested.
            bool isLiveVideo = m_liveVideo is LiveVideo;
            m_ptz = ptz && isLiveVideo;
            m_timeline = timeline && isLiveVideo;
            m_streamSelector = stream && isLiveVideo;
            m_recording = recording && isLiveVideo;
            m_openFile = openFile && isLiveVideo;
            m_export = export && isLiveVideo;
            m_delete = delete && isLiveVideo;
            // set visibility
            Dictionary<TargetPanel, int> numPanels = new Dictionary<TargetPanel, int>();

            // For each panel, the Count lambda both sets each button's Visible and counts it, so
            // visibility is decided here as a side effect. MaxMin, Resize, Search and PlayStop
            // fall through to "return true" and are counted even when hidden; Search starts out
            // hidden, for example.
            foreach (TargetPanel panel in Enum.GetValues(typeof(TargetPanel)))
            {
                numPanels[panel] = targetPanel.Count(x =>
                {
                    if (x.Value != panel)
                    {
                        return false;
                    }
                    if (PlaybackButtons.Contains(x.Key))
                    {
                        // playback buttons
                        m_buttons[x.Key].Visible = m_timeLineControl != null && m_timeLineControl.Expanded;
                        return m_buttons[x.Key].Visible;
                    }
                    if (x.Key == Buttons.PTZ)
                    {
                        m_buttons[x.Key].Visible = m_ptz;
                        return m_ptz;
                    }
                    if (x.Key == Buttons.TimeLine)
                    {
                        m_buttons[x.Key].Visible = m_timeline;
                        return m_timeline;
                    }
                    if (x.Key == Buttons.Recording)
                    {
                        m_buttons[x.Key].Visible = m_recording;
                        return m_recording;
                    }
                    if (x.Key == Buttons.Export)
                    {
                        m_buttons[x.Key].Visible = m_export;
                        return m_export;
                    }
                    if (x.Key == Buttons.Delete)
                    {
                        m_buttons[x.Key].Visible = m_delete;
                        return m_delete;
                    }
                    if (x.Key == Buttons.OpenFile)
                    {
                        m_buttons[x.Key].Visible = m_openFile;
                        return m_openFile;
                    }
                    if(x.Key == Buttons.Audio)
                    {                        
                        // The audio button exists for every video, but it is shown only for a
                        // LiveVideo.
                        m_buttons[x.Key].Visible = isLiveVideo;
                        return isLiveVideo;
                    }
                    // stream
                    return true;
                });

                // The sub device is queried on every panel iteration. ONVIF devices use the
                // profile and protocol combo boxes; all other devices use the stream combo box and
                // the recording time box.
                ISubDevice dev = m_subDevice?.Invoke();
                
                if(dev != null && dev.Device != null && dev.Device.DeviceClassType == DeviceClassType.Onvif)
                {
                    // The ONVIF controls are created only once, on the first call that asks for
                    // the stream selector with a LiveVideo. CreateOnvifControls may call SetModes
                    // again from inside this loop; the nested call does not recreate them, because
                    // m_comboBoxProfile is already set.
                    if (stream && m_comboBoxProfile == null && isLiveVideo)
                    {
                        CreateOnvifControls();
                    }
                    if (m_comboBoxProfile != null)
                    {
                        // Both combo boxes follow the raw stream parameter, not the gated flag;
                        // they exist only for a LiveVideo, so the two agree.
                        m_comboBoxProfile.Visible = m_comboBoxProtocol.Visible = stream;                    
                    }
                }
                else
                {
                    // The stream combo box is created lazily under the same condition, then shown
                    // or hidden according to the stream parameter.
                    if (stream && m_streamcombobox == null && isLiveVideo)
                    {
                        CreateStreamControl();
                    }
                    if (m_streamcombobox != null)
                    {
                        m_streamcombobox.Visible = stream;
                    }
                    // The time box is created for any non-ONVIF device, even when recording is
                    // off. It is cleared on every SetModes call; while recording, the next tick,
                    // at most 100 ms later, fills it again.
                    if (m_recordingtime == null)
                    {
                        CreateRecordingTimeControl();
                    }
                    if (m_recordingtime != null)
                    {
                        m_recordingtime.Text = "";
                        m_recordingtime.Visible = recording;
                    }
                }
                // resize and adjust flow panels                
                SetWidth(panel);
            }
            // Passes the total counted here, so UpdateSize does not count again with
            // GetItemsCount's different rules.
            UpdateSize(numPanels.Values.Sum(x => x));
        }
        
        /// <summary>
        /// Calculate panel width
        /// </summary>
        /// <param name="panel"></param>
        private void SetWidth(TargetPanel panel)
        {
            // Counts the buttons of this panel that are now Visible, and applies the
            // timeline-expanded rule to the stepping buttons again, because this also runs from
            // UpdateSize without SetModes.
            int items = targetPanel.Count(x =>
                {
                    if (x.Value != panel)
                    {
                        return false;
                    }
                    if (PlaybackButtons.Contains(x.Key))
                    {
                        // playback buttons
                        m_buttons[x.Key].Visible = m_timeLineControl != null && m_timeLineControl.Expanded;
                        return m_buttons[x.Key].Visible;
                    }
                    return m_buttons[x.Key].Visible;
                });

            // Extra width for the non-button controls, added only for the panel that actually
            // contains them.
            int width = 0;
            ISubDevice dev = m_subDevice?.Invoke();
            if (dev != null && dev.Device != null && dev.Device.DeviceClassType == DeviceClassType.Onvif)
            {
                // Only the right panel holds the ONVIF combo boxes. For example, five visible
                // right buttons with combo widths w1 and w2 give a width of 5 × REM_3_0 + w1 + w2.
                if (m_comboBoxProfile != null && m_comboBoxProfile.Visible && m_panels[panel].Controls.Contains(m_comboBoxProfile.Control))
                {
                    width = m_comboBoxProfile.Control.Width + m_comboBoxProtocol.Control.Width;
                }
                m_panels[panel].Size = new Size(items * WinUtil.REM_3_0 + width, WinUtil.REM_3_0);
            }
            else
            {
                // The stream combo box sits in the right panel and the recording time box in the
                // center one, so at most one of these two widths applies to any panel.
                if (m_streamcombobox != null && m_streamcombobox.Visible && m_panels[panel].Controls.Contains(m_streamcombobox.Control))
                {
                    width = m_streamcombobox.Control.Width;
                }
                if (m_recordingtime != null && m_recordingtime.Visible && m_panels[panel].Controls.Contains(m_recordingtime))
                {
                    width = m_recordingtime.Width;
                }
                if (m_panels[panel] != null)
                {
                    m_panels[panel].Size = new Size(items * WinUtil.REM_3_0 + width, WinUtil.REM_3_0);
                }                
            }
        }

        /// <summary>
        /// Set minimum size (for pop-up windows)
        /// </summary>
        /// <param name="s"></param>
        public void SetMinimumSize(Size s)
        {
            // Stored for UpdateSize, which never lets the width fall below this floor; MinimumSize
            // is applied immediately as well.
            minSize = s;
            MinimumSize = s;
        }


        /// <summary>
        /// Set up stream combobox's value map
        /// </summary>
        private void SetStreamVM()
        {
            // Fills the stream combo box with the live streams of the current device; it requires
            // m_streamcombobox to exist already.
            ISubDevice dev = m_subDevice?.Invoke();

            // at least 2 streams are offered, more if the device reports more
            const uint MinNumberStreams = 2;
            uint numberOfStreams = MinNumberStreams;
            if (dev != null)
            {
                // GetStreams takes a list of devices, so the single device is wrapped in one.
                ArrayList devList = new ArrayList();
                devList.Add(dev.Device);
                // register notification to update UI
                dev.Device.valueMissingInCache += Device_valueMissingInCache;
                // query streams for all video sources
                uint num = DynLayoutTools.GetStreams(devList, null, String.Empty);
                // unregister notification
                dev.Device.valueMissingInCache -= Device_valueMissingInCache;
                // A count of 2 or less keeps the minimum. For example, a device reporting 3
                // streams gives entries 1 to 3, and one reporting 0 still gives 1 and 2.
                if (num > MinNumberStreams)
                {
                    numberOfStreams = num;
                }
            }
            StringBuilder sb = new StringBuilder();
            // The keys are the stream numbers and the translated format puts the same number into
            // the label, producing "1=Stream 1|2=Stream 2" and so on, joined by "|".
            for (uint i = 1; i <= numberOfStreams; i++)
            {
                if (sb.Length > 0)
                {
                    sb.Append("|");
                }
                sb.AppendFormat(tr("{0}=Stream {0}"), i);
            }
            m_streamcombobox.SetValueMap(sb.ToString());
        }
        /// <summary>
        /// Read/write stream
        /// </summary>
        public int Stream
        {
            get
            {
                // Without a combo box the default stream 1 is returned.
                if (m_streamcombobox == null)
                {
                    return 1;
                }
                int val;
                // A value that is not a number also falls back to 1.
                if (!int.TryParse(m_streamcombobox.ValueString, out val))
                {
                    val = 1;
                }
                return val;
            }
            set
            {
                // Values of zero or below become 1; for example, -3 writes "1". Without a combo
                // box the value is dropped.
                if(m_streamcombobox  != null)
                    m_streamcombobox.ValueString = (value <= 0 ? 1 : value).ToString();
            }
        }

        /// <summary>
        /// Fills the profile and protocol combo boxes from the ONVIF data of the current device;
        /// both boxes must already exist, as they do when CreateOnvifControls calls this.
        /// </summary>
        private void SetOnvifControlsVM()
        {
            ISubDevice dev = m_subDevice?.Invoke();
            if(dev == null || dev.Device == null || dev.Device.OnvifDeviceClass == null)
            {
                return;
            }

            // The number of video sources decides whether profile labels name their source; with a
            // single source the plain profile name is enough.
            int vsCount = dev.Device.OnvifDeviceClass.MediaProfiles.GetVideoSourceSourceToken().Count;

            StringBuilder sb = new StringBuilder();
            foreach (var p in dev.Device.OnvifDeviceClass.MediaProfiles.GetProfiles())
            {
                String vs = "";
                if (vsCount > 1)
                {
                    var mp = dev.Device.OnvifDeviceClass.MediaProfiles.Get(p.Token);
                    if (mp != null)
                    {
                        vs = mp.VideoSource.Name;
                    }
                }
                if (sb.Length > 0)
                {
                    sb.Append("|");
                }                
                // The profile token is the key and the profile name, plus " / " and the source
                // name when there are several sources, is the shown text.
                sb.AppendFormat("{0}={1}",
                    p.Token,
                    p.Name + (String.IsNullOrEmpty(vs) ? "" : " / " + vs));
            }
            m_comboBoxProfile.SetValueMap(sb.ToString());

            sb.Clear();
            // Protocols are keyed by Value and shown by Name; OnOnvifProfileProtocolChanged passes
            // the selected key to GetStreamUrl.
            foreach (StringPairObject cp in dev.Device.OnvifDeviceClass.GetStreamProtocols())
            {
                if (sb.Length > 0)
                {
                    sb.Append("|");
                }
                sb.AppendFormat("{0}={1}",
                    cp.Value,
                    cp.Name);
            }
            m_comboBoxProtocol.SetValueMap(sb.ToString());        
        }

        /// <summary>
        /// Count visible items of all panels
        /// </summary>
        /// <returns></returns>
        private int GetItemsCount()
        {
            // Uses a rule different from SetModes: only the stepping, PTZ and TimeLine buttons are
            // counted by Visible, and every other button counts as one. For example, with the
            // timeline collapsed and PTZ and TimeLine hidden, the result is 15 - 4 - 2 = 9.
            Dictionary<TargetPanel, int> numPanels = new Dictionary<TargetPanel, int>();
            foreach (TargetPanel panel in Enum.GetValues(typeof(TargetPanel)))
            {
                numPanels[panel] = targetPanel.Count(x =>
                {
                    if (x.Value != panel)
                    {
                        return false;
                    }
                    if (PlaybackButtons.Contains(x.Key) || x.Key == Buttons.PTZ || x.Key == Buttons.TimeLine)
                    {
                        return m_buttons[x.Key].Visible;
                    }
                    return true;
                });
            }
            return numPanels.Values.Sum(x => x);
        }

        /// <summary>
        /// Deregister all notifications and release the buttons
        /// </summary>
        public void Cleanup()
        {
            // Must run before the control is dropped, because Dispose removes only the
            // VideoInputChanging handler. m_liveVideo must still be set.
            LiveVideo l = m_liveVideo as LiveVideo;
            if (l != null)
            {
                l.VideoInputChanging -= OnVideoInputChanging;
                l.onDecodeAudioClicked -= SetAudioActive;
            }
            if (m_timeLineControl != null)
            {
                // The timeline is cleaned up and its speed handler detached; the error handler
                // added in CreateTimeLine is left as it is.
                m_timeLineControl.Cleanup();
                m_timeLineControl.playbackSpeedChanged -= Control_playbackSpeedChanged;
            }
            if (m_liveVideo.Vca != null)
            {
                m_liveVideo.Vca.vcaStateChanged -= OnStateChanged;
            }
            m_liveVideo.playbackChanged -= OnPlayback;
            // Click handlers are removed before the dictionaries are emptied, because afterwards
            // the buttons can no longer be reached from here.
            foreach (DynImageButtonControl button in m_buttons.Values)
            {
                button.Click -= Button_Click;
            }
            // After this, the Set...Active methods find no buttons and do nothing; UpdateSize,
            // SetWidth and SetModes index the dictionaries directly and must not be called.
            m_panels.Clear();
            m_buttons.Clear();
            m_toolTips.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the input-change subscription is removed here; the other live-video and
            // timeline subscriptions are removed by Cleanup.
            if (disposing)
            {
                LiveVideo l = m_liveVideo as LiveVideo;
                if (l != null)
                {
                    l.VideoInputChanging -= OnVideoInputChanging;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Adjust control size and panel positions to the number of visible items
        /// </summary>
        /// <param name="items">Number of visible items, -1 to count them</param>
        private void UpdateSize(int items = -1)
        {
            // -1 means the caller did not count; GetItemsCount counts then.
            if (items == -1)
            {
                items = GetItemsCount();
            }
            if (items == -1)
            {
                return;
            }
            // The width is one square per item plus the stream combo box; the height is one row
            // plus the timeline. For example, with a REM_3_0 of 30, 9 items and a 140-pixel combo
            // box, the result is 410 wide and 30 high plus the timeline.
            Size newSize = new Size(items * WinUtil.REM_3_0 + (m_streamcombobox != null ? m_streamcombobox.Control.Width : 0), WinUtil.REM_3_0 + TimeLineHeight);
            // The width never falls below the floor set by SetMinimumSize; an empty floor changes
            // nothing.
            if (newSize.Width < minSize.Width)
            {
                newSize.Width = minSize.Width;
            }
            // Size is assigned first, then MinimumSize takes the same value, so the control cannot
            // be shrunk below its content.
            MinimumSize = Size = newSize;
            // The height cap follows the timeline, so showing or hiding it is the only thing that
            // changes the height.
            MaximumSize = new Size(int.MaxValue, WinUtil.REM_3_0 + TimeLineHeight);

            FlowLayoutPanel center = m_panels[TargetPanel.Center];
            FlowLayoutPanel right = m_panels[TargetPanel.Right];
            FlowLayoutPanel left = m_panels[TargetPanel.Left];
            // The right panel keeps its width and is re-pinned to the new right edge; only the
            // left and center widths are recomputed next.
            right.Location = new Point(Width - right.Width, 0);
            SetWidth(TargetPanel.Left);
            SetWidth(TargetPanel.Center);
            // The center panel would overlap the right one. Once forceLeft is set, it is not
            // cleared anywhere here, so later calls and OnSizeChanged stop re-centring.
            if (center.Bounds.IntersectsWith(right.Bounds))
            {
                // not enough room: place center panel right behind the left one
                forceLeft = true;
                int visibleItems = left.Controls.Cast<Control>().Count(ctrl => ctrl.Visible);
                // The center panel is placed right after the visible left buttons; with Search
                // hidden, two are visible and it starts at 2 × REM_3_0.
                center.Location = new Point(WinUtil.REM_3_0 * visibleItems, 0);
                return;
            }
            if (!forceLeft)
            {
                // Otherwise centred: (Width - center.Width) / 2.
                center.Location = new Point((Width - center.Width) / 2, 0);
            }
        }
        
        internal void Freeze(bool freeze)
        {
            // The freeze state is forwarded to the timeline, if one exists, before anything else.
            m_timeLineControl?.Freeze(freeze);
            if (freeze)
            {
                // close control
                if (m_timeLineControl != null && m_timeLineControl.Expanded)
                {
                    // An expanded timeline is collapsed through OnAction, so the host also
                    // receives TimeLineOff.
                    OnAction(Actions.TimeLineOff);                    
                }

                foreach(var kvp in m_buttons)
                {
                    // Every button shows its default glyph again and gets the matching tooltip
                    // through the reverse glyph lookup.
                    kvp.Value.Icon = icons[defaultStates[kvp.Key]].IconText;
                    string tt = String.Empty;
                    if (iconsToolTips.TryGetValue(icons.FirstOrDefault(x => x.Value.IconText == kvp.Value.Icon).Key, out tt))
                    {
                        m_toolTips[kvp.Value].SetToolTip(kvp.Value, tt);
                    }
                }
                
            }
        }

        internal void SetVideoControl(ILiveVideo lv)
        {
            // A video without Vca is still taken over; only its Vca subscription is skipped.
            // Switching to another instance first runs the input-change handling: the timeline
            // collapses without reconnecting and the file-recording state is reset.
            if(m_liveVideo != lv)
            {
                OnVideoInputChanging();
            }
            // Pass new LiveVideo to Timeline Control
            if (lv is LiveVideo)
            {
                // Only an existing timeline is told about the new LiveVideo; a timeline created
                // later takes the video from m_liveVideo.
                m_timeLineControl?.SetLiveVideo(lv as LiveVideo);
            }

            // deregister old notifications
            if (m_liveVideo.Vca != null)
            {
                m_liveVideo.Vca.vcaStateChanged -= OnStateChanged;
            }
            m_liveVideo.playbackChanged -= OnPlayback;
            LiveVideo l = m_liveVideo as LiveVideo;
            if (l != null)
            {
                l.onDecodeAudioClicked -= SetAudioActive;
                l.VideoInputChanging -= OnVideoInputChanging;
            }
            // assign new
            m_liveVideo = lv;
            // add event handler
            if (m_liveVideo.Vca != null)
            {
                m_liveVideo.Vca.vcaStateChanged += OnStateChanged;
            }
            m_liveVideo.playbackChanged += OnPlayback;
            LiveVideo ll = m_liveVideo as LiveVideo;
            if(ll != null)
            {
                ll.onDecodeAudioClicked += SetAudioActive;
                ll.VideoInputChanging += OnVideoInputChanging;
            }
            // Counts with GetItemsCount, because the visibility rules of SetModes are not
            // reapplied here.
            UpdateSize();
        }

        /// <summary>
        /// Live video will change 
        /// </summary>
        private void OnVideoInputChanging()
        {
            if (m_timeLineControl != null)
            {
                if (m_timeLineControl.Expanded)
                {
                    // Passes false for reconnection, so the timeline collapses without
                    // reconnecting the live video that is about to change.
                    OnAction(Actions.TimeLineOff, false);
                    if (m_buttons.TryGetValue(Buttons.TimeLine, out DynImageButtonControl button))
                    {
                        // The button was not clicked, so its check state, glyph, colors and
                        // tooltip are reset here by hand to the "show timeline" state.
                        button.Checked = false;
                        button.Icon = icons[Actions.TimeLineOn].IconText;
                        button.Colors = icons[Actions.TimeLineOn].Colors;
                        m_toolTips[button].SetToolTip(button,iconsToolTips[Actions.TimeLineOn]);
                    }
                }
                // did we have file recording?
                if (m_timeLineControl.ResetFileRecording())
                {
                    // A file recording was reset, so its name is cleared and Export and Delete are
                    // hidden, while the other modes keep their values.
                    m_recordingfileName = "";
                    SetModes(PtzButton, TimeLine, StreamSelector, Recording, false, false, OpenFile);                    
                }
            }
        }

        /// <summary>
        /// Shows or hides the timeline together with the Search and stepping buttons, and then
        /// resizes the control.
        /// </summary>
        private void ActivateTimeLine(bool active, bool reconnectLiveVideo = true)
        {
            if (m_timeLineControl != null)
            {
                // The handler is detached first and attached again only when activating, so it is
                // never attached twice.
                m_timeLineControl.playbackSpeedChanged -= Control_playbackSpeedChanged;
                if (active)
                {
                    m_timeLineControl.playbackSpeedChanged += Control_playbackSpeedChanged;
                }
                m_timeLineControl.Visible = active;
                // Visibility and expansion change together; the reconnect flag is passed on to
                // SetExpanded.
                m_timeLineControl.SetExpanded(active, reconnectLiveVideo);


                if (m_buttons.TryGetValue(Buttons.Search, out DynImageButtonControl button))
                {
                    button.Visible = active;
                }

                if (m_buttons.TryGetValue(Buttons.BackEnd, out button))
                {
                    button.Visible = active;
                }
                if (m_buttons.TryGetValue(Buttons.Back, out button))
                {
                    button.Visible = active;
                }



                if (m_buttons.TryGetValue(Buttons.Forward, out button))
                {
                    button.Visible = active;
                }
                if (m_buttons.TryGetValue(Buttons.ForwardEnd, out button))
                {
                    button.Visible = active;
                }
                // Visibility and timeline height have changed, so the size and panel layout are
                // recomputed.
                UpdateSize();
            }
        }

        /// <summary>
        /// Get recording path for file recording
        /// </summary>
        /// <returns></returns>
        private string GetFileRecordingPath()
        {
            // Builds "<timestamp>_<MAC without dashes>_<ID>.mp4" in the recordings folder.
            // TimeLineOn finds this camera's files by the same suffix and parses the first 15
            // characters of the name back with the same pattern.
            string camstring = "";
            if (m_liveVideo != null)
            {
                // The provider must return a device whenever a live video is set; the result is
                // not checked for null.
                var camObj = m_subDevice.Invoke();
                camstring = camObj.MacAddress.Replace("-", "") + "_" + camObj.ID.ToString();
            }
            string timestring = DateTime.Now.ToString("yyyyMMddTHHmmss"); // iso_8601-like        
            return Config.GetRecordingsPath() + @"\" + timestring + "_" + camstring + ".mp4";
        }

        /// <summary>
        /// Execute action and raise event to allow the outside to react on that
        /// </summary>
        /// <param name="action"></param>
        private void OnAction(Actions action, bool reconnectLiveVideo = true)
        {
            // When set, the host is not told about the action.
            bool suppressRaiseAction = false;
            switch (action)
            {
                case Actions.Pause:
                    // While the timeline is expanded, Play and Pause stay local: the PlayStop
                    // button was handed to TimeLineControl when it was created.
                    suppressRaiseAction = m_timeLineControl == null ? false : m_timeLineControl.Expanded;
                    break;
                case Actions.Play:
                    suppressRaiseAction = m_timeLineControl == null ? false : m_timeLineControl.Expanded;
                    break;
                case Actions.TimeLineOn:
                    {
                        LiveVideo lv = m_liveVideo as LiveVideo;
                        // Without a LiveVideo that has a camera, the method returns at once and
                        // the host receives nothing.
                        if (lv == null || lv.m_camera == null)
                        {
                            return;
                        }
                        if(m_timeLineControl == null)
                        {
                            CreateTimeLine();
                        }

                        // Only the non-ONVIF stream combo box switches to recordings; with ONVIF
                        // controls the timeline is simply activated.
                        if (m_streamcombobox != null)
                        {
                            ISubDevice camObj = lv.m_camera;
                            string camstring = "_" + camObj.MacAddress.Replace("-", "") + "_" + camObj.ID.ToString() + ".mp4";
                            // Lists the recordings folder and keeps only the files whose name ends
                            // in this camera's "_MAC_ID.mp4" suffix, as built by
                            // GetFileRecordingPath.
                            var files = Directory.EnumerateFiles(Config.GetRecordingsPath()).Where(f => f.EndsWith(camstring));
                            int c = 11;
                            // The key selector increments c, so the files get keys 11, 12, … in
                            // enumeration order; the values are full paths.
                            m_recordingFilesMap = files.ToDictionary(p => c++);
                            StringBuilder sb = new StringBuilder();
                            // Recordings 1 and 2 are always offered; expert mode adds entry 10 for
                            // file recording.
                            sb.Append(tr("1=Recording 1|2=Recording 2"));
                            if (Settings.Settings.ExpertMode)
                            {
                                sb.Append(tr("|10=File Recording"));
                            }
                            foreach (var kvp in m_recordingFilesMap)
                            {
                                try
                                {
                                    var timestring = "yyyyMMddTHHmmss";
                                    // Takes the first 15 characters of the file name with the
                                    // compact timestamp pattern; a name that is too short or does
                                    // not match throws and is skipped below.
                                    var date = DateTime.ParseExact(Path.GetFileName(kvp.Value).Substring(0, timestring.Length), timestring, System.Globalization.CultureInfo.InvariantCulture);
                                    // Shown as "yyyy-MM-dd HH:mm:ss"; skipped files keep their key
                                    // in m_recordingFilesMap but get no entry in the list.
                                    sb.AppendFormat("|{0}={1}", kvp.Key, date.ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                            }
                            m_streamcombobox.SetValueMap(sb.ToString());
                            // The timeline's current recording stream is preselected.
                            m_streamcombobox.ValueString = m_timeLineControl.RecordingStream.ToString();
                        }
                        // Activated only after the value map is ready, so the first selection
                        // already refers to recordings.
                        ActivateTimeLine(true, true);
                        break;
                    }

                case Actions.TimeLineOff:
                    if (m_timeLineControl != null)
                    {
                        // reconnectLiveVideo is false when called from OnVideoInputChanging, and
                        // true for a user click.
                        ActivateTimeLine(false, reconnectLiveVideo);
                    }
                    // change back to live stream
                    if (m_streamcombobox != null)
                    {
                        // The live stream list is restored and the stream the live video actually
                        // uses is selected.
                        SetStreamVM();
                        m_streamcombobox.ValueString = m_liveVideo.Stream.ToString();
                    }
                    break;

                case Actions.AudioSwitchOff:
                    // The audio actions only set DecodeAudio; the host is told afterwards as
                    // usual.
                    if (m_liveVideo != null && m_liveVideo is LiveVideo)
                    {
                        (m_liveVideo as LiveVideo).DecodeAudio = false;
                    }
                    break;

                case Actions.AudioSwitchOn:
                    if (m_liveVideo != null && m_liveVideo is LiveVideo)
                    {
                        (m_liveVideo as LiveVideo).DecodeAudio = true;
                    }
                    break;

                // start to record file
                case Actions.RecordingOn:
                    if (m_liveVideo != null && m_liveVideo is LiveVideo)
                    {
                        // Starts only while no file name is held, so a second RecordingOn during a
                        // recording does nothing here but is still raised.
                        if (m_recordingfileName == "")
                        {
                            m_recordingfileName = GetFileRecordingPath();
                            try
                            {
                                (m_liveVideo as LiveVideo).StartFileRecording(m_recordingfileName, MediaFileFormatEnum.MEDIAFORMAT_MP4);
                                // The start time and a 100 ms timer drive the elapsed-time display
                                // in OnTick.
                                m_recordingStart = DateTime.Now;
                                m_timer = new System.Windows.Forms.Timer();
                                m_timer.Interval = 100;
                                m_timer.Tick += OnTick;
                                m_timer.Start();
                                SetRecordingActive(true);
                            }
                            catch (COMException ce)
                            {
                                // On a COM failure the stop glyph is removed and the name is
                                // cleared, so the next click can try again; the error is logged
                                // and shown.
                                SetRecordingActive(false);
                                m_recordingfileName = string.Empty;
                                CmLog.Log(LoggingCategory.Error, ce.Message);
                                TopMostMessageBox.Show(String.Format(tr("Cannot export recording! \"{0}\""), ce.Message),tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error); 
                            }

                        }

                    }


                    break;

                // stop recording file
                case Actions.RecordingOff:
                    if (m_liveVideo != null && m_liveVideo is LiveVideo)
                    {

                        try
                        {
                            (m_liveVideo as LiveVideo).StopFileRecording();
                            // The recording is stopped first, then the timer, so the display stops
                            // updating.
                            if (m_timer != null)
                            {
                                m_timer.Stop();
                            }
                            SetRecordingActive(false);
                            // In expert mode the user picks where to keep the file; in other modes
                            // the file stays at its generated path.
                            if (Settings.Settings.ExpertMode && m_recordingfileName != "")
                            {
                                SaveFileDialog savefileDialog = new SaveFileDialog();
                                savefileDialog.Filter = "video files (*.mp4)|*.mp4|All files (*.*)|*.*";
                                savefileDialog.FileName = m_recordingfileName;
                                savefileDialog.OverwritePrompt = false;
                                if (savefileDialog.ShowDialog() != DialogResult.OK)
                                {
                                    // Cancelling deletes the recording and its .ind file of the
                                    // same name, and returns without telling the host.
                                    File.Delete(m_recordingfileName);
                                    File.Delete(Path.ChangeExtension(m_recordingfileName, ".ind"));
                                    m_recordingfileName = "";
                                    return;
                                }
                                // A new name moves both files, so the .mp4 and .ind pair stays
                                // together under matching names.
                                if (m_recordingfileName != savefileDialog.FileName)
                                {
                                    string camsink = Path.ChangeExtension(m_recordingfileName, ".ind");
                                    string newsink = Path.ChangeExtension(savefileDialog.FileName, ".ind");
                                    File.Move(m_recordingfileName, savefileDialog.FileName);
                                    File.Move(camsink, newsink);
                                }
                            }
                            m_recordingtime.Text = string.Empty;
                        }
                        catch (Exception e)
                        {
                            // Any failure while stopping or moving is logged only; no message box
                            // is shown.
                            if (m_timer != null)
                            {
                                m_timer.Stop();
                            }
                            SetRecordingActive(false);
                            m_recordingfileName = string.Empty;
                            CmLog.Log(LoggingCategory.Error, e.Message);
                        }
                    }
                    // Always cleared, so Export and Delete work only on a file chosen from the
                    // timeline list, not on the recording just finished.
                    m_recordingfileName = string.Empty;
                    break;

                case Actions.Export:

                    string exportfilename = "";
                    bool zipCreated = false;
                    try
                    {
                        // The zip takes the current file's name with a .zip extension; with an
                        // empty name this gives an empty suggestion.
                        string zipfile = Path.ChangeExtension(m_recordingfileName, ".zip");

                        SaveFileDialog savefileDialog = new SaveFileDialog();
                        savefileDialog.Filter = "video export (*.zip)|*.zip|All files (*.*)|*.*";
                        savefileDialog.FileName = Path.GetFileName(zipfile);
                        if (savefileDialog.ShowDialog() == DialogResult.OK)
                        {
                            exportfilename = savefileDialog.FileName;
                            // ZipArchiveMode.Create writes a new archive and fails if the chosen
                            // file already exists; that failure is caught below.
                            using (ZipArchive archive = ZipFile.Open(savefileDialog.FileName, ZipArchiveMode.Create))
                            {
                                zipCreated = true;
                                // Entry names carry no folders: the .mp4 and its .ind file sit
                                // side by side at the root of the archive.
                                archive.CreateEntryFromFile(m_recordingfileName, Path.GetFileName(m_recordingfileName), CompressionLevel.Optimal);
                                string camsink = Path.ChangeExtension(m_recordingfileName, ".ind");
                                archive.CreateEntryFromFile(camsink, Path.GetFileName(camsink), CompressionLevel.Optimal);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures, such as a missing .ind file, are logged and shown; a partly
                        // written archive is removed and the host is not told.
                        Log("Cannot write to " + exportfilename + " : " + e.ToString());
                        if (zipCreated)
                        {
                            try
                            {
                                File.Delete(exportfilename);
                            }
                            catch (Exception de)
                            {
                                Log("Cannot remove " + exportfilename + " : " + de.ToString());
                            }
                        }
                        suppressRaiseAction = true;
                        TopMostMessageBox.Show(String.Format(tr("Cannot export recording! \"{0}\""), e.Message), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    break;

                case Actions.Delete:
                    // Kept aside, because the selection change below overwrites
                    // m_recordingfileName.
                    m_deletefileName = m_recordingfileName;
                    // Moves to the next entry, or to the previous one when the last is selected.
                    // For example, with entries 1, 2, 11 and 12 and 12 (index 3 of 4) selected,
                    // index 2, file 11, is chosen.
                    if(m_streamcombobox.DControl.SelectedIndex < m_streamcombobox.DControl.Items.Count - 1)
                    {
                        m_streamcombobox.DControl.SelectedIndex = m_streamcombobox.DControl.SelectedIndex + 1;
                    }
                    else
                    {
                        m_streamcombobox.DControl.SelectedIndex = m_streamcombobox.DControl.SelectedIndex - 1;
                    }
                    var text = m_streamcombobox.ValueString;
                    // Called directly so the timeline loads the neighbouring entry, and releases
                    // the deleted one, before the files are removed.
                    Streamcombobox_valueChanged(m_streamcombobox);
                    m_streamcombobox.SetSelectedItem(text);
                    if (m_deletefileName != "")
                    {

                        try
                        {


                            // Both files go to the recycle bin, and a dialog appears only on
                            // error.
                            Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(m_deletefileName, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                            Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(Path.ChangeExtension(m_deletefileName, ".ind"), Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                            // TimeLineOn rebuilds the list without the deleted file and is itself
                            // raised to the host.
                            OnAction(Actions.TimeLineOn);
                            m_deletefileName = string.Empty;
                        }
                        catch (System.Exception e)
                        {
                            Log("Cannot remove file " + m_deletefileName + " : " + e.ToString());
                        }
                    }
                    break;
                case Actions.Error:
                    break;
                default:
                    break;
            }
            
            // Every action that reaches this point is raised, including Export and Delete;
            // branches that returned early never get here.
            if (!suppressRaiseAction)
            {
                onAction?.Invoke(action);
            }
        }

        private void OnTick(object sender, EventArgs e)
        {
            if (m_recordingtime != null)
            {
                // Formats the elapsed time. For example, 42 s gives "42 s", 125 s gives "2:05 min"
                // and 3725 s gives "1:02:05 h"; the unit labels are translated.
                TimeSpan span = (DateTime.Now - m_recordingStart);
                StringBuilder sb = new StringBuilder();
                string unit = tr("s");
                if (span.Hours > 0)
                {
                    sb.Append(span.Hours);
                    sb.Append(":");
                    sb.Append(span.Minutes.ToString("D2"));
                    sb.Append(":");
                    sb.Append(span.Seconds.ToString("D2"));
                    unit = tr("h");
                }
                else if (span.Minutes > 0)
                {
                    sb.Append(span.Minutes);
                    sb.Append(":");
                    sb.Append(span.Seconds.ToString("D2"));
                    unit = tr("min");
                }
                else
                {
                    sb.Append(span.Seconds);
                }
                sb.Append(" ");
                sb.Append(unit);
                // The color is set on every tick, so the text stays red even after something else
                // has changed it.
                m_recordingtime.ForeColor = IxdalinColors2.IxdalinRed;
                m_recordingtime.Text = sb.ToString();
            }
        }

        /// <summary>
        /// Got fast forward/backward
        /// </summary>
        /// <param name="speed"></param>
        private void Control_playbackSpeedChanged(int speed)
        {
            // Speed 0 shows the Play glyph and any other speed shows Pause.
            SetPlaybackActive(speed != 0);
        }


        /// <summary>
        /// Maintain flow panel position on resize
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Keeps the center panel centred on resize, unless UpdateSize has pushed it left after
            // an overlap.
            if (!forceLeft)
            {
                if (m_panels.TryGetValue(TargetPanel.Center, out FlowLayoutPanel fp))
                {
                    fp.Location = new Point((Width - fp.Width) / 2, 0);
                }
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
        }

        internal void UpdateToolTips()
        {
            // Copies each button's current tooltip text into a new ToolTip with ShowAlways; the
            // later lookups in m_toolTips use these new objects.
            Dictionary<DynImageButtonControl, ToolTip> tt = new Dictionary<DynImageButtonControl, ToolTip>();
            foreach (var kvp in m_toolTips)
            {
                ToolTip t = new ToolTip() { ShowAlways = true };
                t.SetToolTip(kvp.Key, kvp.Value.GetToolTip(kvp.Key));
                kvp.Value.Dispose();
                tt.Add(kvp.Key, t);
            }
            m_toolTips.Clear();
            m_toolTips = tt;
        }

        public void CreateStreamControl()
        {
            // The combo box is assigned before SetStreamVM, which writes its value map.
            m_streamcombobox = new DynComboBox();
            SetStreamVM();
            m_streamcombobox.Control.Padding = new Padding(0);
            m_streamcombobox.Control.Margin = new Padding(0);
            m_streamcombobox.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
            m_streamcombobox.SetAttribute("width", "14");
            // Starts on stream 1; the TimeLineOff branch of OnAction later selects the stream the
            // live video uses.
            m_streamcombobox.ValueString = "1";
            m_streamcombobox.valueChanged += Streamcombobox_valueChanged;
            // Added after the right panel's buttons, so with right-to-left flow it sits to their
            // left.
            m_panels[TargetPanel.Right].Controls.Add(m_streamcombobox.DControl);
        }

        public void CreateRecordingTimeControl()
        {
            // Created once per control; SetModes only shows it, hides it and clears it.
            m_recordingtime = new TextBox();
            m_recordingtime.Padding = new Padding(0);
            m_recordingtime.Margin = new Padding(0);
            m_recordingtime.ReadOnly = true;
            m_recordingtime.BorderVisible = false;
            m_recordingtime.ForcedBackColor = IxdalinColors.IxdalinWhite;
            DynSizeTools.SetWidth("7", m_recordingtime);
            m_recordingtime.Location = new Point(m_panels[TargetPanel.Center].Location.X,0);
            // Added after the center panel's buttons, so it appears right of the Recording button.
            m_panels[TargetPanel.Center].Controls.Add(m_recordingtime);
        }
        
        public void CreateOnvifControls()
        {
            // The protocol box is added before the profile box, so with right-to-left flow the
            // profile box sits to the left of the protocol box.
            m_comboBoxProtocol = new DynComboBox();
            m_comboBoxProtocol.Control.Padding = new Padding(0);
            m_comboBoxProtocol.Control.Margin = new Padding(0);
            m_comboBoxProtocol.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxProtocol.SetAttribute("width", "12");                        
            // Both boxes share one handler, which reads both values and reconnects.
            m_comboBoxProtocol.valueChanged += OnOnvifProfileProtocolChanged;
            m_comboBoxProtocol.Control.Location = new Point(m_panels[TargetPanel.Right].Location.X - m_comboBoxProtocol.DControl.Width, 0);
            m_panels[TargetPanel.Right].Controls.Add(m_comboBoxProtocol.DControl);

            m_comboBoxProfile = new DynComboBox();
            m_comboBoxProfile.Control.Padding = new Padding(0);
            m_comboBoxProfile.Control.Margin = new Padding(0);
            m_comboBoxProfile.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxProfile.SetAttribute("width", "12");
            m_comboBoxProfile.valueChanged += OnOnvifProfileProtocolChanged;
            m_comboBoxProfile.Control.Location = new Point(m_panels[TargetPanel.Right].Location.X - m_comboBoxProfile.DControl.Width, 0);
            m_panels[TargetPanel.Right].Controls.Add(m_comboBoxProfile.DControl);
            // The value maps are filled only after both boxes are in place, because
            // SetOnvifControlsVM writes to both.
            SetOnvifControlsVM();
            
            //Restore state e.g. after switch float window to docked state
            var key = m_comboBoxProfile.Get("vmfirstkey");
            // When the profile list has a first key, that profile is selected.
            if (key != null && !String.IsNullOrEmpty(key.ToString()))
            {
                m_comboBoxProfile.ValueString = key.ToString();
                var subDevice = m_subDevice.Invoke();
                if (subDevice != null && subDevice.Device != null && subDevice.Device.OnvifDeviceClass != null && subDevice.Device.OnvifDeviceClass.GetCreatePtzController(key.ToString()) != null)
                {
                    // If the device can create a PTZ controller for that profile, PTZ is switched
                    // on and the video reconnects with the profile.
                    SetModes(true, TimeLine, StreamSelector, Recording, Export, Delete, OpenFile);
                    // reconnect
                    m_liveVideo.Disconnect();
                    m_liveVideo.Connect(subDevice, m_liveVideo.Url, key.ToString());
                }
            }
            // The first protocol key, if any, is selected as well.
            key = m_comboBoxProtocol.Get("vmfirstkey");
            if (key != null && !String.IsNullOrEmpty(key.ToString()))
            {
                m_comboBoxProtocol.ValueString = key.ToString();
            }
        }

        /// <summary>
        /// Create single button
        /// </summary>
        /// <param name="mode"></param>
        private void CreateButton(Buttons mode)
        {
            // Builds one square button with its default glyph, colors and tooltip, and adds it to
            // its panel.
            DynImageButtonControl b = new DynImageButtonControl();
            b.Padding = new Padding(0);
            b.Margin = new Padding(0);
            b.MinimumSize = new Size(WinUtil.REM_3_0,WinUtil.REM_3_0);
            b.Icon = icons[defaultStates[mode]].IconText;
            b.Colors = icons[defaultStates[mode]].Colors;
            // Checkable, so Button_Click can read Checked to choose between the default and
            // alternate action.
            b.Checkable = true;

            // Search stays hidden until ActivateTimeLine shows it.
            if (mode == Buttons.Search)
            {
                // search button is invisible in the beginning
                b.Visible = false;
            }
            else
            {
                b.Visible = true;
            }
            b.Click += Button_Click;
            var action = defaultStates[mode];
            string tooltip = "";
            // Every button gets its own ToolTip, even when no text exists, because other code
            // indexes m_toolTips for any button.
            m_toolTips[b] = new ToolTip() {  ShowAlways = true }; // code triggered tool tips
            if (iconsToolTips.TryGetValue(action, out tooltip))
            {
                m_toolTips[b].SetToolTip(b, tooltip);
            }
            
            m_buttons.Add(mode, b);
            // Added in call order, which is enum order, and this decides the position inside the
            // panel.
            m_panels[targetPanel[mode]].Controls.Add(b);
        }

        /// <summary>
        /// Creates a time line control
        /// </summary>
        private void CreateTimeLine()
        {
            // Only a LiveVideo gets a timeline; in all other cases m_timeLineControl stays null.
            LiveVideo lv = m_liveVideo as LiveVideo;
            if (lv == null)
            {
                return;
            }


            // Each lookup leaves its variable null when the button is missing, for example after
            // Cleanup.
            m_buttons.TryGetValue(Buttons.Search, out DynImageButtonControl search);
            m_buttons.TryGetValue(Buttons.Back, out DynImageButtonControl back);
            m_buttons.TryGetValue(Buttons.Forward, out DynImageButtonControl forward);
            m_buttons.TryGetValue(Buttons.PlayStop, out DynImageButtonControl start);
            m_buttons.TryGetValue(Buttons.TimeLine, out DynImageButtonControl timeline);
            m_buttons.TryGetValue(Buttons.BackEnd, out DynImageButtonControl fastbackward);
            m_buttons.TryGetValue(Buttons.ForwardEnd, out DynImageButtonControl fastforward);
            // The timeline receives the buttons and the PlayStop button, which is why OnAction
            // keeps Play and Pause local while it is expanded.
            m_timeLineControl = new TimeLineControl(lv, lv.m_camera, search, back, forward, fastbackward, fastforward, start, timeline);
            // The speed handler is attached at creation; ActivateTimeLine removes and re-adds it
            // as the timeline hides and shows.
            m_timeLineControl.playbackSpeedChanged += Control_playbackSpeedChanged;
            m_timeLineControl.error += OnError;
            // Docked at the bottom under the buttons; UpdateSize adds its height once it is
            // visible.
            m_timeLineControl.Dock = DockStyle.Bottom;
            Controls.Add(m_timeLineControl);
        }

        /// <summary>
        /// Subscribed only for the duration of the GetStreams call in SetStreamVM. The op code and
        /// descriptor are parsed from the command string to build a load task for that value.
        /// </summary>
        private void Device_valueMissingInCache(IDevice device, String command)
        {
            // missing value in cache -> indirectly query it
            ValueForwarderLoadTask task = new ValueForwarderLoadTask(device,
                new List<ForwarderValue>
                {
                    new ForwarderValue(RcpPlusValue.GetOpCode(command), RcpPlusValue.GetRcppNumDescr(command), 1, 5000)
                });
        }

        /// <summary>
        /// Time line has an error: Set picture as error, switch to default view
        /// </summary>
        /// <param name="error"></param>
        private void OnError(string error)
        {
            // The error text goes to the live video's picture; null clears it. The TimeLine button
            // always exists after construction.
            if (m_buttons.TryGetValue(Buttons.TimeLine, out DynImageButtonControl button))
            {
                m_liveVideo.SetPictureAsError(error);
            }
            if (error == null)
            {
                // Both outcomes go through OnAction, which has no local handling for them and
                // passes them on to the host.
                OnAction(Actions.ErrorCleared);
            }
            else
            {
                OnAction(Actions.Error);
            }

        }

        /// <summary>
        /// User selected a stream
        /// </summary>
        /// <param name="idc"></param>
        private void Streamcombobox_valueChanged(IDynControl idc)
        {

            int stream;
            // Only positive numeric keys are handled; anything else is ignored.
            if (int.TryParse(idc.ValueString, out stream))
            {
                if (stream > 0)
                {
                    if (m_timeLineControl != null && m_timeLineControl.Expanded)
                    {
                        // While the timeline is expanded, keys above 10 are local files from
                        // m_recordingFilesMap and smaller keys are recordings 1, 2 or 10.
                        if (stream > 10)
                        {
                            // Any earlier error picture is cleared before the file loads.
                            OnError(null);
                            m_recordingfileName = m_recordingFilesMap[stream];
                            m_timeLineControl.LoadRecording(m_recordingfileName, (uint)stream);                            
                            // A local file can be exported, so Export is shown; Delete is set off
                            // here.
                            SetModes(PtzButton, TimeLine, StreamSelector, Recording, true, false, OpenFile);

                        }
                        else
                        {
                            // Device recordings hide Export and Delete, and the file name is
                            // cleared.
                            SetModes(PtzButton, TimeLine, StreamSelector, Recording, false, false, OpenFile);

                            m_recordingfileName = "";
                            m_timeLineControl.LoadRecording((uint)stream);
                        }


                    }
                    else
                    {
                        // With the timeline collapsed, the key is a live stream number: the video
                        // reconnects to it and StreamSwitch is raised.
                        LiveVideo lv = m_liveVideo as LiveVideo;
                        if (lv == null || lv.m_camera == null)
                        {
                            return;
                        }
                        var camObj = lv.m_camera;

                        SetModes(PtzButton, TimeLine, StreamSelector, Recording, false, false, OpenFile);
                        m_recordingfileName = "";
                        m_liveVideo.Disconnect();
                        m_liveVideo.Connect(camObj, stream);
                        OnAction(Actions.StreamSwitch);
                    }
                }
            }

        }

        private void OnOnvifProfileProtocolChanged(IDynControl idc)
        {
            // Disconnects first, even when the device turns out to be missing and no reconnection
            // follows.
            m_liveVideo.Disconnect();
            String profile = m_comboBoxProfile.ValueString;
            String protocol = m_comboBoxProtocol.ValueString;

            ISubDevice dev = m_subDevice?.Invoke();

            if (dev == null || dev.Device == null || dev.Device.OnvifDeviceClass == null)
            {
                return;
            }

            // A cached URL is used directly. Otherwise the URL is loaded and this handler runs
            // again with null, reading both combo boxes afresh; on a failed load nothing
            // reconnects here.
            var urlCache = dev.Device.OnvifDeviceClass.GetStreamUrl(profile, protocol);
            if (urlCache != null)
            {
                m_liveVideo.Connect(dev, urlCache, profile);
            }
            else
            {
                dev.Device.OnvifDeviceClass.LoadStreamUri(profile, protocol, successfull =>
                {
                    if (successfull)
                    {
                        OnOnvifProfileProtocolChanged(null);
                    }
                });
            }
        }

        private void OnPlayback(bool active)
        {
            // Fed by the live video's playbackChanged event, which SetVideoControl wires.
            SetPlaybackActive(active);
        }

        private void OnStateChanged(VcaConfigStateEnum state)
        {
            if (m_liveVideo is LiveVideo)
            {
                if (m_buttons.TryGetValue(Buttons.TimeLine, out DynImageButtonControl btn))
                {
                    // The TimeLine button is enabled only in the two states VCA_RUNNING and
                    // VCA_CONFIG_NOT_STARTED, and only for a LiveVideo.
                    btn.Enabled = state == VcaConfigStateEnum.VCA_RUNNING || state == VcaConfigStateEnum.VCA_CONFIG_NOT_STARTED;
                }
            }
        }

        /// <summary>
        /// Button click: Check which mode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, EventArgs e)
        {
            DynImageButtonControl button = sender as DynImageButtonControl;
            // Finds the clicked button by a linear search over m_buttons to learn which Buttons
            // value it stands for.
            foreach (var kvp in m_buttons)
            {
                if (kvp.Value == button)
                {
                    Actions action = Actions.Undefined;
                    // Checked shows the alternate glyph and performs the default action; unchecked
                    // shows the default glyph and performs the alternate action, so the glyph
                    // always names the next click's action.
                    if (button.Checked)
                    {
                        button.Icon = icons[alternateStates[kvp.Key]].IconText;
                        button.Colors = icons[alternateStates[kvp.Key]].Colors;
                        action = defaultStates[kvp.Key];
                    }
                    else
                    {
                        button.Icon = icons[defaultStates[kvp.Key]].IconText;
                        button.Colors = icons[defaultStates[kvp.Key]].Colors;
                        action = alternateStates[kvp.Key];
                    }
                    string tt = "";
                    // The tooltip comes from the new glyph through the reverse lookup in icons.
                    if(iconsToolTips.TryGetValue(icons.FirstOrDefault(x => x.Value.IconText == button.Icon).Key, out tt))
                    {
                        m_toolTips[button].SetToolTip(button, tt);
                    }
                    if (action != Actions.Undefined)
                    {
                        OnAction(action);
                    }                    
                    break;
                }
            }
        }

        /// <summary>
        /// Set by UpdateSize when the center panel would overlap the right one; while set, centring
        /// in UpdateSize and OnSizeChanged is skipped.
        /// </summary>
        bool forceLeft = false;
        /// <summary>
        /// Empty until SetMinimumSize is called, so UpdateSize applies no width floor before then.
        /// </summary>
        Size minSize = Size.Empty;

    }
}
