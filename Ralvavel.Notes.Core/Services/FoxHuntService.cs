/*
 * Estimates a target's position from timestamped signal readings by taking a weighted mean of the
 * reading positions, where stronger signals count for much more. A search radius is the larger of
 * the weighted spread of readings around that point and a distance guessed from the strongest
 * signal, never less than 8 m. Confidence blends the reading count, the share of readings with a
 * direction, the range of signal strengths and how far readings lie from the estimate. The summary
 * quotes distance and compass direction from the latest reading. All distances go through
 * GeoToolsService, so a sample with an out-of-range latitude or longitude throws there.
 */
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.Core.Services;

public sealed class FoxHuntService
{
    private readonly GeoToolsService _geoTools = new();

    public FoxHuntEstimate EstimateTarget(IReadOnlyList<FoxHuntSignalSample> samples)
    {
        // With no readings only the Summary is filled in; no position, radius or confidence is
        // computed.
        if (samples.Count == 0)
        {
            return new FoxHuntEstimate
            {
                Summary = "Take at least one reading to start building an estimate.",
            };
        }

        // Sorting by capture time is what makes ordered[^1] the latest reading used for the
        // summary's distance and direction.
        var ordered = samples
            .OrderBy(sample => sample.CapturedUtc)
            .ToList();
        var weightedSamples = ordered
            .Select(sample => new WeightedSample(sample, BuildWeight(sample.SignalStrengthPercent)))
            .ToList();

        var totalWeight = weightedSamples.Sum(sample => sample.Weight);
        // Guards the divisions by totalWeight below.
        if (totalWeight <= 0.001)
        {
            return new FoxHuntEstimate
            {
                Summary = "A rough estimate could not be calculated from the current readings yet.",
            };
        }

        // Weighted centroid. For example, a 100% reading at latitude 10 (weight 25) and a reading
        // with no strength at 10.26 (weight 1) give (250 + 10.26) / 26 = 10.01.
        var estimatedLatitude = weightedSamples.Sum(sample => sample.Sample.Latitude * sample.Weight) / totalWeight;
        var estimatedLongitude = weightedSamples.Sum(sample => sample.Sample.Longitude * sample.Weight) / totalWeight;
        var estimateCoordinate = new GeoCoordinate(estimatedLatitude, estimatedLongitude);

        var distancesToEstimate = ordered
            .Select(sample => _geoTools.CalculateDistances(new GeoCoordinate(sample.Latitude, sample.Longitude), estimateCoordinate).CurvedDistanceMeters)
            .ToList();

        // Weighted mean distance of the readings from the estimate, using the same weights as the
        // centroid, so spread among strong readings counts most toward the radius.
        var weightedDistanceSpread = weightedSamples.Sum(sample =>
            _geoTools.CalculateDistances(new GeoCoordinate(sample.Sample.Latitude, sample.Sample.Longitude), estimateCoordinate).CurvedDistanceMeters * sample.Weight)
            / totalWeight;

        // Strongest reported strength, or 55 when no reading has one, which maps to 6 + 45 * 0.9 =
        // 46.5 m below.
        var strongestSignal = ordered
            .Where(sample => sample.SignalStrengthPercent.HasValue)
            .Select(sample => sample.SignalStrengthPercent!.Value)
            .DefaultIfEmpty(55)
            .Max();

        // For example, a 20 m spread and a strongest signal of 80% give max(20, 24) = 24 m.
        var estimatedRadiusMeters = Math.Max(
            8d,
            Math.Max(weightedDistanceSpread, ApproximateDistanceMetersFromSignal(strongestSignal)));

        var directionalAverage = ordered.Count == 0
            ? 0
            : ordered.Count(sample => !string.IsNullOrWhiteSpace(sample.Direction))
                / (double)ordered.Count;

        // When no strength is reported this holds the single fallback value, so the spread below
        // takes the fixed 0.2.
        var signalStrengths = ordered
            .Where(sample => sample.SignalStrengthPercent.HasValue)
            .Select(sample => sample.SignalStrengthPercent!.Value)
            .DefaultIfEmpty(strongestSignal)
            .ToList();

        // A 35-point gap between weakest and strongest saturates the score; readings of 40% and
        // 61% give 21 / 35 = 0.6.
        var signalStrengthSpread = signalStrengths.Count < 2
            ? 0.2
            : Math.Clamp(
                (signalStrengths.Max() - signalStrengths.Min()) / 35d,
                0,
                1);

        // Six or more readings earn the full count score.
        var readingCountScore = Math.Clamp(ordered.Count / 6d, 0, 1);
        // The farthest reading lying 120 m or more from the estimate saturates this score; a
        // single reading gets a fixed 0.15.
        var proximityClue = distancesToEstimate.Count < 2
            ? 0.15
            : Math.Clamp(distancesToEstimate.Max() / 120d, 0, 1);

        // The four factors sum to 1.0, so the result stays in 0..1. Three readings (0.5), two of
        // three with a direction (0.667), spread 0.6 and a farthest distance of 60 m (0.5) give
        // about 0.56, which is 56% and Moderate.
        var weightedConfidence =
            0.42 * readingCountScore +
            0.26 * directionalAverage +
            0.17 * signalStrengthSpread +
            0.15 * proximityClue;

        // Clamped to 12..96, so the reported confidence is never 0 or 100.
        var confidencePercent = Math.Clamp(weightedConfidence * 100, 12, 96);
        var latest = ordered[^1];
        var estimateDistance = _geoTools.CalculateDistances(
            new GeoCoordinate(latest.Latitude, latest.Longitude),
            estimateCoordinate);
        var latestCompassDirection = BuildCompassDirection(latest.Latitude, latest.Longitude, estimatedLatitude, estimatedLongitude);
        var confidenceLabel = confidencePercent switch
        {
            >= 75 => "High",
            >= 45 => "Moderate",
            _ => "Low",
        };

        // With one reading the estimate is that reading's own position, so the summary gives only
        // the radius instead of a distance and direction.
        var summary = ordered.Count == 1
            ? $"{confidenceLabel} confidence. One reading suggests the target is roughly within {estimatedRadiusMeters:0.#} meters of your current position."
            : $"{confidenceLabel} confidence. Based on {ordered.Count} readings, the target is estimated about {estimateDistance.CurvedDistanceMeters:0.#} meters {latestCompassDirection} of your latest position, within roughly a {estimatedRadiusMeters:0.#}-meter radius.";

        return new FoxHuntEstimate
        {
            EstimatedLatitude = estimatedLatitude,
            EstimatedLongitude = estimatedLongitude,
            ConfidencePercent = confidencePercent,
            EstimatedRadiusMeters = estimatedRadiusMeters,
            Summary = summary,
        };
    }

    /// <summary>
    /// Strength maps to a weight from 1 to 25 that grows with its square: 100% gives 25, 50% gives
    /// 7, and a missing strength gives 1.
    /// </summary>
    private static double BuildWeight(int? signalStrengthPercent)
    {
        if (!signalStrengthPercent.HasValue)
        {
            return 1;
        }

        var normalizedStrength = Math.Clamp(signalStrengthPercent.Value, 1, 100) / 100d;
        return 1 + (normalizedStrength * normalizedStrength * 24);
    }

    /// <summary>
    /// Linear guess falling from 95.1 m at 1% to 6 m at 100%.
    /// </summary>
    private static double ApproximateDistanceMetersFromSignal(int signalStrengthPercent)
    {
        var normalizedStrength = Math.Clamp(signalStrengthPercent, 1, 100);
        return 6 + ((100 - normalizedStrength) * 0.9);
    }

    /// <summary>
    /// Each of the eight names covers a 45-degree sector centred on it. A bearing of 350 gives
    /// 7.78, rounds to 8 and wraps to 0, north; 22.5 rounds away from zero to 1, northeast.
    /// </summary>
    private static string BuildCompassDirection(double fromLatitude, double fromLongitude, double toLatitude, double toLongitude)
    {
        var bearing = CalculateBearingDegrees(fromLatitude, fromLongitude, toLatitude, toLongitude);
        var directions = new[] { "north", "northeast", "east", "southeast", "south", "southwest", "west", "northwest" };
        var index = (int)Math.Round(bearing / 45d, MidpointRounding.AwayFromZero) % directions.Length;
        return directions[index];
    }

    /// <summary>
    /// Initial great-circle bearing in degrees clockwise from north; Atan2 yields -180..180, and
    /// adding 360 before the modulo maps it into 0..360.
    /// </summary>
    private static double CalculateBearingDegrees(double fromLatitude, double fromLongitude, double toLatitude, double toLongitude)
    {
        var fromLatitudeRadians = DegreesToRadians(fromLatitude);
        var toLatitudeRadians = DegreesToRadians(toLatitude);
        var deltaLongitudeRadians = DegreesToRadians(toLongitude - fromLongitude);

        var y = Math.Sin(deltaLongitudeRadians) * Math.Cos(toLatitudeRadians);
        var x = Math.Cos(fromLatitudeRadians) * Math.Sin(toLatitudeRadians) -
                Math.Sin(fromLatitudeRadians) * Math.Cos(toLatitudeRadians) * Math.Cos(deltaLongitudeRadians);
        var bearing = Math.Atan2(y, x);
        return (RadiansToDegrees(bearing) + 360) % 360;
    }

    private static double DegreesToRadians(double degrees)
    {
        return degrees * (Math.PI / 180d);
    }

    private static double RadiansToDegrees(double radians)
    {
        return radians * (180d / Math.PI);
    }

    /// <summary>
    /// Pairs each reading with its weight so the centroid and spread sums share one weighting.
    /// </summary>
    private sealed record WeightedSample(FoxHuntSignalSample Sample, double Weight);
}
