/*
 * Shows a modeless, always-on-top find window. Its controls edit a SearchOptions object that is
 * shared by reference with the caller, so whoever handles the find event sees each change at once.
 * The constructor copies the options into the controls. Load restores the window position and the
 * recent-pattern list from the application config, and FormClosing writes them back. Pressing Find
 * or Return only raises find; the dialog does no searching itself.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
  public class SearchDialog : IxdalinForm
  {
    /// <summary>
    /// Same instance the creator passed in; the change handlers below write straight into it.
    /// </summary>
    private SearchOptions m_searchOptions;
    /// <summary>
    /// True only while the constructor copies options into the controls, so the change handlers
    /// ignore those updates instead of writing the values back.
    /// </summary>
    private bool m_init;
    private System.Windows.Forms.Label m_labelPattern;
    private System.Windows.Forms.ComboBox m_comboBoxPattern;
    private System.Windows.Forms.GroupBox m_groupBoxFindDirection;
    private System.Windows.Forms.RadioButton m_radioButtonFindDown;
    private System.Windows.Forms.RadioButton m_radioButtonFindUp;
    private System.Windows.Forms.CheckBox m_checkBoxFindMatchWholeWordOnly;
    private System.Windows.Forms.CheckBox m_checkBoxFindMatchCase;
    private Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button m_buttonFind;
    private Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button m_buttonClose;

    private string tr(string text)
    {
      return Translator.Translate("SearchDialog", text);
    }

    public delegate void FindEvent();
    public event FindEvent find;

    #region Windows Code

    public SearchDialog( SearchOptions so )
    {
      InitializeComponent();
      //Ixdalin-Design
      this.BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;

      m_init = true;
      m_searchOptions = so;
      // Makes Esc close the dialog through the Close button.
      CancelButton = m_buttonClose;
      m_checkBoxFindMatchCase.Checked = m_searchOptions.MatchCase;
      m_checkBoxFindMatchWholeWordOnly.Checked = m_searchOptions.MatchWholeWordOnly;
      if( so.DirectionDown == true )
      {
        m_radioButtonFindDown.Checked = true;
      }
      else
      {
        m_radioButtonFindUp.Checked = true;
      }
      m_init = false;
    }

    /// <summary>
    /// Raises find only when someone has subscribed; with no subscriber, the Find button and the
    /// Return key do nothing.
    /// </summary>
    public void Find()
    {
      if( find != null )
        find();
    }


    /// <summary>
    /// The saved Pattern key (the last used text) goes first in the list, followed by Pattern1 to
    /// Pattern10 minus any copy of it; e.g. Pattern "abc" with Pattern1 "abc" and Pattern2 "x"
    /// gives the items abc, x.
    /// </summary>
    private void SearchDialog_Load(object sender, System.EventArgs e)
    {
      Top = Config.GetInt32Value( Config.ConfigFile.AppConfig, "/config/ConfigManager/SearchDialog/Top", 200 );
      Left = Config.GetInt32Value( Config.ConfigFile.AppConfig, "/config/ConfigManager/SearchDialog/Left", 200 );

      string pattern = Config.GetValue( Config.ConfigFile.AppConfig, "/config/ConfigManager/SearchDialog/Pattern", "" );
      if( pattern.Length > 0 )
        m_comboBoxPattern.Items.Add( pattern );
      string str = "";
      for( int i = 1; i <= 10; i++ )
      {
        str = Config.GetValue( Config.ConfigFile.AppConfig, "/config/ConfigManager/SearchDialog/Pattern" + i.ToString(), "" );
        if( (str.Length > 0) && (pattern != str) )
          m_comboBoxPattern.Items.Add( str );
      }
      // m_init is already false here, so setting Text or SelectedIndex also updates
      // m_searchOptions.Pattern through TextChanged; with an empty option pattern, the first
      // history entry becomes the active pattern.
      if( m_searchOptions.Pattern.Length > 0 )
        m_comboBoxPattern.Text = m_searchOptions.Pattern;
      if( (m_comboBoxPattern.Text.Length == 0) && (m_comboBoxPattern.Items.Count > 0) )
        m_comboBoxPattern.SelectedIndex = 0;
    }

    /// <summary>
    /// Stores the current text under Pattern and the other list items, in list order and skipping
    /// that text, under Pattern1 upward, at most ten; e.g. items a, b, c with text b store Pattern
    /// b, Pattern1 a, Pattern2 c.
    /// </summary>
    private void SearchDialog_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
    {
      // Dialog-Position im Config speichern
      Config.SetDialogPos( "/config/ConfigManager/SearchDialog", this );
      // Suche-String
      string pattern = m_comboBoxPattern.Text;
      Config.SetValue( Config.ConfigFile.AppConfig, "/config/ConfigManager/SearchDialog/Pattern", pattern );
      string str = "";
      int i = 1;
      for( int n = 0; n < m_comboBoxPattern.Items.Count; n++ )
      {
        if( i > 10 )
          break;
        str = m_comboBoxPattern.Items[n].ToString();
        if( pattern != str )
        {
          Config.SetValue( Config.ConfigFile.AppConfig, "/config/ConfigManager/SearchDialog/Pattern" + i.ToString(), str );
          i++;
        }
      }
      for( ; i <= 10; i++ )
        Config.SetValue( Config.ConfigFile.AppConfig, "/config/ConfigManager/SearchDialog/Pattern" + i.ToString(), "" );
    }


    private void m_buttonFind_Click(object sender, System.EventArgs e)
    {
      Find();
    }

    private void m_buttonClose_Click(object sender, System.EventArgs e)
    {
      Close();
    }

    /// <summary>
    /// KeyPreview is on, so Return triggers a search whichever control has focus.
    /// </summary>
    private void SearchDialog_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      if( e.KeyCode == Keys.Return )
        Find();
    }

    private void m_comboBoxPattern_TextChanged(object sender, System.EventArgs e)
    {
      if( m_init == true )
        return;
      m_searchOptions.Pattern = m_comboBoxPattern.Text;
    }

    private void m_checkBoxFindMatchCase_CheckedChanged(object sender, System.EventArgs e)
    {
      if( m_init == true )
        return;
      m_searchOptions.MatchCase = m_checkBoxFindMatchCase.Checked;
    }

    private void m_checkBoxFindMatchWholeWordOnly_CheckedChanged(object sender, System.EventArgs e)
    {
      if( m_init == true )
        return;
      m_searchOptions.MatchWholeWordOnly = m_checkBoxFindMatchWholeWordOnly.Checked;
    }

    /// <summary>
    /// Only Down has a handler; checking Up unchecks Down, which raises this event too, so both
    /// choices reach DirectionDown.
    /// </summary>
    private void m_radioButtonFindDown_CheckedChanged(object sender, System.EventArgs e)
    {
      if( m_init == true )
        return;
      m_searchOptions.DirectionDown = m_radioButtonFindDown.Checked;
    }

    protected override void Dispose(bool disposing)
    {
      if( disposing && components != null )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Vom Windows Form Designer generierter Code

    /// <summary>
    /// Erforderliche Designervariable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Erforderliche Methode für die Designerunterstützung. 
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    private void InitializeComponent()
    {
      this.m_labelPattern = new System.Windows.Forms.Label();
      this.m_comboBoxPattern = new System.Windows.Forms.ComboBox();
      this.m_groupBoxFindDirection = new System.Windows.Forms.GroupBox();
      this.m_radioButtonFindDown = new System.Windows.Forms.RadioButton();
      this.m_radioButtonFindUp = new System.Windows.Forms.RadioButton();
      this.m_checkBoxFindMatchWholeWordOnly = new System.Windows.Forms.CheckBox();
      this.m_checkBoxFindMatchCase = new System.Windows.Forms.CheckBox();
      this.m_buttonFind = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
      this.m_buttonClose = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
      this.m_groupBoxFindDirection.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_labelPattern
      // 
      this.m_labelPattern.AutoSize = true;
      this.m_labelPattern.Location = new System.Drawing.Point(12, 19);
      this.m_labelPattern.Name = "m_labelPattern";
      this.m_labelPattern.Size = new System.Drawing.Size(41, 13);
      this.m_labelPattern.TabIndex = 0;
      this.m_labelPattern.Text = "Pattern";
      // 
      // m_comboBoxPattern
      // 
      this.m_comboBoxPattern.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.m_comboBoxPattern.FormattingEnabled = true;
      this.m_comboBoxPattern.Location = new System.Drawing.Point(71, 16);
      this.m_comboBoxPattern.Name = "m_comboBoxPattern";
      this.m_comboBoxPattern.Size = new System.Drawing.Size(256, 21);
      this.m_comboBoxPattern.TabIndex = 0;
      this.m_comboBoxPattern.TextChanged += new System.EventHandler(this.m_comboBoxPattern_TextChanged);
      // 
      // m_groupBoxFindDirection
      // 
      this.m_groupBoxFindDirection.Controls.Add(this.m_radioButtonFindDown);
      this.m_groupBoxFindDirection.Controls.Add(this.m_radioButtonFindUp);
      this.m_groupBoxFindDirection.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.m_groupBoxFindDirection.Location = new System.Drawing.Point(191, 52);
      this.m_groupBoxFindDirection.Name = "m_groupBoxFindDirection";
      this.m_groupBoxFindDirection.Size = new System.Drawing.Size(136, 48);
      this.m_groupBoxFindDirection.TabIndex = 19;
      this.m_groupBoxFindDirection.TabStop = false;
      this.m_groupBoxFindDirection.Text = "Direction";
      // 
      // m_radioButtonFindDown
      // 
      this.m_radioButtonFindDown.AutoSize = true;
      this.m_radioButtonFindDown.Checked = true;
      this.m_radioButtonFindDown.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.m_radioButtonFindDown.Location = new System.Drawing.Point(71, 19);
      this.m_radioButtonFindDown.Name = "m_radioButtonFindDown";
      this.m_radioButtonFindDown.Size = new System.Drawing.Size(59, 18);
      this.m_radioButtonFindDown.TabIndex = 1;
      this.m_radioButtonFindDown.TabStop = true;
      this.m_radioButtonFindDown.Text = "Down";
      this.m_radioButtonFindDown.CheckedChanged += new System.EventHandler(this.m_radioButtonFindDown_CheckedChanged);
      // 
      // m_radioButtonFindUp
      // 
      this.m_radioButtonFindUp.AutoSize = true;
      this.m_radioButtonFindUp.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.m_radioButtonFindUp.Location = new System.Drawing.Point(6, 19);
      this.m_radioButtonFindUp.Name = "m_radioButtonFindUp";
      this.m_radioButtonFindUp.Size = new System.Drawing.Size(45, 18);
      this.m_radioButtonFindUp.TabIndex = 0;
      this.m_radioButtonFindUp.Text = "Up";
      // 
      // m_checkBoxFindMatchWholeWordOnly
      // 
      this.m_checkBoxFindMatchWholeWordOnly.AutoSize = true;
      this.m_checkBoxFindMatchWholeWordOnly.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.m_checkBoxFindMatchWholeWordOnly.Location = new System.Drawing.Point(15, 76);
      this.m_checkBoxFindMatchWholeWordOnly.MaximumSize = new System.Drawing.Size(168, 0);
      this.m_checkBoxFindMatchWholeWordOnly.Name = "m_checkBoxFindMatchWholeWordOnly";
      this.m_checkBoxFindMatchWholeWordOnly.Size = new System.Drawing.Size(141, 18);
      this.m_checkBoxFindMatchWholeWordOnly.TabIndex = 2;
      this.m_checkBoxFindMatchWholeWordOnly.Text = "Match whole word only";
      this.m_checkBoxFindMatchWholeWordOnly.CheckedChanged += new System.EventHandler(this.m_checkBoxFindMatchWholeWordOnly_CheckedChanged);
      // 
      // m_checkBoxFindMatchCase
      // 
      this.m_checkBoxFindMatchCase.AutoSize = true;
      this.m_checkBoxFindMatchCase.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.m_checkBoxFindMatchCase.Location = new System.Drawing.Point(15, 52);
      this.m_checkBoxFindMatchCase.MaximumSize = new System.Drawing.Size(168, 0);
      this.m_checkBoxFindMatchCase.Name = "m_checkBoxFindMatchCase";
      this.m_checkBoxFindMatchCase.Size = new System.Drawing.Size(88, 18);
      this.m_checkBoxFindMatchCase.TabIndex = 1;
      this.m_checkBoxFindMatchCase.Text = "Match case";
      this.m_checkBoxFindMatchCase.CheckedChanged += new System.EventHandler(this.m_checkBoxFindMatchCase_CheckedChanged);
      // 
      // m_buttonFind
      // 
      this.m_buttonFind.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_buttonFind.Location = new System.Drawing.Point(171, 114);
      this.m_buttonFind.Name = "m_buttonFind";
      this.m_buttonFind.Size = new System.Drawing.Size(75, 23);
      this.m_buttonFind.TabIndex = 3;
      this.m_buttonFind.Text = "Find";
      this.m_buttonFind.UseVisualStyleBackColor = true;
      this.m_buttonFind.Click += new System.EventHandler(this.m_buttonFind_Click);
      // 
      // m_buttonClose
      // 
      this.m_buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.m_buttonClose.Location = new System.Drawing.Point(252, 114);
      this.m_buttonClose.Name = "m_buttonClose";
      this.m_buttonClose.Size = new System.Drawing.Size(75, 23);
      this.m_buttonClose.TabIndex = 4;
      this.m_buttonClose.Text = "Close";
      this.m_buttonClose.UseVisualStyleBackColor = true;
      this.m_buttonClose.Click += new System.EventHandler(this.m_buttonClose_Click);
      // 
      // SearchDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(339, 147);
      this.Controls.Add(this.m_buttonClose);
      this.Controls.Add(this.m_buttonFind);
      this.Controls.Add(this.m_groupBoxFindDirection);
      this.Controls.Add(this.m_checkBoxFindMatchWholeWordOnly);
      this.Controls.Add(this.m_checkBoxFindMatchCase);
      this.Controls.Add(this.m_comboBoxPattern);
      this.Controls.Add(this.m_labelPattern);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.KeyPreview = true;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SearchDialog";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Search";
      this.TopMost = true;
      this.Load += new System.EventHandler(this.SearchDialog_Load);
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SearchDialog_FormClosing);
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SearchDialog_KeyDown);
      this.m_groupBoxFindDirection.ResumeLayout(false);
      this.m_groupBoxFindDirection.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion

    #endregion

  }
}
