/*
 * Init-only decode outcome: a success flag, a message, the decoded text and the Morse pattern,
 * each string defaulting to empty.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class AudioMorseDecodeResult
{
    public bool IsSuccess { get; init; }

    public string Message { get; init; } = string.Empty;

    public string DecodedText { get; init; } = string.Empty;

    public string MorsePattern { get; init; } = string.Empty;
}
