/*
 * Written for the build: RCP commands through ICameraService as the controllers call them. SendRcpCommandResultAsync
 * turns the reply or the failure into an OperationResult (the reply as application/octet-stream; 423 when the camera
 * wants its initial password, 404 for an unknown camera, 408 on timeout, the command's status on RCP errors).
 */
using Ixdalin.Trs.WebApp.Host.Exceptions;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Mivotra.Config.Openface.Generated.Models;

namespace Ixdalin.Trs.WebApp.Host.Extensions;

internal static class CameraServiceExtensions
{
    public static async Task<OperationResult> SendRcpCommandResultAsync(this ICameraService cameraService, Guid cameraId, uint opcode, int numDesc, byte[]? payload, CancellationToken cancellationToken)
    {
        try
        {
            var reply = await cameraService.SendRcpCommandAsync(cameraId, opcode, numDesc, payload, cancellationToken).ConfigureAwait(false);
            return OperationResultFactory.CreateOctetStream(reply ?? Array.Empty<byte>());
        }
        catch (InitialPasswordRequiredException ex)
        {
            return OperationResultFactory.CreateLocked("Initial password not set", ex.Message);
        }
        catch (CameraNotFoundException)
        {
            return OperationResultFactory.CreateCameraNotFound(cameraId);
        }
        catch (OperationCanceledException)
        {
            return OperationResultFactory.CreateRequestTimeout("RCP command timeout", $"Camera {cameraId} did not answer command 0x{opcode:X} in time.");
        }
        catch (RcpCommandException ex)
        {
            return OperationResultFactory.CreateProblemDetails(ex.StatusCode ?? 500, "RCP command failed", $"Command 0x{opcode:X} failed for camera {cameraId}.");
        }
    }

    /// <summary>Sends a raw RCP request and returns the reply payload.</summary>
    public static Task<byte[]> RawCameraProtocolRequestAsync(this ICameraService cameraService, Guid cameraId, uint opcode, int numDesc, int sessionId, bool waitForReply, byte[]? payload, CancellationToken cancellationToken)
        => cameraService.SendRcpCommandAsync(cameraId, opcode, numDesc, payload, cancellationToken);
}
