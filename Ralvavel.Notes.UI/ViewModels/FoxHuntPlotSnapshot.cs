/*
 * Immutable plot state: sample points plus an optional estimated position with radius and
 * confidence, or a message when there is nothing to plot.
 */
using System;
using System.Collections.Generic;

namespace Ralvavel.Notes.UI.ViewModels;

public sealed class FoxHuntPlotSnapshot
{
    /// <summary>
    /// Returns no samples and leaves the estimate unset, so both coordinates are null and radius
    /// and confidence are zero.
    /// </summary>
    public static FoxHuntPlotSnapshot CreateEmpty(string message)
    {
        return new FoxHuntPlotSnapshot
        {
            EmptyMessage = message,
            Samples = Array.Empty<FoxHuntPlotPoint>(),
        };
    }

    public string EmptyMessage { get; init; } = "Take one or more readings to plot your movement.";

    public IReadOnlyList<FoxHuntPlotPoint> Samples { get; init; } = Array.Empty<FoxHuntPlotPoint>();

    public double? EstimatedLatitude { get; init; }

    public double? EstimatedLongitude { get; init; }

    public double EstimatedRadiusMeters { get; init; }

    public double ConfidencePercent { get; init; }
}
