using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.Core.Services;

namespace Ralvavel.Notes.UI.Services;

/// <summary>
/// Plays short sounds that are synthesised in code (no audio files ship) through the sound
/// server's pacat client, once each. The samples are Doorbell, Phone ring, Alarm clock, Siren,
/// Laser and Rain; names match without regard to case.
/// </summary>
public sealed class SoundSamplesService
{
    private const int SampleRate = 44100;

    private static readonly Dictionary<string, Func<double[]>> Samples = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Doorbell"] = Doorbell,
        ["Phone ring"] = PhoneRing,
        ["Alarm clock"] = AlarmClock,
        ["Siren"] = Siren,
        ["Laser"] = Laser,
        ["Rain"] = Rain
    };

    private AudioToolsService.AudioSession? _player;
    private Task _playback = Task.CompletedTask;
    private string _playingName = string.Empty;

    public bool IsRunning => !_playback.IsCompleted;

    public async Task<AudioCaptureOperationResult> StartAsync(string name)
    {
        if (!Samples.TryGetValue(name.Trim(), out var synthesize))
            return new AudioCaptureOperationResult { Message = $"Unknown sound sample '{name}'. Choose one of: {string.Join(", ", Samples.Keys)}." };

        await StopAsync();

        var samples = synthesize();
        var pcm = new byte[samples.Length * 2];
        AudioToolsService.ToPcm16(samples, pcm);

        var started = AudioToolsService.StartPlayer("Playing sound samples");
        if (started.Failure is not null)
            return started.Failure;

        var player = started.Session!;
        _player = player;
        _playingName = Samples.Keys.First(key => key.Equals(name.Trim(), StringComparison.OrdinalIgnoreCase));
        _playback = player.Pump = Task.Run(async () =>
        {
            try
            {
                await player.Process.StandardInput.BaseStream.WriteAsync(pcm);
                player.Process.StandardInput.Close();
            }
            catch (Exception ex) when (ex is IOException or ObjectDisposedException)
            {
            }

            await player.Process.WaitForExitAsync();
        });

        if (await AudioToolsService.HasFailedAsync(player.Process))
        {
            await StopAsync();
            var error = player.Error;
            return new AudioCaptureOperationResult
            {
                Message = $"Could not play the {_playingName} sample: {(error.Length > 0 ? error : "the sound server refused the stream")}. Check that a sound server (PulseAudio or PipeWire) is running."
            };
        }

        return new AudioCaptureOperationResult
        {
            IsSuccess = true,
            Message = $"Playing the {_playingName} sample ({(double)samples.Length / SampleRate:0.#} seconds)."
        };
    }

    public async Task<AudioCaptureOperationResult> StopAsync()
    {
        var player = _player;
        _player = null;
        var wasRunning = IsRunning;
        if (player is not null)
        {
            await player.StopAsync();
        }

        return new AudioCaptureOperationResult
        {
            IsSuccess = true,
            Message = wasRunning ? $"Stopped the {_playingName} sample." : "No sound sample is playing."
        };
    }

    private static double[] Doorbell()
    {
        // Two struck bell notes, E5 then C5, each with two overtones and an exponential decay.
        var first = BellNote(659.25, 0.7);
        var second = BellNote(523.25, 1.3);
        return [.. first, .. second];
    }

    private static double[] BellNote(double frequencyHz, double seconds)
    {
        var samples = new double[(int)(seconds * SampleRate)];
        for (var i = 0; i < samples.Length; i++)
        {
            var t = (double)i / SampleRate;
            var envelope = Math.Min(1, t / 0.005) * Math.Exp(-3.5 * t);
            var tone = Math.Sin(2 * Math.PI * frequencyHz * t)
                + 0.4 * Math.Sin(2 * Math.PI * 2 * frequencyHz * t)
                + 0.2 * Math.Sin(2 * Math.PI * 3 * frequencyHz * t);
            samples[i] = 0.3 * envelope * tone;
        }

        return samples;
    }

    private static double[] PhoneRing()
    {
        // The 440 + 480 Hz ring tone in a double-ring cadence, played twice.
        var samples = new List<double>();
        for (var ring = 0; ring < 2; ring++)
        {
            samples.AddRange(Tone(0.4, t => 0.25 * (Math.Sin(2 * Math.PI * 440 * t) + Math.Sin(2 * Math.PI * 480 * t))));
            samples.AddRange(new double[(int)(0.2 * SampleRate)]);
            samples.AddRange(Tone(0.4, t => 0.25 * (Math.Sin(2 * Math.PI * 440 * t) + Math.Sin(2 * Math.PI * 480 * t))));
            samples.AddRange(new double[(int)(0.8 * SampleRate)]);
        }

        return [.. samples];
    }

    private static double[] AlarmClock()
    {
        // Bursts of four quick 2 kHz beeps.
        var samples = new List<double>();
        for (var burst = 0; burst < 3; burst++)
        {
            for (var beep = 0; beep < 4; beep++)
            {
                samples.AddRange(Tone(0.08, t => 0.45 * Math.Sin(2 * Math.PI * 2000 * t)));
                samples.AddRange(new double[(int)(0.07 * SampleRate)]);
            }

            samples.AddRange(new double[(int)(0.4 * SampleRate)]);
        }

        return [.. samples];
    }

    private static double[] Siren()
    {
        // A wail that sweeps between 650 and 1300 Hz and back every 1.5 seconds.
        var samples = new double[(int)(4.5 * SampleRate)];
        double phase = 0;
        for (var i = 0; i < samples.Length; i++)
        {
            var cycle = (double)i / SampleRate / 1.5 % 1;
            var sweep = cycle < 0.5 ? cycle * 2 : 2 - cycle * 2;
            phase += (650 + 650 * sweep) / SampleRate;
            samples[i] = 0.45 * Math.Sin(2 * Math.PI * phase);
        }

        return samples;
    }

    private static double[] Laser()
    {
        // Three zaps, each falling quickly from 2.5 kHz to 150 Hz.
        var samples = new List<double>();
        for (var zap = 0; zap < 3; zap++)
        {
            var length = (int)(0.25 * SampleRate);
            double phase = 0;
            for (var i = 0; i < length; i++)
            {
                var progress = (double)i / length;
                phase += 2500 * Math.Pow(150.0 / 2500, progress) / SampleRate;
                var wave = Math.Sin(2 * Math.PI * phase) + 0.3 * Math.Sin(6 * Math.PI * phase);
                samples.Add(0.4 * (1 - progress) * wave);
            }

            samples.AddRange(new double[(int)(0.12 * SampleRate)]);
        }

        return [.. samples];
    }

    private static double[] Rain()
    {
        // Low-passed noise for the steady hiss, with short high pings for single drops.
        var random = new Random();
        var samples = new double[4 * SampleRate];
        double smoothed = 0;
        for (var i = 0; i < samples.Length; i++)
        {
            smoothed += 0.25 * (random.NextDouble() * 2 - 1 - smoothed);
            var fade = Math.Min(1, Math.Min(i, samples.Length - i) / (0.3 * SampleRate));
            samples[i] = 0.25 * smoothed * fade;
        }

        for (var drop = 0; drop < 120; drop++)
        {
            var start = random.Next(samples.Length - SampleRate / 20);
            var frequencyHz = 2000 + random.NextDouble() * 3000;
            var loudness = 0.05 + random.NextDouble() * 0.15;
            for (var i = 0; i < SampleRate / 20; i++)
            {
                var t = (double)i / SampleRate;
                samples[start + i] += loudness * Math.Exp(-t * 120) * Math.Sin(2 * Math.PI * frequencyHz * t);
            }
        }

        return samples;
    }

    private static double[] Tone(double seconds, Func<double, double> wave)
    {
        var samples = new double[(int)(seconds * SampleRate)];
        var ramp = SampleRate / 200;
        for (var i = 0; i < samples.Length; i++)
        {
            // Short fades at both ends keep the beeps from clicking.
            var edge = Math.Min(i, samples.Length - 1 - i);
            samples[i] = wave((double)i / SampleRate) * Math.Min(1, (double)edge / ramp);
        }

        return samples;
    }
}
