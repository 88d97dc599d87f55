/*
 * Runs the configuration manager's startup. It restricts where DLLs are loaded from, then parses
 * the command line into the shared Options. Some options end the run before any window opens:
 * building the config libraries, the ACL and certificate switches, and an "openidc" URL that is
 * passed on to a named pipe. Otherwise it keeps to one instance, refuses to run beside the listed
 * related apps, and loads translations and configuration. It then runs the main window. Unhandled
 * exceptions write a full-memory minidump under the dump path.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Security.Principal;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommandLine;
using Britetec.VidosLite.ConfigManager.Components.Testing;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager
{
    internal class MainStartup
    {
        #region User32.DLL function imports
		[DllImport("user32")]
		private static extern int SetForegroundWindow(IntPtr hwnd);
		[DllImport("user32")]
		private static extern int IsIconic(IntPtr hwnd);
		[DllImport("user32")]
		private static extern int OpenIcon(IntPtr hwnd);
		[DllImport("user32")]
		private static extern int ShowWindow(IntPtr hwnd, int mode);
        #endregion

        #region Kernel32.DLL function imports
        /// <summary>
        /// Dump-type flags for MiniDumpWriteDump; CreateMiniDump only ever passes
        /// MiniDumpWithFullMemory.
        /// </summary>
        public class MINIDUMPTYPE
        {
            public const int MiniDumpNormal = 0x00000000;
            public const int MiniDumpWithDataSegs = 0x00000001;
            public const int MiniDumpWithFullMemory = 0x00000002;
            public const int MiniDumpWithHandleData = 0x00000004;
            public const int MiniDumpFilterMemory = 0x00000008;
            public const int MiniDumpScanMemory = 0x00000010;
            public const int MiniDumpWithUnloadedModules = 0x00000020;
            public const int MiniDumpWithIndirectlyReferencedMemory = 0x00000040;
            public const int MiniDumpFilterModulePaths = 0x00000080;
            public const int MiniDumpWithProcessThreadData = 0x00000100;
            public const int MiniDumpWithPrivateReadWriteMemory = 0x00000200;
            public const int MiniDumpWithoutOptionalData = 0x00000400;
            public const int MiniDumpWithFullMemoryInfo = 0x00000800;
            public const int MiniDumpWithThreadInfo = 0x00001000;
            public const int MiniDumpWithCodeSegs = 0x00002000;
        }
        [DllImport("dbghelp.dll", EntryPoint = "MiniDumpWriteDump")]
        public static extern bool MiniDumpWriteDump(IntPtr hProcess, int ProcessId, IntPtr hFile, int DumpType,
                                                IntPtr ExceptionParam, IntPtr UserStreamParam, IntPtr CallackParam);
        /// <summary>
        /// These two flags are ORed together so that later library loads search only the
        /// application directory and System32.
        /// </summary>
        const uint LOAD_LIBRARY_SEARCH_APPLICATION_DIR = 0x200;
        const uint LOAD_LIBRARY_SEARCH_SYSTEM32 = 0x800;

        /// This method was  not supported on windows vista or earlier
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool SetDefaultDllDirectories(uint directoryFlags);
        #endregion

        /// <summary>
        /// Shown during startup unless m_library is set, and closed once the main window has been
        /// constructed.
        /// </summary>
        public static Britetec.VidosLite.ConfigManager.Dialogs.SplashScreen SplashScreenDlg = null;
        public static CommandLineOptions Options = null;
        /// <summary>
        /// When true, Main shows no splash screen, skips the same-name instance check and
        /// Application.Run, and rethrows startup exceptions instead of showing a message box.
        /// </summary>
        public static bool m_library = false;
        /// <summary>
        /// Set when another instance runs while this one has external devices, or when a
        /// conflicting app from m_appDict is found.
        /// </summary>
        public static bool m_concurrentAppRunning = false;
        private static readonly Version Windows8 = new Version(6, 2);
        /// <summary>
        /// Maps process names to display names, used both to find conflicting apps and to word the
        /// error message.
        /// </summary>
        private static Dictionary<string, string> m_appDict = new Dictionary<string, string>
        {
            {"Mivotra.Config.ConfigManager", "Configuration Manager"},
            {"Garnerex.VideoSystems.ConfigManager", "Configuration Manager"},
            {"VL_ConfigManager", "Configuration Manager"},
            {"CmLibApp", "Configuration Manager lib wrapper"},
            {"ConfigClient", "BVMS Configuration Client"}
        };

        /// <summary>
        /// Reads Options, so it is only valid after Main has assigned Options.
        /// </summary>
        internal static bool ExternalDevicesMode
        {
            get
            {
                return (Options.Devices != null) && (Options.Devices.Count() > 0);
            }
        }

        /// <summary>
        /// Strips the directory and the last four characters: "C:\App\VL_ConfigManager.exe" becomes
        /// "VL_ConfigManager". With no backslash (or one only at index 0), the whole path is
        /// trimmed instead.
        /// </summary>
        private static string ProcessName
        {
            get
            {
                var index = Application.ExecutablePath.LastIndexOf('\\');
                var filename = (index > 0) ? Application.ExecutablePath.Substring(index + 1) : Application.ExecutablePath;
                return filename.Substring(0, filename.Length - 4);
            }
        }

		public static string DumpFilePath
		{
			get
			{
				return Config.GetDumpfilePath(Config.App.ConfigManager);
			}
		}

		private static string tr(string text)
		{
			return Translator.Translate(nameof(MainStartup), text);
		}

		private static string GetErrorMessage(string app, string app2)
		{
			return string.Format(tr("\"{0}\" and \"{1}\" cannot run in parallel. Please close the application and start it again as a single instance"), app, app2);
		}

		/// <summary>
		/// Produces "&lt;dump path&gt;\config_manager-&lt;UTC time as
		/// yyyy-MM-dd_HH.mm.ss&gt;_(UTC)_(V&lt;version&gt;)." with a trailing dot, so callers
		/// append "log" or "dmp".
		/// </summary>
		private static string CreateCrashFilePathName(DateTime time)
		{
			return DumpFilePath + "\\config_manager-" + time.ToUniversalTime().ToString("yyyy-MM-dd_HH.mm.ss", DateTimeFormatInfo.InvariantInfo) + "_(UTC)_(V" + Application.ProductVersion + ").";
		}

		[STAThread]
		public static void Main(string[] args)
		{
			try
			{
				//	https://blogs.msdn.microsoft.com/dcook/2015/09/08/setdefaultdlldirectories-function-kb2533623/
				//
				if (Environment.OSVersion.Version >= Windows8)	// Must be running on Windows 8 (6.2) and above
				{
					// Runs before anything else so every later DLL load already follows the
					// restricted search order.
					bool b = SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_APPLICATION_DIR | LOAD_LIBRARY_SEARCH_SYSTEM32);
				}

                // Paired with End and Close at the end of a successful run.
                TestProcessor.Begin(TPTestEn.StartApp);

				// Prefilter commandline arguments
				string[] argsRaw = CommandLineOptions.PreprocessCommandLineArgs(args);

				// Parse command line
				var result = Parser.Default.ParseArguments<CommandLineOptions>(argsRaw);
				// If parsing fails, Options is reset to null and later replaced by defaults, so
				// bad arguments still lead to a normal startup.
				result.WithParsed(o => { Options = o; })
					  .WithNotParsed((errs) =>
					  {
						  string[] arguments = errs.Select(e => e.ToString()).ToArray();
						  Options = null;
					  });
				if (Options != null)
				{
					// Console-only mode: both collections are attempted even if the first fails,
					// and the method returns before any UI appears.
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
						System.Threading.Thread.Sleep(Options.Wait * 1000);
					}
					// These switches only show a notice and end startup.
					if (Options.HttpACL || Options.Cert)
					{
						TopMostMessageBox.Show("HTTP Listener ACL registration not supported!");
						return;
					}
					if (Options.TestAut) Settings.Settings.TestAut = Options.TestAut;

					// For example, if the unescaped content after paramUrl is "openidc/pipe1/cb",
					// the trimmed text is "pipe1/cb" and the separator is at 5, so pipeName is
					// "pipe1". The untrimmed "/pipe1/cb" is written to that pipe, and the process
					// exits. Without a later slash, the content is parsed as an https URL instead.
					if (!string.IsNullOrEmpty(Options.Url))
					{
						if (Options.Url.StartsWith(ConfigManagerMainWindow.paramUrl))
						{
							string content = Uri.UnescapeDataString(Options.Url.Substring(ConfigManagerMainWindow.paramUrl.Length));
							if (content.StartsWith("openidc"))
							{
								string remaining = content.Substring("openidc".Length);
								string remainingTrim = remaining.TrimStart('/');
								int iNextSep = remainingTrim.IndexOf("/");
								if (iNextSep > 0)
								{
									string pipeName = remainingTrim.Substring(0, iNextSep);
									var np = new NamedPipe(pipeName, AppPassword.DpapiUnprotect, new CancellationToken());		// throws ex
									np.Write(remaining);
									WindowHelper.BringToFront();
									Environment.Exit(0);
								}
							}
							Options.ParseExternalUrl("https://" + content);
						}
					}
				}
				// Every path below assumes Options is non-null.
				if (Options == null) Options = new CommandLineOptions();

				// Setup uncaught exception handler
				AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

				Application.EnableVisualStyles();
				Application.DoEvents();

				if (!m_library)
				{
					SplashScreenDlg = new SplashScreen();
					SplashScreenDlg.Show();
					SplashScreenDlg.Update();
				}

				// Other processes with this executable name are checked, excluding our own ID.
				// With external devices this instance continues and only sets the flag. Otherwise
				// the first other instance that has a main window is restored, brought to the
				// front, and this run ends. Instances without a window are passed over.
				string processName = ProcessName;
				Process[] processes = Process.GetProcessesByName(processName);
				if (!m_library)
				{
					int[] myProcessIdentifiers = { Process.GetCurrentProcess().Id };
					foreach (Process proc in processes)
					{
						if (!myProcessIdentifiers.Contains(proc.Id))
						{
							// If the second instance is started with devices,
							// -- do not bring up the main window of the first instance.
							if (ExternalDevicesMode)
							{
								m_concurrentAppRunning = true;
							}
							else if (proc.MainWindowHandle != IntPtr.Zero)
							{
								// restore window if iconic
								if (IsIconic(proc.MainWindowHandle) != 0)
									ShowWindow(proc.MainWindowHandle, 9); // SW_RESTORE
								// set window to top
								SetForegroundWindow(proc.MainWindowHandle);
								return;
							}
						}

					}
				}

				// Any running app from m_appDict, other than this one, is a conflict. Unless
				// DontCheckConcurrentApp is set, the exception is caught below and shown. Our own
				// display name falls back to the raw process name.
				foreach (var process in m_appDict.Where((k) => k.Key != processName))
				{
					Process[] p = Process.GetProcessesByName(process.Key);
					if (p.Length > 0)
					{
						m_concurrentAppRunning = true;
						if (!Options.DontCheckConcurrentApp)
						{
							string message = GetErrorMessage((m_appDict.ContainsKey(processName)) ? m_appDict[processName] : processName, m_appDict[process.Key]);
							throw new ApplicationException(message);
						}
					}
				}

				ProgressManager.SendProgressEvent(ProgressManagerEventType.StartApp, 0, "Initializing logger");
				ProgressManager.SendProgressEvent(ProgressManagerEventType.StartApp, "Loading translation files");

				// The language defaults first, so the Translator below is always given a value
				// from Options.
				if (string.IsNullOrEmpty(Options.Language)) Options.Language = Ut.GetLanguage();
				{
					var t = new Translator(Config.GetBinDirectory() + @"\ConfigManager_", Options.Language);
				}

				Config.AbortIfSdSystemNotFound = false;

				// A failed configuration load stops startup through the catch block's message box.
				if (!Config.Init())
				{
					throw new ApplicationException(tr("Failed to load configuration."));
				}

				// The splash closes only after the window's constructor has run, so it covers the
				// load. Application.Run is skipped in library mode or if the constructor reported
				// KilledInConstructor.
				var gs = new ConfigManagerMainWindow(args);
				GlobalState.Instance.MainWindow = gs;
				if (SplashScreenDlg != null && SplashScreenDlg.IsHandleCreated)
				{
					SplashScreenDlg.Close();
					SplashScreenDlg.Dispose();
					SplashScreenDlg = null;
				}
				if (!m_library && !gs.KilledInConstructor)
				{
					Application.Run(GlobalState.Instance.MainWindow);
				}
				TestProcessor.End(TPTestEn.StopApp);
				TestProcessor.Close();
			}
            catch (Exception e)
            {
                // Library callers receive the original exception instead of a dialog.
                if (m_library)
                    throw;

				// Application failed to start...
				MessageBox.Show(e.Message, tr("Software cannot be started"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// If an unhandled exception occurs.
		/// </summary>
		private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			// The dump is written before the dialog so it captures the state at the failure.
			CreateMiniDump();
			var dlg = new CrashHandlerDialog(e.Exception.ToString());
			dlg.ShowDialog();
			dlg.Dispose();
		}

		/// <summary>
		/// Writes the exception text to a ".log" file whose name follows the same pattern as the
		/// dump file.
		/// </summary>
		private static void WriteCrashLog(DateTime time, Exception e)
		{
			if (!Directory.Exists(DumpFilePath))
			{
				Directory.CreateDirectory(DumpFilePath);
			}

			TextWriter tw = new StringWriter();
			using (var csvError = new StreamWriter(CreateCrashFilePathName(time) + "log"))
			{
				string text = $"{e.ToString()}";
				csvError.Write(text);
			}
		}

		/// <summary>
		/// Only a dump is written here; no dialog is shown.
		/// </summary>
		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			CreateMiniDump();
		}

		/// <summary>
		/// Takes local time; CreateCrashFilePathName converts it to UTC for the file name.
		/// </summary>
		private static void CreateMiniDump()
		{
			CreateMiniDump(DateTime.Now);
		}

		/// <summary>
		/// Creates or overwrites the .dmp file and writes the current process's full memory into it
		/// through the stream's raw handle.
		/// </summary>
		private static void CreateMiniDump(DateTime time)
		{
			if (!Directory.Exists(DumpFilePath))
			{
				Directory.CreateDirectory(DumpFilePath);
			}
			using (FileStream fs = new FileStream(CreateCrashFilePathName(time) + "dmp", FileMode.Create))
			{
				Process process = Process.GetCurrentProcess();

				MiniDumpWriteDump(process.Handle, process.Id, fs.SafeFileHandle.DangerousGetHandle(),
					MINIDUMPTYPE.MiniDumpWithFullMemory,
					IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			}
		}

        private static void FindGroups(NTAccount account, ref List<SecurityIdentifier> sids)
        {
            string[] windowsAccount = account.ToString().Split('\\');
            try
            {
                // ReSharper disable once UseObjectOrCollectionInitializer
                using (var identity = new WindowsIdentity(windowsAccount[1] + "@" + windowsAccount[0]))
                {
                    if (identity != null && identity.Groups != null)
                    {
                        foreach (SecurityIdentifier group in identity.Groups)
                        {
                            sids.Add(group);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
