using Avalonia.Controls;

namespace Ralvavel.Notes.UI.Views;

public partial class MainView : UserControl
{
}
