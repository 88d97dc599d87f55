// Stand-in for the generated abstract controller of the software-update server API (not in the tree): the verbs; the
// web host's override (001 SoftwareUpdateApiController) gives the routes. The verbs are given by an attribute that is
// no route template provider, so that MVC keeps them beside the routes the override declares.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Mivotra.SoftwareUpdate.Server.Generated.Models;

namespace Mivotra.SoftwareUpdate.Server.Generated.Controllers
{
    /// <summary>The HTTP method of an action whose route comes from elsewhere.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class VerbAttribute : Attribute, IActionHttpMethodProvider
    {
        public VerbAttribute(string method)
        {
            HttpMethods = new[] { method };
        }

        public IEnumerable<string> HttpMethods { get; }
    }

    [ApiController]
    public abstract class UpdateApiController : ControllerBase
    {
        [Verb("GET")]
        public abstract Task<IActionResult> GetCapabilities();

        [Verb("GET")]
        public abstract Task<IActionResult> ListUpdateJobs();

        [Verb("POST")]
        public abstract Task<IActionResult> StartUpdateJob([FromBody] UpdateRequest updateRequest);

        [Verb("GET")]
        public abstract Task<IActionResult> GetUpdateJob([FromRoute(Name = "updateId")] string updateId);

        [Verb("GET")]
        public abstract Task<IActionResult> StreamUpdateProgress([FromRoute(Name = "updateId")] string updateId);
    }
}
