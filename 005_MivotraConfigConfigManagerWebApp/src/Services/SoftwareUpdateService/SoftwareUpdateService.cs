/*
 * Serves software update requests by handing job storage and progress tracking to a shared
 * SoftwareUpdateServiceJobs instance. Starting an update creates a job under a fresh id. Lookups
 * and listings read job state synchronously and return it as already-completed tasks. Progress
 * streaming yields the current response, then relays what arrives on a per-caller channel until
 * that channel completes or the caller cancels.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Mivotra.SoftwareUpdate.Server.Generated.Models;
using Microsoft.Extensions.Logging;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Services.SoftwareUpdateService
{
    internal class SoftwareUpdateService : ISoftwareUpdateService
    {
        private readonly SoftwareUpdateServiceJobs m_jobs;
        private readonly ILogger m_logger;

        public SoftwareUpdateService(ILoggerProvider loggerProvider, SoftwareUpdateServiceJobs softwareUpdateServiceJobs)
        {
            m_jobs = softwareUpdateServiceJobs ?? throw new ArgumentNullException(nameof(softwareUpdateServiceJobs));
            // The logger category is the class's full type name; a null provider makes the
            // null-conditional yield null, which then throws.
            m_logger = loggerProvider?.CreateLogger(typeof(SoftwareUpdateService).FullName)
                       ?? throw new ArgumentNullException(nameof(loggerProvider));
        }

        public Task<Capabilities> GetCapabilitiesAsync(CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<Capabilities>();
            tcs.SetResult(
                new Capabilities
                {
                    Scheduling = false
                });
            return tcs.Task;
        }

        public Task<UpdateResponse> GetUpdateAsync(string updateId, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<UpdateResponse>();
            // An unknown id is not an error: the caller gets a response with only UpdateId set.
            tcs.SetResult(
                m_jobs.TryGetJob(updateId, out var job)
                    ? job.Response
                    : new UpdateResponse { UpdateId = updateId });
            return tcs.Task;
        }

        public async IAsyncEnumerable<UpdateResponse> GetUpdateProgressAsync(
            string updateId,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            if (!m_jobs.TryGetJob(updateId, out var job))
            {
                // An unknown id produces an empty stream.
                yield break;
            }

            // The current state is sent first, so a caller sees something even if no further
            // progress is ever published.
            yield return job.Response;

            Channel<UpdateResponse> subscription = job.Subscribe();
            try
            {
                ChannelReader<UpdateResponse> progress = subscription.Reader;
                while (await progress.WaitToReadAsync(cancellationToken))
                {
                    // Drains everything already buffered before awaiting again.
                    while (progress.TryRead(out UpdateResponse response))
                    {
                        yield return response;
                    }
                }
            }
            finally
            {
                // Runs when the consumer stops enumerating, cancels, or the channel completes, so
                // the job never keeps a dead subscriber.
                job.Unsubscribe(subscription);
            }
        }

        public Task<IReadOnlyList<UpdateResponse>> GetUpdatesAsync(CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<IReadOnlyList<UpdateResponse>>();
            tcs.SetResult(m_jobs.GetAllSnapshots());
            return tcs.Task;
        }

        public async Task<StartUpdateJob202Response> StartUpdateAsync(
            UpdateRequest updateRequest,
            CancellationToken cancellationToken)
        {
            // The "N" format gives 32 hex digits with no hyphens.
            string updateId = Guid.NewGuid().ToString("N");
            await m_jobs.CreateJob(updateId, updateRequest, cancellationToken);

            return new StartUpdateJob202Response { UpdateId = updateId };
        }
    }
}
