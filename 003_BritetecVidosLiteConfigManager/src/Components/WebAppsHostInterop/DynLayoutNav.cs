/*
 * Handles navigation requests from hosted web apps. It first makes the requested cameras the
 * current selection, then opens a configuration page or a web app. TryNavigate runs on the UI
 * thread, picks a path by URI scheme, and reaches the config and resource views through callbacks
 * that may return null, in which case navigation fails. The camera selection changes only when it
 * differs from the request, and only after every requested camera has been resolved to a device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Britetec.VidosLite.ConfigManager.Controls;

using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Components.WebAppsHostInterop
{
    /// <summary>
    /// Implementation of the <see cref="INavigation"/> interface.
    /// Selects the requested cameras before navigating to a page.
    /// </summary>
    internal class DynLayoutNav : INavigation
    {
        private const string SchemeWebApp = "webapp";
        private const string SchemePage = "page";
        private const string CmPage = "btvscm";
        private const string Home = "home";

        private readonly Func<IConfigView?> m_configViewFunc;
        private readonly Func<IResourceView?> m_resourceViewFunc;
        private readonly ISynchronizeInvoke m_sync;
        private readonly char[] TrimEnd = ['/'];

        public DynLayoutNav(ISynchronizeInvoke sync,
            Func<IConfigView?> configView,
            Func<IResourceView?> resourceView)
        {
            m_sync = sync;
            m_configViewFunc = configView;
            m_resourceViewFunc = resourceView;
        }

        public bool TryNavigate(IEnumerable<(Uri, int)> cameras, Uri target)
        {
            // Re-enters this method on the thread that owns the synchronizing object and returns
            // its result, so the views are touched only on that thread.
            if (m_sync.InvokeRequired)
                return (bool)m_sync.Invoke(new Func<IEnumerable<(Uri url, int line)>, Uri, bool>(this.TryNavigate), new object[] { cameras, target });

            // webapp URIs open a web app, page and btvscm URIs go to a configuration page, and any
            // other scheme returns false.
            switch (target.Scheme)
            {
                case SchemeWebApp:
                    return TryNavigateToWebApp(target);
                case SchemePage:
                case CmPage:
                    return TryNavigateToPage(cameras, target.AbsoluteUri);
            }

            return false;
        }

        private bool TryNavigateToWebApp(Uri target)
        {
            var view = m_configViewFunc();

            if (view == null)
                return false;

            // The full target URI is passed as the web app's url, with camera selection enabled as
            // a feature.
            var param = new Dictionary<string, string>()
            {
                { "url", target.ToString() },
                { "includedFeatures", "cameraSelection" },
            };
            view.SetWebApp(param);
            return true;
        }

        private bool IsCameraSelected(Uri cameraUri, int line)
        {
            var resource = m_resourceViewFunc();

            if (resource == null)
                return false;

            // A camera counts as selected when some selected target has the same device URL and a
            // sub-device ID equal to the requested line.
            return resource.Targets.Cameras.Any(c => ((IDeviceBase)c.Device).URL.Uri.Equals(cameraUri) && (c.ID == line));
        }

        private bool TryNavigateToPage(IEnumerable<(Uri url, int line)> cameras, string pageAbsoluteId)
        {
            pageAbsoluteId = pageAbsoluteId.Replace("page://", "");
            pageAbsoluteId = pageAbsoluteId.Replace("btvscm://", "");
            pageAbsoluteId = pageAbsoluteId.TrimEnd(TrimEnd);

            var navToPageid = ExternalResource.GetPageAbsoluteCID(pageAbsoluteId);
            var resource = m_resourceViewFunc();
            var configView = m_configViewFunc();

            if (resource == null || configView == null)
                return false;

            // The selection differs when the counts differ or when any requested camera is not
            // currently selected, so the same set in another order causes no reselection.
            var selectionChanged = resource.Targets.Cameras.Count() != cameras.Count() || !cameras.All(cam => IsCameraSelected(cam.url, cam.line));

            if (cameras.Count() > 0)
            {
                if (selectionChanged)
                {
                    var selection = new IoTarget()
                    {
                        SelectionMode = TargetMode.Devices
                    };

                    foreach (var item in cameras)
                    {
                        var url = item.url.ToString();
                        url = url.TrimEnd(TrimEnd);
                        var urlIn = new Url(url);
                        // A camera is looked up first by the ID in its URL and then by the URI
                        // authority. If the device or its line cannot be found, navigation fails
                        // before the current selection is touched.
                        var dev = DeviceManager.GetDeviceByUrlID(urlIn.ID);
                        if (dev == null)
                            dev = DeviceManager.GetDeviceByIpAddress(item.url.Authority);
                        if (dev == null)
                            return false;
                        if (!dev.TryGetCamera(item.line, out ISubDevice cam))
                            return false;
                        selection.AddCamera(cam);
                    }

                    selection.Update();
                    resource.Select(selection, resource.CurrentISystemConfig?.ID);
                }
            }
            else
            {
                // With no cameras requested, home clears the selection and the tree, reloads the
                // layout and succeeds without navigating, while other pages keep the current
                // selection.
                if (pageAbsoluteId.Equals(Home))
                {
                    var selection = new IoTarget()
                    {
                        SelectionMode = TargetMode.Devices
                    };
                    resource.Select(selection, resource.CurrentISystemConfig?.ID);
                    if (resource is IFormsResourceView formsResource)
                        formsResource?.Tree?.SelectedNodes.Clear();
                    configView?.InitDynLayout();
                    return true;
                }
            }

            configView?.InitDynLayout();

            return configView.TryNavigateToPage(navToPageid);
        }
    }
}
