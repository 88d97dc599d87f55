/*
 * Exports the device list of the selected Devices or My Devices view to CSV, using the file,
 * encoding and separators chosen in a settings dialog. Export first counts devices with an empty
 * CTN whose SWVersionInt is at least 1552. If there are none, it writes the file at once.
 * Otherwise it starts one GET_COMPONENT_CODE read per such device, each carrying a shared
 * CtnProgress as its tag, and shows a modal progress dialog. Each callback stores the returned
 * value as the device's CTN and counts it, and the callback that reaches the expected count closes
 * the dialog and writes the file.
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using System.Threading;
namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{
    public class DeviceTreeCSV : GridViewCSV
    {
        /// <summary>
        /// State shared by every read callback: the dialog to update, the exporter and target file,
        /// and the expected and finished read counts.
        /// </summary>
        private class CtnProgress
        {
            public ProgressDialog Dialog;
            public DeviceTreeCSV CsvExport;
            public int ToLoadCount;
            public int LoadedCount;
            public string FileName;
            public CtnProgress(DeviceTreeCSV csv, string fileName)
            {
                FileName = fileName;
                CsvExport = csv;
            }
        }
        static string tr(String text) { return Translator.Translate("DeviceTreeExport", text); }
#pragma warning disable CA1068
        public DeviceTreeCSV(Britetec.VidosLite.ConfigManager.Controls.IFormsResourceView resourceView, CancellationToken token, Encoding encoding,
            string  separatorColmn, string separatorDecimal) : base(resourceView, token, encoding, separatorColmn, separatorDecimal) {}
#pragma warning restore CA1068 // cancellation token is expected to be the first parameter

        /// <summary>
        /// Returns without showing a dialog unless the selected resource is Devices or
        /// SystemDevices. For those two, the translated view name becomes the suggested file name,
        /// to which the dialog adds .csv, for example Devices.csv.
        /// </summary>
        public static void Export(Object sender, EventArgs e)
        {
            // the settings dialog adds the .csv extension
            string exportTypeName ="";
            Britetec.VidosLite.ConfigManager.Resources.CM_Resource device = GlobalState.Instance.MainViewResource.GetSelectedResource();
            switch(device) {
                case Britetec.VidosLite.ConfigManager.Resources.CM_Resource.Devices:
                    exportTypeName = tr("Devices")+exportTypeName;
                    break;
                case Britetec.VidosLite.ConfigManager.Resources.CM_Resource.SystemDevices:
                    exportTypeName = tr("My Devices")+exportTypeName;
                    break;
                default:
                    return;
            }
#pragma warning disable CA2000
            using(ExportSettingsDialog dlg = new ExportSettingsDialog(exportTypeName, Config.GetExportDatabasePath(), false)) {
                if(dlg.ShowDialog() == DialogResult.OK) {
                    CancellationTokenSource cts = new CancellationTokenSource();
                    DeviceTreeCSV csvExport = new DeviceTreeCSV(GlobalState.Instance.MainViewResource.GetSelectedIResourceView() as Controls.IFormsResourceView, cts.Token, dlg.Encoding, dlg.ColumnDelimiter, dlg.DecimalPointDelimiter);
                    csvExport.DeviceSelection = dlg.DeviceSelection;
                    IEnumerable<IDevice> devs = csvExport.Devices;
                    // The loop below applies the same filter, so the number of reads started
                    // matches this count; otherwise LoadedCount could never reach ToLoadCount.
                    int ctnToLoad = devs.Count(dev => String.IsNullOrEmpty(dev.CTN) && dev.SWVersionInt >= 1552u);
#pragma warning restore CA2000
                    if(ctnToLoad == 0) {
                        // There is nothing to read, so the file is written synchronously and no
                        // progress dialog appears.
                        csvExport.ExportDevices(dlg.FileName);
                        return;
                    }
                    CtnProgress ctnProgress = new CtnProgress(csvExport, dlg.FileName);
                    ctnProgress.ToLoadCount = ctnToLoad;
                    ctnProgress.Dialog = new ProgressDialog(tr("CSV export"), tr("Loading missing data."));
                    ctnProgress.Dialog.Minimum = 0;
                    // Because Maximum equals the number of reads, Value (set from LoadedCount)
                    // reaches it once every read has answered.
                    ctnProgress.Dialog.Maximum = ctnToLoad;
                    ctnProgress.Dialog.Shown += (s, a) => { if(ctnProgress.LoadedCount == ctnProgress.ToLoadCount) ctnProgress.Dialog.Close(); };
                    foreach(var dev in devs.Where(dev => String.IsNullOrEmpty(dev.CTN) && dev.SWVersionInt >= 1552u)) {
                        ValueOptions vo = new ValueOptions(onCTNLoaded, ctnProgress);
                        dev.ReadDeviceValue(OpCode.GET_COMPONENT_CODE, 0, vo);
                    }
                    // ShowDialog blocks until the last callback closes the dialog or the user
                    // cancels, and cancelling cancels the token given to the exporter.
                    if(ctnProgress.Dialog.ShowDialog() == DialogResult.Cancel) {
                        cts.Cancel();
                    }
                    ctnProgress.Dialog.Dispose();
                }
            }
        }

        private static void onCTNLoaded(string id, object val, ValueOptions vo) // call back from thread
        {
            var tag = vo.Tag;
                
            // A null value leaves the CTN unchanged but still counts as loaded, so the export
            // still starts after the last read.
            if( tag is CtnProgress ctnProgress && vo.Device != null) {
                if( val != null )
                    vo.Device.CTN = val.ToString();
                int loaded = Interlocked.Increment(ref ctnProgress.LoadedCount);
                // The update is posted to the UI thread with BeginInvoke and is skipped while the
                // dialog has no handle or is being or has been disposed.
                if(ctnProgress.Dialog is not null && !ctnProgress.Dialog.Disposing && !ctnProgress.Dialog.IsDisposed && ctnProgress.Dialog.IsHandleCreated)
                    ctnProgress.Dialog.BeginInvoke(new Action(() => { ctnProgress.Dialog.Value = ctnProgress.LoadedCount; }), null);
                if(loaded == ctnProgress.ToLoadCount) {
                    if(ctnProgress.Dialog is not null && !ctnProgress.Dialog.Disposing && !ctnProgress.Dialog.IsDisposed && ctnProgress.Dialog.IsHandleCreated)
                        ctnProgress.Dialog.BeginInvoke(new Action(()=>{ctnProgress.Dialog.Close();}), null);
                    // The file is written here on the callback's thread, right after the close is
                    // posted, rather than in Export.
                    ctnProgress.CsvExport.ExportDevices(ctnProgress.FileName);
                }
            }
        }
    }

    /// <summary>
    /// Pairs a column width with a Fixed flag, both set only by the constructor.
    /// </summary>
    class ColumnInfo
    {
        public int Width;
        public bool Fixed;
        public ColumnInfo(int w, bool f)
        {
            Width = w;
            Fixed = f;
        }
    }
}
