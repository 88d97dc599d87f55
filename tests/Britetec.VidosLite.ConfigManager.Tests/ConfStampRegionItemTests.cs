using Britetec.VidosLite.ConfigManager.RcppTools;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Tests
{
    /// <summary>The items of a stamping region (u16 tag, u16 payload length, payload) made new.</summary>
    public class ConfStampRegionItemTests
    {
        /// <summary>A new font-size item holds the font mode and the u16 font size (offset 6), and its length says so.</summary>
        [Fact]
        public void NewFontSizeItemKeepsTheFontSize()
        {
            var item = new ConfStampRegionItem(ConfStampTagIDEn.FontSize, 0);
            item.FontSize = 300;
            Assert.Equal(300, item.FontSize);
            Assert.Equal(4, item.PayloadLength);
        }

        /// <summary>A text set on a text item is its payload, and a shorter text set later replaces it.</summary>
        [Fact]
        public void TextItemHoldsTheTextSet()
        {
            var item = new ConfStampRegionItem(ConfStampTagIDEn.Text, 0);
            item.Text = "Gate 1";
            Assert.Equal("Gate 1", item.Text);
            item.Text = "Hall";
            Assert.Equal("Hall", item.Text);
            Assert.Equal(new byte[] { 0, 3, 0, 4, (byte)'H', (byte)'a', (byte)'l', (byte)'l' }, item.ValueArray);
        }
    }
}
