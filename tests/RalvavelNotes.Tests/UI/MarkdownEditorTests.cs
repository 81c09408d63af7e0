/*
 * Exercises the markdown editor through a view model and a shown view, each in its own temporary
 * folder. OpenAsync returns the view model, the view and an empty docs folder. One test checks
 * that a new tab is only saved once a default folder is set. It then checks that the saved file
 * comes back through the quick list after its tab is closed. The other test checks the HTML
 * preview and that an HTML export embeds a custom stylesheet.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Ralvavel.Notes.Core.Conversion;
using Ralvavel.Notes.UI;
using Ralvavel.Notes.UI.ViewModels;
using Ralvavel.Notes.UI.Views;
using Xunit;

namespace RalvavelNotes.Tests.UI;

public class MarkdownEditorTests
{
    private static async Task<(MainViewModel ViewModel, MainView View, string Folder)> OpenAsync()
    {
        var root = Path.Combine(Path.GetTempPath(), "ralvavel-md-" + Guid.NewGuid().ToString("N"));
        var viewModel = await App.CreateMainViewModelAsync(Path.Combine(root, "data"));
        var view = new MainView { DataContext = viewModel };
        new Window { Content = view }.Show();
        // The docs folder sits beside the data folder, so saved notes and the stylesheet stay
        // apart from application data.
        var folder = Directory.CreateDirectory(Path.Combine(root, "docs")).FullName;
        return (viewModel, view, folder);
    }

    [AvaloniaFact]
    public async Task NewTabIsSavedIntoTheDefaultFolderAndReopensFromTheQuickList()
    {
        var (viewModel, _, folder) = await OpenAsync();

        viewModel.CreateNewCommand.Execute(null);
        await viewModel.SaveCommand.ExecuteAsync(null);
        // Without a default folder, saving only reports a prompt and writes nothing.
        Assert.StartsWith("Choose a default folder", viewModel.Status);

        viewModel.DefaultFolder = folder;
        viewModel.ActiveTab!.Content = "# Shopping\n\n- milk";
        await viewModel.SaveCommand.ExecuteAsync(null);
        var saved = viewModel.ActiveTab.FilePath;
        // The file holds the content exactly, including the "\n" line breaks.
        Assert.Equal("# Shopping\n\n- milk", File.ReadAllText(saved));

        viewModel.CloseTabCommand.Execute(viewModel.ActiveTab);
        Assert.Empty(viewModel.Tabs);
        viewModel.CreateNewCommand.Execute(null);
        // After the only tab is closed, the next new tab is "Untitled 2", so numbering goes on
        // from the earlier tab instead of starting again.
        Assert.Equal("Untitled 2", viewModel.ActiveTab!.File);
        // The quick list has exactly one entry, the saved file, and opening it restores its path
        // and content.
        var item = Assert.Single(viewModel.QuickListItems);
        item.OpenCommand.Execute(null);
        Assert.Equal(saved, viewModel.ActiveTab?.FilePath);
        Assert.Equal("# Shopping\n\n- milk", viewModel.ActiveTab?.Content);
    }

    [AvaloniaFact]
    public async Task PreviewRendersTheHeadingAndExportCarriesTheCustomCss()
    {
        var (viewModel, view, folder) = await OpenAsync();
        viewModel.CreateNewCommand.Execute(null);
        viewModel.ActiveTab!.Content = "# Title";
        // A unique name keeps this export from colliding in the shared default export folder. The
        // finally block deletes the file.
        viewModel.ActiveTab.File = "export-" + Guid.NewGuid().ToString("N");

        viewModel.RendererIsHtml = true;
        // The flag is set and then the toggle command runs. Afterwards the preview must hold an h1
        // element, and the HtmlView's first child must show the heading text.
        await viewModel.ToggleRendererCommand.ExecuteAsync(null);
        Assert.Contains("<h1", viewModel.PreviewHtml);
        var heading = Assert.IsType<SelectableTextBlock>(view.FindControl<StackPanel>("HtmlView")!.Children[0]);
        Assert.Equal("Title", heading.Text);

        var css = Path.Combine(folder, "style.css");
        File.WriteAllText(css, "h1 { color: teal; }");
        viewModel.CssFile = css;
        viewModel.UseCustomCss = true;
        // The stylesheet must appear verbatim in the exported HTML file, which is named after the
        // tab.
        Assert.True(view.TryExportMarkdownFormat(ConversionFormat.Html));
        var exported = Path.Combine(MarkdownConversionService.DefaultExportFolder, viewModel.ActiveTab.File + ".html");
        try
        {
            Assert.Contains("h1 { color: teal; }", File.ReadAllText(exported));
        }
        finally
        {
            File.Delete(exported);
        }
    }
}
