/*
 * Adapts a device service into the camera operations the web host calls. Most methods look up a
 * camera by id through the device service, hand the work to that camera's device object, and log
 * each step. The Task-of-data methods log failures and rethrow them. The OperationResult methods
 * instead turn failures into status-coded results with problem details. Camera state changes from
 * the device service are re-raised as CameraStateChanged; the constructor subscribes and Dispose
 * unsubscribes. Snapshot and device-image bytes are reworked with System.Drawing, and PingAsync
 * sends a fixed RCP command to work out a state and push it back to the device service.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Ixdalin.Trs.WebApp.Host.Exceptions;
using Mivotra.Config.ConfigManager.WebAppsHost;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.Openface.Generated.Models;
using Mivotra.Config.ConfigManager.WebAppsHost.Exceptions;
using Newtonsoft.Json;

namespace Mivotra.Config.ConfigManager.WebAppsHost
{
    internal class RcppCameraService : ICameraService, IDisposable
    {
        /// <summary>
        /// Status 423 (Locked), used by the OperationResult overload of SendRcpCommandAsync when
        /// the device rejects the auth level while it is still in initial-password mode.
        /// </summary>
        private const HttpStatusCode HttpStatusLocked = (HttpStatusCode)423;

        private readonly IDeviceService m_deviceService;
        private readonly ILogger m_logger;

        public event EventHandler<CameraStateEventArgs> CameraStateChanged;

        public RcppCameraService(ILoggerProvider loggerProvider, IDeviceService deviceService)
        {
            // The logger stays null when no provider is given, which is why every log call in this
            // class goes through the null-conditional operator.
            m_logger = loggerProvider?.CreateLogger(typeof(RcppCameraService).FullName);
            // The device service is required: every lookup, the state relay and Dispose all use
            // it.
            m_deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            // Keeps this instance subscribed to the device service's state changes until Dispose
            // removes the handler.
            m_deviceService.OnCameraStateChanged += OnCameraStateChanged;
        }

        /// <summary>
        /// Relays a device-service state change to this class's subscribers, wrapping the camera in
        /// CameraStateEventArgs with this service as the sender.
        /// </summary>
        private void OnCameraStateChanged(Camera camera)
        {
            m_logger?.LogInformation($"Camera state changed {camera.Id}, new state: {camera.State}");
            CameraStateChanged?.Invoke(this, new CameraStateEventArgs(camera));
        }

        /// <summary>
        /// Returns the camera model from GetCameraModel, not the device-side camera that the other
        /// methods fetch with GetCamera. A null lookup becomes CameraNotFoundException. The catch
        /// below logs that exception as an error and then rethrows it, so a missing camera is
        /// logged twice: once as a warning and once as an error.
        /// </summary>
        public async Task<Openface.Generated.Models.Camera> GetCameraAsync(Guid cameraId, CancellationToken cancellationToken)
        {
            m_logger?.LogInformation($"GetCameraAsync called with cameraId: {cameraId}");
            try
            {
                var camera = await m_deviceService.GetCameraModel(cameraId);
                if (camera == null)
                {
                    m_logger?.LogWarning($"Camera not found for cameraId: {cameraId}");
                    throw new CameraNotFoundException();
                }

                // The whole model is serialized to indented JSON only for the next log line, and
                // this happens on every successful call.
                var cameraJson = JsonConvert.SerializeObject(camera, Formatting.Indented);
                m_logger?.LogInformation($"GetCameraAsync returning camera: {cameraJson}");
                return camera;
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, $"Error in GetCameraAsync for cameraId: {cameraId}");
                throw;
            }
        }

        /// <summary>
        /// Returns the device service's groups unchanged; a null list is logged as 0 groups and is
        /// returned as null.
        /// </summary>
        public async Task<System.Collections.Generic.List<Openface.Generated.Models.Group>> GetGroupedCamerasAsync(CancellationToken cancellationToken)
        {
            m_logger?.LogInformation("GetGroupedCamerasAsync called");
            try
            {
                var groups = await m_deviceService.Groups();
                m_logger?.LogInformation($"GetGroupedCamerasAsync returning {groups?.Count ?? 0} groups");
                var groupsJson = JsonConvert.SerializeObject(groups, Formatting.Indented);
                m_logger?.LogDebug($"Groups data: {groupsJson}");
                return groups;
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, "Error in GetGroupedCamerasAsync");
                throw;
            }
        }

        /// <summary>
        /// Looks up the device-side camera, whose Device and VideoLine select the physical device
        /// and channel for the RTSP WebSocket.
        /// </summary>
        public async Task<WebSocket> GetRtspWebSocket(Guid cameraId, CancellationToken cancellationToken)
        {
            m_logger?.LogInformation($"GetRtspWebSocket called with cameraId: {cameraId}");
            try
            {
                var camera = await m_deviceService.GetCamera(cameraId);
                if (camera == null)
                {
                    m_logger?.LogWarning($"Camera not found for cameraId: {cameraId}");
                    throw new CameraNotFoundException();
                }

                m_logger?.LogInformation($"GetRtspWebSocket - Camera line: {camera.VideoLine}");
                var webSocketTask = camera.Device.GetRtspWebSocket(camera.VideoLine, cancellationToken);
                // The task is awaited before Result is read, so any device failure is thrown here
                // as the original exception, and Result then returns without blocking.
                await webSocketTask;

                m_logger?.LogInformation($"GetRtspWebSocket - WebSocket obtained successfully for cameraId: {cameraId}");
                return webSocketTask.Result;
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, $"Error in GetRtspWebSocket for cameraId: {cameraId}");
                throw;
            }
        }

        public async Task<byte[]> GetSnapshotAsync(Guid cameraId, int width, CancellationToken cancellationToken)
        {
            m_logger?.LogInformation($"GetSnapshotAsync called with cameraId: {cameraId}, width: {width}");
            try
            {
                var camera = await m_deviceService.GetCamera(cameraId);
                if (camera == null)
                {
                    m_logger?.LogWarning($"Camera not found for cameraId: {cameraId}");
                    throw new CameraNotFoundException();
                }

                m_logger?.LogInformation($"GetSnapshotAsync - Camera line: {camera.VideoLine}");
                // Maps a minimum pixel width to the size code sent to the device. Keys are listed
                // in ascending order because the selection below takes the first key at or above
                // the requested width.
                var allowedSizes = new Dictionary<int, string>
                {
                    {0, "S"},
                    {256, "M"},
                    {512, "L"},
                    {1280, "720"},
                    {1920, "1080"},
                    {2992, "5MP"},
                    {3000, "MAX"}
                };

                // Relies on the dictionary enumerating in insertion order. Width 300 picks
                // 512/"L". Width 0 or a negative width picks 0/"S". Width 4000 matches no key, so
                // DefaultIfEmpty falls back to the last entry, 3000/"MAX".
                var selectedSize = allowedSizes.Where(kvp => kvp.Key >= width).DefaultIfEmpty(allowedSizes.Last()).First();
                m_logger?.LogInformation($"GetSnapshotAsync - Selected image size: {selectedSize.Value} (key: {selectedSize.Key}) for requested width: {width}");

                var data = await camera.Device.GetSnapshot(camera.VideoLine, selectedSize.Value, cancellationToken);

                m_logger?.LogInformation($"GetSnapshotAsync - Snapshot received, size: {data?.Length ?? 0} bytes");

                // An empty or missing snapshot gives a null result rather than an exception.
                if (data == null || data.Length == 0)
                {
                    m_logger?.LogWarning($"GetSnapshotAsync - No snapshot data received for cameraId: {cameraId}");
                    return null;
                }

                // Image.FromStream needs its source stream to stay open while the image is in use,
                // so the memory stream's using block encloses all work on the image.
                using (var inputStream = new MemoryStream(data))
                {
                    using (var image = Image.FromStream(inputStream))
                    {
                        m_logger?.LogInformation($"GetSnapshotAsync - Original image dimensions: {image.Width}x{image.Height}");
                        // Resizes only when a positive width was asked for and the device image
                        // differs from it. Width 0, or an exact match, falls through and returns
                        // the device's bytes without re-encoding.
                        if (width > 0 && image.Width != width)
                        {
                            // Keeps the aspect ratio. For example, 1920x1080 scaled to width 512
                            // gives 1080 / 1920 * 512 = 288, and Math.Max keeps the height at
                            // least 1 pixel for very wide images.
                            int newHeight = Math.Max(1, (int)((float)image.Height / image.Width * width));
                            m_logger?.LogInformation($"GetSnapshotAsync - Resizing image to {width}x{newHeight}");
                            
                            using (var resizedImage = new Bitmap(width, newHeight))
                            {
                                using (var graphics = Graphics.FromImage(resizedImage))
                                {
                                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                    graphics.SmoothingMode = SmoothingMode.HighQuality;
                                    graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                                    graphics.CompositingQuality = CompositingQuality.HighQuality;
                                    
                                    graphics.DrawImage(image, 0, 0, width, newHeight);
                                    
                                    using (var outputStream = new MemoryStream())
                                    {
                                        // A resized snapshot is always re-encoded as JPEG,
                                        // whatever format the device sent.
                                        resizedImage.Save(outputStream, ImageFormat.Jpeg);
                                        var result = outputStream.ToArray();
                                        m_logger?.LogInformation($"GetSnapshotAsync - Resized image size: {result.Length} bytes");
                                        return result;
                                    }
                                }
                            }
                        }
                        m_logger?.LogInformation("GetSnapshotAsync - Image width matches requested, no resize needed");
                    }
                }

                // Reached when no resize happened; the bytes returned are exactly what the device
                // produced.
                m_logger?.LogInformation($"GetSnapshotAsync - Returning original snapshot, size: {data.Length} bytes");
                return data;
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, $"Error in GetSnapshotAsync for cameraId: {cameraId}");
                throw;
            }
        }

        /// <summary>
        /// Unlike GetSnapshotAsync, the device returns a decoded Image here, so the bytes sent back
        /// are always produced by re-encoding it.
        /// </summary>
        public async Task<byte[]> GetDeviceImageAsync(Guid cameraId, CancellationToken cancellationToken)
        {
            m_logger?.LogInformation($"GetDeviceImageAsync called with cameraId: {cameraId}");
            try
            {
                var camera = await m_deviceService.GetCamera(cameraId);
                if (camera == null)
                {
                    m_logger?.LogWarning($"Camera not found for cameraId: {cameraId}");
                    throw new CameraNotFoundException();
                }

                m_logger?.LogInformation($"GetDeviceImageAsync - Camera line: {camera.VideoLine}");
                var image = await camera.Device.GetDeviceImage(cancellationToken);

                if (image == null)
                {
                    m_logger?.LogWarning($"GetDeviceImageAsync - No device image received for cameraId: {cameraId}");
                    return null;
                }

                m_logger?.LogInformation($"GetDeviceImageAsync - Device image received, dimensions: {image.Width}x{image.Height}, format: {image.RawFormat}");

                using (var outputStream = new MemoryStream())
                {
                    // JPEG has no alpha channel, so an image that may contain transparency is
                    // first drawn over a white canvas of the same size and then saved as JPEG.
                    if (HasTransparency(image))
                    {
                        m_logger?.LogInformation("GetDeviceImageAsync - Image has transparency, converting to JPEG with white background");
                        using (var newImage = new Bitmap(image.Width, image.Height))
                        {
                            using (var graphics = Graphics.FromImage(newImage))
                            {
                                graphics.Clear(Color.White);
                                graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                            }
                            newImage.Save(outputStream, ImageFormat.Jpeg);
                        }
                    }
                    else
                    {
                        m_logger?.LogInformation("GetDeviceImageAsync - Image has no transparency, saving in original format");
                        // Images without alpha are re-encoded in the format they were decoded
                        // from, as reported by RawFormat.
                        image.Save(outputStream, image.RawFormat); 
                    }

                    var result = outputStream.ToArray();
                    m_logger?.LogInformation($"GetDeviceImageAsync - Returning device image, size: {result.Length} bytes");
                    return result;
                }
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, $"Error in GetDeviceImageAsync for cameraId: {cameraId}");
                throw;
            }
        }

        /// <summary>
        /// Reports whether the image can carry alpha, judged from its pixel format or its HasAlpha
        /// flag, not whether any pixel is actually transparent. A fully opaque 32bpp ARGB image
        /// still returns true and so gets the white-background JPEG path.
        /// </summary>
        private bool HasTransparency(Image image)
        {
            if (image.PixelFormat == PixelFormat.Format32bppArgb ||
            image.PixelFormat == PixelFormat.Format32bppPArgb ||
            image.PixelFormat == PixelFormat.Format16bppArgb1555)
            {
                return true;
            }

            if ((image.Flags & (int)ImageFlags.HasAlpha) != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts a stream on the camera's video line and stream index. RTP packets go to
        /// receiveRtpPacket, and the caller holds the returned IDisposable handle.
        /// </summary>
        public async Task<IDisposable> GetStreamAsync(Guid cameraId, int streamIndex, Action<byte[]> receiveRtpPacket, CancellationToken cancellationToken)
        {
            m_logger?.LogInformation($"GetStreamAsync called with cameraId: {cameraId}");
            try
            {
                var camera = await m_deviceService.GetCamera(cameraId);
                if (camera == null)
                {
                    m_logger?.LogWarning($"Camera not found for cameraId: {cameraId}");
                    throw new CameraNotFoundException();
                }

                m_logger?.LogInformation($"GetStreamAsync - Camera line: {camera.VideoLine}");
                var stream = await camera.Device.Stream(camera.VideoLine, streamIndex, receiveRtpPacket, cancellationToken);

                m_logger?.LogInformation($"GetStreamAsync - Stream started successfully for cameraId: {cameraId}");
                return stream;
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, $"Error in GetStreamAsync for cameraId: {cameraId}");
                throw;
            }
        }

        /// <summary>
        /// Throwing variant: a null numericDescriptor is sent as 0, the body stream is passed
        /// through as-is and stays owned by the caller, and any error is logged and rethrown.
        /// </summary>
        public async Task<byte[]> SendRcpCommandAsync(Guid cameraId, uint opcode, int? numericDescriptor, Stream body, CancellationToken cancellationToken)
        {
            m_logger?.LogInformation($"SendRcpCommandAsync called with cameraId: {cameraId}, opcode: {opcode}, numericDescriptor: {numericDescriptor}");
            try
            {
                var camera = await m_deviceService.GetCamera(cameraId);
                if (camera == null)
                {
                    m_logger?.LogWarning($"Camera not found for cameraId: {cameraId}");
                    throw new CameraNotFoundException();
                }

                m_logger?.LogInformation($"SendRcpCommandAsync - Camera line: {camera.VideoLine}");
                var result = await camera.Device.DoRcppRequest(opcode, numericDescriptor.GetValueOrDefault(), body, cancellationToken);

                m_logger?.LogInformation($"SendRcpCommandAsync - RCP command completed, result size: {result?.Length ?? 0} bytes");
                return result;
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, $"Error in SendRcpCommandAsync for cameraId: {cameraId}, opcode: {opcode}, exception {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Callback variant: the RCP exchange's outcome is turned into an OperationResult, handed
        /// to the callback if one is given, and also returned. Only the camera lookup before the
        /// try block can still throw.
        /// </summary>
        public async Task<Mivotra.Config.Openface.Generated.Models.OperationResult> SendRcpCommandAsync(Guid cameraId, uint opcode, int? numDesc, byte[] payload, Action<Guid, Mivotra.Config.Openface.Generated.Models.OperationResult> callback, System.Threading.CancellationToken cancellationToken)
        { 
            var camera = await m_deviceService.GetCamera(cameraId);
            if (camera == null)
            {
                m_logger?.LogWarning($"Camera not found for cameraId: {cameraId}");
                var opr1 = CreateProblemResult(System.Net.HttpStatusCode.NotFound, "Camera was not found");
                callback?.Invoke(cameraId, opr1);
                return opr1;
            }

            // The payload is wrapped in a stream only when present; the finally block disposes it
            // on every path through the try.
            var ms = payload != null ? new MemoryStream(payload) : null;
            try
            {
                m_logger?.LogInformation($"SendRcpCommandAsync - Camera line: {camera.VideoLine}");
                var result = await camera.Device.DoRcppRequest(opcode, numDesc.GetValueOrDefault(), ms, cancellationToken);

                m_logger?.LogInformation($"SendRcpCommandAsync - RCP command completed, result size: {result?.Length ?? 0} bytes");

                // build OperationResult
                HttpStatusCode statusCode = result == null || result.Length == 0
                    ? HttpStatusCode.NoContent
                    : HttpStatusCode.OK;

                var opr = CreateResult(statusCode, contentType: "application/octet-stream", body: result);
                callback?.Invoke(cameraId, opr);
                return opr;
            }
            catch(TaskCanceledException)
            {
                var opr1 = CreateProblemResult(System.Net.HttpStatusCode.RequestTimeout, "Communication timeout",
                    "The request timed out while waiting for a response from the camera.");
                callback?.Invoke(cameraId, opr1);
                return opr1;
            }
            catch (RcppException rcppEx)
            {
                m_logger?.LogError(rcppEx, $"RcppException in SendRcpCommandAsync for cameraId: {cameraId}, opcode: {opcode}, exception {rcppEx.Message}");
                var statusCode = HttpStatusCode.InternalServerError;
                string title = "Exception";
                string details = rcppEx.Message;
                // An auth-level rejection while the device is still in initial-password mode
                // becomes 423 with no detail text. Every other RcppException becomes 500 with the
                // exception message.
                if (rcppEx.ErrorCode == RcppException.RcppErrorCode.InvalidAuthLevel && camera.Device.InitialPasswordMode)
                {
                    statusCode = HttpStatusLocked;
                    title = "Initial password not set";
                    details = null;
                }
                var opr = CreateProblemResult(statusCode, title, details);
                callback?.Invoke(cameraId, opr);
                return opr;
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, $"Exception in SendRcpCommandAsync for cameraId: {cameraId}, opcode: {opcode}, exception {ex.Message}");
                var opr = CreateProblemResult(HttpStatusCode.InternalServerError, "Exception", ex.Message);
                callback?.Invoke(cameraId, opr);
                return opr;
            }
            finally
            {
                ms?.Dispose();
            }
        }

        /// <summary>
        /// A missing camera gives a 404 problem result. Otherwise the reboot is awaited and an
        /// empty 200 is returned. Exceptions from Reboot are not caught and reach the caller.
        /// </summary>
        public async Task<Mivotra.Config.Openface.Generated.Models.OperationResult> RebootAsync(Guid cameraId, CancellationToken cancellationToken)
        {
            var camera = await m_deviceService.GetCamera(cameraId);

            if (camera == null)
            {
                m_logger?.LogWarning($"Camera not found for cameraId: {cameraId}");
                return CreateProblemResult(System.Net.HttpStatusCode.NotFound, "Camera was not found");
            }

            await camera.Device.Reboot(cancellationToken);

            return CreateResult(System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Success envelope: Status carries the numeric HTTP code, and the content type defaults to
        /// JSON with no body.
        /// </summary>
        private Mivotra.Config.Openface.Generated.Models.OperationResult CreateResult(
            HttpStatusCode statusCode,
            string contentType = "application/json",
            object body = null)
        {
            return new Mivotra.Config.Openface.Generated.Models.OperationResult
            {
                Status = (int)statusCode,
                ContentType = contentType,
                Body = body
            };
        }

        /// <summary>
        /// Error envelope: the status code is written both on the envelope and inside the
        /// ProblemDetails body, and the content type marks the body as problem JSON.
        /// </summary>
        private Mivotra.Config.Openface.Generated.Models.OperationResult CreateProblemResult(
            HttpStatusCode statusCode,
            string title,
            string detail = null)
        {
            return new Mivotra.Config.Openface.Generated.Models.OperationResult
            {
                Status = (int)statusCode,
                ContentType = "application/problem+json",
                Body = new ProblemDetails
                {
                    Status = (int)statusCode,
                    Title = title,
                    Detail = detail
                }
            };
        }

        /// <summary>
        /// A missing camera yields an empty Camera model, not an exception. The event below is
        /// raised only for cameras that exist.
        /// </summary>
        public async Task<Mivotra.Config.Openface.Generated.Models.Camera> PingAsync(Guid cameraId, CancellationToken cancellationToken)
        {
            var camera = await m_deviceService.GetCamera(cameraId);
            if (camera == null)
            {
                m_logger?.LogWarning($"Camera not found for cameraId: {cameraId}");
                return new Mivotra.Config.Openface.Generated.Models.Camera();
            }

            // This starting value is always replaced by one of the branches below.
            Camera.StateEnum cameraState = Camera.StateEnum.Ok;
            try
            {
                // The five arguments bind to the Stream overload with a null body, so RCP errors
                // come back as exceptions rather than as an OperationResult. Success marks the
                // camera Ready.
                await SendRcpCommandAsync(cameraId, 0x002F0830, 0, null, cancellationToken);
                cameraState = Camera.StateEnum.Ready; 
            }
            catch (RcppException ex)
            {
                // The RCP error code picks the state; any other failure, such as the camera
                // disappearing between lookups, gives Unknown.
                cameraState = RcppException.GetCameraState(ex.ErrorCode);
            }
            catch (Exception)
            {
                cameraState = Camera.StateEnum.Unknown;
            }

            // The model is fetched again so the returned object and the event carry the newly
            // worked-out state.
            var cameraModel = await m_deviceService.GetCameraModel(cameraId);
            cameraModel.State = cameraState;
            // Pushes the state back into the device service after converting it with
            // DeviceService.MapStateReverse, then notifies this class's own subscribers.
            m_deviceService.HandleCameraStateChanged(cameraId, DeviceService.MapStateReverse(cameraState));
            CameraStateChanged?.Invoke(this, new CameraStateEventArgs(cameraModel));

            return cameraModel;
        }

        /// <summary>
        /// Only detaches the handler added in the constructor; the device service itself is not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            m_deviceService.OnCameraStateChanged -= OnCameraStateChanged;
        }
    }
}
