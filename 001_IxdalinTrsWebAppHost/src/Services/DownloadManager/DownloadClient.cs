/*
 * Creates a download client bound to the given file-job updater.
 */
using Ixdalin.Trs.WebApp.Host.Services.DownloadManager.Interfaces;

namespace Ixdalin.Trs.WebApp.Host.Services.DownloadManager;

internal delegate IDownloadClient DownloadClientFactory(IDownloadFileJobUpdater fileJobUpdater);
