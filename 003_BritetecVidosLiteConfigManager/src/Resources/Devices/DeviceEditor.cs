/*
 * A modal dialog where the user enters a device URL and picks a device type from a two-level
 * family and variant list, then hands the request to a creation callback. The constructor builds
 * m_typeTree from DeviceTypes.DeviceTypeInfo, and the family combo's text selects which inner
 * dictionary SetTypeList loads into the variant combo. Choosing a variant runs SetCurrentType,
 * which rewrites the URL's scheme through SetPrefixInURL and RemovePrefix. Every text change is
 * validated by OnTextChanged, which enables or disables OK. The OK handler normalises the URL and
 * protocol and invokes CreateAction, then either closes or waits for OnCreateDeviceFinished;
 * m_init mutes the selection handlers while lists are filled in code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using System.Linq;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.RcppTools;
using System.Media;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using System.ComponentModel;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Icons;
using Button = Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button;
using TextBox = Britetec.VidosLite.ConfigManager.Design.GalvoBex.TextBox;
using CheckBox = Britetec.VidosLite.ConfigManager.Design.GalvoBex.CheckBox;
using Label = Britetec.VidosLite.ConfigManager.Design.GalvoBex.Label;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
  public class DeviceEditor : Form
  {
    /// <summary>
    /// True while the constructor or SetTypeList fills the combos, so their SelectedIndexChanged
    /// handlers return at once instead of re-entering SetTypeList or SetCurrentType.
    /// </summary>
    private bool m_init = true;
    /// <summary>
    /// Maps family display text to (translated variant name → DeviceType); SetTypeList looks
    /// families up by the family combo's Text, so outer keys must equal the strings added to that
    /// combo.
    /// </summary>
    private Dictionary<string, Dictionary<string, DeviceType>> m_typeTree = new Dictionary<string, Dictionary<string, DeviceType>>();
    private static readonly string BVMS = "bvms";
    /// <summary>
    /// When true the status label stays visible and OK does not close the dialog; closing then
    /// waits for a successful OnCreateDeviceFinished.
    /// </summary>
    private bool m_watchCreationStatus = false;
    /// <summary>
    /// Invoked with null once OK has validated the URL; the receiver reads URL, DeviceType and
    /// ManagedbyVRM from the dialog.
    /// </summary>
    public Action<object> CreateAction;
    /// <summary>
    /// The value -1 makes InitializeComponent use the width WinUtil measures for "30chars".
    /// </summary>
    private int m_prefWidth = -1;

    private DropDownList m_comboBoxGroup;
    private Button m_buttonOK;
    private Button m_buttonCancel;
    private TextBox m_textBoxURL;
    private CheckBox m_chkboxVRM;
    private DropDownList m_comboBoxType;
    private Label m_labelStatus;
    private Panel m_buttonsPanel;
    private TableLayoutPanel m_tableLayoutPanel;
    private Container components;

    //URL
    private Url m_url = new Url("");
    public Url URL
    {
      get { return m_url; }
      set { m_url = value; }
    }
    #region Properties
    /// <summary>
    /// Reads the Tag of the selected variant item, or None when nothing is selected.
    /// </summary>
    public DeviceType DeviceType
    {
      get
      {
        ComboBoxItem typeItem = (ComboBoxItem)m_comboBoxType.SelectedItem;
        if (typeItem == null)
          return DeviceType.None;
        return (DeviceType)typeItem.Tag;
      }
      set
      {
        // Only the current variant list is searched by translated display text; if no entry
        // matches, the selection and URL prefix stay as they were.
        var sIndex = m_comboBoxType.FindString(tr(DeviceTypes.GetTypeString(value)));
        if (sIndex >= 0)
        {
          m_comboBoxType.SelectedIndex = sIndex;
          SetCurrentType();
        }
      }
    }
    public Boolean ManagedbyVRM
    {
      get { return m_chkboxVRM.Checked; }
    }
    #endregion

    /// <summary>
    /// Translates under the "DeviceEditor" context; family keys and variant names are stored
    /// translated, so all lookups compare translated strings.
    /// </summary>
    private String tr(String text)
    {
      return Translator.Translate("DeviceEditor", text);
    }



    #region c'ctor and d'ctor

    //Init
    public DeviceEditor(Boolean showRecordingFlag, bool watchCreationStatus = false)
    {
      InitializeComponent();
      Icon = IconManager.CmIcon;
      Text = tr("Device Editor");
      m_textBoxURL.Label = tr("URL");
      m_comboBoxGroup.Label = tr("Device family");
      m_comboBoxType.Label = tr("Variant");
      m_buttonOK.Text = tr("OK");
      m_buttonCancel.Text = tr("Cancel");
      BackColor = ColorScheme.DialogBackgroundColor;
      if (showRecordingFlag)
      {
        m_chkboxVRM.Label = tr("Recording");
        m_chkboxVRM.Text = tr("Managed by VRM");
      }
      else
        m_chkboxVRM.Visible = false;

      m_watchCreationStatus = watchCreationStatus;

      if (!m_watchCreationStatus)
        m_labelStatus.Visible = false;

      IxdalinDialog.SetStartPosition(this);
      m_textBoxURL.TextChanged += OnTextChanged;
      m_textBoxURL.PreviewKeyDown += M_textBoxURL_PreviewKeyDown;
      // The default scheme is prefilled with the caret at its end so the user types only the host;
      // assigning Text already runs OnTextChanged.
      m_textBoxURL.Text = CMSecurity.DefaultProtocol + "://";
      m_textBoxURL.SelectionStart = m_textBoxURL.Text.Length;
      m_textBoxURL.SelectionLength = 0;

      // These three entries are skipped in the loop below and added later as fixed single-entry
      // families at the top of the family list.
      string autodetectText = tr("<Auto detect>");
      string bvmsProviderText = tr(DeviceTypes.GetDeviceTypeInfo(DeviceType.RecordingUnitStarter | 
        DeviceType.Bvms).Name);
      string genConnectionText = tr(DeviceTypes.GetDeviceTypeInfo(DeviceType.GenericConnection).Name);

      HashSet<string> handledNames = new HashSet<string>();
      Dictionary<string, Dictionary<string, DeviceType>> groupLookup = new Dictionary<string, Dictionary<string, DeviceType>>();

      foreach (KeyValuePair<DeviceType, DeviceTypeInfo> typePair in DeviceTypes.DeviceTypeInfo)
      {
        switch (typePair.Key)
        {
          case DeviceType.None:
          case DeviceType.GenericConnection:
          case DeviceType.Gateway:
          case DeviceType.RecordingUnitStarter | DeviceType.Bvms:
            continue;
        }
        // Several DeviceType values can share one Name; only the first met in enumeration order is
        // listed.
        if (handledNames.Contains(typePair.Value.Name))
          continue;
        handledNames.Add(typePair.Value.Name);

        string name = tr(typePair.Value.Name);
        string group = "";
        // The family is the text before the first space, e.g. "Alpha Beta 2" goes to "Alpha"; a
        // name without a space, or one starting with a space, becomes its own family.
        int nSplitIndex = name.IndexOf(' ');
        if (nSplitIndex > 0)
          group = name.Substring(0, nSplitIndex);
        else
          group = name;

        // With the recording flag, the listed generic types are always kept, cameras are dropped
        // unless they belong to the VIP X family, and the CameraDevice entries are dropped too.
        if (showRecordingFlag)
        {
          switch (typePair.Key)
          {
            case DeviceType.Generic:
            case DeviceType.Generic | DeviceType.Integra:
            case DeviceType.Generic | DeviceType.Integra_Monitor_Unit:
            case DeviceType.Generic | DeviceType.Onvif_Xprotect:
              AddTypeTreeItem(groupLookup, group, name, typePair.Key);
              continue;
            default:
              // keep VIP non cameras
              if (!VersionTools.IsVipXFamily(typePair.Value) && typePair.Value.FeatureSet.HasFlag(DeviceFeature.Camera))
                continue;
              switch(typePair.Key)
              {
                case DeviceType.CameraDevice:
                case DeviceType.CameraDevice|DeviceType.AO4C0R4S:
                  continue;
                default:
                  break;
              }
              break;
          }
        }

        // These BVMS types are never offered, although SetCurrentType and the OK handler still
        // treat them.
        switch (typePair.Key) 
        {
          case DeviceType.BvmsEncoder:
          case DeviceType.BvmsCAmeraServerEncoder:
          case DeviceType.BvmsDecoder:
          case DeviceType.BvmsCameraServerRelayEncoder:
            continue;
          default:
            break;
        }
        
        // init tree data structure
        AddTypeTreeItem(groupLookup, group, name, typePair.Key);
      }

      Dictionary<string, DeviceType> remainderDtDictionary = new Dictionary<string, DeviceType>();

      // clean data structure
      foreach (KeyValuePair<string, Dictionary<string, DeviceType>> groupPair in groupLookup)
      {
        // Families with at least five variants get their own entry; smaller ones are pooled, e.g.
        // a family of three variants ends up under "<Other>".
        if (groupPair.Value.Count >= 5)
        {
          // add group to combobox list
          m_typeTree.Add(groupPair.Key, groupPair.Value);
        }
        else
        {
          foreach (KeyValuePair<string, DeviceType> typePair in groupPair.Value)
          {
            // add to other group;
            remainderDtDictionary.Add(typePair.Key, typePair.Value);
          }
        }
      }
      // "<Other>" is added even when empty; SetTypeList then hides the variant combo.
      m_typeTree.Add("<"+tr("Other")+">", remainderDtDictionary);

      // Each fixed family holds one variant with the same text, so SetTypeList hides the variant
      // combo for it.
      AddTypeTreeItem(m_typeTree, autodetectText, autodetectText, DeviceType.None);
      AddTypeTreeItem(m_typeTree, bvmsProviderText, bvmsProviderText, DeviceType.RecordingUnitStarter | DeviceType.Bvms);
      AddTypeTreeItem(m_typeTree, genConnectionText, genConnectionText, DeviceType.GenericConnection);

      HashSet<string> addedSet = new HashSet<string>();
      // first: group items
      // auto detect
      foreach (string code in new string[] { autodetectText, bvmsProviderText, genConnectionText })
      {
        m_comboBoxGroup.Items.Add(code);
        addedSet.Add(code);
      }

      // The remaining families are sorted by the default string comparer, while the three fixed
      // ones stay first in their given order.
      SortedList<string, string> items = new SortedList<string, string>();
      foreach (string group in m_typeTree.Keys)
      {
        if (addedSet.Contains(group))
          continue;

        items.Add(group, group);
      }
      foreach (string group in items.Keys)
      {
        m_comboBoxGroup.Items.Add(group);
      }

      // show group items
      m_comboBoxGroup.SelectedIndex = 0;
      // Setting SelectedIndex fires the handler while m_init is still true, so the first variant
      // list is loaded here.
      SetTypeList();

      m_init = false;
    }

    private void M_textBoxURL_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
      // OK Button automatically disables after pressing it
      // so this is needed to actually execute the code manually
      if (e.KeyCode == Keys.Return && m_buttonOK.Enabled)
      {
        m_buttonOK_Click(this, new EventArgs());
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
    #endregion

    #region System.Windows.Forms code
    /// <summary>
    /// Lays out one column of six rows: URL, family, variant, recording check box, status and
    /// buttons; OK starts disabled until OnTextChanged accepts the text.
    /// </summary>
    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(DeviceEditor));
      m_comboBoxGroup = new DropDownList();
      m_buttonOK = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
      m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
      m_textBoxURL = new TextBox(TextBox.TextStyle.WarningRect);
      m_chkboxVRM = new CheckBox();
      m_comboBoxType = new DropDownList();
      m_labelStatus = new Label();
      m_buttonsPanel = new Panel();
      m_tableLayoutPanel = new TableLayoutPanel();
      double doubleWidth = 0;
      WinUtil.TryGetSizeDouble("30chars", out doubleWidth);
      int prefWidth = m_prefWidth != -1 ? m_prefWidth : (int)doubleWidth;
      m_buttonsPanel.SuspendLayout();
      m_tableLayoutPanel.SuspendLayout();
      SuspendLayout();
      // 
      // m_buttonsPanel
      // 
      m_buttonsPanel.Name = "m_buttonsPanel";
      m_buttonsPanel.Size = new Size(prefWidth, WinUtil.REM_3_0);
      m_buttonsPanel.TabIndex = 5;
      
      m_buttonsPanel.Margin = new Padding(WinUtil.REM_0_25, WinUtil.REM_1, WinUtil.REM_0_25, 0);
      // 
      // m_buttonCancel
      // 
      m_buttonCancel.Name = "m_buttonCancel";
      m_buttonCancel.TabIndex = 5;

      m_buttonCancel.Width = (prefWidth - WinUtil.REM_0_5) / 2;
      m_buttonCancel.Location = new Point(m_buttonsPanel.Width - m_buttonCancel.Width, 0);
      m_buttonCancel.Padding = new Padding(0);
      m_buttonCancel.DialogResult = DialogResult.Cancel;
      // 
      // m_buttonOK
      // 
      m_buttonOK.Name = "m_buttonOK";
      m_buttonOK.TabIndex = 5;

      m_buttonOK.Width = (prefWidth - WinUtil.REM_0_5) / 2;
      m_buttonOK.Padding = new Padding(0);
      m_buttonOK.Location = new Point(0, 0);

      m_buttonOK.Click += m_buttonOK_Click;
      m_buttonOK.Enabled = false;
      m_buttonsPanel.Controls.Add(m_buttonCancel);
      m_buttonsPanel.Controls.Add(m_buttonOK);
      // 
      // m_textBoxURL
      // 
      m_textBoxURL.Name = "m_textBoxUser";
      m_textBoxURL.TabIndex = 1;
      m_textBoxURL.Label = "URL";
      m_textBoxURL.Width = prefWidth;
      // 
      // m_comboBoxGroup
      // 
      m_comboBoxGroup.Name = "m_comboBoxGroup";
      m_comboBoxGroup.TabIndex = 2;
      m_comboBoxGroup.Label = "Group";
      m_comboBoxGroup.Width = prefWidth;
      m_comboBoxGroup.SelectedIndexChanged += m_comboBoxGroup_SelectedIndexChanged;
      // 
      // m_chkboxVRM
      // 
      m_chkboxVRM.AutoSize = true;
      m_chkboxVRM.Checked = true;
      m_chkboxVRM.CheckState = CheckState.Checked;
      m_chkboxVRM.Location = new Point(149, 83);
      m_chkboxVRM.Name = "m_chkboxVRM";
      m_chkboxVRM.Size = new Size(112, 17);
      m_chkboxVRM.TabIndex = 3;
      m_chkboxVRM.Text = "Managed by VRM";
      m_chkboxVRM.UseVisualStyleBackColor = true;
      // 
      // m_comboBoxType
      // 
      m_comboBoxType.Name = "m_comboBoxType";
      m_comboBoxType.TabIndex = 3;
      m_comboBoxType.Label = "URL";
      m_comboBoxType.Width = prefWidth;
      m_comboBoxType.FormattingEnabled = true;
      m_comboBoxType.SelectedIndexChanged += m_comboBoxType_SelectedIndexChanged;
      // 
      // m_labelStatus
      // 
      m_labelStatus.Dock = DockStyle.Top;
      m_labelStatus.Location = new Point(146, 108);
      m_labelStatus.Margin = new Padding(0, 5, 0, 0);
      m_labelStatus.Name = "m_labelStatus";
      m_labelStatus.Size = new Size(287, 40);
      m_labelStatus.TabIndex = 12;
      m_labelStatus.TextAlign = ContentAlignment.MiddleLeft;
      // 
      // m_tableLayoutPanel
      // 
      m_tableLayoutPanel.AutoSize = true;
      m_tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      m_tableLayoutPanel.ColumnCount = 1;
      m_tableLayoutPanel.RowCount = 6;
      m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
      m_tableLayoutPanel.Controls.Add(m_textBoxURL, 0, 0);
      m_tableLayoutPanel.Controls.Add(m_comboBoxGroup, 0, 1);
      m_tableLayoutPanel.Controls.Add(m_comboBoxType, 0, 2);
      m_tableLayoutPanel.Controls.Add(m_chkboxVRM, 0, 3);
      m_tableLayoutPanel.Controls.Add(m_labelStatus, 0, 4);
      m_tableLayoutPanel.Controls.Add(m_buttonsPanel, 0, 5);
      m_tableLayoutPanel.Location = new Point(0);
      m_tableLayoutPanel.Name = "m_tableLayoutPanel";
      m_tableLayoutPanel.Size = new Size(prefWidth+WinUtil.REM_1, 199);
      m_tableLayoutPanel.TabIndex = 2;
      m_tableLayoutPanel.Padding = new Padding(WinUtil.REM_0_5);
      m_tableLayoutPanel.TabStop = true;
      // 
      // DeviceEditor
      // 
      AcceptButton = m_buttonOK;
      AutoScaleDimensions = new SizeF(m_tableLayoutPanel.Size.Width, 70);
      AutoScaleMode = AutoScaleMode.None;
      AutoSize = true;
      AutoSizeMode = AutoSizeMode.GrowAndShrink;
      ClientSize = new Size(m_tableLayoutPanel.Size.Width, 70);
      Controls.Add(m_tableLayoutPanel);
      AcceptButton = m_buttonOK;
      CancelButton = m_buttonCancel;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      MinimumSize = new Size(m_tableLayoutPanel.Size.Width, 70);
      Name = "DeviceEditor";
      Text = "Device Editor";
      TopMost = true;
      Shown += DeviceEditor_Shown;
      m_buttonsPanel.ResumeLayout();
      m_tableLayoutPanel.ResumeLayout(false);
      m_tableLayoutPanel.PerformLayout();
      ResumeLayout(false);
      PerformLayout();
    }
    #endregion

    /// <summary>
    /// Creates the family on first use; a duplicate variant name keeps its first DeviceType.
    /// </summary>
    private void AddTypeTreeItem(Dictionary<string, Dictionary<string, DeviceType>> typeTree, string prefix,
      string name, DeviceType deviceType)
    {
      Dictionary<string, DeviceType> group = null;
      // if not exists
      if (!typeTree.TryGetValue(prefix, out group))
      {
        group = new Dictionary<string, DeviceType>();
        typeTree.Add(prefix, group);
      }

      // add only if not exists - to avoid duplicates
      if (!group.ContainsKey(name))
      {
        group.Add(name, deviceType);
      }
    }

    /// <summary>
    /// Hides the variant combo when the family is unknown or empty; otherwise fills, sorts, selects
    /// the first item and applies it, showing the combo only when there is more than one choice.
    /// </summary>
    private void SetTypeList()
    {
      m_comboBoxType.Items.Clear();

      Dictionary<string, DeviceType> group = null;
      if (!m_typeTree.TryGetValue(m_comboBoxGroup.Text, out group) || group.Count == 0)
      {
        m_comboBoxType.Visible = false;
        return;
      }
      m_comboBoxType.Visible = true;
      m_init = true;
      foreach (KeyValuePair<string, DeviceType> typePair in group)
      {
        m_comboBoxType.Items.Add(new ComboBoxItem(typePair.Key, typePair.Value));
      }
      m_comboBoxType.Sorted = true;
      m_comboBoxType.SelectedIndex = 0;
      SetCurrentType();
      m_comboBoxType.Visible = (group.Count > 1);
      m_init = false;
    }

    private void SetCurrentType()
    {
      ComboBoxItem typeItem = (ComboBoxItem)m_comboBoxType.SelectedItem;
      if (typeItem == null)
        return;
      m_textBoxURL.Enabled = true;
      switch ((DeviceType)typeItem.Tag)
      {
        case DeviceType.Encoder:
        case DeviceType.AutoDome:
        case DeviceType.HSDome:
        case DeviceType.DSDome:
        case DeviceType.ProtectionDome:
        case DeviceType.InspectionDome:
        case DeviceType.MicropointEx:
        case DeviceType.MicropointEx_BRS:
        case DeviceType.UHD30X_Autodome_II_Ultra:
        case DeviceType.UHD30X_Autodome_II_Ultra_4K:
        case DeviceType.UHD20X_Autodome_II_Ultra:
        case DeviceType.UHD_Autodome_II_5100i_Hybrid:
        case DeviceType.UHD_Autodome_II_5100i_Covert:
          SetPrefixInURL("");
          break;
        case DeviceType.BvmsEncoder:
        case DeviceType.BvmsCAmeraServerEncoder:
        case DeviceType.BvmsCameraServerRelayEncoder:
        case DeviceType.RecordingUnitStarter:
          SetPrefixInURL("bvms://");
          break;
        default:
          SetPrefixInURL(CMSecurity.DefaultProtocol + "://", false);
          break;
      }
    }

    // prefix with ending
    private void SetPrefixInURL(string prefix, bool overrideVal = true)
    {
      if (prefix.Length == 0)
      {
        RemovePrefix();
        return;
      }
      if (m_textBoxURL.Text.Length == 0)
        return;
      if (m_textBoxURL.Text.StartsWith(prefix))
        return;
      if (m_textBoxURL.Text.Contains("://") && !overrideVal && !(m_textBoxURL.Text.Contains("bvms://")))
        return;
      RemovePrefix();
      m_textBoxURL.Text = prefix + m_textBoxURL.Text;
      URL = new Url(m_textBoxURL.Text);
    }

    // replace prefix
    private void RemovePrefix()
    {
      string textBoxUrlString = m_textBoxURL.Text;
      int IndexOfProtocol = textBoxUrlString.IndexOf("://");
      if (IndexOfProtocol < 0)
        return;
      m_textBoxURL.Text = textBoxUrlString.Substring(IndexOfProtocol + 3);
      URL = new Url(m_textBoxURL.Text);
    }

    private bool IPv4OutOfRange()
    {
      if (m_url.IpAddressV4.StartsWith("0.0.0"))
        return true;
      string[] arr = m_url.IpAddressV4.Split('.');
      int nArrStart = 0;

      if (arr.Length != 4)
        return true;
      if (!int.TryParse(arr[0], out nArrStart) || nArrStart > 223) 
        return true;

      return false;
    }

    /// <summary>
    /// The finish notice is marshalled to the UI thread with BeginInvoke and dropped if the window
    /// handle does not exist; success closes the dialog, while a failure with a message shows it in
    /// red and beeps.
    /// </summary>
    public void OnCreateDeviceFinished(DeviceCreator dc, DCEventArgs e)
    {
      EventHandler eventHandler = (object sender, EventArgs ex) =>
      {
        if (e.Success)
          Close();
        else
        {
          if (!string.IsNullOrEmpty(e.ErrorMessage))
          {
            m_labelStatus.Text = e.ErrorMessage;
            m_labelStatus.ForeColor = Color.Red;
            SystemSounds.Beep.Play();
          }
        }

      };

      if (!IsHandleCreated)
        return;

      BeginInvoke(eventHandler);
    }

    private void DeviceEditor_Shown(object sender, EventArgs e)
    {
      m_tableLayoutPanel_Resize(sender, e);
    }

    private void m_tableLayoutPanel_Resize(object sender, EventArgs e)
    {
      // Height is the table's bottom plus one button height plus five REM_1 steps; this runs once
      // from the Shown handler.
      Height = m_tableLayoutPanel.Bottom + m_buttonOK.Height + WinUtil.REM_1*5;
    }

    /// <summary>
    /// Cancel is relabelled and the status text set before validation, so an invalid URL returns
    /// with these labels changed but every input still enabled.
    /// </summary>
    private void m_buttonOK_Click(object sender, EventArgs e)
    {
      m_buttonCancel.Text = tr("Close");
      m_labelStatus.Text = tr("Verifying device information ...");

      ComboBoxItem typeItem = (ComboBoxItem)m_comboBoxType.SelectedItem;
      if (typeItem == null)
        return;
      DeviceType deviceType = (DeviceType)typeItem.Tag;
      m_textBoxURL.Text = m_textBoxURL.Text.Trim();

      if (!m_url.ParseUrl(m_textBoxURL.Text, true) || (m_url.IPVersion == Url.IPVersionEn.IPv4 && IPv4OutOfRange()))
      {
        TopMostMessageBox.Show(tr("Invalid URL."), tr("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
          return;
      }
      m_buttonOK.Enabled = false;
      m_textBoxURL.Enabled = false;
      m_comboBoxGroup.Enabled = false;
      m_comboBoxType.Enabled = false;
      m_chkboxVRM.Enabled = false;

      // A suffix of only "/" is cleared, so "host/" and "host" yield the same URL.
      if (!String.IsNullOrEmpty(m_url.Suffix) && m_url.Suffix == "/")
        m_url.Suffix = null;

      DeviceTypeInfo dti = DeviceTypes.GetDeviceTypeInfo((DeviceType)typeItem.Tag);
      // With an unknown platform and no scheme typed, a device already known under this URL
      // supplies the type info that decides the default protocol below.
      if (dti.Platform == DTPlatform.Unknown && String.IsNullOrEmpty(m_url.Protocol))
      {
        IDevice dev = DeviceManager.GetDeviceByAllPossibleUrlID(m_url);
        if (dev != null)
          dti = dev.TypeInfo;        
      }
      switch (deviceType)
      {
        case DeviceType.BvmsEncoder:
        case DeviceType.BvmsCAmeraServerEncoder:
        case DeviceType.BvmsCameraServerRelayEncoder:
          DeviceType = DeviceType.RecordingUnitStarter;
          m_url.Protocol = BVMS;
          break;
      }

      // Input empty protocol in below cases adds default protocol as per policy.
      if (string.IsNullOrEmpty(m_url.Protocol))
      {
        // BVMS platforms get bvms; unknown, RCP+ or ONVIF types get the default protocol; any
        // other type keeps an empty protocol.
        if (dti.Platform.HasFlag(DTPlatform.Bvms))
          m_url.Protocol = BVMS;
        else if (dti.Platform == DTPlatform.Unknown || dti.Protocol.HasFlag(DTProtocol.RcpPlus) || dti.Platform == DTPlatform.Onvif)
          m_url.Protocol = CMSecurity.DefaultProtocol;
      }

      // A URL with the bvms scheme always switches the selected type to RecordingUnitStarter,
      // whatever variant was picked.
      if (m_url.Protocol == BVMS && deviceType != DeviceType.RecordingUnitStarter)
      {
        DeviceType = DeviceType.RecordingUnitStarter;
      }

      CreateAction?.Invoke(null);

      // Without status watching the dialog closes with OK at once; otherwise it stays open with
      // inputs disabled until OnCreateDeviceFinished.
      if (!m_watchCreationStatus)
      {
        DialogResult = DialogResult.OK;
        Close();
      }
    }

    private void m_comboBoxGroup_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (m_init)
        return;
      SetTypeList();
    }

    private void m_comboBoxType_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (m_init)
        return;
      SetCurrentType();
    }

    protected void OnTextChanged(object sender, EventArgs e)
    {
      if (m_url == null)
      {
        m_url = new Url();
      }
      // Just check, if IP address is valid.
      string strurlFlag = null;
      if (!m_url.ParseUrl(m_textBoxURL.Text, true) && !m_textBoxURL.Text.EndsWith("://"))
      {
        strurlFlag = DynTextBoxBase<WebDynTextBoxControl>.InvalidIP;
      }
      else
      {
        if (URL.Host == null && !m_textBoxURL.Text.EndsWith("://"))
        {
          strurlFlag = DynTextBoxBase<WebDynTextBoxControl>.InvalidIP;
        }
        string[] arrAllowedProtocols = new string[] { null, BVMS, "http", "https" };

        if (CMSecurity.EncryptConnection == CMSecurity.EncryptionEn.Required)
          arrAllowedProtocols = new string[] { null, BVMS, "https" };

        if (!arrAllowedProtocols.Contains(URL.Protocol))
          strurlFlag = tr("Protocol not allowed");
        else
        {
          // If IP address is valid. Check if domain name or sub domain name is correct.
          if (strurlFlag == null && !String.IsNullOrEmpty(URL.Host))
            strurlFlag = ContentCheck.Check(ContentType.host | ContentType.ipv4 | ContentType.ipv6, URL.Host);

          if (strurlFlag == null && URL.Host == "0.0.0.0")
            strurlFlag = DynTextBoxBase<WebDynTextBoxControl>.InvalidIP;
        }
      }

      // if the URL does not have IP set to red
      if (strurlFlag != null)
      {
        m_textBoxURL.SetDisplayStatus(ControlStatus.Error, strurlFlag);
        m_buttonOK.Enabled = false;
        return;
      }

      // all good
      m_textBoxURL.SetDisplayStatus(ControlStatus.Default, null);
      m_buttonOK.Enabled = true;
    }
  }
}
