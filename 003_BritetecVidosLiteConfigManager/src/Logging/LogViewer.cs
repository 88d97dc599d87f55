/*
 * Shows device communication log text in a single, reused window and lets the user filter it,
 * search it and control the log file. Log text enters through AppendMsg, is buffered by a
 * LogTextCollector and comes back through its newText event. That event is marshalled onto the UI
 * thread with BeginInvoke before the text is appended to the rich text box. The filter pattern is
 * pushed both to the collector and to CmLog.MatchPattern. The filter history, find history, stop
 * flag and window position are read from the application config when the window is built and
 * written back when it is hidden, because closing only hides the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using CheckBox = Britetec.VidosLite.ConfigManager.Design.GalvoBex.CheckBox;
using Label = System.Windows.Forms.Label;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Logging
{
    /// <summary>
    /// Summary description for LogViewer.
    /// </summary>
    public class LogViewer : Form
    {
        /// <summary>
        /// Set while controls are being changed from code, so the CheckedChanged handlers do not
        /// push those values into CmLog or the collector, and AppendMsg drops incoming messages.
        /// </summary>
        private bool m_init;

        /// <summary>
        /// Shared across the process and exposed through Enabled; true only between StartCollector
        /// actually starting the collector and StopCollector.
        /// </summary>
        private static bool m_enabled;

        private bool m_initialized;
        /// <summary>
        /// Suppresses SelectedIndexChanged on the filter combo while its items are filled or
        /// inserted from code, so the live filter is not changed by list maintenance.
        /// </summary>
        private bool m_initRegExPattern;
        private bool m_shutdown;
        /// <summary>
        /// Search window for Find: with an end of -1, RichTextBox.Find searches to the end of the
        /// text. Down searches move the start forward past each hit, and Up searches move the end
        /// back to each hit.
        /// </summary>
        private int m_searchStart;
        private int m_searchEnd = -1;
        /// <summary>
        /// Index of the last successful find hit, used to rebuild the search window when the
        /// direction is switched.
        /// </summary>
        private int m_findIndexToText;

        private LogTextCollector m_logTextCollector;

        private ToolTip m_toolTipClearFilter;
        private ToolTip m_toolTipSetSelDevIpAddress;

        private Design.GalvoBex.Button m_buttonClear;

        private RichTextBox m_richTextBox;

        private GroupBox m_groupBoxSearchOptions;

        private CheckBox m_checkBoxStop;

        private Label m_labelRegExPattern;
        private ComboBox m_comboBoxRegExPattern;

        private Design.GalvoBex.Button m_buttonViewLogFile;
        private Design.GalvoBex.Button m_buttonClearLogFile;

        private GroupBox m_groupBoxLive;
        private GroupBox m_groupBoxLogFile;

        private CheckBox m_checkBoxApplyFilter;

        private CheckBox m_checkBoxWriteToFile;
        private GroupBox m_groupBoxFind;
        private Label m_labelFindKeyword;
        private ComboBox m_comboBoxFind;
        private Design.GalvoBex.Button m_buttonFind;
        private CheckBox m_checkBoxFindMatchCase;
        private CheckBox m_checkBoxFindMatchWholeWordOnly;
        private GroupBox m_groupBoxFindDirection;
        private RadioButton m_radioButtonFindUp;
        private RadioButton m_radioButtonFindDown;
        private PictureBox m_pictureBoxSetSelDevIpAddress;
        /// <summary>
        /// Folder shown by the Rcpp log file dialog; empty until the first open, when it is taken
        /// from the config.
        /// </summary>
        private string m_lastOpenRcppLogPath = "";
        private Design.GalvoBex.Button m_buttonOpenRcppLog;
        private GroupBox m_groupBoxRcppLog;
        private PictureBox m_pictureBoxClearFilter;
        public bool Shutdown
        {
            set { m_shutdown = true; }
        }

        /// <summary>
        /// Static, so one limit applies to every instance; ReadSettings replaces it with the
        /// configured value.
        /// </summary>
        private static int m_maxTextLength = 50000;

        public static int MaxTextLength
        {
            get { return m_maxTextLength; }
            set { m_maxTextLength = value; }
        }

        /// <summary>
        /// Wraps the change in m_init so the CheckedChanged handler does not copy the value back
        /// into CmLog.WriteToNetLogFile.
        /// </summary>
        public bool WriteToFile
        {
            set
            {
                m_init = true;
                m_checkBoxWriteToFile.Checked = value;
                m_init = false;
            }
        }

        public static bool Enabled
        {
            get { return m_enabled; }
        }

        private static LogViewer s_instance;

        private Container components;

        /// <summary>
        /// Creates the single window on first access; later calls return the same object, which is
        /// hidden rather than disposed when closed.
        /// </summary>
        public static LogViewer Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new LogViewer();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Translates UI text using the "LogViewer" context.
        /// </summary>
        private string tr(string text)
        {
            return Translator.Translate("LogViewer", text);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LogViewer()
        {
            // Stays true through ReadSettings, so setting the Stop checkbox from the config there
            // neither starts nor stops the collector.
            m_init = true;

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            BackColor = ColorScheme.DialogBackgroundColor;

            Text = tr("Device Communication Log");
            m_groupBoxSearchOptions.Text = tr("Filter");
            m_labelRegExPattern.Text = tr("Match pattern (regex)");
            m_groupBoxLive.Text = tr("Live");
            m_checkBoxStop.Text = tr("Stop");
            m_buttonClear.Text = tr("Clear");
            m_groupBoxLogFile.Text = tr("Log file");
            m_checkBoxWriteToFile.Text = tr("Write");
            m_checkBoxApplyFilter.Text = tr("Apply filter");
            m_buttonClearLogFile.Text = tr("Clear");
            m_buttonViewLogFile.Text = tr("View...");

            m_groupBoxFind.Text = tr("Find in results");
            m_labelFindKeyword.Text = tr("Pattern");
            m_checkBoxFindMatchCase.Text = tr("Match case");
            m_checkBoxFindMatchWholeWordOnly.Text = tr("Match whole word only");
            m_groupBoxFindDirection.Text = tr("Direction");
            m_radioButtonFindDown.Text = tr("Down");
            m_radioButtonFindUp.Text = tr("Up");
            m_buttonFind.Text = tr("Find");

            Icon = IconManager.GetIcon("log");

            BackColor = ColorScheme.DialogBackgroundColor;

            Load += LogViewer_Load;

            // Icon glyphs are rendered at the picture box height multiplied by the display scale
            // factor, so they stay sharp on scaled displays.
            int size = (int)(m_pictureBoxClearFilter.Height * Design.GalvoBex.Scale.WinScale);
            m_pictureBoxClearFilter.Image = IconManager.GetImageFromIxdalinFont("\uE118", size);
            m_pictureBoxSetSelDevIpAddress.Image = IconManager.GetImageFromIxdalinFont("\uE1C4", size);
            m_buttonOpenRcppLog.Image = IconManager.GetImageFromIxdalinFont("\uE17D", size);

            // Provide tooltip for 'Clear filter' button
            m_toolTipClearFilter = new ToolTip();
            m_toolTipClearFilter.ShowAlways = true;
            m_toolTipClearFilter.InitialDelay = 500;
            m_toolTipClearFilter.AutoPopDelay = 10000;
            m_toolTipClearFilter.ReshowDelay = 500;
            m_toolTipClearFilter.SetToolTip(m_pictureBoxClearFilter, tr("Clear filter"));

            // Provide tooltip for 'Use IP address of selected device' button
            m_toolTipSetSelDevIpAddress = new ToolTip();
            m_toolTipSetSelDevIpAddress.ShowAlways = true;
            m_toolTipSetSelDevIpAddress.InitialDelay = 500;
            m_toolTipSetSelDevIpAddress.AutoPopDelay = 10000;
            m_toolTipSetSelDevIpAddress.ReshowDelay = 500;
            m_toolTipSetSelDevIpAddress.SetToolTip(
                m_pictureBoxSetSelDevIpAddress,
                tr("Use IP address of selected device"));

            // Create log collector
            m_logTextCollector = new LogTextCollector();
            m_logTextCollector.newText += LogTextCollector_newText;

            ReadSettings();

            // Applied explicitly because ReadSettings selects the saved pattern while
            // SelectedIndexChanged is suppressed.
            m_logTextCollector.RegexFilter = m_comboBoxRegExPattern.Text;
            CmLog.MatchPattern = m_comboBoxRegExPattern.Text;

            // The Rcpp log button group is shown only in expert mode.
            m_groupBoxRcppLog.Visible = Settings.Settings.ExpertMode;

            m_init = false;
        }

        /// <summary>
        /// Free resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        // Close this
        public static void Close()
        {
            // Nothing to do if the window was never created. Otherwise it stops collecting, saves
            // settings and hides the window, but keeps the instance for reuse.
            if (s_instance == null)
            {
                return;
            }
            s_instance.StopCollector();
            s_instance.WriteSettings();
            s_instance.Hide();
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            m_buttonClear = new Design.GalvoBex.Button();
            m_richTextBox = new RichTextBox();
            m_groupBoxSearchOptions = new GroupBox();
            m_pictureBoxSetSelDevIpAddress = new PictureBox();
            m_comboBoxRegExPattern = new ComboBox();
            m_labelRegExPattern = new Label();
            m_checkBoxStop = new CheckBox();
            m_buttonViewLogFile = new Design.GalvoBex.Button();
            m_buttonClearLogFile = new Design.GalvoBex.Button();
            m_groupBoxLive = new GroupBox();
            m_groupBoxLogFile = new GroupBox();
            m_checkBoxApplyFilter = new CheckBox();
            m_checkBoxWriteToFile = new CheckBox();
            m_groupBoxFind = new GroupBox();
            m_groupBoxFindDirection = new GroupBox();
            m_radioButtonFindDown = new RadioButton();
            m_radioButtonFindUp = new RadioButton();
            m_checkBoxFindMatchWholeWordOnly = new CheckBox();
            m_checkBoxFindMatchCase = new CheckBox();
            m_buttonFind = new Design.GalvoBex.Button();
            m_comboBoxFind = new ComboBox();
            m_labelFindKeyword = new Label();
            m_buttonOpenRcppLog = new Design.GalvoBex.Button();
            m_groupBoxRcppLog = new GroupBox();
            m_pictureBoxClearFilter = new PictureBox();
            m_groupBoxSearchOptions.SuspendLayout();
            ((ISupportInitialize)(m_pictureBoxSetSelDevIpAddress)).BeginInit();
            m_groupBoxLive.SuspendLayout();
            m_groupBoxLogFile.SuspendLayout();
            m_groupBoxFind.SuspendLayout();
            m_groupBoxFindDirection.SuspendLayout();
            m_groupBoxRcppLog.SuspendLayout();
            ((ISupportInitialize)(m_pictureBoxClearFilter)).BeginInit();
            SuspendLayout();
            // 
            // m_buttonClear
            // 
            m_buttonClear.FlatStyle = FlatStyle.System;
            m_buttonClear.Location = new System.Drawing.Point(72, 24);
            m_buttonClear.Name = "m_buttonClear";
            m_buttonClear.Size = new Size(80, 23);
            m_buttonClear.TabIndex = 1;
            m_buttonClear.Text = "Clear";
            m_buttonClear.Click += m_buttonClear_Click;
            // 
            // m_richTextBox
            // 
            m_richTextBox.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            m_richTextBox.BackColor = Color.White;
            m_richTextBox.DetectUrls = false;
            m_richTextBox.Font = new Font("Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            m_richTextBox.HideSelection = false;
            m_richTextBox.Location = new System.Drawing.Point(8, 72);
            m_richTextBox.Name = "m_richTextBox";
            m_richTextBox.ReadOnly = true;
            m_richTextBox.Size = new Size(728, 272);
            m_richTextBox.TabIndex = 3;
            m_richTextBox.Text = "";
            // 
            // m_groupBoxSearchOptions
            // 
            m_groupBoxSearchOptions.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            m_groupBoxSearchOptions.Controls.Add(m_pictureBoxClearFilter);
            m_groupBoxSearchOptions.Controls.Add(m_pictureBoxSetSelDevIpAddress);
            m_groupBoxSearchOptions.Controls.Add(m_comboBoxRegExPattern);
            m_groupBoxSearchOptions.Controls.Add(m_labelRegExPattern);
            m_groupBoxSearchOptions.FlatStyle = FlatStyle.System;
            m_groupBoxSearchOptions.Location = new System.Drawing.Point(8, 8);
            m_groupBoxSearchOptions.Name = "m_groupBoxSearchOptions";
            m_groupBoxSearchOptions.Size = new Size(728, 56);
            m_groupBoxSearchOptions.TabIndex = 4;
            m_groupBoxSearchOptions.TabStop = false;
            m_groupBoxSearchOptions.Text = "Filter";
            // 
            // m_pictureBoxSetSelDevIpAddress
            // 
            m_pictureBoxSetSelDevIpAddress.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            m_pictureBoxSetSelDevIpAddress.Location = new System.Drawing.Point(699, 25);
            m_pictureBoxSetSelDevIpAddress.Name = "m_pictureBoxSetSelDevIpAddress";
            m_pictureBoxSetSelDevIpAddress.Size = new Size(16, 16);
            m_pictureBoxSetSelDevIpAddress.TabIndex = 3;
            m_pictureBoxSetSelDevIpAddress.TabStop = false;
            m_pictureBoxSetSelDevIpAddress.Click += m_pictureBoxSetSelDevIpAddress_Click;
            // 
            // m_comboBoxRegExPattern
            // 
            m_comboBoxRegExPattern.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            m_comboBoxRegExPattern.Location = new System.Drawing.Point(176, 22);
            m_comboBoxRegExPattern.Name = "m_comboBoxRegExPattern";
            m_comboBoxRegExPattern.Size = new Size(490, 21);
            m_comboBoxRegExPattern.TabIndex = 2;
            m_comboBoxRegExPattern.SelectedIndexChanged += m_comboBoxRegExPattern_SelectedIndexChanged;
            m_comboBoxRegExPattern.TextUpdate += m_comboBoxRegExPattern_TextUpdate;
            m_comboBoxRegExPattern.KeyDown += m_comboBoxRegExPattern_KeyDown;
            // 
            // m_labelRegExPattern
            // 
            m_labelRegExPattern.Location = new System.Drawing.Point(8, 24);
            m_labelRegExPattern.Name = "m_labelRegExPattern";
            m_labelRegExPattern.Size = new Size(162, 23);
            m_labelRegExPattern.TabIndex = 1;
            m_labelRegExPattern.Text = "Match pattern (regex)";
            // 
            // m_checkBoxStop
            // 
            m_checkBoxStop.FlatStyle = FlatStyle.System;
            m_checkBoxStop.Location = new System.Drawing.Point(8, 20);
            m_checkBoxStop.Name = "m_checkBoxStop";
            m_checkBoxStop.Size = new Size(56, 24);
            m_checkBoxStop.TabIndex = 5;
            m_checkBoxStop.Text = "Stop";
            m_checkBoxStop.CheckedChanged += m_checkBoxStop_CheckedChanged;
            // 
            // m_buttonViewLogFile
            // 
            m_buttonViewLogFile.FlatStyle = FlatStyle.System;
            m_buttonViewLogFile.Location = new System.Drawing.Point(256, 24);
            m_buttonViewLogFile.Name = "m_buttonViewLogFile";
            m_buttonViewLogFile.Size = new Size(80, 23);
            m_buttonViewLogFile.TabIndex = 6;
            m_buttonViewLogFile.Text = "View...";
            m_buttonViewLogFile.Click += m_buttonViewLogFile_Click;
            // 
            // m_buttonClearLogFile
            // 
            m_buttonClearLogFile.FlatStyle = FlatStyle.System;
            m_buttonClearLogFile.Location = new System.Drawing.Point(168, 24);
            m_buttonClearLogFile.Name = "m_buttonClearLogFile";
            m_buttonClearLogFile.Size = new Size(80, 23);
            m_buttonClearLogFile.TabIndex = 7;
            m_buttonClearLogFile.Text = "Clear";
            m_buttonClearLogFile.Click += m_buttonClearLogFile_Click;
            // 
            // m_groupBoxLive
            // 
            m_groupBoxLive.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            m_groupBoxLive.Controls.Add(m_buttonClear);
            m_groupBoxLive.Controls.Add(m_checkBoxStop);
            m_groupBoxLive.FlatStyle = FlatStyle.System;
            m_groupBoxLive.Location = new System.Drawing.Point(8, 352);
            m_groupBoxLive.Name = "m_groupBoxLive";
            m_groupBoxLive.Size = new Size(160, 56);
            m_groupBoxLive.TabIndex = 8;
            m_groupBoxLive.TabStop = false;
            m_groupBoxLive.Text = "Live";
            // 
            // m_groupBoxLogFile
            // 
            m_groupBoxLogFile.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            m_groupBoxLogFile.Controls.Add(m_checkBoxApplyFilter);
            m_groupBoxLogFile.Controls.Add(m_checkBoxWriteToFile);
            m_groupBoxLogFile.Controls.Add(m_buttonViewLogFile);
            m_groupBoxLogFile.Controls.Add(m_buttonClearLogFile);
            m_groupBoxLogFile.FlatStyle = FlatStyle.System;
            m_groupBoxLogFile.Location = new System.Drawing.Point(176, 352);
            m_groupBoxLogFile.Name = "m_groupBoxLogFile";
            m_groupBoxLogFile.Size = new Size(344, 56);
            m_groupBoxLogFile.TabIndex = 9;
            m_groupBoxLogFile.TabStop = false;
            m_groupBoxLogFile.Text = "Log file";
            // 
            // m_checkBoxApplyFilter
            // 
            m_checkBoxApplyFilter.FlatStyle = FlatStyle.System;
            m_checkBoxApplyFilter.Location = new System.Drawing.Point(72, 24);
            m_checkBoxApplyFilter.Name = "m_checkBoxApplyFilter";
            m_checkBoxApplyFilter.Size = new Size(88, 24);
            m_checkBoxApplyFilter.TabIndex = 9;
            m_checkBoxApplyFilter.Text = "Apply filter";
            m_checkBoxApplyFilter.CheckedChanged += m_checkBoxApplyFilter_CheckedChanged;
            // 
            // m_checkBoxWriteToFile
            // 
            m_checkBoxWriteToFile.FlatStyle = FlatStyle.System;
            m_checkBoxWriteToFile.Location = new System.Drawing.Point(8, 24);
            m_checkBoxWriteToFile.Name = "m_checkBoxWriteToFile";
            m_checkBoxWriteToFile.Size = new Size(56, 24);
            m_checkBoxWriteToFile.TabIndex = 8;
            m_checkBoxWriteToFile.Text = "Write";
            m_checkBoxWriteToFile.CheckedChanged += m_checkBoxWriteToFile_CheckedChanged;
            // 
            // m_groupBoxFind
            // 
            m_groupBoxFind.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            m_groupBoxFind.Controls.Add(m_groupBoxFindDirection);
            m_groupBoxFind.Controls.Add(m_checkBoxFindMatchWholeWordOnly);
            m_groupBoxFind.Controls.Add(m_checkBoxFindMatchCase);
            m_groupBoxFind.Controls.Add(m_buttonFind);
            m_groupBoxFind.Controls.Add(m_comboBoxFind);
            m_groupBoxFind.Controls.Add(m_labelFindKeyword);
            m_groupBoxFind.FlatStyle = FlatStyle.System;
            m_groupBoxFind.Location = new System.Drawing.Point(8, 416);
            m_groupBoxFind.Name = "m_groupBoxFind";
            m_groupBoxFind.Size = new Size(728, 72);
            m_groupBoxFind.TabIndex = 12;
            m_groupBoxFind.TabStop = false;
            m_groupBoxFind.Text = "Find in results";
            // 
            // m_groupBoxFindDirection
            // 
            m_groupBoxFindDirection.Controls.Add(m_radioButtonFindDown);
            m_groupBoxFindDirection.Controls.Add(m_radioButtonFindUp);
            m_groupBoxFindDirection.FlatStyle = FlatStyle.System;
            m_groupBoxFindDirection.Location = new System.Drawing.Point(584, 16);
            m_groupBoxFindDirection.Name = "m_groupBoxFindDirection";
            m_groupBoxFindDirection.Size = new Size(136, 48);
            m_groupBoxFindDirection.TabIndex = 16;
            m_groupBoxFindDirection.TabStop = false;
            m_groupBoxFindDirection.Text = "Direction";
            // 
            // m_radioButtonFindDown
            // 
            m_radioButtonFindDown.Checked = true;
            m_radioButtonFindDown.FlatStyle = FlatStyle.System;
            m_radioButtonFindDown.Location = new System.Drawing.Point(72, 16);
            m_radioButtonFindDown.Name = "m_radioButtonFindDown";
            m_radioButtonFindDown.Size = new Size(56, 24);
            m_radioButtonFindDown.TabIndex = 1;
            m_radioButtonFindDown.TabStop = true;
            m_radioButtonFindDown.Text = "Down";
            // 
            // m_radioButtonFindUp
            // 
            m_radioButtonFindUp.FlatStyle = FlatStyle.System;
            m_radioButtonFindUp.Location = new System.Drawing.Point(8, 16);
            m_radioButtonFindUp.Name = "m_radioButtonFindUp";
            m_radioButtonFindUp.Size = new Size(48, 24);
            m_radioButtonFindUp.TabIndex = 0;
            m_radioButtonFindUp.Text = "Up";
            m_radioButtonFindUp.CheckedChanged += m_radioButtonFindUp_CheckedChanged;
            // 
            // m_checkBoxFindMatchWholeWordOnly
            // 
            m_checkBoxFindMatchWholeWordOnly.FlatStyle = FlatStyle.System;
            m_checkBoxFindMatchWholeWordOnly.Location = new System.Drawing.Point(408, 40);
            m_checkBoxFindMatchWholeWordOnly.Name = "m_checkBoxFindMatchWholeWordOnly";
            m_checkBoxFindMatchWholeWordOnly.Size = new Size(168, 24);
            m_checkBoxFindMatchWholeWordOnly.TabIndex = 15;
            m_checkBoxFindMatchWholeWordOnly.Text = "Match whole word only";
            // 
            // m_checkBoxFindMatchCase
            // 
            m_checkBoxFindMatchCase.FlatStyle = FlatStyle.System;
            m_checkBoxFindMatchCase.Location = new System.Drawing.Point(408, 16);
            m_checkBoxFindMatchCase.Name = "m_checkBoxFindMatchCase";
            m_checkBoxFindMatchCase.Size = new Size(120, 24);
            m_checkBoxFindMatchCase.TabIndex = 14;
            m_checkBoxFindMatchCase.Text = "Match case";
            // 
            // m_buttonFind
            // 
            m_buttonFind.FlatStyle = FlatStyle.System;
            m_buttonFind.Location = new System.Drawing.Point(320, 24);
            m_buttonFind.Name = "m_buttonFind";
            m_buttonFind.Size = new Size(75, 23);
            m_buttonFind.TabIndex = 13;
            m_buttonFind.Text = "Find";
            m_buttonFind.Click += m_buttonFind_Click;
            // 
            // m_comboBoxFind
            // 
            m_comboBoxFind.Location = new System.Drawing.Point(80, 24);
            m_comboBoxFind.Name = "m_comboBoxFind";
            m_comboBoxFind.Size = new Size(232, 21);
            m_comboBoxFind.TabIndex = 12;
            m_comboBoxFind.KeyDown += m_comboBoxFind_KeyDown;
            // 
            // m_labelFindKeyword
            // 
            m_labelFindKeyword.Location = new System.Drawing.Point(8, 24);
            m_labelFindKeyword.Name = "m_labelFindKeyword";
            m_labelFindKeyword.Size = new Size(64, 23);
            m_labelFindKeyword.TabIndex = 11;
            m_labelFindKeyword.Text = "Pattern";
            // 
            // m_buttonOpenRcppLog
            // 
            m_buttonOpenRcppLog.FlatAppearance.BorderSize = 0;
            m_buttonOpenRcppLog.FlatStyle = FlatStyle.Flat;
            m_buttonOpenRcppLog.Location = new System.Drawing.Point(27, 24);
            m_buttonOpenRcppLog.Name = "m_buttonOpenRcppLog";
            m_buttonOpenRcppLog.Size = new Size(17, 17);
            m_buttonOpenRcppLog.TabIndex = 13;
            m_buttonOpenRcppLog.UseVisualStyleBackColor = true;
            m_buttonOpenRcppLog.Click += m_buttonOpenRcppLog_Click;
            // 
            // m_groupBoxRcppLog
            // 
            m_groupBoxRcppLog.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            m_groupBoxRcppLog.Controls.Add(m_buttonOpenRcppLog);
            m_groupBoxRcppLog.Location = new System.Drawing.Point(526, 352);
            m_groupBoxRcppLog.Name = "m_groupBoxRcppLog";
            m_groupBoxRcppLog.Size = new Size(72, 56);
            m_groupBoxRcppLog.TabIndex = 14;
            m_groupBoxRcppLog.TabStop = false;
            m_groupBoxRcppLog.Text = "Rcpp log";
            // 
            // m_pictureBoxClearFilter
            // 
            m_pictureBoxClearFilter.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            m_pictureBoxClearFilter.Location = new System.Drawing.Point(677, 25);
            m_pictureBoxClearFilter.Name = "m_pictureBoxClearFilter";
            m_pictureBoxClearFilter.Size = new Size(16, 16);
            m_pictureBoxClearFilter.TabIndex = 4;
            m_pictureBoxClearFilter.TabStop = false;
            m_pictureBoxClearFilter.Click += m_pictureBoxClearFilter_Click;
            // 
            // LogViewer
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            ClientSize = new Size(744, 494);
            Controls.Add(m_groupBoxRcppLog);
            Controls.Add(m_groupBoxFind);
            Controls.Add(m_groupBoxLogFile);
            Controls.Add(m_groupBoxLive);
            Controls.Add(m_groupBoxSearchOptions);
            Controls.Add(m_richTextBox);
            MinimumSize = new Size(752, 528);
            Name = "LogViewer";
            Closing += LogViewer_Closing;
            m_groupBoxSearchOptions.ResumeLayout(false);
            ((ISupportInitialize)(m_pictureBoxSetSelDevIpAddress)).EndInit();
            m_groupBoxLive.ResumeLayout(false);
            m_groupBoxLogFile.ResumeLayout(false);
            m_groupBoxFind.ResumeLayout(false);
            m_groupBoxFindDirection.ResumeLayout(false);
            m_groupBoxRcppLog.ResumeLayout(false);
            ((ISupportInitialize)(m_pictureBoxClearFilter)).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// Hides Form.Show so that every display also restarts collection. On the first display,
        /// Load runs inside base.Show and restores the saved rectangle; the Top and Left values
        /// below are then applied on top of it.
        /// </summary>
        public new void Show()
        {
            base.Show();
            // Make sure, the window appears in front of others
            BringToFront();

            StartCollector();

            if (!m_initialized)
            {
                m_initialized = true;
                // Set dialog to last saved position
                int top = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/LogViewer/Top", 200);
                // A negative saved coordinate falls back to 200, so the window is not placed off
                // screen to the left or top.
                if (top < 0)
                {
                    top = 200;
                }
                Top = top;

                int left = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/LogViewer/Left", 200);
                if (left < 0)
                {
                    left = 200;
                }
                Left = left;
            }
        }

        // Read settings from application configuration
        private void ReadSettings()
        {
            // The saved current pattern goes first, followed by RegExPattern1 to RegExPattern10
            // without repeats of it. Example: saved "a" with entries "b" and "a" gives the list a,
            // b.
            m_initRegExPattern = true;

            m_checkBoxStop.Checked = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/LogViewer/StopLogging", false);

            string pattern = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/LogViewer/RegExPattern", "");
            if (pattern.Length > 0)
            {
                m_comboBoxRegExPattern.Items.Add(pattern);
            }
            string patern2 = "";
            for (int i = 1; i <= 10; i++)
            {
                patern2 = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/LogViewer/RegExPattern" + i, "");
                if (patern2.Length > 0 && pattern != patern2)
                {
                    m_comboBoxRegExPattern.Items.Add(patern2);
                }
            }
            // The current pattern is selected only when it is non-empty, because only then is it
            // the first item.
            if (m_comboBoxRegExPattern.Items.Count > 0 && !string.IsNullOrEmpty(pattern))
            {
                m_comboBoxRegExPattern.SelectedIndex = 0;
            }
            
            m_maxTextLength = Config.GetInt32Value(
                Config.ConfigFile.AppConfig,
                "/config/ConfigManager/LogViewer/MaxTextLength",
                50000);

            m_initRegExPattern = false;

            // The find history is loaded the same way, but its first item is always selected when
            // there is one.
            string findInResPattern = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/LogViewer/FindInResPattern", "");
            if (findInResPattern.Length > 0)
            {
                m_comboBoxFind.Items.Add(findInResPattern);
            }
            string findInResPattern2 = "";
            for (int i = 1; i <= 10; i++)
            {
                findInResPattern2 = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/LogViewer/FindInResPattern" + i, "");
                if (findInResPattern2.Length > 0 && findInResPattern != findInResPattern2)
                {
                    m_comboBoxFind.Items.Add(findInResPattern2);
                }
            }
            if (m_comboBoxFind.Items.Count > 0)
            {
                m_comboBoxFind.SelectedIndex = 0;
            }
        }

        // Write settings to application configuration
        public void WriteSettings()
        {
            // save last known dialog position and size
            if (WindowState == FormWindowState.Normal)
            {
                // The rectangle is saved only in the normal window state, so minimized or
                // maximized bounds do not replace the restored size.
                Config.SetDialogRect("/config/ConfigManager/LogViewer", this);
            }

            Config.SetBoolValue(
                Config.ConfigFile.AppConfig,
                "/config/ConfigManager/LogViewer/StopLogging",
                m_checkBoxStop.Checked);

            string pattern = m_comboBoxRegExPattern.Text;
            Config.SetValue(
                Config.ConfigFile.AppConfig,
                "/config/ConfigManager/LogViewer/RegExPattern",
                pattern);

            // Up to ten list entries other than the current text are stored as numbered keys, and
            // the remaining keys are blanked so stale entries disappear. Example: items a, b, c
            // with text "b" store 1=a and 2=c, and 3 to 10 become empty.
            string regEx = "";
            int cnt = 1;
            for (int i = 0; i < m_comboBoxRegExPattern.Items.Count; i++)
            {
                if (cnt > 10)
                {
                    break;
                }
                regEx = m_comboBoxRegExPattern.Items[i].ToString();
                if (pattern != regEx)
                {
                    Config.SetValue(
                        Config.ConfigFile.AppConfig,
                        "/config/ConfigManager/LogViewer/RegExPattern" + cnt.ToString(),
                        regEx);
                    cnt++;
                }
            }
            for (; cnt <= 10; cnt++)
            {
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/LogViewer/RegExPattern" + cnt.ToString(), "");
            }

            // The find history is saved in the same way as the filter history.
            string findInResPattern = m_comboBoxFind.Text;
            Config.SetValue(
                Config.ConfigFile.AppConfig,
                "/config/ConfigManager/LogViewer/FindInResPattern",
                findInResPattern);

            string findInResPotterns = "";
            cnt = 1;
            for (int i = 0; i < m_comboBoxFind.Items.Count; i++)
            {
                if (cnt > 10)
                {
                    break;
                }
                findInResPotterns = m_comboBoxFind.Items[i].ToString();
                if (findInResPattern != findInResPotterns)
                {
                    Config.SetValue(
                        Config.ConfigFile.AppConfig,
                        "/config/ConfigManager/LogViewer/FindInResPattern" + cnt.ToString(),
                        findInResPotterns);
                    cnt++;
                }
            }
            for (; cnt <= 10; cnt++)
            {
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/LogViewer/FindInResPattern" + cnt.ToString(), "");
            }
        }

        public void AppendMsg(string msg)
        {
            // Ignore messages if shutdown or if initiating
            if (m_shutdown || m_init)
            {
                return;
            }
            // A newline is added before each message, so every message starts on its own line in
            // the view.
            m_logTextCollector.AppendText("\n" + msg);
        }

        public void StartCollector()
        {
            // Device I/O logging is switched on even when Stop is checked; only the collector
            // itself stays idle.
            UpdateCmLogActive(true);
            if (m_checkBoxStop.Checked)
            {
                return;
            }
            m_logTextCollector.Start();
            m_enabled = true;
        }

        public void StopCollector()
        {
            m_logTextCollector.Stop();
            m_enabled = false;
        }

        /// <summary>
        /// Turns CmLog's device I/O logging on while the dialog is in use and off when the user
        /// closes it.
        /// </summary>
        private void UpdateCmLogActive(bool dialogActive)
        {
            CmLog.DeviceIoLoggingEnabled = dialogActive;
        }

        private void OpenRcppLog()
        {
            if (m_lastOpenRcppLogPath.Length == 0)
            {
                m_lastOpenRcppLogPath = Config.GetLogRcppPath(Config.App.ConfigManager);
            }
            OpenFileDialog openFileDialog = new OpenFileDialog();

            // The pattern "*.log*" also matches names that continue after ".log".
            openFileDialog.Filter = "Log files (*.log)|*.log*";
            openFileDialog.InitialDirectory = m_lastOpenRcppLogPath;
            DialogResult result = openFileDialog.ShowDialog();

            // FileName and the folder are read before the dialog is disposed, and the folder is
            // kept for the next open.
            string path = openFileDialog.FileName;
            m_lastOpenRcppLogPath = PathFileTools.GetPath(openFileDialog.FileName, true, true);
            openFileDialog.Dispose();
            if (result != DialogResult.OK)
            {
                return;
            }

            LogConverter.OpenRcppLog(path);
        }

        private delegate void AppendMsgDelegate(string msg);

        /// <summary>
        /// The collector event may arrive off the UI thread. BeginInvoke queues AppendMsgPriv on
        /// the UI thread without waiting, and it needs a window handle, so text received before the
        /// handle exists is dropped.
        /// </summary>
        private void AppendMsgInvoke(string msg)
        {
            // Ignore messages if shutdown or if initiating
            if (m_shutdown || m_init)
            {
                return;
            }
            if (!IsHandleCreated)
            {
                return;
            }
            AppendMsgDelegate appendMsgDelegate = AppendMsgPriv;
            BeginInvoke(appendMsgDelegate, new object[] { msg });
        }

        /// <summary>
        /// Runs on the UI thread, and checks m_shutdown again because the flag may have been set
        /// after the call was queued.
        /// </summary>
        private void AppendMsgPriv(string msg)
        {
            // Ignore messages if shutdown
            if (m_shutdown)
            {
                return;
            }

            // Limit amount of displayed text
            if (m_richTextBox.TextLength > m_maxTextLength)
            {
                // The whole text is cleared rather than trimmed. Example: with a limit of 50000
                // and 50010 characters shown, the box is emptied and holds only the new message.
                m_richTextBox.Clear();
            }

            // Append new text at the end
            m_richTextBox.AppendText(msg);
        }

        private void LogTextCollector_newText(string text)
        {
            AppendMsgInvoke(text);
        }

        private void m_comboBoxRegExPattern_KeyDown(object sender, KeyEventArgs e)
        {
            // On Enter, a new non-empty pattern is added at the top of the history. The filter
            // itself is applied by TextUpdate as the user types.
            if (e.KeyCode == Keys.Return)
            {
                if (m_comboBoxRegExPattern.Text.Length > 0)
                {
                    string pattern = m_comboBoxRegExPattern.Text;
                    string regEx = "";
                    bool patternAlreadyInList = false;
                    for (int i = 0; i < m_comboBoxRegExPattern.Items.Count; i++)
                    {
                        regEx = m_comboBoxRegExPattern.Items[i].ToString();
                        if (pattern == regEx)
                        {
                            patternAlreadyInList = true;
                            break;
                        }
                    }
                    if (!patternAlreadyInList)
                    {
                        // Inserting can shift the selected index, so SelectedIndexChanged is
                        // suppressed to keep the live filter as it is.
                        m_initRegExPattern = true;
                        m_comboBoxRegExPattern.Items.Insert(0, pattern);
                        m_initRegExPattern = false;
                    }
                }
            }
        }

        private void m_comboBoxRegExPattern_TextUpdate(object sender, EventArgs e)
        {
            m_logTextCollector.RegexFilter = m_comboBoxRegExPattern.Text;
            CmLog.MatchPattern = m_comboBoxRegExPattern.Text;
        }

        private void m_comboBoxRegExPattern_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_initRegExPattern)
            {
                return;
            }
            m_logTextCollector.RegexFilter = m_comboBoxRegExPattern.Text;
            CmLog.MatchPattern = m_comboBoxRegExPattern.Text;
        }

        private void m_buttonClear_Click(object sender, EventArgs e)
        {
            m_richTextBox.Clear();
        }

        private void m_buttonViewLogFile_Click(object sender, EventArgs e)
        {
            // Open log file if present
            try
            {
                // Opens the network log file with the program the shell associates with its type,
                // and reports a missing file or other failure in a message box.
                System.Diagnostics.Process.Start(CmLog.GetNetLogFilePath());
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show(
                    tr("Error loading log file:") + "\n" + ex.Message,
                    tr("Error"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private void m_buttonClearLogFile_Click(object sender, EventArgs e)
        {
            CmLog.ClearNetLogFile();
        }

        private void m_checkBoxWriteToFile_CheckedChanged(object sender, EventArgs e)
        {
            // Ignored during initialization or Load, when the checkbox is being synced from CmLog
            // rather than changed by the user.
            if (m_init)
            {
                return;
            }
            CmLog.WriteToNetLogFile = m_checkBoxWriteToFile.Checked;
        }

        private void m_checkBoxApplyFilter_CheckedChanged(object sender, EventArgs e)
        {
            if (m_init)
            {
                return;
            }
            CmLog.ApplyFilter = m_checkBoxApplyFilter.Checked;
        }

        private void m_buttonFind_Click(object sender, EventArgs e)
        {
            if (m_richTextBox.TextLength == 0)
            {
                return;
            }
            string searchKeyword = m_comboBoxFind.Text;
            // MatchCase is assigned rather than ORed, which gives the same result because opts is
            // still None at that point.
            RichTextBoxFinds opts = RichTextBoxFinds.None;
            if (m_checkBoxFindMatchCase.Checked)
            {
                opts = RichTextBoxFinds.MatchCase;
            }
            if (m_checkBoxFindMatchWholeWordOnly.Checked)
            {
                opts |= RichTextBoxFinds.WholeWord;
            }
            if (m_radioButtonFindUp.Checked)
            {
                opts |= RichTextBoxFinds.Reverse;
                // An Up search always starts from 0 and finds the last hit before m_searchEnd by
                // searching in reverse.
                m_searchStart = 0;
            }
            if (searchKeyword.Length > 0 && m_searchStart >= 0)
            {
                int retVal = -1;
                try
                {
                    // Example Down search in "abc abc" for "abc": the first Find returns 0 and
                    // start becomes 3, the next returns 4 and start becomes 7, and the third finds
                    // nothing, resets the window and shows the message.
                    retVal = m_richTextBox.Find(searchKeyword, m_searchStart, m_searchEnd, opts);
                }
                catch
                {
                    // search range invalid; restart over the whole text
                    m_searchStart = 0;
                    // A stored range can exceed the current text, for example after the box was
                    // cleared by the length limit.
                    m_searchEnd = -1;
                    retVal = m_richTextBox.Find(searchKeyword, m_searchStart, m_searchEnd, opts);
                }
                if (retVal >= 0)
                {
                    m_findIndexToText = retVal;
                }
                if (retVal >= 0)
                {
                    // text was found
                    if (m_radioButtonFindDown.Checked)
                    {
                        m_searchStart = retVal + searchKeyword.Length;
                    }
                    else
                    {
                        // For Up, the next reverse search ends at this hit. Example: in "abc abc",
                        // a hit at 4 limits the next search to 0 through 4, which finds 0.
                        m_searchEnd = retVal;
                    }
                }
                else
                {
                    m_searchStart = 0;
                    m_searchEnd = -1;
                    TopMostMessageBox.Show(
                        tr("Search string not found."),
                        tr("Find"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                }
            }
        }

        /// <summary>
        /// Raised when Up is either checked or unchecked, so it handles both directions. The window
        /// is rebuilt around the last hit so that switching direction continues from it instead of
        /// restarting.
        /// </summary>
        private void m_radioButtonFindUp_CheckedChanged(object sender, EventArgs e)
        {
            if (m_radioButtonFindDown.Checked)
            {
                m_searchStart = m_findIndexToText + 1;
                m_searchEnd = -1;
            }
            else
            {
                m_searchStart = 0;
                // With no earlier hit past index 0, the end is left unchanged.
                if (m_findIndexToText > 0)
                {
                    m_searchEnd = m_findIndexToText - 1;
                }
            }
        }

        private void m_comboBoxFind_KeyDown(object sender, KeyEventArgs e)
        {
            // On Enter, a new non-empty find pattern is added to the top of the history. The
            // search itself still requires the Find button.
            if (e.KeyCode == Keys.Return)
            {
                if (m_comboBoxFind.Text.Length == 0)
                {
                    return;
                }
                string findPattern = m_comboBoxFind.Text;
                string findPatternInList = "";
                bool patternAlreadyInList = false;
                for (int i = 0; i < m_comboBoxFind.Items.Count; i++)
                {
                    findPatternInList = m_comboBoxFind.Items[i].ToString();
                    if (findPattern == findPatternInList)
                    {
                        patternAlreadyInList = true;
                        break;
                    }
                }
                if (!patternAlreadyInList)
                {
                    m_comboBoxFind.Items.Insert(0, findPattern);
                }
            }
        }

        private void m_pictureBoxClearFilter_Click(object sender, EventArgs e)
        {
            // The handler is called directly so that the collector filter and CmLog.MatchPattern
            // follow the cleared text.
            m_comboBoxRegExPattern.Text = "";
            // update filter
            m_comboBoxRegExPattern_TextUpdate(null, null);
        }

        private void m_pictureBoxSetSelDevIpAddress_Click(object sender, EventArgs e)
        {
            // Nothing happens when no device is selected.
            IDevice selDevice = GlobalState.Instance.MainViewResource.GetSelectedDevice(
                GlobalState.Instance.MainViewResource.GetSelectedResource());
            if (selDevice == null)
            {
                return;
            }
            if (!m_comboBoxRegExPattern.Items.Contains(selDevice.URL.ID))
            {
                m_comboBoxRegExPattern.Items.Add(selDevice.URL.ID);
            }
            // The ID is in the list by now, so setting Text selects that item, and
            // SelectedIndexChanged applies it as the filter.
            m_comboBoxRegExPattern.Text = selDevice.URL.ID;
        }

        private void m_checkBoxStop_CheckedChanged(object sender, EventArgs e)
        {
            if (m_init)
            {
                return;
            }
            // The state of the Stop checkbox decides whether the collector runs, and changing it
            // takes effect immediately.
            if (m_checkBoxStop.Checked)
            {
                StopCollector();
            }
            else
            {
                StartCollector();
            }
        }

        private void m_buttonOpenRcppLog_Click(object sender, EventArgs e)
        {
            OpenRcppLog();
        }

        private void LogViewer_Load(object sender, EventArgs e)
        {
            // Guarded by m_init so the checkboxes, which mirror CmLog's current settings, do not
            // write back through their handlers. The fallback rectangle is used when nothing is
            // saved.
            m_init = true;
            Config.RestoreDialogRect(
                "/config/ConfigManager/LogViewer",
                this,
                new Rect(200, 200, 550, 350));

            m_checkBoxWriteToFile.Checked = CmLog.WriteToNetLogFile;
            m_checkBoxApplyFilter.Checked = CmLog.ApplyFilter;
            m_init = false;
        }

        /// <summary>
        /// Cancelling keeps the form alive for the Instance singleton. Close() here resolves to the
        /// static Close, which stops collecting, saves settings and hides the form; device I/O
        /// logging is also switched off.
        /// </summary>
        private void LogViewer_Closing(object sender, CancelEventArgs e)
        {
            // NO disposing
            e.Cancel = true;
            UpdateCmLogActive(false);
            // NO disposing, just hide it
            Close();
        }
    }
}
