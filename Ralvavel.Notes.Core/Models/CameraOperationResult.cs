/*
 * Outcome of a camera operation: a success flag, message text and output path, empty by default.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class CameraOperationResult
{
    public bool IsSuccess { get; init; }
    public string Message { get; init; } = string.Empty;
    public string OutputPath { get; init; } = string.Empty;
}
