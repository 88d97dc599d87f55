// Stand-in for the generated abstract controller of the software-update server API (not in the tree): the verbs; the
// web host's override (001 SoftwareUpdateApiController) gives the routes.
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Mivotra.SoftwareUpdate.Server.Generated.Models;

namespace Mivotra.SoftwareUpdate.Server.Generated.Controllers
{
    [ApiController]
    public abstract class UpdateApiController : ControllerBase
    {
        [HttpGet]
        public abstract Task<IActionResult> GetCapabilities();

        [HttpGet]
        public abstract Task<IActionResult> ListUpdateJobs();

        [HttpPost]
        public abstract Task<IActionResult> StartUpdateJob([FromBody] UpdateRequest updateRequest);

        [HttpGet]
        public abstract Task<IActionResult> GetUpdateJob([FromRoute(Name = "updateId")] string updateId);

        [HttpGet]
        public abstract Task<IActionResult> StreamUpdateProgress([FromRoute(Name = "updateId")] string updateId);
    }
}
