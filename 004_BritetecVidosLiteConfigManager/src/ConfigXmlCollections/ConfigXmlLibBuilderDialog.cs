/*
 * Shows a single shared window that receives status callbacks while a configuration library is
 * generated and compiled, fills the source list from the generated file and the error list from
 * the compiler results, and links the two lists so that selecting one selects the matching entry
 * in the other. Output text is buffered by a LogTextCollector, and its newText event is passed to
 * the UI thread before the text is appended to the rich text box. Right-clicking a generated line
 * that contains " HK_" offers to search the config XML folders for that method's source and open
 * the matching file in the configured editor. The toolbar buttons reset the view and reload a
 * collection, and the toolbar is enabled again only by a later CreateLoadLibStatus call. The
 * window is meant to be opened through ShowConfigXmlLibBuilderDialog and closed through
 * CloseConfigXmlLibBuilderDialog, which keep the static instance in step.
 */
#region

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Utility;

#endregion

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public partial class ConfigXmlLibBuilderDialog : IxdalinForm
    {
        #region Private Properties

        /// <summary>
        /// The single shared window. ShowConfigXmlLibBuilderDialog creates it on first use and
        /// CloseConfigXmlLibBuilderDialog sets it back to null, so static output calls are dropped
        /// while no window exists.
        /// </summary>
        private static ConfigXmlLibBuilderDialog m_instance;
        /// <summary>
        /// Re-entry guard. Close raises FormClosing, whose handler calls
        /// CloseConfigXmlLibBuilderDialog again, and this flag makes that nested call return at
        /// once.
        /// </summary>
        private static bool m_closeDialogRunning;
        /// <summary>
        /// Buffers output text that may come from any thread. Its newText event delivers the text
        /// to the rich text box through AppendOutputTextSync.
        /// </summary>
        private LogTextCollector m_outputTextCollector;
        /// <summary>
        /// The value "default" means files are opened with the shell's associated program. Any
        /// other value is used as the editor executable, and the quoted file path is passed to it
        /// as the argument.
        /// </summary>
        private string m_xmlEditor = "default";

        /// <summary>
        ///     Convert ListSource line number to ErrorList line number
        /// </summary>
        private readonly Dictionary<int, int> m_listSourceLineToListErrorsLine = new Dictionary<int, int>();

        /// <summary>
        /// Set while one list changes the other list's selection in code, so the two
        /// SelectedIndexChanged handlers do not keep echoing each other.
        /// </summary>
        private bool m_selectedIndexChangedEventFreeze;
        /// <summary>
        /// The container from the most recent CreateLoadLibStatus call, or null before the first
        /// call. It decides which XML folder is searched and supplies the method source for the
        /// context menu.
        /// </summary>
        private ConfigXmlLibBuildLoadContainer m_configXmlLibBuildLoadContainer;
        /// <summary>
        /// Context menu built in code rather than in the designer and shown only from
        /// m_listViewSource_MouseDown.
        /// </summary>
        private ContextMenuStrip m_menuListSource;
        private ToolStripMenuItem m_menuListSourceOpenXml;
        private ToolStripMenuItem m_menuListSourceCopy;

        #endregion

        public ConfigXmlLibBuilderDialog()
        {
            InitializeComponent();

            Icon = Britetec.VidosLite.ConfigManager.Icons.IconManager.CmIcon;
            // The size set in the designer becomes the smallest size the user can resize the
            // window to.
            MinimumSize = Size;

            BackColor = ColorScheme.DialogBackgroundColor;

            m_outputTextCollector = new LogTextCollector();
            // Every text chunk the collector releases reaches the output box through this handler.
            m_outputTextCollector.newText += LogTextCollector_newText;

            // The progress bar is shown only while a load runs. LoadLibReset shows it and the Done
            // statuses hide it.
            m_toolStripProgressBar.Visible = false;

            // Falls back to "default", the shell association, when the setting is missing.
            m_xmlEditor = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/XmlEditor", "default");

            // listview context menu
            m_menuListSource = new ContextMenuStrip();

            // Whether this item is visible is decided again on each right-click, based on the
            // clicked line.
            m_menuListSourceOpenXml = new ToolStripMenuItem();
            m_menuListSourceOpenXml.Text = "Open config file";
            m_menuListSourceOpenXml.Click += m_menuListSourceOpenXml_Click;
            m_menuListSource.Items.Add(m_menuListSourceOpenXml);

            m_menuListSourceCopy = new ToolStripMenuItem();
            m_menuListSourceCopy.Text = "Copy line";
            m_menuListSourceCopy.Click += m_menuListSourceCopy_Click;
            m_menuListSource.Items.Add(m_menuListSourceCopy);
        }

        /// <summary>
        /// Null whenever no window is open.
        /// </summary>
        public static ConfigXmlLibBuilderDialog Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Reuses the open window if there is one, otherwise creates it. The collector is started
        /// and the saved location is restored on every call, including calls for a window that is
        /// already showing.
        /// </summary>
        public static void ShowConfigXmlLibBuilderDialog()
        {
            if (m_instance == null)
            {
                m_instance = new ConfigXmlLibBuilderDialog();
                ConfigXmlLibLoader.StatusChanged = m_instance.CreateLoadLibStatus;
            }

            m_instance.Show();
            m_instance.Focus();

            m_instance.StartOutputCollector();
            Config.RestoreDialogLocation("/config/ConfigManager/ConfigXmlLibBuilderDialog", m_instance, 200, 200);
        }

        /// <summary>
        ///     Close Dialog instance and save size and position to the config
        /// </summary>
        public static void CloseConfigXmlLibBuilderDialog()
        {
            // this sub will throw ObjectDisposedException when called during Close or Dispose
            if (m_closeDialogRunning)
            {
                return;
            }

            if (m_instance == null)
            {
                return;
            }

            // The flag is set before anything is closed, so the FormClosing event raised by Close
            // below re-enters and returns at the guard.
            m_closeDialogRunning = true;

            // Order matters: the collector is stopped and the geometry saved while the form still
            // exists, then the form is closed, disposed and the static reference cleared.
            m_instance.StopOutputCollector();

            m_instance.WriteSettings();

            m_instance.Close();
            m_instance.Dispose();
            m_instance = null;
            ConfigXmlLibLoader.StatusChanged = null;
            m_closeDialogRunning = false;
        }

        public void WriteSettings()
        {
            // Saves the bounds only in the Normal state, so a minimized or maximized window does
            // not overwrite the stored restore size.
            if (WindowState == FormWindowState.Normal)
            {
                Config.SetDialogRect("/config/ConfigManager/ConfigXmlLibBuilderDialog", this);
            }
        }

        /// <summary>
        ///     Create error list on Events from compiler
        /// </summary>
        /// <param name="configXmlLibBuildLoadContainer"></param>
        private void CreateErrorList(ConfigXmlLibBuildLoadContainer configXmlLibBuildLoadContainer)
        {
            SetStatusStripText("Create error list...");

            // Rebuilt from scratch for each compile. LoadLibReset has already emptied both lists.
            m_listSourceLineToListErrorsLine.Clear();

            // One-based error counter shown to the user. The list box position of each entry is ec
            // - 1, which holds because the list box starts empty.
            var ec = 1;

            if (configXmlLibBuildLoadContainer.ConfigXmlLibSrcCompilerResults.Errors.Count > 0)
            {
                // List all error and warning (with a tooltip for each).
                m_listBoxErrors.SuspendLayout();
                foreach (CompilerError error in configXmlLibBuildLoadContainer.ConfigXmlLibSrcCompilerResults.Errors)
                {
                    if (!m_listSourceLineToListErrorsLine.ContainsKey(error.Line))
                    {
                        m_listSourceLineToListErrorsLine.Add(error.Line, ec - 1);
                    }

                    // Each entry carries error.Line as its ID. The list box handlers use it to
                    // select source row ID - 1.
                    m_listBoxErrors.Items.Add(new ListBoxItem(
                        ec.ToString() + "\tLine number " + error.Line + ", Error Number: " +
                        error.ErrorNumber + ", '" + error.ErrorText, error.Line));
                    ec++;
                }

                m_listBoxErrors.ResumeLayout();
            }
            else
            {
                // When there are no errors, a single message is shown instead of an error list.
                m_listBoxErrors.Items.Add(new ListBoxItem("Success!"));
            }

            m_listViewSource.SuspendLayout();
            var ln = 1;
            // Numbering starts at 1 to match the compiler's line numbers, so source row index =
            // line number - 1.
            var file = new StreamReader(configXmlLibBuildLoadContainer.ConfigXmlLibPathFileName);
            var line = file.ReadLine();
            while (line != null)
            {
                // Tabs are expanded to four spaces for display. Copy line therefore copies the
                // expanded text.
                line = line.Replace("\t", "    ");
                var item = m_listViewSource.Items.Add(ln.ToString());
                item.SubItems.Add(line);

                // Colours the line red if the compiler reported at least one error on it.
                if (m_listSourceLineToListErrorsLine.ContainsKey(ln))
                {
                    item.ForeColor = System.Drawing.Color.Red;
                }

                line = file.ReadLine();
                ln++;
            }

            file.Close();

            m_listViewSource.ResumeLayout();
        }

        private void OutputClearPriv()
        {
            m_richTextBoxOutput.Clear();
            m_outputTextCollector.Clear();
        }

        /// <summary>
        /// Static entry point for other code. Text is ignored when no window exists, and a newline
        /// is appended.
        /// </summary>
        public static void OutputAppendTextLine(string text)
        {
            if (m_instance == null)
            {
                return;
            }

            m_instance.OutputAppendTextLinePriv(text + "\n");
        }

        private void OutputAppendTextLinePriv(string text)
        {
            // Goes through the collector instead of the text box, so it can be called from any
            // thread. The text appears when newText fires.
            m_outputTextCollector.AppendText(text);
        }

        public void StartOutputCollector()
        {
            m_outputTextCollector.Start();
        }


        public void StopOutputCollector()
        {
            m_outputTextCollector.Stop();
        }

        /// <summary>
        /// Chooses the config root from the name found in the generated library path, checking
        /// DeviceConfig, StorageConfig and SystemConfig in that order. Returns an empty string when
        /// there is no container or no name matches.
        /// </summary>
        private string GetPathConfigXml()
        {
            if (m_configXmlLibBuildLoadContainer == null)
            {
                return "";
            }

            if (m_configXmlLibBuildLoadContainer.ConfigXmlLibPath.Contains("DeviceConfig"))
            {
                return Config.GetDeviceConfigPath();
            }

            if (m_configXmlLibBuildLoadContainer.ConfigXmlLibPath.Contains("StorageConfig"))
            {
                return Config.GetStorageConfigPath();
            }

            if (m_configXmlLibBuildLoadContainer.ConfigXmlLibPath.Contains("SystemConfig"))
            {
                return Config.GetSystemConfigPath();
            }

            return "";
        }

        private void SetStatusStripText(string msg)
        {
            m_toolStripStatusLabelMsg.Text = msg;
            m_statusStrip.Refresh();
        }

        private void OpenConfigXml(string methodSource)
        {
            // An empty method source means the source builder found nothing for the selected line.
            if (methodSource.Length == 0)
            {
                TopMostMessageBox.Show(
                    "Could not find method",
                    "Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Error, null);
                return;
            }

            var path = GetPathConfigXml();
            // DeviceConfig XML is searched in its xmlbuilder\groups subfolder. Other roots are
            // searched directly.
            if (path.Contains("DeviceConfig"))
            {
                path = path + @"\xmlbuilder\groups";
            }

            var configXmlFileName = OpenConfigXml(methodSource, path);
            if (configXmlFileName.Length > 0)
            {
                OpenXmlFileWithEditor(configXmlFileName);
                return;
            }

            // Second attempt in the macros folder, whose path is rebuilt from the root rather than
            // from the adjusted path above.
            configXmlFileName = OpenConfigXml(methodSource, GetPathConfigXml() + @"\xmlbuilder\groups\macros");
            if (configXmlFileName.Length > 0)
            {
                OpenXmlFileWithEditor(configXmlFileName);
                return;
            }

            TopMostMessageBox.Show(
                "Could not find method in config XML files",
                "Error", MessageBoxButtons.OK,
                MessageBoxIcon.Error, null);
        }

        /// <summary>
        /// Returns the full name of the first file whose converted text contains the method source,
        /// or an empty string if the folder is missing or nothing matches.
        /// </summary>
        private string OpenConfigXml(string methodSource, string path)
        {
            if (!Directory.Exists(path))
            {
                return "";
            }

            var di = new DirectoryInfo(path);
            // The pattern "*.xml*" also matches extensions that merely begin with .xml. Each file
            // is read whole, in the order GetFiles returns them.
            var files = di.GetFiles("*.xml*");
            foreach (var fileInfo in files)
            {
                var reader = new StreamReader(fileInfo.FullName);
                var xml = reader.ReadToEnd();
                reader.Close();

                // The match is made against the text after StringTools.ConvertFromXML, not against
                // the raw file content.
                xml = StringTools.ConvertFromXML(xml);
                if (xml.Contains(methodSource))
                {
                    return fileInfo.FullName;
                }
            }

            return "";
        }

        /// <summary>
        /// Quoting the path keeps paths that contain spaces as a single argument. A failure to
        /// start the editor is reported in a message box rather than thrown.
        /// </summary>
        private void OpenXmlFileWithEditor(string path)
        {
            try
            {
                if (m_xmlEditor == "default")
                {
                    System.Diagnostics.Process.Start(path);
                }
                else
                {
                    System.Diagnostics.Process.Start(m_xmlEditor, "\"" + path + "\"");
                }
            }
            catch (Exception exc)
            {
                TopMostMessageBox.Show(
                    "Error open file:\n" + exc.Message,
                    "Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Error, null);
            }
        }

        /// <summary>
        /// Uses the same editor setting for the generated .cs file. A null container, meaning no
        /// library has been built yet, does nothing.
        /// </summary>
        private void OpenCsFileWithEditor(ConfigXmlLibBuildLoadContainer configXmlLibBuildLoadContainer)
        {
            if (configXmlLibBuildLoadContainer == null)
            {
                return;
            }

            try
            {
                if (m_xmlEditor == "default")
                {
                    System.Diagnostics.Process.Start(configXmlLibBuildLoadContainer.ConfigXmlLibPathFileName);
                }
                else
                {
                    System.Diagnostics.Process.Start(m_xmlEditor,
                        "\"" + configXmlLibBuildLoadContainer.ConfigXmlLibPathFileName + "\"");
                }
            }
            catch (Exception exc)
            {
                TopMostMessageBox.Show(
                    "Error open file:\n" + exc.Message,
                    "Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Error, null);
            }
        }

        private void LoadLibReset()
        {
            // The toolbar stays disabled until a Compiler Done status, or a ConfigXmlLibLoader
            // Done status with an empty message, enables it again.
            m_toolStrip.Enabled = false;
            // Switches to the Error List tab so the next build's results are in view.
            m_tabControl.SelectedIndex = 0;
            m_listViewSource.Items.Clear();
            m_listBoxErrors.Items.Clear();

            OutputClearPriv();
            m_toolStripProgressBar.Visible = true;

            SetStatusStripText("Load XML config files...");
        }

        /// <summary>
        ///     Interface for building and loading the lib status
        /// </summary>
        /// <param name="configXmlLibBuildLoadContainer"></param>
        /// <param name="sender"></param>
        /// <param name="status"></param>
        /// <param name="error"></param>
        /// <param name="msg"></param>
        public void CreateLoadLibStatus(ConfigXmlLibBuildLoadContainer configXmlLibBuildLoadContainer,
            ConfigXmlLibLoader.CreateLoadLibSenderEn sender, ConfigXmlLibLoader.CreateLoadLibStatusEn status,
            bool error,
            string msg = "")
        {
            // Stored on every call, including calls that only report progress, so the context menu
            // and XML search always use the latest container.
            m_configXmlLibBuildLoadContainer = configXmlLibBuildLoadContainer;

            switch (sender)
            {
                case ConfigXmlLibLoader.CreateLoadLibSenderEn.SrcBuilder:
                    // DeviceConfig XML Builder status
                    switch (status)
                    {
                        case ConfigXmlLibLoader.CreateLoadLibStatusEn.Start:
                            SetStatusStripText(msg);
                            break;
                        case ConfigXmlLibLoader.CreateLoadLibStatusEn.Done:
                            // A source builder error goes to the Output tab while the status bar
                            // shows Done. This branch hides the progress bar but does not enable
                            // the toolbar.
                            if (error)
                            {
                                OutputAppendTextLinePriv(msg);
                                SetStatusStripText("Done");
                            }
                            else
                            {
                                SetStatusStripText(msg);
                            }

                            m_toolStripProgressBar.Visible = false;
                            break;
                    }

                    break;
                case ConfigXmlLibLoader.CreateLoadLibSenderEn.Compiler:
                    // DeviceConfig c# compiler status
                    switch (status)
                    {
                        case ConfigXmlLibLoader.CreateLoadLibStatusEn.Start:
                            SetStatusStripText(msg);
                            break;
                        case ConfigXmlLibLoader.CreateLoadLibStatusEn.Done:
                            // The error list and the source listing are built only when compiling
                            // failed. A successful compile leaves both lists empty and only
                            // updates the status text.
                            if (error)
                            {
                                CreateErrorList(configXmlLibBuildLoadContainer);
                                SetStatusStripText("Done");
                            }
                            else
                            {
                                SetStatusStripText(msg);
                            }

                            // Runs on both success and failure, since the compiler's Done status
                            // ends the build.
                            m_toolStrip.Enabled = true;
                            m_toolStripProgressBar.Visible = false;

                            break;
                    }

                    break;
                case ConfigXmlLibLoader.CreateLoadLibSenderEn.ConfigXmlLibLoader:
                    // ConfigXmlLib
                    if (status == ConfigXmlLibLoader.CreateLoadLibStatusEn.Done)
                    {
                        // An empty message marks the final Done and re-enables the toolbar. A
                        // non-empty message is progress text and leaves the toolbar disabled.
                        if (msg.Length == 0)
                        {
                            SetStatusStripText("Done");
                            m_toolStrip.Enabled = true;
                            m_toolStripProgressBar.Visible = false;
                        }
                        else
                        {
                            SetStatusStripText(msg);
                        }
                    }

                    break;
                case ConfigXmlLibLoader.CreateLoadLibSenderEn.ConfigXmlCollection:
                    // Config XML Collection
                    m_listBoxErrors.Items.Add(new ListBoxItem(msg));
                    break;
            }
        }

        /// <summary>
        /// Can be raised on the collector's thread, so the text is handed to the marshalling
        /// method.
        /// </summary>
        private void LogTextCollector_newText(string text)
        {
            AppendOutputTextSync(text);
        }

        private delegate void AppendTextDelegate(string text);

        private void AppendOutputTextSync(string text)
        {
            // BeginInvoke queues the append on the UI thread and returns without waiting, so the
            // calling thread is not blocked. Queued texts are appended in the order they were
            // posted.
            if (InvokeRequired)
            {
                var method = new AppendTextDelegate(AppendOutputTextInvoked);
                BeginInvoke(method, text);
            }
            else
            {
                m_richTextBoxOutput.AppendText(text);
                m_richTextBoxOutput.ScrollToCaret(); // scroll to end
            }
        }

        private void AppendOutputTextInvoked(string text)
        {
            m_richTextBoxOutput.AppendText(text);
            m_richTextBoxOutput.ScrollToCaret(); // scroll to end
        }

        /// <summary>
        ///     m_menuList open file click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_menuListSourceOpenXml_Click(object sender, EventArgs e)
        {
            // Acts on the line selected when the menu opened. The Source column text goes to
            // GetMethodHK, the result to GetMethodSource, and that source is then searched for in
            // the XML files.
            if (m_listViewSource.SelectedItems == null || m_listViewSource.SelectedItems.Count == 0)
            {
                return;
            }

            var selectedItem = m_listViewSource.SelectedItems[0];
            if (selectedItem == null)
            {
                return;
            }

            if (m_configXmlLibBuildLoadContainer != null)
            {
                // open source file in editor
                OpenConfigXml(m_configXmlLibBuildLoadContainer.ConfigXmlLibSrcBuilder.GetMethodSource(
                    ConfigXmlLibSrcBuilder.GetMethodHK(selectedItem.SubItems[1].Text)));
            }
        }

        /// <summary>
        ///     m_listSource copy click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_menuListSourceCopy_Click(object sender, EventArgs e)
        {
            if (m_listViewSource.SelectedItems == null || m_listViewSource.SelectedItems.Count == 0)
            {
                return;
            }

            var selectedItem = m_listViewSource.SelectedItems[0];
            if (selectedItem == null)
            {
                return;
            }

            // Copies only the Source column, with tabs already expanded, and leaves out the line
            // number.
            Clipboard.SetText(selectedItem.SubItems[1].Text);
        }

        /// <summary>
        /// Closing from the title bar also goes through the static close path, so the geometry is
        /// saved and the instance is cleared.
        /// </summary>
        private void ConfigXmlLibBuilderDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            CloseConfigXmlLibBuilderDialog();
        }

        /// <summary>
        /// After the devices collection is reloaded, the SystemDevices view is reloaded so it uses
        /// the new library, and the main window is brought forward.
        /// </summary>
        private void m_toolStripButtonLoadDevicesLib_Click(object sender, EventArgs e)
        {
            LoadLibReset();

            // button action 
            if (GlobalState.Instance.MainViewResource.GetIResourceView(CM_Resource.SystemDevices) != null)
            {
                ConfigXmlCollectionFactory.Instance.Load(CollectionType.Devices, true,
                    null); //reload lib builder errors and warnings

                // notify about new lib
                GlobalState.Instance.MainViewResource.GetIResourceView(CM_Resource.SystemDevices).Reload();
                GlobalState.Instance.MainWindow.BringToFront();
            }
        }

        /// <summary>
        /// Same flow as the devices button, for the Preferences collection and view.
        /// </summary>
        private void m_toolStripButtonLoadPreferencesLib_Click(object sender, EventArgs e)
        {
            LoadLibReset();

            // button action 
            if (GlobalState.Instance.MainViewResource.GetIResourceView(CM_Resource.Preferences) != null)
            {
                ConfigXmlCollectionFactory.Instance.Load(CollectionType.Preferences, true,
                    null); //reload lib builder errors and warnings
                // notify about new lib
                GlobalState.Instance.MainViewResource.GetIResourceView(CM_Resource.Preferences).Reload();
                GlobalState.Instance.MainWindow.BringToFront();
            }
        }

        /// <summary>
        /// Each menu item passes the container held by ConfigXmlCollectionFactory, and
        /// OpenCsFileWithEditor ignores a null one.
        /// </summary>
        private void m_deviceConfigCSourceCodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenCsFileWithEditor(ConfigXmlCollectionFactory.ConfigXmlCollection.LibBuildLoadContainer);
        }

        private void m_storageConfigCSourceCodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenCsFileWithEditor(ConfigXmlCollectionFactory.ConfigXmlCollection.LibBuildLoadContainer);
        }

        private void m_systemConfigCSourceCodeToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            OpenCsFileWithEditor(ConfigXmlCollectionFactory.ConfigXmlCollectionPreferences.LibBuildLoadContainer);
        }

        private void m_listViewSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_selectedIndexChangedEventFreeze)
            {
                return;
            }

            if (m_listViewSource.SelectedIndices == null || m_listViewSource.SelectedIndices.Count == 0)
            {
                return;
            }

            var selectindex = m_listViewSource.SelectedIndices[0];
            selectindex++;

            if (selectindex < 0)
            {
                return;
            }

            int listBoxIndex;
            // Lines without errors clear the error selection. The freeze flag keeps the list box
            // handler from reacting to this change.
            if (!m_listSourceLineToListErrorsLine.TryGetValue(selectindex, out listBoxIndex))
            {
                m_selectedIndexChangedEventFreeze = true;
                m_listBoxErrors.SelectedItems.Clear();
                m_selectedIndexChangedEventFreeze = false;
                return;
            }

            m_selectedIndexChangedEventFreeze = true;
            m_listBoxErrors.SelectedIndex = listBoxIndex;
            m_selectedIndexChangedEventFreeze = false;
        }

        private void m_listViewSource_MouseDown(object sender, MouseEventArgs e)
        {
            // The menu opens only on a right-click when a row is selected.
            if (e.Button != MouseButtons.Right)
            {
                return;
            }

            if (m_listViewSource.SelectedItems == null || m_listViewSource.SelectedItems.Count == 0)
            {
                return;
            }

            var selectedItem = m_listViewSource.SelectedItems[0];
            if (selectedItem == null)
            {
                return;
            }

            // Open config file is offered only for lines containing " HK_". Other lines offer only
            // Copy line.
            if (selectedItem.SubItems[1].Text.Contains(" HK_"))
            {
                m_menuListSourceOpenXml.Visible = true;
            }
            else
            {
                m_menuListSourceOpenXml.Visible = false;
            }

            m_menuListSource.Show(m_listViewSource, new System.Drawing.Point(e.X, e.Y));
        }

        private void m_listBoxErrors_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_selectedIndexChangedEventFreeze)
            {
                return;
            }

            var selectedItem = (ListBoxItem) m_listBoxErrors.SelectedItem;
            // Entries without a source line are ignored, so only errors with line numbers select a
            // row.
            if (selectedItem == null || selectedItem.ID == 0 || selectedItem.ID - 1 >= m_listViewSource.Items.Count)
            {
                return;
            }

            m_selectedIndexChangedEventFreeze = true;
            // ID is the one-based source line, so row ID - 1 is selected and scrolled into view
            // while the freeze flag blocks the source list's handler.
            m_listViewSource.Items[selectedItem.ID - 1].Selected = true;
            m_listViewSource.EnsureVisible(selectedItem.ID - 1);
            m_selectedIndexChangedEventFreeze = false;
        }

        private void m_listBoxErrors_DoubleClick(object sender, EventArgs e)
        {
            var selectedItem = (ListBoxItem) m_listBoxErrors.SelectedItem;
            if (selectedItem == null)
            {
                return;
            }

            m_selectedIndexChangedEventFreeze = true;

            // Checks that the row exists before selecting it, and clears the freeze flag on this
            // early return as well.
            if (selectedItem.ID - 1 < 0 || selectedItem.ID - 1 >= m_listViewSource.Items.Count)
            {
                m_selectedIndexChangedEventFreeze = false;
                return;
            }

            m_listViewSource.Items[selectedItem.ID - 1].Selected = true;
            m_listViewSource.EnsureVisible(selectedItem.ID - 1);
            // Moves focus to the source list so the selected line is highlighted and keyboard
            // navigation continues from it.
            m_listViewSource.Select();

            m_selectedIndexChangedEventFreeze = false;
        }

        private void m_toolStripButtonClear_Click(object sender, EventArgs e)
        {
            // Empties both the visible box and the collector's buffer, so text the collector still
            // holds is not shown again.
            OutputClearPriv();
        }
    }
}
