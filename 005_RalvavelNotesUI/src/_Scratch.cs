// TEMPORARY placeholders while helpers write the real classes. Not to be committed.
namespace Ralvavel.Notes.UI.Services { public sealed class SoundSamplesService { public bool IsRunning => false; public Task<Ralvavel.Notes.Core.Models.AudioCaptureOperationResult> StartAsync(string name) => null!; public Task<Ralvavel.Notes.Core.Models.AudioCaptureOperationResult> StopAsync() => null!; } }
namespace Ralvavel.Notes.UI.Views { public partial class MainView { private Task RefreshMorseCodeListeningAsync() => Task.CompletedTask; } }
