// Stand-in for Microsoft.Web.WebView2.Core.DevToolsProtocolExtension (DevTools protocol helper of the WebView2 browser,
// which is not rebuilt): the Runtime domain the program enables and listens to. No page runs in the WebView2
// stand-in, so ConsoleAPICalled is never raised.
using System;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core.DevToolsProtocolExtension
{
    public static class CoreWebView2DevToolsProtocolExtension
    {
        public static DevToolsProtocolHelper GetDevToolsProtocolHelper(this CoreWebView2 webView)
        {
            return new DevToolsProtocolHelper(webView);
        }
    }

    public class DevToolsProtocolHelper
    {
        public DevToolsProtocolHelper(CoreWebView2 webView)
        {
            WebView = webView ?? throw new ArgumentNullException(nameof(webView));
            Runtime = new Runtime();
        }

        public CoreWebView2 WebView { get; }
        public Runtime Runtime { get; }
    }

    public class Runtime
    {
        public bool Enabled { get; private set; }

        public event EventHandler<ConsoleAPICalledEventArgs> ConsoleAPICalled;

        public Task EnableAsync()
        {
            Enabled = true;
            return Task.CompletedTask;
        }

        public class RemoteObject
        {
            public object Value { get; set; }
        }

        public class ConsoleAPICalledEventArgs : EventArgs
        {
            public RemoteObject[] Args { get; set; }
        }
    }
}
