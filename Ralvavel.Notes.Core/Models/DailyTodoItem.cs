/*
 * Mutable to-do item with a recurrence kind and UTC timestamps for creation, update, completion
 * and deletion, plus two read-only texts derived from them for display.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class DailyTodoItem
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Title { get; set; } = string.Empty;
    public string Details { get; set; } = string.Empty;
    public DailyTodoRecurrence Recurrence { get; set; } = DailyTodoRecurrence.OneTime;
    public DateTimeOffset CreatedUtc { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedUtc { get; set; } = DateTimeOffset.UtcNow;
    /// <summary>
    /// Completion time for repeating items; StatusText reads it only when Recurrence is not
    /// OneTime.
    /// </summary>
    public DateTimeOffset? LastCompletedUtc { get; set; }
    /// <summary>
    /// Setting this makes IsCompleted true; StatusText reads it only for OneTime items.
    /// </summary>
    public DateTimeOffset? CompletedUtc { get; set; }
    public DateTimeOffset? DeletedUtc { get; set; }
    public bool IsCompleted => CompletedUtc is not null;

    /// <summary>
    /// Any value not listed, OneTime included, shows as "One time".
    /// </summary>
    public string RecurrenceDisplay => Recurrence switch
    {
        DailyTodoRecurrence.Daily => "Daily",
        DailyTodoRecurrence.Weekly => "Weekly",
        DailyTodoRecurrence.Monthly => "Monthly",
        DailyTodoRecurrence.Yearly => "Yearly",
        _ => "One time"
    };

    /// <summary>
    /// Arms are tried in order: OneTime reads CompletedUtc, other recurrences read
    /// LastCompletedUtc, and times show in local time with the short "g" pattern.
    /// </summary>
    public string StatusText => Recurrence switch
    {
        DailyTodoRecurrence.OneTime when CompletedUtc is not null => $"Completed {CompletedUtc.Value.LocalDateTime:g}",
        DailyTodoRecurrence.OneTime => "Open",
        _ when LastCompletedUtc is not null => $"Last done {LastCompletedUtc.Value.LocalDateTime:g}",
        _ => "Not completed yet"
    };
}
