/*
 * Location estimate with confidence and radius; latitude and longitude are nullable, and the
 * default summary asks for at least one reading.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class FoxHuntEstimate
{
    public double? EstimatedLatitude { get; init; }
    public double? EstimatedLongitude { get; init; }
    public double ConfidencePercent { get; init; }
    public double EstimatedRadiusMeters { get; init; }
    public string Summary { get; init; } = "Take at least one reading to start building an estimate.";
}
