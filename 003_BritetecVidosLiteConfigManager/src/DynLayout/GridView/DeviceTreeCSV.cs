/*
 * Exports the devices of the main view's selected resource to a CSV file chosen in an export
 * settings dialog. Some devices have no CTN, and for those Export first requests a camera type
 * read. Each read reports to onCTNLoaded through one shared CtnProgress object. A modal progress
 * dialog waits while the reads run, and the last callback closes it and writes the file. If no
 * device needs a read, the file is written at once.
 */
using System;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.TV;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources.Devices.IP.Trg;
using Britetec.VidosLite.ConfigManager.Resources.Devices.Search;
using Britetec.VidosLite.ConfigManager.Resources.Devices.Search.Hosts;
using Britetec.VidosLite.ConfigManager.Resources.Devices.System;
using Britetec.VidosLite.ConfigManager.Resources.Maps;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Utility.DisplayableValues;
using Britetec.VidosLite.ConfigManager.Utility.Values;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView {
    using System.Windows.Forms;
    using System.Threading;
    using System.Text;
    using Britetec.VidosLite.ConfigManager.Dialogs;
    using Controls.DynLayout.GridView;

    public class DeviceTreeCSV : GridViewCSV
    {
        private static string tr(string text) { return Britetec.Translator.Translate("DeviceTreeExport", text); }

        public DeviceTreeCSV(Controls.IFormsResourceView resourceView, CancellationToken token, System.Text.Encoding encoding,
                            string separatorColmn, string separatorDecimal)
            : base(resourceView, token, encoding, separatorColmn, separatorDecimal)
        {
		}

		/// <summary>
		/// State shared by every pending read of one export: the dialog to update, the exporter,
		/// the target file, and the counts that decide when to export.
		/// </summary>
		private class CtnProgress
		{
			public ProgressDialog Dialog;
			public DeviceTreeCSV CsvExport;
			public int ToLoadCount;
			public int LoadedCount;
			public string FileName;

			public CtnProgress(DeviceTreeCSV csv, string fileName) { FileName = fileName;  CsvExport = csv; }
		};

        public static void Export(object sender, EventArgs e)
        {
            var fileName = ".csv";
            // Only the Devices and SystemDevices selections can be exported; any other selection
            // returns before a dialog is shown.
            switch (GlobalState.Instance.MainViewResource.GetSelectedResource())
            {
                case CM_Resource.Devices:
                    fileName = tr("Devices") + fileName;
                    break;
                case CM_Resource.SystemDevices:
                    fileName = tr("My Devices") + fileName;
                    break;
                default:
                    return;
            }
            using (var dlg = new ExportSettingsDialog(fileName, Config.GetExportDatabasePath(), false))
            {
                if (DialogResult.OK == dlg.ShowDialog())
                {
					CancellationTokenSource cancel = new CancellationTokenSource();
					var gridView = new DeviceTreeCSV(GlobalState.Instance.MainViewResource.GetSelectedIResourceView() as IFormsResourceView, cancel.Token,
					dlg.Encoding, dlg.ColumnDelimiter, dlg.DecimalPointDelimiter);

					// A device needs a read when its CTN is empty and its SWVersionInt is at least
					// 1552. The loop below uses the same filter, so the count matches the requests
					// sent.
					var cnt = gridView.Devices.Count(dev => String.IsNullOrEmpty(dev.CTN) && (dev.SWVersionInt >= 1552));
					if (cnt > 0)
					{
						var ctn = new CtnProgress(gridView, dlg.FileName);
						ctn.ToLoadCount = cnt;
						ctn.Dialog = new ProgressDialog(tr("CSV export"), tr("Loading missing data."));
						ctn.Dialog.Minimum = 0;
						ctn.Dialog.Maximum = cnt;
						// If every read finishes before the dialog has a handle, the callback
						// cannot close it, so the dialog closes itself once it is shown.
						ctn.Dialog.Shown += (s, a) => { if (ctn.LoadedCount == ctn.ToLoadCount) ctn.Dialog.Close(); };
						foreach (var dev in gridView.Devices.Where(dev => String.IsNullOrEmpty(dev.CTN) && (dev.SWVersionInt >= 1552)))
						{
							var valOptions = new ValueOptions(onCTNLoaded, ctn);
							dev.ReadDeviceValue(OpCodes.CameraType, 0, valOptions);
						}

						// This call blocks until the dialog closes. Cancel signals the exporter's
						// token, and writing the file is left to onCTNLoaded, not done here.
						var dr = ctn.Dialog.ShowDialog();
						if (DialogResult.Cancel == dr)
							cancel.Cancel();
						ctn.Dialog.Dispose();
						return;
					}
					gridView.ExportDevices(dlg.FileName);
				}
			}
		}

		private static void onCTNLoaded(string id, object val, ValueOptions vo)
		{
			var tag = vo.Tag;
			var ctn = tag as CtnProgress;
			if (ctn == null || vo.Device == null)
				return;

			if (val != null) vo.Device.CTN = val.ToString();
			// Interlocked gives each concurrent callback its own count, so only one sees
			// ToLoadCount. A null value still counts as loaded. With ToLoadCount 3, the third
			// completion closes the dialog and exports.
			int loaded = Interlocked.Increment(ref ctn.LoadedCount);

			// Progress is marshalled to the dialog's thread through BeginInvoke and is skipped
			// while the dialog has no live handle.
			if (ctn.Dialog != null && !ctn.Dialog.Disposing && !ctn.Dialog.IsDisposed && ctn.Dialog.IsHandleCreated)
				ctn.Dialog.BeginInvoke(new Action(() => { ctn.Dialog.Value = ctn.LoadedCount; }));

			if (loaded == ctn.ToLoadCount)
            {
				if (ctn.Dialog != null && !ctn.Dialog.Disposing && !ctn.Dialog.IsDisposed && ctn.Dialog.IsHandleCreated)
					ctn.Dialog.BeginInvoke(new Action(() => { ctn.Dialog.Close(); }));
				ctn.CsvExport.ExportDevices(ctn.FileName);
			}
		}
	}
}
