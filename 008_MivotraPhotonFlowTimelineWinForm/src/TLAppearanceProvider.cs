/*
 * Brushes and fonts that the timeline areas paint with, rebuilt from a TLAppearance by
 * UpdateApperance.
 */
using System.Drawing;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	/// <summary>
	/// Creates every brush, pen and font once with the provider and keeps them for its lifetime.
	/// Only the search filter follows TLAppearance, and MarkBrush picks the band colour that TLItem
	/// uses when it paints a line's marks.
	/// </summary>
	internal class TLAppearanceProvider
	{
		public Brush BackgroundBrush = new SolidBrush(Color.FromArgb(236, 236, 236));
		public Pen SeparatorPen = new Pen(Color.FromArgb(200, 200, 200));
		public Brush HarilineBrush = new SolidBrush(Color.Red);
		/// <summary>
		/// Alpha 80 of 255 makes selection and progress translucent, so the marks under them stay
		/// visible.
		/// </summary>
		public Brush MarkBrushSelection = new SolidBrush(Color.FromArgb(80, 51, 153, 255));
		public Brush ProgressBrush = new SolidBrush(Color.FromArgb(80, 128, 128, 128));
		public Brush MarkBrushNormalRecording = new SolidBrush(Color.FromArgb(0, 153, 204));
		public Brush MarkBrushMotionRecording = new SolidBrush(Color.FromArgb(255, 204, 0));
		public Brush MarkBrushInputAlarmRecording = new SolidBrush(Color.FromArgb(230, 60, 60));
		public Brush MarkBrushVideoLossRecording = new SolidBrush(Color.FromArgb(128, 128, 128));
		public Brush MarkBrushAudio = new SolidBrush(Color.FromArgb(0, 170, 90));
		public Brush MarkBrushBookmark = new SolidBrush(Color.FromArgb(140, 60, 200));
		public Brush MarkBrushProtected = new SolidBrush(Color.FromArgb(40, 40, 40));
		public Brush CameraAreaTextBrush = new SolidBrush(Color.Black);
		public Font CameraAreaTextFont = new Font(FontFamily.GenericSansSerif, 8.25f);
		public Font CameraAreaTextFontBold = new Font(FontFamily.GenericSansSerif, 8.25f, FontStyle.Bold);
		/// <summary>
		/// Selects no type until UpdateApperance copies in the filter of the appearance.
		/// </summary>
		public MarkTypes TimelineSearchFilter = MarkTypes.No;

		public void UpdateApperance(TLAppearance appearance)
		{
			// SelectionEnabled is not copied, and the brushes stay as created.
			TimelineSearchFilter = appearance.TimelineSearchFilter;
		}

		/// <summary>Brush of one mark type, or null for a type that is not drawn as a band.</summary>
		public Brush MarkBrush(MarkTypes type)
		{
			// Matches single values only: a combined value such as NormalRecording | Audio, and
			// also Selection, NoRecording or No, gives null, and TLItem then skips that mark.
			switch (type)
			{
				case MarkTypes.NormalRecording: return MarkBrushNormalRecording;
				case MarkTypes.MotionRecording: return MarkBrushMotionRecording;
				case MarkTypes.InputAlarmRecording: return MarkBrushInputAlarmRecording;
				case MarkTypes.VideoLossRecording: return MarkBrushVideoLossRecording;
				case MarkTypes.Audio: return MarkBrushAudio;
				case MarkTypes.Bookmark: return MarkBrushBookmark;
				case MarkTypes.Protected: return MarkBrushProtected;
				default: return null;
			}
		}
	}
}
