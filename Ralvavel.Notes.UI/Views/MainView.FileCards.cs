/*
 * Builds the visual trees for two kinds of list items in code: a stacked file-monitor log card and
 * a four-column file browser row, each wrapped in a rounded, padded Border that is returned as the
 * root. All text comes from bindings by property path, so the builders set no data and each item
 * shows whatever its inherited data context provides. The file row forwards pointer presses to the
 * enclosing MainView, which it finds when the press happens.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.VisualTree;

namespace Ralvavel.Notes.UI.Views
{
    public partial class MainView : UserControl
    {
        private partial class CardTemplates
        {
            /// <summary>
            /// Builds one file-monitor log card: event type, time and a details line stacked with 3
            /// units between them.
            /// </summary>
            public static object BuildFileMonitorLogCard(IServiceProvider serviceProvider)
            {
                // Only the bottom margin is set, so stacked cards get 8 units of space between
                // them.
                var border = new Border
                {
                    Padding = new Thickness(10.0, 10.0, 10.0, 10.0),
                    Margin = new Thickness(0.0, 0.0, 0.0, 8.0),
                    CornerRadius = new CornerRadius(12.0, 12.0, 12.0, 12.0),
                    Background = new ImmutableSolidColorBrush(4293850103U)
                };

                // Children appear in the order they are added: event type, then timestamp, then
                // details.
                var panel = new StackPanel { Spacing = 3.0 };
                border.Child = panel;

                var eventTypeText = new TextBlock { FontWeight = FontWeight.SemiBold };
                panel.Children.Add(eventTypeText);
                // The binding has no source, so it resolves against the data context the card
                // inherits from its list item.
                eventTypeText.Bind(TextBlock.TextProperty, new Binding("EventType"));

                // The timestamp and details are dimmed to different levels (0.68 and 0.55) so the
                // event type stands out.
                var timestampText = new TextBlock { Opacity = 0.68 };
                panel.Children.Add(timestampText);
                timestampText.Bind(TextBlock.TextProperty, new Binding("TimestampText"));

                // Wrapping lets long details grow the card taller rather than being cut off.
                var detailsText = new TextBlock
                {
                    Opacity = 0.55,
                    TextWrapping = TextWrapping.Wrap
                };
                panel.Children.Add(detailsText);
                detailsText.Bind(TextBlock.TextProperty, new Binding("DetailsText"));

                return border;
            }

            public static object BuildFileBrowserEntryRow(IServiceProvider serviceProvider)
            {
                var border = new Border
                {
                    Padding = new Thickness(10.0, 10.0, 10.0, 10.0),
                    Margin = new Thickness(0.0, 0.0, 0.0, 8.0),
                    CornerRadius = new CornerRadius(12.0, 12.0, 12.0, 12.0),
                    Background = new ImmutableSolidColorBrush(4293850103U)
                };
                // The MainView is looked up on each press, so the handler only acts once the row
                // sits under a MainView; otherwise the null-conditional call does nothing. With
                // handledEventsToo false, presses a child already handled are not forwarded.
                border.AddHandler<PointerPressedEventArgs>(InputElement.PointerPressedEvent, (sender, e) => border.FindAncestorOfType<MainView>()?.OnFileBrowserEntryPointerPressed(sender, e), RoutingStrategies.Direct | RoutingStrategies.Bubble, false);

                // Star widths share the space left after spacing in a 2.3:1.1:1.2:0.9 ratio. For a
                // 600-wide border, padding leaves 580 and three 10-unit gaps leave 550, giving
                // columns of 230, 110, 120 and 90.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions
                    {
                        new ColumnDefinition(new GridLength(2.3, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(1.1, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(1.2, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(0.9, GridUnitType.Star))
                    },
                    ColumnSpacing = 10.0
                };
                border.Child = grid;

                // Trimming with an ellipsis keeps a long name inside its column instead of
                // pushing into the size column.
                var nameText = new TextBlock
                {
                    FontWeight = FontWeight.SemiBold,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                // No column is set here, so the name stays in column 0.
                grid.Children.Add(nameText);
                nameText.Bind(TextBlock.TextProperty, new Binding("Name"));

                var typeText = new TextBlock { Opacity = 0.72 };
                grid.Children.Add(typeText);
                Grid.SetColumn(typeText, 1);
                typeText.Bind(TextBlock.TextProperty, new Binding("TypeText"));

                var modifiedText = new TextBlock { Opacity = 0.72 };
                grid.Children.Add(modifiedText);
                Grid.SetColumn(modifiedText, 2);
                modifiedText.Bind(TextBlock.TextProperty, new Binding("ModifiedText"));

                // Right alignment lines sizes up along the row's right edge across rows.
                var fileSizeText = new TextBlock
                {
                    Opacity = 0.72,
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                grid.Children.Add(fileSizeText);
                Grid.SetColumn(fileSizeText, 3);
                fileSizeText.Bind(TextBlock.TextProperty, new Binding("SizeText"));

                return border;
            }
        }
    }
}
