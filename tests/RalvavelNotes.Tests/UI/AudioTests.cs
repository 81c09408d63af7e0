using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Ralvavel.Notes.Core.Services;
using Ralvavel.Notes.UI;
using Ralvavel.Notes.UI.ViewModels;
using Ralvavel.Notes.UI.Views;
using Xunit;

namespace RalvavelNotes.Tests.UI;

/// <summary>Starts the PulseAudio stand-in (stubs/audio/start-audio) once for the audio tests.</summary>
public sealed class AudioServerFixture
{
    public AudioServerFixture()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test output folder until a parent contains stubs/audio/start-audio.
        while (!File.Exists(Path.Combine(dir.FullName, "stubs", "audio", "start-audio")))
            dir = dir.Parent!;
        using var start = Process.Start(Path.Combine(dir.FullName, "stubs", "audio", "start-audio"))!;
        // Waits for the start script itself to exit and requires exit code 0 before any test runs.
        start.WaitForExit();
        Assert.Equal(0, start.ExitCode);
    }
}

// One collection, run alone: the tests share the sound server and one of them changes PULSE_SERVER.
[CollectionDefinition("Audio", DisableParallelization = true)]
public sealed class AudioCollection : ICollectionFixture<AudioServerFixture>;

[Collection("Audio")]
public class AudioTests : UiTest
{
    private async Task<(MainView View, MainViewModel Vm)> OpenAsync()
    {
        var vm = await App.CreateMainViewModelAsync(Path.Combine(Path.GetTempPath(), "ralvavel-audio-" + Guid.NewGuid().ToString("N")));
        var view = new MainView { DataContext = vm };
        new Window { Content = view, Width = 1400, Height = 900 }.Show();
        // Running queued jobs lets the shown window lay out before buttons are looked up and
        // pressed.
        Dispatcher.UIThread.RunJobs();
        Press(view, "", "Audio");
        return (view, vm);
    }

    [AvaloniaFact]
    public async Task ToneIsRecordedBackAtItsFrequency()
    {
        var (view, vm) = await OpenAsync();
        Assert.True(vm.IsAudioToolsWindowOpen);
        vm.ToneGeneratorFrequency = "440";
        vm.SelectedToneGeneratorWaveform = "Sine";
        Press(view, "Audio tools", "Start tone");
        await Until(() => vm.IsToneGeneratorRunning);
        Press(view, "Audio tools", "Record system audio");
        await Until(() => vm.IsSystemAudioRecording);
        // Records 1.5 seconds of the running tone before stopping.
        await Task.Delay(1500);
        Press(view, "Audio tools", "Stop system audio");
        await Until(() => !vm.IsSystemAudioRecording && vm.SystemAudioStatus.StartsWith("Saved"));
        Press(view, "Audio tools", "Stop tone");
        await Until(() => !vm.IsToneGeneratorRunning);

        var peak = view.FindControl<TextBlock>("SystemAudioPeakText")!.Text!;
        // The second-to-last space-separated word of the peak text is read as the frequency, so
        // that text's wording must keep the number in that position.
        var hz = double.Parse(peak.Split(' ')[^2]);
        // The range allows 10 Hz either side of 440. The saved file is then analysed again
        // directly by AudioToolsService.
        Assert.InRange(hz, 430, 450);
        Assert.InRange(new AudioToolsService().AnalyzeAudio(vm.LastSystemAudioRecordingPath!).LoudestFrequencyHz, 430, 450);
        File.Delete(vm.LastSystemAudioRecordingPath!);
    }

    [AvaloniaFact]
    public async Task SpokenTextIsTranscribedBack()
    {
        var (view, vm) = await OpenAsync();
        vm.TextToSpeechInput = "hello world";
        // Listening starts before speaking so the spoken words are captured.
        Press(view, "Audio tools", "Start listening");
        Press(view, "Audio tools", "Speak");
        // This wait passes a limit of 30, larger than the other waits, since transcription lags
        // the button state.
        await Until(() => vm.SpeechToTextTranscript.Contains("hello", StringComparison.OrdinalIgnoreCase), 30);
        Press(view, "Audio tools", "Stop listening");
        Assert.Contains("hello", vm.SpeechToTextTranscript, StringComparison.OrdinalIgnoreCase);
    }

    [AvaloniaFact]
    public async Task MorseIsPlayedHeardAndDecoded()
    {
        var (view, vm) = await OpenAsync();
        vm.MorseCodeInput = "SOS";
        Press(view, "Audio tools", "Listen for Morse");
        // The first three-second microphone snippet gets under way before the beeps start.
        await Task.Delay(500);
        Press(view, "Audio tools", "Play Morse");
        // The encoding is checked at once after Play Morse: S is ... and O is ---.
        Assert.Equal("... --- ...", vm.MorseCodeEncodedText);
        await Until(() => vm.MorseCodeDecodedText.Contains("SOS"), 30);
        Press(view, "Audio tools", "Stop listening for Morse");
        Assert.Contains("SOS", vm.MorseCodeDecodedText);
    }

    [AvaloniaFact]
    public async Task RecordingWithoutSoundServerSaysSo()
    {
        var (view, vm) = await OpenAsync();
        var previous = Environment.GetEnvironmentVariable("PULSE_SERVER");
        Environment.SetEnvironmentVariable("PULSE_SERVER", "unix:/nonexistent/pulse-socket");
        try
        {
            Press(view, "Audio tools", "Record microphone");
            await Until(() => vm.MicrophoneAudioStatus.StartsWith("Could not record"));
        }
        finally
        {
            // Restored in finally before the asserts, so a failure does not leave later tests
            // pointed at the missing socket.
            Environment.SetEnvironmentVariable("PULSE_SERVER", previous);
        }

        Assert.StartsWith("Could not record the microphone", vm.MicrophoneAudioStatus);
        Assert.Contains("sound server", vm.MicrophoneAudioStatus);
        Assert.False(vm.IsMicrophoneAudioRecording);
    }
}
