/*
 * Converts between a device's raw value string and the number and text shown in a control, using
 * display = raw / Scale + Offset, and raw = (display - Offset) * Scale on the way back. Results
 * are clamped to Min and Max, rounded to the step and formatted with DecimalPlaces. A value map
 * with more than one entry switches to index mode, where the display value is the entry index and
 * the limits become 0 to Count-1. A single-entry map only marks one special value. Every change is
 * published once through onValueChanged, and reentrant events are suppressed. Attribute order
 * matters: a valuemap overwrites minval and maxval set before it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using System.Windows.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout.Util
{
    /// <summary>
    /// Value mapper for control elements (e.g. NumericUpDown).
    /// it provides exchange of value representations from device reads/writes to
    /// user friendly values which are displayed in the user interface.
    /// Additionally it manages really short value representations, I/O exchange only values assigned
    /// to value maps (e.g. connection types for Vichara relais)
    /// </summary>
    public class DynNumMapper
    {
        /// <summary>
        /// Different sources which may initiate change events.
        /// </summary>
        public enum Source
        {
            /// <summary>
            /// No source, no change is in progress.
            /// </summary>
            None,

            /// <summary>
            /// The event cause is initiated by some configuration change.
            /// Some settings can be updated after delayed access to hardware
            /// data, e.g. access device information or peripheral information
            /// only after positive off-line login.
            /// </summary>
            Configuration,

            /// <summary>
            /// The source is initiated by a changed 'content' (display) of the underlying
            /// GUI control.
            /// </summary>
            Display,

            /// <summary>
            /// The source is initiated by a changed value holder (internal number value).
            /// </summary>
            ValueString
        }

        #region publics

        #region defaults
        /// <summary>
        /// Standard min value when no limiting is made.
        /// </summary>
        public const decimal DefaultMin = -214748364m;

        /// <summary>
        /// Standard max value when no limiting is made.
        /// </summary>
        public const decimal DefaultMax = 214748364m;

        /// <summary>
        /// Standard decimal increment (used for instance in spin buttons).
        /// </summary>
        public const decimal DefaultIncrement = 1m;

        #endregion // defaults

        #region constructor

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public DynNumMapper()
        {
        }


        /// <summary>
        /// Test if min and max are set to default values. Used in protocol manager to send
        /// config for min / max settings.
        /// </summary>
        public bool IsDefaultMinMax
        {
            get
            {
                // Setting a valuemap with more than one entry changes the limits to 0 and Count-1,
                // so this becomes false afterwards.
                return m_min == DefaultMin && m_max == DefaultMax;
            }
        }
        #endregion // constructor

        #region events

        /// <summary>
        /// Event for changes in the underlying control value.
        /// </summary>
        public event Action<Source> onValueChanged;

        #endregion // events

        #region properties

        /// <summary>
        /// Number of decimal digits valid for this value.
        /// </summary>
        public int DecimalPlaces
        {
            get
            {
                return m_decimalPlaces;
            }
            set
            {
                // The stored raw string is parsed again without an event, so the display text is
                // rebuilt with the new precision. One Configuration event follows only if the
                // visible text changed. Example: raw "1.25" shown as "1.25" becomes "1.3" with one
                // decimal place, because FormatString rounds away from zero.
                m_decimalPlaces = value;
                string oldDisplayString = this.DisplayString;
                if (m_valueString != null)
                {
                    UpdateFromValueString(m_valueString, false);
                }

                if (oldDisplayString != DisplayString)
                {
                    SendEvent(Source.Configuration);
                }
            }
        }

        /// <summary>
        /// The value to be displayed in the GUI as number.
        /// </summary>
        public decimal DisplayValue
        {
            get
            {
                return m_displayValue;
            }
            set
            {
                // Setting the number goes through the numeric update path, so clamping, step
                // rounding, map lookup and the value string recalculation all apply, with Display
                // as the event source.
                UpdateFromDisplay(value, Source.Display);
            }
        }

        /// <summary>
        /// The value to be displayed in the GUI as string.
        /// </summary>
        public string DisplayString
        {
            get
            {
                // A null display string means the text is stale. Many update paths clear it, and
                // it is formatted lazily from m_displayValue with the current DecimalPlaces.
                if (m_displayString == null)
                {
                    m_displayString = FormatString(m_displayValue);
                }

                return m_displayString;
            }
            set
            {
                // The string setter uses the text overload, which handles map display strings and
                // foreign decimal separators.
                UpdateFromDisplay(value);
            }
        }

        /// <summary>
        /// The step (or delta) used when manipulating the value by step.
        /// </summary>
        public decimal Increment
        {
            get
            {
                return m_increment;
            }
            set
            {
                // The increment is only stored and never changes the value here; the event lets
                // bound controls pick up the new step size.
                m_increment = value;
                SendEvent(Source.Configuration);
            }
        }

        /// <summary>
        /// Test if the current value / value string matches to any entry in
        /// a value map.
        /// </summary>
        public bool IsMapped
        {
            get
            {
                // The flag is set by every update path: true when the value came from or matched a
                // map entry.
                return m_isMapped;
            }
        }

        /// <summary>
        /// Test if current display string matches with first map item. Used to determine
        /// correct installed items in some controls.
        /// </summary>
        public bool IsShowingSingleMap
        {
            get
            {
                // Only the first entry is compared. m_map is never empty when not null, because
                // SetAttribute drops empty maps, so index 0 always exists.
                return (m_map != null && m_displayString == m_map[0].DisplayString);
            }
        }

        /// <summary>
        /// Max number value.
        /// </summary>
        public decimal Max
        {
            get
            {
                return m_max;
            }
            set
            {
                // If lowering the limit puts the current value out of range, the value is pulled
                // down through UpdateFromDisplay, which sends its own event. Example: display 80,
                // Max set to 60, then the display becomes 60 and the raw string is recalculated as
                // (60 - Offset) * Scale.
                m_max = value;
                if (m_displayValue > m_max) // check implicitly changed current value
                {
                    UpdateFromDisplay(m_max, Source.Configuration);
                }
                else
                {
                    SendEvent(Source.Configuration);
                }
            }
        }

        /// <summary>
        /// Min number value.
        /// </summary>
        public decimal Min
        {
            get
            {
                return m_min;
            }
            set
            {
                // Same as Max: raising the limit above the current value moves the value up to the
                // limit, otherwise only a Configuration event is sent.
                m_min = value;
                if (m_displayValue < m_min) // check implicitly changed current value
                {
                    UpdateFromDisplay(m_min, Source.Configuration);
                }
                else
                {
                    SendEvent(Source.Configuration);
                }
            }
        }

        /// <summary>
        /// Test if there is a value to be displayed. If there is a multiple display text (=multiple values read from peer entities)
        /// this property returns true.
        /// </summary>
        public bool MultipleValue
        {
            get
            {
                // The property is true only while the display string is the shared multiple-values
                // marker text.
                return m_displayString == DynLayoutTools.MultipleText_tr;
            }
            set
            {
                // Only true has an effect. The display text becomes the marker while the number
                // and the raw string stay as they were; setting false changes nothing.
                if (value && (m_displayString != DynLayoutTools.MultipleText_tr))
                {
                    m_displayString = DynLayoutTools.MultipleText_tr;
                    SendEvent(Source.ValueString);
                }
            }
        }

        /// <summary>
        /// Number offset for the value to be displayed.
        /// Used to convert any discrete value to an internal or display representation.
        /// E.g. a discrete display scale from 1-6 is represented by 0-5 internally.
        /// Offset = 1 then perfectly fits because of m_display = m_internal + m_offset.
        /// </summary>
        public decimal Offset
        {
            get
            {
                // Set only through the "offset" attribute, and added after the raw value has been
                // divided by Scale.
                return m_offset;
            }
        }

        /// <summary>
        /// Multiplier to scale between display value (e.g. attenuation in dB "0.0" .. "60.0" )
        /// and device internal values (scaled by 10: 0 .. 600 internally).
        /// </summary>
        public decimal Scale
        {
            get
            {
                // Defaults to 1 and is set through the "scale" attribute; raw values are divided
                // by it, so it must not be zero.
                return m_scale;
            }
        }

        /// <summary>
        /// The positional value map (a discrete list of related "Value" and "DisplayString" pairs).
        /// </summary>
        public ValueMap ValueMap
        {
            get
            {
                return m_map;
            }
        }

        /// <summary>
        /// The internal value representation (often a scaled integer) to be displayed anywhere.
        /// </summary>
        public string ValueString
        {
            get
            {
                // An empty raw string is rebuilt by parsing the current display string as if it
                // were a raw value. The field starts as "0", so this happens only after it has
                // been set empty or null.
                if (string.IsNullOrEmpty(m_valueString))
                {
                    UpdateFromValueString(m_displayString);
                }

                return m_valueString;
            }
            set
            {
                // Assigning the same string again is skipped, so no event is sent.
                if (m_valueString != value)
                {
                    UpdateFromValueString(value);
                }
            }
        }

        /// <summary>
        /// Get the Value as decimal (e.g. used in subwindowed configurations).
        /// </summary>
        public decimal ValueDeciaml
        {
            get
            {
                // Uses the same lazy rebuild as ValueString and returns the unscaled raw number,
                // not the display value.
                if (string.IsNullOrEmpty(m_valueString))
                {
                    UpdateFromValueString(m_displayString);
                }

                return m_valueDecimal;
            }
        }
        #endregion // properties

        #region methods

        /// <summary>
        /// Updates the Nummapper instance from any text representation of the value (scaled internal value).
        /// The actual display value is updated implictly calculating the scale.
        /// Any value is clipped / scaled relative to min, max, scale and offset.
        /// </summary>
        /// <param name="value">the new value (string)</param>
        /// 
        public void UpdateFromValueString(string value, bool sendEvent = true)
        {
            // The old number and text are kept to decide at the end whether anything visible
            // changed.
            decimal oldValue = m_displayValue;
            string oldDisplayString = m_displayString;

            // Text that is not a number but is a case-insensitive prefix of the first map entry's
            // display string is replaced by that entry's raw value. An empty string is a prefix of
            // any text, so with a map an empty input selects the first entry.
            if (!decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out decimal newValue))
            {
                if (m_map != null && m_map[0].DisplayString.StartsWith(value, StringComparison.CurrentCultureIgnoreCase))
                {
                    value = m_map[0].Value;
                }
            }

            // The string is stored even if it is not numeric; in that case the numeric fields stay
            // unchanged and no event is sent.
            m_valueString = value;

            if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out newValue))
            {
                // Example for the scaling below: Scale 10, Offset 0 and raw "600" give a display
                // value of 60.
                m_valueDecimal = newValue;  // raw value for the configured value as decimal

                // scale explicit, don't use UpdateFromDisplay implicit scale calculation 
                newValue = newValue / m_scale + m_offset;
                // In index mode the scaled number picks the item returned by Nearest, and the
                // display value becomes that item's index rather than the scaled number.
                if (m_mapIndex >= 0)        // got map, use current scaled device value to find nearest map item
                {
                    ValueMapItem mapItem = m_map.Nearest(newValue);
                    m_mapIndex = m_map.IndexOf(mapItem);
                    m_displayValue = m_mapIndex;
                    m_displayString = mapItem.DisplayString;
                    m_isMapped = true;
                }
                else
                {
                    // try to search value in maps
                    if (m_map != null)
                    {
                        // if raw value string matches with string presentation ...
                        if (value == m_map[0].Value)
                        {
                            // The first entry of a single-entry map matched its raw text, so its
                            // display text is shown and the number is set to Min.
                            m_displayString = m_map[0].DisplayString;
                            m_displayValue = m_min;
                            m_isMapped = true;
                        }
                        else
                        {
                            // ... or if raw value string matches converted value (e.g. double)
                            if (newValue == (decimal)m_map[0].ValueAsDouble)
                            {
                                // The match is numeric, comparing the scaled number with the
                                // entry's value as double, so text that differs but gives the same
                                // number still matches.
                                m_displayString = m_map[0].DisplayString;
                                m_displayValue = m_min;
                                m_isMapped = true;
                            }
                            else
                            {
                                // adjust display value according min, max value, if no new value
                                // was matching a value mapping 
                                if (newValue < m_min)
                                {
                                    // Clamping applies only when no map entry matched, and a
                                    // mapped value is kept as it is.
                                    newValue = m_min;
                                }

                                if (newValue > m_max)
                                {
                                    newValue = m_max;
                                }

                                m_displayValue = newValue;
                                // Clearing the text makes the DisplayString getter format the
                                // clamped number again on its next read.
                                m_displayString = null; // clear display string to reinvoke the mapper
                                m_isMapped = false;
                            }
                        }
                    }
                    else
                    {
                        // adjust display value according min, max value, if no new value
                        // was matching a value mapping 
                        if (newValue < m_min)
                        {
                            newValue = m_min;
                        }

                        if (newValue > m_max)
                        {
                            newValue = m_max;
                        }

                        m_displayValue = newValue;
                        m_displayString = null; // clear display string to reinvoke the mapper
                        m_isMapped = false;
                    }
                }

                // publish only changed values to the world
                if (sendEvent)
                {
                    // With sendEvent false, callers such as DecimalPlaces and SetAttribute refresh
                    // the state quietly and send one Configuration event themselves.
                    if (oldValue != newValue || oldDisplayString != m_displayString)
                    {
                        SendEvent(Source.ValueString);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the Nummapper from any number value to be displayed. 
        /// If the object has a value scaler the given value is implicitly scaled to
        /// the identical value string.
        /// Any value is clipped / scaled relative to min, max, scale and offset.
        /// </summary>
        /// <param name="value">the new value (decimal)</param>
        /// <param name="src">tells who has invoked value change</param>
        private void UpdateFromDisplay(decimal value, Source src = Source.Display)
        {
            // The requested number is kept so that later a change made by clamping or step
            // rounding can still trigger an event.
            decimal oldDisplayValue = value;
            m_displayValue = value;
            string oldValueString = m_valueString;

            if (m_mapIndex >= 0) // got map entry
            {
                // In index mode the number is a map position. The (int) cast truncates, so 2.7
                // selects entry 2, and the entry supplies the display text and the raw string.
                if (m_displayValue >= 0 && m_displayValue <= m_max)
                {
                    m_mapIndex = (int)m_displayValue;
                    ValueMapItem item = m_map[m_mapIndex];
                    m_displayString = item.DisplayString;
                    m_valueString = item.Value;
                    // A non-numeric entry value leaves m_valueDecimal at its previous number.
                    if (decimal.TryParse(m_valueString, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out decimal val))
                    {
                        m_valueDecimal = val;
                    }

                    m_isMapped = true;
                }
                else // adjust to lowest or biggest entry
                {
                    // Out-of-range positions only have their number clamped; the selected entry,
                    // display text and raw string are left as they were.
                    if (value > m_max) // adjust to map end
                    {
                        value = m_max;
                    }

                    if (value < m_min)
                    {
                        value = m_min;
                    }

                    m_displayValue = value;
                }
            }
            else
            {
                // Outside index mode the number is clamped first and then rounded to the step.
                if (value > m_max)
                {
                    value = m_max;
                }

                if (value < m_min)
                {
                    value = m_min;
                }

                if (m_step != 0m)
                {
                    // Math.Round uses banker's rounding here. Example: step 0.5 and input 1.3 give
                    // 2.6, rounded to 3, so 1.5. Input 1.25 gives 2.5, rounded to 2, so 1.0.
                    value = Math.Round(value / m_step) * m_step;
                }

                m_displayValue = value;

                // search value in maps
                if (m_map != null && (double)value == m_map[0].ValueAsDouble) // GetEnEx
                {
                    m_displayString = m_map[0].DisplayString;
                    m_isMapped = true;
                }
                else
                {
                    m_displayString = null;
                    m_isMapped = false;
                }

                // recalculate valueString
                m_valueDecimal = GuardedConvert.MultiplyDecimal(m_displayValue - m_offset, m_scale);
                m_valueString = m_valueDecimal.ToString(CultureInfo.InvariantCulture);
            }

            // A mapped result always publishes. Otherwise an event goes out if the raw string
            // changed, or if clamping or rounding made the stored number differ from the requested
            // one, so a control asking for 120 with Max 100 is redrawn at 100.
            if (oldValueString != m_valueString || m_isMapped)
            {
                SendEvent(src);
            }
            else
            {
                if (oldDisplayValue != m_displayValue)
                {
                    SendEvent(src);
                }
            }
        }

        /// <summary>
        /// The string update operation from GUI controls.
        /// </summary>
        /// <param name="value">The display string to be set.</param>
        /// <param name="separatorUsed">probably used and different from the current decimal separator (e.g. stored from other configurations)</param>
        internal void UpdateFromDisplay(string value, string separatorUsed = null)
        {
            // The input is compared with the raw value string, not the display text; an equal
            // input returns without any event.
            if (value == m_valueString) // no change
            {
                return;
            }

            if (m_mapIndex >= 0) // if we use a value map look for value map entry first
            {
                // Matching is exact and case-sensitive. If no entry matches, the method ends with
                // no change and no event, and numeric input is not tried in index mode.
                foreach (ValueMapItem vmi in m_map)
                {
                    if (vmi.DisplayString == value)
                    {
                        m_displayString = value;
                        m_displayValue = m_map.IndexOf(vmi);
                        m_valueString = vmi.Value;
                        m_isMapped = true;
                        if (decimal.TryParse(m_valueString, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out decimal val))
                        {
                            m_valueDecimal = val;
                        }

                        SendEvent(Source.Display);
                        return;
                    }
                }
            }
            else // maybe we find a related map even with non-map protocol
            {
                // The prefix rule from UpdateFromValueString is applied here too, and the entry's
                // raw value then goes through the numeric parse as a display number. An empty
                // input always matches, so the empty-string branch below is reached only without a
                // map.
                if (m_map != null && m_map[0].DisplayString.StartsWith(value, StringComparison.CurrentCultureIgnoreCase))
                {
                    value = m_map[0].Value;
                }

                // rescale decimal separator
                if (m_decimalPlaces > 0)
                {
                    string checkSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    // A single occurrence of the caller's stored separator is turned into the
                    // current one. Example: current ",", separatorUsed "." and input "1.5" give
                    // "1,5".
                    if (separatorUsed != null && separatorUsed.Length == 1 && checkSeparator != separatorUsed)
                    {
                        // if the string contains only one (1) appearance of the expected separator, replace
                        // this one by the current setting
                        if (value.Count(c => c == separatorUsed[0]) == 1)
                        {
                            value = value.Replace(separatorUsed, checkSeparator);
                        }
                    }

                    // A lone "." or "," is treated as a decimal separator and changed to the
                    // current one. Text with two or more of the same character is left for the
                    // parser, which may read them as group separators.
                    if (checkSeparator != ".")
                    {
                        if (value.Count(c => c == '.') == 1)
                        {
                            value = value.Replace(".", checkSeparator);
                        }
                    }

                    if (checkSeparator != ",")
                    {
                        if (value.Count(c => c == ',') == 1)
                        {
                            value = value.Replace(",", checkSeparator);
                        }
                    }
                }

                // Parsing uses the current culture, unlike the invariant raw strings.
                if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal val))
                {
                    UpdateFromDisplay(val);
                }
                else
                {
                    // Non-empty text that cannot be parsed is handled as 0, which is still
                    // clamped, so with Min 5 the value becomes 5.
                    if (string.IsNullOrEmpty(value))   // when we get an empty string, do not change the current device data but
                    {                                   // forward this info to all those controls need it (like relations to other ctrls)
                        SendEvent(Source.ValueString);
                    }
                    else
                        UpdateFromDisplay(0m);
                }
            }
        }

        /// <summary>
        /// Just check how the value will be displayed in input boxes etc.
        /// Without modifying possibly still set values.
        /// </summary>
        /// <param name="value">The candidate for the ValueDisplayString.</param>
        /// <returns>The preview of the DisplayValue.</returns>
        internal string PreviewDisplayValue(decimal value)
        {
            string result = null;
            // In index mode the number is truncated to a map position; positions outside 0 to Max
            // return null.
            if (m_mapIndex >= 0) // if we use a value map look for value map entry first
            {
                if (value >= 0 && value <= m_max)
                {
                    result = m_map[(int)value].DisplayString;
                }
            }
            else
            {
                // Works like the numeric update path but without step rounding, and it changes no
                // field and sends no event.
                if (value > m_max)
                {
                    value = m_max;
                }

                if (value < m_min)
                {
                    value = m_min;
                }

                // search value in maps
                if (m_map != null && (double)value == m_map[0].ValueAsDouble) // GetEnEx
                {
                    result = m_map[0].DisplayString;
                }
                else
                {
                    result = FormatString(value);
                }
            }

            return result;
        }

        /// <summary>
        /// Try to map a display value to its appropriate display string, if possible,
        /// calculating a map entry index.
        /// </summary>
        /// <param name="value">the device value to be mapped</param>
        /// <param name="mapIndex">The index of the determined DynNumMapper.ValueMap entry (idx &gt;= 0 if mapped, else -1).</param>
        public string Map(decimal value, out int mapIndex)
        {
            // Works like UpdateFromValueString but only computes a result, so the mapper's state
            // and events are untouched.
            mapIndex = -1;
            value = value / m_scale + m_offset;
            if (m_mapIndex >= 0)        // got map, use current scaled device value to find nearest map item
            {
                ValueMapItem mapItem = m_map.Nearest(value);
                mapIndex = m_map.IndexOf(mapItem);
                return mapItem.DisplayString;
            }

            // search value in maps
            if (m_map != null && (double)value == m_map[0].ValueAsDouble)
            {
                // A single-entry map matched, so the index is 0 even though index mode is off.
                mapIndex = 0;
                return m_map[0].DisplayString;
            }

            // With no match, mapIndex stays -1 and the scaled number is clamped and formatted.
            if (value < m_min)
            {
                value = m_min;
            }

            if (value > m_max)
            {
                value = m_max;
            }

            return FormatString(value);
        }
        /// <summary>
        /// Internal method. Publishes any changes forced by assigned methods.
        /// </summary>
        private void SendEvent(Source src)
        {
            // m_inChange blocks nested events. A handler that changes this mapper still changes
            // its state, but the SendEvent inside that call is dropped. Handler exceptions are
            // swallowed, and finally clears the flag so later changes publish again.
            if (onValueChanged != null && m_inChange == Source.None)
            {
                m_inChange = src;
                try
                {
                    onValueChanged(src);
                }
                catch { }
                finally
                {
                    m_inChange = Source.None;
                }
            }
        }

        /// <summary>
        /// DynLayout configuration method. Used to set any number option configurable from configuration
        /// file (scale, offset, etc.).
        /// </summary>
        /// <param name="key">option key (or attribute name)</param>
        /// <param name="val">option value (or attribute value)</param>
        public void SetAttribute(string key, string val)
        {
            if (key == "valuemap")
            {
                string oldValueRange = m_map != null ? m_map.ValueRange : string.Empty;    // handle map may reset string presentation and
                if (val == "")          // force sending onValueChanged event
                {
                    // Removing the map ends index mode, and Min and Max keep their current values.
                    m_map = null;
                    m_mapIndex = -1;
                }
                else
                {
                    m_map = new ValueMap(val);
                    m_mapIndex = -1;
                    // Example: a map with 4 entries gives index mode with limits 0 to 3. A single
                    // entry is kept only as a special value, and an empty map is dropped so m_map
                    // is never empty.
                    if (m_map.Count > 1)
                    {
                        m_mapIndex = 0;
                        m_min = 0m;
                        m_max = m_map.Count - 1;
                    }
                    else if (m_map.Count == 0)
                    {
                        m_map = null;
                    }
                }

                string newValueRange = m_map != null ? m_map.ValueRange : string.Empty;
                // The display is refreshed only when the map's range text changed and the
                // multiple-values marker is not being shown.
                if (newValueRange != null && oldValueRange != null && newValueRange.CompareTo(oldValueRange) != 0 && !MultipleValue)
                {
                    m_displayString = null; // reset display string to reinvoke the mapper
                    if (m_valueString != null)
                    {
                        // The current raw value is read again under the new map without its own
                        // event, and one Configuration event follows.
                        UpdateFromValueString(m_valueString, false);
                    }

                    SendEvent(Source.Configuration);
                }
            }
            else if (key == "decimalplaces")
            {
                int val0 = 0;
                // Text that is not a number is ignored, and an unchanged count skips the setter so
                // no event is sent.
                if (int.TryParse(val, out val0))
                {
                    if (m_decimalPlaces != val0)
                    {
                        this.DecimalPlaces = val0;
                    };
                }
            }
            else if (key == "defval")
            {
                // The default is only stored here and is not applied to the current value.
                InitialNonMap = val;
            }
            else
            {
                decimal number;
                // Example: "0,5" becomes "0.5" and parses as 0.5 under invariant culture.
                val = val.Replace(',', '.'); // we know for sure that they used a comma instead of a decimal as decimal separator!
                if (decimal.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out number))   // number in xml-files always en-US culture
                {   // since we initialize this object with a fix culture, don't use
                    // culture given by UI.
                    switch (key)
                    {
                        case "scale":
                            // Scale, offset and step are only stored, without recalculating the
                            // current value or sending an event. Increment, minval and maxval go
                            // through their setters, which send events and may clamp.
                            m_scale = number;
                            break;

                        case "offset":
                            m_offset = number;
                            break;

                        case "increment":
                            Increment = number;
                            break;

                        case "step":
                            m_step = number;
                            break;

                        case "minval":
                            Min = number;
                            break;

                        case "maxval":
                            Max = number;
                            break;
                    }
                }
            }
        }

        #endregion // methods
        #endregion // publics

        #region internals
        private static decimal Normalize(decimal value)
        {
            // from https://stackoverflow.com/questions/11227809/how-to-avoid-scientific-notation-when-using-tostring-on-a-decimal-variable
            return value / 1.000000000000000000000000000000000m;
        }

        /// <summary>
        /// Beware of undesired rounding up 
        /// </summary>
        /// <param name="value">the value to be formatted</param>
        /// <param name="decimalSeparator">explicit decimal separator to be used. If null, use current</param>
        public string FormatString(decimal value, string decimalSeparator = null)
        {
            // The culture is cloned because CurrentCulture may be read-only, and changing its
            // separator would otherwise affect the shared culture object.
            CultureInfo c = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            if (decimalSeparator != null)
            {
                c.NumberFormat.NumberDecimalSeparator = decimalSeparator;
            }

            // Format strings are cached per decimal place count in a static dictionary shared by
            // all mappers; TryAdd is harmless if another thread added the same key first.
            if (!Formats.ContainsKey(m_decimalPlaces))
            {
                Formats.TryAdd(m_decimalPlaces, $"F{m_decimalPlaces}");
            }

            string f = Formats[m_decimalPlaces];
            // Rounding is done explicitly away from zero before formatting, so 2.345 with 2 places
            // gives 2.35.
            decimal roundedValue = decimal.Round(value, m_decimalPlaces, MidpointRounding.AwayFromZero);
            string valueAsString = roundedValue.ToString(f, c);
            // remove all unnecessary decimal digits
            if (m_decimalPlaces > 0 && valueAsString[valueAsString.Length - 1] == '0')
            {
                int i = valueAsString.Length - 1;
                while (i > 0 && valueAsString[i] == '0')
                {
                    i--;
                }

                if (valueAsString[i] == '.' || valueAsString[i] == ',')
                {
                    i++;
                }

                valueAsString = valueAsString.Substring(0, i + 1);
            }

            return valueAsString;
        }

        /// <summary>
        /// Null when no map is set; otherwise it holds at least one entry.
        /// </summary>
        ValueMap m_map;
        decimal m_offset;
        /// <summary>
        /// Zero means no step rounding.
        /// </summary>
        decimal m_step;
        int m_decimalPlaces;
        decimal m_valueDecimal;
        /// <summary>
        /// Holds either the clamped display number or, in index mode, the map position.
        /// </summary>
        decimal m_displayValue;
        /// <summary>
        /// Null means the text must be formatted again; it can also hold the multiple-values
        /// marker.
        /// </summary>
        string m_displayString;
        bool m_isMapped;
        /// <summary>
        /// The source of the event being dispatched, or None when no dispatch is in progress.
        /// </summary>
        Source m_inChange;

        /// <summary>
        /// The initial value given by the "defval" attribute.
        /// </summary>
        public string InitialNonMap;

        decimal m_scale = decimal.One;
        decimal m_increment = decimal.One;
        decimal m_min = DefaultMin;
        decimal m_max = DefaultMax;
        /// <summary>
        /// Starts as "0" so the lazy rebuild in ValueString does not run before a value has been
        /// set.
        /// </summary>
        string m_valueString = "0";
        /// <summary>
        /// -1 means no index mode; 0 or higher means index mode, holding the last selected
        /// position.
        /// </summary>
        int m_mapIndex = -1;
        static ConcurrentDictionary<int, string> Formats = new ConcurrentDictionary<int, string>();

        #endregion // internals
    }
}
