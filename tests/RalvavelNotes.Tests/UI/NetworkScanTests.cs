/*
 * Runs network diagnostics and radio scans from the view model against loopback and stub radio
 * tools. The static constructor puts stubs/bin first on PATH and points two environment variables
 * at files under Root. Radios rewrites those files before each scan. Each test makes a view model
 * in its own folder through CreateAsync. The tests cover ping, DNS and TCP port checks, keeping
 * the strongest Wi-Fi signal across scans, and a fox hunt estimate from three readings.
 */
using System.Net;
using System.Net.Sockets;
using Ralvavel.Notes.UI;
using Ralvavel.Notes.UI.ViewModels;
using Xunit;

namespace RalvavelNotes.Tests.UI;

public class NetworkScanTests
{
    /// <summary>
    /// The field is static, so all tests share this folder and the two radio files in it.
    /// </summary>
    private static readonly string Root = Path.Combine(Path.GetTempPath(), "ralvavel-scan-" + Guid.NewGuid().ToString("N"));

    static NetworkScanTests()
    {
        // The radios are the device stand-ins of stubs/bin, fed by two files these tests write.
        var repo = new DirectoryInfo(AppContext.BaseDirectory);
        // The loop climbs from the test output folder one parent at a time until it finds the
        // solution file.
        while (!File.Exists(Path.Combine(repo.FullName, "RalvavelNotes.sln")))
        {
            repo = repo.Parent!;
        }

        Directory.CreateDirectory(Root);
        // The ':' separator is the Unix PATH form. These variables are process-wide, so they also
        // affect anything else that runs in the test process.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(repo.FullName, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("RALVAVEL_STUB_WIFI_FILE", Path.Combine(Root, "wifi.txt"));
        Environment.SetEnvironmentVariable("RALVAVEL_STUB_BLUETOOTH_FILE", Path.Combine(Root, "bluetooth.txt"));
    }

    private static void Radios(int homeSignal, int tagDbm)
    {
        // Each line has '|'-separated fields. The tests confirm the Home line's signal, channel 6
        // and WPA2 security, and the Cafe line leaves security empty. The Bluetooth file holds one
        // device named Tag with the given dBm.
        File.WriteAllText(Path.Combine(Root, "wifi.txt"), $"Home|AA:BB:CC:00:00:01|{homeSignal}|6|WPA2\nCafe|AA:BB:CC:00:00:02|30|11|\n");
        File.WriteAllText(Path.Combine(Root, "bluetooth.txt"), $"11:22:33:44:55:66|Tag|{tagDbm}\n");
    }

    private static Task<MainViewModel> CreateAsync() => App.CreateMainViewModelAsync(Path.Combine(Root, Guid.NewGuid().ToString("N")));

    [Fact]
    public async Task PingDnsAndPortCheckReachThisMachine()
    {
        var viewModel = await CreateAsync();
        viewModel.NetworkTarget = "127.0.0.1";
        await viewModel.RunPingAsync();
        Assert.Contains("Status: Success", viewModel.NetworkOutput);

        viewModel.NetworkTarget = "localhost";
        await viewModel.RunDnsLookupAsync();
        Assert.Contains("127.0.0.1", viewModel.NetworkOutput);

        // Port 0 lets the system pick a free port, which is then read back from the local
        // endpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        viewModel.NetworkTarget = "127.0.0.1";
        viewModel.NetworkPort = port.ToString();
        await viewModel.RunPortCheckAsync();
        Assert.Contains("Status: Open", viewModel.NetworkOutput);

        listener.Stop();
        await viewModel.RunPortCheckAsync();
        // After the listener stops, the same port is closed. The failure is reported in Status,
        // not in the output.
        Assert.Equal("TCP port check failed.", viewModel.Status);

        viewModel.NetworkPort = "70000";
        await viewModel.RunPortCheckAsync();
        // 70000 is above 65535, so it is rejected before any connection is tried.
        Assert.Equal("Enter a whole-number TCP port between 1 and 65535.", viewModel.NetworkOutput);
    }

    [Fact]
    public async Task NearbyScansKeepTheStrongestSignalSeen()
    {
        var viewModel = await CreateAsync();
        Radios(80, -60);
        await viewModel.RunWifiScanAsync();
        // The count of 3 equals the two Wi-Fi lines plus the one Bluetooth line.
        Assert.Equal(3, viewModel.WifiAccessPoints.Count);

        Radios(40, -50);
        await viewModel.RunWifiScanAsync();
        var home = viewModel.WifiAccessPoints.Single(point => point.DisplayName == "Home");
        // The second scan lowers Home to 40, but the strongest signal keeps the 80 from the first
        // scan.
        Assert.Equal("40%", home.CurrentSignal);
        Assert.Equal("80%", home.StrongestSignal);
        Assert.Equal("6", home.Channel);
        Assert.Equal("WPA2", home.Security);
    }

    [Fact]
    public async Task FoxHuntEstimatesTheTargetFromThreeReadings()
    {
        var viewModel = await CreateAsync();
        Radios(50, -80);
        await viewModel.RefreshFoxHuntTargetsAsync();
        viewModel.SelectedFoxHuntTarget = viewModel.FoxHuntTargets.Single(target => target.DisplayName == "Tag");

        viewModel.FoxHuntLocationInput = "north of here";
        await viewModel.CaptureFoxHuntReadingAsync();
        // Text that is not a coordinate pair records no reading.
        Assert.Empty(viewModel.FoxHuntReadings);

        foreach (var (dbm, place) in new[] { (-80, "40.7128, -74.0060"), (-65, "40.7130, -74.0050"), (-50, "40.7133, -74.0040") })
        {
            // The radio file is rewritten before each capture, so the three readings see -80, -65
            // and -50 dBm at three nearby points.
            Radios(50, dbm);
            viewModel.FoxHuntLocationInput = place;
            await viewModel.CaptureFoxHuntReadingAsync();
        }

        Assert.Equal(3, viewModel.FoxHuntReadings.Count);
        Assert.Equal(3, viewModel.FoxHuntPlotSnapshot.Samples.Count);
        // Three readings are enough to produce an estimated position and a confidence line that is
        // not "unavailable".
        Assert.NotNull(viewModel.FoxHuntPlotSnapshot.EstimatedLatitude);
        Assert.StartsWith("Confidence: ", viewModel.FoxHuntConfidenceText);
        Assert.DoesNotContain("unavailable", viewModel.FoxHuntConfidenceText);
    }
}
