// Part 007 (Mivotra.DownloadManager.Client.Generated) through IDownloadsApi against the stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Mivotra.DownloadManager.Client.Generated.Api;
using Mivotra.DownloadManager.Client.Generated.Model;
using Mivotra.PackageRepository.Client.Generated.Api;
using Xunit;

namespace RestClients.Tests
{
    /// <summary>
    /// The class shares one StandInFixture through IClassFixture, so both tests run against the
    /// same process, folders and three packages, and a job created by one test stays visible to the
    /// other.
    /// </summary>
    public class DownloadManagerClientTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture m_standIn;
        private readonly IDownloadsApi m_downloads;

        public DownloadManagerClientTests(StandInFixture standIn)
        {
            m_standIn = standIn;
            // The download client comes from the same provider as the package client, and the
            // fixture gives both the same base address, so job requests reach the same process
            // that serves package details.
            m_downloads = standIn.Services.GetRequiredService<IDownloadsApi>();
        }

        [Fact]
        public async Task CreatesListsAndPollsADownloadJobUntilItEnds()
        {
            // The file request is made from the package details, as the program's update service does.
            var package = (await m_standIn.Services.GetRequiredService<IPackageApi>().GetPackageAsync(StandInFixture.NewId)).Ok();
            // Id, URL and SHA-256 are copied from the package details. Guid.Parse throws unless
            // PackageId is a GUID string, which NewId is.
            var file = new DownloadFileRequest(Guid.Parse(package.PackageId), package.Artifact.Url, package.Artifact.Sha256, DownloadFileRequest.HashAlgorithmEnum.Sha256);

            // Creation answers with the accepted case rather than Ok, because the job keeps
            // running after the call returns. Only its DownloadId is used by the later steps.
            ICreateDownloadJobApiResponse created = await m_downloads.CreateDownloadJobAsync(new CreateDownloadRequest(new List<DownloadFileRequest> { file }));
            Assert.True(created.IsAccepted);
            Assert.True(created.TryAccepted(out CreateDownloadAccepted accepted));

            // The list is a dictionary keyed by the job id as a string, which is why the next
            // check compares against DownloadId.ToString().
            Assert.True((await m_downloads.ListDownloadJobsAsync()).TryOk(out Dictionary<string, DownloadJob> jobs));
            Assert.Contains(accepted.DownloadId.ToString(), jobs.Keys);

            DownloadJob job = null;
            // The first pass always runs because job starts as null. After that the loop polls at
            // most 100 times, 100 ms apart, while the status is PENDING or ACTIVE. If time runs
            // out, the COMPLETED check below fails on the last status read.
            for (int i = 0; i < 100 && (job == null || job.Status == DownloadStatus.PENDING || job.Status == DownloadStatus.ACTIVE); i++)
            {
                await Task.Delay(100);
                Assert.True((await m_downloads.GetDownloadJobAsync(accepted.DownloadId)).TryOk(out job));
            }

            Assert.Equal(DownloadStatus.COMPLETED, job.Status);
            Assert.Equal(100f, job.ProgressPercent);
            // File jobs are keyed by the package id string. For NewId the fixture writes a
            // 200000-byte artifact, and that size is what BytesDownloaded must equal.
            FileJob fileJob = job.FileJobs[package.PackageId];
            Assert.Equal(DownloadStatus.COMPLETED, fileJob.Status);
            Assert.Equal(package.Artifact.Size, fileJob.BytesDownloaded);
            // DestinationPath is relative to DownloadFolder. Comparing the bytes with the
            // fixture's source file proves the whole artifact was copied.
            Assert.Equal(File.ReadAllBytes(Path.Combine(m_standIn.PackageFolder, "cpp73_7.80.fw")), File.ReadAllBytes(Path.Combine(m_standIn.DownloadFolder, fileJob.DestinationPath)));
        }

        [Fact]
        public async Task AnUnknownJobSurfacesAsNotFoundWithItsProblem()
        {
            // A fresh random GUID matches no created job.
            IGetDownloadJobApiResponse response = await m_downloads.GetDownloadJobAsync(Guid.NewGuid());

            // The response is not Ok but carries the NotFound case, and its Problem body is read
            // back with the Title the server sets.
            Assert.False(response.TryOk(out _));
            Assert.True(response.IsNotFound);
            Assert.True(response.TryNotFound(out Problem problem));
            Assert.Equal("Download job not found", problem.Title);
        }
    }
}
