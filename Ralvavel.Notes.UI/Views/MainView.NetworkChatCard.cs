/*
 * Builds a rounded, light-tinted card in code for one network chat message, with all of its text
 * bound against the card's DataContext. A header row puts Title and Subtitle side by side, and
 * dimmed, wrapped Preview and Detail rows sit below it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.UI.ViewModels;

namespace Ralvavel.Notes.UI.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// The card sets no DataContext of its own, so it must be given an object exposing Title,
    /// Subtitle, Preview and Detail.
    /// </summary>
    private static Border BuildNetworkChatMessageCard()
    {
        var card = new Border
        {
            Padding = new Thickness(12),
            Margin = new Thickness(0, 0, 0, 8),
            CornerRadius = new CornerRadius(12),
            Background = new SolidColorBrush(Color.Parse("#FFEEF3F7"))
        };

        var layout = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
            RowSpacing = 6
        };
        card.Child = layout;

        // The Auto column fits the title, and the star column gives the subtitle the remaining
        // width.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            ColumnSpacing = 10
        };
        // No row is set on the header, so it takes the grid's default row 0.
        layout.Children.Add(header);

        var title = new TextBlock { FontWeight = FontWeight.SemiBold };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        header.Children.Add(title);

        var subtitle = new TextBlock { FontWeight = FontWeight.SemiBold };
        Grid.SetColumn(subtitle, 1);
        subtitle.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
        header.Children.Add(subtitle);

        // Wrapping lets a long preview grow its Auto row instead of being clipped.
        var preview = new TextBlock { Opacity = 0.74, TextWrapping = TextWrapping.Wrap };
        Grid.SetRow(preview, 1);
        preview.Bind(TextBlock.TextProperty, new Binding("Preview"));
        layout.Children.Add(preview);

        var detail = new TextBlock { Opacity = 0.74, TextWrapping = TextWrapping.Wrap };
        Grid.SetRow(detail, 2);
        detail.Bind(TextBlock.TextProperty, new Binding("Detail"));
        layout.Children.Add(detail);

        return card;
    }
}
