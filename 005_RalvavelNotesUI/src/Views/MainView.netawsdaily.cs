using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Ralvavel.Notes.UI.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// A compiled command binding does not reach RefreshAwsProfilesAsync (it takes a parameter), so
    /// the Refresh button calls it here.
    /// </summary>
    private async void OnAwsRefreshProfiles(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        await ViewModel.RefreshAwsProfilesAsync();
    }
}
