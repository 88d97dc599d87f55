/*
 * Paints the camera names in a column beside the timeline, one per visible timeline row, with the
 * selected line's name in bold. Rows are read from tlArea starting at the timeline scrollbar's
 * value, so scrolling the timeline also scrolls the names, and the scrollbar's ValueChanged
 * triggers a repaint. Fonts and the brush come from a TLAppearanceProvider that is rebuilt
 * whenever the shared TLAppearance raises AppearanceChanged. Rebuilding and painting share one
 * lock, so a paint never reads a half-updated provider.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
    internal class TLCameraArea : Panel
    {
        private System.ComponentModel.Container components = null;
        private TLArea tlArea;
        private TLLine selectedLine;
        private bool collapsed;

        #region Appearance

        private TLAppearance m_tlAppearance;
        private TLAppearanceProvider m_tlAppearanceProvider;
        public TLAppearanceProvider TLAppearanceProvider { get { return m_tlAppearanceProvider; } }

        /// <summary>
        /// This lock is held while the provider is rebuilt and while OnPaint draws the names.
        /// </summary>
        private object m_updateAppearanceLock = new object();

        #endregion

        public TLCameraArea(TLArea tlArea, TLAppearance appearance)
        {
            m_tlAppearance = appearance;

            m_tlAppearance.AppearanceChanged += new TLAppearance.AppearanceChangedEvent(m_tlAppearance_AppearanceChanged);

            // The provider must exist before UpdateAppearance runs, because that method writes
            // into it through the property.
            m_tlAppearanceProvider = new TLAppearanceProvider();

            // init the appearance stuff
            UpdateAppearance(appearance);

            InitializeComponent();
            this.tlArea = tlArea;

            this.Width = 150;

            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer,
                true);

            this.tlArea.TimelineScrollbar.ValueChanged += new EventHandler(TimelineScrollbar_ValueChanged);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing a newly created delegate works because delegates with the same target
                // and method compare equal. Without these removals, the appearance and the
                // scrollbar would keep this control reachable and would go on calling into it
                // after disposal.
                m_tlAppearance.AppearanceChanged -= new TLAppearance.AppearanceChangedEvent(m_tlAppearance_AppearanceChanged);

                tlArea.TimelineScrollbar.ValueChanged -= new EventHandler(TimelineScrollbar_ValueChanged);

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion

        #region appearance

        /// <summary>
        /// Reinitialize the TLAppearanceProvider from the current appearance
        /// </summary>
        /// <param name="appearance"></param>
        private void UpdateAppearance(TLAppearance appearance)
        {
            // Rebuilds the provider from the stored m_tlAppearance rather than from the argument,
            // under the same lock that OnPaint holds.
            lock (m_updateAppearanceLock)
            {
                TLAppearanceProvider.UpdateApperance(m_tlAppearance);
            }
        }


        /// <summary>
        /// Triggered when the appearance has changed.
        /// </summary>
        /// <param name="appearance"></param>
        private void m_tlAppearance_AppearanceChanged(TLAppearance appearance)
        {
            UpdateAppearance(appearance);
        }

        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            lock (m_updateAppearanceLock)
            {

                // When the area is collapsed no names are drawn, but base.OnPaint below still
                // runs.
                if (!collapsed)
                {
                    Graphics g = e.Graphics;

                    // The first row starts one pixel below the timeline scale.
                    int i = tlArea.TimelineScale.Height + 1;

                    // k indexes timelines and j counts drawn rows. Starting k at the scrollbar
                    // value puts the first visible timeline at j = 0.
                    int j = 0;
                    for (int k = tlArea.TimelineScrollbar.Value; k < tlArea.Timelines.Count; k++)
                    {
                        string title = tlArea.Timelines[k].FirstLine.Name;

                        // The selected line is matched by reference against each timeline's first
                        // line. The text box is centered vertically in its row: with scale height
                        // 20, row height 30 and font height 14, the third drawn row (j = 2) gets y
                        // = 21 + 60 + 8 = 89.
                        if (tlArea.Timelines[k].FirstLine == selectedLine)
                            g.DrawString(title, this.TLAppearanceProvider.CameraAreaTextFontBold,
                                this.TLAppearanceProvider.CameraAreaTextBrush,
                                new RectangleF(0, i + (j) * tlArea.Timelines[k].m_height +
                                    (tlArea.Timelines[k].m_height - this.TLAppearanceProvider.CameraAreaTextFont.Height) / 2,
                                    this.Width, this.TLAppearanceProvider.CameraAreaTextFont.Height + 1));
                        else
                            g.DrawString(title, this.TLAppearanceProvider.CameraAreaTextFont,
                                this.TLAppearanceProvider.CameraAreaTextBrush,
                                new RectangleF(0, i + (j) * tlArea.Timelines[k].m_height +
                                    (tlArea.Timelines[k].m_height - this.TLAppearanceProvider.CameraAreaTextFont.Height) / 2,
                                    this.Width, this.TLAppearanceProvider.CameraAreaTextFont.Height + 1));
                        j++;
                    }

                }
            }

            base.OnPaint(e);
        }

        private void TimelineScrollbar_ValueChanged(object sender, EventArgs e)
        {
            this.Invalidate();
        }

        public TLLine SelectedLine
        {
            get { return selectedLine; }
            set
            {
                // Both setters invalidate the control, so a new bold name or collapsed state shows
                // on the next paint.
                selectedLine = value;
                this.Invalidate();
            }
        }

        public bool Collapsed
        {
            get { return collapsed; }
            set
            {
                collapsed = value;
                this.Invalidate();
            }
        }
    }
}
