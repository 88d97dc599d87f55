/*
 * The public timeline control: the camera-name column beside the TLArea (time scale, one row per
 * line, vertical scrollbar). The program adds lines (one per camera, each with its recording
 * tracks), hands in the playback controller, and drives playback, zoom and selection through it;
 * the area's seek, step and mouse events come back out as the panel's own.
 */
using System;
using System.Windows.Forms;

using PhotonFlowLib;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	public class TimelinePanel : UserControl
	{
		public delegate void SeekPerformedEvent(Time64 Seek);
		public delegate void StepPerformedEvent();
		public delegate void SelectionChangedEvent(DateTime startTimeUTC, DateTime endTimeUTC);

		public event SeekPerformedEvent SeekPerformed;
		public event StepPerformedEvent StepPerformed;
		public event StepPerformedEvent SteppingStarted;
		public event SelectionChangedEvent SelectionChanged;

		private TLAppearance m_appearance;
		private TLLineCollection m_lines;
		private TLArea m_area;
		private TLCameraArea m_cameraArea;
		private IPlaybackController m_playbackController;

		public TimelinePanel()
		{
			m_appearance = new TLAppearance();
			m_lines = new TLLineCollection();
			m_area = new TLArea(m_lines, m_appearance);
			m_area.Dock = DockStyle.Fill;
			m_cameraArea = new TLCameraArea(m_area, m_appearance);
			m_cameraArea.Dock = DockStyle.Left;
			m_area.CameraArea = m_cameraArea;
			Controls.Add(m_area);
			Controls.Add(m_cameraArea);

			m_area.SeekPerformed += m_area_SeekPerformed;
			m_area.StepPerformed += m_area_StepPerformed;
			m_area.SteppingStarted += m_area_SteppingStarted;
			m_area.SelectionChanged += m_area_SelectionChanged;
			m_area.MouseDown += m_area_MouseDown;
			m_area.MouseUp += m_area_MouseUp;
			TLDatabaseReader.PlaybackControlRequested += TLDatabaseReader_PlaybackControlRequested;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				TLDatabaseReader.PlaybackControlRequested -= TLDatabaseReader_PlaybackControlRequested;
				m_lines.Clear();
			}
			base.Dispose(disposing);
		}

		/// <summary>One line per camera; adding or removing a line adds or removes its row.</summary>
		public TLLineCollection Lines
		{
			get { return m_lines; }
		}

		/// <summary>The line shown in bold; a left click on a row selects its line.</summary>
		public ILine SelectedLine
		{
			get { return m_cameraArea.SelectedLine; }
			set { m_cameraArea.SelectedLine = value as TLLine; }
		}

		/// <summary>The visible time range.</summary>
		public ITimeInterval Zoom
		{
			get { return new TimeInterval64(m_area.Range.begin, m_area.Range.end); }
			set
			{
				m_area.TimelineScale.Range = new TimeInterval(value.Start.UTC, value.End.UTC);
				m_area.Invalidate();
			}
		}

		/// <summary>The selected range; an empty range (start equal to end) clears it.</summary>
		public ITimeInterval SelectedTimeRange
		{
			get { return new TimeInterval64(m_area.SelectionStart, m_area.SelectionEnd); }
			set
			{
				m_area.SelectionStart = value.Start.UTC;
				m_area.SelectionEnd = value.End.UTC;
			}
		}

		public bool EnableSelection
		{
			get { return m_appearance.SelectionEnabled; }
			set { m_appearance.SelectionEnabled = value; }
		}

		/// <summary>The controller that plays, steps and seeks; its playback time moves the
		/// position line. Tracks added after it is set also follow it.</summary>
		public IPlaybackController PlaybackControler
		{
			get { return m_playbackController; }
			set
			{
				m_playbackController = value;
				TLHopSearch.PlaybackController = value;
				m_area.PlaybackController = value;
			}
		}

		/// <summary>Seeks and jumps skip past anything but these mark types; MarkTypes.No turns it off.</summary>
		public MarkTypes HopFilter
		{
			get { return m_area.HopFilter; }
			set { m_area.HopFilter = value; }
		}

		public void Play(int speed)
		{
			m_area.Play(speed);
		}

		public void Step(int steps)
		{
			m_area.Step(steps);
		}

		public void Seek(DateTime timeUtc)
		{
			m_area.Seek(timeUtc);
		}

		public void SeekNextMark(MarkTypes mark)
		{
			m_area.SeekNextMark(mark);
		}

		public void SeekPreviousMark(MarkTypes mark)
		{
			m_area.SeekPreviousMark(mark);
		}

		/// <summary>Searches the selected range of every line for events of the given types; they
		/// appear as marks of the lines.</summary>
		public void SearchStart(MarkTypes type)
		{
			m_area.SearchStart(type, true);
		}

		public void SearchStop()
		{
			m_area.SearchStop();
		}

		private IPlaybackController TLDatabaseReader_PlaybackControlRequested()
		{
			return m_playbackController;
		}

		private void m_area_SeekPerformed(Time64 seek)
		{
			if (SeekPerformed != null)
				SeekPerformed(seek);
		}

		private void m_area_StepPerformed()
		{
			if (StepPerformed != null)
				StepPerformed();
		}

		private void m_area_SteppingStarted()
		{
			if (SteppingStarted != null)
				SteppingStarted();
		}

		private void m_area_SelectionChanged(DateTime startTimeUTC, DateTime endTimeUTC)
		{
			if (SelectionChanged != null)
				SelectionChanged(startTimeUTC, endTimeUTC);
		}

		private void m_area_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				ILineCollection hovered = m_area.HoveredLine;
				if (hovered.Count > 0)
					SelectedLine = hovered[0];
			}
			OnMouseDown(e);
		}

		private void m_area_MouseUp(object sender, MouseEventArgs e)
		{
			OnMouseUp(e);
		}
	}
}
