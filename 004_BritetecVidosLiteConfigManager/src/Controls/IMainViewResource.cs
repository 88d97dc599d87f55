/*
 * Delegates for resource view events, and the contract of the main view that holds the device,
 * system device and system resource views. The main view tracks the selected resource view. It
 * raises events when tree nodes are collapsed or expanded, when the resource index changes, when
 * the tree reloads and when a status message is sent. Most calls take a CM_Resource to find its
 * resource view, its selected device or devices, or its tab page, or to initialise, enable or
 * activate it. GetSelectedDevices returns a non-generic ArrayList, so callers cast each element.
 * SetGuiControl hands the main view a Forms resource view, and GetFormsIResourceView comes in
 * forms with and without a resource.
 */
using System.Collections;

using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls
{
   #region Events
   /// <summary>
   /// An integer index plus message text; both the sendStatusMsg event of IFormsResourceView and
   /// the SendStatusMsg event here use this shape.
   /// </summary>
   public delegate void SendStatusMsgEvent(int index, string msg);

   /// <summary>
   /// Passes the resource view whose save finished.
   /// </summary>
   public delegate void SaveDoneEvent(IResourceView source);

   /// <summary>
   /// Parameterless notice that a resource view changed.
   /// </summary>
   public delegate void ResourceViewChanged();

   /// <summary>
   /// Carries one IIoTarget; IResourceView declares both selectedTargetChanged and selectionStarted
   /// with this type.
   /// </summary>
   public delegate void SelectedTargetChangedEvent(IIoTarget targets);
   #endregion

   /// <summary>
   /// Summarizes all interactions with the MainView control
   /// </summary>
   public interface IMainViewResource
   {
      /// <summary>
      /// Gets the device resource view.
      /// </summary>
      /// <value>The device resource view.</value>
      FormsDeviceResourceView DeviceResourceView { get; }

      /// <summary>
      /// Gets the system device resource view.
      /// </summary>
      /// <value>The system device resource view.</value>
      FormsSystemDeviceResourceView SystemDeviceResourceView { get; }

      /// <summary>
      /// Gets the system resource view.
      /// </summary>
      /// <value>The system resource view.</value>
      FormsSystemResourceView SystemResourceView { get; }

      /// <summary>
      /// Gets or sets a value indicating whether [camera selection possible].
      /// </summary>
      /// <value>
      /// 	<c>true</c> if [camera selection possible]; otherwise, <c>false</c>.
      /// </value>
      bool CameraSelectionPossible { get; set; }

      /// <summary>
      /// Gets the selected I resource view.
      /// </summary>
      /// <value>The selected I resource view.</value>
      IResourceView SelectedResourceView { get; }

      /// <summary>
      /// Occurs when [after tree nodes collapse expand by user].
      /// </summary>
      event MainViewResource.AfterTreeNodesCollapseExpandByUserEvent AfterTreeNodesCollapseExpandByUser;

      /// <summary>
      /// Occurs when the selected resource indes changed.
      /// </summary>
      event MainViewResource.ResourceIndexChangedEvent ResourceIndexChanged;

      /// <summary>
      /// Sends the status MSG.
      /// </summary>
      event SendStatusMsgEvent SendStatusMsg;
      
      /// <summary>
      /// Loads the resource.
      /// </summary>
      void LoadResource();

      /// <summary>
      /// Occurs when [tree reloaded].
      /// </summary>
      event MainViewResource.TreeReloadedEvent TreeReloaded;

      /// <summary>
      /// Methods the get selected devices.
      /// </summary>
      /// <returns></returns>
      ArrayList GetSelectedDevices(CM_Resource resource);

      /// <summary>
      /// Methods the get selected device.
      /// </summary>
      /// <returns></returns>
      IDevice GetSelectedDevice(CM_Resource resource);

      /// <summary>
      /// Same shape as IResourceView.SaveSettings, with no resource argument.
      /// </summary>
      void SaveSettings();

      /// <summary>
      /// Gets the selected resource.
      /// </summary>
      /// <returns></returns>
      CM_Resource GetSelectedResource();

      /// <summary>
      /// Initializes the resource.
      /// </summary>
      /// <param name="resource">The resource.</param>
      void InitResource(CM_Resource resource);

      /// <summary>
      /// Gets the IResource view.
      /// </summary>
      /// <param name="resource">The resource.</param>
      /// <returns></returns>
      IResourceView GetIResourceView(CM_Resource resource);

      /// <summary>
      /// Gets an FormsIResourceView
      /// </summary>
      /// <returns></returns>
      IFormsResourceView GetFormsIResourceView();

      /// <summary>
      /// Gets an FormsIResourceView
      /// </summary>
      /// <param name="resource">The resource.</param>
      /// <returns></returns>
      IFormsResourceView GetFormsIResourceView(CM_Resource resource);

      /// <summary>
      /// Gets the selected I resource view.
      /// </summary>
      /// <returns></returns>
      IResourceView GetSelectedIResourceView();

      /// <summary>
      /// Tab page of the selected resource view, alongside GetSelectedIResourceView.
      /// </summary>
      LogicDynTabPage GetSelectedResourceTabPage();

      /// <summary>
      /// Enables the resource.
      /// </summary>
      /// <param name="resources">The resources.</param>
      /// <param name="enabled">if set to <c>true</c> [enabled].</param>
      void EnableResource(CM_Resource resources, bool enabled);

      /// <summary>
      /// Sets the gui control.
      /// </summary>
      /// <param name="resourceView"></param>
      void SetGuiControl(IFormsResourceView resourceView);

      /// <summary>
      /// Sets the active view.
      /// </summary>
      /// <param name="forceEvent">if set to <c>true</c> forces the event to be thrown, whether previous and new active View are the same.</param>
      void SetActiveView(CM_Resource resource, bool forceEvent = false);

      /// <summary>
      /// Raises the <see cref="E:sendStatusMsg"/> event.
      /// </summary>
      /// <param name="index">The index.</param>
      /// <param name="msg">The MSG.</param>
      void onSendStatusMsg(int index, string msg);
   }
}
