using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mivotra.Config.Openface.Generated.Models;

namespace Ixdalin.Trs.WebApp.Host.Interfaces;

/// <summary>
/// Describes the host service
/// </summary>
public interface IHostService
{
    /// <summary>
    /// Gets the camera service
    /// </summary>
    ICameraService CameraService { get; }

    /// <summary>
    /// Gets the access management service
    /// </summary>
    IAccessManagementService AccessManagementService { get; }

    /// <summary>
    /// Gets the update service
    /// </summary>
    ISoftwareUpdateService SoftwareUpdateService { get; }

    /// <summary>
    /// Submits Telemetry to the target platform monitor
    /// </summary>
    /// <param name="path">The telemetry endpoint path</param>
    /// <param name="data">The json payload to submit</param>
    /// <param name="traceParent">Telemetry traceparent</param>
    /// <param name="traceState">Telemetry tracestate</param>
    /// <param name="cancellationToken">cancellation token</param>
    /// <returns>Operation result</returns>
    Task SubmitTelemetryAsync(string path, string data, string traceParent, string traceState, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the host and camera firmware version information, the last updated timestamp
    /// </summary>
    /// <param name="cancellationToken">cancellationToken</param>
    /// <returns>Operation result</returns>
    Task<HostInfo> GetHostInfoAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Navigate to the specified URL
    /// </summary>
    /// <param name="cameraIds">the cameras ids (leave to null to target the host)</param>
    /// <param name="url">the URL to navigate to</param>
    /// <param name="cancellationToken">cancellationToken</param>
    /// <returns>Operation result</returns>
    Task<HostActionsResult> NavigateAsync(IEnumerable<Guid> cameraIds, Uri url, CancellationToken cancellationToken);
}
