/*
 * The floating window a snapshot-view
 * page moves its video into (button or double click). It borrows the video control and the video
 * buttons bar from the page and gives the video control back to the page when it closes; the page
 * docks the bar back itself. SetSize switches between full screen and the standard size, and a
 * double click in the video toggles it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public class SingleVideoDialog : Form
	{
		private readonly ILiveVideo m_liveVideo;
		private readonly Control m_videoHome;
		private readonly DockStyle m_videoDock;
		private readonly FormBorderStyle m_standardBorder;

		/// <summary>Raised after SetSize switched between full screen and the standard size.</summary>
		public event Action fullScreenModeChanged;

		public SingleVideoDialog(bool resizable, ILiveVideo liveVideo)
		{
			m_liveVideo = liveVideo;
			m_standardBorder = resizable ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog;
			FormBorderStyle = m_standardBorder;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = liveVideo.Url?.ToString() ?? string.Empty;

			Control video = liveVideo.Control;
			m_videoHome = video.Parent;
			m_videoDock = video.Dock;
			ClientSize = video.Size.IsEmpty ? new Size(640, 360) : video.Size;
			m_videoHome?.Controls.Remove(video);
			video.Dock = DockStyle.Fill;
			Controls.Add(video);
		}

		/// <summary>Takes the page's video buttons bar under the video.</summary>
		public void ShowPlayerNavigation(VideoButtons videoButtons)
		{
			videoButtons.Parent?.Controls.Remove(videoButtons);
			videoButtons.Dock = DockStyle.Bottom;
			Controls.Add(videoButtons);
			ClientSize = new Size(ClientSize.Width, ClientSize.Height + videoButtons.Height);
		}

		/// <summary>fullScreen true: borderless and maximized; false: the standard window.</summary>
		public void SetSize(bool fullScreen)
		{
			FormBorderStyle = fullScreen ? FormBorderStyle.None : m_standardBorder;
			WindowState = fullScreen ? FormWindowState.Maximized : FormWindowState.Normal;
			fullScreenModeChanged?.Invoke();
		}

		public void OnDoubleClick()
		{
			SetSize(FormBorderStyle != FormBorderStyle.None);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (e.Cancel)
				return;
			Control video = m_liveVideo.Control;
			if (video != null && !video.IsDisposed && video.Parent == this && m_videoHome != null && !m_videoHome.IsDisposed)
			{
				Controls.Remove(video);
				video.Dock = m_videoDock;
				m_videoHome.Controls.Add(video);
			}
		}
	}
}
