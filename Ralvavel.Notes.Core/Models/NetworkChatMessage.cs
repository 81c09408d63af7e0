/*
 * One chat message with its id, transcript mode, sequence number, timestamp, sender, text, origin
 * label and whether the local user sent it.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class NetworkChatMessage
{
    public string MessageId { get; init; } = string.Empty;
    public NetworkChatMode TranscriptMode { get; init; }
    public long Sequence { get; init; }
    public DateTimeOffset TimestampUtc { get; init; } = DateTimeOffset.UtcNow;
    public string SenderName { get; init; } = string.Empty;
    public string Text { get; init; } = string.Empty;
    public string OriginLabel { get; init; } = string.Empty;
    public bool IsLocalUser { get; init; }
}
