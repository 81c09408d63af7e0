namespace Ralvavel.Notes.UI.ViewModels;

/// <summary>
/// One open port as shown by the four-line card: endpoint, service, host name, then when it was
/// found.
/// </summary>
public sealed class PortScanFindingDisplayItem
{
    public string Title { get; init; } = string.Empty;

    public string Subtitle { get; init; } = string.Empty;

    public string Detail { get; init; } = string.Empty;

    public string Footer { get; init; } = string.Empty;
}
