/*
 * Loads a CSV file of device entries, previews it, and has the user map each column to a device
 * property before confirming. The Shown event and each separator change call LoadFile. LoadFile
 * resets all state, lets ParseFile read the header and data rows, then rebuilds the preview grid
 * with one mapping drop-down per column. Each drop-down change runs CheckSetHeaders, which
 * recolors columns, toggles the default protocol, user and password inputs, marks duplicate
 * mappings and leaves the final decision on OK to EnableButtonOK. Two lock flags keep the
 * selection changes made by code during a reload from re-entering those handlers.
 */
using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using System.IO;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Net;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class ParseCsvFileDialog : IxdalinDialog
    {
        #region Public properties

        /// <summary>
        /// Path handed to the constructor; every LoadFile call reopens and rereads this file.
        /// </summary>
        private string m_file;
        /// <summary>
        /// Parsed header row. LoadFile sets it to null before each parse, because ParseFile treats
        /// a null header as meaning the next non-empty line is the header.
        /// </summary>
        private CsvHeader m_csvHeader;
        /// <summary>
        /// Data rows from the last parse. It is the same list instance throughout; LoadFile clears
        /// and refills it in place.
        /// </summary>
        private List<CsvItem> m_csvItems = new List<CsvItem>();
        /// <summary>
        /// Mapping drop-downs in column order: index i belongs to CSV column i. GetHeaderIndex,
        /// CheckSetHeaders and the CsvHeader getter all depend on this order.
        /// </summary>
        private List<DropDownList> m_comboBoxHeaders = new List<DropDownList>();
        /// <summary>
        /// Reading this property copies each drop-down's current choice into the matching header
        /// item, so the returned header reflects the user's mapping and not only the parsed one.
        /// </summary>
        public CsvHeader CsvHeader
        {
            get 
            {
                for (int i = 0; i < m_comboBoxHeaders.Count; i++)
                {
                    var cbHeader = m_comboBoxHeaders[i];
                    // The bounds test skips any drop-down beyond the header's item count. After a
                    // failed load the drop-down list is empty, so the loop does nothing and the
                    // getter returns null.
                    if (cbHeader.SelectedItem != null && m_csvHeader.HeaderItems.Count > i)
                    {
                        CsvHeaderItem.CsvHeaderItemTypeEn type = (CsvHeaderItem.CsvHeaderItemTypeEn)(((Britetec.Controls.ComboBoxItem)cbHeader.SelectedItem).Tag);
                        m_csvHeader.HeaderItems[i].Type = type;
                    }
                }

                return m_csvHeader; 
            }
        }
        /// <summary>
        /// The list is cleared and refilled on every reload, so it holds only the rows of the last
        /// successful parse.
        /// </summary>
        public List<CsvItem> CsvItems { get { return m_csvItems; } }

        /// <summary>
        /// Returns the selected protocol's tag ("https", "http" or "rcpp"), or null when nothing is
        /// selected.
        /// </summary>
        public string DeviceProtocol
        {
            get
            {
                if (m_comboBoxProtocol.SelectedItem == null)
                    return null;

                return ((Britetec.Controls.ComboBoxItem)m_comboBoxProtocol.SelectedItem).Tag.ToString();
            }
        }

        #endregion

        /// <summary>
        /// Looks up UI text with the dialog name as the translation context.
        /// </summary>
        private string tr(string text)
        {
            return Britetec.Translator.Translate("ParseCsvFileDialog", text);
        }

        /// <summary>
        /// Starts true so the SelectedIndex assignment in the constructor does not trigger a load
        /// before the dialog is shown. LoadFile sets it again while it changes the selection
        /// itself.
        /// </summary>
        private bool m_lockComboBoxSeparator = true;
        /// <summary>
        /// Suppresses DropDownListHeader_SelectedValueChanged while LoadFile creates the drop-downs
        /// and preselects their items.
        /// </summary>
        private bool m_lockCBHeaderChangedEvent = true;

        public ParseCsvFileDialog(string file)
        {
            InitializeComponent();
            this.m_file = file;

            Title = tr("Parse CSV File");
            m_labelSeparator.Text = tr("Separator");
            m_labelProtocol.Text = tr("Protocol");
            m_labelProtocolInfo.Text = tr("If the connection string does not contain a protocol, the selected protocol will be used.");
            m_labelUser.Text = tr("User");
            m_labelUserInfo.Text = tr("If a user column is not mapped, the user specified here will be used for all devices.");
            m_labelPassword.Text = tr("Password");
            m_labelPasswordInfo.Text = tr("If a password column is not mapped, the password specified here will be used for all devices.");
            m_buttonOK.Text = tr("OK");
            m_buttonCancel.Text = tr("Cancel");
            m_labelHelp.Text = tr("Please map the CSV columns to the corresponding device properties.\nMandatory: Connection string or Protocol and IP address\nOptional: User, password");

            // The "auto" tag makes ParseFile detect the separator. The other tags are single
            // characters, which ParseFile uses through separator[0].
            m_comboBoxSeparator.Items.Add(new ComboBoxItem(tr("Auto"), "auto"));
            m_comboBoxSeparator.Items.Add(new ComboBoxItem(tr("Comma ','"), ","));
            m_comboBoxSeparator.Items.Add(new ComboBoxItem(tr("Dot '.'"), "."));
            m_comboBoxSeparator.Items.Add(new ComboBoxItem(tr("Semicolon ';'"), ";"));
            m_comboBoxSeparator.Items.Add(new ComboBoxItem(tr("Tab"), "\t"));
            m_comboBoxSeparator.SelectedIndex = 0;

            m_comboBoxProtocol.Items.Add(new ComboBoxItem("HTTPS", "https"));
            m_comboBoxProtocol.Items.Add(new ComboBoxItem("HTTP", "http"));
            m_comboBoxProtocol.Items.Add(new ComboBoxItem("RCP+", "rcpp"));
            // Preselects the protocol whose tag equals CMSecurity.DefaultProtocol. If no tag
            // matches, nothing is selected and DeviceProtocol returns null.
            m_comboBoxProtocol.SelectedItem = m_comboBoxProtocol.Items.Cast<ComboBoxItem>().FirstOrDefault(x => x.Tag.ToString() == CMSecurity.DefaultProtocol);

            m_textBoxPassword.PasswordChar = '●';

            // OK stays disabled until a load succeeds and EnableButtonOK accepts the mapping.
            m_buttonOK.Enabled = false;
        }

        /// <summary>
        /// Load the titles and the CSV file. 
        /// </summary>
        void LoadFile()
        {
            // All parse results and per-column drop-downs are discarded first, so a reload with
            // another separator starts from an empty state.
            m_csvHeader = null;
            m_csvItems.Clear();
            m_comboBoxHeaders.Clear();

            // The grid is emptied before parsing, so a failed parse leaves no stale preview
            // behind.
            foreach (System.Windows.Forms.Control c in m_tableLayoutPanel.Controls.Cast<System.Windows.Forms.Control>().ToList())
                c.Dispose();
            m_tableLayoutPanel.Controls.Clear();
            m_tableLayoutPanel.ColumnStyles.Clear();
            m_tableLayoutPanel.ColumnCount = 1;
            m_tableLayoutPanel.RowStyles.Clear();
            m_tableLayoutPanel.RowCount = 1;

            //Load items
            string separator = ((Britetec.Controls.ComboBoxItem)m_comboBoxSeparator.SelectedItem).Tag.ToString();
            string errorMsg;
            // ParseFile writes back the separator it actually used. For example, "auto" on a line
            // "a;b;c" comes back as ";".
            bool result = ParseFile(m_file, ref separator, ref m_csvHeader, m_csvItems, out errorMsg);
            // On failure the parse error is passed to EnableButtonOK, which disables OK and shows
            // the message in red.
            if (!result)
            {
                m_lockComboBoxSeparator = false;
                EnableButtonOK(errorMsg);
                return;
            }

            //Update UI
            if (result && m_csvItems.Count > 0)
            {
                // Layout is suspended while dozens of controls are added, and is resumed before
                // the drop-down checks run.
                this.SuspendLayout();

                // Both locks are set before the separator combo is switched to the detected
                // separator, for example from "Auto" to "Semicolon". Without them that switch
                // would call LoadFile again recursively.
                m_lockComboBoxSeparator = true;
                m_lockCBHeaderChangedEvent = true;

                //Separator
                m_comboBoxSeparator.SelectedItem = m_comboBoxSeparator.Items.Cast<ComboBoxItem>().FirstOrDefault(x => x.Tag.ToString() == separator);

                // ParseFile rejects any data row whose field count differs from the header's, so
                // both counts are equal here. The Max only guards the grid size.
                int colCount = m_csvItems.Count > 0 ? m_csvItems[0].Items.Count : 0;
                int columns = Math.Max(m_csvHeader.HeaderItems.Count, colCount);

                //Grid columns
                m_tableLayoutPanel.ColumnCount = columns;
                for (int col = 0; col < columns; col++)
                {
                    m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                }

                //Grid rows (max 10 rows, otherwise only '...' is displayed)
                int rows = 10 + 1; //10 rows + header
                // Row 0 holds the mapping drop-downs and rows 1 to 10 hold data. Row 10 is filled
                // with "..." labels when the file has more than 10 data rows.
                m_tableLayoutPanel.RowCount = rows;
                for (int row = 0; row < rows; row++)
                {
                    m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                }

                //Set table header
                int colIdx = 0;
                foreach (var headerItem in m_csvHeader.HeaderItems)
                {
                    var cbHeader = CreateDropDownListHeader(headerItem);
                    // Preselects the item whose tag equals the type CsvHeader.Parse assigned. If
                    // no item matches, the drop-down has no selection and every later check skips
                    // that column.
                    cbHeader.SelectedItem = cbHeader.Items.Cast<ComboBoxItem>().FirstOrDefault(x => (CsvHeaderItem.CsvHeaderItemTypeEn)x.Tag == headerItem.Type);
                    m_tableLayoutPanel.Controls.Add(cbHeader, colIdx, 0);
                    colIdx++;
                    if (colIdx >= columns) break;
                }

                //Set table items
                int rowIdx = 1;
                foreach (var csvItem in m_csvItems)
                {
                    // Data rows beyond the grid's row count are not shown, although all of them
                    // stay in m_csvItems.
                    if (rowIdx >= m_tableLayoutPanel.RowCount)
                        break;

                    colIdx = 0;

                    foreach (var item in csvItem.Items)
                    {
                        if (colIdx >= columns) break;

                        System.Windows.Forms.Label l = new System.Windows.Forms.Label();
                        // In the last grid row (rowIdx 10 when rows is 11), each cell shows "..."
                        // in place of its value when the file has more rows than the grid shows.
                        if (rowIdx + 1 == rows && m_csvItems.Count >= rows)
                        {
                            l.Text = "...";
                        }
                        else
                        {
                            l.Text = item;
                        }
                        l.AutoSize = true;
                        l.Anchor = AnchorStyles.Left;
                        m_tableLayoutPanel.Controls.Add(l, colIdx, rowIdx);

                        colIdx++;

                    }

                    rowIdx++;
                }

                this.ResumeLayout();

                // The locks are released only after the grid is complete, so the following
                // CheckSetHeaders call and later user changes are handled normally.
                m_lockComboBoxSeparator = false;
                m_lockCBHeaderChangedEvent = false;

                CheckSetHeaders();
            }
        }

        /// <summary>
        /// Builds the mapping drop-down for one column and registers it in m_comboBoxHeaders. Call
        /// order therefore decides the column index. Each item's tag is the header type that the
        /// checks read back.
        /// </summary>
        private DropDownList CreateDropDownListHeader(CsvHeaderItem headerItem)
        {
            DropDownList cbHeader = new DropDownList();
            cbHeader.Width = 200;
            cbHeader.Anchor = AnchorStyles.Left;
            cbHeader.Items.Add(new ComboBoxItem(tr("Connection string"), CsvHeaderItem.CsvHeaderItemTypeEn.ConnectionString));
            cbHeader.Items.Add(new ComboBoxItem(tr("Protocol"), CsvHeaderItem.CsvHeaderItemTypeEn.Protocol));
            cbHeader.Items.Add(new ComboBoxItem(tr("IP address"), CsvHeaderItem.CsvHeaderItemTypeEn.IpAddress));
            cbHeader.Items.Add(new ComboBoxItem(tr("User"), CsvHeaderItem.CsvHeaderItemTypeEn.User));
            cbHeader.Items.Add(new ComboBoxItem(tr("Password"), CsvHeaderItem.CsvHeaderItemTypeEn.Password));
            cbHeader.Items.Add(new ComboBoxItem(tr("Unknown"), CsvHeaderItem.CsvHeaderItemTypeEn.Unknown));

            // A column whose header text was not recognized gets an extra item labelled with its
            // original header text, so that title stays selectable and visible.
            if (headerItem.Type == CsvHeaderItem.CsvHeaderItemTypeEn.UserDefined)
            {
                cbHeader.Items.Add(new ComboBoxItem(headerItem.Value, CsvHeaderItem.CsvHeaderItemTypeEn.UserDefined));
            }
            // The handler is attached before LoadFile sets the initial selection;
            // m_lockCBHeaderChangedEvent keeps that first selection from running CheckSetHeaders.
            cbHeader.SelectedValueChanged += DropDownListHeader_SelectedValueChanged;

            m_comboBoxHeaders.Add(cbHeader);
            return cbHeader;
        }

        /// <summary>
        /// Returns the first column whose drop-down currently has the given type, or -1 if no
        /// column has it. When a type is mapped twice, the first column wins.
        /// </summary>
        private int GetHeaderIndex(CsvHeaderItem.CsvHeaderItemTypeEn type)
        {
            for (int i = 0; i < m_comboBoxHeaders.Count; i++)
            {
                var cbHeader = m_comboBoxHeaders[i];
                if (cbHeader.SelectedItem != null)
                {
                    CsvHeaderItem.CsvHeaderItemTypeEn headerType = (CsvHeaderItem.CsvHeaderItemTypeEn)(((Britetec.Controls.ComboBoxItem)cbHeader.SelectedItem).Tag);
                    if (headerType == type)
                        return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Reevaluates the whole mapping after any change. It collects an enabled flag per column
        /// and the set of mapped types, updates colors and the default-input controls, then checks
        /// for duplicates and finally calls EnableButtonOK.
        /// </summary>
        void CheckSetHeaders()
        {
            Dictionary<int, bool> dctHeader = new Dictionary<int, bool>();
            HashSet<CsvHeaderItem.CsvHeaderItemTypeEn> headers = new HashSet<CsvHeaderItem.CsvHeaderItemTypeEn>();

            for (int i = 0; i < m_comboBoxHeaders.Count; i++)
            {
                var cbHeader = m_comboBoxHeaders[i];
                if (cbHeader.SelectedItem != null)
                {
                    bool enabled = false;
                    CsvHeaderItem.CsvHeaderItemTypeEn headerType = (CsvHeaderItem.CsvHeaderItemTypeEn)(((Britetec.Controls.ComboBoxItem)cbHeader.SelectedItem).Tag);
                    switch (headerType)
                    {
                        // These types count as used columns and stay black in the preview. Unknown
                        // and UserDefined columns turn gray unless the branch below promotes them.
                        case CsvHeaderItem.CsvHeaderItemTypeEn.Site:
                        case CsvHeaderItem.CsvHeaderItemTypeEn.ConnectionString:
                        case CsvHeaderItem.CsvHeaderItemTypeEn.Protocol:
                        case CsvHeaderItem.CsvHeaderItemTypeEn.IpAddress:
                        case CsvHeaderItem.CsvHeaderItemTypeEn.User:
                        case CsvHeaderItem.CsvHeaderItemTypeEn.Password:
                            enabled = true;
                            break;
                        case CsvHeaderItem.CsvHeaderItemTypeEn.UserDefined:
                            // cbHeader.Text is the displayed header text, lowercased here. For
                            // example, "IP Address" becomes "ip address" and matches.
                            string headerVal = cbHeader.Text.ToLower();
                            if (headerVal == "ip" || headerVal == "ip address" || headerVal == "ip-address" || headerVal == "ipaddress")
                            {
                                // A column titled like an IP column counts as a connection string
                                // only if its first data row holds a valid URL. That call may also
                                // change the protocol controls.
                                if (CheckConnectionStringURL(i))
                                {
                                    ((Britetec.Controls.ComboBoxItem)cbHeader.SelectedItem).Tag = CsvHeaderItem.CsvHeaderItemTypeEn.ConnectionString;
                                    headerType = CsvHeaderItem.CsvHeaderItemTypeEn.ConnectionString;
                                    enabled = true;
                                }
                            }
                            break;
                    }

                    headers.Add(headerType);
                    dctHeader.Add(i, enabled);
                }
            }

            //Change color to gray in table
            foreach (var cur in dctHeader)
            {
                // Starts at row 1 so that only the data labels are recolored, not the drop-downs
                // in row 0.
                for (int j = 1; j < m_tableLayoutPanel.RowCount; j++)
                {
                    var c = m_tableLayoutPanel.GetControlFromPosition(cur.Key, j);
                    if (c != null)
                    {
                        c.ForeColor = cur.Value ? Color.Black : Color.Gray;
                    }
                }
            }

            //Enable / disable controls if connection string is set or not
            m_labelUser.Enabled = m_textBoxUser.Enabled = m_labelUserInfo.Visible = !headers.Contains(CsvHeaderItem.CsvHeaderItemTypeEn.User);
            m_labelPassword.Enabled = m_textBoxPassword.Enabled = m_labelPasswordInfo.Visible = !headers.Contains(CsvHeaderItem.CsvHeaderItemTypeEn.Password);
            // Without a connection string column the protocol comes from the Protocol column, so
            // the default-protocol selector is turned off. When such a column exists,
            // CheckConnectionStringURL enables or disables the selector from the URL.
            if (!headers.Contains(CsvHeaderItem.CsvHeaderItemTypeEn.ConnectionString))
            {
                m_labelProtocol.Enabled = m_comboBoxProtocol.Enabled = false;
                m_labelProtocolInfo.Visible = false;
            }

            string errorMsg;
            // The boolean result is not used; a non-empty message alone makes EnableButtonOK
            // disable OK.
            CheckHeaderSelectedDuplicate(out errorMsg);

            EnableButtonOK(errorMsg);
        }

        /// <summary>
        /// Counts how many columns map to each type, skipping Unknown and UserDefined. Every column
        /// whose type occurs more than once is marked with error status. For example, two columns
        /// set to "IP address" are both marked and the message is set. All other columns are reset
        /// to default status.
        /// </summary>
        bool CheckHeaderSelectedDuplicate(out string errorMsg)
        {
            errorMsg = string.Empty;
            //Check for duplicate/missing selections
            Dictionary<CsvHeaderItem.CsvHeaderItemTypeEn, int> counts = new Dictionary<CsvHeaderItem.CsvHeaderItemTypeEn, int>();
            for (int i = 0; i < m_comboBoxHeaders.Count; i++)
            {
                var cbHeader = m_comboBoxHeaders[i];
                if (cbHeader.SelectedItem != null)
                {
                    CsvHeaderItem.CsvHeaderItemTypeEn type = (CsvHeaderItem.CsvHeaderItemTypeEn)(((Britetec.Controls.ComboBoxItem)cbHeader.SelectedItem).Tag);
                    switch (type)
                    {
                        case CsvHeaderItem.CsvHeaderItemTypeEn.Unknown:
                        case CsvHeaderItem.CsvHeaderItemTypeEn.UserDefined:
                            continue;
                    }

                    if (counts.ContainsKey(type))
                    {
                        counts[type]++;
                    }
                    else
                    {
                        counts.Add(type, 1);
                    }
                }
            }

            for (int i = 0; i < m_comboBoxHeaders.Count; i++)
            {
                var cbHeader = m_comboBoxHeaders[i];
                if (cbHeader.SelectedItem != null)
                {
                    CsvHeaderItem.CsvHeaderItemTypeEn type = (CsvHeaderItem.CsvHeaderItemTypeEn)(((Britetec.Controls.ComboBoxItem)cbHeader.SelectedItem).Tag);
                    if (counts.ContainsKey(type) && counts[type] > 1)
                    {
                        cbHeader.Status = ControlStatus.Error;
                        errorMsg = tr("Duplicate header selections detected.");
                    }
                    else
                    {
                        cbHeader.Status = ControlStatus.Default;
                    }
                }
            }
            return string.IsNullOrEmpty(errorMsg);
        }

        /// <summary>
        /// Checks only the first data row's value in the column. An empty row list or a column
        /// index past that row's field count yields false.
        /// </summary>
        bool CheckConnectionStringURL(int column)
        {
            var item = m_csvItems.FirstOrDefault();

            if (item == null)
                return false;

            if (item.Items.Count <= column)
                return false;

            string url = item.Items[column];
            
            bool isconnectonString = NetUtil.IsValidURL(url);

            if (isconnectonString)
            {
                if (url.StartsWith("https") || url.StartsWith("http"))
                {
                    m_labelProtocol.Enabled = m_comboBoxProtocol.Enabled = false;
                    m_comboBoxProtocol.SelectedItem = m_comboBoxProtocol.Items.Cast<ComboBoxItem>().FirstOrDefault(x => url.StartsWith(x.Tag.ToString() + "://"));
                    m_labelProtocolInfo.Visible = false;
                }
                else
                {
                    m_labelProtocol.Enabled = m_comboBoxProtocol.Enabled = true;
                    m_labelProtocolInfo.Visible = true;
                }
            }

            return isconnectonString;
        }

        /// <summary>
        /// Same first-row check as CheckConnectionStringURL, but without changing any controls.
        /// </summary>
        bool CheckIpAddressURL(int column)
        {
            var item = m_csvItems.FirstOrDefault();

            if (item == null)
                return false;

            if (item.Items.Count <= column)
                return false;

            return NetUtil.IsValidURL(item.Items[column]);
        }

        bool CheckProtocol(int column)
        {
            var item = m_csvItems.FirstOrDefault();

            if (item == null)
                return false;

            if (item.Items.Count <= column)
                return false;

            string value = item.Items[column].Trim().ToLower();
            if (value.EndsWith("://"))
                value = value.Substring(0, value.Length - "://".Length);

            return value == "http" || value == "https" || value == "rcpp";
        }

        /// <summary>
        /// Decides whether OK is enabled and sets the status line. The order is: a passed error
        /// message, then a ConnectionString mapping, then the Protocol and IP address pair with
        /// their first-row checks.
        /// </summary>
        void EnableButtonOK(string errorMsg = null)
        {
            if (!string.IsNullOrEmpty(errorMsg))
            {
                m_buttonOK.Enabled = false;
                m_labelInfo.Text = errorMsg;
                m_labelInfo.ForeColor = Color.Red;
                return;
            }

            //Connection string
            int iConnectionString = GetHeaderIndex(CsvHeaderItem.CsvHeaderItemTypeEn.ConnectionString);
            // If a ConnectionString column exists, it alone decides the result; Protocol and IP
            // address mappings are not examined at all.
            if (iConnectionString >= 0)
            {
                if (!CheckConnectionStringURL(iConnectionString))
                {
                    m_buttonOK.Enabled = false;
                    m_labelInfo.Text = tr("The selected 'Connection string' column does not contain valid URLs. Please select another column.");
                    m_labelInfo.ForeColor = Color.Red;
                    return;
                }
                else
                {
                    m_buttonOK.Enabled = true;
                    m_labelInfo.Text = "";
                    m_labelInfo.ForeColor = Color.Black;
                    return;
                }
            }

            //Protocol and IP
            int iProtocol = GetHeaderIndex(CsvHeaderItem.CsvHeaderItemTypeEn.Protocol);
            int iIpAddress = GetHeaderIndex(CsvHeaderItem.CsvHeaderItemTypeEn.IpAddress);
            // Both columns are required together; mapping only one of them leaves OK disabled.
            if (iProtocol < 0 || iIpAddress < 0)
            {
                m_buttonOK.Enabled = false;
                m_labelInfo.Text = tr("Please map either one column to 'Connection string' or columns to 'Protocol' and 'IP address' to enable importing.");
                m_labelInfo.ForeColor = Color.Red;
                return;
            }

            //Check protocol column
            if (!CheckProtocol(iProtocol))
            {
                m_buttonOK.Enabled = false;
                m_labelInfo.Text = tr("The selected 'Protocol' column must contain 'http' or 'https'. Please select another column.");
                m_labelInfo.ForeColor = Color.Red;
                return;
            }

            //Check IP address column
            if (!CheckIpAddressURL(iIpAddress))
            {
                m_buttonOK.Enabled = false;
                m_labelInfo.Text = tr("The selected 'IP address' column does not contain valid IP addresses or URLs. Please select another column.");
                m_labelInfo.ForeColor = Color.Red;
                return;
            }

            m_buttonOK.Enabled = true;
            m_labelInfo.Text = "";
            m_labelInfo.ForeColor = Color.Black;
        }

        /// <summary>
        /// Reads the file line by line. The first non-empty trimmed line becomes the header, and
        /// every later non-empty line becomes a CsvItem with its file line number. Returns false
        /// with a translated message on an I/O or parse exception, on a row with the wrong field
        /// count, or when there is no header or no data row.
        /// </summary>
        bool ParseFile(string file, ref string separator, ref CsvHeader csvHeader, List<CsvItem> deviceItems, out string errorMsg)
        {
            errorMsg = string.Empty;
            try
            {
                using (StreamReader sr = File.OpenText(file))
                {
                    // Counts every physical line, including skipped blank lines, so error messages
                    // and CsvItem line numbers match the file.
                    int lineNr = 0;

                    char[] csvSeparators = new char[] { ',', '.', ';', '\t' };
                    // Only applies before the separator has been chosen; the header line always
                    // overwrites it.
                    char chSeparator = ';';
                    while (sr.Peek() >= 0)
                    {
                        string line = sr.ReadLine();
                        lineNr++;

                        if (line == null || line.Length == 0)
                        {
                            continue;
                        }

                        line = line.Trim();

                        if (line.Length == 0)
                        {
                            continue;
                        }

                        if (csvHeader == null)
                        {
                            //find separator

                            if (string.IsNullOrEmpty(separator) || separator == "auto")
                            {
                                //Auto detect separator
                                int count = 0;
                                // Chooses the character that splits the header line into the most
                                // parts; on a tie the earlier character in the array wins because
                                // the comparison is strict. For example, "a;b,c" splits into 2
                                // parts on both ',' and ';', so ',' is used. A line without any of
                                // these characters splits into 1 part everywhere, which also picks
                                // ','.
                                foreach (var cur in csvSeparators)
                                {
                                    int split = line.Split(cur).Length;
                                    if (split > count)
                                    {
                                        count = split;
                                        chSeparator = cur;
                                    }
                                }
                            }
                            else
                            {
                                chSeparator = separator[0];
                            }
                            // The separator is written back so LoadFile can show the detected
                            // separator in the combo box.
                            separator = chSeparator.ToString();
                            //find titles
                            csvHeader = CsvHeader.Parse(line, chSeparator);
                        }
                        else
                        {
                            //Load device items
                            string[] items = line.Split(chSeparator);
                            if (items != null)
                            {
                                if (items.Length != csvHeader.HeaderItems.Count)
                                {
                                    errorMsg = string.Format(tr("Error at line {0}: Invalid number of items or invalid delimiter."), lineNr);
                                    return false;
                                }
                                List<string> listItems = new List<string>();
                                foreach (var item in items)
                                {
                                    listItems.Add(item);
                                }

                                deviceItems.Add(new CsvItem(lineNr, listItems));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                errorMsg = tr("An error occurred parsing the file.");
                return false;
            }

            // A file with only a header row, or with no non-empty lines at all, is rejected.
            if (csvHeader == null || deviceItems.Count == 0)
            {
                errorMsg = tr("The CSV file does not contain valid data");
                return false;
            }

            return true;
        }

        #region GUI events

        /// <summary>
        /// The first load waits until the dialog is shown, so parse errors appear inside the
        /// visible dialog.
        /// </summary>
        private void Dialog_Shown(object sender, EventArgs e)
        {
            LoadFile();
        }

        /// <summary>
        /// Reparses the whole file with the newly chosen separator, unless LoadFile itself changed
        /// the selection.
        /// </summary>
        private void ComboBoxSeparator_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_lockComboBoxSeparator)
                return;

            LoadFile();
        }

        private void DropDownListHeader_SelectedValueChanged(object sender, EventArgs e)
        {
            if (m_lockCBHeaderChangedEvent)
                return;

            CheckSetHeaders();
        }

        /// <summary>
        /// Setting DialogResult closes the modal dialog. The caller then reads CsvHeader, CsvItems
        /// and DeviceProtocol.
        /// </summary>
        void ButtonOK_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        void ButtonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }
        #endregion

        #region Desigener code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_labelSeparator = new System.Windows.Forms.Label();
            this.m_comboBoxSeparator = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.DropDownList();
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_buttonOK = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.m_labelInfo = new System.Windows.Forms.Label();
            this.m_labelHelp = new System.Windows.Forms.Label();
            this.m_labelProtocol = new System.Windows.Forms.Label();
            this.m_comboBoxProtocol = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.DropDownList();
            this.m_labelUser = new System.Windows.Forms.Label();
            this.m_textBoxUser = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.TextBox();
            this.m_labelPassword = new System.Windows.Forms.Label();
            this.m_textBoxPassword = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.TextBox();
            this.m_labelProtocolInfo = new System.Windows.Forms.Label();
            this.m_labelUserInfo = new System.Windows.Forms.Label();
            this.m_labelPasswordInfo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_labelSeparator
            // 
            this.m_labelSeparator.AutoSize = true;
            this.m_labelSeparator.Location = new System.Drawing.Point(13, 58);
            this.m_labelSeparator.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.m_labelSeparator.Name = "m_labelSeparator";
            this.m_labelSeparator.Size = new System.Drawing.Size(61, 15);
            this.m_labelSeparator.TabIndex = 3;
            this.m_labelSeparator.Text = "Separator";
            // 
            // m_comboBoxSeparator
            // 
            this.m_comboBoxSeparator.CueText = null;
            this.m_comboBoxSeparator.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.m_comboBoxSeparator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboBoxSeparator.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_comboBoxSeparator.FormattingEnabled = true;
            this.m_comboBoxSeparator.Icon = "\uE147";
            this.m_comboBoxSeparator.ItemHeight = 30;
            this.m_comboBoxSeparator.Label = null;
            this.m_comboBoxSeparator.Location = new System.Drawing.Point(118, 46);
            this.m_comboBoxSeparator.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_comboBoxSeparator.Name = "m_comboBoxSeparator";
            this.m_comboBoxSeparator.ReadOnly = false;
            this.m_comboBoxSeparator.SendEventSelectedIndexChangedEnabled = true;
            this.m_comboBoxSeparator.Size = new System.Drawing.Size(139, 36);
            this.m_comboBoxSeparator.Status = Britetec.VidosLite.ConfigManager.Design.GalvoBex.ControlStatus.Default;
            this.m_comboBoxSeparator.StatusMessage = null;
            this.m_comboBoxSeparator.TabIndex = 4;
            this.m_comboBoxSeparator.SelectedIndexChanged += new System.EventHandler(this.ComboBoxSeparator_SelectedIndexChanged);
            // 
            // m_tableLayoutPanel
            // 
            this.m_tableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tableLayoutPanel.AutoScroll = true;
            this.m_tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tableLayoutPanel.ColumnCount = 1;
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayoutPanel.Location = new System.Drawing.Point(16, 250);
            this.m_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            this.m_tableLayoutPanel.RowCount = 1;
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.Size = new System.Drawing.Size(895, 338);
            this.m_tableLayoutPanel.TabIndex = 9;
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.AdjustSize = false;
            this.m_buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonOK.DefaultChars = -1;
            this.m_buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonOK.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_buttonOK.Label = "OK";
            this.m_buttonOK.Location = new System.Drawing.Point(737, 606);
            this.m_buttonOK.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.ReadOnly = false;
            this.m_buttonOK.Size = new System.Drawing.Size(88, 27);
            this.m_buttonOK.TabIndex = 4;
            this.m_buttonOK.Text = "OK";
            this.m_buttonOK.UseVisualStyleBackColor = false;
            this.m_buttonOK.Click += new System.EventHandler(this.ButtonOK_Click);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.AdjustSize = false;
            this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonCancel.DefaultChars = -1;
            this.m_buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonCancel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_buttonCancel.Label = "Cancel";
            this.m_buttonCancel.Location = new System.Drawing.Point(832, 606);
            this.m_buttonCancel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.ReadOnly = false;
            this.m_buttonCancel.Size = new System.Drawing.Size(88, 27);
            this.m_buttonCancel.TabIndex = 5;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = false;
            this.m_buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // m_labelInfo
            // 
            this.m_labelInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_labelInfo.AutoSize = true;
            this.m_labelInfo.Location = new System.Drawing.Point(13, 612);
            this.m_labelInfo.Name = "m_labelInfo";
            this.m_labelInfo.Size = new System.Drawing.Size(0, 15);
            this.m_labelInfo.TabIndex = 10;
            // 
            // m_labelHelp
            // 
            this.m_labelHelp.AutoSize = true;
            this.m_labelHelp.Location = new System.Drawing.Point(294, 49);
            this.m_labelHelp.Name = "m_labelHelp";
            this.m_labelHelp.Size = new System.Drawing.Size(0, 15);
            this.m_labelHelp.TabIndex = 11;
            // 
            // m_labelProtocol
            // 
            this.m_labelProtocol.AutoSize = true;
            this.m_labelProtocol.Location = new System.Drawing.Point(13, 111);
            this.m_labelProtocol.Name = "m_labelProtocol";
            this.m_labelProtocol.Size = new System.Drawing.Size(52, 15);
            this.m_labelProtocol.TabIndex = 12;
            this.m_labelProtocol.Text = "Protocol";
            // 
            // m_comboBoxProtocol
            // 
            this.m_comboBoxProtocol.CueText = null;
            this.m_comboBoxProtocol.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.m_comboBoxProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboBoxProtocol.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_comboBoxProtocol.FormattingEnabled = true;
            this.m_comboBoxProtocol.Icon = "\uE147";
            this.m_comboBoxProtocol.ItemHeight = 30;
            this.m_comboBoxProtocol.Label = null;
            this.m_comboBoxProtocol.Location = new System.Drawing.Point(118, 99);
            this.m_comboBoxProtocol.Name = "m_comboBoxProtocol";
            this.m_comboBoxProtocol.ReadOnly = false;
            this.m_comboBoxProtocol.SendEventSelectedIndexChangedEnabled = true;
            this.m_comboBoxProtocol.Size = new System.Drawing.Size(139, 36);
            this.m_comboBoxProtocol.Status = Britetec.VidosLite.ConfigManager.Design.GalvoBex.ControlStatus.Default;
            this.m_comboBoxProtocol.StatusMessage = null;
            this.m_comboBoxProtocol.TabIndex = 13;
            // 
            // m_labelUser
            // 
            this.m_labelUser.AutoSize = true;
            this.m_labelUser.Location = new System.Drawing.Point(13, 170);
            this.m_labelUser.Name = "m_labelUser";
            this.m_labelUser.Size = new System.Drawing.Size(34, 15);
            this.m_labelUser.TabIndex = 14;
            this.m_labelUser.Text = "User";
            // 
            // m_textBoxUser
            // 
            this.m_textBoxUser.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_textBoxUser.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_textBoxUser.Label = null;
            this.m_textBoxUser.Location = new System.Drawing.Point(118, 155);
            this.m_textBoxUser.MinLength = 0;
            this.m_textBoxUser.Name = "m_textBoxUser";
            this.m_textBoxUser.Size = new System.Drawing.Size(139, 30);
            this.m_textBoxUser.TabIndex = 15;
            this.m_textBoxUser.Trim = false;
            this.m_textBoxUser.Watermark = null;
            this.m_textBoxUser.WordWrap = false;
            // 
            // m_labelPassword
            // 
            this.m_labelPassword.AutoSize = true;
            this.m_labelPassword.Location = new System.Drawing.Point(13, 214);
            this.m_labelPassword.Name = "m_labelPassword";
            this.m_labelPassword.Size = new System.Drawing.Size(63, 15);
            this.m_labelPassword.TabIndex = 16;
            this.m_labelPassword.Text = "Password";
            // 
            // m_textBoxPassword
            // 
            this.m_textBoxPassword.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_textBoxPassword.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_textBoxPassword.Label = null;
            this.m_textBoxPassword.Location = new System.Drawing.Point(118, 199);
            this.m_textBoxPassword.MinLength = 0;
            this.m_textBoxPassword.Name = "m_textBoxPassword";
            this.m_textBoxPassword.Size = new System.Drawing.Size(139, 30);
            this.m_textBoxPassword.TabIndex = 17;
            this.m_textBoxPassword.Trim = false;
            this.m_textBoxPassword.Watermark = null;
            this.m_textBoxPassword.WordWrap = false;
            // 
            // m_labelProtocolInfo
            // 
            this.m_labelProtocolInfo.AutoSize = true;
            this.m_labelProtocolInfo.Location = new System.Drawing.Point(294, 111);
            this.m_labelProtocolInfo.Name = "m_labelProtocolInfo";
            this.m_labelProtocolInfo.Size = new System.Drawing.Size(75, 15);
            this.m_labelProtocolInfo.TabIndex = 18;
            this.m_labelProtocolInfo.Text = "Protocol info";
            // 
            // m_labelUserInfo
            // 
            this.m_labelUserInfo.AutoSize = true;
            this.m_labelUserInfo.Location = new System.Drawing.Point(294, 170);
            this.m_labelUserInfo.Name = "m_labelUserInfo";
            this.m_labelUserInfo.Size = new System.Drawing.Size(57, 15);
            this.m_labelUserInfo.TabIndex = 19;
            this.m_labelUserInfo.Text = "User info";
            // 
            // m_labelPasswordInfo
            // 
            this.m_labelPasswordInfo.AutoSize = true;
            this.m_labelPasswordInfo.Location = new System.Drawing.Point(294, 214);
            this.m_labelPasswordInfo.Name = "m_labelPasswordInfo";
            this.m_labelPasswordInfo.Size = new System.Drawing.Size(86, 15);
            this.m_labelPasswordInfo.TabIndex = 20;
            this.m_labelPasswordInfo.Text = "Password info";
            // 
            // ParseCsvFileDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(933, 646);
            this.Controls.Add(this.m_labelPasswordInfo);
            this.Controls.Add(this.m_labelUserInfo);
            this.Controls.Add(this.m_labelProtocolInfo);
            this.Controls.Add(this.m_textBoxPassword);
            this.Controls.Add(this.m_labelPassword);
            this.Controls.Add(this.m_textBoxUser);
            this.Controls.Add(this.m_labelUser);
            this.Controls.Add(this.m_comboBoxProtocol);
            this.Controls.Add(this.m_labelProtocol);
            this.Controls.Add(this.m_labelHelp);
            this.Controls.Add(this.m_labelInfo);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOK);
            this.Controls.Add(this.m_tableLayoutPanel);
            this.Controls.Add(this.m_comboBoxSeparator);
            this.Controls.Add(this.m_labelSeparator);
            this.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this.Name = "ParseCsvFileDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Open CSV File";
            this.Shown += new System.EventHandler(this.Dialog_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label m_labelSeparator;
        private Britetec.VidosLite.ConfigManager.Design.GalvoBex.DropDownList m_comboBoxSeparator;
        /// <summary>
        /// LoadFile clears and rebuilds this grid's columns, rows and styles on every load, so the
        /// designer's row styles only apply until the first load.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanel;
        private Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button m_buttonOK;
        private Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button m_buttonCancel;
        private System.Windows.Forms.Label m_labelInfo;
        private System.Windows.Forms.Label m_labelHelp;
        private System.Windows.Forms.Label m_labelProtocol;
        private Britetec.VidosLite.ConfigManager.Design.GalvoBex.DropDownList m_comboBoxProtocol;
        private System.Windows.Forms.Label m_labelUser;
        private Britetec.VidosLite.ConfigManager.Design.GalvoBex.TextBox m_textBoxUser;
        private System.Windows.Forms.Label m_labelPassword;
        private Britetec.VidosLite.ConfigManager.Design.GalvoBex.TextBox m_textBoxPassword;
        private System.Windows.Forms.Label m_labelProtocolInfo;
        private System.Windows.Forms.Label m_labelUserInfo;
        private System.Windows.Forms.Label m_labelPasswordInfo;

        #endregion
    }
}
