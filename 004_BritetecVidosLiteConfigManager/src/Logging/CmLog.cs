/*
 * Routes log messages by category bit masks to an output dialog and the application log. It also
 * mirrors discovery, ONVIF and HTTP client messages into per-topic MultiLogWriter files, and
 * writes device network traffic to net.log with optional regex filtering. All state is static: the
 * Active, ActiveDeviceIO, DiscoveryActive and FileLoggerActive masks are built from stored
 * switches and keyword strings when Init first constructs the instance, and the settings handlers
 * registered in InitSettings keep them current. Every category-based Log call ends in the private
 * Log, which drops messages whose category has no bit in Active. Net.log is written under
 * m_netLogFileLock, flushed by a five-second timer and closed by Shutdown.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Settings;
using static Britetec.VidosLite.ConfigManager.Logging.MultiLogWriter;

namespace Britetec.VidosLite.ConfigManager.Logging
{
	// The enums LoggingCategory, DiscoveryDetails, DeviceIO and FileLogger that stood here are built from
	// 003 Logging/LoggingEnums.cs (the copy the program's callers use); members only this file had are merged there.

	/// <summary>
	/// Manager for all log sources
	/// </summary>
	///
	public class CmLog
	{
		/// <summary>
		/// The log instance
		/// </summary>
		///
		public static CmLog Instance { get; private set; } = null;

		///<summary>
		/// Set asp.net log categories which should be filtered.
		///</summary>
		public static IEnumerable<string> AspNetLogCategoriesList { get; set; } = null;

		/// <summary>
		/// Event raised when a message is logged
		/// </summary>
		public static event Action<LogDestinationType, string> ExternalLogging;

		/// <summary>
		///  Use Debug Logging to override the network communication activation 
		/// </summary>
		public static bool DebugLog
		{
			get => Active.HasFlag(LoggingCategory.Debug);
		}

		/// <summary>
		/// check if device io logging is Enabled
		/// </summary>
		public static bool DeviceIoLoggingEnabled
		{
			// True when the runtime flag is set or the DeviceIO category is in Active. The setter
			// only changes the runtime flag, which LoggingDeviceIOConfigChanged rewrites after
			// every switch change, so an assignment lasts until the next DeviceIO switch change.
			get => m_runtimeDeviceIO || Active.HasFlag(LoggingCategory.DeviceIO);
			set => m_runtimeDeviceIO = value;
		}

		static private bool m_runtimeDeviceIO = false;

		/// <summary>
		/// Check if logging is intended to use with CMManagerFacade 
		/// </summary>
		public static bool UsingExternalLogging { get => CmLog.ExternalLogging != null; }

		/// <summary>
		/// Regex pattern used for filtering net and asp request logs.
		/// </summary>
		public static string MatchPattern
		{
			set
			{
				// The pattern is compiled under the same lock LogDeviceIO holds while matching, so
				// a write never sees a half-replaced regex. An invalid or null pattern throws
				// inside Regex and is swallowed, leaving the previous regex in place.
				lock (m_netLogFileLock)
				{
					try
					{
						m_regex = new Regex(value);
					}
					catch
					{
						// empty
					}
				}
			}
		} 

		/// <summary>
		/// Indicates if the net.log file shall be used for all network communication
		/// </summary>
		public static bool WriteToNetLogFile
		{
			get
			{
				// Each read reloads the stored value and refreshes m_writeToNetLogFile, the cached
				// flag that LogDeviceIO and ClearNetLogFile consult. The setter persists the value
				// first and then opens or closes net.log.
				m_writeToNetLogFile = Config.GetBoolValue(Config.ConfigFile.AppConfig, WriteToNetLogFilePath, false);
				return m_writeToNetLogFile;
			}
			set
			{
				m_writeToNetLogFile = value;
				Config.SetBoolValue(Config.ConfigFile.AppConfig, WriteToNetLogFilePath, m_writeToNetLogFile);

				if (m_writeToNetLogFile)
				{
					CloseNetLogFile();
					OpenNetLogFile();
				}
				else
					CloseNetLogFile();
			}
		}

		/// <summary>
		/// Indicates whether logging should be filtered
		/// </summary>
		public static bool ApplyFilter
		{
			get
			{
				// Like WriteToNetLogFile, the getter refreshes the cached m_applyFilter. Filtering
				// takes effect in LogDeviceIO only once a regex has also been set through
				// MatchPattern.
				m_applyFilter = Config.GetBoolValue(Config.ConfigFile.AppConfig, ApplyFilterLogFilePath, false);
				return m_applyFilter;
			}
			set
			{
				m_applyFilter = value;
				Config.SetBoolValue(Config.ConfigFile.AppConfig, ApplyFilterLogFilePath, m_applyFilter);
			}
		}

		/// <summary>
		/// Null whenever net.log is closed; every read and write of it below happens under
		/// m_netLogFileLock.
		/// </summary>
		static TextWriter m_netLogFile = null;
		static readonly object m_netLogFileLock = new object();
		static bool m_writeToNetLogFile = false;
		/// <summary>
		/// Set only when OpenNetLogFile fails twice, and nothing here clears it, so LogDeviceIO
		/// stops writing to net.log for the rest of the run.
		/// </summary>
		static bool m_netLogFileOpenError = false;
		static Timer m_flushTimer = null;
		/// <summary>
		/// Set by Shutdown and never cleared; after that, the private Log, LogDeviceIO and the
		/// timer handler return at once.
		/// </summary>
		static bool m_shutdown = false;
		static Regex m_regex = null;
		static bool m_applyFilter = false;
		static readonly string RegExPatternFilePath = "/config/ConfigManager/LogViewer/RegExPattern";
		static readonly string RcppLoggingFilePath = "/config/logging/rcppLogging";
		static readonly string LogsPath = "/config/ConfigManager/Logging/";
		static readonly string WriteToNetLogFilePath = LogsPath + "WriteToNetLogFile";
		static readonly string ApplyFilterLogFilePath = LogsPath + "ApplyFilter";
		static readonly string KeywordsLogFilePath = LogsPath + "LogKeywords";
		static readonly string AspNetLogCategories = LogsPath + "AspNetLogCategories";
		static readonly string LogKeywordsDiscoveryDetailsPath = LogsPath + "LogKeywordsDiscoveryDetails";
		static readonly string OverwriteNetLogFilePath = LogsPath + "OverwriteNetLogFile";
		static readonly string LogName = GlobalState.ServiceName + " Log";

		/// <summary>
		/// A reference type, so one object can serve as the lock in OpenNetLogFile and as the flag
		/// it sets when the first open attempt fails.
		/// </summary>
		public class LockFlag
		{
			public bool Use;
		}

		public static LockFlag ProcessID = new LockFlag() { Use = false };

		/// <summary>
		/// Prefixes placed in front of each line. Fatal shares Error's text and Trace shares
		/// Debug's. A type missing here leaves the prefix null, which GetLogLine renders with no
		/// bracket.
		/// </summary>
		static private readonly Dictionary<LoggingType, string> LoggingTypeNames = new Dictionary<LoggingType, string>
		{
			{ LoggingType.Error,                    "Error" },
			{ LoggingType.Fatal,                    "Error" },
			{ LoggingType.Info,                     "Info"  },
			{ LoggingType.Read,                     "Read"  },
			{ LoggingType.Received,                 "Received"  },
			{ LoggingType.ReadError,                "Read error" },
			{ LoggingType.Write,                    "Write"  },
			{ LoggingType.Written,                  "Written"  },
			{ LoggingType.WriteError,               "Write error" },
			{ LoggingType.Debug,                    "Debug" },
			{ LoggingType.Trace,                    "Debug" },
			{ LoggingType.Request,                  "Request" },
			{ LoggingType.Message,                  "Message"  }
		};

		/// <summary>
		/// Types handled as network traffic by Log(LoggingType, string). They go to LogDeviceIO
		/// while any DeviceIO switch is on, and to the output dialog otherwise.
		/// </summary>
		static private readonly List<LoggingType> NetLogList = new List<LoggingType>
		{
			LoggingType.Read,
			LoggingType.Received,
			LoggingType.Write,
			LoggingType.Written,
			LoggingType.Request,
			LoggingType.Message,
			LoggingType.ReadError,
			LoggingType.WriteError,
		};

		// Maps discovery category flags to log file names
		//
		private static readonly Dictionary<LoggingCategory, string> s_fileNamesByDiscovery = new Dictionary<LoggingCategory, string>
		{
			{ LoggingCategory.DiscoveryRCPP,    "discovery_rcpp" },
			{ LoggingCategory.DiscoveryONVIF,   "discovery_onvif" },
			{ LoggingCategory.DiscoveryVSDK,    "discovery_vsdk" },
			{ LoggingCategory.DiscoveryESeries, "discovery_eseries" },
			{ LoggingCategory.DiscoveryDivar,   "discovery_divar" },
			{ LoggingCategory.DiscoveryUdp,     "discovery_udp" },
		};

		// Default active logging categories in the case that no configuration files are present
		//
		static private LoggingCategory DefaultActive = LoggingCategory.Error;

		// Logging categories currently active
		//
		public static LoggingCategory Active = LoggingCategory.Error;
		// Device IO categories currently active
		//
		public static DeviceIO ActiveDeviceIO = DeviceIO.None;

		// Default discovery details
		//
		static private DiscoveryDetails DiscoveryDefaults = DiscoveryDetails.ToFile | DiscoveryDetails.Actives | DiscoveryDetails.Configrequests;

		// Discovery details currently active
		//
		static private DiscoveryDetails DiscoveryActive = DiscoveryDefaults;

		// Combined mask of all discovery-related categories
		//
		private static readonly LoggingCategory DiscoveryMask = LoggingCategory.DiscoveryRCPP | LoggingCategory.DiscoveryONVIF |
															    LoggingCategory.DiscoveryVSDK | LoggingCategory.DiscoveryESeries |
															    LoggingCategory.DiscoveryDivar | LoggingCategory.DiscoveryUdp;

		// File Loggers currently active
		//
		private static FileLogger FileLoggerActive = FileLogger.None;

		// Log Writers for all file loggers
		//
		public static Dictionary<FileLogger, MultiLogWriter> LogWriters = new Dictionary<FileLogger, MultiLogWriter>
		{
			{ FileLogger.ONVIFWriteToFile, 		new MultiLogWriter(Config.GetLogPath(FileLogger.ONVIFWriteToFile), true) },
			{ FileLogger.HTTPWriteToFile, 		new MultiLogWriter(Config.GetLogPath(FileLogger.HTTPWriteToFile), true) },
			{ FileLogger.DiscoveryWriteToFile,  new MultiLogWriter(Config.GetLogPath(FileLogger.DiscoveryWriteToFile), true) },
		};


		/// <summary>
		/// CmLog constructor;
		/// All Config Manager logging starts here
		/// </summary>
		CmLog()
		{
			EventLog appLog = new EventLog(LogName);

			// subscribe to Settings changes
			InitSettings();

			// load settings
			var badkeys = SetLogKeywords(Settings.Settings.GetString(KeywordsLogFilePath));
			// The keyword strings are parsed after InitSettings, so SetLogKeywords resets Active
			// to a DefaultActive that already holds the switches applied there. Words that match
			// no enum member are collected for the loops below.
			var DiscoveryStatuskeys = SetLogKeywordsDiscoveryDetails(Settings.Settings.GetString(LogKeywordsDiscoveryDetailsPath));
			// the RCP+ library logs into the ConfigManager Rcpp log path while the stored switch is on
			RcpSystem.setLoggingDirectory(Config.GetBoolValue(Config.ConfigFile.AppConfig, RcppLoggingFilePath, false) ? Config.GetLogRcppPath(Config.App.ConfigManager) : string.Empty);

			// The cached net-log flags are filled directly rather than through the properties,
			// whose setters would write the config back and open or close the file.
			m_writeToNetLogFile = Config.GetBoolValue(Config.ConfigFile.AppConfig, WriteToNetLogFilePath, false);
			m_applyFilter = Config.GetBoolValue(Config.ConfigFile.AppConfig, ApplyFilterLogFilePath, false);

			var rePattern = Config.GetValue(Config.ConfigFile.AppConfig, RegExPatternFilePath, string.Empty);
			// An empty stored pattern leaves m_regex null, and LogDeviceIO then writes every line
			// even when the filter is on.
			if (rePattern.Length > 0)
			{
				MatchPattern = rePattern; 
			}

			// Init and the private Log treat a non-null Instance as set up, so assigning it here
			// keeps them from constructing a second instance.
			Instance = this;

			if (m_writeToNetLogFile)
				OpenNetLogFile();


            foreach (var key in badkeys)
			{
				Log(LoggingType.Error, "SettingsCollection.SetLogKeywords(): Field not found " + key);
			}

			foreach (var key in DiscoveryStatuskeys)
			{
				Log(LoggingType.Error, "SettingsCollection.SetLogKeywordsDiscoveryDetails(): Field not found " + key);
			}
		}


		/// <summary>
		/// initialize CmLog, if not done previously
		/// </summary>
		public static void Init()
		{
			// When MainStartup reports a concurrent instance, nothing is constructed and Instance
			// stays null. Every later private Log call then re-enters this method and returns here
			// again.
			if (MainStartup.m_concurrentAppRunning)
				return;

            if (Instance == null)
				new CmLog();
		}

		/// <summary>
		/// Set categories to be matched on ASP logs, and be logged.
		/// An empty expression leaves the current categories unchanged.
		/// </summary>
		/// <param name="expression"></param>
		public static IEnumerable<string> SetAspNetLogCategories(string expression)
		{
			// An empty or null expression returns an empty result without touching
			// AspNetLogCategoriesList, which keeps matching the earlier categories.
			if (string.IsNullOrEmpty(expression))
				return Enumerable.Empty<string>();

			expression = expression.Replace(',', ' '); // replace commas with spaces
			// Commas and spaces both separate words, and words shorter than two characters are
			// dropped, including empty strings from repeated separators; "Hosting, Routing x"
			// yields Hosting and Routing. The result is a deferred query, so each match in
			// LogWebServer re-runs the filter over the split array.
			IEnumerable<string> words = expression.Split(' ').Where(x => x.Length > 1);
			// subscribe to categories
			AspNetLogCategoriesList = words;
			return words;
		}

		/// <summary>
		/// Sets log keywords that processes should monitor.
		/// </summary>
		/// <param name="expression">Keywords that processes should monitor.</param>
		public static IEnumerable<string> SetLogKeywords(string expression)
		{
			// Starting from DefaultActive means a keyword removed from the string drops out, while
			// categories enabled by switches survive. With Camera switched on, DefaultActive is
			// Error|Camera, and "onvif x foo" gives Active Error|Camera|ONVIF, skips x for its
			// length and returns foo.
			Active = DefaultActive;

			IEnumerable<string> words = expression.Split(' ').Where(x => x.Length > 1);
			List<string> notResolved = new List<string>();
			foreach (var word in words)
			{
				LoggingCategory category;
				// Parsing ignores case and also accepts numeric strings and comma-joined names
				// such as "Debug,ONVIF", since only spaces split the input here.
				if (Enum.TryParse(word, true, out category))
				{
					Active |= category;
				}
				else
				{
					notResolved.Add(word);
				}
			}

			return notResolved;
		}

		/// <summary>
		/// Sets the discovery details that shall be logged
		/// </summary>
		/// <param name="expression">Keywords that processes should monitor.</param>
		public static IEnumerable<string> SetLogKeywordsDiscoveryDetails(string expression)
		{
			// Keywords can only add to DiscoveryDefaults. For example, "Verbose" yields
			// ToFile|Actives|Configrequests|Verbose, and "Status" adds the missing Responses bit.
			DiscoveryActive = DiscoveryDefaults;

			IEnumerable<string> words = expression.Split(' ').Where(x => x.Length > 1);
			List<string> notResolved = new List<string>();
			foreach (var word in words)
			{
				DiscoveryDetails details;
				if (Enum.TryParse(word, true, out details))
				{
					DiscoveryActive |= details;
				}
				else
				{
					notResolved.Add(word);
				}
			}

			return notResolved;
		}

		/// <summary>
		/// Subscribes to settings changes and reads all settings
		/// </summary>
		private static void InitSettings()
		{
			// subscribe to Rcpp Logging changes
			Settings.Settings.Add(CreatePath(LoggingEventSettingsEn.RcppLoggingFilter), string.Empty, (p, v) =>
			{
				RcpSystem.setLoggingFilter(v.ToString());
			});

			Settings.Settings.Add(KeywordsLogFilePath, string.Empty, (p, v) =>
			{
				SetLogKeywords(v.ToString());
			});

			Settings.Settings.Add(LogKeywordsDiscoveryDetailsPath, string.Empty, (p, v) =>
			{
				SetLogKeywordsDiscoveryDetails(v.ToString());
			});

			Settings.Settings.Add(AspNetLogCategories, string.Empty, (p, v) =>
			{
				SetAspNetLogCategories(v.ToString());
			});


			// subscribe to Rcpp File Logging changes
			Settings.Settings.Add(RcppLoggingFilePath, false, (p, v) =>
			{
				// When the stored switch is off, an empty string is passed instead of the
				// ConfigManager Rcpp log path.
				RcpSystem.setLoggingDirectory(Settings.Settings.GetBool(v) ? Config.GetLogRcppPath(Config.App.ConfigManager) : string.Empty);
			});

			// subscribe to logging switches
			foreach (LoggingCategory category in Enum.GetValues(typeof(LoggingCategory)).Cast<LoggingCategory>())
			{
				//Error always active
				if (category != LoggingCategory.Error)
				{
					string path = LogsPath + category.ToString();

					// Each switch lives at LogsPath plus the member name, which
					// LoggingConfigChanged parses back with GetEnumType. Calling the handler with
					// the stored config value applies the switch at startup. None is included; it
					// parses to zero and changes nothing.
					Settings.Settings.Add(path, false, LoggingConfigChanged);

					LoggingConfigChanged(path, Config.GetBoolValue(Config.ConfigFile.AppConfig, path, false));
				}
			}

			// subscribe to device IO logging switches
			bool expertMode = !Settings.Settings.ExpertMode;

			// Several DeviceIO names, None among them, match LoggingCategory names, so some of
			// these paths were already registered above with LoggingConfigChanged; each handler
			// parses the path into its own enum.
			foreach (DeviceIO category in Enum.GetValues(typeof(DeviceIO)).Cast<DeviceIO>())
			{
				string path = LogsPath + category.ToString();

				// Device IO always active, when ExpertMode is off
				//
				if (expertMode)
				{
					Settings.Settings.Add(path, true, LoggingDeviceIOConfigChanged);

					LoggingDeviceIOConfigChanged(path, true);
				}
				else
				{
					Settings.Settings.Add(path, false, LoggingDeviceIOConfigChanged);

					LoggingDeviceIOConfigChanged(path, Config.GetBoolValue(Config.ConfigFile.AppConfig, path, false));
				}
			}

			// subscribe to file logging switches
			foreach (FileLogger category in Enum.GetValues(typeof(FileLogger)).Cast<FileLogger>())
			{
				string path = LogsPath + category.ToString();

				// The None member registers LogsPath plus None once more; FileLoggingConfigChanged
				// finds no writer for it and only sets or clears a zero bit.
				Settings.Settings.Add(path, false, FileLoggingConfigChanged);

				FileLoggingConfigChanged(path, Config.GetBoolValue(Config.ConfigFile.AppConfig, path, false));
			}

			SetAspNetLogCategories(Settings.Settings.GetString(AspNetLogCategories));

		}

		/// <summary>
		/// Function that reacts to changes in the categories
		/// </summary>
		public static void LoggingConfigChanged(string path, object value)
		{
			bool enabled = Settings.Settings.GetBool(value);

			// A path outside LogsPath, or one with an unknown name, gives None, so the masks below
			// stay unchanged.
			var category = GetEnumType<LoggingCategory>(path);

			// enable or disable log category
			//
			if (enabled)
			{
				Active |= category;
				// DefaultActive changes together with Active, so the next SetLogKeywords call,
				// which resets Active to DefaultActive, keeps this switch.
				DefaultActive |= category;
				return;
			}
			else
			{
				Active &= ~category;
				DefaultActive &= ~category;
			}

			// If debug or sensitive logging is disabled, reexamine all other sensitive categories as well
			//
			if (category == LoggingCategory.Debug || category == LoggingCategory.Sensitive || category == LoggingCategory.BeyondSensitive)
			{
				foreach (LoggingCategory otherCat in Enum.GetValues(typeof(LoggingCategory)))
				{
					ulong val = (ulong)otherCat;

					// val & (val - 1) is zero only for single-bit values: 4 & 3 = 0, but 6 & 5 =
					// 4. None and composite values are therefore skipped before the overlap with
					// the changed category is tested.
					if (val != 0 && (val & (val - 1)) == 0 && (otherCat & category) != 0)
					{
						string otherPath = LogsPath + otherCat.ToString();

						if (Settings.Settings.GetBool(otherPath))
						{
							Active |= otherCat;
							DefaultActive |= otherCat;
						}
					}
				}
			}
		}

		/// <summary>
		/// to Reacts on change logged device IO
		/// </summary>
		/// <param name="path"></param>
		/// <param name="value"></param>
		public static void LoggingDeviceIOConfigChanged(string path, object value)
		{
			bool enabled = Settings.Settings.GetBool(value);

			var category = GetEnumType<DeviceIO>(path);

			// enable or disable deice io log category
			if (enabled)
			{
				ActiveDeviceIO |= category;
			}
			else
			{
				ActiveDeviceIO &= ~category;
			}

			// The runtime flag follows whether any DeviceIO bit remains. Switching off NetRead
			// while NetWrite is on keeps it true. Switching off the last bit clears it, leaving
			// only the DeviceIO category in Active to make DeviceIoLoggingEnabled true.
			if (ActiveDeviceIO != DeviceIO.None)
			{
				DeviceIoLoggingEnabled = true;
			}
			else
			{
				DeviceIoLoggingEnabled = false;
			}
		}

		/// <summary>
		/// Function to react on changes of the loggers
		/// </summary>
		public static void FileLoggingConfigChanged(string path, object value)
		{
			// enable or disable logger
			bool enabled = Settings.Settings.GetBool(value);

			var logger = GetEnumType<FileLogger>(path);

			// enable or disable a logger based on the event path.
			//
			if (enabled)
			{
				FileLoggerActive |= logger;
			}
			else
			{
				FileLoggerActive &= ~logger;
			}

			// handle a logger
			//
			MultiLogWriter log;

			//handle Log Writers
			if (LogWriters.TryGetValue(logger, out log) && log != null)
			{
				if(enabled)
				{
					log.Start();
				}
				else
				{
					log.Stop();
				}
			}
		}

		/// <summary>
		/// Opens the specified log file and initializes network communication logging
		/// </summary>
		static private void OpenNetLogFile()
		{
			// When an ExternalLogging subscriber is present, net.log is not opened and the flush
			// timer is not started.
			if (UsingExternalLogging) return;

			// When the config asks to overwrite, CreateText truncates the file; otherwise
			// AppendText keeps the earlier content.
			var overwriteLogFile = Config.GetBoolValue(Config.ConfigFile.AppConfig, OverwriteNetLogFilePath, false);

			lock (ProcessID)
			{
				try
				{
					StreamWriter writer;
					if (overwriteLogFile)
					{
						writer = File.CreateText(GetNetLogFilePath());
					}
					else
					{
						writer = File.AppendText(GetNetLogFilePath());
					}

					lock (CmLog.m_netLogFileLock)
					{
						// Synchronized wraps the writer so each call on it is serialised.
						// Assigning under m_netLogFileLock keeps LogDeviceIO and the timer from
						// seeing the field mid-change.
						m_netLogFile = TextWriter.Synchronized(writer);
					}
				}
				catch (System.Exception e)
				{
					// The first failure sets ProcessID.Use and retries once by recursion.
					// Re-locking ProcessID is allowed because Monitor locks are re-entrant on the
					// same thread. The retry's return skips the flush-timer start below, since the
					// nested call already reached it.
					if (!ProcessID.Use)
					{
						ProcessID.Use = true;

						OpenNetLogFile();
						return;
					}
					else
					{
						var message = "Could not open net log file: " + e.Message;
						TopMostMessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, null);

						m_netLogFileOpenError = true;
					}
				}
			}

			// Start flush timer
			InitFlushTimer();
		}

		/// <summary>
		/// Closes the log file and ends network communication logging
		/// </summary>
		static private void CloseNetLogFile()
		{
			try
			{
				// Flushing before Close keeps buffered lines, and nulling the field makes
				// LogDeviceIO and the timer skip the file until it is reopened; exceptions are
				// swallowed.
				lock (m_netLogFileLock)
				{
					if (m_netLogFile != null)
					{
						m_netLogFile.Flush();
						m_netLogFile.Close();

						m_netLogFile = null;
					}
				}
			}
			catch { /* Intentionally left blank */ }
		}

		/// <summary>
		/// Clears the net log file
		/// </summary>
		public static void ClearNetLogFile()
		{
			// The file is closed first so it can be emptied and reopened or deleted. When writing
			// is on, it is emptied and reopened; when writing is off, the file is deleted.
			CloseNetLogFile();

			if (m_writeToNetLogFile)
			{
				try
				{
					File.WriteAllText(GetNetLogFilePath(), string.Empty);
				}
				catch (System.Exception)
				{  /* Intentionally left blank */ }
				OpenNetLogFile();
			}
			else
			{
				string path = GetNetLogFilePath();

				try
				{
					if (File.Exists(path))
						File.Delete(path);
				}
				catch (System.Exception)
				{  /* Intentionally left blank */ }
			}
		}

		/// <summary>
		/// Initializes the flush timer
		/// </summary>
		static private void InitFlushTimer()
		{
			if (m_flushTimer == null)
			{
				// The timer is created once and reused. A Windows Forms timer raises Tick on the
				// message loop of the thread that created it, so flushing depends on that loop
				// running.
				m_flushTimer = new Timer();
				m_flushTimer.Tick += TimerEventProcessor;
				m_flushTimer.Interval = 5 * 1000; // Every 5 seconds
			}

			if (!m_flushTimer.Enabled)
				m_flushTimer.Start();
		}

		/// <summary>
		/// Shutdwon logging
		/// </summary>
		public static void Shutdown()
		{
			// The flag is set first, so messages arriving during teardown return early instead of
			// reaching writers being stopped or a file being closed.
			m_shutdown = true;


			// file loggers
			foreach (var log in LogWriters.Values)
				log.Stop();

			if (m_flushTimer != null)
				m_flushTimer.Stop();

			try
			{
				lock (m_netLogFileLock)
				{
					if (m_netLogFile != null)
					{
						m_netLogFile.Flush();
						m_netLogFile.Close();

						m_netLogFile = null;
					}
				}
			}
			catch
			{
				/* Intentionally left blank */
			}
		}

		/// <summary>
		/// Gets the current log destinations based on a logging category
		/// </summary>
		static private LogDestinationType GetDestination(LoggingCategory category)
		{
			// Every message gets the output dialog; Error adds the application log, as do Debug or
			// Sensitive when the same bit is in Active. Debug|Camera with Debug active gets both
			// destinations, while Camera alone gets the dialog only, and the private Log drops it
			// unless Camera is active.
			LogDestinationType destination = LogDestinationType.OutputDialog;

			bool err = category.HasFlag(LoggingCategory.Error);
			category &= ~LoggingCategory.Error;

			if (err)
				destination |= LogDestinationType.AppLogFile; // Errors are always logged

			if ((Active & LoggingCategory.Debug) != 0 && (category & LoggingCategory.Debug) != 0)
				destination |= LogDestinationType.AppLogFile; // Debug messages go to AppLogFile, too

			if ((Active & LoggingCategory.Sensitive) != 0 && (category & LoggingCategory.Sensitive) != 0)
				destination |= LogDestinationType.AppLogFile; // Sensitive messages go to AppLogFile, too

			return destination;
		}

		/// <summary>
		/// Gets the message prefix based on a logging category
		/// </summary>
		static private string GetPrefix(LoggingCategory cat)
		{
			// Error alone keeps its name. Otherwise Error is stripped so the prefix names the
			// topic: Error|ONVIF gives "ONVIF", several bits give the flags list such as "Debug,
			// ONVIF", and None gives an empty prefix.
			if (cat == LoggingCategory.Error)
				return cat.ToString();

			cat &= ~LoggingCategory.Error;

			return cat == 0 ? string.Empty : cat.ToString();
		}

		/// <summary>
		/// Logs a message with the specified severity
		/// </summary>
		static public void Log(LoggingCategory category, string msg)
		{
			Log(category, msg, null );
		}

		/// <summary>
		/// Override to enable logging categories for discovery per analog camera
		/// </summary>
		/// <param name="category"></param>
		/// <param name="msg"></param>
		/// <param name="fileName"></param>
		static public void Log(LoggingCategory category, string msg, string fileName)
		{
			if (fileName == null)
			{
				fileName = string.Empty;
			}

			// DiscoveryRCPP, DiscoveryONVIF, DiscoveryVSDK, DiscoveryESeries, DiscoveryDivar, DiscoveryUdp
			//
			string discoveryFilename;
			// Masking keeps only the discovery bits, so the lookup succeeds only when exactly one
			// is set. Two discovery bits form a value absent from the map and fall through to the
			// ONVIF and HTTP checks. The discovery file is written before the Active check in the
			// private Log.
			if (s_fileNamesByDiscovery.TryGetValue(category & DiscoveryMask, out discoveryFilename))
			{
				if (FileLoggerActive.HasFlag(FileLogger.DiscoveryWriteToFile))
				{
					MultiLogWriter log;
					if (LogWriters.TryGetValue(FileLogger.DiscoveryWriteToFile, out log))
					{
						log.Log(discoveryFilename, msg);
					}
				}

				// Prepend the appropriate filename (e.g. "discovery_onvif") to the log message
				msg = "[" + discoveryFilename + "] " + msg;
			}
			else if ((category & LoggingCategory.ONVIF) != 0)
			{
				if (FileLoggerActive.HasFlag(FileLogger.ONVIFWriteToFile))
				{
					MultiLogWriter log;
					if (LogWriters.TryGetValue(FileLogger.ONVIFWriteToFile, out log))
					{
						if (log != null)
						{
							log.Log(fileName, msg);
						}
					}
				}

				// A null file name was turned into an empty one above, so the tag then reads "[]
				// "; the HTTP client branch behaves the same.
				msg = "[" + fileName + "] " + msg;
			}
			else if ((category & LoggingCategory.HTTPClient) != 0)
			{
				if (FileLoggerActive.HasFlag(FileLogger.HTTPWriteToFile))
				{
					MultiLogWriter log;
					if (LogWriters.TryGetValue(FileLogger.HTTPWriteToFile, out log))
					{
						log?.Log(fileName, msg);
					}
				}

                msg = "[" + fileName + "] " + msg;
			}

			// The category is passed on so the private Log can drop the message when none of its
			// bits is in Active.
			Log(GetDestination(category), GetPrefix(category), msg, category);
		}

		/// <summary>
		/// Overloaded log function.
		/// Used by Device IO-logging
		/// </summary>
		/// <param name="type">The logging type.</param>
		/// <param name="msg">The message to log.</param>
		static public void Log(LoggingType type, string msg)
		{
			string prefix;
            LoggingTypeNames.TryGetValue(type, out prefix);

            // While any DeviceIO switch is on, the switch below lets each set bit pass its own
            // type. Types without a case, such as ReadError, WriteError and Request, keep send
            // true.
            if (NetLogList.Contains(type))
			{
                if (ActiveDeviceIO != DeviceIO.None)
				{
					bool send = true;

                    switch (type)
                    {
                        case LoggingType.Read:
                            {
                                send = ActiveDeviceIO.HasFlag(DeviceIO.NetRead);
                                break;
                            }
                        case LoggingType.Received:
                            {
                                send = ActiveDeviceIO.HasFlag(DeviceIO.NetReceived);
                                break;
                            }
						case LoggingType.Write:
                            {
                                send = ActiveDeviceIO.HasFlag(DeviceIO.NetWrite);
                                break;
                            }
                        case LoggingType.Written:
                            {
                                send = ActiveDeviceIO.HasFlag(DeviceIO.NetWritten);
                                break;
                            }
						case LoggingType.Message:
                            {
                                send = ActiveDeviceIO.HasFlag(DeviceIO.NetMessage);
                                break;
                            }
                    }

					if (send)
                        LogDeviceIO(prefix, msg);
				}
				else
				{
					// With every DeviceIO switch off, network messages go to the output dialog.
					// They also go to the application log when Debug is active or the type shares
					// a bit with Info or Error. No category is passed, so Active does not filter
					// them.
					LogDestinationType dest = LogDestinationType.OutputDialog;

					if (CmLog.DebugLog || (type & (LoggingType.Info | LoggingType.Error)) != 0)
						dest |= LogDestinationType.AppLogFile;

					Log(dest, prefix, msg);
				}
			}
			else if (type == LoggingType.Debug)
			{
				Log(LogDestinationType.OutputDialog, prefix, msg);
			}
			else if (type == LoggingType.Error || type == LoggingType.Info || type == LoggingType.Fatal)
			{
				Log(LogDestinationType.OutputDialog | LogDestinationType.AppLogFile, prefix, msg);
			}
        }

		/// <summary>
		/// Overloaded log function for asp.net messages
		/// </summary>
		/// <param name="subCategory">The asp.net log category.</param>
		/// <param name="type">The logging type.</param>
		/// <param name="msg">The message to log.</param>
		static public void LogWebServer(string subCategory, LoggingType type, string msg)
		{
			LogDestinationType temp = LogDestinationType.OutputDialog | LogDestinationType.AppLogFile;
			// Messages reach both destinations when WebServer is in Active, or when the
			// sub-category contains any configured category, compared without case. For example,
			// hosting matches Server.Hosting.Diagnostics. With neither, nothing is logged.
			LogDestinationType dest = ((Active & LoggingCategory.WebServer) != 0) ? temp : LogDestinationType.None;
			if (subCategory != null && AspNetLogCategoriesList != null && AspNetLogCategoriesList.Any(c => subCategory.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0))
			{
				dest |= temp;
			}
			if (dest == LogDestinationType.None)
				return;

			// The check looks for the tag without its trailing space, so a message the caller
			// already tagged is not tagged twice.
			if (!msg.StartsWith("["+subCategory+"]"))
			{
				msg = "[" + subCategory + "] " + msg;
			}

			Log(dest, "ASP.NET", msg);
		}

		/// <summary>
		/// Overloaded log function.
		/// Used by Device IO-logging
		/// </summary>
		/// <param name="prefix">The message prefix.</param>
		/// <param name="msg">The message to log.</param>
		static private void LogDeviceIO(string prefix, string msg)
		{
			// Device IO lines bypass the output dialog and the application log; they go only to
			// the log viewer and net.log.
			if (m_shutdown || DeviceIoLoggingEnabled != true)
				return;

			string modMsg = GetLogLine(prefix, msg);

			if (LogViewer.Enabled)
			{
				LogViewer.Instance.AppendMsg(modMsg);
			}

			// The cached flags are used, so the config is not re-read per line. The log viewer
			// above receives every line, while net.log receives only regex matches when
			// ApplyFilter is on and a pattern is set.
			if (m_writeToNetLogFile && m_netLogFileOpenError == false)
			{
				lock (m_netLogFileLock)
				{
					// The null check is repeated inside the lock because CloseNetLogFile or
					// Shutdown can clear the field after m_writeToNetLogFile was read.
					if (m_netLogFile != null)
					{
						if (m_applyFilter == true && m_regex != null)
						{
							if(m_regex.Match(modMsg).Success)
							{
								m_netLogFile.WriteLine(modMsg);
							}
						}
						else
						{
							m_netLogFile.WriteLine(modMsg);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets a log line containing the timestamp and a message
		/// </summary>
		static private string GetLogLine(string prefix, string msg)
		{
			StringBuilder sb = new StringBuilder();
			if (prefix != null)
				sb.Append($"[{prefix.PadLeft((14 + prefix.Length) / 2),-14}]");
			if (sb.Length > 0)
				sb.Append("  ");
			// With a null prefix no leading spaces are added, so the line starts with the
			// timestamp, as in "[12:34:56.789]  text".
			sb.Append($"[{DateTime.Now:HH:mm:ss.fff}]");
			if (sb.Length > 0)
				sb.Append("  ");
			sb.Append(msg);

			return sb.ToString();
		}

		/// <summary>
		/// Logs a message with the specified category to the specified log destinations
		/// </summary>
		static private void Log(LogDestinationType destination, string prefix, string msg, LoggingCategory category = LoggingCategory.None)
		{
			if (m_shutdown)
				return;

			// A message with a category passes if any of its bits is in Active; calls without a
			// category, such as network and ASP.NET messages, skip this test.
			if (category != LoggingCategory.None && ((Active & category) == 0))
				return;

			string modMsg = GetLogLine(prefix, msg);

			// Create log instance if not done
			if (Instance == null)
				Init();

			// Report to output dialog, if needed
			//
			if (destination.HasFlag(LogDestinationType.OutputDialog))
			{
				OutputDialog.AppendTextLine(modMsg, OutputDialog.DestinationEn.Output);
			}


			if (destination.HasFlag(LogDestinationType.AppLogFile))
			{
				// The application log receives the bare prefix and message, not the timestamped
				// line built above.
				Logger.Log(default(LoggingType), prefix, msg);
			}
		}

		/// <summary>
		/// Returns an empty string until OpenNetLogFile has failed once and set ProcessID.Use.
		/// After that it returns "-PID-" plus the current process id, for example "-PID-1234".
		/// </summary>
		public static string GetLogPostfix()
		{
			if (ProcessID.Use)
			{
				return $"-PID-{Process.GetCurrentProcess().Id}";
			}

			return string.Empty;
		}

		/// <summary>
		/// Gets the path of the net log file of the VIDOSlite application
		/// </summary>
		public static string GetNetLogFilePath()
		{
			return Config.GetLogPath(Config.App.ConfigManager) + "\\net.log";
		}

		/// <summary>
		/// Check if any discovery state change logging is active 
		/// </summary>
		/// <param name="details"></param>
		/// <returns></returns>
		public static bool IsDiscoveryLogActive(DiscoveryDetails details)
		{
			// Debug in Active turns on every detail. Otherwise DiscoveryRCPP must be active and
			// DiscoveryActive must hold every bit of details. With the defaults, Actives passes
			// but Status fails, because Responses is missing.
			return DebugLog || (Active.HasFlag(LoggingCategory.DiscoveryRCPP) && DiscoveryActive.HasFlag(details));
		}

		#region Timer event processor
		/// <summary>
		/// Timer event processor 
		/// </summary>
		/// <param name="myObject"></param>
		/// <param name="myEventArgs"></param>
		static private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
		{
			if (m_shutdown)
				return;

			// Flushing under the lock keeps the tick from racing with writes and Close. Errors are
			// swallowed, so a failed flush does not stop later ticks.
			lock (m_netLogFileLock)
			{
				try
				{
					if (m_netLogFile != null)
					{
						m_netLogFile.Flush();
					}
				}
				catch (Exception)
				{
					// empty
				}
			}
		}
		#endregion

		/// <summary>
		/// Builds the settings path for an event-setting member; RcppLoggingFilter gives LogsPath
		/// followed by RcppLoggingFilter.
		/// </summary>
		static private string CreatePath(LoggingEventSettingsEn e)
		{
			return LogsPath + Enum.GetName(e.GetType(), e);
		}

		/// <summary>
		/// Reverses the path scheme from InitSettings: the text after LogsPath is parsed
		/// case-sensitively, so "/config/ConfigManager/Logging/Camera" yields Camera. Any other
		/// path or unknown name yields default(T), which is zero here and leaves any mask it is
		/// OR-ed into or cleared from unchanged.
		/// </summary>
		static private T GetEnumType<T>(string path) where T : struct, Enum
		{
			if (!path.StartsWith(LogsPath))
				return default(T);

			T category;
			if (Enum.TryParse(path.Substring(LogsPath.Length), out category))
				return category;

			return default(T);
		}
	}
}
