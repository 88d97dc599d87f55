/*
 * Keeps plaintext copies of secrets short-lived: once used, a managed string is pinned and its
 * UTF-16 bytes are overwritten in place with a repeating 16-byte pattern.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Mivotra.Config.ConfigManager.Shared.Extensions
{
  public static class SecureStringExtensions
  {
    /// <summary>
    /// The fill pattern is cycled over the overwritten bytes, with the index modulo its length
    /// picking each byte.
    /// </summary>
    private static readonly byte[] DEAD = new byte[16]
    {
      15,
      14,
      14,
      13,
      15,
      10,
      12,
      14,
      12,
      10,
      15,
      14,
      11,
      14,
      14,
      15
    };
    private static readonly int DEAD_LENGTH = SecureStringExtensions.DEAD.Length;

    /// <summary>
    /// Decrypts into an unmanaged Unicode buffer and copies that into a managed string for action.
    /// The managed copy is then overwritten and the unmanaged buffer zero-freed, so action must not
    /// keep the string.
    /// </summary>
    public static void Use(this SecureString value, Action<string> action)
    {
      IntPtr ptr = IntPtr.Zero;
      try
      {
        ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
        string stringUni = Marshal.PtrToStringUni(ptr);
        action(stringUni);
        GCHandle gcHandle = GCHandle.Alloc(stringUni, GCHandleType.Pinned);
        try
        {
          IntPtr addrOfPinnedObject = gcHandle.AddrOfPinnedObject();
          // Length * 2 because each char is two bytes; pinning stops the GC from moving the string
          // during the writes.
          for (int index = 0; index < stringUni.Length * 2; ++index)
            Marshal.WriteByte(addrOfPinnedObject, index, SecureStringExtensions.DEAD[index % SecureStringExtensions.DEAD_LENGTH]);
        }
        finally
        {
          gcHandle.Free();
        }
      }
      finally
      {
        Marshal.ZeroFreeGlobalAllocUnicode(ptr);
      }
    }

    public static SecureString SecureString(string value, bool overwrite = false)
    {
      unsafe
      {
        SecureString secureString = null;
        GCHandle gcHandle = GCHandle.Alloc(value, GCHandleType.Pinned);
        try
        {
          IntPtr addrOfPinnedObject = gcHandle.AddrOfPinnedObject();
          char* chars = (char*) addrOfPinnedObject.ToPointer();
          secureString = new SecureString(chars, value.Length);
          // Without overwrite, the caller's string is left intact. With it, the source string
          // itself is scrambled after copying: "abc" has its six bytes replaced by the first six
          // pattern bytes.
          if (!overwrite)
            return secureString;
          for (int index = 0; index < value.Length * 2; ++index)
            Marshal.WriteByte(addrOfPinnedObject, index, SecureStringExtensions.DEAD[index % SecureStringExtensions.DEAD_LENGTH]);
        }
        finally
        {
          gcHandle.Free();
        }
        return secureString;
      }
    }
  }
}
