/*
 * Collects log text and passes the accumulated text to newText subscribers about once a second
 * through a timer. Text is taken only between Start and Stop, and an optional regex drops lines
 * that do not match. All access to the buffer and the regex goes through one lock. Flush runs on
 * the timer's thread-pool thread and raises newText while still holding that lock.
 */
using System;
using System.Text;
using System.Timers;
using System.Text.RegularExpressions;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class LogTextCollector
    {
        private StringBuilder m_logText = new StringBuilder();
        private CLock m_lock = new CLock();
        
        public delegate void NewTextEvent(String text);
        public event NewTextEvent newText;

        private Timer m_flushTimer = new Timer(1000);
        private Regex m_regex = null;

        /// <summary>
        /// An empty string clears the filter. An invalid pattern is swallowed, leaving the previous
        /// filter in place.
        /// </summary>
        public String RegexFilter
        {
            set
            {
                lock (m_lock)
                {
                    if (value.Length > 0)
                    {
                        try
                        {
                            m_regex = new Regex(value);
                        }
                        catch
                        {
                        }
                    }
                    else
                        m_regex = null;
                }
            }
        }

        public LogTextCollector()
        {
            m_flushTimer.Elapsed += new ElapsedEventHandler(FlushTimerEvent);
        }

        /// <summary>
        /// The buffer is cleared before the timer starts, so text from an earlier session never
        /// reaches subscribers.
        /// </summary>
        public void Start()
        {
            Clear();
            m_flushTimer.Start();
        }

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

        public void AppendText(String text)
        {
            lock (m_lock)
            {
                // Text arriving while the timer is stopped is dropped, not queued.
                if (!m_flushTimer.Enabled)
                    return;

                if (m_regex != null)
                {
                    // Match succeeds on a hit anywhere in the text; the whole string need not
                    // match.
                    if (m_regex.Match(text).Success)
                        m_logText.Append(text);
                }
                else
                    m_logText.Append(text);
            }
        }

        public void Flush()
        {
            lock (m_lock)
            {
                // Without a subscriber the text stays buffered and goes out on the first flush
                // after one attaches.
                if (m_logText.Length > 0 && newText != null)
                {
                    newText(m_logText.ToString());
                    m_logText.Clear();
                }
            }
        }

        private void FlushTimerEvent(Object source, ElapsedEventArgs e)
        {
            Flush();
        }

        /// <summary>
        /// Empty class, used only as the lock object.
        /// </summary>
        public class CLock
        {
        }
    }
}
