/*
 * Output formats for coordinates: decimal degrees, degrees-minutes-seconds, or UTM.
 */
namespace Ralvavel.Notes.Core.Services;

public enum GeoCoordinateFormat
{
    DecimalDegrees,
    DegreesMinutesSeconds,
    Utm
}
