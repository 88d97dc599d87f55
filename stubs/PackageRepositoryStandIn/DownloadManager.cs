// Stand-in for the remote download manager: a download job fetches each of its files from the file's source URL
// into the download folder (as <fileId>_<name>), checks the file's SHA-1/SHA-256 and reports bytes, progress and
// status (PENDING, ACTIVE, COMPLETED, CANCELLED, FAILED) on the routes of the download-manager client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace PackageRepositoryStandIn
{
    internal sealed class DownloadManager
    {
        private sealed class FileState
        {
            internal Guid FileId;
            internal string SourceUrl, Hash, HashAlgorithm, DestinationPath, LastError;
            internal string Status = "PENDING";
            internal long BytesDownloaded, TotalBytes;
        }

        private sealed class Job
        {
            internal Guid Id;
            internal List<FileState> Files;
            internal DateTimeOffset CreatedAt, UpdatedAt;
            internal CancellationTokenSource Cancel = new CancellationTokenSource();
        }

        private static readonly HttpClient s_http = new HttpClient();
        private readonly object m_lock = new object();
        private readonly Dictionary<Guid, Job> m_jobs = new Dictionary<Guid, Job>();
        private readonly string m_folder;

        internal DownloadManager(string folder)
        {
            m_folder = folder;
        }

        internal Reply Handle(string method, string[] path, string body)
        {
            lock (m_lock)
            {
                if (path.Length == 3 && method == "POST") return Create(body);
                if (path.Length == 3 && method == "GET")
                    return Reply.Ok(200, m_jobs.Values.ToDictionary(j => j.Id.ToString(), JobJson));
                if (path.Length >= 4 && path[3] == "files")
                {
                    if (path.Length == 4 && method == "GET")
                        return Reply.Ok(200, m_jobs.Values.SelectMany(j => j.Files).ToDictionary(f => f.FileId.ToString(), FileJson));
                    Job job = FindFile(Guid.Parse(path[4]), out FileState file);
                    if (file == null) return Reply.Problem(404, "File job not found", $"File job '{path[4]}' not found.");
                    if (path.Length == 5 && method == "GET") return Reply.Ok(200, FileJson(file));
                    if (path.Length == 6 && path[5] == "retry" && method == "POST") return Retry(job, file);
                }
                else if (path.Length == 4)
                {
                    if (!Guid.TryParse(path[3], out Guid id))
                        return Reply.Problem(400, "Bad request", $"'{path[3]}' is not a download id.");
                    if (!m_jobs.TryGetValue(id, out Job job))
                        return Reply.Problem(404, "Download job not found", $"Download job '{id}' not found.");
                    if (method == "GET") return Reply.Ok(200, JobJson(job));
                    if (method == "DELETE") return CancelJob(job);
                }
                return Reply.Problem(405, "Method not allowed", method + " is not served here.");
            }
        }

        private Reply Create(string body)
        {
            var files = new List<FileState>();
            using (JsonDocument document = JsonDocument.Parse(body ?? ""))
                foreach (JsonElement file in document.RootElement.GetProperty("files").EnumerateArray())
                {
                    string url = file.GetProperty("sourceUrl").GetString();
                    string algorithm = file.GetProperty("hashAlgorithm").GetString();
                    if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                        return Reply.Problem(400, "Bad request", $"'{url}' is not an absolute URL.");
                    if (algorithm != "sha1" && algorithm != "sha256")
                        return Reply.Problem(400, "Bad request", $"Hash algorithm '{algorithm}' is not supported.");
                    Guid fileId = file.GetProperty("fileId").GetGuid();
                    files.Add(new FileState
                    {
                        FileId = fileId, SourceUrl = url, HashAlgorithm = algorithm, Hash = file.GetProperty("hash").GetString(),
                        DestinationPath = fileId + "_" + Path.GetFileName(uri.LocalPath),
                    });
                }
            if (files.Count == 0)
                return Reply.Problem(400, "Bad request", "A download job needs at least one file.");

            var job = new Job { Id = Guid.NewGuid(), Files = files, CreatedAt = DateTimeOffset.UtcNow, UpdatedAt = DateTimeOffset.UtcNow };
            m_jobs[job.Id] = job;
            Task.Run(async () =>
            {
                foreach (FileState file in files)
                    await DownloadAsync(job, file).ConfigureAwait(false);
            });
            return Reply.Ok(202, new Dictionary<string, object> { ["downloadId"] = job.Id, ["status"] = Status(job) });
        }

        private async Task DownloadAsync(Job job, FileState file)
        {
            CancellationToken token = job.Cancel.Token;
            lock (m_lock)
            {
                if (file.Status != "PENDING") return;
                file.Status = "ACTIVE";
                file.BytesDownloaded = 0;
                job.UpdatedAt = DateTimeOffset.UtcNow;
            }
            string destination = Path.Combine(m_folder, file.DestinationPath);
            string error = null;
            try
            {
                Directory.CreateDirectory(m_folder);
                using (HttpResponseMessage response = await s_http.GetAsync(file.SourceUrl, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                        throw new IOException($"{file.SourceUrl} answered {(int)response.StatusCode} {response.ReasonPhrase}.");
                    lock (m_lock) file.TotalBytes = response.Content.Headers.ContentLength ?? 0;
                    using (Stream source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (FileStream target = File.Create(destination))
                    {
                        var buffer = new byte[81920];
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, read, token).ConfigureAwait(false);
                            lock (m_lock) file.BytesDownloaded += read;
                        }
                    }
                }
                using (HashAlgorithm hasher = file.HashAlgorithm == "sha1" ? (HashAlgorithm)SHA1.Create() : SHA256.Create())
                using (FileStream stream = File.OpenRead(destination))
                {
                    string actual = PackageStore.Hex(hasher.ComputeHash(stream));
                    if (!string.Equals(actual, file.Hash, StringComparison.OrdinalIgnoreCase))
                        error = $"The {file.HashAlgorithm} of the file is {actual}, expected {file.Hash}.";
                }
            }
            catch (OperationCanceledException)
            {
                error = "cancelled";
            }
            catch (Exception e) when (e is IOException || e is HttpRequestException || e is UnauthorizedAccessException)
            {
                error = e.Message;
            }
            if (error != null && File.Exists(destination)) File.Delete(destination);
            lock (m_lock)
            {
                file.Status = error == null ? "COMPLETED" : token.IsCancellationRequested ? "CANCELLED" : "FAILED";
                file.LastError = token.IsCancellationRequested ? null : error;
                if (error == null) file.TotalBytes = file.BytesDownloaded;
                job.UpdatedAt = DateTimeOffset.UtcNow;
            }
        }

        private Reply CancelJob(Job job)
        {
            if (!job.Files.Any(f => f.Status == "PENDING" || f.Status == "ACTIVE"))
                return Reply.Problem(409, "Cannot cancel job", $"Cannot cancel job with status={Status(job)}.");
            job.Cancel.Cancel();
            foreach (FileState file in job.Files.Where(f => f.Status == "PENDING"))
                file.Status = "CANCELLED";
            job.UpdatedAt = DateTimeOffset.UtcNow;
            return Reply.Ok(200, new Dictionary<string, object> { ["downloadId"] = job.Id, ["accepted"] = true });
        }

        private Reply Retry(Job job, FileState file)
        {
            if (file.Status != "FAILED" && file.Status != "CANCELLED")
                return Reply.Problem(409, "File job cannot be retried", $"File job '{file.FileId}' cannot be retried (status={file.Status}).");
            if (job.Cancel.IsCancellationRequested) job.Cancel = new CancellationTokenSource();
            file.Status = "PENDING";
            file.LastError = null;
            Task.Run(() => DownloadAsync(job, file));
            return Reply.Ok(202, new Dictionary<string, object> { ["fileId"] = file.FileId, ["action"] = "RETRY", ["accepted"] = true });
        }

        private Job FindFile(Guid fileId, out FileState file)
        {
            foreach (Job job in m_jobs.Values)
                if ((file = job.Files.FirstOrDefault(f => f.FileId == fileId)) != null)
                    return job;
            file = null;
            return null;
        }

        private static string Status(Job job)
        {
            List<string> states = job.Files.Select(f => f.Status).ToList();
            if (states.Contains("ACTIVE") || (states.Contains("PENDING") && states.Any(s => s != "PENDING"))) return "ACTIVE";
            if (states.Contains("PENDING")) return "PENDING";
            if (states.Contains("FAILED")) return "FAILED";
            if (states.Contains("CANCELLED")) return "CANCELLED";
            return "COMPLETED";
        }

        private static object JobJson(Job job) => new Dictionary<string, object>
        {
            ["downloadId"] = job.Id,
            ["status"] = Status(job),
            ["progressPercent"] = job.Files.Average(f => f.Status == "COMPLETED" ? 1.0 : f.TotalBytes > 0 ? (double)f.BytesDownloaded / f.TotalBytes : 0.0) * 100,
            ["fileJobs"] = job.Files.ToDictionary(f => f.FileId.ToString(), FileJson),
            ["createdAt"] = job.CreatedAt.ToString("o"),
            ["updatedAt"] = job.UpdatedAt.ToString("o"),
        };

        private static object FileJson(FileState file)
        {
            var json = new Dictionary<string, object>
            {
                ["fileId"] = file.FileId, ["status"] = file.Status, ["bytesDownloaded"] = file.BytesDownloaded, ["totalBytes"] = file.TotalBytes,
                ["sourceUrl"] = file.SourceUrl, ["destinationPath"] = file.DestinationPath,
                ["canRetry"] = file.Status == "FAILED" || file.Status == "CANCELLED", ["hash"] = file.Hash, ["hashAlgorithm"] = file.HashAlgorithm,
            };
            if (file.LastError != null) json["lastError"] = file.LastError;
            return json;
        }
    }
}
