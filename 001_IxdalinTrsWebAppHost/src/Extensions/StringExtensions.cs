/*
 * Converts strings to SecureString and gives a callback brief access to the plaintext. UseAsync
 * copies the secure string to unmanaged memory, builds a managed string from that copy and runs
 * the callback. It then overwrites the managed string's characters with a repeating byte pattern
 * and zero-frees the unmanaged copy. Use wraps UseAsync for synchronous callers.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;

namespace Ixdalin.Trs.WebApp.Host.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Byte pattern repeated over the managed string's memory after the callback.
        /// </summary>
        private static readonly byte[] OverrideBytes = { 0xF, 0xE, 0xE, 0xD, 0xF, 0xA, 0xC, 0xE, 0xC, 0xA, 0xF, 0xE, 0xB, 0xE, 0xE, 0xF };

        public static SecureString ToSecureString(this string str)
        {
            if (str == null)
            {
                return null;
            }
            var secureString = new SecureString();
            foreach (var c in str)
            {
                secureString.AppendChar(c);
            }
            return secureString;
        }

        public static async Task UseAsync(this SecureString secureString, Func<string, Task> asyncAction)
        {
            // A null secure string or callback returns without running anything.
            if (secureString == null || asyncAction == null)
            {
                return;
            }
            var ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                var str = Marshal.PtrToStringUni(ptr);
                await asyncAction(str).ConfigureAwait(false);
                // Overwrite managed memory
                var handle = GCHandle.Alloc(str, GCHandleType.Pinned);
                try
                {
                    var addr = handle.AddrOfPinnedObject();
                    for (int i = 0; i < str?.Length * 2; i++)
                    {
                        Marshal.WriteByte(addr, i, OverrideBytes[i % OverrideBytes.Length]);
                    }
                }
                finally
                {
                    handle.Free();
                }
            }
            finally
            {
                // Runs in the finally block, so the unmanaged copy is zeroed and freed even when
                // the callback throws.
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        public static void Use(this SecureString secureString, Action<string> action)
        {
            if (secureString == null || action == null)
            {
                return;
            }
            // Blocks on UseAsync through GetResult, which rethrows any exception from action
            // directly rather than wrapped in an AggregateException.
            secureString.UseAsync(async (str) =>
            {
                action(str);
                await Task.CompletedTask;
            }).GetAwaiter().GetResult();
        }
    }
}
