/*
 * Event data carrying one web message as a JSON string, set once by the constructor and read-only
 * afterwards.
 */
namespace Ixdalin.Trs.WebApp.Host.Models;

public class WebMessageEventArgs : EventArgs
{
    public WebMessageEventArgs(string message)
    {
        WebMessageAsJson = message;
    }

    /// <summary>
    /// Content of the web message as JSON.
    /// </summary>
    public string WebMessageAsJson { get; }
}
