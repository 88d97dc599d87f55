/*
 * Handles the tool's startup and crash reporting. Main turns the command line into Options and
 * then takes one of several exits: it builds the configuration libraries to the console, hands a
 * sign-in callback URL to a running instance through a named pipe, brings an already running
 * instance to the front, or stops when a conflicting application is running. Otherwise it loads
 * translations and migrates legacy data. It then initializes Config, creates the main window and
 * runs it. The static fields hold state shared by these steps. The crash handlers write
 * timestamped dump and log files under DumpFilePath.
 */
#nullable disable
using Britetec.VidosLite.ConfigManager.Components.Testing;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;

using CommandLine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager;

/// <summary>
/// Reports version strings read from the executing assembly's attributes.
/// </summary>
public struct VersionInfo
{
  public DateTime BuildTime
  {
    get
    {
      string location = Assembly.GetExecutingAssembly().Location;
      return string.IsNullOrEmpty(location) ? DateTime.UtcNow : File.GetLastWriteTimeUtc(location);
    }
  }

  /// <summary>
  /// Return product version string which has form: "10.16.002", for V10.16.002,  or
  /// "10.17.001-final", for V10.17.001 (after content freeze).
  /// </summary>
  public static string ProductVersion
  {
    // The informational version is used only when it contains '-'. Any '+' or '-' suffix is then
    // trimmed, for example "10.16.002+abcdef12" becomes "10.16.002" because its build part is
    // nonzero. "10.17.000-release+sha" keeps the prefix plus eight characters, giving
    // "10.17.000-release".
    get
    {
      _ = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title;
      string productVersion = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
      string informationalVersion = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
      if (!string.IsNullOrEmpty(informationalVersion) && informationalVersion.Contains("-"))
      {
        productVersion = informationalVersion;
      }
            
      int suffixStart = productVersion.IndexOfAny(new char[2] { '+', '-' });
      // A suffix of eight characters or fewer, counting the separator, is left untouched.
      if (suffixStart != -1 && productVersion.Length > suffixStart + 8)
      {
        try
        {
          Version version = new Version(productVersion.Substring(0, suffixStart));
          productVersion = ((version.Build != 0) ? productVersion.Substring(0, suffixStart) : productVersion.Substring(0, suffixStart + 8));
        }
        catch (Exception)
        {
          productVersion = productVersion.Substring(0, suffixStart + 8);
        }
      }

      if (string.IsNullOrEmpty(productVersion)) 
        productVersion = "99.99.999";

            return productVersion;
    }
  }

  /// <summary>
  /// The raw file version, without any suffix handling, or "99.99.999" when the attribute is absent
  /// or empty.
  /// </summary>
  public static string ShortVersion
  {
    get
    {
      string version = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
      if (string.IsNullOrEmpty(version))
      {
        version = "99.99.999";
      }

      return version;
    }
  }
}

internal class MainStartup
{
  /// <summary>
  /// This value and LOAD_LIBRARY_SEARCH_SYSTEM32 are the flags OR-ed together in Main's
  /// SetDefaultDllDirectories call.
  /// </summary>
  private const uint LOAD_LIBRARY_SEARCH_APPLICATION_DIR = 512u;

  private const uint LOAD_LIBRARY_SEARCH_SYSTEM32 = 2048u;

  /// <summary>
  /// Shown during startup and set back to null once the main window exists.
  /// </summary>
  public static SplashScreen SplashScreenDlg = null;

  public static CommandLineOptions Options = null;

  /// <summary>
  /// When true, Main skips the splash screen, the single-instance check and Application.Run, and
  /// rethrows startup exceptions instead of showing them.
  /// </summary>
  public static bool m_library = false;

  /// <summary>
  /// Set when another instance is tolerated in external devices mode, or when a listed conflicting
  /// application is found.
  /// </summary>
  public static bool m_concurrentAppRunning = false;

  /// <summary>
  /// SetDefaultDllDirectories is called only on Windows with an OS version of at least 6.2.
  /// </summary>
  private static readonly Version Windows8 = new Version(6, 2);

  /// <summary>
  /// True only when parsed options exist and list at least one device. In that mode, other
  /// instances do not block startup.
  /// </summary>
  internal static bool ExternalDevicesMode
  {
    get
    {
      if (Options?.Devices == null)
      {
        return false;
      }
      return Options.Devices.Count() > 0;
    }
  }

  /// <summary>
  /// The executable's file name with its last four characters removed, for example
  /// "C:\Tools\VL_ConfigManager.exe" gives "VL_ConfigManager". If there is no backslash, or one
  /// only at index 0, the whole path is trimmed instead.
  /// </summary>
  private static string ProcessName
  {
    get
    {
      int lastBackslash = Application.ExecutablePath.LastIndexOf('\\');
      string fileName = ((lastBackslash > 0) ? Application.ExecutablePath.Substring(lastBackslash + 1) : Application.ExecutablePath);
      return fileName.Substring(0, fileName.Length - 4);
    }
  }

  /// <summary>
  /// Maps process names that must not run alongside this one to the display names used in the
  /// conflict message. Main skips the entry matching its own process name.
  /// </summary>
  private static Dictionary<string, string> m_appDict = new Dictionary<string, string>
{
    { "Mivotra.ConfigurationManager", "Configuration Manager" },
    { "Mivotra.Config.ConfigManager", "Configuration Manager" },
    { "Garnerex.VideoSystems.ConfigManager", "Configuration Manager" },
    { "VL_ConfigManager", "Configuration Manager" },
    { "CmLibApp", "Configuration Manager lib wrapper" },
    { "ConfigClient", "BVMS Configuration Client" }
  };

  [DllImport("user32", EntryPoint = "SetForegroundWindow")]
  private static extern int SetForegroundWindow(IntPtr hwnd);

  [DllImport("user32", EntryPoint = "IsIconic")]
  private static extern int IsIconic(IntPtr hwnd);

  [DllImport("user32", EntryPoint = "OpenIcon")]
  private static extern int OpenIcon(IntPtr hwnd);

  [DllImport("user32", EntryPoint = "ShowWindow")]
  private static extern int ShowWindow(IntPtr hwnd, int mode);

  [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
  private static extern bool SetDefaultDllDirectories(uint directoryFlags);

  [DllImport("dbghelp.dll")]
  public static extern bool MiniDumpWriteDump(IntPtr hProcess, int ProcessId, IntPtr hFile, int DumpType, IntPtr ExceptionParam, IntPtr UserStreamParam, IntPtr CallackParam);

  public static string DumpFilePath => Config.GetDumpfilePath(Config.App.ConfigManager);

  private static string tr(string text)
  {
    return Translator.Translate("MainStartup", text);
  }

  private static string GetErrorMessage(string app, string app2)
  {
    return string.Format(tr("\"{0}\" and \"{1}\" cannot run in parallel. Please close the application and start it again as a single instance"), app, app2);
  }

  private static string CreateCrashFilePathName(DateTime time)
  {
    // Returns a path stem ending in "." so callers append "log" or "dmp". The time is converted to
    // UTC and formatted with the invariant culture, so the name does not depend on the user's
    // locale.
    return DumpFilePath + "\\config_manager" + "-" + time.ToUniversalTime().ToString("yyyy-MM-dd_HH.mm.ss", DateTimeFormatInfo.InvariantInfo) + "_(UTC)_(V" + Application.ProductVersion + ")" + ".";
  }

  // Its own method: where WPF is missing (Mono) loading SplashScreen fails when this method is
  // compiled, which the caller's catch then sees (Main itself would not compile).
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private static void ShowSplashScreen()
  {
    SplashScreenDlg = new SplashScreen();
    SplashScreenDlg.Show();
    SplashScreenDlg.Update();
  }

  /// <summary>
  /// Starts up the ConfigManager application.
  /// </summary>
  /// <param name="args">Command line arguments.</param>
  [STAThread]
  public static void Main(string[] args)
  {
    try
    {
      // Limits DLL search to the application directory and System32.
      if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= Windows8)
      {
        SetDefaultDllDirectories(2048u | 0x200u);
      }
      TestProcessor.Begin(TPTestEn.StartApp);

      // Options stays null when parsing fails; defaults are substituted further down.
      string[] source = CommandLineOptions.PreprocessCommandLineArgs(args);
      CommandLine.Parser.Default.ParseArguments<CommandLineOptions>(source)
        .WithParsed(delegate (CommandLineOptions o)
        {
          Options = o;
        })
        .WithNotParsed(delegate (IEnumerable<Error> errs)
        {
          string[] value = (from e in errs
                            select e.ToString()).ToArray();
          Options = null;
        });
      if (Options != null)
      {
        // Console-only mode that returns before any UI work. A failure for devices still lets the
        // preferences build run, and "done" is printed either way.
        if (Options.BuildConfigLibs)
        {
          if (!PathFileTools.CreateDirectory(Options.ConfigLibsOutputPath, false))
          {
            Console.WriteLine("Error create output directory " + Options.ConfigLibsOutputPath);
            return;
          }
          Console.WriteLine("Build config libs...");
          if (!ConfigXmlCollection.BuildConfigLibs(CollectionType.Devices, Options.ConfigLibsOutputPath, Options.ReferencedAssemblyPath))
          {
            Console.WriteLine("Error build config libs for devices");
          }
          if (!ConfigXmlCollection.BuildConfigLibs(CollectionType.Preferences, Options.ConfigLibsOutputPath, Options.ReferencedAssemblyPath))
          {
            Console.WriteLine("Error build config libs for preferences");
          }
          Console.WriteLine("Build config libs done.");
          return;
        }
        if (Options.Wait > 0)
        {
          // Wait is given in seconds.
          Thread.Sleep(Options.Wait * 1000);
        }
        if (Options.HttpACL || Options.Cert)
        {
          TopMostMessageBox.Show("HTTP Listener ACL registration not supported!");
          return;
        }
        if (Options.TestAut)
        {
          Settings.Settings.TestAut = true;
          TestProcessor.Start();
        }

        // Strips the paramUrl prefix and unescapes the rest. An "openidc" callback such as
        // "openidc/cm123/callback?code=x" gives url "/cm123/callback?code=x" and channel "cm123".
        // The full url is then written to that pipe, and this process exits.
        if (!string.IsNullOrEmpty(Options.Url) && Options.Url.StartsWith(ConfigManagerMainWindow.paramUrl))
        {
          string unescapedUrl = Uri.UnescapeDataString(Options.Url.Substring(ConfigManagerMainWindow.paramUrl.Length));
          if (unescapedUrl.StartsWith("openidc"))
          {
            string url = unescapedUrl.Substring("openidc".Length);

            string trimStart = url.TrimStart('/');
            int channelEnd = trimStart.IndexOf("/");

            // The channel segment must be non-empty and followed by '/'. Otherwise the openidc
            // text falls through to ParseExternalUrl.
            if (channelEnd > 0)
            {
              string channelName = trimStart.Substring(0, channelEnd);
              NamedPipe namedPipe = new NamedPipe(channelName, AppPassword.DpapiUnprotect, default(CancellationToken));
              namedPipe.Write(url);
              WindowHelper.BringToFront();
              Environment.Exit(0);
            }
          }
          Options.ParseExternalUrl("https://" + unescapedUrl);
        }

      }
      // Every later step reads Options, so defaults are created whenever parsing failed or was
      // skipped.
      if (Options == null)
      {
        Options = new CommandLineOptions();
      }
      // Registered only at this point, so exceptions raised earlier reach the catch block below
      // without producing a dump.
      AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
      Application.ThreadException += Application_ThreadException;
      Application.EnableVisualStyles();
      Application.DoEvents();
      if (!m_library)
      {
        // The splash hosts a WPF view; where WPF cannot run (Mono) the start goes on without it.
        try
        {
          ShowSplashScreen();
        }
        catch (Exception)
        {
          SplashScreenDlg = null;
        }
      }
      string processName = ProcessName;
      Process[] processesByName = Process.GetProcessesByName(processName);
      if (!m_library)
      {
        // Any other process with the same name counts as an existing instance. The first one that
        // has a main window is restored if minimized and brought forward, and this Main returns.
        // Instances without a window are ignored.
        int[] ownProcessIds = new int[1] { Process.GetCurrentProcess().Id };
        foreach (Process process in processesByName)
        {
          if (!ownProcessIds.Contains(process.Id))
          {
            if (ExternalDevicesMode)
            {
              m_concurrentAppRunning = true;
              continue;
            }
            if (process.MainWindowHandle != IntPtr.Zero)
            {
              if (IsIconic(process.MainWindowHandle) != 0)
              {
                ShowWindow(process.MainWindowHandle, 9);
              }
              SetForegroundWindow(process.MainWindowHandle);
              return;
            }
          }
        }
      }
      // Throws unless DontCheckConcurrentApp is set, and the catch block shows the message. The
      // flag is still set when the check is disabled.
      foreach (KeyValuePair<string, string> item in m_appDict.Where((KeyValuePair<string, string> k) => k.Key != processName))
      {
        processesByName = Process.GetProcessesByName(item.Key);
        if (processesByName.Length != 0)
        {
          m_concurrentAppRunning = true;
          if (!Options.DontCheckConcurrentApp)
          {
            throw new ApplicationException(GetErrorMessage(m_appDict.ContainsKey(processName) ? m_appDict[processName] : processName, m_appDict[item.Key]));
          }
        }
      }
      ProgressManager.SendProgressEvent(ProgressManagerEventType.StartApp, 0, "Initializing logger");
      ProgressManager.SendProgressEvent(ProgressManagerEventType.StartApp, "Loading translation files");
      if (string.IsNullOrEmpty(Options.Language))
      {
        Options.Language = Ut.GetLanguage();
      }
      // Translations load only here, after language resolution. tr calls made before this point
      // run before any Translator has been constructed.
      new Translator(Path.Combine(Config.GetBinDirectory(), "ConfigManager_"), Options.Language);
      // Retry runs the migration again. Ignore marks it done and continues. Any other answer,
      // including Abort, throws and cancels startup.
      while (!LegacyDataMigration.Run(delegate (string message)
      {
        ProgressManager.SendStatusMessage(ProgressManagerEventType.StartApp, message);
      }))
      {
        DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(tr("Configuration from the previous Ixdalin Configuration Manager could not be migrated. Retry the migration, Ignore to continue without it, or Abort to cancel startup."), tr("Configuration migration failed"), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation);
        if (dialogResult == DialogResult.Retry)
        {
          continue;
        }
        if (dialogResult == DialogResult.Ignore)
        {
          LegacyDataMigration.MarkDone();
          break;
        }
        throw new ApplicationException(tr("Startup was cancelled because the configuration migration failed."));
      }
      // Set before Init so that Init reads it.
      Config.AbortIfSdSystemNotFound = false;
      if (!Config.Init())
      {
        throw new ApplicationException(tr("Failed to load configuration."));
      }
      ConfigManagerMainWindow mainWindow = new ConfigManagerMainWindow(args);
      GlobalState.Instance.MainWindow = mainWindow;
      // The splash screen is closed only if its window handle was created, then it is dropped so
      // it cannot be closed twice.
      if (SplashScreenDlg != null && SplashScreenDlg.IsHandleCreated)
      {
        SplashScreenDlg.Close();
        SplashScreenDlg.Dispose();
        SplashScreenDlg = null;
      }
      if (!m_library && !mainWindow.KilledInConstructor)
      {
        Application.Run(GlobalState.Instance.MainWindow);
      }
      // Reached only on a normal run. Early returns and exceptions skip these calls.
      TestProcessor.End(TPTestEn.StopApp);
      TestProcessor.Close();
    }
    catch (Exception ex)
    {
      // In library mode the host receives the exception. Otherwise it is reported in a message box
      // and Main ends.
      if (m_library)
      {
        throw;
      }
      System.Windows.Forms.MessageBox.Show(ex.Message, tr("Software cannot be started"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
    }
  }

  /// <summary>
  /// Writes a dump first, then shows the exception text in a modal crash dialog and disposes the
  /// dialog.
  /// </summary>
  private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
  {
    CreateMiniDump();
    CrashHandlerDialog crashHandlerDialog = new CrashHandlerDialog(e.Exception.ToString());
    crashHandlerDialog.ShowDialog();
    crashHandlerDialog.Dispose();
  }

  /// <summary>
  /// Creates the dump directory when needed and writes the exception text to the stem plus "log".
  /// </summary>
  private static void WriteCrashLog(DateTime time, Exception e)
  {
    if (!Directory.Exists(DumpFilePath))
    {
      Directory.CreateDirectory(DumpFilePath);
    }
    using TextWriter textWriter = new StreamWriter(CreateCrashFilePathName(time) + "log");
    textWriter.Write(e.ToString());
  }

  /// <summary>
  /// Only writes a dump, without showing any dialog.
  /// </summary>
  private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
  {
    CreateMiniDump();
  }

  /// <summary>
  /// Passes local time, which CreateCrashFilePathName converts to UTC.
  /// </summary>
  private static void CreateMiniDump()
  {
    CreateMiniDump(DateTime.Now);
  }

  private static void CreateMiniDump(DateTime time)
  {
    // dbghelp exists on Windows only
    if (Environment.OSVersion.Platform != PlatformID.Win32NT)
    {
      return;
    }
    if (!Directory.Exists(DumpFilePath))
    {
      Directory.CreateDirectory(DumpFilePath);
    }
    // FileMode.Create overwrites an existing file with the same name. The dump type 2 passed below
    // equals MINIDUMPTYPE.MiniDumpWithFullMemory.
    using FileStream fileStream = new FileStream(CreateCrashFilePathName(time) + "dmp", FileMode.Create);
    Process currentProcess = Process.GetCurrentProcess();
    MiniDumpWriteDump(currentProcess.Handle, currentProcess.Id, fileStream.SafeFileHandle.DangerousGetHandle(), 2, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
  }

  private static void FindGroups(NTAccount account, ref List<SecurityIdentifier> sids)
  {
    string[] accountParts = account.ToString().Split('\\');
    try
    {
      using WindowsIdentity windowsIdentity = new WindowsIdentity(accountParts[1] + "@" + accountParts[0]);
      if (windowsIdentity != null && windowsIdentity.Groups != null)
      {
        IdentityReferenceCollection groups = windowsIdentity.Groups;
        {
          foreach (SecurityIdentifier item in groups)
          {
            sids.Add(item);
          }
          return;
        }
      }
    }
    catch (Exception)
    {
    }
  }

  /// <summary>
  /// Bit flags for MiniDumpWriteDump's DumpType. Each value is a distinct power of two, so flags
  /// can be combined with OR.
  /// </summary>
  public class MINIDUMPTYPE
  {
    public const int MiniDumpNormal = 0;

    public const int MiniDumpWithDataSegs = 1;

    public const int MiniDumpWithFullMemory = 2;

    public const int MiniDumpWithHandleData = 4;

    public const int MiniDumpFilterMemory = 8;

    public const int MiniDumpScanMemory = 16;

    public const int MiniDumpWithUnloadedModules = 32;

    public const int MiniDumpWithIndirectlyReferencedMemory = 64;

    public const int MiniDumpFilterModulePaths = 128;

    public const int MiniDumpWithProcessThreadData = 256;

    public const int MiniDumpWithPrivateReadWriteMemory = 512;

    public const int MiniDumpWithoutOptionalData = 1024;

    public const int MiniDumpWithFullMemoryInfo = 2048;

    public const int MiniDumpWithThreadInfo = 4096;

    public const int MiniDumpWithCodeSegs = 8192;
  }
}
