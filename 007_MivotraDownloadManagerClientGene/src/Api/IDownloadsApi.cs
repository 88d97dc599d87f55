/*
 * The contract of DownloadsApi (create, list, read and cancel download jobs under /downloads), the
 * events it raises after each call, and the response interfaces of its operations.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mivotra.DownloadManager.Client.Generated.Client;
using Mivotra.DownloadManager.Client.Generated.Model;

namespace Mivotra.DownloadManager.Client.Generated.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IDownloadsApi : IApi
    {
        /// <summary>The events raised after each call</summary>
        DownloadsApiEvents Events { get; }

        /// <summary>Cancel an accepted download job (DELETE /downloads/{downloadId})</summary>
        Task<ICancelDownloadJobApiResponse> CancelDownloadJobAsync(Guid downloadId, CancellationToken cancellationToken = default);

        /// <summary>As CancelDownloadJobAsync, but null when the call fails</summary>
        Task<ICancelDownloadJobApiResponse> CancelDownloadJobOrDefaultAsync(Guid downloadId, CancellationToken cancellationToken = default);

        /// <summary>Create a new download job (POST /downloads)</summary>
        Task<ICreateDownloadJobApiResponse> CreateDownloadJobAsync(CreateDownloadRequest createDownloadRequest, CancellationToken cancellationToken = default);

        /// <summary>As CreateDownloadJobAsync, but null when the call fails</summary>
        Task<ICreateDownloadJobApiResponse> CreateDownloadJobOrDefaultAsync(CreateDownloadRequest createDownloadRequest, CancellationToken cancellationToken = default);

        /// <summary>Get a download job (GET /downloads/{downloadId})</summary>
        Task<IGetDownloadJobApiResponse> GetDownloadJobAsync(Guid downloadId, CancellationToken cancellationToken = default);

        /// <summary>As GetDownloadJobAsync, but null when the call fails</summary>
        Task<IGetDownloadJobApiResponse> GetDownloadJobOrDefaultAsync(Guid downloadId, CancellationToken cancellationToken = default);

        /// <summary>List all download jobs, keyed by download id (GET /downloads)</summary>
        Task<IListDownloadJobsApiResponse> ListDownloadJobsAsync(CancellationToken cancellationToken = default);

        /// <summary>As ListDownloadJobsAsync, but null when the call fails</summary>
        Task<IListDownloadJobsApiResponse> ListDownloadJobsOrDefaultAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Events emitted by <see cref="DownloadsApi"/>
    /// </summary>
    public class DownloadsApiEvents
    {
        /// <summary>Raised after a CancelDownloadJob response</summary>
        public event EventHandler<ApiResponseEventArgs> OnCancelDownloadJob;

        /// <summary>Raised when CancelDownloadJob throws</summary>
        public event EventHandler<ExceptionEventArgs> OnErrorCancelDownloadJob;

        internal void ExecuteOnCancelDownloadJob(DownloadsApi.CancelDownloadJobApiResponse apiResponse) => OnCancelDownloadJob?.Invoke(this, new ApiResponseEventArgs(apiResponse));

        internal void ExecuteOnErrorCancelDownloadJob(Exception exception) => OnErrorCancelDownloadJob?.Invoke(this, new ExceptionEventArgs(exception));

        /// <summary>Raised after a CreateDownloadJob response</summary>
        public event EventHandler<ApiResponseEventArgs> OnCreateDownloadJob;

        /// <summary>Raised when CreateDownloadJob throws</summary>
        public event EventHandler<ExceptionEventArgs> OnErrorCreateDownloadJob;

        internal void ExecuteOnCreateDownloadJob(DownloadsApi.CreateDownloadJobApiResponse apiResponse) => OnCreateDownloadJob?.Invoke(this, new ApiResponseEventArgs(apiResponse));

        internal void ExecuteOnErrorCreateDownloadJob(Exception exception) => OnErrorCreateDownloadJob?.Invoke(this, new ExceptionEventArgs(exception));

        /// <summary>Raised after a GetDownloadJob response</summary>
        public event EventHandler<ApiResponseEventArgs> OnGetDownloadJob;

        /// <summary>Raised when GetDownloadJob throws</summary>
        public event EventHandler<ExceptionEventArgs> OnErrorGetDownloadJob;

        internal void ExecuteOnGetDownloadJob(DownloadsApi.GetDownloadJobApiResponse apiResponse) => OnGetDownloadJob?.Invoke(this, new ApiResponseEventArgs(apiResponse));

        internal void ExecuteOnErrorGetDownloadJob(Exception exception) => OnErrorGetDownloadJob?.Invoke(this, new ExceptionEventArgs(exception));

        /// <summary>Raised after a ListDownloadJobs response</summary>
        public event EventHandler<ApiResponseEventArgs> OnListDownloadJobs;

        /// <summary>Raised when ListDownloadJobs throws</summary>
        public event EventHandler<ExceptionEventArgs> OnErrorListDownloadJobs;

        internal void ExecuteOnListDownloadJobs(DownloadsApi.ListDownloadJobsApiResponse apiResponse) => OnListDownloadJobs?.Invoke(this, new ApiResponseEventArgs(apiResponse));

        internal void ExecuteOnErrorListDownloadJobs(Exception exception) => OnErrorListDownloadJobs?.Invoke(this, new ExceptionEventArgs(exception));
    }

    /// <summary>The <see cref="IApiResponse"/> of CancelDownloadJob</summary>
    public interface ICancelDownloadJobApiResponse : IOk<CancelDownloadResponse>, INotFound<Problem>, IConflict<Problem>, IServiceUnavailable<Problem>
    {
    }

    /// <summary>The <see cref="IApiResponse"/> of CreateDownloadJob</summary>
    public interface ICreateDownloadJobApiResponse : IAccepted<CreateDownloadAccepted>, IBadRequest<Problem>, IForbidden<Problem>, IServiceUnavailable<Problem>
    {
    }

    /// <summary>The <see cref="IApiResponse"/> of GetDownloadJob</summary>
    public interface IGetDownloadJobApiResponse : IOk<DownloadJob>, IBadRequest<Problem>, INotFound<Problem>, IServiceUnavailable<Problem>
    {
    }

    /// <summary>The <see cref="IApiResponse"/> of ListDownloadJobs</summary>
    public interface IListDownloadJobsApiResponse : IOk<Dictionary<string, DownloadJob>>, IServiceUnavailable<Problem>
    {
    }

    /// <summary>The <see cref="IApiResponse"/> of GetFileJob</summary>
    public interface IGetFileJobApiResponse : IOk<FileJob>, IBadRequest<Problem>, INotFound<Problem>, IServiceUnavailable<Problem>
    {
    }

    /// <summary>The <see cref="IApiResponse"/> of ListFileJobs</summary>
    public interface IListFileJobsApiResponse : IOk<Dictionary<string, FileJob>>, IServiceUnavailable<Problem>
    {
    }

    /// <summary>The <see cref="IApiResponse"/> of RetryFileJob</summary>
    public interface IRetryFileJobApiResponse : IAccepted<RetryAcceptedResponse>, INotFound<Problem>, IConflict<Problem>, IServiceUnavailable<Problem>
    {
    }

    /// <summary>The <see cref="IApiResponse"/> of StreamDownloadEvents</summary>
    public interface IStreamDownloadEventsApiResponse : IOk<System.IO.Stream>, IServiceUnavailable<Problem>
    {
    }
}
