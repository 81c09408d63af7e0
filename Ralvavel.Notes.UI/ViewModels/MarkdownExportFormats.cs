/*
 * Lists the choices of the editor's export box, each pairing a label with the conversion format
 * that choosing it exports.
 */
using Ralvavel.Notes.Core.Conversion;

namespace Ralvavel.Notes.UI.ViewModels;

/// <summary>
/// Format is handed to TryExportMarkdownFormat when this entry is chosen in the export box.
/// </summary>
public sealed record MarkdownExportFormat(string Label, ConversionFormat Format);

/// <summary>
/// The choices of the editor's export box.
/// </summary>
public static class MarkdownExportFormats
{
    public static IReadOnlyList<MarkdownExportFormat> Formats { get; } =
    [
        new MarkdownExportFormat("Export HTML", ConversionFormat.Html),
        new MarkdownExportFormat("Export Markdown", ConversionFormat.Markdown),
        new MarkdownExportFormat("Export plain text", ConversionFormat.PlainText)
    ];
}
