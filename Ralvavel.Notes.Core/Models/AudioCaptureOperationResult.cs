/*
 * Init-only capture outcome: a success flag plus a message and output path, both defaulting to
 * empty.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class AudioCaptureOperationResult
{
    public bool IsSuccess { get; init; }

    public string Message { get; init; } = string.Empty;

    public string OutputPath { get; init; } = string.Empty;
}
