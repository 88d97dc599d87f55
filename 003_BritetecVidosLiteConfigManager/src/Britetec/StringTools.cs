using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Net;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec
{
    public static class StringTools
    {

        /// <summary>
        /// Removes given characters from the given string
        /// </summary>
        /// <param name="val">source string</param>
        /// <param name="chars">Characters to remove</param>
        /// <returns>string val with removed all characters</returns>
        public static String KillChars(this String val, String chars)
        {
            if (val == null || val.Length == 0 || chars == null || chars.Length == 0) { return val; }
            char[] charArr = chars.ToCharArray();
            StringBuilder newString = new StringBuilder();
            bool killIt = false;
            for (int i = 0; i < val.Length; i++)
            {
                for (int j = 0; j < charArr.Length; j++)
                {
                    if (val[i] == charArr[j])
                    {
                        killIt = true;
                        break;
                    }
                }
                if (!killIt)
                {
                    newString.Append(val[i]);
                }
                killIt = false;
            }
            return newString.ToString();
        }

        /// <summary>
        /// Erase the first token (+the first separator) from the given string val.
        /// If the separator can not be found within the given string, then the val is returned unchanged.
        /// </summary>
        /// <param name="val">source string</param>
        /// <param name="separator">separator char</param>
        /// <returns>string without first token</returns>
        public static String RemoveFirstToken(String val, char separator)
        {
            int index = val.IndexOf(separator);
            if (index >= 0)
            {
                return val.Substring(index + 1);
            }
            return val;
        }

        /// <summary>
        /// Removes the prefix sting prefix within the given string val
        /// </summary>
        /// <param name="val"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public static String TrimPrefix(String val, String prefix)
        {
            if (val.StartsWith(prefix)) { return val.Substring(prefix.Length); }
            return val;
        }

        /// <summary>
        /// Returns the first line of the given string.
        /// If there is not line break within the given string, the text is returned completely
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static String GetFirstLine(String text)
        {
            if (string.IsNullOrEmpty(text)) { return ""; }
            int pos = text.IndexOf("\r");
            if (pos >= 0)
            {
                return text.Substring(0, pos);
            }
            pos = text.IndexOf("\n");
            if (pos >= 0)
            {
                return text.Substring(0, pos);
            }
            return text;
        }

        public static String ToXMLID(String input)
        {
            if (String.IsNullOrEmpty(input))
            {
                return "";
            }
            char[] output = null;
            for (int i = 0; i < input.Length; ++i)
            {
                if (Char.IsLetterOrDigit(input[i]) == false && input[i] != '.')
                {
                    if (output == null)
                    {
                        output = input.ToCharArray();
                    }

                    output[i] = '_';
                }
            }

            if (output == null)
            {
                return input;
            }
            else
            {
                return new string(output);
            }
        }

        /// <summary>
        /// Returns the line count (rows) of the given string
        /// </summary>
        /// <param name="text">string value to be checked</param>
        /// <returns>number of rows</returns>
        public static int LineCount(String text)
        {
            if (text == null || text.Length == 0) return 0;
            int lineCount = 0;
            int charCount = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    lineCount++;
                    charCount = 0;
                    continue;
                }
                charCount++;
            }
            if (charCount > 0) { lineCount++; }
            return lineCount;
        }

        /// <summary>
        /// Returns the maximum number of char within one line
        /// </summary>
        /// <param name="text">string value to be checked</param>
        /// <returns>maximum number of chars within one line</returns>
        public static int MaxLineLength(String text)
        {
            if (text == null || text.Length == 0) return 0;
            int maxLineLength = 0;
            int charCount = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    if (maxLineLength < charCount) { maxLineLength = charCount; }
                    charCount = 0;
                    continue;
                }
                charCount++;
            }
            if (maxLineLength < charCount) { maxLineLength = charCount; }
            return maxLineLength;
        }

        public enum AlignEn { Left, Right, Center };

        /// <summary>
        /// Converts the given value to a string by using the given parameters
        /// </summary>
        /// <param name="val">value to convert</param>
        /// <param name="digits">count of chars</param>
        /// <param name="c">value to be set at left/right, if number of digits is not reached</param>
        /// <param name="align">AlignEn.Left or AlignEn.Right</param>
        /// <returns>result</returns>
        public static String ToString(int val, int digits, char c, AlignEn align)
        {
            String result = val.ToString();
            int diffLen = digits - result.Length;
            if (diffLen > 0)
            {
                switch (align)
                {
                    case AlignEn.Left: return Insert(result, result.Length, "" + c, diffLen);
                    case AlignEn.Right: return Insert(result, 0, "" + c, diffLen);
                    case AlignEn.Center: return Insert(Insert(result, result.Length, "" + c, diffLen - diffLen / 2), 0, "" + c, diffLen / 2);
                    default: break;
                }
            }
            else if (diffLen == 0) { return result; }
            return result.Substring(result.Length - digits, digits);
        }

        /// <summary>
        /// Convert the given object to a string (checks the value type within the given object).
        /// </summary>
        /// <param name="val">object to be converted to text value</param>
        /// <param name="valueBaseDecimal">true when value should be converted as decimal value</param>
        /// <param name="printArrayContent">true when array should be printed completely (can be very long)</param>
        /// <returns>result string</returns>
        public static string ToString(object val, bool valueBaseDecimal, bool printArrayContent)
        {
            if (val == null) { return ""; }
            if (val.GetType() == typeof(byte[]))
            {
                byte[] arr = (byte[])val;
                if (printArrayContent)
                {
                    StringBuilder textArr = new StringBuilder();
                    if (arr != null)
                    {
                        for (int i = 0; i < arr.Length; i++)
                        {
                            if (i == 0)
                            {
                                textArr.Append(string.Format("{0:X2}", arr[i]));
                            }
                            else
                            {
                                textArr.Append(string.Format(" {0:X2}", arr[i]));
                            }
                        }
                    }
                    return textArr.ToString();
                }
                else
                {
                    int len = 0;
                    if (arr != null) { len = arr.Length; }
                    return "Byte[] len=" + len;
                }
            }
            if (valueBaseDecimal) { return val.ToString(); }
            if (val.GetType() == typeof(byte) || val.GetType() == typeof(sbyte)) { return string.Format("0x{0:X2}", val); }
            if (val.GetType() == typeof(short) || val.GetType() == typeof(ushort) || val.GetType() == typeof(Int16)) { return string.Format("0x{0:X4}", val); }
            if (val.GetType() == typeof(int) || val.GetType() == typeof(uint) || val.GetType() == typeof(Int32) || val.GetType() == typeof(long) || val.GetType() == typeof(ulong)) { return string.Format("0x{0:X8}", val); }
            return val.ToString();
        }


        /// <summary>
        /// Returns the longest token found in the given string
        /// </summary>
        /// <param name="val">string value</param>
        /// <param name="separator">token separator</param>
        /// <returns>longest token</returns>
        public static string GetLongestToken(string val, char separator)
        {
            string result = "";
            string[] token = val.Split(separator);
            foreach (string tok in token)
            {
                if (tok.Length > result.Length) { result = tok; }
            }
            return result;
        }

        /// <summary>
        /// Returns the substring that starts at givenb index, until next non alphanumeric character within the given string
        /// </summary>
        /// <param name="val">source string</param>
        /// <param name="index">start position</param>
        /// <returns>sub string</returns>
        public static String GetAlphanumericSubstring(String val, int index)
        {
            String result = "";
            for (int i = index; i < val.Length; i++)
            {
                if (!Char.IsLetterOrDigit(val, i))
                {
                    result = val.Substring(index, i - index);
                    break;
                }
                result += val[i];
            }
            return result;
        }

        /// <summary>
        /// Returns the substring that starts at givenb index, until next non alphanumeric character within the given string
        /// The index chars in the given auxChar array will be accepted.
        /// </summary>
        /// <param name="val">source string</param>
        /// <param name="index">start position</param>
        /// <param name="auxChar">allowed char, if not alphanumeric</param>
        /// <returns></returns>
        public static String GetAlphanumericSubstring(String val, int index, char[] auxChar)
        {
            String result = "";
            for (int i = index; i < val.Length; i++)
            {
                if (Char.IsLetterOrDigit(val, i))
                {
                    result += val[i];
                    continue;
                }
                if (auxChar != null)
                {
                    bool auxCharFound = false;
                    foreach (char c in auxChar)
                    {
                        if (c == val[i])
                        {
                            auxCharFound = true;
                            break;
                        }
                    }
                    if (auxCharFound)
                    {
                        result += val[i];
                        continue;
                    }
                }
                result = val.Substring(index, i - index);
                break;
            }
            return result;
        }

        /// <summary>
        /// Returns the remaining string after startStr was found.
        /// If the given string can not be found, the src is returned.
        /// </summary>
        /// <param name="src">source string</param>
        /// <param name="startStr">string to be searched</param>
        /// <returns>remaining string</returns>
        public static string Substring(string src, string startStr)
        {
            int startPos = src.IndexOf(startStr);
            if (startPos >= 0)
            {
                return src.Substring(startPos + startStr.Length);
            }
            else
            {
                return src;
            }
        }

        /// <summary>
        /// Prepare the given text for richtextbox
        /// </summary>
        /// <param name="text">input</param>
        /// <returns></returns>
        public static string ToRTF(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in text)
            {
                if (ch <= 127) { sb.Append(ch); }
                else { sb.Append(@"\u" + Convert.ToUInt32(ch).ToString() + "?"); }
            }

            string str;
            str = sb.ToString().Replace("\r\n", "\\par\r\n");
            str = str.Replace("\\n", "\\par\r\n");
            str = str.Replace("\\\\", "\\");
            str = str.Insert(0, "{\\rtf1\r\n");
            str += "\r\n}";

            return str;
        }

        /// <summary>
        /// Do some word wrapping for the given text
        /// </summary>
        /// <param name="text">text to be wrapped</param>
        /// <param name="maxWidth">max width in pixels</param>
        /// <param name="g">graphics to measure size</param>
        /// <param name="font">font for output</param>
        /// <returns></returns>
        public static String WordWrap(String text, int maxWidth, Graphics g, Font font)
        {
            SizeF textSize = g.MeasureString(text, font);
            if (textSize.Width <= maxWidth) { return text; }
            String result = "";
            String line = "";
            String[] words = text.Split(' ');
            foreach (String word in words)
            {
                if (line.Length == 0)
                {
                    line = word;
                    continue;
                }
                textSize = g.MeasureString(line + " " + word, font);
                if (textSize.Width > maxWidth)
                {
                    if (result.Length > 0) { result += "\n"; }
                    result += line;
                    line = word;
                    continue;
                }
                if (line.Length > 0) { line += " "; }
                line += word;
            }
            if (line.Length > 0)
            {
                if (result.Length > 0) { result += "\n"; }
                result += line;
            }
            return result;
        }

        public static List<String> WordWrapL(String text, int maxWidth, Graphics g, Font font)
        {
            List<String> result = new List<string>();
            SizeF textSize = g.MeasureString(text, font);
            if (textSize.Width <= maxWidth)
            {
                result.Add(text);
                return result;
            }
            String line = "";
            String[] words = text.Split(' ');
            foreach (String word in words)
            {
                if (line.Length == 0)
                {
                    line = word;
                    continue;
                }
                textSize = g.MeasureString(line + " " + word, font);
                if (textSize.Width > maxWidth)
                {
                    result.Add(line);
                    line = word;
                    continue;
                }
                if (line.Length > 0) { line += " "; }
                line += word;
            }
            if (line.Length > 0) { result.Add(line); }
            return result;
        }

        public static string ReplacePrefix(string val, string newPrefix, string start)
        {
            int index = val.IndexOf(start);
            if (index < 0) { return val; }
            return newPrefix + val.Substring(index);
        }

        public static string GetCreateUniqueString(string name, HashSet<string> existingNames, char delimiter)
        {
            if (name.Length == 0) { name = "New item"; }
            if (!existingNames.Contains(name)) { return name; }
            int n = 1;
            while (true)
            {
                string key = string.Format("{0}{1}{2}", name, delimiter, n);
                if (!existingNames.Contains(key)) { return key; }
                ++n;
            }
        }

        public static string FirstCharToUpper(string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            return $"{input.FirstOrDefault().ToString().ToUpper()}{input.Substring(1)}";
        }

        public static string PadRight(string value, int charCount)
        {
            if (value == null) { value = string.Empty; }

            if (value.Length >= charCount)
            {
                return value.Substring(0, charCount); // cannot be longer
            }
            else
            {
                return value.PadRight(charCount, ' ');
            }
        }

        /// <summary>
        /// Returns the numeric part of the given string
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetNumber(string val)
        {
            string number = "";
            for (int i = 0; i < val.Length; i++)
            {
                switch (val[i])
                {
                    case '0': break;
                    case '1': break;
                    case '2': break;
                    case '3': break;
                    case '4': break;
                    case '5': break;
                    case '6': break;
                    case '7': break;
                    case '8': break;
                    case '9': break;
                    default: continue;
                }
                number += val[i];
            }
            return number;
        }
        /// <summary>
        /// Returns the numeric prefix part of the given string
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetPrefixNumber(string val)
        {
            string number = "";
            for (int i = 0; i < val.Length; i++)
            {
                switch (val[i])
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        number += val[i];
                        break;
                    default:
                        return number;
                }
            }
            return number;
        }
        public static int CountChar(string value, char c)
        {
            if (string.IsNullOrEmpty(value)) { return 0; }
            int count = 0;
            for (int i = 0; i < value.Length; ++i)
            {
                if (value[i] == c) { ++count; }
            }
            return count;
        }

        /// <summary>
        /// Returns the text parameter if the value is not longer than the given length.
        /// Otherwise the substring (0-maxLen) of the text is returned.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="maxLen"></param>
        /// <returns></returns>
        public static string GetStringPrefix(string text, int maxLen, bool showMaxLenFlag = true)
        {
            if (string.IsNullOrEmpty(text)) { return text; }
            if (text.Length > maxLen)
            {
                if (showMaxLenFlag)
                {
                    return text.Substring(0, maxLen) + " __STRING_LENGTH_LIMIT_REACHED__";
                }
                else
                {
                    return text.Substring(0, maxLen);
                }
            }
            else
            {
                return text;
            }
        }

        public static string SetLeadingChars(string text, string c, int totalLen)
        {
            if (text.Length == totalLen)
            {
                return text;
            }
            StringBuilder result = new StringBuilder(text);
            int leadingCharCount = totalLen - text.Length;
            for (int i = 0; i < leadingCharCount; ++i)
            {
                result.Insert(0, c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Insert the given valToIns for the given 'count' time at position index to the string val.
        /// </summary>
        /// <param name="val"></param>
        /// <param name="index"></param>
        /// <param name="valToIns"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static string Insert(string val, int index, string valToIns, int count)
        {
            String result = val;
            for (int i = 0; i < count; i++)
            {
                result = result.Insert(index, valToIns);
            }
            return result;
        }

        /// <summary>
        /// Checks if the given string is a number (of form ['-']+digit+)
        /// The '.','E','e+','e-' forms are not allowed.
        /// 
        /// return false if the given string is empty or null.
        /// </summary>
        /// <param name="val"></param>
        /// <returns>true if val is a number, false otherwise</returns>
        public static bool IsNumber(this string val)
        {
            if (val == null || val.Length == 0) { return false; }
            int valIndex = 0;
            if (val.StartsWith("-")) { valIndex++; }
            for (; valIndex < val.Length; valIndex++)
            {
                if (!Char.IsNumber(val[valIndex])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Checks if the given string is a decimal (of form ['-']+digit+[.]+digit+)
        /// Exponent part of values ('.','E','e+','e-' form) are not checked within this method.
        /// 
        /// return false if the given string is empty or null.
        /// </summary>
        /// <param name="val"></param>
        /// <returns>true if val is a decimal number, false otherwise</returns>
        public static bool IsDecimal(string val)
        {
            if (val == null || val.Length == 0) { return false; }
            int valIndex = 0;
            if (val.StartsWith("-")) { valIndex++; }
            for (; valIndex < val.Length; valIndex++)
            {
                if (!Char.IsNumber(val[valIndex]) && val[valIndex] != '.') { return false; }
            }
            return true;
        }

        public static bool IsHexNumber(string source)
        {
            for (int i = 0; i < source.Length; ++i)
            {
                switch (source[i])
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                    case 'A':
                    case 'B':
                    case 'C':
                    case 'D':
                    case 'E':
                    case 'F':
                    case 'a':
                    case 'b':
                    case 'c':
                    case 'd':
                    case 'e':
                    case 'f':
                        continue;

                    default:
                        return false;
                }
            }
            return true;
        }

        public static bool IsEmptyOrBlank(string value)
        {
            if (string.IsNullOrEmpty(value)) { return true; }
            return (CountChar(value, ' ') == value.Length);
        }

        public static string ConvertFromXML(string val)
        {
            return WebUtility.HtmlDecode(val);
        }
        /// <summary>
        /// encodes the given string for XML output
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string ConvertToXML(string val)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < val.Length; i++)
            {
                switch (val[i])
                {
                    case '&':
                        {
                            string next = val.Substring(i);
                            if (next.StartsWith("&amp;") || next.StartsWith("&gt;") || next.StartsWith("&lt;"))
                            {
                                result.Append(val[i]);
                            }
                            else
                            {
                                result.Append(ConvertToXML('&'));
                            }
                        }
                        break;
                    case '>':
                        result.Append(ConvertToXML('>'));
                        break;
                    case '<':
                        result.Append(ConvertToXML('<'));
                        break;
                    default:
                        result.Append(val[i]);
                        break;
                }
            }
            return result.ToString();            
        }
        /// <summary>
        /// returns the given char as xml encoded string representation
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static string ConvertToXML(char c)
        {
            switch (c)
            {
                case '&': return "&amp;";
                case '>': return "&gt;";
                case '<': return "&lt;";
                default: return "" + c;
            }
        }

        /// <summary>
        /// Returns the given string val with the first letter to lower case
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string ConvertFirstCharToLower(string val)
        {
            switch (val.Length)
            {
                case 0: return "";
                case 1: return val.ToLower();
                default: return val.Substring(0, 1).ToLower() + val.Substring(1);
            }
        }

        public static string ToCommaSeparatedItemsString(IEnumerable<string> items, bool quoteSign = false)
        {
            StringBuilder result = new StringBuilder();
            int itemCount = 0;
            foreach (var item in items)
            {
                if (string.IsNullOrEmpty(item)) { continue; }
                if (itemCount > 0) { result.Append(","); }
                if (quoteSign) { result.Append("\"" + item + "\""); }
                else { result.Append(item); }
                ++itemCount;
            }
            return result.ToString();
        }

        public static bool ParseRange(string val, char delimiter, out int v1, out int v2)
        {
            string[] sVal = val.Split(delimiter);
            if (sVal == null || sVal.Length != 2)
            {
                v1 = v2 = 0;
                return false;
            }
            if (!Int32.TryParse(sVal[0], out v1))
            {
                v2 = 0;
                return false;
            }

            if (!Int32.TryParse(sVal[1], out v2))
            {
                return false;
            }
            return true;
        }

        public static string[] SplitAndTrim(this string val, char[] separator)
        {
            if (val == null) { return null; }
            string[] result = val.Split(separator);
            for (int i = 0; i < result.Length; ++i)
            {
                result[i] = result[i].Trim();
            }
            return result;
        }

        public static int[] SplitAndTrimInt(this string val, char[] separator)
        {
            if (val == null) { return null; }
            string[] result = val.Split(separator);
            List<int> intResult = new List<int>();
            for (int i = 0; i < result.Length; ++i)
            {
                intResult.Add(GuardedConvert.ToInt32(result[i].Trim()));
            }
            return intResult.ToArray();
        }

        public static string[] SplitFirst(string val, char separator)
        {
            if (string.IsNullOrEmpty(val)) { return null; }
            int pos = val.IndexOf(separator);
            if (pos < 0) { return null; }
            string[] result = new string[2];
            result[0] = val.Substring(0, pos);
            if (val.Length > pos + 1)
            {
                result[1] = val.Substring(pos + 1);
            }
            return result;
        }

        public static string Concat(string s1, string s2, char separator)
        {
            if (s1.Length == 0) { return s2; }
            return s1 + separator.ToString() + s2;
        }
    }
}
