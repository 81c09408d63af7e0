/*
 * Builds in code a rounded card whose five text blocks are stacked vertically and bound by
 * property name to whatever object becomes its DataContext. No field of the shown item type is
 * referenced, so the card's content depends entirely on the bound object.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input.Platform;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Ralvavel.Notes.UI.Services;
using Ralvavel.Notes.UI.ViewModels;

namespace Ralvavel.Notes.UI.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// Static and stateless: each call returns a new control tree, so cards never share controls.
    /// </summary>
    private static Border BuildAwsSecretCard()
    {
        var panel = new StackPanel { Spacing = 4 };

        // The indexer attaches a binding rather than a value; its path resolves against the
        // DataContext inherited from the Border.
        panel.Children.Add(new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            [!TextBlock.TextProperty] = new Binding("SecretName"),
        });

        panel.Children.Add(new TextBlock
        {
            Opacity = 0.72,
            [!TextBlock.TextProperty] = new Binding("ProfileName") { StringFormat = "Profile: {0}" },
        });

        panel.Children.Add(new TextBlock
        {
            Opacity = 0.72,
            [!TextBlock.TextProperty] = new Binding("Region") { StringFormat = "Region: {0}" },
        });

        // Wrapping lets long values break across lines instead of widening the card.
        panel.Children.Add(new TextBlock
        {
            Opacity = 0.72,
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.TextProperty] = new Binding("Arn") { StringFormat = "ARN: {0}" },
        });

        // Description has no prefix and the lowest opacity, so it reads as secondary text.
        panel.Children.Add(new TextBlock
        {
            Opacity = 0.62,
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.TextProperty] = new Binding("Description"),
        });

        // The bottom margin of 10 spaces out consecutive cards; the background colour is opaque
        // ARGB hex.
        return new Border
        {
            Padding = new Thickness(10),
            Margin = new Thickness(0, 0, 0, 10),
            CornerRadius = new CornerRadius(14),
            Background = new SolidColorBrush(Color.Parse("#FFEEF3F7")),
            Child = panel,
        };
    }
}
