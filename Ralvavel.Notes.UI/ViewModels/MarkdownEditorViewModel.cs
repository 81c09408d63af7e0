namespace Ralvavel.Notes.UI.ViewModels;

/// <summary>
/// One editor tab: File is the tab caption, FilePath stays empty until the tab is saved.
/// </summary>
public sealed class MarkdownEditorViewModel : ObservableObject
{
    private string _file = "Untitled";
    private string _filePath = string.Empty;
    private string _content = string.Empty;

    public string File
    {
        get => _file;
        set => SetProperty(ref _file, value);
    }

    public string FilePath
    {
        get => _filePath;
        set => SetProperty(ref _filePath, value);
    }

    public string Content
    {
        get => _content;
        set => SetProperty(ref _content, value);
    }

    public bool IsMarkdown { get; init; } = true;
}
