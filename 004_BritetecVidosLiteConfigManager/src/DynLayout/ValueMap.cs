/*
 * A value map as the layout
 * attribute "valuemap" writes it, "value=display|value=display", read into its items in order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class ValueMapItem
    {
        public string Value { get; }
        public string DisplayString { get; }

        public ValueMapItem(string value, string displayString)
        {
            Value = value;
            DisplayString = displayString;
        }

        public double ValueAsDouble
        {
            get { return double.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double d) ? d : 0; }
        }

        public uint ValueAsUInt
        {
            get { return uint.TryParse(Value, out uint u) ? u : 0; }
        }
    }

    public class ValueMap : List<ValueMapItem>
    {
        public ValueMap(string valueMap)
        {
            foreach (var kv in Utility.ValueMapCreator.ParseValueMap(valueMap))
            {
                Add(new ValueMapItem(kv.Key, kv.Value));
            }
        }

        /// <summary>The values of the map in their order, "value|value".</summary>
        public string ValueRange
        {
            get { return string.Join("|", this.Select(i => i.Value)); }
        }

        public ValueMapItem GetItem(string value)
        {
            return this.FirstOrDefault(i => i.Value == value);
        }

        public string DisplayString(string value)
        {
            return GetItem(value)?.DisplayString;
        }

        /// <summary>The item whose numeric value lies nearest to the given one.</summary>
        public ValueMapItem Nearest(decimal value)
        {
            return this.OrderBy(i => Math.Abs((decimal)i.ValueAsDouble - value)).FirstOrDefault();
        }
    }
}
