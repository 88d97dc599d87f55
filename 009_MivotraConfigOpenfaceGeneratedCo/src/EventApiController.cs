using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Mivotra.Config.Openface.Generated.Attributes;
using Mivotra.Config.Openface.Generated.Models;

namespace Mivotra.Config.Openface.Generated.Controllers
{
    [ApiController]
    public abstract class EventApiController : ControllerBase
    { 
        /// <summary>
        /// Subscribe to server sent events
        /// </summary>
        /// <remarks>Provides a server sent events subscription stream.</remarks>
        /// <response code="200">OK</response>
        /// <response code="401">The request did not include an API Key or the API Key was not valid.</response>
        [HttpGet]
        [Route("/api/v1/events")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 200, type: typeof(Stream))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> GetAllEvents([FromHeader (Name = "Last-Event-ID")]string lastEventID);
    }
}
