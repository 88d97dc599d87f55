// Stand-in for Microsoft.Web.WebView2.Core (WebView2 is a browser engine, which is not rebuilt): the browser object,
// its environment, settings and the event arguments the program uses. Calls complete and are recorded (source,
// filters, scripts). Navigating to an http(s) address fetches that page (one GET, with the headers a
// WebResourceRequested handler sets, and again with the credentials of BasicAuthenticationRequested when the server
// asks for them) so that its status and title show that it was reached; the page is not rendered
// and runs no script, so no message or console event is ever raised.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

[assembly: InternalsVisibleTo("Microsoft.Web.WebView2.WinForms")]

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>
    /// Mimics the WebView2 browser object in plain .NET. Navigate records the address at once and
    /// raises SourceChanged. For http and https it then runs one blocking HttpWebRequest on a
    /// thread-pool thread and posts the result to the caller's SynchronizationContext, or to the
    /// thread pool if there is none. There a 401 may be retried once with credentials before
    /// Status, DocumentTitle and NavigationCompleted are set, and a result whose Source has since
    /// changed is dropped.
    /// </summary>
    public enum CoreWebView2WebResourceContext { All, Document, Stylesheet, Image, Media, Font, Script, XmlHttpRequest, Fetch, Other }

    public enum CoreWebView2ServerCertificateErrorAction { AlwaysAllow, Cancel, Default }

    public enum CoreWebView2KeyEventKind { KeyDown, KeyUp, SystemKeyDown, SystemKeyUp }

    public enum CoreWebView2ProcessFailedKind { BrowserProcessExited, RenderProcessExited, RenderProcessUnresponsive }

    public class CoreWebView2EnvironmentOptions
    {
        public string AdditionalBrowserArguments { get; set; } = string.Empty;
    }

    public class CoreWebView2Environment
    {
        private CoreWebView2Environment(string browserExecutableFolder, string userDataFolder, CoreWebView2EnvironmentOptions options)
        {
            BrowserExecutableFolder = browserExecutableFolder;
            UserDataFolder = userDataFolder;
            Options = options ?? new CoreWebView2EnvironmentOptions();
        }

        public string BrowserExecutableFolder { get; }
        public string UserDataFolder { get; }
        internal CoreWebView2EnvironmentOptions Options { get; }

        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null,
            CoreWebView2EnvironmentOptions options = null)
        {
            return Task.FromResult(new CoreWebView2Environment(browserExecutableFolder, userDataFolder, options));
        }

        public CoreWebView2WebResourceResponse CreateWebResourceResponse(Stream content, int statusCode, string reasonPhrase, string headers)
        {
            return new CoreWebView2WebResourceResponse(content, statusCode, reasonPhrase, headers);
        }
    }

    public class CoreWebView2Settings
    {
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
    }

    public class CoreWebView2
    {
        private readonly List<KeyValuePair<string, CoreWebView2WebResourceContext>> m_filters = new List<KeyValuePair<string, CoreWebView2WebResourceContext>>();
        private readonly List<string> m_scripts = new List<string>();

        internal CoreWebView2(CoreWebView2Environment environment)
        {
            Environment = environment;
        }

        public CoreWebView2Environment Environment { get; }
        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

        /// <summary>Address of the last navigation ("about:blank" after NavigateToString).</summary>
        public string Source { get; private set; } = "about:blank";

        /// <summary>Raised (inside the stand-in) when Source changes, so the control can show it.</summary>
        internal event EventHandler SourceChanged;

        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;
        public event EventHandler<CoreWebView2WebResourceResponseReceivedEventArgs> WebResourceResponseReceived;
        public event EventHandler<CoreWebView2BasicAuthenticationRequestedEventArgs> BasicAuthenticationRequested;
        public event EventHandler<CoreWebView2ServerCertificateErrorDetectedEventArgs> ServerCertificateErrorDetected;
        public event EventHandler<CoreWebView2ProcessFailedEventArgs> ProcessFailed;
        public event EventHandler<CoreWebView2ContextMenuRequestedEventArgs> ContextMenuRequested;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>The title of the last page fetched (its &lt;title&gt;), else its address.</summary>
        public string DocumentTitle { get; private set; } = string.Empty;

        /// <summary>Status of the last page fetched ("200 OK"); empty while none was fetched.</summary>
        public string Status { get; private set; } = string.Empty;

        public void Navigate(string uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            Uri address = new Uri(uri);
            Source = address.ToString();
            DocumentTitle = Source;
            Status = string.Empty;
            SourceChanged?.Invoke(this, EventArgs.Empty);
            // Other schemes, such as file or about, end here with no fetch and no
            // NavigationCompleted, which WebView2 raises for them.
            if (address.Scheme != Uri.UriSchemeHttp && address.Scheme != Uri.UriSchemeHttps)
                return;
            var request = new CoreWebView2WebResourceRequest { Uri = Source };
            var args = new CoreWebView2WebResourceRequestedEventArgs(request, CoreWebView2WebResourceContext.Document);
            // This event is raised for every page, whatever filters AddWebResourceRequestedFilter
            // recorded, while WebView2 raises it only for requests that match a filter. A Response
            // the handler sets and a deferral it takes are ignored here, where WebView2 serves
            // that response and waits for the deferral.
            WebResourceRequested?.Invoke(this, args);
            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            string source = Source;
            bool asked = false;
            WaitCallback load = null;
            load = _ =>
            {
                var fetched = Fetch(request);
                context.Post(__ =>
                {
                    if (source != Source)
                        return;
                    // as the browser does, a page that asks for Basic authentication is asked again with the
                    // credentials the BasicAuthenticationRequested handler gives
                    if (fetched.Item1 == 401 && fetched.Item4 != null && !asked)
                    {
                        asked = true;
                        var authentication = new CoreWebView2BasicAuthenticationRequestedEventArgs(source, fetched.Item4);
                        BasicAuthenticationRequested?.Invoke(this, authentication);
                        if (!authentication.Cancel && authentication.Response.UserName != null)
                        {
                            request.Headers.SetHeader("Authorization", "Basic " + Convert.ToBase64String(
                                Encoding.UTF8.GetBytes(authentication.Response.UserName + ":" + authentication.Response.Password)));
                            ThreadPool.QueueUserWorkItem(load);
                            return;
                        }
                    }
                    Status = fetched.Item1 == 0 ? fetched.Item2 : fetched.Item1 + " " + fetched.Item2;
                    Match title = Regex.Match(fetched.Item3 ?? string.Empty, "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (title.Success)
                        DocumentTitle = WebUtility.HtmlDecode(title.Groups[1].Value.Trim());
                    SourceChanged?.Invoke(this, EventArgs.Empty);
                    NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(fetched.Item1 >= 200 && fetched.Item1 < 300, fetched.Item1));
                }, null);
            };
            ThreadPool.QueueUserWorkItem(load);
        }

        /// <summary>One GET of the page: status code (0: no answer), reason or error, body, authentication challenge.</summary>
        private static Tuple<int, string, string, string> Fetch(CoreWebView2WebResourceRequest request)
        {
            try
            {
                var web = (HttpWebRequest)WebRequest.Create(request.Uri);
                web.Method = request.Method;
                web.Timeout = 20000;
                // Only the request's Authorization header is sent; other headers a handler sets
                // and the request Content are not, unlike WebView2, which sends the changed
                // request.
                string authorization = request.Headers.GetHeader("Authorization");
                if (authorization != null)
                    web.Headers[HttpRequestHeader.Authorization] = authorization;
                using (var response = (HttpWebResponse)web.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return Tuple.Create((int)response.StatusCode, response.StatusDescription, reader.ReadToEnd(), (string)null);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                using (response)
                    return Tuple.Create((int)response.StatusCode, response.StatusDescription, (string)null, response.Headers["WWW-Authenticate"]);
            }
            catch (Exception ex)
            {
                // Any failure without an HTTP answer, a TLS certificate error included, ends as
                // status 0 with the exception message; ServerCertificateErrorDetected is never
                // raised, as WebView2 would raise it for a certificate error.
                return Tuple.Create(0, ex.Message, (string)null, (string)null);
            }
        }

        /// <summary>
        /// Raises no NavigationCompleted or other navigation event, which WebView2 raises after
        /// loading the string.
        /// </summary>
        public void NavigateToString(string htmlContent)
        {
            Source = "about:blank";
            Status = string.Empty;
            Match title = Regex.Match(htmlContent ?? string.Empty, "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            DocumentTitle = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : string.Empty;
            SourceChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing, so a fetch already queued by Navigate still completes and raises
        /// NavigationCompleted, where WebView2 cancels the navigation.
        /// </summary>
        public void Stop() { }

        public void Resume() { }

        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext)
        {
            m_filters.Add(new KeyValuePair<string, CoreWebView2WebResourceContext>(uri, resourceContext));
        }

        /// <summary>
        /// The script is only stored and never runs; the returned id is the count of scripts added
        /// so far, while WebView2 returns its own id and runs the script in each new document.
        /// </summary>
        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            m_scripts.Add(javaScript);
            return Task.FromResult(m_scripts.Count.ToString());
        }

        /// <summary>No page runs here, so a posted message reaches nobody.</summary>
        public void PostWebMessageAsJson(string webMessageAsJson) { }
    }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        public CoreWebView2InitializationCompletedEventArgs(Exception exception = null)
        {
            InitializationException = exception;
        }

        public bool IsSuccess => InitializationException == null;
        public Exception InitializationException { get; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public CoreWebView2NavigationCompletedEventArgs(bool isSuccess, int httpStatusCode)
        {
            IsSuccess = isSuccess;
            HttpStatusCode = httpStatusCode;
        }

        public bool IsSuccess { get; }
        public int HttpStatusCode { get; }
    }

    public class CoreWebView2Deferral
    {
        public bool Completed { get; private set; }
        public void Complete() => Completed = true;
    }

    public class CoreWebView2HttpRequestHeaders
    {
        private readonly Dictionary<string, string> m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public bool Contains(string name) => m_headers.ContainsKey(name);
        public string GetHeader(string name) => m_headers.TryGetValue(name, out string v) ? v : null;
        public void SetHeader(string name, string value) => m_headers[name] = value;
        public void RemoveHeader(string name) => m_headers.Remove(name);
    }

    public class CoreWebView2WebResourceRequest
    {
        public string Uri { get; set; }
        public string Method { get; set; } = "GET";
        public Stream Content { get; set; }
        public CoreWebView2HttpRequestHeaders Headers { get; } = new CoreWebView2HttpRequestHeaders();
    }

    public class CoreWebView2WebResourceResponse
    {
        internal CoreWebView2WebResourceResponse(Stream content, int statusCode, string reasonPhrase, string headers)
        {
            Content = content;
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
            Headers = headers;
        }

        public Stream Content { get; set; }
        public int StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
        public string Headers { get; }
    }

    public class CoreWebView2WebResourceResponseView
    {
        private readonly Stream m_content;

        public CoreWebView2WebResourceResponseView(int statusCode, string reasonPhrase, Stream content)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
            m_content = content;
        }

        public int StatusCode { get; }
        public string ReasonPhrase { get; }
        public Task<Stream> GetContentAsync() => Task.FromResult(m_content);
    }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        public CoreWebView2WebResourceRequestedEventArgs(CoreWebView2WebResourceRequest request, CoreWebView2WebResourceContext context)
        {
            Request = request;
            ResourceContext = context;
        }

        public CoreWebView2WebResourceRequest Request { get; }
        public CoreWebView2WebResourceContext ResourceContext { get; }
        public CoreWebView2WebResourceResponse Response { get; set; }
        public CoreWebView2Deferral GetDeferral() => new CoreWebView2Deferral();
    }

    public class CoreWebView2WebResourceResponseReceivedEventArgs : EventArgs
    {
        public CoreWebView2WebResourceResponseReceivedEventArgs(CoreWebView2WebResourceRequest request, CoreWebView2WebResourceResponseView response)
        {
            Request = request;
            Response = response;
        }

        public CoreWebView2WebResourceRequest Request { get; }
        public CoreWebView2WebResourceResponseView Response { get; }
    }

    public class CoreWebView2BasicAuthenticationResponse
    {
        private string m_password;

        public string UserName { get; set; }

        /// <summary>Taken as a copy, as the browser takes it at once (the caller may clear its string afterwards).</summary>
        public string Password
        {
            get { return m_password; }
            set { m_password = value == null ? null : new string(value.ToCharArray()); }
        }
    }

    public class CoreWebView2BasicAuthenticationRequestedEventArgs : EventArgs
    {
        public CoreWebView2BasicAuthenticationRequestedEventArgs(string uri, string challenge)
        {
            Uri = uri;
            Challenge = challenge;
        }

        public string Uri { get; }
        public string Challenge { get; }
        public bool Cancel { get; set; }
        public CoreWebView2BasicAuthenticationResponse Response { get; } = new CoreWebView2BasicAuthenticationResponse();
    }

    public class CoreWebView2Certificate
    {
        private readonly X509Certificate2 m_certificate;

        public CoreWebView2Certificate(X509Certificate2 certificate)
        {
            m_certificate = certificate;
        }

        public X509Certificate2 ToX509Certificate2() => m_certificate;
    }

    public class CoreWebView2ServerCertificateErrorDetectedEventArgs : EventArgs
    {
        public CoreWebView2ServerCertificateErrorDetectedEventArgs(string requestUri, CoreWebView2Certificate certificate)
        {
            RequestUri = requestUri;
            ServerCertificate = certificate;
        }

        public string RequestUri { get; }
        public CoreWebView2Certificate ServerCertificate { get; }
        public CoreWebView2ServerCertificateErrorAction Action { get; set; } = CoreWebView2ServerCertificateErrorAction.Default;
    }

    public class CoreWebView2ProcessFailedEventArgs : EventArgs
    {
        public CoreWebView2ProcessFailedEventArgs(CoreWebView2ProcessFailedKind kind)
        {
            ProcessFailedKind = kind;
        }

        public CoreWebView2ProcessFailedKind ProcessFailedKind { get; }
        public override string ToString() => ProcessFailedKind.ToString();
    }

    public class CoreWebView2ContextMenuRequestedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class CoreWebView2AcceleratorKeyPressedEventArgs : EventArgs
    {
        public CoreWebView2AcceleratorKeyPressedEventArgs(CoreWebView2KeyEventKind kind, uint virtualKey)
        {
            KeyEventKind = kind;
            VirtualKey = virtualKey;
        }

        public CoreWebView2KeyEventKind KeyEventKind { get; }
        public uint VirtualKey { get; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        public CoreWebView2WebMessageReceivedEventArgs(string source, string webMessageAsJson)
        {
            Source = source;
            WebMessageAsJson = webMessageAsJson;
        }

        public string Source { get; }
        public string WebMessageAsJson { get; }

        public string TryGetWebMessageAsString()
        {
            string json = WebMessageAsJson ?? string.Empty;
            if (json.Length < 2 || json[0] != '"')
                throw new ArgumentException("The message is not a string.");
            // Only escaped quotes and backslashes are undone; other JSON escapes, such as \n or
            // \t, stay as written, where WebView2 gives the decoded string.
            return json.Substring(1, json.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
        }
    }
}
