// STAND-IN for the licence server that DataMover's client talks to, so that the client's services
// can run and be tested here. It is not that server: it serves the offers in offers.json, checks
// requests and keeps them in memory, every one staying "în așteptare", and it refuses every
// licence, always. Only a test's own call (PUT requests/{id}/state) changes a request's state.
// Start: dotnet run --project stubs/LicenseServer --urls http://127.0.0.1:5080
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

var app = WebApplication.Create(args);
var offersFile = Path.Combine(AppContext.BaseDirectory, "offers.json");
var requests = new ConcurrentDictionary<string, (string State, string? License)>();
JsonObject Offers() => JsonNode.Parse(File.ReadAllText(offersFile))!.AsObject();

app.MapGet("/offers", () => Results.Text(File.ReadAllText(offersFile), "application/json"));

app.MapPost("/requests", (RequestBody body) =>
{
    var offers = Offers();
    if (!offers["offers"]!.AsArray().Any(o => (string?)o!["id"] == body.OfferId))
        return Results.BadRequest(new { error = "offer_not_available" });
    if (body.Sequence != (int)offers["sequence"]!)
        return Results.Conflict(new { error = "unknown_offer_version" });
    if (string.IsNullOrWhiteSpace(body.Name) || string.IsNullOrWhiteSpace(body.Email))
        return Results.BadRequest(new { error = "invalid_request" });
    var id = Guid.NewGuid().ToString("N");
    requests[id] = ("în așteptare", null);
    return Results.Ok(new { id, state = requests[id].State });
});

app.MapGet("/requests/{id}", (string id) =>
    requests.TryGetValue(id, out var request)
        ? Results.Ok(new { state = request.State, license = request.License })
        : Results.NotFound(new { error = "unknown_request" }));

// For tests only: sets a request's state and, once issued, its licence.
app.MapPut("/requests/{id}/state", (string id, StateBody body) =>
{
    if (!requests.ContainsKey(id)) return Results.NotFound(new { error = "unknown_request" });
    requests[id] = (body.State, body.License);
    return Results.Ok();
});

foreach (var action in new[] { "activate", "confirm", "release" })
    app.MapPost("/licenses/" + action, () => Results.Json(new { error = "refused" }, statusCode: 403));

app.Run();

record RequestBody(string? OfferId, int Sequence, string? Name, string? Email, string? Language, string? MachineId);
record StateBody(string State, string? License);
