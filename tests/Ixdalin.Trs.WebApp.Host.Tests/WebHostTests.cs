// Each job of the web host over HTTP on 127.0.0.1 through the started server.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ixdalin.Trs.WebApp.Host.Tests
{
    /// <summary>
    /// The fixture state (Replies, Sent, Navigations, remote files, jobs) carries over between
    /// tests, so assertions use Contains rather than exact counts.
    /// </summary>
    [Collection("web host")]
    public class WebHostTests(WebHostFixture host)
    {
        /// <summary>
        /// Guid.ToString gives the lowercase dashed form, the same form as the ids in the JSON
        /// responses.
        /// </summary>
        private static readonly string Cam = FakeCameraService.CameraId.ToString();
        private const string NavigationType = "application/vnd.mivotra.host-actions-navigation+json";

        /// <summary>
        /// Returns the status and the body as a string. The explicit header replaces
        /// StringContent's text/plain type and drops its charset. Without a client argument, the
        /// keyed Client is used.
        /// </summary>
        private async Task<(int Status, string Body)> SendAsync(HttpMethod method, string url, string json = null, string contentType = "application/json", HttpClient client = null)
        {
            using var request = new HttpRequestMessage(method, url);
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8);
                request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
            }
            using var response = await (client ?? host.Client).SendAsync(request);
            return ((int)response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        private Task<(int Status, string Body)> GetAsync(string url, HttpClient client = null) => SendAsync(HttpMethod.Get, url, client: client);

        /// <summary>
        /// With no key the API answers 401, and with a wrong key in the query string also 401. The
        /// right key in the query string is accepted even from the client without the header.
        /// </summary>
        [Fact]
        public async Task ApiKeyIsRequired()
        {
            Assert.Equal(401, (await GetAsync("/api/v1/cameras", host.Anonymous)).Status);
            Assert.Equal(401, (await GetAsync("/api/v1/cameras?X-API-Key=wrong", host.Anonymous)).Status);
            Assert.Equal(200, (await GetAsync("/api/v1/cameras?X-API-Key=" + host.ApiKey, host.Anonymous)).Status);
        }

        [Fact]
        public async Task CamerasAreListedFoundAndPinged()
        {
            var list = await GetAsync("/api/v1/cameras");
            Assert.Equal(200, list.Status);
            Assert.Equal(Cam, (string)JArray.Parse(list.Body)[0]["cameras"][0]["id"]);

            Assert.Equal(200, (await GetAsync($"/api/v1/cameras/{Cam}")).Status);
            // A random id reaches Check in the fake camera, whose CameraNotFoundException becomes
            // a 404.
            Assert.Equal(404, (await GetAsync($"/api/v1/cameras/{Guid.NewGuid()}")).Status);

            // With sync=true the result comes back inline, keyed by camera id with a body. Without
            // it the server answers 202, as the event stream test shows.
            var ping = await GetAsync($"/api/v1/cameras/ping?cameraIds={Cam}&sync=true");
            Assert.Equal(200, ping.Status);
            Assert.Equal("connected", (string)JObject.Parse(ping.Body)[Cam]["body"]["state"]);

            // videoLine 1 becomes the middle byte of the fake's snapshot, which arrives
            // base64-encoded in body.
            var snapshot = JObject.Parse((await GetAsync($"/api/v1/cameras/snapshot?cameraIds={Cam}&videoLine=1&sync=true")).Body);
            Assert.Equal("image/jpeg", (string)snapshot[Cam]["contentType"]);
            Assert.Equal(new byte[] { 0xFF, 0xD8, 1, 0xFF, 0xD9 }, Convert.FromBase64String((string)snapshot[Cam]["body"]));
        }

        [Fact]
        public async Task RcpCommandReachesCamera()
        {
            // The opcode goes into the query as hex and must match this decimal-free key. Num 2
            // makes this an exact-match entry.
            host.Cameras.Replies[(0x0A00, 2)] = new byte[] { 9, 8 };
            using var content = new ByteArrayContent(new byte[] { 1, 2, 3 });
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            var response = await host.Client.PostAsync($"/api/v1/cameras/rcp?cameraIds={Cam}&rcpOpcode=0x0A00&rcpNum=2&sync=true", content);
            var result = JObject.Parse(await response.Content.ReadAsStringAsync())[Cam];
            Assert.Equal(200, (int)result["status"]);
            Assert.Equal(new byte[] { 9, 8 }, Convert.FromBase64String((string)result["body"]));
            Assert.Contains(host.Cameras.Sent, s => s.Opcode == 0x0A00 && s.Num == 2 && s.Payload.SequenceEqual(new byte[] { 1, 2, 3 }));

            // No rcpNum is given, so the fake looks up num 0 and then -1, finds neither and throws
            // 501. That failure shows up as this camera's status.
            var unknown = await host.Client.PostAsync($"/api/v1/cameras/rcp?cameraIds={Cam}&rcpOpcode=0x0B00&sync=true", new ByteArrayContent(new byte[0]) { Headers = { ContentType = content.Headers.ContentType } });
            Assert.NotEqual(200, (int)JObject.Parse(await unknown.Content.ReadAsStringAsync())[Cam]["status"]);
        }

        [Fact]
        public async Task NetworkSettingsAreReadAndWritten()
        {
            var replies = host.Cameras.Replies;
            replies[(11469104, 0)] = new byte[] { 0 };                // CONF_DHCP_VAL
            // Read replies are null-terminated ASCII strings. The entries keyed with -1 answer
            // whatever num the host asks for.
            var ascii = (Func<string, byte[]>)(s => Encoding.ASCII.GetBytes(s + "\0"));
            replies[(217057328, 0)] = new byte[] { 0, 0, 0, 1 };       // CONF_IPV4_ENABLE
            replies[(219678768, 0)] = new byte[] { 0, 0, 0, 0 };       // CONF_IPV6_ENABLE
            replies[(8130608, -1)] = ascii("192.168.0.10");           // CONF_IP_STR
            replies[(8196144, -1)] = ascii("255.255.255.0");          // CONF_SUBNET_STR
            replies[(8327216, -1)] = ascii("192.168.0.1");            // CONF_GATEWAY_IP_STR
            replies[(189337648, -1)] = ascii("192.168.0.2");          // CONF_DNS_SERVER_IP_STRING

            var read = await GetAsync($"/api/v1/cameras/network?cameraIds={Cam}&sync=true");
            Assert.Equal(200, read.Status);
            var config = JObject.Parse(read.Body)[Cam]["body"];
            Assert.Equal("iPv4", (string)config["protocol"], ignoreCase: true);
            Assert.Equal("192.168.0.10", (string)config["ipv4"][0]["address"]);
            Assert.Equal(24, (int)config["ipv4"][0]["prefixLength"]);

            var write = await SendAsync(HttpMethod.Put, $"/api/v1/cameras/network?cameraIds={Cam}&sync=true",
                "{\"protocol\":\"iPv4\",\"dhcp\":true,\"dns\":[\"10.0.0.53\"]}", "application/vnd.mivotra.camera-network+json");
            Assert.Equal(200, write.Status);
            Assert.Contains(host.Cameras.Sent, s => s.Opcode == (189337648 | 1) && Encoding.ASCII.GetString(s.Payload) == "10.0.0.53");
        }

        [Fact]
        public async Task CameraUsersAreListed()
        {
            // Each record has a 4-byte header: the big-endian total length (data plus 4) and then
            // the big-endian tag. For example, "alice" (5 bytes) under tag 1 gives the header 00
            // 09 00 01.
            static byte[] Tlv(ushort tag, byte[] data) => new[] { (byte)((data.Length + 4) >> 8), (byte)(data.Length + 4), (byte)(tag >> 8), (byte)tag }.Concat(data).ToArray();
            var user = Tlv(1, Encoding.UTF8.GetBytes("alice")).Concat(Tlv(2, new byte[] { 0, 0, 0, 1 })).Concat(Tlv(3, new byte[] { 0, 0, 0, 3 })).ToArray();
            // The user's three records are wrapped in one tag-0 record, which is the list reply.
            host.Cameras.Replies[(0xBDC0C30, 0)] = Tlv(0, user);   // CONF_ADV_USER_SETTINGS_LIST

            var response = await GetAsync($"/api/v1/cameras/users?cameraIds={Cam}&sync=true");
            Assert.Equal(200, response.Status);
            var users = JObject.Parse(response.Body)[Cam]["body"];
            Assert.Equal("alice", (string)users[0]["username"]);
            Assert.Equal("administrator", (string)users[0]["userGroup"]);
        }

        [Fact]
        public async Task HostInfoAndNavigation()
        {
            Assert.Equal(200, (await GetAsync("/api/v1/host")).Status);

            // The fake host returns success and records the target URL.
            var navigate = await SendAsync(HttpMethod.Post, $"/api/v1/host/actions/navigate?cameraIds={Cam}&sync=true", "{\"target\":\"page://network\"}", NavigationType);
            Assert.Equal(200, navigate.Status);
            Assert.True((bool)JObject.Parse(navigate.Body)["success"]);
            Assert.Contains(new Uri("page://network"), host.Host.Navigations);

            // A target that is not a URI is rejected with 400 before any camera id is needed.
            Assert.Equal(400, (await SendAsync(HttpMethod.Post, "/api/v1/host/actions/navigate?sync=true", "{\"target\":\"no url\"}", NavigationType)).Status);
        }

        [Fact]
        public async Task EventStreamCarriesOperationResults()
        {
            // The 20-second token bounds the whole test, including the wait for a subscriber and
            // the read loop.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            // ResponseHeadersRead returns as soon as headers arrive, leaving the stream open to
            // read.
            using var events = await host.Client.GetAsync("/api/v1/events", HttpCompletionOption.ResponseHeadersRead, cts.Token);
            Assert.Equal("text/event-stream", events.Content.Headers.ContentType.MediaType);
            using var reader = new StreamReader(await events.Content.ReadAsStreamAsync());
            // Waits until the broker has a subscriber, so the ping result cannot be published
            // before the stream is listening.
            while (host.EventBroker.ActiveSubscriberCount == 0)
            {
                await Task.Delay(20, cts.Token);
            }

            // Without sync the ping is accepted with 202 and an operationId, and its result is
            // delivered on the event stream.
            var accepted = await GetAsync($"/api/v1/cameras/ping?cameraIds={Cam}");
            Assert.Equal(202, accepted.Status);
            var operationId = (string)JObject.Parse(accepted.Body)["operationId"];

            string line;
            // ReadLineAsync takes no token, so disposing the response on timeout is what ends a
            // blocked read. Line stays null if the stream ends without a match, and Assert.NotNull
            // then fails.
            using (cts.Token.Register(() => events.Dispose()))
            {
                while ((line = await reader.ReadLineAsync()) != null && !(line.StartsWith("data:") && line.Contains(operationId)))
                {
                }
            }
            Assert.NotNull(line);
            Assert.Contains(Cam, line);
        }

        [Fact]
        public async Task TelemetryReachesHost()
        {
            var response = await SendAsync(HttpMethod.Post, "/api/v1/telemetry/v1/traces", "{\"resourceSpans\":[]}");
            Assert.Equal(200, response.Status);
            // The part after /api/v1/telemetry/ arrives as the path, and the fake joins it to the
            // body with a space.
            Assert.Contains("v1/traces {\"resourceSpans\":[]}", host.Host.Telemetry);
        }

        [Fact]
        public async Task ServicesAreListedAndProxied()
        {
            var services = JArray.Parse((await GetAsync("/api/v1/services")).Body);
            // The echo entry's target is its proxy path under /api/v1/services.
            Assert.Contains(services, s => (string)s["id"] == "echo" && (string)s["target"] == "/api/v1/services/echo");
            Assert.DoesNotContain(services, s => (string)s["id"] == "custom-ai-qa");

            // The loopback server echoes the method and path it received. The service prefix is
            // stripped and the query kept. The forwarded JSON body is embedded as an escaped
            // string, hence the matching on escaped quotes.
            var forwarded = await SendAsync(HttpMethod.Post, "/api/v1/services/echo/items/7?x=1", "{\"a\":1}");
            Assert.Equal(200, forwarded.Status);
            var echo = JObject.Parse(forwarded.Body);
            Assert.Equal("POST", (string)echo["method"]);
            Assert.Equal("/items/7?x=1", (string)echo["path"]);
            Assert.Contains("\\\"a\\\":1", forwarded.Body);

            Assert.Equal(404, (await GetAsync("/api/v1/services/unknown/x")).Status);
        }

        [Fact]
        public async Task BinaryResponseBodyIsProxiedUnchanged()
        {
            // The bytes include 00, FF and sequences that are not valid UTF-8, so any text
            // decoding on the way would change them.
            var pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n%").Concat(new byte[] { 0xE2, 0xE3, 0xCF, 0xD3, 0x0A, 0x00, 0xFF }).ToArray();
            host.Remote.AddFile("/files/doc.pdf", pdf, "application/pdf");
            using var response = await host.Client.GetAsync("/api/v1/services/echo/files/doc.pdf");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("application/pdf", response.Content.Headers.ContentType.MediaType);
            Assert.Equal(pdf, await response.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task ChunkedRequestBodyIsProxied()
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, "/api/v1/services/echo/items/8") { Content = new StringContent("{\"b\":2}", Encoding.UTF8, "application/json") };
            // Chunked transfer sends no Content-Length, and the echoed body shows it was still
            // forwarded.
            request.Headers.TransferEncodingChunked = true;
            using var response = await host.Client.SendAsync(request);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("\\\"b\\\":2", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task SoftwareUpdateJobs()
        {
            // Routes under this service path reach FakeSoftwareUpdateService.
            const string basePath = "/api/v1/services/software-update/api/v1/updates";
            Assert.False((bool)JObject.Parse((await GetAsync(basePath + "/capabilities")).Body)["scheduling"]);

            var started = await SendAsync(HttpMethod.Post, basePath,
                $"{{\"targets\":[{{\"systemFingerprint\":{{\"fingerprintType\":\"uuid\",\"systemId\":\"{Cam}\"}},\"packageId\":\"fw-1\"}}]}}");
            Assert.Equal(202, started.Status);
            var updateId = (string)JObject.Parse(started.Body)["updateId"];

            var job = JObject.Parse((await GetAsync($"{basePath}/{updateId}")).Body);
            Assert.Equal(Cam, (string)job["devices"][0]["systemFingerprint"]["systemId"]);
            Assert.Contains(JArray.Parse((await GetAsync(basePath)).Body), j => (string)j["updateId"] == updateId);
            Assert.Equal(404, (await GetAsync($"{basePath}/none")).Status);
            // An empty target list gets 400 from the server, although the fake itself would accept
            // it.
            Assert.Equal(400, (await SendAsync(HttpMethod.Post, basePath, "{\"targets\":[]}")).Status);
        }

        [Fact]
        public async Task DownloadsAreFetchedAndChecked()
        {
            var data = Encoding.ASCII.GetBytes("firmware image");
            host.Remote.AddFile("/files/fw.bin", data);
            string sha;
            using (var sha256 = SHA256.Create())
            {
                // Uppercase hex without dashes, matching what the fixture uses for its zip.
                sha = BitConverter.ToString(sha256.ComputeHash(data)).Replace("-", string.Empty);
            }

            // Posts a single-file request and polls every 100 ms, up to 100 times (about 10
            // seconds), until the status is finished or error. Otherwise it throws
            // TimeoutException.
            async Task<JObject> DownloadAsync(string hash)
            {
                var fileId = Guid.NewGuid();
                var created = await SendAsync(HttpMethod.Post, "/api/v1/downloads",
                    $"{{\"files\":[{{\"fileId\":\"{fileId}\",\"sourceUrl\":\"{host.Remote.BaseUri}files/fw.bin\",\"hash\":\"{hash}\",\"hashAlgorithm\":\"sha256\"}}]}}");
                Assert.True(created.Status is 201 or 202 or 200, created.Body);
                for (var i = 0; i < 100; i++)
                {
                    var file = JObject.Parse((await GetAsync($"/api/v1/downloads/files/{fileId}")).Body);
                    if ((string)file["status"] is "finished" or "error")
                    {
                        return file;
                    }
                    await Task.Delay(100);
                }
                throw new TimeoutException();
            }

            var good = await DownloadAsync(sha);
            Assert.Equal("finished", (string)good["status"]);
            // destinationPath is relative to DownloadsRoot, and the stored bytes must equal the
            // source.
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(host.DownloadsRoot, (string)good["destinationPath"])));

            // A hash that differs from the file's ends the download in error, and it can be
            // retried.
            var bad = await DownloadAsync(new string('0', 64));
            Assert.Equal("error", (string)bad["status"]);
            Assert.True((bool)bad["canRetry"]);
        }

        [Fact]
        public async Task OAuth2CallbackReachesBrowser()
        {
            // Started without awaiting, so the sign-in stays pending until the callback below
            // arrives.
            var signIn = host.Browser.InvokeAsync(new Duende.IdentityModel.OidcClient.Browser.BrowserOptions("https://idp.example/auth", "http://127.0.0.1/oauth2/GarnerexId"));
            var callback = await GetAsync("/oauth2/GarnerexId?code=abc&state=xyz", host.Anonymous);
            Assert.Equal(200, callback.Status);
            // The callback's query string becomes the browser response, and the start URL is
            // recorded as opened.
            Assert.Equal("?code=abc&state=xyz", (await signIn).Response);
            Assert.Equal("https://idp.example/auth", host.Browser.OpenedUrl);

            // A callback path with no waiting sign-in is answered with 400.
            Assert.Equal(400, (await GetAsync("/oauth2/unknown?code=abc", host.Anonymous)).Status);
        }

        [Fact]
        public async Task WebAppIsServedInItsUpdatedVersion()
        {
            Assert.True(host.Server.TryGetManifest("sample", out var manifest));
            // Version 1.1.0 shows the fixture's offered update replaced the installed 1.0.0.
            Assert.Equal("1.1.0", manifest.WebAppVersion.ToString());

            string path = null;
            // The app path is read only inside the Use callback, so a copy is taken there.
            Extensions.StringExtensions.Use(host.Server.WebApps["sample"], value => path = string.Copy(value));
            Assert.True(path.StartsWith("/apps/sample/?"), path);
            Assert.Contains("apiKey=" + host.ApiKey, path);
            Assert.Contains("theme=dark", path);

            // The client without the header loads the page, relying on the apiKey in the query
            // string.
            var page = await GetAsync(path, host.Anonymous);
            Assert.Equal(200, page.Status);
            Assert.Contains("sample 1.1.0", page.Body);
        }
    }
}
