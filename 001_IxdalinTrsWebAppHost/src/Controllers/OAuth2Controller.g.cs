using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Models;
using Ixdalin.Trs.WebApp.Host.Services;
using Mivotra.Config.Openface.Generated.Models;
using Mivotra.SoftwareUpdate.Server.Generated.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Semver;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

namespace Ixdalin.Trs.WebApp.Host.Controllers
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Threading.Tasks;

    /// <summary>
    /// Controller for the public implementations of the OAuth2 callback.
    /// </summary>
    [Route(Route)]
    public class OAuth2Controller : ControllerBase
    {
        /// <summary>
        /// Route that the controller implements.
        /// </summary>
        public const string Route = "oauth2";

        /// <summary>
        /// Implements the OAuth2 callback when the provider calls it with a GET request.
        /// </summary>
        /// <param name="providerId">ID of the OAuth2 provider that initiated the callback.</param>
        /// <returns>Action result.</returns>
        [HttpGet]
        [Route("{providerId}")]
        public IActionResult CallbackGet([FromRoute] string providerId)
        {
            var queryString = HttpContext.Request.QueryString.Value;

            var provider = HttpContext.RequestServices.GetKeyedService<OAuth2Provider>(providerId);
            if (provider is null)
            {
                return this.BadRequestProblem($"OAuth2 provider '{providerId}' was not found.");
            }

            provider.Browser.SetCallbackResult(queryString);

            return Content("<h1>You can now return to the application.</h1>", "text/html");
        }

        /// <summary>
        /// Implements the OAuth2 callback when the provider calls it with a POST request.
        /// </summary>
        /// <param name="providerId">ID of the OAuth2 provider that initiated the callback.</param>
        /// <returns>Action result.</returns>
        [HttpPost]
        [Route("{providerId}")]
        public async Task<IActionResult> CallbackPost([FromRoute] string providerId)
        {
            using var reader = new StreamReader(HttpContext.Request.Body, Encoding.UTF8);

            var body = await reader
                .ReadToEndAsync()
                .ConfigureAwait(false);

            var provider = HttpContext.RequestServices.GetKeyedService<OAuth2Provider>(providerId);
            if (provider is null)
            {
                return this.BadRequestProblem($"OAuth2 provider '{providerId}' was not found.");
            }

            provider.Browser.SetCallbackResult(body);

            return Content("<h1>You can now return to the application.</h1>", "text/html");
        }
    }
}
