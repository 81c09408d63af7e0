/*
 * Messages returned by one fetch plus a summary, which by default says nothing new arrived.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class NetworkChatFetchResult
{
    public IReadOnlyList<NetworkChatMessage> Messages { get; init; } = [];
    public string Summary { get; init; } = "No new messages were returned.";
}
