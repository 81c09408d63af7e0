/*
 * Drives the daily and file tools panels through the UiTest helpers. The first test saves a
 * standup and a to-do and filters both lists by search text. It then completes and reopens the
 * to-do and flips the visibility boxes through ToggleAsync. Finally it starts a second view model
 * on the same data folder to prove that the items and the hidden-uncompleted setting were
 * persisted. The second test watches a file for change and delete events, then walks the file
 * browser by pointer press, Back, Up and Go, ending with a folder that does not exist.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Xunit;

namespace RalvavelNotes.Tests.UI;

public class DailyFileToolsTests : UiTest
{
    [AvaloniaFact]
    public async Task StandupsAndTodosAreSavedSearchedCompletedHiddenAndReloaded()
    {
        // The same data root is passed to the second StartAsync, and that reuse is what makes the
        // reload checks meaningful.
        var dataRoot = TempDir("daily");
        var (vm, view) = await StartAsync("daily", dataRoot);
        Press(view, "", "Daily");
        (vm.StandupDateText, vm.StandupYesterdayText, vm.StandupTodayText) = ("2026-03-28", "wrote the parser", "ship the zebra feature");
        Press(view, "Daily tools", "Save standup");
        await Until(() => vm.DailyToolsStatus == "Saved standup for 2026-03-28.");
        (vm.TodoTitle, vm.TodoDetails) = ("feed the zebra", "twice");
        Press(view, "Daily tools", "Save to-do");
        await Until(() => vm.DailyToolsStatus == "Saved to-do item 'feed the zebra'.");
        // The standups list must show the saved date as text in the view, not only in the view
        // model.
        Assert.Contains("2026-03-28", Texts(view, "StandupsList"));

        // "zebra" appears in the standup's today text and in the to-do title, so each filtered
        // list keeps exactly one entry.
        vm.StandupSearchText = "zebra";
        vm.TodoSearchText = "zebra";
        Assert.Single(vm.Standups);
        Assert.Single(vm.DailyTodoItems);
        // A term that matches nothing empties the standups. The search is cleared right after so
        // that later checks see the whole list.
        vm.StandupSearchText = "giraffe";
        Assert.Empty(vm.Standups);
        vm.StandupSearchText = "";

        // No to-do is selected explicitly before Complete. The expected status relies on the saved
        // item already being the selection.
        Press(view, "Daily tools", "Complete");
        await Until(() => vm.DailyToolsStatus == "Marked the selected to-do item complete.");
        Assert.True(vm.DailyTodoItems[0].IsCompleted);
        // Hiding completed items removes the only item, which is now completed.
        await ToggleAsync(vm, view, "Show completed", false);
        Assert.Empty(vm.DailyTodoItems);
        await ToggleAsync(vm, view, "Show completed", true);
        // After the list is shown again, the item is selected explicitly before Reopen.
        vm.SelectedDailyTodoItem = vm.DailyTodoItems.Single();
        Press(view, "Daily tools", "Reopen");
        await Until(() => vm.DailyToolsStatus == "Reopened the selected to-do item.");
        Assert.False(vm.DailyTodoItems[0].IsCompleted);
        // The reopened item counts as uncompleted, so hiding uncompleted items empties the list,
        // and that setting is saved.
        await ToggleAsync(vm, view, "Show uncompleted", false);
        Assert.Empty(vm.DailyTodoItems);

        var (reloaded, reloadedView) = await StartAsync("daily", dataRoot);
        // The panel is opened through the view model, and the saved hide-uncompleted setting must
        // already be in force, so the list starts empty.
        reloaded.OpenDailyToolsWindow();
        Assert.False(reloaded.ShowUncompletedTodoItems);
        Assert.Empty(reloaded.DailyTodoItems);
        await ToggleAsync(reloaded, reloadedView, "Show uncompleted", true);
        Assert.Equal("feed the zebra", Assert.Single(reloaded.DailyTodoItems).Title);
        Assert.False(reloaded.DailyTodoItems[0].IsCompleted);
        Assert.Equal("ship the zebra feature", Assert.Single(reloaded.Standups).TodayText);
        Finish();
    }

    /// <summary>Clicks a to-do visibility box as a user does: the box flips, then Click is raised.</summary>
    private static async Task ToggleAsync(Ralvavel.Notes.UI.ViewModels.MainViewModel vm, Ralvavel.Notes.UI.Views.MainView view, string content, bool value)
    {
        // The first check box anywhere in the view whose content equals the label is used, so
        // labels must be unique across the panels.
        var box = view.GetVisualDescendants().OfType<CheckBox>().First(b => b.Content as string == content);
        // The status is cleared first so that an earlier visibility message cannot satisfy the
        // wait below.
        vm.DailyToolsStatus = "";
        box.IsChecked = value;
        box.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await Until(() => vm.DailyToolsStatus.StartsWith("Saved the to-do visibility"));
        // Raising Click does not flip the box again, so this confirms that the handler kept the
        // value the test set.
        Assert.Equal(value, box.IsChecked);
    }

    [AvaloniaFact]
    public async Task FileMonitorLogsChangesAndBrowserNavigates()
    {
        var folder = TempDir("files");
        // The subfolder is empty, so after navigating into it the browser must list nothing.
        var inner = Directory.CreateDirectory(Path.Combine(folder, "inner")).FullName;
        var file = Path.Combine(folder, "watched.txt");
        File.WriteAllText(file, "one");
        var (vm, view) = await StartAsync("files");
        Press(view, "", "File tools");

        vm.FileMonitorPath = file;
        Press(view, "File tools", "Start");
        // The monitor's status is the failure message, so a start that fails shows its reason.
        Assert.True(vm.IsFileMonitorActive, vm.FileMonitorStatus);
        // Appending should produce a Changed entry and deleting a Deleted entry. Each wait polls
        // the log until that entry appears.
        File.AppendAllText(file, " two");
        await Until(() => vm.FileMonitorLogEntries.Any(entry => entry.EventType == "Changed"));
        File.Delete(file);
        await Until(() => vm.FileMonitorLogEntries.Any(entry => entry.EventType == "Deleted"));
        Assert.Contains("Deleted", Texts(view, "FileMonitorLogList"));
        Press(view, "File tools", "Stop");

        // The visit is added to history so that Back can return to this folder.
        vm.NavigateFileBrowserTo(folder, addToHistory: true);
        // Layout runs first so the list rows exist as visual descendants before the search for
        // "inner".
        view.UpdateLayout();
        var row = view.FindControl<Control>("FileBrowserEntriesList")!.GetVisualDescendants().OfType<TextBlock>().First(block => block.Text == "inner");
        // A synthetic left-button press on the row's text is enough for the view to navigate into
        // the folder, without any release or click.
        row.RaiseEvent(new PointerPressedEventArgs(row, new Pointer(0, PointerType.Mouse, true), row, new Point(1, 1), 0,
            new PointerPointProperties(RawInputModifiers.LeftMouseButton, PointerUpdateKind.LeftButtonPressed), KeyModifiers.None));
        Assert.Equal(inner, vm.FileBrowserPath);
        Assert.Empty(vm.FileBrowserEntries);

        Press(view, "File tools", "Back");
        Assert.Equal(folder, vm.FileBrowserPath);
        // Up goes to the parent of the folder that Back returned to, not the parent of "inner".
        Press(view, "File tools", "Up");
        Assert.Equal(Path.GetDirectoryName(folder), vm.FileBrowserPath);

        vm.FileBrowserPath = Path.Combine(folder, "missing");
        Press(view, "File tools", "Go");
        // For a missing folder, the browser path keeps the typed value and the status names it in
        // quotes.
        Assert.Equal($"The folder '{Path.Combine(folder, "missing")}' does not exist.", vm.FileBrowserStatus);
        Finish();
    }
}
