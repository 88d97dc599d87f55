/*
 * Builds a fixed-size tool window that drives a camera through an ICameraController, and through
 * its IPtzController side when the controller has one. The constructor reads the camera's
 * name/value parameters to show or enable the focus, iris, mode and preset controls, and fills the
 * speed and preset lists. Each motion button sends a command on MouseDown and a zero command on
 * MouseUp, so the camera moves only while the button is held. Presets are either plain 1-based
 * numbers or named entries parsed from a "Presets" parameter, and that list is rebuilt whenever
 * the PTZ controller reports the parameter has changed. The m_init flag marks programmatic control
 * changes so that handlers skip them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Icons;
using Button = Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button;
using Label = System.Windows.Forms.Label;

using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Utility;
using PhotonFlowLib;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class CameraControlDialog : IxdalinForm
    {
        private IContainer components;
        private GroupBox m_groupBoxFocus;
        private Button m_buttonFocusNear;
        private Button m_buttonFocusFar;
        private GroupBox m_groupBoxIris;
        private Button m_buttonIrisClose;
        private Button m_buttonIrisOpen;
        private GroupBox m_groupBoxPreset;
        private ComboBox m_comboBoxPreset;
        private Button m_buttonPresetSet;
        private GroupBox m_groupBoxPanTilt;
        private Button m_buttonUp;
        private Button m_buttonLeft;
        private Button m_buttonDown;
        private Button m_buttonRight;
        private Label m_labelTiltSpeed;
        private ComboBox m_comboBoxTiltSpeed;
        private Label m_labelPanSpeed;
        private ComboBox m_comboBoxPanSpeed;
        private GroupBox m_groupBoxZoom;
        private Button m_buttonZoomOut;
        private Button m_buttonZoomIn;
        private RadioButton m_radioButtonPtzModeNormalized;
        private RadioButton m_radioButtonPtzModeAbsolute;
        private TableLayoutPanel m_tableLayoutPanel;
        private Button m_buttonPresetRemove;
        private Button m_buttonPresetCreate;
        private Button m_buttonPresetGoTo;

        /// <summary>
        /// Every command goes through this controller; it is null-checked, and its calls are
        /// wrapped in try/catch in the PTZ, Focus and Iris helpers.
        /// </summary>
        private ICameraController m_cameraController;
        /// <summary>
        /// Set only when the controller also implements IPtzController; named-preset create, remove
        /// and go-to go through it. It is cleared on closing.
        /// </summary>
        private IPtzController m_ptzController;

        /// <summary>
        /// True once a "Presets" parameter was seen: combo items are then ComboBoxItems holding a
        /// name and a tag, and not plain number strings.
        /// </summary>
        private bool m_useNamedPresets;

        /// <summary>
        /// Starts true and is cleared only at the end of the constructor, so handlers that check it
        /// stay idle until setup has finished.
        /// </summary>
        private bool m_init = true;

        private string m_id = "";
        public string ID
        {
            get { return m_id; }
            set { m_id = value; }
        }
        
        /// <summary>
        /// Set on FormClosing so parameter-change notifications that still arrive no longer touch
        /// the controls.
        /// </summary>
        private bool m_closing;
        private ToolTip m_tooltip = new ToolTip();

        /// <summary>
        /// The Normalized radio button is checked in the designer, so this is Normalized unless the
        /// user picks Absolute.
        /// </summary>
        private PTZModeEnum PTZMode
        {
            get
            {
                if (m_radioButtonPtzModeNormalized.Checked)
                    return PTZModeEnum.Normalized;
                else
                    return PTZModeEnum.Absolute;
            }
        }

        /// <summary>
        /// Looks up the text under the "CameraControlDialog" context of the Translator.
        /// </summary>
        private string tr(string text)
        {
            return Translator.Translate("CameraControlDialog", text);
		}

        /// <summary>
        /// Name of the preset just requested by Create; UpdatePresets selects it when the refreshed
        /// list contains it, then clears it.
        /// </summary>
        private string m_lastAddedPresetName = "";
        /// <summary>
        /// Used for the numbered list and as the limit for the Create button; the
        /// "MaximumNumberOfPresets" parameter can replace it.
        /// </summary>
        private int m_maximumNumberOfPresets = 256;

        public CameraControlDialog(ICameraController cameraController)
        {
            InitializeComponent();

            Icon = IconManager.CmIcon;

            BackColor = ColorScheme.DialogBackgroundColor;

            Text = tr("Camera Control");

            m_groupBoxZoom.Text = tr("Zoom");
            m_buttonZoomIn.Text = tr("In");
            m_buttonZoomOut.Text = tr("Out");

            m_groupBoxFocus.Text = tr("Focus");
            m_buttonFocusNear.Text = tr("Near");
            m_buttonFocusFar.Text = tr("Far");

            m_groupBoxIris.Text = tr("Iris");
            m_buttonIrisClose.Text = tr("Close");
            m_buttonIrisOpen.Text = tr("Open");

            m_groupBoxPreset.Text = tr("Pre-position");
            m_buttonPresetSet.Text = tr("Set...");

            m_groupBoxPanTilt.Text = tr("Pan/tilt");
            m_labelTiltSpeed.Text = tr("Tilt speed");
            m_labelPanSpeed.Text = tr("Pan speed");


            // Fixes the window at its current size so it cannot be resized.
            MinimumSize = MaximumSize = Size;

            m_cameraController = cameraController;
            // An early return here leaves m_init true and the speed lists empty, so Go and the
            // mode switch do nothing and motion buttons send speed 0.
            if (m_cameraController == null || !m_cameraController.IsControllable)
                return;

            if (m_cameraController is IPtzController)
            {
                m_ptzController = (IPtzController)m_cameraController;
                m_ptzController.parametersChanged += PTZController_parametersChanged;
            }

            InitPTSpeed();

            // read camera parameters
            if (m_cameraController.Parameters != null)
            {
                // Parameters are handled in the order the camera lists them; UpdatePresets reads
                // m_maximumNumberOfPresets, so a "MaximumNumberOfPresets" entry after "Presets"
                // does not affect the Create button until the next refresh.
                foreach (INameValuePair item in m_cameraController.Parameters)
                {
                    switch (item.Name)
                    {
                        case "PTZNormalizedAvailable":
                            {
                                m_radioButtonPtzModeNormalized.Enabled = GuardedConvert.ToBoolean(item.Value);
                                break;
                            }
                        case "PTZAbsoluteAvailable":
                            {
                                m_radioButtonPtzModeAbsolute.Enabled = GuardedConvert.ToBoolean(item.Value);
                                break;
                            }
                        case "FocusAvailable":
                            {
                                m_groupBoxFocus.Visible = GuardedConvert.ToBoolean(item.Value);
                                break;
                            }
                        case "IrisAvailable":
                            {
                                m_groupBoxIris.Visible = GuardedConvert.ToBoolean(item.Value);
                                break;
                            }
                        case "MaximumNumberOfPresets":
                            {
                                // An empty value keeps the current limit, 256 by default.
                                if (String.IsNullOrEmpty(item.Value))
                                    break;
                                m_maximumNumberOfPresets = GuardedConvert.ToInt32(item.Value);
                                break;
                            }
                        case "Presets":
                            {
                                m_useNamedPresets = true;
                                UpdatePresets(item.Value);
                                break;
                            }
                        case "AddRemovePresetsSupported":
                            {
                                // Create and Remove are hidden in the designer and only ever shown
                                // here; a false value leaves them hidden.
                                if (GuardedConvert.ToBoolean(item.Value))
                                {
                                    m_buttonPresetCreate.Visible = true;
                                    m_buttonPresetRemove.Visible = true;
                                }

                                break;
                            }
                    }
                }
            }

            // Without named presets the list is "1" to the maximum, and the item's index plus one
            // is the preset number sent to the camera.
            if (!m_useNamedPresets)
            {
                for (int i = 1; i <= m_maximumNumberOfPresets; i++)
                {
                    m_comboBoxPreset.Items.Add(i.ToString());
                }

                if (m_comboBoxPreset.Items.Count > 0)
                    m_comboBoxPreset.SelectedIndex = 0;
            }

            m_init = false;
        }

        /// <summary>
        /// Rebuilds both speed lists for the current mode and selects a middle value. It saves and
        /// restores m_init so that a caller already inside initialization keeps its flag.
        /// </summary>
        void InitPTSpeed()
        {
            bool init = m_init;

            m_init = true;

            // pan speed 
            int panSpeedMax = 0;
            int tiltSpeedMax = 0;
            int speedQuantum = 0;

            // Absolute gives pan 100 to 800 and tilt 100 to 400 in steps of 100. Normalized gives
            // 10 to 100 in steps of 10 for both.
            switch (PTZMode)
            {
                case PTZModeEnum.Absolute:
                    {
                        panSpeedMax = 800;
                        tiltSpeedMax = 400;
                        speedQuantum = 100;
                        break;
                    }
                case PTZModeEnum.Normalized:
                    {
                        panSpeedMax = 100;
                        tiltSpeedMax = 100;
                        speedQuantum = 10;
                        break;
                    }
            }

            m_comboBoxPanSpeed.Items.Clear();
            for (int i = speedQuantum; i <= panSpeedMax; i += speedQuantum)
            {
                m_comboBoxPanSpeed.Items.Add(i.ToString());
            }

            // Count / 2 - 1 picks the lower middle item: Absolute pan has 8 items, giving index 3
            // ("400"); Absolute tilt has 4 items, giving index 1 ("200"); Normalized has 10,
            // giving index 4 ("50").
            m_comboBoxPanSpeed.SelectedIndex = m_comboBoxPanSpeed.Items.Count / 2 - 1;

            // tilt speed 
            m_comboBoxTiltSpeed.Items.Clear();
            for (int i = speedQuantum; i <= tiltSpeedMax; i += speedQuantum)
            {
                m_comboBoxTiltSpeed.Items.Add(i.ToString());
            }

            m_comboBoxTiltSpeed.SelectedIndex = m_comboBoxTiltSpeed.Items.Count / 2 - 1;

            m_init = init;
        }

        /// <summary>
        /// Reads the combo's text, not its selection, because the speed combos accept typed input.
        /// Empty or non-numeric text such as "fast" yields 0.
        /// </summary>
        int GetPanSpeed()
        {
            String s = m_comboBoxPanSpeed.Text;

            if (s.Length == 0)
                return 0;

            try
            {
                return Convert.ToInt32(s);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Same as GetPanSpeed but for the tilt combo; a result of 0 makes Up and Down send no
        /// tilt.
        /// </summary>
        int GetTiltSpeed()
        {
            String s = m_comboBoxTiltSpeed.Text;

            if (s.Length == 0)
                return 0;

            try
            {
                return Convert.ToInt32(s);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Linear search returning the first parameter with exactly this name, or null when there
        /// is none or the list is null.
        /// </summary>
        INameValuePair GetParametersItem(String name)
        {
            if (m_cameraController.Parameters == null)
                return null;

            foreach (INameValuePair i in m_cameraController.Parameters)
            {
                if (i.Name == name)
                    return i;
            }

            return null;
        }

        /// <summary>
        /// Parses "name=tag" entries separated by '|', e.g. "Door=1|Gate=2". An entry that does not
        /// split into exactly two parts, such as "Door" or "a=b=c", is skipped.
        /// </summary>
        private void UpdatePresets(String presets)
        {
            String[] parts = presets.Split("|".ToCharArray());

            if (parts == null || parts.Length == 0)
                return;

            m_comboBoxPreset.Items.Clear();
            int selectedIndex = 0;

            int n = 0;
            foreach (String part in parts)
            {
                String[] subParts = part.Split("=".ToCharArray());

                if (subParts != null && subParts.Length == 2)
                {
                    String p0 = subParts[0];
                    // The name is the text shown and compared for duplicates; the second part is
                    // read back through Tag for go-to and remove.
                    m_comboBoxPreset.Items.Add(new ComboBoxItem(subParts[0], subParts[1]));

                    // With m_lastAddedPresetName "Gate" and the list above, selectedIndex becomes
                    // 1, so a newly created preset is selected once the camera reports it.
                    if (p0 == m_lastAddedPresetName)
                        selectedIndex = n;

                    n++;
                }
            }

            m_lastAddedPresetName = "";

            bool init = m_init;

            m_init = true;

            if (m_comboBoxPreset.Items.Count > 0)
                m_comboBoxPreset.SelectedIndex = selectedIndex;

            // Create stays enabled only while the list is below the limit, e.g. 255 entries with a
            // limit of 256. Set, Remove and Go need at least one entry.
            m_buttonPresetCreate.Enabled = (m_comboBoxPreset.Items.Count < m_maximumNumberOfPresets);
            m_buttonPresetSet.Enabled = m_buttonPresetRemove.Enabled = m_buttonPresetGoTo.Enabled = (m_comboBoxPreset.Items.Count > 0);

            m_init = init;
        }

        /// <summary>
        /// Stop commands from MouseUp use the default Absolute mode with all zeros. Controller
        /// exceptions are swallowed, so a failing camera leaves the dialog open and silent.
        /// </summary>
        void PTZ(int pan, int tilt, int zoom, PTZModeEnum mode = PTZModeEnum.Absolute)
        {
            if (m_cameraController == null)
                return;

            try
            {
                m_cameraController.PTZ(pan, tilt, zoom, mode);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends -1, 0 or 1 from the Far, release and Near handlers; exceptions are swallowed like
        /// in PTZ.
        /// </summary>
        void Focus(int val)
        {
            if (m_cameraController == null)
                return;

            try
            {
                m_cameraController.Focus(val);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends 1 to open, -1 to close and 0 on release; exceptions are swallowed.
        /// </summary>
        void Iris(int val)
        {
            if (m_cameraController == null)
                return;

            try
            {
                m_cameraController.Iris(val);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Named presets are recalled by their tag string via the PTZ controller. Numbered presets
        /// are recalled by index plus one, so the first item "1" maps to preset 1.
        /// </summary>
        void GoToSelectedPreset()
        {
            if (m_init)
                return;

            if (m_cameraController == null)
                return;

            if (m_useNamedPresets)
            {
                if (m_ptzController != null && m_comboBoxPreset.SelectedItem != null)
                {
                    // This call is outside a try block, unlike the numbered branch.
                    m_ptzController.GotoPreset(((ComboBoxItem)m_comboBoxPreset.SelectedItem).Tag.ToString());
                }
            }
            else
            {
                try
                {
                    m_cameraController.GotoPreset(m_comboBoxPreset.SelectedIndex + 1);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Only a change to "Presets" rebuilds the list; other changed names are looked up and then
        /// ignored.
        /// </summary>
        void PTZController_parametersChanged(List<string> names)
        {
            if (m_closing || names.Count == 0 || m_cameraController.Parameters == null)
                return;

            foreach (String name in names)
            {
                INameValuePair item = GetParametersItem(name);

                if (item != null && item.Name == "Presets")
                {
                    UpdatePresets(item.Value);
                }
            }

        }

        /// <summary>
        /// Unsubscribing keeps the controller from calling back into a closed form; m_closing
        /// covers notifications that were already being delivered.
        /// </summary>
        private void CameraControlDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_closing = true;
            if (m_ptzController != null)
            {
                m_ptzController.parametersChanged -= PTZController_parametersChanged;
                m_ptzController = null;
            }
        }

        /// <summary>
        /// Far focus is -1 and Near is +1; releasing either button sends 0 to stop.
        /// </summary>
        private void m_buttonFocusFar_MouseDown(object sender, MouseEventArgs e)
        {
            Focus(-1);
        }

        private void m_buttonFocusFar_MouseUp(object sender, MouseEventArgs e)
        {
            Focus(0);
        }

        private void m_buttonFocusNear_MouseDown(object sender, MouseEventArgs e)
        {
            Focus(1);
        }

        private void m_buttonFocusNear_MouseUp(object sender, MouseEventArgs e)
        {
            Focus(0);
        }

        /// <summary>
        /// Open is +1 and Close is -1; releasing either button sends 0 to stop.
        /// </summary>
        private void m_buttonIrisOpen_MouseDown(object sender, MouseEventArgs e)
        {
            Iris(1);
        }

        private void m_buttonIrisOpen_MouseUp(object sender, MouseEventArgs e)
        {
            Iris(0);
        }

        private void m_buttonIrisClose_MouseDown(object sender, MouseEventArgs e)
        {
            Iris(-1);
        }

        private void m_buttonIrisClose_MouseUp(object sender, MouseEventArgs e)
        {
            Iris(0);
        }

        /// <summary>
        /// Lets the user pick a slot and stores the current camera position there as preset number
        /// index plus one. It then selects that index in the preset combo without the selection
        /// counting as a user choice.
        /// </summary>
        private void m_buttonPresetSet_Click(object sender, EventArgs e)
        {
            List<String> presets = new List<String>();

            if (m_useNamedPresets)
            {
                foreach (ComboBoxItem item in m_comboBoxPreset.Items)
                {
                    presets.Add(item.Text);
                }
            }
            else
            {
                // The numbered choice offers 1 to m_maximumNumberOfPresets, matching the preset
                // list.
                for (int i = 1; i <= m_maximumNumberOfPresets; i++)
                {
                    presets.Add(i.ToString());
                }
            }

            ComboBoxDialog dlg = new ComboBoxDialog(presets, tr("Set Scene"), "");
            dlg.TopMost = true;
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                dlg.Dispose();
                return;
            }

            try
            {
                // Named presets are stored under their tag; numbered presets under the 1-based
                // position.
                if (m_useNamedPresets && m_ptzController != null)
                {
                    ComboBoxItem selected = (ComboBoxItem)m_comboBoxPreset.Items[dlg.SelectedIndex];
                    m_ptzController.SetPreset(selected.Tag.ToString(), selected.Text);
                }
                else
                    m_cameraController.SetPreset(dlg.SelectedIndex + 1);
            }
            catch
            {
            }

            m_init = true;
            m_comboBoxPreset.SelectedIndex = dlg.SelectedIndex;
            m_init = false;

            dlg.Dispose();
        }

        /// <summary>
        /// Up sends positive tilt and Down negative; Right sends positive pan and Left negative,
        /// each at the chosen speed in the current mode.
        /// </summary>
        private void m_buttonUp_MouseDown(object sender, MouseEventArgs e)
        {
            PTZ(0, GetTiltSpeed(), 0, PTZMode);
        }

        private void m_buttonUp_MouseUp(object sender, MouseEventArgs e)
        {
            PTZ(0, 0, 0);
        }

        private void m_buttonRight_MouseDown(object sender, MouseEventArgs e)
        {
            PTZ(GetPanSpeed(), 0, 0, PTZMode);
        }

        private void m_buttonRight_MouseUp(object sender, MouseEventArgs e)
        {
            PTZ(0, 0, 0);
        }

        private void m_buttonDown_MouseDown(object sender, MouseEventArgs e)
        {
            PTZ(0, GetTiltSpeed() * -1, 0, PTZMode);
        }

        private void m_buttonDown_MouseUp(object sender, MouseEventArgs e)
        {
            PTZ(0, 0, 0);
        }

        private void m_buttonLeft_MouseDown(object sender, MouseEventArgs e)
        {
            PTZ(GetPanSpeed() * -1, 0, 0, PTZMode);
        }

        private void m_buttonLeft_MouseUp(object sender, MouseEventArgs e)
        {
            PTZ(0, 0, 0);
        }

        /// <summary>
        /// Zoom always uses Normalized mode at a fixed ±50, whatever mode is selected.
        /// </summary>
        private void m_buttonZoomIn_MouseDown(object sender, MouseEventArgs e)
        {
            PTZ(0, 0, 50, PTZModeEnum.Normalized);
        }

        private void m_buttonZoomIn_MouseUp(object sender, MouseEventArgs e)
        {
            PTZ(0, 0, 0);
        }

        private void m_buttonZoomOut_MouseDown(object sender, MouseEventArgs e)
        {
            PTZ(0, 0, -50, PTZModeEnum.Normalized);
        }

        private void m_buttonZoomOut_MouseUp(object sender, MouseEventArgs e)
        {
            PTZ(0, 0, 0);
        }

        /// <summary>
        /// CheckedChanged fires on both checking and unchecking, so switching to either mode
        /// rebuilds the speed lists. m_init skips the event during construction.
        /// </summary>
        private void m_radioButtonPtzModeNormalized_CheckedChanged(object sender, EventArgs e)
        {
            if (m_init)
                return;

            InitPTSpeed();
        }

        /// <summary>
        /// Duplicates are checked against the shown names with exact, case-sensitive comparison.
        /// The list itself is not changed here; it is refreshed when the camera reports a new
        /// "Presets" value.
        /// </summary>
        private void m_buttonPresetCreate_Click(object sender, EventArgs e)
        {
            if (m_ptzController == null)
                return;

            using (StringInputDialog dlg = new StringInputDialog("", tr("Name"), tr("Create Preset"), null))
            {
                dlg.TopMost = true;
                dlg.ValueMaxLength = 30;
                dlg.DisableOkButtonOnEmptyValue = true;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    foreach (ComboBoxItem item in m_comboBoxPreset.Items)
                    {
                        if (dlg.Value == item.Text)
                        {
                            TopMostMessageBox.Show("Name already exists", "Create Preset", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }
                    }
                    // A null first argument leaves the preset's identifier to the controller; only
                    // the name is supplied.
                    m_ptzController.SetPreset(null, dlg.Value);
                    m_lastAddedPresetName = dlg.Value;
                }
            }
        }

        /// <summary>
        /// Needs a PTZ controller, a selection and a Yes answer; removal is by tag, and the list
        /// updates through the parameter-change notification.
        /// </summary>
        private void m_buttonPresetRemove_Click(object sender, EventArgs e)
        {
            if (m_ptzController != null && m_comboBoxPreset.SelectedItem != null && TopMostMessageBox.Show(tr("Do you really want to delete the selected preset?"),
                    tr("Question"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                m_ptzController.RemovePreset(((ComboBoxItem)m_comboBoxPreset.SelectedItem).Tag.ToString());
            }
        }

        private void m_buttonPresetGoTo_Click(object sender, EventArgs e)
        {
            GoToSelectedPreset();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released, and only when called from Dispose rather than
            // a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(CameraControlDialog));
            m_groupBoxFocus = new System.Windows.Forms.GroupBox();
            m_buttonFocusNear = new Button();
            m_buttonFocusFar = new Button();
            m_groupBoxIris = new System.Windows.Forms.GroupBox();
            m_buttonIrisClose = new Button();
            m_buttonIrisOpen = new Button();
            m_groupBoxPreset = new System.Windows.Forms.GroupBox();
            m_buttonPresetGoTo = new Button();
            m_buttonPresetRemove = new Button();
            m_buttonPresetCreate = new Button();
            m_buttonPresetSet = new Button();
            m_comboBoxPreset = new System.Windows.Forms.ComboBox();
            m_groupBoxPanTilt = new System.Windows.Forms.GroupBox();
            m_radioButtonPtzModeAbsolute = new System.Windows.Forms.RadioButton();
            m_radioButtonPtzModeNormalized = new System.Windows.Forms.RadioButton();
            m_labelTiltSpeed = new System.Windows.Forms.Label();
            m_comboBoxTiltSpeed = new System.Windows.Forms.ComboBox();
            m_labelPanSpeed = new System.Windows.Forms.Label();
            m_comboBoxPanSpeed = new System.Windows.Forms.ComboBox();
            m_buttonLeft = new Button();
            m_buttonDown = new Button();
            m_buttonRight = new Button();
            m_buttonUp = new Button();
            m_groupBoxZoom = new System.Windows.Forms.GroupBox();
            m_buttonZoomOut = new Button();
            m_buttonZoomIn = new Button();
            m_groupBoxFocus.SuspendLayout();
            m_groupBoxIris.SuspendLayout();
            m_groupBoxPreset.SuspendLayout();
            m_groupBoxPanTilt.SuspendLayout();
            m_groupBoxZoom.SuspendLayout();
            m_tableLayoutPanel = new TableLayoutPanel();
            m_tableLayoutPanel.SuspendLayout();
            SuspendLayout();
            // 
            // m_groupBoxFocus
            // 
            m_groupBoxFocus.Controls.Add(m_buttonFocusNear);
            m_groupBoxFocus.Controls.Add(m_buttonFocusFar);
            m_groupBoxFocus.Location = new System.Drawing.Point(3, 233);
            m_groupBoxFocus.Name = "m_groupBoxFocus";
            m_groupBoxFocus.Size = new System.Drawing.Size(252, 54);
            m_groupBoxFocus.TabIndex = 0;
            m_groupBoxFocus.TabStop = false;
            m_groupBoxFocus.Text = "Focus";
            // 
            // m_buttonFocusNear
            // 
            m_buttonFocusNear.Location = new System.Drawing.Point(87, 19);
            m_buttonFocusNear.Name = "m_buttonFocusNear";
            m_buttonFocusNear.Size = new System.Drawing.Size(75, 23);
            m_buttonFocusNear.TabIndex = 1;
            m_buttonFocusNear.Text = "Near";
            m_buttonFocusNear.UseVisualStyleBackColor = true;
            m_buttonFocusNear.MouseDown += new System.Windows.Forms.MouseEventHandler(m_buttonFocusNear_MouseDown);
            m_buttonFocusNear.MouseUp += new System.Windows.Forms.MouseEventHandler(m_buttonFocusNear_MouseUp);
            // 
            // m_buttonFocusFar
            // 
            m_buttonFocusFar.Location = new System.Drawing.Point(6, 19);
            m_buttonFocusFar.Name = "m_buttonFocusFar";
            m_buttonFocusFar.Size = new System.Drawing.Size(75, 23);
            m_buttonFocusFar.TabIndex = 0;
            m_buttonFocusFar.Text = "Far";
            m_buttonFocusFar.UseVisualStyleBackColor = true;
            m_buttonFocusFar.MouseDown += new System.Windows.Forms.MouseEventHandler(m_buttonFocusFar_MouseDown);
            m_buttonFocusFar.MouseUp += new System.Windows.Forms.MouseEventHandler(m_buttonFocusFar_MouseUp);
            // 
            // m_groupBoxIris
            // 
            m_groupBoxIris.Controls.Add(m_buttonIrisClose);
            m_groupBoxIris.Controls.Add(m_buttonIrisOpen);
            m_groupBoxIris.Location = new System.Drawing.Point(3, 293);
            m_groupBoxIris.Name = "m_groupBoxIris";
            m_groupBoxIris.Size = new System.Drawing.Size(250, 53);
            m_groupBoxIris.TabIndex = 1;
            m_groupBoxIris.TabStop = false;
            m_groupBoxIris.Text = "Iris";
            // 
            // m_buttonIrisClose
            // 
            m_buttonIrisClose.Location = new System.Drawing.Point(87, 19);
            m_buttonIrisClose.Name = "m_buttonIrisClose";
            m_buttonIrisClose.Size = new System.Drawing.Size(75, 23);
            m_buttonIrisClose.TabIndex = 1;
            m_buttonIrisClose.Text = "Close";
            m_buttonIrisClose.UseVisualStyleBackColor = true;
            m_buttonIrisClose.MouseDown += new System.Windows.Forms.MouseEventHandler(m_buttonIrisClose_MouseDown);
            m_buttonIrisClose.MouseUp += new System.Windows.Forms.MouseEventHandler(m_buttonIrisClose_MouseUp);
            // 
            // m_buttonIrisOpen
            // 
            m_buttonIrisOpen.Location = new System.Drawing.Point(6, 19);
            m_buttonIrisOpen.Name = "m_buttonIrisOpen";
            m_buttonIrisOpen.Size = new System.Drawing.Size(75, 23);
            m_buttonIrisOpen.TabIndex = 0;
            m_buttonIrisOpen.Text = "Open";
            m_buttonIrisOpen.UseVisualStyleBackColor = true;
            m_buttonIrisOpen.MouseDown += new System.Windows.Forms.MouseEventHandler(m_buttonIrisOpen_MouseDown);
            m_buttonIrisOpen.MouseUp += new System.Windows.Forms.MouseEventHandler(m_buttonIrisOpen_MouseUp);
            // 
            // m_groupBoxPreset
            // 
            m_groupBoxPreset.Controls.Add(m_buttonPresetGoTo);
            m_groupBoxPreset.Controls.Add(m_buttonPresetRemove);
            m_groupBoxPreset.Controls.Add(m_buttonPresetCreate);
            m_groupBoxPreset.Controls.Add(m_buttonPresetSet);
            m_groupBoxPreset.Controls.Add(m_comboBoxPreset);
            m_groupBoxPreset.Location = new System.Drawing.Point(3, 352);
            m_groupBoxPreset.Name = "m_groupBoxPreset";
            m_groupBoxPreset.Size = new System.Drawing.Size(252, 76);
            m_groupBoxPreset.TabIndex = 3;
            m_groupBoxPreset.TabStop = false;
            m_groupBoxPreset.Text = "Scene";
            // 
            // m_buttonPresetGoTo
            // 
            m_buttonPresetGoTo.Location = new System.Drawing.Point(196, 17);
            m_buttonPresetGoTo.Name = "m_buttonPresetGoTo";
            m_buttonPresetGoTo.Size = new System.Drawing.Size(46, 23);
            m_buttonPresetGoTo.TabIndex = 4;
            m_buttonPresetGoTo.Text = "Go";
            m_buttonPresetGoTo.UseVisualStyleBackColor = true;
            m_buttonPresetGoTo.Click += new System.EventHandler(m_buttonPresetGoTo_Click);
            // 
            // m_buttonPresetRemove
            // 
            m_buttonPresetRemove.Location = new System.Drawing.Point(167, 46);
            m_buttonPresetRemove.Name = "m_buttonPresetRemove";
            m_buttonPresetRemove.Size = new System.Drawing.Size(75, 23);
            m_buttonPresetRemove.TabIndex = 3;
            m_buttonPresetRemove.Text = "Remove";
            m_buttonPresetRemove.UseVisualStyleBackColor = true;
            m_buttonPresetRemove.Visible = false;
            m_buttonPresetRemove.Click += new System.EventHandler(m_buttonPresetRemove_Click);
            // 
            // m_buttonPresetCreate
            // 
            m_buttonPresetCreate.Location = new System.Drawing.Point(86, 46);
            m_buttonPresetCreate.Name = "m_buttonPresetCreate";
            m_buttonPresetCreate.Size = new System.Drawing.Size(75, 23);
            m_buttonPresetCreate.TabIndex = 2;
            m_buttonPresetCreate.Text = "Create...";
            m_buttonPresetCreate.UseVisualStyleBackColor = true;
            m_buttonPresetCreate.Visible = false;
            m_buttonPresetCreate.Click += new System.EventHandler(m_buttonPresetCreate_Click);
            // 
            // m_buttonPresetSet
            // 
            m_buttonPresetSet.Location = new System.Drawing.Point(6, 46);
            m_buttonPresetSet.Name = "m_buttonPresetSet";
            m_buttonPresetSet.Size = new System.Drawing.Size(75, 23);
            m_buttonPresetSet.TabIndex = 1;
            m_buttonPresetSet.Text = "Set...";
            m_buttonPresetSet.UseVisualStyleBackColor = true;
            m_buttonPresetSet.Click += new System.EventHandler(m_buttonPresetSet_Click);
            // 
            // m_comboBoxPreset
            // 
            m_comboBoxPreset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            m_comboBoxPreset.FormattingEnabled = true;
            m_comboBoxPreset.Location = new System.Drawing.Point(6, 19);
            m_comboBoxPreset.Name = "m_comboBoxPreset";
            m_comboBoxPreset.Size = new System.Drawing.Size(184, 21);
            m_comboBoxPreset.TabIndex = 0;
            // 
            // m_groupBoxPanTilt
            // 
            m_groupBoxPanTilt.Controls.Add(m_radioButtonPtzModeAbsolute);
            m_groupBoxPanTilt.Controls.Add(m_radioButtonPtzModeNormalized);
            m_groupBoxPanTilt.Controls.Add(m_labelTiltSpeed);
            m_groupBoxPanTilt.Controls.Add(m_comboBoxTiltSpeed);
            m_groupBoxPanTilt.Controls.Add(m_labelPanSpeed);
            m_groupBoxPanTilt.Controls.Add(m_comboBoxPanSpeed);
            m_groupBoxPanTilt.Controls.Add(m_buttonLeft);
            m_groupBoxPanTilt.Controls.Add(m_buttonDown);
            m_groupBoxPanTilt.Controls.Add(m_buttonRight);
            m_groupBoxPanTilt.Controls.Add(m_buttonUp);
            m_groupBoxPanTilt.Location = new System.Drawing.Point(3, 3);
            m_groupBoxPanTilt.Name = "m_groupBoxPanTilt";
            m_groupBoxPanTilt.Size = new System.Drawing.Size(252, 168);
            m_groupBoxPanTilt.TabIndex = 0;
            m_groupBoxPanTilt.TabStop = false;
            m_groupBoxPanTilt.Text = "Pan/tilt";
            // 
            // m_radioButtonPtzModeAbsolute
            // 
            m_radioButtonPtzModeAbsolute.AutoSize = true;
            m_radioButtonPtzModeAbsolute.Location = new System.Drawing.Point(145, 139);
            m_radioButtonPtzModeAbsolute.Name = "m_radioButtonPtzModeAbsolute";
            m_radioButtonPtzModeAbsolute.Size = new System.Drawing.Size(66, 17);
            m_radioButtonPtzModeAbsolute.TabIndex = 9;
            m_radioButtonPtzModeAbsolute.Text = "Absolute";
            m_radioButtonPtzModeAbsolute.UseVisualStyleBackColor = true;
            // 
            // m_radioButtonPtzModeNormalized
            // 
            m_radioButtonPtzModeNormalized.AutoSize = true;
            m_radioButtonPtzModeNormalized.Checked = true;
            m_radioButtonPtzModeNormalized.Location = new System.Drawing.Point(9, 139);
            m_radioButtonPtzModeNormalized.Name = "m_radioButtonPtzModeNormalized";
            m_radioButtonPtzModeNormalized.Size = new System.Drawing.Size(77, 17);
            m_radioButtonPtzModeNormalized.TabIndex = 8;
            m_radioButtonPtzModeNormalized.TabStop = true;
            m_radioButtonPtzModeNormalized.Text = "Normalized";
            m_radioButtonPtzModeNormalized.UseVisualStyleBackColor = true;
            m_radioButtonPtzModeNormalized.CheckedChanged += new System.EventHandler(m_radioButtonPtzModeNormalized_CheckedChanged);
            // 
            // m_labelTiltSpeed
            // 
            m_labelTiltSpeed.AutoSize = true;
            m_labelTiltSpeed.Location = new System.Drawing.Point(9, 74);
            m_labelTiltSpeed.Name = "m_labelTiltSpeed";
            m_labelTiltSpeed.Size = new System.Drawing.Size(53, 13);
            m_labelTiltSpeed.TabIndex = 7;
            m_labelTiltSpeed.Text = "Tilt speed";
            // 
            // m_comboBoxTiltSpeed
            // 
            m_comboBoxTiltSpeed.FormattingEnabled = true;
            m_comboBoxTiltSpeed.Location = new System.Drawing.Point(9, 92);
            m_comboBoxTiltSpeed.Name = "m_comboBoxTiltSpeed";
            m_comboBoxTiltSpeed.Size = new System.Drawing.Size(100, 21);
            m_comboBoxTiltSpeed.TabIndex = 6;
            // 
            // m_labelPanSpeed
            // 
            m_labelPanSpeed.AutoSize = true;
            m_labelPanSpeed.Location = new System.Drawing.Point(9, 23);
            m_labelPanSpeed.Name = "m_labelPanSpeed";
            m_labelPanSpeed.Size = new System.Drawing.Size(58, 13);
            m_labelPanSpeed.TabIndex = 5;
            m_labelPanSpeed.Text = "Pan speed";
            // 
            // m_comboBoxPanSpeed
            // 
            m_comboBoxPanSpeed.FormattingEnabled = true;
            m_comboBoxPanSpeed.Location = new System.Drawing.Point(9, 41);
            m_comboBoxPanSpeed.Name = "m_comboBoxPanSpeed";
            m_comboBoxPanSpeed.Size = new System.Drawing.Size(100, 21);
            m_comboBoxPanSpeed.TabIndex = 4;
            // 
            // m_buttonLeft
            // 
            m_buttonLeft.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonLeft.Image")));
            m_buttonLeft.Location = new System.Drawing.Point(151, 50);
            m_buttonLeft.Name = "m_buttonLeft";
            m_buttonLeft.Size = new System.Drawing.Size(30, 30);
            m_buttonLeft.TabIndex = 3;
            m_buttonLeft.UseVisualStyleBackColor = true;
            m_buttonLeft.MouseDown += new System.Windows.Forms.MouseEventHandler(m_buttonLeft_MouseDown);
            m_buttonLeft.MouseUp += new System.Windows.Forms.MouseEventHandler(m_buttonLeft_MouseUp);
            // 
            // m_buttonDown
            // 
            m_buttonDown.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonDown.Image")));
            m_buttonDown.Location = new System.Drawing.Point(181, 81);
            m_buttonDown.Name = "m_buttonDown";
            m_buttonDown.Size = new System.Drawing.Size(30, 30);
            m_buttonDown.TabIndex = 2;
            m_buttonDown.UseVisualStyleBackColor = true;
            m_buttonDown.MouseDown += new System.Windows.Forms.MouseEventHandler(m_buttonDown_MouseDown);
            m_buttonDown.MouseUp += new System.Windows.Forms.MouseEventHandler(m_buttonDown_MouseUp);
            // 
            // m_buttonRight
            // 
            m_buttonRight.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonRight.Image")));
            m_buttonRight.Location = new System.Drawing.Point(212, 50);
            m_buttonRight.Name = "m_buttonRight";
            m_buttonRight.Size = new System.Drawing.Size(30, 30);
            m_buttonRight.TabIndex = 1;
            m_buttonRight.UseVisualStyleBackColor = true;
            m_buttonRight.MouseDown += new System.Windows.Forms.MouseEventHandler(m_buttonRight_MouseDown);
            m_buttonRight.MouseUp += new System.Windows.Forms.MouseEventHandler(m_buttonRight_MouseUp);
            // 
            // m_buttonUp
            // 
            m_buttonUp.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonUp.Image")));
            m_buttonUp.Location = new System.Drawing.Point(181, 19);
            m_buttonUp.Name = "m_buttonUp";
            m_buttonUp.Size = new System.Drawing.Size(30, 30);
            m_buttonUp.TabIndex = 0;
            m_buttonUp.UseVisualStyleBackColor = true;
            m_buttonUp.MouseDown += new System.Windows.Forms.MouseEventHandler(m_buttonUp_MouseDown);
            m_buttonUp.MouseUp += new System.Windows.Forms.MouseEventHandler(m_buttonUp_MouseUp);
            // 
            // m_groupBoxZoom
            // 
            m_groupBoxZoom.Controls.Add(m_buttonZoomOut);
            m_groupBoxZoom.Controls.Add(m_buttonZoomIn);
            m_groupBoxZoom.Location = new System.Drawing.Point(3, 177);
            m_groupBoxZoom.Name = "m_groupBoxZoom";
            m_groupBoxZoom.Size = new System.Drawing.Size(252, 50);
            m_groupBoxZoom.TabIndex = 4;
            m_groupBoxZoom.TabStop = false;
            m_groupBoxZoom.Text = "Zoom";
            // 
            // m_buttonZoomOut
            // 
            m_buttonZoomOut.Location = new System.Drawing.Point(90, 19);
            m_buttonZoomOut.Name = "m_buttonZoomOut";
            m_buttonZoomOut.Size = new System.Drawing.Size(75, 23);
            m_buttonZoomOut.TabIndex = 1;
            m_buttonZoomOut.Text = "Out";
            m_buttonZoomOut.UseVisualStyleBackColor = true;
            m_buttonZoomOut.MouseDown += new System.Windows.Forms.MouseEventHandler(m_buttonZoomOut_MouseDown);
            m_buttonZoomOut.MouseUp += new System.Windows.Forms.MouseEventHandler(m_buttonZoomOut_MouseUp);
            // 
            // m_buttonZoomIn
            // 
            m_buttonZoomIn.Location = new System.Drawing.Point(9, 19);
            m_buttonZoomIn.Name = "m_buttonZoomIn";
            m_buttonZoomIn.Size = new System.Drawing.Size(75, 23);
            m_buttonZoomIn.TabIndex = 0;
            m_buttonZoomIn.Text = "In";
            m_buttonZoomIn.UseVisualStyleBackColor = true;
            m_buttonZoomIn.MouseDown += new System.Windows.Forms.MouseEventHandler(m_buttonZoomIn_MouseDown);
            m_buttonZoomIn.MouseUp += new System.Windows.Forms.MouseEventHandler(m_buttonZoomIn_MouseUp);

            // m_tableLayoutPanel
            //
            m_tableLayoutPanel.AutoSize = true;
			m_tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_tableLayoutPanel.ColumnCount = 1;
            m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_tableLayoutPanel.RowCount = 5;
            m_tableLayoutPanel.RowStyles.Add(new RowStyle());
            m_tableLayoutPanel.RowStyles.Add(new RowStyle());
            m_tableLayoutPanel.RowStyles.Add(new RowStyle());
            m_tableLayoutPanel.RowStyles.Add(new RowStyle());
            m_tableLayoutPanel.RowStyles.Add(new RowStyle());
            m_tableLayoutPanel.Controls.Add(m_groupBoxPanTilt, 0, 0);
            m_tableLayoutPanel.Controls.Add(m_groupBoxPreset, 0, 4);
            m_tableLayoutPanel.Controls.Add(m_groupBoxZoom, 0, 1);
            m_tableLayoutPanel.Controls.Add(m_groupBoxIris, 0, 3);
            m_tableLayoutPanel.Controls.Add(m_groupBoxFocus, 0, 2);
            m_tableLayoutPanel.Location = new System.Drawing.Point(3, 8);
            m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            m_tableLayoutPanel.Size = new System.Drawing.Size(258, 431);
            m_tableLayoutPanel.TabIndex = 5;

            // 
            // CameraControlDialog
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ClientSize = new System.Drawing.Size(271, 441);
            Controls.Add(m_tableLayoutPanel);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            Name = "CameraControlDialog";
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            Text = "Camera Control";
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(CameraControlDialog_FormClosing);
            m_groupBoxFocus.ResumeLayout(false);
            m_groupBoxIris.ResumeLayout(false);
            m_groupBoxPreset.ResumeLayout(false);
            m_groupBoxPanTilt.ResumeLayout(false);
            m_groupBoxPanTilt.PerformLayout();
            m_groupBoxZoom.ResumeLayout(false);
            m_tableLayoutPanel.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();

        }
    }
}
