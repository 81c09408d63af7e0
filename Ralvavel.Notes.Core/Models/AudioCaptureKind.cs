/*
 * Chooses whether audio capture takes the microphone or system audio.
 */
namespace Ralvavel.Notes.Core.Models;

public enum AudioCaptureKind
{
    Microphone = 0,
    SystemAudio = 1
}
