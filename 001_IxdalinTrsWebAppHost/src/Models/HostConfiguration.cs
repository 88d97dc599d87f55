/*
 * Describes a hosted service and its sign-in provider, and builds the generated Service model from
 * those values at construction.
 */
using Microsoft.AspNetCore.Http.Features;
using System.Diagnostics.CodeAnalysis;
namespace Ixdalin.Trs.WebApp.Host.Models;
public record OAuth2Provider(string ProviderId, string Authority, string ClientId, string Scope, Host.Services.ICallbackBrowser Browser, Uri? RedirectUri = default);
public record ServiceDefinition(string Id, string Name, string Description, Mivotra.Config.Openface.Generated.Models.Stage Stage, string BasePath, Uri Uri, OAuth2Provider OAuth2Provider, bool IsLocal = false)
{
    /// <summary>
    /// Target joins BasePath and Id with a slash, so BasePath "/api" and Id "docs" give
    /// "/api/docs".
    /// </summary>
    public Mivotra.Config.Openface.Generated.Models.Service Service { get; } = new()
    {
        Id = Id,
        Name = Name,
        Description = Description,
        Stage = Stage,
        Target = BasePath + '/' + Id
    };
}
