using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Core.DevToolsProtocolExtension;
using Microsoft.Web.WebView2.WinForms;
using Britetec.RcpPlus;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.ConfigManager.Shared.Extensions;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using MicrosoftEdgeWebView2 = Microsoft.Web.WebView2.WinForms.WebView2;
using GalvoBex = Britetec.VidosLite.ConfigManager.Design.GalvoBex;

// Implementation of DynWebView2 control. WebView2's real name is
// Microsoft.Web.WebView2.WinForms.WebView2 - it is aliased as MicrosoftEdgeWebView2
// as it's a name clash with class name
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Dynamic layout control of class "webview2" that wraps a WinForms WebView2 inside a
    /// WebViewUiControl and takes part in the application's beforeUnload handshake through
    /// IDynBeforeUnload.
    /// </summary>
    public class DynWebView2 : DynControl<WebViewUiControl>, IDynBeforeUnload
    {
        /// <summary>
        /// OnValueResponseEvent ignores every response whose id differs from this string, and the
        /// branch for older firmware passes this id directly instead of reading the device.
        /// </summary>
        const string CONF_WEBGUI_ENABLED = "rcpp:0D420030n0";

        /// <summary>
        /// Scheme prefix that marks m_url as a web app reference; IsWebApp, LoadWebApp and the
        /// certificate check all test for it.
        /// </summary>
        private const string webappPrefix = "webapp://";
        /// <summary>
        /// Browser instance created by InitWebView2 on the first LoadValues and replaced when its
        /// browser process fails; null before that.
        /// </summary>
        private MicrosoftEdgeWebView2 m_webView2;
        private string m_url;
        /// <summary>
        /// Path appended to the device's HTTP URL, set by the "page" or "path" attribute; a
        /// non-null value also makes every certificate error be accepted.
        /// </summary>
        private string m_path;
        /// <summary>
        /// Per-firmware cache directory chosen in LoadValues; while empty, PresentInCache and
        /// OnResponse skip the disk.
        /// </summary>
        private string m_firmwareCacheFolder;
        /// <summary>
        /// Comma-separated feature names from the "includedFeatures" attribute; LoadWebApp removes
        /// them from a web app's excludedFeatures query value.
        /// </summary>
        private string m_includedFeatures;

        /// <summary>
        /// Root of the resource cache under the personal path; LoadValues adds a subfolder named
        /// major.minor of the device software version, e.g. "webView2Cache\7.10".
        /// </summary>
        private static readonly string cacheFolder = Path.Combine(Config.GetPersonalPath(), "webView2Cache");
        /// <summary>
        /// Extensions, compared case-insensitively in CacheResource, whose responses may be written
        /// to disk and later served from there.
        /// </summary>
        private static readonly string[] cacheFileTypes = new[]
        {
            // documents
            ".htm", ".html",
            // styles and scripts
            ".js", ".css",
            // images
            ".png", ".jpg", ".jpeg", ".gif", ".svg",
            // fonts
            ".woff", ".woff2", ".ttf", ".eot",
            // misc
            ".xml", ".ico"
        };

        /// <summary>
        /// File names that are not cached, matched case-sensitively against the last path segment;
        /// OnResponse appends names whose content could not be read, and because the list is static
        /// each addition holds for every instance for the rest of the process.
        /// </summary>
        private static List<string> excludeFromCache = new List<string>
        {
            // cgi request results should be live on each request
            "snap.jpg",
            // rcp.xml requests are handled via the RCP proxy
            "rcp.xml",
            // forwarder js is provided by Mivotra.UI.Utils
            "forwarder.js"
        };

        /// <summary>
        /// Set only by the "page" attribute, to true when RcppUtil.FwVersionBE(4096, ...) is false
        /// for the target devices; read by NavigateToPath and the request and response handlers.
        /// </summary>
        bool UseCache { get; set; } = false;
        /// <summary>
        /// Shared class info built on the first GetClassInfo call and returned unchanged
        /// afterwards.
        /// </summary>
        static ClassInfo m_classInfo = null;

        /// <summary>
        /// Web apps host captured by LoadWebApp just before navigating; OnRequest reads its API
        /// base path and the certificate check its thumbprint.
        /// </summary>
        IWebAppsHost m_webAppsHost;
        /// <summary>
        /// Message bridge to the hosted page, created anew on each AttachEvents; while null,
        /// IsBeforeUnloadSupported is false and OnBeforeUnload does nothing.
        /// </summary>
        private WebMessageHelper m_webMessageHelper;

        /// Returns DynWebView2 class info
        public override ClassInfo ClassInfo
        {
            get { return (GetClassInfo()); }
        }

        public string tr(string text)
        {
            // Looks the text up under the "DynWebView2" translation context; every user-facing
            // message in this control goes through here.
            return Translator.Translate("DynWebView2", text);
        }
        /// <summary>
        /// Selects the web app branch in LoadValues and OnRequest; false for a null or empty url.
        /// </summary>
        bool IsWebApp => !String.IsNullOrEmpty(m_url) && m_url.StartsWith(webappPrefix);

        public static ClassInfo GetClassInfo()
        {
            // Only the first call builds the object; later calls return the same instance to every
            // caller.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("webview2");
                // the factory sets the attributes once the control stands on its page
                m_classInfo.createControl = delegate (Attributes attrs)
                {
                    DynWebView2 d = new DynWebView2();
                    return (d);
                };
            }
            return (m_classInfo);
        }

        /// Sets the specified attribute.
        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val); // first sets the general attributes

            // some provisions
            FormsDynTabPage parent = FormsDynTabPage.ActivePage;

            // sets the specified attribute, depending on the key
            switch (key)
            {
                // Builds the single-page path with the attribute value as fragment; firmware
                // passing the 2336 check also gets "?mode=cm", so the value "network" gives
                // "/singlepage.htm?mode=cm#network".
                case "page":
                    {
                        if (RcppUtil.FwVersionBE(2336, Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList()))
                        {
                            m_path = "/singlepage.htm?mode=cm#" + val;
                        }
                        else
                        {
                            m_path = "/singlepage.htm#" + val;
                        }
                        // Caching is enabled only when the 4096 check fails for the target
                        // devices, so newer firmware is always loaded live.
                        UseCache = !RcppUtil.FwVersionBE(4096, Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList());
                        break;
                    }
                case "url":
                    {
                        // Kept as given; LoadValues later decides from its content whether it is a
                        // localhost test server or a web app.
                        m_url = val;
                        break;
                    }
                case "includedFeatures":
                    {
                        m_includedFeatures = val;
                        break;
                    }
                case "path":
                    {
                        // Overwrites any path built by a "page" attribute, so whichever of the two
                        // comes last wins.
                        m_path = val;
                        break;
                    }
                case "width":
                {
                    // The value "page" ties the width to the tab page minus
                    // GalvoBex.WinUtil.REM(3); any other value is handed to DynSizeTools.
                    if (val == "page")
                    {
                        FitToPage(page => DControl.Width = page.Width - GalvoBex.WinUtil.REM(3));
                    }
                    else
                    {
                        DynSizeTools.SetWidth(val, DControl);

                    }
                    break;
                }
                // Same as width: "page" follows the tab page's height minus
                // GalvoBex.WinUtil.REM(3), other values go to DynSizeTools.
                case "height":
                    {
                        if (val == "page")
                        {
                            FitToPage(page => DControl.Height = page.Height - GalvoBex.WinUtil.REM(3));
                        }
                        else
                        {
                            DynSizeTools.SetHeight(val, DControl);

                        }
                        break;
                    }
            }
        }

        /// Sizes the control from the page it stands on, now and whenever the page's size changes (the page gets the
        /// size of the tab control's page area when it joins the tab control, after its controls are made).
        private void FitToPage(Action<TabPage> fit)
        {
            // Only a FormsDynTabPage parent is handled; under any other parent a "page" size is
            // silently ignored.
            if (Info.IDynParentControl is FormsDynTabPage page)
            {
                fit(page.TabPage);
                // Fits once now and again on every later resize, using the tab page captured at
                // this call.
                page.TabPage.SizeChanged += (s, e) => fit(page.TabPage);
            }
        }

        /// Reads some values from the device that are needed for edit mode and view mode.
        public override void LoadValues()
        {
            // The first call creates the browser; its initialization runs asynchronously, so the
            // core is normally still null right after and the method returns below.
            if (m_webView2 == null)
            {
                m_webView2 = InitWebView2();
            }

            // InitializationCompleted calls LoadValues again once the core is ready, so this early
            // return is the usual outcome of the first pass.
            if (m_webView2.CoreWebView2 == null) 
            {
                return; 
            }

            var firstDevice = Info.IDynParentControl.IResourceView.Targets.Devices.FirstOrDefault();
            // The folder is set only when caching is on and the first device's SWVersionHR parses
            // as a Version, e.g. "7.10.0042" gives the folder "7.10"; otherwise
            // m_firmwareCacheFolder keeps its previous value.
            if (UseCache && firstDevice != null && firstDevice.RcppDeviceClass != null && Version.TryParse(firstDevice.RcppDeviceClass.SWVersionHR, out var swVersion))
            {
                // use cache only per same sw version
                m_firmwareCacheFolder = Path.Combine(cacheFolder, $"{swVersion.Major}.{swVersion.Minor}");
                // CreateDirectory also creates the missing webView2Cache root, so no separate step
                // is needed for it.
                if (!Directory.Exists(m_firmwareCacheFolder))
                {
                    Directory.CreateDirectory(m_firmwareCacheFolder);
                }
            }

            CmLog.Log(LoggingCategory.WebView2, "LoadValues");
            if (!String.IsNullOrEmpty(m_url) && m_url.IndexOf("localhost", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // This is a special case for testing purposes: allows loading data directly from
                // a running web server.
                Uri firstDeviceUrl = new Uri(m_url);
                // No stage handler is passed, so no console watching or loading animation is set
                // up for the test server.
                Navigate(firstDeviceUrl);
                return;
            }
            else if (IsWebApp)
            {
                // LoadWebApp is async void, so LoadValues returns at once while it may still be
                // waiting for the web server.
                LoadWebApp();
                return; // webapps are hosted by the local web server
            }
            // the device web interface must be enabled to show an embedded page
            else if (firstDevice != null)
            {
                // Only devices with SWVersionInt of at least 2384 on the CPP14 platform are asked;
                // the answer arrives in OnValueResponseEvent, which navigates or shows an error
                // page.
                bool requiresWebGuiCheck = firstDevice.SWVersionInt >= 2384 && firstDevice.TypeInfo.PlatformVersionBeCPP14;
                if (requiresWebGuiCheck)
                {
                    // The ValueOptions carry this control and OnValueResponseEvent as the callback
                    // for the read's result.
                    firstDevice.ReadDeviceValue(OpCode.CONF_WEBGUI_ENABLED, 0, new ValueOptions(this, OnValueResponseEvent ));
                }
                else
                {
                    // older firmware: the web interface is assumed to be enabled
                    OnValueResponseEvent(CONF_WEBGUI_ENABLED, true, new ValueOptions());
                }
            }
            else
            {
                // no device connected (preview), so just navigate to the path
                NavigateToPath();
            }
        }

        private async void LoadWebApp()
        {
            // Same test as IsWebApp; any other url returns without a message.
            if (String.IsNullOrEmpty(m_url) || !m_url.StartsWith(webappPrefix))
            {
                return;
            }

            // A configured port of 0 means no server is expected to start, so there is nothing to
            // wait for.
            var waitForServerStateChange = MainStartup.Options.WebAppHost.WebServerPort != 0;
            m_webAppsHost = MainStartup.Options.WebAppHost.WebServer;
            if (waitForServerStateChange)
            {
                // wait until the web server reaches the running state
                if (m_webAppsHost == null || m_webAppsHost.Status != Mivotra.Config.ConfigManager.WebAppsHost.Abstractions.WebServerStatus.Ready)
                {
                    IDynParentControl dynParent = Info.IDynParentControl;
                    // The parent's loading animation covers the wait and is switched off after the
                    // loop whether or not the server became ready.
                    dynParent.SetLoadingAnimation(true);

                    // Polls every 500 ms for up to 120000 ms, i.e. at most 240 checks in two
                    // minutes, reading the server from the options on each pass rather than from
                    // m_webAppsHost.
                    const int msTimeout = 120000;
                    // wait for a while the web server becomes available.
                    for (int elapsedTimeMs = 0; elapsedTimeMs < msTimeout; elapsedTimeMs += 500)
                    {
                        if (MainStartup.Options.WebAppHost.WebServer != null && MainStartup.Options.WebAppHost.WebServer.Status == Mivotra.Config.ConfigManager.WebAppsHost.Abstractions.WebServerStatus.Ready)
                        {
                            break;
                        }

                        // Awaiting instead of sleeping lets the calling thread handle other work
                        // between the checks.
                        await Task.Delay(500);
                    }
                    dynParent.SetLoadingAnimation(false);
                }
            }
            // take a copy so it doesn't change until we navigate...
            m_webAppsHost = MainStartup.Options.WebAppHost.WebServer;
            // A null server with port 0 means the host is switched off; a null or not-ready server
            // with a non-zero port is reported by the next branch as not started or not bound.
            if (m_webAppsHost == null && MainStartup.Options.WebAppHost.WebServerPort == 0)
            {
                AddErrorMessage(tr("The web server is disabled"));
                return;
            }
            else if (m_webAppsHost == null || m_webAppsHost.Status != Mivotra.Config.ConfigManager.WebAppsHost.Abstractions.WebServerStatus.Ready)
            {
                AddErrorMessage(tr("The web server is either not started or not bound to the configured address."));
                return;
            }

            // The first listed address of the host becomes the base that the app's path is
            // resolved against.
            Uri baseUri = m_webAppsHost.Uris.FirstOrDefault();
            // the host's navigation hands the target as Uri.ToString() ("webapp://name/")
            string webappName = m_url.Substring(webappPrefix.Length).TrimEnd('/');
            // The looked-up value is read only through its Use callback, which supplies the app's
            // path.
            if (!m_webAppsHost.WebApps.TryGetValue(webappName, out var pathStr))
            {
                AddErrorMessage(tr("Requested web app can't be found."));
                return;
            }

            pathStr.Use(path =>
            {
                // Standard Uri resolution: a path starting with "/" replaces the base's path,
                // while a relative one is appended after the base's last slash.
                Uri uri = new Uri(baseUri, path);
                // allow webapps to receive "forbidden" features that can be excluded from normally available ones
                if (!string.IsNullOrEmpty(m_includedFeatures) && !String.IsNullOrEmpty(uri.Query))
                {
                    // Rewriting happens only when features were configured and the app's path
                    // already carries a query with excludedFeatures; otherwise the uri is used
                    // unchanged.
                    UriBuilder uriBuilder = new UriBuilder(uri);
                    var query = System.Web.HttpUtility.ParseQueryString(uriBuilder.Query);
                    if (query["excludedFeatures"] != null)
                    {
                        // Included names are trimmed and compared ignoring case, excluded names
                        // are only trimmed, so "WebGui" in the attribute also removes "webgui"
                        // from the query.
                        var includedFeatures = m_includedFeatures.Split(',').Select(f => f.Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);
                        var excludedFeatures = query["excludedFeatures"].Split(',').Select(f => f.Trim()).ToList();
                        // check if firmware update is included in the list, but the settings do not specify anywhere to fetch package info from,
                        // it defeats the purpose of including the feature
                        if (includedFeatures.Any(f => "firmwareUpdate".Equals(f, StringComparison.OrdinalIgnoreCase)) && Settings.Settings.PackageRepositoryUri == null)
                        {
                            // firmwareUpdate is taken out of the included set when no package
                            // repository is configured, so it stays excluded for the app.
                            includedFeatures.RemoveWhere(f => "firmwareUpdate".Equals(f, StringComparison.OrdinalIgnoreCase));
                        }
                        // Example: excludedFeatures "a,b,c" with included "B" leaves "a,c"; with
                        // included "a,b,c" nothing is left and the parameter is removed entirely.
                        var excludedMinusIncluded = excludedFeatures.Where(ef => !includedFeatures.Contains(ef)).ToList();
                        if (excludedMinusIncluded.Count > 0)
                        {
                            query["excludedFeatures"] = string.Join(",", excludedMinusIncluded);
                        }
                        else
                        {
                            query.Remove("excludedFeatures");
                        }
                        // ToString of the parsed collection URL-encodes the values again, and
                        // UriBuilder adds the leading "?".
                        uriBuilder.Query = query.ToString();
                        uri = uriBuilder.Uri;
                    }
                }
                // No stage handler is passed, so web apps get no loading animation or console
                // watching from Navigate.
                Navigate(uri);
            });
        }

        /// <summary>
        /// Builds the device page address from the first device's HTTP URL plus m_path and
        /// navigates to it, with a loading animation that the page's console messages clear. With
        /// no device or no path the address stays null, which Navigate reports as an invalid URL.
        /// </summary>
        private void NavigateToPath()
        {
            var firstDevice = Info.IDynParentControl.IResourceView.Targets.Devices.FirstOrDefault();

            // The animation is used only with caching on, firmware below 4096 and a browser not
            // already showing this device's host, e.g. on the first visit or after switching to
            // another device.
            bool usePreloader = UseCache
                                && firstDevice != null
                                && firstDevice.SWVersionInt < 4096
                                && m_webView2 != null
                                // First time navigation, no source to check, or first time navigation to the device
                                && (m_webView2.Source == null || (!m_webView2.Source.Host.Equals(firstDevice.URL.Host)));

            if (usePreloader)
            {
                Info.IDynParentControl.SetLoadingAnimation(true);
            }

            Uri firstDeviceUrl = null;
            if (!String.IsNullOrEmpty(m_path))
            {
                // put together forwarder & path
                string firstDeviceUrlString = Info.IDynParentControl.IResourceView.Targets.Devices.FirstOrDefault()?.HttpUrl;
               
                // Without a device there is no HTTP URL and firstDeviceUrl stays null.
                if (firstDeviceUrlString != null)
                {
                    // Url exposes the address's Suffix so m_path can be appended to it.
                    Url tmp = new Url(firstDeviceUrlString);

                    // add the suffix if missing. Non-forwarder based url attributes do not
                    // specify suffix from device RcppClass

                    if (tmp.Suffix == null)
                    {
                        tmp.Suffix = m_path;
                    }
                    else
                    {
                        tmp.Suffix += m_path;
                    }

                    // Collapses slashes doubled by the join, e.g. suffix "/fwd/" plus
                    // "/singlepage.htm" gives "/fwd//singlepage.htm", which becomes
                    // "/fwd/singlepage.htm".
                    tmp.Suffix = tmp.Suffix.Replace("//", "/");
                    firstDeviceUrl = new Uri(tmp.ToString());
                }
            }

            // clears the loading animation once the page reports its state
            Action<CoreWebView2, NavigationEventArgs> navigationStageHandler = usePreloader ? new Action<CoreWebView2, NavigationEventArgs>((view, args) =>
            {
                // Both stages are only logged here; the check below then ends the animation for
                // the same two stages.
                switch (args.Stage)
                {
                    case NavigationStage.AppInited:
                        CmLog.Log(LoggingCategory.WebView2, "Navigation completed to " + args.Uri.ToString());
                        break;
                    case NavigationStage.Error:
                        CmLog.Log(LoggingCategory.WebView2, "Navigation error to " + args.Uri.ToString());
                        break;
                    default:
                        break;
                }

                if (args.Stage == NavigationStage.AppInited || args.Stage == NavigationStage.Error)
                {
                    if (usePreloader)
                    {
                        // BeginInvoke queues SetLoadingAnimation(false) on the parent's
                        // synchronizing object instead of calling it directly; with a null Sync
                        // nothing is queued.
                        Info.IDynParentControl.Sync?.BeginInvoke(new Action<bool>(Info.IDynParentControl.SetLoadingAnimation), new object[] { false });
                    }
                }
            }) : null;
            
            // A null handler when the preloader is off means Navigate does not subscribe to
            // console messages at all.
            Navigate(firstDeviceUrl, navigationStageHandler);
        }

        /// <summary>
        /// AppInited is raised when a console message contains "singlepage initialized" or
        /// "initialization failed"; Error is raised when Navigate catches an exception.
        /// </summary>
        public enum NavigationStage
        {
            AppInited, Error
        }

        /// <summary>
        /// Immutable payload holding the stage and the address Navigate was asked to load.
        /// </summary>
        public class NavigationEventArgs : EventArgs
        {
            public Uri Uri { get; private set; }
            public NavigationStage Stage { get; private set; }
            public NavigationEventArgs(NavigationStage stage, Uri uri)
            {
                Uri = uri;
                Stage = stage;
            }
        }

        /// Constructor
        public DynWebView2()
        {
            // Only the container is created here; the browser inside it is created on the first
            // LoadValues.
            m_control = new WebViewUiControl();
        }

        /// <summary>
        /// Creates the browser docked to fill the container, subscribes to initialization
        /// completion and starts initialization without awaiting it, so the returned control has no
        /// core yet.
        /// </summary>
        MicrosoftEdgeWebView2 InitWebView2()
        {
            CmLog.Log(LoggingCategory.WebView2, "Create WebView2 instance");
            MicrosoftEdgeWebView2 webView2 = new MicrosoftEdgeWebView2();
            webView2.Dock = DockStyle.Fill;
            if (!DControl.Controls.Contains(webView2))
            {
                DControl.Controls.Add(webView2);
            }
            // Subscribing before initialization starts means the completion cannot be missed; the
            // handler unsubscribes itself on its first call.
            webView2.CoreWebView2InitializationCompleted += InitializationCompleted;

            // The task is discarded; EnsureCoreWebView2Initialized catches and logs its own
            // exceptions.
            _ = EnsureCoreWebView2Initialized(webView2, MainStartup.Options.WebAppHost.WebViewDebugPort);

            return (webView2);
        }

        /// <summary>
        /// Creates a browser environment whose user data folder is WebView2Cache under the personal
        /// path and enables remote debugging only for a positive port, so both the default -1 and 0
        /// leave it off.
        /// </summary>
        private async Task EnsureCoreWebView2Initialized(MicrosoftEdgeWebView2 webView2, int debugPort = -1)
        {
            string userDataFolder = Config.GetPersonalPath() + "\\WebView2Cache";
            try
            {
                // When the core already exists, the handlers are attached directly instead of
                // through InitializationCompleted.
                if (webView2.CoreWebView2 == null)
                {
                    CoreWebView2EnvironmentOptions options = new CoreWebView2EnvironmentOptions();

                    if (debugPort > 0)
                    {
                        options.AdditionalBrowserArguments = string.Format("--remote-debugging-port={0}", debugPort);
                    }
                    
                    // A null browser folder makes CreateAsync use the installed WebView2 runtime.
                    CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, userDataFolder, options);
                    // Completing this raises CoreWebView2InitializationCompleted, which leads to
                    // InitializationCompleted and the second LoadValues.
                    await webView2.EnsureCoreWebView2Async(env);
                    CmLog.Log(LoggingCategory.WebView2, $"WebView2 initialized with debug port {debugPort}");
                }
                else
                {
                    AttachEvents(webView2.CoreWebView2);
                }
            }
            catch (Exception e)
            {
                // Failures are only logged; the control then stays blank and LoadValues keeps
                // returning early while the core is null.
                CmLog.Log(LoggingCategory.WebView2, $"Failed to initialize CoreWebView2: {e.Message}");
            }
        }

        /// <summary>
        /// Navigates the core to uri; when a stage handler is given it first enables the DevTools
        /// Runtime domain and watches console messages for the page's initialization marker. A null
        /// uri or missing core throws into the catch, which raises the Error stage and reports the
        /// message through RWError.
        /// </summary>
        private async void Navigate(Uri uri, Action<CoreWebView2, NavigationEventArgs> onNavigation = null)
        {
            try
            {
                {
                    if (uri == null)
                    {
                        throw new Exception(tr("Invalid URL or path provided"));
                    }
                    else if (m_webView2.CoreWebView2 == null)
                    {
                        throw new Exception(tr("WebView2 initialization error"));
                    }
                    var view = m_webView2.CoreWebView2;
                    if (onNavigation != null)
                    {
                        // A new DevTools helper is obtained for each navigation, and its console
                        // subscription lasts until a matching message arrives.
                        DevToolsProtocolHelper helper = view.GetDevToolsProtocolHelper();
                        await helper.Runtime.EnableAsync();
                        EventHandler<Microsoft.Web.WebView2.Core.DevToolsProtocolExtension.Runtime.ConsoleAPICalledEventArgs> consoleApiCalledHandler = null;
                        // Arguments are collected as text: JSON elements through ToString, plain
                        // strings as they are, any other value is dropped.
                        consoleApiCalledHandler = (s, e) =>
                        {
                            if (e.Args == null)
                            {
                                return;
                            }
                            var messages = new List<string>();
                            foreach (var arg in e.Args)
                            {
                                if (arg.Value is System.Text.Json.JsonElement jsonElem)
                                {
                                    messages.Add(jsonElem.ToString());
                                }
                                else if (arg.Value is string str)
                                {
                                    messages.Add(str);
                                }
                            }
                            // Look for our specific message
                            if (messages.Any(m => m.Contains("singlepage initialized") || m.Contains("initialization failed")))
                            {
                                // Unsubscribe to avoid memory leaks
                                helper.Runtime.ConsoleAPICalled -= consoleApiCalledHandler;
                                // Runs once per subscription, since the handler has just removed
                                // itself; an "initialization failed" message is reported as
                                // AppInited too.
                                onNavigation(view, new NavigationEventArgs(NavigationStage.AppInited, uri));
                                CmLog.Log(LoggingCategory.WebView2, "Page initialization complete - 'single page initialized' detected");
                            }
                        };
                        helper.Runtime.ConsoleAPICalled += consoleApiCalledHandler;
                    }

                    CmLog.Log(LoggingCategory.WebView2, "Navigate to " + uri.ToString());
                    // Navigate only starts loading; the page's completion is not awaited here.
                    view.Navigate(uri.ToString());
                    // Called right after navigation starts, before the page has finished loading.
                    SendEventValueReceived();
                }
            }
            catch (Exception e)
            {
                // The Error stage lets NavigateToPath's handler switch the loading animation off
                // even when navigation never started.
                onNavigation?.Invoke(m_webView2.CoreWebView2, new NavigationEventArgs(NavigationStage.Error, uri));
                RWError(Info.ID, new ValueOptions(this) { ErrorMessage = e.Message });
                CmLog.Log(LoggingCategory.WebView2, "Navigate exception: " + e.Message);
            }
        }

        /// Resets most attributes for preview mode.
        public override void Reset()
        {
            // not possible yet, would have to hide and then restore on this level
        }

        #region IDynBeforeUnload

        /// <summary>
        /// True if beforeUnload messages are supported (backed by IWebMessageHelper).
        /// </summary>
        public bool IsBeforeUnloadSupported => m_webMessageHelper?.RequiresShutdownConfirmation == true;

        /// <summary>
        /// Called on application shutdown to begin the beforeUnload process.
        /// </summary>
        /// <param name="args">The cancel arguments passed to the application's close handler.</param>
        /// <param name="continueWith">An action that must be invoked to continue closing the application.</param>
        public void OnBeforeUnload(System.ComponentModel.CancelEventArgs args, Action continueWith)
        {
            // ignore if web message helper is not available or the hosted Web application says that unloading can happen immediately.
            WebMessageHelper helper = m_webMessageHelper;
            // Returning without setting Cancel lets the close go ahead at once; continueWith is
            // not called in that case.
            if (helper == null || !IsBeforeUnloadSupported)
            {
                return;
            }

            // Cancels this close attempt; the application closes only when continueWith runs from
            // the background task.
            args.Cancel = true;
            // Runs on the thread pool, so continueWith is invoked off the UI thread.
            _ = Task.Run(async () =>
            {
                try
                {
                    // The page gets 60 * 1000 ms, one minute, to answer before the token is
                    // cancelled.
                    using var cts = new CancellationTokenSource(millisecondsDelay: 60 * 1000);
                    // Any answer other than CancelShutdown continues closing; only an explicit
                    // cancel from the page keeps the application open.
                    if (await helper.GetShutdownAckAsync(cts.Token).ConfigureAwait(false) !=
                        WebMessageHelper.ShutdownAck.CancelShutdown)
                    {
                        // shutdown was not cancelled by the client
                        continueWith?.Invoke();
                    }
                }
                catch
                {
                    // no answer in time or failure: continue closing
                    continueWith?.Invoke();
                }
            });
        }

        #endregion // IDynBeforeUnload

        /// Freezes or unfreezes.
        public override void Freeze(bool on)
        {
            // Freezing blanks the page, stops loading and detaches all handlers, including a
            // pending initialization one; unfreezing attaches them again or, while the core is not
            // ready, subscribes to its completion.
            if (on) // freeze
            {
                if (m_webView2 != null)
                {
                    // The blank document replaces the device page before loading is stopped.
                    m_webView2.CoreWebView2?.NavigateToString(string.Empty);
                    m_webView2.CoreWebView2?.Stop();
                    // detach event handler as Webview's initialization is still possible to complete after browser is released after device is stopped
                    m_webView2.CoreWebView2InitializationCompleted -= InitializationCompleted;
                    // RemoveEvents returns at once for a null core, so freezing before
                    // initialization finishes is fine.
                    RemoveEvents(m_webView2.CoreWebView2);
                }
            }
            else // unfreeze
            {
                if (m_webView2 != null )
                {
                    if (m_webView2.CoreWebView2 != null)
                    {                
                        // this is the usual case, the unfreeze usually happens after initialisation inited...
                        AttachEvents(m_webView2.CoreWebView2);
                    }
                    else
                    {
                        // InitializationCompleted then attaches the handlers and calls LoadValues
                        // once the core is ready.
                        m_webView2.CoreWebView2InitializationCompleted += InitializationCompleted;
                    }
                }
            }

            // The base freeze runs last in both directions, after the browser has been handled.
            base.Freeze(on); // performs the general freeze activities
        }

        /// <summary>
        /// Resumes the core, subscribes the authentication, certificate, crash, resource and
        /// context-menu handlers, creates a new WebMessageHelper and turns off dev tools, default
        /// menus and the status bar. Being async void, it returns before the refresh blocker script
        /// is registered.
        /// </summary>
        private async void AttachEvents(CoreWebView2 view)
        {
            if (view == null)
            {
                return;
            }

            view.Resume();
            view.BasicAuthenticationRequested += CoreWebView2_BasicAuthenticationRequested;
            view.ServerCertificateErrorDetected += CoreWebView2_ServerCertificateErrorDetected;
            view.ProcessFailed += CoreWebView2_ProcessFailed;
            // The "*" filter for all contexts makes WebResourceRequested fire for every request,
            // which OnRequest needs for authorization, caching and rcp.xml handling.
            view.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            view.WebResourceRequested += OnRequest;
            view.WebResourceResponseReceived += OnResponse;
            view.ContextMenuRequested += CoreWebView2_ContextMenuRequested;

            // logger used to report errors from the WebMessageHelper logic
            CmLogProviderWebServer logProvider = new CmLogProviderWebServer();
            ILogger<WebMessageHelper> logger = logProvider.CreateLogger<WebMessageHelper>();
            // Replaced on each attach, so IsBeforeUnloadSupported follows the latest core; the
            // handler gets the control's synchronizing object.
            m_webMessageHelper = new WebMessageHelper(new WebMessageHandler(view, Info.Sync), logger);

            CoreWebView2Settings webViewSettings = view.Settings;
            webViewSettings.AreDevToolsEnabled = false;
            webViewSettings.AreDefaultContextMenusEnabled = false;
            view.Settings.IsStatusBarEnabled = false;
            // The script is registered for documents created later; the document already loaded is
            // not affected.
            await InjectRefreshBlockerScript(view);
        }

        /// <summary>
        /// Injects JavaScript to block refresh keys (F5, Ctrl+R) on all documents.       
        /// https://github.com/MicrosoftEdge/WebView2Feedback/issues/5269 
        /// </summary>
        private async Task InjectRefreshBlockerScript(CoreWebView2 view)
        {
            // Capture-phase keydown listener that cancels keyCode 116 (F5, with or without
            // modifiers) and 82 (R) with Ctrl or Meta held, before the page's own handlers see
            // them.
            string script = @"
(function() {
    document.addEventListener('keydown', function(e) {
        if (e.keyCode === 116 || ((e.ctrlKey || e.metaKey) && e.keyCode === 82)) {
            e.preventDefault();
            e.stopPropagation();
            e.stopImmediatePropagation();
            return false;
        }
    }, true);
})();
";
            // A failed registration only loses the key blocking; it is logged and attaching goes
            // on.
            try {
                await view.AddScriptToExecuteOnDocumentCreatedAsync(script);
                CmLog.Log(LoggingCategory.WebView2, "Refresh blocker script registered for all documents");
            } catch (Exception ex) {
                CmLog.Log(LoggingCategory.WebView2, $"Failed to register refresh blocker script: {ex.Message}");
            }
        }

        /// <summary>
        /// Undoes AttachEvents' event subscriptions; the resource filter, the settings and
        /// m_webMessageHelper are not touched here.
        /// </summary>
        private void RemoveEvents(CoreWebView2 view)
        {
            if (view == null)
            {
                return;
            }
            view.BasicAuthenticationRequested -= CoreWebView2_BasicAuthenticationRequested;
            view.ServerCertificateErrorDetected -= CoreWebView2_ServerCertificateErrorDetected;
            view.ProcessFailed -= CoreWebView2_ProcessFailed;
            view.WebResourceRequested -= OnRequest;
            view.WebResourceResponseReceived -= OnResponse;
            view.ContextMenuRequested -= CoreWebView2_ContextMenuRequested;
        }

        private void CoreWebView2_ContextMenuRequested(object sender, CoreWebView2ContextMenuRequestedEventArgs e)
        {
            e.Handled = true; // block context menu entirely
            CmLog.Log(LoggingCategory.WebView2, "Context menu blocked");
        }

        private void CoreWebView2Controller_AcceleratorKeyPressed(object sender, CoreWebView2AcceleratorKeyPressedEventArgs e)
        {
            // F5 key (virtual key code 116)
            if (e.VirtualKey == 116)
            {
                e.Handled = true; // block the default refresh behavior
                CmLog.Log(LoggingCategory.WebView2, "Blocked F5 refresh in WebView2");
            }
            // Ctrl+R key combination
            else if (e.VirtualKey == 82 && e.KeyEventKind == CoreWebView2KeyEventKind.KeyDown)
            {
                // Check if Ctrl is pressed
                var modifiers = System.Windows.Forms.Control.ModifierKeys;
                if (modifiers.HasFlag(System.Windows.Forms.Keys.Control))
                {
                    e.Handled = true; // block the default refresh behavior
                    CmLog.Log(LoggingCategory.WebView2, "Blocked Ctrl+R refresh in WebView2");
                }
            }
            // Additional common refresh key combinations
            else if (e.VirtualKey == 116 && e.KeyEventKind == CoreWebView2KeyEventKind.KeyDown) // F5
            {
                var modifiers = System.Windows.Forms.Control.ModifierKeys;
                if (modifiers.HasFlag(System.Windows.Forms.Keys.Control))
                {
                    e.Handled = true; // block Ctrl+F5 hard refresh
                    CmLog.Log(LoggingCategory.WebView2, "Blocked Ctrl+F5 hard refresh in WebView2");
                }
            }
        }    
        /// <summary>
        /// Decides by extension and file name only, e.g. "/fwd/main.js" qualifies, while
        /// "/cgi/snap.jpg" and any path without a listed extension do not; false whenever caching
        /// is off.
        /// </summary>
        private bool CacheResource(Uri resourceUri)
        {
            if (!UseCache)
            {
                return false;
            }
            var extension = Path.GetExtension(resourceUri.AbsolutePath);
            var name = Path.GetFileName(resourceUri.AbsolutePath);
            // The extension test ignores case, but the exclusion test on the file name is
            // case-sensitive.
            if (cacheFileTypes.Contains(extension, StringComparer.InvariantCultureIgnoreCase) && !excludeFromCache.Contains(name))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps a request to a file in the firmware cache folder by stripping the device URL's
        /// suffix and turning slashes into backslashes, e.g. suffix "/fwd" and path
        /// "/fwd/js/app.js" give "js\app.js" in that folder, then reports whether the file exists.
        /// </summary>
        private bool PresentInCache(Uri resourceUri, out string filePath)
        {
            // transform url into cache file path
            filePath = null;
            var firstDevice = Info.IDynParentControl.IResourceView.Targets.Devices.FirstOrDefault();
            // Without a device or an existing cache folder nothing is looked up and filePath stays
            // null.
            if (firstDevice == null || String.IsNullOrEmpty(m_firmwareCacheFolder) || !Directory.Exists(m_firmwareCacheFolder))
            {
                return false;
            }

            var firstDeviceUrl = firstDevice.URL.Suffix;
            var resource = resourceUri.AbsolutePath;
            if (!String.IsNullOrEmpty(firstDeviceUrl))
            {
                // Only a leading suffix is removed; any other path is mapped in full.
                if (resource.StartsWith(firstDeviceUrl))
                {
                    resource = resource.Substring(firstDeviceUrl.Length);
                }
            }
            // TrimStart keeps Path.Combine from treating the resource as rooted, which would drop
            // the cache folder from the result.
            filePath = Path.Combine(m_firmwareCacheFolder, resource.TrimStart('/').Replace('/', '\\'));

            return File.Exists(filePath);
        }

        /// The request to cache a previously not yet cached resource.
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "VSTHRD100:Avoid async void methods", Justification = "Necessary for resource caching, needs to be done in this intercept method, because this method does not allow async calls.")]
        private async void OnResponse(object sender, CoreWebView2WebResourceResponseReceivedEventArgs args)
        {
            // Stores a 200 response for a cacheable resource that is not yet on disk, under the
            // same path PresentInCache computes, so OnDeviceRequest serves it from disk next time.
            if (!UseCache)
            {
                return;
            }

            if (args.Response.StatusCode != 200)
            {
                // only 200 OK responses are cached
                return;
            }

            Uri uri = new Uri(args.Request.Uri);
            // Checking presence first means each file is written once per firmware folder and not
            // rewritten later.
            if (CacheResource(uri) && !PresentInCache(uri, out string filePath))
            {
                // cache needed & missing
                try
                {
                    // The body is read before any file is created, so a failure here leaves no
                    // file behind.
                    var content = await args.Response.GetContentAsync();
                    {
                        // store the file
                        // transform url into cache file path
                        var firstDevice = Info.IDynParentControl.IResourceView.Targets.Devices.FirstOrDefault();
                        if (firstDevice != null && !String.IsNullOrEmpty(m_firmwareCacheFolder))
                        {
                            var firstDeviceUrl = firstDevice.URL.Suffix;
                            var resource = uri.AbsolutePath;
                            if (!String.IsNullOrEmpty(firstDeviceUrl))
                            {
                                if (resource.StartsWith(firstDeviceUrl))
                                {
                                    resource = resource.Substring(firstDeviceUrl.Length);
                                }
                            }
                            // Same mapping as PresentInCache, so the stored file is found under
                            // this path on later requests.
                            string cacheFilePath = Path.Combine(m_firmwareCacheFolder, resource.TrimStart('/').Replace('/', '\\'));

                            string directoryPath = Path.GetDirectoryName(cacheFilePath);
                            if (!Directory.Exists(directoryPath))
                            {
                                Directory.CreateDirectory(directoryPath);
                            }

                            // FileMode.Create overwrites a file that appeared in the meantime, and
                            // FileShare.None keeps others from opening it during the write.
                            using (var fs = new FileStream(cacheFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                await content.CopyToAsync(fs);
                                content.Seek(0, SeekOrigin.Begin);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // this happens when websocket gets requested, so just add the resource to the exclusion list
                    string resourceName = Path.GetFileName(uri.AbsolutePath);
                    // The name is added without a path, so every later resource with that file
                    // name, from any path or instance, is no longer cached.
                    excludeFromCache.Add(resourceName);
                }
            }
        }

        /// The request for download and/or localisation
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "VSTHRD100:Avoid async void methods", Justification = "Necessary for resource caching, needs to be done in this intercept method, because this method does not allow async calls.")]
        async void OnRequest(object sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            // For web apps only the API version is checked: with ApiBasePath "/api/v2", a request
            // to "/api/v1/x" shows an error page, while other requests pass untouched; all
            // non-web-app requests go to OnDeviceRequest.
            if (IsWebApp && m_webAppsHost != null)
            {
                var requestUri = new Uri(args.Request.Uri);
                if (requestUri.AbsolutePath.StartsWith("/api") && !requestUri.AbsolutePath.StartsWith(m_webAppsHost.ApiBasePath))
                {
                    // The request itself goes on; the error page is navigated to instead of the
                    // app.
                    SetErrorAsHtml(String.Format(tr("The web app is using an incompatible API version - '{0}'. Please update the hosting application and/or web apps."), m_webAppsHost.ApiBasePath));
                }
            }
            else
            {
                OnDeviceRequest(sender, args);
            }
        }

        /// <summary>
        /// Adds Basic authorization from the first device's URL credentials when the request has
        /// none, answers cacheable requests from disk and hands rcp.xml requests to
        /// HandleRcpXmlRequest; without a device the request is left as it is.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "VSTHRD100:Avoid async void methods", Justification = "Linked method HandleRcppXmlRequest uses async keyword and returns Task. Defer is propagated and awaited.")]
        async void OnDeviceRequest(object sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            // set authentication header if absent and if device does not require authentication (authentication on rcp service)
            Uri uri = new Uri(args.Request.Uri);
            var firstDevice = Info.IDynParentControl.IResourceView.Targets.Devices.FirstOrDefault();
            if (firstDevice != null)
            {
                // Intercept requests and add authentication header.
                if (!args.Request.Headers.Contains("Authorization"))
                {
                    // Credentials come from the device's HTTP URL; with an empty user name no
                    // header is added.
                    Url url = new Url(firstDevice.HttpUrl);
                    if (!string.IsNullOrEmpty(url.Username))
                    {
                        // Example: user "admin" with password "pw" gives the header value "Basic
                        // YWRtaW46cHc=".
                        url.SecurePassword.Use(pwd =>
                        {
                            // Format username:password
                            string usernamePassword = string.Format("{0}:{1}", url.Username, pwd);

                            // Base64 encode the username:password string
                            string encodedUsernamePassword = Convert.ToBase64String(Encoding.UTF8.GetBytes(usernamePassword));

                            // Add the Authorization header to the request
                            args.Request.Headers.SetHeader("Authorization", "Basic " + encodedUsernamePassword);
                        });
                    }           
                }

                // The sender is the core itself, whose environment is needed to build responses.
                if (sender is CoreWebView2 view)
                {
                    // serve cached resources from the firmware cache folder
                    string tmpFilePath;
                    // A cache hit answers from disk with status 200 and a MIME type from the file
                    // name, so the device is not contacted for it.
                    if (CacheResource(uri) && PresentInCache(uri, out tmpFilePath))
                    {
                        var mimeType = System.Web.MimeMapping.GetMimeMapping(Path.GetFileName(tmpFilePath));
                        // EndsWith is case-sensitive here, so only a lowercase ".svg" gets the
                        // override.
                        if (tmpFilePath.EndsWith(".svg"))
                        {
                            // for some reason, MimeMapping.GetMimeMapping returns invalid MIME type for SVG files
                            mimeType = "image/svg+xml";
                        }
                        // With a null environment no response is set and the request goes to the
                        // network as usual.
                        args.Response = view.Environment?.CreateWebResourceResponse(new FileStream(tmpFilePath, FileMode.Open, FileAccess.Read, FileShare.Read), 200, "OK", $"Content-Type: {mimeType}");
                    }
                    // handle rcp.xml cgi requests
                    // https://github.com/MicrosoftEdge/WebView2Feedback/issues/3829
                    if (uri.AbsolutePath.Contains("rcp.xml"))
                    {
                        // handle rcp.xml cgi requests via JRcpProxy - cannot make requests directly from the control as they will hang on ssl authentication
                        // Deferral - https://github.com/MicrosoftEdge/WebView2Feedback/issues/568  - delays returning function from being synchronous, and allows calling AWAIT
                        HandleRcpXmlRequest(args, uri, firstDevice, view);
                    }
                }
            }
        }

        /// <summary>
        /// Takes a deferral so the core waits, runs the device class's CGI request with the query
        /// parameters on the thread pool, and builds the XML response on the browser control's
        /// thread. Success gives status 200 with the device's answer; any exception gives 500 with
        /// an error element holding the escaped message.
        /// </summary>
        private void HandleRcpXmlRequest(CoreWebView2WebResourceRequestedEventArgs args, Uri uri, IDevice dev, CoreWebView2 view)
        {
            // Until Complete is called the browser keeps the request open.
            var deferral = args.GetDeferral();

            // WARNING! This Task.Run leads to the void executing asynchronously in the thread pool
            _ = Task.Run(async () =>
            {
                string resultStr = null;
                int statusCode = 0;
                string statusText = null;

                try
                {
                    // The query is passed as parsed name/value pairs, e.g. "?a=1&b=2" gives two
                    // entries.
                    NameValueCollection p = System.Web.HttpUtility.ParseQueryString(uri.Query);
                    RcppCgiResponse cgiResponse = await dev.RcppDeviceClass.DoCgiRcppRequest(p);
                    resultStr = cgiResponse.ToString();
                    statusCode = 200;
                    statusText = "OK";
                    CmLog.Log(LoggingCategory.WebView2, $"RCP CGI request {uri.Query} completed successfully");
                }
                catch (Exception ex)
                {
                    CmLog.Log(LoggingCategory.WebView2, $"RCP CGI request error: {ex.Message}");
                    // SecurityElement.Escape turns characters such as < and & into entities so the
                    // message can't break the XML.
                    resultStr = $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><error>{System.Security.SecurityElement.Escape(ex.Message)}</error>";
                    statusCode = 500;
                    statusText = "Internal Server Error";
                }
                finally
                {
                    // Schedule the response creation on the UI thread
                    m_webView2?.Invoke(new Action(() =>
                    {
                        // Runs through Invoke on the browser control's thread; the inner finally
                        // completes the deferral even when building the response fails.
                        try
                        {
                            var mem = new MemoryStream(Encoding.UTF8.GetBytes(resultStr));
                            args.Response = view.Environment?.CreateWebResourceResponse(
                                mem, statusCode, statusText, "Content-Type: application/xml");
                        }
                        catch (Exception ex)
                        {
                            CmLog.Log(LoggingCategory.WebView2, $"Error creating response on UI thread: {ex.Message}");
                        }
                        finally
                        {
                            // Deferral must always complete
                            deferral.Complete();
                        }
                    }));
                }
            });
        }

        /// <summary>
        /// Runs once per browser instance: it unsubscribes itself, stops when frozen or failed,
        /// blanks the page when needed, then attaches the handlers and calls LoadValues for the
        /// real navigation.
        /// </summary>
        private void InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            MicrosoftEdgeWebView2 webView = sender as MicrosoftEdgeWebView2;
            if (webView == null)
            {
                return;
            }
            webView.CoreWebView2InitializationCompleted -= InitializationCompleted; // must be unsubscribed, is once per live-time necessary only

            var firstDevice = Info.IDynParentControl.IResourceView.Targets.Devices.FirstOrDefault();
            // The handler has already unsubscribed, so when frozen the later Freeze(false)
            // attaches the handlers directly because the core then exists.
            if (State == ControlState.Freeze)
            {
                return;
            }
            if (!e.IsSuccess)
            {
                CmLog.Log(LoggingCategory.WebView2, "InitializationCompleted, error: " + e.InitializationException.Message);
                // The initialization error is reported on this control's id so it shows like a
                // value error.
                RWError(Info.ID, new ValueOptions(this) { ErrorMessage = e.InitializationException.Message });
                return;
            }
            CmLog.Log(LoggingCategory.WebView2, "InitializationCompleted");

            // only to ensure that the browser is fresh and ‘clean’
            if (webView.CoreWebView2 != null)
            {
                bool forceNavigateToString = false;
                // Blanked when there is no device, no previous address or a different host; for
                // the same host only firmware above 4096 is blanked, so SWVersionInt 4000 on an
                // unchanged host keeps the page.
                if (firstDevice == null || webView.Source == null || !webView.Source.Host.Equals(firstDevice.URL.Host))
                {
                    forceNavigateToString = true;
                }
                else
                {
                    if (firstDevice.SWVersionInt > 4096)
                    {
                        forceNavigateToString = true;
                    }
                }

                if (forceNavigateToString)
                {
                    webView.CoreWebView2.NavigateToString(string.Empty);
                }
            }
           
            // Handlers are attached before LoadValues so the first request of the new navigation
            // already passes through OnRequest.
            AttachEvents(webView.CoreWebView2);
            LoadValues();
        }

        /// <summary>
        /// Any browser process failure discards the whole browser: handlers are detached, the
        /// control is removed and disposed, and a new one is created, whose initialization again
        /// ends in InitializationCompleted and LoadValues.
        /// </summary>
        private void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            CmLog.Log(LoggingCategory.WebView2, "CoreWebView2_ProcessFailed, error: " + e.ToString());
            
            if (m_webView2 != null)
            {
                RemoveEvents(m_webView2.CoreWebView2);
                m_webView2.CoreWebView2InitializationCompleted -= InitializationCompleted;
                DControl.Controls.Remove(m_webView2);
                m_webView2.Dispose();
            }
            m_webView2 = InitWebView2();
        }

        private void CoreWebView2_BasicAuthenticationRequested(object sender, CoreWebView2BasicAuthenticationRequestedEventArgs e)
        {
            if (State == ControlState.Freeze) return; // we got event too late, just ignore it
            // Answers the challenge with the first device's user name and password; with no device
            // no credentials are set here.
            Url firstDeviceURL = Info.IDynParentControl.IResourceView.Targets.Devices.FirstOrDefault()?.URL;
            if (firstDeviceURL != null)
            {
                e.Response.UserName = firstDeviceURL.Username;
                firstDeviceURL.SecurePassword.Use((string securePwd) =>
                {
                    e.Response.Password = securePwd;
                });
            }
        }

        private void CoreWebView2_ServerCertificateErrorDetected(object sender, CoreWebView2ServerCertificateErrorDetectedEventArgs e)
        {
            if (State == ControlState.Freeze) return; // we got event too late, just ignore it

            // allow both http and https url's
            if (m_path != null)
            {
                // Any control with a non-null m_path, i.e. every device page, accepts every
                // certificate error.
                e.Action = CoreWebView2ServerCertificateErrorAction.AlwaysAllow;
                return;
            }

            if (m_url.StartsWith(webappPrefix))
            {
                // Web apps accept only a certificate whose thumbprint matches the host's, compared
                // ignoring case; every other case is cancelled below.
                if (e.ServerCertificate.ToX509Certificate2().Thumbprint.Equals(m_webAppsHost?.CertificateThumbprint, StringComparison.InvariantCultureIgnoreCase))
                {
                    e.Action = CoreWebView2ServerCertificateErrorAction.AlwaysAllow;
                    return;
                }
            }

            e.Action = CoreWebView2ServerCertificateErrorAction.Cancel;
        }

        /// <summary>
        /// Handles the web interface check: it re-posts itself to the browser's thread when needed,
        /// ignores other ids, and navigates with NavigateToPath when enabled or shows an error page
        /// when disabled.
        /// </summary>
        public void OnValueResponseEvent(string id, object val, ValueOptions vo)
        {
            if (m_webView2.InvokeRequired)
            {
                // BeginInvoke queues the same call on the browser's thread and returns, so the
                // code below always runs there.
                m_webView2.BeginInvoke((EventHandler)delegate { OnValueResponseEvent(id, val, vo); });
                return;
            }

            if (!id.Equals(CONF_WEBGUI_ENABLED))
            {
                return;
            }

            // A non-zero status or a null value counts as disabled before any conversion is tried.
            bool isWebGuiEnabled = ((vo.Status == 0) && (val != null) && GuardedConvert.ToBoolean(val));

            CmLog.Log(LoggingCategory.WebView2, $"CONF_WEBGUI_ENABLED check done status: {isWebGuiEnabled}");
            if (isWebGuiEnabled)
            {
                NavigateToPath();
            }
            else
            {
                // not embedded - nothing is mapped on node
                string webGuiDisabled = tr("Device web interface is disabled. Re-enable web interface to access this page");
                SetErrorAsHtml(webGuiDisabled);
            }
        }

        /// <summary>
        /// Fills the {safeMessage} placeholder of the WebView2Error.html template with the
        /// HTML-encoded message, so text such as "&lt;b&gt;" shows literally. Uses NavigateToString
        /// when the core exists, otherwise sets Source to a base64 data URL.
        /// </summary>
        private void SetErrorAsHtml(string message)
        {
            string errorHtml = Loader.LoadHtmlPage("WebView2Error.html");
            string safeMessage = System.Net.WebUtility.HtmlEncode(message);
            errorHtml = errorHtml.Replace("{safeMessage}", safeMessage);
            if (m_webView2.CoreWebView2 != null)
            {
                m_webView2.CoreWebView2.NavigateToString(errorHtml);
            }
            else
            {
                byte[] htmlBytes = Encoding.UTF8.GetBytes(errorHtml);
                string htmlAsDataUrl = Convert.ToBase64String(htmlBytes);
                m_webView2.Source = new Uri("data:text/html;base64," + htmlAsDataUrl);
            }
        }

        /// Destroys the control.
        public override void Dispose()
        {
            // Disposal is left entirely to the base class.
            base.Dispose();
        } // Dispose end
    } // class DynWebView2 end
} // namespace Britetec.VidosLite.ConfigManager.DynLayout
