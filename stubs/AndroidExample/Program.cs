// Stands in for Android: the OS creates the application, then creates and resumes the launcher activity.
using Android.Runtime;
using Avalonia.Android;
using Avalonia.Threading;
using Ralvavel.Notes.Android;

_ = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
var window = ActivityHost.Launch(new MainActivity());

var closed = new CancellationTokenSource();
window.Closed += (_, _) => closed.Cancel();
Dispatcher.UIThread.MainLoop(closed.Token);
