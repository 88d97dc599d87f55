/*
 * The live video window of a device (device menu, snapshot list): one video input of the device in
 * a LiveVideo, shown without a modal loop; with the 1:1 view the window takes the video's own size.
 * LiveVideoDialogLoader opens it for the video input, or the device's first camera where the
 * device has no camera of that number.
 */
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public static class LiveVideoDialogLoader
    {
        public static void Load(IDevice device, int videoInput, LiveVideoDialog.EncoderType encoder, bool _1to1View)
        {
            if (device == null)
                return;
            if (!device.TryGetCamera(videoInput, out ISubDevice camera))
                camera = device.Camera?.Values.FirstOrDefault();
            if (camera == null)
            {
                TopMostMessageBox.Show("The device has no video input.", device.Name);
                return;
            }
            new LiveVideoDialog(camera, encoder, _1to1View).Show();
        }
    }

    public class LiveVideoDialog : Form
    {
        // the stream numbers of the encoders (chosen: the code gives none)
        public enum EncoderType
        {
            One = 1
        }

        public const string CameraControl = "Camera control";

        public LiveVideoDialog(ISubDevice camera, EncoderType encoder, bool _1to1View)
        {
            Text = camera.Device.Name + " - " + camera.ID;
            TopMost = Settings.Settings.LiveVideoDialogTopMost;
            var video = new LiveVideo(this, camera, null) { Dock = DockStyle.Fill, ContextMenuEnabled = true };
            ClientSize = LiveVideo.ControlSize16x9Medium;
            if (_1to1View)
                video.videoStatusChanged += (s, e) => { if (!video.VideoResolution.IsEmpty) ClientSize = video.VideoResolution; };
            Controls.Add(video);
            FormClosed += (s, e) => video.Disconnect();
            video.Connect(camera, (int)encoder);
        }
    }
}
