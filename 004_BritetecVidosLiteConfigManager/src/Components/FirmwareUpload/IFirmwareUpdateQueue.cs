/*
 * Disposable queue of firmware updates. Updates are added one at a time or in batches with an
 * optional compatibility check, and the queue can be listed, polled for running work or aborted.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using System.Collections.Generic;
using System;

namespace Britetec.VidosLite.ConfigManager.Components.FirmwareUpload {
    interface IFirmwareUpdateQueue : IDisposable {
        void Add(IFirmwareUpdate update);
        void Add(IEnumerable<IFirmwareUpdate> items, FirmwareHelper helper, bool checkFirmwareCompatibility);
        void Abort();

        IEnumerable<IFirmwareUpdate> GetUpdates();
        bool HasRunningUpdates();
    }
}
