/*
 * Builds pixel-sized fonts scaled by Scale.ScaleFactor and reports, through out parameters, a
 * letter height and a top offset for placing glyphs. Families whose name starts with "Ixdalin"
 * take the letter height from the family's cell ascent divided by its em height. Other families
 * measure it by drawing a "D" and scanning the pixels. Both paths share one static dictionary
 * keyed by family, style and scaled size, so each combination is worked out once and later calls
 * reuse the cached numbers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
	public sealed class IxdalinFontsScaled
	{
		public const string IxdalinSansBold = "Ixdalin Sans Bold";
		public const string IxdalinSansRegular = "Ixdalin Sans Regular";
		public const string IxdalinSansLight = "Ixdalin Sans Light";

		private static string GetKey(string family, FontStyle style, float cellSize)
		{
			// Both callers pass the already scaled cell size, so the same request under a
			// different ScaleFactor gets its own cache entry.
			string key =  string.Format("{0}_{1}_{2}", family, style.ToString(), cellSize);
			return key;
		}

		public static Font GetFont(string family, FontStyle style, float cellSize, out int letterHeight, out int topOffset)
		{
			if (family.StartsWith("Ixdalin"))
			{
				return GetIxdalinFont(family, style, cellSize, out letterHeight, out topOffset);
			}			

			cellSize = Scale.ScaleFactor * cellSize;
			FontFamily ff = IxdalinFonts.GetFontFamily(family);
			if (ff==null)
			{
				ff = new FontFamily(family);
			}

			//create a preliminary font fnt1
			Font fnt = new Font(ff, cellSize, style, GraphicsUnit.Pixel);
			//get offset and height of letter
			float offset = 0f;
			FontOffset fontOffset = null;
			string key = GetKey(family, style, cellSize);
			if (false == fontOffsetCache.TryGetValue(key, out fontOffset))
			{
				// On a cache miss both numbers come from the pixel scan of the font just created.
				letterHeight= (int)GetLetterHeight(fnt, out offset);
				topOffset = (int)offset;
				fontOffsetCache[key] = new FontOffset((int)letterHeight, (int)topOffset);
			}
			else
			{
				letterHeight =fontOffset.letterHeight;
				topOffset=fontOffset.topOffset ;
			}
			return fnt;
		}

		class FontOffset
		{
			public int letterHeight = 0;
			public int topOffset = 0;
			public FontOffset(int letterHeight, int topOffset)
			{
				this.letterHeight = letterHeight;
				this.topOffset = topOffset;
			}
		}
		static Dictionary<string, FontOffset> fontOffsetCache = new Dictionary<string, FontOffset>();

		public static Font GetIxdalinFont(string family, FontStyle style, float cellSize, out int letterHeight, out int topOffset)
		{
			float scaleFactor = Scale.ScaleFactor;
			cellSize = cellSize * scaleFactor;
			FontFamily ff = IxdalinFonts.GetFontFamily(family);
			//compare <see href="https://de.wikipedia.org/wiki/Schriftmetrik#Einzelne_Glyphe_zeichnen">spezification</see>
			//1. the ff provides cell heigth in em
			if (ff == null)
			{
				ff = new FontFamily(family);
			}
			float gem = ff.GetEmHeight(style);
			float gcase = ff.GetCellAscent(style);
			//normalize em = 1
			gcase = gcase / gem;

			float fnheight = cellSize;
			// Ascent-based height rounded to the nearest pixel: for example, cellSize 12 at scale
			// 1.5 gives 18, and an ascent ratio of 0.75 gives 18 * 0.75 + 0.5 = 14.0, so 14.
			letterHeight = (int)(fnheight * gcase + 0.5f);

			//create a preliminary font fnt1
			Font fnt = new Font(ff, fnheight, FontStyle.Regular, GraphicsUnit.Pixel);

			//get offset and height of letter
			float offset = 0;
			FontOffset fontOffset = null;
			string key = GetKey(family, style, cellSize);
			if (false == fontOffsetCache.TryGetValue(key, out fontOffset))
			{
				// Only the top offset is taken from the scan here; letterHeight keeps the
				// ascent-based value, and that value is the one cached.
				GetLetterHeight(fnt, out offset);
				topOffset = (int)offset;
				fontOffsetCache.Add(key,new FontOffset ((int)letterHeight ,(int)topOffset));
			}
			else
			{
				letterHeight = fontOffset.letterHeight;
				topOffset = fontOffset.topOffset;
			}
			
			return fnt;
		}

		/// <summary>
		/// Draws "D" in black at 0,0 on a white 120x120 bitmap and records the first and last rows
		/// holding any non-white pixel. For example, ink in rows 20 to 34 returns 15 and sets
		/// offset to 20.
		/// </summary>
		private static float GetLetterHeight(Font f, out float offset)
		{
			offset = -1;
			int l = 120;
			Bitmap tb = new Bitmap(l, l);
			Graphics g = Graphics.FromImage(tb);
			SolidBrush sb = new SolidBrush(Color.Black);
			g.Clear(Color.White);
			g.DrawString("D", f, sb, 0, 0);
			sb.Dispose();
			g.Dispose();

			int top = Int32.MaxValue;
			int bottom = 0;
			for (int y = 0; y < tb.Height; y++)
			{
				for (int x = 0; x < tb.Width; x++)
				{
					Color pixel = tb.GetPixel(x, y);
					if (pixel != Color.White && pixel != Color.FromArgb(255, 255, 255, 255))
					{
						if (top > y) top = y;
						if (bottom < y) bottom = y;
					}
				}
			}

			tb.Dispose();

			// No inked pixel, such as a glyph drawn entirely outside the bitmap, returns 0 and
			// leaves offset at -1.
			if (top == Int32.MaxValue && bottom == 0) return 0;

			offset = top;
			return (float)(bottom + 1 - top);
		}
	}
}
