/*
 * Writes log messages to per-destination files under one directory, optionally prefixing each line
 * with a local timestamp. MultiLogWriter maps each destination name to a LogWriter, created on
 * first use and appending to "<name>.log". Each LogWriter owns one UTF-8 stream and serializes its
 * writes with its own lock. Stop disables logging and closes and discards every writer, so a later
 * Start and Log reopen the files in append mode.
 */
using System;
using System.IO;
using System.Text;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Logging.CmLog;

namespace Britetec.VidosLite.ConfigManager.Logging
{
    public class MultiLogWriter
    {
        private bool m_logPathAvailable;
        private readonly bool m_withTimestamp;
        private string m_path = "";
        private System.Collections.Generic.Dictionary<string, LogWriter> m_logWriterByDest = new System.Collections.Generic.Dictionary<string, LogWriter>();

        private bool m_enabled = true;

        public MultiLogWriter(string path, bool withTimestamp = true)
        {
            m_path = path;
            m_withTimestamp = withTimestamp;
            // Checked only here: if the directory cannot be created, every later Log call returns
            // without writing.
            m_logPathAvailable = PathFileTools.CreateDirectory(m_path, false);
        }

        public void Log(string fileName, string msg)
        {
            if (!m_logPathAvailable || !m_enabled)
                return;

            // Colons become underscores, so destinations "a:b" and "a_b" both map to the same key
            // and the same file "a_b.log".
            fileName = fileName.Replace(':', '_');
            LogWriter logWriter = null;

            // Only the lookup and creation are locked; the write below runs outside this lock and
            // relies on the LogWriter's own lock.
            lock (this)
            {
                if (!m_logWriterByDest.TryGetValue(fileName, out logWriter))
                {
                    logWriter = new LogWriter(Path.Combine(m_path, fileName + ".log"), m_withTimestamp);
                    m_logWriterByDest.Add(fileName, logWriter);
                }
            }

            logWriter.Log(msg);
        }

        public void Start()
        {
            m_enabled = true;
        }

        public void Stop()
        {
            m_enabled = false;
            lock (this)
            {
                foreach (System.Collections.Generic.KeyValuePair<string, LogWriter> logWriter in m_logWriterByDest)
                {
                    logWriter.Value.Close();
                }
            }
            m_logWriterByDest.Clear();
        }
    }

    public class LogWriter
    {
        private TextWriter m_logFile;
        private bool m_debugLogFileOpenError;
        private readonly object m_lock = new object();
        private bool m_closed;
        private readonly bool m_withTimestamp;

        public LogWriter(string fileName, bool withTimestamp = true)
        {
            m_withTimestamp = withTimestamp;
            try
            {
                // Opened in append mode, so existing content of the file is kept and new lines go
                // after it.
                m_logFile = TextWriter.Synchronized(new StreamWriter(fileName, true, Encoding.UTF8));
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingType.Error, "LogWriter: " + ex.Message);
                // After a failed open, this writer stays silent for its whole lifetime; the
                // failure is reported once through CmLog.
                m_debugLogFileOpenError = true;
            }
        }

        public void Log(string msg)
        {
            if (m_debugLogFileOpenError)
                return;
            if (m_closed)
                return;

            lock (m_lock)
            {
                if (m_logFile != null)
                {
                    if (m_withTimestamp)
                    {
                        // The stamp is local time on a 24-hour clock with milliseconds, followed
                        // by a space and then the message.
                        m_logFile.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        m_logFile.Write(" ");
                    }
                    m_logFile.WriteLine(msg);
                }
            }
        }

        public void Close()
        {
            // Set before taking the lock, so Log calls that start after this point return early
            // instead of waiting.
            m_closed = true;
            // Errors from flushing or closing are caught and discarded, so Close does not throw
            // them to callers such as MultiLogWriter.Stop.
            try
            {
                lock (m_lock)
                {
                    if (m_logFile != null)
                    {
                        m_logFile.Flush();
                        m_logFile.Close();
                        m_logFile = null;
                    }
                }
            }
            catch
            {
            }
        }
    }
}
