/*
 * Buffers log text appended from any thread, optionally keeping only chunks that match a regex,
 * and once a second hands the buffered text as one string to newText subscribers. One lock guards
 * both buffer and filter, and text is accepted only between Start and Stop.
 */
using System.Text;
using System.Text.RegularExpressions;
using Timer = System.Timers.Timer;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class LogTextCollector
    {
        public delegate void NewTextEvent(string text);

        public event NewTextEvent newText;

        private readonly StringBuilder m_logText = new StringBuilder();
    
        public string RegexFilter
        {
            set
            {
                lock (m_lock)
                {
                    // An empty pattern removes the filter; an invalid pattern is ignored and the
                    // previous filter stays in effect.
                    if (value.Length > 0)
                    {
                        try
                        {
                            m_regex = new Regex(value);
                        }
                        catch
                        {
                            return;
                        }
                    }
                    else
                    {
                        m_regex = null;
                    }
                }
            }
        }


        /// <summary>
        /// Empty class used only as the object to lock on.
        /// </summary>
        public class CLock
        {
        }

        private readonly CLock m_lock = new CLock();
        private Regex m_regex;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so newText handlers don't
        /// run on the UI thread.
        /// </summary>
        private Timer m_flushTimer = new Timer(1000.0);
        public LogTextCollector()
        {
            m_flushTimer.Elapsed += FlushTimerEvent;
        }

        public void Start()
        {
            Clear();
            m_flushTimer.Start();
        }

        /// <summary>
        /// Pending text is discarded, not flushed.
        /// </summary>
        public void Stop()
        {
            m_flushTimer.Stop();
            Clear();
        }

        public void Clear()
        {
            lock (m_lock)
            {
                m_logText.Clear();
            }
        }

        public void AppendText(string text)
        {
            lock (m_lock)
            {
                // The timer's running state doubles as the started flag: text appended before
                // Start or after Stop is dropped.
                if (!m_flushTimer.Enabled)
                {
                    return;
                }

                if (m_regex != null)
                {
                    // A chunk is kept whole if the pattern matches anywhere in it.
                    var match = m_regex.Match(text);
                    if (match.Success)
                    {
                        m_logText.Append(text);
                    } 
                }
                else
                {
                    m_logText.Append(text);
                }
            }
        }

        public void Flush()
        {
            lock (m_lock)
            {
                // Without a subscriber the text stays buffered until one is added. The handler
                // runs inside the lock, so AppendText calls wait until it returns.
                if (m_logText.Length > 0 && newText != null)
                {
                    newText.Invoke(m_logText.ToString());
                    m_logText.Clear();
                }
            }
        }

        private void FlushTimerEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            Flush();
        }
    }
}
