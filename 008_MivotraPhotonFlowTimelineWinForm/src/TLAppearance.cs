/*
 * Appearance settings shared by the timeline's areas: whether ranges can be selected and which
 * mark types the timeline search shows. Each change raises AppearanceChanged, after which every
 * area rebuilds its TLAppearanceProvider. GetImage loads the control's images by resource name.
 */
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	public class TLAppearance
	{
		public delegate void AppearanceChangedEvent(TLAppearance appearance);
		public event AppearanceChangedEvent AppearanceChanged;

		private bool m_selectionEnabled = true;
		private MarkTypes m_timelineSearchFilter = (MarkTypes)0x1FF & ~MarkTypes.Selection;

		public bool SelectionEnabled
		{
			get { return m_selectionEnabled; }
			set { m_selectionEnabled = value; OnAppearanceChanged(); }
		}

		public MarkTypes TimelineSearchFilter
		{
			get { return m_timelineSearchFilter; }
			set { m_timelineSearchFilter = value; OnAppearanceChanged(); }
		}

		private void OnAppearanceChanged()
		{
			if (AppearanceChanged != null)
				AppearanceChanged(this);
		}

		/// <summary>
		/// Loads an image embedded in this assembly. A missing name gives a blank 16 by 16 placeholder.
		/// </summary>
		public static Image GetImage(string resourceName)
		{
			if (string.IsNullOrEmpty(resourceName))
				return null;
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
			if (stream == null)
				return new Bitmap(16, 16);
			return Image.FromStream(stream);
		}
	}
}
