/*
 * Writes one event to a stream in server-sent events format. The base class writes the id line,
 * the event line and the data prefix, a subclass serializes its JSON payload after them, and a
 * blank line then ends the event.
 */
using System.Text;
using System.Text.Json;
namespace Ixdalin.Trs.WebApp.Host.Models;
public abstract class EventStruct
{
    /// <summary>
    /// Every subclass shares this counter, so ids rise across all event kinds. Interlocked keeps
    /// them unique when events are created on several threads, and the first id is 1.
    /// </summary>
    private static int eventId;
    public int EventId { get; private set; }
    public string EventName { get; private set; }
    protected EventStruct(string eventName)
    {
        EventId = Interlocked.Increment(ref eventId);
        EventName = eventName;
    }
    public async Task WriteToSseStreamAsync(Stream stream, JsonSerializerOptions? jsonOptions = null, CancellationToken cancellationToken = default)
    {
        if (stream == null)
            throw new ArgumentNullException(nameof(stream));
        await WriteLineAsync(stream, $"id: {EventId}", cancellationToken).ConfigureAwait(false);
        await WriteLineAsync(stream, "event: " + EventName, cancellationToken).ConfigureAwait(false);
        await WriteAsync(stream, "data: ", cancellationToken).ConfigureAwait(false);
        await SerializeContent(stream, jsonOptions ?? CreateDefaultOptions(), cancellationToken).ConfigureAwait(false);
        // The first newline ends the data line and the second leaves the blank line that tells the
        // client the event is complete. The JSON must therefore stay on one line, which the
        // default options do because they don't indent.
        await WriteLineAsync(stream, string.Empty, cancellationToken).ConfigureAwait(false);
        await WriteLineAsync(stream, string.Empty, cancellationToken).ConfigureAwait(false);
        await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
    }
    private static async Task WriteAsync(Stream stream, string text, CancellationToken cancellationToken)
    {
        byte[] buffer = Encoding.UTF8.GetBytes(text);
        await stream.WriteAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false);
    }
    private static async Task WriteLineAsync(Stream stream, string text, CancellationToken cancellationToken)
    {
        await WriteAsync(stream, text + '\n', cancellationToken).ConfigureAwait(false);
    }
    protected abstract Task SerializeContent(Stream stream, JsonSerializerOptions jsonOptions, CancellationToken cancellationToken = default);
    /// <summary>
    /// A new instance is built on every call made without options. It uses camelCase for property
    /// names and enum values, and it skips DateTime values that are at their default.
    /// </summary>
    private static JsonSerializerOptions CreateDefaultOptions()
    {
        var options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            TypeInfoResolver = new System.Text.Json.Serialization.Metadata.DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    Helpers.JsonSerializerOptionsHelper.SkipDefaultDateTimeValues
                }
            }
        };
        options.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter(JsonNamingPolicy.CamelCase));
        options.Converters.Add(new Helpers.SystemFingerprintSystemTextJsonConverter());
        return options;
    }
}
