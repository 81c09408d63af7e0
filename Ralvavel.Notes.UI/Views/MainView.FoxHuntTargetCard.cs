/*
 * Builds the visual for one fox-hunt target entry: a rounded Border holding a vertical StackPanel
 * of TextBlocks. Each TextBlock's Text is bound by property name, so the values come from whatever
 * data context the card inherits when it is used. AddBoundText creates, styles and binds each line
 * in one step.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Ralvavel.Notes.UI.ViewModels;

namespace Ralvavel.Notes.UI.Views;

public partial class MainView : UserControl
{
    private partial class CardTemplates
    {
        public static object BuildFoxHuntTargetCard(IServiceProvider serviceProvider)
        {
            var card = new Border
            {
                Padding = new Thickness(10, 10, 10, 10),
                Margin = new Thickness(0, 0, 0, 10),
                CornerRadius = new CornerRadius(14, 14, 14, 14),
                Background = new ImmutableSolidColorBrush(0xFFEEF3F7)
            };

            var details = new StackPanel { Spacing = 4 };
            card.Child = details;

            // Lines stack in call order, so moving these calls reorders the card top to bottom;
            // the name is emphasised and the remaining lines are dimmed by opacity.
            AddBoundText(details, nameof(FoxHuntTargetDisplayItem.DisplayName),
                text => text.FontWeight = FontWeight.SemiBold);
            AddBoundText(details, nameof(FoxHuntTargetDisplayItem.SourceText),
                text => text.Opacity = 0.72);
            AddBoundText(details, nameof(FoxHuntTargetDisplayItem.HardwareAddressText),
                text => text.Opacity = 0.72);
            AddBoundText(details, nameof(FoxHuntTargetDisplayItem.CurrentSignalText),
                text => text.Opacity = 0.72);
            AddBoundText(details, nameof(FoxHuntTargetDisplayItem.SampleCountText),
                text => text.Opacity = 0.72);
            // Details text wraps instead of being clipped, since it may be longer than the card
            // width.
            AddBoundText(details, nameof(FoxHuntTargetDisplayItem.DetailsText),
                text =>
                {
                    text.Opacity = 0.62;
                    text.TextWrapping = TextWrapping.Wrap;
                });
            // The "g" format gives a short date and time in the current culture when LastSeen is a
            // date-time value.
            AddBoundText(details, nameof(FoxHuntTargetDisplayItem.LastSeen),
                text => text.Opacity = 0.55, "Last seen: {0:g}");

            return card;
        }

        /// <summary>
        /// Adds one TextBlock to the panel and binds its Text to the given property.
        /// </summary>
        private static void AddBoundText(
            StackPanel panel,
            string propertyPath,
            Action<TextBlock> configure,
            string? stringFormat = null)
        {
            var textBlock = new TextBlock();
            panel.Children.Add(textBlock);
            // Styling is applied before the binding, so a configure action that sets Text is
            // replaced by the bound value.
            configure(textBlock);

            // A null StringFormat leaves the bound value to the binding's default string
            // conversion.
            textBlock.Bind(TextBlock.TextProperty, new Binding(propertyPath) { StringFormat = stringFormat });
        }
    }
}
