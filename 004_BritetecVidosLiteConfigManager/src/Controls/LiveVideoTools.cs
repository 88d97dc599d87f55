/*
 * Helpers of the video views. FitSize
 * gives a video control the largest size with the picture's aspect ratio (16:9 before the first
 * frame) inside the width it has, its maximum width and its maximum height (values <= 0: no limit).
 * LiveVideoDevice names the device whose video is shown for a selected device; nothing in the code
 * tells it to differ from the selection, so it is the selected device.
 */
using System;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls
{
	public static class LiveVideoTools
	{
		public static IDevice LiveVideoDevice(IDevice device)
		{
			return device;
		}

		/// <summary>True when width:height is nearer to 16:9 than to 4:3.</summary>
		public static bool IsAspectRatio16x9(float width, float height)
		{
			return height != 0 && width / height > (16f / 9f + 4f / 3f) / 2f;
		}

		public static void FitSize(ILiveVideo video, int width, int maxHeight, int maxWidth)
		{
			if (video?.Control == null)
				return;
			Size resolution = video.VideoResolution;
			double ratio = resolution.IsEmpty || resolution.Height == 0 ? 16.0 / 9.0 : (double)resolution.Width / resolution.Height;
			if (maxWidth > 0)
				width = Math.Min(width, maxWidth);
			width = Math.Max(width, 1);
			int height = (int)Math.Round(width / ratio);
			if (maxHeight > 0 && height > maxHeight)
			{
				height = maxHeight;
				width = (int)Math.Round(height * ratio);
			}
			video.Control.Size = new Size(width, Math.Max(height, 1));
		}
	}
}
