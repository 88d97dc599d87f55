namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    partial class CrashHandlerDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CrashHandlerDialog));
            this.m_richTextBox = new System.Windows.Forms.RichTextBox();
            this.m_buttonOk = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.m_labelHeadMsg = new System.Windows.Forms.Label();
            this.m_labelToDo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_richTextBox
            // 
            this.m_richTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_richTextBox.BackColor = System.Drawing.Color.White;
            this.m_richTextBox.Location = new System.Drawing.Point(12, 48);
            this.m_richTextBox.Name = "m_richTextBox";
            this.m_richTextBox.ReadOnly = true;
            this.m_richTextBox.Size = new System.Drawing.Size(953, 356);
            this.m_richTextBox.TabIndex = 0;
            this.m_richTextBox.Text = "";
            this.m_richTextBox.WordWrap = false;
            // 
            // m_buttonOk
            // 
            this.m_buttonOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.m_buttonOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonOk.Location = new System.Drawing.Point(890, 449);
            this.m_buttonOk.Name = "m_buttonOk";
            this.m_buttonOk.Size = new System.Drawing.Size(75, 23);
            this.m_buttonOk.TabIndex = 1;
            this.m_buttonOk.Text = "Close";
            this.m_buttonOk.UseVisualStyleBackColor = true;
            // 
            // m_labelHeadMsg
            // 
            this.m_labelHeadMsg.AutoSize = true;
            this.m_labelHeadMsg.Location = new System.Drawing.Point(12, 18);
            this.m_labelHeadMsg.Name = "m_labelHeadMsg";
            this.m_labelHeadMsg.Size = new System.Drawing.Size(25, 13);
            this.m_labelHeadMsg.TabIndex = 2;
            this.m_labelHeadMsg.Text = "Info";
            // 
            // m_labelToDo
            // 
            this.m_labelToDo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_labelToDo.AutoSize = true;
            this.m_labelToDo.Location = new System.Drawing.Point(9, 423);
            this.m_labelToDo.Name = "m_labelToDo";
            this.m_labelToDo.Size = new System.Drawing.Size(81, 13);
            this.m_labelToDo.TabIndex = 3;
            this.m_labelToDo.Text = "What can I do?";
            // 
            // CrashHandlerDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_buttonOk;
            this.ClientSize = new System.Drawing.Size(977, 484);
            this.Controls.Add(this.m_labelToDo);
            this.Controls.Add(this.m_labelHeadMsg);
            this.Controls.Add(this.m_buttonOk);
            this.Controls.Add(this.m_richTextBox);
            this.MinimizeBox = false;
            this.Name = "CrashHandlerDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Configuration Manager Crash Handler";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.RichTextBox m_richTextBox;
        private Design.GalvoBex.Button m_buttonOk;
        private System.Windows.Forms.Label m_labelHeadMsg;
        private System.Windows.Forms.Label m_labelToDo;
    }
}
