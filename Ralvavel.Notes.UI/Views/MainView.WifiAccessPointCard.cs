/*
 * Builds in code a rounded card showing one device or access point entry, whose text comes
 * entirely from bindings on the card's DataContext. BuildWifiAccessPointCard stacks rows in a
 * vertical grid: a header with name, id, address and a "Visible now" badge, a two-column row for
 * signal and seen times, a two-column row for channel and security, a coordinates line and a
 * wrapping raw-payload line. CreateDetailText builds each detail line as a TextBlock bound to one
 * property path, with an optional format string and a fixed opacity.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Ralvavel.Notes.UI.ViewModels;
using Ralvavel.Notes.Core.Ble;

namespace Ralvavel.Notes.UI.Views
{
    public partial class MainView : UserControl
    {
        private static Control BuildWifiAccessPointCard()
        {
            var card = new Border
            {
                Padding = new Thickness(12),
                Margin = new Thickness(0, 0, 0, 10),
                CornerRadius = new CornerRadius(16),
                Background = new SolidColorBrush(Color.FromUInt32(0xFFEEF3F7))
            };

            // Each section takes its own auto-sized row, and rows 0 to 4 are used.
            var layout = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto"),
                RowSpacing = 8
            };
            card.Child = layout;

            // The star column gives the title text the remaining width, while the badge column
            // sizes to its content on the right.
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                ColumnSpacing = 10
            };
            layout.Children.Add(header);

            var titlePanel = new StackPanel { Spacing = 3 };
            header.Children.Add(titlePanel);

            var title = new TextBlock
            {
                FontSize = 16,
                FontWeight = FontWeight.SemiBold
            };
            title.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
            titlePanel.Children.Add(title);
            // The id is shown raw, and the address gets an "Address: " prefix through the
            // binding's format string.
            titlePanel.Children.Add(CreateDetailText("DeviceId", null, 0.68));
            titlePanel.Children.Add(CreateDetailText("Address", "Address: {0}", 0.68));

            // A corner radius far larger than the badge height makes the ends fully round. The
            // badge shows only while IsVisibleNow is true.
            var visibleBadge = new Border
            {
                VerticalAlignment = VerticalAlignment.Top,
                Padding = new Thickness(10, 4, 10, 4),
                CornerRadius = new CornerRadius(999),
                Background = new SolidColorBrush(Color.FromUInt32(0xFF17324D)),
                Child = new TextBlock
                {
                    Foreground = Brushes.White,
                    Text = "Visible now"
                }
            };
            Grid.SetColumn(visibleBadge, 1);
            visibleBadge.Bind(Visual.IsVisibleProperty, new Binding("IsVisibleNow"));
            header.Children.Add(visibleBadge);

            var signalRow = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*"),
                ColumnSpacing = 18
            };
            Grid.SetRow(signalRow, 1);
            layout.Children.Add(signalRow);

            var signalPanel = new StackPanel { Spacing = 3 };
            signalPanel.Children.Add(CreateDetailText("CurrentSignal", "Current signal: {0}", 0.76));
            signalPanel.Children.Add(CreateDetailText("StrongestSignal", "Strongest signal: {0}", 0.76));
            signalRow.Children.Add(signalPanel);

            var seenPanel = new StackPanel { Spacing = 3 };
            Grid.SetColumn(seenPanel, 1);
            // "{0:g}" applies the .NET general date and short time pattern when the bound value is
            // a date.
            seenPanel.Children.Add(CreateDetailText("TimeFirstSeen", "First seen: {0:g}", 0.76));
            seenPanel.Children.Add(CreateDetailText("TimeLastSeen", "Last seen: {0:g}", 0.76));
            signalRow.Children.Add(seenPanel);

            var channelRow = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*"),
                ColumnSpacing = 18
            };
            Grid.SetRow(channelRow, 2);
            layout.Children.Add(channelRow);

            channelRow.Children.Add(CreateDetailText("Channel", "Channel: {0}", 0.76));
            var securityText = CreateDetailText("Security", "Security: {0}", 0.76);
            Grid.SetColumn(securityText, 1);
            channelRow.Children.Add(securityText);

            var coordinatesText = CreateDetailText("StrongestCoordinates", "Strongest coordinates: {0}", 0.76);
            Grid.SetRow(coordinatesText, 3);
            layout.Children.Add(coordinatesText);

            // The payload has no prefix and wraps, so long values grow the card downward instead
            // of being cut off.
            var payloadText = CreateDetailText("RawPayload", null, 0.72);
            payloadText.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(payloadText, 4);
            layout.Children.Add(payloadText);

            return card;
        }

        /// <summary>
        /// A null format binds the raw value. Otherwise the format string is applied with the bound
        /// value as {0}. The opacity dims the line relative to the title.
        /// </summary>
        private static TextBlock CreateDetailText(string path, string? format, double opacity)
        {
            var text = new TextBlock { Opacity = opacity };
            var binding = new Binding(path);
            if (format != null)
            {
                binding.StringFormat = format;
            }

            text.Bind(TextBlock.TextProperty, binding);
            return text;
        }
    }
}
