/*
 * Carries a single ApiResponse as the argument of an event, and exposes it read-only.
 */
using System;

namespace Mivotra.DownloadManager.Client.Generated.Client
{
    /// <summary>
    /// Event Arguments for an <see cref="ApiResponse"/>
    /// </summary>
    public class ApiResponseEventArgs : EventArgs
    {
        /// <summary>
        /// The api response
        /// </summary>
        public ApiResponse ApiResponse { get; }

        /// <summary>
        /// Constructs the response using an HttpResponseMessage
        /// </summary>
        /// <param name="apiResponse"></param>
        public ApiResponseEventArgs(ApiResponse apiResponse)
        {
            // The response is stored as given, and no null check is made on it.
            this.ApiResponse = apiResponse;
        }
    }
}
