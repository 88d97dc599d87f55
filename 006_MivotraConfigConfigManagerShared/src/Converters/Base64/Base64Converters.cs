/*
 * Decodes Base64 text to bytes, first stripping a dash-delimited header and footer when the text
 * begins with "--"; whitespace left before the footer is ignored by Convert.
 */
namespace Mivotra.Config.ConfigManager.Shared.Converters.Base64
{
    using System;

    public static class Base64Converters
    {
        public static byte[] FromBase64(string text)
        {
            if(text.StartsWith("--"))
            {
                int start = text.IndexOf('\n');
                while(start < text.Length && Char.IsWhiteSpace(text[start]))
                {
                    start++;
                }
                // The body ends just before the next dash; with no dash, IndexOf gives -1, end
                // becomes -2 and null is returned.
                int end = text.IndexOf('-', start) - 1;
                if(end < 0)
                {
                    return null;
                }
                else
                {
                    text = text.Substring(start, (end - start) + 1);
                }
            }
            return Convert.FromBase64String(text);
        }
    }
}
