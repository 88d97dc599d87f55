/*
 * Tells the web-app host whether apps act on the selected cameras or on all cameras, depending on
 * whether the wrapped resource view currently allows camera selection.
 */
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using System;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.Components.WebAppsHostInterop
{
    internal class HostBehavior : IHostBehavior
    {
        public SelectionMode SelectionMode
        {
            get
            {
                if (m_resource.CameraSelectionPossible)
                {
                    return SelectionMode.SelectedCameras;
                }
                else
                {
                    return SelectionMode.AllCameras;
                }
            }
        }

        IMainViewResource m_resource;

        public HostBehavior(IMainViewResource resourceView)
        {
            // A null view is rejected here, so SelectionMode always has a view to read.
            m_resource = resourceView ?? throw new ArgumentNullException(nameof(resourceView));
        }
    }
}
