using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Models;
using Mivotra.Config.Openface.Generated.Models;
using Group = Mivotra.Config.Openface.Generated.Models.Group;

namespace Ixdalin.Trs.WebApp.Host.Interfaces;

/// <summary>
/// ICameraService
/// </summary>
public interface ICameraService
{
    /// <summary>
    /// CameraState Changed event
    /// </summary>
    event EventHandler<CameraStateEventArgs> CameraStateChanged;

    /// <summary>
    /// GetCameraAsync
    /// </summary>
    /// <param name="cameraId">CameraId</param>
    /// <param name="cancellationToken">cancellationToken</param>
    /// <returns>Camera</returns>
    Task<Camera> GetCameraAsync(Guid cameraId, CancellationToken cancellationToken);

    /// <summary>
    /// GetGroupedCamerasAsync
    /// </summary>
    /// <param name="cancellationToken">cancellationToken</param>
    /// <returns>Grouped Devices</returns>
    Task<List<Group>> GetGroupedCamerasAsync(CancellationToken cancellationToken);

    /// <summary>
    /// PingAsync
    /// </summary>
    /// <param name="cameraId">CameraId</param>
    /// <param name="cancellationToken">cancellationToken</param>
    /// <returns>Camera</returns>
    Task<Camera> PingAsync(Guid cameraId, CancellationToken cancellationToken);

    /// <summary>
    /// GetSnapshotAsync
    /// </summary>
    /// <param name="cameraId">CameraId</param>
    /// <param name="videoLine">The video line</param>
    /// <param name="width">The snapshot width</param>
    /// <param name="cancellationToken">cancellationToken</param>
    /// <returns>A JPEG snapshot</returns>
    Task<byte[]> GetSnapshotAsync(Guid cameraId, int videoLine, int width, CancellationToken cancellationToken);

    /// <summary>
    /// GetDeviceImageAsync
    /// </summary>
    /// <param name="cameraId">CameraId</param>
    /// <param name="cancellationToken">cancellationToken</param>
    /// <returns>A JPEG snapshot</returns>
    Task<byte[]> GetDeviceImageAsync(Guid cameraId, CancellationToken cancellationToken);

    /// <summary>
    /// Gets a raw rtsp stream
    /// </summary>
    /// <param name="cameraId">CameraId</param>
    /// <param name="videoLine">stream type</param>
    /// <param name="num">stream number</param>
    /// <param name="receiveRtpPacket">callback to be called on received packet</param>
    /// <param name="cancellationToken">cancellationToken</param>
    /// <returns>An IDisposable to control the stream</returns>
    Task<IDisposable> GetStreamAsync(Guid cameraId, int videoLine, int num, Action<byte[]> receiveRtpPacket, CancellationToken cancellationToken);

    /// <summary>
    /// Sends an RCP command
    /// </summary>
    /// <param name="cameraId">CameraId</param>
    /// <param name="opcode">operation code</param>
    /// <param name="payload">The payload</param>
    /// <param name="numDesc">num of descriptor</param>
    /// <param name="cancellationToken">cancellationToken</param>
    /// <returns>Bytes result</returns>
    Task<byte[]> SendRcpCommandAsync(Guid cameraId, uint opcode, int? numDesc, byte[] payload, CancellationToken cancellationToken);

    /// <summary>
    /// Sends a request to the service API
    /// </summary>
    /// <param name="cameraId">CameraId</param>
    /// <param name="request">The request</param>
    /// <param name="cancellationToken">cancellationToken</param>
    /// <returns>HTTP response</returns>
    Task<HttpResponseMessage> SendServiceRequestAsync(Guid cameraId, HttpRequestMessage request, CancellationToken cancellationToken);

    /// <summary>
    /// Reboots the device with the given id
    /// </summary>
    /// <param name="cameraId">CameraId</param>
    /// <param name="cancellationToken">cancellationToken</param>
    /// <returns>Operation result</returns>
    Task<OperationResult> RebootAsync(Guid cameraId, CancellationToken cancellationToken);
}
