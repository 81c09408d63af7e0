/*
 * Parses coordinates typed as decimal degrees, degrees-minutes-seconds or UTM into latitude and
 * longitude, renders a coordinate back into all three text forms, and measures the distance
 * between two points. Parsing dispatches on the chosen format, reads numbers with regular
 * expressions and the invariant culture, and checks the result's range; bad input is reported as
 * InvalidOperationException carrying a message meant for the user. UTM conversion in both
 * directions uses transverse Mercator series on the WGS84 ellipsoid, while distances use a sphere
 * of mean Earth radius. The class holds no per-instance state.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Ralvavel.Notes.Core.Services;

public sealed class GeoToolsService
{
    private const double Wgs84SemiMajorAxis = 6378137.0;
    private const double Wgs84Flattening = 1.0 / 298.257223563;
    private const double UtmScaleFactor = 0.9996;
    private const double MeanEarthRadiusMeters = 6371008.8;
    /// <summary>
    /// First eccentricity squared, e² = 2f − f².
    /// </summary>
    private static readonly double Wgs84EccentricitySquared = (2 * Wgs84Flattening) - (Wgs84Flattening * Wgs84Flattening);
    /// <summary>
    /// Second eccentricity squared, e'² = e² / (1 − e²), used by the UTM series.
    /// </summary>
    private static readonly double Wgs84EccentricityPrimeSquared = Wgs84EccentricitySquared / (1 - Wgs84EccentricitySquared);
    private static readonly string LatitudeBands = "CDEFGHJKLMNPQRSTUVWX";

    /// <summary>
    /// Null or blank text is rejected before the format dispatch.
    /// </summary>
    public GeoCoordinate ParseCoordinate(string text, GeoCoordinateFormat format)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            throw new InvalidOperationException("Enter a coordinate before converting it.");
        }

        return format switch
        {
            GeoCoordinateFormat.DecimalDegrees => ParseDecimalDegrees(text),
            GeoCoordinateFormat.DegreesMinutesSeconds => ParseDegreesMinutesSeconds(text),
            GeoCoordinateFormat.Utm => ParseUtm(text),
            _ => throw new InvalidOperationException("Unsupported coordinate format.")
        };
    }

    /// <summary>
    /// The coordinate is range-checked before any of the three forms is built; decimal degrees use
    /// six decimals and a period separator regardless of locale.
    /// </summary>
    public GeoCoordinateConversion ConvertCoordinate(GeoCoordinate coordinate)
    {
        ValidateCoordinate(coordinate.Latitude, coordinate.Longitude);

        var decimalDegrees = $"{coordinate.Latitude.ToString("F6", CultureInfo.InvariantCulture)}, {coordinate.Longitude.ToString("F6", CultureInfo.InvariantCulture)}";
        var dms = $"{FormatDms(coordinate.Latitude, isLatitude: true)}, {FormatDms(coordinate.Longitude, isLatitude: false)}";
        var utm = FormatUtm(coordinate);

        return new GeoCoordinateConversion(decimalDegrees, dms, utm);
    }

    public GeoDistanceResult CalculateDistances(GeoCoordinate first, GeoCoordinate second)
    {
        ValidateCoordinate(first.Latitude, first.Longitude);
        ValidateCoordinate(second.Latitude, second.Longitude);

        var latitude1 = DegreesToRadians(first.Latitude);
        var latitude2 = DegreesToRadians(second.Latitude);
        var latitudeDelta = DegreesToRadians(second.Latitude - first.Latitude);
        // The longitude difference is taken the short way round, so 179.5 to -179.5 is 1 degree.
        var longitudeDelta = DegreesToRadians(Math.IEEERemainder(second.Longitude - first.Longitude, 360.0));

        // Equirectangular approximation.
        var x = longitudeDelta * Math.Cos((latitude1 + latitude2) / 2.0);
        var y = latitudeDelta;
        // Longitude is scaled by the cosine of the mean latitude: one degree of longitude at 60
        // degrees latitude gives 0.01745 * 0.5 * 6371008.8, about 55.6 km.
        var flatDistance = MeanEarthRadiusMeters * Math.Sqrt((x * x) + (y * y));

        // Haversine for great-circle distance.
        var a = Math.Pow(Math.Sin(latitudeDelta / 2.0), 2.0) +
                (Math.Cos(latitude1) * Math.Cos(latitude2) * Math.Pow(Math.Sin(longitudeDelta / 2.0), 2.0));
        var earthDiameter = MeanEarthRadiusMeters * 2.0;
        // Min(1, …) keeps rounding error from pushing the Asin argument above 1 for nearly
        // antipodal points.
        var greatCircleDistance = earthDiameter * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));

        return new GeoDistanceResult(flatDistance, greatCircleDistance);
    }

    /// <summary>
    /// Takes the first two numbers found anywhere in the text, so separators and extra words are
    /// ignored and only a minus sign makes a value south or west; letters such as N or W have no
    /// effect here.
    /// </summary>
    private static GeoCoordinate ParseDecimalDegrees(string text)
    {
        var matches = Regex.Matches(text, @"[-+]?\d+(?:\.\d+)?");
        if (matches.Count < 2)
        {
            throw new InvalidOperationException("Enter decimal degrees as latitude and longitude, for example 34.052235, -118.243683.");
        }

        var latitude = ParseDouble(matches[0].Value);
        var longitude = ParseDouble(matches[1].Value);
        ValidateCoordinate(latitude, longitude);

        return new GeoCoordinate(latitude, longitude);
    }

    private static GeoCoordinate ParseDegreesMinutesSeconds(string text)
    {
        var parts = SplitDmsPair(text);
        var latitude = ParseDmsComponent(parts[0], isLatitude: true);
        var longitude = ParseDmsComponent(parts[1], isLatitude: false);
        ValidateCoordinate(latitude, longitude);
        return new GeoCoordinate(latitude, longitude);
    }

    /// <summary>
    /// A comma splits latitude from longitude. Without one, the text is split just after the first
    /// hemisphere letter, so "34 03 08 N 118 14 37 W" becomes "34 03 08 N" and "118 14 37 W". A
    /// comma with an empty side falls through to this letter split.
    /// </summary>
    private static string[] SplitDmsPair(string text)
    {
        if (text.Contains(','))
        {
            var split = text.Split(',', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (split.Length == 2)
            {
                return split;
            }
        }

        var normalized = Regex.Replace(text.Trim().ToUpperInvariant(), @"\s+", " ");
        var hemisphereMatches = Regex.Matches(normalized, @"[NSEW]");
        if (hemisphereMatches.Count >= 2)
        {
            var splitIndex = hemisphereMatches[0].Index + 1;
            return new[]
            {
                normalized[..splitIndex].Trim(),
                normalized[splitIndex..].Trim()
            };
        }

        throw new InvalidOperationException("Enter DMS coordinates as latitude and longitude, for example 34 03 08 N, 118 14 37 W.");
    }

    /// <summary>
    /// The hemisphere letter sets the sign: N or E forces positive even over a minus, S or W forces
    /// negative, and otherwise the sign of the degrees is used. Missing minutes and seconds count
    /// as 0. For example, "118 14 37 W" gives -(118 + 14/60 + 37/3600) = -118.243611.
    /// </summary>
    private static double ParseDmsComponent(string text, bool isLatitude)
    {
        var upper = text.Trim().ToUpperInvariant();
        var explicitPositive = upper.Contains(isLatitude ? 'N' : 'E');
        var explicitNegative = upper.Contains(isLatitude ? 'S' : 'W');

        // Letters and degree, minute and second marks become spaces so that text like 34°03'08"
        // separates into three numbers.
        upper = Regex.Replace(upper, @"[NSEW°º'""]", " ");
        var numbers = Regex.Matches(upper, @"[-+]?\d+(?:\.\d+)?");
        if (numbers.Count == 0)
        {
            throw new InvalidOperationException("One of the DMS coordinate parts could not be read.");
        }

        var degrees = ParseDouble(numbers[0].Value);
        var minutes = numbers.Count > 1 ? ParseDouble(numbers[1].Value) : 0;
        var seconds = numbers.Count > 2 ? ParseDouble(numbers[2].Value) : 0;
        var sign = explicitNegative ? -1.0 : (degrees < 0 ? -1.0 : 1.0);
        if (explicitPositive)
        {
            sign = 1.0;
        }

        var magnitude = Math.Abs(degrees) + (minutes / 60.0) + (seconds / 3600.0);
        return sign * magnitude;
    }

    private static GeoCoordinate ParseUtm(string text)
    {
        var tokens = Regex.Split(text.Trim().ToUpperInvariant(), @"[\s,]+")
            .Where(token => !string.IsNullOrWhiteSpace(token))
            .ToList();

        if (tokens.Count < 3)
        {
            throw new InvalidOperationException("Enter UTM as zone, hemisphere or band, easting, and northing. Example: 11S 377299 3762155.");
        }

        var zoneToken = tokens[0];
        var match = Regex.Match(zoneToken, "^(?<zone>\\d{1,2})(?<band>[C-HJ-NP-X]?)$");
        if (!match.Success)
        {
            throw new InvalidOperationException("The UTM zone must be between 1 and 60.");
        }

        var zoneNumber = int.Parse(match.Groups["zone"].Value, CultureInfo.InvariantCulture);
        if (zoneNumber is < 1 or > 60)
        {
            throw new InvalidOperationException("The UTM zone must be between 1 and 60.");
        }

        var index = 1;
        var bandOrHemisphere = match.Groups["band"].Value;
        // A separate hemisphere or band token is read only when there are at least four tokens;
        // with three and no attached letter, the second and third are easting and northing.
        if (string.IsNullOrWhiteSpace(bandOrHemisphere) && tokens.Count >= 4)
        {
            bandOrHemisphere = tokens[1];
            index = 2;
        }

        if (tokens.Count <= index + 1)
        {
            throw new InvalidOperationException("UTM input also needs easting and northing values.");
        }

        if (!double.TryParse(tokens[index], NumberStyles.Float, CultureInfo.InvariantCulture, out var easting) ||
            !double.TryParse(tokens[index + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out var northing))
        {
            throw new InvalidOperationException("UTM easting and northing must be numbers.");
        }

        // An attached letter is a latitude band, so "11S" means band S and is northern, and no
        // letter at all means north. A separate token goes through DetermineNorthernHemisphere,
        // where a lone "S" means south.
        var northernHemisphere = index == 1
            ? string.IsNullOrWhiteSpace(bandOrHemisphere) || bandOrHemisphere[0] >= 'N'
            : DetermineNorthernHemisphere(bandOrHemisphere);

        return ConvertUtmToLatLon(zoneNumber, bandOrHemisphere, easting, northing, northernHemisphere);
    }

    /// <summary>
    /// Blank or N means north, and a lone S means south. Any other token is judged by its first
    /// letter as a band: N or later is northern.
    /// </summary>
    private static bool DetermineNorthernHemisphere(string bandOrHemisphere)
    {
        if (string.IsNullOrWhiteSpace(bandOrHemisphere))
        {
            return true;
        }

        var band = char.ToUpperInvariant(bandOrHemisphere[0]);
        if (band == 'N') return true;
        if (band == 'S' && bandOrHemisphere.Length == 1) return false;
        return band is >= 'N';
    }

    /// <summary>
    /// Removes the 500 km false easting and, in the south, the 10,000 km false northing, then
    /// inverts the projection about the zone's central meridian at 6 × zone − 183 degrees, so zone
    /// 11 is centred on -117.
    /// </summary>
    private static GeoCoordinate ConvertUtmToLatLon(int zoneNumber, string bandOrHemisphere, double easting, double northing, bool northernHemisphere)
    {
        var x = easting - 500000.0;
        var y = northing;

        if (!northernHemisphere)
        {
            y -= 10000000.0;
        }

        var centralMeridian = DegreesToRadians(((zoneNumber - 1) * 6) - 180 + 3);
        // Meridian arc length from the equator with the 0.9996 scale factor removed.
        var m = y / UtmScaleFactor;
        var mu = m / (Wgs84SemiMajorAxis * (1 - (Wgs84EccentricitySquared / 4.0) - (3.0 * Math.Pow(Wgs84EccentricitySquared, 2.0) / 64.0) - (5.0 * Math.Pow(Wgs84EccentricitySquared, 3.0) / 256.0)));
        var e1 = (1 - Math.Sqrt(1 - Wgs84EccentricitySquared)) / (1 + Math.Sqrt(1 - Wgs84EccentricitySquared));

        // Footpoint latitude, the latitude on the central meridian whose arc length equals m,
        // found by a series in e1.
        var footprintLatitude = mu +
            ((3.0 * e1 / 2.0 - 27.0 * Math.Pow(e1, 3.0) / 32.0) * Math.Sin(2.0 * mu)) +
            ((21.0 * Math.Pow(e1, 2.0) / 16.0 - 55.0 * Math.Pow(e1, 4.0) / 32.0) * Math.Sin(4.0 * mu)) +
            ((151.0 * Math.Pow(e1, 3.0) / 96.0) * Math.Sin(6.0 * mu)) +
            ((1097.0 * Math.Pow(e1, 4.0) / 512.0) * Math.Sin(8.0 * mu));

        var sinFoot = Math.Sin(footprintLatitude);
        var cosFoot = Math.Cos(footprintLatitude);
        var tanFoot = Math.Tan(footprintLatitude);

        var n1 = Wgs84SemiMajorAxis / Math.Sqrt(1 - (Wgs84EccentricitySquared * sinFoot * sinFoot));
        var r1 = Wgs84SemiMajorAxis * (1 - Wgs84EccentricitySquared) / Math.Pow(1 - (Wgs84EccentricitySquared * sinFoot * sinFoot), 1.5);
        var t1 = tanFoot * tanFoot;
        var c1 = Wgs84EccentricityPrimeSquared * cosFoot * cosFoot;
        // Easting offset scaled by the prime-vertical radius; the latitude and longitude
        // corrections below are power series in this small quantity.
        var d = x / (n1 * UtmScaleFactor);

        var latitude = footprintLatitude - (n1 * tanFoot / r1) *
            ((d * d / 2.0) -
             ((5 + (3 * t1) + (10 * c1) - (4 * c1 * c1) - (9 * Wgs84EccentricityPrimeSquared)) * Math.Pow(d, 4.0) / 24.0) +
             ((61 + (90 * t1) + (298 * c1) + (45 * t1 * t1) - (252 * Wgs84EccentricityPrimeSquared) - (3 * c1 * c1)) * Math.Pow(d, 6.0) / 720.0));

        var longitude = centralMeridian +
                        ((d - ((1 + (2 * t1) + c1) * Math.Pow(d, 3.0) / 6.0) +
                          ((5 - (2 * c1) + (28 * t1) - (3 * c1 * c1) + (8 * Wgs84EccentricityPrimeSquared) + (24 * t1 * t1)) * Math.Pow(d, 5.0) / 120.0)) / cosFoot);

        var latitudeDegrees = RadiansToDegrees(latitude);
        var longitudeDegrees = RadiansToDegrees(longitude);
        // Easting and northing far outside a zone can yield an impossible latitude or longitude,
        // which is rejected here.
        ValidateCoordinate(latitudeDegrees, longitudeDegrees);
        return new GeoCoordinate(latitudeDegrees, longitudeDegrees);
    }

    /// <summary>
    /// The output attaches the band letter to the zone number and gives easting and northing to
    /// three decimals, the attached-band form that ParseUtm reads back.
    /// </summary>
    private static string FormatUtm(GeoCoordinate coordinate)
    {
        var latitude = DegreesToRadians(coordinate.Latitude);
        var longitude = DegreesToRadians(coordinate.Longitude);
        var zoneNumber = GetUtmZoneNumber(coordinate.Latitude, coordinate.Longitude);
        var latitudeBand = GetLatitudeBandLetter(coordinate.Latitude);
        var meridian = DegreesToRadians(((zoneNumber - 1) * 6) - 180 + 3);

        var sinLatitude = Math.Sin(latitude);
        var cosLatitude = Math.Cos(latitude);
        var tanLatitude = Math.Tan(latitude);

        var n = Wgs84SemiMajorAxis / Math.Sqrt(1 - (Wgs84EccentricitySquared * sinLatitude * sinLatitude));
        var t = tanLatitude * tanLatitude;
        var c = Wgs84EccentricityPrimeSquared * cosLatitude * cosLatitude;
        var a = cosLatitude * (longitude - meridian);

        // Meridian arc length from the equator to the latitude on the WGS84 ellipsoid.
        var m = Wgs84SemiMajorAxis * (
            ((1 - (Wgs84EccentricitySquared / 4.0) - (3.0 * Math.Pow(Wgs84EccentricitySquared, 2.0) / 64.0) - (5.0 * Math.Pow(Wgs84EccentricitySquared, 3.0) / 256.0)) * latitude) -
            (((3.0 * Wgs84EccentricitySquared / 8.0) + (3.0 * Math.Pow(Wgs84EccentricitySquared, 2.0) / 32.0) + (45.0 * Math.Pow(Wgs84EccentricitySquared, 3.0) / 1024.0)) * Math.Sin(2.0 * latitude)) +
            (((15.0 * Math.Pow(Wgs84EccentricitySquared, 2.0) / 256.0) + (45.0 * Math.Pow(Wgs84EccentricitySquared, 3.0) / 1024.0)) * Math.Sin(4.0 * latitude)) -
            ((35.0 * Math.Pow(Wgs84EccentricitySquared, 3.0) / 3072.0) * Math.Sin(6.0 * latitude)));

        var easting = (UtmScaleFactor * n * (a + ((1 - t + c) * Math.Pow(a, 3.0) / 6.0) +
            ((5 - (18 * t) + (t * t) + (72 * c) - (58 * Wgs84EccentricityPrimeSquared)) * Math.Pow(a, 5.0) / 120.0))) + 500000.0;

        var northing = UtmScaleFactor * (m + (n * tanLatitude *
            ((a * a / 2.0) +
             ((5 - t + (9 * c) + (4 * c * c)) * Math.Pow(a, 4.0) / 24.0) +
             ((61 - (58 * t) + (t * t) + (600 * c) - (330 * Wgs84EccentricityPrimeSquared)) * Math.Pow(a, 6.0) / 720.0))));

        // Southern latitudes get the 10,000 km false northing so that northing stays positive.
        if (coordinate.Latitude < 0)
        {
            northing += 10000000.0;
        }

        return FormattableString.Invariant($"{zoneNumber}{latitudeBand} {easting:F3} {northing:F3}");
    }

    private static int GetUtmZoneNumber(double latitude, double longitude)
    {
        // Standard 6-degree zones from -180: longitude -118.24 gives floor(61.76 / 6) + 1 = 11.
        // Longitude 180 computes as 61 and is clamped to 60 at the end.
        var zoneNumber = (int)Math.Floor((longitude + 180.0) / 6.0) + 1;

        // The standard UTM exceptions: zone 32 widened over southwest Norway, and zones 31, 33, 35
        // and 37 widened between 72 and 84 degrees north.
        if (latitude is >= 56.0 and < 64.0 && longitude is >= 3.0 and < 12.0)
        {
            return 32;
        }

        if (latitude is >= 72.0 and < 84.0)
        {
            if (longitude is >= 0.0 and < 9.0) return 31;
            if (longitude is >= 9.0 and < 21.0) return 33;
            if (longitude is >= 21.0 and < 33.0) return 35;
            if (longitude is >= 33.0 and < 42.0) return 37;
        }

        return Math.Clamp(zoneNumber, 1, 60);
    }

    /// <summary>
    /// Latitude 34.05 gives floor(114.05 / 8) = 14, which is S. Latitudes of 84 and above give X,
    /// and 80 to 84 also clamp into X.
    /// </summary>
    private static char GetLatitudeBandLetter(double latitude)
    {
        if (latitude <= -80.0) return 'C';
        if (latitude >= 84.0) return 'X';

        var bandIndex = (int)Math.Floor((latitude + 80.0) / 8.0);
        return LatitudeBands[Math.Clamp(bandIndex, 0, LatitudeBands.Length - 1)];
    }

    private static string FormatDms(double value, bool isLatitude)
    {
        // Zero counts as north or east.
        var hemisphere = value >= 0
            ? (isLatitude ? 'N' : 'E')
            : (isLatitude ? 'S' : 'W');

        // The absolute value is rounded to the shown hundredth of a second first, so 34.05 gives
        // 34 deg 03' 00" and not 02' 60". Degrees and minutes are then floored, and the hemisphere
        // letter carries the sign: −118.243683 gives 118 deg 14' 37.26" W.
        var totalSeconds = Math.Round(Math.Abs(value) * 3600.0, 2);
        var degrees = Math.Floor(totalSeconds / 3600.0);
        var minutes = Math.Floor((totalSeconds - (degrees * 3600.0)) / 60.0);
        var seconds = totalSeconds - (degrees * 3600.0) - (minutes * 60.0);

        return FormattableString.Invariant($"{degrees:0} deg {minutes:00}' {seconds:00.##}\" {hemisphere}");
    }

    /// <summary>
    /// Invariant culture, so "34.05" reads the same whatever the device's decimal separator.
    /// </summary>
    private static double ParseDouble(string value) => double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);

    /// <summary>
    /// Both bounds are inclusive, so ±90 and ±180 are accepted.
    /// </summary>
    private static void ValidateCoordinate(double latitude, double longitude)
    {
        if (latitude is < -90 or > 90)
        {
            throw new InvalidOperationException("Latitude must be between -90 and 90 degrees.");
        }

        if (longitude is < -180 or > 180)
        {
            throw new InvalidOperationException("Longitude must be between -180 and 180 degrees.");
        }
    }

    private static double DegreesToRadians(double degrees) => degrees * Math.PI / 180.0;

    private static double RadiansToDegrees(double radians) => radians * 180.0 / Math.PI;
}
