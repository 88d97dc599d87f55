/*
 * One live video view. A caller connects it in one of three ways: to a camera sub-device by stream
 * number (default -1), to a camera by URL with an optional ONVIF media profile token, or to a
 * device by URL. The caller then reads resolution, stream and URL, saves snapshots through a Task
 * of bool, and disconnects. Events report status changes, double clicks and playback changes.
 * Freeze, overlay, VCA and context menu settings change what is shown, and SetPictureAsError
 * replaces the picture with error text.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Controls
{
	/// <summary>
	/// Summarizes all required functionatiliy to show one live video
	/// </summary>
	public interface ILiveVideo
	{
		/// <summary>
		/// Indicates different stystem messages
		/// </summary>
		event LiveVideo.VideoStatusChanged videoStatusChanged;

        /// <summary>
        /// user double clicks the video window
        /// </summary>
        event Action doubleClicked;

        /// <summary>
        /// Carries a flag with the new playback state.
        /// </summary>
        event Action<bool> playbackChanged;

		/// <summary>
		/// Gets the vca.
		/// </summary>
		/// <value>The vca.</value>
		ConfigHelper Vca { get; }

		/// <summary>
		/// Gets or sets a value indicating whether [context menu enabled].
		/// </summary>
		/// <value><c>true</c> if [context menu enabled]; otherwise, <c>false</c>.</value>
		bool ContextMenuEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [freeze frame].
		/// </summary>
		/// <value><c>true</c> if [freeze frame]; otherwise, <c>false</c>.</value>
		bool FreezeFrame { get; set; }

		/// <summary>
		/// Enable/Disabled display of VCA
		/// </summary>
		bool FreezeWithVCA { set; }

		/// <summary>
		/// Gets the control.
		/// </summary>
		/// <value>The control.</value>
		Control Control { get; }

		/// <summary>
		/// Gets the stream.
		/// </summary>
		/// <value>The stream.</value>
		int Stream { get; }

        /// <summary>
        /// Shows the current URL being monitored
        /// </summary>
        Url Url { get; }

        /// <summary>
        /// Sets the overlay mode.
        /// </summary>
        /// <value>The overlay mode.</value>
        PhotonFlowLib.OverlayModeEnum OverlayMode { set; }

        /// <summary>
        /// Gets the camera live video resolution.
        /// </summary>
        /// <value>The camera live video resolution.</value>
        Size VideoResolution { get; }

        /// <summary>
        /// Saves the snapshot.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        Task<bool> SaveSnapshot(string path);

		/// <summary>
		/// Connects the specified camera.
		/// </summary>
		/// <param name="camera">The camera.</param>
		/// <param name="stream">The stream.</param>
		void Connect(ISubDevice camera, int stream = -1);

        /// <summary>
        /// Uses an explicit URL instead of a stream number; the media profile token defaults to
        /// null.
        /// </summary>
        void Connect(ISubDevice camera, Url url, string OnvifMediaProfileToken = null);

        /// <summary>
        /// Takes an IDevice rather than a camera sub-device, with the URL as the only source
        /// detail.
        /// </summary>
        void Connect(IDevice device, Url url);

		/// <summary>
		/// Disconnects this instance.
		/// </summary>
		void Disconnect();

        /// <summary>
        /// Paints an error text into a simple bitmap and shows it in the picturebox.
        /// Usually called when a video configuration can not be loaded for some reason.
        /// </summary>
        /// <param name="text"></param>
        void SetPictureAsError(string text);
	}
}
