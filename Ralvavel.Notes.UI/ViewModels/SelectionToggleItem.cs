namespace Ralvavel.Notes.UI.ViewModels;

/// <summary>
/// One tickable entry in the AWS secret profile and region selectors. Value is the key the view
/// model matches on; only IsSelected changes after creation.
/// </summary>
public sealed class SelectionToggleItem : ObservableObject
{
    private bool _isSelected;

    public string Value { get; init; } = string.Empty;

    public string Label { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}
