using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Helpers
{
    /// <summary>
    /// Helper class for handling web messages between the WebApp and browser.
    /// </summary>
    public class WebMessageHelper : IDisposable
    {
        private readonly IWebMessageHandler webMessageHandler;
        private readonly ILogger<WebMessageHelper> logger;
        private TaskCompletionSource<ShutdownAck>? pendingShutdownAck;

        private bool IsConfigurationDirty { get; set; }

        /// <summary>
        /// The WebApp application must confirm before shutdown, it should be true if web app has beforeunload handler and configuration is dirty.
        /// </summary>
        public bool RequiresShutdownConfirmation
            => webAppFeatures.Contains(WebMessages.BeforeUnload) && IsConfigurationDirty;

        private IEnumerable<string> webAppFeatures = Enumerable.Empty<string>();

        /// <summary>
        /// Initializes a new instance and subscribes to web messages received from the WebApp.
        /// </summary>
        /// <param name="view">The web message handler (e.g., CoreWebView2 or WebView).</param>
        /// <param name="logger">The logger used for message diagnostics.</param>
        public WebMessageHelper(IWebMessageHandler view, ILogger<WebMessageHelper> logger)
        {
            webMessageHandler = view ?? throw new ArgumentNullException(nameof(view));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            webMessageHandler.WebMessageReceived += OnWebMessageReceived;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Asynchronously requests a shutdown acknowledgment from the WebApp and waits for the response.
        /// </summary>
        /// <returns>A task that resolves to the acknowledgment sent by the WebApp, or ShutdownAck.Error if it could not be parsed. The task is cancelled if the token is cancelled before a response is received.</returns>
        public async Task<ShutdownAck> GetShutdownAckAsync(CancellationToken cancellationToken = default)
        {
            var tcs = new TaskCompletionSource<ShutdownAck>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (Interlocked.CompareExchange(ref pendingShutdownAck, tcs, null) != null)
            {
                throw new InvalidOperationException("A shutdown acknowledgement request is already pending.");
            }

            var beforeUnloadMessage = WebMessages.CreateMessage(WebMessages.BeforeUnload);
            logger.LogDebug("Sending beforeunload message: {Message}", beforeUnloadMessage);
            webMessageHandler.PostWebMessageAsJson(beforeUnloadMessage);

            using (cancellationToken.Register(() =>
            {
                Interlocked.Exchange(ref pendingShutdownAck, null);
                tcs.TrySetCanceled(cancellationToken);
            }))
            {
                return await tcs.Task.ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Releases all resources used by the current instance of the class.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                webMessageHandler.WebMessageReceived -= OnWebMessageReceived;

                Interlocked.Exchange(ref pendingShutdownAck, null)?.TrySetCanceled();
            }
        }

        /// <summary>
        /// Handles a web messages received from the WebApp.
        /// </summary>
        private void OnWebMessageReceived(object? sender, Models.WebMessageEventArgs args)
        {
            try
            {
                using var doc = JsonDocument.Parse(args.WebMessageAsJson);
                if (!doc.RootElement.TryGetProperty("type", out var messageType) ||
                    !doc.RootElement.TryGetProperty("value", out var value))
                {
                    logger.LogError("Invalid web message received: {Message}", args.WebMessageAsJson);
                    return;
                }

                switch (messageType.GetString())
                {
                    case WebMessages.WebAppFeatures:
                        var featuresArray = JsonSerializer.Deserialize<string[]>(value.GetRawText());
                        if (featuresArray != null)
                        {
                            webAppFeatures = featuresArray;
                            logger.LogInformation("Web app features updated: {Features}", string.Join(", ", webAppFeatures));
                        }
                        else
                        {
                            logger.LogWarning("Received web app features message with null value.");
                        }
                        break;
                    case WebMessages.ConfigDirty:
                        IsConfigurationDirty = value.GetBoolean();
                        break;
                    case WebMessages.BeforeUnloadAck:
                        var pending = Interlocked.Exchange(ref pendingShutdownAck, null);
                        if (pending == null)
                        {
                            break;
                        }
                        pending.TrySetResult(Enum.TryParse(value.GetString(), true, out ShutdownAck result) ? result : ShutdownAck.Error);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex) when (ex is JsonException or InvalidOperationException)
            {
                logger.LogError(ex, "Failed to parse web message: {Message}", args.WebMessageAsJson);
            }
        }

        /// <summary>
        /// Provides constant values representing message types used for communication between the WebApp and the hosting
        /// application.
        /// </summary>
        /// <remarks>These constants are typically used to identify the type of message being sent or received
        /// to ensure consistent handling of communication events between the WebApp and the host. Using these predefined
        /// values helps maintain compatibility and clarity in message-based interactions.</remarks>
        internal sealed class WebMessages
        {
            public const string BeforeUnload = "beforeunload";
            public const string BeforeUnloadAck = "beforeunload-ack";
            public const string WebAppFeatures = "web-app-features";
            public const string ConfigDirty = "config-dirty";
            public static string CreateMessage(string type, string? value = null) => JsonSerializer.Serialize(new { type, value });
        }

        public enum ShutdownAck
        {
            Ok,
            Cancel,
            CancelShutdown = Cancel,
            Timeout,
            Error
        }
    }
}
