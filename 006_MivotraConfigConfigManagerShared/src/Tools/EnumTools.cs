/*
 * Converts enum values to display text, preferring each member's DescriptionAttribute over its
 * name, and parses or edits values through their Int32 form. All numeric work goes through
 * Convert.ToInt32, so members above int.MaxValue in a uint or long enum throw OverflowException.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Mivotra.Config.ConfigManager.Shared.Tools
{
    public class EnumTools
    {
        public static string GetStringSetFlagsFromIntEnumValue<T>(Enum val, char delimiter = ',')
        {
            int iFlags = Convert.ToInt32(val);
            StringBuilder sb = new StringBuilder();

            foreach (object flag in Enum.GetValues(typeof(T)))
            {
                int iFlag = Convert.ToInt32(flag);
                // A member matches when all its bits are set in the value, and a zero member
                // matches only when the value itself is 0. Example: with None=0, A=1, B=2, AB=3
                // and value 3, the result is "A, B, AB", since composite members match too.
                if (iFlag == (iFlags & iFlag) && (iFlag != 0 || iFlags == 0))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(delimiter + " ");
                    }

                    string descriptionString = null;
                    // Looks up the field by the member's name to read its Description; a missing
                    // or empty description falls back to the name.
                    System.Reflection.MemberInfo[] mi = flag.GetType().GetMember(flag.ToString());
                    if ((mi != null) && (mi.Length != 0))
                    {
                        object[] obArr = mi[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                        if ((obArr != null) && (obArr.Length != 0))
                        {
                            descriptionString = ((DescriptionAttribute)obArr[0]).Description;
                        }
                    }

                    if (!string.IsNullOrEmpty(descriptionString))
                    {
                        sb.Append(descriptionString);
                    }
                    else
                    {
                        sb.Append(flag.ToString());
                    }
                }
            }

            return sb.ToString();
        }

        public static string GetStringEnumValue<T>(T value)
        {
            int iFlags = Convert.ToInt32(value);

            foreach (object flag in Enum.GetValues(typeof(T)))
            {
                int iFlag = Convert.ToInt32(flag);
                // Exact match only, taking the first member in GetValues order. A combination with
                // no single member, or any unmatched value, ends with an empty string.
                if (iFlag == iFlags)
                {
                    string descriptionString = null;
                    System.Reflection.MemberInfo[] mi = flag.GetType().GetMember(flag.ToString());
                    if ((mi != null) && (mi.Length != 0))
                    {
                        object[] obArr = mi[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                        if ((obArr != null) && (obArr.Length != 0))
                        {
                            descriptionString = ((DescriptionAttribute)obArr[0]).Description;
                        }
                    }

                    if (!string.IsNullOrEmpty(descriptionString))
                    {
                        return descriptionString;
                    }
                    else
                    {
                        return flag.ToString();
                    }
                }
            }

            return string.Empty;
        }

        public static bool GetItem<T>(string itemStr, out T item)
        {
            try
            {
                // Enum.Parse here is case sensitive and also accepts comma-separated names and
                // numeric strings, even numbers that name no member. Null or unknown text is
                // caught and returns false with default(T).
                item = (T)Enum.Parse(typeof(T), itemStr);
            }
            catch
            {
                item = default(T);
                return false;
            }

            return true;
        }

        public static int SetFlag(Enum en, Enum item, bool on)
        {
            // Returns an int, not an enum; example: en 5, item 4, on false gives 5 & ~4 = 1.
            if (on)
                return Convert.ToInt32(en) | Convert.ToInt32(item);
            else
                return Convert.ToInt32(en) & ~Convert.ToInt32(item);
        }
    }
}
