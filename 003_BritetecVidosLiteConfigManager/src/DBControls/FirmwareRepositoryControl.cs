/*
 * Shows the state of a firmware download store as one horizontal strip: a status chip, a download
 * or install button, a progress bar, a middle icon with a status label, and retry and options
 * buttons pinned at the right. Outside code drives it through the public SetState methods, which
 * move onto the UI thread, set the private State, set up the child controls and then re-run
 * UpdateItemVisibility to divide the width. Assigning Devices picks devices that have not been
 * checked yet and raises a CheckForUpdates request at once, or queues them while a connection
 * test, check or download is running. A later State change drains that queue into a single
 * request. A one-minute timer refreshes the "Synced … ago" text, and resize, handle-creation and
 * layout events recompute which items fit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Components.SoftwareUpdate;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Label = Britetec.VidosLite.ConfigManager.Design.GalvoBex.Label;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public class FirmwareRepositoryControl : UserControl, IFirmwareRepositoryControl
    {
        /// <summary>
        /// Translates a user-visible string using this class's name as the context; every text
        /// shown by the control goes through it.
        /// </summary>
        public static string tr(string text) => Translator.Translate(nameof(FirmwareRepositoryControl), text);

        /// <summary>
        /// Devices that arrived while the control was busy; the State setter drains them into one
        /// CheckForUpdates request when the state next changes away from ConnectionTest,
        /// CheckingForUpdates, Downloading, UpdatesReady or Error.
        /// </summary>
        private ConcurrentQueue<IDevice> m_devicesCheckPendding = new ConcurrentQueue<IDevice>();
        /// <summary>
        /// Device IDs (device.URL.ID) already selected for an update check. Entries are only ever
        /// added, so each ID is requested through the Devices setter at most once while this
        /// control exists.
        /// </summary>
        private List<string> m_devicesChackedForUpdates = new List<string>();
        /// <summary>
        /// Backing field for State; assign through State so the pending queue gets drained on a
        /// change.
        /// </summary>
        private FirmwareRepositoryState m_state;
        /// <summary>
        /// Raised with the requested action and its devices; InstallUpdates passes null,
        /// DownloadUpdates and CheckForUpdates pass device lists.
        /// </summary>
        public event EventHandler<FirmwareRepositoryActionEventArgs>? ActionRequested;
        public event EventHandler? OptionsRequested;
        /// <summary>
        /// Time of the last sync, shown by TimeSinceLastSync; null produces the "Never synced"
        /// text. Set by SetStateConnectionCheck and by SetStateUpdatesAvailable when the update is
        /// not local.
        /// </summary>
        private DateTime? m_lastSync;
        private System.Timers.Timer m_timer;
        private readonly IOfflineFirmwareStore m_offlineFirmwareStore;
        /// <summary>
        /// Null until Devices is first assigned; SetStateUpdatesAvailable enumerates it without a
        /// null check.
        /// </summary>
        private IEnumerable<IDevice> m_devices;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Throws ArgumentNullException for a null store, builds and styles the child controls,
        /// hooks the layout handlers, enters ConnectionTest and starts the refresh timer.
        /// </summary>
        public FirmwareRepositoryControl(IOfflineFirmwareStore offlineFirmwareStore)
        {
            m_offlineFirmwareStore = offlineFirmwareStore ?? throw new ArgumentNullException(nameof(offlineFirmwareStore));
            // Must run before everything below, which configures the child controls this call
            // creates.
            InitializeComponent();
            
            // Set initial font and color for the right label
            m_labelRight.Font = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font;
            m_labelRight.ForeColor = ColorScheme.TextDisabled;
       
            m_iconMiddle.ForeColor = ColorScheme.TextDisabled;
            m_iconMiddle.Icon = "\uE0F2";
            m_iconMiddle.IconSize = WinUtil.ICON_SIZE;
            
            // Configure options button
            m_optionsButton.ForeColor = ColorScheme.TextDisabled;
            m_optionsButton.Icon = "\uE8B3";
            m_optionsButton.IconSize = WinUtil.ICON_SIZE;
            m_optionsButton.ToolTip = tr("Firmware update configuration");
            m_optionsButton.Enabled = false; // We use the devices list for all options
            SetupButtonHoverEffects(m_optionsButton);
            
            // Configure retry button
            m_retryButton.ForeColor = ColorScheme.TextDisabled;
            m_retryButton.Icon = "\uE8B4";
            m_retryButton.IconSize = WinUtil.ICON_SIZE;            
            // Sets the tooltip to the base text only; SetInfo later appends the current status
            // text.
            SetSyncButtonToolTip();            
            SetupButtonHoverEffects(m_retryButton);
            
            // Setup hover effects for download button
            SetupButtonHoverEffects(m_downloadButton);
            
            // Handle resizing to position icon buttons
            Resize += OnResizeEvent;
            // UpdateItemVisibility returns early until the flow panel has a window handle, so
            // handle creation triggers a first complete pass.
            HandleCreated += OnResizeEvent;
            m_flowLayout.Resize += OnResizeEvent;
            Layout += FirmwareRepositoryControl_Layout;
            
            // Subscribed to Click despite the handler's name, so it runs on a full click, not on
            // press.
            m_downloadButton.Click += OnDownloadButtonMouseDown;
            
            // Setup periodic timer to refresh "TimeSinceLastSync"
            State = FirmwareRepositoryState.ConnectionTest;
            m_timer = new System.Timers.Timer(60 * 1000);
            // Makes Elapsed run on this control's UI thread, so OnTimer can write to the label
            // directly.
            m_timer.SynchronizingObject = this;
            m_timer.Elapsed += OnTimer;
            m_timer.Start();

            // Initial layout pass with the sizes set by InitializeComponent.
            UpdateItemVisibility();
        }

        /// <summary>
        /// Combines the translated base text with the optional status on a new line, for example
        /// "Synchronize to Download Store" plus "\r\n" plus "Synced just now"; null or empty text
        /// leaves only the base line.
        /// </summary>
        private void SetSyncButtonToolTip(string? text = null)
        {
            StringBuilder sb = new StringBuilder(tr("Synchronize to Download Store"));
            if(!string.IsNullOrEmpty(text))
            {
                sb.Append("\r\n");
                sb.Append(text);
            }

            m_retryButton.ToolTip = sb.ToString();
        }

        /// <summary>
        /// Refreshes only in the idle states. In the other states the label holds different text,
        /// such as the check count, the remaining time or an error message, which a refresh would
        /// overwrite.
        /// </summary>
        private void OnTimer(object? sender, ElapsedEventArgs e)
        {
            switch (State)
            {
                case FirmwareRepositoryState.Connected:
                case FirmwareRepositoryState.NoUpdates:
                case FirmwareRepositoryState.UpdatesAvailable:
                case FirmwareRepositoryState.UpdatesReady:
                    // Refresh the "Last sync" label every minute
                    if (m_lastSync != null)
                    {
                        m_labelRight.Text = TimeSinceLastSync;
                    }
                    break;
            }
        }

        /// <summary>
        /// Chooses the action from State: UpdatesReady requests InstallUpdates with no devices,
        /// UpdatesAvailable requests DownloadUpdates with all current devices, and any other state
        /// ignores the click.
        /// </summary>
        private void OnDownloadButtonMouseDown(object? sender, EventArgs e)
        {
            if(State == FirmwareRepositoryState.UpdatesReady)
            {
                ActionRequested?.Invoke(this, new FirmwareRepositoryActionEventArgs(FirmwareRepositoryAction.InstallUpdates, null));
            }
            else if (State == FirmwareRepositoryState.UpdatesAvailable)
            {
                ActionRequested?.Invoke(this, new FirmwareRepositoryActionEventArgs(FirmwareRepositoryAction.DownloadUpdates, m_devices));
            }
        }
        
        /// <summary>
        /// Colours go from TextDisabled (normal) to IconColorDefault (hover) to IconColorBlue
        /// (pressed). CleanupButtonHoverEffects must remove exactly this same set of handlers.
        /// </summary>
        private void SetupButtonHoverEffects(DynPictureBoxControl button)
        {
            // Add mouse event handlers for hover effects directly on the controls
            button.MouseEnter += Button_MouseEnter;
            button.MouseLeave += Button_MouseLeave;
            button.MouseDown += Button_MouseDown;
            button.MouseUp += Button_MouseUp;
        }
        
        private void CleanupButtonHoverEffects(DynPictureBoxControl button)
        {
            // Remove mouse event handlers
            button.MouseEnter -= Button_MouseEnter;
            button.MouseLeave -= Button_MouseLeave;
            button.MouseDown -= Button_MouseDown;
            button.MouseUp -= Button_MouseUp;
        }
        
        /// <summary>
        /// Each handler recolours only DynPictureBoxControl senders and calls Invalidate so the
        /// icon glyph repaints in the new colour.
        /// </summary>
        private void Button_MouseEnter(object? sender, EventArgs e)
        {
            // Change to hover color on mouse enter
            if (sender is DynPictureBoxControl button)
            {
                button.ForeColor = ColorScheme.IconColorDefault; // Hover color
                button.Invalidate();
            }
        }
        
        private void Button_MouseLeave(object? sender, EventArgs e)
        {
            // Reset to normal color on mouse leave
            if (sender is DynPictureBoxControl button)
            {
                button.ForeColor = ColorScheme.TextDisabled; // Normal color
                button.Invalidate();
            }
        }
        
        private void Button_MouseDown(object? sender, MouseEventArgs e)
        {
            // Change to pressed color on mouse down
            if (sender is DynPictureBoxControl button)
            {
                button.ForeColor = ColorScheme.IconColorBlue; // Pressed color
                button.Invalidate();
            }
        }
        
        /// <summary>
        /// Returns to the hover colour, not the normal one, because the pointer is still over the
        /// button after release.
        /// </summary>
        private void Button_MouseUp(object? sender, MouseEventArgs e)
        {
            // Change back to hover color on mouse up
            if (sender is DynPictureBoxControl button)
            {
                button.ForeColor = ColorScheme.IconColorDefault; // Back to hover color
                button.Invalidate();
            }
        }

        /// <summary>
        /// The retry button asks for a check of all current Devices, not only the unchecked ones
        /// tracked by the Devices setter.
        /// </summary>
        private void ActionButton_Click(object? sender, EventArgs e)
        {
            ActionRequested?.Invoke(this, new FirmwareRepositoryActionEventArgs(FirmwareRepositoryAction.CheckForUpdates, Devices));
        }
        
        private void OptionsButton_Click(object? sender, EventArgs e)
        {
            OptionsRequested?.Invoke(this, EventArgs.Empty);
        }
        
        private void OnResizeEvent(object? sender, EventArgs e)
        {
            UpdateItemVisibility();
        }
        
        private void FirmwareRepositoryControl_Layout(object? sender, LayoutEventArgs e)
        {
            UpdateItemVisibility();
        }
        
        /// <summary>
        /// Pins the options and retry buttons to the right edge and gives the flow panel the
        /// remaining width. The panel holds the chip, the download button and the progress bar.
        /// Whatever width is left is shared between the progress bar and the label, or between the
        /// middle icon and the label. The label and icon are children of the control itself, so
        /// this method places them by hand at the panel's right inner edge.
        /// </summary>
        private void UpdateItemVisibility()
        {
            // Guards against running before the child controls have been created.
            if (m_flowLayout == null || m_optionsButton == null) return;
            
            // Example: with a client width of 700 and 48-pixel buttons, options sits at 652, retry
            // at 604, and the flow panel gets 604 pixels.
            m_optionsButton.Left = Math.Max(0, this.ClientSize.Width - m_optionsButton.Width);
            m_retryButton.Left = Math.Max(0, m_optionsButton.Left - m_retryButton.Width);
            m_flowLayout.Width = Math.Max(0, this.ClientSize.Width - m_optionsButton.Width - m_retryButton.Width);
            
            // Sizing above still applies; item visibility waits for a handle and a positive width,
            // which later Resize or HandleCreated events provide.
            if (!m_flowLayout.IsHandleCreated || m_flowLayout.Width <= 0) return;
            
            int maxWidth = m_flowLayout.Width - m_flowLayout.Padding.Horizontal;
            
            // Get the current preferred widths
            Size chipSize = m_chip.GetPreferredSize(Size.Empty);
            m_chip.Width = chipSize.Width;
            
            // Calculate item widths including margins
            int chipTotalWidth = m_chip.Width + m_chip.Margin.Horizontal;
            int downloadButtonTotalWidth = m_downloadButton.Width + m_downloadButton.Margin.Horizontal;
            int iconTotalWidth = m_iconMiddle.Width + m_iconMiddle.Margin.Horizontal;

            // Calculate widths of other elements
            int flowContentWidth = chipTotalWidth; // Always show chip
            if (m_downloadButton.Visible)
            {
                flowContentWidth += downloadButtonTotalWidth;
            }

            // Width left for the progress bar, the middle icon and the label; this can be negative
            // on a narrow control.
            int availableWidth = maxWidth - flowContentWidth;

            
            // Measure the actual text width to determine required space
            Size labelSize = TextRenderer.MeasureText(m_labelRight.Text, m_labelRight.Font);
            
            // PRIORITY 1: Progress bar gets space first and is never hidden
            if (m_progressBar.Visible)
            {
                // During downloads: hide the middle icon and give space to progress bar first
                m_iconMiddle.Visible = false;
                
                // Always show progress bar - calculate minimum space needed
                int progressBarTotalWidth = m_progressBar.Margin.Horizontal;
                int labelTotalWidth = m_labelRight.Margin.Horizontal;
                
                // Priority calculation for progress bar vs label
                int actualLabelWidth = Math.Max(labelSize.Width, m_labelRight.MinimumSize.Width);
                // Example: 400 available, a 150-pixel label and zero margins leave 250 pixels for
                // the bar.
                int remainingAfterProgress = availableWidth - actualLabelWidth - labelTotalWidth - progressBarTotalWidth;
                
                // Show label only if it has reasonable space and won't squeeze out downloads
                if (actualLabelWidth >= 80 && remainingAfterProgress >= m_progressBar.MinimumSize.Width)
                {
                    m_labelRight.Visible = true;
                    m_labelRight.Width = actualLabelWidth;
                    m_progressBar.Width = remainingAfterProgress;
                    
                    // Position label at the far right
                    m_labelRight.Top = m_flowLayout.Top;
                    // Left edge plus inner width plus left padding is the panel's right inner
                    // edge, so subtracting the label width right-aligns the label there.
                    m_labelRight.Left = m_flowLayout.Left + maxWidth + m_flowLayout.Padding.Left - m_labelRight.Width;
                }
                else
                {
                    // Not enough space for label: progress bar gets all remaining space
                    m_labelRight.Visible = false;
                    m_labelRight.Width = actualLabelWidth;
                    // Adds the label's width back to the bar but never goes below the bar's
                    // minimum width.
                    m_progressBar.Width = Math.Max(remainingAfterProgress + actualLabelWidth + labelTotalWidth, m_progressBar.MinimumSize.Width);
                }
            }
            else
            {
                // Normal state: middle icon has priority over label (only when no progress bar)
                // Ensure icon is shown when glyph exists
                bool hasIcon = !string.IsNullOrEmpty(m_iconMiddle.Icon);
                int middleIconWidth = hasIcon ? iconTotalWidth : 0;
                int labelTotalWidth = m_labelRight.Margin.Horizontal;
                
                // Width left for the label after the icon and the label margins.
                int remainingForLabel = availableWidth - middleIconWidth - labelTotalWidth;

                // Minimum label width (from designer)
                int actualLabelWidthDefault = Math.Max(labelSize.Width, m_labelRight.MinimumSize.Width);
                int labelTop = m_flowLayout.Top;
                int labelX = m_flowLayout.Left + maxWidth + m_flowLayout.Padding.Left; 
                
                // The label needs at least 80 pixels and room for its full measured text. Example:
                // 300 available minus a 24-pixel icon leaves 276, so a 150-pixel text fits.
                if (remainingForLabel >= 80 && remainingForLabel >= labelSize.Width)
                {
                    // Show label first, then icon if it has a glyph
                    m_labelRight.Visible = true;
                    // The designer minimum width is 0, so this is normally the measured text
                    // width.
                    m_labelRight.Width = actualLabelWidthDefault;
                    m_labelRight.Top = labelTop;
                    m_labelRight.Left = labelX - m_labelRight.Width;
                    
                    if (hasIcon)
                    {
                        m_iconMiddle.Visible = true;
                        m_iconMiddle.Top = labelTop;
                        // Places the icon directly to the left of the label, leaving room for the
                        // label margins and the icon's right margin.
                        m_iconMiddle.Left = m_labelRight.Left - m_iconMiddle.Margin.Right - m_iconMiddle.Width - labelTotalWidth;
                    }
                    else
                    {
                        // No icon glyph: hide icon control but keep label
                        m_iconMiddle.Visible = false;
                    }
                }
                else
                {
                    // No space for label, hide both
                    m_iconMiddle.Visible = false;
                    m_labelRight.Visible = false;
                    m_labelRight.Width = actualLabelWidthDefault;
                }
            }
        }
        
        /// <summary>
        /// Acts only on a real change. When the old state was ConnectionTest, CheckingForUpdates,
        /// Downloading, UpdatesReady or Error, it drains all queued devices into one
        /// CheckForUpdates request. Most SetState methods assign State before updating the
        /// controls, so this event fires while the controls still show the old state.
        /// </summary>
        private FirmwareRepositoryState State
        {
            get => m_state;
            set
            {
                var oldState = m_state;
                if (oldState != value)
                {
                    m_state = value;
                    if (oldState == FirmwareRepositoryState.ConnectionTest ||
                        oldState == FirmwareRepositoryState.CheckingForUpdates ||
                        oldState == FirmwareRepositoryState.Downloading ||
                        oldState == FirmwareRepositoryState.UpdatesReady ||
                        oldState == FirmwareRepositoryState.Error)
                    {
                        if (m_devicesCheckPendding.Count > 0)
                        {
                            var devices = new List<IDevice>();
                            while (m_devicesCheckPendding.TryDequeue(out var device))
                            {
                                devices.Add(device);
                            }
                            if (devices.Count > 0)
                            {
                                ActionRequested?.Invoke(this, new FirmwareRepositoryActionEventArgs(FirmwareRepositoryAction.CheckForUpdates, devices));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the list and decides which devices need a check. An empty list goes straight to
        /// SetStateUpdatesAvailable, which shows "Camera list empty". Otherwise only devices whose
        /// ID was never selected and whose FirmwareUpdateAvailable is null are picked. If none are
        /// picked, the update summary is shown. If some are, they are requested now or queued,
        /// depending on State. Assigning null throws at Count().
        /// </summary>
        public IEnumerable<IDevice> Devices
        {
            get => m_devices;
            set
            {
                m_devices = value;
                // Count() enumerates the sequence; it is enumerated again below, so a lazily
                // evaluated sequence runs several times.
                if (value.Count() == 0)
                {
                    SetStateUpdatesAvailable(0);
                }
                else
                {
                    var devices = new List<IDevice>();
                    foreach (var device in value)
                    {
                        // The ID is recorded as soon as the device is picked, before any result
                        // arrives, so assigning the same list again while a check is pending or
                        // queued does not request it twice.
                        if (!m_devicesChackedForUpdates.Contains(device.URL.ID) && device.FirmwareUpdateAvailable == null)
                        {
                            devices.Add(device);
                            m_devicesChackedForUpdates.Add(device.URL.ID);
                        }
                    }

                    if (devices.Count == 0)
                    {
                        // SetStateUpdatesAvailable recounts from m_devices, so this argument does
                        // not decide what is shown.
                        SetStateUpdatesAvailable((uint)value.Count(d => d.FirmwareUpdateAvailable != null));
                    }
                    else
                    {
                        // Idle states and Error request the check immediately; the three busy
                        // states queue the devices for the State setter to send when the state
                        // changes.
                        switch (State)
                        {
                            case FirmwareRepositoryState.Connected:
                            case FirmwareRepositoryState.NoUpdates:
                            case FirmwareRepositoryState.UpdatesAvailable:
                            case FirmwareRepositoryState.UpdatesReady:
                            case FirmwareRepositoryState.Error:
                                ActionRequested?.Invoke(this, new FirmwareRepositoryActionEventArgs(FirmwareRepositoryAction.CheckForUpdates, devices));
                                break;
                            case FirmwareRepositoryState.ConnectionTest:
                            case FirmwareRepositoryState.CheckingForUpdates:
                            case FirmwareRepositoryState.Downloading:
                                foreach (var device in devices)
                                {
                                    m_devicesCheckPendding.Enqueue(device);
                                }
                                break;
                        }
                    }
                }
            }
        }

       
        /// <summary>
        /// Gives "Synced" plus a relative time when a sync time is known, and the never-synced text
        /// otherwise.
        /// </summary>
        private string TimeSinceLastSync
        {
            get
            {
                // Show "Synced x ago" if we have a last sync time
                if (m_lastSync != null)
                {
                    return string.Format(tr("Synced {0}"), FormatTimeSince(m_lastSync.Value));
                }
                return tr("Never synced to Download Store");
            }
        }

        /// <summary>
        /// Like every public SetState method, it re-posts itself with BeginInvoke when called off
        /// the UI thread and returns before the update happens. It records the last sync time and
        /// shows a red icon with the sync text while the connection is tested.
        /// </summary>
        public void SetStateConnectionCheck(DateTime? lastSync)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new Action(() => SetStateConnectionCheck(lastSync)));
                return;
            }

            State = FirmwareRepositoryState.ConnectionTest;
            this.m_lastSync = lastSync;

            m_chip.Visible = false;
            m_chip.Text = string.Empty;
            m_chip.Color = ChipLabel.ChipColor.Info;
            m_downloadButton.Visible = false;
            m_progressBar.Visible = false;

            SetInfo(true, "\uE8B6", ColorScheme.IconColorRed, TimeSinceLastSync);

            m_retryButton.Visible = true;
            m_optionsButton.Visible = true;

            UpdateItemVisibility(); // Ensure layout is re-evaluated
        }

        /// <summary>
        /// Success shows a warning chip saying no check has been done, but only when devices exist.
        /// Failure enters Error with a danger chip and a "not available" message.
        /// </summary>
        public void SetStateConnected(bool connected)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new Action(() => SetStateConnected(connected)));
                return;
            }

            if (connected)
            {
                State = FirmwareRepositoryState.Connected;

                if (m_devices != null && m_devices.Count() > 0)
                {
                    m_chip.Visible = true;
                    m_chip.Text = tr("No update check yet");
                    m_chip.Color = ChipLabel.ChipColor.Warning;
                }
                else
                {
                    m_chip.Visible = false;
                }

                SetInfo(true, "\uE0F2", ColorScheme.TextDisabled, TimeSinceLastSync);
            }
            else
            {
                State = FirmwareRepositoryState.Error;

                m_chip.Visible = true;
                m_chip.Text = tr("Connection error");
                m_chip.Color = ChipLabel.ChipColor.Danger;

                SetInfo(true, "\uE8B6", ColorScheme.IconColorRed, tr("Download Store is not available"));
            }

            m_progressBar.Visible = false;
            m_downloadButton.Visible = false;
            m_retryButton.Visible = true;
            m_optionsButton.Visible = true;

            UpdateItemVisibility(); // Ensure layout is re-evaluated
        }

        /// <summary>
        /// Hides the retry and options buttons while checking. The label shows progress as
        /// "current|total", for example "3|10".
        /// </summary>
        public void SetStateCheckingForUpdates(uint current, uint total)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new Action(() => SetStateCheckingForUpdates(current, total)));
                return;
            }

            State = FirmwareRepositoryState.CheckingForUpdates;
                
            // Show "Checking for updates" with count
            m_chip.Visible = true;
            m_chip.Text = tr("Checking for updates...");
            m_chip.Color = ChipLabel.ChipColor.Action;
            
            m_downloadButton.Visible = false;
            m_progressBar.Visible = false;
            m_retryButton.Visible = false;
            m_optionsButton.Visible = false;
            
            string checkingText = $"{current}|{total}";
            SetInfo(true, "\uE8B5", ColorScheme.TextDisabled, checkingText);

            UpdateItemVisibility(); // Ensure layout is re-evaluated
        }

        /// <summary>
        /// Treats the call as a real sync, so the last-sync time is set to now.
        /// </summary>
        public void SetStateUpdatesAvailable(uint count)
        {
            SetStateUpdatesAvailable(count, false);
        }

        /// <summary>
        /// Returns without effect during a download, both before and after awaiting the store,
        /// because State may become Downloading while the await is pending. The count argument is
        /// replaced by a recount of devices with an available update. Example: 3 devices, 2 with
        /// updates, 2 downloaded leads to ready-to-install; 1 downloaded leads to UpdatesAvailable.
        /// </summary>
        public async void SetStateUpdatesAvailable(uint count, bool localUpdate)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new Action(() => SetStateUpdatesAvailable(count, localUpdate)));
                return;
            }

            if(State == FirmwareRepositoryState.Downloading)
            {
                return;
            }

            var deviceCount = m_devices.Count();
            count = (uint)m_devices.Count(d => d.FirmwareUpdateAvailable != null);
            // Called on the UI thread at this point, so with the WinForms synchronization context
            // the method resumes on the UI thread after the await.
            var downloadedUpdates = await m_offlineFirmwareStore.DownloadedUpdatesCount(m_devices);

            if(State == FirmwareRepositoryState.Downloading)
            {
                return;
            }

            // The ready state needs at least one device, at least one update, and every such
            // update already downloaded.
            if (deviceCount > 0 && count > 0 && count == downloadedUpdates)
            {
                SetStateReadyToInstall();
                return;
            }

            // A local update reflects data already present, so it leaves the last-sync time
            // unchanged.
            if(!localUpdate)
            {
                m_lastSync = DateTime.Now;
            }

            // Show chip with firmware status only if we have devices to check against
            m_chip.Visible = true;
            
            // An empty device list is shown as Error, so a later Devices assignment with new
            // devices requests a check at once.
            if (count == 0 && m_devices.Count() == 0)
            {
                // No devices in camera list
                State = FirmwareRepositoryState.Error;
                m_chip.Text = tr("Camera list empty");
                m_chip.Color = ChipLabel.ChipColor.Info;
                m_downloadButton.Visible = false;
            }
            else if (count == 0)
            {
                // No updates available for any camera
                State = FirmwareRepositoryState.NoUpdates;
                m_chip.Text = tr("Firmware up-to-date");
                m_chip.Color = ChipLabel.ChipColor.Success;
                m_downloadButton.Visible = false;
            }
            else
            {
                // Updates are available
                State = FirmwareRepositoryState.UpdatesAvailable;
                m_chip.Text = tr("Updates available");
                m_chip.Color = ChipLabel.ChipColor.Info;
                // Download glyph; SetStateReadyToInstall swaps it for the install glyph on the
                // same button.
                m_downloadButton.Icon = "\uE149";
                m_downloadButton.Visible = true;
                m_downloadButton.ToolTip = tr("Download to local repository");
            }
            
            m_progressBar.Visible = false;
            
            SetInfo(true, "\uE0F2", ColorScheme.TextDisabled, TimeSinceLastSync);
            
            m_retryButton.Visible = true;
            m_optionsButton.Visible = true;

            UpdateItemVisibility(); // Ensure layout is re-evaluated
        }

        /// <summary>
        /// Shows the progress bar and hides the action buttons. The progress value is truncated to
        /// an int, so 42.7 shows as 42. The empty icon makes SetInfo hide the middle icon, and the
        /// label shows the remaining time, or is hidden when there is no estimate.
        /// </summary>
        public void SetStateDownloadingUpdates(double progress, TimeSpan? estimatedTimeRemaining)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new Action(() => SetStateDownloadingUpdates(progress, estimatedTimeRemaining)));
                return;
            }

            m_downloadButton.Visible = false;
            m_retryButton.Visible = false;
            m_optionsButton.Visible = false;
            m_progressBar.Visible = true;
            State = FirmwareRepositoryState.Downloading;

            m_chip.Text = tr("Downloading firmware...");
            m_chip.Color = ChipLabel.ChipColor.Action;
            m_chip.Visible = true;

            m_progressBar.Value = (int)progress;

            bool visible = estimatedTimeRemaining != null;
            string icon = string.Empty;
            System.Drawing.Color color = Color.Empty;
            // Example: a 125-second estimate gives "2m 5s remaining".
            string text = estimatedTimeRemaining.HasValue ? FormatTimeRemaining(estimatedTimeRemaining.Value) ?? "" : string.Empty;

            SetInfo(visible, icon, color, text);

            UpdateItemVisibility(); // Ensure layout is re-evaluated
        }

        /// <summary>
        /// Turns the download button into an install button; clicking it then raises
        /// InstallUpdates.
        /// </summary>
        public void SetStateReadyToInstall()
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new Action(() => SetStateReadyToInstall()));
                return;
            }

            State = FirmwareRepositoryState.UpdatesReady;

            m_chip.Visible = true;
            m_progressBar.Visible = false;
            m_downloadButton.Visible = true;
            m_retryButton.Visible = true;
            m_optionsButton.Visible = true;

            m_chip.Text = tr("Firmware ready to install");
            m_chip.Color = ChipLabel.ChipColor.Info;
            m_downloadButton.Icon = "\uE178";
            m_downloadButton.ToolTip = tr("Review first and then update");

            SetInfo(true, "\uE0F2", ColorScheme.TextDisabled, TimeSinceLastSync);

            UpdateItemVisibility(); // Ensure layout is re-evaluated
        }

        /// <summary>
        /// Shows the message in the label and appends it to the retry button's tooltip.
        /// </summary>
        public void SetStateError(string error)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new Action(() => SetStateError(error)));
                return;
            }

            State = FirmwareRepositoryState.Error;

            m_chip.Visible = true;
            m_chip.Text = tr("Error");
            m_chip.Color = ChipLabel.ChipColor.Danger;

            m_progressBar.Visible = false;
            m_downloadButton.Visible = false;
            m_retryButton.Visible = true;
            m_optionsButton.Visible = true;
            
            // Puts back the download glyph and clears the tooltip that a ready-to-install state
            // may have left on the hidden button.
            m_downloadButton.Icon = "\uE149";
            m_downloadButton.ToolTip = string.Empty;

            SetInfo(true, "\uEB09", ColorScheme.IconColorRed, error);

            UpdateItemVisibility(); // Ensure layout is re-evaluated
        }

        /// <summary>
        /// Shows the icon only when visible is true and the glyph is non-empty, and applies the
        /// colour only then. The label visibility follows visible even for empty text.
        /// UpdateItemVisibility, which every caller runs afterwards, makes the final decision from
        /// the available width.
        /// </summary>
        private void SetInfo(bool visible, string icon, Color color, string text)
        {
            bool v = visible && !string.IsNullOrEmpty(icon);
            m_iconMiddle.Visible = v;
            m_iconMiddle.Icon = icon;

            if(v)
            {
                m_iconMiddle.ForeColor = color;
            }
            m_iconMiddle.Invalidate();

            m_labelRight.Visible = visible;
            m_labelRight.Text = text;

            SetSyncButtonToolTip(text);
        }
        
        /// <summary>
        /// Thresholds: under 1 minute gives "just now", then minutes under 60, hours under 24, days
        /// under 7, weeks under 30 days, and otherwise the short date. Example: 90 minutes gives
        /// TotalHours 1.5, so "1 hour ago"; 20 days gives "2 weeks ago". A future time gives a
        /// negative span and so "just now".
        /// </summary>
        private string FormatTimeSince(DateTime dateTime)
        {
            var timeSpan = DateTime.Now - dateTime;
            
            if (timeSpan.TotalMinutes < 1)
                return tr("just now");
            if (timeSpan.TotalMinutes < 60)
            {
                var minutes = (int)timeSpan.TotalMinutes;
                return minutes > 1 ? string.Format(tr("{0} minutes ago"), minutes) : string.Format(tr("{0} minute ago"), minutes);
            }
            if (timeSpan.TotalHours < 24)
            {
                var hours = (int)timeSpan.TotalHours;
                return hours > 1 ? string.Format(tr("{0} hours ago"), hours) : string.Format(tr("{0} hour ago"), hours);
            }
            if (timeSpan.TotalDays < 7)
            {
                var days = (int)timeSpan.TotalDays;
                return days > 1 ? string.Format(tr("{0} days ago"), days) : string.Format(tr("{0} day ago"), days);
            }
            if (timeSpan.TotalDays < 30)
            {
                var weeks = (int)(timeSpan.TotalDays / 7);
                return weeks > 1 ? string.Format(tr("{0} weeks ago"), weeks) : string.Format(tr("{0} week ago"), weeks);
            }
            
            return dateTime.ToShortDateString();
        }

        /// <summary>
        /// Example: 45 s gives "45s remaining", 125 s gives "2m 5s remaining", and 3725 s gives "1h
        /// 2m remaining", where hours use TotalHours and minutes use the Minutes component.
        /// </summary>
        private string FormatTimeRemaining(TimeSpan timeSpan)
        {
            if (timeSpan.TotalSeconds < 60)
                return string.Format(tr("{0}s remaining"), (int)timeSpan.TotalSeconds);
            
            if (timeSpan.TotalMinutes < 60)
                return string.Format(tr("{0}m {1}s remaining"), (int)timeSpan.TotalMinutes, timeSpan.Seconds);
            
            return string.Format(tr("{0}h {1}m remaining"), (int)timeSpan.TotalHours, (int)timeSpan.Minutes);
        }

        /// <summary>
        /// Removes the handlers added in the constructor and InitializeComponent, disposes the
        /// components container, and stops the timer so that no Elapsed event reaches a disposed
        /// control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribe from event handlers to prevent memory leaks
                Resize -= OnResizeEvent;
                Layout -= FirmwareRepositoryControl_Layout;
                HandleCreated -= OnResizeEvent;
                
                if (m_flowLayout != null)
                {
                    m_flowLayout.Resize -= OnResizeEvent;
                }
                
                if (m_optionsButton != null)
                {
                    // Clean up button hover effects
                    CleanupButtonHoverEffects(m_optionsButton);
                    m_optionsButton.Click -= OptionsButton_Click;
                }
                
                if (m_retryButton != null)
                {
                    // Clean up button hover effects
                    CleanupButtonHoverEffects(m_retryButton);
                    m_retryButton.Click -= ActionButton_Click;
                }
                
                if (m_downloadButton != null)
                {
                    m_downloadButton.Click -= OnDownloadButtonMouseDown;
                }
                
                if (components != null)
                {
                    components.Dispose();
                }
                    
                // Stop and dispose timer
                if (m_timer != null)
                {
                    m_timer.Stop();
                    m_timer.Dispose();
                    // Cleared so that a second Dispose call skips the timer.
                    m_timer = null;
                }
            }
            
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            m_flowLayout = new FlowLayoutPanel();
            m_chip = new ChipLabel();
            m_downloadButton = new DynPictureBoxControl();
            m_iconMiddle = new DynPictureBoxControl();
            m_labelRight = new Label();
            m_retryButton = new DynPictureBoxControl();
            m_optionsButton = new DynPictureBoxControl();
            m_progressBar = new GradientProgressBar();
            m_flowLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)m_iconMiddle).BeginInit();
            ((System.ComponentModel.ISupportInitialize)m_retryButton).BeginInit();
            ((System.ComponentModel.ISupportInitialize)m_optionsButton).BeginInit();
            this.Width = 700; // Default width, can be adjusted in designer
            this.Height = WinUtil.REM_3_0; // Default height, can be adjusted in designer
            SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            m_flowLayout.Controls.Add(m_chip);
            // Add download button second so it appears to the right of the state chip
            m_flowLayout.Controls.Add(m_downloadButton);
            // Add progress bar for downloads (positioned right of download button)
            m_flowLayout.Controls.Add(m_progressBar);
            m_flowLayout.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            m_flowLayout.Location = new Point(0, 0);
            m_flowLayout.Name = "flowLayoutPanel1";
            // Reserve space for the synced status label to prevent it from being squeezed out
            m_flowLayout.Size = new Size(Width - WinUtil.REM_3_0 - WinUtil.REM_0_5, WinUtil.REM_3_0);
            m_flowLayout.TabIndex = 0;
            // 
            // m_firmwareState
            // 
            m_chip.AutoSize = true;
            m_chip.BorderRadius = WinUtil.REM_0_5;
            m_chip.Color = ChipLabel.ChipColor.Button;
            m_chip.Font = new Font("Arial", 12F, FontStyle.Bold, GraphicsUnit.Pixel);
            m_chip.ForeColor = Color.FromArgb(0, 0, 0);
            m_chip.Location = new Point(10, 0);
            m_chip.Size = new Size(WinUtil.REM_3_0, WinUtil.REM_2);
            m_chip.Margin = new Padding(WinUtil.REM_0_5, WinUtil.REM_0_5, WinUtil.REM_0_5, 0);
            m_chip.Name = "m_firmwareState";
            m_chip.Text = "m_firmwareState";
            m_chip.UpperCase = true;
            m_chip.Padding = new Padding(WinUtil.REM_0_5, WinUtil.REM_0_5, WinUtil.REM_0_5, WinUtil.REM_0_5); // Padding 0.5rem
            m_chip.ReadOnly = true;
            m_chip.Status = ControlStatus.Default;
            m_chip.TabIndex = 1;
            // 
            // m_downloadButton
            // 
            m_downloadButton.BorderRadius = WinUtil.REM_0_375;
            m_downloadButton.Font = new Font("Ixdalin Icon", 21F, FontStyle.Regular, GraphicsUnit.Pixel);
            m_downloadButton.Top = 0;
            m_downloadButton.MinimumSize = new Size(WinUtil.REM_2, WinUtil.REM_2);
            m_downloadButton.Margin = new Padding(0, WinUtil.REM_0_5, 0, 0);
            m_downloadButton.Name = nameof(m_downloadButton);
            m_downloadButton.Size = new Size(WinUtil.REM_2, WinUtil.REM_2);
            m_downloadButton.TabIndex = 2;
            m_downloadButton.Text = nameof(m_downloadButton);
            m_downloadButton.Text = "\uE149";
            
            // Apply button hover state - use CSS button colors from the original .button class
            m_downloadButton.BackColor = Color.FromArgb(245, 241, 241); // --colors-page: #f5f1f1
            m_downloadButton.ForeColor = Color.FromArgb(104, 103, 123); // --colors-text: #68677b
            m_downloadButton.BorderColor = Color.FromArgb(240, 235, 235); // --colors-page-2: #f0ebeb
            m_downloadButton.Cursor = Cursors.Hand;
            m_downloadButton.Visible = false; // Start hidden until firmware updates are available
            m_downloadButton.HandleKeyboardEvents = true;
            // 
            // m_progressBar
            // 
            m_progressBar.Top = 0;
            m_progressBar.MinimumSize = new Size(WinUtil.REM_1 * 5, WinUtil.REM_0_75); // 5rem x 0.75rem
            this.m_progressBar.Margin = new Padding(0, WinUtil.REM_0_5, 0, 0);
            this.m_progressBar.Name = nameof(m_progressBar);
            this.m_progressBar.Size = new Size(WinUtil.REM_1 * 5, WinUtil.REM_2); // Width chosen so it won't overlap
            this.m_progressBar.TabIndex = 3;
            this.m_progressBar.TabStop = false;
            this.m_progressBar.Text = nameof(m_progressBar);
            this.m_progressBar.TextVisible = true;
            this.m_progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            
            // Modern Progressbar styling (based on CSS)
            this.m_progressBar.TrackColor = IxdalinColors.IxdalinGray25; // Light Gray 25 track background
            this.m_progressBar.GradientStartColor = Color.FromArgb(255, 255, 255); // White start
            this.m_progressBar.GradientMiddleColor = Color.FromArgb(125, 79, 149); // Purple middle (#7D4F95)
            this.m_progressBar.GradientEndColor = Color.FromArgb(140, 253, 254); // Cyan end
            this.m_progressBar.ForeColor = Color.White; // White text
            this.m_progressBar.Visible = false;
            // 
            // m_iconMiddle
            //
            m_iconMiddle.Font = new Font("Ixdalin Icon", 21F, FontStyle.Regular, GraphicsUnit.Pixel);
            m_iconMiddle.Top = 0;
            m_iconMiddle.MinimumSize = new Size(WinUtil.REM_3_0, WinUtil.REM_3_0);
            m_iconMiddle.Margin = new Padding(0); // No margins
            m_iconMiddle.Name = nameof(m_iconMiddle);
            m_iconMiddle.Size = new Size(WinUtil.REM_1_5, WinUtil.REM_3_0);
            m_iconMiddle.TabIndex = 4;
            m_iconMiddle.TabStop = false;
            m_iconMiddle.Text = nameof(m_iconMiddle);
            m_iconMiddle.HandleKeyboardEvents = true;
            // 
            // m_labelRight
            // 
            m_labelRight.AutoSize = false; // Set to false to use custom positioning
            m_labelRight.AutoEllipsis = true; // Ensure ellipsis is used when text is truncated
            m_labelRight.Top = 0;
            m_labelRight.Margin = new Padding(0);
            m_labelRight.Name = "label1";
            m_labelRight.Size = new Size(200, WinUtil.REM_3_0); // Set a width for good ellipsis behavior
            m_labelRight.MinimumSize = new Size(0, WinUtil.REM_3_0); // 3rem minimum height
            m_labelRight.MaximumSize = new Size(int.MaxValue, WinUtil.REM_3_0); // 3rem max height
            m_labelRight.TabIndex = 5;
            m_labelRight.Text = "Last sync to download store 2 Hours ago";
            m_labelRight.TextAlign = ContentAlignment.MiddleLeft; // Align text within the label
            //
            // m_retryButton
            //
            m_retryButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            m_retryButton.Font = new Font("Ixdalin Icon", 21F, FontStyle.Regular, GraphicsUnit.Pixel);
            m_retryButton.Location = new Point(Width - (WinUtil.REM_3_0 * 2), 0); // Position at right side with space for states button
            m_retryButton.Top = 0;
            m_retryButton.Margin = new Padding(WinUtil.REM_0_5, 0, 0, 0); // 0.5rem spacing from states button
            m_retryButton.Name = "retryButton";
            m_retryButton.Size = new Size(WinUtil.REM_3_0, WinUtil.REM_3_0); // 3rem width and height (same as status height)
            m_retryButton.TabIndex = 6;
            m_retryButton.Text = "retryButton";
            m_retryButton.Cursor = Cursors.Hand;
            m_retryButton.Click += ActionButton_Click;
            m_retryButton.HandleKeyboardEvents = true;
            //
            // m_optionsButton
            //
            m_optionsButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            m_optionsButton.Font = new Font("Ixdalin Icon", 21F, FontStyle.Regular, GraphicsUnit.Pixel);
            m_optionsButton.Location = new Point(Width - WinUtil.REM_3_0, 0); // Position at far right
            m_optionsButton.Name = "actionButton";
            m_optionsButton.Size = new Size(WinUtil.REM_3_0, WinUtil.REM_3_0); // Square button: 3rem width and height
            m_optionsButton.TabIndex = 7;
            m_optionsButton.TabStop = false;
            m_optionsButton.Text = "actionButton";
            m_optionsButton.Cursor = Cursors.Hand;
            m_optionsButton.Click += OptionsButton_Click;
            m_optionsButton.HandleKeyboardEvents = true;
            // 
            // FirmwareRepositoryControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(m_iconMiddle);
            this.Controls.Add(m_labelRight);
            this.Controls.Add(m_retryButton);
            this.Controls.Add(m_optionsButton);
            this.Controls.Add(m_flowLayout);
            this.Name = nameof(FirmwareRepositoryControl);
            m_flowLayout.ResumeLayout(false);
            m_flowLayout.PerformLayout();
            ResumeLayout(false);

        }

        /// <summary>
        /// Holds the chip, the download button and the progress bar in flow order; the label,
        /// middle icon and the two right buttons belong to the control itself and are placed by
        /// UpdateItemVisibility.
        /// </summary>
        private FlowLayoutPanel m_flowLayout;
        private ChipLabel m_chip;
        private DynPictureBoxControl m_downloadButton;
        private Label m_labelRight;
        private DynPictureBoxControl m_retryButton;
        private DynPictureBoxControl m_optionsButton;
        private DynPictureBoxControl m_iconMiddle;
        private GradientProgressBar m_progressBar;

        #endregion
    }
}
