/*
 * A search dialog that lets an operator pick a date/time range and an event type, then searches
 * one track of a media database and lists the matches. The track is set through
 * ConfigureSearchTrack before searching. The Search button checks the input, cancels any earlier
 * search and starts a new one, then waits on a TaskCompletionSource. Session callbacks collect
 * results under a lock and, once progress reaches 100, pass completion to the UI thread, which
 * fills the list. Closing by the user only hides the dialog, so it can be reused; the Close method
 * closes it for real.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using PhotonFlowLib;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Label = System.Windows.Forms.Label;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public partial class SearchTimelineDialog : Form
	{
		#region Constructor

		/// <summary>
		/// Builds the whole layout in code: a three-column grid with label, date and time columns,
		/// three fixed input rows, a results row that takes the remaining height and a bottom row
		/// for the button.
		/// </summary>
		public SearchTimelineDialog()
		{
			Text = tr( "Search timeline" );
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.Manual;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new System.Drawing.Size( WinUtil.REM( 39 ), WinUtil.REM( 30 ) );
			BackColor = ColorScheme.DialogBackgroundColor;

			var panel = new TableLayoutPanel();
			panel.ColumnCount = 3;
			panel.RowCount = 5;
			panel.Dock = DockStyle.Fill;
			panel.Padding = new Padding( 20 );
			panel.ColumnStyles.Add( new ColumnStyle( SizeType.Absolute, 70 ) );
			panel.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 55 ) );
			panel.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 45 ) );
			panel.RowStyles.Add( new RowStyle( SizeType.Absolute, 28 ) );
			panel.RowStyles.Add( new RowStyle( SizeType.Absolute, 28 ) );
			panel.RowStyles.Add( new RowStyle( SizeType.Absolute, 28 ) );
			panel.RowStyles.Add( new RowStyle( SizeType.Percent, 100 ) );
			panel.RowStyles.Add( new RowStyle( SizeType.Absolute, 32 ) );

			var fromLabel = new Label();
			fromLabel.AutoSize = true;
			fromLabel.Anchor = AnchorStyles.Left;
			fromLabel.Text = tr( "From" ) + ":";

			var toLabel = new Label();
			toLabel.AutoSize = true;
			toLabel.Anchor = AnchorStyles.Left;
			toLabel.Text = tr( "To" ) + ":";

			var typeLabel = new Label();
			typeLabel.AutoSize = true;
			typeLabel.Anchor = AnchorStyles.Left;
			typeLabel.Text = tr( "Type" ) + ":";

			m_fromDatePicker = new DateTimePicker();
			m_fromDatePicker.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			m_fromDatePicker.Format = DateTimePickerFormat.Short;
			// Only the date part is read later by CombineDateAndTime, so this picks the date of
			// one hour ago. At 00:30 the From date becomes the previous day; at 10:15 it stays
			// today.
			m_fromDatePicker.Value = DateTime.Now.AddHours( -1 ).Date + DateTime.Now.AddHours( -1 ).TimeOfDay;

			m_fromTimePicker = new DateTimePicker();
			m_fromTimePicker.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			m_fromTimePicker.Format = DateTimePickerFormat.Time;
			m_fromTimePicker.ShowUpDown = true;
			// Together with the date above, From starts one hour before now.
			m_fromTimePicker.Value = m_fromDatePicker.Value;

			m_toDatePicker = new DateTimePicker();
			m_toDatePicker.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			m_toDatePicker.Format = DateTimePickerFormat.Short;
			m_toDatePicker.Value = DateTime.Now;

			m_toTimePicker = new DateTimePicker();
			m_toTimePicker.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			m_toTimePicker.Format = DateTimePickerFormat.Time;
			m_toTimePicker.ShowUpDown = true;
			m_toTimePicker.Value = DateTime.Now;

			m_eventTypeComboBox = new ComboBox();
			m_eventTypeComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			m_eventTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			m_eventTypeComboBox.Items.Add( new SearchTypeItem( EventTypeEnum.EventTypeMotion, tr( "Any motion" ) ) );
			m_eventTypeComboBox.Items.Add( new SearchTypeItem( EventTypeEnum.EventTypeAlarmRecord, tr( "Alarm recording" ) ) );
			m_eventTypeComboBox.Items.Add( new SearchTypeItem( EventTypeEnum.EventTypeVideoRecord, tr( "Video recorded" ) ) );
			m_eventTypeComboBox.Items.Add( new SearchTypeItem( EventTypeEnum.EventTypeMotionRecord, tr( "Motion recording" ) ) );
			m_eventTypeComboBox.Items.Add( new SearchTypeItem( EventTypeEnum.EventTypeMotionTrigger, tr( "Motion trigger" ) ) );
			// Selecting the first item means SelectedItem is normally a SearchTypeItem when
			// searching starts.
			m_eventTypeComboBox.SelectedIndex = 0;

			m_searchResults = new ListBox();
			m_searchResults.Name = "SearchResults";
			m_searchResults.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_searchResults.FormattingEnabled = true;
			m_searchResults.IntegralHeight = false;
			// Selecting a result reports it through Click rather than SelectedIndexChanged, so
			// clicking an already selected entry reports it again.
			m_searchResults.Click += SearchResults_Click;

			m_searchButton = new Design.GalvoBex.Button();
			m_searchButton.Anchor = AnchorStyles.Right;
			m_searchButton.AutoSize = true;
			m_searchButton.Text = tr( "Search" );
			m_searchButton.UseVisualStyleBackColor = true;
			m_searchButton.Click += SearchButton_Click;

			panel.Controls.Add( fromLabel, 0, 0 );
			panel.Controls.Add( m_fromDatePicker, 1, 0 );
			panel.Controls.Add( m_fromTimePicker, 2, 0 );
			panel.Controls.Add( toLabel, 0, 1 );
			panel.Controls.Add( m_toDatePicker, 1, 1 );
			panel.Controls.Add( m_toTimePicker, 2, 1 );
			panel.Controls.Add( typeLabel, 0, 2 );
			panel.Controls.Add( m_eventTypeComboBox, 1, 2 );
			panel.SetColumnSpan( m_eventTypeComboBox, 2 );
			panel.Controls.Add( m_searchResults, 1, 3 );
			panel.SetColumnSpan( m_searchResults, 2 );
			panel.Controls.Add( m_searchButton, 2, 4 );
			Controls.Add( panel );
			// Enter in the dialog triggers a search.
			AcceptButton = m_searchButton;
		}

		#endregion

		#region Public interface

		/// <summary>
		/// Read from the pickers each time, so it always reflects the current selection.
		/// </summary>
		public DateTime From { get { return CombineDateAndTime( m_fromDatePicker, m_fromTimePicker ); } }

		public DateTime To { get { return CombineDateAndTime( m_toDatePicker, m_toTimePicker ); } }

		/// <summary>
		/// Raised with the UTC start and end of a clicked result.
		/// </summary>
		public event Action<DateTime, DateTime> SearchResultSelected;

		/// <summary>
		/// Must be called before a search; until then m_trackIndex stays -1 and the Search button
		/// shows a warning instead of searching.
		/// </summary>
		public void ConfigureSearchTrack( IMediaDatabase mediaDatabase, int trackIndex )
		{
			m_mediaDatabase = mediaDatabase;
			m_trackIndex = trackIndex;
		}

		/// <summary>
		/// Hides Form.Close so that OnFormClosing lets this close go through instead of turning it
		/// into a hide.
		/// </summary>
		public new void Close()
		{
			m_allowClose = true;
			base.Close();
		}

		#endregion

		#region Private helpers

		private static string tr( string text ) { return Translator.Translate( "SearchTimelineDialog", text ); }

		/// <summary>
		/// Position is set on load because StartPosition is Manual.
		/// </summary>
		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );
			SetInitialLocation();
		}

		protected override void OnFormClosing( FormClosingEventArgs e )
		{
			// Closes started by the user are cancelled and the dialog is only hidden, keeping its
			// state. Application exit, Windows shutdown and Task Manager are let through so they
			// cannot be blocked.
			if( !m_allowClose && e.CloseReason != CloseReason.ApplicationExitCall && e.CloseReason != CloseReason.WindowsShutDown && e.CloseReason != CloseReason.TaskManagerClosing )
			{
				e.Cancel = true;
				CancelCurrentSearch();
				Hide();
				return;
			}

			CancelCurrentSearch();
			base.OnFormClosing( e );
		}

		/// <summary>
		/// Checks run in order: time range, configured track, selected type. Each failure shows a
		/// warning or returns without touching the current results.
		/// </summary>
		private async void SearchButton_Click( object sender, EventArgs e )
		{
			DateTime from = From;
			DateTime to = To;
			var selectedType = m_eventTypeComboBox.SelectedItem as SearchTypeItem;

			if( from > to )
			{
				TopMostMessageBox.Show(
					tr( "'From' must be earlier than or equal to 'To'." ),
					tr( "Invalid time range" ), MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}

			if( m_mediaDatabase == null || m_trackIndex < 0 )
			{
				TopMostMessageBox.Show(
					tr( "No recording track is available for timeline search." ),
					tr( "Search timeline" ), MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}

			if( selectedType == null )
				return;

			// Any running search is cancelled first, so its awaiting handler ends through the
			// TaskCanceledException branch and its late callbacks no longer match m_searchSession.
			CancelCurrentSearch();

			lock( m_resultItemsLock )
				m_resultItems.Clear();
			m_searchResults.Items.Clear();
			m_searchResults.Items.Add( tr( "Searching..." ) );
			m_searchButton.Enabled = false;
			UseWaitCursor = true;

			var completionSource = new System.Threading.Tasks.TaskCompletionSource<bool>();
			// Stored so that CompleteCurrentSearch or CancelCurrentSearch can end the await below.
			m_searchCompletionSource = completionSource;

			try
			{
				StartSearch( from, to, selectedType );
				await completionSource.Task;
			}
			catch( System.Threading.Tasks.TaskCanceledException )
			{
			}
			catch( Exception ex )
			{
				// On failure the session is cleaned up and the "Searching..." entry is removed
				// before the error is shown.
				CancelCurrentSearch();
				m_searchResults.Items.Clear();
				TopMostMessageBox.Show(
					tr( "Timeline search failed." ) + Environment.NewLine + ex.Message,
					tr( "Search timeline" ), MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
			finally
			{
				UseWaitCursor = false;
				m_searchButton.Enabled = true;
			}
		}

		private void SearchResults_Click( object sender, EventArgs e )
		{
			var item = m_searchResults.SelectedItem as SearchResultItem;
			if( item == null )
				return;

			// Copied to a local so that a handler removed between the null check and the call
			// cannot cause a null call.
			var selectedHandler = SearchResultSelected;
			if( selectedHandler != null )
				selectedHandler( item.StartTimeUtc, item.EndTimeUtc );
		}

		private void SearchSession_ResultAvailable(
			SearchTypeEnum type, ISearchResult result, ISearchSession searchSession )
		{
			// Events from an older or replaced session are ignored. Results are only buffered
			// here, under the lock, because this may run off the UI thread; the list is filled on
			// completion.
			if( !ReferenceEquals( searchSession, m_searchSession ) || result == null )
				return;

			var item = new SearchResultItem(
				result.StartTime.UTC,
				result.EndTime.UTC,
				result.EventType );

			lock( m_resultItemsLock )
				m_resultItems.Add( item );
		}

		private void SearchSession_Progress( int progress, ISearchSession searchSession )
		{
			// Only the final progress value of the current session completes the search.
			if( !ReferenceEquals( searchSession, m_searchSession ) || progress != 100 )
				return;

			if( IsDisposed )
				return;

			// Completion touches controls and must run on the UI thread.
			if( InvokeRequired )
				BeginInvoke( new Action( CompleteCurrentSearch ) );
			else
				CompleteCurrentSearch();
		}

		private void CompleteCurrentSearch()
		{
			// The completion source is taken and cleared first, so a later CancelCurrentSearch
			// cannot cancel a search that has already completed.
			var completionSource = m_searchCompletionSource;
			m_searchCompletionSource = null;

			CleanupSearchSession( harvestResults: true );

			SearchResultItem[] resultItems;
			lock( m_resultItemsLock )
			{
				// The buffer is copied and emptied under the lock, so callbacks adding items
				// cannot change it during the copy.
				resultItems = m_resultItems.ToArray();
				m_resultItems.Clear();
			}

			// BeginUpdate and EndUpdate keep the list from redrawing once for each item added.
			m_searchResults.BeginUpdate();
			try
			{
				m_searchResults.Items.Clear();
				if( resultItems.Length == 0 )
					m_searchResults.Items.Add( tr( "No results found." ) );
				else
					m_searchResults.Items.AddRange( resultItems );
			}
			finally
			{
				m_searchResults.EndUpdate();
			}

			// Setting the result last lets the awaiting click handler restore the button and
			// cursor only after the list is filled.
			if( completionSource != null )
				completionSource.TrySetResult( true );
		}

		/// <summary>
		/// Safe to call when nothing is running: the completion source is then null and only the
		/// session cleanup runs.
		/// </summary>
		private void CancelCurrentSearch()
		{
			var completionSource = m_searchCompletionSource;
			m_searchCompletionSource = null;

			CleanupSearchSession( harvestResults: true );

			if( completionSource != null )
				completionSource.TrySetCanceled();
		}

		private void SetInitialLocation()
		{
			// Check where mouse is and show the dialog before that
			var cursorPosition = Cursor.Position;
			var currentScreen = Screen.FromPoint( cursorPosition );
			var workingArea = currentScreen.WorkingArea;

			// Places the dialog to the left of the cursor, with a gap, and above it, then keeps it
			// inside the screen's working area. With the cursor at (300, 200) and a 500x400 dialog
			// on a screen whose working area starts at 0, x and y are both negative and are
			// clamped to 0.
			int x = cursorPosition.X - this.Width - WinUtil.REM( 10 );
			int y = cursorPosition.Y - this.Height;

			if( x < workingArea.Left )
				x = workingArea.Left;
			if( y < workingArea.Top )
				y = workingArea.Top;
			// Right and bottom checks come after left and top, so on a working area smaller than
			// the dialog the right and bottom edges win.
			if( x + this.Width > workingArea.Right )
				x = workingArea.Right - this.Width;
			if( y + this.Height > workingArea.Bottom )
				y = workingArea.Bottom - this.Height;

			Location = new System.Drawing.Point( x, y );
		}

		/// <summary>
		/// Joins the date picker's date at midnight with the time picker's time of day, for example
		/// that date plus 14:05:00.
		/// </summary>
		private static DateTime CombineDateAndTime( DateTimePicker datePicker, DateTimePicker timePicker )
		{
			DateTime date = datePicker.Value.Date;
			TimeSpan time = timePicker.Value.TimeOfDay;
			return date.Add( time );
		}

		/// <summary>
		/// A combo box entry: the list shows Text through ToString, and EventType is the value
		/// searched for.
		/// </summary>
		private sealed class SearchTypeItem
		{
			public SearchTypeItem( EventTypeEnum eventType, string text )
			{
				EventType = eventType;
				Text = text;
			}

			public EventTypeEnum EventType { get; private set; }

			public string Text { get; private set; }

			public override string ToString() { return Text; }
		}

		/// <summary>
		/// Times are kept in UTC for SearchResultSelected and turned into local time only by
		/// ToString for the list text.
		/// </summary>
		private sealed class SearchResultItem
		{
			public SearchResultItem( DateTime startTimeUtc, DateTime endTimeUtc, EventTypeEnum eventType )
			{
				StartTimeUtc = startTimeUtc;
				EndTimeUtc = endTimeUtc;
				EventType = eventType;
			}

			public DateTime StartTimeUtc { get; private set; }

			public DateTime EndTimeUtc { get; private set; }

			public EventTypeEnum EventType { get; private set; }

			public override string ToString()
			{
				var culture = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
				return string.Format(
					"{0} - {1}",
					StartTimeUtc.ToLocalTime().ToString( culture ),
					EndTimeUtc.ToLocalTime().ToString( culture ) );
			}
		}

		#endregion

		#region Private data

		private readonly DateTimePicker m_fromDatePicker;
		private readonly DateTimePicker m_fromTimePicker;
		private readonly DateTimePicker m_toDatePicker;
		private readonly DateTimePicker m_toTimePicker;
		private readonly ComboBox m_eventTypeComboBox;
		private readonly ListBox m_searchResults;
		private readonly Design.GalvoBex.Button m_searchButton;
		private readonly object m_resultItemsLock = new object();
		private readonly List<SearchResultItem> m_resultItems = new List<SearchResultItem>();
		private IMediaDatabase m_mediaDatabase;
		/// <summary>
		/// -1 marks that no track is configured yet.
		/// </summary>
		private int m_trackIndex = -1;
		private ISearchSession m_searchSession;
		private _ISearchSessionEvents_Event m_searchSessionEvents;
		private System.Threading.Tasks.TaskCompletionSource<bool> m_searchCompletionSource;
		/// <summary>
		/// Set only by Close; while false, user closes only hide the dialog.
		/// </summary>
		private bool m_allowClose;

		#endregion
	}
}
