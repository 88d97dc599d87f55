/*
 * Fails a TaskCompletionSource with a formatted message. It throws only for a null source, leaves
 * an already completed task alone, and swallows any error while setting the exception.
 */
using System;
using System.Threading.Tasks;

namespace Mivotra.Config.ConfigManager.Shared.Extensions
{
  public static class TaskCompletionSourceExtensions
  {
    public static void RaiseException<T>(this TaskCompletionSource<T> taskCompletionSource, string errorDescription, params object[] args)
    {
      if (taskCompletionSource == null)
        throw new ArgumentNullException(nameof (taskCompletionSource));
      if (taskCompletionSource.Task.IsCompleted)
        return;
      Exception ex = new Exception(string.Format(errorDescription, args));
      try
      {
        taskCompletionSource.TrySetException(ex);
      }
      catch
      {
      }
    }
  }
}
