namespace Ralvavel.Notes.Core.Services;

public sealed class TextRegexPreset
{
    public string Name { get; init; } = string.Empty;
    public string Pattern { get; init; } = string.Empty;

    /// <summary>
    /// Written without a trailing period; the view appends its own sentence after it.
    /// </summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// A combo box without an item template shows this.
    /// </summary>
    public override string ToString() => Name;
}
