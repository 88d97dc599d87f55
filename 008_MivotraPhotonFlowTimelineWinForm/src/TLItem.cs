/*
 * One timeline row: the lines it shows (one, or all of them when the area is collapsed), its
 * height and the y at which TLArea last painted it. Painting asks each track's database reader
 * for a new timeline search whenever the visible range left the reader's searched window, then
 * draws the recordings and events the reader found, the line's own marks and the bookmarks of the
 * hop buffer at the x positions of the scale. The row also runs the event search of a selection
 * on all its tracks and reports its progress.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	internal class TLItem
	{
		public TLLineCollection lines;
		public int m_height = 24;
		public int m_top = 0;
		private TLArea m_area;

		public TLItem(TLLineCollection lines, TLArea area)
		{
			this.lines = lines;
			m_area = area;
		}

		public ILine FirstLine
		{
			get { return lines.Count > 0 ? lines[0] : null; }
		}

		/// <summary>Mean progress of the event searches of all tracks; 100 when there are none.</summary>
		public int Progress
		{
			get
			{
				int sum = 0, count = 0;
				foreach (TLDatabaseReader reader in Readers())
				{
					sum += reader.Progress;
					count++;
				}
				return count == 0 ? 100 : sum / count;
			}
		}

		public void SearchStart(MarkTypes type)
		{
			TimeInterval range = new TimeInterval(m_area.SelectionStart, m_area.SelectionEnd);
			foreach (TLDatabaseReader reader in Readers())
				reader.StartEventSearch(type, range);
		}

		public void SearchStop()
		{
			foreach (TLDatabaseReader reader in Readers())
				reader.stopEventSearch();
		}

		public void Paint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			TLAppearanceProvider p = m_area.TLAppearanceProvider;
			int width = m_area.Width;
			g.FillRectangle(p.BackgroundBrush, 0, m_top, width, m_height);

			// Bands: recordings fill the row, events its lower half, audio and protected marks thin
			// strips at the top and bottom.
			int bandTop = m_top + 3, bandHeight = m_height - 6;
			int lowerTop = m_top + m_height / 2, lowerHeight = m_height / 2 - 3;
			TimeInterval range = m_area.Range;
			foreach (TLDatabaseReader reader in Readers())
			{
				if (!reader.rangeIncluded(range))
					reader.StartTLSearch(range, range, Math.Max(1, width));
				DrawMarks(g, reader.MarksVideoRecorded, p.MarkBrushNormalRecording, bandTop, bandHeight);
				DrawMarks(g, reader.MarksMotion, p.MarkBrushMotionRecording, lowerTop, lowerHeight);
				DrawMarks(g, reader.MarksContact, p.MarkBrushInputAlarmRecording, lowerTop, lowerHeight);
				DrawMarks(g, reader.MarksRelay, p.MarkBrushInputAlarmRecording, lowerTop, lowerHeight);
				DrawMarks(g, reader.MarksVideoLoss, p.MarkBrushVideoLossRecording, lowerTop, lowerHeight);
				DrawMarks(g, reader.MarksVideoSignal, p.MarkBrushVideoLossRecording, lowerTop, lowerHeight);
				DrawMarks(g, reader.MarksAudioRecorded, p.MarkBrushAudio, bandTop, 3);
				DrawMarks(g, reader.MarksProtected, p.MarkBrushProtected, m_top + m_height - 6, 3);
				TLMarkCollection hopBuffer = reader.HopBuffer;
				if (hopBuffer != null)
				{
					for (int i = 0; i < hopBuffer.Count; i++)
						if (hopBuffer[i].Type == MarkTypes.Bookmark)
							DrawMark(g, hopBuffer[i], p.MarkBrushBookmark, m_top, m_height, true);
				}
			}
			for (int l = 0; l < lines.Count; l++)
			{
				IMarkCollection marks = lines[l].Marks;
				for (int i = 0; i < marks.Count; i++)
				{
					IMark mark = marks[i];
					Brush brush = p.MarkBrush(mark.Type);
					if (brush == null)
						continue;
					if (mark.Type == MarkTypes.Bookmark)
						DrawMark(g, mark, brush, m_top, m_height, true);
					else
						DrawMark(g, mark, brush, lowerTop, lowerHeight, false);
				}
			}
			g.DrawLine(p.SeparatorPen, 0, m_top + m_height - 1, width, m_top + m_height - 1);
		}

		private void DrawMarks(Graphics g, TLMarkCollection marks, Brush brush, int y, int h)
		{
			for (int i = 0; i < marks.Count; i++)
				DrawMark(g, marks[i], brush, y, h, false);
		}

		/// <summary>Draws the visible part of a mark; a point mark (bookmark) as a 2-pixel line.</summary>
		private void DrawMark(Graphics g, IMark mark, Brush brush, int y, int h, bool point)
		{
			int x1 = m_area.toX(mark.TimeInterval.Start.UTC);
			int x2 = point ? x1 + 2 : m_area.toX(mark.TimeInterval.End.UTC);
			if (x2 < 0 || x1 > m_area.Width)
				return;
			x1 = Math.Max(x1, 0);
			x2 = Math.Min(x2, m_area.Width);
			g.FillRectangle(brush, x1, y, Math.Max(1, x2 - x1), h);
		}

		private System.Collections.Generic.IEnumerable<TLDatabaseReader> Readers()
		{
			for (int l = 0; l < lines.Count; l++)
			{
				ITLTrackCollection tracks = lines[l].Tracks;
				for (int t = 0; t < tracks.Count; t++)
				{
					TLTrack track = tracks[t] as TLTrack;
					if (track != null && track.DatabaseReader != null)
						yield return track.DatabaseReader;
				}
			}
		}

		/// <summary>The row holds nothing of its own to release: its lines belong to the panel's
		/// line collection, their tracks to the lines.</summary>
		public void Dispose()
		{
		}
	}
}
