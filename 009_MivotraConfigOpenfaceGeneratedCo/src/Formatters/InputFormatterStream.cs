// Written for the build: hands an application/octet-stream request body to the action as a Stream.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Formatters;

namespace Mivotra.Config.Openface.Generated.Formatters
{
    public class InputFormatterStream : InputFormatter
    {
        public InputFormatterStream()
        {
            SupportedMediaTypes.Add("application/octet-stream");
        }

        protected override bool CanReadType(Type type) => type == typeof(Stream);

        public override Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context)
            => InputFormatterResult.SuccessAsync(context.HttpContext.Request.Body);
    }
}
