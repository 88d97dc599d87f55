/*
 * Moves grid view data between the device tree and CSV files in both directions, and collects the
 * import's problems in ImportMessages. On export, ExportData gathers one LineInfo per device line,
 * from the selected tree rows and, for the "all" choice, from every known device as well. Lines
 * that are not loaded yet are loaded in the background behind a progress dialog, and then the rows
 * and a trailing ValueIDs row are written, with ExportFinished raised at the end. On import,
 * ImportDataAsync parses the header, ValueIDs and data rows into Headers and Entries, loads the
 * device values and picks or builds a config page for the grid view. It then waits on a semaphore
 * while LineLoaded writes the file's values into each loaded line's controls. ExportDevices is a
 * separate, synchronous path that dumps the tree's own cell values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using DevComponents.AdvTree;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using static Britetec.VidosLite.ConfigManager.Controls.DynLayout.GridView.ExportSettingsDialog;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;
using Microsoft.VisualBasic.FileIO;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ColumnHeader = DevComponents.AdvTree.ColumnHeader;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{
    using Color = System.Drawing.Color;

    /// <summary>
    /// This class is uses for import and export of data from GridView with the CSV format
    /// </summary>
    public class GridViewCSV : IDisposable
    {
        /// <summary>
        /// Matches the =" ... " wrapper that GetExportString puts around numeric text for
        /// non-numeric controls; UnescapeCSV strips it again on import.
        /// </summary>
        private const string EqQuote = "=\"";
        private const string Quote = "\"";
        private const string QuoteEsc = Quote + Quote;
        /// <summary>
        /// EscapeCSV replaces both CRLF and a bare LF with a space, so each value stays on one
        /// physical line; rows themselves are ended with NewLine only.
        /// </summary>
        private const string EndLine = "\r\n";
        private const string NewLine = "\n";
        private const string indexString = " #";
        /// <summary>
        /// FormatError puts error text between these brackets, and isNotValue treats any imported
        /// cell shaped like that as a marker rather than a value to write.
        /// </summary>
        private const char notValueStart = '[';
        private const char notValueEnd = ']';

        /// <summary>
        /// EscapeCSV wraps a value in quotes when it contains any of these; both comma and
        /// semicolon are listed whatever Separator is, and a different separator such as a tab is
        /// not in the list.
        /// </summary>
        private static char[] CharsToQuote = { '\n', ',', Quote[0], ';' };
        private static char[] EndSpace = { ' ' };
        /// <summary>
        /// These message templates are translated once, when the type is initialised; {0} is the
        /// target and {1} the 1-based row number in the file.
        /// </summary>
        private static string NoDevInTree = tr("No matching device can be found in tree for target: {0}");
        private static string NoDev = tr("No matching device can be mapped for the following target: {0} at line {1}");
        private static string Ambiguous = tr("Ambiguous device mapping for the following target: {0} at line {1}");
        private static string Nocolumns = tr("File cannot be imported because it does not contain required columns.");
        private static string ErrorDevice = tr("Device data exported in error state for the following target: {0} at line {1}");
        private static string Status = tr("Status: {0}.");
        private static string ColumnResolvingError = tr("Column name '{0}' cannot be resolved to unique value identifier.");
        public static string Errors = tr("Following errors occurred while processing input file:");
        public static string InvlidDelimiter = tr("Invalid delimiter or source file.");
        private static string Unreachable = tr("Unreachable");
        private static string Online = tr("Online");
        private static string Authenticated = tr("Authenticated");
        private static string LoadingLines = tr("Loading data, importing values {0}/{1}.");
        private static string ParsingCSV = tr("Parsing CSV lines {0}/{1}.");
        private static string SelectingDevices = tr("Selecting devices.");
        private static string LoadingInitialValues = tr("Trying to connect to offline devices {0}/{1}.");
        private static string DevicestatusNotAuth = tr("Import not allowed - not authenticated.");
        private static string ImpotRestriction = tr("The element '{0}' is not writable - ignoring.");
        private static string CanNotSet = tr("The value of the element '{0}' differs from imported one.");
        private static string s_noDataLoaded = tr("No data loaded - operation canceled.");
        /// <summary>
        /// This field is static and every constructor overwrites it, so the separator passed to the
        /// most recently built instance applies to all instances.
        /// </summary>
        public static string NumberDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        private static string DeviceErrorString = tr("error");
        private static string DeviceUnreachableString = tr("unreachable");
        /// <summary>
        /// Each entry is a bracketed marker such as "[error]" built from the translated text;
        /// ExportData appends one to the Name cell of a device in an error state, and
        /// ImportDataAsync skips any row whose Name contains one.
        /// </summary>
        private static string[] DeviceErrors = { FormatError(DeviceErrorString), FormatError(DeviceUnreachableString) };
        public static Dictionary<MessageBoxIcon, string> IconToText = new Dictionary<MessageBoxIcon, string>
        {
            { MessageBoxIcon.Error, tr("Error") },
            { MessageBoxIcon.Warning, tr("Warning") },
            { MessageBoxIcon.Information, tr("Information") },
        };
        /// <summary>
        /// ImportDataAsync indexes this directly with a device's status to report devices that are
        /// not authenticated, so only these three statuses have a text.
        /// </summary>
        private static Dictionary<DeviceStatus, string> DeviceStatusTr =
            new Dictionary<DeviceStatus, string>
            {
                {DeviceStatus.Authenticated, Authenticated},
                {DeviceStatus.Online, Online},
                {DeviceStatus.Unreachable, Unreachable}
            };
        /// <summary>
        /// This is the first cell of the last exported row; import treats any line containing this
        /// text as the row of absolute CIDs.
        /// </summary>
        internal const string ValueIDs = "ValueIDs";
        /// <summary>
        /// These labels fill the three fixed leading columns of a version 1.1 file, and
        /// Header.Parse uses them to recognise that version.
        /// </summary>
        internal const string DeviceID = "DeviceID";
        internal const string CameraID = "CameraID";
        internal const string Name = "Name";

        /// <summary>
        /// This stays null when the object is built with the constructor that takes no GridView;
        /// ExportData and the import path then fail.
        /// </summary>
        private GridView m_gridView;
        private IFormsResourceView m_resourceView;
        /// <summary>
        /// Cancels the two waits in ImportDataAsync; export uses its own token source instead.
        /// </summary>
        private CancellationToken m_token;
        /// <summary>
        /// SeparatedValue is the format "{0}" plus Separator, so with ";" the call
        /// string.Format(SeparatedValue, "Name") yields "Name;"; every exported cell is therefore
        /// followed by the delimiter.
        /// </summary>
        private string Separator;
        private string SeparatedValue;
        private Encoding Encoding;
        private DeviceSelectionEn m_exportDeviceSelection;
        private string m_exportFile;
        private ProgressDialog m_progressDialog;
        /// <summary>
        /// Non-null only while LoadMissingLines is loading lines; the cancel button and Dispose
        /// both cancel through it.
        /// </summary>
        private CancellationTokenSource m_exportCancellationTokenSource;
        /// <summary>
        /// True only while an export on the Devices resource keeps network scanning suspended;
        /// CleanupAfterExport resumes scanning and resets the flag.
        /// </summary>
        private bool m_networkScanSuspended;
        private bool m_disposed = false;

        /// <summary>
        /// Header.Parse replaces this during import; the Entry constructor and ImportDataAsync read
        /// it to choose the column layout and the CID source.
        /// </summary>
        public VersionEn Version = VersionEn.V_11;
        /// <summary>
        /// After import parsing, slots 0 to 2 are the fixed headers and slot FixedHeaders + i
        /// describes Entry.Values[i].
        /// </summary>
        public List<Header> Headers = new List<Header>();
        public List<Entry> Entries = new List<Entry>();
        /// <summary>
        /// Keyed by line ID, so a device is exported once even if it is both selected and collected
        /// again by CollectMissingLines.
        /// </summary>
        private Dictionary<string, LineInfo> m_linesToExport = new Dictionary<string, LineInfo>();
        private List<Line> m_exportLinesToLoad = new List<Line>();
        /// <summary>
        /// Import appends to this list and never clears it itself; only Dispose empties it.
        /// </summary>
        public List<ImportMessage> ImportMessages = new List<ImportMessage>();
        /// <summary>
        /// Each call to the public ExportData raises this exactly once, including early returns,
        /// either from its finally block or from LoadMissingLines.
        /// </summary>
        public event EventHandler ExportFinished;

        /// <summary>
        /// Looks up the text in the translator under the "GridView" context.
        /// </summary>
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("GridView", text);
        }

        #region [Class members]
        /// <summary>
        /// Class encapsulate information about single loading line within export 
        /// </summary>
        public class LineInfo
        {
            /// <summary>
            /// AttachedToTree is false for lines built by AddLine outside the tree view; only those
            /// are cleaned up by CleanupAfterExport.
            /// </summary>
            public Line Line;
            public bool AttachedToTree;
            public LineInfoStatusEn Status;

            public LineInfo() { }

            public LineInfo(Line line, bool attachedToTree, LineInfoStatusEn status)
            {
                this.Line = line;
                this.AttachedToTree = attachedToTree;
                this.Status = status;
            }
        }

        //It represents a column label/ID mapping for a CSV file line
        public class Header
        {
            /// <summary>
            /// Holds the concrete index segment that the AbsoluteCID setter replaced with "*", or
            /// null when none was replaced.
            /// </summary>
            private string m_index;
            public string IdIndex
            {
                get { return m_index; }
            }

            public string AbsoluteCIDfromCSV
            {
                get { return m_absoluteCIDFromCSV; }
            }

            /// <summary>
            /// Reading gives the wildcard form; the value as read from the file is kept in
            /// AbsoluteCIDfromCSV.
            /// </summary>
            public string AbsoluteCID
            {
                get
                {
                    return m_absoluteCID;
                }

                set
                {
                    // Assigning null throws here at Split, before any state changes except this
                    // raw copy.
                    m_absoluteCIDFromCSV = value; //Save raw value

                    bool saved = false;
                    string[] tabs = value.Split('/');
                    for (int i = 0; i < tabs.Length; i++)
                    {
                        if (GridView.ConfigXmlCollection.IsIndexTab(string.Join("/", tabs.Take(i))))
                        {
                            m_index = tabs[i];
                            tabs[i] = "*";
                            saved = true;
                            // Only the first index segment found is replaced.
                            break;
                        }
                    }

                    if (!saved)
                    {
                        m_index = null;
                    }

                    m_absoluteCID = String.Join("/", tabs);
                }
            }

            /// <summary>
            /// Headers never given a CID by a ValueIDs row or the XML file keep the empty string,
            /// which ImportDataAsync reports as an unresolved column.
            /// </summary>
            private string m_absoluteCID = "";
            private string m_absoluteCIDFromCSV = "";
            public string Label = "";

            public Header(string name)
            {
                Label = name;
            }

            /// <summary>
            /// Parses the header line of the csv file
            /// </summary>
            /// <param name="headers">Header values</param>
            /// <param name="ver">Version used in exported csv file</param>
            public static List<Header> Parse(string[] headers, out VersionEn ver)
            {
                // The three fixed headers are always prepended, even for a version 1.0 file, so
                // data column i always maps to Headers[FixedHeaders + i].
                var h = new List<Header>
                {
                    new Header(DeviceID),
                    new Header(CameraID),
                    new Header(Name)
                };

                // The version defaults to 1.0; each fixed label sets 1.1 and a "Device" label sets
                // 1.0, so the last such label seen decides.
                ver = VersionEn.V_10;
                for (int i = 0; i < headers.Length; i++)
                {
                    string vStr = headers[i];
                    // Skips only an empty last cell, which the trailing separator of every
                    // exported header cell produces; empty cells elsewhere still become headers.
                    if (!((string.IsNullOrEmpty(vStr) && i == headers.Length - 1)))
                    {
                        switch (vStr)
                        {
                            case DeviceID:
                            case CameraID:
                            case Name:
                                ver = VersionEn.V_11;
                                // This continue moves the for loop on, so fixed labels and
                                // "Device" are not added a second time.
                                continue;
                            case "Device": //Version 1.0                                    
                                ver = VersionEn.V_10;
                                continue;
                        }
                        h.Add(new Header(vStr));
                    }
                }

                return h;
            }
        }

        //It describes a line of csv file
        public class Entry
        {
            public TargetMode Mode;
            public const int FixedHeaders = 3; //'Headers' lists fixed headers (Device ID, Camera ID, Name) in the first three slots
            private IDevice m_device;
            /// <summary>
            /// The lookup runs on first access and caches a match; when no device is found it stays
            /// null and each later access searches again.
            /// </summary>
            public IDevice Device
            {
                get
                {
                    if (m_device == null)
                    {
                        bool multiple;
                        TryGetDevice(out m_device, out multiple);
                    }
                    return m_device;
                }
            }
            public DBTreeListViewNode TargetNode;//Node in treeview
            public string DbID;//ID of the system configuration in database
            public string DeviceUrlId = string.Empty;
            public int CameraID = -1;
            public string Name = string.Empty;
            public IIoTarget Target;//IoTarget - list of devices and cameras that are distinctly selected by user (target ot load/save)
            public List<string> Values = new List<string>();

            //Former record equivalent
            private string Device_v1;

            /// <summary>
            /// Version 1.0 rows carry one combined device cell and values start at index 1; version
            /// 1.1 rows carry ID, camera ID and name and values start at index 3. A 1.1 row with
            /// fewer than three cells throws here, and ImportDataAsync's catch then ends parsing of
            /// the file.
            /// </summary>
            public Entry(GridViewCSV csv, string[] values)
            {
                int shift = FixedHeaders;
                if (csv.Version == VersionEn.V_10)
                {
                    Device_v1 = values[0];
                    TryGetUrlIDAndDevName(values[0], ref DeviceUrlId, ref CameraID, ref Name);
                    shift = 1;
                }
                else
                {
                    DeviceUrlId = values[0];
                    // Only a camera ID that parses as an integer switches the entry to video-input
                    // mode; anything else, including an empty cell, means a whole-device row with
                    // CameraID -1.
                    if (int.TryParse(values[1], out CameraID))
                    {
                        Mode = TargetMode.VideoInputs;
                    }
                    else CameraID = -1;

                    Name = values[2];
                }

                for (int i = shift; i < values.Length; i++)
                {
                    Values.Add(values[i]);
                }

                // Reading Device here triggers the device lookup, so TargetNode and DbID are fixed
                // when the entry is built.
                TargetNode = csv.m_gridView.m_treeView.Tree.GetNode(Device);
                var cfg = SCTreeView.GetSystemConfig(TargetNode, false);
                DbID = cfg != null ? cfg.ID : string.Empty;
            }

            /// <summary>
            /// Returns true when a device was found; multiple reports that more than one matched,
            /// while dev still holds the first. A URL ID is matched through the device manager;
            /// otherwise a version 1.0 cell is matched by a quoted trailing ID or by exact device
            /// name.
            /// </summary>
            public bool TryGetDevice(out IDevice dev, out bool multiple)
            {
                multiple = false;
                dev = null;
                if (string.IsNullOrEmpty(DeviceUrlId))
                {
                    if (Device_v1 != null)
                    {
                        //URL ID form of version 1.0
                        int quoteIndex = -1;
                        // The backward search runs from the second-to-last character down to index
                        // 2. For Cam"abc" (length 8) it finds the quote at 3, and the ID becomes
                        // the text between the quotes, "abc".
                        if (Device_v1.Length > 3)
                        {
                            quoteIndex = Device_v1.LastIndexOf("\"", Device_v1.Length - 2, Device_v1.Length - 3);
                        }

                        // Without a closing quote there is no ID part, so the whole cell is
                        // compared with device names.
                        if (!Device_v1.EndsWith("\""))
                        {
                            quoteIndex = -1;
                        }

                        var d = quoteIndex != -1 ?
                            DeviceManager.Devices.Where(dd =>
                            {
                                return dd.URL.ID == Device_v1.Substring(quoteIndex + 1, Device_v1.Length - (quoteIndex + 2));
                            })
                            :
                            DeviceManager.Devices.Where(dd => dd.Name == Device_v1);//Version 1.0

                        if (d.Count() > 1)
                        {
                            multiple = true;
                        }

                        dev = d.FirstOrDefault();
                        if (dev != null)
                        {
                            // Filling these fields means later lookups go through the URL ID
                            // branch.
                            DeviceUrlId = dev.URL.ID;
                            Name = dev.Name;
                        }
                    }
                }
                else
                {
                    var devices = DeviceManager.GetDeviceListByUrlID(DeviceUrlId);
                    if (devices.Count() > 1)
                    {
                        multiple = true;
                    }

                    dev = devices.FirstOrDefault();
                }

                return dev != null;
            }

            /// <summary>
            /// Splits on quotes, so Camera 1"abc" gives name "Camera 1" and URL ID "abc"; an empty
            /// or null value leaves the references unchanged.
            /// </summary>
            private void TryGetUrlIDAndDevName(string val, ref string urlID, ref int cameraID, ref string name)
            {
                if (string.IsNullOrEmpty(val)) return;
                string[] toks = val.Split('\"');
                if (toks.Length > 0)
                {
                    name = toks[0];
                }

                if (toks.Length > 1)
                {
                    urlID = toks[1];
                }
            }
        }

        /// <summary>
        /// Represents a single import message with its level and the related device.
        /// </summary>
        public class ImportMessage
        {
            public string Device;
            public MessageBoxIcon Level = MessageBoxIcon.Information;
            public string Message = string.Empty;
            public ImportMessage(string message, MessageBoxIcon level, string device = null)
            {
                this.Message = message;
                this.Level = level;
                this.Device = device;
            }
        }

        #endregion

        /// <summary>
        /// Import parser state: the first non-skipped row is the header and later rows are devices.
        /// </summary>
        private enum ParsingItemEn
        {
            Header,
            Devices,
            ValueIDs
        }

        /// <summary>
        /// V_10 files have one combined "Device" column and may take their CIDs from a side XML
        /// file; V_11 files have three fixed columns and a ValueIDs row.
        /// </summary>
        public enum VersionEn
        {
            V_10,
            V_11
        }

        public enum LineInfoStatusEn
        {
            NotLoaded,
            Loaded,
            Error
        }
        #region [Properties]
        /// <summary>Which devices ExportDevices writes and Devices lists: those of the selected rows, or all.</summary>
        public DeviceSelectionEn DeviceSelection { get; set; } = DeviceSelectionEn.All;

        /// <summary>
        /// The resource-view check runs when the property is read, but the devices are enumerated
        /// lazily, following the DeviceSelection current at iteration time.
        /// </summary>
        public IEnumerable<IDevice> Devices
        {
            get
            {
                if(m_resourceView == null || m_resourceView.Tree == null)
                {
                    throw new InvalidOperationException();
                }

                return GetDevices(m_resourceView.Tree.Nodes);
            }
        }
        #endregion

        #region [Construction / Destruction]

        public GridViewCSV(GridView gridView, IFormsResourceView resourceView, CancellationToken token, Encoding encoding, string separatorColmn, string separatorDecimal): 
            this(resourceView, token, encoding, separatorColmn, separatorDecimal)
        {
            this.m_gridView = gridView;
        }
        /// <summary>
        /// SeparatedValue is derived from the column separator here, and the static
        /// NumberDecimalSeparator is overwritten for every instance.
        /// </summary>
        public GridViewCSV(IFormsResourceView resourceView, CancellationToken token, Encoding encoding, string separatorColmn, string separatorDecimal)
        {
            this.Encoding = encoding;

            this.Separator = separatorColmn;
            SeparatedValue = "{0}" + Separator;
            
            NumberDecimalSeparator = separatorDecimal;
            
            this.m_resourceView = resourceView;
            this.m_token = token;
        }

        /// <summary>
        /// The running export is cancelled before the dialog and lines are released, and
        /// LoadMissingLines checks m_disposed before writing, so a disposed object does not write a
        /// file. A second call returns at once.
        /// </summary>
        public void Dispose()
        {
            if (m_disposed) return;
            m_disposed = true;
            if (m_exportCancellationTokenSource != null)
            {
                m_exportCancellationTokenSource.Cancel();
            }
            DisposeProgressDialog();
            CleanupAfterExport();
            Headers.Clear();
            Entries.Clear();
            ImportMessages.Clear();
            m_exportLinesToLoad.Clear();
            m_exportFile = null;
            m_gridView = null;
            m_resourceView = null;
            Encoding = null;
            Separator = null;
            SeparatedValue = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The click handler is removed before closing, and the field is nulled so that
        /// UpdateExportProgress stops touching the dialog.
        /// </summary>
        private void DisposeProgressDialog()
        {
            if (m_progressDialog == null)
            {
                return;
            }

            m_progressDialog.ButtonCancel.Click -= OnExportCancelClick;
            if (!m_progressDialog.IsDisposed)
            {
                m_progressDialog.Close();
                m_progressDialog.Dispose();
            }

            m_progressDialog = null;
        }

        #endregion

        #region [Private methods]
        /// <summary>
        /// Checks the first target device, or the device of the first camera when there is none; a
        /// device error string wins over the unreachable state, which counts only once ZombieTTL
        /// has reached MaxTTL.
        /// </summary>
        private bool DeviceError(Line line, out string text)
        {
            IIoTarget target = line.IResourceView.Targets;
            text = string.Empty;
            bool hasError = false;

            IDevice dev = target.Devices.FirstOrDefault();
            if (dev == null)
            {
                dev = target.Cameras.FirstOrDefault()?.Device;
            }

            // Returns false with empty text when the line has no device at all.
            if (dev == null) return false;

            if (!string.IsNullOrEmpty(dev.Error))
            {
                hasError = true;
                text = GridViewCSV.DeviceErrorString;
            }
            else if (dev.Status == DeviceStatus.Unreachable && dev.ZombieTTL >= dev.MaxTTL)
            {
                hasError = true;
                text = GridViewCSV.DeviceUnreachableString;
            }

            // This runs even without an error, giving "[]", so callers must check the return value
            // before using the text.
            text = FormatError(text);
            return hasError;
        }

        /// <summary>
        /// For example, "error" becomes "[error]", the form that isNotValue recognises on import.
        /// </summary>
        private static string FormatError(string error)
        {
            return string.Format("{0}{1}{2}", notValueStart, error, notValueEnd);
        }

        /// <summary>
        /// Reads the control's CSV value by CID. A read or write error becomes the status message,
        /// and a control still loading or saving becomes "Not loaded"; both are bracketed and set
        /// error. When no control exists, the result is an empty string with error false.
        /// </summary>
        private string GetExportString(Line line, DBTreeListViewNode node, string absoluteCID, out bool error, int index = -1, bool escapeNumericStrings = true)
        {
            IDynControl ctrl = line.GetControlByCID(absoluteCID);
            string text = string.Empty;
            error = false;
            if (ctrl != null)
            {
                text = ctrl.CsvValue;

                if (ctrl.ReadWriteError)
                {
                    text = ctrl.Status.Message;
                    if (string.IsNullOrEmpty(text))
                    {
                        text = tr("I/O error");
                    }

                    error = true;
                }
                else if(ctrl != null)
                {
                    if (ctrl.State == ControlState.Loading || ctrl.State == ControlState.Saving)
                    {
                        text = tr("Not loaded");
                        error = true;
                    }
                }
            }

            if(error)
            {
                text = FormatError(text);
            }

            decimal check;
            // decimal.TryParse follows the current culture. For a non-numeric control with "0012",
            // this gives ="0012", which EscapeCSV turns into "=""0012"""; the CSV parser and
            // UnescapeCSV turn that back into 0012 on import.
            if (escapeNumericStrings && decimal.TryParse(text, out check) && !(ctrl is IDynNumeric))
            {
                text = "=\"" + text + "\"";
            }

            text = EscapeCSV(text);
            return text;
        }
        #endregion

        #region [Public methods]
        /// <summary>
        /// Writes one header cell for each tree column that has a defined database property, and
        /// then the tree's own cell values for each device returned by GetDevices. The values are
        /// escaped without trimming trailing spaces.
        /// </summary>
        public void ExportDevices(string file)
        {
            if (m_resourceView == null || m_resourceView.Tree == null)
            {
                throw new InvalidOperationException();
            }

            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            StringBuilder str = new StringBuilder();
            foreach(ColumnHeader col in m_resourceView.Tree.Columns)
            {
                ColumnsDescriptor desrc = (ColumnsDescriptor)col.Tag;
                if(desrc != null && desrc.Property != DBProperty.Undefined)
                {
                    if(str.Length > 0)
                    {
                        str.Append(Separator);
                    }

                    str.Append(col.Text);
                }
            }

            str.Append(NewLine);

            foreach (IDevice dev in GetDevices(m_resourceView.Tree.Nodes))
            {
                if (dev != null)
                {
                    string[] values = m_resourceView.Tree.GetCellValues(dev);
                    str.Append(string.Join(Separator, values.Select(v => EscapeCSV(v, false))));
                    str.Append(NewLine);
                }
            }

            // SaveFile returns at its first await, so the file may still be being written when
            // this method returns.
            SaveFile(file, str);
        }

        /// <summary>
        /// Walks the tree depth-first, parent before children; the selection filter applies to each
        /// node on its own, so a selected child under an unselected parent is still returned.
        /// </summary>
        private IEnumerable<IDevice> GetDevices(NodeCollection nodes)
        {
            foreach (DBTreeListViewNode node in nodes)
            {
                if (node.DBSourceObject is IDevice && (DeviceSelection == DeviceSelectionEn.All || node.IsSelected))
                {
                    yield return node.DBSourceObject as IDevice;
                }

                if (node.Nodes != null)
                {
                    foreach (IDevice dev in GetDevices(node.Nodes))
                    {
                        yield return dev;
                    }
                }
            }
        }
        #region [Export to CSV]
        #region [Exporting data to CSV]
        /// <summary>
        /// Uses the XML label or, failing that, the column text with line breaks removed, and
        /// prefixes the group and aux headers. For example, "Video", "Stream 1" and "Bitrate" give
        /// "Video-Stream 1-Bitrate". LineLoaded compares imported labels with this same text.
        /// </summary>
        private string GetLabel(ColumnsDescriptor descriptor, ColumnHeader columnHeader)
        {
            string colHeader = descriptor.XmlNode != null ? descriptor.XmlNode.Label : string.Empty;
            if (string.IsNullOrEmpty(colHeader))
            {
                colHeader = columnHeader.Text.Replace("\r", "").Replace("\n", "");
            }

            string groupHeader = descriptor.GroupHeader;
            if (!string.IsNullOrEmpty(descriptor.AuxHeader))
            {
                if (groupHeader.Length > 0)
                {
                    groupHeader += '-';
                }

                groupHeader += descriptor.AuxHeader;
            }

            if (groupHeader.Length > 0)
            {
                colHeader = groupHeader + '-' + colHeader;
            }

            return colHeader;
        }

        /// <summary>
        /// Validates the request, then records the selected tree lines as attached LineInfos
        /// whatever the selection mode. The "selected" choice exports at once; the "all" choice
        /// collects the remaining devices and hands completion over to LoadMissingLines.
        /// </summary>
        public void ExportData(DeviceSelectionEn deviceSelection, string file)
        {
            bool finishCalled = true;
            try
            {
                if (m_gridView == null)
                {
                    throw new InvalidOperationException();
                }

                if (string.IsNullOrEmpty(file))
                {
                    return;
                }

                if (deviceSelection == DeviceSelectionEn.Selected && m_resourceView.Tree.SelectedNodes.Count == 0)
                {
                    DialogResult res = TopMostMessageBox.Show(tr("No devices selected."),
                        tr("Error"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // A system-devices view needs a loaded configuration because CollectMissingLines
                // walks its device collection.
                if (m_resourceView.Resource == CM_Resource.SystemDevices)
                {
                    if (m_resourceView.CurrentISystemConfig == null)
                    {
                        DialogResult res = TopMostMessageBox.Show(tr("No system configuration loaded."),
                            tr("Error"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                else if (m_resourceView.Resource == CM_Resource.Devices)
                {
                    // Scanning stays suspended until CleanupAfterExport resumes it.
                    NetworkScanRcpPlusDevices.Suspend();
                    m_networkScanSuspended = true;
                }

                m_exportDeviceSelection = deviceSelection;
                m_exportFile = file;
                m_linesToExport.Clear();
                m_exportLinesToLoad.Clear();

                foreach (DBTreeListViewNode node in m_resourceView.Tree.SelectedNodes)
                {
                    if (node.CellCount == 0) //grouping lines etc.
                    {
                        continue;
                    }

                    Line line = m_gridView.m_treeView.GetExistingLine(node);
                    if (line != null)
                    {
                        string key = line.GetLineID();
                        if (!m_linesToExport.ContainsKey(key))
                        {
                            m_linesToExport.Add(key, new LineInfo(line, true, line.State == PageState.Loaded ? LineInfoStatusEn.Loaded : LineInfoStatusEn.NotLoaded));
                        }
                    }
                }

                if (deviceSelection == DeviceSelectionEn.All)
                {
                    CollectMissingLines();
                    // LoadMissingLines is async void and returns at its first await; it raises
                    // ExportFinished itself, so the finally block must not raise it a second time.
                    finishCalled = false;
                    LoadMissingLines();
                }
                else if (deviceSelection == DeviceSelectionEn.Selected)
                {
                    if (m_linesToExport.Count == 0)
                    {
                        DialogResult res = TopMostMessageBox.Show(tr("No devices for export found."),
                                tr("Error"),
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    ExportData();
                }
            }
            finally
            {
                if (finishCalled)
                {
                    OnExportFinished();
                }
            }
        }

        /// <summary>
        /// Builds the file in two builders kept in step: line1 holds the header row and the data
        /// rows, and line2 the ValueIDs row with one absolute CID for each exported column. With
        /// ";" they start as "DeviceID;CameraID;Name;" and "ValueIDs;;;".
        /// </summary>
        private void ExportData()
        {
            StringBuilder line1 = new StringBuilder();
            StringBuilder line2 = new StringBuilder();
            List<ColumnsDescriptor> columns = new List<ColumnsDescriptor>();
            line1.Append(string.Format(SeparatedValue, DeviceID));
            line2.Append(string.Format(SeparatedValue, ValueIDs));
            line1.Append(string.Format(SeparatedValue, CameraID));
            line2.Append(Separator);
            line1.Append(string.Format(SeparatedValue, Name));
            line2.Append(Separator);

            foreach (ColumnHeader col in m_resourceView.Tree.Columns)
            {
                ColumnsDescriptor desrc = (ColumnsDescriptor)col.Tag;
                // Only visible columns tied to an XML node are considered, and of those only ones
                // for which at least one exported line has a control.
                if (desrc != null && desrc.XmlNode != null && col.Visible)
                {
                    //Ignore columns which are not related to the current devices, i.e. they do not represent a control in view.
                    bool hasControl = false;
                    foreach (var pair in m_linesToExport)
                    {
                        Line line = pair.Value.Line;
                        IDynControl c = line.GetControlByCID(desrc.AbsoluteCID);
                        if (c != null)
                        {
                            hasControl = true;
                            break;
                        }
                    }

                    if (hasControl)
                    {
                        columns.Add(desrc);
                        string colHeader = GetLabel(desrc, col);

                        line1.Append(string.Format(SeparatedValue, colHeader));
                        string absoluteCid = desrc.XmlNode.AbsoluteCID; //This is an absolute CID from the database

                        //Replace the wildcard (*) by the current index...
                        int index = absoluteCid.IndexOf("/*");
                        if (!string.IsNullOrEmpty(m_gridView.IdIndex) & index >= 0)
                        {
                            absoluteCid = absoluteCid.Substring(0, index) + string.Format("/{0}", m_gridView.IdIndex) + absoluteCid.Substring(index + 2);
                        }

                        line2.Append(string.Format(SeparatedValue, absoluteCid));
                    }
                }
            }

            line1.Append(NewLine);

            foreach (var pair in m_linesToExport)
            {
                string device_name = pair.Value.Line.GetDeviceID();
                line1.Append(string.Format(SeparatedValue, string.IsNullOrEmpty(device_name) ? "" : EscapeCSV(device_name)));

                string cameraID = string.Empty;
                // The camera ID cell is filled only for a video-input target with a camera; device
                // lines leave it empty, and import then reads them as whole-device rows.
                if (pair.Value.Line.IResourceView.Targets.SelectionMode == TargetMode.VideoInputs)
                {
                    if (pair.Value.Line.IResourceView.Targets.Cameras.Count() > 0)//It means there is a single camera...
                        cameraID = pair.Value.Line.IResourceView.Targets.Cameras.FirstOrDefault().ID.ToString();
                }

                line1.Append(string.Format(SeparatedValue, EscapeCSV(cameraID)));

                string name = pair.Value.Line.GetDeviceName();
                string error = string.Empty;
                bool deviceError = DeviceError(pair.Value.Line, out error);
                // The marker is appended to the name so that import can recognise and skip the
                // row.
                if (deviceError && !string.IsNullOrEmpty(error))
                {
                    name += " " + error;
                }

                line1.Append(string.Format(SeparatedValue, EscapeCSV(name)));

                bool err;
                foreach (ColumnsDescriptor desrc in columns)
                {
                    // When the device is in error, the value cells stay empty but each separator
                    // is still written, which keeps the columns aligned.
                    if (!deviceError)
                        line1.Append(GetExportString(pair.Value.Line, null, desrc.AbsoluteCID, out err, desrc.Index));
                    line1.Append(Separator);
                }

                line1.Append(NewLine);
            }

            // The filler holds three separators plus one per column; with two columns that is
            // five. Import skips these all-empty rows.
            string separator = Separator + Separator + Separator;
            foreach (ColumnsDescriptor desrc in columns)
            {
                separator += Separator;
            }

            for (int i = 1; i <= 10; i++)
            {
                line1.Append(separator + NewLine);
            }

            // Import skips this row because it starts with "*" and does not contain the ValueIDs
            // marker; line2 follows it without a line end.
            line1.Append(string.Format("* {0}{1}" + NewLine, tr("The text below contains identifiers. Do not delete if you want to import data."), separator));
            line1.Append(line2.ToString());
            SaveFile(m_exportFile, line1);
            // Detached lines are released here, right after the write has started.
            CleanupAfterExport();
        }

        /// <summary>
        /// Called when export is finished.
        /// </summary>
        private void OnExportFinished()
        {
            // Copying the delegate first means a handler removed after the null check is not
            // invoked on a null reference.
            EventHandler finished = ExportFinished;
            if (finished != null)
            {
                finished(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Cleanup is necessary for lines created manually.
        /// </summary>
        private void CleanupAfterExport()
        {
            // Only detached lines are cleaned up; lines attached to the tree remain in the tree
            // view's hands.
            if (m_linesToExport.Count > 0)
            {
                foreach (LineInfo info in m_linesToExport.Values.ToList())
                {
                    if (info != null && !info.AttachedToTree && info.Line != null)
                    {
                        info.Line.CleanupAll();
                        info.Line = null;
                    }
                }

                m_linesToExport.Clear();
            }

            m_exportLinesToLoad.Clear();
            if (m_networkScanSuspended)
            {
                NetworkScanRcpPlusDevices.Resume();
                m_networkScanSuspended = false;
            }
        }

        /// <summary>
        /// Adds a line for every device to be exported that is not already present: for a system
        /// configuration, the first live device with each configured URL ID (configured devices
        /// with no live match are skipped); for the device list, every device except unreachable
        /// ones and iSCSI devices that are not their own controller.
        /// </summary>
        private void CollectMissingLines()
        {
            if (m_resourceView.Resource == CM_Resource.SystemDevices)
            {
                foreach (SCDevice dev in m_resourceView.CurrentISystemConfig.SCDeviceCollection.Elements)
                {
                    IDevice d = DeviceManager.GetDeviceListByUrlID(dev.URL.ID).FirstOrDefault();
                    if (d != null)
                    {
                        AddLine(d);
                    }
                }
            }
            else if (m_resourceView.Resource == CM_Resource.Devices)
            {
                foreach (IDevice dev in DeviceManager.Devices)
                {
                    if (dev.ZombieTTL >= dev.MaxTTL) //it is not reachable ATM. - do not load
                    {
                        continue;
                    }

                    //Controllers represent sub-devices in list
                    IscsiDevice plusParent = dev as IscsiDevice;
                    if (plusParent != null && plusParent != plusParent.Controller)
                    {
                        continue;
                    }

                    AddLine(dev);
                }
            }
        }

        /// <summary>
        /// Adds a device line keyed by URL ID, one line per camera only when there is more than one
        /// camera, and one line per sub-device. A device "dev1" with camera keys 1 and 2 gives
        /// "dev1", "dev1_1" and "dev1_2".
        /// </summary>
        private void AddLine(IDevice device)
        {
            AddLine(device.URL.ID, (target) =>
            {
                target.AddDevice(device);
                target.SelectionMode = TargetMode.Devices;
            });

            if (device.Camera.Count > 1)
            {
                foreach (var camera in device.Camera)
                {
                    AddLine(string.Format("{0}_{1}",device.URL.ID,camera.Key), (target) =>
                    {
                        target.AddCamera(camera.Value);
                        target.SelectionMode = TargetMode.VideoInputs;
                    });
                }
            }

            foreach (var subDevice in device.SubDevices)
            {
                AddLine(subDevice.Value.URL.ID, (target) =>
                {
                    target.AddDevice(subDevice.Value);
                    target.SelectionMode = TargetMode.Devices;
                });
            }
        }

        /// <summary>
        /// A duplicate ID is ignored; an existing tree line is reused with its current load state.
        /// Otherwise the initializer runs on a new target, and a detached, not-loaded line is built
        /// with its own config XML.
        /// </summary>
        private void AddLine(string lineID, Action<IoTarget> initializeTarget)
        {
            if(m_linesToExport.ContainsKey(lineID))
            {
                return;
            }

            Line line = m_gridView.m_treeView.GetExistingLine(lineID);
            if (line != null)
            {
                m_linesToExport.Add(lineID, new LineInfo(line, true, line.State == PageState.Loaded ? LineInfoStatusEn.Loaded : LineInfoStatusEn.NotLoaded));
            }
            else
            {
                IoTarget t = new IoTarget();
                initializeTarget(t);

                int count;
                ConfigXml configXml = GridView.CreateConfigXmlCollection(t, out count);
                line = new Line(null, m_gridView.ResourceView, m_gridView.m_treeView, t, configXml, m_resourceView?.CurrentISystemConfig?.ID);
                m_linesToExport.Add(lineID, new LineInfo(line, false, LineInfoStatusEn.NotLoaded));
            }
        }

        /// <summary>
        /// Loads the not-loaded lines with at most ten loads running at once and updates the dialog
        /// after each one. ExportData runs only when nothing was cancelled or disposed.
        /// ExportFinished is raised on every path.
        /// </summary>
        private async void LoadMissingLines()
        {
            m_exportLinesToLoad = m_linesToExport.Where(l => l.Value.Status == LineInfoStatusEn.NotLoaded).
                Select(l => l.Value.Line).ToList();

            int totalToLoad = m_exportLinesToLoad.Count; //Those are out of treeview, not loaded ATM

            // With nothing to load, the export completes at once.
            if (totalToLoad == 0)
            {
                try
                {
                    ExportData();
                }
                finally
                {
                    OnExportFinished();
                }

                return;
            }

            var cts = new CancellationTokenSource();
            m_exportCancellationTokenSource = cts;

            m_progressDialog = new ProgressDialog(tr("CSV export"),
                string.Format("line {0} of {1}", 0, totalToLoad));
            m_progressDialog.Minimum = 0;
            m_progressDialog.Maximum = totalToLoad;
            m_progressDialog.Value = 0;
            m_progressDialog.ButtonCancel.Click += OnExportCancelClick;
            m_progressDialog.Show();

            bool errorOccurred = false;
            try
            {
                using (SemaphoreSlim semaphore = new SemaphoreSlim(10, 10)) // Allow max 10 concurrent tasks
                {
                    int loaded = 0;
                    var tasks = new List<Task>();

                    foreach (var line in m_exportLinesToLoad)
                    {
                        if (cts.Token.IsCancellationRequested)
                            break;

                        // Cancellation while waiting for a slot throws OperationCanceledException,
                        // which the catch below logs.
                        await semaphore.WaitAsync(cts.Token);

                        tasks.Add(LoadLineValuesAsync(line, cts.Token)
                            .ContinueWith(t =>
                            {
                                // The continuation runs on the thread pool, so the counter is
                                // incremented atomically and progress is marshalled by
                                // UpdateExportProgress. The slot is released before any fault is
                                // rethrown, so the loop never stalls on a failed load.
                                int currentLoaded = Interlocked.Increment(ref loaded);

                                UpdateExportProgress(currentLoaded, totalToLoad);
                                semaphore.Release();

                                if (t.IsFaulted)
                                {
                                    if (!cts.Token.IsCancellationRequested)
                                    {
                                        // Rethrowing makes WhenAll fault, and the general catch
                                        // then logs the message; faults after cancellation are
                                        // dropped.
                                        throw t.Exception;
                                    }
                                }
                            }, TaskScheduler.Default));
                    }

                    await Task.WhenAll(tasks);
                }

                if (!cts.Token.IsCancellationRequested && !m_disposed)
                {
                    ExportData();
                }
            }
            catch (OperationCanceledException)
            {
                CmLog.Log(LoggingType.Error, tr("Export cancelled by user."));
                errorOccurred = true;
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingType.Error, ex.Message);
                errorOccurred = true;
            }
            finally
            {
                // The field is cleared only if it still belongs to this run, so Dispose and the
                // cancel button stop using it before the source is disposed.
                if (m_exportCancellationTokenSource == cts)
                {
                    m_exportCancellationTokenSource = null;
                }

                cts.Dispose();
                DisposeProgressDialog();
                // The success path already cleans up inside ExportData, so only failures clean up
                // here.
                if (errorOccurred)
                {
                    CleanupAfterExport();
                }

                OnExportFinished();
            }
        }

        /// <summary>
        /// Wraps the callback-based LoadValues in a task. A null line completes with false, and an
        /// already loaded line completes at once. The callback marks the line Loaded or Error from
        /// its final state, and a thrown exception marks it Error and faults the task.
        /// </summary>
        private Task LoadLineValuesAsync(Line line, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();

            if (line == null)
            {
                tcs.SetResult(false);
                return tcs.Task;
            }

            try
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    tcs.SetCanceled();
                    return tcs.Task;
                }

                if (line.State == PageState.Loaded)
                {
                    UpdateLineInfoStatus(line, LineInfoStatusEn.Loaded);
                    tcs.SetResult(true);
                    return tcs.Task;
                }

                line.LoadValues(p =>
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // TrySet is used because the task may already be completed, for example by
                        // cancellation, before the callback arrives.
                        tcs.TrySetCanceled();
                        return;
                    }

                    UpdateLineInfoStatus(line, line.State == PageState.Loaded ? LineInfoStatusEn.Loaded : LineInfoStatusEn.Error);
                    tcs.TrySetResult(true);
                });
            }
            catch (Exception ex)
            {
                UpdateLineInfoStatus(line, LineInfoStatusEn.Error);
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Lines whose ID is not in the export dictionary are ignored; only the LineInfo object
        /// changes, never the dictionary itself.
        /// </summary>
        private void UpdateLineInfoStatus(Line line, LineInfoStatusEn status)
        {
            string lineID = line.GetLineID();
            LineInfo info;
            if (m_linesToExport.TryGetValue(lineID, out info))
            {
                info.Status = status;
            }
        }

        private void UpdateExportProgress(int value, int total)
        {
            if (m_progressDialog == null || m_progressDialog.IsDisposed)
            {
                return;
            }

            // Progress comes from thread-pool continuations, so the update is posted to the
            // dialog's thread and the dialog is checked again, because it may be disposed between
            // posting and running.
            m_progressDialog.BeginInvoke((Action)(() =>
            {
                if (m_progressDialog == null || m_progressDialog.IsDisposed)
                {
                    return;
                }

                m_progressDialog.Value = value;
                m_progressDialog.DisplayText = string.Format("line {0} of {1}", value, total);
            }));
        }

        private void OnExportCancelClick(object sender, EventArgs e)
        {
            if (m_exportCancellationTokenSource != null)
            {
                m_exportCancellationTokenSource.Cancel();
            }
        }
        #endregion
        #endregion
        #region [Import from CSV]
        /// <summary>
        /// This function returns line count in the source file
        /// </summary>
        /// <param name="file">Full path to the source file</param>
        /// <returns>Number of lines present in the file</returns>
        async Task<int> GetLineCount(string file)
        {
            // Reads the whole file once, only to size the import progress. Any error is swallowed
            // and the count so far is returned, 0 when the file cannot be opened. The encoding
            // here comes from a byte-order mark and not from Encoding, which the count does not
            // depend on.
            FileStream fileStreamLine = null;
            StreamReader reader;
            int count = 0;
            try
            {
                fileStreamLine = new FileStream(file, FileMode.Open, FileAccess.Read);
                reader = new StreamReader(fileStreamLine, true);

                while (!reader.EndOfStream)
                {
                    await reader.ReadLineAsync();
                    count++;
                }
            }
            catch { }
            finally
            {
                if (fileStreamLine != null)
                {
                    fileStreamLine.Dispose();
                }
            }

            return count;
        }

        /// <summary>
        /// Returns false for a missing file, a failed wait, devices whose values did not load in
        /// time or a file that matches no page, and true once every target line has loaded. Parsing
        /// problems only add messages and do not decide the result.
        /// </summary>
        public async Task<bool> ImportDataAsync(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                ImportMessages.Add(new ImportMessage(new FileNotFoundException().Message, MessageBoxIcon.Error));
                return false;
            }

            FileStream fileStreamLine = null;
            int totallines = await GetLineCount(file);
            try
            {
                fileStreamLine = new FileStream(file, FileMode.Open, FileAccess.Read);
                StreamReader reader = new StreamReader(fileStreamLine, Encoding, true);

                ParsingItemEn mode = ParsingItemEn.Header;
                // The counter is incremented after each read, so "line - 1" in the messages is the
                // 1-based number of the row just read.
                int line = 1;
                while (!reader.EndOfStream)
                {
                    m_gridView.UpdateImportStatus(string.Format(ParsingCSV, line, totallines), line, totallines);

                    String data = await reader.ReadLineAsync();
                    string sLine = data;
                    line++;
                    if (string.IsNullOrEmpty(sLine))
                    {
                        continue;
                    }

                    // Skips comment rows such as the exported "*" notice, except a row that also
                    // carries the ValueIDs marker.
                    if (sLine.StartsWith("*") && !sLine.Contains(ValueIDs))
                    {
                        continue;
                    }

                    // Each physical line is parsed on its own, so quoted fields cannot span lines;
                    // export avoids this by replacing line breaks in values with spaces.
                    TextFieldParser csvParser = new TextFieldParser(new System.IO.StringReader(sLine));
                    csvParser.HasFieldsEnclosedInQuotes = true;
                    csvParser.SetDelimiters(Separator);
                    string[] founds = csvParser.ReadFields();
                    csvParser.Close();

                    // ReadFields returns null when no fields can be read; this ends parsing and
                    // later stops the unresolved-column warnings.
                    if (founds == null)
                    {
                        ImportMessages.Add(new ImportMessage(InvlidDelimiter, MessageBoxIcon.Warning));
                        break;
                    }

                    // Rows of only separators, such as the export's filler rows, are skipped.
                    if (founds.All(l => string.IsNullOrEmpty(l)))
                        continue;

                    // Maps the first non-empty cell after the marker to Headers[3] and each later
                    // cell by its distance from that one. With cells "ValueIDs", "", "", "",
                    // "/A/x", "/B/y", "/A/x" goes to Headers[3] and "/B/y" to Headers[4]. A blank
                    // cell leaves its header unresolved, and cells beyond Headers are ignored.
                    if (sLine.Contains(ValueIDs))
                    {
                        int h = 3;
                        int index = -1;
                        for (int i = 0; i < founds.Length; i++)
                        {
                            if (founds[i] == ValueIDs || string.IsNullOrEmpty(founds[i]))
                            {
                                continue;
                            }

                            if (index == -1)
                            {
                                index = i;
                            }

                            int j = i - index;
                            if (j+h >= Headers.Count)
                            {
                                continue;
                            }

                            Headers[h + j].AbsoluteCID = founds[i];
                        }

                        continue;
                    }
                    //Header
                    if (mode == ParsingItemEn.Header)
                    {
                        // The first row that is not skipped is taken as the header row and
                        // replaces Headers and Version.
                        Headers = Header.Parse(founds, out Version);
                        mode = ParsingItemEn.Devices;
                        continue;
                    }

                    //Data
                    if (mode == ParsingItemEn.Devices)
                    {
                        // Building the entry already resolves the device and its tree node; rows
                        // with an error marker, no device, an ambiguous device or no tree node are
                        // reported and left out of Entries.
                        Entry en = new Entry(this, founds);
                        if (DeviceErrors.Any(d => en.Name.Contains(d)))
                        {
                            ImportMessages.Add(new ImportMessage(string.Format(ErrorDevice, en.DeviceUrlId, line - 1), MessageBoxIcon.Warning));
                            continue;
                        }

                        IDevice device;
                        bool multiple;
                        if (!en.TryGetDevice(out device, out multiple))
                        {
                            ImportMessages.Add(new ImportMessage(string.Format(GridViewCSV.NoDev, en.DeviceUrlId + ' ' + en.Name, line - 1), MessageBoxIcon.Error));
                            continue;
                        }

                        if (multiple)
                        {
                            ImportMessages.Add(new ImportMessage(string.Format(GridViewCSV.Ambiguous, device.URL.ID, line - 1), MessageBoxIcon.Warning));
                            continue;
                        }

                        if (en.TargetNode == null)
                        {
                            ImportMessages.Add(new ImportMessage(string.Format(GridViewCSV.NoDevInTree, device.URL.ID), MessageBoxIcon.Warning));
                            continue;
                        }

                        // A camera row targets the camera stored under its ID; other rows target
                        // the whole device.
                        var target = (en.Mode != TargetMode.VideoInputs) ? new IoTarget(en.Device) : new IoTarget(en.Device.Camera[en.CameraID]);
                        en.Target = target;

                        Entries.Add(en);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends parsing, but processing goes on with the entries read so far.
                ImportMessages.Add(new ImportMessage(e.Message, MessageBoxIcon.Error));
            }
            finally
            {
                if (fileStreamLine != null)
                {
                    fileStreamLine.Close();
                    fileStreamLine.Dispose();
                }
            }

            List<IDevice> devices = Entries.Where(e => e.Target != null).Select(e => e.Device).Distinct().ToList();
            m_gridView.UpdateImportStatus(string.Format(LoadingInitialValues, 0, devices.Count()), 0, 100);
            // Used as a one-shot signal; the callback releases only while the count is 0, so the
            // maximum count of 1 is never exceeded.
            var semaphore = new System.Threading.SemaphoreSlim(0, 1);
            int toLoad = devices.Count;
            int loaded = 0;
            DeviceManager.LoadInitialValues(devices, LoadInitialValuesMode.MissingValuesOnly, (r) => { if (semaphore.CurrentCount == 0) semaphore.Release(); }, () => m_gridView.UpdateImportStatus(string.Format(LoadingInitialValues, ++loaded, toLoad), loaded, toLoad));
            try
            {
                // There is no timeout here; only m_token ends the wait early, and then import
                // returns false.
                await semaphore.WaitAsync(m_token);
            }
            catch (Exception e)
            {
                ImportMessages.Add(new ImportMessage(e.Message, MessageBoxIcon.Error));
                return false;
            }

            // Iterating a copy lets devices that are not authenticated be removed, with a status
            // warning for each.
            foreach (var dev in devices.ToList())
            {
                if (dev.Status != DeviceStatus.Authenticated)
                {
                    ImportMessages.Add(new ImportMessage(string.Format(Status, DeviceStatusTr[dev.Status]), MessageBoxIcon.Warning, dev.URL.ID));
                    devices.Remove(dev);
                }
            }

            if (Version == VersionEn.V_10)
            {
                // Version 1.0 files have no ValueIDs row, so the CIDs are read from an XML file
                // with the same name and the .xml extension.
                OpenXML(Path.ChangeExtension(file, ".xml"));
            }
            
            // Headers past the fixed ones that still have no CID are reported, unless the
            // delimiter was invalid.
            if(!ImportMessages.Any(x => x.Message == InvlidDelimiter))
            {
                foreach (var h in Headers.Skip(Entry.FixedHeaders).Where(h => string.IsNullOrEmpty(h.AbsoluteCID)))
                {
                    ImportMessages.Add(new ImportMessage(string.Format(ColumnResolvingError, h.Label), MessageBoxIcon.Warning));
                }
            }

            ConfigXml cfg = m_gridView.GetConfigXmlSuperSet(new IoTarget(devices.ToList()));
            string index_from_csv = null;

            //Create a configuration xml (superset of all the target configXmlPages)
            Dictionary<string, ConfigXmlPage> pages = new Dictionary<string, ConfigXmlPage>();
            // The first header carrying an index decides the index shown; each header adds the
            // non-custom pages containing its CID, or else the first page with a group and child
            // whose CID is a prefix of it.
            foreach (var h in Headers)
            {
                if (h.IdIndex != null && index_from_csv == null)
                {
                    index_from_csv = h.IdIndex;
                }

                //Find pages where the control refered in CSV can be found
                bool found = false;
                foreach (var x in cfg.GetElement(h.AbsoluteCID).Where(e => e.Page.PageGroup != CustomView.CustomName))
                {
                    if (!pages.ContainsKey(x.Page.AbsoluteCID))
                    {
                        pages.Add(x.Page.AbsoluteCID, x.Page);
                        found = true;
                    }
                }

                //If not found, create a custom page...
                if (!found)
                {
                    foreach (var grupa in cfg.ConfigXmlPages)
                    {
                        foreach (var grp in grupa.ConfigXmlGroups.Where(x => h.AbsoluteCID.StartsWith(x.AbsoluteCID)))
                        {
                            if (grp.ConfigXmlChildNodes.Any(c => h.AbsoluteCID.StartsWith(c.AbsoluteCID) || c.AbsoluteCID == h.AbsoluteCID))
                            {
                                if (pages.ContainsKey(grupa.AbsoluteCID))
                                {
                                    break;
                                }

                                pages.Add(grupa.AbsoluteCID, grupa);
                                break;
                            }
                        }
                    }
                }
            }
            
            // An empty set means no column of the file matched any page.
            if (pages.Count == 0)
            {
                ImportMessages.Add(new ImportMessage(Nocolumns, MessageBoxIcon.Error));
                return false;
            }
            
            // One page is used as it is; several pages are merged into a custom page whose CID
            // comes from the file name, so "my export.csv" gives "/Import_my_export".
            ConfigXmlPage page = pages.Count() > 1 ?
                CreateCustomPage(cfg, Headers.Skip(Entry.FixedHeaders), "/Import_" + Path.GetFileNameWithoutExtension(file).Replace(' ','_')):
                pages.Values.FirstOrDefault();

            // Only nodes of authenticated devices are awaited and imported into.
            var nodes = Entries.Where(e => e.TargetNode != null && e.Device.Status == DeviceStatus.Authenticated).
                Select(e => e.TargetNode).
                ToList();

            // Ignores lines of other nodes or other pages; the matching entry is looked up by tree
            // node.
            Action<Line> onLineLoaded = (loadedLine) =>
            {
                if (!nodes.Contains(loadedLine.Node))//the node does not belong to the device list supplied in the file.
                {
                    return;
                }

                if (loadedLine.ConfigXmlPage == null || loadedLine.ConfigXmlPage.AbsoluteCID != page.AbsoluteCID)
                {
                    return;
                }

                LineLoaded(nodes, loadedLine, Entries.FirstOrDefault(e => e.TargetNode == loadedLine.Node), semaphore);
            };
            // The handler reads the captured semaphore variable when it runs, so the reassignment
            // below also switches it to the new semaphore; subscribing before SetExternalConfig
            // means no load event is missed.
            m_gridView.m_treeView.lineLoaded += onLineLoaded;

            //LineLoaded could be fired before semaphore.WaitAsync() - this is the reason why semaphore must be reinitialized here
            semaphore = new System.Threading.SemaphoreSlim(0, 1);

            if (page != null)
            {
                //set the configuration & selection modes
                m_gridView.SetExternalConfig(new IoTarget(devices), cfg, page, index_from_csv, nodes);
            }
            else
            {
                ImportMessages.Add(new ImportMessage(Nocolumns, MessageBoxIcon.Error));
                return false;
            }

            m_gridView.UpdateImportStatus(string.Format(tr(GridViewCSV.LoadingLines), 0, nodes.Count()), 0, nodes.Count);
            try
            {
                // Waits at most 120000 ms; on timeout or cancellation, each node whose line has
                // not loaded is reported by URL ID and import returns false.
                if (!await semaphore.WaitAsync(120000, m_token))
                {
                    foreach (var n in nodes)
                    {
                        Line l = m_gridView.m_treeView.GetExistingLine(n);
                        if (l == null || l.State != PageState.Loaded)
                            ImportMessages.Add(new ImportMessage(GridViewCSV.s_noDataLoaded, MessageBoxIcon.Warning, GetDeviceUrl(n)));
                    }

                    return false;
                }
            }
            catch (Exception e)
            {
                ImportMessages.Add(new ImportMessage(e.Message, MessageBoxIcon.Error));
                foreach (var n in nodes)
                {
                    Line l = m_gridView.m_treeView.GetExistingLine(n);
                    if (l == null || l.State != PageState.Loaded)
                        ImportMessages.Add(new ImportMessage(GridViewCSV.s_noDataLoaded, MessageBoxIcon.Warning, GetDeviceUrl(n)));
                }

                return false;
            }
            finally
            {
                // The handler is always removed, so later loads in the grid no longer write
                // imported values.
                m_gridView.m_treeView.lineLoaded -= onLineLoaded;
            }

            return true;
        }

        #region [CreateCustomPage]
        /// <summary>
        /// This function creates custom page form selected columns
        /// </summary>
        /// <param name="configXml">Config xml collection which represent collection of pages</param>
        /// <param name="headers">Selected headers which we want to show in the custom page</param>
        /// <param name="absoluteCID">Absolutes CID of custom page</param>
        /// <returns>Instance of custom ConfigXmlPage</returns>
        internal ConfigXmlPage CreateCustomPage(ConfigXml configXml, System.Collections.Generic.IEnumerable<GridViewCSV.Header> headers, string absoluteCID)
        {
            // Returns null when there is no configuration. Otherwise the new page gets one element
            // per header that has a CID, and it is appended to the configuration's pages.
            ConfigXmlPage custom = null;
            if (configXml != null)
            {
                custom = new ConfigXmlPage(configXml);
                custom.Name = tr("Dynamic page");
                custom.ID = absoluteCID.TrimStart("/".ToCharArray());
                custom.PageGroup = CustomView.CustomName;
                custom.AbsoluteCID = absoluteCID;
                (custom.Attributes as AttributesClass).Add("showOnTargetMode", "all");
                // Add a group
                var group = GridView.CreateDefaultGroup(custom);

                // Add the selected nodes as elements to the group
                foreach (GridViewCSV.Header h in headers)
                {
                    if (!string.IsNullOrEmpty(h.AbsoluteCID))
                    {
                        string CId = h.AbsoluteCID;
                        var elements = custom.Parent.GetElement(h.AbsoluteCID);
                        // When the wildcard CID matches nothing, the CID as read from the file,
                        // with its concrete index, is used.
                        if (elements == null || elements.Count == 0)//try to clean first in this case
                        {
                            CId = h.AbsoluteCIDfromCSV;
                        }

                        GridView.CreateElement(custom, group, CId, h.Label);
                    }
                }

                configXml.ConfigXmlPages.Add(custom);
            }

            return custom;
        }
        #endregion

        /// <summary>
        /// Returns an empty string for a null node or a node without a source object.
        /// </summary>
        string GetDeviceUrl(DBTreeListViewNode node)
        {
            if (node == null)
            {
                return string.Empty;
            }

            if (node.DBSourceObject == null)
            {
                return string.Empty;
            }

            return node.DBSourceObject.URL.ID;
        }

        /// <summary>
        /// Counts the loaded nodes for progress and then, for each value of the entry, compares the
        /// file's text with the control's current export text; only differing, writable values are
        /// set. The semaphore is released once every awaited node has loaded.
        /// </summary>
        private void LineLoaded(IEnumerable<DBTreeListViewNode> nodes, Line line, Entry entry, System.Threading.SemaphoreSlim semaphore = null)
        {
            if (line == null)
            {
                return;
            }

            int loaded = 0;
            foreach (var n in nodes)
            {
                Line l = m_gridView.m_treeView.GetExistingLine(n);
                if (l != null && l.State == PageState.Loaded)
                {
                    loaded++;
                }
            }

            try
            {
                string device = GetDeviceUrl(line.Node);

                m_gridView.UpdateImportStatus(string.Format(GridViewCSV.LoadingLines, loaded, nodes.Count()), loaded, nodes.Count());

                // Lines without an entry or with devices that are not authenticated get the error
                // message and no values.
                if (entry == null || !ImportAllowed(line))
                {
                    ImportMessages.Add(new ImportMessage(string.Format(GridViewCSV.DevicestatusNotAuth), MessageBoxIcon.Error, device));
                    return;
                }

                //For every single header, find a column (tag) and import the data (if allowed)
                for (int i = 0; i < entry.Values.Count; i++)
                {
                    int headerIndex = i + Entry.FixedHeaders;
                    if (headerIndex >= Headers.Count)
                    {
                        break;
                    }

                    var h = Headers[headerIndex];
                    var cid = h.AbsoluteCID;
                    string[] csv = new string[] { null, null };
                    bool err = false, errX = false;
                    int colIndex = -1;
                    // The tree column is found by absolute CID, or else by the label GetLabel
                    // builds; colIndex stays -1 when neither matches.
                    for (int x = 0; x < m_resourceView.Tree.Columns.Count; x++)
                    {
                        ColumnsDescriptor desc = m_resourceView.Tree.Columns[x].Tag as ColumnsDescriptor;
                        if (desc == null)
                        {
                            continue;
                        }

                        if (desc.AbsoluteCID == cid)
                        {
                            colIndex = x;
                            break;
                        }
                        else if(GetLabel(desc, m_resourceView.Tree.Columns[x]) == h.Label)
                        {
                            colIndex = x;
                            break;
                        }
                    }

                    // Two comparison forms are built, with and without the =" ... " numeric
                    // wrapping. For a non-numeric control holding 5, the file cell ="5" matches
                    // neither form at first, becomes 5 after UnescapeCSV, matches csv[1] and is
                    // left unwritten.
                    csv[0] = GetExportString(line, line.Node, cid, out err, colIndex);
                    csv[1] = GetExportString(line, line.Node, cid, out errX, colIndex, false);

                    //Import the value into the control from TreeListView
                    string val = entry.Values[i];

                    if (!csv.Contains(val))
                    {
                        val = UnescapeCSV(val);
                        if (!csv.Contains(val) &&
                            !(isNotValue(val) || err || errX))
                        {
                            var control = line.GetControlByCID(h.AbsoluteCID);
                            if (control != null)
                            {
                                if (ImportAllowed(control))
                                {
                                    control.CsvValue = val;
                                    // Reading the value back detects a control that did not accept
                                    // the new text.
                                    if (control.CsvValue != val)
                                    {
                                        ImportMessages.Add(new ImportMessage(string.Format(CanNotSet, h.Label), MessageBoxIcon.Warning, device));
                                    }
                                }
                                else
                                {
                                    ImportMessages.Add(new ImportMessage(string.Format(ImpotRestriction, h.Label), MessageBoxIcon.Warning, device));
                                }
                            }
                            else if (!string.IsNullOrEmpty(val))
                            {
                                string error;
                                // Device access values can only be imported in the system-devices
                                // view.
                                if (h.AbsoluteCID.StartsWith("/Identification/DeviceAccess/") &&
                                    m_resourceView.Resource != CM_Resource.SystemDevices)
                                {
                                    error = tr("The view \"My devices\" is required to import '{0}'");
                                    ImportMessages.Add(new ImportMessage(string.Format(error, h.Label), MessageBoxIcon.Warning, device));
                                }
                                else
                                {
                                    DBProperty property = DBProperty.Undefined;
                                    // Tells device properties apart from plain missing controls:
                                    // identification CIDs are matched against the known-column
                                    // suffixes, and otherwise the matched tree column is asked for
                                    // its known property.
                                    if (h.AbsoluteCID.StartsWith("/Identification"))
                                    {
                                        foreach (var pair in GridViewTree.KnownColumns)
                                        {
                                            string known = pair.Value.FirstOrDefault();
                                            if (known != null &&
                                                h.AbsoluteCID.EndsWith(known))
                                            {
                                                property = pair.Key;
                                                break;
                                            }
                                        }
                                    }

                                    if(property == DBProperty.Undefined && colIndex >= 0 &&
                                       m_resourceView.Tree.Columns.Count > colIndex)
                                    {
                                        var c = m_resourceView.Tree.Columns[colIndex];
                                        if(c != null)
                                        {
                                            property = GridViewTree.GetKnownProperty(c);
                                        }
                                    }

                                    if (property != DBProperty.Undefined)
                                    {
                                        error = tr("Cannot import device property '{0}'");
                                        ImportMessages.Add(new ImportMessage(string.Format(error, h.Label), MessageBoxIcon.Warning, device));
                                    }
                                    else
                                    {
                                        error = tr("Missing control '{0}'");
                                        ImportMessages.Add(new ImportMessage(string.Format(error, h.Label), MessageBoxIcon.Warning, device));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // The release fires only when the last awaited node has loaded and the semaphore
                // is still empty, which keeps the count within its maximum of 1.
                if (semaphore != null && nodes.Count() > 0 && nodes.Count() == loaded && semaphore.CurrentCount == 0)
                    semaphore.Release();
            }
        }

        /// <summary>
        /// Returns true if the line has target devices and all of them are authenticated
        /// </summary>
        private bool IsDevAuthenticated(Line line)
        {
            // A target without devices, such as one with only cameras, counts as not
            // authenticated.
            if (line.IResourceView != null && line.IResourceView.Targets.Devices.Count() > 0)
            {
                return line.IResourceView.Targets.Devices.All(d => d.Status == DeviceStatus.Authenticated);
            }

            return false;
        }

        private bool IsControlLoaded(IDynControl control)
        {
            if (control == null)
            {
                return false;
            }

            // Only the Loaded state counts; loading, saving or error states return false.
            bool b = control.State == ControlState.Loaded;
            return b;
        }

        private bool IsSameNumber(string value, string curretVal)
        {
            int n1, n2;
            // Both strings must parse as integers: "007" and "7" are equal, while "1.5" never
            // matches.
            return int.TryParse(value, out n1) && int.TryParse(curretVal, out n2) && n1 == n2;
        }

        /// <summary>
        /// Returns true if control on the line are allowed to be changes
        /// </summary>
        private bool ImportAllowed(Line line)
        {
            if (line == null)
            {
                return false;
            }

            if (line.IResourceView == null)
            {
                return false;
            }

            if (line.IResourceView.Targets == null)
            {
                return false;
            }

            // The line needs at least one target device, and every one of them must be
            // authenticated.
            if (line.IResourceView.Targets.Devices == null || line.IResourceView.Targets.Devices.Count() == 0 ||
                line.IResourceView.Targets.Devices.Any(x => x.Status != DeviceStatus.Authenticated))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether import is allowed for this specific control
        /// </summary>
        /// <param name="control">Specific control we want change</param>
        private bool ImportAllowed(IDynControl control)
        {
            // Disabled and read-only controls, date-time pickers, labels, and controls that are
            // disabled in offline configuration are never written from a file.
            if (control == null || control.AlwaysDisabled || control.ReadOnly)
            {
                return false;
            }

            if (control.Info.ConfigXmlNode.Attributes.Get("control") == "datetimepicker")
            {
                return false;
            }

            if (control.Info.ConfigXmlNode.Attributes.Get("control") == "label")
            {
                return false;
            }

            string disableif = null;
            if (control.Info.ConfigXmlNode != null &&
                control.Info.ConfigXmlNode.Attributes.TryGetValue("disableif", out disableif) &&
                disableif != null && disableif.Contains("offlineconfiguration"))
            {
                return false;
            }

            return true;
        }

        private bool isNotValue(string text)
        {
            // "[]" and shorter texts are treated as values; "[x]" is a marker.
            if (text.Length <= 2)
            {
                return false;
            }

            if (text.First() == '[' && text.Last() == ']')
            {
                return true;
            }

            return false;
        }
        #endregion

        Entry FindEntry(Line line)
        {
            foreach (var entry in Entries)
            {
                // Matches by the line's first target device; First throws when the target has no
                // devices.
                if (entry.Device != null && entry.Device == line.IResourceView.Targets.Devices.First())
                {
                    return entry;
                }
            }

            return null;
        }

        /// <summary>
        /// Any problem with the file, such as a missing file or a load error, leaves the headers
        /// unchanged.
        /// </summary>
        public void OpenXML(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return;
            }

            var doc = XmlTools.GetXmlDocumentFromFile(file, false);
            if (!string.IsNullOrEmpty(doc.Error))
            {
                return;
            }

            // The XmlElementCID of each ValueInfo node is assigned to the next header in order,
            // starting after the three fixed headers.
            int index = 3;
            foreach (XmlNode docNode in doc.XmlDocument.ChildNodes)
            {
                if (docNode.LocalName != "TableViewTemplate")
                {
                    continue;
                }

                foreach (XmlNode node in docNode.ChildNodes)
                {
                    if (node.LocalName != "ValueInfo")
                    {
                        continue;
                    }

                    if(Headers.Count <= index)
                    {
                        break; //Compatibility with previous release with the faulty export identifier (finalizeXML)
                    }

                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        if (childNode.LocalName == "XmlElementCID")
                        {
                            Header h = Headers[index];
                            h.AbsoluteCID = childNode.InnerText;
                            break;
                        }
                    }

                    index++;
                }
            }
        }

        /// <summary>
        /// Async void, so callers are not told when the write ends or fails; errors only show a
        /// message box.
        /// </summary>
        private async void SaveFile(string name, StringBuilder value)
        {
            try
            {
                // Deleting first makes FileMode.Append start from an empty file; a failed delete
                // is ignored, and the write then appends to what is left.
                if (File.Exists(name))
                {
                    File.Delete(name);
                }
            }
            catch
            { }
            // GetBytes writes no byte-order mark; import reads with the configured Encoding and
            // still honours a mark if one is present.
            byte[] buffer = Encoding.GetBytes(value.ToString());

            try  // Async write with FileShare.None (no other writers while saving) to avoid blocking the UI level
            {
                using (FileStream sourceStream = new FileStream(name, FileMode.Append, FileAccess.Write, FileShare.None, 4096, true))
                {
                    await sourceStream.WriteAsync(buffer, 0, buffer.Length);
                }
            }
            catch (Exception e)
            {
                TopMostMessageBox.Show(e.Message, GridViewCSV.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #region [CSV Tools]

        /// <summary>
        /// Encodes a value so that it can be written into a CSV file
        /// </summary>
        /// <param name="csvItem">Raw value</param>
        /// <returns>Value encoded for the CSV file</returns>
        private string EscapeCSV(string csvItem, bool trimEnd = true)
        {
            // For example, He said "hi", ok becomes "He said ""hi"", ok": the quotes are doubled
            // first, and the result is wrapped because it contains a quote and a comma.
            if (csvItem.Contains(Quote))
            {
                csvItem = csvItem.Replace(Quote, QuoteEsc); //Preppend special chars with quote character
            }

            if (csvItem.Contains(EndLine))
            {
                csvItem = csvItem.Replace(EndLine, " ");
            }

            if (csvItem.Contains(NewLine))
            {
                csvItem = csvItem.Replace(NewLine, " ");
            }

            if (csvItem.IndexOfAny(CharsToQuote) > -1)
            {
                //No quoting necessary if string does not contain a special character
                csvItem = Quote + csvItem + Quote;
            }

            // Trimming only changes unquoted values, because a quoted value ends with a quote.
            if (trimEnd)
            {
                csvItem = csvItem.TrimEnd(EndSpace);
            }

            return csvItem;
        }

        /// <summary>
        /// Removes the =" ... " numeric wrapper first and then outer quotes, turning doubled quotes
        /// back into single ones. For example, ="12" gives 12 and "a""b" gives a"b; the bare
        /// strings =" and "" are left as they are.
        /// </summary>
        private string UnescapeCSV(string csvItem)
        {
            if (csvItem.StartsWith(EqQuote) && csvItem.EndsWith(Quote) && csvItem.Length > 3)
            {
                csvItem = csvItem.Substring(2, csvItem.Length - 3);
            }

            if (csvItem.StartsWith(Quote) && csvItem.EndsWith(Quote) && csvItem.Length > 2)
            {
                csvItem = csvItem.Substring(1, csvItem.Length - 2);
                if (csvItem.Contains(QuoteEsc))
                {
                    csvItem = csvItem.Replace(QuoteEsc, Quote);  //Replace quote escaped with the real one
                }
            }

            return csvItem;
        }
        #endregion
        #endregion
    }
}
