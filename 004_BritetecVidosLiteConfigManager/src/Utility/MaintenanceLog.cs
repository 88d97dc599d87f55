/*
 * Gathers maintenance logs from the selected devices into one ZIP file that the user picks. It
 * resets a scratch folder under the temp path, then runs a transfer dialog that saves each
 * device's download into its Download subfolder. Each downloaded file is unpacked into a folder
 * named after the text before its first underscore. The whole maintenance_log folder is then
 * zipped to the chosen file. Any folder step that fails ends the method quietly, with no message.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Class containing tools for maintenance log
    /// </summary>
    /// 
    public class MaintenanceLog
    {
        #region Translation

        /// <summary>
        /// Looks up the text under the "MaintenanceLog" context, so every caption and message below
        /// passes through here.
        /// </summary>
        public static string tr(string text) { return Translator.Translate("MaintenanceLog", text); }

        #endregion

        /// <summary>
        /// Download files from devcie
        /// </summary>
        public static void Download(ArrayList devices, Control owner)
        {
            {
                // All work happens in this scratch tree. It is wiped first so files left over from
                // an earlier run never reach the archive.
                string rootPath = Config.GetTmpPath() + @"\cm_MaintenanceLog";
                string downloadPath = rootPath + @"\Download";
                string filePath = rootPath + @"\maintenance_log";
                if (!PathFileTools.DeleteDirectory(rootPath, true))
                    return;
                if (!PathFileTools.CreateDirectory(downloadPath, true))
                    return;
                if (!PathFileTools.CreateDirectory(filePath, true))
                    return;
                // Builds a default name from the current local time: a four-digit year, then
                // two-digit month, day, hour, minute and second, with "h" between the hour and the
                // minute.
                string outFileName = string.Format("maintenance_log_{0:d4}-{1:d2}-{2:d2}_{3:d2}h{4:d2}_{5:d2}.zip",
                    System.DateTime.Now.Year,
                    System.DateTime.Now.Month,
                    System.DateTime.Now.Day,
                    System.DateTime.Now.Hour,
                    System.DateTime.Now.Minute,
                    System.DateTime.Now.Second);
                // The destination is asked for before any transfer starts, so cancelling here
                // downloads nothing.
                string destinationFile = FileTools.ShowSaveFileDialog(owner, tr("Choose the Download Destination"), outFileName, "ZIP files (*.zip)|*.zip");
                if (string.IsNullOrEmpty(destinationFile))
                    return;

                // Fill open dialog
                NetworkDataTransferDialog tformDwn = new NetworkDataTransferDialog();

                tformDwn.Text = tr("Maintenance Log Download");
                // Each device is asked for the ".log" path, and its result is stored in the Download
                // folder under the device's name, "_" and the same name with ".zip".
                tformDwn.TransferOptions.UrlPath = "maintenance_log.log";
                tformDwn.TransferOptions.DownloadFile = new TargetFile(
                    tformDwn.TransferOptions.UrlPath.Replace(".log", ".zip"), downloadPath);

                tformDwn.TransferOptions.MsgOnStart = tr("Preparing file...");
                // Each transfer may take up to two minutes before it times out.
                tformDwn.TransferOptions.Timeout = new System.TimeSpan(0, 2, 0);

                Dictionary<IDevice, NetworkDataTransferDialog.TaskOptions> dictDevices = new Dictionary<IDevice, NetworkDataTransferDialog.TaskOptions>();
                // iSCSI devices use the NetApp transfer type and all others use HTTP.
                // Dictionary.Add throws if the same device appears twice in the list.
                foreach (IDevice dev in devices)
                {
                    if (dev.DeviceClassType == DeviceClassType.Iscsi)
                        dictDevices.Add(dev, new NetworkDataTransferDialog.TaskOptions(NetworkDataTransferDialog.TaskTypeEn.NetApp));
                    else
                        dictDevices.Add(dev, new NetworkDataTransferDialog.TaskOptions(NetworkDataTransferDialog.TaskTypeEn.http));
                }

                tformDwn.SetDevices(dictDevices);

                tformDwn.ShowDialog(owner);
                // The result is read before Dispose, and anything other than OK ends the method
                // without writing an archive.
                DialogResult dlgRes = tformDwn.DialogResult;
                tformDwn.Dispose();

                if (dlgRes != DialogResult.OK)
                    return;

                PathFileTools.DeleteFile(destinationFile, true);
                try
                {
                    DirectoryInfo di = new DirectoryInfo(downloadPath);
                    FileInfo[] files = di.GetFiles("*.*");
                    for (int i = 0; i < files.Length; i++)
                    {
                        FileInfo fi = files[i];
                        // The device folder is the text before the first underscore, so
                        // "cam1_x.zip" goes to "cam1". A name that starts with an underscore, or
                        // has none, is skipped.
                        int pos = fi.Name.IndexOf("_");
                        if (pos > 0)
                        {
                            string devName = fi.Name.Substring(0, pos);
                            if ((devName.Length > 0) && (PathFileTools.CreateDirectory(filePath + "\\" + devName, true)))
                            {
                                string devFilePath = filePath + "\\" + devName;
                                // If unzipping fails and the device folder is still empty, the raw
                                // downloaded file is copied in instead, so that device still
                                // appears in the archive.
                                if (MSCompression.UnZip(devFilePath, fi.FullName) != true)
                                {
                                    DirectoryInfo di1 = new DirectoryInfo(devFilePath);
                                    FileInfo[] files1 = di1.GetFiles("*.*");
                                    if (files1.Length == 0)
                                        PathFileTools.CopyFile(fi.FullName, filePath + "\\" + devName, false);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // On any error the scratch folder is left in place and no archive is written.
                    TopMostMessageBox.Show(
                        string.Format(tr("Error processing maintenance log file: {0}"), ex.Message),
                        tr("Maintenance Log"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // The archive's entries start with the "maintenance_log" folder name, because Zip
                // is called with rootFolder set to true. A failed Zip is reported like the errors
                // above, and the scratch folder is left in place.
                try
                {
                    MSCompression.Zip(filePath, destinationFile, true);
                }
                catch (System.Exception ex)
                {
                    TopMostMessageBox.Show(
                        string.Format(tr("Error processing maintenance log file: {0}"), ex.Message),
                        tr("Maintenance Log"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // The success message only appears if the scratch folder can also be deleted.
                if (!PathFileTools.DeleteDirectory(rootPath, true))
                    return;
                TopMostMessageBox.Show(tr("Maintenance log file was created."), tr("Maintenance Log"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
