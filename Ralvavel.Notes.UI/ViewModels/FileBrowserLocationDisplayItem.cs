/*
 * Init-only item pairing a label and full path with a category text, each defaulting to empty.
 */
namespace Ralvavel.Notes.UI.ViewModels;

public sealed class FileBrowserLocationDisplayItem
{
    public string Label { get; init; } = string.Empty;

    public string FullPath { get; init; } = string.Empty;

    public string CategoryText { get; init; } = string.Empty;
}
