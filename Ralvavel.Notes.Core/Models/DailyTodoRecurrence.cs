/*
 * Lists how often a daily to-do item repeats, from one time only to yearly.
 */
namespace Ralvavel.Notes.Core.Models;

public enum DailyTodoRecurrence
{
    OneTime = 0,
    Daily = 1,
    Weekly = 2,
    Monthly = 3,
    Yearly = 4
}
