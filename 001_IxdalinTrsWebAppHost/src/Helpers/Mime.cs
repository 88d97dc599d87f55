/*
 * Groups the media type strings the host uses into nested constant classes, so a type is
 * referenced by path, such as Mime.Application.ProblemJson. The Vnd tree holds vendor JSON types
 * for server-sent events, camera resources, map-shaped requests and results, and host navigation
 * actions.
 */
using System.Text.Json;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

internal class Mime
{
    internal class Application
    {
        internal const string OctetStream = "application/octet-stream";
        internal const string ProblemJson = "application/problem+json";
        internal const string Json = "application/json";
        internal const string Wasm = "application/wasm";

        internal class Vnd
        {
            internal class Mivotra
            {
                /// <summary>
                /// Inside this nested tree the name Json refers to this class, so the string
                /// constant Application.Json must be reached by its full path from here.
                /// </summary>
                internal class Json
                {
                    internal class Sse
                    {
                        /// <summary>
                        /// These label individual events in a server-sent event stream, one for
                        /// camera events and one for operation events.
                        /// </summary>
                        internal const string CameraEvent = "application/vnd.mivotra.sse-camera-event+json";
                        internal const string OperationEvent = "application/vnd.mivotra.sse-operation-event+json";
                    }
                    internal class Camera
                    {
                        internal const string User = "application/vnd.mivotra.camera-user+json";
                        internal const string NetworkConfiguration = "application/vnd.mivotra.camera-network+json";

                        /// <summary>
                        /// Values follow a camera-…-map+json pattern, and Result below adds
                        /// result-map variants for each kind of operation.
                        /// </summary>
                        internal class Map
                        {
                            internal const string Rcpp = "application/vnd.mivotra.camera-rcp-map+json";
                            internal const string NetworkConfiguration = "application/vnd.mivotra.camera-network-map+json";

                            internal class Result
                            {
                                internal const string Rcpp = "application/vnd.mivotra.camera-rcp-result-map+json";
                                internal const string Image = "application/vnd.mivotra.camera-image-result-map+json";
                                internal const string Users = "application/vnd.mivotra.camera-users-result-map+json";
                                internal const string Network = "application/vnd.mivotra.camera-network-result-map+json";
                                internal const string UsersOptions = "application/vnd.mivotra.camera-users-options-result-map+json";
                                /// <summary>
                                /// Generic is the operation-level result map and, unlike its
                                /// siblings, carries no camera prefix.
                                /// </summary>
                                internal const string Generic = "application/vnd.mivotra.operation-result-map+json";
                                internal const string Ping = "application/vnd.mivotra.camera-ping-result-map+json";
                            }
                        }
                    }
                    internal class HostActions
                    {
                        internal const string Navigation = "application/vnd.mivotra.host-actions-navigation+json";
                    }
                }
            }
        }
    }
}
