/*
 * Sends MVC binding for action parameters declared exactly as System.IO.Stream to StreamBinder,
 * and leaves every other parameter type to the other registered providers.
 */
using System;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Binders;

namespace Ixdalin.Trs.WebApp.Host.Binders;

/// <summary>
/// A binder provider for System.IO.Stream that prevents automatic closing of the given stream
/// </summary>
class StreamBinderProvider : IModelBinderProvider
{
    /// <summary>
    /// Gets the model binder for the binding context 
    /// </summary>
    /// <param name="context">The binding context</param>
    /// <returns>A model binder</returns>
    public IModelBinder GetBinder(ModelBinderProviderContext context)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        // The match is on the exact declared type, so a parameter typed as MemoryStream or
        // FileStream is not handled here.
        if (context.Metadata.ModelType == typeof(System.IO.Stream))
        {
            return new BinderTypeModelBinder(typeof(StreamBinder));
        }

        // Returning null lets MVC try the next provider in the list.
        return null;
    }
}
