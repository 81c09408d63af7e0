/*
 * Syncs a workspace snapshot and shared file contents with a remote site over HTTP, as an
 * ISyncProvider. Each public operation builds a new HttpClient from the settings, which must hold
 * an absolute http or https URL and an API key sent as a header. It then calls a fixed relative
 * path under api/sync/v1 and hands the response to EnsureSuccessAsync, which turns any non-success
 * status into an InvalidOperationException with a readable message. Snapshots travel as camelCase
 * JSON, while shared files are streamed as raw bytes addressed by their escaped blob file name.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.Core.Sync;

public sealed class RalvavelUtilitiesSiteSyncProvider : ISyncProvider
{
    /// <summary>
    /// Shared by PullAsync and PushAsync so both directions use the same camelCase property names.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true
    };

    public SyncMethod Method => SyncMethod.RalvavelUtilitiesSite;

    public string DisplayName => "Ralvavel Utilities Site";

    /// <summary>
    /// Checks only that both values are non-blank, so this can return true while CreateClient still
    /// throws for a URL that is not absolute http or https.
    /// </summary>
    public bool IsConfigured(SyncSettings settings) =>
        !string.IsNullOrWhiteSpace(settings.RalvavelUtilitiesSiteUrl) &&
        !string.IsNullOrWhiteSpace(settings.RalvavelUtilitiesSiteApiKey);

    public async Task<WorkspaceSnapshot?> PullAsync(SyncSettings settings, CancellationToken cancellationToken = default)
    {
        using var client = CreateClient(settings);
        using var response = await client.GetAsync("api/sync/v1/snapshot", cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);

        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
        // Yields null when the body is the JSON literal null.
        return await JsonSerializer.DeserializeAsync<WorkspaceSnapshot>(stream, SerializerOptions, cancellationToken);
    }

    public async Task PushAsync(WorkspaceSnapshot snapshot, SyncSettings settings, CancellationToken cancellationToken = default)
    {
        using var client = CreateClient(settings);
        var json = JsonSerializer.Serialize(snapshot, SerializerOptions);
        using var requestContent = new StringContent(json);
        requestContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        using var response = await client.PutAsync("api/sync/v1/snapshot", requestContent, cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);
    }

    public async Task PullSharedFileAsync(SharedFileItem sharedFile, string destinationPath, SyncSettings settings, CancellationToken cancellationToken = default)
    {
        using var client = CreateClient(settings);
        // Escaping keeps the blob name as a single path segment, so "a b/c" becomes "a%20b%2Fc".
        using var response = await client.GetAsync($"api/sync/v1/shared-files/{Uri.EscapeDataString(sharedFile.BlobFileName)}", cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);

        // The parent folder is created because File.Create fails without it. This runs after the
        // success check, so a failed request leaves any existing destination file as it was.
        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
        await using var output = File.Create(destinationPath);
        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
        await stream.CopyToAsync(output, cancellationToken);
    }

    public async Task PushSharedFileAsync(SharedFileItem sharedFile, string sourcePath, SyncSettings settings, CancellationToken cancellationToken = default)
    {
        // Checked before any network work, so a missing file is reported by its display name.
        if (!File.Exists(sourcePath))
        {
            throw new FileNotFoundException($"The local shared file '{sharedFile.FileName}' was not found.", sourcePath);
        }

        using var client = CreateClient(settings);
        await using var input = File.OpenRead(sourcePath);
        // The body is streamed from the open file rather than read into memory first.
        using var content = new StreamContent(input);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        using var response = await client.PutAsync($"api/sync/v1/shared-files/{Uri.EscapeDataString(sharedFile.BlobFileName)}", content, cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);
    }

    private static HttpClient CreateClient(SyncSettings settings)
    {
        if (!HasValidBaseConfiguration(settings))
        {
            throw new InvalidOperationException("Enter the Ralvavel Utilities Site URL and API key in Settings before syncing.");
        }

        var baseUrl = settings.RalvavelUtilitiesSiteUrl.Trim().TrimEnd('/') + "/";
        var client = new HttpClient
        {
            BaseAddress = new Uri(baseUrl, UriKind.Absolute),
            Timeout = TimeSpan.FromSeconds(30)
        };
        // Every request made by this client carries the trimmed key.
        client.DefaultRequestHeaders.Add("X-Ralvavel-Api-Key", settings.RalvavelUtilitiesSiteApiKey.Trim());
        return client;
    }

    private static bool HasValidBaseConfiguration(SyncSettings settings)
    {
        if (!HasConfiguration(settings))
        {
            return false;
        }

        return Uri.TryCreate(settings.RalvavelUtilitiesSiteUrl.Trim(), UriKind.Absolute, out var uri) &&
            (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    private static bool HasConfiguration(SyncSettings settings) =>
        !string.IsNullOrWhiteSpace(settings.RalvavelUtilitiesSiteUrl) &&
        !string.IsNullOrWhiteSpace(settings.RalvavelUtilitiesSiteApiKey);

    private static async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (response.IsSuccessStatusCode)
        {
            return;
        }

        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        // The message comes from the JSON "message" value or the raw body, then the reason phrase,
        // then a generic text.
        var message = TryReadMessage(body) ?? response.ReasonPhrase ?? "The Ralvavel Utilities Site sync request failed.";
        if (response.Headers.TryGetValues("X-Ralvavel-Api-Warning", out var warningValues))
        {
            var warning = warningValues.FirstOrDefault();
            // The warning is added only if the message does not already contain it, ignoring case.
            if (!string.IsNullOrWhiteSpace(warning) && !message.Contains(warning, StringComparison.OrdinalIgnoreCase))
            {
                message = $"{message} {warning}".Trim();
            }
        }
        // Only a delta-form Retry-After is used. For example, 90 seconds is 1.5 minutes, which
        // rounds up to "2 minute(s)".
        if (response.StatusCode == HttpStatusCode.TooManyRequests && response.Headers.RetryAfter?.Delta is { } retryAfter)
        {
            message = $"{message} Retry after about {Math.Ceiling(retryAfter.TotalMinutes)} minute(s).";
        }

        throw new InvalidOperationException(message);
    }

    private static string? TryReadMessage(string body)
    {
        if (string.IsNullOrWhiteSpace(body))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(body);
            if (document.RootElement.TryGetProperty("message", out var messageElement))
            {
                // A JSON null here yields null, so the caller falls back to the reason phrase.
                return messageElement.GetString();
            }
        }
        catch (Exception exception) when (exception is JsonException or InvalidOperationException)
        {
            // Use the raw body fallback below. InvalidOperationException comes from a root that
            // is not an object or a "message" that is not a string.
        }

        // Reached for bodies that are not JSON and for JSON objects without a "message" property.
        return body.Trim();
    }
}
