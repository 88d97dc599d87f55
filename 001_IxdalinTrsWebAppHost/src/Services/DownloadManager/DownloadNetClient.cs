/*
 * Downloads one file job over HTTP into <DownloadsRootPath>/<DestinationPath>. A part file left by
 * an earlier attempt is resumed with a range request when the server still has the same resource
 * (DownloadResumer), otherwise the download starts again. The finished part file must match the
 * expected hash before it becomes the result file. Progress and the final status go to the file
 * job through the updater.
 */
using System.IO.Abstractions;
using Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;
using Microsoft.Extensions.Options;
using Mivotra.DownloadManager.Server.Generated.Models;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager;

internal sealed class DownloadNetClient : IDownloadClient
{
    private const int BufferSize = 81920;

    private readonly IOptions<HostOptions> options;
    private readonly ILogger<DownloadNetClient> logger;
    private readonly IFileSystem fileSystem;
    private readonly IHttpClientFactory httpClientFactory;
    private readonly IDownloadFileJobUpdater fileJobUpdater;
    private readonly IDownloadResumer resumer;
    private readonly DownloadSessionHelperFactory sessionHelperFactory;

    public DownloadNetClient(IOptions<HostOptions> options, ILogger<DownloadNetClient> logger, IFileSystem fileSystem, IHttpClientFactory httpClientFactory,
        IDownloadFileJobUpdater fileJobUpdater, IDownloadResumer resumer, DownloadSessionHelperFactory sessionHelperFactory)
    {
        this.options = options;
        this.logger = logger;
        this.fileSystem = fileSystem;
        this.httpClientFactory = httpClientFactory;
        this.fileJobUpdater = fileJobUpdater;
        this.resumer = resumer;
        this.sessionHelperFactory = sessionHelperFactory;
    }

    public async Task DownloadAsync(Guid downloadId, FileJob fj, CancellationToken cancellationToken)
    {
        var filePath = fileSystem.Path.Combine(options.Value.DownloadsRootPath, fj.DestinationPath);
        var hashAlg = fj.HashAlgorithm == FileJob.HashAlgorithmEnum.Md5 ? HashAlg.MD5 : HashAlg.SHA256;
        var session = sessionHelperFactory(filePath, hashAlg, fj.Hash);
        try
        {
            if (await session.IsDownloadedAndValid(cancellationToken).ConfigureAwait(false))
            {
                var size = session.FileSize;
                await Update(downloadId, fj, f => { f.Status = DownloadStatus.Finished; f.BytesDownloaded = size; f.TotalBytes = size; }).ConfigureAwait(false);
                return;
            }

            if (!await TransferAsync(downloadId, fj, session, resume: true, cancellationToken).ConfigureAwait(false))
            {
                session.ClearTemporaryData();
                await TransferAsync(downloadId, fj, session, resume: false, cancellationToken).ConfigureAwait(false);
            }

            if (await session.IsPartDownloadedAndValid(cancellationToken).ConfigureAwait(false) && session.TryMovePartFileToResult())
            {
                await Update(downloadId, fj, f => f.Status = DownloadStatus.Finished).ConfigureAwait(false);
            }
            else
            {
                session.ClearTemporaryData();
                await Update(downloadId, fj, f => { f.Status = DownloadStatus.Error; f.LastError = "The downloaded file does not match its hash."; }).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            await Update(downloadId, fj, f => f.Status = DownloadStatus.Canceled).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Download of file {FileId} from {SourceUrl} failed", fj.FileId, fj.SourceUrl);
            await Update(downloadId, fj, f => { f.Status = DownloadStatus.Error; f.LastError = ex.Message; }).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Writes the response into the part file; false when a resumed download must start again.
    /// </summary>
    private async Task<bool> TransferAsync(Guid downloadId, FileJob fj, IDownloadSessionHelper session, bool resume, CancellationToken cancellationToken)
    {
        var metadata = resume ? await session.GetMetaDataAsync(cancellationToken).ConfigureAwait(false) : null;
        long bytesDownloaded = resume ? session.PartFileSize : 0;

        using var request = new HttpRequestMessage(HttpMethod.Get, fj.SourceUrl);
        resumer.PrepareResumeRequestHeaders(request.Headers, bytesDownloaded, metadata?.ETag, metadata?.LastModified);

        var httpClient = httpClientFactory.CreateClient(nameof(DownloadNetClient));
        using var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);

        var resumption = resumer.CheckResumptionResponse(response.StatusCode, response.Headers, response.Content.Headers, bytesDownloaded, metadata?.ETag, metadata?.LastModified);
        if (bytesDownloaded > 0 && resumption != ResumptionState.Resume)
        {
            return false;
        }

        response.EnsureSuccessStatusCode();

        var totalBytes = bytesDownloaded + (response.Content.Headers.ContentLength ?? 0);
        await session.StoreMetadataAsync(response.Headers.ETag?.Tag, response.Content.Headers.LastModified?.ToString("R"), cancellationToken).ConfigureAwait(false);
        await Update(downloadId, fj, f => { f.Status = DownloadStatus.Downloading; f.BytesDownloaded = bytesDownloaded; f.TotalBytes = totalBytes; }).ConfigureAwait(false);

        using (var source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
        using (var target = session.GetPartFileStream())
        {
            var buffer = new byte[BufferSize];
            int read;
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await target.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
                bytesDownloaded += read;
                var progress = bytesDownloaded;
                await fileJobUpdater.UpdateFileJob(downloadId, fj.FileId, f => f.BytesDownloaded = progress, storeState: false).ConfigureAwait(false);
            }
        }

        return true;
    }

    private Task Update(Guid downloadId, FileJob fj, Action<FileJob> update)
        => fileJobUpdater.UpdateFileJob(downloadId, fj.FileId, update);
}
