/*
 * Init-only map point of latitude, longitude and label, plus a signal percentage that may be null.
 */
namespace Ralvavel.Notes.UI.ViewModels;

public sealed class FoxHuntPlotPoint
{
    public double Latitude { get; init; }

    public double Longitude { get; init; }

    public int? SignalStrengthPercent { get; init; }

    public string Label { get; init; } = string.Empty;
}
