/*
 * Written for the build: the abstract user-management API controller of the Openface API (routes, verbs, API-key
 * policy), in the namespace of the other generated controllers (009). It is compiled here, with the web host,
 * because its protected helpers hand on to the host's internal controller extensions; the host's
 * UserManagementApiController overrides the actions and calls the helpers unqualified.
 */
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Mivotra.Config.Openface.Generated.Attributes;
using Mivotra.Config.Openface.Generated.Models;

namespace Mivotra.Config.Openface.Generated.Controllers
{
    /// <summary>Kind of an RCP operation; handed on as the numeric descriptor of the command.</summary>
    public enum RcpOperation
    {
        Read = 0,
        Write = 1
    }

    [ApiController]
    public abstract class UserManagementApiController : ControllerBase
    {
        [HttpPost]
        [Route("/api/v1/cameras/users")]
        [Authorize(Policy = "ApiKeyAuth")]
        [Consumes("application/vnd.mivotra.camera-user+json", "application/json")]
        [ValidateModelState]
        public abstract Task<IActionResult> AddCamerasUser([FromQuery(Name = "cameraIds")][Required] List<Guid> cameraIds, [FromBody] User user, [FromQuery(Name = "sync")] bool? sync);

        [HttpGet]
        [Route("/api/v1/cameras/users")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        public abstract Task<IActionResult> GetCamerasUsers([FromQuery(Name = "cameraIds")][Required] List<Guid> cameraIds, [FromQuery(Name = "sync")] bool? sync);

        [HttpPut]
        [Route("/api/v1/cameras/users/{username}")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        public abstract Task<IActionResult> UpdateCamerasUser([FromQuery(Name = "cameraIds")][Required] List<Guid> cameraIds, [FromRoute(Name = "username")][Required] string username, [FromBody] User user, [FromQuery(Name = "sync")] bool? sync);

        [HttpDelete]
        [Route("/api/v1/cameras/users/{username}")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        public abstract Task<IActionResult> DeleteCamerasUser([FromQuery(Name = "cameraIds")][Required] List<Guid> cameraIds, [FromRoute(Name = "username")][Required] string username, [FromQuery(Name = "sync")] bool? sync);

        [HttpGet]
        [Route("/api/v1/cameras/users/options")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        public abstract Task<IActionResult> GetCamerasUserConfigOptions([FromQuery(Name = "cameraIds")][Required] List<Guid> cameraIds, [FromQuery(Name = "sync")] bool? sync);

        protected (Guid OperationId, ConcurrentDictionary<Guid, OperationResult> Results, Action<Guid, OperationResult> Callback) PrepareAsyncOperation(IEventBrokerService eventBrokerService, bool? sync)
            => ControllerBaseExtensions.PrepareAsyncOperation(this, eventBrokerService, sync);

        protected CancellationTokenSource GetTimeoutCts(bool? sync, int timeoutMilliseconds)
            => ControllerBaseExtensions.GetTimeoutCts(this, sync, timeoutMilliseconds);

        protected Task<OperationResult> SendRcpCommandResultAsync(ICameraService cameraService, Guid cameraId, uint command, int operation, byte[] dataStore, CancellationToken cancellationToken)
            => cameraService.SendRcpCommandResultAsync(cameraId, command, operation, dataStore, cancellationToken);

        protected Task<IActionResult> ExecuteOperationAsync(Task work, Guid operationId, IDictionary<Guid, OperationResult> results, List<Guid> cameraIds, IEventBrokerService eventBrokerService, string contentType, bool? sync)
            => ControllerBaseExtensions.ExecuteOperationAsync(this, work, operationId, results, cameraIds, eventBrokerService, contentType, sync);
    }
}
