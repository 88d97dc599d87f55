// Stand-in for the generated abstract controller of the download-manager server API (not in the tree): verbs and routes
// under /api/v1 as the download-manager client (007) calls them; the web host (001 DownloadsApiController) overrides them.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Mivotra.DownloadManager.Server.Generated.Models;

namespace Mivotra.DownloadManager.Server.Generated.Controllers
{
    [ApiController]
    public abstract class DownloadsApiController : ControllerBase
    {
        [HttpPost]
        [Route("/api/v1/downloads")]
        public abstract Task<IActionResult> CreateDownloadJob([FromBody] CreateDownloadRequest createDownloadRequest);

        [HttpGet]
        [Route("/api/v1/downloads")]
        public abstract Task<IActionResult> ListDownloadJobs();

        [HttpGet]
        [Route("/api/v1/downloads/{downloadId}")]
        public abstract Task<IActionResult> GetDownloadJob([FromRoute(Name = "downloadId")] Guid downloadId);

        [HttpDelete]
        [Route("/api/v1/downloads/{downloadId}")]
        public abstract Task<IActionResult> CancelDownloadJob([FromRoute(Name = "downloadId")] Guid downloadId);

        [HttpGet]
        [Route("/api/v1/downloads/files")]
        public abstract Task<IActionResult> ListFileJobs();

        [HttpGet]
        [Route("/api/v1/downloads/files/{fileId}")]
        public abstract Task<IActionResult> GetFileJob([FromRoute(Name = "fileId")] Guid fileId);

        [HttpPost]
        [Route("/api/v1/downloads/files/{fileId}/retry")]
        public abstract Task<IActionResult> RetryFileJob([FromRoute(Name = "fileId")] Guid fileId);

        [HttpGet]
        [Route("/api/v1/downloads/state")]
        public abstract Task<IActionResult> GetDownloadState();

        [HttpGet]
        [Route("/api/v1/downloads/events")]
        public abstract Task<IActionResult> StreamDownloadEvents([FromHeader(Name = "Last-Event-ID")] string lastEventID);
    }
}
