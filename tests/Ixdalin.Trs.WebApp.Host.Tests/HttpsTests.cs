// The server listens where the Kestrel settings say, here over HTTPS with a certificate file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace Ixdalin.Trs.WebApp.Host.Tests
{
    /// <summary>
    /// Checks that an HTTPS endpoint taken from Kestrel configuration, with a certificate from a
    /// PFX file, serves the camera API.
    /// </summary>
    public class HttpsTests
    {
        /// <summary>
        /// Builds a self-signed RSA 2048 certificate and saves it with its key in a PKCS#12 file in
        /// the temp folder, protected by the given password. It returns the path, and the caller
        /// must delete the file.
        /// </summary>
        private static string CreatePfx(string password)
        {
            var random = new SecureRandom();
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(random, 2048));
            var keys = generator.GenerateKeyPair();
            // Subject and issuer are the same name, which is what makes the certificate
            // self-signed.
            var name = new X509Name("CN=127.0.0.1");
            var certGenerator = new X509V3CertificateGenerator();
            certGenerator.SetSerialNumber(BigInteger.One);
            certGenerator.SetIssuerDN(name);
            certGenerator.SetSubjectDN(name);
            // The validity runs from one day back to one day ahead, so small clock differences at
            // handshake time do not matter.
            certGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certGenerator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            certGenerator.SetPublicKey(keys.Public);
            var certificate = certGenerator.Generate(new Asn1SignatureFactory("SHA256WithRSA", keys.Private, random));

            var store = new Pkcs12StoreBuilder().Build();
            // The key is stored under the alias "server", with a chain of just this one
            // certificate.
            store.SetKeyEntry("server", new AsymmetricKeyEntry(keys.Private), [new X509CertificateEntry(certificate)]);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pfx");
            using (var file = File.Create(path))
            {
                store.Save(file, password.ToCharArray(), random);
            }
            return path;
        }

        [Fact]
        public async Task ServerListensOverHttpsOnConfiguredEndpoint()
        {
            // This password must match the one given to ConfigureCertificate below.
            var pfx = CreatePfx("secret");
            // Port 0 lets the system pick a free port.
            var kestrel = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["Kestrel:Endpoints:Https:Url"] = "https://127.0.0.1:0" })
                .Build()
                .ConfigureCertificate(pfx, "secret", true);

            var services = new ServiceCollection();
            services.AddLogging();
            services.AddSingleton<FakeCameraService>();
            // The API key is turned off so the plain GET below needs no X-API-Key header, and
            // auto-update is off so no update source is contacted.
            services.Configure<HostOptions>(o =>
            {
                o.ContentRootPath = Path.GetTempPath();
                o.WebAppAutoUpdateEnabled = false;
                o.RequireApiKey = false;
                o.KestrelConfig = kestrel;
            });
            services.AddWebAppHost<FakeHostService>(Models.HostType.FromString("configurationManager"));
            using var provider = services.BuildServiceProvider();
            using var server = provider.GetRequiredService<IWebServer>();
            // Uris holds the bound address only after InitializeAsync has started listening.
            await server.InitializeAsync(CancellationToken.None);

            // Single() asserts there is exactly one endpoint. The nonzero port shows the real
            // bound port is reported, not the 0 from configuration.
            var uri = server.Uris.Single();
            Assert.Equal("https", uri.Scheme);
            Assert.NotEqual(0, uri.Port);

            try
            {
                // the test certificate is self-signed
                using var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => true };
                using var client = new HttpClient(handler) { BaseAddress = uri };
                client.DefaultRequestHeaders.Add("User-Agent", "tests");
                var response = await client.GetAsync("/api/v1/cameras");
                // A 200 shows the TLS handshake with the generated certificate succeeded and the
                // request reached the camera listing.
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            }
            finally
            {
                // Removes the temporary PFX even when an assertion fails.
                File.Delete(pfx);
            }
        }
    }
}
