/*
 * Splits text into lines on newline characters, trims each line, and collects only lines starting
 * with "gen4comp" into a subcomponent collection. Null or empty input gives null rather than an
 * empty collection.
 */
using System;
using Britetec.VidosLite.ConfigManager.Collections;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfigJS
    {
        public static BiComSubcomponentCollection Parse(string source)
        {
            if (source == null || source.Length == 0)
            {
                return null;
            }

            BiComSubcomponentCollection arr = new BiComSubcomponentCollection();

            int first = 0;
            int next = 0;
            next = source.IndexOf("\n", first);
            while (first < source.Length)
            {
                if (next < 0)
                {
                    next = source.Length;
                }
                string line = source.Substring(first, next - first);
                line = line.Trim();
                if (line.StartsWith("gen4comp"))
                {
                    arr.AddBiComSubcomponent(line);
                }
                // This steps past the newline. When that reaches the end of the text the loop
                // stops, so a trailing newline adds no empty last line.
                first = next + 1;
                next = first < source.Length ? source.IndexOf("\n", first) : -1;
            }


            return arr;
        }
    }
}
