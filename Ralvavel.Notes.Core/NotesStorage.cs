using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Ralvavel.Notes.Core;

/// <summary>
/// Keeps tagged notes as one JSON file each under dataRoot/tagged-notes. A note with KeepEncrypted
/// set is written as a marker, a random IV and the AES-CBC ciphertext of its JSON, using the
/// 256-bit key in dataRoot/tagged-notes.key.
/// </summary>
public sealed class NotesStorage
{
    private const string NoteExtension = ".json";
    private static readonly byte[] EncryptedMarker = "RNENC1\n"u8.ToArray();
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true
    };

    private readonly string _notesDirectoryPath;
    private readonly string _keyFilePath;
    private byte[]? _key;

    /// <summary>
    /// Without a data root the store lives under local application data in RalvavelNotes.
    /// </summary>
    public NotesStorage(string? dataRoot = null)
    {
        DataRoot = string.IsNullOrWhiteSpace(dataRoot) ? GetDefaultDataRoot() : dataRoot;
        _notesDirectoryPath = Path.Combine(DataRoot, "tagged-notes");
        _keyFilePath = Path.Combine(DataRoot, "tagged-notes.key");
    }

    public string DataRoot { get; }

    /// <summary>
    /// Creates the notes folder and, on first run, the key file.
    /// </summary>
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        Directory.CreateDirectory(_notesDirectoryPath);

        if (File.Exists(_keyFilePath))
        {
            _key = await File.ReadAllBytesAsync(_keyFilePath, cancellationToken);
            if (_key.Length != 32)
            {
                throw new InvalidOperationException($"The key file {_keyFilePath} is not a 256-bit key.");
            }

            return;
        }

        _key = RandomNumberGenerator.GetBytes(32);
        await File.WriteAllBytesAsync(_keyFilePath, _key, cancellationToken);
    }

    /// <summary>
    /// Loads every note in the folder; files that cannot be read or decrypted are left out.
    /// </summary>
    public async Task<IReadOnlyList<Note>> ListNotesAsync(CancellationToken cancellationToken = default)
    {
        var notes = new List<Note>();
        foreach (var path in Directory.EnumerateFiles(_notesDirectoryPath, "*" + NoteExtension))
        {
            var note = await LoadNoteAsync(Path.GetFileName(path), cancellationToken);
            if (note is not null)
            {
                notes.Add(note);
            }
        }

        return notes;
    }

    /// <summary>
    /// Returns null when the file is missing, is not a note, or cannot be decrypted.
    /// </summary>
    public async Task<Note?> LoadNoteAsync(string fileName, CancellationToken cancellationToken = default)
    {
        var path = GetNotePath(fileName);
        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            var bytes = await File.ReadAllBytesAsync(path, cancellationToken);
            var note = JsonSerializer.Deserialize<Note>(
                bytes.AsSpan().StartsWith(EncryptedMarker) ? Decrypt(bytes) : bytes,
                SerializerOptions);
            if (note is null)
            {
                return null;
            }

            note.FileName = Path.GetFileName(path);
            return note;
        }
        catch (Exception ex) when (ex is JsonException or CryptographicException)
        {
            return null;
        }
    }

    /// <summary>
    /// Writes the note to its FileName, or to a new file name made from the title (set on the note)
    /// when FileName is empty. Throws InvalidOperationException when the stored note has
    /// UserMutable turned off, so such a note stays as it was first saved.
    /// </summary>
    public async Task SaveNoteAsync(Note note, CancellationToken cancellationToken = default)
    {
        Directory.CreateDirectory(_notesDirectoryPath);

        if (string.IsNullOrWhiteSpace(note.FileName))
        {
            note.FileName = CreateFileName(note.Title);
        }
        else if (await LoadNoteAsync(note.FileName, cancellationToken) is { UserMutable: false })
        {
            throw new InvalidOperationException($"The note \"{note.Title}\" is read-only.");
        }

        var json = JsonSerializer.SerializeToUtf8Bytes(note, SerializerOptions);
        var bytes = note.KeepEncrypted ? Encrypt(json) : json;
        await File.WriteAllBytesAsync(GetNotePath(note.FileName), bytes, cancellationToken);
    }

    private byte[] Encrypt(byte[] plain)
    {
        using var aes = Aes.Create();
        aes.Key = RequireKey();
        var iv = RandomNumberGenerator.GetBytes(16);
        var cipher = aes.EncryptCbc(plain, iv);
        return [.. EncryptedMarker, .. iv, .. cipher];
    }

    private byte[] Decrypt(byte[] stored)
    {
        var iv = stored.AsSpan(EncryptedMarker.Length, 16);
        var cipher = stored.AsSpan(EncryptedMarker.Length + 16);
        using var aes = Aes.Create();
        aes.Key = RequireKey();
        return aes.DecryptCbc(cipher, iv);
    }

    private byte[] RequireKey() =>
        _key ?? throw new InvalidOperationException("Call InitializeAsync before reading or saving notes.");

    /// <summary>
    /// Keeps letters, digits, '-' and '_' from the title and adds a number when the name is taken,
    /// so "Shopping list" becomes Shopping-list.json, then Shopping-list-2.json.
    /// </summary>
    private string CreateFileName(string title)
    {
        var stem = new StringBuilder();
        foreach (var c in title.Trim())
        {
            stem.Append(char.IsLetterOrDigit(c) || c is '-' or '_' ? c : '-');
        }

        var baseName = stem.Length == 0 ? "note" : stem.ToString();
        var fileName = baseName + NoteExtension;
        for (var i = 2; File.Exists(GetNotePath(fileName)); i++)
        {
            fileName = $"{baseName}-{i}{NoteExtension}";
        }

        return fileName;
    }

    private string GetNotePath(string fileName) => Path.Combine(_notesDirectoryPath, Path.GetFileName(fileName));

    /// <summary>
    /// The app's data root: RALVAVEL_NOTES_DATA_ROOT when set (tests and tries), else
    /// LocalApplicationData/RalvavelNotes.
    /// </summary>
    public static string GetDefaultDataRoot()
    {
        var overrideRoot = Environment.GetEnvironmentVariable("RALVAVEL_NOTES_DATA_ROOT");
        if (!string.IsNullOrWhiteSpace(overrideRoot))
        {
            return overrideRoot;
        }

        var baseFolder = Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolderOption.Create);
        if (string.IsNullOrWhiteSpace(baseFolder))
        {
            baseFolder = AppContext.BaseDirectory;
        }

        return Path.Combine(baseFolder, "RalvavelNotes");
    }
}
