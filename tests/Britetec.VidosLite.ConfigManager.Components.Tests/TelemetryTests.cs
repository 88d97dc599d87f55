using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Britetec.VidosLite.ConfigManager.Components.Telemetry;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Ixdalin.StoreManagerUI;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using RemoteServiceStandIns;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Components.Tests
{
    /// <summary>The telemetry export (OpenTelemetry, OTLP over HTTP) to the collector the setting Telemetry/Endpoint names.</summary>
    public class TelemetryTests
    {
        private const string EndpointPath = "/config/ConfigManager/Telemetry/Endpoint";

        /// <summary>A setting change as the firmware update logs it (DeviceFirmwareUpdate.LogTelemetry), for one device.</summary>
        private static AuditTrailEventArgs FirmwareEvent() =>
            new AuditTrailEventArgs(new IoTarget(new RcppDevice(DeviceType.Unknown, "camera", new Url("rcpp://127.0.0.1:2101"))),
                new AuditTrailEventArgs.Event("FirmwareUpdate", "task", "7.10", null, "fw-update-status", "Status", "done_ok", "done_ok"));

        /// <summary>An event logged while telemetry is open is exported to the collector as an OTLP logs post.</summary>
        [Fact]
        public void AuditEventReachesTheCollector()
        {
            TestEnvironment.Ensure();
            ProgramHost.Ensure();
            using (var collector = new LoopbackHttpServer())
            {
                Config.SetValue(Config.ConfigFile.AppConfig, EndpointPath, new Uri(collector.BaseUri, "v1/logs").ToString());
                var telemetry = new TelemetryLogger();
                telemetry.Open();
                telemetry.Log(FirmwareEvent());
                telemetry.Close();

                // the export runs in batches every 5 s
                Assert.True(ProgramHost.WaitFor(() => collector.Requests.Any(r =>
                    r.Method == "POST" && r.Path == "/v1/logs" && r.Body.Contains("done_ok"))));
            }
        }

        /// <summary>
        /// A web app's telemetry (the web host's POST /api/v1/telemetry/v1/logs) reaches the http collector once: it is
        /// forwarded when the collector's probe has answered, and the next start deletes the backup of its log.
        /// </summary>
        [Fact]
        public void WebAppTelemetryReachesTheCollectorOnce()
        {
            TestEnvironment.Ensure();
            ProgramHost.Ensure();
            using (var collector = new LoopbackHttpServer())
            {
                Config.SetValue(Config.ConfigFile.AppConfig, EndpointPath, new Uri(collector.BaseUri, "v1/logs").ToString());
                var telemetry = new TelemetryLogger();
                telemetry.Open();
                Assert.True(ProgramHost.WaitFor(() => OpenTelemetryWrapper.EndpointConnected));
                telemetry.SubmitTelemetryAsync("v1/logs", "{\"resourceLogs\":[{\"webapp\":\"event-1\"}]}", null, null).Wait();
                telemetry.Close();

                var next = new TelemetryLogger();
                next.Open();
                Assert.True(ProgramHost.WaitFor(() => Directory.GetFiles(Config.GetTelemetryPath(), "telemetry_backup_*").Length == 0));
                next.Close();
                Assert.Single(collector.Requests, r => r.Method == "POST" && r.Body.Contains("event-1"));
            }
        }

        /// <summary>With no collector reachable, telemetry still opens, keeps the event in its local log and returns at once.</summary>
        [Fact]
        public void AuditEventIsKeptLocallyWithoutBlockingWhenNoCollectorRuns()
        {
            TestEnvironment.Ensure();
            ProgramHost.Ensure();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Config.SetValue(Config.ConfigFile.AppConfig, EndpointPath, $"http://127.0.0.1:{port}/v1/logs");
            Stopwatch watch = Stopwatch.StartNew();
            var telemetry = new TelemetryLogger();
            telemetry.Open();
            telemetry.Log(FirmwareEvent());
            telemetry.Close();

            Assert.True(watch.ElapsedMilliseconds < 5000, watch.ElapsedMilliseconds + " ms");
            Assert.Contains("done_ok", File.ReadAllText(TelemetryLogger.LogfilePathName));
        }

        /// <summary>The collector's certificate from the bundled root CA is accepted only when it names the collector's host.</summary>
        [Fact]
        public void CollectorCertificateFromTheBundledRootMustNameTheHost()
        {
            X509Certificate2 ca = CertificateTrustTests.Pem(CertificateTrustTests.CaCertificate);
            X509Certificate2 server = CertificateTrustTests.Pem(CertificateTrustTests.ServerCertificate);
            var chain = new X509Chain();
            chain.ChainPolicy.ExtraStore.Add(ca);
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.Build(server);
            CertificateTrustTests.WithBundledCa(ca, () =>
            {
                Assert.False(OpenTelemetryWrapper.CertificateCustomValidationCallbackGeneric(null, server, chain,
                    SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateChainErrors));
                Assert.True(OpenTelemetryWrapper.CertificateCustomValidationCallbackGeneric(null, server, chain,
                    SslPolicyErrors.RemoteCertificateChainErrors));
            });
        }
    }
}
