using System.Text.Json.Serialization;

namespace Ralvavel.Notes.Core;

/// <summary>
/// A tagged note kept by NotesStorage. FileName is the note's storage file name and is not written
/// into the file itself.
/// </summary>
public sealed class Note
{
    public string Title { get; set; } = string.Empty;
    public List<string>? Tags { get; set; } = [];
    public string Body { get; set; } = string.Empty;
    public bool KeepEncrypted { get; set; }
    public byte[]? ImageData { get; set; }
    public bool UserMutable { get; set; } = true;

    [JsonIgnore]
    public string FileName { get; set; } = string.Empty;
}
