// Stand-in for the generated REST client of the cloud web-app update server (not in the tree): the members the web
// host's CloudWebAppUpdater (001) calls. GET {base}/{webAppName} lists the releases (JSON array),
// GET {base}/{webAppName}/download/{artifactFilename} returns the artifact (its SHA-256 in the ETag).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Mivotra.CloudUpdate.Generated.Client;
using Mivotra.CloudUpdate.Generated.Model;

namespace Mivotra.CloudUpdate.Generated.Model
{
    /// <summary>One published release of a web app.</summary>
    public class Release
    {
        public string OpenfaceVersion { get; set; }
        public string WebAppVersion { get; set; }
        public string ArtifactFilename { get; set; }
        public List<string> SupportedHosts { get; set; }

        public override string ToString() => $"{WebAppVersion} ({ArtifactFilename}, Openface {OpenfaceVersion})";
    }
}

namespace Mivotra.CloudUpdate.Generated.Api
{
    /// <summary>The answer to a release list request.</summary>
    public class ListReleasesResponse
    {
        private readonly List<Release> releases;

        public ListReleasesResponse(bool isOk, List<Release> releases)
        {
            IsOk = isOk;
            this.releases = releases;
        }

        public bool IsOk { get; }

        public bool TryOk(out List<Release> result)
        {
            result = IsOk ? releases : null;
            return IsOk;
        }
    }

    /// <summary>The answer to an artifact download; the content is read into a seekable stream.</summary>
    public class DownloadReleaseResponse
    {
        public bool IsOk { get; set; }
        public Stream RawStreamContent { get; set; }
        public HttpResponseHeaders Headers { get; set; }
        public Uri RequestUri { get; set; }
    }

    public interface IDefaultApi
    {
        Task<ListReleasesResponse> ListReleasesWebappnameGetAsync(string webAppName, string currentArtifactVersion = null, string host = null, string hostVersion = null, CancellationToken cancellationToken = default);

        Task<DownloadReleaseResponse> DownloadReleaseWebappnameDownloadArtifactFilenameGetAsync(string webAppName, string artifactFilename, CancellationToken cancellationToken = default);
    }

    public class DefaultApi : IDefaultApi
    {
        public const string HttpClientName = nameof(DefaultApi);

        private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };
        private readonly HttpClient httpClient;

        public DefaultApi(IHttpClientFactory httpClientFactory)
        {
            httpClient = httpClientFactory.CreateClient(HttpClientName);
        }

        private Uri MakeUri(string path, IDictionary<string, string> query = null)
        {
            var text = (httpClient.BaseAddress?.ToString() ?? string.Empty).TrimEnd('/') + "/" + path;
            var parameters = query?.Where(p => p.Value != null).Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)).ToList();
            if (parameters is { Count: > 0 })
            {
                text += "?" + string.Join("&", parameters);
            }
            return new Uri(text, UriKind.RelativeOrAbsolute);
        }

        public async Task<ListReleasesResponse> ListReleasesWebappnameGetAsync(string webAppName, string currentArtifactVersion = null, string host = null, string hostVersion = null, CancellationToken cancellationToken = default)
        {
            var uri = MakeUri(Uri.EscapeDataString(webAppName), new Dictionary<string, string>
            {
                ["current_artifact_version"] = currentArtifactVersion,
                ["host"] = host,
                ["host_version"] = hostVersion,
            });
            using var response = await httpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return new ListReleasesResponse(false, null);
            }
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return new ListReleasesResponse(true, JsonSerializer.Deserialize<List<Release>>(text, JsonOptions));
        }

        public async Task<DownloadReleaseResponse> DownloadReleaseWebappnameDownloadArtifactFilenameGetAsync(string webAppName, string artifactFilename, CancellationToken cancellationToken = default)
        {
            var uri = MakeUri(Uri.EscapeDataString(webAppName) + "/download/" + Uri.EscapeDataString(artifactFilename));
            var response = await httpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            var result = new DownloadReleaseResponse { IsOk = response.IsSuccessStatusCode, Headers = response.Headers, RequestUri = response.RequestMessage?.RequestUri ?? uri };
            if (result.IsOk)
            {
                var content = new MemoryStream();
                await response.Content.CopyToAsync(content).ConfigureAwait(false);
                content.Position = 0;
                result.RawStreamContent = content;
            }
            return result;
        }
    }
}

namespace Mivotra.CloudUpdate.Generated.Client
{
    /// <summary>Collects the HTTP client settings for the API.</summary>
    public class HostConfiguration
    {
        private readonly IServiceCollection services;

        public HostConfiguration(IServiceCollection services)
        {
            this.services = services;
        }

        public HostConfiguration AddApiHttpClients(Action<HttpClient> client = null, Action<IHttpClientBuilder> builder = null)
        {
            var httpClientBuilder = services.AddHttpClient(Api.DefaultApi.HttpClientName, c => client?.Invoke(c));
            builder?.Invoke(httpClientBuilder);
            return this;
        }
    }
}

namespace Mivotra.CloudUpdate.Generated.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>Registers the API and its HTTP client.</summary>
        public static IServiceCollection AddApi(this IServiceCollection services, Action<HostConfiguration> options)
        {
            var configuration = new HostConfiguration(services);
            options(configuration);
            services.AddHttpClient();
            services.AddTransient<Api.IDefaultApi, Api.DefaultApi>();
            return services;
        }
    }
}
