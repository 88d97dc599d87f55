/*
 * Declares a live video control that connects to a camera or device. It reports status changes,
 * double-clicks and playback changes through events. It can freeze frames, set an overlay mode,
 * show error text, or save a snapshot as a Task returning a bool.
 */
using Ixdalin.VideoSDK.CameoLib;
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public interface ILiveVideo
    {
        event LiveVideo.VideoStatusChanged videoStatusChanged;
        event Action doubleClicked;
        event Action<bool> playbackChanged;

        ConfigHelper Vca { get; }
        bool ContextMenuEnabled { get; set; }
        bool FreezeFrame { get; set; }
        bool FreezeWithVCA { set; }
        Control Control { get; }
        int Stream { get; }
        Url Url { get; }

        OverlayModeEnum OverlayMode { set; }
        System.Drawing.Size VideoResolution { get; }

        System.Threading.Tasks.Task<bool> SaveSnapshot(string path);
        /// <summary>
        /// The three Connect overloads take a sub-device with a stream index, a sub-device with a
        /// Url and an optional media profile token, or a whole device with a Url.
        /// </summary>
        void Connect(ISubDevice camera, int stream = -1);
        void Connect(ISubDevice camera, Url url, string OnvifMediaProfileToken = null);
        void Connect(IDevice device, Url url);
        void Disconnect();
        void SetPictureAsError(string text);
    }
}
