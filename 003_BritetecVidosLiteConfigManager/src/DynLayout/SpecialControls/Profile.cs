/*
 * Draws a selectable profile card: a coloured header strip, combo boxes for the recording, VCA and
 * scene-mode values, and a bottom strip that warns when the profile is unused or duplicated. Mouse
 * moves over the header and the delete-icon area set the hover state. Holding the mouse on the
 * header for 200 ms starts a drag that carries the card itself, and dropping it on a card with a
 * different index raises deleteRequested with the dragged card and the target's index. A change in
 * any combo box raises changed, and a click on a combo box is raised again as this control's
 * Click. Clicking the delete icon raises deleteClicked, but the delete hover is refused while this
 * is the only Profile in its parent.
 */
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using System;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class Profile : UserControl
    {
        /// <summary>
        /// Identifies the card during drag and drop, so that a drop onto a card with the same index
        /// is refused; Update replaces it.
        /// </summary>
        private int m_index;

        public DynComboBox CbRecording;
        public DynComboBox CbVCA;
        public DynComboBox CbSceneMode;

        private bool m_headerHover;
        private bool m_deleteHover;
        /// <summary>
        /// Hit area of the delete icon: the rightmost REM_3_0 pixels of the header, starting 2 px
        /// from the top.
        /// </summary>
        private Rectangle m_hoverRect = Rectangle.Empty;
        private Rectangle m_headerRect = Rectangle.Empty;
        private readonly int m_headHeight = WinUtil.REM(2);
        /// <summary>
        /// Backs Selected; when set, painting uses a grey background and a 2 px blue border.
        /// </summary>
        private bool m_profileActive;
        public Color HeadColor = ColorScheme.GroupBoxHeaderColor;
        private bool m_used = false;
        private bool m_duplicated = false;
        /// <summary>
        /// Long-press timer: the drag only starts if the mouse stays down on the header until the
        /// interval elapses.
        /// </summary>
        private System.Timers.Timer m_mouseDownTimer = new System.Timers.Timer();

        public event Action<Profile> changed;
        public event Action<Profile, int> deleteRequested;
        public event Action<Profile> deleteClicked;

        private static int defaultWidh => WinUtil.REM(12);
        private static int defaultMargin => WinUtil.REM_0_5;
        /// <summary>
        /// Height reserved at the bottom for the warning strip; it is added to the control's height
        /// and left out of the border.
        /// </summary>
        private int WarnRectHeight = WinUtil.REM_1_5;
        private FontInfo m_warnRectFont = IxdalinStyle.GetFontLabel();

        /// <summary>
        /// Repaints only when the value actually changes, because the warning strip depends on it.
        /// </summary>
        public bool Used {
            get => m_used;
            set {
                if (m_used != value) {
                    m_used = value;
                    Invalidate();
                }
            }
        }
        public bool Duplicated {
            get => m_duplicated; set {
                if (m_duplicated != value) {
                    m_duplicated = value;
                    Invalidate();
                }
            }
        }

        private static string tr(string text) => Translator.Translate("Scheduler:Profile", text);

        /// <summary>
        /// Each create flag adds one combo box, and each byte value is written as a decimal string
        /// (3 becomes "3") after that box's value map is applied.
        /// </summary>
        public Profile(bool createRecording, bool createVCA, bool createSceneMode, Color color, int index, byte recordingProfile, byte vca, string recordingProfileValueMap, string vcaProfileMap, string sceneModeValueMap, byte sceneMode) {

            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            HeadColor = color;

            BackColor = ColorScheme.GroupBoxBackColor;

            Margin = new Padding(defaultMargin, 0, 0, defaultMargin);

            Padding = new Padding(0);

            m_index = index;

            Cursor = HdpiCursor.SystemHandCursor;

            if (createRecording) {
                CbRecording = DynComboBox.GetClassInfo().CreateControl(null) as DynComboBox;
                CbRecording.Control.Top = m_headHeight + defaultMargin;
                CbRecording.Control.Left = defaultMargin;
                CbRecording.Control.Width = defaultWidh - defaultMargin * 2;
                CbRecording.Control.TabIndex = 1;
                if (CbRecording.DControl != null)
                    ((IIxdalinControl)CbRecording.DControl).Label = tr("Time period");

                CbRecording.SetAttribute("valuemap", recordingProfileValueMap);
                CbRecording.ValueString = $"{recordingProfile}";

                CbRecording.valueChanged += OnValueChanged;
                CbRecording.Control.Click += ForwardClicks;
                Controls.Add(CbRecording.Control);
                // Height is the combo's bottom plus a margin plus the warning strip. For example,
                // a bottom of 64, a margin of 8 and a strip of 24 give 96. Each later combo box
                // recomputes the size, so the last one created sets the height.
                Size = new Size(defaultWidh, CbRecording.Control.Bottom + defaultMargin + WarnRectHeight);
            }

            if (createVCA) {
                CbVCA = DynComboBox.GetClassInfo().CreateControl(null) as DynComboBox;
                CbVCA.Control.Top = m_headHeight + defaultMargin;
                CbVCA.Control.Left = defaultMargin;
                CbVCA.Control.Width = defaultWidh - defaultMargin * 2;
                CbVCA.Control.TabIndex = 1;
                if (CbVCA.DControl != null)
                    ((IIxdalinControl)CbVCA.DControl).Label = tr("VCA");

                CbVCA.SetAttribute("valuemap", vcaProfileMap);
                CbVCA.ValueString = $"{vca}";

                CbVCA.valueChanged += OnValueChanged;
                CbVCA.Control.Click += ForwardClicks;
                Controls.Add(CbVCA.Control);
                Size = new Size(defaultWidh, CbVCA.Control.Bottom + defaultMargin + WarnRectHeight);
            }

            if (createSceneMode) {
                CbSceneMode = DynComboBox.GetClassInfo().CreateControl(null) as DynComboBox;
                CbSceneMode.Control.Top = m_headHeight + defaultMargin;
                CbSceneMode.Control.Left = defaultMargin;
                CbSceneMode.Control.Width = defaultWidh - defaultMargin * 2;
                CbSceneMode.Control.TabIndex = 1;
                if (CbSceneMode.DControl != null)
                    ((IIxdalinControl)CbSceneMode.DControl).Label = tr("Scene mode");

                CbSceneMode.SetAttribute("valuemap", sceneModeValueMap);
                CbSceneMode.ValueString = $"{sceneMode}";

                CbSceneMode.valueChanged += OnValueChanged;
                CbSceneMode.Control.Click += ForwardClicks;
                Controls.Add(CbSceneMode.Control);
                // Keeps the width that is already set instead of resetting it to the default
                // width.
                Size = new Size(Size.Width, CbSceneMode.Control.Bottom + defaultMargin + WarnRectHeight);
            }

            MouseMove += Profile_MouseMove;
            MouseLeave += Profile_MouseLeave;
            MouseDown += OnMouseDown;
            MouseUp += OnMouseUp;

            // Both hit rectangles are computed once from the width at construction; a later resize
            // does not move them.
            m_headerRect = new Rectangle(0, 0, Width, m_headHeight);
            m_hoverRect = new Rectangle(Width - WinUtil.REM_3_0, 2, WinUtil.REM_3_0, m_headHeight);

            AllowDrop = true;

            DragEnter += OnDrag;
            DragOver += OnDrag;
            DragDrop += OnDrop;

            // SynchronizingObject makes Elapsed run on this control's UI thread, which DoDragDrop
            // and the control's members require.
            m_mouseDownTimer.Interval = 200;
            m_mouseDownTimer.Elapsed += ElapsedEventHandler;
            m_mouseDownTimer.SynchronizingObject = this;
        }


        /// <summary>
        /// GetData keyed by Profile's type returns the dragged card, or null when the data came
        /// from elsewhere, in which case the drop is ignored. The handler of deleteRequested
        /// decides what a move means; this card only reports the source and its own index.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e) {
            Profile s = (Profile)e.Data.GetData(GetType());
            if (s == null)
                return;

            if (s.m_index == m_index) {
                e.Effect = DragDropEffects.None;
                return;
            }

            e.Effect = DragDropEffects.Move;

            deleteRequested?.Invoke(s, m_index);
        }

        /// <summary>
        /// Runs for both DragEnter and DragOver, so the move cursor appears only over cards whose
        /// index differs from the dragged one.
        /// </summary>
        private void OnDrag(object sender, DragEventArgs e) {
            Profile s = (Profile)e.Data.GetData(GetType());
            if (s == null)
                return;

            if (s.m_index == m_index) {
                e.Effect = DragDropEffects.None;
                return;
            }

            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Releasing the button before 200 ms cancels the pending drag, so a plain click never
        /// starts one.
        /// </summary>
        private void OnMouseUp(object sender, EventArgs e) {
            m_mouseDownTimer.Stop();
        }

        /// <summary>
        /// The timer is stopped first so the drag starts only once per press; DoDragDrop then runs
        /// until the drop ends.
        /// </summary>
        private void ElapsedEventHandler(object sender, ElapsedEventArgs e) {
            m_mouseDownTimer.Stop();
            DataObject d = new DataObject();
            d.SetData(GetType(), this);
            DoDragDrop(d, DragDropEffects.All);
        }

        /// <summary>
        /// Stop followed by Start restarts the full interval on each press. The delete area
        /// overlaps the header, so a press on the icon also arms the drag timer.
        /// </summary>
        private void OnMouseDown(object sender, EventArgs e) {
            if (m_headerHover) {
                m_mouseDownTimer.Stop();
                m_mouseDownTimer.Start();
            }

            if (m_deleteHover)
                deleteClicked?.Invoke(this);
        }

        /// <summary>
        /// Clearing both flags on leave returns the delete icon to its normal colour.
        /// </summary>
        private void Profile_MouseLeave(object sender, EventArgs e) {
            m_headerHover = false;
            DeleteHover = false;
        }

        /// <summary>
        /// Hit-tests on every move; the DeleteHover setter repaints only when its value changes.
        /// </summary>
        private void Profile_MouseMove(object sender, MouseEventArgs e) {
            m_headerHover = m_headerRect.Contains(e.Location);
            DeleteHover = m_hoverRect.Contains(e.Location);
        }

        /// <summary>
        /// The timer is stopped, unhooked and disposed only when disposing is true, so a late
        /// Elapsed cannot start a drag on a disposed control.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                m_mouseDownTimer.Stop();
                m_mouseDownTimer.Elapsed -= ElapsedEventHandler;
                m_mouseDownTimer.Dispose();
            }
            base.Dispose(disposing);
            if (CbRecording != null)
                CbRecording.Control.Click -= ForwardClicks;
            if (CbVCA != null)
                CbVCA.Control.Click -= ForwardClicks;
            if (CbSceneMode != null)
                CbSceneMode.Control.Click -= ForwardClicks;
            MouseMove -= Profile_MouseMove;
            MouseLeave -= Profile_MouseLeave;
            MouseDown -= OnMouseDown;
        }

        /// <summary>
        /// Clicks on the child combo boxes would otherwise not reach the card's own Click
        /// subscribers.
        /// </summary>
        private void ForwardClicks(object sender, EventArgs args) {
            // force parent's click event
            OnClick(args);
        }

        /// <summary>
        /// Writes new values into whichever combo boxes exist, with cameraMode going to the
        /// scene-mode box, then repaints.
        /// </summary>
        public void Update(int index, byte recordingProfile, byte vca, int cameraMode) {
            m_index = index;
            if (CbVCA != null) {
                CbVCA.ValueString = $"{vca}";
            }

            if (CbRecording != null) {
                CbRecording.ValueString = $"{recordingProfile}";
            }

            if (CbSceneMode != null) {
                CbSceneMode.ValueString = $"{cameraMode}";
            }

            Invalidate();
        }

        /// <summary>
        /// Every combo box shares this handler, so subscribers learn which card changed, not which
        /// box.
        /// </summary>
        private void OnValueChanged(IDynControl idc) => changed?.Invoke(this);

        public int Index => m_index;

        /// <summary>
        /// Repaints on every set, even when the value is unchanged.
        /// </summary>
        public bool Selected {
            get => m_profileActive;
            set {
                m_profileActive = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Counts the Profile siblings, including this one. With three Profiles and a button in the
        /// parent, the count is 3 and deletion is allowed. Only a count of exactly 1 forbids
        /// deletion, and a card without a parent can always be deleted.
        /// </summary>
        private bool CanDelete {
            get {
                if (Parent != null) {
                    int count = 0;

                    foreach (Control c in Parent.Controls) {
                        if (c is Profile)
                            count++;
                    }

                    if (count == 1)
                        return false;
                }

                return true;
            }
        }

        public bool DeleteHover {
            get => m_deleteHover;
            set {
                if (m_deleteHover != value) {
                    // A request to show the delete hover is turned into false when this is the
                    // last profile, so the icon never highlights.
                    if (value && !CanDelete) {
                        value = false;
                    }

                    m_deleteHover = value;

                    Invalidate();
                }
            }
        }

        /// <summary>
        /// One icon font is shared by all cards and created on first use.
        /// </summary>
        private static Font m_iconFont;

        private static Font IconFont {
            get {
                if (m_iconFont == null) {
                    m_iconFont = new Font(IxdalinFonts.Icons, WinUtil.ICON_SIZE, FontStyle.Regular, GraphicsUnit.Pixel);
                }
                return m_iconFont;
            }
        }

        /// <summary>
        /// The background colour shows selection. The header is filled with HeadColor and closed by
        /// a one-pixel separator line. The delete glyph is drawn only when deletion is allowed, and
        /// the border covers everything above the warning strip.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            Graphics g = e.Graphics;
            g.Clear(m_profileActive ? IxdalinColors.IxdalinGray10 : ColorScheme.GroupBoxBackColor);

            using (SolidBrush sb = new SolidBrush(HeadColor)) {
                using (SolidBrush borderBrush = new SolidBrush(IxdalinColors.IxdalinGray75)) {
                    using (Pen p = new Pen(borderBrush, 1.0f)) {
                        g.FillRectangle(sb, 0, 0, Width, m_headHeight);
                        g.DrawLine(p, new Point(0, m_headHeight - 1), new Point(Width, m_headHeight - 1));

                        Color borderColor = m_profileActive ? IxdalinColors.IxdalinBlue50 : IxdalinColors.IxdalinGray75;
                        int borderWidth = m_profileActive ? 2 : 1;

                        if (CanDelete) {
                            using (SolidBrush db = new SolidBrush(DeleteHover ? IxdalinColors2.IxdalinLightBlue : IxdalinColors2.IxdalinWhite))
                                g.DrawString("\uE118", IconFont, db, m_hoverRect, new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near });
                        }

                        ControlPaint.DrawBorder(e.Graphics, new Rectangle(0, 0, Width, Height - WarnRectHeight),
                          borderColor, borderWidth, ButtonBorderStyle.Solid,
                          borderColor, borderWidth, ButtonBorderStyle.Solid,
                          borderColor, borderWidth, ButtonBorderStyle.Solid,
                          borderColor, borderWidth, ButtonBorderStyle.Solid);
                    }
                }
            }

            // The strip is always cleared to white. A yellow top line and text are added only when
            // the profile is unused or duplicated. When both apply, the text is "Not used,
            // Duplicated"; when only duplication applies, it is "Duplicated".
            using (SolidBrush sb = new SolidBrush(IxdalinColors.IxdalinWhite)) {
                int warnRectTop = Height - WarnRectHeight;
                g.FillRectangle(sb, 0, warnRectTop, Width, WarnRectHeight);
                if (!Used || Duplicated) {
                    using (Pen p = new Pen(IxdalinColors2.IxdalinYellow_Warning)) {
                        g.DrawLine(p, new Point(0, warnRectTop), new Point(Width, warnRectTop));
                    }
                    string message = string.Empty;
                    if (!Used)
                        message = tr("Not used");
                    if (Duplicated) {
                        if (message.Length > 0) {
                            message += ", ";
                        }
                        message += tr("Duplicated");
                    }
                    // The message starts REM_0_125 below the top of the strip.
                    IxdalinStyle.RenderValidationMessage(message, warnRectTop + WinUtil.REM_0_125, e.Graphics, IxdalinColors2.IxdalinYellow_Warning, IxdalinColors.IxdalinWhite, m_warnRectFont, WinUtil.REM_0_5);
                }
            }
        }

    }
}
