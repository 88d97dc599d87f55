/*
 * Entry point for starting a firmware upload on a set of devices, raising firmwareUploadDone after
 * each run of the upload task. Several devices selected in the system-devices view, with a root
 * config of type CBS and the remote portal setting on (default true), only get a notice pointing
 * to Remote Portal, and the method returns. Otherwise pending changes in the selected view are
 * saved first and the task runs from the save callback; with nothing to save it runs at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Menu;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload;

public class FirmwareUploadManager
{
    public delegate void FirmwareUploadDoneDelegate();
    /// <summary>
    /// Static, so subscribers stay attached across calls; it fires after Run returns, whether or
    /// not any files were chosen.
    /// </summary>
    public static event FirmwareUploadDoneDelegate firmwareUploadDone;

    public static string tr(string text)
    {
        return Translator.Translate("FirmwareUploadManager", text);
    }

    private FirmwareUploadManager() { }

    public static void ShowFirmwareUploadDialog(IEnumerable<IDevice> devices, List<string> files = null, 
        bool topMost = false)
    {
        var resourceView = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
        var selectedCID = resourceView?.IConfigView.DynTabControl.SelectedPageAbsoluteCID ?? string.Empty;
        var useRemotePortalFWM = Config.GetBoolValue(Config.ConfigFile.AppConfig, @"/config/ConfigManager/FirmwareUpload/RemotePortalFirmwareManagement", true);

        if (useRemotePortalFWM && resourceView != null 
                               && resourceView.Resource == CM_Resource.SystemDevices 
                               && SystemConfigCollection.RootSystemConfig is 
                               { Type: SCDBType.CBS } &&
                               devices.Count() > 1)
        {
            var upload = new MessageDialog(tr("Firmware Upload"), 
                $@"{{\rtf1\ansi\deff0
{{\fonttbl{{\f0 Segoe UI;}}}}
{{\colortbl;\red0\green0\blue255;}}
\f0\fs20
{{\b\fs30 {tr("Update via Remote Portal")}}}\par
\par
\fs18 {tr("To update the firmware for multiple remote cameras, please use Remote Portal")} {{\cf1\ul https://portal.example/systems \ulnone\cf0}}}}", true);
            upload.Size = new(WinUtil.REM(40), WinUtil.REM(15));
            upload.ShowDialog();
            upload.Dispose();
            return;
        }

        // Passed as a callback so the upload starts only once the save has finished; the tab page
        // argument is ignored.
        Action<LogicDynTabPage> done = _ =>
        {
            var task = new FirmwareUploadManagerTask(devices, files, topMost);
            task.Run();
            firmwareUploadDone?.Invoke();
        };
        
        if (resourceView != null && resourceView.IConfigView.DynTabControl.CheckChangedValues())
        {
            resourceView.IConfigView.DynTabControl.SaveDeviceSettings(true, done);
        }
        else
        {
            done(null);
        }
    }
}
