using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mivotra.SoftwareUpdate.Server.Generated.Models;

namespace Ixdalin.Trs.WebApp.Host.Interfaces;

/// <summary>
/// Represents a software update service
/// </summary>
public interface ISoftwareUpdateService
{
    /// <summary>
    /// Gets server capabilities
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>A capabilities result</returns>
    Task<Capabilities> GetCapabilitiesAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Lists all available updates
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of updates</returns>
    Task<IReadOnlyList<UpdateResponse>> GetUpdatesAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Gets the specified update
    /// </summary>
    /// <param name="updateId">Update ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>The update</returns>
    Task<UpdateResponse> GetUpdateAsync(string updateId, CancellationToken cancellationToken);

    /// <summary>
    /// Applies the specified update
    /// </summary>
    /// <param name="updateRequest">update request</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>The operation . ready for being applied</returns>
    Task<StartUpdateJob202Response> StartUpdateAsync(UpdateRequest updateRequest, CancellationToken cancellationToken);

    /// <summary>
    /// Get a stream of status for the specified update
    /// </summary>
    /// <param name="updateId">Update ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>A stream of updates</returns>
    IAsyncEnumerable<UpdateResponse> GetUpdateProgressAsync(string updateId, CancellationToken cancellationToken);
}
