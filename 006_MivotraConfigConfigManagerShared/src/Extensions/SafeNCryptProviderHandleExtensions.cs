/*
 * Enumerates key names and algorithm names from an NCrypt provider handle, copying each native
 * string into a managed list and freeing the buffers NCrypt returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Mivotra.Config.ConfigManager.Shared.NativeInterop;

namespace Mivotra.Config.ConfigManager.Shared.Extensions
{
  public static class SafeNCryptProviderHandleExtensions
  {
    public static IEnumerable<string> GetKeys(this SafeNCryptProviderHandle prov, string context = null)
    {
      List<string> keys = new List<string>();
      IntPtr state = IntPtr.Zero;
      while (true)
      {
        IntPtr key;
        // Each successful call returns a buffer whose first pointer is the key name; any non-zero
        // status, including running out of keys, ends the loop.
        if (NCrypt.NCryptEnumKeys(prov, context, out key, ref state, 0) == 0)
        {
          // This will hold the name of the key.
          string keyName = Marshal.PtrToStringUni(Marshal.ReadIntPtr(key, 0));
          keys.Add(keyName); // Add to our collection

          // Free the memory used to return data!
          NCrypt.NCryptFreeBuffer(key);
        }
        else
          break;
      }
      // NCrypt carries the enumeration state across calls, so it is freed once, after the loop.
      if (state != IntPtr.Zero)
      {
        NCrypt.NCryptFreeBuffer(state);
      }
      return keys;
    }

    public static IEnumerable<string> GetSupportedAlgorithms(this SafeNCryptProviderHandle handle, int operation = 16)
    {
      List<string> availableEncryptionAlgorithms = new List<string>();
      NCrypt.NCryptEnumAlgorithms(handle, operation, out int algorithmCount, out IntPtr algorithmPointer, 0);

      // Each algorithm entry takes two pointers plus eight bytes, with the name pointer first. On
      // 64-bit that is 24 bytes, so entry 2 starts at offset 48.
      int ncryptAlgorithmSize = (Marshal.SizeOf(typeof(IntPtr)) * 2) + 8;
      for (int index = 0; index < algorithmCount; index++)
      {
        IntPtr ptrAlgName = Marshal.ReadIntPtr(algorithmPointer + (ncryptAlgorithmSize * index));
        try
        {
          availableEncryptionAlgorithms.Add(Marshal.PtrToStringUni(ptrAlgName));
        }
        catch (Exception)
        {
        }
      }
      NCrypt.NCryptFreeBuffer(algorithmPointer);
      return availableEncryptionAlgorithms;
    }
  }
}
