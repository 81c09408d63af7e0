/*
 * Tests the math, time, geo, word and fox-hunt services, each built fresh inside its test with no
 * shared state. Most tests pair a valid input with a worked expected value. The rejection tests
 * require an InvalidOperationException whose message contains a given fragment, so rewording those
 * messages breaks them.
 */
using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.Core.Services;
using Xunit;

namespace RalvavelNotes.Tests.Core;

public sealed class ToolServiceTests
{
    [Fact]
    public void MathEvaluatesSqrtAndModulo()
    {
        // Worked value: sqrt(16) = 4, and (1 + 2) ^ 2 = 9, so 2 * 9 = 18. Then 8 % 3 = 2, giving 4
        // + 18 - 2 = 20. This holds only if ^ binds tighter than * and % binds tighter than -, and
        // it is checked to 10 decimal places.
        Assert.Equal(20, new MathToolsService().EvaluateExpression("sqrt(16) + 2 * (1 + 2) ^ 2 - 8 % 3"), 10);
    }

    /// <summary>
    /// In the two-dot case the message must quote the whole malformed token '1..2'.
    /// </summary>
    [Theory]
    [InlineData("", "Enter a math expression")]
    [InlineData("2 +", "incomplete")]
    [InlineData("1 / 0", "Division by zero")]
    [InlineData("2 $ 3", "Unsupported character")]
    [InlineData("foo(2)", "Unsupported function")]
    [InlineData("3 + 1..2", "'1..2' is not a valid number")]
    public void MathRejectsBadExpressions(string expression, string message)
    {
        var error = Assert.Throws<InvalidOperationException>(() => new MathToolsService().EvaluateExpression(expression));
        Assert.Contains(message, error.Message);
    }

    [Fact]
    public void TimeParsesAsUtcAndFormatsDurations()
    {
        var time = new TimeToolsService();

        // With assumeUtc the zone-less text is read as UTC, so the expected offset is zero.
        Assert.Equal(new DateTimeOffset(2026, 3, 29, 14, 30, 0, TimeSpan.Zero), time.ParseDateTime("2026-03-29 14:30:00", assumeUtc: true));
        // A negative duration is formatted from its magnitude: -48 hours reads as 2 days, 48
        // hours, 2880 minutes and 172800 seconds.
        Assert.Equal("2 days | 48 hours | 2880 minutes | 172800 seconds", time.FormatDuration(TimeSpan.FromHours(-48)));
        // Julian day numbers before the 1582 reform read back as the same (proleptic Gregorian) date.
        var early = new DateTimeOffset(1500, 3, 1, 6, 0, 0, TimeSpan.Zero);
        Assert.Equal(early, time.FromJulianDay(time.ToJulianDay(early)));
    }

    [Fact]
    public void TimeRejectsBadInput()
    {
        var time = new TimeToolsService();

        Assert.Throws<InvalidOperationException>(() => time.ParseDateTime(" "));
        Assert.Throws<InvalidOperationException>(() => time.ConvertCalendarToGregorian("Klingon", 2020, 1, 1));
        // February 30 must be rejected even for a known calendar, separately from the
        // unknown-calendar case above.
        Assert.Throws<InvalidOperationException>(() => time.ConvertCalendarToGregorian("Gregorian", 2023, 2, 30));
        Assert.Throws<InvalidOperationException>(() => time.FromJulianDay(double.NaN));
    }

    [Fact]
    public void GeoParsesDmsAndUtm()
    {
        var geo = new GeoToolsService();

        // Worked value: 34 + 3/60 + 8/3600 = 34.052222. W makes the longitude negative: -(118 +
        // 14/60 + 37/3600) = -118.243611.
        var dms = geo.ParseCoordinate("34 03 08 N, 118 14 37 W", GeoCoordinateFormat.DegreesMinutesSeconds);
        Assert.Equal(34.052222, dms.Latitude, 6);
        Assert.Equal(-118.243611, dms.Longitude, 6);

        // Here the S is joined to the zone number, and the result lies in the northern hemisphere
        // within about 0.0001 degrees of the DMS point above.
        var utm = geo.ParseCoordinate("11S 385215.529 3768645.352", GeoCoordinateFormat.Utm);
        Assert.Equal(34.052235, utm.Latitude, 6);
        Assert.Equal(-118.243683, utm.Longitude, 6);
        // A separate "S" token means the southern hemisphere.
        Assert.True(geo.ParseCoordinate("33 S 500000 6000000", GeoCoordinateFormat.Utm).Latitude < -36);

        // 34.05 is 34 deg 3', even where floating error puts it just under the minute.
        Assert.Equal("34 deg 03' 00\" N, 118 deg 15' 00\" W", geo.ConvertCoordinate(new GeoCoordinate(34.05, -118.25)).DegreesMinutesSecondsText);
        // One degree apart across the 180th meridian.
        var across = geo.CalculateDistances(new GeoCoordinate(0, 179.5), new GeoCoordinate(0, -179.5));
        // Only agreement between the curved and raw distances is checked, to 3 decimal places, not
        // their value.
        Assert.Equal(across.CurvedDistanceMeters, across.RawDistanceMeters, 3);
    }

    [Theory]
    [InlineData("", GeoCoordinateFormat.DecimalDegrees, "Enter a coordinate")]
    [InlineData("95, 10", GeoCoordinateFormat.DecimalDegrees, "Latitude must be between")]
    [InlineData("12 34 56", GeoCoordinateFormat.DegreesMinutesSeconds, "Enter DMS coordinates")]
    [InlineData("61 500000 4000000", GeoCoordinateFormat.Utm, "zone must be between 1 and 60")]
    [InlineData("11S abc 3762155", GeoCoordinateFormat.Utm, "easting and northing must be numbers")]
    public void GeoRejectsBadCoordinates(string text, GeoCoordinateFormat format, string message)
    {
        var error = Assert.Throws<InvalidOperationException>(() => new GeoToolsService().ParseCoordinate(text, format));
        Assert.Contains(message, error.Message);
    }

    [Fact]
    public void TextWordsGiveNothingForEmptyInput()
    {
        var words = new TextWordToolsService();

        // Empty or letterless input yields no results rather than throwing.
        Assert.Empty(words.FindAnagrams(""));
        Assert.Empty(words.FindAnagrams("a 1!"));
        Assert.Empty(words.FindScrabbleMatches([]));
        Assert.Empty(words.FindScrabbleMatches(["", "?"]));
    }

    [Fact]
    public void FoxHuntWeightsReadingsTowardStrongSignal()
    {
        var start = DateTimeOffset.UtcNow;
        // The samples are out of time order: the later reading, at longitude 0.001, is listed
        // first.
        var estimate = new FoxHuntService().EstimateTarget(
        [
            new FoxHuntSignalSample { Latitude = 0, Longitude = 0.001, CapturedUtc = start.AddMinutes(1) },
            new FoxHuntSignalSample { Latitude = 0, Longitude = 0, SignalStrengthPercent = 100, CapturedUtc = start }
        ]);

        // Both readings lie on the equator, so latitude stays 0. The longitude below is the
        // weighted mean (25 × 0 + 1 × 0.001) / 26.
        Assert.Equal(0, estimate.EstimatedLatitude!.Value, 9);
        // Weights 25 (100%) and 1 (no strength).
        Assert.Equal(0.001 / 26, estimate.EstimatedLongitude!.Value, 12);
        // Radius and confidence are pinned to two decimals, so any change to the weighting or
        // spread shows up here.
        Assert.Equal(8.22, estimate.EstimatedRadiusMeters, 2);
        Assert.Equal(30.76, estimate.ConfidencePercent, 2);
        Assert.StartsWith("Low confidence. Based on 2 readings", estimate.Summary);
        // West holds because the estimate at 0.001/26 lies west of the reading at 0.001. That
        // reading is the latest by CapturedUtc even though it is listed first; the estimate would
        // be east of the other reading.
        Assert.Contains("west of your latest position", estimate.Summary);
    }

    [Fact]
    public void FoxHuntWithoutReadingsReturnsPrompt()
    {
        var estimate = new FoxHuntService().EstimateTarget([]);

        // With no readings the estimate has no position at all, rather than a zero coordinate.
        Assert.Null(estimate.EstimatedLatitude);
        Assert.Equal("Take at least one reading to start building an estimate.", estimate.Summary);
    }
}
