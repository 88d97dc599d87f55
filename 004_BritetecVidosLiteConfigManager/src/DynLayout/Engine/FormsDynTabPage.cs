/*
 * A configuration page shown as a
 * tab: the TabPage (its Tag is this page) holds a scrolling flow of the page's group boxes.
 * ActivePage is the page shown last. IoErrors are painted by FormsDynTabControl.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Puts a LogicDynTabPage into a WinForms tab. The TabPage holds one flow panel, and the group
    /// controls that the base class creates are placed in that panel. LoadValues records the page
    /// in ActivePage, and the loading label stands in for the base class's empty animation hook.
    /// </summary>
    public class FormsDynTabPage : LogicDynTabPage
    {
        /// <summary>The "loading" indicator: a row of dots running while Active.</summary>
        public class Loading : Control
        {
            /// <summary>
            /// The timer ticks every 150 ms and moves the highlight along the five dots.
            /// </summary>
            private readonly Timer m_timer = new Timer { Interval = 150 };
            private int m_step;

            public Loading(System.Drawing.Color backColor)
            {
                BackColor = backColor;
                Height = 24;
                SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
                // m_step runs 0, 1, 2, 3, 4 and then back to 0, and each tick repaints so the
                // highlighted dot moves one place.
                m_timer.Tick += (s, e) => { m_step = (m_step + 1) % 5; Invalidate(); };
            }

            public bool Active
            {
                get { return m_timer.Enabled; }
                // Repainting on every change matters when the indicator is switched off, because
                // OnPaint then returns early and the dots are erased.
                set { m_timer.Enabled = value; Invalidate(); }
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                if (!Active) return;
                // Each dot's size is a third of the height: with Height 24, d is 8. Five dots with
                // a gap of one dot between them span 9 * d = 72 pixels.
                int d = Height / 3;
                // Centres that 72-pixel span: with Width 100, x = (100 - 72) / 2 = 14.
                int x = (Width - 9 * d) / 2;
                for (int i = 0; i < 5; i++)
                {
                    // Dot i starts at x + 2 * i * d, so a dot and a gap alternate. Only the dot at
                    // m_step gets the highlight colour.
                    using (var brush = new System.Drawing.SolidBrush(i == m_step ? System.Drawing.SystemColors.Highlight : System.Drawing.SystemColors.ControlDark))
                        e.Graphics.FillEllipse(brush, x + i * 2 * d, (Height - d) / 2, d, d);
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing) m_timer.Dispose();
                base.Dispose(disposing);
            }
        }

        /// <summary>The tab's page; PreventScrollToControl keeps its scroll position while set.</summary>
        public class DynTabPage : TabPage
        {
            public DynTabPage(string text) : base(text) { }

            public bool PreventScrollToControl { get; set; }

            protected override Point ScrollToControl(Control activeControl)
            {
                // DisplayRectangle.Location is the current scroll offset, so returning it leaves
                // the scroll position where it is instead of bringing the focused control into
                // view.
                return PreventScrollToControl ? DisplayRectangle.Location : base.ScrollToControl(activeControl);
            }
        }

        private readonly DynTabPage m_tabPage;
        private readonly FlowLayoutPanel m_panel;
        private readonly Label m_loading;

        public static FormsDynTabPage ActivePage { get; private set; }

        public FormsDynTabPage(FormsDynTabControl tabControl, ConfigXmlPage configXmlPage, List<string> pageGroups, Size tabRectSize)
            : base(tabControl, configXmlPage)
        {
            // Tag links the TabPage back to this page object, and Name carries the page's absolute
            // CID.
            m_tabPage = new DynTabPage(LogicDynTabPage.tr("DynTabPage", configXmlPage.Name))
            {
                Tag = this,
                Name = configXmlPage.AbsoluteCID,
                AutoScroll = true,
                UseVisualStyleBackColor = true
            };
            // A top-down flow that does not wrap stacks the group boxes in one column and scrolls
            // when they are taller than the tab.
            m_panel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false
            };
            // The label is added before any group, so it stays at the top of the flow. It is
            // hidden until SetLoadingAnimation(true).
            m_loading = new Label { Text = LogicDynTabPage.tr("DynTabPage", "Loading..."), AutoSize = true, Visible = false };
            m_panel.Controls.Add(m_loading);
            m_tabPage.Controls.Add(m_panel);
        }

        public DynTabPage TabPage { get { return m_tabPage; } }

        /// <summary>
        /// Marshalling through the TabPage runs callbacks on the thread that owns this tab's
        /// controls.
        /// </summary>
        public override ISynchronizeInvoke Sync { get { return m_tabPage; } }

        protected override IDynControlGroup CreateGroupDynControl(ConfigXmlNode node, out bool created)
        {
            var group = base.CreateGroupDynControl(node, out created);
            // Only groups that have no parent yet go into the panel. A group that is already
            // inside another control stays there, and a null group adds nothing.
            if (group?.Control != null && group.Control.Parent == null) m_panel.Controls.Add(group.Control);
            return group;
        }

        public override void LoadValues(System.Action<LogicDynTabPage> done = null)
        {
            // ActivePage is static and shared by every page. It is set before loading starts, so
            // it names this page while the values arrive.
            ActivePage = this;
            base.LoadValues(done);
        }

        public override void SetLoadingAnimation(bool on)
        {
            m_loading.Visible = on;
        }

        public override void SuspendDrawing()
        {
            // Only layout is suspended; painting goes on. Each call needs a matching
            // ResumeDrawing.
            m_panel.SuspendLayout();
        }

        public override void ResumeDrawing()
        {
            // Passing true performs the pending layout at once, so the groups added meanwhile are
            // placed.
            m_panel.ResumeLayout(true);
        }
    }
}
