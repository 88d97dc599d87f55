/*
 * Paints a light grey page-group strip. Hovered, pressed and checked buttons get their own fills,
 * and a 2-pixel bottom line turns white under every checked button. The border pass draws the grey
 * line across the whole strip first. It then draws white segments over it, using the spans that
 * GetActiveRect yields.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
   public class PageGroupRenderer : ToolStripProfessionalRenderer
   {
      /// <summary>
      /// These static colours are shared by every instance, so changing one restyles all strips
      /// drawn with this renderer.
      /// </summary>
      private static Color bgColor = IxdalinColors2.IxdalinLightGrayW75;
      private static Color activeColor = IxdalinColors2.IxdalinWhite;
      /// <summary>
      /// An alpha of 40 makes the hover fill translucent, so it only tints whatever is already
      /// painted underneath.
      /// </summary>
      private static Color hoverColor = Color.FromArgb(40, 67, 86, 103);
      private static Color mouseDownColor = IxdalinColors2.IxdalinWhite;

      public PageGroupRenderer()
         : base(new PageGroupCT())
      {
         RoundedEdges = false;
      }

      protected override void OnRenderToolStripStatusLabelBackground(ToolStripItemRenderEventArgs e)
      {
         // We do nothing here :-)
      }

      protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
      {
         // An empty strip gets no bottom line at all.
         if (e.ToolStrip.Items.Count == 0) return;

         using (Pen l_pen = new Pen(bgColor, 2))
         {
            GetActiveRect(e.ToolStrip);

            e.Graphics.DrawLine(l_pen
               , e.AffectedBounds.X
               , e.AffectedBounds.Height - 1
               , e.AffectedBounds.Right
               , e.AffectedBounds.Height - 1);
         }

         // Drawn after the full-width grey line, so each checked button's segment covers the grey
         // below it.
         foreach (Rectangle rect in GetActiveRect(e.ToolStrip))
         {
            using (Pen l_pen = new Pen(activeColor, 2))
            {
               GetActiveRect(e.ToolStrip);

               e.Graphics.DrawLine(l_pen
                  , rect.X
                  , e.AffectedBounds.Height - 1
                  , rect.X + rect.Width
                  , e.AffectedBounds.Height - 1);
            }
         }
      }

      /// <summary>
      /// Yields the span of every checked button, not only the first, because each yield happens
      /// inside the loop. Spans start at Padding.Left and advance by each item's width.
      /// </summary>
      private IEnumerable<Rectangle> GetActiveRect(System.Windows.Forms.ToolStrip ts)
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
               yield return new Rectangle(left, 0, right - left, ts.Height);
            }
            left += item.Width;
         }
      }

      protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
      {
         // An empty strip takes its own BackColor, and a strip with items uses the light grey.
         using (SolidBrush brush = new SolidBrush(e.ToolStrip.Items.Count == 0
            ? e.ToolStrip.BackColor
            : IxdalinColors2.IxdalinLightGrayW75))
         {
            // The fill starts one pixel lower and is one pixel shorter, leaving the top row of the
            // affected area unpainted.
            e.Graphics.FillRectangle(brush, new Rectangle(e.AffectedBounds.X, e.AffectedBounds.Y + 1, e.AffectedBounds.Width, e.AffectedBounds.Height - 1));
         }
      }

      protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
      {
      }

      protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
      {
         ToolStripButton button = e.Item as ToolStripButton;
         // Items that are not ToolStripButton fall back to the base renderer's look.
         if (button == null) { base.OnRenderButtonBackground(e); return; }

         // Later checks override earlier ones, so the priority is checked, then pressed, then
         // hovered, then normal.
         Color color = IxdalinColors2.IxdalinLightGrayW75;
         if (button.Selected) { color = hoverColor; }
         if (button.Pressed) { color = IxdalinColors2.IxdalinLightGrayW50; }
         if (button.Checked) { color = activeColor; }

         using (SolidBrush brush = new SolidBrush(color))
         {
            e.Graphics.FillRectangle(brush, new Rectangle(0, 0, e.Item.Width, e.Item.Height));
         }
      }
   }
}
