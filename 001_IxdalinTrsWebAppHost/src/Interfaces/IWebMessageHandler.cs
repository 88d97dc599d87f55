using System;
using Ixdalin.Trs.WebApp.Host.Models;

namespace Ixdalin.Trs.WebApp.Host.Interfaces;

/// <summary>
/// Enables message exchange with the WWW app via JS bridge
/// </summary>
public interface IWebMessageHandler
{
    /// <summary>
    /// Event is triggered either when message is posted to WWW app or received from it
    /// </summary>
    event EventHandler<WebMessageEventArgs> WebMessageReceived;

    /// <summary>
    /// Posts message to the WWW app
    /// </summary>
    /// <param name="webMessageAsJson">Message to send</param>
    void PostWebMessageAsJson(string webMessageAsJson);
}
