/*
 * Binds a Stream parameter to the raw request body (used for application/octet-stream requests).
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Ixdalin.Trs.WebApp.Host.Binders;

public class StreamBinder : IModelBinder
{
    public Task BindModelAsync(ModelBindingContext bindingContext)
    {
        if (bindingContext == null)
        {
            throw new ArgumentNullException(nameof(bindingContext));
        }

        bindingContext.Result = ModelBindingResult.Success(bindingContext.HttpContext.Request.Body);
        return Task.CompletedTask;
    }
}
