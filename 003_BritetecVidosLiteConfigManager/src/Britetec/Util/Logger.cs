using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;
using Ixdalin.StoreManagerUI;
using Britetec.VidosLite.ConfigManager;
using System.Diagnostics;
using System.Collections.Generic;

namespace Britetec.Util
{
	#region Audit logging class

	 public class Audit
	{
		private static Audit logger;
		private StreamWriter writer;
		private DateTime lastTimeStamp;
		private bool m_enabled;
		private string m_directory;
		private const string m_prefix = "Audit";
		private readonly int m_maxFiles;
		private readonly object m_writerLock = new object();
		private IEnumerable<IAuditTrailTarget> m_lastTargets;

		private string m_path = "";

		public static Audit DefaultAuditLogger()
		{
			if (logger == null)
				logger = new Audit(VidosLite.Config.Audit, VidosLite.Config.AuditFolder, 30);
			return logger;
		}

		private Audit(bool enabled, string directory, int maxFiles)
		{
			m_maxFiles = maxFiles;
			UpdateSettingsInternal(enabled, directory);
		}

		public void UpdateSettings(bool enabled, string directory)
		{
			lock (this)
			{
				UpdateSettingsInternal(enabled, directory);
			}
		}

		void UpdateSettingsInternal(bool enabled, string directory, bool usePID = false)
		{
			m_enabled = enabled;
			m_directory = directory;

			try
			{
				Cleanup();
			}
			catch
			{
				writer?.Close();
			}

            try
            {
                if (string.IsNullOrEmpty(m_directory))
                {
                    return;
                }
                if (!Directory.Exists(m_directory))
                {
                    return;
                }

                string pidMarker = usePID ? string.Format("-PID-{0}", Process.GetCurrentProcess().Id) : string.Empty;
                m_path = m_directory + "/" + m_prefix + "-" + DateTime.Now.ToString("yyyy-MM-dd") + pidMarker + ".log";



                FileStream fs = new FileStream(m_path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                writer = new StreamWriter(fs);

                writer.BaseStream.Seek(0, SeekOrigin.End);
                lastTimeStamp = DateTime.Now;
            }
            catch (Exception ex)
            {
                if (!usePID)
                {
                    UpdateSettingsInternal(enabled, directory, true);
                    return;
                }
                MessageBox.Show(ex.ToString(), "Error opening audit file", MessageBoxButtons.OK);
            }
		}

		void Cleanup()
		{
			if (!string.IsNullOrEmpty(m_directory))
			{
				if (!Directory.Exists(m_directory))
				{
					Directory.CreateDirectory(m_directory);
				}

				string[] files = Directory.GetFiles(m_directory, m_prefix + "*.log");
				Array.Sort<string>(files);

				int i = files.Length - m_maxFiles;
				foreach (string name in files)
				{
					if (--i >= 0)
					{
						File.Delete(name);
					}
				}
			}

			if (writer is not null)
				writer.Close();
		}


		private void Log(AuditTrailEventArgs args, DateTime time)
		{
			if (m_lastTargets == null ||
				!args.Targets.SequenceEqual(m_lastTargets))
			{
				writer.Write("\r\n--------Devices--------\r\n");
				foreach (IAuditTrailTarget target in args.Targets)
				{
					writer.Write(String.Format("\t{0}\r\n", target.ToString()));
				}
				writer.Write("-----------------------\r\n\r\n");
			}

			foreach (AuditTrailEventArgs.Event e in args.Events)
			{
				writer.Write(time.ToString("yyyy-MM-dd HH:mm:ss.fff:\t",
					CultureInfo.InvariantCulture));

				if (!e.ID.StartsWith("/"))
				{
					writer.Write(String.Format(
						"Command: {0}, page group: {1}, page: {2}, group: {3}, device value: \"{4}\"",
						e.ID, e.PageGroup, e.Page, e.Group, e.Value));
				}
				else
				{
					writer.Write(String.Format(
						"ID: \"{0}\", page group: \"{1}\", page: \"{2}\", group:  \"{3}\" label: \"{4}\", UI value: \"{5}\", device value: \"{6}\"",
						e.ID, e.PageGroup, e.Page, e.Group,
						e.Label, e.UserInterfaceValue, e.Value));
				}

				writer.Write("\r\n");
			}

			m_lastTargets = args.Targets;
		}


		/// <summary>
		/// Write log.
		/// </summary>
		/// <param name="args">Object contining items to log</param>
		public void Log(AuditTrailEventArgs args)
		{
			lock (this)
			{
				if (!m_enabled) return;

				if (writer != null)
				{
					Monitor.Enter(m_writerLock);
					try
					{
						DateTime now = DateTime.Now;

						if (now.Day != lastTimeStamp.Day)
						{
							UpdateSettingsInternal(m_enabled, m_directory);
							m_lastTargets = null;
						}
						lastTimeStamp = now;

						Log(args, now);

						writer.Flush();
					}
					catch (Exception)
					{}
					finally
					{
						Monitor.Exit(m_writerLock);
					}
				}
			}
		}

	} // Audit

	#endregion

	#region Process logging class

	public class Logger
	{
		public static string Path { get; private set; } = String.Empty;

		private static readonly object m_writerLock = new object();
		private static StreamWriter writer;
		private static DateTime lastTimeStamp;
		private static string m_directory;
		private static string m_prefix;
		private static int m_maxFiles;

		public Logger(string directory, string prefix, int maxFiles)
		{
			m_directory = directory;
			m_prefix = prefix;
			m_maxFiles = maxFiles;

			Init();
		}

		private static void Init()
		{
			try
			{
				writer?.Close();
				Cleanup(m_directory, m_prefix, m_maxFiles);
			}
			catch { }

			if (CmLog.UsingExternalLogging) return;

			lock (CmLog.ProcessID)
			{
				try
				{
					Path = m_directory + "/" + m_prefix + DateTime.Now.ToString("yyyy-MM-dd") + CmLog.GetLogPostfix() + ".log";

					System.IO.FileStream fs = new FileStream(Path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
					writer = new StreamWriter(fs);

					writer.BaseStream.Seek(0, SeekOrigin.End);
					lastTimeStamp = DateTime.Now;
				}
				catch (Exception ex)
				{
					if (!CmLog.ProcessID.Use)
					{
						CmLog.ProcessID.Use = true;
						Init();
						return;
					}
					if (!MainStartup.ExternalDevicesMode)
					{
						MessageBox.Show(ex.ToString(), "Error opening logfile", MessageBoxButtons.OK);
					}
				}
			}
		}


		static void Cleanup(string dir, string prefix, int maxFiles)
		{
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}

			string[] files = Directory.GetFiles(dir, prefix + "*.log");
			Array.Sort<string>(files);

			int i = files.Length - maxFiles;

			foreach (string name in files)
			{
				if (--i >= 0)
				{
					File.Delete(name);
				}
			}
		}

		public static void Log(LoggingType type, string context, string message)
		{
			if (writer == null) return;

			try
			{
				Monitor.Enter(m_writerLock);

				DateTime now = DateTime.Now;
				if (now.Day != lastTimeStamp.Day)
				{
					// change logfile only when day changes
					Init();
				}

				lastTimeStamp = now;

				string record = now.ToString("yyyy-MM-dd HH:mm:ss.fff",
					CultureInfo.InvariantCulture) + "\t";

				if (type != LoggingType.Undefined) // Menu logging set to don't show the Undefined
				{
					record += "[" + type.ToString() + "]\t";
				}

				if (context?.Length > 0)
				{
					if (context[0] != '[')
					{
						record += "[" + context + "]\t";
					}
					else
					{
						record += context + "\t";
					}
				}
				writer.Write(record + message + "\r\n");
				writer.Flush();
			}
			catch (Exception)
			{ }
			finally
			{
				Monitor.Exit(m_writerLock);
			}
		}

		/// <summary>
		/// Writes a message to log file.
		/// </summary>
		/// <param name="context">Source of the message.</param>
		/// <param name="message">Message that should be written.</param>
		public static void Log(string context, string message)
		{
			Log(LoggingType.Debug, context, message);
		}

		/// <summary>
		/// Writes a message with type tag to log file.
		/// </summary>
		/// <param name="type">Info -> [Info]; Error -> [Error]</param>
		/// <param name="message">Message that should be written.</param>
		public static void Log(LoggingType type, string message)
		{
			Log(type, string.Empty, message);
		}

		/// <summary>
		/// Writes a message with info tag to log file.
		/// </summary>
		/// <param name="message"></param>
		public static void LogInfo(string message)
		{
			Log(LoggingType.Info, message);
		}

		/// <summary>
		/// Writes a message with debug tag to log file.
		/// </summary>
		/// <param name="message"></param>
		public static void LogDebug(string message)
		{
			Log(LoggingType.Debug, message);
		}

		/// <summary>
		/// Writes a message with error tag to log file.
		/// </summary>
		/// <param name="message"></param>
		public static void LogError(string message)
		{
			Log(LoggingType.Error, message);
		}

		public static void Console()
		{
		}

		public static void Console(string text)
		{
		}

	} // Logger
	#endregion

	#region TimeMeasure class

	public class TimeMeasurement
	{
		private static DateTime s_prev = DateTime.Now;
		private static DateTime s_now = DateTime.Now;
		private static int s_measurePoint = 0;

		/// <summary>
		/// Measure time function in order optimize device loading time.
		/// 
		/// TimeMeasure.SetTimeMeasurePoint("MainForm", "Example", "Abc") code must be written in any function.
		///
		/// Clean project and rebuild and make sure active project build after rebuild.
		///
		/// Run VidosLite.exe from .\VidosLite\VidosLite\bin\release and wait until communication is established with the device.
		/// Close VidosLite.
		///
		/// "Test->Run the ATE_TestSuite..."
		///
		/// Results are located in file .\VidosLite\VidosLite\bin\release\BritetecLiteLog.txt
		///
		/// Search "TimeMeasurePoint" keyword from the result file.
		///
		/// Fix bottle problems immediately if any.If the resulting file does not tell much, add more TimeMeasure.SetTimeMeasurePoint() functions at the right places in code and check with the procedure explained above.
		///
		/// Finally comment the unused TimeMeasure.SetTimeMeasurePoint functions in code.
		///
		/// Repeat the whole procedure until writing operation to result file is minimal and loading times are OK.
		/// </summary>
		/// <param name="class_">Class</param>
		/// <param name="function">Function</param>
		/// <param name="info">Info</param>
		public static void SetTimeMeasurePoint(String class_, String function,
			String info)
		{
			s_prev = s_now;
			s_now = DateTime.Now;
			TimeSpan diff = s_now - s_prev;

			string text = s_now.ToString() + "," + s_now.Millisecond.ToString() +
				" TimeMeasurePoint (" + s_measurePoint++.ToString() + "): " +
				class_ + "->" + function + ": " + info + " Span (ms): " +
				diff.TotalMilliseconds.ToString();

			// for outputting wit *.bat file
			Trace.WriteLine("\t" + text);

			Logger.Log("MainForm", text);
		}
	}
	#endregion
}
