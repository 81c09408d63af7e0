namespace Ralvavel.Notes.Core.Services;

public sealed class TextFormatDetectionResult
{
    public TextFormatKind Kind { get; init; }

    /// <summary>
    /// Short human-readable label, e.g. "JSON object" or "CSV (3 columns, 10 rows)".
    /// </summary>
    public string Description { get; init; } = string.Empty;
}
