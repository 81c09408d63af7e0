using System.Diagnostics;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Ralvavel.Notes.UI;
using Ralvavel.Notes.UI.ViewModels;
using Ralvavel.Notes.UI.Views;
using Xunit;

namespace RalvavelNotes.Tests.UI;

/// <summary>Runs stubs/webcam/start-webcam on /dev/video7 for the camera tests.</summary>
public sealed class WebcamStandIn : IDisposable
{
    /// <summary>
    /// The tests pass this path to the script and also look for it among the DeviceIdentifier
    /// values the panel lists.
    /// </summary>
    public const string Device = "/dev/video7";
    private readonly Process _process;

    public WebcamStandIn()
    {
        // The search starts from the test output folder and climbs one parent per pass until it
        // finds the solution file, so the script is located relative to the repository root.
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "RalvavelNotes.sln")))
        {
            root = Path.GetDirectoryName(root)!;
        }

        // Standard output is redirected only so the constructor can block on the script's first
        // line.
        var info = new ProcessStartInfo(Path.Combine(root, "stubs/webcam/start-webcam"), Device) { RedirectStandardOutput = true };
        // The feed is 800x600 while the tests request 640x480, so the probed sizes show that the
        // requested resolution was applied.
        info.Environment["WEBCAM_SIZE"] = "800x600";
        _process = Process.Start(info)!;
        _process.StandardOutput.ReadLine(); // printed once the pipe exists
    }

    public void Dispose()
    {
        // SIGTERM lets the script stop its ffmpeg writer and remove the pipe.
        Process.Start("kill", ["-TERM", _process.Id.ToString(CultureInfo.InvariantCulture)])!.WaitForExit();
        // The wait is capped at 10000 ms, and Dispose returns even if the script is still running.
        _process.WaitForExit(10000);
    }
}

public class CameraTests : UiTest, IClassFixture<WebcamStandIn>
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own temporary folder for
    /// the data and output files.
    /// </summary>
    private readonly string _temp = Directory.CreateTempSubdirectory("ralvavel-camera-").FullName;

    [AvaloniaFact]
    public async Task StandInWebcamIsListedPhotographedAndRecorded()
    {
        var (vm, view) = await OpenCameraAsync();
        Assert.Contains(vm.CameraDevices, device => device.DeviceIdentifier == WebcamStandIn.Device);
        vm.SelectedCameraDevice = vm.CameraDevices.First(device => device.DeviceIdentifier == WebcamStandIn.Device);
        Assert.NotNull(view.FindControl<Image>("CameraPreviewImage")!.Source);
        Assert.NotNull(view.FindControl<Image>("VideoPreviewImage")!.Source);

        vm.CameraResolution = "640x480";
        // The target path is set before capturing, and the later asserts read the path back from
        // the view model.
        vm.LastCapturedPhotoPath = Path.Combine(_temp, "photo.jpg");
        Press(view, "Camera tools", "Capture photo");
        await Until(() => vm.CameraStatus.StartsWith("Saved photo to", StringComparison.Ordinal), 30);
        // With csv=p=0, ffprobe prints the codec type, width and height of the first video stream
        // joined by commas, for example "video,640,480".
        Assert.Equal("video,640,480", Probe(vm.LastCapturedPhotoPath, "stream=codec_type,width,height"));
        var firstPhoto = vm.LastCapturedPhotoPath;
        Press(view, "Camera tools", "Capture photo");
        // A second capture must produce a different path while the first file remains, so a
        // capture does not overwrite the earlier photo.
        await Until(() => vm.LastCapturedPhotoPath != firstPhoto, 30);
        Assert.True(File.Exists(firstPhoto) && File.Exists(vm.LastCapturedPhotoPath));

        vm.VideoResolution = "640x480";
        vm.LastRecordedVideoPath = Path.Combine(_temp, "clip.mp4");
        Press(view, "Camera tools", "Start recording");
        // The test waits until recording has started so that the 2-second delay covers actual
        // recording time.
        await Until(() => vm.IsVideoRecording, 30);
        await Task.Delay(2000);
        Press(view, "Camera tools", "Stop recording");
        await Until(() => vm.VideoStatus.StartsWith("Saved video to", StringComparison.Ordinal), 30);
        Assert.Equal("video,640,480", Probe(vm.LastRecordedVideoPath, "stream=codec_type,width,height"));
        // How much of the 2 seconds gets encoded depends on the machine's speed.
        Assert.True(double.Parse(Probe(vm.LastRecordedVideoPath, "format=duration"), CultureInfo.InvariantCulture) > 0);
    }

    [AvaloniaFact]
    public async Task CaptureWithoutDeviceSaysSo()
    {
        var (vm, view) = await OpenCameraAsync();
        // The selection is cleared after the panel's own device refresh has run, and both commands
        // must then report the same message without starting a recording.
        vm.SelectedCameraDevice = null;
        Press(view, "Camera tools", "Capture photo");
        await Until(() => vm.CameraStatus == "No camera device is selected. Refresh devices to detect a webcam first.", 30);
        Press(view, "Camera tools", "Start recording");
        await Until(() => vm.VideoStatus == "No camera device is selected. Refresh devices to detect a webcam first.", 30);
        Assert.False(vm.IsVideoRecording);
    }

    /// <summary>Opens the panel from the launcher and waits for its device refresh and both previews.</summary>
    private async Task<(MainViewModel Vm, MainView View)> OpenCameraAsync()
    {
        var vm = await App.CreateMainViewModelAsync(Path.Combine(_temp, "data"));
        var view = new MainView { DataContext = vm };
        new Window { Content = view, Width = 1400, Height = 900 }.Show();
        // The empty first argument targets the launcher rather than a tool panel.
        Press(view, "", "Camera");
        Assert.True(vm.IsCameraToolsWindowOpen);
        // This status is the last thing the panel sets during opening, so waiting for it covers
        // the device refresh and both previews.
        await Until(() => vm.VideoStatus == "Video preview updated.", 30);
        return (vm, view);
    }

    private static string Probe(string? path, string entries)
    {
        // Only errors are logged, and only the first video stream is probed. The path is forced
        // non-null because the callers pass view model properties typed as nullable.
        var info = new ProcessStartInfo("ffprobe", ["-v", "error", "-select_streams", "v:0", "-show_entries", entries, "-of", "csv=p=0", path!]) { RedirectStandardOutput = true };
        using var process = Process.Start(info)!;
        // Standard output is read to the end before WaitForExit, so the child cannot block on a
        // full pipe.
        var output = process.StandardOutput.ReadToEnd().Trim();
        process.WaitForExit();
        return output;
    }
}
