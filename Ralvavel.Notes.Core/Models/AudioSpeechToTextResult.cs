/*
 * Init-only recognition outcome: a success flag, a message, the recognized text and the engine
 * name, each string defaulting to empty.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class AudioSpeechToTextResult
{
    public bool IsSuccess { get; init; }

    public string Message { get; init; } = string.Empty;

    public string RecognizedText { get; init; } = string.Empty;

    public string EngineName { get; init; } = string.Empty;
}
