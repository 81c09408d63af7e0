/*
 * Drives the audio tools panel of the main view. Button and checkbox handlers call into
 * _audioTools and _soundSamples, then copy each returned message and success flag into the view
 * model and draw analysis results onto the waveform surfaces. Live features run on timers that the
 * handlers start and stop; these are the microphone, system audio and noise-cancellation previews,
 * speech to text, and Morse listening. On each tick a feature captures a short clip, then
 * analyses, transcribes or decodes it and updates the UI. Timer Tick handlers are attached lazily
 * and only once, through the two Ensure methods. Closing the panel stops every timer and any
 * running noise cancellation, tone, speech, sample or Morse playback before the window state is
 * closed.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.UI.ViewModels;

namespace Ralvavel.Notes.UI.Views
{
    public partial class MainView : UserControl
    {
        /// <summary>
        /// The order matters here. It wires the timer handlers once, opens the window, fills blank
        /// status texts, copies the engine running flags, and then starts or stops each preview to
        /// match its checkbox. Any preview that is still checked captures a first clip immediately.
        /// </summary>
        private void OnOpenAudioTools(object? sender, RoutedEventArgs e)
        {
            EnsureAudioPreviewTimersInitialized();
            ViewModel?.OpenAudioToolsWindow();
            UpdateAudioToolStatuses();
            SyncAudioPreviewState();
        }

        private async void OnCloseAudioTools(object? sender, RoutedEventArgs e)
        {
            // The timers stop first so that no tick starts a new capture while the engines below
            // are being stopped across several awaits.
            _microphoneAudioPreviewTimer.Stop();
            _systemAudioPreviewTimer.Stop();
            _noiseCancellationPreviewTimer.Stop();
            _speechToTextTimer.Stop();
            _morseCodeListenTimer.Stop();
            // Clearing the in-progress flags lets the next start begin a refresh at once. A
            // snippet that is already awaiting still runs on to its finally block.
            _speechToTextRefreshInProgress = false;
            _morseCodeRefreshInProgress = false;
            // With the boxes unchecked, the SyncAudioPreviewState call on the next open leaves
            // every preview off.
            MicrophonePreviewCheckBox.IsChecked = false;
            SystemAudioPreviewCheckBox.IsChecked = false;
            NoiseCancellationPreviewCheckBox.IsChecked = false;
            if (ViewModel != null)
            {
                ViewModel.IsSpeechToTextListening = false;
                ViewModel.IsMorseCodeListening = false;
                // These fallbacks only fill blank statuses, so a message that is already shown
                // stays in place.
                if (string.IsNullOrWhiteSpace(ViewModel.SpeechToTextStatus))
                    ViewModel.SpeechToTextStatus = "Speech to text stopped.";
                if (string.IsNullOrWhiteSpace(ViewModel.MorseCodeStatus))
                    ViewModel.MorseCodeStatus = "Morse code stopped.";
            }
            ClearAudioAnalysis(MicrophoneAudioSurface, MicrophoneAudioPeakText, "Microphone preview is not running.");
            ClearAudioAnalysis(SystemAudioSurface, SystemAudioPeakText, "System audio preview is not running.");
            ClearAudioAnalysis(NoiseCancellationAudioSurface, NoiseCancellationPeakText, "Noise cancellation preview is not running.");

            // Each running engine is stopped in turn, one await after another. Its returned
            // message replaces the matching status and the view model's running flag is cleared.
            // The view model is checked for null again after every await.
            if (_audioTools.IsNoiseCancellationRunning)
            {
                var result = await _audioTools.StopActiveNoiseCancellationAsync();
                if (ViewModel != null)
                {
                    ViewModel.ActiveNoiseCancellationStatus = result.Message;
                    ViewModel.IsActiveNoiseCancellationRunning = false;
                }
            }

            if (_audioTools.IsToneGeneratorRunning)
            {
                var result = await _audioTools.StopToneGeneratorAsync();
                if (ViewModel != null)
                {
                    ViewModel.ToneGeneratorStatus = result.Message;
                    ViewModel.IsToneGeneratorRunning = false;
                }
            }

            if (_audioTools.IsTextToSpeechRunning)
            {
                var result = await _audioTools.StopTextToSpeechAsync();
                if (ViewModel != null)
                {
                    ViewModel.TextToSpeechStatus = result.Message;
                    ViewModel.IsTextToSpeechRunning = false;
                }
            }

            if (_soundSamples.IsRunning)
            {
                var result = await _soundSamples.StopAsync();
                if (ViewModel != null)
                {
                    ViewModel.SoundSamplesStatus = result.Message;
                    ViewModel.IsSoundSampleRunning = false;
                }
            }

            // Morse playback has no running flag in the view model here, so only its status is
            // updated.
            if (_audioTools.IsMorseCodePlaybackRunning)
            {
                var result = await _audioTools.StopMorseCodePlaybackAsync();
                if (ViewModel != null)
                {
                    ViewModel.MorseCodeStatus = result.Message;
                }
            }

            // The window state is closed only after all the awaited stops have finished.
            ViewModel?.CloseAudioToolsWindow();
        }

        /// <summary>
        /// All three toggles resync all three previews. Toggling one box therefore also starts an
        /// immediate extra capture for any other preview that is still checked.
        /// </summary>
        private void OnMicrophonePreviewToggle(object? sender, RoutedEventArgs e)
        {
            SyncAudioPreviewState();
        }

        private void OnSystemAudioPreviewToggle(object? sender, RoutedEventArgs e)
        {
            SyncAudioPreviewState();
        }

        private void OnNoiseCancellationPreviewToggle(object? sender, RoutedEventArgs e)
        {
            SyncAudioPreviewState();
        }

        private async void OnRecordMicrophoneAudio(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            // The recording flag follows success, so a failed start leaves recording off and shows
            // only the error message. The output path is stored at start, so it already names the
            // file being written before Stop is pressed.
            var result = await _audioTools.StartRecordingAsync(AudioCaptureKind.Microphone);
            ViewModel.MicrophoneAudioStatus = result.Message;
            ViewModel.IsMicrophoneAudioRecording = result.IsSuccess;
            if (result.IsSuccess)
                ViewModel.LastMicrophoneRecordingPath = result.OutputPath;
        }

        private async void OnStopMicrophoneAudioRecording(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            var result = await _audioTools.StopRecordingAsync(AudioCaptureKind.Microphone);
            ViewModel.MicrophoneAudioStatus = result.Message;
            // The recording flag is cleared whether or not the stop succeeded.
            ViewModel.IsMicrophoneAudioRecording = false;
            if (result.IsSuccess)
            {
                ViewModel.LastMicrophoneRecordingPath = result.OutputPath;
                // The finished recording is analysed and drawn on the same surface the live
                // preview uses, which replaces any preview picture there.
                ApplyPreviewAnalysis(AudioCaptureKind.Microphone, result.OutputPath);
            }
        }

        private async void OnRecordSystemAudio(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            // This follows the same flow as the microphone recording, but with the system audio
            // capture kind and status fields.
            var result = await _audioTools.StartRecordingAsync(AudioCaptureKind.SystemAudio);
            ViewModel.SystemAudioStatus = result.Message;
            ViewModel.IsSystemAudioRecording = result.IsSuccess;
            if (result.IsSuccess)
                ViewModel.LastSystemAudioRecordingPath = result.OutputPath;
        }

        private async void OnStopSystemAudioRecording(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            var result = await _audioTools.StopRecordingAsync(AudioCaptureKind.SystemAudio);
            ViewModel.SystemAudioStatus = result.Message;
            // As with the microphone, the flag is cleared even when the stop fails, and only a
            // successful stop updates the path and redraws the surface.
            ViewModel.IsSystemAudioRecording = false;
            if (result.IsSuccess)
            {
                ViewModel.LastSystemAudioRecordingPath = result.OutputPath;
                ApplyPreviewAnalysis(AudioCaptureKind.SystemAudio, result.OutputPath);
            }
        }

        private async void OnStartActiveNoiseCancellation(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            var result = await _audioTools.StartActiveNoiseCancellationAsync();
            ViewModel.ActiveNoiseCancellationStatus = result.Message;
            ViewModel.IsActiveNoiseCancellationRunning = result.IsSuccess;

            // When the noise preview is checked, one refresh runs now instead of waiting for the
            // next tick, so its running status appears at once. The returned task is discarded,
            // not awaited.
            if (result.IsSuccess && NoiseCancellationPreviewCheckBox.IsChecked == true)
                _ = RefreshNoiseCancellationPreviewAsync();
        }

        private async void OnStopActiveNoiseCancellation(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            var result = await _audioTools.StopActiveNoiseCancellationAsync();
            ViewModel.ActiveNoiseCancellationStatus = result.Message;
            ViewModel.IsActiveNoiseCancellationRunning = false;
        }

        private async void OnStartToneGenerator(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            // The invariant culture is tried first and the current culture second. For example,
            // "17.5" parses on the first try. "17,5" fails there because NumberStyles.Float has no
            // thousands separator, but it gives 17.5 under a culture whose decimal separator is a
            // comma.
            if (!double.TryParse(ViewModel.ToneGeneratorFrequency, NumberStyles.Float, CultureInfo.InvariantCulture, out var frequencyHz)
                && !double.TryParse(ViewModel.ToneGeneratorFrequency, NumberStyles.Float, CultureInfo.CurrentCulture, out frequencyHz))
            {
                // On a parse failure the generator is not called and the running flag keeps its
                // old value.
                ViewModel.ToneGeneratorStatus = "Tone frequency must be a number in hertz.";
                return;
            }

            // No range check is made here. Any value that parses is passed on as is, and the
            // result's message and success set the status and running flag.
            var result = await _audioTools.StartToneGeneratorAsync(ViewModel.SelectedToneGeneratorWaveform, frequencyHz);
            ViewModel.ToneGeneratorStatus = result.Message;
            ViewModel.IsToneGeneratorRunning = result.IsSuccess;
        }

        private async void OnStopToneGenerator(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            var result = await _audioTools.StopToneGeneratorAsync();
            ViewModel.ToneGeneratorStatus = result.Message;
            ViewModel.IsToneGeneratorRunning = false;
        }

        private void OnApplyToneGeneratorPreset(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            // A preset only fills the waveform and frequency fields and explains them; nothing
            // plays until Start is pressed. Labels are matched exactly, and the default branch
            // leaves the current values untouched.
            switch (ViewModel.SelectedToneGeneratorPreset)
            {
                case "Brown note":
                    ViewModel.SelectedToneGeneratorWaveform = "Sine";
                    ViewModel.ToneGeneratorFrequency = "17";
                    ViewModel.ToneGeneratorStatus = "Brown note preset selected. This is a novelty name for a very low 17 Hz sine wave, and many speakers cannot reproduce it well.";
                    break;
                case "Brown noise":
                    ViewModel.SelectedToneGeneratorWaveform = "Brown noise";
                    // The noise presets still fill in a numeric frequency. OnStartToneGenerator
                    // parses the frequency before it starts any waveform, so a non-number would be
                    // rejected even for noise.
                    ViewModel.ToneGeneratorFrequency = "100";
                    ViewModel.ToneGeneratorStatus = "Brown noise preset selected. Frequency is ignored for noise sources.";
                    break;
                case "White noise":
                    ViewModel.SelectedToneGeneratorWaveform = "White noise";
                    ViewModel.ToneGeneratorFrequency = "1000";
                    ViewModel.ToneGeneratorStatus = "White noise preset selected. Frequency is ignored for noise sources.";
                    break;
                case "Shepard tone":
                    ViewModel.SelectedToneGeneratorWaveform = "Shepard tone";
                    ViewModel.ToneGeneratorFrequency = "440";
                    ViewModel.ToneGeneratorStatus = "Shepard tone preset selected. This is an approximation of the endlessly rising auditory illusion.";
                    break;
                default:
                    ViewModel.ToneGeneratorStatus = "Choose a preset to load its recommended settings.";
                    break;
            }
        }

        private async void OnStartTextToSpeech(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            // The input text is passed on unchanged, and the result decides the status and running
            // flag.
            var result = await _audioTools.StartTextToSpeechAsync(ViewModel.TextToSpeechInput);
            ViewModel.TextToSpeechStatus = result.Message;
            ViewModel.IsTextToSpeechRunning = result.IsSuccess;
        }

        private async void OnStopTextToSpeech(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            var result = await _audioTools.StopTextToSpeechAsync();
            ViewModel.TextToSpeechStatus = result.Message;
            // The running flag is cleared whatever the stop result says.
            ViewModel.IsTextToSpeechRunning = false;
        }

        private void OnStartSpeechToText(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            EnsureAudioPreviewTimersInitialized();
            // The listening flag is set first because RefreshSpeechToTextAsync returns at once
            // while it is false. The direct call after the timer starts captures the first snippet
            // without waiting for a tick.
            ViewModel.IsSpeechToTextListening = true;
            ViewModel.SpeechToTextStatus = "Listening to the microphone and waiting for speech...";
            _speechToTextTimer.Start();
            _ = RefreshSpeechToTextAsync();
        }

        private void OnStopSpeechToText(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            // Stopping does not cancel a snippet already in flight. That refresh still finishes,
            // and it can update the status and append text after this message is written.
            _speechToTextTimer.Stop();
            _speechToTextRefreshInProgress = false;
            ViewModel.IsSpeechToTextListening = false;
            ViewModel.SpeechToTextStatus = "Speech to text stopped.";
        }

        private void OnClearSpeechToText(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            ViewModel.SpeechToTextTranscript = string.Empty;
            // Resetting the last normalized text lets the same phrase be appended again after a
            // clear.
            _lastSpeechToTextNormalized = string.Empty;
            ViewModel.SpeechToTextStatus = ViewModel.IsSpeechToTextListening
                ? "Transcript cleared. Still listening for new speech."
                : "Transcript cleared.";
        }

        private void OnOpenAudioHearingRanges(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is not null)
                ViewModel.IsAudioHearingRangesWindowOpen = true;
        }

        private void OnCloseAudioHearingRanges(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is not null)
                ViewModel.IsAudioHearingRangesWindowOpen = false;
        }

        private void OnOpenLastMicrophoneRecording(object? sender, RoutedEventArgs e)
        {
            OpenAudioFileWithDefaultApp(ViewModel?.LastMicrophoneRecordingPath ?? string.Empty, AudioCaptureKind.Microphone);
        }

        private void OnOpenLastSystemAudioRecording(object? sender, RoutedEventArgs e)
        {
            OpenAudioFileWithDefaultApp(ViewModel?.LastSystemAudioRecordingPath ?? string.Empty, AudioCaptureKind.SystemAudio);
        }

        /// <summary>
        /// Without this guard, each call would add another handler, and one tick would then start
        /// the refresh several times. The handlers are anonymous lambdas, so they are never
        /// detached.
        /// </summary>
        private void EnsureAudioPreviewTimersInitialized()
        {
            if (_audioPreviewTimersInitialized)
                return;

            // Each tick starts its refresh without the timer waiting for it, so a slow capture
            // does not delay the next tick. The refresh methods guard against this with timer
            // state or an in-progress flag.
            _microphoneAudioPreviewTimer.Tick += async (_, _) => await RefreshAudioPreviewAsync(AudioCaptureKind.Microphone);
            _systemAudioPreviewTimer.Tick += async (_, _) => await RefreshAudioPreviewAsync(AudioCaptureKind.SystemAudio);
            _noiseCancellationPreviewTimer.Tick += async (_, _) => await RefreshNoiseCancellationPreviewAsync();
            _speechToTextTimer.Tick += async (_, _) => await RefreshSpeechToTextAsync();
            _audioPreviewTimersInitialized = true;
        }

        private void SyncAudioPreviewState()
        {
            EnsureAudioPreviewTimersInitialized();
            // IsChecked is nullable, and the comparison with true treats an unset state the same
            // as unchecked.
            if (MicrophonePreviewCheckBox.IsChecked == true)
            {
                _microphoneAudioPreviewTimer.Start();
                _ = RefreshAudioPreviewAsync(AudioCaptureKind.Microphone);
            }
            else
            {
                _microphoneAudioPreviewTimer.Stop();
                ClearAudioAnalysis(MicrophoneAudioSurface, MicrophoneAudioPeakText, "Microphone preview is not running.");
                // The idle status is written only when nothing is recording, so a recording's
                // message stays visible.
                if (ViewModel is not null && !ViewModel.IsMicrophoneAudioRecording)
                    ViewModel.MicrophoneAudioStatus = "Enable microphone preview or start recording to begin.";
            }

            if (SystemAudioPreviewCheckBox.IsChecked == true)
            {
                _systemAudioPreviewTimer.Start();
                _ = RefreshAudioPreviewAsync(AudioCaptureKind.SystemAudio);
            }
            else
            {
                _systemAudioPreviewTimer.Stop();
                ClearAudioAnalysis(SystemAudioSurface, SystemAudioPeakText, "System audio preview is not running.");
                if (ViewModel is not null && !ViewModel.IsSystemAudioRecording)
                    ViewModel.SystemAudioStatus = "Enable system audio preview or start recording to begin.";
            }

            if (NoiseCancellationPreviewCheckBox.IsChecked == true)
            {
                _noiseCancellationPreviewTimer.Start();
                _ = RefreshNoiseCancellationPreviewAsync();
            }
            else
            {
                _noiseCancellationPreviewTimer.Stop();
                ClearAudioAnalysis(NoiseCancellationAudioSurface, NoiseCancellationPeakText, "Noise cancellation preview is not running.");
                if (ViewModel is not null && !ViewModel.IsActiveNoiseCancellationRunning)
                    ViewModel.ActiveNoiseCancellationStatus = "Experimental active noise cancellation is off. Open the section below to start inverted microphone playback.";
            }
        }

        /// <summary>
        /// Only blank statuses get their defaults, so messages from earlier use of the panel
        /// survive reopening it.
        /// </summary>
        private void UpdateAudioToolStatuses()
        {
            if (ViewModel is null)
                return;

            if (string.IsNullOrWhiteSpace(ViewModel.MicrophoneAudioStatus))
                ViewModel.MicrophoneAudioStatus = "Enable microphone preview or start recording to begin.";

            if (string.IsNullOrWhiteSpace(ViewModel.SystemAudioStatus))
                ViewModel.SystemAudioStatus = "Enable system audio preview or start recording to begin.";

            if (string.IsNullOrWhiteSpace(ViewModel.ActiveNoiseCancellationStatus))
                ViewModel.ActiveNoiseCancellationStatus = "Experimental active noise cancellation is off. Open the section below to start inverted microphone playback.";

            if (string.IsNullOrWhiteSpace(ViewModel.ToneGeneratorStatus))
                ViewModel.ToneGeneratorStatus = "Set a frequency, choose a waveform, or apply a preset to start generating audio.";

            if (string.IsNullOrWhiteSpace(ViewModel.SpeechToTextStatus))
                ViewModel.SpeechToTextStatus = "Press Start listening, then the app will watch the microphone for speech and append recognized text here.";

            if (string.IsNullOrWhiteSpace(ViewModel.MorseCodeStatus))
                ViewModel.MorseCodeStatus = "Type text and play it as Morse code, or listen for Morse beeps through the microphone.";

            // The encoded Morse text is derived from the current input only when it is blank.
            if (string.IsNullOrWhiteSpace(ViewModel.MorseCodeEncodedText))
                ViewModel.MorseCodeEncodedText = _audioTools.EncodeTextToMorse(ViewModel.MorseCodeInput);

            // These running flags are copied from the engines, so the window shows an engine that
            // was still running from earlier as running.
            ViewModel.IsActiveNoiseCancellationRunning = _audioTools.IsNoiseCancellationRunning;
            ViewModel.IsToneGeneratorRunning = _audioTools.IsToneGeneratorRunning;
        }

        private async Task RefreshAudioPreviewAsync(AudioCaptureKind kind)
        {
            if (ViewModel is null)
                return;

            // The status message is written even on failure, so capture errors are visible.
            // Analysis runs only on success. A live preview stopped during the capture stays cleared.
            var previewTimer = kind == AudioCaptureKind.Microphone ? _microphoneAudioPreviewTimer : _systemAudioPreviewTimer;
            // Any kind other than Microphone uses the system audio timer. For example, the timer
            // is enabled when the call starts, and the user unchecks the box during the capture.
            // Then wasPreviewing is true and IsEnabled is false, so the method returns early.
            var wasPreviewing = previewTimer.IsEnabled;
            var result = await _audioTools.CapturePreviewAsync(kind);
            if (wasPreviewing && !previewTimer.IsEnabled)
                return;

            if (kind == AudioCaptureKind.Microphone)
                ViewModel.MicrophoneAudioStatus = result.Message;
            else
                ViewModel.SystemAudioStatus = result.Message;

            if (!result.IsSuccess)
                return;

            ApplyPreviewAnalysis(kind, result.OutputPath);
        }

        /// <summary>
        /// The noise preview reuses a microphone capture but draws only on the noise-cancellation
        /// surface and peak text.
        /// </summary>
        private async Task RefreshNoiseCancellationPreviewAsync()
        {
            if (ViewModel is null)
                return;

            var wasPreviewing = _noiseCancellationPreviewTimer.IsEnabled;
            var result = await _audioTools.CapturePreviewAsync(AudioCaptureKind.Microphone);
            if (wasPreviewing && !_noiseCancellationPreviewTimer.IsEnabled)
                return;

            // On a failed capture, only the status changes and the last drawing stays in place.
            if (!result.IsSuccess)
            {
                ViewModel.ActiveNoiseCancellationStatus = result.Message;
                return;
            }

            var analysis = _audioTools.AnalyzeAudio(result.OutputPath);
            NoiseCancellationAudioSurface.WaveformPoints = analysis.WaveformPoints;
            NoiseCancellationAudioSurface.FrequencyBands = analysis.FrequencyBands;
            // A loudest frequency of zero or less counts as no peak. The "0" format rounds the
            // value, so 59.6 shows as "60 Hz".
            NoiseCancellationPeakText.Text = analysis.LoudestFrequencyHz > 0
                ? $"Loudest ambient frequency: {analysis.LoudestFrequencyHz:0} Hz"
                : "No strong ambient frequency peak detected.";

            // The status wording follows the view model's running flag, not a fresh query of the
            // engine.
            if (ViewModel.IsActiveNoiseCancellationRunning)
            {
                ViewModel.ActiveNoiseCancellationStatus = "Active noise cancellation is running. Software latency may limit how much sound actually cancels.";
            }
            else
            {
                ViewModel.ActiveNoiseCancellationStatus = "Previewing current microphone noise. Start cancellation to push an inverted signal to the speakers.";
            }
        }

        /// <summary>
        /// This serves both live preview refreshes and finished recordings. Any kind other than
        /// Microphone draws on the system audio controls, and the peak text uses the same
        /// zero-means-none rule and rounding as the noise preview.
        /// </summary>
        private void ApplyPreviewAnalysis(AudioCaptureKind kind, string wavPath)
        {
            var analysis = _audioTools.AnalyzeAudio(wavPath);
            var peakText = analysis.LoudestFrequencyHz > 0
                ? $"Loudest frequency: {analysis.LoudestFrequencyHz:0} Hz"
                : "No strong frequency peak detected.";

            if (kind == AudioCaptureKind.Microphone)
            {
                MicrophoneAudioSurface.WaveformPoints = analysis.WaveformPoints;
                MicrophoneAudioSurface.FrequencyBands = analysis.FrequencyBands;
                MicrophoneAudioPeakText.Text = peakText;
            }
            else
            {
                SystemAudioSurface.WaveformPoints = analysis.WaveformPoints;
                SystemAudioSurface.FrequencyBands = analysis.FrequencyBands;
                SystemAudioPeakText.Text = peakText;
            }
        }

        private async Task RefreshSpeechToTextAsync()
        {
            // This returns early when there is no view model, when listening was stopped between
            // ticks, or when the previous snippet is still being captured or transcribed.
            if (ViewModel is null || !ViewModel.IsSpeechToTextListening || _speechToTextRefreshInProgress)
                return;

            // The flag is set before the first await, so a tick that arrives during the capture
            // returns at the guard above.
            _speechToTextRefreshInProgress = true;
            AudioCaptureOperationResult? capture = null;

            try
            {
                capture = await _audioTools.CaptureSpeechSnippetAsync();

                // A failed capture shows its message, and the finally block below still runs.
                if (!capture.IsSuccess)
                {
                    ViewModel.SpeechToTextStatus = capture.Message;
                    return;
                }

                var analysis = _audioTools.AnalyzeAudio(capture.OutputPath);
                // A quiet snippet skips transcription. The duration uses the "0.#" format, so 2.5
                // seconds shows as "2.5" and 3.0 seconds shows as "3".
                if (!ShouldAttemptSpeechToTextTranscription(analysis))
                {
                    ViewModel.SpeechToTextStatus = $"Listening... no speech-like audio detected in the latest {analysis.Duration.TotalSeconds:0.#}-second snippet.";
                    return;
                }

                var transcription = await _audioTools.TranscribeAudioAsync(capture.OutputPath);
                // The engine name is appended to the message only when the transcription reports
                // one.
                ViewModel.SpeechToTextStatus = string.IsNullOrWhiteSpace(transcription.EngineName)
                    ? transcription.Message
                    : transcription.Message + " Engine: " + transcription.EngineName + ".";

                if (!transcription.IsSuccess || string.IsNullOrWhiteSpace(transcription.RecognizedText))
                    return;

                AppendSpeechToTextResult(transcription.RecognizedText);
            }
            finally
            {
                // The finally block runs on every exit, including the early returns and
                // exceptions. If the capture call itself threw, capture stays null and there is no
                // file to delete.
                _speechToTextRefreshInProgress = false;

                if (capture is not null)
                    SafeDeleteFile(capture.OutputPath);
            }
        }

        /// <summary>
        /// Either threshold is enough. A peak of 0.02 with an average of 0.01 passes on the
        /// average, while a peak of 0.03 with an average of 0.005 fails both.
        /// </summary>
        private bool ShouldAttemptSpeechToTextTranscription(AudioAnalysisResult analysis)
        {
            return analysis.PeakLevel >= 0.035 || analysis.AverageLevel >= 0.009;
        }

        private void AppendSpeechToTextResult(string recognizedText)
        {
            if (ViewModel is null)
                return;

            // Normalizing collapses whitespace runs, so "Hello  world" and "hello world" both
            // become a single-spaced form for the duplicate check.
            var normalized = NormalizeWhitespace(recognizedText);
            if (string.IsNullOrWhiteSpace(normalized))
                return;

            // Only a repeat of the immediately previous result is skipped, and case is ignored. An
            // older phrase can still be appended again later.
            if (string.Equals(normalized, _lastSpeechToTextNormalized, StringComparison.OrdinalIgnoreCase))
                return;

            _lastSpeechToTextNormalized = normalized;
            // The trimmed original text is appended, not the normalized form, on a new line.
            // TrimEnd on the existing transcript keeps blank lines from building up.
            ViewModel.SpeechToTextTranscript = string.IsNullOrWhiteSpace(ViewModel.SpeechToTextTranscript)
                ? recognizedText.Trim()
                : ViewModel.SpeechToTextTranscript.TrimEnd() + Environment.NewLine + recognizedText.Trim();
        }

        /// <summary>
        /// The text is split on spaces, carriage returns, newlines and tabs, empty pieces are
        /// dropped, and the rest are joined with single spaces. For example, "a \r\n b" becomes "a
        /// b". Other whitespace characters are left inside the pieces.
        /// </summary>
        private static string NormalizeWhitespace(string value)
        {
            return string.Join(' ', value
                .Split([' ', '\r', '\n', '\t'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        }

        /// <summary>
        /// A blank path is ignored, and any exception from the check or the delete is swallowed.
        /// </summary>
        private static void SafeDeleteFile(string path)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                    File.Delete(path);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Empty arrays are assigned rather than null, so the surface receives no points and no
        /// bands.
        /// </summary>
        private static void ClearAudioAnalysis(Controls.AudioAnalysisSurface surface, TextBlock peakText, string emptyText)
        {
            surface.WaveformPoints = Array.Empty<double>();
            surface.FrequencyBands = Array.Empty<double>();
            peakText.Text = emptyText;
        }

        private void OpenAudioFileWithDefaultApp(string path, AudioCaptureKind kind)
        {
            if (ViewModel is null)
                return;

            // A blank path or a file that no longer exists gets a message instead of a launch
            // attempt.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                var missingMessage = kind == AudioCaptureKind.Microphone
                    ? "There is no microphone recording available to open yet."
                    : "There is no system audio recording available to open yet.";

                if (kind == AudioCaptureKind.Microphone)
                    ViewModel.MicrophoneAudioStatus = missingMessage;
                else
                    ViewModel.SystemAudioStatus = missingMessage;
                return;
            }

            try
            {
                // UseShellExecute set to true hands the path to the operating system shell, which
                // opens it with the app associated with the file type.
                var startInfo = new ProcessStartInfo
                {
                    FileName = path,
                    UseShellExecute = true
                };

                Process.Start(startInfo);

                var openedMessage = "Opened " + path + " using the OS default app.";
                if (kind == AudioCaptureKind.Microphone)
                    ViewModel.MicrophoneAudioStatus = openedMessage;
                else
                    ViewModel.SystemAudioStatus = openedMessage;
            }
            catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception or UnauthorizedAccessException)
            {
                // Only these three exception types are caught and shown in the matching status.
                // Any other exception leaves this method.
                if (kind == AudioCaptureKind.Microphone)
                    ViewModel.MicrophoneAudioStatus = ex.Message;
                else
                    ViewModel.SystemAudioStatus = ex.Message;
            }
        }

        private void OnStartMorseCodePlayback(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            // The encoded text is shown at once from the current input, before playback starts.
            ViewModel.MorseCodeEncodedText = _audioTools.EncodeTextToMorse(ViewModel.MorseCodeInput);
            // Playback start is not awaited, so the click handler returns right away.
            _ = StartMorseCodePlaybackInternalAsync();
        }

        private async Task StartMorseCodePlaybackInternalAsync()
        {
            if (ViewModel is null)
                return;

            var result = await _audioTools.StartMorseCodePlaybackAsync(ViewModel.MorseCodeInput);
            ViewModel.MorseCodeStatus = result.Message;

            // The text is encoded again only when the field is still blank after a successful
            // start.
            if (result.IsSuccess && string.IsNullOrWhiteSpace(ViewModel.MorseCodeEncodedText))
                ViewModel.MorseCodeEncodedText = _audioTools.EncodeTextToMorse(ViewModel.MorseCodeInput);
        }

        private async void OnStopMorseCodePlayback(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            var result = await _audioTools.StopMorseCodePlaybackAsync();
            ViewModel.MorseCodeStatus = result.Message;
        }

        private void OnStartMorseCodeListening(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            // Morse listening has its own lazy timer setup, separate from the preview and speech
            // timers.
            EnsureMorseCodeTimerInitialized();
            ViewModel.IsMorseCodeListening = true;
            ViewModel.MorseCodeStatus = "Listening to the microphone for Morse beeps...";
            _morseCodeListenTimer.Start();
            _ = RefreshMorseCodeListeningAsync();
        }

        private void OnStopMorseCodeListening(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            _morseCodeListenTimer.Stop();
            // As with speech to text, a snippet already in flight is not cancelled. Clearing the
            // flag lets the next start begin immediately.
            _morseCodeRefreshInProgress = false;
            ViewModel.IsMorseCodeListening = false;
            ViewModel.MorseCodeStatus = "Morse listening stopped.";
        }

        private void OnClearMorseCodeDecoded(object? sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            ViewModel.MorseCodeDecodedText = string.Empty;
            // Resetting the last decoded text lets the same letters be appended again after a
            // clear.
            _lastMorseCodeNormalized = string.Empty;
            ViewModel.MorseCodeStatus = ViewModel.IsMorseCodeListening
                ? "Decoded Morse text cleared. Still listening for new beeps."
                : "Decoded Morse text cleared.";
        }

        /// <summary>
        /// The guard keeps repeated listening starts from attaching a second Tick handler.
        /// </summary>
        private void EnsureMorseCodeTimerInitialized()
        {
            if (_morseCodeTimerInitialized)
                return;

            _morseCodeListenTimer.Tick += async (_, _) => await RefreshMorseCodeListeningAsync();
            _morseCodeTimerInitialized = true;
        }

        /// <summary>
        /// Records one microphone snippet, decodes its beeps and appends new text. Like speech to
        /// text, only one snippet is in flight at a time and the same text is not appended twice
        /// in a row.
        /// </summary>
        private async Task RefreshMorseCodeListeningAsync()
        {
            if (ViewModel is null || !ViewModel.IsMorseCodeListening || _morseCodeRefreshInProgress)
                return;

            _morseCodeRefreshInProgress = true;
            AudioCaptureOperationResult? capture = null;

            try
            {
                // Morse listening uses the same snippet capture as speech to text.
                capture = await _audioTools.CaptureSpeechSnippetAsync();
                if (!capture.IsSuccess)
                {
                    ViewModel.MorseCodeStatus = capture.Message;
                    return;
                }

                var decoded = _audioTools.DecodeMorseFromAudio(capture.OutputPath);
                // The decoder's message is shown before the checks below, so failures and empty
                // results are still reported.
                ViewModel.MorseCodeStatus = decoded.Message;
                var normalized = NormalizeWhitespace(decoded.DecodedText);
                if (!decoded.IsSuccess || string.IsNullOrWhiteSpace(normalized) ||
                    string.Equals(normalized, _lastMorseCodeNormalized, StringComparison.OrdinalIgnoreCase))
                    return;

                _lastMorseCodeNormalized = normalized;
                // Decoded pieces are joined with single spaces, and the normalized form is
                // appended. Speech to text instead uses new lines and the original text.
                ViewModel.MorseCodeDecodedText = string.IsNullOrWhiteSpace(ViewModel.MorseCodeDecodedText)
                    ? normalized
                    : ViewModel.MorseCodeDecodedText.TrimEnd() + " " + normalized;
            }
            finally
            {
                // This is the same cleanup as speech to text: the in-progress flag is cleared and
                // the snippet file is deleted on every exit.
                _morseCodeRefreshInProgress = false;
                if (capture is not null)
                    SafeDeleteFile(capture.OutputPath);
            }
        }
    }
}
