using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Ralvavel.Notes.UI.Views
{
    partial class MainView : UserControl
    {
        private partial class CardTemplates
        {
            /// <summary>
            /// Bindings resolve against the host's data context, which must expose SelectedNote and
            /// SelectedTagsDisplay. With no selected note, the three note lines have no value and
            /// show empty.
            /// </summary>
            public static object BuildSelectedNoteCard(IServiceProvider serviceProvider)
            {
                return new Border()
                {
                    Padding = new Thickness(10, 10, 10, 10),
                    Margin = new Thickness(0, 0, 0, 10),
                    CornerRadius = new CornerRadius(14, 14, 14, 14),
                    Background = new ImmutableSolidColorBrush(Color.FromUInt32(4293850103u)),
                    Child = new StackPanel()
                    {
                        Spacing = 4.0,
                        Children =
                        {
                            new TextBlock()
                            {
                                FontWeight = FontWeight.SemiBold,
                                [!TextBlock.TextProperty] = new Binding("SelectedNote.Title")
                            },
                            new TextBlock()
                            {
                                Opacity = 0.7,
                                [!TextBlock.TextProperty] = new Binding("SelectedNote.UpdatedUtc")
                            },
                            new TextBlock()
                            {
                                Opacity = 0.7,
                                MaxLines = 2,
                                TextWrapping = TextWrapping.Wrap,
                                [!TextBlock.TextProperty] = new Binding("SelectedNote.Content")
                            },
                            new TextBlock()
                            {
                                Opacity = 0.5,
                                [!TextBlock.TextProperty] = new Binding("SelectedTagsDisplay")
                            }
                        }
                    }
                };
            }
        }
    }
}
