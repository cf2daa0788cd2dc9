/*
 * Sends one request with a JSON body to the licence server and returns the answer as a status code
 * and a parsed body. It returns null instead of throwing when the connection fails or 15 seconds
 * pass.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace DataMover.Core.Services;

/// <summary>
/// A call to the licence server: the status and JSON body of its answer, or null when it did not
/// answer.
/// </summary>
internal sealed class Server
{
    internal sealed record Reply(int Status, JsonElement Body)
    {
        public bool Ok => Status is >= 200 and < 300;
        /// <summary>
        /// A 4xx counts as refused, and a 5xx is neither Ok nor Refused.
        /// </summary>
        public bool Refused => Status is >= 400 and < 500;
        public string? Text(string name) =>
            Body.ValueKind == JsonValueKind.Object && Body.TryGetProperty(name, out var value)
                && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
    }

    /// <summary>
    /// Uses the web defaults, camelCase property names and case-insensitive reading, which callers
    /// share for their own serialization.
    /// </summary>
    internal static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly HttpClient _http;

    public Server(string url) =>
        _http = new HttpClient { BaseAddress = new Uri(url), Timeout = TimeSpan.FromSeconds(15) };

    public async Task<Reply?> Send(HttpMethod method, string path, object? body = null)
    {
        try
        {
            using var request = new HttpRequestMessage(method, path);
            if (body != null) request.Content = JsonContent.Create(body, options: Json);
            using var response = await _http.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            // An empty or non-JSON body leaves the default element, whose kind is Undefined, so
            // Text returns null.
            JsonElement parsed = default;
            try { if (text.Length > 0) parsed = JsonDocument.Parse(text).RootElement; }
            catch (JsonException) { }
            return new Reply((int)response.StatusCode, parsed);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            return null;
        }
    }
}
