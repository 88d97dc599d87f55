// Part 010 (Mivotra.PackageRepository.Client.Generated) through IPackageApi against the stand-in.
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Mivotra.PackageRepository.Client.Generated.Api;
using Mivotra.PackageRepository.Client.Generated.Model;
using Xunit;

namespace RestClients.Tests
{
    /// <summary>
    /// As in the download tests, one fixture instance serves every test in this class.
    /// </summary>
    public class PackageRepositoryClientTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture m_standIn;
        private readonly IPackageApi m_api;

        public PackageRepositoryClientTests(StandInFixture standIn)
        {
            m_standIn = standIn;
            m_api = standIn.Services.GetRequiredService<IPackageApi>();
        }

        [Fact]
        public async Task FindsThePackagesNewerThanTheFingerprintForItsPlatform()
        {
            // Held as SystemFingerprint, as the program does: the platform must still be sent.
            SystemFingerprint fingerprint = new CameraFingerprint(currentVersion: "7.50", platform: CameraPlatform.CPP73, productId: 4711, variantId: 1);

            IGetPackagesApiResponse response = await m_api.GetPackagesAsync(fingerprint);

            Assert.True(response.IsOk);
            Assert.True(response.TryOk(out InlineObject result));
            // Equal on the sequences checks both membership and order: newer NewId first, then
            // BaseId. It also checks that the CPP4 package is absent.
            Assert.Equal(new[] { StandInFixture.NewId, StandInFixture.BaseId }, result.Packages.Select(p => p.PackageId));
            Assert.Equal("7.80.0128", result.Packages[0].VarVersion);
        }

        [Fact]
        public async Task ReadsOnePackagesDetailsWithArtifactAndDependencies()
        {
            IGetPackageApiResponse response = await m_api.GetPackageAsync(StandInFixture.NewId);

            Assert.True(response.TryOk(out PackageDetails details));
            // The expected hash is computed from the very file the fixture wrote, as lower-case
            // hex without dashes, the form the details return.
            byte[] artifact = File.ReadAllBytes(Path.Combine(m_standIn.PackageFolder, "cpp73_7.80.fw"));
            using (SHA256 sha256 = SHA256.Create())
                Assert.Equal(System.BitConverter.ToString(sha256.ComputeHash(artifact)).Replace("-", "").ToLowerInvariant(), details.Artifact.Sha256);
            Assert.Equal(artifact.Length, details.Artifact.Size);
            // Only the suffix is checked, because the host and port change on every run.
            Assert.EndsWith("/files/cpp73_7.80.fw", details.Artifact.Url);
            // Assert.Single fails unless there is exactly one dependency, and returns it. The
            // fixture gives NewId the single dependency BaseId.
            Assert.Equal(StandInFixture.BaseId, Assert.Single(details.Dependencies).PackageId);
            Assert.Equal("7.60.0010", details.Dependencies[0].VarVersion);
        }

        [Fact]
        public async Task AnUnknownPackageSurfacesAsNotFoundWithItsProblem()
        {
            // No JSON file in the package folder has this name as its id.
            IGetPackageApiResponse response = await m_api.GetPackageAsync("no-such-package");

            Assert.False(response.TryOk(out _));
            Assert.True(response.IsNotFound);
            Assert.True(response.TryNotFound(out Problem problem));
            Assert.Equal("Package not found", problem.Title);
        }
    }
}
