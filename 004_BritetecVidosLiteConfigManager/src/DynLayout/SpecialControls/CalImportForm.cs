/*
 * Shows a dialog that loads iCalendar data from a built-in list of public holiday calendars, a
 * local file or an absolute URL. It expands every event's occurrences between the two picker dates
 * and exposes them, sorted by start, through Holidays. OnImportClicked disables the inputs and
 * creates a fresh cancellation token, which Import, the two loaders and GetHolidays all check. It
 * then marshals the result back to the UI thread with BeginInvoke. The status line reports how
 * many entries were found and how many fit in the slots left after the caller's current holiday
 * count. Closing the form runs m_cancel_Click, which cancels any import still running.
 */
using Ical.Net;
using Ical.Net.CalendarComponents;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	public class CalImportForm : Design.GalvoBex.IxdalinForm
	{
		/// <summary>
		/// Pairs a display name with a download address for the calendar list. The combo box shows
		/// Name through DisplayMember, while ToString returns the address.
		/// </summary>
		private class HolidayEntry
		{
			public string m_name;
			public string m_url;

			public string Name
			{
				get { return m_name; }
			}

			public string Url
			{
				get { return m_url; }
			}

			public HolidayEntry(string name, string url)
			{
				this.m_name = name;
				this.m_url = url;
			}

			/// <summary>
			/// Import reads SelectedItem.ToString() as the source string, so returning the URL
			/// rather than the name is what makes a list entry loadable.
			/// </summary>
			public override string ToString()
			{
				return m_url;
			}
		}

		/// <summary>
		/// Static, so the last chosen list entry survives between dialog instances; -1 means none
		/// chosen yet. Only Import writes it, and only for the list source; the constructor
		/// range-checks it before use.
		/// </summary>
		public static int s_lastSelectedIndex = -1;
		/// <summary>
		/// These captions are translated once, at type initialization, through tr.
		/// </summary>
		private static string s_import = tr("Import");
		private static string s_cancel = tr("Cancel");
		private static string s_calSource = tr("Calendar source:");
		private static string s_browse = tr("Browse...");
		private static string s_from = tr("From date:");
		private static string s_to = tr("To date:");
		private static string s_title = tr("Import iCalendar...");
		private static string s_fs = tr("Local file system");
		private static string s_url = tr("Custom URL");
		private static string s_canceled = tr("Operations canceled.");

		/// <summary>
		/// The list order is the display order in m_mozillaSource, and s_lastSelectedIndex refers
		/// to positions in it.
		/// </summary>
		private static List<HolidayEntry> s_urls = new List<HolidayEntry>()
		{
			new HolidayEntry("AlgeriaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/AlgeriaHolidays.ics"),
			new HolidayEntry("ArgentinaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/ArgentinaHolidays.ics"),
			new HolidayEntry("AustraliaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/AustraliaHolidays.ics"),
			new HolidayEntry("AustrianHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/AustrianHolidays.ics"),
			new HolidayEntry("BasqueHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/BasqueHolidays.ics"),
			new HolidayEntry("BelgianHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/BelgianHolidays.ics"),
			new HolidayEntry("BelgianDutchHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/BelgianDutchHolidays.ics"),
			new HolidayEntry("BelgianFrenchHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/BelgianFrenchHolidays.ics"),
			new HolidayEntry("BoliviaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/BoliviaHolidays.ics"),
			new HolidayEntry("BrazilHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/BrazilHolidays.ics"),
			new HolidayEntry("BulgarianHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/BulgarianHolidays.ics"),
			new HolidayEntry("CanadaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/CanadaHolidays.ics"),
			new HolidayEntry("CanadaQuebecHoliday.ics", "https://mozorg.cdn.mozilla.net/media/caldata/CanadaQuebecHolidays.ics"),
			new HolidayEntry("ChileHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/ChileHolidays.ics"),
			new HolidayEntry("ChinaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/ChinaHolidays.ics"),
			new HolidayEntry("ChinaPublicHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/ChinaPublicHolidays.ics"),
			new HolidayEntry("ColombianHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/ColombianHolidays.ics"),
			new HolidayEntry("CostaRicaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/CostaRicaHolidays.ics"),
			new HolidayEntry("CroatiaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/CroatiaHolidays.ics"),
			new HolidayEntry("CzechHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/CzechHolidays.ics"),
			new HolidayEntry("DanishHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/DanishHolidays.ics"),
			new HolidayEntry("DominicanRepublicSpanish.ics", "https://mozorg.cdn.mozilla.net/media/caldata/DominicanRepublicSpanish.ics"),
			new HolidayEntry("EnglishHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/EnglishHolidays.ics"),
			new HolidayEntry("EstoniaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/EstoniaHolidays.ics"),
			new HolidayEntry("FinlandHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/FinlandHolidays.ics"),
			new HolidayEntry("FinlandHolidaysSwedish.ics", "https://mozorg.cdn.mozilla.net/media/caldata/FinlandHolidaysSwedish.ics"),
			new HolidayEntry("FlandersHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/FlandersHolidays.ics"),
			new HolidayEntry("FrenchHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/FrenchHolidays.ics"),
			new HolidayEntry("FrisianHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/FrisianHolidays.ics"),
			new HolidayEntry("GermanHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/GermanHolidays.ics"),
			new HolidayEntry("GuyanaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/GuyanaHolidays.ics"),
			new HolidayEntry("HaitiHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/HaitiHolidays.ics"),
			new HolidayEntry("HongKongHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/HongKongHolidays.ics"),
			new HolidayEntry("HungarianHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/HungarianHolidays.ics"),
			new HolidayEntry("IcelandHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/IcelandHolidays.ics"),
			new HolidayEntry("IndiaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/IndiaHolidays.ics"),
			new HolidayEntry("IndonesianHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/IndonesianHolidays.ics"),
			new HolidayEntry("IndonesianHolidaysEnglish.ics", "https://mozorg.cdn.mozilla.net/media/caldata/IndonesianHolidaysEnglish.ics"),
			new HolidayEntry("IranHolidays_English.ics", "https://mozorg.cdn.mozilla.net/media/caldata/IranHolidays_English.ics"),
			new HolidayEntry("IranHolidays_Persian.ics", "https://mozorg.cdn.mozilla.net/media/caldata/IranHolidays_Persian.ics"),
			new HolidayEntry("IrelandHolidays2014-2021.ics", "https://mozorg.cdn.mozilla.net/media/caldata/IrelandHolidays2014-2021.ics"),
			new HolidayEntry("ItalianHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/ItalianHolidays.ics"),
			new HolidayEntry("JapanHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/JapanHolidays.ics"),
			new HolidayEntry("KenyaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/KenyaHolidays.ics"),
			new HolidayEntry("LatviaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/LatviaHolidays.ics"),
			new HolidayEntry("LithuanianHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/LithuanianHolidays.ics"),
			new HolidayEntry("LuxembourgHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/LuxembourgHolidays.ics"),
			new HolidayEntry("MoroccoHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/MoroccoHolidays.ics"),
			new HolidayEntry("DutchHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/DutchHolidays.ics"),
			new HolidayEntry("DutchHolidaysEnglish.ics", "https://mozorg.cdn.mozilla.net/media/caldata/DutchHolidaysEnglish.ics"),
			new HolidayEntry("NewZealandHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/NewZealandHolidays.ics"),
			new HolidayEntry("NorwegianHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/NorwegianHolidays.ics"),
			new HolidayEntry("PakistanHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/PakistanHolidays.ics"),
			new HolidayEntry("PeruHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/PeruHolidays.ics"),
			new HolidayEntry("PhilippinesHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/PhilippinesHolidays.ics"),
			new HolidayEntry("PolishHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/PolishHolidays.ics"),
			new HolidayEntry("PortugalHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/PortugalHolidays.ics"),
			new HolidayEntry("QueenslandHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/QueenslandHolidays.ics"),
			new HolidayEntry("RomaniaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/RomaniaHolidays.ics"),
			new HolidayEntry("RussiaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/RussiaHolidays.ics"),
			new HolidayEntry("SingaporeHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/SingaporeHolidays.ics"),
			new HolidayEntry("SlovakHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/SlovakHolidays.ics"),
			new HolidayEntry("SlovenianHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/SlovenianHolidays.ics"),
			new HolidayEntry("SouthAfricaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/SouthAfricaHolidays.ics"),
			new HolidayEntry("SouthKoreaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/SouthKoreaHolidays.ics"),
			new HolidayEntry("SpanishHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/SpanishHolidays.ics"),
			new HolidayEntry("SriLankaHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/SriLankaHolidays.ics"),
			new HolidayEntry("SwedishHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/SwedishHolidays.ics"),
			new HolidayEntry("SwissHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/SwissHolidays.ics"),
			new HolidayEntry("TaiwanHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/TaiwanHolidays.ics"),
			new HolidayEntry("ThaiHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/ThaiHolidays.ics"),
			new HolidayEntry("TurkeyHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/TurkeyHolidays.ics"),
			new HolidayEntry("UKHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/UKHolidays.ics"),
			new HolidayEntry("USHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/USHolidays.ics"),
			new HolidayEntry("UkraineHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/UkraineHolidays.ics"),
			new HolidayEntry("UruguayHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/UruguayHolidays.ics"),
			new HolidayEntry("VietnamHolidays.ics", "https://mozorg.cdn.mozilla.net/media/caldata/VietnamHolidays.ics"),
		};

		/// <summary>
		/// Hides the inherited tr so that every string in this dialog is translated in the
		/// "Scheduler:CalendarImport" context.
		/// </summary>
		public static new string tr(string text)
		{
			return Translator.Translate("Scheduler:CalendarImport", text);
		}

		/// <summary>
		/// Read by the caller after the dialog closes. OnImportClicked replaces it with an empty
		/// list at the start of every import, so a canceled, failed or empty import leaves it
		/// empty.
		/// </summary>
		public List<HolidaysPeriod> Holidays = new List<HolidaysPeriod>();

		/// <summary>
		/// Token of the current m_tokenSource, captured once per import; Import, the background
		/// loads and the continuation all check this same token.
		/// </summary>
		private CancellationToken m_ct;
		/// <summary>
		/// Replaced in OnImportClicked for every import; the initial instance only serves a close
		/// before any import has started.
		/// </summary>
		private CancellationTokenSource m_tokenSource = new CancellationTokenSource();
		/// <summary>
		/// Holidays already configured by the caller; subtracted from the 25 available slots when
		/// reporting how many found entries fit.
		/// </summary>
		private int m_currentHolidays;

		private IContainer components;
		private Design.GalvoBex.Button m_import;
		private Design.GalvoBex.Button m_browse;
		private ComboBox m_mozillaSource;
		private TextBox m_filePath;
		private Label m_status;
		private DateTimePicker m_fromDate;
		private DateTimePicker m_dateTo;
		private Label m_dateFrom;
		private Label m_dateToLabel;
		private FlowLayoutPanel flowLayoutPanel1;
		private Panel m_buttonsPanel;
		private Design.GalvoBex.Button m_cancel;
		private Panel m_localFilePanel;
		private Panel m_dateRangePanel;
		private Panel m_mozillaSourcePanel;
		private Panel m_importSourcePanel;
		private ComboBox m_importSource;
		private Panel m_urlPanel;
		private TextBox m_url;
		private Panel m_statusPanel;
		private Label m_location;
		private ErrorProvider m_errorProvider;

		public CalImportForm(int currentHolidays)
		{
			this.InitializeComponent();

			this.BackColor = ColorScheme.DialogBackgroundColor;
			this.m_currentHolidays = currentHolidays;
			this.m_import.Text = s_import;
			this.m_cancel.Text = s_cancel;
			this.m_location.Text = s_calSource;
			this.m_browse.Text = s_browse;
			this.m_dateFrom.Text = s_from;
			this.m_dateToLabel.Text = s_to;
			this.Text = s_title;

			// Index order matters: 0 is the calendar list, 1 the local file, 2 the custom URL.
			// ImportSourceChangeged and Import both switch on these indices.
			this.m_importSource.Items.AddRange(new object[] { "https://mozorg.cdn.mozilla.net", s_fs, s_url });
			// The handler is attached before SelectedIndex is set so that it runs once now and
			// sets the initial panel visibility.
			this.m_importSource.SelectedIndexChanged += this.ImportSourceChangeged;
			this.m_importSource.SelectedIndex = 0;

			this.m_mozillaSource.DisplayMember = "Name";
			this.m_mozillaSource.ValueMember = "Url";
			this.m_mozillaSource.Items.AddRange(s_urls.Cast<Object>().ToArray());
			if (this.m_mozillaSource.Items.Count > 0)
			{
				// Restores the previous choice only while it is still a valid index; otherwise it
				// falls back to the first entry.
				this.m_mozillaSource.SelectedIndex = (s_lastSelectedIndex > -1 && s_lastSelectedIndex < m_mozillaSource.Items.Count) ? s_lastSelectedIndex : 0;
			}
			this.m_browse.Click += this.m_browse_Click;
			this.m_import.Click += this.OnImportClicked;
			this.m_cancel.Click += this.m_cancel_Click;
			this.m_fromDate.ValueChanged += this.m_fromDate_ValueChanged;
			this.m_dateTo.ValueChanged += this.m_toDate_ValueChanged;
			// The default end is 31 December of next year, so a dialog opened during year Y ends
			// its range at Y+1-12-31. It is set after the ValueChanged handlers are attached, so
			// the from-date is clamped if needed.
			this.m_dateTo.Value = new DateTime(DateTime.Now.Year + 1, 12, 31);
			this.m_url.TextChanged += this.m_url_TextChanged;
			this.FormClosing += this.CalImportForm_FormClosing;

			// Shows an icon beside the URL box while its text is not an acceptable address;
			// m_url_TextChanged sets and clears it.
			this.m_errorProvider = new ErrorProvider();
			m_errorProvider.SetIconAlignment(m_urlPanel, ErrorIconAlignment.MiddleRight);
			m_errorProvider.SetIconPadding(m_urlPanel, 2);
			m_errorProvider.BlinkRate = 1000;
			m_errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
		}

		/// <summary>
		/// Once an import has succeeded, the button reads the Finish text and this returns at once,
		/// keeping DialogResult.OK. Otherwise it cancels the token, re-enables the input panels and
		/// makes the button close with Cancel. Any exception is swallowed.
		/// </summary>
		private void m_cancel_Click(object sender, EventArgs e)
		{
			if (this.m_cancel.Text != s_cancel)
			{
				return;
			}
			try
			{
				// Cancelling makes the pending continuation return early and makes GetHolidays
				// stop and throw.
				this.m_tokenSource.Cancel();
				this.m_status.Text = s_canceled;
				foreach (Control control in this.flowLayoutPanel1.Controls)
				{
					if (control != this.m_statusPanel && control != this.m_buttonsPanel)
					{
						control.Enabled = true;
					}
				}
				this.m_import.Enabled = true;
				this.m_cancel.DialogResult = DialogResult.Cancel;
			}
			catch (Exception)
			{
			}
		}

		private void m_url_TextChanged(object sender, EventArgs e)
		{
			Uri uri = null;
			bool valid = Uri.TryCreate(this.m_url.Text, UriKind.Absolute, out uri) && (uri.IsFile || uri.Scheme == Uri.UriSchemeFtp || uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
			m_import.Enabled = valid;
			m_errorProvider.SetError(this.m_url, valid ? string.Empty : tr("Invalid URL"));
		}

		/// <summary>
		/// Any way of closing the dialog cancels a running import; after Finish, m_cancel_Click
		/// does nothing, so the OK result stands.
		/// </summary>
		private void CalImportForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			m_cancel_Click(sender, null);
		}

		/// <summary>
		/// Keeps from &lt;= to by pulling the start back. The resulting change to m_fromDate fires
		/// its handler, which then finds the range consistent, so the two handlers do not loop.
		/// </summary>
		private void m_toDate_ValueChanged(object sender, EventArgs e)
		{
			if (this.m_dateTo.Value < this.m_fromDate.Value)
			{
				this.m_fromDate.Value = this.m_dateTo.Value;
			}
		}

		/// <summary>
		/// The mirror rule: moving the start past the end drags the end forward to the same date.
		/// </summary>
		private void m_fromDate_ValueChanged(object sender, EventArgs e)
		{
			if (this.m_fromDate.Value > this.m_dateTo.Value)
			{
				this.m_dateTo.Value = this.m_fromDate.Value;
			}
		}

		/// <summary>
		/// Shows only the panel for the chosen source. For the file and URL sources, Import is
		/// enabled only when the current text parses as an absolute URI with an allowed scheme.
		/// </summary>
		private void ImportSourceChangeged(object sender, EventArgs e)
		{
			bool isMozillaSource = m_importSource.SelectedIndex == 0;
			this.m_mozillaSourcePanel.Visible = isMozillaSource;
			this.m_urlPanel.Visible = m_importSource.SelectedIndex == 2;
			this.m_localFilePanel.Visible = this.m_importSource.SelectedIndex == 1;
			if (isMozillaSource)
			{
				this.m_import.Enabled = true;
			}
			else
			{
				this.m_import.Enabled = true;
				string source = m_importSource.SelectedIndex == 1 ? this.m_filePath.Text : m_url.Text;
				Uri uri = null;
				m_import.Enabled = Uri.TryCreate(source, UriKind.Absolute, out uri) && (uri.IsFile || uri.Scheme == Uri.UriSchemeFtp || uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
			}
		}

		/// <summary>
		/// The path is taken only when the dialog returns OK and the file exists. Import is then
		/// enabled whenever any path is present, including one chosen earlier.
		/// </summary>
		private void m_browse_Click(object sender, EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			openFileDialog.RestoreDirectory = true;
			openFileDialog.Filter = "iCalendar (*.ics,*.iCal)|*.ics;*.iCal";
			if (openFileDialog.ShowDialog() == DialogResult.OK && File.Exists(openFileDialog.FileName))
			{
				m_filePath.Text = openFileDialog.FileName;
			}
			openFileDialog.Dispose();
			m_import.Enabled = !String.IsNullOrEmpty(m_filePath.Text);
		}

		/// <summary>
		/// Returns null on any read or parse failure; GetHolidays treats null as a calendar with no
		/// events.
		/// </summary>
		internal static CalendarCollection LoadFromFile(string location, Encoding encoding)
		{
			CalendarCollection calendarCollection = null;
			try
			{
				using (StreamReader sr = new StreamReader(location, encoding))
				{
					calendarCollection = CalendarCollection.Load(sr);
				}
			}
			catch (Exception)
			{
			}
			return calendarCollection;
		}

		/// <summary>
		/// Downloads through the configured proxy and always decodes the stream as UTF-8. It
		/// returns null on any network or parse failure.
		/// </summary>
		private CalendarCollection LoadFromUri(Uri uri)
		{
			CalendarCollection calendarCollection = null;
			try
			{
				using (WebClient wc = new WebClient())
				{
					wc.Proxy = ProxyConfig.Instance.Proxy;
					using (Stream stream = wc.OpenRead(uri))
					{
						using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
						{
							calendarCollection = CalendarCollection.Load(sr);
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return calendarCollection;
		}

		/// <summary>
		/// Converts both dates to UTC and asks each event for occurrences from fromDate. TakeWhile
		/// stops at the first occurrence starting at or after toDate, so the end is exclusive; an
		/// occurrence starting exactly at toDate is dropped. Each occurrence becomes a
		/// HolidaysPeriod with the event's summary and description, its start, and its effective
		/// duration anchored at that start, or zero if there is none. On cancellation it clears its
		/// results and the collection, then throws OperationCanceledException.
		/// </summary>
		internal static List<HolidaysPeriod> GetHolidays(CalendarCollection calendarCollection, DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
		{
			List<HolidaysPeriod> holidays = new List<HolidaysPeriod>();

			if (calendarCollection == null)
			{
				return holidays;
			}

			var dtFrom = new Ical.Net.DataTypes.CalDateTime(fromDate.ToUniversalTime(), true);
			var dtTo = new Ical.Net.DataTypes.CalDateTime(toDate.ToUniversalTime(), true);

			foreach (var cal in calendarCollection)
			{
				if (cancellationToken.IsCancellationRequested)
				{
					break;
				}

				foreach (CalendarEvent evt in cal.Events)
				{
					if (cancellationToken.IsCancellationRequested)
					{
						break;
					}

					var occurrences = evt
						.GetOccurrences(dtFrom, new Ical.Net.Evaluation.EvaluationOptions())
						.TakeWhile(occurrence => occurrence.Period.StartTime < dtTo);

					foreach (var item in occurrences)
					{
						if (cancellationToken.IsCancellationRequested)
						{
							break;
						}
						// Duration is resolved against the occurrence's own start, so a length
						// such as a month follows the calendar from that date.
						var k = item.Period.EffectiveDuration != null ? item.Period.EffectiveDuration.GetValueOrDefault().ToTimeSpan(item.Period.StartTime) : TimeSpan.Zero;
						holidays.Add(new HolidaysPeriod(evt.Summary, evt.Description, item.Period.StartTime.Value, k));
					}
				}
			}

			if (cancellationToken.IsCancellationRequested)
			{
				holidays.Clear();
				calendarCollection.Clear();
				cancellationToken.ThrowIfCancellationRequested();
			}

			// Sorted by start so that the first entries, the ones kept when slots run out, are the
			// earliest.
			holidays = holidays.OrderBy(holiday => holiday.StartDate).ToList();
			return holidays;
		}

		/// <summary>
		/// Turns the selected source into a string and loads it on a background task started with
		/// m_ct. Awaiting resumes on the UI thread, so GetHolidays and the picker reads run there.
		/// If no branch loads anything, the collection stays null and the result is an empty list.
		/// </summary>
		private async Task<List<HolidaysPeriod>> Import()
		{
			CalendarCollection calendarCollection = null;
			string source = null;
			switch (m_importSource.SelectedIndex)
			{
				case 0:
					// Remembered only when the calendar list is used, so the next dialog opens on
					// the same entry.
					s_lastSelectedIndex = m_mozillaSource.SelectedIndex;
					source = m_mozillaSource.SelectedItem.ToString();
					break;

				case 1:
					source = m_filePath.Text;
					break;

				case 2:
					source = m_url.Text;
					break;
			}

			// Strings that are not well-formed absolute URIs fall through to the File.Exists check
			// below.
			if (Uri.IsWellFormedUriString(source, UriKind.Absolute))
			{
				Uri uri = null;
				if (Uri.TryCreate(source, UriKind.Absolute, out uri))
				{
					if (uri.IsFile)
					{
						calendarCollection = await Task.Factory.StartNew(() => LoadFromFile(uri.LocalPath, Encoding.UTF8), m_ct);
					}
					if (uri.Scheme == Uri.UriSchemeFtp || uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
					{
						calendarCollection = await Task.Factory.StartNew(() => LoadFromUri(uri), m_ct);
					}
				}
			}
			else if (File.Exists(source))
			{
				calendarCollection = await Task.Factory.StartNew(() => LoadFromFile(source, Encoding.UTF8), m_ct);
			}

			// Covers a cancel that arrives while the load runs: the partial collection is
			// discarded and the cancellation propagates as an exception.
			if (m_ct.IsCancellationRequested)
			{
				calendarCollection?.Clear();
				m_ct.ThrowIfCancellationRequested();
			}
			return GetHolidays(calendarCollection, m_fromDate.Value, m_dateTo.Value, m_ct);
		}

		/// <summary>
		/// Starts one import. It disables every input panel except status and buttons, and sets the
		/// cancel button's DialogResult to None so that clicking it does not close the dialog
		/// mid-import. The try block only catches exceptions thrown synchronously while starting
		/// Import; outcomes of the task reach the continuation.
		/// </summary>
		private void OnImportClicked(object sender, EventArgs e)
		{
			m_tokenSource = new CancellationTokenSource();
			m_ct = m_tokenSource.Token;

			m_cancel.Text = s_cancel;
			m_cancel.DialogResult = DialogResult.None;
			foreach (Control control in this.flowLayoutPanel1.Controls)
			{
				if (control != this.m_statusPanel && control != this.m_buttonsPanel)
				{
					control.Enabled = false;
				}
			}
			m_import.Enabled = false;
			Holidays = new List<HolidaysPeriod>();
			m_status.Text = tr("Import operation is in progress.");
			m_statusPanel.Visible = true;
			try
			{
				// The continuation is given m_ct, so it is skipped if cancellation happened first.
				// Inside, it also returns when the form has no window handle, because BeginInvoke
				// needs one.
				Import().ContinueWith(task =>
				{
					if (m_ct.IsCancellationRequested)
					{
						return;
					}
					if (!IsHandleCreated)
					{
						return;
					}
					// BeginInvoke moves the result handling onto the UI thread, since the
					// continuation may run on a pool thread.
					BeginInvoke(new Action(() =>
					{
						// Re-enables the form's direct children, which here is the flow panel
						// holding all the inputs.
						foreach (var item in Controls)
						{
							((Control)item).Enabled = true;
						}
						this.m_status.Text = String.Empty;
						if (task.Result.Count == 0)
						{
							this.m_status.Text = tr("No events found.");
						}
						else
						{
							Holidays = task.Result;
							this.m_status.Text = String.Format(tr("{0} events entries found in specified time range."), Holidays.Count);
							// Example: with 20 current holidays there are 5 free slots. If 8
							// entries are found, the text adds that only 5 will be imported. If 3
							// are found, availableSlots becomes 3, which equals the count, so no
							// extra message is shown.
							int availableSlots = 25 - this.m_currentHolidays;
							if (Holidays.Count <= availableSlots)
							{
								availableSlots = Holidays.Count;
							}
							if (availableSlots != Holidays.Count)
							{
								this.m_status.Text += " " + String.Format(tr("But only {0} first events entries will be imported."), availableSlots);
							}
						}
						foreach (Control control in this.flowLayoutPanel1.Controls)
						{
							if (control != this.m_statusPanel && control != this.m_buttonsPanel)
							{
								control.Enabled = true;
							}
						}
						this.m_import.Enabled = true;
						// From here the button closes the dialog with OK, and m_cancel_Click
						// ignores it because its text no longer matches s_cancel, so the caller
						// can read Holidays.
						this.m_cancel.Text = tr("Finish");
						this.m_cancel.DialogResult = DialogResult.OK;
						return;
					}));
				}, m_ct);
			}
			catch (Exception)
			{
				this.m_status.Text = "Operations canceled...";
			}
		}

		/// <summary>
		/// Disposing components also disposes the ErrorProvider created with that container in
		/// InitializeComponent.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout. The flow panel stacks the source selector, the three source panels
		/// (only one shown at a time by ImportSourceChangeged), the date range, a status panel that
		/// starts hidden, and the buttons. Both date pickers are limited to the years 2000 to 2050.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_import = new Design.GalvoBex.Button();
			this.m_browse = new Design.GalvoBex.Button();
			this.m_mozillaSource = new ComboBox();
			this.m_filePath = new TextBox();
			this.m_status = new Label();
			this.m_fromDate = new DateTimePicker();
			this.m_dateTo = new DateTimePicker();
			this.m_dateFrom = new Label();
			this.m_dateToLabel = new Label();
			this.flowLayoutPanel1 = new FlowLayoutPanel();
			this.m_importSourcePanel = new Panel();
			this.m_location = new Label();
			this.m_importSource = new ComboBox();
			this.m_mozillaSourcePanel = new Panel();
			this.m_urlPanel = new Panel();
			this.m_url = new TextBox();
			this.m_localFilePanel = new Panel();
			this.m_dateRangePanel = new Panel();
			this.m_statusPanel = new Panel();
			this.m_buttonsPanel = new Panel();
			this.m_cancel = new Design.GalvoBex.Button();
			this.m_errorProvider = new ErrorProvider(this.components);
			this.flowLayoutPanel1.SuspendLayout();
			this.m_importSourcePanel.SuspendLayout();
			this.m_mozillaSourcePanel.SuspendLayout();
			this.m_urlPanel.SuspendLayout();
			this.m_localFilePanel.SuspendLayout();
			this.m_dateRangePanel.SuspendLayout();
			this.m_statusPanel.SuspendLayout();
			this.m_buttonsPanel.SuspendLayout();
			((ISupportInitialize)(this.m_errorProvider)).BeginInit();
			base.SuspendLayout();
			this.m_import.Location = new Point(3, 3);
			this.m_import.Name = "m_import";
			this.m_import.Size = new Size(120, 23);
			this.m_import.TabIndex = 11;
			this.m_import.Text = "import";
			this.m_import.UseVisualStyleBackColor = true;
			this.m_browse.Location = new Point(256, 3);
			this.m_browse.Name = "m_browse";
			this.m_browse.Size = new Size(121, 23);
			this.m_browse.TabIndex = 8;
			this.m_browse.UseVisualStyleBackColor = true;
			this.m_mozillaSource.DropDownStyle = ComboBoxStyle.DropDownList;
			this.m_mozillaSource.FormattingEnabled = true;
			this.m_mozillaSource.Location = new Point(3, 3);
			this.m_mozillaSource.Name = "m_mozillaSource";
			this.m_mozillaSource.Size = new Size(374, 21);
			this.m_mozillaSource.TabIndex = 6;
			this.m_filePath.Enabled = false;
			this.m_filePath.Location = new Point(3, 3);
			this.m_filePath.Name = "m_filePath";
			this.m_filePath.Size = new Size(247, 20);
			this.m_filePath.TabIndex = 7;
			this.m_status.AutoSize = true;
			this.m_status.Dock = DockStyle.Fill;
			this.m_status.Location = new Point(0, 0);
			this.m_status.MaximumSize = new Size(352, 100);
			this.m_status.Name = "m_status";
			this.m_status.Size = new Size(35, 13);
			this.m_status.TabIndex = 14;
			this.m_status.Text = "status";
			this.m_fromDate.Format = DateTimePickerFormat.Short;
			this.m_fromDate.Location = new Point(3, 20);
			this.m_fromDate.MaxDate = new DateTime(2050, 12, 31, 0, 0, 0, 0);
			this.m_fromDate.MinDate = new DateTime(2000, 1, 1, 0, 0, 0, 0);
			this.m_fromDate.Name = "m_fromDate";
			this.m_fromDate.Size = new Size(150, 20);
			this.m_fromDate.TabIndex = 15;
			this.m_dateTo.Format = DateTimePickerFormat.Short;
			this.m_dateTo.Location = new Point(160, 20);
			this.m_dateTo.MaxDate = new DateTime(2050, 12, 31, 0, 0, 0, 0);
			this.m_dateTo.MinDate = new DateTime(2000, 1, 1, 0, 0, 0, 0);
			this.m_dateTo.Name = "m_dateTo";
			this.m_dateTo.Size = new Size(150, 20);
			this.m_dateTo.TabIndex = 16;
			this.m_dateFrom.AutoSize = true;
			this.m_dateFrom.Location = new Point(3, 3);
			this.m_dateFrom.Name = "m_dateFrom";
			this.m_dateFrom.Size = new Size(27, 13);
			this.m_dateFrom.TabIndex = 17;
			this.m_dateFrom.Text = "from";
			this.m_dateToLabel.AutoSize = true;
			this.m_dateToLabel.Location = new Point(160, 3);
			this.m_dateToLabel.Name = "m_dateToLabel";
			this.m_dateToLabel.Size = new Size(16, 13);
			this.m_dateToLabel.TabIndex = 18;
			this.m_dateToLabel.Text = "to";
			this.flowLayoutPanel1.AutoSize = true;
			this.flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.flowLayoutPanel1.Controls.Add(this.m_importSourcePanel);
			this.flowLayoutPanel1.Controls.Add(this.m_mozillaSourcePanel);
			this.flowLayoutPanel1.Controls.Add(this.m_urlPanel);
			this.flowLayoutPanel1.Controls.Add(this.m_localFilePanel);
			this.flowLayoutPanel1.Controls.Add(this.m_dateRangePanel);
			this.flowLayoutPanel1.Controls.Add(this.m_statusPanel);
			this.flowLayoutPanel1.Controls.Add(this.m_buttonsPanel);
			this.flowLayoutPanel1.Location = new Point(7, 2);
			this.flowLayoutPanel1.Margin = new Padding(3, 3, 12, 3);
			this.flowLayoutPanel1.MaximumSize = new Size(380, 800);
			this.flowLayoutPanel1.MinimumSize = new Size(380, 52);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new Size(380, 278);
			this.flowLayoutPanel1.TabIndex = 19;
			this.m_importSourcePanel.Controls.Add(this.m_location);
			this.m_importSourcePanel.Controls.Add(this.m_importSource);
			this.m_importSourcePanel.Location = new Point(3, 3);
			this.m_importSourcePanel.Name = "m_importSourcePanel";
			this.m_importSourcePanel.Size = new Size(380, 45);
			this.m_importSourcePanel.TabIndex = 24;
			this.m_location.AutoSize = true;
			this.m_location.Location = new Point(3, 1);
			this.m_location.Name = "m_location";
			this.m_location.Size = new Size(51, 13);
			this.m_location.TabIndex = 18;
			this.m_location.Text = "Location:";
			this.m_importSource.DropDownStyle = ComboBoxStyle.DropDownList;
			this.m_importSource.FormattingEnabled = true;
			this.m_importSource.Location = new Point(3, 20);
			this.m_importSource.Name = "m_importSource";
			this.m_importSource.Size = new Size(374, 21);
			this.m_importSource.TabIndex = 6;
			this.m_mozillaSourcePanel.Controls.Add(this.m_mozillaSource);
			this.m_mozillaSourcePanel.Location = new Point(3, 54);
			this.m_mozillaSourcePanel.Name = "m_mozillaSourcePanel";
			this.m_mozillaSourcePanel.Size = new Size(380, 29);
			this.m_mozillaSourcePanel.TabIndex = 23;
			this.m_urlPanel.Controls.Add(this.m_url);
			this.m_urlPanel.Location = new Point(3, 89);
			this.m_urlPanel.Name = "m_urlPanel";
			this.m_urlPanel.Size = new Size(380, 29);
			this.m_urlPanel.TabIndex = 25;
			this.m_url.Location = new Point(3, 3);
			this.m_url.Name = "m_url";
			this.m_url.Size = new Size(359, 20);
			this.m_url.TabIndex = 7;
			this.m_localFilePanel.Controls.Add(this.m_filePath);
			this.m_localFilePanel.Controls.Add(this.m_browse);
			this.m_localFilePanel.Location = new Point(3, 124);
			this.m_localFilePanel.Name = "m_localFilePanel";
			this.m_localFilePanel.Size = new Size(380, 29);
			this.m_localFilePanel.TabIndex = 21;
			this.m_dateRangePanel.Controls.Add(this.m_fromDate);
			this.m_dateRangePanel.Controls.Add(this.m_dateTo);
			this.m_dateRangePanel.Controls.Add(this.m_dateFrom);
			this.m_dateRangePanel.Controls.Add(this.m_dateToLabel);
			this.m_dateRangePanel.Location = new Point(3, 159);
			this.m_dateRangePanel.Name = "m_dateRangePanel";
			this.m_dateRangePanel.Size = new Size(380, 46);
			this.m_dateRangePanel.TabIndex = 22;
			this.m_statusPanel.Controls.Add(this.m_status);
			this.m_statusPanel.Location = new Point(3, 211);
			this.m_statusPanel.Name = "m_statusPanel";
			this.m_statusPanel.Size = new Size(380, 29);
			this.m_statusPanel.TabIndex = 26;
			this.m_statusPanel.Visible = false;
			this.m_buttonsPanel.Controls.Add(this.m_cancel);
			this.m_buttonsPanel.Controls.Add(this.m_import);
			this.m_buttonsPanel.Location = new Point(3, 246);
			this.m_buttonsPanel.Name = "m_buttonsPanel";
			this.m_buttonsPanel.Size = new Size(380, 29);
			this.m_buttonsPanel.TabIndex = 20;
			this.m_cancel.Location = new Point(126, 3);
			this.m_cancel.Name = "m_cancel";
			this.m_cancel.Size = new Size(120, 23);
			this.m_cancel.TabIndex = 12;
			this.m_cancel.Text = "cancel";
			this.m_cancel.DialogResult = DialogResult.Cancel;
			this.m_cancel.UseVisualStyleBackColor = true;
			this.m_errorProvider.ContainerControl = this;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			base.ClientSize = new Size(401, 293);
			base.Controls.Add(this.flowLayoutPanel1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new Size(352, 214);
			base.Name = "CalImportForm";
			this.ShowIcon = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.flowLayoutPanel1.ResumeLayout(false);
			this.m_importSourcePanel.ResumeLayout(false);
			this.m_importSourcePanel.PerformLayout();
			this.m_mozillaSourcePanel.ResumeLayout(false);
			this.m_urlPanel.ResumeLayout(false);
			this.m_urlPanel.PerformLayout();
			this.m_localFilePanel.ResumeLayout(false);
			this.m_localFilePanel.PerformLayout();
			this.m_dateRangePanel.ResumeLayout(false);
			this.m_dateRangePanel.PerformLayout();
			this.m_statusPanel.ResumeLayout(false);
			this.m_statusPanel.PerformLayout();
			this.m_buttonsPanel.ResumeLayout(false);
			((ISupportInitialize)(this.m_errorProvider)).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
