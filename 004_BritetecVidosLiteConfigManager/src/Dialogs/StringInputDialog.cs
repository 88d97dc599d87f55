/*
 * Asks the user for a line or block of text under a description label, with OK and Cancel buttons.
 * The constructor fills in the text, description and caption and wires OK and Cancel as accept and
 * cancel buttons with matching dialog results. Modal use is ShowDialog followed by reading Value,
 * as AskPassword does. For non-modal use, a caller subscribes to OnClose and then calls
 * InitNonModal; its click handlers raise OnClose, close the form and dispose it. The public
 * properties forward straight to the inner controls, and those that change a control's height also
 * resize the form by the same amount.
 */
using System;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// String input dialog with a long description at the top.
    /// </summary>
    public class StringInputDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Receives the dialog and the DialogResult of the clicked button.
        /// </summary>
        public delegate void OnCloseHandler(StringInputDialog sender, System.Windows.Forms.DialogResult res);
        public event OnCloseHandler OnClose;

        private System.Windows.Forms.Label m_labelValueDescription;
        private System.Windows.Forms.TextBox m_textBox;
        private Button m_buttonOk;
        private Button m_buttonCancel;
        private System.Windows.Forms.CheckBox m_checkBox;
        private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanel;
        private System.ComponentModel.Container components;

        /// <summary>
        /// Off by default, so OK stays enabled even when the text is empty.
        /// </summary>
        private bool m_disableOkButtonOnEmptyValue = false;

        #region Properties

        /// <summary>
        /// Value to input
        /// </summary>
        public string Value
        {
            get => m_textBox.Text;
            set => m_textBox.Text = value;
        }


        /// <summary>
        /// Long description of value at the top.
        /// </summary>
        public string ValueDescription
        {
            get => m_labelValueDescription.Text;
            set => m_labelValueDescription.Text = value;
        }


        /// <summary>
        /// Dialog caption.
        /// </summary>
        public string DialogCaption
        {
            get => this.Text;
            set => this.Text = value;
        }


        /// <summary>
        /// Multiline text possible.
        /// </summary>
        public bool MultiLine
        {
            get => m_textBox.Multiline;
            set
            {
                // Height is tripled when switching to multiline and divided by three when
                // switching back; for example, a 26 pixel box becomes 78 and the form grows by 52.
                // Setting the same mode again leaves both heights unchanged.
                bool wasMultiline = m_textBox.Multiline;
                int oldHeight = m_textBox.Height;
                m_textBox.Multiline = value;
                if (wasMultiline && !value)
                {
                    m_textBox.Height = m_textBox.Height / 3;
                    this.Height -= (oldHeight - m_textBox.Height);
                }
                if (!wasMultiline && value)
                {
                    m_textBox.Height = m_textBox.Height * 3;
                    this.Height += m_textBox.Height - oldHeight;
                }
                // Word wrap follows the multiline mode.
                m_textBox.WordWrap = value;
            }
        }

        /// <summary>
        /// Optional, init-only checkbox to show.
        /// </summary>
        public System.Windows.Forms.CheckBox CheckBox => m_checkBox;

        /// <summary>
        /// Maximal length of the user input.
        /// </summary>
        public int ValueMaxLength
        {
            get => m_textBox.MaxLength;
            set => m_textBox.MaxLength = value;
        }

        /// <summary>
        /// Set password char to have the input masked.
        /// </summary>
        public char PasswordChar
        {
            get => m_textBox.PasswordChar;
            set => m_textBox.PasswordChar = value;
        }

        /// <summary>
        /// Description height will be changed
        /// </summary>
        public int DescriptionHeight
        {
            get => m_labelValueDescription.Height;
            set
            {
                SuspendLayout();
                // Example: raising the label from 20 to 60 gives an increase of 40, so the form
                // grows by 40 and the text box and both buttons move down by 40; a smaller value
                // moves them up instead.
                var increase = value - m_labelValueDescription.Height;
                m_labelValueDescription.Height = value;
                this.Height += increase;
                m_textBox.Top += increase;
                m_buttonCancel.Top += increase;
                m_buttonOk.Top += increase;
                ResumeLayout(true);
            }
        }

        public string ButtonOkText
        {
            set => m_buttonOk.Text = value;
        }

        public string ButtonCancelText
        {
            set => m_buttonCancel.Text = value;
        }

        /// <summary>
        /// When set to true and user has no input, the ok button wlll be disabled.
        /// </summary>
        public bool DisableOkButtonOnEmptyValue
        {
            set
            {
                m_disableOkButtonOnEmptyValue = value;
                // Runs the text-changed handler at once so the OK button matches the current text;
                // the handler ignores its arguments, so nulls are passed.
                m_textBox_TextChanged(null, null);
            }
        }

        #endregion Properties

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("StringInputDialog", text);
        }

        #region Constructor

        public StringInputDialog(string val, string valueDescription, string dialogCaption, System.Windows.Forms.Control parent = null)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            var bg = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;
            this.BackColor = bg;

            //Buttons
            m_buttonOk.Text = tr("OK");
            m_buttonCancel.Text = tr("Cancel");
            // Enter triggers OK and Escape triggers Cancel, and their DialogResult values end a
            // modal ShowDialog without any click handler.
            this.AcceptButton = m_buttonOk;
            m_buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.CancelButton = m_buttonCancel;
            m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;

            IxdalinDialog.SetStartPosition(this);

            m_textBox.Text = val;
            m_labelValueDescription.Text = valueDescription;
            this.Text = dialogCaption;

            // With a parent, the location is the parent's position plus the screen's bounds plus
            // half the size difference; for example, a parent at 100,50 sized 800 x 600 on a
            // screen at 0,0 with a 600 x 200 dialog gives 200,250. TopMost then keeps the dialog
            // above other windows.
            if (parent != null)
            {
                //Center dialog to parent (also on multi monitor systems)
                var currentScreen = System.Windows.Forms.Screen.FromControl(parent);

                this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                this.Location = new System.Drawing.Point(parent.Location.X + currentScreen.Bounds.X + (parent.Width - this.Width) / 2, parent.Location.Y + currentScreen.Bounds.Y + (parent.Height - this.Height) / 2);

                TopLevel = true;
                TopMost = true;
            }

            this.Shown += (s, e) =>
            {
                // Focus moves to the text box once the form is visible, so typing starts
                // immediately.
                m_textBox.Focus();
            };
            m_textBox.DoubleClick += M_textBox_DoubleClick;
        }

        /// <summary>
        /// Needs to be called AFTER the event has been registered.
        /// </summary>
        public void InitNonModal()
        {
            m_buttonOk.Click += OnOk;
            m_buttonCancel.Click += OnCancel;
        }

        private void OnOk(object sender, EventArgs e)
        {
            // OnClose is raised before Close and Dispose, so handlers must read Value inside the
            // event, while the text box still exists.
            OnClose?.Invoke(this, m_buttonOk.DialogResult);
            Close();
            Dispose(true);
        }

        private void OnCancel(object sender, EventArgs e)
        {
            OnClose?.Invoke(this, m_buttonCancel.DialogResult);
            Close();
            Dispose(true);
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Constructor

        public static bool AskPassword(string text, out string password)
        {
            // The out value stays empty unless the user confirms with OK.
            password = "";
            using (var stringDlg = new StringInputDialog("", text, tr("Password")))
            {
                stringDlg.PasswordChar = '*';
                // With this off, an empty password can still be confirmed.
                stringDlg.DisableOkButtonOnEmptyValue = false;
                stringDlg.TopMost = true;
                stringDlg.Width = 450;
                if (stringDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Value is read here, before the using block disposes the dialog.
                    password = stringDlg.Value;
                    return true;
                }
            }
            return false;
        }

        private void InitializeComponent()
        {
            m_labelValueDescription = new System.Windows.Forms.Label();
            m_textBox = new System.Windows.Forms.TextBox();
            m_buttonOk = new global::Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            m_buttonCancel = new global::Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            m_checkBox = new System.Windows.Forms.CheckBox();
            m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            m_tableLayoutPanel.SuspendLayout();
            SuspendLayout();
            //
            // m_labelValueDescription
            //
            m_labelValueDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            m_labelValueDescription.AutoSize = true;
            m_labelValueDescription.Location = new System.Drawing.Point(3, 0);
            m_labelValueDescription.Name = "m_labelValueDescription";
            m_labelValueDescription.Size = new System.Drawing.Size(562, 20);
            m_labelValueDescription.TabIndex = 0;
            m_labelValueDescription.Text = "Value description";
            //
            // m_textBox
            //
            m_textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            m_textBox.Location = new System.Drawing.Point(3, 23);
            m_textBox.Name = "m_textBox";
            m_textBox.Size = new System.Drawing.Size(562, 26);
            m_textBox.TabIndex = 1;
            m_textBox.TextChanged += new System.EventHandler(m_textBox_TextChanged);
            //
            // m_buttonOk
            //
            m_buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            m_buttonOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
            m_buttonOk.Location = new System.Drawing.Point(328, 106);
            m_buttonOk.Name = "m_buttonOk";
            m_buttonOk.Size = new System.Drawing.Size(120, 33);
            m_buttonOk.TabIndex = 2;
            m_buttonOk.Text = "OK";
            //
            // m_buttonCancel
            //
            m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            m_buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            m_buttonCancel.Location = new System.Drawing.Point(456, 106);
            m_buttonCancel.Name = "m_buttonCancel";
            m_buttonCancel.Size = new System.Drawing.Size(120, 33);
            m_buttonCancel.TabIndex = 3;
            m_buttonCancel.Text = "Cancel";
            //
            // m_checkBox
            //
            m_checkBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            m_checkBox.AutoSize = true;
            m_checkBox.Location = new System.Drawing.Point(14, 105);
            m_checkBox.Name = "m_checkBox";
            m_checkBox.Size = new System.Drawing.Size(22, 21);
            m_checkBox.TabIndex = 4;
            m_checkBox.UseVisualStyleBackColor = true;
            m_checkBox.Visible = false;
            //
            // m_tableLayoutPanel
            //
            m_tableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            m_tableLayoutPanel.AutoSize = true;
            m_tableLayoutPanel.ColumnCount = 1;
            m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            m_tableLayoutPanel.Controls.Add(m_labelValueDescription, 0, 0);
            m_tableLayoutPanel.Controls.Add(m_textBox, 0, 1);
            m_tableLayoutPanel.Location = new System.Drawing.Point(12, 12);
            m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            m_tableLayoutPanel.RowCount = 2;
            m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            m_tableLayoutPanel.Size = new System.Drawing.Size(568, 59);
            m_tableLayoutPanel.TabIndex = 5;
            //
            // StringInputDialog
            //
            AutoScaleBaseSize = new System.Drawing.Size(8, 19);
            ClientSize = new System.Drawing.Size(592, 151);
            Controls.Add(m_tableLayoutPanel);
            Controls.Add(m_checkBox);
            Controls.Add(m_buttonCancel);
            Controls.Add(m_buttonOk);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new System.Drawing.Size(614, 151);
            Name = "StringInputDialog";
            ShowIcon = false;
            Text = "String input dialog";
            m_tableLayoutPanel.ResumeLayout(false);
            m_tableLayoutPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        private void m_textBox_TextChanged(object sender, System.EventArgs e)
        {
            if (!m_disableOkButtonOnEmptyValue)
            {
                return;
            }
            // The OK button is enabled exactly when the text box holds at least one character;
            // while the option is off, the handler leaves the button as it is.
            m_buttonOk.Enabled = m_textBox.Text.Length > 0;
        }

        private void M_textBox_DoubleClick(object sender, EventArgs e)
        {
            m_textBox.SelectAll();
        }
    }
}
