/*
 * Target row: last-seen time plus preformatted identifier, name, source, address, signal, details
 * and sample-count strings.
 */
using System;

namespace Ralvavel.Notes.UI.ViewModels;

/// <summary>
/// Being a record, two items with equal property values compare equal.
/// </summary>
public sealed record FoxHuntTargetDisplayItem
{
    public DateTimeOffset LastSeen { get; init; }

    public string TargetId { get; init; } = string.Empty;

    public string DisplayName { get; init; } = string.Empty;

    public string SourceText { get; init; } = string.Empty;

    public string HardwareAddressText { get; init; } = string.Empty;

    public string CurrentSignalText { get; init; } = string.Empty;

    public string DetailsText { get; init; } = string.Empty;

    public string SampleCountText { get; init; } = string.Empty;
}
