/*
 * A timeline search dialog: the user picks a local date and time range and an event type, a search
 * runs against one track of a media database, and the matching time spans are listed. Clicking a
 * listed span raises SearchResultSelected with its UTC start and end. SearchButton_Click checks
 * the input and cancels any running search, then waits on a TaskCompletionSource. The session
 * callbacks gather results under a lock, and a progress report of 100 triggers
 * CompleteCurrentSearch on the UI thread, which shows the results and completes that wait.
 * ConfigureSearchTrack must be called before searching, and closing by the user only hides the
 * dialog unless Close() is used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Ixdalin.VideoSDK.GCALib;
using Ixdalin.VideoSDK.MediaDatabase;
using Britetec;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class SearchTimelineDialog : Form
    {
        private readonly DateTimePicker m_fromDatePicker;
        private readonly DateTimePicker m_fromTimePicker;
        private readonly DateTimePicker m_toDatePicker;
        private readonly DateTimePicker m_toTimePicker;
        private readonly ComboBox m_eventTypeComboBox;
        private readonly ListBox m_searchResults;
        private readonly Design.GalvoBex.Button m_searchButton;
        /// <summary>
        /// Guards m_resultItems, which the ResultAvailable callback fills and CompleteCurrentSearch
        /// drains on the UI thread.
        /// </summary>
        private readonly object m_resultItemsLock = new object();
        private readonly List<SearchResultItem> m_resultItems = new List<SearchResultItem>();
        private IMediaDatabase m_mediaDatabase;
        /// <summary>
        /// -1 means no track has been configured; SearchButton_Click refuses to search while this
        /// is negative or the database is null.
        /// </summary>
        private int m_trackIndex = -1;
        /// <summary>
        /// Identifies the active session; callbacks from any other session instance are ignored by
        /// reference comparison.
        /// </summary>
        private SearchSession m_searchSession;
        private _ISearchSessionEvents_Event m_searchSessionEvents;
        /// <summary>
        /// Awaited by the running SearchButton_Click; it is set to null when a search completes or
        /// is cancelled, so each search is finished at most once.
        /// </summary>
        private System.Threading.Tasks.TaskCompletionSource<bool> m_searchCompletionSource;
        /// <summary>
        /// Set only by Close(); while false, a user close hides the dialog instead of disposing it.
        /// </summary>
        private bool m_allowClose;

        public event Action<DateTime, DateTime> SearchResultSelected;

        public DateTime From
        {
            get { return CombineDateAndTime(m_fromDatePicker, m_fromTimePicker); }
        }

        public DateTime To
        {
            get { return CombineDateAndTime(m_toDatePicker, m_toTimePicker); }
        }

        public SearchTimelineDialog()
        {
            Text = tr("Search timeline");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.Manual;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(WinUtil.REM(39), WinUtil.REM(30));
            BackColor = ColorScheme.DialogBackgroundColor;

            TableLayoutPanel tableLayoutPanel = new TableLayoutPanel();
            tableLayoutPanel.ColumnCount = 3;
            tableLayoutPanel.RowCount = 5;
            tableLayoutPanel.Dock = DockStyle.Fill;
            tableLayoutPanel.Padding = new Padding(20);
            // Column 0 holds the labels at a fixed width, columns 1 and 2 split the rest, row 3
            // stretches to hold the results list, and row 4 holds the Search button.
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 55));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));

            Label fromLabel = new Label();
            fromLabel.AutoSize = true;
            fromLabel.Anchor = AnchorStyles.Left;
            fromLabel.Text = tr("From") + ":";

            Label toLabel = new Label();
            toLabel.AutoSize = true;
            toLabel.Anchor = AnchorStyles.Left;
            toLabel.Text = tr("To") + ":";

            Label typeLabel = new Label();
            typeLabel.AutoSize = true;
            typeLabel.Anchor = AnchorStyles.Left;
            typeLabel.Text = tr("Type") + ":";

            m_fromDatePicker = new DateTimePicker();
            m_fromDatePicker.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            m_fromDatePicker.Format = DateTimePickerFormat.Short;
            // Starts one hour before now; at 00:20 this gives 23:20 on the previous day, so the
            // date picker also moves back a day.
            m_fromDatePicker.Value = (DateTime.Now.AddHours(-1)).Date + DateTime.Now.AddHours(-1).TimeOfDay;

            m_fromTimePicker = new DateTimePicker();
            m_fromTimePicker.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            m_fromTimePicker.Format = DateTimePickerFormat.Time;
            m_fromTimePicker.ShowUpDown = true;
            // The time picker contributes only its time of day to From, so it is seeded with the
            // same value as the date picker.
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
            m_eventTypeComboBox.Items.Add(new SearchTypeItem(EventTypeEnum.ANY_MOTION, tr("Any motion")));
            m_eventTypeComboBox.Items.Add(new SearchTypeItem(EventTypeEnum.ALARM_RECORDING_RETENTION_TIME, tr("Alarm recording")));
            m_eventTypeComboBox.Items.Add(new SearchTypeItem(EventTypeEnum.VIDEO_REC, tr("Video recorded")));
            m_eventTypeComboBox.Items.Add(new SearchTypeItem(EventTypeEnum.MOTION_RECORDING_RETENTION_TIME, tr("Motion recording")));
            m_eventTypeComboBox.Items.Add(new SearchTypeItem(EventTypeEnum.AUTO_TRACKING_EVENT, tr("Motion trigger")));
            m_eventTypeComboBox.SelectedIndex = 0;

            m_searchResults = new ListBox();
            m_searchResults.Name = "SearchResults";
            m_searchResults.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_searchResults.FormattingEnabled = true;
            m_searchResults.IntegralHeight = false;
            // Click is used rather than a selection change, so clicking the already selected span
            // raises SearchResultSelected again.
            m_searchResults.Click += SearchResults_Click;

            m_searchButton = new Design.GalvoBex.Button();
            m_searchButton.Anchor = AnchorStyles.Right;
            m_searchButton.AutoSize = true;
            m_searchButton.Text = tr("Search");
            m_searchButton.UseVisualStyleBackColor = true;
            m_searchButton.Click += SearchButton_Click;

            tableLayoutPanel.Controls.Add(fromLabel, 0, 0);
            tableLayoutPanel.Controls.Add(m_fromDatePicker, 1, 0);
            tableLayoutPanel.Controls.Add(m_fromTimePicker, 2, 0);
            tableLayoutPanel.Controls.Add(toLabel, 0, 1);
            tableLayoutPanel.Controls.Add(m_toDatePicker, 1, 1);
            tableLayoutPanel.Controls.Add(m_toTimePicker, 2, 1);
            tableLayoutPanel.Controls.Add(typeLabel, 0, 2);
            tableLayoutPanel.Controls.Add(m_eventTypeComboBox, 1, 2);
            tableLayoutPanel.SetColumnSpan(m_eventTypeComboBox, 2);
            tableLayoutPanel.Controls.Add(m_searchResults, 1, 3);
            tableLayoutPanel.SetColumnSpan(m_searchResults, 2);
            tableLayoutPanel.Controls.Add(m_searchButton, 2, 4);

            Controls.Add(tableLayoutPanel);
            // Pressing Enter anywhere in the dialog starts a search.
            AcceptButton = m_searchButton;
        }

        private static string tr(string text)
        {
            return Translator.Translate("SearchTimelineDialog", text);
        }

        public void ConfigureSearchTrack(IMediaDatabase mediaDatabase, int trackIndex)
        {
            m_mediaDatabase = mediaDatabase;
            m_trackIndex = trackIndex;
        }

        /// <summary>
        /// This hides Form.Close rather than overriding it, so a call made through a Form-typed
        /// reference bypasses the flag and only hides the dialog.
        /// </summary>
        public new void Close()
        {
            m_allowClose = true;
            base.Close();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Runs after the size is set; because a user close only hides the form, later shows
            // keep the last position.
            SetInitialLocation();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closes by the user or its owner are turned into a hide that keeps the instance for
            // reuse, while application exit, shutdown and Task Manager closes proceed normally.
            if (!m_allowClose &&
                e.CloseReason != CloseReason.ApplicationExitCall &&
                e.CloseReason != CloseReason.WindowsShutDown &&
                e.CloseReason != CloseReason.TaskManagerClosing)
            {
                e.Cancel = true;
                CancelCurrentSearch();
                Hide();
                return;
            }

            CancelCurrentSearch();
            base.OnFormClosing(e);
        }

        private async void SearchButton_Click(object sender, EventArgs e)
        {
            // Read before any await so the search uses the values shown when Search was clicked.
            DateTime from = From;
            DateTime to = To;
            SearchTypeItem selectedSearchType = m_eventTypeComboBox.SelectedItem as SearchTypeItem;

            // Equal times are accepted; only a From later than To is rejected.
            if (from > to)
            {
                TopMostMessageBox.Show(
                    tr("'From' must be earlier than or equal to 'To'."),
                    tr("Invalid time range"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    null);
                return;
            }

            if (m_mediaDatabase == null || m_trackIndex < 0)
            {
                TopMostMessageBox.Show(
                    tr("No recording track is available for timeline search."),
                    tr("Search timeline"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    null);
                return;
            }

            // The combo box is a drop-down list that starts at index 0, so this normally has a
            // value; if not, the click is silently ignored.
            if (selectedSearchType == null)
            {
                return;
            }

            // Cancelling the earlier search completes its awaited task as cancelled, so the
            // earlier handler leaves through the silent catch below.
            CancelCurrentSearch();

            lock (m_resultItemsLock)
            {
                m_resultItems.Clear();
            }

            m_searchResults.Items.Clear();
            // This placeholder is a plain string, so SearchResults_Click ignores it when clicked.
            m_searchResults.Items.Add(tr("Searching..."));

            m_searchButton.Enabled = false;
            UseWaitCursor = true;

            System.Threading.Tasks.TaskCompletionSource<bool> completionSource = new System.Threading.Tasks.TaskCompletionSource<bool>();
            m_searchCompletionSource = completionSource;

            try
            {
                StartSearch(from, to, selectedSearchType);
                // The await resumes on the UI thread once CompleteCurrentSearch sets a result or
                // CancelCurrentSearch cancels the task.
                await completionSource.Task;
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Reached when starting the search throws; the session is torn down and the
                // placeholder is removed before the error is shown.
                CancelCurrentSearch();
                m_searchResults.Items.Clear();
                TopMostMessageBox.Show(
                    tr("Timeline search failed.") + Environment.NewLine + ex.Message,
                    tr("Search timeline"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    null);
            }
            finally
            {
                // Runs on every outcome, including cancellation by a later search or by closing,
                // so the button is never left disabled.
                UseWaitCursor = false;
                m_searchButton.Enabled = true;
            }
        }

        private void SearchResults_Click(object sender, EventArgs e)
        {
            // Placeholder strings fail this cast and give null, so only real results raise the
            // event.
            SearchResultItem selectedItem = m_searchResults.SelectedItem as SearchResultItem;
            if (selectedItem == null)
            {
                return;
            }

            if (SearchResultSelected != null)
            {
                // Subscribers get UTC times, while From and To are local picker values.
                SearchResultSelected(selectedItem.StartTimeUtc, selectedItem.EndTimeUtc);
            }
        }

        /// <summary>
        /// May run off the UI thread, so it only records the result under the lock and leaves the
        /// list box to CompleteCurrentSearch.
        /// </summary>
        private void SearchSession_ResultAvailable(SearchTypeEnum type, SearchResult result, SearchSession searchSession)
        {
            // Drops late callbacks from a session that has since been cancelled or replaced.
            if (!ReferenceEquals(searchSession, m_searchSession) || result == null)
            {
                return;
            }

            SearchResultItem item = new SearchResultItem(
                result.StartTime.UTC,
                result.EndTime.UTC,
                result.EventType
            );

            lock (m_resultItemsLock)
            {
                m_resultItems.Add(item);
            }
        }

        private void SearchSession_Progress(int progress, SearchSession searchSession)
        {
            // Intermediate progress values are ignored; only 100 finishes a search.
            if (!ReferenceEquals(searchSession, m_searchSession) || progress != 100)
            {
                return;
            }

            // BeginInvoke on a disposed form would throw, so callbacks arriving after disposal are
            // dropped.
            if (IsDisposed)
            {
                return;
            }

            if (InvokeRequired)
            {
                // Marshals completion to the UI thread, because it updates controls and resumes
                // the awaiting click handler.
                BeginInvoke(new Action(CompleteCurrentSearch));
                return;
            }

            CompleteCurrentSearch();
        }

        private void CompleteCurrentSearch()
        {
            // Taking the source and clearing the field first means a later cancel or a repeated
            // completion finds null and does nothing.
            System.Threading.Tasks.TaskCompletionSource<bool> completionSource = m_searchCompletionSource;
            m_searchCompletionSource = null;

            CleanupSearchSession(true);

            SearchResultItem[] sortedResults;
            lock (m_resultItemsLock)
            {
                // The results are copied in arrival order and the shared list is emptied inside
                // one lock, so a callback cannot add to a list that is being read.
                sortedResults = m_resultItems.ToArray();
                m_resultItems.Clear();
            }

            // Repainting is suspended while the items are replaced, and the finally block always
            // restores it.
            m_searchResults.BeginUpdate();
            try
            {
                m_searchResults.Items.Clear();

                if (sortedResults.Length == 0)
                {
                    // Also a plain string, so clicking it raises no event.
                    m_searchResults.Items.Add(tr("No results found."));
                }
                else
                {
                    m_searchResults.Items.AddRange(sortedResults);
                }
            }
            finally
            {
                m_searchResults.EndUpdate();
            }

            if (completionSource != null)
            {
                // Set only after the list is filled, so the awaiting handler re-enables the button
                // once the results are visible; TrySetResult does nothing if the task is already
                // finished.
                completionSource.TrySetResult(true);
            }
        }

        private void CancelCurrentSearch()
        {
            System.Threading.Tasks.TaskCompletionSource<bool> completionSource = m_searchCompletionSource;
            m_searchCompletionSource = null;

            CleanupSearchSession(true);

            if (completionSource != null)
            {
                // Makes the awaiting SearchButton_Click throw TaskCanceledException, which it
                // catches without a message.
                completionSource.TrySetCanceled();
            }
        }

        /// <summary>
        /// Places the dialog above the cursor and to its left with a REM(10) gap, then clamps it to
        /// that screen's working area. For example, with the cursor at x 300 and a width of 500, x
        /// goes negative and is clamped to the left edge. The right and bottom checks run last, so
        /// a dialog larger than the working area is aligned to those edges.
        /// </summary>
        private void SetInitialLocation()
        {
            Point cursorPosition = Cursor.Position;
            Rectangle workingArea = Screen.FromPoint(cursorPosition).WorkingArea;

            int x = cursorPosition.X - Width - WinUtil.REM(10);
            int y = cursorPosition.Y - Height;

            if (x < workingArea.Left)
            {
                x = workingArea.Left;
            }

            if (y < workingArea.Top)
            {
                y = workingArea.Top;
            }

            if (x + Width > workingArea.Right)
            {
                x = workingArea.Right - Width;
            }

            if (y + Height > workingArea.Bottom)
            {
                y = workingArea.Bottom - Height;
            }

            Location = new Point(x, y);
        }

        /// <summary>
        /// Takes the day from the date picker and the clock time from the time picker and drops the
        /// other parts; a time picker showing 14:05:30 gives the selected day at 14:05:30.
        /// </summary>
        private static DateTime CombineDateAndTime(DateTimePicker datePicker, DateTimePicker timePicker)
        {
            DateTime datePart = datePicker.Value.Date;
            TimeSpan timePart = timePicker.Value.TimeOfDay;
            return datePart.Add(timePart);
        }

        /// <summary>
        /// Combo box entry that pairs an event type with its translated label; ToString supplies
        /// the text shown in the list.
        /// </summary>
        private sealed class SearchTypeItem
        {
            public SearchTypeItem(EventTypeEnum eventType, string text)
            {
                EventType = eventType;
                Text = text;
            }

            public EventTypeEnum EventType { get; private set; }
            public string Text { get; private set; }

            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// List box entry for one search hit, kept in UTC and converted only for display.
        /// </summary>
        private sealed class SearchResultItem
        {
            public SearchResultItem(DateTime startTimeUtc, DateTime endTimeUtc, EventTypeEnum eventType)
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
                // Passing the culture's DateTimeFormat as the format provider uses the general "G"
                // pattern; ToLocalTime treats times of unspecified kind as UTC.
                var format = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
                return string.Format("{0} - {1}", StartTimeUtc.ToLocalTime().ToString(format), EndTimeUtc.ToLocalTime().ToString(format));
            }
        }
    }
}
