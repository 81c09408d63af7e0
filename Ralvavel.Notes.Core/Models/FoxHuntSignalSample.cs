/*
 * One reading of a target, stamped with the latitude and longitude where it was taken, its source
 * kind and capture time.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class FoxHuntSignalSample
{
    public string TargetId { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public DateTimeOffset CapturedUtc { get; init; } = DateTimeOffset.UtcNow;
    public FoxHuntSourceKind SourceKind { get; init; }
    /// <summary>
    /// Null when a reading has no strength value; Direction is likewise optional.
    /// </summary>
    public int? SignalStrengthPercent { get; init; }
    public double Latitude { get; init; }
    public double Longitude { get; init; }
    public string? Direction { get; init; }
}
