/*
 * Contract that every resource view keeps. A view wraps one CM_Resource with its config view and
 * current system config; it selects targets by database id, saves, reloads and shuts down.
 * Selection raises selectionStarted and selectedTargetChanged, each with an IIoTarget. Targets and
 * SelectedPage give the current target and page, and Devices lists the devices involved.
 * ShutdownDone lets a caller check whether Shutdown has run, and setting TreeUnplugged hides the
 * view's own tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.Controls
{
   /// <summary>
   /// Extends IDisposable, so each view can also be released through Dispose or a using block.
   /// </summary>
   public interface IResourceView : IDisposable
   {
      /// <summary>
      /// Occurs when [selected resources changed].
      /// </summary>
      event SelectedTargetChangedEvent selectedTargetChanged;

      /// <summary>
      /// Occurs when [selection started].
      /// </summary>
      event SelectedTargetChangedEvent selectionStarted;

      /// <summary>
      /// Gets the resource.
      /// </summary>
      /// <value>The resource.</value>
      CM_Resource Resource { get; }

      /// <summary>
      /// Gets the I config view.
      /// </summary>
      /// <value>The I config view.</value>
      IConfigView IConfigView { get; }

      /// <summary>
      /// Gets the current I system config.
      /// </summary>
      /// <value>The current I system config.</value>
      ISystemConfig CurrentISystemConfig { get; }

      /// <summary>
      /// Gets or sets a value indicating whether [active view].
      /// </summary>
      /// <value><c>true</c> if [active view]; otherwise, <c>false</c>.</value>
      bool ActiveView { get; set; }

      /// <summary>
      /// Activates the specified prefixed URL.
      /// </summary>
      /// <param name="targets">The targets.</param>
      /// <param name="databaseID"></param>
      /// <param name="force">Reloads the page, even if already loaded</param>
      void Select(IIoTarget targets, String databaseID, bool force = false);

      /// <summary>
      /// Gets the devices.
      /// </summary>
      /// <value>The selected devices.</value>
      IEnumerable<IDevice> Devices { get; }

      /// <summary>
      /// Saves this instance.
      /// </summary>
      void Save(Boolean nopAfterSave);

      /// <summary>
      /// Persists settings separately from Save and its nopAfterSave flag.
      /// </summary>
      void SaveSettings();

      /// <summary>
      /// Reloads this instance.
      /// </summary>
      void Reload();

      #region DynLayout
      /// <summary>
      /// Gets the target control.
      /// </summary>
      /// <value>The target control.</value>
      IIoTarget Targets { get; }

      /// <summary>
      /// Gets the last highlighted tab page.
      /// </summary>
      /// <value>The last highlighted tab page.</value>
      LogicDynTabPage SelectedPage { get; }
      #endregion

      /// <summary>
      /// Shutdowns this instance.
      /// </summary>
      void Shutdown();

      /// <summary>
      /// Gets a value indicating whether [shutdown done].
      /// </summary>
      /// <value><c>true</c> if [shutdown done]; otherwise, <c>false</c>.</value>
      Boolean ShutdownDone { get; }

      /// <summary>
      /// Protocol managers held by this view.
      /// </summary>
      ProtocolManagerCollection ProtocolManagerCollection { get; }

      #region Tree control methods
      /// <summary>
      /// set the view invisible because microtree is currently used
      /// </summary>
      /// <value><c>true</c> if [unplug tree]; otherwise, <c>false</c>.</value>
      bool TreeUnplugged { set; }
      #endregion

       /// <summary>
       /// Get-only flag; the contract gives no way to set it.
       /// </summary>
       bool Protected { get; }
   }
}
