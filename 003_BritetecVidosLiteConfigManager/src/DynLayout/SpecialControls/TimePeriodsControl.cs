using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Custom list control for time periods. Each item shows a color sample and a label,
    /// and one item at a time can be selected.
    /// </summary>
    public class TimePeriodsControl : UserControl
    {
        private static string tr(string text)
        {
            return Translator.Translate("TimePeriodsControl", text);
        }
        // Title label at the top of the control.
        private readonly Label m_titleLabel;

        // Panel hosting all item controls. The panel scrolls if needed.
        private readonly Panel m_listPanel;

        // List of all items added to this control.
        private readonly List<TimePeriodsItem> m_items = new List<TimePeriodsItem>();

        // Currently selected item, or null if none is selected.
        private TimePeriodsItem m_selectedItem;

        /// <summary>
        /// Event invoked whenever an item becomes selected.
        /// The string parameter is the key of the selected item.
        /// </summary>
        public event Action<string> selectedItemChanged;

        /// <summary>
        /// Gets the key of the currently selected item, or null if no item is selected.
        /// </summary>
        public string SelectedItemKey
        {
            get { return m_selectedItem != null ? m_selectedItem.ItemKey : null; }
        }

        /// <summary>
        /// Creates a new TimePeriodsControl.
        /// </summary>
        public TimePeriodsControl()
        {
            SetStyle(ControlStyles.ResizeRedraw
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer,
                true);

            // White background and a simple border so the control is clearly visible.
            BackColor = Color.White;

            // Title.
            m_titleLabel = new Label();
            m_titleLabel.AutoSize = true;
            m_titleLabel.Text = "Time periods";

            // Items are placed inside this panel so only the list scrolls,
            // while the title stays visible.
            m_listPanel = new Panel();
            m_listPanel.AutoScroll = true;
            m_listPanel.BackColor = Color.White;

            // Default size. The parent can resize or dock this control later.
            Size = new Size(240, 370);

            Controls.Add(m_titleLabel);
            Controls.Add(m_listPanel);

            // Position the title and list.
            UpdateControlLayout();
        }

        /// <summary>
        /// Adds a new item to the list.
        /// </summary>
        /// <param name="key">The key of the item.</param>
        /// <param name="label">The text shown for the item.</param>
        /// <param name="color">The background color of the item.</param>
        public void Add(string key, string label, Color color)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Key must not be null or empty.", "key");
            }

            foreach (TimePeriodsItem existing in m_items)
            {
                if (existing.ItemKey == key)
                {
                    throw new ArgumentException("An item with the same key already exists.", "key");
                }
            }

            TimePeriodsItem item = new TimePeriodsItem(key, label, color);
            item.Click += Item_Click;
            m_items.Add(item);

            // Items live inside the scrollable panel.
            m_listPanel.Controls.Add(item);

            // Recalculate positions for all items.
            UpdateItemLayout();
        }

        /// <summary>
        /// Removes all items from the list. Undoes everything caused by Add().
        /// </summary>
        public void Clear()
        {
            // Remove event handlers and dispose all child controls.
            foreach (TimePeriodsItem item in m_items)
            {
                item.Click -= Item_Click;
                item.Dispose();
            }

            m_items.Clear();
            m_listPanel.Controls.Clear();

            m_selectedItem = null;
        }

        /// <summary>
        /// Called by the framework when the control is resized. The title and list are repositioned.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateControlLayout();
        }

        /// <summary>
        /// Called by the framework when the whole control needs repainting.
        /// Draws a border around the control so it is clearly visible.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Rectangle rect = ClientRectangle;
            rect.Width -= 1;
            rect.Height -= 1;

            ControlPaint.DrawBorder(e.Graphics, rect, Color.LightGray, ButtonBorderStyle.Solid);
        }

        /// <summary>
        /// Called when a child item is clicked. Finds the matching TimePeriodsItem object
        /// for the clicked sender and selects it.
        /// </summary>
        private void Item_Click(object sender, EventArgs e)
        {
            TimePeriodsItem item = sender as TimePeriodsItem;
            if (item == null)
            {
                return;
            }

            SetSelectedItem(item);
        }

        /// <summary>
        /// Sets the currently selected item. Updates visuals and fires the selectedItemChanged event.
        /// </summary>
        private void SetSelectedItem(TimePeriodsItem item)
        {
            if (m_selectedItem == item)
            {
                return;
            }

            if (m_selectedItem != null)
            {
                m_selectedItem.Selected = false;
            }

            m_selectedItem = item;

            if (m_selectedItem != null)
            {
                m_selectedItem.Selected = true;
            }

            if (m_selectedItem != null && selectedItemChanged != null)
            {
                selectedItemChanged(m_selectedItem.ItemKey);
            }
        }

        /// <summary>
        /// Selects the item with the given key. If no item has that key, nothing is selected.
        /// </summary>
        public void SelectItemByKey(string key)
        {
            foreach (TimePeriodsItem item in m_items)
            {
                if (item.ItemKey == key)
                {
                    SetSelectedItem(item);
                    return;
                }
            }

            SetSelectedItem(null);
        }

        /// <summary>
        /// Selects the item with the given label. If no item has that label, nothing is selected.
        /// Leading and trailing whitespace is ignored and labels are compared ordinally.
        /// </summary>
        public void SelectItemByLabel(string label)
        {
            string normalized = NormalizeLabel(label);

            foreach (TimePeriodsItem item in m_items)
            {
                if (NormalizeLabel(item.ItemLabel) == normalized)
                {
                    SetSelectedItem(item);
                    return;
                }
            }

            SetSelectedItem(null);
        }

        /// <summary>
        /// Selects the item at the given index. If the index is out of range, nothing is selected.
        /// </summary>
        public void SetItemByIndex(int index)
        {
            if (index < 0 || index >= m_items.Count)
            {
                SetSelectedItem(null);
            }
            else
            {
                SetSelectedItem(m_items[index]);
            }
        }

        private static string NormalizeLabel(string label)
        {
            return string.IsNullOrWhiteSpace(label) ? string.Empty : label.Trim();
        }

        /// <summary>
        /// Positions the title and list panel inside the control.
        /// </summary>
        private void UpdateControlLayout()
        {
            int padding = 8;

            m_titleLabel.Location = new Point(padding, padding);

            int listTop = m_titleLabel.Bottom + padding;
            int listHeight = Height - padding - listTop;
            if (listHeight < 0)
            {
                listHeight = 0;
            }

            m_listPanel.Location = new Point(padding, listTop);
            m_listPanel.Size = new Size(Width - (padding * 2), listHeight);

            UpdateItemLayout();
        }

        /// <summary>
        /// Positions all items vertically inside the list panel.
        /// </summary>
        private void UpdateItemLayout()
        {
            int itemY = 0;

            // Subtract the vertical scrollbar width when it is visible,
            // so that items do not get clipped.
            int itemWidth = m_listPanel.Width;
            if (m_listPanel.VerticalScroll.Visible)
            {
                itemWidth -= SystemInformation.VerticalScrollBarWidth;
            }
            if (itemWidth < 0)
            {
                itemWidth = 0;
            }

            foreach (TimePeriodsItem item in m_items)
            {
                item.Location = new Point(0, itemY);
                item.Width = itemWidth;
                itemY += item.Height + 1;
            }
        }


        #region nested types

        /// <summary>
        /// A single time period item: a color sample and a label.
        /// The item draws its background itself, so it looks like part of the list.
        /// </summary>
        private sealed class TimePeriodsItem : UserControl
        {
            // Color sample shown at the left side of the item.
            private readonly Panel m_colorPanel;

            // Text shown at the right of the color sample.
            private readonly Label m_textLabel;

            // Whether this item is currently selected.
            private bool m_selected;

            /// <summary>
            /// The key (name) of this item.
            /// </summary>
            public string ItemKey { get; private set; }

            /// <summary>
            /// The label text shown on this item.
            /// </summary>
            public string ItemLabel
            {
                get { return m_textLabel.Text; }
                set { m_textLabel.Text = value; }
            }

            /// <summary>
            /// Gets or sets whether this item is selected. The item is repainted when this changes.
            /// </summary>
            public bool Selected
            {
                get { return m_selected; }
                set
                {
                    if (m_selected == value)
                    {
                        return;
                    }

                    m_selected = value;
                    Invalidate();
                }
            }

            /// <summary>
            /// Creates a new item.
            /// </summary>
            public TimePeriodsItem(string key, string label, Color color)
            {
                SetStyle(ControlStyles.ResizeRedraw
                    | ControlStyles.AllPaintingInWmPaint
                    | ControlStyles.OptimizedDoubleBuffer,
                    true);

                ItemKey = key;

                Height = 28;
                BackColor = Color.White;
                Cursor = Cursors.Hand;
                Margin = new Padding(0);

                // Color sample.
                m_colorPanel = new Panel();
                m_colorPanel.Size = new Size(18, 12);
                m_colorPanel.BackColor = color;
                m_colorPanel.BorderStyle = BorderStyle.FixedSingle;
                m_colorPanel.Click += ForwardClick;

                // Label text.
                m_textLabel = new Label();
                m_textLabel.AutoEllipsis = true;
                m_textLabel.Text = label;
                m_textLabel.TextAlign = ContentAlignment.MiddleLeft;
                m_textLabel.BackColor = Color.Transparent;
                m_textLabel.Click += ForwardClick;

                Controls.Add(m_colorPanel);
                Controls.Add(m_textLabel);

                // Reposition children when this item is resized.
                Resize += TimePeriodsItem_Resize;

                // Position children for the initial size.
                UpdateItemLayout();
            }

            /// <summary>
            /// Called by the framework when this item needs repainting.
            /// Draws the item background itself: white normally, or light blue when selected.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                Color backColor = m_selected ? Color.FromArgb(229, 241, 251) : Color.White;
                e.Graphics.Clear(backColor);

                // Border color is blue when this item is selected.
                Color borderColor = m_selected ? Color.FromArgb(0, 120, 215) : Color.Gainsboro;

                Rectangle rect = ClientRectangle;
                rect.Width -= 1;
                rect.Height -= 1;

                ControlPaint.DrawBorder(e.Graphics, rect, borderColor, ButtonBorderStyle.Solid);

                base.OnPaint(e);
            }

            /// <summary>
            /// Repositions children when this item is resized.
            /// </summary>
            private void TimePeriodsItem_Resize(object sender, EventArgs e)
            {
                UpdateItemLayout();
            }

            /// <summary>
            /// Positions the color sample and the label inside the item.
            /// </summary>
            private void UpdateItemLayout()
            {
                int padding = 6;

                m_colorPanel.Location = new Point(
                    padding,
                    (Height - m_colorPanel.Height) / 2);

                m_textLabel.Location = new Point(m_colorPanel.Right + padding, 0);
                m_textLabel.Size = new Size(
                    Width - m_textLabel.Left - padding,
                    Height);
            }

            /// <summary>
            /// Forwards clicks on child controls to this item, so clicking either the color
            /// sample or the label selects the item.
            /// </summary>
            private void ForwardClick(object sender, EventArgs e)
            {
                OnClick(e);
            }
        }

        #endregion
    }
}
