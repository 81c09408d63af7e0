namespace Ralvavel.Notes.Core.Conversion;

/// <summary>
/// When IncludeCssInHtml is set, the HTML export embeds the CSS file's text followed by CssStyles.
/// </summary>
public sealed class ConversionOptions
{
    public bool IncludeCssInHtml { get; init; }
    public string CssFilePath { get; init; } = string.Empty;
    public string CssStyles { get; init; } = string.Empty;
}
