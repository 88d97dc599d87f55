/*
 * Extends the configured service definitions with built-in ones: a Custom AI entry per deployment
 * stage, a telemetry ingest service and a software-update service, all under the same services
 * base path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Trs.WebApp.Host.Models;
using Mivotra.Config.Openface.Generated.Models;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

internal sealed class ServicesConfig
{
    internal const string ServicesBasePath = "/api/v1/services";

    internal const string TelemetryServiceId = "telemetry-direct-ingest";

    internal const string SoftwareUpdateServiceId = "software-update";

    internal static readonly Uri TelemetryServiceUrl = new("https://telemetry.example/telemetry/http/");

    internal static readonly Uri SoftwareUpdateServiceUrl = new("/", UriKind.Relative);

    /// <summary>
    /// Both stage maps must hold every Stage value, because AddDefaultServices indexes them for
    /// each enum member and a missing key throws KeyNotFoundException.
    /// </summary>
    internal static readonly IDictionary<Stage, string> CustomAiServiceIds = new Dictionary<Stage, string>
        {
            { Stage.Prod, "custom-ai" },
            { Stage.Qa, "custom-ai-qa" },
            { Stage.Dev, "custom-ai-dev" }
        };

    internal static readonly IDictionary<Stage, Uri> CustomAiServiceUrls = new Dictionary<Stage, Uri>
        {
            { Stage.Prod, new("https://config.custom-ai.example") },
            { Stage.Qa, new("https://config.qa-custom-ai.example") },
            { Stage.Dev, new("https://config.dev-custom-ai.example") }
       };

    internal static IEnumerable<ServiceDefinition> AddDefaultServices(IEnumerable<ServiceDefinition> serviceDefinitions, OAuth2Provider garnerexIdOAuth2Provider)
    {
        // Select is lazy, so the lookups and ServiceDefinition construction run only when the
        // returned sequence is enumerated, and again on every enumeration.
        var customAiServices = Enum.GetValues(typeof(Stage))
            .Cast<Stage>()
            .Select(stage =>
            {
                // Stage names are upper-cased for display; Stage.Qa gives "Custom AI QA" and "QA
                // instance of Custom AI Service".
                var stageName = Enum.GetName(typeof(Stage), stage)?.ToUpperInvariant();
                return new ServiceDefinition(
                CustomAiServiceIds[stage],
                $"Custom AI {stageName}",
                $"{stageName} instance of Custom AI Service",
                stage,
                ServicesBasePath,
                CustomAiServiceUrls[stage],
                OAuth2Provider: garnerexIdOAuth2Provider,
                IsLocal: false);
            });
        // The caller's definitions come first in their own order, then the Custom AI entries in
        // enum order, then telemetry, then software update; ids are not de-duplicated.
        serviceDefinitions = serviceDefinitions.Concat(customAiServices);
        serviceDefinitions = serviceDefinitions.Concat(
        [
            new ServiceDefinition(TelemetryServiceId, "Telemetry Ingest", "Telemetry ingest service - consent-free", Stage.Prod, ServicesBasePath,
                TelemetryServiceUrl, null),
        ]);
        serviceDefinitions = serviceDefinitions.Concat(
        [
            new ServiceDefinition(SoftwareUpdateServiceId, "Software Update Service", "Service for managing software updates", Stage.Prod, ServicesBasePath,
                SoftwareUpdateServiceUrl, null, true)
        ]);
        return serviceDefinitions;
    }
}
