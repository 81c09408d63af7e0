using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Ralvavel.Notes.Core.Services;

namespace Ralvavel.Notes.UI.Views;

/// <summary>
/// Geo tools handlers: converts Location A and B from the chosen format, measures the distance
/// between them, keeps the time-zone ladder current and reports the device location.
/// </summary>
public partial class MainView : UserControl
{
    private readonly GeoToolsService _geoTools = new();

    /// <summary>
    /// Every opener only sets the view model flag, so the ladder is refreshed when the panel shows.
    /// </summary>
    private void OnGeoPanelPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == IsVisibleProperty && e.NewValue is true)
        {
            UpdateGeoTimeZoneIndicator(_geoLocationA);
        }
    }

    private void OnGeoConvertLocationA(object? sender, RoutedEventArgs e)
    {
        ConvertGeoLocationA();
    }

    private void OnGeoConvertLocationB(object? sender, RoutedEventArgs e)
    {
        ConvertGeoLocationB();
    }

    /// <summary>
    /// Both inputs are converted again first, so the distance always matches the text boxes.
    /// </summary>
    private void OnGeoCalculateDistance(object? sender, RoutedEventArgs e)
    {
        if (ConvertGeoLocationA() is not { } locationA || ConvertGeoLocationB() is not { } locationB)
        {
            return;
        }

        var distances = _geoTools.CalculateDistances(locationA, locationB);
        GeoRawDistanceText.Text = $"Raw (flat) distance: {FormatGeoDistance(distances.RawDistanceMeters)}";
        GeoCurvedDistanceText.Text = $"Great-circle distance: {FormatGeoDistance(distances.CurvedDistanceMeters)}";
        GeoToolsStatusText.Text = "Calculated the distance from Location A to Location B.";
    }

    /// <summary>
    /// The desktop hosts hand the view no location provider, so _currentDeviceLocation stays empty
    /// there and the status says so.
    /// </summary>
    private void OnGeoUseCurrentLocation(object? sender, RoutedEventArgs e)
    {
        if (_currentDeviceLocation is not { } location)
        {
            GeoCurrentLocationStatusText.Text = "This device has no GPS or location service available to Ralvavel Notes. Enter coordinates as Location A instead.";
            return;
        }

        ShowGeoConversion(location, GeoCurrentLocationDecimalText, GeoCurrentLocationDmsText, GeoCurrentLocationUtmText);
        GeoCurrentLocationStatusText.Text = "Showing this device's current location.";
    }

    private GeoCoordinate? ConvertGeoLocationA()
    {
        var coordinate = ConvertGeoLocation("Location A", GeoLocationAFormatComboBox, GeoLocationAInputTextBox,
            GeoLocationADecimalText, GeoLocationADmsText, GeoLocationAUtmText);
        if (coordinate is { } location)
        {
            // The fox hunt's "Use Geo location A" reads this field.
            _geoLocationA = location;
            UpdateGeoTimeZoneIndicator(location);
        }

        return coordinate;
    }

    private GeoCoordinate? ConvertGeoLocationB()
    {
        var coordinate = ConvertGeoLocation("Location B", GeoLocationBFormatComboBox, GeoLocationBInputTextBox,
            GeoLocationBDecimalText, GeoLocationBDmsText, GeoLocationBUtmText);
        if (coordinate is { } location)
        {
            _geoLocationB = location;
        }

        return coordinate;
    }

    /// <summary>
    /// A parse failure puts the service's message in the status line and returns null.
    /// </summary>
    private GeoCoordinate? ConvertGeoLocation(string label, ComboBox formatBox, TextBox input,
        TextBlock decimalText, TextBlock dmsText, TextBlock utmText)
    {
        var format = formatBox.SelectedItem is GeoCoordinateFormat selected ? selected : GeoCoordinateFormat.DecimalDegrees;
        try
        {
            var coordinate = _geoTools.ParseCoordinate(input.Text ?? string.Empty, format);
            ShowGeoConversion(coordinate, decimalText, dmsText, utmText);
            GeoToolsStatusText.Text = $"Converted {label}.";
            return coordinate;
        }
        catch (InvalidOperationException ex)
        {
            GeoToolsStatusText.Text = $"{label}: {ex.Message}";
            return null;
        }
    }

    private void ShowGeoConversion(GeoCoordinate coordinate, TextBlock decimalText, TextBlock dmsText, TextBlock utmText)
    {
        var conversion = _geoTools.ConvertCoordinate(coordinate);
        decimalText.Text = $"Decimal: {conversion.DecimalDegreesText}";
        dmsText.Text = $"DMS: {conversion.DegreesMinutesSecondsText}";
        utmText.Text = $"UTM: {conversion.UtmText}";
    }

    private static string FormatGeoDistance(double meters)
    {
        return string.Create(CultureInfo.InvariantCulture, $"{meters / 1000:N2} km ({meters:N0} m)");
    }
}
