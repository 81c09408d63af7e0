namespace Ralvavel.Notes.UI.ViewModels;

/// <summary>
/// One chat message as shown by the entry card: sender, time and sequence, the message text, then
/// where it came from.
/// </summary>
public sealed class NetworkChatMessageDisplayItem
{
    public string Title { get; init; } = string.Empty;

    public string Subtitle { get; init; } = string.Empty;

    public string Preview { get; init; } = string.Empty;

    public string Detail { get; init; } = string.Empty;
}
