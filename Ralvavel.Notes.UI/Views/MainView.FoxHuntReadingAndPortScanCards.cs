using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Ralvavel.Notes.UI.Views
{
    public partial class MainView
    {
        private partial class CardTemplates
        {
            /// <summary>
            /// The card's bindings resolve against each item's data context, so the item must
            /// expose CapturedAt, CoordinateText and SignalText. A missing name shows as an empty
            /// line, with no error.
            /// </summary>
            public static object BuildFoxHuntReadingCard(IServiceProvider serviceProvider)
            {
                var border = new Border
                {
                    Padding = new Thickness(10),
                    Margin = new Thickness(0, 0, 0, 10),
                    CornerRadius = new CornerRadius(14),
                    Background = new ImmutableSolidColorBrush(0xFFEEF3F7)
                };

                var panel = new StackPanel { Spacing = 4 };
                border.Child = panel;

                var heading = new TextBlock { FontWeight = FontWeight.SemiBold };
                // {0:g} is the current culture's short date and short time.
                heading.Bind(TextBlock.TextProperty, new Binding("CapturedAt") { StringFormat = "Reading: {0:g}" });
                panel.Children.Add(heading);

                var firstDetail = new TextBlock { Opacity = 0.72 };
                // Coordinates and signal come preformatted as text; no StringFormat is applied.
                firstDetail.Bind(TextBlock.TextProperty, new Binding("CoordinateText"));
                panel.Children.Add(firstDetail);

                var secondDetail = new TextBlock { Opacity = 0.72 };
                secondDetail.Bind(TextBlock.TextProperty, new Binding("SignalText"));
                panel.Children.Add(secondDetail);

                return border;
            }

            /// <summary>
            /// Same frame and background as the reading card. The item must expose Title, Subtitle,
            /// Detail and Footer, shown in that order.
            /// </summary>
            public static object BuildPortScanFindingCard(IServiceProvider serviceProvider)
            {
                var border = new Border
                {
                    Padding = new Thickness(10),
                    Margin = new Thickness(0, 0, 0, 10),
                    CornerRadius = new CornerRadius(14),
                    Background = new ImmutableSolidColorBrush(0xFFEEF3F7)
                };

                var panel = new StackPanel { Spacing = 4 };
                border.Child = panel;

                var heading = new TextBlock { FontWeight = FontWeight.SemiBold };
                heading.Bind(TextBlock.TextProperty, new Binding("Title"));
                panel.Children.Add(heading);

                // These lines are dimmed a little more than the reading card's details (0.68
                // against 0.72).
                var firstDetail = new TextBlock { Opacity = 0.68 };
                firstDetail.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
                panel.Children.Add(firstDetail);

                var secondDetail = new TextBlock { Opacity = 0.68 };
                secondDetail.Bind(TextBlock.TextProperty, new Binding("Detail"));
                panel.Children.Add(secondDetail);

                var thirdDetail = new TextBlock { Opacity = 0.68 };
                thirdDetail.Bind(TextBlock.TextProperty, new Binding("Footer"));
                panel.Children.Add(thirdDetail);

                return border;
            }
        }
    }
}
