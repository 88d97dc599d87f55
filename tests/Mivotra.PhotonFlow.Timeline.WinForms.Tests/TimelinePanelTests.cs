// The timeline control in a form (run under xvfb-run), driven as the program's TimeLineControl
// drives it: lines with PhotonFlow tracks, Zoom, SelectedTimeRange, PlaybackControler, Seek, Step.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Mivotra.PhotonFlow.Timeline.WinForms;
using PhotonFlowLib;
using Xunit;

public class TimelinePanelTests
{
	static readonly DateTime T0 = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
	static readonly Color Recording = Color.FromArgb(0, 153, 204), Motion = Color.FromArgb(255, 204, 0), Background = Color.FromArgb(236, 236, 236);
	const int ScaleHeight = 28, NameColumn = 150;

	// One message-loop thread for all tests, as the program has one UI thread.
	static readonly BlockingCollection<Action> s_queue = new BlockingCollection<Action>();
	static TimelinePanelTests()
	{
		var thread = new Thread(() =>
		{
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			foreach (Action action in s_queue.GetConsumingEnumerable())
				action();
		});
		thread.IsBackground = true;
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
	}

	/// <summary>Runs body on the UI thread with a shown 800x160 form holding the panel, over a
	/// database with track 1: recording 10:00-10:20, motion 10:05-10:07.</summary>
	static void Run(Action<TimelinePanel, MediaDatabaseClass> body)
	{
		Exception error = null;
		var done = new ManualResetEventSlim();
		s_queue.Add(() =>
		{
			try
			{
				var db = new MediaDatabaseClass();
				db.AddRecording(1, EventTypeEnum.eteVideoRecorded, T0, T0.AddMinutes(20));
				db.AddRecording(1, EventTypeEnum.eteMotion, T0.AddMinutes(5), T0.AddMinutes(7));
				using (var form = new Form { ClientSize = new Size(800, 160) })
				using (var panel = new TimelinePanel { Dock = DockStyle.Fill })
				{
					form.Controls.Add(panel);
					panel.HopFilter = MarkTypes.No;
					panel.Zoom = new TimeInterval64(T0.AddMinutes(-30), T0.AddMinutes(30));
					form.Show();
					body(panel, db);
					form.Close();
				}
			}
			catch (Exception e) { error = e; }
			finally { done.Set(); }
		});
		Assert.True(done.Wait(60000), "UI thread timed out");
		if (error != null)
			ExceptionDispatchInfo.Capture(error).Throw();
	}

	static TLLine AddLine(TimelinePanel panel, MediaDatabaseClass db, int track)
	{
		var tracks = new TLTrackCollection();
		tracks.Add(new TLTrack(db, track));
		var line = new TLLine("Camera " + track, tracks);
		panel.Lines.Add(line);
		return line;
	}

	static void PumpUntil(Func<bool> condition, int timeoutMs = 5000)
	{
		DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
		while (!condition() && DateTime.Now < end)
		{
			Application.DoEvents();
			Thread.Sleep(5);
		}
		Assert.True(condition(), "condition not reached");
	}

	/// <summary>The stand-in answers a search at the next turns of the message loop.</summary>
	static void Pump(int ms = 500) => Assert.Throws<Xunit.Sdk.TrueException>(() => PumpUntil(() => false, ms));

	static Control Area(TimelinePanel panel) => panel.Controls[0];
	static Control Scale(TimelinePanel panel) => Area(panel).Controls[1];

	static Color Pixel(TimelinePanel panel, int x, int y)
	{
		Control area = Area(panel);
		using (var bmp = new Bitmap(area.Width, area.Height))
		{
			area.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
			return Color.FromArgb(bmp.GetPixel(x, y).ToArgb() | unchecked((int)0xFF000000));
		}
	}

	/// <summary>x of a time in the area for the visible range begin .. begin + minutes.</summary>
	static int X(TimelinePanel panel, DateTime t, DateTime begin, double minutes)
		=> (int)Math.Floor((t - begin).TotalMinutes * Area(panel).Width / minutes);

	static void Mouse(Control control, string method, MouseButtons button, int x, int y, int delta = 0)
	{
		MethodInfo m = typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic);
		m.Invoke(control, new object[] { method == "OnMouseWheel" ? new HandledMouseEventArgs(button, 0, x, y, delta) : new MouseEventArgs(button, 1, x, y, delta) });
	}

	static DateTime PlaybackTime(PlaybackControllerClass pc) => pc.GetCurrentDisplayTime().UTC;

	[Fact]
	public void Recordings_and_events_from_the_search_are_drawn_at_the_scale_x()
	{
		Run((panel, db) =>
		{
			AddLine(panel, db, 1);
			DateTime begin = T0.AddMinutes(-30);
			int rowBand = ScaleHeight + 6, rowLower = ScaleHeight + 17;
			PumpUntil(() => Pixel(panel, X(panel, T0.AddMinutes(10), begin, 60), rowBand) == Recording);

			Assert.Equal(NameColumn, Area(panel).Left);
			Assert.Equal(Recording, Pixel(panel, X(panel, T0, begin, 60) + 1, rowBand));
			Assert.Equal(Background, Pixel(panel, X(panel, T0, begin, 60) - 2, rowBand));
			Assert.Equal(Background, Pixel(panel, X(panel, T0.AddMinutes(20), begin, 60) + 2, rowBand));
			PumpUntil(() => Pixel(panel, X(panel, T0.AddMinutes(6), begin, 60), rowLower) == Motion);
			Assert.Equal(Recording, Pixel(panel, X(panel, T0.AddMinutes(4), begin, 60), rowLower));
		});
	}

	[Fact]
	public void Zoom_and_scroll_change_the_visible_range()
	{
		Run((panel, db) =>
		{
			AddLine(panel, db, 1);
			Assert.Equal(T0.AddMinutes(-30), panel.Zoom.Start.UTC);
			Assert.Equal(T0.AddMinutes(30), panel.Zoom.End.UTC);

			// Dragging the scale 65 px to the right (a tenth of the width) shows 6 minutes earlier.
			Control scale = Scale(panel);
			int dx = Area(panel).Width / 10;
			Mouse(scale, "OnMouseDown", MouseButtons.Left, 300, 10);
			Mouse(scale, "OnMouseMove", MouseButtons.Left, 300 + dx, 10);
			Mouse(scale, "OnMouseUp", MouseButtons.Left, 300 + dx, 10);
			DateTime begin = T0.AddMinutes(-36);
			Assert.Equal(begin, panel.Zoom.Start.UTC);
			PumpUntil(() => Pixel(panel, X(panel, T0, begin, 60) + 1, ScaleHeight + 6) == Recording);
			Assert.Equal(Background, Pixel(panel, X(panel, T0, begin, 60) - 2, ScaleHeight + 6));

			// One wheel notch forward in the middle halves the range around the time there.
			Mouse(scale, "OnMouseWheel", MouseButtons.None, Area(panel).Width / 2, 10, 120);
			Assert.Equal(TimeSpan.FromMinutes(30), panel.Zoom.End.UTC - panel.Zoom.Start.UTC);
			Assert.Equal(T0.AddMinutes(-21), panel.Zoom.Start.UTC);
		});
	}

	[Fact]
	public void Selecting_a_range_then_seeking_and_stepping_move_the_playback_time()
	{
		Run((panel, db) =>
		{
			var pc = new PlaybackControllerClass();
			panel.PlaybackControler = pc;
			AddLine(panel, db, 1);
			DateTime[] selection = null;
			Time64 seeked = null;
			bool steppingStarted = false, stepPerformed = false;
			panel.SelectionChanged += (s, e) => selection = new[] { s, e };
			panel.SeekPerformed += t => seeked = t;
			panel.SteppingStarted += () => steppingStarted = true;
			panel.StepPerformed += () => stepPerformed = true;

			panel.SelectedTimeRange = new TimeInterval64(T0.AddMinutes(8), T0.AddMinutes(2));
			Assert.Equal(new[] { T0.AddMinutes(2), T0.AddMinutes(8) }, selection);

			panel.Seek(T0.AddMinutes(2).AddMilliseconds(750));
			Assert.Equal(T0.AddMinutes(2), PlaybackTime(pc)); // a range over 5 minutes seeks whole seconds
			Assert.Equal(T0.AddMinutes(2), seeked.UTC);

			// A click on the rows seeks to the time under the pointer (presses within 100 ms of
			// the previous one, or of the start, do not seek).
			Pump(150);
			int x = X(panel, T0.AddMinutes(15), T0.AddMinutes(-30), 60);
			DateTime clicked = T0.AddMinutes(-30).AddTicks((long)(x * TimeSpan.FromMinutes(60).Ticks / (double)Area(panel).Width));
			Mouse(Area(panel), "OnMouseDown", MouseButtons.Left, x, ScaleHeight + 10);
			Mouse(Area(panel), "OnMouseUp", MouseButtons.Left, x, ScaleHeight + 10);
			Assert.Equal(clicked.AddTicks(-(clicked.Ticks % TimeSpan.TicksPerSecond)), PlaybackTime(pc));

			panel.Step(1);
			Assert.True(steppingStarted);
			Assert.Equal(clicked.AddTicks(-(clicked.Ticks % TimeSpan.TicksPerSecond)).AddMilliseconds(40), PlaybackTime(pc));
			PumpUntil(() => stepPerformed);
		});
	}

	[Fact]
	public void Jumping_to_the_next_mark_lands_on_its_start()
	{
		Run((panel, db) =>
		{
			var pc = new PlaybackControllerClass();
			panel.PlaybackControler = pc;
			AddLine(panel, db, 1);
			PumpUntil(() => Pixel(panel, X(panel, T0.AddMinutes(6), T0.AddMinutes(-30), 60), ScaleHeight + 17) == Motion);

			panel.Seek(T0.AddMinutes(-10)); // the hop search fills its buffer around the new position
			Pump(2100); // a jump within 2 s of the last one (or of the start) continues from that one
			panel.SeekNextMark(MarkTypes.MotionRecording);
			Assert.Equal(T0.AddMinutes(5), PlaybackTime(pc));
		});
	}

	[Fact]
	public void Hopping_over_recordings_moves_a_seek_in_a_gap_to_the_next_recording()
	{
		Run((panel, db) =>
		{
			db.AddRecording(1, EventTypeEnum.eteVideoRecorded, T0.AddMinutes(-60), T0.AddMinutes(-30));
			var pc = new PlaybackControllerClass();
			panel.PlaybackControler = pc;
			AddLine(panel, db, 1);
			Pump(); // the recording search reads the exact recording periods

			panel.HopFilter = MarkTypes.NormalRecording;
			panel.Seek(T0.AddMinutes(-15));
			Assert.Equal(T0.AddSeconds(1), PlaybackTime(pc));
			panel.Seek(T0.AddMinutes(5)); // inside a recording: no hop
			Assert.Equal(T0.AddMinutes(5), PlaybackTime(pc));
		});
	}

	[Fact]
	public void Hopping_over_recordings_also_looks_at_later_tracks_of_a_line()
	{
		Run((panel, db) =>
		{
			var pc = new PlaybackControllerClass();
			panel.PlaybackControler = pc;
			var tracks = new TLTrackCollection();
			tracks.Add(new TLTrack(db, 2)); // no recordings on this track
			tracks.Add(new TLTrack(db, 1));
			panel.Lines.Add(new TLLine("Camera 1", tracks));
			Pump(); // the recording search reads the exact recording periods

			panel.HopFilter = MarkTypes.NormalRecording;
			panel.Seek(T0.AddMinutes(-15));
			Assert.Equal(T0.AddSeconds(1), PlaybackTime(pc));
		});
	}

	[Fact]
	public void Removing_lines_shrinks_the_scroll_range_and_an_empty_area_still_paints()
	{
		Run((panel, db) =>
		{
			TLLine first = AddLine(panel, db, 1), second = AddLine(panel, db, 2), third = AddLine(panel, db, 3);
			panel.Lines.Remove(second);
			panel.Lines.Remove(third);
			Assert.Equal(0, Area(panel).Controls.OfType<VScrollBar>().Single().Maximum); // one row left: nothing to scroll to

			panel.Lines.Remove(first);
			Pixel(panel, 10, ScaleHeight + 6); // paints with no row
			AddLine(panel, db, 1);
			DateTime begin = T0.AddMinutes(-30);
			PumpUntil(() => Pixel(panel, X(panel, T0.AddMinutes(10), begin, 60), ScaleHeight + 6) == Recording);
		});
	}
}
