using CommunityToolkit.Mvvm.Input;

namespace Ralvavel.Notes.UI.ViewModels;

/// <summary>
/// One markdown file of the default folder; its command opens the file in a tab.
/// </summary>
public sealed class QuickListItemViewModel
{
    public QuickListItemViewModel(string label, Action open)
    {
        Label = label;
        OpenCommand = new RelayCommand(open);
    }

    public string Label { get; }

    public IRelayCommand OpenCommand { get; }
}
