/*
 * Bridges one VCA plugin, reached through the plugin control's live video, to the dynamic layout.
 * It caches the configuration bytes and mirrors them into the plugin while the plugin is
 * mirror-connected or online; otherwise it edits only the cached copy. Connection-state reports
 * drive OnConnectionStateChanged. On reaching the mirror-connected state, that method sets up the
 * property panel, syncs the tab and edit mode, and publishes the wrapper to the parent control.
 * Edit-mode and tab events from the plugin control show, hide or resize the panel and switch
 * display modes. Release clears the cached state, while Reset or a changed detector mode makes the
 * next Connect reload the plugin.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using PhotonFlowLib;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
  public class VCAConfigurationPluginWrapper
  {
    /// <summary>
    /// Connect and OnConnectionStateChanged compare the integer-cast state with this value to
    /// detect the error state.
    /// </summary>
    private const int VcaConfigStateError = 999;
    /// <summary>
    /// When the plugin reports this id, GetSizeFromPlugin skips the query and returns the default
    /// panel size.
    /// </summary>
    private const uint GenericPluginId = 327681;

    /// <summary>
    /// Cached configuration bytes. They are used alone while the plugin is not mirror-connected or
    /// online. Download and Release clear them so that the next read takes the plugin's copy.
    /// </summary>
    private byte[] m_vcaConfiguration = null;
    /// <summary>
    /// Set only after OnConnectionStateChanged finishes a mirror-connected setup. It decides
    /// whether the VcaConfiguration getter consults the plugin at all.
    /// </summary>
    private bool m_vcaConnected = false;
    /// <summary>
    /// OnConnectionStateChanged compares this previous state with the new one to spot the offline
    /// to mirror-connected transition.
    /// </summary>
    private VcaConfigStateEnum m_lastState = (VcaConfigStateEnum)(-1);
    private VCAPluginControl m_pluginControl = null;
    protected Britetec.VidosLite.ConfigManager.DynLayout.IDynControl m_parentDynControl;
    /// <summary>
    /// The last edit mode handled, so repeated notifications with the same value do nothing.
    /// Release sets it back to false.
    /// </summary>
    private bool m_lastEditMode = false;
    /// <summary>
    /// Set by Reset when a plugin was loaded, and by Connect on a detector mode change or an error
    /// state. While it is true, Connect reloads the plugin instead of reusing it.
    /// </summary>
    public bool m_reconnectPlugins = false;

    public event ConfigChanged configurationChanged;
    public event ElementChanged elementChanged
    {
      add { }
      remove { }
    }

    public byte[] VcaConfiguration
    {
      get
      {
        // The plugin's configuration is consulted only after a completed connection; before that
        // the cached bytes are returned as they are.
        if (m_vcaConnected)
        {
          try
          {
            if (VCA == null || VCA.Config == null)
              return null;

            if (VCA.ConnectionState == VcaConfigStateEnum.britetecMirrorConnected ||
                VCA.ConnectionState == VcaConfigStateEnum.britetecOnline)
            {
              VcaConfigData data = VCA.Config.Configuration;
              // The plugin holds no configuration yet, so the cached bytes are pushed into it, or
              // null is returned if nothing is cached either.
              if (data == null)
              {
                if (m_vcaConfiguration == null) return null;
                data = new VcaConfigDataClass();
                data.Buffer = m_vcaConfiguration;
                VCA.Config.Configuration = data;
              }
              // Refreshing the cache from the plugin means reads after a disconnect return the
              // latest bytes.
              m_vcaConfiguration = data.Buffer;
              return m_vcaConfiguration;
            }
            return m_vcaConfiguration;
          }
          catch { return null; }
        }
        return m_vcaConfiguration;
      }
      set
      {
        try
        {
          // Null or empty values are never pushed to the plugin, but they still replace the cache.
          // If the push throws, the assignment below is skipped and the cache keeps its old value.
          if (value != null && value.Length > 0 && VCA != null && VCA.Config != null)
          {
            if (VCA.ConnectionState == VcaConfigStateEnum.britetecMirrorConnected ||
                VCA.ConnectionState == VcaConfigStateEnum.britetecOnline)
            {
              VcaConfigData data = new VcaConfigDataClass();
              data.Buffer = value;
              VCA.Config.Configuration = data;
            }
          }
          m_vcaConfiguration = value;
        }
        catch { }
      }
    }

    private ConfigHelper VCA
    {
      // Null when the plugin control has no live video.
      get { return m_pluginControl.m_liveVideo == null ? null : m_pluginControl.m_liveVideo.Vca; }
    }

    public ILiveVideo LiveVideo
    {
      get { return m_pluginControl.m_liveVideo; }
    }

    private bool IsConnected
    {
      get { return VCA != null && VCA.IsConnected; }
    }
    
    /// <summary>
    /// Updates the VCA configuration with a list of tags. The vca plugin will be reconfigured only once
    /// with all tags.
    /// </summary>
    public bool SetConfigTags(List<VcaConfigTag> tags)
    {
      // An existing cached configuration is required because its first four bytes become the
      // header of the new buffer.
      if (tags == null || tags.Count == 0 || m_vcaConfiguration == null) return false;
      try
      {
        // When online or mirror-connected, the plugin receives a buffer holding only the header
        // and the new tags, so it is reconfigured once. The cache is left unchanged on this path.
        if (VCA != null && VCA.Config != null &&
            (VCA.ConnectionState == VcaConfigStateEnum.britetecMirrorConnected || VCA.ConnectionState == VcaConfigStateEnum.britetecOnline))
        {
          VcaConfigData data = new VcaConfigDataClass();
          // The size is 8 bytes plus each tag's length plus 4. For two tags of 10 and 6 bytes that
          // gives 8 + 14 + 10 = 32. Writing starts after the 4-byte header and advances by
          // whatever CopyTo returns, so any bytes not written stay zero.
          int len = 8;
          foreach (VcaConfigTag tag in tags) len += tag.Length + 4;
          byte[] buf = new byte[len];
          len = 4;
          Array.Copy(m_vcaConfiguration, 0, buf, 0, 4);
          // Sets bit 0x08 in the third header byte of the copy only; the cached header is not
          // touched.
          buf[2] |= 0x08;
          foreach (VcaConfigTag tag in tags) len += tag.CopyTo(buf, len);
          data.Buffer = buf;
          VCA.Config.Configuration = data;
          configurationChanged(false);
        }
        else
        {
          // When not connected, the tags are merged one by one into the cached buffer, and the
          // result replaces the cache.
          VcaConfiguration helper = new VcaConfiguration(m_vcaConfiguration);
          foreach (VcaConfigTag tag in tags) helper.InsertTag(tag);
          m_vcaConfiguration = helper.Buffer;
        }
      }
      catch
      {
        return false;
      }
      return true;
    }

    public virtual bool SetOption(string option, string value)
    {
      bool ret = false;
      try
      {
        // Returns true even when there is no plugin to receive the option; only an exception from
        // the plugin yields false.
        if (VCA != null && VCA.Config != null)
          VCA.Config.SetOption(option, value);
        ret = true;
      }
      catch (Exception)
      {
      }
      return ret;
    }

    public virtual string GetOption(string option)
    {
      string ret = "";
      try
      {
        // With no plugin, the member access throws and is caught, so the result is the empty
        // string.
        ret = VCA.Config.GetOption(option);
      }
      catch (Exception)
      {
      }
      return ret;
    }

    int TabPage
    {
      get { return m_pluginControl.TabPage; }
    }

    string tr(string text)
    {
      return Translator.Translate("VCAConfigurationPluginWrapper", text);
    }

    public VCAConfigurationPluginWrapper(Britetec.VidosLite.ConfigManager.DynLayout.IDynControl parent, VCAPluginControl pluginControl)
    {
      m_pluginControl = pluginControl;
      m_parentDynControl = parent;

      // For its whole lifetime the wrapper follows the plugin control's edit-mode and tab changes.
      pluginControl.editModeChanged += PluginControl_editModeChanged;
      pluginControl.tabPageSet += PluginControl_tabPageSet;
    }

    private void PluginControl_tabPageSet(int tabPage)
    {
      // Only a connected plugin under a parent that is not frozen receives the tab id. The lock
      // serializes this with the mirror-connected setup in OnConnectionStateChanged, which also
      // calls this method.
      if (IsConnected)
      {
        lock (this)
        {
          if (m_parentDynControl == null ||m_parentDynControl.State == Britetec.VidosLite.ConfigManager.DynLayout.ControlState.Freeze)
            return;

          SetOption("tabid", tabPage.ToString());
          GetOption("subpageid");
        }
      }
    }

    private void PluginControl_editModeChanged(bool editMode)
    {
      // Release resets the stored mode, so the first notification after a release is always
      // processed.
      if (m_lastEditMode == editMode)return;
      m_lastEditMode = editMode;

      PropertyPanel propertyPanel = m_pluginControl.PropertyPanel;
      bool hasTabs = TabPage > 0;
      // The property panel is created lazily, only for a control with tabs and live video, and its
      // window handle is then given to the plugin.
      if (hasTabs && propertyPanel == null && LiveVideo != null)
      {
        m_pluginControl.CreateVCAConfiguration();
        propertyPanel = m_pluginControl.PropertyPanel;
        if (propertyPanel != null)
          VCA.PropertyPanel = propertyPanel.Handle;
      }

      if (propertyPanel != null)
      {
        // The panel is visible only in edit mode on a control that has tabs.
        bool visible = editMode && hasTabs;
        if (propertyPanel != null && visible != propertyPanel.Visible)
        {
          // avoid increasing the width of the TabPage which would cause the ResourceView to load the Tab again
          Britetec.VidosLite.ConfigManager.DynLayout.FormsDynTabPage page = null;
          if (m_pluginControl.m_parent != null)
            page = (m_pluginControl.m_parent.Info.IDynParentControl as Britetec.VidosLite.ConfigManager.DynLayout.FormsDynTabPage);
          if (page != null) page.TabPage.PreventScrollToControl = true;

          propertyPanel.Visible = visible;
          // When shown, the panel takes the plugin's preferred size. When hidden, it shrinks to
          // width 1 and the live video's height, or keeps its own height if there is no video. The
          // layout is updated only if UpdatePropertyPanelSize reports a change.
          if (m_pluginControl.UpdatePropertyPanelSize(propertyPanel, visible ? GetSizeFromPlugin() : new Size(1, LiveVideo != null && LiveVideo.Control != null ? LiveVideo.Control.Height : propertyPanel.Height)))
            m_pluginControl.UpdateSize();

          if (page != null) page.TabPage.PreventScrollToControl = false;
        }
      }

      if (IsConnected)
      {
        try
        {
          // In edit mode all overlays are shown, unless the control has tabs but no panel could be
          // created; in every other case only configuration overlays are shown. Failures when
          // setting the display mode are ignored.
          VCA.VcaDisplayModes = editMode && (!hasTabs || propertyPanel != null) ? VcaDisplayModesEnum.vdmShowAll : VcaDisplayModesEnum.vdmConfigOverlays;
        }
        catch (Exception) { }
      }
    }

    public void Upload(Device.ValueResponseEvent resp)
    {
      // The callback receives the result in every case. UploadConfig gets it directly, a COM
      // failure answers it with the error text, and a missing connection answers it with status
      // -1.
      if (IsConnected)
      {
        try
        {
          VCA.UploadConfig(resp, null);
        }
        catch (System.Runtime.InteropServices.COMException exc)
        {
          string err = "VCAConfigurationPluginWrapper.Upload: " + exc.Message;
          CmLog.Log(LoggingType.Error, err);
          m_parentDynControl.AddErrorMessage(err);
          resp("VCAconfig", null, new ValueOptions { ErrorMessage = err });
        }
      }
      else
      {
        resp("VCAconfig", null, new ValueOptions { Status = -1 });
      }
    }

    public void Download()
    {
      if (VCA == null) return;
      // An idle plugin is reloaded too. Clearing the cache first makes the VcaConfiguration getter
      // take the freshly loaded bytes instead of pushing old ones back.
      if (IsConnected || VCA.ConnectionState == VcaConfigStateEnum.britetecIdle)
      {
        try
        {
          m_vcaConfiguration = null;
          VCA.VcaDisplayModes = VcaDisplayModesEnum.vdmConfigOverlays;
          VCA.ReloadPlugin(false);
        }
        catch (System.Runtime.InteropServices.COMException exc)
        {
          string err = "VCAConfigurationPluginWrapper.Download: " + exc.Message;
          CmLog.Log(LoggingType.Error, err);
          m_parentDynControl.AddErrorMessage(err);
        }
      }
    }

    public void Reset()
    {
      if (LiveVideo == null) return;
      // Records whether a plugin was loaded, so that the next Connect reloads it instead of
      // reusing its state.
      m_reconnectPlugins = VCA.PluginId != 0;
      VCA.Reset();
      LiveVideo.FreezeFrame = false;
    }

    public void Connect(ISubDevice camera)
    {
      if (LiveVideo != null)
      {
        // Forces the Vca detector mode and notes whether this changed the previous mode, because a
        // change also requires a reload.
        VcaConfig.DetectorModes cm = VCA.VcaConfigDetectorMode;
        VCA.VcaConfigDetectorMode = VcaConfig.DetectorModes.Vca;
        VCA.VcaDisplayModes = VcaDisplayModesEnum.vdmConfigOverlays; // no red rectangle

        LiveVideo.FreezeWithVCA = false;
        VcaConfigStateEnum state = VCA.ConnectionState;
        m_reconnectPlugins |= VCA.VcaConfigDetectorMode != cm;
        // The flags accumulate with |=, so a reload requested by Reset is not cleared here.
        m_reconnectPlugins |= (int)state == VcaConfigStateError;

        // With no connection, the camera stream is opened. Otherwise the plugin is reloaded when
        // flagged, or the current state is replayed through OnConnectionStateChanged.
        if (state == VcaConfigStateEnum.britetecNoConnection)
        {
          LiveVideo.Connect(camera, m_pluginControl.Stream);
        }
        else if (m_reconnectPlugins)
        {
          VCA.ReloadPlugin(false); //The configuration could have been set in live config. A plugin reload is necessary
        }
        else
        {
          OnConnectionStateChanged(state);
        }
      }
    }

    public void Release()
    {
      // Clearing these makes the next mirror-connected report redo the full setup and lets the
      // next edit-mode notification take effect.
      m_vcaConnected = false;
      m_lastEditMode = false;
      m_vcaConfiguration = null;

      try
      {
        if (VCA != null)
          VCA.VcaDisplayModes = VcaDisplayModesEnum.vdmConfigOverlays;
      }
      catch (Exception exc)
      {
        CmLog.Log(LoggingType.Error, "Exception caught while disconnecting: " + exc.ToString());
      }
    }

    public void OnConnectionStateChanged(VcaConfigStateEnum state)
    {
      // On a return from offline, every selected camera's VCA configuration is reset before the
      // parent is notified.
      if (m_lastState == VcaConfigStateEnum.britetecOffline && state == VcaConfigStateEnum.britetecMirrorConnected)
      {
        if (m_parentDynControl != null)
        {
          foreach (Camera cam in m_parentDynControl.Info.IDynParentControl.IResourceView.Targets.Cameras)
          {
            cam.VcaConfigReset();
          }
          m_parentDynControl.SendEventValueSaved();  // re-read plugin config
        }
      }
      else if (state == VcaConfigStateEnum.britetecMirrorConnected)
      {
        lock (this)
        {
          // A missing or frozen parent returns before m_lastState is updated, so the previous
          // state is kept.
          if (m_parentDynControl == null || m_parentDynControl.State == Britetec.VidosLite.ConfigManager.DynLayout.ControlState.Freeze)
            return;

          // Configuration mode is switched on only during the first setup of a control that has
          // tabs.
          if (!m_vcaConnected && TabPage != 0)
            SetOption("configMode", "true");

          PropertyPanel panel = m_pluginControl.PropertyPanel;
          // A missing panel is recreated, and the handle of a disposed panel is never given to the
          // plugin.
          if (panel == null) panel = m_pluginControl.RecreatePropertyPanel();
          if (TabPage != 0) PluginControl_tabPageSet(TabPage);
          if (panel != null)
          {
            if (m_pluginControl.UpdatePropertyPanelSize(panel, GetSizeFromPlugin()))
              m_pluginControl.UpdateSize();
            if (!panel.IsDisposed)
              VCA.PropertyPanel = panel.Handle;
          }
          // The wrapper is marked connected before the edit mode is replayed and before it is
          // published to the parent, so readers of VcaConfiguration from then on see the plugin's
          // data.
          m_vcaConnected = true;
          PluginControl_editModeChanged(m_pluginControl.EditMode);
          if (m_parentDynControl != null) m_parentDynControl.AddValue("VCAConfigurationPluginWrapper", this, new ValueOptions());
        }
      }
      else if (state == VcaConfigStateEnum.britetecNoConnection || (int)state == VcaConfigStateError || state == VcaConfigStateEnum.britetecIdle)
      {
        // Losing the connection, an error or the idle state all make VcaConfiguration fall back to
        // the cache; only the error state is reported to the parent.
        m_vcaConnected = false;
        if ((int)state == VcaConfigStateError)
          m_parentDynControl.AddErrorMessage("VcaConfigStateEnum.britetecError");
      }
      m_lastState = state;
    }

    private const string w_start = "<width>";
    private const string h_start = "<height>";

    public Size GetSizeFromPlugin()
    {
      // No plugin, the generic plugin id, no configuration or no connection each give the default
      // panel size.
      if (VCA == null || VCA.GetViprocID() == GenericPluginId ||
          VCA.Config == null || !VCA.IsConnected)
        return new Size(VCAPluginControl.PluginDefaultPropertyPanelWidth, VCAPluginControl.PluginDefaultPropertyPanelHeight);
      Size size = new Size(VCAPluginControl.PluginDefaultPropertyPanelWidth, VCAPluginControl.PluginDefaultPropertyPanelHeight);
      try
      {
        // Reads tags of the form <width>300</width><height>500</height>, which gives a size of 300
        // by 500. Each value runs up to the next "</", and a value that cannot be parsed keeps its
        // default.
        string str = VCA.Config.GetOption("propertyPanel");
        int ix = -1;
        if (!string.IsNullOrEmpty(str))
        {
          ix = str.IndexOf(w_start);
          if (ix != -1)
          {
            ix += w_start.Length;
            if (int.TryParse(str.Substring(ix, str.IndexOf("</", ix) - ix), out int width))
              size.Width = width;
          }
          // If a closing tag is missing, Substring throws; a width parsed before that point is
          // kept while the height stays at its default.
          ix = str.IndexOf(h_start);
          if (ix != -1)
          {
            ix += h_start.Length;
            if (int.TryParse(str.Substring(ix, str.IndexOf("</", ix) - ix), out int height))
              size.Height = height;
          }
        }
      }
      catch (Exception) { }; // use default if there is an error
      return size;
    }
  }
}
