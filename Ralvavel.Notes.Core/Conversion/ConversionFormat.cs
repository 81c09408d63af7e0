/*
 * Export formats that ExportDirectToDefaultFolder writes as .html, .md and .txt files.
 */
namespace Ralvavel.Notes.Core.Conversion;

public enum ConversionFormat
{
    Html,
    Markdown,
    PlainText
}
