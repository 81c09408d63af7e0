/*
 * Marks MainActivity as the app's launcher activity and holds its log tag.
 */
using Android.App;

namespace Ralvavel.Notes.Android;

[Activity(Label = "Ralvavel Notes", MainLauncher = true)]
public partial class MainActivity
{
    private const string LogTag = "RalvavelNotes";
}
