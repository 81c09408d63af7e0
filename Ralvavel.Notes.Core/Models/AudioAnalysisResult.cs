/*
 * Init-only audio measurements: frequency, magnitude, level and duration values, plus waveform and
 * band lists that default to empty arrays instead of null.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class AudioAnalysisResult
{
    public double LoudestFrequencyHz { get; init; }

    public double PeakMagnitude { get; init; }

    public double PeakLevel { get; init; }

    public double AverageLevel { get; init; }

    public TimeSpan Duration { get; init; }

    public IReadOnlyList<double> WaveformPoints { get; init; } = Array.Empty<double>();

    public IReadOnlyList<double> FrequencyBands { get; init; } = Array.Empty<double>();
}
