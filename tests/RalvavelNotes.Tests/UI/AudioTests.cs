using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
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
        while (!File.Exists(Path.Combine(dir.FullName, "stubs", "audio", "start-audio")))
            dir = dir.Parent!;
        using var start = Process.Start(Path.Combine(dir.FullName, "stubs", "audio", "start-audio"))!;
        start.WaitForExit();
        Assert.Equal(0, start.ExitCode);
    }
}

// One collection, run alone: the tests share the sound server and one of them changes PULSE_SERVER.
[CollectionDefinition("Audio", DisableParallelization = true)]
public sealed class AudioCollection : ICollectionFixture<AudioServerFixture>;

[Collection("Audio")]
public class AudioTests
{
    private async Task<(MainView View, MainViewModel Vm)> OpenAsync()
    {
        var vm = await App.CreateMainViewModelAsync(Path.Combine(Path.GetTempPath(), "ralvavel-audio-" + Guid.NewGuid().ToString("N")));
        var view = new MainView { DataContext = vm };
        new Window { Content = view, Width = 1400, Height = 900 }.Show();
        Dispatcher.UIThread.RunJobs();
        Click(view, "Audio");
        return (view, vm);
    }

    private static void Click(MainView view, string content)
    {
        view.GetLogicalDescendants().OfType<Button>().Single(b => (string?)b.Content == content)
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
    }

    private static async Task WaitAsync(Func<bool> done, int seconds = 20)
    {
        for (var i = 0; i < seconds * 20 && !done(); i++)
        {
            await Task.Delay(50);
            Dispatcher.UIThread.RunJobs();
        }
    }

    [AvaloniaFact]
    public async Task ToneIsRecordedBackAtItsFrequency()
    {
        var (view, vm) = await OpenAsync();
        Assert.True(vm.IsAudioToolsWindowOpen);
        vm.ToneGeneratorFrequency = "440";
        vm.SelectedToneGeneratorWaveform = "Sine";
        Click(view, "Start tone");
        await WaitAsync(() => vm.IsToneGeneratorRunning);
        Click(view, "Record system audio");
        await WaitAsync(() => vm.IsSystemAudioRecording);
        await Task.Delay(1500);
        Click(view, "Stop system audio");
        await WaitAsync(() => !vm.IsSystemAudioRecording && vm.SystemAudioStatus.StartsWith("Saved"));
        Click(view, "Stop tone");
        await WaitAsync(() => !vm.IsToneGeneratorRunning);

        var peak = view.FindControl<TextBlock>("SystemAudioPeakText")!.Text!;
        var hz = double.Parse(peak.Split(' ')[^2]);
        Assert.InRange(hz, 430, 450);
        Assert.InRange(new AudioToolsService().AnalyzeAudio(vm.LastSystemAudioRecordingPath!).LoudestFrequencyHz, 430, 450);
        File.Delete(vm.LastSystemAudioRecordingPath!);
    }

    [AvaloniaFact]
    public async Task SpokenTextIsTranscribedBack()
    {
        var (view, vm) = await OpenAsync();
        vm.TextToSpeechInput = "hello world";
        Click(view, "Start listening");
        Click(view, "Speak");
        await WaitAsync(() => vm.SpeechToTextTranscript.Contains("hello", StringComparison.OrdinalIgnoreCase), 30);
        Click(view, "Stop listening");
        Assert.Contains("hello", vm.SpeechToTextTranscript, StringComparison.OrdinalIgnoreCase);
    }

    [AvaloniaFact]
    public async Task MorseIsPlayedHeardAndDecoded()
    {
        var (view, vm) = await OpenAsync();
        vm.MorseCodeInput = "SOS";
        Click(view, "Listen for Morse");
        Click(view, "Play Morse");
        Assert.Equal("... --- ...", vm.MorseCodeEncodedText);
        await WaitAsync(() => vm.MorseCodeDecodedText.Contains("SOS"), 30);
        Click(view, "Stop listening for Morse");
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
            Click(view, "Record microphone");
            await WaitAsync(() => vm.MicrophoneAudioStatus.StartsWith("Could not record"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PULSE_SERVER", previous);
        }

        Assert.StartsWith("Could not record the microphone", vm.MicrophoneAudioStatus);
        Assert.Contains("sound server", vm.MicrophoneAudioStatus);
        Assert.False(vm.IsMicrophoneAudioRecording);
    }
}
