/*
 * Declares a disposable resource view for one CM_Resource. It holds the selected targets and page,
 * the devices, a config view, the current system config and protocol managers. It raises events
 * when a selection starts and when the selected targets change, and offers save, reload and
 * shutdown, along with flags for protection and for whether shutdown is done.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public interface IResourceView : IDisposable
    {
        /// <summary>
        /// Both events use SelectedTargetChangedEvent, so handlers receive the IIoTarget involved.
        /// </summary>
        event SelectedTargetChangedEvent selectedTargetChanged;
        event SelectedTargetChangedEvent selectionStarted;

        CM_Resource Resource { get; }
        IConfigView IConfigView { get; }
        ISystemConfig CurrentISystemConfig { get; }


        bool ActiveView { get; set; }
        IEnumerable<IDevice> Devices { get; }
        IIoTarget Targets { get; }
        LogicDynTabPage SelectedPage { get; }
        bool ShutdownDone { get; }
        ProtocolManagerCollection ProtocolManagerCollection { get; }

        bool TreeUnplugged { set; }

        bool Protected { get; }

        /// <summary>
        /// Selects the targets
        /// </summary>
        void Select(IIoTarget targets, string databaseID, bool force = false);

        void Save(bool nopAfterSave);
        /// <summary>
        /// Saves the set list of devices (what to save) of this page
        /// </summary>
        void SaveSettings();
        void Reload();
        void Shutdown();
    }
}
