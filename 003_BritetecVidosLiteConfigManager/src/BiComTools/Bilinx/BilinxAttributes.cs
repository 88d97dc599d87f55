/*
 * Adds extension methods to IDynControl that read its string runtime attributes and convert them
 * by key into typed objects. GetAttribute does the lookup and per-key conversion. The typed
 * helpers call it and return false with a default when nothing comes back, otherwise casting or
 * converting the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.BiComTools.Bilinx
{
    /// <summary>
    /// Extends DynControl with some useful methods to parse runtime attributes
    /// </summary>

    internal static class BilinxAttributes
    {
        /// <summary>
        /// gets an attribute
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="attr"></param>
        /// <returns></returns>
        public static object GetAttribute(this IDynControl ctrl, string attr)
        {
            string attrStr;
            // An attribute missing from RuntimeAttributes gives null, which the typed helpers
            // treat as "not set".
            if (ctrl.Info.RuntimeAttributes.TryGetValue(attr, out attrStr))
            {
                // Only the listed keys are recognised; any other key gives null even when it is
                // present.
                switch (attr)
                {
                    case "bicomops":
                        return attrStr;

                    case "bicomIPFDisableControl":
                        return attrStr;

                    case "bicomIPFControlSupported":
                        return attrStr;

                    case "bicomDataType":
                        return attrStr;

                    case "bicomReload":
                        // An empty reload attribute is treated as absent; otherwise its text is
                        // handed to BiComReloadParams.
                        if (!string.IsNullOrEmpty(attrStr))
                        {
                            return new BiComReloadParams(attrStr);
                        }
                        else
                        {
                            return null;
                        }

                    case "bicomDelay":
                        return GuardedConvert.ToInt32(attrStr);

                    case "bicomVMOptions":
                        // Split never returns null or an empty array, so this branch always yields
                        // a set. Duplicates collapse, and an empty attribute gives a set holding
                        // one empty string.
                        string[] valMaps = attrStr.Split('|');
                        if (valMaps != null && valMaps.Length > 0)
                        {
                            HashSet<string> mapHash = new HashSet<string>();
                            foreach (string s in valMaps)
                            {
                                mapHash.Add(s);
                            }
                            return mapHash;
                        }
                        else
                        {
                            return null;
                        }

                    case "bicomReloadIPF":
                        return GuardedConvert.ToBoolean(attrStr);

                    case "bicomScaleMinMax":
                        return GuardedConvert.ToBoolean(attrStr);

                    case "scale":
                        decimal val;
                        // Parsed with invariant culture, so "0.5" reads the same under any locale;
                        // unparsable text becomes zero rather than null.
                        if (decimal.TryParse(attrStr, NumberStyles.Any, CultureInfo.InvariantCulture, out val))
                        {
                            return val;
                        }
                        return decimal.Zero;

                    default:
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// gets an attribute as string
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="attr"></param>
        /// <param name="res"></param>
        /// <returns></returns>
        public static bool GetAttributeString(this IDynControl ctrl, string attr, out string res)
        {
            var v = ctrl.GetAttribute(attr);
            if (v == null)
            {
                res = string.Empty;
                return false;
            }
            // Uses ToString of whatever object GetAttribute produced, which for the set or reload
            // attributes is not the original text.
            res = v.ToString();
            return true;
        }

        /// <summary>
        /// gets an attribute as int
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="attr"></param>
        /// <param name="res"></param>
        /// <returns></returns>
        public static bool GetAttributeInt(this IDynControl ctrl, string attr, out int res)
        {
            var v = ctrl.GetAttribute(attr);
            if (v == null)
            {
                res = 0;
                return false;
            }
            // The unboxing cast requires the stored object to be a boxed int; for a key that
            // yields a string, set or decimal it throws InvalidCastException.
            res = (int)v;
            return true;
        }

        /// <summary>
        /// gets an attribute as bool
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="attr"></param>
        /// <param name="res"></param>
        /// <returns></returns>
        public static bool GetAttributeBool(this IDynControl ctrl, string attr, out bool res)
        {
            var v = ctrl.GetAttribute(attr);
            if (v == null)
            {
                res = false;
                return false;
            }
            // The return value reports only that the attribute exists; the converted flag itself
            // is in res.
            res = GuardedConvert.ToBoolean(v);
            return true;
        }

        /// <summary>
        /// gets an attribute as decimal
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="attr"></param>
        /// <param name="res"></param>
        /// <returns></returns>
        public static bool GetAttributeDecimal(this IDynControl ctrl, string attr, out decimal res)
        {
            var v = ctrl.GetAttribute(attr);
            if (v == null)
            {
                res = default(decimal);
                return false;
            }
            res = GuardedConvert.ToDecimal(v);
            return true;
        }

        /// <summary>
        /// gets an attribute as hashset
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="attr"></param>
        /// <param name="res"></param>
        /// <returns></returns>
        public static bool GetAttributeHashSet(this IDynControl ctrl, string attr, out HashSet<string> res)
        {
            var v = ctrl.GetAttribute(attr);
            if (v == null)
            {
                res = null;
                return false;
            }
            // Only "bicomVMOptions" produces a HashSet; other keys make this cast throw.
            res = (HashSet<string>)v;
            return true;
        }
    }
}
