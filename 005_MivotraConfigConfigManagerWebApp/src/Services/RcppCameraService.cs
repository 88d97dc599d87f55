/*
 * Adapts a device service to the camera service contract: each public operation looks a device or
 * camera model up by Guid through the injected IDeviceService. It then either returns that model
 * or calls the device's Interop object for snapshots, device images, streams, RCP commands, HTTP
 * requests and reboots. Snapshots and device images are reworked with System.Drawing, by resizing
 * or by flattening onto white, and both can come back as JPEG. Camera state reaches
 * CameraStateChanged subscribers in two ways: device service events are re-raised, and RebootAsync
 * and PingAsync raise their own. The constructor subscribes to the device service event and
 * Dispose removes that subscription.
 */
using Ixdalin.Trs.WebApp.Host.Exceptions;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.ConfigManager.WebAppsHost.Converters;
using Mivotra.Config.ConfigManager.WebAppsHost.Exceptions;
using Mivotra.Config.ConfigManager.WebAppsHost.Interfaces;
using Mivotra.Config.Openface.Generated.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Camera = Mivotra.Config.Openface.Generated.Models.Camera;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Services
{
    internal class RcppCameraService : ICameraService, IDisposable
    {
        public event EventHandler<CameraStateEventArgs> CameraStateChanged;

        private readonly IDeviceService m_deviceService;
        /// <summary>
        /// Null when no logger provider is given; every log call uses the null-conditional
        /// operator, so logging is then skipped without errors.
        /// </summary>
        private readonly ILogger m_logger;

        public RcppCameraService(ILoggerProvider loggerProvider, IDeviceService deviceService)
        {
            m_logger = loggerProvider?.CreateLogger(typeof(RcppCameraService).FullName);
            m_deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));

            // From here on the device service holds a reference to this instance through the
            // handler until Dispose unsubscribes it.
            m_deviceService.OnCameraStateChanged += OnCameraStateChanged;
        }

        private void OnCameraStateChanged(object sender, CameraStateEventArgs e)
        {
            var camera = e.Camera;
            m_logger?.LogInformation($"Camera state changed {camera.Id}, new state: {camera.State}");
            // Re-raised with this service as sender, wrapping the same camera object in fresh
            // event args, so subscribers of this service need not know the device service.
            CameraStateChanged?.Invoke(this, new CameraStateEventArgs(camera));
        }

        public async Task<Camera> GetCameraAsync(Guid cameraId, CancellationToken cancellationToken)
        {
            m_logger?.LogInformation($"GetCameraAsync called with cameraId: {cameraId}");
            try
            {
                var camera = await m_deviceService.GetCameraModel(cameraId);
                // cameraId is actually device Id
                if (camera is null)
                {
                    m_logger?.LogWarning($"Camera not found for cameraId: {cameraId}");
                    // The not-found exception is thrown inside the try, so it also passes through
                    // the catch below and is logged as an error before being rethrown unchanged.
                    throw new CameraNotFoundException();
                }

                // The model is serialized to indented JSON only for the information log; the
                // object returned is the one from the device service.
                var json = JsonConvert.SerializeObject(camera, Formatting.Indented);
                m_logger?.LogInformation($"GetCameraAsync returning camera: {json}");

                return camera;
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, $"Error in GetCameraAsync for cameraId: {cameraId}");
                throw;
            }
        }

        public async Task<List<Group>> GetGroupedCamerasAsync(CancellationToken cancellationToken)
        {
            m_logger?.LogInformation("GetGroupedCamerasAsync called");
            try
            {
                var groups = await m_deviceService.Groups();

                // groups may be null; the count then logs as 0 and null is passed back to the
                // caller.
                m_logger?.LogInformation($"GetGroupedCamerasAsync returning {groups?.Count ?? 0} groups");

                // Serialization runs whatever the log level is, while the resulting text is
                // written only at Debug level.
                var json = JsonConvert.SerializeObject(groups, Formatting.Indented);
                m_logger?.LogDebug("Groups data: " + json);
                return groups;
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, "Error in GetGroupedCamerasAsync");
                throw;
            }
        }

        public async Task<byte[]> GetSnapshotAsync(Guid deviceId, int videoLine, int width, CancellationToken cancellationToken)
        {
            m_logger?.LogInformation($"GetSnapshotAsync called with deviceId: {deviceId}, videoLine: {videoLine}, width: {width}");

            try
            {
                // Unlike GetCameraAsync, this looks up the device object, whose Interop member
                // carries the calls made to the device.
                var device = await m_deviceService.GetDevice(deviceId);
                if (device is null)
                {
                    m_logger?.LogWarning($"Device not found for deviceId: {deviceId}");
                    throw new CameraNotFoundException();
                }

                m_logger?.LogInformation($"GetSnapshotAsync - Camera line: {videoLine}");

                // Based on observed mappings, purpose:
                // 0 => "S"
                // 256 => "M"
                // 512 => "L"
                // 1280 => "720"
                // 1920 => "1080"
                // 2992 => "5MP"
                // 3000 => "MAX".
                var imageSizeMapping = new Dictionary<int, string>
                {
                    { 0, "S" },
                    { 256, "M" },
                    { 512, "L" },
                    { 1280, "720" },
                    { 1920, "1080" },
                    { 2992, "5MP" },
                    { 3000, "MAX" }
                };

                // Find the appropriate size based on requested width
                var selectedSize = imageSizeMapping.Where(kvp => kvp.Key >= width).FirstOrDefault();

                // selectedSize is the first enumerated entry whose key is at least width: width
                // 300 gives key 512 and "L", width 0 or any negative width gives key 0 and "S",
                // and width 2000 gives key 2992 and "5MP". Above 3000 no entry matches, so
                // FirstOrDefault yields the default pair with key 0 and a null value, which this
                // log shows before the fallback below.
                m_logger?.LogInformation($"GetSnapshotAsync - Selected image size: {selectedSize.Value} (key: {selectedSize.Key}) for requested width: {width}");

                // Default to MAX if no appropriate size is found
                var imageSizeString = selectedSize.Value ?? "MAX";

                // The size string only chooses which image size the device is asked for; the
                // requested width is applied afterwards by resizing, so the device image need not
                // match it exactly.
                var data = await device.Interop.GetSnapshot(videoLine, imageSizeString, cancellationToken);

                m_logger?.LogInformation($"GetSnapshotAsync - Snapshot received, size: {data?.Length ?? 0} bytes");

                // A null or empty snapshot returns null rather than throwing, so callers must
                // handle a null array.
                if (data is null || data.Length == 0)
                {
                    m_logger?.LogWarning($"GetSnapshotAsync - No snapshot data received for deviceId: {deviceId}");
                    return null;
                }

                // Resize the image if necessary
                using (var ms = new MemoryStream(data))
                using (var originalImage = Image.FromStream(ms))
                {
                    m_logger?.LogInformation($"GetSnapshotAsync - Original image dimensions: {originalImage.Width}x{originalImage.Height}");


                    // Resizing happens only for a positive width that differs from the decoded
                    // width, both when shrinking and when enlarging. Width 0 or less, or an exact
                    // match, returns the device bytes untouched, in whatever format the device
                    // sent.
                    if (width > 0 && originalImage.Width != width)
                    {
                        var aspectRatio = (float)originalImage.Height / originalImage.Width;
                        // Height keeps the aspect ratio and is truncated, with a floor of one
                        // pixel: a 1920x1080 image at width 512 gives ratio 0.5625 and height 288,
                        // and a very wide strip whose height would truncate to 0 gets 1.
                        var newHeight = Math.Max(1, (int)(width * aspectRatio));

                        m_logger?.LogInformation($"GetSnapshotAsync - Resizing image to {width}x{newHeight}");

                        using (var resizedImage = new Bitmap(width, newHeight))
                        using (var graphics = Graphics.FromImage(resizedImage))
                        {
                            // These quality settings trade drawing speed for smoother scaling of
                            // the image drawn below.
                            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            graphics.SmoothingMode = SmoothingMode.HighQuality;
                            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            graphics.CompositingQuality = CompositingQuality.HighQuality;

                            graphics.DrawImage(originalImage, 0, 0, width, newHeight);

                            using (var outputStream = new MemoryStream())
                            {
                                // The resized result is always JPEG encoded, whatever format the
                                // device returned.
                                resizedImage.Save(outputStream, ImageFormat.Jpeg);
                                var resizedData = outputStream.ToArray();

                                m_logger?.LogInformation($"GetSnapshotAsync - Resized image size: {resizedData.Length} bytes");
                                // Returning from inside the using blocks disposes the output
                                // stream, graphics, bitmap, decoded image and input stream on the
                                // way out.
                                return resizedData;
                            }
                        }
                    }
                    else
                    {
                        m_logger?.LogInformation("GetSnapshotAsync - Image width matches requested, no resize needed");
                    }
                }

                // Reached only when no resize was needed; data is the same array that was received
                // from the device.
                m_logger?.LogInformation($"GetSnapshotAsync - Returning original snapshot, size: {data.Length} bytes");
                return data;
            }
            catch (Exception ex)
            {
                // Failures in Image.FromStream, such as bytes that do not decode as an image, also
                // end up here and are rethrown after logging.
                m_logger?.LogError(ex, $"Error in GetSnapshotAsync for deviceId: {deviceId}");
                throw;
            }
        }

        public async Task<byte[]> GetDeviceImageAsync(Guid deviceId, CancellationToken cancellationToken)
        {
            m_logger?.LogInformation($"GetDeviceImageAsync called with deviceId: {deviceId}");

            try
            {
                var device = await m_deviceService.GetDevice(deviceId);
                if (device is null)
                {
                    m_logger?.LogWarning($"Device not found for deviceId: {deviceId}");
                    throw new CameraNotFoundException();
                }

                // The device returns an Image object rather than bytes; a null image yields a null
                // result instead of an exception.
                var image = await device.Interop.GetDeviceImage(cancellationToken);
                if (image is null)
                {
                    m_logger?.LogWarning($"GetDeviceImageAsync - No device image received for deviceId: {deviceId}");
                    return null;
                }

                m_logger?.LogInformation($"GetDeviceImageAsync - Device image received, dimensions: {image.Width}x{image.Height}, format: {image.RawFormat}");

                using (var ms = new MemoryStream())
                {
                    // Check if the image has transparency
                    if (HasTransparency(image))
                    {
                        m_logger?.LogInformation("GetDeviceImageAsync - Image has transparency, converting to JPEG with white background");

                        // Create a new bitmap with white background
                        using (var bitmap = new Bitmap(image.Width, image.Height))
                        {
                            // The graphics object is disposed in its own block before bitmap.Save,
                            // so all drawing is finished on the bitmap by the time it is encoded.
                            using (var graphics = Graphics.FromImage(bitmap))
                            {
                                // Clearing to white first makes transparent areas of the image
                                // white in the JPEG, which has no alpha channel; otherwise they
                                // would take whatever the new bitmap's empty pixels encode to.
                                graphics.Clear(System.Drawing.Color.White);
                                graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                            }
                            bitmap.Save(ms, ImageFormat.Jpeg);
                        }
                    }
                    else
                    {
                        m_logger?.LogInformation("GetDeviceImageAsync - Image has no transparency, saving in original format");
                        // Both branches write JPEG, so the returned bytes are JPEG even when the
                        // device image had another format.
                        image.Save(ms, ImageFormat.Jpeg);
                    }

                    var data = ms.ToArray();
                    m_logger?.LogInformation($"GetDeviceImageAsync - Returning device image, size: {data.Length} bytes");
                    return data;
                }
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, $"Error in GetDeviceImageAsync for deviceId: {deviceId}");
                throw;
            }
        }

        /// <summary>
        /// Decides from the pixel format and the HasAlpha flag only, without reading pixels, so an
        /// image in one of the three alpha formats counts as transparent even when every pixel is
        /// opaque. A 24-bit RGB image returns false unless the flag is set.
        /// </summary>
        private bool HasTransparency(Image image)
        {
            // Check if the image format supports transparency
            if (image.PixelFormat == PixelFormat.Format32bppArgb ||
                image.PixelFormat == PixelFormat.Format32bppPArgb ||
                image.PixelFormat == PixelFormat.Format16bppArgb1555)
            {
                return true;
            }

            // Check if the image has an alpha channel
            if ((image.Flags & (int)ImageFlags.HasAlpha) != 0)
            {
                return true;
            }

            return false;
        }

        public async Task<IDisposable> GetStreamAsync(Guid deviceId, int videoLine, int streamIndex, Action<byte[]> receiveRtpPacket, CancellationToken cancellationToken)
        {
            m_logger?.LogInformation($"GetStreamAsync called with deviceId: {deviceId}, videoLine: {videoLine}, streamIndex: {streamIndex}");

            try
            {
                var device = await m_deviceService.GetDevice(deviceId);
                if (device is null)
                {
                    m_logger?.LogWarning($"Device not found for cameraId: {deviceId}");
                    throw new CameraNotFoundException();
                }

                m_logger?.LogInformation($"GetStreamAsync - Device {deviceId} line: {videoLine}");
                // The callback receives the RTP packets, and the IDisposable from the device's
                // Stream call is passed back unchanged for the caller to keep and dispose.
                var result = await device.Interop.Stream(videoLine, streamIndex, receiveRtpPacket, cancellationToken);

                m_logger?.LogInformation($"GetStreamAsync - Stream started successfully for deviceId: {deviceId}");
                return result;
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, $"Error in GetStreamAsync for deviceId: {deviceId}");
                throw;
            }
        }

        public async Task<byte[]> SendRcpCommandAsync(Guid deviceId, uint opcode, int? numDesc, byte[] payload, CancellationToken cancellationToken)
        {
            m_logger?.LogInformation($"SendRcpCommandAsync - Device: {deviceId}");


            // The lookup sits outside the try, so a missing device raises CameraNotFoundException
            // directly instead of being wrapped in RcpCommandException, and it is not logged as an
            // error.
            var device = await m_deviceService.GetDevice(deviceId);
            if (device is null)
            {
                m_logger?.LogWarning($"Device not found for deviceId: {deviceId}");
                throw new CameraNotFoundException();
            }

            try
            {
                // A null numDesc is sent as 0 by GetValueOrDefault.
                var response = await device.Interop.DoRcppRequest(opcode, numDesc.GetValueOrDefault(), payload, cancellationToken);

                m_logger?.LogInformation($"SendRcpCommandAsync - RCP command completed, result size: {response?.Length ?? 0} bytes");

                return response;
            }
            catch (TaskCanceledException)
            {
                // Cancellation is rethrown as it is, ahead of the general catch, so callers see a
                // TaskCanceledException instead of an RcpCommandException.
                throw;
            }
            catch (RcppException ex) when (ex.ErrorCode == RcppException.RcppErrorCode.InvalidAuthLevel && device.InitialPasswordMode)
            {
                // An auth-level error means a missing initial password only while the device is in
                // initial password mode; this filtered clause must stay ahead of the plain
                // RcppException clause, which would otherwise take it.
                m_logger?.LogError(ex, $"RcppException in SendRcpCommandAsync for cameraId: {deviceId}, opcode: {opcode}, exception {ex.Message}");
                throw new InitialPasswordRequiredException();
            }
            catch (RcppException ex)
            {
                m_logger?.LogError(ex, $"RcppException in SendRcpCommandAsync for cameraId: {deviceId}, opcode: {opcode}, exception {ex.Message}");
                // Other device errors are wrapped with the original as InnerException; PingAsync
                // reads that inner RcppException to pick a camera state.
                throw new RcpCommandException(
                    $"Error sending RCP command to device {deviceId} with opcode {opcode}: {ex.Message}",
                    ex);
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, $"Error in SendRcpCommandAsync for cameraId: {deviceId}, opcode: {opcode}, exception {ex.Message}");
                // Any other failure is wrapped the same way, but its InnerException is not an
                // RcppException, so PingAsync maps it to Invalid.
                throw new RcpCommandException(
                    $"Error sending RCP command to device {deviceId} with opcode {opcode}: {ex.Message}",
                    ex);
            }
     
        }

        public async Task<OperationResult> RebootAsync(Guid cameraId, CancellationToken cancellationToken)
        {
            // Cancellation is checked before the lookup, after it and again before the Rebooting
            // event, so a cancelled request stops before any state is published.
            cancellationToken.ThrowIfCancellationRequested();

            var camera = await m_deviceService.GetDevice(cameraId);
            cancellationToken.ThrowIfCancellationRequested();
            if (camera is null)
            {
                m_logger?.LogWarning($"Camera not found for cameraId: {cameraId}");
                // A missing camera gives a 404 problem result instead of the
                // CameraNotFoundException that the other methods throw.
                return CreateProblemResult(HttpStatusCode.NotFound, title: "Camera was not found");
            }

            // The state is set on the converted Camera and published before the reboot call, so
            // subscribers see Rebooting while the request is in flight.
            Camera cameraBeforeReboot = new CameraModelConverter().ToCamera(camera);
            cameraBeforeReboot.State = Camera.StateEnum.Rebooting;

            cancellationToken.ThrowIfCancellationRequested();
            CameraStateChanged?.Invoke(this, new CameraStateEventArgs(cameraBeforeReboot));

            try
            {
                await camera.Interop.Reboot(cancellationToken);
            }
            catch
            {
                // Publishing the Error state is wrapped in its own try, so a failing converter or
                // subscriber cannot replace the reboot exception; the bare throw below rethrows
                // the reboot failure with its stack trace.
                try
                {
                    Camera cameraAfterRebootFailed = new CameraModelConverter().ToCamera(camera);
                    cameraAfterRebootFailed.State = Camera.StateEnum.Error;
                    CameraStateChanged?.Invoke(
                        this,
                        new CameraStateEventArgs(cameraAfterRebootFailed));
                }
                catch (Exception publishException)
                {
                    m_logger?.LogWarning(
                        publishException,
                        "Could not publish camera {CameraId} state after reboot failed",
                        cameraId);
                }

                throw;
            }

            // Success returns 200 with no body, and this method raises no further state event
            // after the reboot call.
            return CreateResult(HttpStatusCode.OK);
        }

        /// <summary>
        /// Builds a plain result; by default it is JSON with a null body, which is what RebootAsync
        /// returns on success.
        /// </summary>
        private OperationResult CreateResult(HttpStatusCode statusCode, string contentType = "application/json", object body = null)
        {
            return new OperationResult
            {
                Status = (int)statusCode,
                ContentType = contentType,
                Body = body
            };
        }

        /// <summary>
        /// The status appears twice, on the result and inside the ProblemDetails body, and the
        /// content type marks the body as a problem document.
        /// </summary>
        private OperationResult CreateProblemResult(HttpStatusCode statusCode, string title, string detail = null)
        {
            return new OperationResult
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

        public async Task<Camera> PingAsync(Guid cameraId, CancellationToken cancellationToken)
        {
            var camera = await m_deviceService.GetDevice(cameraId);
            if (camera is null)
            {
                m_logger?.LogWarning($"Camera not found for cameraId: {cameraId}");
                // A missing device returns an empty Camera rather than throwing or raising a state
                // event.
                return new Camera();
            }
            // Error is only the starting value: the try and each of its catches overwrite it,
            // because the last catch takes any exception.
            var cameraState = Camera.StateEnum.Error;

            // The probe goes through SendRcpCommandAsync with opcode 0x2F0830, numDesc 0 and no
            // payload, so that method's exception translation decides which catch runs. A
            // CameraNotFoundException, when the device disappears between the two lookups, or a
            // cancellation lands in the last catch and yields Invalid.
            try
            {
                // When the camera cannot be reached, we cannot do anything.
                await SendRcpCommandAsync(cameraId, 0x2F0830, 0, null, cancellationToken);
                // When no exception was thrown, we know at least the camera
                // is online, and we assume it's initialized.
                cameraState = Camera.StateEnum.Connected;
            }
            catch (RcpCommandException rcpException) when (rcpException.InnerException is RcppException rcppException)
            {
                // Distinguish the exact error state and store it in the device
                // object, so we can later find out why the device is marked as
                // offline.
                cameraState = RcppException.GetCameraState(rcppException.ErrorCode);
            }
            catch (InitialPasswordRequiredException)
            {
                // The auth-level error of a device in initial password mode.
                cameraState = RcppException.GetCameraState(RcppException.RcppErrorCode.InvalidAuthLevel);
            }
            catch (Exception)
            {
                // The error does not occur in the HTTP communication, which 
                // means we don't know what the camera is. Can be a stream IP
                // device, but not the right one, for example.
                cameraState = Camera.StateEnum.Invalid;
            }

            // The probed state is written onto the model from the device service, then published
            // and returned; if that lookup finds no model, the state is dropped and an empty
            // Camera is returned.
            var cameraModel = await m_deviceService.GetCameraModel(cameraId);
            if (cameraModel != null)
            {
                cameraModel.State = cameraState;
                CameraStateChanged?.Invoke(this, new CameraStateEventArgs(cameraModel));
                return cameraModel;
            }

            m_logger?.LogWarning($"Camera not found for cameraId: {cameraId}");
            return new Camera();
        }

        public async Task<HttpResponseMessage> SendServiceRequestAsync(Guid deviceId, HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // As in SendRcpCommandAsync, a missing device throws outside the try and so is not
            // logged as an error.
            var device = await m_deviceService.GetDevice(deviceId);
            if (device is null)
            {
                m_logger?.LogWarning($"Device not found for deviceId: {deviceId}");
                throw new CameraNotFoundException();
            }
            try
            {
                return await device.Interop.DoHttpRequest(request, cancellationToken);
            }
            catch (TaskCanceledException ex)
            {
                // Both catches only log and rethrow the original exception unchanged;
                // TaskCanceledException just gets its own timeout message.
                m_logger?.LogError(ex, $"Request timeout for deviceId: {deviceId}");
                throw;
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, $"Exception in SendServiceRequestAsync for deviceId: {deviceId}, exception {ex.Message}");
                throw;
            }
        }

        public void Dispose()
        {
            // Removes the handler added in the constructor; after this, device service state
            // events no longer reach subscribers of this service.
            m_deviceService.OnCameraStateChanged -= OnCameraStateChanged;
        }
    }
}
