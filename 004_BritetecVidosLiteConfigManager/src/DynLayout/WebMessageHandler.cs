/*
 * Joins a web view page's browser
 * (CoreWebView2) to the web app's message helper: the messages the web app posts are handed on
 * as WebMessageReceived, and PostWebMessageAsJson posts to the web app on the UI thread (sync).
 */
using System;
using System.ComponentModel;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Microsoft.Web.WebView2.Core;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WebMessageHandler : IWebMessageHandler
    {
        private readonly CoreWebView2 m_view;
        private readonly ISynchronizeInvoke m_sync;

        public event EventHandler<WebMessageEventArgs> WebMessageReceived;

        public WebMessageHandler(CoreWebView2 view, ISynchronizeInvoke sync)
        {
            m_view = view;
            m_sync = sync;
            m_view.WebMessageReceived += (s, e) => WebMessageReceived?.Invoke(this, new WebMessageEventArgs(e.WebMessageAsJson));
        }

        public void PostWebMessageAsJson(string webMessageAsJson)
        {
            if (m_sync != null && m_sync.InvokeRequired)
                m_sync.BeginInvoke(new Action<string>(m_view.PostWebMessageAsJson), new object[] { webMessageAsJson });
            else
                m_view.PostWebMessageAsJson(webMessageAsJson);
        }
    }
}
