using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Markdig.Syntax;
using Ralvavel.Notes.Core.Conversion;
using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.UI.ViewModels;

namespace Ralvavel.Notes.UI.Views;

/// <summary>
/// Handlers of the layout that no other part holds, and the card templates set on its lists.
/// </summary>
public partial class MainView : UserControl
{
    private MainViewModel? _observedViewModel;
    private readonly DispatcherTimer _nearbyDevicesTimer = new() { Interval = TimeSpan.FromSeconds(2) };

    private void SetCardTemplates()
    {
        SelectedNoteCard.ContentTemplate = new FuncDataTemplate<object>((_, _) => (Control)CardTemplates.BuildSelectedNoteCard(null!));
        NotesList.ItemTemplate = new FuncDataTemplate<Note>((_, _) => BuildNoteCard());
        SharedFilesList.ItemTemplate = new FuncDataTemplate<SharedFileItem>((_, _) => BuildSharedFileCard());
        SyncedDevicesList.ItemTemplate = new FuncDataTemplate<SyncedDeviceDisplayItem>((_, _) => (Control)CardTemplates.BuildSyncedDeviceCard(null!));
        WifiAccessPointsList.ItemTemplate = new FuncDataTemplate<WifiAccessPointDisplayItem>((_, _) => BuildWifiAccessPointCard());
        FoxHuntTargetsList.ItemTemplate = new FuncDataTemplate<FoxHuntTargetDisplayItem>((_, _) => (Control)CardTemplates.BuildFoxHuntTargetCard(null!));
        FoxHuntReadingsList.ItemTemplate = new FuncDataTemplate<FoxHuntReadingDisplayItem>((_, _) => (Control)CardTemplates.BuildFoxHuntReadingCard(null!));
        NetworkChatMessagesList.ItemTemplate = new FuncDataTemplate<NetworkChatMessageDisplayItem>((_, _) => BuildNetworkChatMessageCard());
        PortScanFindingsList.ItemTemplate = new FuncDataTemplate<PortScanFindingDisplayItem>((_, _) => (Control)CardTemplates.BuildPortScanFindingCard(null!));
        AwsSecretProfileSelectionsList.ItemTemplate = AwsProfileOptionTemplate;
        AwsSecretRegionSelectionsList.ItemTemplate = AwsRegionOptionTemplate;
        AwsSecretEntriesList.ItemTemplate = new FuncDataTemplate<AwsSecretSummary>((_, _) => BuildAwsSecretCard());
        StandupsList.ItemTemplate = new FuncDataTemplate<StandupEntry>((_, _) => BuildStandupCard());
        FileMonitorLogList.ItemTemplate = new FuncDataTemplate<FileMonitorLogEntryDisplayItem>((_, _) => (Control)CardTemplates.BuildFileMonitorLogCard(null!));
        FileBrowserEntriesList.ItemTemplate = new FuncDataTemplate<FileBrowserEntryDisplayItem>((_, _) => (Control)CardTemplates.BuildFileBrowserEntryRow(null!));
        DataContextChanged += OnMainViewDataContextChanged;
        _nearbyDevicesTimer.Tick += (_, _) => ViewModel?.RefreshNearbyDevices();
        // The editor lives in the tab template, so its text changes are caught as they bubble up.
        AddHandler(TextBox.TextChangedEvent, (sender, e) =>
        {
            if (e.Source is TextBox { Name: "MarkdownEditor" })
            {
                OnEditorTextChanged(sender, e);
            }
        });
    }

    private void OnMainViewDataContextChanged(object? sender, EventArgs e)
    {
        if (_observedViewModel is not null)
        {
            _observedViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        _observedViewModel = ViewModel;
        if (_observedViewModel is not null)
        {
            _observedViewModel.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(MainViewModel.PreviewHtml) or nameof(MainViewModel.UseCustomCss))
        {
            RenderPreview();
        }
        else if (e.PropertyName == nameof(MainViewModel.IsNearbyDevicesWindowOpen))
        {
            // The nearby devices are polled only while their panel is open.
            _nearbyDevicesTimer.IsEnabled = ViewModel?.IsNearbyDevicesWindowOpen == true;
        }
    }

    /// <summary>
    /// Draws the active tab's markdown block by block: headings large and bold, list items with
    /// bullets, code in a monospace face; with Custom CSS on, the file's rules restyle them.
    /// </summary>
    private void RenderPreview()
    {
        HtmlView.Children.Clear();
        var css = ReadPreviewCss();
        ((ScrollViewer)HtmlView.Parent!).Background = css.TryGetValue("body", out var body) && body.TryGetValue("background-color", out var background) && Color.TryParse(background, out var color)
            ? new SolidColorBrush(color)
            : Brushes.White;
        var markdown = ViewModel?.ActiveTab?.Content;
        if (ViewModel?.RendererIsHtml != true || string.IsNullOrEmpty(markdown))
        {
            return;
        }

        foreach (var block in Markdig.Markdown.Parse(markdown))
        {
            var source = markdown.Substring(block.Span.Start, block.Span.Length);
            var text = block is CodeBlock ? source.Trim('`', '\r', '\n', ' ') : Markdig.Markdown.ToPlainText(source).Trim();
            if (block is ListBlock)
            {
                text = string.Join(Environment.NewLine, text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => "• " + line.Trim()));
            }

            var textBlock = new SelectableTextBlock
            {
                Text = text,
                TextWrapping = TextWrapping.Wrap,
                FontSize = block is HeadingBlock heading ? Math.Max(16, 30 - (heading.Level * 3)) : 14,
                FontWeight = block is HeadingBlock ? FontWeight.Bold : FontWeight.Normal,
                FontFamily = block is CodeBlock ? new FontFamily("monospace") : FontFamily.Default
            };
            string[] selectors = block switch
            {
                HeadingBlock headingBlock => ["body", $"h{headingBlock.Level}"],
                ListBlock => ["body", "li"],
                CodeBlock => ["body", "pre", "code"],
                _ => ["body", "p"]
            };
            foreach (var declaration in selectors.Where(css.ContainsKey).SelectMany(selector => css[selector]))
            {
                ApplyPreviewCss(textBlock, declaration.Key, declaration.Value);
            }

            HtmlView.Children.Add(textBlock);
        }
    }

    /// <summary>
    /// The declarations of the custom CSS file by selector while Custom CSS is on; a later rule
    /// for the same selector and property wins.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> ReadPreviewCss()
    {
        var rules = new Dictionary<string, Dictionary<string, string>>();
        if (ViewModel?.UseCustomCss != true || !File.Exists(ViewModel.CssFile))
        {
            return rules;
        }

        var css = Regex.Replace(File.ReadAllText(ViewModel.CssFile), @"/\*.*?\*/", string.Empty, RegexOptions.Singleline);
        foreach (Match rule in Regex.Matches(css, @"([^{}]+)\{([^{}]*)\}"))
        {
            foreach (var selector in rule.Groups[1].Value.Split(',').Select(selector => selector.Trim().ToLowerInvariant()))
            {
                var declarations = rules.TryGetValue(selector, out var existing) ? existing : rules[selector] = [];
                foreach (var parts in rule.Groups[2].Value.Split(';').Select(declaration => declaration.Split(':', 2)).Where(parts => parts.Length == 2))
                {
                    declarations[parts[0].Trim().ToLowerInvariant()] = parts[1].Trim();
                }
            }
        }

        return rules;
    }

    /// <summary>
    /// Applies color, background-color, font-size in px, font-family and font-weight; anything
    /// else, or a value the text block refuses (a size that is not a finite number above 0, a blank
    /// family, a weight not above 0), is ignored.
    /// </summary>
    private static void ApplyPreviewCss(SelectableTextBlock textBlock, string property, string value)
    {
        switch (property)
        {
            case "color" when Color.TryParse(value, out var color):
                textBlock.Foreground = new SolidColorBrush(color);
                break;
            case "background-color" when Color.TryParse(value, out var background):
                textBlock.Background = new SolidColorBrush(background);
                break;
            case "font-size" when value.EndsWith("px", StringComparison.OrdinalIgnoreCase) && double.TryParse(value[..^2], NumberStyles.Float, CultureInfo.InvariantCulture, out var size) && double.IsFinite(size) && size > 0:
                textBlock.FontSize = size;
                break;
            case "font-family" when value.Replace("\"", string.Empty).Replace("'", string.Empty) is var family && !string.IsNullOrWhiteSpace(family):
                textBlock.FontFamily = new FontFamily(family);
                break;
            case "font-weight" when Enum.TryParse<FontWeight>(value, true, out var weight) && weight > 0:
                textBlock.FontWeight = weight;
                break;
        }
    }

    private void OnExportFormatSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (ExportFormatComboBox.SelectedItem is MarkdownExportFormat format)
        {
            TryExportMarkdownFormat(format.Format);
            // Back to the "Export..." placeholder, so choosing the same format again exports again.
            ExportFormatComboBox.SelectedItem = null;
        }
    }

    private void OnOpenExportFolder(object? sender, RoutedEventArgs e)
    {
        OpenDefaultExportFolder(MarkdownConversionService.DefaultExportFolder);
    }

    /// <summary>
    /// Moves the line between the editor and the tool panels, keeping 120 pixels for each.
    /// </summary>
    private void OnEditorNotesResizeDragDelta(object? sender, VectorEventArgs e)
    {
        var available = ((Control)ToolPanelsHost.Parent!).Bounds.Height;
        ToolPanelsHost.Height = Math.Clamp(ToolPanelsHost.Height - e.Vector.Y, 120, Math.Max(120, available - 120));
    }

    /// <summary>
    /// Moves the line before the right panel, keeping it between 220 and 640 pixels wide.
    /// </summary>
    private void OnRightResizeDragDelta(object? sender, VectorEventArgs e)
    {
        var column = MainLayoutGrid.ColumnDefinitions[4];
        column.Width = new GridLength(Math.Clamp(column.ActualWidth - e.Vector.X, 220, 640));
    }

    private void OnEditorNotesResizeDragStarted(object? sender, VectorEventArgs e) => SetResizing(sender, true);

    private void OnEditorNotesResizeDragCompleted(object? sender, VectorEventArgs e) => SetResizing(sender, false);

    private void OnRightResizeDragStarted(object? sender, VectorEventArgs e) => SetResizing(sender, true);

    private void OnRightResizeDragCompleted(object? sender, VectorEventArgs e) => SetResizing(sender, false);

    /// <summary>
    /// The thumb stays highlighted while it is dragged, even when the pointer leaves it.
    /// </summary>
    private static void SetResizing(object? sender, bool isResizing)
    {
        if (sender is Thumb thumb)
        {
            thumb.Opacity = isResizing ? 0.75 : 1;
        }
    }

    private void OnFileBrowserLocationSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (ViewModel?.SelectedFileBrowserLocation is { } location)
        {
            ViewModel.NavigateFileBrowserTo(location.FullPath, addToHistory: true);
        }
    }

    private void OnStartPeerChatWithSelectedMarker(object? sender, RoutedEventArgs e)
    {
        ViewModel?.HandleStartPeerChatRequested(ViewModel.SelectedDetectedMarker?.DeviceId);
    }

    /// <summary>
    /// Answers the request popup; the target falls back to the view model's own choice.
    /// </summary>
    private void OnStartPeerChatFromRequest(object? sender, RoutedEventArgs e)
    {
        ViewModel?.HandleStartPeerChatRequested();
    }

    /// <summary>
    /// A folder row opens the folder; a file row is offered to the file monitor.
    /// </summary>
    private void OnFileBrowserEntryPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (ViewModel is null || (sender as Control)?.DataContext is not FileBrowserEntryDisplayItem entry)
        {
            return;
        }

        ViewModel.SelectedFileBrowserEntry = entry;
        if (entry.IsDirectory)
        {
            ViewModel.NavigateFileBrowserTo(entry.FullPath, addToHistory: true);
        }
        else
        {
            ViewModel.SetFileMonitorPath(entry.FullPath);
        }

        e.Handled = true;
    }

    /// <summary>
    /// A compiled command binding does not reach RefreshAwsProfilesAsync (it takes a parameter), so
    /// the Refresh button calls it here.
    /// </summary>
    private async void OnAwsRefreshProfiles(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.RefreshAwsProfilesAsync();
    }
}
