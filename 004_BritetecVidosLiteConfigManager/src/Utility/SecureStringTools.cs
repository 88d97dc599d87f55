/*
 * Helpers for passwords held in
 * SecureString. Use hands the clear text to an action (or a function, returning its result) and
 * overwrites it afterwards; SecureString builds one from text (overwriting the text when asked). Both are the shared library's
 * SecureStringExtensions (part 006), which this class forwards to. Overwrite fills a clear-text
 * string in place with that library's overwrite pattern; IsOverwriten tells such a string.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Mivotra.Config.ConfigManager.Shared.Extensions;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class SecureStringTools
    {
        public static void Use(SecureString value, Action<string> action)
        {
            SecureStringExtensions.Use(value ?? new SecureString(), action);
        }

        /// <summary>Like Use, for a callback that gives a result (the result is returned).</summary>
        public static T Use<T>(SecureString value, Func<string, T> func)
        {
            T result = default(T);
            Use(value, x => { result = func(x); });
            return result;
        }

        /// <summary>Like Use, but the clear text is not overwritten afterwards (the action may keep it).</summary>
        public static void UseUnsafe(this SecureString value, Action<string> action)
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(value ?? new SecureString());
                action(Marshal.PtrToStringUni(ptr));
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        /// <summary>The clear text (for a header or a request that needs it as a string).</summary>
        public static string GetString(this SecureString value)
        {
            string text = string.Empty;
            UseUnsafe(value, x => text = x);
            return text;
        }

        public static SecureString SecureString(this string value, bool overwrite)
        {
            return SecureStringExtensions.SecureString(value ?? string.Empty, overwrite);
        }

        public static void Overwrite(string text)
        {
            if (!string.IsNullOrEmpty(text))
                SecureStringExtensions.SecureString(text, true).Dispose();
        }

        public static bool IsOverwriten(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            string probe = new string('\0', text.Length);
            Overwrite(probe);
            return string.Equals(probe, text, StringComparison.Ordinal);
        }

        /// <summary>Writes len characters of text as single bytes at index into arr.</summary>
        public static void FillASCIArray(string text, ref byte[] arr, int index, int len)
        {
            for (int i = 0; i < len && i < text.Length; i++)
                arr[index + i] = (byte)text[i];
        }

        public static void FillASCIArray(SecureString text, ref byte[] arr, int index, int len)
        {
            byte[] target = arr;
            Use(text, x => FillASCIArray(x, ref target, index, len));
        }

        /// <summary>True when both hold the same text (two nulls are equal).</summary>
        public static bool IsEqual(SecureString a, SecureString b)
        {
            if (a == null || b == null)
                return a == null && b == null;
            if (a.Length != b.Length)
                return false;
            bool equal = false;
            Use(a, x => Use(b, y => equal = string.Equals(x, y, StringComparison.Ordinal)));
            return equal;
        }
    }
}
