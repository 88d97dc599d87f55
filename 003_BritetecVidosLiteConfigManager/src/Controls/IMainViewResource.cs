/*
 * Declares the main resource area, which holds the device, system device and system resource
 * views; it initialises and loads a resource, saves settings and shuts down. It raises events for
 * user collapse or expand of tree nodes, resource index changes, status messages and tree reloads.
 * Callers can switch the active view, enable a resource, and read the selected resource, page,
 * device or devices. Views can be fetched as IResourceView or IFormsResourceView, for the
 * selection or for a given CM_Resource.
 */
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.SystemConfig;
using System.Collections;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public interface IMainViewResource
    {
        // Ctor (All resource views must be available)
        FormsDeviceResourceView DeviceResourceView {get;}
        FormsSystemDeviceResourceView SystemDeviceResourceView { get; }
        FormsSystemResourceView SystemResourceView { get; }

        // Control
        void InitResource(CM_Resource resource);
        void Shutdown();
        void LoadResource();
        void SaveSettings();

        // Events
        event MainViewResource.AfterTreeNodesCollapseExpandByUserEvent AfterTreeNodesCollapseExpandByUser;
        event MainViewResource.ResourceIndexChangedEvent ResourceIndexChanged;
        event SendStatusMsgEvent SendStatusMsg;
        event MainViewResource.TreeReloadedEvent TreeReloaded;

        // Option
        bool CameraSelectionPossible { get; set; }
        void onSendStatusMsg(int index, string msg);
        void EnableResource(CM_Resource resources, bool enabled);

        // Functions
        void SetActiveView(CM_Resource resource, bool forceEvent = false);
        CM_Resource GetSelectedResource();
        IResourceView GetSelectedIResourceView();
        LogicDynTabPage GetSelectedResourceTabPage();
        IDevice GetSelectedDevice(CM_Resource resource);
        /// <summary>
        /// Returns a non-generic ArrayList, so items need a cast, unlike GetSelectedDevice, which
        /// returns one IDevice.
        /// </summary>
        ArrayList GetSelectedDevices(CM_Resource resource);

        IResourceView SelectedResourceView { get; }

        IFormsResourceView GetFormsIResourceView();
        IResourceView GetIResourceView(CM_Resource resource);
        IFormsResourceView GetFormsIResourceView(CM_Resource resource);
        void SetGuiControl(IFormsResourceView resourceView);
    }
}
