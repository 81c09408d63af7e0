/*
 * A stored note whose Id and creation time are fixed at construction, while title, content,
 * storage file name and update time can change.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class Note
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public string StorageFileName { get; set; } = string.Empty;
    public string Title { get; set; } = "Untitled note";
    public string Content { get; set; } = string.Empty;
    public DateTimeOffset CreatedUtc { get; init; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedUtc { get; set; } = DateTimeOffset.UtcNow;
    /// <summary>
    /// Nullable deletion time; null means no deletion has been recorded.
    /// </summary>
    public DateTimeOffset? DeletedUtc { get; set; }
}
