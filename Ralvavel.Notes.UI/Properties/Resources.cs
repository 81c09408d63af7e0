namespace Ralvavel.Notes.Properties;

/// <summary>
/// The notes editor's captions.
/// </summary>
public static class Resources
{
    public const string EncryptedNoteText = "Keep this note encrypted";
    public const string NoteMutableTurnedOff = "This note is read-only; its settings cannot be changed.";
    public const string NoteMutableTurnedOn = "Stored encrypted on this device when ticked.";
}
