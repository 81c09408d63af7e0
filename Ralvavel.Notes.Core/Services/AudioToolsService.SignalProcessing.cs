/*
 * Analyses WAV clips, converts between text and Morse code, and builds Morse beeps and generator
 * waveforms as samples. AnalyzeAudio and DecodeMorseFromAudio both start from ReadWav, which mixes
 * a supported WAV file down to mono floats. AnalyzeAudio then averages a spectrum through
 * MeasureSpectrum and Fft. SynthesizeMorse reuses EncodeMorse, so the synthesized gaps fall on the
 * same letter and word breaks the decoder reads back. Synthesis, the waveform fillers and
 * WriteWavHeader all use the class's SampleRate, and the only shared state is the two read-only
 * Morse tables.
 */
using System.Text;
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.Core.Services;

/// <summary>
/// Clip analysis, Morse code and waveform synthesis: pure computation on samples and WAV files.
/// </summary>
public sealed partial class AudioToolsService
{
    /// <summary>
    /// Byte length of the header WriteWavHeader writes: 12 for RIFF and WAVE, 24 for the fmt chunk
    /// and 8 for the data chunk's id and size.
    /// </summary>
    private const int WavHeaderSize = 44;
    /// <summary>
    /// A clip with fewer samples than this gets one waveform point per sample.
    /// </summary>
    private const int WaveformPointCount = 256;
    private const int FrequencyBandCount = 32;
    /// <summary>
    /// Caps how many FFT frames MeasureSpectrum averages, by striding over long clips.
    /// </summary>
    private const int MaxSpectrumFrames = 64;
    private const double MorseToneHz = 700;
    /// <summary>
    /// A dot lasts one unit (0.06 s) and a dash three (0.18 s).
    /// </summary>
    private const double MorseUnitSeconds = 0.06;

    /// <summary>
    /// Uppercase letters and digits only; EncodeMorse upper-cases its input first, and characters
    /// without an entry are skipped.
    /// </summary>
    private static readonly Dictionary<char, string> MorseBySymbol = new()
    {
        ['A'] = ".-", ['B'] = "-...", ['C'] = "-.-.", ['D'] = "-..", ['E'] = ".", ['F'] = "..-.",
        ['G'] = "--.", ['H'] = "....", ['I'] = "..", ['J'] = ".---", ['K'] = "-.-", ['L'] = ".-..",
        ['M'] = "--", ['N'] = "-.", ['O'] = "---", ['P'] = ".--.", ['Q'] = "--.-", ['R'] = ".-.",
        ['S'] = "...", ['T'] = "-", ['U'] = "..-", ['V'] = "...-", ['W'] = ".--", ['X'] = "-..-",
        ['Y'] = "-.--", ['Z'] = "--..", ['1'] = ".----", ['2'] = "..---", ['3'] = "...--",
        ['4'] = "....-", ['5'] = ".....", ['6'] = "-....", ['7'] = "--...", ['8'] = "---..",
        ['9'] = "----.", ['0'] = "-----"
    };

    /// <summary>
    /// Reverse lookup for decoding; ToDictionary throws on a duplicate key, so every code must stay
    /// unique.
    /// </summary>
    private static readonly Dictionary<string, char> SymbolByMorse = MorseBySymbol.ToDictionary(pair => pair.Value, pair => pair.Key);

    /// <summary>
    /// Reads a PCM or float WAV file. Waveform points are the strongest sample of each of 256
    /// slices (−1..1); the 32 frequency bands are log-spaced from 20 Hz to 20 kHz, each the level
    /// of its strongest component mapped from −80..0 dBFS onto 0..1. PeakMagnitude is the
    /// amplitude of the loudest frequency, which is 0 for a silent clip. An unreadable file gives
    /// an empty result.
    /// </summary>
    public AudioAnalysisResult AnalyzeAudio(string wavPath)
    {
        // A missing or unreadable file and a clip with no whole sample frame both give the empty
        // default result.
        var clip = ReadWav(wavPath);
        if (clip is null || clip.Value.Samples.Length == 0)
            return new AudioAnalysisResult();

        var (samples, sampleRate) = clip.Value;
        // sum adds absolute levels, so AverageLevel is the mean absolute sample, not an RMS value.
        double peak = 0, sum = 0;
        foreach (var sample in samples)
        {
            var level = Math.Abs(sample);
            peak = Math.Max(peak, level);
            sum += level;
        }

        var waveform = new double[Math.Min(WaveformPointCount, samples.Length)];
        for (var i = 0; i < waveform.Length; i++)
        {
            // The long product keeps samples.Length * i from overflowing int on long clips. With
            // 1000 samples and 256 points, point 0 covers samples 0 to 2 and point 1 covers 3 to
            // 6.
            var start = (int)((long)samples.Length * i / waveform.Length);
            var end = (int)((long)samples.Length * (i + 1) / waveform.Length);
            for (var j = start; j < end; j++)
            {
                // Keeps the sample of largest magnitude with its sign; clamping bounds float
                // samples beyond full scale.
                if (Math.Abs(samples[j]) > Math.Abs(waveform[i]))
                    waveform[i] = Math.Clamp(samples[j], -1, 1);
            }
        }

        var (amplitudes, binHz) = MeasureSpectrum(samples, sampleRate);
        // The peak search starts at the first bin at or above 20 Hz and never at bin 0, the DC
        // level. At 44100 Hz with 4096 points, binHz is about 10.77 and the search starts at bin
        // 2.
        var firstBin = Math.Max(1, (int)Math.Ceiling(20 / binHz));
        var loudestBin = firstBin;
        // Stopping one bin short of the end leaves the loudest bin a right neighbour for the
        // interpolation; firstBin of at least 1 gives it a left one.
        for (var k = firstBin; k < amplitudes.Length - 1; k++)
        {
            if (amplitudes[k] > amplitudes[loudestBin])
                loudestBin = k;
        }

        double loudestHz = 0, peakMagnitude = 0;
        // A clip peaking below 0.001 counts as silent and reports 0 Hz and magnitude 0.
        if (peak >= 0.001 && amplitudes[loudestBin] > 0)
        {
            // A parabola through the peak bin and its neighbours places the peak between bins.
            var left = amplitudes[loudestBin - 1];
            var centre = amplitudes[loudestBin];
            var right = amplitudes[loudestBin + 1];
            var denominator = left - 2 * centre + right;
            // With neighbours 0.2 and 0.6 around a centre of 1, the denominator is -1.2 and the
            // offset 0.5 * -0.4 / -1.2 ≈ 0.17, so the peak sits a sixth of a bin above loudestBin.
            var offset = denominator == 0 ? 0 : Math.Clamp(0.5 * (left - right) / denominator, -0.5, 0.5);
            loudestHz = (loudestBin + offset) * binHz;
            // Only the frequency is interpolated; the magnitude is the centre bin's own amplitude.
            peakMagnitude = centre;
        }

        var bands = new double[FrequencyBandCount];
        // Bands stop at the Nyquist frequency, so a 16 kHz clip tops out at 8 kHz.
        var topHz = Math.Min(20000, sampleRate / 2.0);
        for (var band = 0; band < bands.Length; band++)
        {
            // Edges grow geometrically; with topHz 20000 each edge is 1000^(1/32) ≈ 1.24 times the
            // last, so band 0 spans 20 to about 24.8 Hz.
            var lowHz = 20 * Math.Pow(topHz / 20, (double)band / bands.Length);
            var highHz = 20 * Math.Pow(topHz / 20, (double)(band + 1) / bands.Length);
            var lowBin = Math.Clamp((int)Math.Round(lowHz / binHz), 1, amplitudes.Length - 1);
            // Narrow low bands can round to one bin, so highBin never falls below lowBin and each
            // band reads at least one bin; neighbouring bands may share bins.
            var highBin = Math.Clamp((int)Math.Round(highHz / binHz), lowBin, amplitudes.Length - 1);
            double strongest = 0;
            for (var k = lowBin; k <= highBin; k++)
                strongest = Math.Max(strongest, amplitudes[k]);

            // Maps -80..0 dBFS onto 0..1: amplitude 1 gives 1, 0.01 (-40 dB) gives 0.5, and
            // anything below 0.0001 gives 0.
            bands[band] = strongest <= 0 ? 0 : Math.Clamp((20 * Math.Log10(strongest) + 80) / 80, 0, 1);
        }

        // Duration counts mono frames, since ReadWav has already mixed the channels down.
        return new AudioAnalysisResult
        {
            LoudestFrequencyHz = loudestHz,
            PeakMagnitude = peakMagnitude,
            PeakLevel = peak,
            AverageLevel = sum / samples.Length,
            Duration = TimeSpan.FromSeconds((double)samples.Length / sampleRate),
            WaveformPoints = waveform,
            FrequencyBands = bands
        };
    }

    /// <summary>
    /// Letters and digits become dots and dashes; letters are separated by a space and words by
    /// " / ". Other characters are left out.
    /// </summary>
    public string EncodeTextToMorse(string text) => EncodeMorse(text);

    /// <summary>
    /// "Hi, 2u" encodes as ".... .. / ..--- ..-"; the comma has no code and is dropped.
    /// </summary>
    private static string EncodeMorse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return string.Empty;

        // A null separator splits on any whitespace; words left with no encodable character are
        // dropped, so no empty word sits between separators.
        var words = text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)
            .Select(word => string.Join(' ', word.ToUpperInvariant().Where(MorseBySymbol.ContainsKey).Select(symbol => MorseBySymbol[symbol])))
            .Where(word => word.Length > 0);
        return string.Join(" / ", words);
    }

    /// <summary>
    /// Reads Morse beeps from a WAV clip: the loudness envelope is split into beeps and gaps, and
    /// the shortest of them is taken as one unit. A letter that the start or end of the clip may
    /// have cut short is left out. MorsePattern uses the same spacing as EncodeTextToMorse; an
    /// unknown letter decodes as '?'. A clip without beeps is a success with empty text.
    /// </summary>
    public AudioMorseDecodeResult DecodeMorseFromAudio(string wavPath)
    {
        var clip = ReadWav(wavPath);
        if (clip is null)
            return new AudioMorseDecodeResult { Message = "The Morse audio clip could not be read." };

        var (samples, sampleRate) = clip.Value;
        // Envelope windows are 5 ms long (220 samples at 44100 Hz); the floor of 1 covers rates
        // under 200 Hz.
        var window = Math.Max(1, sampleRate / 200);
        // A trailing partial window is ignored.
        var envelope = new double[samples.Length / window];
        for (var i = 0; i < envelope.Length; i++)
        {
            double energy = 0;
            for (var j = i * window; j < (i + 1) * window; j++)
                energy += samples[j] * samples[j];
            // Each envelope value is its window's RMS level.
            envelope[i] = Math.Sqrt(energy / window);
        }

        // DefaultIfEmpty keeps Max from throwing on a clip shorter than one window.
        var loudest = envelope.DefaultIfEmpty(0).Max();
        var runs = new List<(bool On, int Length)>();
        // Below 0.02 RMS no runs are built and the clip reads as having no beeps.
        if (loudest >= 0.02)
        {
            foreach (var value in envelope)
            {
                // The threshold is relative to the loudest window, so quiet and loud recordings
                // decode alike.
                var on = value >= loudest * 0.4;
                if (runs.Count > 0 && runs[^1].On == on)
                    runs[^1] = (on, runs[^1].Length + 1);
                else
                    runs.Add((on, 1));
            }

            // Blips and dropouts shorter than 15 ms join their neighbours.
            for (var i = 1; i < runs.Count - 1; i++)
            {
                // Under 3 windows is under 15 ms. The short run and the run after it fold into the
                // run before, which has the same state: beep 20, gap 2, beep 18 becomes one beep
                // of 40. The first and last runs are never checked, and i-- re-examines the run
                // now following the merge.
                if (runs[i].Length < 3)
                {
                    runs[i - 1] = (runs[i - 1].On, runs[i - 1].Length + runs[i].Length + runs[i + 1].Length);
                    runs.RemoveRange(i, 2);
                    i--;
                }
            }
        }

        // The runs touching either end of the clip may be cut off, so only the runs between them
        // are read, and a letter that the clip's edge may have cut short is left out.
        var inner = runs.Count > 2 ? runs.GetRange(1, runs.Count - 2) : [];
        // Fewer than three runs, or inner runs that are all gaps, mean no beep lies wholly inside
        // the clip.
        if (!inner.Any(run => run.On))
            return new AudioMorseDecodeResult { IsSuccess = true, Message = "No Morse beeps were heard in the clip." };

        // The shortest inner run, in windows, is one unit; at 60 ms units a dot spans 12 windows.
        var unit = (double)inner.Min(run => run.Length);
        // An edge beep followed by a gap under two units belongs to the letter beside it, and an
        // edge gap under two units is a gap inside a letter; either way that letter may be missing
        // marks.
        bool CutsLetter((bool On, int Length) edge, (bool On, int Length) next) =>
            edge.On ? next.Length < 2 * unit : edge.Length < 2 * unit;
        var dropFirst = CutsLetter(runs[0], inner[0]);
        var dropLast = CutsLetter(runs[^1], inner[^1]);

        var words = new List<List<string>> { new() };
        var letter = new StringBuilder();
        // Skipping leading gaps makes every letter start with a mark.
        foreach (var (on, length) in inner.SkipWhile(run => !run.On))
        {
            // In units, beeps under 2 are dots and longer ones dashes; gaps under 2 separate
            // marks, 2 to under 5 end a letter, and 5 or more also end the word.
            var units = length / unit;
            if (on)
            {
                letter.Append(units < 2 ? '.' : '-');
                continue;
            }

            // Gaps inside a letter are skipped, and the empty check keeps an empty letter from
            // being recorded.
            if (units < 2 || letter.Length == 0)
                continue;

            words[^1].Add(letter.ToString());
            letter.Clear();
            if (units >= 5)
                words.Add([]);
        }

        // The last inner run is followed by no closing gap here, so the final letter is flushed.
        if (letter.Length > 0)
            words[^1].Add(letter.ToString());
        // Removes the edge letters CutsLetter marked as possibly cut short.
        if (dropFirst && words[0].Count > 0)
            words[0].RemoveAt(0);
        if (dropLast && words[^1].Count > 0)
            words[^1].RemoveAt(words[^1].Count - 1);
        // Drops words emptied above or opened by a word gap at the end.
        words.RemoveAll(word => word.Count == 0);
        if (words.Count == 0)
            return new AudioMorseDecodeResult { IsSuccess = true, Message = "No complete Morse letter was heard in the clip." };

        // A code missing from SymbolByMorse decodes as '?'.
        var text = string.Join(' ', words.Select(word => string.Concat(word.Select(code => SymbolByMorse.TryGetValue(code, out var symbol) ? symbol : '?'))));
        return new AudioMorseDecodeResult
        {
            IsSuccess = true,
            Message = $"Decoded {text.Count(character => character != ' ')} characters from the Morse beeps.",
            DecodedText = text,
            MorsePattern = string.Join(" / ", words.Select(word => string.Join(' ', word)))
        };
    }

    private static double[] SynthesizeMorse(string text)
    {
        // Samples per Morse unit at the class's SampleRate.
        var unitSamples = (int)(MorseUnitSeconds * SampleRate);
        // Ramps last 5 ms at each end of a beep.
        var rampSamples = SampleRate / 200;
        var samples = new List<double>();
        void Silence(int units) => samples.AddRange(new double[units * unitSamples]);
        void Beep(int units)
        {
            var length = units * unitSamples;
            for (var i = 0; i < length; i++)
            {
                // Short raised-cosine ramps keep the beep edges from clicking.
                var edge = Math.Min(i, length - 1 - i);
                // Gain follows half a cosine from 0 to 1 over rampSamples at each end; a beep
                // shorter than two ramps never reaches full gain.
                var gain = edge >= rampSamples ? 1 : 0.5 - 0.5 * Math.Cos(Math.PI * edge / rampSamples);
                // The sine restarts at phase 0 for every beep, since i counts from the beep's
                // start.
                samples.Add(OutputAmplitude * gain * Math.Sin(2 * Math.PI * MorseToneHz * i / SampleRate));
            }
        }

        // Two leading units of silence open the clip with a quiet stretch before the first beep.
        Silence(2);
        // Empty or unencodable text gives an empty string, which splits into one empty word and
        // yields 8 units of silence and no beep.
        foreach (var word in EncodeMorse(text).Split(" / "))
        {
            foreach (var letter in word.Split(' '))
            {
                foreach (var mark in letter)
                {
                    Beep(mark == '.' ? 1 : 3);
                    // One unit after each mark; with the 2 added after a letter and the 4 after a
                    // word, letter gaps total 3 units and word gaps 7.
                    Silence(1);
                }

                Silence(2);
            }

            Silence(4);
        }

        return [.. samples];
    }

    /// <summary>
    /// Returns a filler that writes the next stretch of the waveform into each buffer it is given,
    /// or null for an unknown waveform name.
    /// </summary>
    private static Action<double[]>? CreateWaveform(string waveform, double frequencyHz)
    {
        // Each filler captures its own Random, phase and filter state, so successive calls
        // continue where the previous buffer ended and separate fillers run independently.
        var random = new Random();
        double phase = 0;
        double Advance()
        {
            var current = phase;
            // Phase counts cycles in 0..1; a frequency of one hundredth of SampleRate advances it
            // 0.01 per sample, one cycle every 100 samples.
            phase = (phase + frequencyHz / SampleRate) % 1;
            return current;
        }

        Action<double[]> Fill(Func<double> next) => buffer =>
        {
            for (var i = 0; i < buffer.Length; i++)
                buffer[i] = OutputAmplitude * next();
        };

        // Names are matched exactly, case included.
        switch (waveform)
        {
            case "Sine":
                return Fill(() => Math.Sin(2 * Math.PI * Advance()));
            case "Square":
                // +1 for the first half of each cycle, -1 for the second.
                return Fill(() => Advance() < 0.5 ? 1 : -1);
            case "Triangle":
                // Starts at +1, falls to -1 at half a cycle and climbs back.
                return Fill(() => 4 * Math.Abs(Advance() - 0.5) - 1);
            case "Sawtooth":
                return Fill(() => 2 * Advance() - 1);
            case "White noise":
                return Fill(() => random.NextDouble() * 2 - 1);
            case "Pink noise":
            {
                // Paul Kellet's filter bank turns white noise into a 1/f spectrum.
                double b0 = 0, b1 = 0, b2 = 0, b3 = 0, b4 = 0, b5 = 0, b6 = 0;
                return Fill(() =>
                {
                    var white = random.NextDouble() * 2 - 1;
                    b0 = 0.99886 * b0 + white * 0.0555179;
                    b1 = 0.99332 * b1 + white * 0.0750759;
                    b2 = 0.96900 * b2 + white * 0.1538520;
                    b3 = 0.86650 * b3 + white * 0.3104856;
                    b4 = 0.55000 * b4 + white * 0.5329522;
                    b5 = -0.7616 * b5 - white * 0.0168980;
                    var pink = b0 + b1 + b2 + b3 + b4 + b5 + b6 + white * 0.5362;
                    // b6 is updated after the sum, so each sum uses the previous sample's b6 term.
                    b6 = white * 0.115926;
                    return Math.Clamp(pink * 0.11, -1, 1);
                });
            }
            case "Brown noise":
            {
                // Leaky integration of white noise gives the 1/f² spectrum.
                double level = 0;
                return Fill(() =>
                {
                    // Dividing by 1.02 leaks the level back toward zero so the walk cannot drift
                    // off; 3.5 rescales the small result before clamping.
                    level = (level + 0.02 * (random.NextDouble() * 2 - 1)) / 1.02;
                    return Math.Clamp(level * 3.5, -1, 1);
                });
            }
            case "Shepard tone":
            {
                // Eight octave-spaced partials glide up one octave every ten seconds under a fixed
                // bell-shaped loudness curve centred on the chosen frequency, so the pitch seems
                // to rise forever.
                const int partials = 8;
                const double secondsPerOctave = 10;
                var phases = new double[partials];
                // The lowest partial sits four octaves below frequencyHz, so 440 Hz gives partials
                // from 27.5 Hz to 3520 Hz at glide 0.
                var lowestHz = frequencyHz / Math.Pow(2, partials / 2.0);
                long position = 0;
                return buffer =>
                {
                    for (var i = 0; i < buffer.Length; i++, position++)
                    {
                        // glide wraps after ten seconds; each partial then drops one octave,
                        // swapping octave 8 for octave 0, which share the same gain.
                        var glide = position / (secondsPerOctave * SampleRate) % 1;
                        double value = 0, weight = 0;
                        for (var k = 0; k < partials; k++)
                        {
                            var octave = k + glide;
                            var hz = lowestHz * Math.Pow(2, octave);
                            // Gain is a Gaussian over octave position centred on octave 4; octaves
                            // 0 and 8 get exp(-2) ≈ 0.14.
                            var distance = (octave - partials / 2.0) / (partials / 4.0);
                            var gain = Math.Exp(-0.5 * distance * distance);
                            phases[k] = (phases[k] + hz / SampleRate) % 1;
                            // Partials at or above Nyquist are left out of the sum, but their gain
                            // still counts in weight.
                            if (hz < SampleRate / 2.0)
                                value += gain * Math.Sin(2 * Math.PI * phases[k]);
                            weight += gain;
                        }

                        buffer[i] = OutputAmplitude * value / weight * 1.5;
                    }
                };
            }
            default:
                return null;
        }
    }

    /// <summary>
    /// Averages the windowed spectrum of up to 64 frames spread over the clip. Each bin holds the
    /// amplitude of a sine at that frequency (a full-scale sine reads about 1).
    /// </summary>
    private static (double[] Amplitudes, double BinHz) MeasureSpectrum(float[] samples, int sampleRate)
    {
        // Size is the largest power of two not above the clip length, kept within 256..4096: 3000
        // samples give 2048, and a clip under 512 samples uses 256, zero-padded.
        var size = 256;
        while (size < 4096 && size * 2 <= samples.Length)
            size *= 2;

        var window = new double[size];
        double windowSum = 0;
        for (var i = 0; i < size; i++)
        {
            // Hann window; windowSum later undoes its gain.
            window[i] = 0.5 - 0.5 * Math.Cos(2 * Math.PI * i / (size - 1));
            windowSum += window[i];
        }

        // Frames do not overlap; a clip shorter than one frame still yields one zero-padded frame.
        var frameCount = Math.Max(1, samples.Length / size);
        // 1000 frames give step 15, reading frames 0, 15, 30 and so on.
        var step = Math.Max(1, frameCount / MaxSpectrumFrames);
        var used = 0;
        var amplitudes = new double[size / 2];
        var real = new double[size];
        var imaginary = new double[size];
        for (var frame = 0; frame < frameCount; frame += step, used++)
        {
            for (var i = 0; i < size; i++)
            {
                var index = frame * size + i;
                real[i] = index < samples.Length ? samples[index] * window[i] : 0;
                // Fft works in place, so the imaginary part is cleared for each frame.
                imaginary[i] = 0;
            }

            Fft(real, imaginary);
            for (var k = 0; k < amplitudes.Length; k++)
                amplitudes[k] += 2 * Math.Sqrt(real[k] * real[k] + imaginary[k] * imaginary[k]) / windowSum;
        }

        for (var k = 0; k < amplitudes.Length; k++)
            amplitudes[k] /= used;

        // 44100 Hz over 4096 points is about 10.77 Hz per bin.
        return (amplitudes, (double)sampleRate / size);
    }

    /// <summary>
    /// In-place radix-2 FFT; the length must be a power of two, which MeasureSpectrum's sizes
    /// always are.
    /// </summary>
    private static void Fft(double[] real, double[] imaginary)
    {
        var n = real.Length;
        // j tracks the bit reversal of i; with n = 8, i = 1 maps to 4 and i = 3 to 6.
        for (int i = 1, j = 0; i < n; i++)
        {
            var bit = n >> 1;
            for (; (j & bit) != 0; bit >>= 1)
                j ^= bit;
            j ^= bit;
            // Swapping only when i < j moves each pair once.
            if (i < j)
            {
                (real[i], real[j]) = (real[j], real[i]);
                (imaginary[i], imaginary[j]) = (imaginary[j], imaginary[i]);
            }
        }

        // Each stage doubles the butterfly length and pairs element a with the one half a block
        // later, turned by angle -2πk/length.
        for (var length = 2; length <= n; length <<= 1)
        {
            var angle = -2 * Math.PI / length;
            for (var start = 0; start < n; start += length)
            {
                for (var k = 0; k < length / 2; k++)
                {
                    var cos = Math.Cos(angle * k);
                    var sin = Math.Sin(angle * k);
                    var a = start + k;
                    var b = a + length / 2;
                    var tr = real[b] * cos - imaginary[b] * sin;
                    var ti = real[b] * sin + imaginary[b] * cos;
                    real[b] = real[a] - tr;
                    imaginary[b] = imaginary[a] - ti;
                    real[a] += tr;
                    imaginary[a] += ti;
                }
            }
        }
    }

    /// <summary>
    /// Writes a 44-byte little-endian header for 16-bit mono PCM at SampleRate; dataLength is the
    /// byte count of samples to follow, and the stream stays open for them.
    /// </summary>
    private static void WriteWavHeader(Stream target, int dataLength)
    {
        using var writer = new BinaryWriter(target, Encoding.ASCII, leaveOpen: true);
        writer.Write("RIFF"u8);
        // The RIFF size is the file length minus its first 8 bytes: 36 header bytes plus the data.
        writer.Write(36 + dataLength);
        writer.Write("WAVE"u8);
        writer.Write("fmt "u8);
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(SampleRate);
        // Byte rate and block align for 2-byte mono samples.
        writer.Write(SampleRate * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data"u8);
        writer.Write(dataLength);
    }

    /// <summary>
    /// Reads 8, 16, 24 or 32-bit PCM or 32-bit float WAV data, mixed down to mono. Returns null
    /// when the file is missing or not such a WAV file.
    /// </summary>
    private static (float[] Samples, int SampleRate)? ReadWav(string path)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return null;

            var bytes = File.ReadAllBytes(path);
            // Requires the RIFF id and the WAVE form type.
            if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
                return null;

            int format = 0, channels = 0, sampleRate = 0, bits = 0;
            var offset = 12;
            // The fmt chunk must precede data, since data is read only once channels, rate and a
            // supported format are known.
            while (offset + 8 <= bytes.Length)
            {
                var id = Encoding.ASCII.GetString(bytes, offset, 4);
                var size = BitConverter.ToInt32(bytes, offset + 4);
                var body = offset + 8;
                if (id == "fmt " && size >= 16)
                {
                    // Format code, channels and sample rate, then bits per sample at offset 14,
                    // past byte rate and block align.
                    format = BitConverter.ToUInt16(bytes, body);
                    channels = BitConverter.ToUInt16(bytes, body + 2);
                    sampleRate = BitConverter.ToInt32(bytes, body + 4);
                    bits = BitConverter.ToUInt16(bytes, body + 14);
                    // WAVE_FORMAT_EXTENSIBLE keeps the real format code in its sub-format GUID.
                    if (format == 0xFFFE && size >= 26)
                        format = BitConverter.ToUInt16(bytes, body + 24);
                }
                else if (id == "data" && channels > 0 && sampleRate > 0 && ((format == 1 && bits is 8 or 16 or 24 or 32) || (format == 3 && bits == 32)))
                {
                    // A header left at zero or too large (an unfinished recording) reads to the end.
                    var length = size <= 0 || body + size > bytes.Length ? bytes.Length - body : size;
                    var width = bits / 8;
                    var frames = length / (width * channels);
                    var samples = new float[frames];
                    for (var frame = 0; frame < frames; frame++)
                    {
                        double mix = 0;
                        for (var channel = 0; channel < channels; channel++)
                        {
                            var at = body + (frame * channels + channel) * width;
                            // Scales samples to about -1..1: 8-bit data is unsigned around 128,
                            // and 24-bit samples are built little-endian with the sign taken from
                            // the top byte via sbyte.
                            mix += (format, bits) switch
                            {
                                (3, 32) => BitConverter.ToSingle(bytes, at),
                                (_, 8) => (bytes[at] - 128) / 128.0,
                                (_, 16) => BitConverter.ToInt16(bytes, at) / 32768.0,
                                (_, 24) => ((bytes[at] | (bytes[at + 1] << 8) | ((sbyte)bytes[at + 2] << 16))) / 8388608.0,
                                _ => BitConverter.ToInt32(bytes, at) / 2147483648.0
                            };
                        }

                        samples[frame] = (float)(mix / channels);
                    }

                    return (samples, sampleRate);
                }

                // Chunk bodies are padded to an even length, so a 5-byte chunk advances 6 bytes.
                offset = body + size + (size & 1);
            }

            return null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
