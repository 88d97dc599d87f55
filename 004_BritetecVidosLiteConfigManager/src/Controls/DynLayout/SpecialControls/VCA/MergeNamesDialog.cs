/*
 * A modal dialog that shows configuration names as a checked list so the user can untick the ones
 * to leave out. Names goes in and comes out through Names as one '|'-separated string. The
 * constructor translates the texts, and OK and Cancel close the dialog with their DialogResult.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Button = Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public class MergeNamesDialog : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label m_labelCaption;
        private System.Windows.Forms.CheckedListBox m_checkedListBox;
        private Button m_buttonOk;
        private Button m_buttonCancel;

		/// <summary>
		/// Joins checked items in list order with '|'. For example, checking A and C of A, B, C
		/// gives "A|C", and checking none gives "".
		/// </summary>
		public string Names
		{
			get
			{
                var count = m_checkedListBox.CheckedItems.Count;
                if (count > 0)
				{
					string[] values = new string[count];
					values[0] = m_checkedListBox.CheckedItems[0].ToString();
					for (int i = 1; i < count; i++)
					{
						values[i] = "|" + m_checkedListBox.CheckedItems[i].ToString();
					}
					return string.Concat(values);
				}
				return "";

			}
			// Assumes an empty list, since item i is checked by position. Empty parts are added
			// too: "A||B" gives three items.
			set
			{
				string[] values = value.Split('|');
				for (int i = 0; i < values.Length; i++)
				{
					m_checkedListBox.Items.Add(values[i]);
					m_checkedListBox.SetItemChecked(i, true);
				}
			}
		}

		/// <summary>
		/// Translates within the dialog's own context.
		/// </summary>
		private string tr(string text)
		{
			return Translator.Translate("MergeNamesDialog", text);
		}

		public MergeNamesDialog()
		{
			InitializeComponent();
			BackColor = ColorScheme.DialogBackgroundColor;
			Text = tr("VCA");
			m_labelCaption.Text = tr("Use the following settings of the configuration:");
			m_buttonOk.Text = tr("OK");
			m_buttonCancel.Text = tr("Cancel");
			// Enter and Esc trigger OK and Cancel.
			AcceptButton = m_buttonOk;
			m_buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			CancelButton = m_buttonCancel;
            StartPosition = FormStartPosition.CenterScreen;

		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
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
            this.m_labelCaption = new System.Windows.Forms.Label();
            this.m_checkedListBox = new System.Windows.Forms.CheckedListBox();
            this.m_buttonOk = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.SuspendLayout();
            // 
            // m_labelCaption
            // 
            this.m_labelCaption.AutoSize = true;
            this.m_labelCaption.Location = new System.Drawing.Point(12, 9);
            this.m_labelCaption.Name = "m_labelCaption";
            this.m_labelCaption.Size = new System.Drawing.Size(224, 13);
            this.m_labelCaption.TabIndex = 0;
            this.m_labelCaption.Text = "Use the following settings of the configuration:";
            // 
            // m_checkedListBox
            // 
            this.m_checkedListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_checkedListBox.CheckOnClick = true;
            this.m_checkedListBox.FormattingEnabled = true;
            this.m_checkedListBox.Location = new System.Drawing.Point(15, 25);
            this.m_checkedListBox.Name = "m_checkedListBox";
            this.m_checkedListBox.Size = new System.Drawing.Size(265, 109);
            this.m_checkedListBox.TabIndex = 1;
            // 
            // m_buttonOk
            // 
            this.m_buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonOk.Location = new System.Drawing.Point(124, 142);
            this.m_buttonOk.Name = "m_buttonOk";
            this.m_buttonOk.Size = new System.Drawing.Size(75, 23);
            this.m_buttonOk.TabIndex = 2;
            this.m_buttonOk.Text = "OK";
            this.m_buttonOk.UseVisualStyleBackColor = true;
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonCancel.Location = new System.Drawing.Point(205, 142);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.m_buttonCancel.TabIndex = 3;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // MergeNamesDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 173);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOk);
            this.Controls.Add(this.m_checkedListBox);
            this.Controls.Add(this.m_labelCaption);
            this.Name = "MergeNamesDialog";
            this.Text = "VCA";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
