// Written for the build: the model-state filter the generated controllers carry.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Mivotra.Config.Openface.Generated.Attributes
{
    /// <summary>Answers 400 with the validation problems when the bound model is not valid.</summary>
    public class ValidateModelStateAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            if (!context.ModelState.IsValid)
            {
                context.Result = new BadRequestObjectResult(new ValidationProblemDetails(context.ModelState) { Status = 400 });
            }
        }
    }
}
