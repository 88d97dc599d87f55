/*
 * Contract to start and stop a firmware upload; implementations must also be disposable.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    public interface IFirmwareUpload : IDisposable
    {
        int StartFirmwareUpload(StartFirmwareUploadArgs args);

        void TerminateFirmwareUpload();
    }
}
