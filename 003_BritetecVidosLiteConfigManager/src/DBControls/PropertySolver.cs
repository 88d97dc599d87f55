/*
 * Turns free-text filter expressions into tokens and tests them, through reflection, against
 * objects that implement one of the supported autocomplete filter interfaces. GetExpression splits
 * the text into quoted and bare tokens and resolves each one to matching reflected properties.
 * Evaluate accepts a target only when every token is marked matched, either by a bool or numeric
 * property reading true, or by being paired with another token whose property value contains its
 * text. Tokens are shared through static caches keyed by text, and their Match flags are shared
 * mutable state that each evaluation resets and then sets. ClearCache lets the resolved properties
 * drop what they hold for a given target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public class PropertySolver
    {
        private static ReflectionUtils.ReflectionList reflectionList = null;
        /// <summary>
        /// Built lazily on first access from SupportedTypes; later changes to that array do not
        /// reach an already built list.
        /// </summary>
        public static ReflectionUtils.ReflectionList ReflectionList
        {
            get
            {
                if (reflectionList == null)
                {
                    reflectionList = ReflectionUtils.Get(SupportedTypes);
                }
                return reflectionList;
            }
        }

        /// <summary>
        /// Lowercases the name and keeps only the part after the last dot, so "Device.IsOnline" is
        /// looked up as "isonline". It returns the cached item when there is one, null when no
        /// reflected property has exactly that lowercase name, and otherwise a new cached item.
        /// </summary>
        public static PropertyItem GetItemByName(string name)
        {
            name = name.ToLower();
            var names = name.Split(".".ToCharArray());
            if (names != null && names.Length > 1)
            {
                name = names.Last();
            }

            PropertyItem result = null;
            if (CacheByPropertyName.TryGetValue(name, out result))
            {
                return result;
            }

            ReflectionUtils.ReflectionProperty property = null;
            if (!ReflectionList.PropertiesLowerCase.TryGetValue(name, out property))
            {
                return result;
            }

            result = new PropertyItem(name);
            CacheByPropertyName.Add(name, result);
            return result;
        }

        private static Dictionary<string, PropertyItem> CacheByPropertyName = new Dictionary<string, PropertyItem>();
        private static Dictionary<string, List<PropertyItem>> CacheForExpression = new Dictionary<string, List<PropertyItem>>();
        /// <summary>
        /// Captures the text between each pair of double quotes, non-greedily; Groups[1] is the
        /// inner text without the quotes.
        /// </summary>
        private static Regex regex = new Regex("\"(.*?)\"");

        /// <summary>
        /// Results are cached by exact input text. Each call returns a new array, but the items
        /// inside it are the shared cached instances.
        /// </summary>
        public static PropertyItem[] GetExpression(string text)
        {
            List<PropertyItem> result = null;
            if (CacheForExpression.TryGetValue(text, out result))
            {
                return result.ToArray();
            }

            var remainingText = text;
            result = new List<PropertyItem>();

            var matches = regex.Matches(remainingText);
            if (matches.Count > 0)
            {
                bool quoted = true;
                foreach (Match match in matches)
                {
                    PropertyItem i = null;
                    // Quoted segments with fewer than two inner characters are never turned into
                    // items, and the replace step below turns them into spaces.
                    if (match.Groups[1].Value.Length >= 2)
                    {
                        var propertyName = match.Groups[1].Value;
                        // An inner text ending with '.' is skipped here and left in the text by
                        // the replace step, so it is split later as bare tokens that keep their
                        // quotes.
                        quoted = propertyName.Last() != '.';
                        if (quoted)
                        {
                            if (!CacheByPropertyName.TryGetValue(propertyName, out i))
                            {
                                i = new PropertyItem(propertyName);
                                CacheByPropertyName.Add(propertyName, i);
                            }
                            result.Add(i);
                            i.Quoted = true;
                        }
                    }
                }
                // Example: text "\"front door\" cam" yields the quoted item "front door", then
                // becomes " cam", which adds the bare item "cam".
                remainingText = regex.Replace(remainingText, m => m.Groups[1].Value.Length >= 2 && m.Groups[1].Value.Last() == '.' ? m.Value : " ");
            }

            var names = remainingText.Split(" ".ToCharArray()).Where(s => !string.IsNullOrEmpty(s));
            foreach (var name in names)
            {
                PropertyItem i = null;
                if (!CacheByPropertyName.TryGetValue(name, out i))
                {
                    i = new PropertyItem(name);
                    CacheByPropertyName.Add(name, i);
                }
                result.Add(i);
            }

            // OrderBy is stable, so tokens keep their input order within each priority:
            // bool-property tokens first, then other property tokens, then plain text.
            result = result.OrderBy(p => p?.Priority).ToList();

            CacheForExpression.Add(text, result);
            return result.ToArray();
        }

        /// <summary>
        /// Returns true at the first non-null target of a supported type that satisfies every
        /// token. Targets of other types are skipped, and an empty targets list returns false.
        /// </summary>
        public static bool Evaluate(PropertyItem[] allProperties, params object[] targets)
        {
            foreach (object target in targets)
            {
                if (target is null)
                    continue;

                if (SupportedTypes.Any(t => t.IsAssignableFrom(target.GetType())))
                {
                    if (EvaluateSingle(allProperties, target))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Does not reset Match flags. The all-matched test runs only after an unmatched bool token
        /// is checked, so an array with no such token returns false even when every flag is already
        /// set.
        /// </summary>
        private static bool CheckBoolMatch(PropertyItem[] allProperties, object target)
        {
            // check if a bool property name matches the target
            foreach (var boolI in allProperties)
            {
                if (!boolI.Match && boolI.HasBoolProperty())
                {
                    if (boolI.IsAnyBoolMatching(target))
                    {
                        boolI.Match = true;
                    }

                    if (allProperties.All(p => p.Match))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// An empty token array matches any target: both loops do nothing and the test before the
        /// final bool pass is true.
        /// </summary>
        private static bool EvaluateSingle(PropertyItem[] allProperties, object target)
        {
            if (target == null)
            {
                return false;
            }

            // Flags persist on the shared cached items from earlier targets, so they must be
            // cleared before this target is tested.
            foreach (var item in allProperties)
            {
                item.Match = false;
            }

            if (CheckBoolMatch(allProperties, target))
            {
                return true;
            }

            // Clears flags set by the unsuccessful bool pass so the value pass starts clean; bool
            // matches are restored by the last CheckBoolMatch.
            foreach (var item in allProperties)
            {
                item.Match = false;
            }

            // Fast pass: check if a property / value matches the item
            foreach (var proppertyQuirey in allProperties)
            {
                // A token matches through this pass only when paired with a different token, so a
                // single plain word, or a single non-bool property token, never matches here.
                if (!proppertyQuirey.Match && proppertyQuirey.HasProperty())
                {
                    bool match = false;

                    // check all object values with the same string
                    foreach (var value in proppertyQuirey.GetValues(target))
                    {
                        // Example: if token A resolves to a property whose value is "Cam_01",
                        // GetValues also yields "Cam.01" and "Cam01", so token B "cam01" matches
                        // by substring and both are marked.
                        foreach (var i in allProperties)
                        {
                            if (i != proppertyQuirey)
                            {
                                bool valueMatch = false;
                                // Only tokens that still carry their quotes, such as those left by
                                // the replace step, are compared for exact case-insensitive
                                // equality after the quotes are stripped; all other tokens use a
                                // substring test.
                                if (i.Text.StartsWith("\"") && i.Text.EndsWith("\"") && i.Text.Length > 2)
                                {
                                    valueMatch = string.Compare(value, i.Text.Substring(1, i.Text.Length - 2), StringComparison.InvariantCultureIgnoreCase) == 0;
                                }
                                else
                                {
                                    valueMatch = value.IndexOf(i.Text, StringComparison.InvariantCultureIgnoreCase) >= 0;
                                }

                                if (valueMatch)
                                {
                                    proppertyQuirey.Match = true;
                                    i.Match = true;
                                    if (allProperties.All(p => p.Match))
                                    {
                                        return true;
                                    }

                                    match = true;
                                    break;
                                }
                            }
                        }

                        if (match)
                        {
                            break;
                        }
                    }
                }
            }


            if (allProperties.All(p => p.Match))
            {
                return true;
            }

            // Adds bool matches on top of the value matches, so an expression that mixes a bool
            // token with a property/value pair needs both passes.
            return CheckBoolMatch(allProperties, target);
        }

        /// <summary>
        /// Public and mutable; decides which targets Evaluate and ClearCache accept and which types
        /// the reflection list covers.
        /// </summary>
        public static Type[] SupportedTypes = new Type[]
        {
            typeof(IDeviceAutocompleteFilter),
            typeof(ITargetNodeAutocompleteFilter),
            typeof(IIscsiNodeAutocompleteFilter)
        };

        /// <summary>
        /// One token of an expression, holding the reflected properties its text resolved to and a
        /// Match flag that evaluation sets and resets.
        /// </summary>
        public class PropertyItem
        {
            public string Text;
            private List<ReflectionUtils.ReflectionProperty> m_properties = null;
            private string m_textToSearch;
            public bool Match = false;
            private bool m_negateBoolValue = false;

            internal bool IsIpRange = false;
            internal uint IpRangeStart;
            internal uint IpRangeEND;
            internal bool Quoted;

            /// <summary>
            /// Used only to order tokens in GetExpression. A token whose properties are only
            /// numeric gets 1, not 0, because HasBoolProperty checks IsBool alone.
            /// </summary>
            public int Priority
            {
                get
                {
                    if (HasBoolProperty())
                    {
                        return 0;
                    }
                    if (HasProperty())
                    {
                        return 1;
                    }

                    return 2;
                }
            }

            public PropertyItem(string text)
            {
                Text = text;

                IPAddress startIp;
                IPAddress endIp;
                IsIpRange = OnvifDiscoveryUnicast.TryGetIpRange(text, out startIp, out endIp);
                if (IsIpRange)
                {
                    IpRangeStart = BitConverter.ToUInt32(Enumerable.Reverse(startIp.GetAddressBytes()).ToArray(), 0);
                    IpRangeEND = BitConverter.ToUInt32(Enumerable.Reverse(endIp.GetAddressBytes()).ToArray(), 0);
                }

                var textToSearch = text;
                // A leading '!' inverts the bool test and is removed before searching; a lone "!"
                // is kept as-is.
                if (textToSearch.Length > 1 && textToSearch[0] == '!')
                {
                    m_negateBoolValue = true;
                    textToSearch = textToSearch.Substring(1);
                }
                m_textToSearch = textToSearch;

                int length = textToSearch.Length;
                // Tokens shorter than two characters resolve no properties, so HasProperty is
                // false and they can only match as values.
                if (length >= 2)
                {
                    foreach (var pair in ReflectionList.Properties)
                    {
                        var index = pair.Key.IndexOf(textToSearch, StringComparison.InvariantCultureIgnoreCase);

                        // Dotted text matches on the end of the property's full name. Otherwise
                        // case-insensitive matching applies: two-character text must start the
                        // key, and longer text may appear anywhere in it. For example "ip" matches
                        // a key "IpAddress" but "dd" does not, while "addr" does.
                        if (textToSearch.Contains(".") && pair.Value.FullName.EndsWith(textToSearch, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (m_properties == null)
                            {
                                m_properties = new List<ReflectionUtils.ReflectionProperty>();
                            }
                            m_properties.Add(pair.Value);
                        }
                        else if ((length == 2 && index == 0 /*startWith*/) || (length > 2 && index >= 0))
                        {
                            if (m_properties == null)
                            {
                                m_properties = new List<ReflectionUtils.ReflectionProperty>();
                            }
                            m_properties.Add(pair.Value);
                        }
                    }

                    if (m_properties != null)
                    {
                        // Properties whose names contain the text earlier come first; GetValues
                        // and IsAnyBoolMatching visit them in this order.
                        m_properties = m_properties.OrderBy(p => p.Name.IndexOf(textToSearch)).ToList();
                    }
                }
            }

            /// <summary>
            /// Lazy iterator that skips properties not applicable to the target and null values. A
            /// value "Main Cam" yields "Main Cam", "Main.Cam", "Main_Cam" and "MainCam".
            /// </summary>
            public IEnumerable<string> GetValues(object target)
            {
                if (m_properties == null)
                {
                    yield break;
                }

                foreach (ReflectionUtils.ReflectionProperty p in m_properties.Where(x => x.IsAssignableFrom(target)))
                {
                    var obj = p.GetValue(target);
                    if (obj != null)
                    {
                        var val = obj.ToString();
                        yield return val;

                        if (val.Contains('_'))
                        {
                            yield return val.Replace('_', '.');
                            yield return val.Replace("_", "");
                        }

                        if (val.Contains(' '))
                        {
                            yield return val.Replace(' ', '.');
                            yield return val.Replace(' ', '_');
                            yield return val.Replace(" ", "");
                        }
                    }
                }
            }

            /// <summary>
            /// Numeric properties count as true when nonzero, and other property types are ignored.
            /// With '!', a value of 0 makes the token match.
            /// </summary>
            public bool IsAnyBoolMatching(object target)
            {
                if (m_properties == null)
                {
                    return false;
                }

                foreach (ReflectionUtils.ReflectionProperty p in m_properties)
                {
                    if (p.IsAssignableFrom(target) && IsBoolPropertyNameMatch(p))
                    {
                        object value = null;
                        if (p.IsBool)
                        {
                            value = p.GetValue(target);
                        }
                        else if (p.IsNumeric)
                        {
                            value = Convert.ToInt64(p.GetValue(target)) != 0;
                        }

                        if (value != null)
                        {
                            if ((m_negateBoolValue ? !((bool)value) : ((bool)value)))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Accepts dotted text as a full-name suffix, or a name starting with the text or with
            /// Is, Has or Can plus the text, so "online" matches "IsOnline".
            /// </summary>
            private bool IsBoolPropertyNameMatch(ReflectionUtils.ReflectionProperty property)
            {
                if (string.IsNullOrEmpty(m_textToSearch))
                {
                    return false;
                }

                if (m_textToSearch.Contains("."))
                {
                    return property.FullName.EndsWith(m_textToSearch, StringComparison.InvariantCultureIgnoreCase);
                }

                if (property.Name.Equals(m_textToSearch, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                if (property.Name.StartsWith(m_textToSearch, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                if (property.Name.StartsWith("Is" + m_textToSearch, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                if (property.Name.StartsWith("Has" + m_textToSearch, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                if (property.Name.StartsWith("Can" + m_textToSearch, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                return false;
            }

            public bool HasProperty()
            {
                return m_properties != null;
            }

            private enum BoolState
            {
                unknown = -1,
                isFalse = 0,
                isTrue = 1

            }
            /// <summary>
            /// Caches the result because m_properties does not change after construction.
            /// </summary>
            private BoolState m_hasBool = BoolState.unknown;
            public bool HasBoolProperty()
            {
                if (m_hasBool == BoolState.unknown)
                {
                    m_hasBool = BoolState.isFalse;
                    if (m_properties != null)
                    {
                        if (m_properties.Any(x => x.IsBool))
                        {
                            m_hasBool = BoolState.isTrue;
                        }
                    }
                }

                return m_hasBool == BoolState.isTrue;
            }

            internal void ClearCache(object target)
            {
                if (m_properties == null)
                {
                    return;
                }

                foreach (ReflectionUtils.ReflectionProperty p in m_properties)
                {
                    p.ClearCache(target);
                }
            }
        }

        /// <summary>
        /// For each non-null supported target, forwards to every token cached by name. Tokens only
        /// ever come from that cache, so all of them are reached.
        /// </summary>
        public static void ClearCache(params object[] targets)
        {
            foreach (object target in targets)
            {
                if (target is null)
                    continue;

                if (SupportedTypes.Any(t => t.IsAssignableFrom(target.GetType())))
                {
                    foreach (var item in CacheByPropertyName.Values)
                    {
                        item.ClearCache(target);
                    }
                }
            }
        }
    }
}
