/*
 * Paints a page-group tab strip on a dark blue ground. The single checked button's column gets a
 * light blue fill, and flagged groups get a thin line near the bottom of their button.
 * GetActiveRect rebuilds each button's horizontal span by adding up item widths from the strip's
 * left padding. The strip background pass uses that same left-to-right layout, while the button
 * background pass fills each button's own item-local area. Overflow and drop-down backgrounds are
 * cleared to flat colours, while separators and status-label backgrounds are left unpainted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Controls;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
   public class PageGroupRenderer2 : ToolStripProfessionalRenderer
   {
      public PageGroupRenderer2()
         : base(new PageGroupCT())
      {
         // Turning off rounded edges stops the professional renderer from drawing rounded corners,
         // so the filled strip keeps square corners.
         RoundedEdges = false;
      }
      protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
      {
         // The base renderer draws the arrow glyph over the already painted background and text.
         base.OnRenderArrow(e);
      }

      protected override void OnRenderOverflowButtonBackground(ToolStripItemRenderEventArgs e)
      {
         e.Graphics.Clear(Color.Blue);
      }

      protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
      {
         e.Graphics.Clear(Color.Green);
      }

      protected override void OnRenderToolStripStatusLabelBackground(ToolStripItemRenderEventArgs e)
      {
         // We do nothing here :-)
      }

      protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
      {
         if (GetActiveRect(e.ToolStrip) != Rectangle.Empty)
         {
            using (Pen l_pen = new Pen(IxdalinColors2.IxdalinDarkBlue, 2))
            {
            }
         }
      }

      /// <summary>
      /// Finds the first checked button by walking the items in collection order and adding each
      /// width to a running left edge. For example, with Padding.Left 4 and buttons 60 and 80 wide
      /// where the second is checked, the result is (64, 0, 80, strip height). Only ToolStripButton
      /// items can match, but every item's width moves the edge forward.
      /// </summary>
      private Rectangle GetActiveRect(System.Windows.Forms.ToolStrip ts)
      {
         Rectangle activeRect = Rectangle.Empty;
         int left = ts.Padding.Left;
         int right = 0;
         foreach (ToolStripItem item in ts.Items)
         {
            ToolStripButton tsButton = item as ToolStripButton;
            if (tsButton != null && tsButton.Checked)
            {
               right = left + item.Width;
               break;
            }
            left += item.Width;
         }

         // Right stays 0 when no checked button was found, so Rectangle.Empty is returned and
         // callers treat that as "no active tab".
         if (right != 0)
         {
            activeRect = new Rectangle(left, 0, right - left, ts.Height);
         }
         return activeRect;
      }

      protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
      {
         // A strip with no items is painted white, and one with items is painted dark blue.
         using (SolidBrush brush = (e.ToolStrip.Items.Count > 0)
            ? new SolidBrush(IxdalinColors2.IxdalinDarkBlue)
            : new SolidBrush(IxdalinColors2.IxdalinWhite))
         {
            e.Graphics.FillRectangle(brush, e.AffectedBounds);
         }
         using (SolidBrush brush = new SolidBrush(IxdalinColors2.IxdalinLightBlue))
         {
            // This runs after the base fill so the active column sits on top of it. When nothing
            // is checked the rectangle is empty and nothing is drawn.
            e.Graphics.FillRectangle(brush, GetActiveRect(e.ToolStrip));
         }
      }

      protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
      {
      }

      protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
      {
         e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
         e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
         ToolStripButton button = e.Item as ToolStripButton;
          // Checked and hovered buttons get white text. Every other button gets the white from the
          // other palette class. The colour is written into the button's own ForeColor, so it
          // stays on the item.
          if(button != null)
         {
            if (button.Checked)
            {
               button.ForeColor = IxdalinColors2.IxdalinWhite;
            }
            else if (button.Selected)
            {
               button.ForeColor = IxdalinColors2.IxdalinWhite;
            }
            else
            {
               button.ForeColor = IxdalinColors.IxdalinWhite;
            }
         }


          if(button != null)
         {
            bool l_IsChecked = button.Checked;
         }

         e.TextRectangle = new Rectangle(e.TextRectangle.X,
            e.TextRectangle.Y,
            e.TextRectangle.Width,
            e.TextRectangle.Height);

         base.OnRenderItemText(e);
      }

      protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
      {
         e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
         e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
         ToolStripButton button = e.Item as ToolStripButton;
         if (button == null) return;

         Rectangle bounds = new Rectangle(Point.Empty, e.Item.Size);
         // The height is stretched to the full strip height so the fill reaches from the top of
         // the strip to its bottom edge.
         bounds.Height = e.ToolStrip.Height;

         using (SolidBrush brush = new SolidBrush(button.Checked ? IxdalinColors2.IxdalinLightBlue : IxdalinColors2.IxdalinDarkBlue))
         {
            e.Graphics.FillRectangle(brush, bounds);
         }


        

         e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;


         Color l_highlightColor = Color.Empty;
         // Searches each highlight mode's group list for this item's name. If several modes list
         // the same name, the mode enumerated last wins.
         foreach (KeyValuePair<HighlightMode, Color> kv in Highlight.HighlightColor)
         {
            if (Highlight.HighlightedGroups[kv.Key].Contains(e.Item.Name))
            {

               l_highlightColor = kv.Value;
            }
         }

         // A match in any mode causes a 2-pixel Wheat line two pixels above the item's bottom,
         // spanning the item's width.
         if (l_highlightColor != Color.Empty)
         {
            using (Pen l_pen = new Pen(Color.Wheat, 2))
            {
               e.Graphics.DrawLine(l_pen, 0, e.Item.Height - 2, e.Item.Width , e.Item.Height - 2);
            }
         }

      }


 

   }
}
