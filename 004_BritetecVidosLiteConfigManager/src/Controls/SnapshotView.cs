/*
 * The video view of a snapshot-view page
 * in JPEG mode (and where no media decoder is installed). Instead of a stream it fetches the camera's
 * snapshot picture over HTTP and shows it, again every RefreshInterval milliseconds (0: once), turned
 * by RotateImageAngle degrees. It carries no VCA and no audio; a frozen view stops fetching.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Windows.Forms;
using AxPhotonFlowLib;
using PhotonFlowLib;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls
{
	public class SnapshotView : PictureBox, ILiveVideo
	{
		/// <summary>
		/// Created with this view as both its sync object and its Sender; pictures arrive in
		/// OnImageReceived, and failures are drawn into the view by SetPictureAsError.
		/// </summary>
		private readonly WebImageLoader m_loader;
		private readonly Timer m_timer = new Timer();
		private IDevice m_device;
		private Url m_url;
		/// <summary>
		/// Stays -1 unless the Connect overload that takes a stream number sets it; the other
		/// overloads leave it as it was.
		/// </summary>
		private int m_stream = -1;
		private bool m_freeze;
		private bool m_connected;
		/// <summary>
		/// Stays empty until the first picture arrives; OnImageReceived uses that to report
		/// VideoStreamInfoCome once and VideoPlaying afterwards. Disconnect does not clear it, so
		/// after a reconnect the first picture is reported as VideoPlaying.
		/// </summary>
		private Size m_resolution = Size.Empty;

		public event LiveVideo.VideoStatusChanged videoStatusChanged;
		public event Action doubleClicked;
		public event Action<bool> playbackChanged;

		public SnapshotView(ISynchronizeInvoke sync, ISubDevice camera)
		{
			SizeMode = PictureBoxSizeMode.Zoom;
			BackColor = Color.Black;
			Size = new Size(640, 360);
			m_device = camera?.Device;
			m_loader = new WebImageLoader(this) { Sender = this };
			m_loader.imageReceived += OnImageReceived;
			m_loader.error += (s, text) => SetPictureAsError(text);
			// Works as a one-shot timer: Tick stops it before loading, and OnImageReceived starts
			// it again only after a picture arrives. The interval therefore runs from one arrival
			// to the next request, and after an error no further fetch is scheduled.
			m_timer.Tick += (s, e) => { m_timer.Stop(); Load(); };
			DoubleClick += (s, e) => doubleClicked?.Invoke();
		}

		/// <summary>Milliseconds between two snapshots; 0 fetches one picture per connect.</summary>
		public int RefreshInterval { get; set; }

		public float RotateImageAngle { get; set; }

		public OverlaySchema OverlaySchema { get; set; }

		public ConfigHelper Vca => null;

		public bool ContextMenuEnabled { get; set; }

		public bool FreezeFrame
		{
			get => m_freeze;
			set
			{
				m_freeze = value;
				// If a tick is already pending, it will do the load. Freezing leaves the timer
				// running, but the Load that Tick calls returns early while frozen, so fetching
				// stops until the view is unfrozen.
				if (!value && m_connected && !m_timer.Enabled)
					Load();
				playbackChanged?.Invoke(!value);
			}
		}

		/// <summary>A snapshot carries no VCA, so there is nothing to freeze with it.</summary>
		public bool FreezeWithVCA { set { } }

		public Control Control => this;

		public int Stream => m_stream;

		public Url Url => m_url;

		public OverlayModeEnum OverlayMode { set { } }

		public Size VideoResolution => m_resolution;

		public Task<bool> SaveSnapshot(string path)
		{
			// This is the picture as shown, which may be the rotated frame or the error bitmap.
			// The task is already complete when it returns.
			Image image = Image;
			if (image == null)
				return Task.FromResult(false);
			try
			{
				image.Save(path, ImageFormat.Jpeg);
				return Task.FromResult(true);
			}
			catch (Exception)
			{
				return Task.FromResult(false);
			}
		}

		public void Connect(ISubDevice camera, int stream = -1)
		{
			m_stream = stream;
			// The stream number is only stored; the URL comes from the device's snapshot URL for
			// this camera's ID.
			Connect(camera.Device, new Url(camera.Device.GetSnapshotURL(camera.ID)));
		}

		public void Connect(ISubDevice camera, Url url, string OnvifMediaProfileToken = null)
		{
			// The profile token is ignored, and m_stream keeps its previous value.
			Connect(camera.Device, url);
		}

		public void Connect(IDevice device, Url url)
		{
			m_device = device;
			m_url = url;
			m_connected = true;
			// Stops any tick left from an earlier connection so that it does not trigger a second
			// load next to the one below.
			m_timer.Stop();
			videoStatusChanged?.Invoke(this, new _ICameoEvents_VideoStatusEvent(VideoStatusEnum.VideoStatus_Connected, null, null));
			Load();
		}

		public void Disconnect()
		{
			m_connected = false;
			m_timer.Stop();
			m_loader.Cancel();
			videoStatusChanged?.Invoke(this, new _ICameoEvents_VideoStatusEvent(VideoStatusEnum.VideoStatus_Disconnected, null, null));
		}

		/// <summary>Stops fetching before the page lets the view go.</summary>
		public void Cleanup()
		{
			Disconnect();
		}

		public void SetPictureAsError(string text)
		{
			// Math.Max keeps the bitmap at least 1×1 when the control has zero width or height,
			// for example before layout.
			var bitmap = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1));
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.Black);
				TextRenderer.DrawText(g, text, Font, new Rectangle(Point.Empty, bitmap.Size), Color.White,
					TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
			}
			Image = bitmap;
		}

		private void Load()
		{
			if (!m_connected || m_freeze || m_url == null || m_device == null)
				return;
			m_loader.LoadPicture(m_url.URL, m_device);
		}

		private void OnImageReceived(object sender, Image image)
		{
			// Drops pictures that arrive after Disconnect.
			if (!m_connected)
				return;
			Image = RotateImageAngle == 0 ? image : Rotate(image, RotateImageAngle);
			bool first = m_resolution.IsEmpty;
			// This is the size after rotation: a 640×360 frame turned by 90 degrees gives 360×640.
			m_resolution = Image.Size;
			videoStatusChanged?.Invoke(this, new _ICameoEvents_VideoStatusEvent(first ? VideoStatusEnum.VideoStreamInfoCome : VideoStatusEnum.VideoPlaying, null, null));
			if (RefreshInterval > 0)
			{
				m_timer.Interval = RefreshInterval;
				m_timer.Start();
			}
		}

		private static Image Rotate(Image image, float angle)
		{
			double rad = angle * Math.PI / 180;
			double cos = Math.Abs(Math.Cos(rad)), sin = Math.Abs(Math.Sin(rad));
			// The result is the bounding box of the turned picture. For example, 640×360 at 30
			// degrees gives width 640·0.866+360·0.5 ≈ 734 and height 640·0.5+360·0.866 ≈ 632.
			var result = new Bitmap((int)Math.Round(image.Width * cos + image.Height * sin), (int)Math.Round(image.Width * sin + image.Height * cos));
			using (Graphics g = Graphics.FromImage(result))
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.TranslateTransform(result.Width / 2f, result.Height / 2f);
				g.RotateTransform(angle);
				// After moving the origin to the centre and rotating, the picture is drawn centred
				// on that origin, so it stays centred in the larger result.
				g.DrawImage(image, -image.Width / 2f, -image.Height / 2f, image.Width, image.Height);
			}
			return result;
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);
			// The overlay is painted after the base paint, across the whole client rectangle, not
			// only over the zoomed picture.
			OverlaySchema?.Draw(pe.Graphics, ClientRectangle);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_timer.Dispose();
				m_loader.Cancel();
			}
			base.Dispose(disposing);
		}
	}
}
