/*
 * Uploads a firmware file to a device over HTTP and turns the transfer's progress into firmware
 * upload status events. StartFirmwareUpload builds a multipart upload job and runs it as a network
 * transfer task, after subscribing OnTaskStateChanged and OnOperationFinished to it. Those
 * handlers map transfer states to Connecting, UploadingFile, Completed or Failed and pass them to
 * the handler given to the constructor. Both handlers stop reporting once m_lastState holds
 * Failed, Completed or Reboot. TerminateFirmwareUpload cancels the task, and Dispose detaches it
 * and releases it.
 */
using System;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    internal class NetFirmwareUpload : RcppFirmwareUpload
    {
        #region Fields
        /// <summary>
        /// Transfer task of the current upload. It is null before StartFirmwareUpload and after
        /// Dispose, and each start replaces it with a new task.
        /// </summary>
        private Dialogs.NetworkDataTransfer.HttpNetworkDataTransferTask m_task;

        /// <summary>
        /// States that occure after the firmware upload has finished.
        /// </summary>
        private readonly FirmwareUploadStatusEn[] s_ignoreStates = new[] {
            FirmwareUploadStatusEn.Failed,
            FirmwareUploadStatusEn.Completed,
            FirmwareUploadStatusEn.Reboot
        };
        #endregion // Fields

        public NetFirmwareUpload(
          RcppDevice device, 
          Action<FirmwareUploadEventArgs> eventHander)
          : base(device, eventHander)
        {
        }

        /// <summary>
        /// Starts the firmware upload onto the specified device.
        /// </summary>
        /// <param name="args">Start arguments necessary to transfer the file to the device.</param>
        /// <returns>Status code indicating whether the upload has started:  0...success, 1...invalid device, 2...invalid platform, -1...internal error </returns>
        public override int StartFirmwareUpload(StartFirmwareUploadArgs args)
        {
            var file = args.File;
            // The transfer is an upload with a 15-minute timeout given to the options constructor
            // and sent through the net client. Its MIME information is filled in below.
            var transferOptions = new Dialogs.NetworkDataTransfer.NetworkDataTransferOptions(
                TimeSpan.FromMinutes(15))
            {
                Mode = Dialogs.NetworkDataTransfer.NetworkDataTransferOptions.ModeEn.Upload,
                UseNetClient = true,
                MimeInfo = new Net.MimeInfo()
            };
            // These parts describe the file as form field "file" with its own file name and a
            // generic binary content type. The request goes to the device's upload.htm path.
            transferOptions.MimeInfo.AddContentDisposition("name", "file");
            transferOptions.MimeInfo.AddContentDisposition("filename", file.FileName);
            transferOptions.MimeInfo.AddContentType("application/octet-stream");
            transferOptions.UrlPath = "upload.htm";
            transferOptions.UploadFile = file;
            m_task = new Dialogs.NetworkDataTransfer.HttpNetworkDataTransferTask(
                transferOptions, m_device, "File upload " + m_device.URL.ID + " file: " + file.FullPath, true);
            // Both handlers are attached before Start so that no state change or completion raised
            // by the task is missed.
            m_task.onStateChanged += new Action<Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn>(OnTaskStateChanged);
            m_task.operationFinished += new Dialogs.NetworkDataTransfer.NetworkDataTransferTask.OperationFinishedDelegate(OnOperationFinished);
            m_task.Start();
            // The log entry records the current and target firmware versions, the platform, the
            // file name and the size in IEC units.
            Logging.CmLog.Log(Logging.LoggingCategory.FirmwareUpload, "Device " + m_device.URL.ID + ": " + "StartFirmwareUpload - " +
                "device type: \"" + m_device.TypeInfo.Name + "\" - " +
                "current firmware version: " +
                Utility.VersionTools.GetString(Utility.VersionTools.VersionType.VideoJetFirmwareHumanReadable, m_device.SWVersion, false, true) + " - " +
                "target file version: " + file.FileVersion.ToString() + " - " +
                "platform: " + file.Platform.ToString() + " - " +
                "file name: " + file.FileName + " - " +
                "file size: " + Utility.MathTools.GetSizeIEC(file.Size)
                );
            // Returns 0 once the task is started; no other value is returned here. A transfer that
            // fails later is reported through OnOperationFinished.
            return 0;
        }

        /// <summary>
        /// Terminates the firmware upload.
        /// </summary>
        public override void TerminateFirmwareUpload()
        {
            base.TerminateFirmwareUpload();
            // The task is cancelled only if one was created; before any start, m_task is null and
            // only the base termination runs.
            m_task?.Cancel();
        }

        private void OnOperationFinished(string urlID, 
                                        Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn state, 
                                        object Tag, 
                                        string error, 
                                        System.IO.MemoryStream stream)
        {
            // Builds an optional suffix so the log line mentions an error only when one was given,
            // e.g. error "timeout" gives ", error: \"timeout\"".
            string errorString = (string.IsNullOrEmpty(error)) ? "" : ", error: \"" + error + "\"";
            Logging.CmLog.Log(Logging.LoggingCategory.FirmwareUpload, string.Format(
                                              "Device {0}: OnOperationFinished - State: {1}{2}",
                                              m_device.URL.ID,
                                              state,
                                              errorString)
               );

            // If the last recorded status is Failed, Completed or Reboot, the finish was already
            // handled, so no second event is raised.
            if (s_ignoreStates.Contains(m_lastState))
            {
                // We have already processed the firmware upload finished event.
                return;
            }

            FirmwareUploadEventArgs eventArgs = null;
            // Done maps to Completed, while Canceled and Error both map to Failed and carry the
            // error text. Any other state leaves eventArgs null and nothing is reported.
            switch (state)
            {
                case Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn.Done:
                    {
                        eventArgs = new FirmwareUploadEventArgs(m_device, FirmwareUploadStatusEn.Completed);
                        break;
                    }
                case Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn.Canceled:
                    {
                        eventArgs = new FirmwareUploadEventArgs(m_device, FirmwareUploadStatusEn.Failed, error);
                        break;
                    }
                case Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn.Error:
                    {
                        eventArgs = new FirmwareUploadEventArgs(m_device, FirmwareUploadStatusEn.Failed, error);
                        break;
                    }
            }
            if (eventArgs != null)
            {
                // The handler from the constructor is optional; without one, the outcome is only
                // logged.
                m_eventHander?.Invoke(eventArgs);
            }
        }

        private void OnTaskStateChanged(Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn state)
        {
            Logging.CmLog.Log(Logging.LoggingCategory.FirmwareUpload, string.Format(
                                              "Device {0}: OnTaskStateChanged - State changed: {1}, old state {2}",
                                              m_device.URL.ID,
                                              state,
                                              m_lastState
                                              ));

            // Once a terminal status is recorded, late Started or Transfering notifications are
            // dropped so they can't move the reported status backwards.
            if (s_ignoreStates.Contains(m_lastState))
            {
                // Ignore states which might occur because of thread synchronization issues
                return;
            }

            FirmwareUploadEventArgs eventArgs = null;
            // Only Started, reported as Connecting, and Transfering, reported as UploadingFile,
            // raise events here; final states are left to OnOperationFinished.
            switch (state)
            {
                case Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn.Started:
                    {
                        eventArgs = new FirmwareUploadEventArgs(m_device, FirmwareUploadStatusEn.Connecting);
                        break;
                    }
                case Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn.Transfering:
                    {
                        eventArgs = new FirmwareUploadEventArgs(m_device, FirmwareUploadStatusEn.UploadingFile);
                        break;
                    }
            }
            if (eventArgs != null)
            {
                m_eventHander?.Invoke(eventArgs);
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            if (m_task != null)
            {
                // Removing a new delegate instance works because delegate removal compares the
                // target object and method, not the instance.
                m_task.onStateChanged -= new Action<Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn>(OnTaskStateChanged);
            }
            m_task?.Dispose();
            // Cleared so a later Dispose or TerminateFirmwareUpload finds no task to act on.
            m_task = null;
        }
    }
}
