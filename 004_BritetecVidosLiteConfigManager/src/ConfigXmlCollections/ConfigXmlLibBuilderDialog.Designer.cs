namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    partial class ConfigXmlLibBuilderDialog
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes resources used by the form.
        /// </summary>
        /// <param name="disposing">True indicates that managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) 
        {
            if (disposing && (components != null))
            {

                components.Dispose();
            }
            base.Dispose(disposing);   
        }

        #region Windows-Form Designer-generated code
        /// <summary>
        /// Initialisiert die Bildelemente.
        /// </summary>
        private void InitializeComponent() 
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(ConfigXmlLibBuilderDialog));
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.m_tabPageErrorList = new System.Windows.Forms.TabPage();
            this.m_listBoxErrors = new System.Windows.Forms.ListBox();
            this.m_tabPageOutput = new System.Windows.Forms.TabPage();
            this.m_richTextBoxOutput = new System.Windows.Forms.RichTextBox();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.m_toolStripButtonClear = new System.Windows.Forms.ToolStripButton();
            this.m_toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_toolStripButtonLoadDevicesLib = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripButtonLoadPreferencesLib = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.m_toolStripDropDownButtonCsSourceCode = new System.Windows.Forms.ToolStripDropDownButton();
            this.m_deviceConfigCSourceCodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_storageConfigCSourceCodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_systemConfigCSourceCodeToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.m_statusStrip = new System.Windows.Forms.StatusStrip();
            this.m_toolStripStatusLabelMsg = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.m_listViewSource = new System.Windows.Forms.ListView();
            this.m_columnHeaderSourceLine = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_columnHeaderSourceSrc = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_tabControl.SuspendLayout();
            this.m_tabPageErrorList.SuspendLayout();
            this.m_tabPageOutput.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.m_toolStrip.SuspendLayout();
            this.m_statusStrip.SuspendLayout();
            this.m_tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tabControl
            // 
            this.m_tabControl.Controls.Add(this.m_tabPageErrorList);
            this.m_tabControl.Controls.Add(this.m_tabPageOutput);
            this.m_tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tabControl.Location = new System.Drawing.Point(3, 333);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            this.m_tabControl.Size = new System.Drawing.Size(1174, 231);
            this.m_tabControl.TabIndex = 4;
            // 
            // m_tabPageErrorList
            // 
            this.m_tabPageErrorList.Controls.Add(this.m_listBoxErrors);
            this.m_tabPageErrorList.Location = new System.Drawing.Point(4, 22);
            this.m_tabPageErrorList.Name = "m_tabPageErrorList";
            this.m_tabPageErrorList.Padding = new System.Windows.Forms.Padding(3);
            this.m_tabPageErrorList.Size = new System.Drawing.Size(1166, 205);
            this.m_tabPageErrorList.TabIndex = 0;
            this.m_tabPageErrorList.Text = "Error List";
            this.m_tabPageErrorList.UseVisualStyleBackColor = true;
            // 
            // m_listBoxErrors
            // 
            this.m_listBoxErrors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_listBoxErrors.FormattingEnabled = true;
            this.m_listBoxErrors.Location = new System.Drawing.Point(3, 3);
            this.m_listBoxErrors.Name = "m_listBoxErrors";
            this.m_listBoxErrors.Size = new System.Drawing.Size(1160, 199);
            this.m_listBoxErrors.TabIndex = 0;
            this.m_listBoxErrors.SelectedIndexChanged += new System.EventHandler(this.m_listBoxErrors_SelectedIndexChanged);
            this.m_listBoxErrors.DoubleClick += new System.EventHandler(this.m_listBoxErrors_DoubleClick);
            // 
            // m_tabPageOutput
            // 
            this.m_tabPageOutput.Controls.Add(this.m_richTextBoxOutput);
            this.m_tabPageOutput.Controls.Add(this.toolStrip2);
            this.m_tabPageOutput.Location = new System.Drawing.Point(4, 22);
            this.m_tabPageOutput.Name = "m_tabPageOutput";
            this.m_tabPageOutput.Padding = new System.Windows.Forms.Padding(3);
            this.m_tabPageOutput.Size = new System.Drawing.Size(1166, 205);
            this.m_tabPageOutput.TabIndex = 1;
            this.m_tabPageOutput.Text = "Output";
            this.m_tabPageOutput.UseVisualStyleBackColor = true;
            // 
            // m_richTextBoxOutput
            // 
            this.m_richTextBoxOutput.BackColor = System.Drawing.Color.White;
            this.m_richTextBoxOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_richTextBoxOutput.Location = new System.Drawing.Point(3, 28);
            this.m_richTextBoxOutput.Name = "m_richTextBoxOutput";
            this.m_richTextBoxOutput.ReadOnly = true;
            this.m_richTextBoxOutput.Size = new System.Drawing.Size(1160, 174);
            this.m_richTextBoxOutput.TabIndex = 1;
            this.m_richTextBoxOutput.Text = "";
            // 
            // toolStrip2
            // 
            this.toolStrip2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripButtonClear});
            this.toolStrip2.Location = new System.Drawing.Point(3, 3);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(1160, 25);
            this.toolStrip2.TabIndex = 0;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // m_toolStripButtonClear
            // 
            this.m_toolStripButtonClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonClear.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonClear.Image")));
            this.m_toolStripButtonClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonClear.Name = "m_toolStripButtonClear";
            this.m_toolStripButtonClear.Size = new System.Drawing.Size(23, 22);
            this.m_toolStripButtonClear.ToolTipText = "Clear";
            this.m_toolStripButtonClear.Click += new System.EventHandler(this.m_toolStripButtonClear_Click);
            // 
            // m_toolStrip
            // 
            this.m_toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this.m_toolStripButtonLoadDevicesLib,
            this.m_toolStripButtonLoadPreferencesLib,
            this.toolStripSeparator2,
            this.m_toolStripDropDownButtonCsSourceCode});
            this.m_toolStrip.Location = new System.Drawing.Point(0, 0);
            this.m_toolStrip.Name = "m_toolStrip";
            this.m_toolStrip.Size = new System.Drawing.Size(1180, 25);
            this.m_toolStrip.TabIndex = 5;
            this.m_toolStrip.Text = "toolStrip1";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // m_toolStripButtonLoadDevicesLib
            // 
            this.m_toolStripButtonLoadDevicesLib.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonLoadDevicesLib.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonLoadDevicesLib.Image")));
            this.m_toolStripButtonLoadDevicesLib.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonLoadDevicesLib.Name = "m_toolStripButtonLoadDevicesLib";
            this.m_toolStripButtonLoadDevicesLib.Size = new System.Drawing.Size(23, 22);
            this.m_toolStripButtonLoadDevicesLib.ToolTipText = "Reload DeviceConfig XML, create *.cs file and compile lib";
            this.m_toolStripButtonLoadDevicesLib.Click += new System.EventHandler(this.m_toolStripButtonLoadDevicesLib_Click);
            // 
            // m_toolStripButtonLoadPreferencesLib
            // 
            this.m_toolStripButtonLoadPreferencesLib.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonLoadPreferencesLib.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonLoadPreferencesLib.Image")));
            this.m_toolStripButtonLoadPreferencesLib.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonLoadPreferencesLib.Name = "m_toolStripButtonLoadPreferencesLib";
            this.m_toolStripButtonLoadPreferencesLib.Size = new System.Drawing.Size(23, 22);
            this.m_toolStripButtonLoadPreferencesLib.ToolTipText = "Reload SystemConfig XML, create *.cs file and compile lib";
            this.m_toolStripButtonLoadPreferencesLib.Click += new System.EventHandler(this.m_toolStripButtonLoadPreferencesLib_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // m_toolStripDropDownButtonCsSourceCode
            // 
            this.m_toolStripDropDownButtonCsSourceCode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripDropDownButtonCsSourceCode.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_deviceConfigCSourceCodeToolStripMenuItem,
            this.m_storageConfigCSourceCodeToolStripMenuItem,
            this.m_systemConfigCSourceCodeToolStripMenuItem1});
            this.m_toolStripDropDownButtonCsSourceCode.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripDropDownButtonCsSourceCode.Image")));
            this.m_toolStripDropDownButtonCsSourceCode.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripDropDownButtonCsSourceCode.Name = "m_toolStripDropDownButtonCsSourceCode";
            this.m_toolStripDropDownButtonCsSourceCode.Size = new System.Drawing.Size(29, 22);
            this.m_toolStripDropDownButtonCsSourceCode.Text = "Show sourcecode";
            // 
            // m_deviceConfigCSourceCodeToolStripMenuItem
            // 
            this.m_deviceConfigCSourceCodeToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("m_deviceConfigCSourceCodeToolStripMenuItem.Image")));
            this.m_deviceConfigCSourceCodeToolStripMenuItem.Name = "m_deviceConfigCSourceCodeToolStripMenuItem";
            this.m_deviceConfigCSourceCodeToolStripMenuItem.Size = new System.Drawing.Size(233, 22);
            this.m_deviceConfigCSourceCodeToolStripMenuItem.Text = "DeviceConfig c# source code";
            this.m_deviceConfigCSourceCodeToolStripMenuItem.Click += new System.EventHandler(this.m_deviceConfigCSourceCodeToolStripMenuItem_Click);
            // 
            // m_storageConfigCSourceCodeToolStripMenuItem
            // 
            this.m_storageConfigCSourceCodeToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("m_storageConfigCSourceCodeToolStripMenuItem.Image")));
            this.m_storageConfigCSourceCodeToolStripMenuItem.Name = "m_storageConfigCSourceCodeToolStripMenuItem";
            this.m_storageConfigCSourceCodeToolStripMenuItem.Size = new System.Drawing.Size(233, 22);
            this.m_storageConfigCSourceCodeToolStripMenuItem.Text = "StorageConfig c# source code";
            this.m_storageConfigCSourceCodeToolStripMenuItem.Click += new System.EventHandler(this.m_storageConfigCSourceCodeToolStripMenuItem_Click);
            // 
            // m_systemConfigCSourceCodeToolStripMenuItem1
            // 
            this.m_systemConfigCSourceCodeToolStripMenuItem1.Image = ((System.Drawing.Image)(resources.GetObject("m_systemConfigCSourceCodeToolStripMenuItem1.Image")));
            this.m_systemConfigCSourceCodeToolStripMenuItem1.Name = "m_systemConfigCSourceCodeToolStripMenuItem1";
            this.m_systemConfigCSourceCodeToolStripMenuItem1.Size = new System.Drawing.Size(233, 22);
            this.m_systemConfigCSourceCodeToolStripMenuItem1.Text = "SystemConfig c# source code";
            this.m_systemConfigCSourceCodeToolStripMenuItem1.Click += new System.EventHandler(this.m_systemConfigCSourceCodeToolStripMenuItem1_Click);
            // 
            // m_statusStrip
            // 
            this.m_statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripStatusLabelMsg,
            this.m_toolStripProgressBar});
            this.m_statusStrip.Location = new System.Drawing.Point(0, 592);
            this.m_statusStrip.Name = "m_statusStrip";
            this.m_statusStrip.Size = new System.Drawing.Size(1180, 22);
            this.m_statusStrip.TabIndex = 7;
            this.m_statusStrip.Text = "statusStrip1";
            // 
            // m_toolStripStatusLabelMsg
            // 
            this.m_toolStripStatusLabelMsg.Name = "m_toolStripStatusLabelMsg";
            this.m_toolStripStatusLabelMsg.Size = new System.Drawing.Size(0, 17);
            // 
            // m_toolStripProgressBar
            // 
            this.m_toolStripProgressBar.Name = "m_toolStripProgressBar";
            this.m_toolStripProgressBar.Size = new System.Drawing.Size(100, 16);
            // 
            // m_listViewSource
            // 
            this.m_listViewSource.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_columnHeaderSourceLine,
            this.m_columnHeaderSourceSrc});
            this.m_listViewSource.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_listViewSource.FullRowSelect = true;
            this.m_listViewSource.HideSelection = false;
            this.m_listViewSource.Location = new System.Drawing.Point(3, 3);
            this.m_listViewSource.MultiSelect = false;
            this.m_listViewSource.Name = "m_listViewSource";
            this.m_listViewSource.Size = new System.Drawing.Size(1174, 324);
            this.m_listViewSource.TabIndex = 8;
            this.m_listViewSource.UseCompatibleStateImageBehavior = false;
            this.m_listViewSource.View = System.Windows.Forms.View.Details;
            this.m_listViewSource.SelectedIndexChanged += new System.EventHandler(this.m_listViewSource_SelectedIndexChanged);
            this.m_listViewSource.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_listViewSource_MouseDown);
            // 
            // m_columnHeaderSourceLine
            // 
            this.m_columnHeaderSourceLine.Text = "Line";
            // 
            // m_columnHeaderSourceSrc
            // 
            this.m_columnHeaderSourceSrc.Text = "Source";
            this.m_columnHeaderSourceSrc.Width = 1051;
            // 
            // m_tableLayoutPanel
            // 
            this.m_tableLayoutPanel.ColumnCount = 1;
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tableLayoutPanel.Controls.Add(this.m_listViewSource, 0, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_tabControl, 0, 1);
            this.m_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tableLayoutPanel.Location = new System.Drawing.Point(0, 25);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            this.m_tableLayoutPanel.RowCount = 2;
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 58.33333F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 41.66667F));
            this.m_tableLayoutPanel.Size = new System.Drawing.Size(1180, 567);
            this.m_tableLayoutPanel.TabIndex = 9;
            // 
            // ConfigXmlLibBuilderDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1180, 614);
            this.Controls.Add(this.m_tableLayoutPanel);
            this.Controls.Add(this.m_statusStrip);
            this.Controls.Add(this.m_toolStrip);
            this.Name = "ConfigXmlLibBuilderDialog";
            this.Text = "ConfigXmlLib Builder";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConfigXmlLibBuilderDialog_FormClosing);
            this.m_tabControl.ResumeLayout(false);
            this.m_tabPageErrorList.ResumeLayout(false);
            this.m_tabPageOutput.ResumeLayout(false);
            this.m_tabPageOutput.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.m_toolStrip.ResumeLayout(false);
            this.m_toolStrip.PerformLayout();
            this.m_statusStrip.ResumeLayout(false);
            this.m_statusStrip.PerformLayout();
            this.m_tableLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.TabControl m_tabControl;
        private System.Windows.Forms.TabPage m_tabPageErrorList;
        private System.Windows.Forms.TabPage m_tabPageOutput;
        private System.Windows.Forms.ToolStrip m_toolStrip;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton m_toolStripButtonLoadDevicesLib;
        private System.Windows.Forms.ToolStripButton m_toolStripButtonLoadPreferencesLib;
        private System.Windows.Forms.ListBox m_listBoxErrors;
        private System.Windows.Forms.RichTextBox m_richTextBoxOutput;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton m_toolStripButtonClear;
        private System.Windows.Forms.StatusStrip m_statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel m_toolStripStatusLabelMsg;
        private System.Windows.Forms.ToolStripProgressBar m_toolStripProgressBar;
        private System.Windows.Forms.ListView m_listViewSource;
        private System.Windows.Forms.ColumnHeader m_columnHeaderSourceLine;
        private System.Windows.Forms.ColumnHeader m_columnHeaderSourceSrc;
        private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanel;
        private System.Windows.Forms.ToolStripDropDownButton m_toolStripDropDownButtonCsSourceCode;
        private System.Windows.Forms.ToolStripMenuItem m_deviceConfigCSourceCodeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_storageConfigCSourceCodeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_systemConfigCSourceCodeToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    }
}
