/*
 * Builds OpenTelemetry logging and tracing pipelines that export over OTLP HTTP/protobuf to a
 * configurable collector. It also holds the server-certificate check shared by both exporters and
 * by a probe request. GetAuditLogger creates one resource with the product name, short version and
 * environment attributes, a logger factory with batched log export, and a tracer provider that
 * listens to a new ActivitySource. Each exporter's HttpClient uses the configured proxy, TLS 1.2
 * and CertificateCustomValidationCallback. The method also starts an unawaited request to the logs
 * address, and the certificate check records in EndpointConnected whether the server was accepted.
 */
#pragma warning disable CA1724 // Type name conflicts with namespace name
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Logs;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.Telemetry;

using System.Net.Http;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Net;

public class OpenTelemetryWrapper
{
    /// <summary>
    /// Default logs address, used when the app config has no Telemetry/Endpoint value.
    /// </summary>
    internal const string EndpointTelemetryLogs = "https://telemetry.example/telemetry/http/v1/logs";

    internal const string EnporintTelemetryTraces =
        "https://telemetry.example/telemetry/http/v1/traces";

    internal const string EnporintTelemetryMetrics =
        "https://telemetry.example/telemetry/http/v1/metrics";

    /// <summary>
    /// Written by every certificate check, so it reflects the most recent handshake rather than a
    /// lasting state.
    /// </summary>
    internal static bool EndpointConnected { get; set; } = false;

    /// <summary>The collector's logs address: AppConfig Telemetry/Endpoint, else EndpointTelemetryLogs.</summary>
    internal static string EndpointLogs =>
        Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Telemetry/Endpoint", EndpointTelemetryLogs);

    /// <summary>
    /// Accepts the server only when the reported error is RemoteCertificateChainErrors, every chain
    /// status entry is UntrustedRoot, and the thumbprint of the last chain element matches one in
    /// CMSecurity.TrustedCACerts; any other combination is rejected. For example, a chain ending in
    /// a private CA listed in TrustedCACerts is accepted.
    /// </summary>
    public static bool CertificateCustomValidationCallbackGeneric(
        object? sender,
        X509Certificate? certificate,
        X509Chain? chain,
        System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        // The last chain element is the root end of the chain, whose thumbprint is compared below.
        var xchainElement = chain!.ChainElements.Cast<X509ChainElement>().Last();

        CmLog.Log(LoggingType.DebugLog,
            "[OpenTelemetryWrapper] CertificateCustomValidationCallback" +
            $" SslPolicyErrors {sslPolicyErrors} last certificate" +
            $" status {chain.ChainStatus.LastOrDefault().Status}" +
            $" thumprint {xchainElement.Certificate.Thumbprint}");

        // An empty ChainStatus passes All, but LastOrDefault then yields the default status,
        // NoError, so that case fails the UntrustedRoot test.
        if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors
            && chain.ChainStatus.LastOrDefault().Status == X509ChainStatusFlags.UntrustedRoot
            && chain.ChainStatus.All(s => s.Status == X509ChainStatusFlags.UntrustedRoot))
        {
            var isTrusted = CMSecurity.TrustedCACerts
                .Any(c => c.Thumbprint.Equals(xchainElement.Certificate.Thumbprint));

            CmLog.Log(LoggingType.DebugLog,
                string.Format(
                    "[OpenTelemetryWrapper] CertificateCustomValidationCallback Trusted: {0}",
                    isTrusted));

            EndpointConnected = isTrusted;

            return isTrusted;
        }

        CmLog.Log(
            LoggingType.DebugLog,
            "[OpenTelemetryWrapper] CertificateCustomValidationCallback rejected");

        EndpointConnected = false;

        return false;
    }

    /// <summary>
    /// Adapter with the HttpClientHandler callback signature, forwarding to the generic check.
    /// </summary>
    public static bool CertificateCustomValidationCallback(
        HttpRequestMessage r, X509Certificate2 certificate,
        X509Chain? chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
        CertificateCustomValidationCallbackGeneric(r, certificate, chain, sslPolicyErrors);

    /// <summary>
    /// Resource attributes; the OS version and UI culture are read once, when the type is
    /// initialized.
    /// </summary>
    internal static Dictionary<string, object> Args = new ()
    {
        { "environment.name", "production" },
        { "environment.os", Environment.OSVersion.ToString() },
        { "environment.lang", CultureInfo.InstalledUICulture.Name },
    };

    /// <summary>
    /// Reads the given assembly-level attribute from the executing assembly and projects one string
    /// from it.
    /// </summary>
    private static string GetAttribute<T>(Func<T, string> value)
        where T : Attribute =>
        value.Invoke((T)Attribute.GetCustomAttribute(
            Assembly.GetExecutingAssembly(), typeof(T)));

    /// <summary>
    /// The product name serves as both the telemetry service name and the ActivitySource name.
    /// </summary>
    internal static string SoftName() =>
        GetAttribute<AssemblyProductAttribute>(a => a.Product);

    /// <summary>
    /// Holds the probe request started by GetAuditLogger; it is null until the first call and
    /// replaced on each call.
    /// </summary>
    internal static Task<WebResponse>? WaitingForResponse = default;

    /// <summary>
    /// Creates a new logger instance.
    /// </summary>
    /// <returns>
    /// New logger instance.
    /// </returns>
    public static (ILogger, ActivitySource) GetAuditLogger()
    {
        // The same resource is shared by the log and trace pipelines, so both report the same
        // service identity.
        ResourceBuilder resource = ResourceBuilder.CreateDefault()
            .AddService(SoftName(), serviceVersion: VersionInfo.ShortVersion)
            .AddAttributes(Args);

        ActivitySource activitySource = new (SoftName(), VersionInfo.ShortVersion);
        ILoggerFactory loggerFactory = LoggerFactory.Create(builder => builder
            .AddOpenTelemetry(opt =>
            {
                opt.SetResourceBuilder(resource);
                // Log records carry raw state without a formatted message or parsed values, but
                // include active scopes.
                opt.IncludeFormattedMessage = false;
                opt.ParseStateValues = false;
                opt.IncludeScopes = true;

                var processorType = ExportProcessorType.Batch;
                opt.AddOtlpExporter((exporterOptions, processorOptions) =>
                {
                    // The exporter calls this factory to build its client, so each client gets a
                    // fresh handler with the proxy, TLS 1.2 and the certificate check.
                    exporterOptions.HttpClientFactory = () =>
                    {
                        var handler = new HttpClientHandler
                        {
                            Credentials = null,
                            ClientCertificateOptions = ClientCertificateOption.Automatic,
                            PreAuthenticate = false,
                            Proxy = ProxyConfig.Instance.Proxy,
                            SslProtocols = SslProtocols.Tls12,
                        };

                        handler.ServerCertificateCustomValidationCallback +=
                            CertificateCustomValidationCallback;

                        return new HttpClient(handler);
                    };

                    exporterOptions.Protocol = OtlpExportProtocol.HttpProtobuf;
                    // The endpoint is read from config when the exporter is configured, not when
                    // the type is loaded.
                    exporterOptions.Endpoint = new Uri(EndpointLogs);
                    processorOptions.ExportProcessorType = processorType;
                    if (processorType == ExportProcessorType.Batch)
                    {
                        // Batched log records are exported on a 5000 ms schedule.
                        processorOptions.BatchExportProcessorOptions =
                            new BatchExportLogRecordProcessorOptions
                        {
                            ScheduledDelayMilliseconds = 5000,
                        };
                    }
                });
            }));

        var tracerProvider = OpenTelemetry.Sdk.CreateTracerProviderBuilder()
            .AddSource(activitySource.Name)
            .SetResourceBuilder(resource)
            .AddOtlpExporter(exporterOptions =>
            {
                exporterOptions.HttpClientFactory = () =>
                {
                    var handler = new HttpClientHandler
                    {
                        Credentials = null,
                        ClientCertificateOptions = ClientCertificateOption.Automatic,
                        PreAuthenticate = false,
                        Proxy = ProxyConfig.Instance.Proxy,
                        SslProtocols = SslProtocols.Tls12,
                    };

                    handler.ServerCertificateCustomValidationCallback +=
                        CertificateCustomValidationCallback;

                    return new HttpClient(handler);
                };

                exporterOptions.Protocol = OtlpExportProtocol.HttpProtobuf;
                // Every "/logs" in the address is replaced, so an address ending in /v1/logs
                // becomes /v1/traces.
                exporterOptions.Endpoint =
                    new Uri(EndpointLogs.Replace("/logs", "/traces"));
            })
            .Build();

        // The probe request uses the same proxy and certificate check, so completing its handshake
        // sets EndpointConnected.
        HttpWebRequest request =
            (HttpWebRequest)WebRequest.Create(EndpointLogs);

        request.ServerCertificateValidationCallback +=
            CertificateCustomValidationCallbackGeneric;

        request.Proxy = ProxyConfig.Instance.Proxy;
        // The response task is stored rather than awaited, so this method returns without waiting
        // for the collector.
        WaitingForResponse = request.GetResponseAsync();

        // The returned logger uses the ConfigManagerMainWindow category, and the ActivitySource is
        // the one the tracer provider listens to.
        ILogger<ConfigManagerMainWindow> logger =
            loggerFactory.CreateLogger<ConfigManagerMainWindow>();

        return (logger, activitySource);
    }
}
