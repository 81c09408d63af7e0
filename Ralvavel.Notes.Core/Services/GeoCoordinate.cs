/*
 * Value types for the geo services: a latitude and longitude in degrees, two distances in meters,
 * and three text forms of one coordinate.
 */
namespace Ralvavel.Notes.Core.Services;

public readonly record struct GeoCoordinate(double Latitude, double Longitude);

/// <summary>
/// CalculateDistances fills RawDistanceMeters with the flat equirectangular figure and
/// CurvedDistanceMeters with the haversine great-circle figure.
/// </summary>
public sealed class GeoDistanceResult
{
    public GeoDistanceResult(double rawDistanceMeters, double curvedDistanceMeters)
    {
        RawDistanceMeters = rawDistanceMeters;
        CurvedDistanceMeters = curvedDistanceMeters;
    }

    public double RawDistanceMeters { get; }

    public double CurvedDistanceMeters { get; }
}

public sealed class GeoCoordinateConversion
{
    public GeoCoordinateConversion(
        string decimalDegreesText,
        string degreesMinutesSecondsText,
        string utmText)
    {
        DecimalDegreesText = decimalDegreesText;
        DegreesMinutesSecondsText = degreesMinutesSecondsText;
        UtmText = utmText;
    }

    public string DecimalDegreesText { get; }

    public string DegreesMinutesSecondsText { get; }

    public string UtmText { get; }
}
