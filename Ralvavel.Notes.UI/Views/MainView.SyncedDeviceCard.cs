#pragma warning disable CS1591

namespace Ralvavel.Notes.UI.Views {
    using System;
    using Avalonia;
    using Avalonia.Data;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Markup.Xaml.Templates;
    using Avalonia.Media;
    using Avalonia.Media.TextFormatting;
    using Avalonia.Metadata;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Primitives;
    
    
    /// <summary>
    /// MainView
    /// </summary>
    public partial class MainView : UserControl {
        
        private partial class CardTemplates {
            
            /// <summary>
            /// Builds the card for one SyncedDeviceDisplayItem. Every binding names a property of
            /// that item, so renaming one there silently empties its line here.
            /// </summary>
            public static object BuildSyncedDeviceCard(IServiceProvider serviceProvider) {
                    var card = new global::Avalonia.Controls.Border();
                    card.Padding = new global::Avalonia.Thickness(16, 16, 16, 16);
                    card.Margin = new global::Avalonia.Thickness(0, 0, 0, 12);
                    card.CornerRadius = new global::Avalonia.CornerRadius(18);
                    // Same background value as the selected-note card.
                    card.Background = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4293850103);
                    {
                        var layout = new global::Avalonia.Controls.Grid();
                        card.Child = layout;
                        // Every row sizes to its content; RowSpacing puts 12 between rows, and a
                        // row with no child takes no height.
                        layout.RowDefinitions = new global::Avalonia.Controls.RowDefinitions() { new global::Avalonia.Controls.RowDefinition(0, global::Avalonia.Controls.GridUnitType.Auto), new global::Avalonia.Controls.RowDefinition(0, global::Avalonia.Controls.GridUnitType.Auto), new global::Avalonia.Controls.RowDefinition(0, global::Avalonia.Controls.GridUnitType.Auto), new global::Avalonia.Controls.RowDefinition(0, global::Avalonia.Controls.GridUnitType.Auto), new global::Avalonia.Controls.RowDefinition(0, global::Avalonia.Controls.GridUnitType.Auto), new global::Avalonia.Controls.RowDefinition(0, global::Avalonia.Controls.GridUnitType.Auto) };
                        layout.RowSpacing = 12;
                        layout.Children.Add(
                            new global::Avalonia.Controls.Grid() {
                                // The star column takes the remaining width, so the badge in the
                                // auto column keeps its natural width at the right edge.
                                ColumnDefinitions = new global::Avalonia.Controls.ColumnDefinitions() { new global::Avalonia.Controls.ColumnDefinition(1, global::Avalonia.Controls.GridUnitType.Star), new global::Avalonia.Controls.ColumnDefinition(0, global::Avalonia.Controls.GridUnitType.Auto) },
                                ColumnSpacing = 10,
                                Children = {
                                    new global::Avalonia.Controls.StackPanel() {
                                        Spacing = 4,
                                        Children = {
                                            new global::Avalonia.Controls.TextBlock() {
                                                FontSize = 18,
                                                FontWeight = global::Avalonia.Media.FontWeight.SemiBold,
                                                [!global::Avalonia.Controls.TextBlock.TextProperty] = new global::Avalonia.Data.Binding("DeviceName"),
                                            },
                                            new global::Avalonia.Controls.TextBlock() {
                                                Opacity = 0.65,
                                                [!global::Avalonia.Controls.TextBlock.TextProperty] = new global::Avalonia.Data.Binding("Platform"),
                                            },
                                        }
                                    },
                                    new global::Avalonia.Controls.Border() {
                                        // Column 1 is the auto column; without this the badge
                                        // would overlap the name in column 0.
                                        [Grid.ColumnProperty] = 1,
                                        VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Top,
                                        Padding = new global::Avalonia.Thickness(10, 4, 10, 4),
                                        CornerRadius = new global::Avalonia.CornerRadius(999),
                                        Background = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4279710285),
                                        [!global::Avalonia.Controls.Border.IsVisibleProperty] = new global::Avalonia.Data.Binding("IsFromThisDevice"),
                                        Child = new global::Avalonia.Controls.TextBlock() {
                                            Text = "This device",
                                            Foreground = global::Avalonia.Media.Brushes.White,
                                        },
                                    },
                                },
                            }
                        );
                        // Row 1 holds Seen and Identity in two equal star columns, each half of
                        // the width left after the 18 spacing.
                        layout.Children.Add(
                            new global::Avalonia.Controls.Grid() {
                                [Grid.RowProperty] = 1,
                                ColumnDefinitions = new global::Avalonia.Controls.ColumnDefinitions() { new global::Avalonia.Controls.ColumnDefinition(1, global::Avalonia.Controls.GridUnitType.Star), new global::Avalonia.Controls.ColumnDefinition(1, global::Avalonia.Controls.GridUnitType.Star) },
                                ColumnSpacing = 18,
                                Children = {
                                    new global::Avalonia.Controls.StackPanel() {
                                        Spacing = 4,
                                        Children = {
                                            new global::Avalonia.Controls.TextBlock() {
                                                FontWeight = global::Avalonia.Media.FontWeight.SemiBold,
                                                Text = "Seen",
                                            },
                                            new global::Avalonia.Controls.TextBlock() {
                                                Opacity = 0.75,
                                                [!global::Avalonia.Controls.TextBlock.TextProperty] = new global::Avalonia.Data.Binding("DeviceFirstSeen") { StringFormat = "First seen: {0:g}" },
                                            },
                                            new global::Avalonia.Controls.TextBlock() {
                                                Opacity = 0.75,
                                                [!global::Avalonia.Controls.TextBlock.TextProperty] = new global::Avalonia.Data.Binding("DeviceLastSeen") { StringFormat = "Last seen: {0:g}" },
                                            },
                                        }
                                    },
                                    new global::Avalonia.Controls.StackPanel() {
                                        [Grid.ColumnProperty] = 1,
                                        Spacing = 4,
                                        Children = {
                                            new global::Avalonia.Controls.TextBlock() {
                                                FontWeight = global::Avalonia.Media.FontWeight.SemiBold,
                                                Text = "Identity",
                                            },
                                            new global::Avalonia.Controls.TextBlock() {
                                                Opacity = 0.75,
                                                [!global::Avalonia.Controls.TextBlock.TextProperty] = new global::Avalonia.Data.Binding("DeviceIpAddress") { StringFormat = "IP: {0}" },
                                            },
                                            new global::Avalonia.Controls.TextBlock() {
                                                Opacity = 0.75,
                                                [!global::Avalonia.Controls.TextBlock.TextProperty] = new global::Avalonia.Data.Binding("DeviceUsername") { StringFormat = "User: {0}" },
                                            },
                                            new global::Avalonia.Controls.TextBlock() {
                                                Opacity = 0.75,
                                                [!global::Avalonia.Controls.TextBlock.TextProperty] = new global::Avalonia.Data.Binding("DeviceGpsCoordinates") { StringFormat = "Last GPS: {0}" },
                                            },
                                        }
                                    },
                                },
                            }
                        );
                        // Row 2 holds drive and memory; these values are already formatted by
                        // FormatBytes, so StringFormat only adds the label.
                        layout.Children.Add(
                            new global::Avalonia.Controls.Grid() {
                                [Grid.RowProperty] = 2,
                                ColumnDefinitions = new global::Avalonia.Controls.ColumnDefinitions() { new global::Avalonia.Controls.ColumnDefinition(1, global::Avalonia.Controls.GridUnitType.Star), new global::Avalonia.Controls.ColumnDefinition(1, global::Avalonia.Controls.GridUnitType.Star) },
                                ColumnSpacing = 18,
                                Children = {
                                    new global::Avalonia.Controls.StackPanel() {
                                        Spacing = 4,
                                        Children = {
                                            new global::Avalonia.Controls.TextBlock() {
                                                FontWeight = global::Avalonia.Media.FontWeight.SemiBold,
                                                Text = "Drive",
                                            },
                                            new global::Avalonia.Controls.TextBlock() {
                                                Opacity = 0.75,
                                                [!global::Avalonia.Controls.TextBlock.TextProperty] = new global::Avalonia.Data.Binding("DeviceDriveUsedDisplay") { StringFormat = "Used: {0}" },
                                            },
                                            new global::Avalonia.Controls.TextBlock() {
                                                Opacity = 0.75,
                                                [!global::Avalonia.Controls.TextBlock.TextProperty] = new global::Avalonia.Data.Binding("DeviceDriveFreeDisplay") { StringFormat = "Free: {0}" },
                                            },
                                        }
                                    },
                                    new global::Avalonia.Controls.StackPanel() {
                                        [Grid.ColumnProperty] = 1,
                                        Spacing = 4,
                                        Children = {
                                            new global::Avalonia.Controls.TextBlock() {
                                                FontWeight = global::Avalonia.Media.FontWeight.SemiBold,
                                                Text = "Memory",
                                            },
                                            new global::Avalonia.Controls.TextBlock() {
                                                Opacity = 0.75,
                                                [!global::Avalonia.Controls.TextBlock.TextProperty] = new global::Avalonia.Data.Binding("DeviceMemoryInUseDisplay") { StringFormat = "In use: {0}" },
                                            },
                                            new global::Avalonia.Controls.TextBlock() {
                                                Opacity = 0.75,
                                                [!global::Avalonia.Controls.TextBlock.TextProperty] = new global::Avalonia.Data.Binding("DeviceMemoryAvailableDisplay") { StringFormat = "Available: {0}" },
                                            },
                                        }
                                    },
                                },
                            }
                        );
                        layout.Children.Add(
                            new global::Avalonia.Controls.TextBlock() {
                                // Row 3 is the source line, dimmed most at 0.45 because it only
                                // shows the device id.
                                [Grid.RowProperty] = 3,
                                Opacity = 0.45,
                                [!global::Avalonia.Controls.TextBlock.TextProperty] = new global::Avalonia.Data.Binding("DeviceSourceSummary"),
                            }
                        );
                    }
                    return card;
            }
        }
    }
}
