/*
 * Paints a tab bar in one of two colour sets, chosen once in the constructor. Text colour comes
 * from the button's state, and each checked button gets an inset underline. TryGetState maps a
 * button to a State. That State indexes the Background and Text arrays, and both the text pass and
 * the background pass use it. Flagged groups override the background colour. Scale turns the
 * screen's PPI into factors that layout code can multiply sizes by.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Controls;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
   public class BlueBarRenderer : ToolStripProfessionalRenderer
   {
      /// <summary>
      /// The numeric values 0 to 3 are used as array indices, so the order here must match the
      /// entry order in Background and Text.
      /// </summary>
      public enum State
      {
         Normal, Hover, Selected, Active
      }

      /// <summary>
      /// Selects the divider colour for the colour set fixed at construction.
      /// </summary>
      private Color Divider
      {
         get
         {
            return m_optionalColors ? DividerOptional : DividerStandard;
         }
      }
      private bool m_optionalColors = false;

      public Color[] Background
      {
         get
         {
            return m_optionalColors ? BackgroundOptional : BackgroundStandard;
         }
      }

      /// <summary>
      /// This and the other public static colour and size fields are shared and writable, so
      /// changing one affects every instance.
      /// </summary>
      public static int PaddingLeftRight = WinUtil.REM_1;
      
      /// <summary>
      /// Each colour set repeats one colour for all four states. A button's background therefore
      /// changes only when a highlight applies.
      /// </summary>
      public static Color[] BackgroundStandard = new Color[] {
         IxdalinColors2.IxdalinLightGrayW75, IxdalinColors2.IxdalinLightGrayW75,
         IxdalinColors2.IxdalinLightGrayW75, IxdalinColors2.IxdalinLightGrayW75 };

      public static Color[] BackgroundOptional = new Color[] {
         IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinWhite,
         IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinWhite };

      /// <summary>
      /// Indexed by State: black for normal, two light-blue shades for hover and pressed, and dark
      /// blue for checked.
      /// </summary>
      public static Color[] Text = new Color[] {IxdalinColors2.IxdalinBlack,
         IxdalinColors2.IxdalinLightBlueB25, IxdalinColors2.IxdalinLightBlue, IxdalinColors2.IxdalinDarkBlue };

      public static Color DividerStandard = IxdalinColors2.IxdalinLightGrayW25;
      public static Color DividerOptional = IxdalinColors2.IxdalinLightGray;

      private static int DividerHeight = WinUtil.LU(1);
      private static int ActiveHeight = WinUtil.LU(2);

      public static int MarginText = WinUtil.REM_3_125;
      public static int MarginIconText = WinUtil.REM_3_125;
      public static int MarginIconTextStack = WinUtil.REM_3_5;



      public BlueBarRenderer(bool optional)
         : base(new PageGroupCT())
      {
         m_optionalColors = optional;
         RoundedEdges = false;

      }

      protected override void OnRenderToolStripStatusLabelBackground(ToolStripItemRenderEventArgs e)
      {
         // We do nothing here :-)
      }

      protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
      {
         using (Pen l_pen = new Pen(Divider, DividerHeight))
         {
            GetActiveRect(e.ToolStrip);

            e.Graphics.DrawLine(l_pen
               , e.AffectedBounds.X
               , e.AffectedBounds.Height - 1
               , e.AffectedBounds.Right
               , e.AffectedBounds.Height - 1);
         }

         // Each underline is inset by PaddingLeftRight at both ends and raised by ActiveHeight.
         // For a span at X 10 that is 100 wide, it runs from 10 + PaddingLeftRight to 110 −
         // PaddingLeftRight.
         foreach (Rectangle rect in GetActiveRect(e.ToolStrip))
         {
            using (Pen l_pen = new Pen(Text[(int)State.Active], ActiveHeight))
            {
               GetActiveRect(e.ToolStrip);

               e.Graphics.DrawLine(l_pen
                  , rect.X + PaddingLeftRight
                  , e.AffectedBounds.Height - ActiveHeight
                  , rect.X + (rect.Width - PaddingLeftRight)
                  , e.AffectedBounds.Height - ActiveHeight);
            }
         }
      }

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
         // The whole strip uses the Normal entry of the active colour set.
         using (SolidBrush brush = new SolidBrush(Background[(int)State.Normal]))
         {
            e.Graphics.FillRectangle(brush, e.AffectedBounds);
         }
      }

      protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
      {
      }


      protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
      {
         State state = State.Normal;

         e.TextRectangle = new Rectangle(e.TextRectangle.X, e.TextRectangle.Y, e.TextRectangle.Width, e.TextRectangle.Height);

         // Only buttons get a state colour, so other items keep the text colour the base renderer
         // supplies.
         if (TryGetState(e.Item, out state))
         {
            e.TextColor = Text[(int)state];
         }


         base.OnRenderItemText(e);
      }

      /// <summary>
      /// Returns false for anything that is not a ToolStripButton. Later checks override earlier
      /// ones, so Active beats Selected, Selected beats Hover, and Hover beats Normal.
      /// </summary>
      private bool TryGetState(ToolStripItem item, out State state)
      {
         state = State.Normal;
         ToolStripButton button = item as ToolStripButton;
         if (button == null) { return false; }
         if (button.Selected) { state = State.Hover; }
         if (button.Pressed) { state = State.Selected; }
         if (button.Checked) { state = State.Active; }
         return true;
      }

      protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
      {
         State state = State.Normal;
         // Non-button items are left to the base renderer.
         if (!TryGetState(e.Item, out state)) { base.OnRenderButtonBackground(e); return; }
         

         // A highlight colour replaces the state background. If a name appears in several modes,
         // the mode enumerated last decides.
         Color color = Background[(int)state];

         foreach (KeyValuePair<HighlightMode, Color> kv in Highlight.HighlightColor)
         {
            if (Highlight.HighlightedGroups[kv.Key].Contains(e.Item.Name))
            {

               color = kv.Value;
            }
         }


         using (SolidBrush brush = new SolidBrush(color))
         {
            // The fill covers the item's own area from its origin.
            e.Graphics.FillRectangle(brush, new Rectangle(0, 0, e.Item.Width, e.Item.Height));
         }
      }

      protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
      {
         base.OnRenderItemImage(e);
      }
   }



   /// <summary>
   /// All factors here are relative to 96 PPI, so a 96 PPI screen gives a WinScale of 1.
   /// </summary>
   public class Scale
   {
      public const float ApplicationScale = 0.75f;
      public const float ldpi = ApplicationScale;
      public const float mdpi = 1.0f;
      public const float hdpi = 1.5f;
      public const float xhdpi = 2.0f;
      public const float xxhdpi = 3.0f;
      public const float xxxhdpi = 4.0f;

      public static float WinScale
      {
         get
         {
            return (float)(WinUtil.ScreenPPI / 96);
         }
      }

      /// <summary>
      /// Multiplies both dimensions by WinScale, and the int cast drops any fraction. At 192 PPI,
      /// 75 × 40 becomes 150 × 80.
      /// </summary>
      public static Size GetSize(Size size)
      {
         return new Size((int)(size.Width * WinScale), (int)(size.Height * WinScale));
      }


      /// <summary>
      /// Combines the screen ratio with ApplicationScale. At 192 PPI the ratio is 2, so the result
      /// is 0.75 × 2 = 1.5.
      /// </summary>
      public static float ScaleFactor
      {
         get
         {
            float lineScaleFactor = (float)(WinUtil.ScreenPPI / 96);

            float designScaleFactor = Scale.ApplicationScale;
            //Windows Screen Resolution : 2560x1440 -> Windows Scaling 125 % ---------------> Application Scale 75 %
            //This means we have to decrease the application scale to 75 % * 125 % = ~ 94 %
            designScaleFactor = designScaleFactor * lineScaleFactor;

            return designScaleFactor;
         }
      }


   }
}
