using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Trs.WebApp.Host.Interfaces;

/// <summary>
/// Represents Access Management Service
/// </summary>
public interface IAccessManagementService
{
    /// <summary>
    /// Updates camera credentials if the camera is authenticated as the given user
    /// </summary>
    /// <param name="cameraId">Camera guid</param>
    /// <param name="userName">The new user name</param>
    /// <param name="password">The new password</param>
    /// <param name="isService">The user is a service user</param>
    /// <returns>operation result</returns>
    Task UpdateCameraCredentialsAsync(Guid cameraId, string userName, string password, bool isService);

    /// <summary>
    /// Checks whether accessing client is authenticated as the given user
    /// </summary>
    /// <param name="cameraId">Camera guid</param>
    /// <param name="userName">The user to check</param>
    /// <returns>true when is authenticated as the given user otherwise false</returns>
    bool IsCurrentClientAuthenticatedAsUser(Guid cameraId, string userName);

    /// <summary>
    /// Searches for a camera based on its ID and calls back its response.
    /// </summary>
    /// <param name="cameraId">Camera guid</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>detected camera</returns>
    Task<INsDevice> DetectCameraAsync(Guid cameraId, CancellationToken cancellationToken);

    /// <summary>
    /// Update the IPV4 and IPV6 current address
    /// </summary>
    /// <param name="cameraId">Camera guid</param>
    /// <param name="ipv4">The preferred IPV4 address</param>
    /// <param name="ipv6">The preferred IPV6 address</param>
    /// <returns>true when the URL has been changed, otherwise false</returns>
    Task<bool> UpdateCameraUrlAsync(Guid cameraId, string ipv4, string ipv6);
}
