/*
 * Wires the Markdown editor, the preview and the keyboard into the main view. The constructor adds
 * a tunnelling key handler, and attaching to the visual tree hooks preview scrolling and editor
 * text changes. An edit on a tab with a file path calls the view model's ToggleRendererAsync, and
 * a flag stops nested text changes from starting another call. Preview scrolling and resizing
 * recompute the preview's opacity. The file also exports the active tab's Markdown, opens an
 * export folder with the platform's opener, and builds the cards for shared files and standups.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Ralvavel.Notes.Core.Conversion;
using Ralvavel.Notes.UI.ViewModels;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using TextConversionFormat = Ralvavel.Notes.Core.Conversion.ConversionFormat;
using TextConversionOptions = Ralvavel.Notes.Core.Conversion.ConversionOptions;

namespace Ralvavel.Notes.UI.Views
{
    public partial class MainView : UserControl
    {
        /// <summary>
        /// True from before the yield in ReloadPreviewFromEditorAsync until ToggleRendererAsync
        /// finishes or throws; while set, OnEditorTextChanged returns early, so text changes raised
        /// during a reload start no second one.
        /// </summary>
        private bool _reloadingPreviewFromEditor;

        /// <summary>
        /// How far the preview dims at the bottom of a long document.
        /// </summary>
        private const double MaxPreviewDimming = 0.35;

        /// <summary>
        /// Maps straight to the scroll viewer's Opacity, so 1 shows the whole preview fully opaque
        /// and lower values fade all of it.
        /// </summary>
        private double PreviewLightLevel
        {
            get => PreviewViewer.Opacity;
            set => PreviewViewer.Opacity = value;
        }

        public MainView()
        {
            InitializeComponent();

            // Tunnel routing delivers keys to this view before its focused descendants, so setting
            // Handled in OnGlobalKeyDown keeps a shortcut from also reaching the editor.
            AddHandler(KeyDownEvent, OnGlobalKeyDown, RoutingStrategies.Tunnel);
            // The preview and editor hooks are added on attachment, through OnViewAttached, not
            // here.
            AttachedToVisualTree += OnViewAttached;

            // The tagged-notes editor's Ctrl+E, Ctrl+S and Ctrl+N shortcuts.
            KeyDown += OnNotesEditorKeyDown;

            SetCardTemplates();
        }

        private void OnViewAttached(object? sender, VisualTreeAttachmentEventArgs e)
        {
            AttachPreviewScroll();
            AttachEditorSync();
        }

        private void AttachPreviewScroll()
        {
            // Without either named control no dimming is wired, and the preview keeps whatever
            // opacity it has.
            if (PreviewViewer is null || HtmlView is null)
                return;

            // Only OffsetProperty changes matter here; the size handlers below cover changes to
            // the content height or viewport, which move maxScroll.
            PreviewViewer.PropertyChanged += (_, args) =>
            {
                if (args.Property == ScrollViewer.OffsetProperty)
                    UpdatePreviewLevel();
            };

            HtmlView.SizeChanged += (_, _) => UpdatePreviewLevel();
            SizeChanged += (_, _) => UpdatePreviewLevel();
        }

        private void AttachEditorSync()
        {
            if (MarkdownEditor is null)
                return;

            MarkdownEditor.TextChanged += OnEditorTextChanged;
        }

        private void OnEditorTextChanged(object? sender, EventArgs e)
        {
            if (_reloadingPreviewFromEditor)
                return;

            if (DataContext is not MainViewModel vm)
                return;

            // A null ActiveTab gives a null path here too, so only tabs with a non-blank FilePath
            // trigger a reload.
            if (string.IsNullOrWhiteSpace(vm.ActiveTab?.FilePath))
                return;

            // The task is discarded so the handler returns at once; an exception from
            // ToggleRendererAsync stays in that task after the finally has cleared the flag.
            _ = ReloadPreviewFromEditorAsync(vm);
        }

        private async Task ReloadPreviewFromEditorAsync(MainViewModel vm)
        {
            _reloadingPreviewFromEditor = true;

            try
            {
                // Yielding lets the current TextChanged handler finish first, while the flag
                // already set above ignores further edits in the meantime.
                await Task.Yield();
                await vm.ToggleRendererAsync();
            }
            finally
            {
                // Clearing in finally matters: if ToggleRendererAsync throws, leaving the flag set
                // would stop every later edit from reloading the preview.
                _reloadingPreviewFromEditor = false;
            }
        }

        private void UpdatePreviewLevel()
        {
            if (PreviewViewer is null || HtmlView is null)
                return;

            // Scrollable distance is content height minus viewport height, floored at 0; content
            // 3000 tall in an 800 viewport gives 2200.
            var maxScroll = Math.Max(
                0,
                HtmlView.Bounds.Height - PreviewViewer.Viewport.Height);

            // Content that fits the viewport cannot scroll, so the preview stays fully opaque and
            // the division below never sees zero.
            if (maxScroll <= 0)
            {
                PreviewLightLevel = 1;
                return;
            }

            // Clamps the offset to 0..maxScroll so the level stays between 1 and 1 -
            // MaxPreviewDimming.
            var y = Math.Max(0, Math.Min(maxScroll, PreviewViewer.Offset.Y));
            // The light level falls in step with scroll progress. With maxScroll 1000 and y 250,
            // the level is 1 - 0.25 * MaxPreviewDimming. At the bottom it is 1 -
            // MaxPreviewDimming.
            PreviewLightLevel = 1 - ((y / maxScroll) * MaxPreviewDimming);
        }

        private void OnGlobalKeyDown(object? sender, KeyEventArgs e)
        {
            if (DataContext is not MainViewModel vm)
                return;

            // Key enum names are compared as text, so Key.H becomes "H".
            var key = e.Key.ToString();

            // Modifiers are matched exactly, so Ctrl+Alt+H fits neither branch and passes through
            // unhandled.
            if (e.KeyModifiers == KeyModifiers.Control)
            {
                if (key == "H")
                {
                    e.Handled = true;
                    _ = vm.ToggleRendererAsync();
                }
                else if (key == "J")
                {
                    e.Handled = true;
                }
            }
            else if (e.KeyModifiers == (KeyModifiers.Control | KeyModifiers.Shift))
            {
                if (key == "H")
                {
                    e.Handled = true;
                    _ = vm.UpdatePreviewCssAsync();
                }
                else if (key == "K")
                {
                    e.Handled = true;
                    _ = vm.InsertTodaysDateTimeAsync();
                }
            }
        }

        /// <summary>
        /// Returns false only when there is no MainViewModel; otherwise Status is set once
        /// ExportDirectToDefaultFolder returns, and an exception from it leaves Status unchanged.
        /// </summary>
        public bool TryExportMarkdownFormat(TextConversionFormat format)
        {
            if (DataContext is not MainViewModel vm)
                return false;

            // With no active tab the export gets empty Markdown and the base name "note".
            var md = vm.ActiveTab?.Content ?? "";
            var fileNameBase = vm.ActiveTab?.File ?? "note";

            // A CSS file path is passed only when UseCustomCss is on; CssStyles is always empty
            // here.
            MarkdownConversionService.ExportDirectToDefaultFolder(
                fileNameBase,
                md,
                format,
                new TextConversionOptions
                {
                    IncludeCssInHtml = vm.UseCustomCss,
                    CssFilePath = vm.UseCustomCss ? vm.CssFile : "",
                    CssStyles = ""
                });

            vm.Status = "Export complete";
            return true;
        }

        public void OpenDefaultExportFolder(string? folderPath)
        {
            // A blank or missing folder returns silently, with no status message.
            if (string.IsNullOrWhiteSpace(folderPath))
                return;

            if (!Directory.Exists(folderPath))
                return;

            // Posting runs the launch later on the UI thread; the empty catch drops any exception
            // from Process.Start, so a failed open shows no error.
            Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    // On Windows, shell execution of a folder path opens it in the default file
                    // manager; macOS uses "open" and Linux "xdg-open", and other systems do
                    // nothing.
                    if (OperatingSystem.IsWindows())
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = folderPath,
                            UseShellExecute = true
                        });
                        return;
                    }

                    if (OperatingSystem.IsMacOS())
                    {
                        // ArgumentList passes the path as one argument, so spaces in it need no
                        // quoting.
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = "open",
                            ArgumentList = { folderPath },
                            UseShellExecute = false
                        });
                        return;
                    }

                    if (OperatingSystem.IsLinux())
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = "xdg-open",
                            ArgumentList = { folderPath },
                            UseShellExecute = false
                        });
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// Binds to a shared file's FileName, SizeBytes and UpdatedUtc. For example, 12345
        /// shows as "12,345 bytes" under a culture that uses comma separators.
        /// </summary>
        private static Control BuildSharedFileCard()
        {
            // The bindings resolve against the card's DataContext, the shared file item the
            // template is applied to.
            var panel = new StackPanel { Spacing = 4 };

            var name = new TextBlock { FontWeight = FontWeight.SemiBold };
            name.Bind(TextBlock.TextProperty, new Binding("FileName"));
            panel.Children.Add(name);

            var size = new TextBlock { Opacity = 0.6 };
            size.Bind(TextBlock.TextProperty, new Binding("SizeBytes") { StringFormat = "{0:N0} bytes" });
            panel.Children.Add(size);

            var modified = new TextBlock { Opacity = 0.6 };
            // "g" gives the culture's short date and short time.
            modified.Bind(TextBlock.TextProperty, new Binding("UpdatedUtc") { StringFormat = "{0:g}" });
            panel.Children.Add(modified);

            return new Border
            {
                Padding = new Thickness(12),
                Margin = new Thickness(0, 0, 0, 10),
                CornerRadius = new CornerRadius(14),
                Background = Brush.Parse("#EEF2F6"),
                Child = panel
            };
        }

        /// <summary>
        /// Binds to a standup's StandupDate, SummaryText and UpdatedUtc. The preview text is cut to two wrapped lines.
        /// </summary>
        private static Control BuildStandupCard()
        {
            var panel = new StackPanel { Spacing = 4 };

            var date = new TextBlock { FontWeight = FontWeight.SemiBold };
            // The date has a fixed year-month-day pattern whatever the culture.
            date.Bind(TextBlock.TextProperty, new Binding("StandupDate") { StringFormat = "{0:yyyy-MM-dd}" });
            panel.Children.Add(date);

            // With MaxLines 2 and wrapping on, a long summary shows at most two lines.
            var preview = new TextBlock
            {
                Opacity = 0.7,
                MaxLines = 2,
                TextWrapping = TextWrapping.Wrap
            };
            preview.Bind(TextBlock.TextProperty, new Binding("SummaryText"));
            panel.Children.Add(preview);

            var updated = new TextBlock { Opacity = 0.5 };
            // The timestamp is prefixed with "Updated" and uses the culture's short date and time.
            updated.Bind(TextBlock.TextProperty, new Binding("UpdatedUtc") { StringFormat = "Updated {0:g}" });
            panel.Children.Add(updated);

            return new Border
            {
                Padding = new Thickness(10),
                Margin = new Thickness(0, 0, 0, 10),
                CornerRadius = new CornerRadius(14),
                Background = Brush.Parse("#EEF3F7"),
                Child = panel
            };
        }
    }
}
