/*
 * Wires the capture panel's refresh buttons to their async refresh routines and builds the visual
 * card used to show a note. Each click handler only awaits one routine and adds no logic of its
 * own. The card is assembled in code, and its text comes from bindings rather than from values
 * passed in.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.UI.ViewModels;

namespace Ralvavel.Notes.UI.Views;

public partial class MainView : UserControl
{
    private async void OnRefreshMicrophonePreviewClick(object? sender, RoutedEventArgs e)
    {
        await RefreshAudioPreviewAsync(AudioCaptureKind.Microphone);
    }

    /// <summary>
    /// Shares its routine with the microphone handler above; only the AudioCaptureKind argument
    /// differs.
    /// </summary>
    private async void OnRefreshSystemAudioPreviewClick(object? sender, RoutedEventArgs e)
    {
        await RefreshAudioPreviewAsync(AudioCaptureKind.SystemAudio);
    }

    private async void OnRefreshNoiseCancellationPreviewClick(object? sender, RoutedEventArgs e)
    {
        await RefreshNoiseCancellationPreviewAsync();
    }

    private async void OnRefreshSpeechToTextClick(object? sender, RoutedEventArgs e)
    {
        await RefreshSpeechToTextAsync();
    }

    private async void OnRefreshCameraPreviewClick(object? sender, RoutedEventArgs e)
    {
        await RefreshCameraPreviewAsync();
    }

    private async void OnRefreshVideoPreviewClick(object? sender, RoutedEventArgs e)
    {
        await RefreshVideoPreviewAsync();
    }

    private async void OnCaptureMorseCodeClick(object? sender, RoutedEventArgs e)
    {
        await RefreshMorseCodeListeningAsync();
    }

    /// <summary>
    /// Static and stateless, so each call returns a new, independent control tree that can be given
    /// its own DataContext.
    /// </summary>
    private static Border BuildNoteCard()
    {
        var titleText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold
        };
        // Neither binding sets a source, so both resolve against the DataContext that the card
        // inherits and read its Title and CreatedUtc properties.
        titleText.Bind(TextBlock.TextProperty, new Binding("Title"));

        var timestampText = new TextBlock
        {
            Opacity = 0.6
        };
        // The "g" format is the current culture's general short date and time, which shows hours
        // and minutes but no seconds.
        timestampText.Bind(TextBlock.TextProperty, new Binding("CreatedUtc") { StringFormat = "{0:g}" });

        var content = new StackPanel
        {
            Spacing = 4
        };
        content.Children.Add(titleText);
        content.Children.Add(timestampText);

        // Only the bottom margin is set, which spaces cards placed one under another.
        return new Border
        {
            Padding = new Thickness(10),
            Margin = new Thickness(0, 0, 0, 10),
            CornerRadius = new CornerRadius(14),
            Background = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFEEF2F6)),
            Child = content
        };
    }
}
