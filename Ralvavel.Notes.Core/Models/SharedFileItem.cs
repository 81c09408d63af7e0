namespace Ralvavel.Notes.Core.Models;

/// <summary>
/// BlobFileName names the stored copy while FileName is what the user sees; ContentHash identifies
/// the contents.
/// </summary>
public sealed class SharedFileItem
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public string FileName { get; set; } = string.Empty;
    public string BlobFileName { get; set; } = string.Empty;
    public string ContentHash { get; set; } = string.Empty;
    public long SizeBytes { get; set; }
    public DateTimeOffset CreatedUtc { get; init; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedUtc { get; set; } = DateTimeOffset.UtcNow;
}
