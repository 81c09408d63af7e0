/*
 * Window whose constructor loads its paired XAML markup at runtime.
 */
using Avalonia.Controls;

namespace Ralvavel.Notes.UI.Views;

public class MainWindow : Window
{
    public MainWindow()
    {
        this.InitializeComponent(true);
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public void InitializeComponent(global::System.Boolean loadXaml = true)
    {
        if (loadXaml)
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
    }
}
