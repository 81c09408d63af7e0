/*
 * Kinds of text content, from empty and plain to markup and delimited tables.
 */
using System.Text.Json;

namespace Ralvavel.Notes.Core.Services;

public enum TextFormatKind
{
    Empty,
    PlainText,
    Json,
    Xml,
    Html,
    Rss,
    Soap,
    Csv,
    Tsv,
    Psv
}
