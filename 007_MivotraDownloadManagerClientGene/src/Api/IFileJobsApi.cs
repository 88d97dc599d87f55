#nullable enable

using Mivotra.DownloadManager.Client.Generated.Client;
using Mivotra.DownloadManager.Client.Generated.Logging;
using Mivotra.DownloadManager.Client.Generated.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Mivotra.DownloadManager.Client.Generated.Api
{
    /// <inheritdoc />
    public interface IFileJobsApi : IApi
    {
        /// <summary>
        /// Get file-download job status
        /// </summary>
        /// <remarks>
        /// Retrieve a single file transfer job by its unique identifier.   Returns job details including current status, timing, source URL, and destination path.   Allows to check download progress and completion status.
        /// </remarks>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="fileId">The unique identifier of the file-transfer job.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse&lt;FileJobDto&gt;</returns>
        Task<IGetFileJobApiResponse?> GetFileJobOrDefaultAsync(Guid fileId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Get file-download job status
        /// </summary>
        /// <remarks>
        /// Retrieve a single file transfer job by its unique identifier.   Returns job details including current status, timing, source URL, and destination path.   Allows to check download progress and completion status.
        /// </remarks>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="fileId">The unique identifier of the file-transfer job.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse&lt;FileJobDto&gt;</returns>
        Task<IGetFileJobApiResponse> GetFileJobAsync(Guid fileId, CancellationToken cancellationToken = default);

        /// <summary>
        /// List file-download jobs
        /// </summary>
        /// <remarks>
        /// Returns a time-ordered list of all file transfer jobs with optional filtering.   Useful for monitoring download progress, audit trails, and general job management.
        /// </remarks>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse&lt;FileJobListDto&gt;</returns>
        Task<IListFileJobsApiResponse?> ListFileJobsOrDefaultAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// List file-download jobs
        /// </summary>
        /// <remarks>
        /// Returns a time-ordered list of all file transfer jobs with optional filtering.   Useful for monitoring download progress, audit trails, and general job management.
        /// </remarks>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse&lt;FileJobListDto&gt;</returns>
        Task<IListFileJobsApiResponse> ListFileJobsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Retry a failed file-download job
        /// </summary>
        /// <remarks>
        /// Resets a job to &#x60;Pending&#x60; status, clears the failure reason and cancellation metadata,  and re-queues it for transfer.  Only jobs in the &#x60;Failed&#x60; state can be retried.
        /// </remarks>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="fileId">The unique identifier of the file-transfer job.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        Task<IRetryFileJobApiResponse?> RetryFileJobOrDefaultAsync(Guid fileId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retry a failed file-download job
        /// </summary>
        /// <remarks>
        /// Resets a job to &#x60;Pending&#x60; status, clears the failure reason and cancellation metadata,  and re-queues it for transfer.  Only jobs in the &#x60;Failed&#x60; state can be retried.
        /// </remarks>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="fileId">The unique identifier of the file-transfer job.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        Task<IRetryFileJobApiResponse> RetryFileJobAsync(Guid fileId, CancellationToken cancellationToken = default);

    }

    /// <summary>
    /// Events emitted by <see cref="FileJobsApi"/>
    /// </summary>
    public class FileJobsApiEvents
    {

        /// <inheritdoc cref="GetFileJobApiResponse"/>
        public event EventHandler<ApiResponseEventArgs>? OnGetFileJob;

        /// <inheritdoc cref="FileJobsApi.GetFileJobAsync"/>
        public event EventHandler<ExceptionEventArgs>? OnErrorGetFileJob;

        internal void ExecuteOnGetFileJob(FileJobsApi.GetFileJobApiResponse apiResponse)
        {
            OnGetFileJob?.Invoke(this, new ApiResponseEventArgs(apiResponse));
        }

        internal void ExecuteOnErrorGetFileJob(Exception exception)
        {
            OnErrorGetFileJob?.Invoke(this, new ExceptionEventArgs(exception));
        }

        /// <inheritdoc cref="ListFileJobsApiResponse"/>
        public event EventHandler<ApiResponseEventArgs>? OnListFileJobs;

        /// <inheritdoc cref="FileJobsApi.ListFileJobsAsync"/>
        public event EventHandler<ExceptionEventArgs>? OnErrorListFileJobs;

        internal void ExecuteOnListFileJobs(FileJobsApi.ListFileJobsApiResponse apiResponse)
        {
            OnListFileJobs?.Invoke(this, new ApiResponseEventArgs(apiResponse));
        }

        internal void ExecuteOnErrorListFileJobs(Exception exception)
        {
            OnErrorListFileJobs?.Invoke(this, new ExceptionEventArgs(exception));
        }

        /// <inheritdoc cref="RetryFileJobApiResponse"/>
        public event EventHandler<ApiResponseEventArgs>? OnRetryFileJob;

        /// <inheritdoc cref="FileJobsApi.RetryFileJobAsync"/>
        public event EventHandler<ExceptionEventArgs>? OnErrorRetryFileJob;

        internal void ExecuteOnRetryFileJob(FileJobsApi.RetryFileJobApiResponse apiResponse)
        {
            OnRetryFileJob?.Invoke(this, new ApiResponseEventArgs(apiResponse));
        }

        internal void ExecuteOnErrorRetryFileJob(Exception exception)
        {
            OnErrorRetryFileJob?.Invoke(this, new ExceptionEventArgs(exception));
        }
    }
}
