// Written for the build: the stream capabilities of the Openface async API.
namespace Mivotra.Config.Openface.Generated.AsyncApiModels
{
    public enum StreamCapability
    {
        WEBSOCKET
    }

    public static class StreamCapabilityExtensions
    {
        /// <summary>The wire value of the capability.</summary>
        public static string GetValue(this StreamCapability capability) => capability switch
        {
            StreamCapability.WEBSOCKET => "websocket",
            _ => capability.ToString().ToLowerInvariant()
        };
    }
}
