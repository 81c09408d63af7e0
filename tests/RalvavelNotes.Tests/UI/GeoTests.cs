/*
 * Opens the geo panel from the launcher and checks its conversions, distances and time zone text
 * against fixed coordinates. OpenGeoAsync builds a view model in a fresh temporary folder and
 * shows the view, and Text reads a named text block. One test converts two points and measures the
 * distance between them. It then checks that the fox hunt input takes Location A. The other test
 * feeds a malformed latitude and expects the service's message with no converted output.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Ralvavel.Notes.UI;
using Ralvavel.Notes.UI.ViewModels;
using Ralvavel.Notes.UI.Views;
using Xunit;

namespace RalvavelNotes.Tests.UI;

public class GeoTests : UiTest
{
    [AvaloniaFact]
    public async Task NewYorkAndLondonConvertAndMeasure()
    {
        var (vm, view) = await OpenGeoAsync();
        // Before any location is entered, the zone line describes the device's own zone.
        Assert.StartsWith("Current zone (device):", Text(view, "GeoTimeZoneCurrentText"));

        view.FindControl<TextBox>("GeoLocationAInputTextBox")!.Text = "40.7128, -74.0060";
        view.FindControl<TextBox>("GeoLocationBInputTextBox")!.Text = "51.5074, -0.1278";
        // This single press fills the decimal, DMS and UTM lines for both locations as well as the
        // distance lines.
        Press(view, "Geo tools", "Calculate distance A to B");

        Assert.Equal("Decimal: 40.712800, -74.006000", Text(view, "GeoLocationADecimalText"));
        Assert.Equal("DMS: 40 deg 42' 46.08\" N, 74 deg 00' 21.6\" W", Text(view, "GeoLocationADmsText"));
        Assert.Equal("UTM: 18T 583959.372 4507350.998", Text(view, "GeoLocationAUtmText"));
        Assert.Equal("DMS: 51 deg 30' 26.64\" N, 0 deg 07' 40.08\" W", Text(view, "GeoLocationBDmsText"));
        Assert.Equal("UTM: 30U 699316.234 5710163.759", Text(view, "GeoLocationBUtmText"));
        // Only the whole kilometres and the group separator are pinned, so rounding in later
        // digits cannot break the test.
        Assert.StartsWith("Great-circle distance: 5,570.", Text(view, "GeoCurvedDistanceText"));
        Assert.StartsWith("Raw (flat) distance: ", Text(view, "GeoRawDistanceText"));
        Assert.StartsWith("Current zone:", Text(view, "GeoTimeZoneCurrentText"));
        // After a conversion, the zone line drops the "(device)" label and reflects Location A,
        // ending in "(UTC-5)".
        Assert.EndsWith("(UTC-5)", Text(view, "GeoTimeZoneCurrentText"));

        Press(view, "Geo tools", "Use current location");
        Assert.Contains("no GPS", Text(view, "GeoCurrentLocationStatusText"));

        // The fox hunt reads the converted Location A.
        Press(view, "", "Fox hunt");
        // The fox hunt input receives Location A's decimal form without the "Decimal: " prefix.
        Assert.Equal("40.712800, -74.006000", vm.FoxHuntLocationInput);
    }

    [AvaloniaFact]
    public async Task TypoGivesTheServiceMessage()
    {
        var (_, view) = await OpenGeoAsync();
        view.FindControl<TextBox>("GeoLocationAInputTextBox")!.Text = "4O.7128, -74.0060";
        Press(view, "Geo tools", "Convert A");
        // The status is the service's message prefixed with "Location A: ", and the decimal line
        // stays empty because conversion failed.
        Assert.Equal("Location A: Longitude must be between -180 and 180 degrees.", Text(view, "GeoToolsStatusText"));
        Assert.Equal("", Text(view, "GeoLocationADecimalText"));
    }

    private static async Task<(MainViewModel Vm, MainView View)> OpenGeoAsync()
    {
        var vm = await App.CreateMainViewModelAsync(Directory.CreateTempSubdirectory("ralvavel-geo-").FullName);
        var view = new MainView { DataContext = vm };
        new Window { Content = view, Width = 1400, Height = 900 }.Show();
        Press(view, "", "Geo");
        Assert.True(vm.IsGeoToolsWindowOpen);
        return (vm, view);
    }

    /// <summary>
    /// A null text is mapped to "" so that equality checks against an empty string work.
    /// </summary>
    private static string Text(MainView view, string name) => view.FindControl<TextBlock>(name)!.Text ?? "";
}
