/*
 * Moves a file to or from a set of devices over HTTP, one device at a time. StartUpload or
 * StartDownload builds a queue with one job per device that has a host, then starts the head job.
 * The async client's OnResponse callback reports progress. On completion, CheckDone dequeues that
 * job, raises JobDone and starts the next job or calls EndTransfer. The head of m_jobs is the
 * running job, so progress and result handling depend on it staying queued until CheckDone. When
 * WatchRcppMessages is set, each device is subscribed to upload progress messages, and
 * MessageReceived can mark a queued job as failed before its HTTP transfer ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Britetec.RcpPlus;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Net
{
  /// <summary>
  ///  File upload and download through RCP+ via HTTP.
  /// </summary>
  public class HttpFileTransferRcpp : IMessageConsumer
  {
    /// <summary>
    /// One transfer for one device; CreateJobs fills in its mode, target URI, credentials and local
    /// file.
    /// </summary>
    public class Job
    {
      public Uri uri;
      public NetworkCredential credential;
      public Mode mode = Mode.Unknown;
      public string file;
      public IDevice owner;
      public MimeInfo mimeInfo;

      /// <summary>
      /// Receives the response body as text when a download job has no local file.
      /// </summary>
      public string payload;

      /// <summary>
      /// Starts empty so the Length checks in CheckDone work; MessageReceived may fill it before
      /// the transfer completes.
      /// </summary>
      public string ErrorMessage = "";
    }

    #region Event Handler
    public delegate void GuiUpdateHandler(bool enableControls, bool showStatus);
    public delegate void TransferProgressChangedHandler(int progress, long bytesReceived, Job job);
    public delegate void JobDoneHandler(bool success, Job job);
    public delegate void JobCreatedHandler(Job newJob);
    public delegate void TransferEndedHandler();

    public event GuiUpdateHandler GuiUpdate;
    public event TransferProgressChangedHandler TransferProgressChanged;
    public event JobDoneHandler JobDone;
    public event JobCreatedHandler JobCreated;
    public event TransferEndedHandler TransferEnded;
    #endregion

    /// <summary>
    /// Flag-style values, so Both is 3, but CreateJobs only builds Upload or Download jobs.
    /// </summary>
    public enum Mode
    {
      Unknown = 0,
      Upload = 1,
      Download = 2,
      Both = Upload | Download
    }
    /// <summary>
    /// Chooses how download target names are derived from the chosen local path.
    /// </summary>
    public enum FileNameStyleEn {
      FileNameBracketUrlBracketExt , 
      UrlId_FileName ,
    }

    /// <summary>
    /// Pending jobs; the head is the job in progress and is removed only by CheckDone or
    /// EndTransfer.
    /// </summary>
    Queue<Job> m_jobs = new Queue<Job>();
    AdvHttpClient m_httpClient;
    /// <summary>
    /// Remote path appended to the device URL for downloads; the local target path is passed
    /// separately to StartDownload.
    /// </summary>
    string m_filename;
    string m_uploadURL = "";
    MimeInfo m_mimeInfo;
    string m_filter;
    bool m_cancel;
    FileNameStyleEn m_fileNameStyle;
    bool m_watchRcppMessages = false;
    /// <summary>
    /// Devices of the current transfer, kept so their message subscriptions can be removed later.
    /// </summary>
    List<IDevice> m_devices = new List<IDevice>();
    /// <summary>
    /// Applied to the service point of each upload URI before sending.
    /// </summary>
    bool m_expect100Continue = true;

    #region Data Member
    public string Filename {
      get { return m_filename; }
      set { m_filename = value; }
    }

    public MimeInfo MimeInfo {
      get { return m_mimeInfo; }
      set { m_mimeInfo = value; }
    }

    public string FileFilter {
      get { return m_filter; }
      set { m_filter = value; }
    }

    public string UploadURL {
      get { return m_uploadURL; }
      set { m_uploadURL = value; }
    }
    
    public FileNameStyleEn FileNameStyle {
      set { m_fileNameStyle = value; }
    }

    public bool WatchRcppMessages {
      set { m_watchRcppMessages = value; }
    }

    public bool Expect100Continue {
      get { return m_expect100Continue; }
      set { m_expect100Continue = value; }
    }
    #endregion

    public static string tr(string text) { return Translator.Translate("HttpFileTransferRcpp", text); }

    public HttpFileTransferRcpp() {
      // update initial status
      if (GuiUpdate != null)
        GuiUpdate(true, false);
    }

    public void Dispose() {
      DisposeHttpClient();
      if (m_watchRcppMessages) {
        foreach (IDevice d in m_devices)
          d.UnSubscribeMessage(this);
      }
    }

    /// <summary>
    /// Opens a select file dialog and sets Filename to the user's selection.
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="maxSize">Maximum size in bytes. If <= 0, there is no size restriction.</param>
    /// <returns></returns>
    #region File upload starter
    public string OpenUploadDialog(Control parent, int maxSize = -1)
    {
      OpenFileDialog dlg = new OpenFileDialog();
      dlg.Multiselect = false;
      dlg.ShowHelp = false;
      dlg.Title = tr("Choose a File to Upload");
      dlg.Filter = m_filter;
      DialogResult res = dlg.ShowDialog(parent);

      if (res == DialogResult.OK) {
        string filename = dlg.FileName;
        // With the default -1 the size check is skipped; otherwise the whole file is read into
        // memory to compare its length, and a file that is too large yields null after an error
        // box.
        if (maxSize != -1 && System.IO.File.ReadAllBytes(filename).Length > maxSize) {
          filename = null;
          TopMostMessageBox.Show(tr("File size exceeds the allowable limit."), tr("Error"),
              MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        return filename;
      }
      else
        return null;
    }

    /// <summary>
    /// Uploads the specified file to the devices.
    /// </summary>
    /// <param name="file"></param>
    /// <param name="devices"></param>
    public bool StartUpload(string file, IEnumerable<IDevice> devices)
    {
      // Declining the confirmation returns false without creating jobs or changing the GUI state.
      if (MessageBox.Show(string.Format("{0} {1}", tr("Do you really want to upload the following file:"), file), tr("Warning"),
          MessageBoxButtons.YesNo) == DialogResult.Yes) {

        // Disables controls and shows status for the whole transfer; EndTransfer re-enables them.
        if (GuiUpdate != null)
          GuiUpdate(false, true);

        CreateJobs(file, Mode.Upload, devices);
        ProcessNextJob();
        return true;
      }
      return false;
    }
    #endregion


    #region File download starter

    /// <summary>
    /// Opens a save file dialog and sets Filename to the user's selection.
    /// </summary>
    /// <param name="parent"></param>
    /// <returns></returns>
    public string OpenDownloadDialog(Control parent) {
      SaveFileDialog dlg = new SaveFileDialog();

      dlg.Title = tr("Choose the Download Destination");
      // Presets a ZIP name and filter; CheckFileExists off lets the user name a file that does not
      // exist yet.
      dlg.FileName = "maintenance_log.zip";
      dlg.Filter = "ZIP files (*.zip)|*.zip";
      dlg.FilterIndex = 1;
      dlg.RestoreDirectory = true;
      dlg.CheckFileExists = false;

      DialogResult res = dlg.ShowDialog(parent);
      if (res == DialogResult.OK)
        return dlg.FileName;
      else
        return null;
    }

    /// <summary>
    /// Downloads the file from the devices to the specified location.
    /// </summary>
    /// <param name="file"></param>
    /// <param name="devices"></param>
    public void StartDownload(string file, IEnumerable<IDevice> devices) {
      if (GuiUpdate != null)
        GuiUpdate(false, true);

      // Unlike StartUpload there is no confirmation here; overwrite prompts happen per job in
      // ProcessNextJob.
      CreateJobs(file, Mode.Download, devices);
      ProcessNextJob();
    }
    #endregion
   
    public void Cancel()
    {
      // Only read in CheckDone after a job finishes, so the running transfer continues and
      // EndTransfer then drops the remaining queued jobs.
      m_cancel = true;
    }


    #region Private Implementation

    public void ReadHttpPort(IDevice d) {
      // Requests the HTTP and HTTPS port values from the device; CreateJobs looks up CFG_HTTP_PORT
      // through GetDeviceValue when the URL protocol is not http.
      d.ReadDeviceValue(OpCodes.CFG_HTTP_PORT, 1, ValueOptions.ReadValueOptions());
      d.ReadDeviceValue(OpCodes.CFG_HTTPS_PORT, 1, ValueOptions.ReadValueOptions());
    }

    /// <summary>
    /// Determines the jobs that need to be performed.
    /// </summary>
    /// <param name="filename"></param>
    /// <param name="mode"></param>
    /// <param name="devices"></param>
    void CreateJobs(string filename, Mode mode, IEnumerable<IDevice> devices)
    {
      m_cancel = false;
      bool useHttps = false;
      string port = "80";
      string schema = "http://";
      RcpPlusValue val = null;

      // A new transfer drops any old jobs and subscriptions before building the new set.
      m_jobs.Clear();
      if (m_watchRcppMessages) {
        foreach (IDevice d in m_devices)
          d.UnSubscribeMessage(this);
      }
      m_devices.Clear();
      m_devices.AddRange(devices);

      foreach (IDevice device in devices) {

        Url url = device.URL;

        // Devices without a host get no job and no JobCreated event.
        if (url.Host.Length != 0) {

          Job job = new Job();
          job.mode = mode;
          job.owner = device;

          // HTTPS is used only when the URL protocol is exactly "https"; anything else, including
          // null, takes the HTTP path.
          useHttps = url.Protocol != null && url.Protocol == "https";

          if (useHttps)
          {
            if (url.Protocol != null && url.Protocol == "https")
            {
              port = url.Port.ToString();
            }
            else
            {
              val = device.GetDeviceValue(OpCodes.CFG_HTTPS_PORT);
              if (val != null)
              {
                port = val.GetString();
              }
              else if(url.Port > 0)
                port = url.Port.ToString();
              else
                port = "443";// default secure HTTP port
            } 
            schema = "https://";
          }
          else
          {
            if (url.Protocol != null &&  url.Protocol == "http")
            {
              port = url.Port.ToString();
            }
            else
            {
              // When the protocol is not http, the port comes from the device's HTTP port value,
              // then from the URL port if positive, then defaults to 80. For example, with no
              // device value and URL port 8080 the port is "8080".
              val = device.GetDeviceValue(OpCodes.CFG_HTTP_PORT);
              if (val != null)
              {
                port = val.GetString();
              }
              else if(url.Port > 0)
                port = url.Port.ToString();
              else
                port = "80";// default HTTP port
            }
            schema = "http://";
          }


          // A port of "0" is blanked, which leaves nothing between the colon and the path.
          if (port == "0") port = "";// no port info

          // Both username and password must be non-empty; otherwise the fixed account "service"
          // with an empty password is used.
          if (url.SecurePassword.Length > 0 && url.Username.Length > 0)
            job.credential = new NetworkCredential(url.Username, url.SecurePassword);
          else
            job.credential = new NetworkCredential("service", string.Empty);

          if (mode == Mode.Download) {
            job.uri = new Uri(schema + url.Host + ":" + port + "/" + m_filename);

            switch (m_fileNameStyle) {
            case FileNameStyleEn.FileNameBracketUrlBracketExt:
              // Count() enumerates the devices again; with a single device the chosen path is used
              // unchanged.
              if (devices.Count() > 1) {
                // attach the device address to the file name
                // Example maintenance_log_02.zip -> maintenance_log_02 (203.0.113.2).zip
                string ext = Path.GetExtension(filename);
                job.file = filename.Substring(0, filename.Length - ext.Length)
                    + " (" + url.Host + ")" + ext;
              }
              else
                job.file = filename;
              break;
            case FileNameStyleEn.UrlId_FileName:
              // Example  "D:\\tmp\\postmortem_log.tar",  ->  "D:\\tmp\\203.0.113.2_postmortem_log.tar"
              job.file = string.Format("{0}\\{1}_{2}",
                                        Path.GetDirectoryName(filename),
                                        url.ID,
                                        Path.GetFileName(filename));
              break;
            }
          }
          else if (mode == Mode.Upload) {
            // The target path comes from UploadURL, and the local file is sent as the request
            // body.
            job.uri = new Uri(schema + url.Host + ":" + port + "/" + m_uploadURL);
            job.file = filename;
            // All upload jobs share one MimeInfo object, so the filename disposition is taken from
            // the local file name and added only if no non-null filename is set yet.
            job.mimeInfo = m_mimeInfo;

            if (job.mimeInfo != null && job.mimeInfo.GetContentDisposition("filename").Length == 0)
              job.mimeInfo.AddContentDisposition("filename", Path.GetFileName(filename));

          }
          
          m_jobs.Enqueue(job);

          if(m_watchRcppMessages) {
            OpCode[] opcode = { OpCodes.CFG_UPLOAD_PROGRESS };
            // Progress messages reach MessageReceived through the device manager's synchronizing
            // object.
            device.SubscribeMessage(this, opcode, DeviceManager.SynchronizingObject);
          }

          // signal the new job
          if (JobCreated != null)
            JobCreated(job);
        }
      }
    }


    void DisposeHttpClient()
    {
      if (m_httpClient != null)
      {
        m_httpClient.Dispose();
        m_httpClient = null;
      }
    }

    void CreateHttpClient(NetworkCredential nc)
    {
      // Only one client exists at a time; each new job disposes the previous job's client.
      DisposeHttpClient();
      m_httpClient = new AdvHttpClient(nc);
    }

    /// <summary>
    /// Executes the next job in the queue.
    /// </summary>
    void ProcessNextJob()
    {
      if (m_jobs.Count == 0)
      {
        EndTransfer();
        return;
      }

      // Peek is used instead of Dequeue so the job stays at the head, where OnResponse and
      // CheckDone find it.
      Job job = m_jobs.Peek();

      if (job.mode == Mode.Upload)
      {
        try
        {
          // The credentials are copied into a fresh object for each client.
          CreateHttpClient(new NetworkCredential(job.credential.UserName, job.credential.Password));
          // The setting is made on the service point for this URI, so it also applies to other
          // requests to the same endpoint.
          var sp = ServicePointManager.FindServicePoint(job.uri);
          if (sp != null && sp.Expect100Continue != m_expect100Continue)
          {
            sp.Expect100Continue = m_expect100Continue;
          }
          // Without MimeInfo the file is sent raw as application/octet-stream; with MimeInfo it is
          // sent as a multipart body with a single file part carrying the disposition and
          // content-type headers.
          if (job.mimeInfo == null)
          {
            m_httpClient.SendAsync(job.uri.AbsoluteUri,
                                   new AdvStreamContent(job.file, "application/octet-stream"),
                                   OnResponse);
          }
          else
          {
            List<AdvMultiPartContent> parts = new List<AdvMultiPartContent>();

            parts.Add(new AdvMultiPartContentFile(job.file,
                                                  job.mimeInfo.GetContentDispositions(),
                                                  job.mimeInfo.GetContentTypes()));
            m_httpClient.SendAsync(job.uri.AbsoluteUri,
                                   new AdvStreamContent(parts, null),
                                   OnResponse);
          }
        }
        catch (Exception e)
        {
          // A failure while starting still dequeues this job and moves on to the next one.
          CheckDone(false, e.Message);
        }
      }
      else if (job.mode == Mode.Download)
      {
        try
        {
          bool startDownload = true;

          // check for existing file
          if (job.file != null && System.IO.File.Exists(job.file))
          {
            DialogResult dirRes = MessageBox.Show(tr("The following file already exists:") + " "
                                                  + System.IO.Path.GetFileName(job.file)
                                                  + "\n"
                                                  + tr("Do you want to overwrite the file?"),
                tr("Warning"), MessageBoxButtons.YesNo);
            // Answering No skips this device's download, which CheckDone reports as a success with
            // no error message.
            startDownload = dirRes != DialogResult.No;
          }

          if (startDownload)
          {
            CreateHttpClient(new NetworkCredential(job.credential.UserName, job.credential.Password));
            if (job.file != null)
            {
              // The job is passed as the user token so OnResponse can find it; an existing file is
              // truncated, otherwise a new one is created.
              m_httpClient.GetAsync(job.uri.AbsoluteUri,
                                    OnResponse, job,
                                    new FileStream(job.file,
                                        (System.IO.File.Exists(job.file) ? FileMode.Truncate : FileMode.Create),
                                        FileAccess.ReadWrite));
            }
            else
            {
              // With no local file nothing is written to disk; OnResponse copies the body into the
              // job's payload.
              m_httpClient.GetAsync(job.uri.AbsoluteUri,
                                    OnResponse, job,
                                    null);
            }
          }
          else
          {
            CheckDone(true);
          }
        }
        catch (Exception e)
        {
          CheckDone(false, e.Message);
        }
      }
    }
    /// <summary>
    /// Removes the current job from the queue and end the transfer, if no purrent jobs is remain.
    /// </summary>
    /// <param name="success">Whether successful or not.</param>
    /// <param name="errorMessage">An error message.</param>
    void CheckDone(bool success, string errorMessage = "")
    {
      // Removes the head job, which is the one that just finished.
      Job job = m_jobs.Dequeue();

      // A message already set by MessageReceived forces failure, and any transfer error is
      // appended on a new line.
      if (job.ErrorMessage.Length > 0)
      {
        success = false;
        // this method readches twice in case of RCPP upload job, when IDevice sent error message, first from m_watchRcppMessages and from here
        //                                                   , when the transfer connection closed
        if (!string.IsNullOrEmpty(errorMessage))
          job.ErrorMessage = job.ErrorMessage + "\n" + errorMessage;
      }
      else
      {
        // Without a prior error, the passed message, possibly empty, becomes the job's message.
        // JobDone is then raised, and the next job starts unless the queue is empty or Cancel was
        // called.
        job.ErrorMessage = errorMessage;
      }

      // signal at least one job done
      if (JobDone != null)
        JobDone(success, job);
      

      // are there more jobs or should we quit?
      if (m_jobs.Count == 0 || m_cancel)
        EndTransfer();
      else
        ProcessNextJob();
    }


    /// <summary>
    /// Clears the transfer queue. The process must be stopped beforehand.
    /// </summary>
    void EndTransfer()
    {
      // Re-enables controls while keeping the status visible; remaining jobs are discarded without
      // JobDone events, which is how a cancel drops them.
      if (GuiUpdate != null)
        GuiUpdate(true, true);

      m_jobs.Clear();

      // signal the process end
      if (TransferEnded != null)
        TransferEnded();
    }

    /// <summary>
    /// Observes the progress of the current job.
    /// </summary>
    /// <param name="r"></param>
    void OnResponse(AdvHttpClientResponse r)
    {
      // update progress bar
      if (TransferProgressChanged != null)
        TransferProgressChanged(r.PercentDone, r.BytesTransmitted, m_jobs.Peek());

      // jump out early if the transfer has not completed
      if (!r.Completed)
        return;
      
      // gather result
      string errorMessage = r.ErrorMessage;

      // Progress has already been reported for the head job on every callback, and only completed
      // responses get this far. For a GET whose job has no local file, the response text is stored
      // as the payload before CheckDone raises JobDone with that job.
      if (r.IsGet) {
        Job tmpJob = r.UserToken as Job;
        if (tmpJob != null && string.IsNullOrEmpty(tmpJob.file))
          tmpJob.payload = r.StringContent;
      }
      
      // cleanup current job
      CheckDone(r.Error == false, errorMessage);
    }

    #endregion



    public bool IsDone()
    {
      // True once every queued job has finished or the transfer has ended.
      return m_jobs.Count == 0;
    }

    public void MessageReceived(IDevice device, OpCode opCode, ushort num, object val)
    {
      if (opCode == OpCodes.CFG_UPLOAD_PROGRESS)
      {
        // Values up to 100 are treated as progress and ignored. Higher values carry an error ID
        // offset by 100; for example, 103 gives error ID 3 and the error string for 103.
        byte errorId = System.Convert.ToByte(val);
        if (errorId <= 100)
          return;

        errorId -= 100;
        if (JobDone != null)
        {
          // Only the first queued job owned by the device is marked. JobDone is raised here, and
          // again when CheckDone later finishes the same job.
          foreach (Job job in m_jobs)
          {
            if (job.owner == device)
            {
              job.ErrorMessage = string.Format(tr("Upload failed; error ID {0}"), errorId);
              job.ErrorMessage += " (" + ConfUploadProgress.GetErrorString(errorId + 100) + ")";

              JobDone(false, job);
              break;
            }
          }
        }
      }
    }
  }
}
