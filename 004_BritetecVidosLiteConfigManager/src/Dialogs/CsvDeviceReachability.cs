/*
 * Filters an imported device list down to the hosts that answer a ping, probing up to 32 hosts at
 * a time. FilterAsync starts one worker per slot, up to that limit. The workers share an index
 * counter and claim the next device with Interlocked.Increment, and each writes only its own entry
 * of a bool array, so no locking is needed. The result is built in input order after every worker
 * has finished. IsReachableAsync cleans up the host and turns bad names and ping errors into
 * false, and SendPingAsync is the default probe unless a sendPing delegate is passed in.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	/// <summary>
	/// Concurrent pre-filter for CSV device import that drops entries whose host
	/// does not answer an ICMP echo.
	/// </summary>
	internal static class CsvDeviceReachability
	{
		internal const int MaxConcurrency = 32;
		internal const int PingTimeout = 1000;

		/// <summary>
		/// Returns the devices that answer an ICMP echo, in input order. When
		/// <paramref name="onlineOnly"/> is false, every device is returned untouched
		/// and no probes are sent. Cancellation before completion throws and yields
		/// nothing — a partially-filtered list would look like deliberately thinned
		/// data instead of an honest "not checked".
		/// </summary>
		internal static async Task<List<CsvDevice>> FilterAsync(
			List<CsvDevice> devices,
			bool onlineOnly,
			CancellationToken cancellationToken,
			System.Func<string, int, Task<IPStatus>> sendPing = null)
		{
			cancellationToken.ThrowIfCancellationRequested();

			if (!onlineOnly)
			{
				// A new list is returned, so the caller can change it without touching the input
				// list.
				return new List<CsvDevice>(devices);
			}

			sendPing = sendPing ?? SendPingAsync;

			var reachable = new bool[devices.Count];
			// Starts at -1 so that the first Increment hands out index 0.
			int nextIndex = -1;
			// For example, 5 devices give 5 workers and 100 devices give 32, while 0 devices give
			// no workers, so WhenAll finishes at once and the result is empty.
			int workerCount = System.Math.Min(MaxConcurrency, devices.Count);
			var workers = new Task[workerCount];

			async Task RunWorkerAsync()
			{
				while (true)
				{
					cancellationToken.ThrowIfCancellationRequested();
					// Each index is handed out exactly once across all workers, and an index past
					// the end makes that worker stop.
					int index = Interlocked.Increment(ref nextIndex);
					if (index >= devices.Count)
					{
						return;
					}

					reachable[index] = await IsReachableAsync(devices[index].URL.Host, sendPing).ConfigureAwait(false);

					// Force ThrowIfCancellationRequested even when the ping
					// just succeeded: a late cancellation must not let
					// FilterAsync hand back a partially-filled list.
					cancellationToken.ThrowIfCancellationRequested();
				}
			}

			for (int w = 0; w < workerCount; w++)
			{
				workers[w] = RunWorkerAsync();
			}

			// If any worker throws, including on cancellation, WhenAll faults and the exception
			// comes out of FilterAsync, so no list is returned.
			await Task.WhenAll(workers).ConfigureAwait(false);

			// Re-check once all workers are done so a cancelled import never
			// works on an incomplete list.
			cancellationToken.ThrowIfCancellationRequested();

			// Walking the flags by index keeps the devices in the order they came in, whichever
			// probe finished first.
			var result = new List<CsvDevice>();
			for (int i = 0; i < devices.Count; i++)
			{
				if (reachable[i])
				{
					result.Add(devices[i]);
				}
			}

			return result;
		}

		internal static async Task<bool> IsReachableAsync(string host, System.Func<string, int, Task<IPStatus>> sendPing)
		{
			// A null, empty or blank host counts as unreachable and is never pinged.
			if (string.IsNullOrWhiteSpace(host))
			{
				return false;
			}

			// Uri.Host keeps the brackets around an IPv6 literal; Ping wants it bare.
			if (host.StartsWith("[", System.StringComparison.Ordinal) && host.EndsWith("]", System.StringComparison.Ordinal))
			{
				// For example, "[::1]" becomes "::1".
				host = host.Substring(1, host.Length - 2);
			}

			// Skip the ping stage for anything that isn't a literal IP or a valid hostname
			// — typos, underscores and the like can't be resolved by DNS in the first place.
			if (Uri.CheckHostName(host) == UriHostNameType.Unknown)
			{
				return false;
			}

			try
			{
				var status = await sendPing(host, PingTimeout).ConfigureAwait(false);
				// Any status other than Success, such as TimedOut, drops the device.
				return status == IPStatus.Success;
			}
			catch (PingException)
			{
				return false;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		private static async Task<IPStatus> SendPingAsync(string host, int timeout)
		{
			// A new Ping is created for each probe and disposed after its reply, so concurrent
			// workers never share one instance.
			using (var ping = new Ping())
			{
				try
				{
					var reply = await ping.SendPingAsync(host, timeout).ConfigureAwait(false);
					return reply.Status;
				}
				catch (System.ArgumentException)
				{
					// Reported as IPStatus.BadDestination instead of an exception.
					return IPStatus.BadDestination;
				}
			}
		}
	}
}
