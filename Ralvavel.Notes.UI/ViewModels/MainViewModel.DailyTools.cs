/*
 * Backs the daily tools window, which holds standup entries and to-do items with recurrence. Bound
 * properties hold the editor text, search text, selections and two visibility flags. Each command
 * sends its change to the workspace and then calls RefreshDailyToolsFromWorkspace, which rebuilds
 * the Standups and DailyTodoItems collections and restores a selection by Id. Changing a selection
 * fills its editor through the property setter, and a null selection resets the editor. Commands
 * write their outcome to DailyToolsStatus and copy it to the main Status.
 */
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.UI.ViewModels;

public sealed partial class MainViewModel
{
    public bool IsDailyToolsWindowOpen
    {
        get => _isDailyToolsWindowOpen;
        set => SetProperty(ref _isDailyToolsWindowOpen, value);
    }

    public string DailyToolsStatus
    {
        get => _dailyToolsStatus;
        set => SetProperty(ref _dailyToolsStatus, value);
    }

    /// <summary>
    /// The refresh writes the backing field directly and raises the change notice itself, so
    /// copying the flag back from the workspace does not run this setter again.
    /// </summary>
    public bool ShowCompletedTodoItems
    {
        get => _showCompletedTodoItems;
        set
        {
            if (!SetProperty(ref _showCompletedTodoItems, value))
            {
                return;
            }

            // The filters also apply at once, but they are written to the workspace only by
            // SaveDailyTodoVisibilityAsync. The in-memory state takes the value now, since the
            // refresh copies the flags from it.
            _workspace.State.ShowCompletedTodoItems = value;
            RefreshDailyToolsFromWorkspace();
        }
    }

    /// <summary>
    /// Works like ShowCompletedTodoItems. With both flags false, the to-do list is empty.
    /// </summary>
    public bool ShowUncompletedTodoItems
    {
        get => _showUncompletedTodoItems;
        set
        {
            if (!SetProperty(ref _showUncompletedTodoItems, value))
            {
                return;
            }

            _workspace.State.ShowUncompletedTodoItems = value;
            RefreshDailyToolsFromWorkspace();
        }
    }

    /// <summary>
    /// A different entry loads its date and text into the editor, and null resets the editor to
    /// today's date and blank text. Assigning the same object again does nothing.
    /// </summary>
    public StandupEntry? SelectedStandupEntry
    {
        get => _selectedStandupEntry;
        set
        {
            if (!SetProperty(ref _selectedStandupEntry, value))
            {
                return;
            }

            PopulateStandupEditor(value);
        }
    }

    /// <summary>
    /// A different item loads its title, details and recurrence into the editor, and null resets it
    /// to a blank OneTime item.
    /// </summary>
    public DailyTodoItem? SelectedDailyTodoItem
    {
        get => _selectedDailyTodoItem;
        set
        {
            if (!SetProperty(ref _selectedDailyTodoItem, value))
            {
                return;
            }

            PopulateDailyTodoEditor(value);
        }
    }

    public string StandupSearchText
    {
        get => _standupSearchText;
        set
        {
            if (!SetProperty(ref _standupSearchText, value))
            {
                return;
            }

            RefreshDailyToolsFromWorkspace();
        }
    }

    /// <summary>
    /// This is free text. TryParseStandupDate only parses it when the standup is saved.
    /// </summary>
    public string StandupDateText
    {
        get => _standupDateText;
        set => SetProperty(ref _standupDateText, value);
    }

    public string StandupYesterdayText
    {
        get => _standupYesterdayText;
        set => SetProperty(ref _standupYesterdayText, value);
    }

    public string StandupTodayText
    {
        get => _standupTodayText;
        set => SetProperty(ref _standupTodayText, value);
    }

    public string StandupBlockersText
    {
        get => _standupBlockersText;
        set => SetProperty(ref _standupBlockersText, value);
    }

    /// <summary>
    /// Filters to-do items by title, details, recurrence text and status text. Every changed value
    /// reruns the full refresh.
    /// </summary>
    public string TodoSearchText
    {
        get => _todoSearchText;
        set
        {
            if (!SetProperty(ref _todoSearchText, value))
            {
                return;
            }

            RefreshDailyToolsFromWorkspace();
        }
    }

    public string TodoTitle
    {
        get => _todoTitle;
        set => SetProperty(ref _todoTitle, value);
    }

    public string TodoDetails
    {
        get => _todoDetails;
        set => SetProperty(ref _todoDetails, value);
    }

    public DailyTodoRecurrence SelectedDailyTodoRecurrence
    {
        get => _selectedDailyTodoRecurrence;
        set => SetProperty(ref _selectedDailyTodoRecurrence, value);
    }

    /// <summary>
    /// Closes the other tool windows listed here so that only this one is open. It refreshes before
    /// setting the flag, so the lists are current when the window shows.
    /// </summary>
    public void OpenDailyToolsWindow()
    {
        IsSyncedDevicesWindowOpen = false;
        IsNetworkToolsWindowOpen = false;
        IsImageToolsWindowOpen = false;
        IsTextToolsWindowOpen = false;
        IsEncodingToolsWindowOpen = false;
        IsGeoToolsWindowOpen = false;
        IsAwsToolsWindowOpen = false;
        IsFileToolsWindowOpen = false;
        IsCameraToolsWindowOpen = false;
        IsAudioToolsWindowOpen = false;
        IsMathToolsWindowOpen = false;
        IsAnagramWindowOpen = false;
        IsScrabbleWindowOpen = false;
        IsQaToolsWindowOpen = false;

        RefreshDailyToolsFromWorkspace();
        IsDailyToolsWindowOpen = true;
    }

    public void CloseDailyToolsWindow()
    {
        IsDailyToolsWindowOpen = false;
    }

    /// <summary>
    /// Writes the current values of both flags to the workspace. Toggling a flag on its own does
    /// not store it.
    /// </summary>
    public async Task SaveDailyTodoVisibilityAsync()
    {
        await _workspace.SaveDailyTodoVisibilityAsync(ShowCompletedTodoItems, ShowUncompletedTodoItems);
        DailyToolsStatus = "Saved the to-do visibility filters for this device.";
        Status = DailyToolsStatus;
    }

    /// <summary>
    /// If the date text fails to parse, nothing is written and the error goes to both status
    /// properties. When no entry is selected, the workspace receives a null Id.
    /// </summary>
    public async Task SaveSelectedStandupAsync()
    {
        if (!TryParseStandupDate(out var standupDate, out var error))
        {
            DailyToolsStatus = error;
            Status = error;
            return;
        }

        var standup = await _workspace.SaveStandupAsync(
            SelectedStandupEntry?.Id,
            standupDate,
            StandupYesterdayText,
            StandupTodayText,
            StandupBlockersText);

        // The returned entry's Id is preferred, so a newly created standup becomes selected if it
        // passes the search filter. The to-do selection is kept.
        RefreshDailyToolsFromWorkspace(standup.Id, SelectedDailyTodoItem?.Id);
        DailyToolsStatus = $"Saved standup for {standup.StandupDate.LocalDateTime:yyyy-MM-dd}.";
        Status = DailyToolsStatus;
    }

    public async Task DeleteSelectedStandupAsync()
    {
        if (SelectedStandupEntry is null)
        {
            DailyToolsStatus = "Choose a standup entry before deleting it.";
            Status = DailyToolsStatus;
            return;
        }

        await _workspace.DeleteStandupAsync(SelectedStandupEntry.Id);
        // A null preferred Id falls back to the current selection's Id, so the refresh may still
        // look for the deleted entry. NewStandupDraft then clears the selection and the editor
        // either way.
        RefreshDailyToolsFromWorkspace(null, SelectedDailyTodoItem?.Id);
        NewStandupDraft();
        DailyToolsStatus = "Deleted the selected standup entry.";
        Status = DailyToolsStatus;
    }

    /// <summary>
    /// Setting the selection to null already resets the editor through the setter. The lines below
    /// set the same values again in case the selection was already null.
    /// </summary>
    public void NewStandupDraft()
    {
        SelectedStandupEntry = null;
        StandupDateText = DateTime.Now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        StandupYesterdayText = string.Empty;
        StandupTodayText = string.Empty;
        StandupBlockersText = string.Empty;
        DailyToolsStatus = "Started a new standup draft.";
        Status = DailyToolsStatus;
    }

    public async Task SaveSelectedDailyTodoAsync()
    {
        // Sends a null Id when nothing is selected. The returned item's Id is then preferred, so
        // the saved item is selected if the current filters still show it.
        var todo = await _workspace.SaveDailyTodoAsync(
            SelectedDailyTodoItem?.Id,
            TodoTitle,
            TodoDetails,
            SelectedDailyTodoRecurrence);

        RefreshDailyToolsFromWorkspace(SelectedStandupEntry?.Id, todo.Id);
        DailyToolsStatus = $"Saved to-do item '{todo.Title}'.";
        Status = DailyToolsStatus;
    }

    public async Task CompleteSelectedDailyTodoAsync()
    {
        if (SelectedDailyTodoItem is null)
        {
            DailyToolsStatus = "Choose a to-do item before marking it complete.";
            Status = DailyToolsStatus;
            return;
        }

        await _workspace.CompleteDailyTodoAsync(SelectedDailyTodoItem.Id);
        // With ShowCompletedTodoItems off, the completed item drops out of the list. The selection
        // then becomes null and the editor is cleared.
        RefreshDailyToolsFromWorkspace(SelectedStandupEntry?.Id, SelectedDailyTodoItem.Id);
        DailyToolsStatus = "Marked the selected to-do item complete.";
        Status = DailyToolsStatus;
    }

    public async Task ReopenSelectedDailyTodoAsync()
    {
        if (SelectedDailyTodoItem is null)
        {
            DailyToolsStatus = "Choose a to-do item before reopening it.";
            Status = DailyToolsStatus;
            return;
        }

        await _workspace.ReopenDailyTodoAsync(SelectedDailyTodoItem.Id);
        // With ShowUncompletedTodoItems off, the reopened item leaves the list in the same way and
        // the selection clears.
        RefreshDailyToolsFromWorkspace(SelectedStandupEntry?.Id, SelectedDailyTodoItem.Id);
        DailyToolsStatus = "Reopened the selected to-do item.";
        Status = DailyToolsStatus;
    }

    public async Task DeleteSelectedDailyTodoAsync()
    {
        if (SelectedDailyTodoItem is null)
        {
            DailyToolsStatus = "Choose a to-do item before deleting it.";
            Status = DailyToolsStatus;
            return;
        }

        await _workspace.DeleteDailyTodoAsync(SelectedDailyTodoItem.Id);
        // Null falls back to the deleted item's Id. NewDailyTodoDraft afterwards clears the
        // selection regardless.
        RefreshDailyToolsFromWorkspace(SelectedStandupEntry?.Id, null);
        NewDailyTodoDraft();
        DailyToolsStatus = "Deleted the selected to-do item.";
        Status = DailyToolsStatus;
    }

    public void NewDailyTodoDraft()
    {
        SelectedDailyTodoItem = null;
        TodoTitle = string.Empty;
        TodoDetails = string.Empty;
        SelectedDailyTodoRecurrence = DailyTodoRecurrence.OneTime;
        DailyToolsStatus = "Started a new to-do draft.";
        Status = DailyToolsStatus;
    }

    /// <summary>
    /// First it copies both visibility flags from workspace state into the backing fields. Next it
    /// filters to-dos by completion and applies both searches as case-insensitive substring
    /// matches. Last it refills the collections and selects again by Id, using the preferred Ids
    /// first.
    /// </summary>
    private void RefreshDailyToolsFromWorkspace(Guid? preferredStandupId = null, Guid? preferredTodoId = null)
    {
        if (_showCompletedTodoItems != _workspace.State.ShowCompletedTodoItems)
        {
            _showCompletedTodoItems = _workspace.State.ShowCompletedTodoItems;
            OnPropertyChanged(nameof(ShowCompletedTodoItems));
        }

        if (_showUncompletedTodoItems != _workspace.State.ShowUncompletedTodoItems)
        {
            _showUncompletedTodoItems = _workspace.State.ShowUncompletedTodoItems;
            OnPropertyChanged(nameof(ShowUncompletedTodoItems));
        }

        var standups = _workspace.GetActiveStandups();
        var dailyTodos = _workspace.GetActiveDailyTodoItems();

        // The two flags combine. Both true keeps everything, both false leaves nothing, and one
        // false keeps only the other kind.
        if (!ShowCompletedTodoItems)
        {
            dailyTodos = dailyTodos.Where(todo => !todo.IsCompleted).ToList();
        }

        if (!ShowUncompletedTodoItems)
        {
            dailyTodos = dailyTodos.Where(todo => todo.IsCompleted).ToList();
        }

        if (!string.IsNullOrWhiteSpace(StandupSearchText))
        {
            var standupSearch = StandupSearchText.Trim();
            // The date is matched as yyyy-MM-dd built from the stored offset's own date, while the
            // editor shows the LocalDateTime date. A search such as "-03-" matches entries whose
            // stored month is 03.
            standups = standups.Where(standup =>
                standup.StandupDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)
                    .Contains(standupSearch, StringComparison.OrdinalIgnoreCase) ||
                standup.YesterdayText.Contains(standupSearch, StringComparison.OrdinalIgnoreCase) ||
                standup.TodayText.Contains(standupSearch, StringComparison.OrdinalIgnoreCase) ||
                standup.BlockersText.Contains(standupSearch, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        if (!string.IsNullOrWhiteSpace(TodoSearchText))
        {
            var todoSearch = TodoSearchText.Trim();
            dailyTodos = dailyTodos.Where(todo =>
                todo.Title.Contains(todoSearch, StringComparison.OrdinalIgnoreCase) ||
                todo.Details.Contains(todoSearch, StringComparison.OrdinalIgnoreCase) ||
                todo.RecurrenceDisplay.Contains(todoSearch, StringComparison.OrdinalIgnoreCase) ||
                todo.StatusText.Contains(todoSearch, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        // An explicit preferred Id wins. Otherwise the current selection's Id is looked up again
        // in the new lists.
        var nextStandupId = preferredStandupId ?? SelectedStandupEntry?.Id;
        var nextTodoId = preferredTodoId ?? SelectedDailyTodoItem?.Id;

        Standups.Clear();
        foreach (var standup in standups)
        {
            Standups.Add(standup);
        }

        DailyTodoItems.Clear();
        foreach (var todo in dailyTodos)
        {
            DailyTodoItems.Add(todo);
        }

        // The setter fills the editor only when the matched object differs from the current one,
        // even if the Id is the same. When both are null and the list is empty, the editor is
        // reset directly. When both are null but entries remain, the editor keeps its draft text.
        var selectedStandup = standups.FirstOrDefault(standup => standup.Id == nextStandupId);
        if (!ReferenceEquals(SelectedStandupEntry, selectedStandup))
        {
            SelectedStandupEntry = selectedStandup;
        }
        else if (selectedStandup is null && Standups.Count == 0)
        {
            PopulateStandupEditor(null);
        }

        // To-do items follow the same selection rules as standups.
        var selectedTodo = dailyTodos.FirstOrDefault(todo => todo.Id == nextTodoId);
        if (!ReferenceEquals(SelectedDailyTodoItem, selectedTodo))
        {
            SelectedDailyTodoItem = selectedTodo;
        }
        else if (selectedTodo is null && DailyTodoItems.Count == 0)
        {
            PopulateDailyTodoEditor(null);
        }
    }

    private void PopulateStandupEditor(StandupEntry? standup)
    {
        if (standup is null)
        {
            StandupDateText = DateTime.Now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            StandupYesterdayText = string.Empty;
            StandupTodayText = string.Empty;
            StandupBlockersText = string.Empty;
            return;
        }

        // The local date is written as yyyy-MM-dd, the form TryParseStandupDate tries first.
        StandupDateText = standup.StandupDate.LocalDateTime.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        StandupYesterdayText = standup.YesterdayText;
        StandupTodayText = standup.TodayText;
        StandupBlockersText = standup.BlockersText;
    }

    private void PopulateDailyTodoEditor(DailyTodoItem? todo)
    {
        if (todo is null)
        {
            TodoTitle = string.Empty;
            TodoDetails = string.Empty;
            SelectedDailyTodoRecurrence = DailyTodoRecurrence.OneTime;
            return;
        }

        TodoTitle = todo.Title;
        TodoDetails = todo.Details;
        SelectedDailyTodoRecurrence = todo.Recurrence;
    }

    /// <summary>
    /// Tries the exact invariant yyyy-MM-dd form first, then any form the current culture accepts.
    /// Both parses assume local time when no offset is given. On failure, standupDate is default
    /// and error holds the message shown to the user.
    /// </summary>
    private bool TryParseStandupDate(out DateTimeOffset standupDate, out string error)
    {
        if (DateTimeOffset.TryParseExact(
                StandupDateText,
                "yyyy-MM-dd",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeLocal,
                out standupDate))
        {
            error = string.Empty;
            return true;
        }

        if (DateTimeOffset.TryParse(
                StandupDateText,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Globalization.DateTimeStyles.AssumeLocal,
                out standupDate))
        {
            error = string.Empty;
            return true;
        }

        standupDate = default;
        error = "Standup date must be something like 2026-03-28.";
        return false;
    }
}
