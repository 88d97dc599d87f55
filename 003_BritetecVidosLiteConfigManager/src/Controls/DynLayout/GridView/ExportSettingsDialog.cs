/*
 * Shows a dialog that collects CSV import or export options: which devices, the file path,
 * character encoding, column delimiter and decimal separator. Callers construct it in import or
 * export mode and read the DeviceSelection, FileName, delimiter and Encoding properties after it
 * closes. In import mode the path button opens an existing file, detects its encoding from a
 * byte-order mark and guesses the column delimiter by counting candidate characters in the first
 * lines. In export mode it proposes a path under the default directory. OnDelimiterChanged keeps
 * the Create button disabled while both delimiters are equal or, on import, while the file does
 * not exist.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.GridView
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using Britetec.Controls;
    using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
    using Britetec.VidosLite.ConfigManager.DynLayout;
    using Britetec.VidosLite.ConfigManager.Icons;
    using Britetec.VidosLite.ConfigManager.LayoutManagement;

    public class ExportSettingsDialog : IxdalinForm
    {
        /// <summary>
        /// Target name without extension; ".csv" is appended for the default path and in the save
        /// dialog.
        /// </summary>
        private string m_defaultfFileName;
        private string m_defaultDirectory;
        private bool m_import;

        private static string tr(string text)
        {
            return Translator.Translate(nameof(ExportSettingsDialog), text);
        }

        public enum DeviceSelectionEn
        {
            Selected,
            All,
        }

        /// <summary>
        /// Pairs a shown name with the delimiter string; ToString supplies the combo box text. The
        /// static defaults are what the properties return when nothing usable is selected.
        /// </summary>
        class DelimiterVal
        {
            public string Delimiter;
            public string NameUI;
            public override string ToString() { return NameUI; }

            public DelimiterVal(string name, string del)
            {
                NameUI = name;
                Delimiter = del;
            }

            public static string defValueDelimiter = ",";
            public static string defDecPointDelimiter = ".";
        }

        class EncodingVal
        {
            public Encoding Encoding;
            public string NameUI;
            public override string ToString() { return NameUI; }

            public EncodingVal(string name, Encoding enc)
            {
                NameUI = name;
                Encoding = enc;
            }

            /// <summary>
            /// Fallback for the Encoding property when no EncodingVal is selected.
            /// </summary>
            public static Encoding Default = Encoding.UTF8;
        }

        /// <summary>
        /// Shared choice tables for the drop-down lists; index 0 of each is selected when the
        /// dialog opens.
        /// </summary>
        private static EncodingVal[] m_encodings = new EncodingVal[] {
                new EncodingVal(Encoding.Default.EncodingName, Encoding.Default),
                new EncodingVal("UTF-8", Encoding.UTF8),
                new EncodingVal("ASCII", Encoding.ASCII),
                new EncodingVal("Unicode", Encoding.Unicode),
            };

        private static DelimiterVal[] m_decimalPointDelimiters = new DelimiterVal[] {
                new DelimiterVal(string.Format(tr("Default")+" (\"{0}\")", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator),
                new DelimiterVal(tr("Comma")+" (\",\")", ","),
                new DelimiterVal(tr("Dot")+" (\".\")", "."),
            };

        /// <summary>
        /// Column delimiter candidates, in the order whose index GetDelimiterIndex returns. The
        /// first entry uses the culture's list separator, which can repeat a later entry, e.g. ","
        /// in a culture whose list separator is a comma.
        /// </summary>
        private static DelimiterVal[] m_columnsDelimiters = new DelimiterVal[] {
                new DelimiterVal(string.Format(tr("Default")+" (\"{0}\")", CultureInfo.CurrentCulture.TextInfo.ListSeparator), CultureInfo.CurrentCulture.TextInfo.ListSeparator),
                new DelimiterVal(tr("Comma")+" (\",\")", ","),
                new DelimiterVal(tr("Semicolon")+" (\";\")", ";"),
                new DelimiterVal(tr("Tab")+" (\"    \")", "\t"),
            };

        /// <summary>
        /// The Tag of each device item holds its DeviceSelectionEn value, set in the constructor.
        /// </summary>
        public DeviceSelectionEn DeviceSelection { get { return (DeviceSelectionEn)(m_deviceSelection.SelectedItem as ComboBoxItem).Tag; } }
        public string FileName { get { return m_path.Text; } }

        /// <summary>
        /// Falls back to "," here and to "." for the decimal separator when no DelimiterVal is
        /// selected.
        /// </summary>
        public string ColumnDelimiter { get {
                if (m_delimiter.SelectedItem == null || !(m_delimiter.SelectedItem is DelimiterVal))
                    return DelimiterVal.defValueDelimiter;
                return (m_delimiter.SelectedItem as DelimiterVal).Delimiter;
            } }
        public string DecimalPointDelimiter { get {
                if (m_delimiterDec.SelectedItem == null || !(m_delimiterDec.SelectedItem is DelimiterVal))
                    return DelimiterVal.defDecPointDelimiter;
                return (m_delimiterDec.SelectedItem as DelimiterVal).Delimiter; } }
        public Encoding Encoding { get {
                if (m_encoding.SelectedItem == null || !(m_encoding.SelectedItem is EncodingVal))
                    return EncodingVal.Default;
                return (m_encoding.SelectedItem as EncodingVal).Encoding; } }

        public ExportSettingsDialog(string targetName, string defaultLocation, bool import = false)
        {
            m_import = import;
            InitializeComponent();

            this.Icon = IconManager.CmIcon;
            BackColor = ColorScheme.DialogBackgroundColor;
            TopMost = true;

            // InitializeComponent has already set ClientSize, so the current size becomes the
            // minimum.
            MinimumSize = Size;
            Text = import ? tr("CSV Import settings") : tr("CSV Export settings");
            m_buttonCreate.Text = import ? tr("Import") : tr("Export");

            // Cancel sits one REM from the right edge and half a REM above the bottom; Create sits
            // one REM to its left at the same height.
            m_buttonCancel.Location = new Point(ClientSize.Width
                - (m_buttonCancel.Width + WinUtil.REM_1),
                ClientSize.Height
                - (m_buttonCancel.Height + WinUtil.REM_0_5));
            m_buttonCreate.Location = new Point(m_buttonCancel.Left
                - (m_buttonCreate.Width + WinUtil.REM_1),
                ClientSize.Height
                - (m_buttonCreate.Height + WinUtil.REM_0_5));

            // The buttons are added directly to the form, outside the flow panel, and brought to
            // front so the panel cannot cover them.
            Controls.Add(m_buttonCreate);
            Controls.Add(m_buttonCancel);

            m_defaultfFileName = targetName;
            m_defaultDirectory = defaultLocation;

            m_buttonCancel.BringToFront();
            m_buttonCreate.BringToFront();

            m_deviceSelection.Items.Add(new ComboBoxItem(tr("Selected devices"), DeviceSelectionEn.Selected));
            m_deviceSelection.Items.Add(new ComboBoxItem(tr("All devices"), DeviceSelectionEn.All));

            m_deviceSelection.SelectedIndex = 0;

            m_path.openClicked += M_path_openClicked;

            m_encoding.Margin = new Padding(0, WinUtil.REM_1, 0, 0);

            // These handlers are attached before the lists are filled, so the SelectedIndex
            // assignments below already run OnDelimiterChanged. It returns early while the column
            // list has no selection and performs its first real check when the column delimiter
            // gets its initial selection.
            m_delimiter.SelectedIndexChanged += OnDelimiterChanged;
            m_delimiterDec.SelectedIndexChanged += OnDelimiterChanged;

            foreach (var item in m_encodings)
                m_encoding.Items.Add(item);
            m_encoding.SelectedIndex = 0;


            foreach (var item in m_decimalPointDelimiters)
                m_delimiterDec.Items.Add(item);
            m_delimiterDec.SelectedIndex = 0;

            foreach (var item in m_columnsDelimiters)
                m_delimiter.Items.Add(item);
            m_delimiter.SelectedIndex = 0;

            // In import mode Create stays disabled until a file is picked; in export mode the path
            // starts as defaultLocation plus targetName and ".csv".
            if (import)
                m_buttonCreate.Enabled = false;
            else
                m_path.Text = Path.Combine(defaultLocation, m_defaultfFileName + ".csv");
        }

        /// <summary>
        /// Guesses the column delimiter by counting each candidate character outside quoted fields
        /// in the file's first 99 lines, read with the selected encoding. It returns the index with
        /// the highest count. Ties, and a file with no candidates, give the lowest index, so 0; a
        /// failure to open or read ends the scan and the counts so far decide.
        /// </summary>
        private int GetDelimiterIndex()
        {
            var counter = new int[m_columnsDelimiters.Length];
            int b = -1;
            var inQuotes = false;
            // prevChar is true at the start of a field (file start, after a line feed or a
            // delimiter), the only place where a quote opens a quoted field.
            var prevChar = true;
            try
            {
                using (var f = new FileStream(m_path.Text, FileMode.Open, FileAccess.Read))
                using (var r = new StreamReader(f, Encoding, true))
                {
                    int h = 1;
                    while (!r.EndOfStream && h < 100)
                    {
                        b = r.Read();
                        if (b == -1)
                            break;

                        switch (b)
                        {
                            // A line feed outside quotes ends a line and starts a new field;
                            // inside quotes it belongs to the value and does not count toward the
                            // line limit.
                            case '\n':
                                if (!inQuotes)
                                {
                                    ++h;
                                    prevChar = true;
                                    continue;
                                }
                                break;
                            case '"':
                                if (inQuotes)
                                {
                                    // A doubled quote inside a quoted field is an escaped quote,
                                    // so both are consumed and the field stays open.
                                    if (r.Peek() == (int)'"')
                                    {
                                        r.Read();
                                        break;
                                    }
                                    else inQuotes = false;
                                }
                                else if (prevChar)
                                {
                                    inQuotes = true;
                                }
                                break;
                            default:
                                if (!inQuotes)
                                {
                                    // FirstOrDefault credits a character to the first matching
                                    // entry, so when the culture's list separator is ";" every
                                    // semicolon counts for Default (index 0), not Semicolon.
                                    // Example: the line a;b;"x;y" gives Default two counts, and
                                    // the quoted one is skipped.
                                    var val = m_columnsDelimiters.FirstOrDefault(x => x.Delimiter[0] == b);
                                    if (val != null)
                                    {
                                        counter[Array.IndexOf(m_columnsDelimiters, val)]++;
                                        prevChar = true;
                                        continue;
                                    }
                                }
                                break;
                        }
                        prevChar = false;
                    }
                }
            }
            catch { }

            var max = 0;
            for (int i = 0; i < counter.Length; i++)
            {
                if (counter[i] > counter[max])
                    max = i;
            }
            return max;
        }

        /// <summary>
        /// Warns on both lists when the column delimiter and decimal separator are the same string,
        /// e.g. "," and ",", and disables Create; in import mode Create also requires an existing
        /// file.
        /// </summary>
        void OnDelimiterChanged(object sender, EventArgs e)
        {
            if (m_delimiter.SelectedItem == null || m_delimiterDec.SelectedItem == null)
                return;
            var ok = (m_delimiter.SelectedItem as DelimiterVal).Delimiter
                != (m_delimiterDec.SelectedItem as DelimiterVal).Delimiter;
            m_delimiter.StatusMessage = m_delimiterDec.StatusMessage = (ok) ? null : tr("Delimiter conflict");
            m_delimiter.Status = m_delimiterDec.Status = (ok) ? ControlStatus.Default : ControlStatus.Warning;
            if (m_import)
                ok &= !string.IsNullOrEmpty(m_path.Text) && File.Exists(m_path.Text);
            m_buttonCreate.Enabled = ok;
        }

        void M_path_openClicked(object sender, EventArgs e)
        {
            if (m_import)
            {
                // CheckFileExists is off, so any typed name is accepted here and its existence is
                // checked right after.
                using (OpenFileDialog fd = new OpenFileDialog())
                {
                    fd.Filter = "CSV (*.csv)|*.csv";
                    fd.FilterIndex = 1;
                    fd.CheckFileExists = false;
                    fd.InitialDirectory = m_defaultDirectory;
                    if (fd.ShowDialog() == DialogResult.OK)
                    {
                        m_path.Text = fd.FileName;
                    }
                    else
                        return;
                    m_buttonCreate.Enabled = File.Exists(fd.FileName);
                    if (m_buttonCreate.Enabled)
                    {
                        try
                        {
                            // A private clone is passed so that a reference change after reading
                            // shows the reader switched encoding because of a byte-order mark,
                            // including a UTF-8 mark.
                            var enc = (Encoding)Encoding.UTF8.Clone();
                            using (var sr = new StreamReader(fd.FileName, enc, true))
                            {
                                // StreamReader looks for the byte-order mark only on its first
                                // read, so CurrentEncoding reflects the file only after this Peek.
                                sr.Peek(); // you need this!
                                var detectedEncoding = sr.CurrentEncoding;
                                if (!ReferenceEquals(detectedEncoding, enc))
                                {
                                    // Selects the list entry equal to the detected encoding,
                                    // adding a new entry if none matches; without a mark the
                                    // encoding selection stays as it was.
                                    var existing = -1;
                                    for (int i = 0; i < m_encoding.Items.Count && existing < 0; i++)
                                    {
                                        var val = m_encoding.Items[i] as EncodingVal;
                                        if (val != null && val.Encoding.Equals(detectedEncoding))
                                            existing = i;
                                    }
                                    if (existing < 0)
                                    {
                                        m_encoding.Items.Add(new EncodingVal(
                                            detectedEncoding.EncodingName, detectedEncoding));
                                        existing = m_encoding.Items.Count - 1;
                                    }
                                    m_encoding.SelectedIndex = existing;
                                }
                            }
                        }
                        catch { }
                        // Runs after the encoding is chosen because GetDelimiterIndex reads the
                        // file with the Encoding property. OnDelimiterChanged is called explicitly
                        // because assigning an unchanged index raises no change event.
                        m_delimiter.SelectedIndex = GetDelimiterIndex();
                        OnDelimiterChanged(m_delimiter, EventArgs.Empty);
                    }
                }
            }
            else
            {
                // The save dialog updates the path only on OK; cancelling keeps the previous path.
                using (SaveFileDialog fd = new SaveFileDialog())
                {
                    fd.FileName = m_defaultfFileName + ".csv";
                    fd.Filter = "CSV (*.csv)|*.csv";
                    fd.FilterIndex = 1;
                    fd.CheckFileExists = false;
                    fd.InitialDirectory = m_defaultDirectory;
                    if (fd.ShowDialog() == DialogResult.OK)
                    {
                        m_path.Text = fd.FileName;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls with a width of 60 times the path box font size. Buttons are a
        /// quarter of that width minus one REM, and the client area is that width plus two REM wide
        /// and 7 × 3.5 REM high. The caption and Create text set here are replaced in the
        /// constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_panel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_deviceSelection = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.DropDownList((Attributes)null, true);
            this.m_path = new OpenFileTextBox();
            this.m_encoding = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.DropDownList((Attributes)null, true);
            this.m_delimiter = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.DropDownList((Attributes)null, true);
            this.m_buttonCreate = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.m_delimiterDec = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.DropDownList((Attributes)null, true);
            this.m_panel.SuspendLayout();
            this.SuspendLayout();

            int width = (int)(m_path.Font.Size * 60);

            // 
            // m_tableLayoutPanel
            // 
            this.m_panel.Name = "m_tableLayoutPanel";
            this.m_panel.FlowDirection = FlowDirection.TopDown;
            this.m_panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_panel.AutoSize = true;
            this.m_panel.Location = new System.Drawing.Point(0, 0);
            this.m_panel.Margin = new System.Windows.Forms.Padding(0);
            this.m_panel.Padding = new System.Windows.Forms.Padding(WinUtil.REM_1);
            this.m_panel.TabIndex = 2;
            this.m_panel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.m_panel.Location = new Point();
            // 
            // m_deviceSelection
            // 
            this.m_deviceSelection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_deviceSelection.Name = "m_deviceSelection";
            this.m_deviceSelection.Width = width;
            this.m_deviceSelection.TabIndex = 3;
            this.m_deviceSelection.Label = tr("Device Selection");
            this.m_deviceSelection.Padding = new System.Windows.Forms.Padding(0);
            this.m_deviceSelection.Margin = new System.Windows.Forms.Padding(0);
            // 
            // m_path
            // 
            this.m_path.Name = "m_path";
            this.m_path.Width = width;
            this.m_path.TabIndex = 4;
            this.m_path.Label = tr("CSV file path");
            this.m_path.Padding = new System.Windows.Forms.Padding(0);
            this.m_path.Margin = new System.Windows.Forms.Padding(0);

            // 
            // m_encoding
            // 
            this.m_encoding.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_encoding.Name = "m_encoding";
            this.m_encoding.Width = width;
            this.m_encoding.TabIndex = 5;
            this.m_encoding.Label = tr("Character encoding");
            this.m_encoding.Padding = new System.Windows.Forms.Padding(0);
            this.m_encoding.Margin = new System.Windows.Forms.Padding(0);
            // 
            // m_delimiter
            // 
            this.m_delimiter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_delimiter.Name = "m_delimiter";
            this.m_delimiter.Width = width;
            this.m_delimiter.TabIndex = 6;
            this.m_delimiter.Label = tr("CSV columns delimiter");
            this.m_delimiter.Padding = new System.Windows.Forms.Padding(0);
            this.m_delimiter.Margin = new System.Windows.Forms.Padding(0);
            // 
            // m_delimiterDec
            // 
            this.m_delimiterDec.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_delimiterDec.Name = "m_decimalDelimiter";
            this.m_delimiterDec.Width = width;
            this.m_delimiterDec.TabIndex = 7;
            this.m_delimiterDec.Label = tr("Decimal separator");
            this.m_delimiterDec.Padding = new System.Windows.Forms.Padding(0);
            this.m_delimiterDec.Margin = new System.Windows.Forms.Padding(0);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Width = ((int)(width / 4)) - WinUtil.REM_1;
            this.m_buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_buttonCancel.TabIndex = 1;
            this.m_buttonCancel.Text = tr("Cancel");
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // m_buttonCreate
            // 
            this.m_buttonCreate.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_buttonCreate.Name = "m_buttonCreate";
            this.m_buttonCreate.Width = ((int)(width / 4)) - WinUtil.REM_1;
            this.m_buttonCreate.TabIndex = 2;
            this.m_buttonCreate.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_buttonCreate.Text = tr("Export");
            this.m_buttonCancel.TabIndex = 0;
            this.m_buttonCreate.UseVisualStyleBackColor = true;
            // 
            // ExportSettingsDialog
            // 
            this.m_panel.Controls.Add(this.m_deviceSelection);
            this.m_panel.Controls.Add(this.m_path);
            this.m_panel.Controls.Add(this.m_encoding);
            this.m_panel.Controls.Add(this.m_delimiter);
            this.m_panel.Controls.Add(this.m_delimiterDec);
            this.AutoScaleMode = AutoScaleMode.None;
            this.CancelButton = this.m_buttonCancel;
            this.ClientSize = new System.Drawing.Size(width + WinUtil.REM_2, WinUtil.REM_3_5 * 7);
            this.Controls.Add(this.m_panel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Padding = new System.Windows.Forms.Padding(0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportSettingsDialog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "CSV Export Settings";
            this.m_panel.ResumeLayout(false);
            this.m_panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private IContainer components;
        private FlowLayoutPanel m_panel;
        private DropDownList m_deviceSelection;
        private OpenFileTextBox m_path;
        private DropDownList m_encoding;
        private DropDownList m_delimiter;
        private DropDownList m_delimiterDec;
        private Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button m_buttonCreate;
        private Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button m_buttonCancel;
    }
}
