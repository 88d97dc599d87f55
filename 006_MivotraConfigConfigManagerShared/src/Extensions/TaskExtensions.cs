/*
 * Adds a timeout to a task by racing it against a cancellable delay.
 */
using System;
using System.Threading.Tasks;

namespace Mivotra.Config.ConfigManager.Shared.Extensions
{
  public static class TaskExtensions
  {
    public static async Task<T> TimeoutAfter<T>(this Task<T> task, uint seconds, System.Threading.CancellationTokenSource cancellationTokenSource = null)
    {
      TimeSpan timeout = TimeSpan.FromSeconds(seconds);
      System.Threading.CancellationTokenSource cancellationSource = cancellationTokenSource ?? new System.Threading.CancellationTokenSource();
      Task delayTask = Task.Delay(timeout, cancellationSource.Token);
      // If the delay wins, a TimeoutException is thrown while the task keeps running. Otherwise
      // the delay's token, possibly the caller's, is cancelled and the task's result or exception
      // is returned.
      if (await Task.WhenAny(task, delayTask) == delayTask)
      {
        throw new TimeoutException("The operation timed out.");
      }
      cancellationSource.Cancel();
      return await task;
    }
  }
}
