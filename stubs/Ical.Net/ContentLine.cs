/*
 * Part of the Ical.Net replacement (see Ical.Net.csproj): one unfolded iCalendar content line
 * "NAME;PARAM=VALUE:value" (RFC 5545 3.1).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ical.Net
{
    internal class ContentLine
    {
        public string Name;
        public Dictionary<string, string> Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Value;

        public bool Is(string name, string value)
        {
            return string.Equals(Name, name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Value.Trim(), value, StringComparison.OrdinalIgnoreCase);
        }

        public string Param(string name)
        {
            string v;
            return Parameters.TryGetValue(name, out v) ? v : null;
        }

        public static IEnumerable<ContentLine> Read(TextReader reader)
        {
            StringBuilder current = null;
            string raw;
            while ((raw = reader.ReadLine()) != null)
            {
                if (raw.Length > 0 && (raw[0] == ' ' || raw[0] == '\t') && current != null)
                {
                    current.Append(raw, 1, raw.Length - 1);
                    continue;
                }
                if (current != null)
                {
                    ContentLine l = Parse(current.ToString());
                    if (l != null) yield return l;
                }
                current = new StringBuilder(raw);
            }
            if (current != null)
            {
                ContentLine l = Parse(current.ToString());
                if (l != null) yield return l;
            }
        }

        private static ContentLine Parse(string text)
        {
            // the value starts at the first colon outside a quoted parameter value
            bool quoted = false;
            int colon = -1;
            for (int i = 0; i < text.Length && colon < 0; i++)
            {
                if (text[i] == '"') quoted = !quoted;
                else if (text[i] == ':' && !quoted) colon = i;
            }
            if (colon < 0)
            {
                return null;
            }
            ContentLine line = new ContentLine { Value = text.Substring(colon + 1) };
            string[] head = text.Substring(0, colon).Split(';');
            line.Name = head[0].Trim().ToUpperInvariant();
            for (int i = 1; i < head.Length; i++)
            {
                int eq = head[i].IndexOf('=');
                if (eq > 0)
                {
                    // A parameter value that RFC 5545 allows as a comma-separated list is kept
                    // here as one string.
                    line.Parameters[head[i].Substring(0, eq)] = head[i].Substring(eq + 1).Trim('"');
                }
            }
            return line;
        }

        public static string UnescapeText(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 'n' || c == 'N' ? '\n' : c);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }
    }
}
