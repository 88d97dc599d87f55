/*
 * Licensing tests: one sends a licence request to a LicenceServiceStandIn that refuses it, and one
 * fills the CBSLicensing singleton with products to see what an activation request may take. The
 * first waits on the client's apiRequestResponse event and checks the single path the service
 * received. The second sets SystemInfoFiles and AvailableProducts on the shared instance before
 * building the request, since Add chooses from them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Components.CBSLicensing;
using RemoteServiceStandIns;
using Xunit;
using Licensing = Britetec.VidosLite.ConfigManager.Components.CBSLicensing.CBSLicensing;

namespace Britetec.VidosLite.ConfigManager.Components.Tests
{
    /// <summary>Device licences: the licence service stand-in refuses, and the program hands out no product it may not.</summary>
    public class LicensingTests
    {
        [Fact]
        public void RefusedLicenceRequestIsReportedAsFailed()
        {
            TestEnvironment.Ensure();
            using (var service = new LicenceServiceStandIn())
            {
                // GetLeftPart(Authority) keeps the scheme, host and port and drops any path, so
                // the client adds its own request path.
                var client = new CBSLicensingClient(null) { ServerUrl = service.BaseUri.GetLeftPart(System.UriPartial.Authority) };
                bool? success = null;
                string error = null;
                var done = new ManualResetEventSlim();
                // The handler stores the result and message before Set, so both are assigned once
                // Wait returns.
                client.apiRequestResponse += (request, ok, data, message) => { success = ok; error = message; done.Set(); };

                Licensing.Instance.RequestLicenses(client, "fp-1");

                Assert.True(done.Wait(10000));
                Assert.False(success);
                Assert.False(string.IsNullOrEmpty(error));
                // Single also asserts that exactly one request reached the service.
                Assert.Equal("/rest/swlicense/v1/licenses?fingerprints=fp-1", service.Requests.Single());
            }
        }

        [Fact]
        public void ActivationTakesNoProductForOtherFingerprintOrUsedUpQuantity()
        {
            TestEnvironment.Ensure();
            Licensing licensing = Licensing.Instance;
            // Changes the process-wide singleton; these entries stay for later tests.
            licensing.SystemInfoFiles["fp-1"] = new CBSSystemInfoFile("{\"fingerprint\":\"fp-1\"}");
            // Product 1 has quantity 5 but allows only fp-2, and product 2 allows fp-1 but has
            // quantity 0, so neither may be taken for fp-1.
            licensing.AvailableProducts["Blurring"] = new List<CBSProduct>
            {
                new CBSProduct { Id = "1", Name = "Blurring", Quantity = "5", AllowedFingerprints = { "fp-2" } },
                new CBSProduct { Id = "2", Name = "Blurring", Quantity = "0", AllowedFingerprints = { "fp-1" } },
            };
            var request = new CBSActivationsRequest();
            // Init runs before Add, which expects the request to be set up.
            request.Init();

            request.Add("Blurring", "fp-1");

            Assert.Empty(request.Activations);
        }
    }
}
