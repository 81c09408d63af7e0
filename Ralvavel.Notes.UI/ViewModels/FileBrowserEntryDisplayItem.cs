/*
 * Init-only row for a browser listing: a directory flag, name, full path and preformatted type,
 * modified and size texts, with each string defaulting to empty.
 */
namespace Ralvavel.Notes.UI.ViewModels;

public sealed class FileBrowserEntryDisplayItem
{
    public bool IsDirectory { get; init; }

    public string Name { get; init; } = string.Empty;

    public string FullPath { get; init; } = string.Empty;

    public string TypeText { get; init; } = string.Empty;

    public string ModifiedText { get; init; } = string.Empty;

    public string SizeText { get; init; } = string.Empty;
}
