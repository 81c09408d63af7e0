namespace Ralvavel.Notes.Android
{
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "17.14.11")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant
    {
    }
}
