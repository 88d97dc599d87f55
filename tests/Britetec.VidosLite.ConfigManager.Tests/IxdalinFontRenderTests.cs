using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Tests
{
    /// <summary>The font measuring form: the letter height and top offset it measures for a font.</summary>
    public class IxdalinFontRenderTests
    {
        /// <summary>The largest font the form tries (scale 3, size 32: up to 143 pixels) is measured whole:
        /// its letter height and top offset are the ink rows of its glyph drawn on a canvas it fits.</summary>
        [Fact]
        public void LetterHeightOfLargestFontIsItsWholeGlyph()
        {
            using (var render = new IxdalinFontRender())
            {
                FontFamily family = ((TextBox)typeof(IxdalinFontRender).GetField("m_renderText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(render)).Font.FontFamily;
                string glyph = (string)typeof(IxdalinFontRender).GetField("foxtext", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                using (var font = new Font(family, 143f, FontStyle.Regular, GraphicsUnit.Pixel))
                using (var canvas = new Bitmap(400, 400))
                {
                    using (Graphics g = Graphics.FromImage(canvas))
                    {
                        g.Clear(Color.White);
                        g.DrawString(glyph, font, Brushes.Black, 0, 0);
                    }
                    var rows = Enumerable.Range(0, canvas.Height).Where(y => Enumerable.Range(0, canvas.Width).Any(x => canvas.GetPixel(x, y).ToArgb() != Color.White.ToArgb())).ToList();

                    object[] args = { font, 0f };
                    float height = (float)typeof(IxdalinFontRender).GetMethod("GetLetterHeight", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(render, args);
                    Assert.Equal(rows.Last() + 1 - rows.First(), height);
                    Assert.Equal(rows.First(), (float)args[1]);
                }
            }
        }
    }
}
