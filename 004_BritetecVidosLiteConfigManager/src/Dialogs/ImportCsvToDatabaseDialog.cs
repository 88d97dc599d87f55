/*
 * Imports CSV rows as devices into the root system configuration. Browsing runs ParseCsvFileDialog
 * and keeps its header, rows and protocol. OK starts an async import on the UI thread: rows become
 * CsvDevice objects, duplicate URLs abort the import, and devices already in the database are
 * skipped with a warning. Unreachable devices can then be filtered out. Device creators are then
 * started, either directly or after the database has been emptied. Completion callbacks post back
 * to the captured UI context, where counters drive the status line and closing. Closing sets a
 * flag, cancels the token and unhooks handlers, so late callbacks do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Class for import datas into database
    /// </summary>
    public class ImportCsvToDatabaseDialog : Form
    {
        #region translation
        /// <summary>
        /// Looks up text under the "ImportCsvToDatabaseDialog" translation context; every
        /// user-visible string of the dialog passes through here.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("ImportCsvToDatabaseDialog", text);
        }
        #endregion

        #region private members
        /// <summary>
        /// Header, rows and protocol from the last accepted parse; they are reset each time a new
        /// file is chosen.
        /// </summary>
        CsvHeader m_csvHeader;
        List<CsvItem> m_csvItems = new List<CsvItem>();
        string m_deviceProtocol = "";
        /// <summary>
        /// Number of devices handed to creators; the import is finished once succeeded plus failed
        /// reaches this value.
        /// </summary>
        int m_addDeviceCount = 0;
        int m_addDeviceSucceeded = 0;
        int m_addDeviceFailed = 0;
        // don't read it from systemConfig so that it's not necessary to 
        // read the whole configuration - we may have really large configurations
        List<CsvDevice> m_csvDevices = new List<CsvDevice>();

        /// <summary>
        /// Read by the completion callbacks before they post to the UI context. It is set only by
        /// CancelImport and never reset.
        /// </summary>
        volatile bool m_formClosing;
        /// <summary>
        /// Never reset, so one dialog instance runs at most one import.
        /// </summary>
        bool m_importStarted;
        /// <summary>
        /// Candidates that FilterDevicesAsync dropped; shown in the warnings and appended to every
        /// status line.
        /// </summary>
        int m_unreachableDeviceCount;
        /// <summary>
        /// Non-null only while Start awaits PrepareImportAsync, so CancelImport can cancel the
        /// running preparation.
        /// </summary>
        CancellationTokenSource m_importCancellation;
        /// <summary>
        /// Captured in Start; every completion callback posts its work here.
        /// </summary>
        SynchronizationContext m_uiContext;
        List<SCAddRemoveItems> m_scAddRemoveItems = new List<SCAddRemoveItems>();
        #endregion

        #region Constructor and Dispose
        /// <summary>
        /// Constructor of the class
        /// </summary>
        public ImportCsvToDatabaseDialog()
        {
            InitializeComponent();

            this.Icon = IconManager.CmIcon;

            this.BackColor = ColorScheme.DialogBackgroundColor;
        }

        #endregion

        /// <summary>
        /// Snapshots the checkbox states, header, a copy of the row list and the protocol before
        /// the first await. A later Browse cannot change the running import, because it replaces
        /// rather than edits the list. The inputs are disabled, but Cancel stays usable so the user
        /// can close the dialog.
        /// </summary>
        internal async Task Start()
        {
            if (m_importStarted || m_formClosing || this.IsDisposed)
                return;

            m_importStarted = true;
            bool clearDatabase = m_checkBoxClearDatabase.Checked;
            bool onlineOnly = m_checkBoxAddOnlineDevicesOnly.Checked;
            CsvHeader csvHeader = m_csvHeader;
            List<CsvItem> csvItems = new List<CsvItem>(m_csvItems);
            string deviceProtocol = m_deviceProtocol;

            m_buttonOK.Enabled = false;
            m_buttonSelectSourceFile.Enabled = false;
            m_textBoxSourceFile.Enabled = false;
            m_checkBoxClearDatabase.Enabled = false;
            m_checkBoxAddOnlineDevicesOnly.Enabled = false;
            // Falls back to a new WindowsForms context when none is current, so the callbacks
            // always have a UI target.
            m_uiContext = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();

            // The source lives only as long as the preparation. Creators started by
            // WriteDevicesToDatabase outlive it and are tracked through events, not the token.
            using (CancellationTokenSource cancellation = new CancellationTokenSource())
            {
                m_importCancellation = cancellation;
                try
                {
                    await PrepareImportAsync(
                        csvHeader,
                        csvItems,
                        deviceProtocol,
                        clearDatabase,
                        onlineOnly,
                        cancellation.Token);
                }
                finally
                {
                    // Clearing the field keeps CancelImport from cancelling a source after it has
                    // been disposed.
                    m_importCancellation = null;
                }
            }
        }

        /// <summary>
        /// Validates all rows first, then filters, reports, initializes the creators and starts
        /// writing. Nothing reaches the database unless every row is free of duplicate URLs.
        /// </summary>
        async Task PrepareImportAsync(
            CsvHeader csvHeader,
            List<CsvItem> csvItems,
            string deviceProtocol,
            bool clearDatabase,
            bool onlineOnly,
            CancellationToken cancellationToken)
        {
            StringCollection warningList = new StringCollection();
            StringCollection errorList = new StringCollection();
            ISystemConfig systemConfig = GetSystemConfig();
            // Maps each URL string to the line it first appeared on, so a duplicate message can
            // name both lines.
            Dictionary<string, int> urls = new Dictionary<string, int>();
            List<CsvDevice> candidates = new List<CsvDevice>();
            int processed = 0;

            foreach (CsvItem csvItem in csvItems)
            {
                // Yields every 128 rows so the message loop can process input such as a close.
                // With 300 rows it yields after rows 128 and 256.
                if (++processed % 128 == 0)
                    await Task.Yield();

                cancellationToken.ThrowIfCancellationRequested();
                CsvDevice device = CsvDevice.Create(csvHeader, csvItem, deviceProtocol);
                cancellationToken.ThrowIfCancellationRequested();
                // A row that yields no device ends the import by closing the dialog; FormClosing
                // then runs CancelImport.
                if (device == null)
                {
                    Close();
                    return;
                }

                if (urls.ContainsKey(device.URL.URL))
                {
                    errorList.Add(string.Format(
                        tr("Multiple appearance of device with URL {0} (csv file: lines {1} and {2})"),
                        device.URL,
                        urls[device.URL.URL],
                        csvItem.LineNumber));
                    continue;
                }

                urls.Add(device.URL.URL, csvItem.LineNumber);
                // When the database is to be emptied, existing entries do not matter, so every row
                // becomes a candidate. Otherwise a device found by URL ID is skipped with a
                // warning.
                if (!clearDatabase && systemConfig.GetDeviceByUrlID(device.URL.ID) != null)
                {
                    warningList.Add(string.Format(
                        tr("Device with URL {0} is already in the database (csv file: line {1})."),
                        device.URL,
                        csvItem.LineNumber));
                }
                else
                {
                    candidates.Add(device);
                }
            }

            // The error list is modal; afterwards the dialog closes without writing anything.
            if (errorList.Count > 0)
            {
                ShowImportMessages(errorList, true);
                // The user may already have closed the dialog while the message list was open, so
                // Close is not called twice.
                if (!m_formClosing)
                    Close();

                return;
            }

            if (onlineOnly)
                m_toolStripStatusLabel.Text = tr("Checking device reachability...");

            List<CsvDevice> onlineDevices = await FilterDevicesAsync(candidates, onlineOnly, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            // For example, 10 candidates with 7 returned gives 3, which appears in the warnings
            // and the status line.
            m_unreachableDeviceCount = candidates.Count - onlineDevices.Count;
            if (m_unreachableDeviceCount > 0)
                warningList.Add(GetSkippedSummary());

            if (warningList.Count > 0)
                ShowImportMessages(warningList, false);

            cancellationToken.ThrowIfCancellationRequested();
            // Replaces the device list so CancelImport unhooks exactly the devices that get
            // creators.
            m_csvDevices = onlineDevices;
            m_addDeviceCount = onlineDevices.Count;

            PrintStatus();
            // With nothing to add, the status shows zero counts and the dialog stays open with a
            // Close button.
            if (m_addDeviceCount == 0)
            {
                m_buttonCancel.Text = tr("Close");
                return;
            }

            processed = 0;
            // Every creator is initialized and hooked before any creator is started, so each
            // completion gets counted by DeviceCreatorFinishedInvoke.
            foreach (CsvDevice device in m_csvDevices)
            {
                if (++processed % 128 == 0)
                    await Task.Yield();

                cancellationToken.ThrowIfCancellationRequested();
                InitializeDeviceCreator(device, onlineOnly);
                device.deviceCreatorFinished += DeviceCreatorFinishedInvoke;
            }

            cancellationToken.ThrowIfCancellationRequested();
            // On the clearing path, writing starts later from ElementsRemoved, once the removal
            // has reported success.
            if (clearDatabase)
                ClearDatabase(systemConfig);
            else
                WriteDevicesToDatabase(systemConfig);
        }

        /// <summary>
        /// This and the other internal virtual members let a subclass replace the configuration,
        /// filtering, creator setup, message display and database steps. ElementsRemoved reads
        /// RootSystemConfig directly instead of calling this.
        /// </summary>
        internal virtual ISystemConfig GetSystemConfig()
        {
            return SystemConfigCollection.RootSystemConfig;
        }

        internal virtual Task<List<CsvDevice>> FilterDevicesAsync(
            List<CsvDevice> devices, bool onlineOnly, CancellationToken cancellationToken)
        {
            return CsvDeviceReachability.FilterAsync(devices, onlineOnly, cancellationToken);
        }

        internal virtual void InitializeDeviceCreator(CsvDevice device, bool connectToDevice)
        {
            device.InitDeviceCreator(connectToDevice);
        }

        #region Clear / write devices
        internal virtual void ClearDatabase(ISystemConfig systemConfig)
        {
            if (m_formClosing)
                return;

            m_toolStripStatusLabel.Text += $", {tr("Removing all devices...")}";

            // Targets "/system/devices" and also sets "/system/deviceGroups" with a null value.
            // Start runs asynchronously, and onElementsRemoved receives the result.
            SCAddRemoveItems scArc = new SCAddRemoveItems(onElementsRemoved, systemConfig, configPath: "/system/devices");
            scArc.Set(configPath: "/system/deviceGroups", configValue: null);

            CmLog.Log(LoggingType.Info, $"ImportCsvToDatabaseDialog: Remove all devices. Database \"{systemConfig.ID}\"");
            scArc.Start();
        }

        /// <summary>
        /// Modal over this dialog, so PrepareImportAsync waits here until the list is dismissed.
        /// The errors flag chooses the titles.
        /// </summary>
        internal virtual void ShowImportMessages(StringCollection messages, bool errors)
        {
            using (MsgListDialog msgListDialog = new MsgListDialog(
                errors ? tr("List of errors:") : tr("List of warnings:"),
                "",
                messages,
                errors ? tr("Error") : tr("Warning"),
                MessageBoxButtons.OK))
            {
                msgListDialog.ShowDialog(this);
            }
        }

        private string GetSkippedSummary()
        {
            return string.Format(tr("Offline devices skipped: {0}"), m_unreachableDeviceCount);
        }

        /// <summary>
        /// Remaining is count minus succeeded minus failed; for example, 20 to add with 12 added
        /// and 3 failed shows 5 remaining. The label is overwritten, which drops suffixes such as
        /// "Removing all devices...".
        /// </summary>
        private void PrintStatus()
        {
            m_toolStripStatusLabel.Text =
                string.Format(
                    tr("Devices added: {0}, adding failed: {1}, remaining to add: {2}"),
                    m_addDeviceSucceeded,
                    m_addDeviceFailed,
                    m_addDeviceCount - m_addDeviceSucceeded - m_addDeviceFailed);

            if (m_unreachableDeviceCount > 0)
            {
                m_toolStripStatusLabel.Text += $", {GetSkippedSummary()}";
            }
        }

        /// <summary>
        /// Called after every reported completion. If all succeeded, the dialog closes; if any
        /// failed, it stays open showing "Finished" and a Close button so the counts can be read.
        /// </summary>
        private void CheckAddStatus()
        {
            PrintStatus();
            if (m_addDeviceSucceeded + m_addDeviceFailed == m_addDeviceCount)
            {
                if (m_addDeviceSucceeded == m_addDeviceCount)
                {
                    Close();
                    return;
                }

                m_toolStripStatusLabel.Text += $", {tr("Finished")}";
                m_buttonCancel.Text = tr("Close");
            }
        }

        /// <summary>
        /// Reads the current database through CsvDeviceGroupConverter where the store has device
        /// groups, then copies each device's Group (group ID, else folder path) onto its creator and
        /// starts it. The conversion must come first because the loop uses the groups.
        /// </summary>
        internal virtual void WriteDevicesToDatabase(ISystemConfig systemConfig)
        {
            if (m_formClosing)
                return;

            // now we need to read the present database; a store without device groups keeps the folder path
            if (systemConfig.SupportDeviceGroups)
            {
                CsvDeviceGroupConverter cdgc = new CsvDeviceGroupConverter(systemConfig, m_csvDevices);
                cdgc.ConvertDbToDeviceGroups();
            }
            foreach (CsvDevice device in m_csvDevices)
            {
                // Stops starting further creators once the dialog is closing; creators already
                // started keep running.
                if (m_formClosing)
                    return;

                device.DeviceCreator.Group = device.Group;
                device.DeviceCreator.Start();
            }
        }

        /// <summary>
        /// Counters and controls are touched only in the posted DeviceCreatorFinished, which runs
        /// on the UI context.
        /// </summary>
        void DeviceCreatorFinishedInvoke(bool succeeded)
        {
            if (m_formClosing)
                return;

            m_uiContext.Post(_ => DeviceCreatorFinished(succeeded), null);
        }

        /// <summary>
        /// Checks the flag again because the dialog may close between the post and its execution.
        /// </summary>
        private void DeviceCreatorFinished(bool succeeded)
        {
            if (m_formClosing)
                return;

            if (succeeded)
            {
                ++m_addDeviceSucceeded;
            }
            else
            {
                ++m_addDeviceFailed;
            }

            CheckAddStatus();
        }

        private void onElementsRemoved(object source, bool success)
        {
            // Only SCAddRemoveItems sources are handled; the handler unsubscribes itself, so each
            // removal is processed once.
            if (!(source is SCAddRemoveItems scArc))
                return;

            scArc.onDone -= onElementsRemoved;
            m_uiContext.Post(_ => ElementsRemoved(scArc, success), null);
        }

        /// <summary>
        /// Disposes the removal object on every path. On success it refetches the root
        /// configuration without sub-configurations, so the converter sees the emptied database,
        /// and then writes the devices. On failure it shows an error and writes nothing.
        /// </summary>
        private void ElementsRemoved(SCAddRemoveItems instance, bool success)
        {
            if (m_formClosing)
            {
                instance.Dispose();
                return;
            }

            PrintStatus();
            if (success)
            {
                ISystemConfig systemConfig = SystemConfigCollection.RootSystemConfig;
                systemConfig.FetchConfig(fetchSubConfigs: false);
                WriteDevicesToDatabase(systemConfig);
            }
            else
            {
                DisplayErrorRemovingDevices();
            }
            instance.Dispose();
        }

        private void DisplayErrorRemovingDevices()
        {
            m_toolStripStatusLabel.Text += $", {tr("Error removing devices")}";
            TopMostMessageBox.Show(tr("An error occurred removing the devices."), tr("Error"),
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            m_buttonCancel.Text = tr("Close");
        }
        #endregion

        private void ImportCsvToDatabaseDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            CancelImport();
        }

        /// <summary>
        /// Runs from FormClosing and from Dispose and may run more than once. It cancels the
        /// preparation and unhooks completion handlers; creators already running are not stopped,
        /// and their reports are ignored.
        /// </summary>
        private void CancelImport()
        {
            m_formClosing = true;
            m_importCancellation?.Cancel();

            foreach (CsvDevice device in m_csvDevices)
            {
                device.deviceCreatorFinished -= DeviceCreatorFinishedInvoke;
            }
        }

        /// <summary>
        /// After an import has started, browsing does nothing.
        /// </summary>
        private void m_buttonSelectSourceFile_Click(object sender, EventArgs e)
        {
            if (m_importStarted || m_formClosing)
                return;

            var openFileDialog1 = new OpenFileDialog();

            openFileDialog1.Filter = $"CSV files (*.csv)|*.csv";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;
            if (openFileDialog1.ShowDialog() != DialogResult.OK)
                return;

            m_textBoxSourceFile.Text = openFileDialog1.FileName;

            if (m_textBoxSourceFile.Text == "") return;

            // Resets before parsing, so a cancelled parse leaves no stale data. Clearing the text
            // box then disables OK through TextChanged.
            m_csvHeader = null;
            m_csvItems.Clear();
            m_deviceProtocol = "";

            using (ParseCsvFileDialog parseCsvFileDialog = new ParseCsvFileDialog(m_textBoxSourceFile.Text))
            if (parseCsvFileDialog.ShowDialog() == DialogResult.OK)
            {
                m_csvHeader = parseCsvFileDialog.CsvHeader;
                m_csvItems = parseCsvFileDialog.CsvItems;
                m_deviceProtocol = parseCsvFileDialog.DeviceProtocol;
            }
            else
            {
                m_textBoxSourceFile.Text = "";
            }
        }

        /// <summary>
        /// Cancellation is swallowed only when it comes from closing the dialog. Any other
        /// exception, including cancellation while the form is open, is shown (an exception left
        /// to this async void handler would be lost).
        /// </summary>
        private async void m_buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
                await Start();
            }
            catch (OperationCanceledException) when (m_formClosing)
            {
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show(ex.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void m_textBoxSourceFile_TextChanged(object sender, EventArgs e)
        {
            // OK is enabled only before an import has started and while a file is chosen.
            m_buttonOK.Enabled = !m_importStarted && m_textBoxSourceFile.Text.Length > 0;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unhooks the handlers even when the form is disposed without a closing event.
                CancelImport();
            }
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
#pragma warning disable RCS1067
        private void InitializeComponent()
        {
            this.m_textBoxSourceFile = new System.Windows.Forms.TextBox();
            this.m_labelSourceFile = new System.Windows.Forms.Label();
            this.m_buttonSelectSourceFile = new Design.GalvoBex.Button();
            this.m_checkBoxClearDatabase = new System.Windows.Forms.CheckBox();
            this.m_buttonOK = new Design.GalvoBex.Button();
            this.m_buttonCancel = new Design.GalvoBex.Button();
            this.m_statusStrip = new System.Windows.Forms.StatusStrip();
            this.m_toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_checkBoxAddOnlineDevicesOnly = new System.Windows.Forms.CheckBox();
            this.m_statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_textBoxSourceFile
            // 
            this.m_textBoxSourceFile.Location = new System.Drawing.Point(15, 37);
            this.m_textBoxSourceFile.Name = "m_textBoxSourceFile";
            this.m_textBoxSourceFile.ReadOnly = true;
            this.m_textBoxSourceFile.Size = new System.Drawing.Size(473, 20);
            this.m_textBoxSourceFile.TabIndex = 0;
            this.m_textBoxSourceFile.TextChanged += new System.EventHandler(this.m_textBoxSourceFile_TextChanged);
            // 
            // m_labelSourceFile
            // 
            this.m_labelSourceFile.AutoSize = true;
            this.m_labelSourceFile.Location = new System.Drawing.Point(12, 19);
            this.m_labelSourceFile.Name = "m_labelSourceFile";
            this.m_labelSourceFile.Size = new System.Drawing.Size(165, 13);
            this.m_labelSourceFile.TabIndex = 1;
            this.m_labelSourceFile.Text = "Select the name of the source file";
            // 
            // m_buttonSelectSourceFile
            // 
            this.m_buttonSelectSourceFile.AdjustSize = false;
            this.m_buttonSelectSourceFile.DefaultChars = -1;
            this.m_buttonSelectSourceFile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonSelectSourceFile.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_buttonSelectSourceFile.Label = "Browse";
            this.m_buttonSelectSourceFile.Location = new System.Drawing.Point(505, 35);
            this.m_buttonSelectSourceFile.Name = "m_buttonSelectSourceFile";
            this.m_buttonSelectSourceFile.ReadOnly = false;
            this.m_buttonSelectSourceFile.Size = new System.Drawing.Size(75, 23);
            this.m_buttonSelectSourceFile.TabIndex = 2;
            this.m_buttonSelectSourceFile.Text = "Browse";
            this.m_buttonSelectSourceFile.UseVisualStyleBackColor = false;
            this.m_buttonSelectSourceFile.Click += new System.EventHandler(this.m_buttonSelectSourceFile_Click);
            // 
            // m_checkBoxClearDatabase
            // 
            this.m_checkBoxClearDatabase.AutoSize = true;
            this.m_checkBoxClearDatabase.Location = new System.Drawing.Point(15, 105);
            this.m_checkBoxClearDatabase.Name = "m_checkBoxClearDatabase";
            this.m_checkBoxClearDatabase.Size = new System.Drawing.Size(202, 17);
            this.m_checkBoxClearDatabase.TabIndex = 3;
            this.m_checkBoxClearDatabase.Text = "Empty current database before import";
            this.m_checkBoxClearDatabase.UseVisualStyleBackColor = true;
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.AdjustSize = false;
            this.m_buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonOK.DefaultChars = -1;
            this.m_buttonOK.Enabled = false;
            this.m_buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonOK.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_buttonOK.Label = "OK";
            this.m_buttonOK.Location = new System.Drawing.Point(422, 94);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.ReadOnly = false;
            this.m_buttonOK.Size = new System.Drawing.Size(75, 23);
            this.m_buttonOK.TabIndex = 4;
            this.m_buttonOK.Text = "OK";
            this.m_buttonOK.UseVisualStyleBackColor = false;
            this.m_buttonOK.Click += new System.EventHandler(this.m_buttonOK_Click);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.AdjustSize = false;
            this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonCancel.DefaultChars = -1;
            this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonCancel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_buttonCancel.Label = "Cancel";
            this.m_buttonCancel.Location = new System.Drawing.Point(503, 94);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.ReadOnly = false;
            this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.m_buttonCancel.TabIndex = 5;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = false;
            // 
            // m_statusStrip
            // 
            this.m_statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripStatusLabel});
            this.m_statusStrip.Location = new System.Drawing.Point(0, 129);
            this.m_statusStrip.Name = "m_statusStrip";
            this.m_statusStrip.Size = new System.Drawing.Size(588, 22);
            this.m_statusStrip.SizingGrip = false;
            this.m_statusStrip.TabIndex = 6;
            this.m_statusStrip.Text = "statusStrip1";
            // 
            // m_toolStripStatusLabel
            // 
            this.m_toolStripStatusLabel.Name = "m_toolStripStatusLabel";
            this.m_toolStripStatusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // m_checkBoxAddOnlineDevicesOnly
            // 
            this.m_checkBoxAddOnlineDevicesOnly.AutoSize = true;
            this.m_checkBoxAddOnlineDevicesOnly.Location = new System.Drawing.Point(15, 76);
            this.m_checkBoxAddOnlineDevicesOnly.Name = "m_checkBoxAddOnlineDevicesOnly";
            this.m_checkBoxAddOnlineDevicesOnly.Size = new System.Drawing.Size(138, 17);
            this.m_checkBoxAddOnlineDevicesOnly.TabIndex = 7;
            this.m_checkBoxAddOnlineDevicesOnly.Text = "Add online devices only";
            this.m_checkBoxAddOnlineDevicesOnly.UseVisualStyleBackColor = true;
            // 
            // ImportCsvToDatabaseDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(588, 151);
            this.Controls.Add(this.m_checkBoxAddOnlineDevicesOnly);
            this.Controls.Add(this.m_statusStrip);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOK);
            this.Controls.Add(this.m_checkBoxClearDatabase);
            this.Controls.Add(this.m_buttonSelectSourceFile);
            this.Controls.Add(this.m_labelSourceFile);
            this.Controls.Add(this.m_textBoxSourceFile);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportCsvToDatabaseDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Import Data";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImportCsvToDatabaseDialog_FormClosing);
            this.m_statusStrip.ResumeLayout(false);
            this.m_statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
#pragma warning restore RCS1067
        #endregion

        IContainer components;
        TextBox m_textBoxSourceFile;
        Label m_labelSourceFile;
        Design.GalvoBex.Button m_buttonSelectSourceFile;
        CheckBox m_checkBoxClearDatabase;
        Design.GalvoBex.Button m_buttonOK;
        Design.GalvoBex.Button m_buttonCancel;
        StatusStrip m_statusStrip;
        ToolStripStatusLabel m_toolStripStatusLabel;
        CheckBox m_checkBoxAddOnlineDevicesOnly;
    }

    /// <summary>
    /// CSV header class
    /// </summary>
    public class CsvHeader
    {
        /// <summary>
        /// Column descriptions in the order they appear in the header line.
        /// </summary>
        public List<CsvHeaderItem> HeaderItems
        {
            get { return m_headerItems; }
        }

        #region translation
        private static string tr(string text)
        {
            return Translator.Translate("CsvHeader", text);
        }
        #endregion

        #region private members
        List<CsvHeaderItem> m_headerItems = new List<CsvHeaderItem>();

        #endregion
        #region public functions
        /// <summary>
        /// Splits on the delimiter with no quote handling and creates one item per column, in
        /// order. Known names are matched after trimming and are case-sensitive.
        /// </summary>
        public static CsvHeader Parse(string val, char delimiter)
        {
            string[] delim = val.Split(delimiter);
            if (delim == null) return null;
            if (delim.Length == 0) return null;

            CsvHeader csvHeader = new CsvHeader();

            // Both Level and Site columns count toward the folder limit.
            int folderCount = 0;
            foreach (string s in delim)
            {
                switch (s.Trim())
                {
                    case "Level":
                        csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.Level));
                        ++folderCount;
                        break;
                    case "Site":
                        csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.Site));
                        ++folderCount;
                        break;
                    case "DeviceType":
                        csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.DeviceType));
                        break;
                    case "DeviceName":
                        csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.DeviceName));
                        break;
                    case "ConnectionString":
                        csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.ConnectionString));
                        break;
                    case "Protocol":
                        csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.Protocol));
                        break;
                    case "IpAddress":
                        csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.IpAddress));
                        break;
                    case "User":
                        csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.User));
                        break;
                    case "Password":
                        csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.Password));
                        break;
                    default:
                        if (s.StartsWith("Attribute("))
                        {
                            // Drops the 10-character "Attribute(" prefix and the last character,
                            // so "Attribute(Floor)" yields "Floor". The untrimmed column text is
                            // used.
                            csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.Attribute,
                                s.Substring(10, s.Length - 10 - 1)));
                        }
                        else
                        {
                            // Any other column name is kept as UserDefined with its trimmed name.
                            csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.UserDefined,
                                s.Trim()));
                        }
                        break;
                }
            }

            // For example, Level, Level, Site, Site, Level counts 5; an error box is shown and
            // null is returned.
            if (folderCount > 4)
            {
                TopMostMessageBox.Show(tr("Only up to 4 folders are allowed."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            return csvHeader;
        }

        #endregion
    }

    /// <summary>
    /// CSV header item class
    /// </summary>
    public class CsvHeaderItem
    {
        /// <summary>
        /// Unknown is 0, the enum default; Parse never produces it.
        /// </summary>
        public enum CsvHeaderItemTypeEn
        {
            Unknown = 0,
            Level,
            Site,
            Attribute,
            DeviceName,
            DeviceType,
            ConnectionString,
            Protocol,
            IpAddress,
            User,
            Password,
            UserDefined
        }

        public CsvHeaderItemTypeEn Type;
        /// <summary>
        /// Set only for Attribute and UserDefined columns; all other types keep the empty string.
        /// </summary>
        public string Value = "";

        public CsvHeaderItem(CsvHeaderItemTypeEn type)
        {
            Type = type;
        }

        public CsvHeaderItem(CsvHeaderItemTypeEn type, string val)
        {
            Type = type;
            Value = val;
        }
    }

    /// <summary>
    /// One data row of the file with its line number, which the duplicate and already-present
    /// messages report.
    /// </summary>
    public class CsvItem
    {
        public int LineNumber;
        public List<string> Items;

        public CsvItem(int lineNumber, List<string> items)
        {
            LineNumber = lineNumber;
            Items = items;
        }
    }
}
