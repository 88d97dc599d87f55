/*
 */
using System;
using System.Threading;

namespace Britetec.VidosLite.ConfigManager.Net
{
    /// <summary>
    /// Guards one HTTP request: the token it hands out is cancelled when the caller's token is, or when no
    /// progress was reported (ResetTimeout) for the request timeout. A request that timed out carries
    /// AdvHttpClient.ErrorTimeout as its error; the client sends the response (ResponseSend).
    /// </summary>
    internal class TimeoutProtection : ITimeoutProtection
    {
        private readonly TimeSpan m_timeout;
        private readonly CancellationTokenSource m_cts;
        private readonly AdvHttpClientResponse m_response;
        private readonly Timer m_timer;
        private bool m_disposed;

        public TimeoutProtection(TimeSpan timeout, CancellationToken token, AdvHttpClient.Response callback, AdvHttpClientResponse response)
        {
            m_timeout = timeout;
            m_response = response;
            m_cts = CancellationTokenSource.CreateLinkedTokenSource(token);
            m_timer = new Timer(OnTimeout, null, timeout, Timeout.InfiniteTimeSpan);
        }

        public bool ResponseSend { get; set; }

        public CancellationToken GetCancellationToken() => m_cts.Token;

        public void ResetTimeout()
        {
            lock (m_cts)
            {
                if (!m_disposed && !m_cts.IsCancellationRequested)
                {
                    m_timer.Change(m_timeout, Timeout.InfiniteTimeSpan);
                }
            }
        }

        private void OnTimeout(object state)
        {
            lock (m_cts)
            {
                if (m_disposed || m_cts.IsCancellationRequested)
                {
                    return;
                }
                if (m_response != null && !ResponseSend)
                {
                    m_response.ErrorMessage = AdvHttpClient.ErrorTimeout;
                }
                m_cts.Cancel();
            }
        }

        public void Dispose()
        {
            lock (m_cts)
            {
                m_disposed = true;
                m_timer.Dispose();
                m_cts.Dispose();
            }
        }
    }
}
