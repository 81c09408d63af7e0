using Avalonia.Controls;

namespace Ralvavel.Notes.UI.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        // Loads the compiled MainView.axaml layout; bindings resolve against NotesViewModel.
        InitializeComponent();
    }
}
