/*
 * A standup entry with a date and three free-text sections, plus a one-line summary taken from the
 * first section that has content.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class StandupEntry
{
    public Guid Id { get; set; } = Guid.NewGuid();
    /// <summary>
    /// Defaults to midnight of the current local date.
    /// </summary>
    public DateTimeOffset StandupDate { get; set; } = DateTimeOffset.Now.Date;
    public string YesterdayText { get; set; } = string.Empty;
    public string TodayText { get; set; } = string.Empty;
    public string BlockersText { get; set; } = string.Empty;
    public DateTimeOffset CreatedUtc { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedUtc { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? DeletedUtc { get; set; }

    /// <summary>
    /// Checks TodayText, then YesterdayText, then BlockersText; the first that is not null or
    /// whitespace is trimmed and each CR and LF becomes a space, so "a\r\nb" turns into "a  b" with
    /// two spaces.
    /// </summary>
    public string SummaryText
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(TodayText))
            {
                return TodayText.Trim().Replace("\r", " ").Replace("\n", " ");
            }

            if (!string.IsNullOrWhiteSpace(YesterdayText))
            {
                return YesterdayText.Trim().Replace("\r", " ").Replace("\n", " ");
            }

            if (!string.IsNullOrWhiteSpace(BlockersText))
            {
                return BlockersText.Trim().Replace("\r", " ").Replace("\n", " ");
            }

            return "No standup details saved yet.";
        }
    }
}
