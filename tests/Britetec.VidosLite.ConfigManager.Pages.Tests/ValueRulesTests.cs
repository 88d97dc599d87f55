/*
 * Checks that value containers notice when the values added to them differ and can be emptied, and
 * that KeyValueArrayParser writes and reads a key list big-endian.
 */
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Pages.Tests
{
    public class ValueRulesTests
    {
        [Fact]
        public void ValueContainerTellsWhenTheDevicesDisagree()
        {
            var same = new Int32ValueContainer();
            same.Value = 3;
            // Adding an equal value twice leaves MultipleValue false.
            same.Value = 3;
            var mixed = new ByteArrayValueContainer();
            mixed.Value = new byte[] { 1, 2 };
            // The two arrays differ in their second byte, which sets MultipleValue.
            mixed.Value = new byte[] { 1, 3 };

            Assert.False(same.MultipleValue);
            Assert.Equal("3", same.String);
            Assert.True(mixed.MultipleValue);
            same.Reset();
            Assert.Equal(0, same.ValueCount);
            Assert.Equal(string.Empty, same.String);
        }

        [Fact]
        public void KeyListIsWrittenAndReadBigEndian()
        {
            var parser = new KeyValueArrayParser("list");
            var data = new byte[parser.headerSize + 2 * parser.itemHeaderSize];
            parser.Write(data, 0, parser.countBytes, 2);
            parser.Write(data, parser.headerSize, parser.itemKeySize, 7);
            parser.Write(data, parser.headerSize + parser.itemHeaderSize, parser.itemKeySize, 9);

            // The expected bytes trace the layout: the count 2 takes two bytes (0, 2), then each
            // item takes three bytes with its key first (7, 0, 0 and 9, 0, 0). That gives 2 + 2 ×
            // 3 = 8 bytes.
            Assert.Equal(new byte[] { 0, 2, 7, 0, 0, 9, 0, 0 }, data);
            Assert.Equal(2, parser.GetCount(data, 0));
            Assert.Equal(9, parser.GetItemKey(data, parser.headerSize + parser.itemHeaderSize));
        }
    }
}
