/*
 * Entry point for a firmware upload. When several devices are selected in a CBS system, it may
 * show a portal notice and stop there. Otherwise it makes sure pending configuration changes are
 * saved, then runs a FirmwareUploadManagerTask and raises firmwareUploadDone. The class has only
 * static members, and its constructor is private.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
	public class FirmwareUploadManager
	{
		public delegate void FirmwareUploadDoneDelegate();

		/// <summary>
		/// Raised after every task run finishes, whether or not any file was uploaded.
		/// </summary>
		public static event FirmwareUploadDoneDelegate firmwareUploadDone;

		public static string tr(string text)
		{
			return Translator.Translate("FirmwareUploadManager", text);
		}

		private FirmwareUploadManager()
		{
		}

		public static void ShowFirmwareUploadDialog(IEnumerable<IDevice> devices, List<string> files = null, bool topMost = false)
		{
			IResourceView selectedIResourceView = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
			// The notice appears only if the config flag (default true) is on, the system devices
			// view is selected, the root system config is of type CBS and more than one device is
			// passed; every other case goes on to the upload.
			if (Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/FirmwareUpload/RemotePortalFirmwareManagement", true) && selectedIResourceView != null && selectedIResourceView.Resource == CM_Resource.SystemDevices)
			{
				SystemConfig.ISystemConfig rootSystemConfig = SystemConfig.SystemConfigCollection.RootSystemConfig;
				if (rootSystemConfig != null && rootSystemConfig.Type == SystemConfig.SCDBType.CBS && devices.Count() > 1)
				{
					MessageDialog messageDialog = new MessageDialog(tr("Firmware Upload"), "{\\rtf1\\ansi\\deff0\r\n{\\fonttbl{\\f0 Segoe UI;}}\r\n{\\colortbl;\\red0\\green0\\blue255;}\r\n\\f0\\fs20\r\n{\\b\\fs30 " + tr("Update via Remote Portal") + "}\\par\r\n\\par\r\n\\fs18 " + tr("To update the firmware for multiple remote cameras, please use Remote Portal") + " {\\cf1\\ul https://remote-portal.example/systems \\ulnone\\cf0}}", true);
					messageDialog.Size = new System.Drawing.Size(WinUtil.REM(40.0), WinUtil.REM(15.0));
					messageDialog.ShowDialog();
					messageDialog.Dispose();
					return;
				}
			}
			// Runs the task and then raises the event; it is invoked either as the save callback
			// or directly.
			Action<LogicDynTabPage> checkChangedValuesHandler = delegate
			{
				new FirmwareUploadManagerTask(devices, files, topMost).Run();
				firmwareUploadDone?.Invoke();
			};
			// When the config view holds unsaved changes, the upload waits for SaveDeviceSettings
			// to call the handler; otherwise it runs at once with a null tab page.
			if (selectedIResourceView != null && selectedIResourceView.IConfigView.DynTabControl.CheckChangedValues())
			{
				selectedIResourceView.IConfigView.DynTabControl.SaveDeviceSettings(true, checkChangedValuesHandler);
			}
			else
			{
				checkChangedValuesHandler(null);
			}
		}
	}
}
