// Stands in for the Ralvavel Utilities site's sync API, which is not reachable here: the routes
// RalvavelUtilitiesSiteSyncProvider calls, with one in-memory store (snapshot + shared-file blobs)
// per X-Ralvavel-Api-Key. Start: dotnet run --project stubs/SyncSite --urls http://127.0.0.1:5080
// Any non-blank key has its own store; with --keys k1,k2 only the listed keys are accepted.
using System.Collections.Concurrent;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var allowedKeys = (app.Configuration["Keys"] ?? string.Empty)
    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
var stores = new ConcurrentDictionary<string, KeyStore>();

IResult Refused(string message) => Results.Json(new { message }, statusCode: StatusCodes.Status401Unauthorized);

// Resolves the caller's store, or the 401 answer when the key is blank or not allowed.
IResult? TryGetStore(HttpRequest request, out KeyStore store)
{
    store = null!;
    var key = request.Headers["X-Ralvavel-Api-Key"].ToString().Trim();
    if (key.Length == 0)
    {
        return Refused("An API key is required in the X-Ralvavel-Api-Key header.");
    }

    if (allowedKeys.Length > 0 && !allowedKeys.Contains(key))
    {
        return Refused("Unknown API key.");
    }

    store = stores.GetOrAdd(key, _ => new KeyStore());
    return null;
}

app.MapGet("/api/sync/v1/snapshot", (HttpRequest request) =>
    TryGetStore(request, out var store) ?? Results.Content(store.Snapshot ?? "null", "application/json"));

app.MapPut("/api/sync/v1/snapshot", async (HttpRequest request) =>
{
    if (TryGetStore(request, out var store) is { } refused)
    {
        return refused;
    }

    using var reader = new StreamReader(request.Body);
    store.Snapshot = await reader.ReadToEndAsync();
    return Results.Ok();
});

app.MapGet("/api/sync/v1/shared-files/{blob}", (HttpRequest request, string blob) =>
{
    if (TryGetStore(request, out var store) is { } refused)
    {
        return refused;
    }

    return store.Blobs.TryGetValue(blob, out var bytes)
        ? Results.Bytes(bytes, "application/octet-stream")
        : Results.NotFound(new { message = $"Shared file '{blob}' was not found." });
});

app.MapPut("/api/sync/v1/shared-files/{blob}", async (HttpRequest request, string blob) =>
{
    if (TryGetStore(request, out var store) is { } refused)
    {
        return refused;
    }

    using var buffer = new MemoryStream();
    await request.Body.CopyToAsync(buffer);
    store.Blobs[blob] = buffer.ToArray();
    return Results.Ok();
});

app.Run();

sealed class KeyStore
{
    public volatile string? Snapshot;
    public ConcurrentDictionary<string, byte[]> Blobs { get; } = new();
}
