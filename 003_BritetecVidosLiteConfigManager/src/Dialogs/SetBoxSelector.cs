/*
 * Shows a borderless, topmost popup with one checkable row per entry of the owner's Data list.
 * Rows are ItemLabel controls stacked in a one-column table. The popup grows to at most eight rows
 * and scrolls beyond that. When the popup closes, each row's Selected flag is copied back to the
 * matching Data entry by index, and the owner is repainted. A click or key release closes it
 * unless Shift or Control alone is held, which lets several rows be toggled. Losing focus after
 * the popup is shown also closes it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.LayoutManagement;


namespace Britetec.VidosLite.ConfigManager.Dialogs
{   
    public class SetBoxSelector : Form
    {
        private ISetBoxControl m_parent;
        /// <summary>
        /// Set whenever a row receives a mouse release; callers can read it after the popup closes.
        /// </summary>
        public bool Changed = false;
        /// <summary>
        /// Set at the start of closing so the LostFocus raised during closing does not call Close
        /// again.
        /// </summary>
        private bool m_onClosing = false;
        /// <summary>
        /// Focus changes before the form is first shown are ignored, so the popup does not close
        /// while it is opening.
        /// </summary>
        private bool shown;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanel;

        public SetBoxSelector(ISetBoxControl parent, Point location)
        {
            InitializeComponent();
            
            m_parent = parent;
           
            this.SuspendLayout();
            this.LostFocus += new EventHandler(SetBoxSelector_LostFocus);
            
            m_tableLayoutPanel.ColumnCount = 1;
            m_tableLayoutPanel.ColumnStyles.Clear();
            m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            m_tableLayoutPanel.RowCount = parent.Data.Count;
            m_tableLayoutPanel.RowStyles.Clear();

            // Row height depends on the active color scheme, and so does the style size passed to
            // each row.
            Int32 itemHeight = 
                (ColorScheme.ActiveScheme == ColorSchemeEn.ReactPrime) ? WinUtil.REM_2_5 : WinUtil.REM_3_0;

            IxdalinStyle.Size size = (IxdalinStyle.Size)
                (ColorScheme.ActiveScheme == ColorSchemeEn.ReactPrime ? 2: 3);

            for (int r = 0; r < m_tableLayoutPanel.RowCount; r++)
                m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, itemHeight));

            for (int index = 0; index < parent.Data.Count; index++)
            {
                ItemLabel item = new ItemLabel(this, parent.Data[index].Text, parent.Data[index].Selected, size);
                item.AutoSize = true;
                item.Dock = DockStyle.Fill;
                item.Margin = new Padding(0); 
                m_tableLayoutPanel.Controls.Add(item, 0, index);
            }

            Location = location;
            this.Width = parent.Width;

            this.ResumeLayout();

            // The height is read after ResumeLayout so the auto-sized table is measured with all
            // rows. With 12 rows the height is capped at itemHeight * 8 and AutoScroll reaches the
            // rest; with 3 rows it is the table's own height.
            Height = Math.Min(m_tableLayoutPanel.Height, (itemHeight * 8)); // Max height

            MaximumSize = new Size(this.Width, this.Height);
           
            AutoScroll = true;
            
            this.Scroll += new ScrollEventHandler(SetBoxSelector_Scroll);

            if(ColorScheme.ActiveScheme == ColorSchemeEn.ReactPrime)
            {
                this.BackColor = ColorScheme.BackGroundColor;
                m_tableLayoutPanel.BackColor = ColorScheme.BackGroundColor;
            }
        }

        /// <summary>
        /// Repaints every row after scrolling so the row borders are redrawn at their new
        /// positions.
        /// </summary>
        private void SetBoxSelector_Scroll(object sender, ScrollEventArgs e)
        {
            foreach (Control item in m_tableLayoutPanel.Controls)
            {
                item.Invalidate();
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
        }

        private void m_tableLayoutPanel_MouseUp(object sender, MouseEventArgs e)
        {
            // The value is compared exactly, so holding Shift and Control together also closes the
            // popup.
            if (ModifierKeys != Keys.Shift && ModifierKeys != Keys.Control) 
            {
                 Close();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            m_onClosing = true;
            // Row i of the table corresponds to Data[i], because the constructor added the rows in
            // that order.
            for (int i = 0; i < m_parent.Data.Count; i++)
            {
                ItemLabel item = m_tableLayoutPanel.GetControlFromPosition(0, i) as ItemLabel;
                if (item != null)
                {
                    m_parent.Data[i].Selected = item.Selected;
                }
            }
            m_parent.Invalidate();
            base.OnClosing(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (ModifierKeys != Keys.Shift && ModifierKeys != Keys.Control)
            {
                Close();
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            shown = true;
        }

        private void SetBoxSelector_LostFocus(object sender, EventArgs e)
        {
            if (m_onClosing)
                return;

            if(shown)
                Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.SuspendLayout();
            // 
            // m_tableLayoutPanel
            // 
            this.m_tableLayoutPanel.AutoSize = true;
            this.m_tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tableLayoutPanel.BackColor = System.Drawing.Color.White;
            this.m_tableLayoutPanel.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.None;
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 127F));
            this.m_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            this.m_tableLayoutPanel.Size = new System.Drawing.Size(129, 2);
            this.m_tableLayoutPanel.TabIndex = 0;
            this.m_tableLayoutPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_tableLayoutPanel_MouseUp);
            // 
            // SetBoxSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(129, 13);
            this.Controls.Add(this.m_tableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SetBoxSelector";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "SetBoxSelector";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }

    class ItemLabel : ListItem
    {
        private SetBoxSelector m_parent;
        /// <summary>
        /// Shows the check glyph only while the row is selected; assignments to this property are
        /// ignored.
        /// </summary>
        public override string IconLeft
        {
            get
            {
                return Selected ? "\uE0E9" : String.Empty;
            }
            set
            { }
        }

        public ItemLabel(SetBoxSelector form, string text, bool selected, IxdalinStyle.Size size) :
            base(text, ListViewItemStyle.ItemTypeEnum.Item, null, null, size)
        {
            BorderAround = true;
            Selected = selected;
            m_parent = form;
            // Rows cannot take focus, and clicking does not focus them.
            SetStyle(ControlStyles.Selectable, false);

            m_focusOnClick = false;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Releases the mouse capture the control takes on a press.
            Capture = false;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            m_parent.Changed = true;
            if (ModifierKeys != Keys.Shift && ModifierKeys != Keys.Control)
            {
                m_parent.Close();
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (ModifierKeys != Keys.Shift && ModifierKeys != Keys.Control)
            {
                m_parent.Close();
            }
        }

        /// <summary>
        /// Draws the bottom, left and right edges but no top edge, so stacked rows share one
        /// separator line.
        /// </summary>
        protected override void PaintBorder(PaintEventArgs e)
        {
            using (Pen pen = new Pen(IxdalinColors2.IxdalinLightGrayW50))
            {
                e.Graphics.DrawLine(pen,
                    0, ClientRectangle.Bottom - 1, ClientRectangle.Width, ClientRectangle.Bottom - 1);
                e.Graphics.DrawLine(pen,
                    0, 0, 0, ClientRectangle.Height);
                e.Graphics.DrawLine(pen,
                    ClientRectangle.Width - 1, 0, ClientRectangle.Width - 1, ClientRectangle.Height);
            }
        }
    }
}
