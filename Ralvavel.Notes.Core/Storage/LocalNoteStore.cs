/*
 * Keeps a workspace under a data root as workspace.json plus one plain-text file per note in a
 * notes subfolder. LoadAsync reads the JSON, then replaces each note's title and content with what
 * its text file holds. SaveAsync writes or deletes the text files before it rewrites the JSON. A
 * note's text file holds the title, a blank line, then the content, and a matching pair of helpers
 * writes and parses that layout.
 */
using System.Text.Json;
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.Core.Storage;

public sealed class LocalNoteStore
{
    /// <summary>
    /// Load and save share these options so property names match in both directions: camelCase
    /// names, with indented output.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true
    };

    private readonly string _workspaceFilePath;
    private readonly string _notesDirectoryPath;

    public LocalNoteStore(string dataRoot)
    {
        DataRoot = dataRoot;
        _workspaceFilePath = Path.Combine(dataRoot, "workspace.json");
        _notesDirectoryPath = Path.Combine(dataRoot, "notes");
    }

    public string DataRoot { get; }

    public async Task<WorkspaceState> LoadAsync(CancellationToken cancellationToken = default)
    {
        // Both folders are created up front, so a fresh data root is set up on first load;
        // Directory.CreateDirectory does nothing if a folder already exists.
        Directory.CreateDirectory(DataRoot);
        Directory.CreateDirectory(_notesDirectoryPath);

        if (!File.Exists(_workspaceFilePath))
        {
            // With no workspace.json, a default state comes back and no note files are read.
            return new WorkspaceState();
        }

        await using var stream = File.OpenRead(_workspaceFilePath);
        // A JSON literal null deserializes to null, so it also falls back to a default state.
        var state = await JsonSerializer.DeserializeAsync<WorkspaceState>(stream, SerializerOptions, cancellationToken) ?? new WorkspaceState();
        // For each note whose file exists, the text file replaces whatever title and content the
        // JSON carried.
        await PopulateNoteContentsAsync(state, cancellationToken);
        return state;
    }

    public async Task SaveAsync(WorkspaceState state, CancellationToken cancellationToken = default)
    {
        Directory.CreateDirectory(DataRoot);
        Directory.CreateDirectory(_notesDirectoryPath);
        // Note files are written before workspace.json, so if a note write fails or is cancelled,
        // the JSON is left as it was.
        await SaveNoteFilesAsync(state.Notes, _notesDirectoryPath, cancellationToken);
        // File.Create truncates any existing workspace.json before the new JSON is written.
        await using var stream = File.Create(_workspaceFilePath);
        await JsonSerializer.SerializeAsync(stream, state, SerializerOptions, cancellationToken);
    }

    private async Task PopulateNoteContentsAsync(WorkspaceState state, CancellationToken cancellationToken)
    {
        foreach (var note in state.Notes)
        {
            // Notes with no storage file name keep the title and content from the JSON, as do
            // notes whose file is missing.
            if (string.IsNullOrWhiteSpace(note.StorageFileName))
            {
                continue;
            }

            var notePath = GetNotePath(note.StorageFileName);
            if (!File.Exists(notePath))
            {
                continue;
            }

            var serializedNote = await File.ReadAllTextAsync(notePath, cancellationToken);
            var (title, content) = DeserializeNoteFile(serializedNote);
            note.Title = title;
            note.Content = content;
        }
    }

    /// <summary>
    /// Writes each note's text file into the folder (the local sync folder's exports use it too).
    /// </summary>
    internal static async Task SaveNoteFilesAsync(List<Models.Note> notes, string notesDirectoryPath, CancellationToken cancellationToken)
    {
        // Every named note is collected here, deleted ones included, so the sweep below removes
        // only .txt files that no note names. Matching ignores case, so Note.txt and note.txt
        // count as one file.
        var expectedFileNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var note in notes)
        {
            if (string.IsNullOrWhiteSpace(note.StorageFileName))
            {
                continue;
            }

            expectedFileNames.Add(note.StorageFileName);
            var notePath = Path.Combine(notesDirectoryPath, note.StorageFileName);
            // A deleted note keeps no file on disk; its name was still recorded above, so the
            // sweep skips it.
            if (note.DeletedUtc.HasValue)
            {
                if (File.Exists(notePath))
                {
                    File.Delete(notePath);
                }

                continue;
            }

            var serializedNote = SerializeNoteFile(note.Title, note.Content);
            await File.WriteAllTextAsync(notePath, serializedNote, cancellationToken);
        }

        // Any .txt file in the folder that no note names is deleted, including files put there by
        // other means; files with other extensions are left alone.
        foreach (var filePath in Directory.EnumerateFiles(notesDirectoryPath, "*.txt"))
        {
            var fileName = Path.GetFileName(filePath);
            if (expectedFileNames.Contains(fileName))
            {
                continue;
            }

            File.Delete(filePath);
        }
    }

    private string GetNotePath(string storageFileName) => Path.Combine(_notesDirectoryPath, storageFileName);

    private static string SerializeNoteFile(string title, string content)
    {
        // A blank title is stored as Untitled note, and blank content stores only the title line.
        // For title " Groceries " and content "milk", the result is Groceries, two line breaks,
        // then milk.
        var normalizedTitle = string.IsNullOrWhiteSpace(title) ? "Untitled note" : title.Trim();
        return string.IsNullOrWhiteSpace(content)
            ? normalizedTitle
            : normalizedTitle + Environment.NewLine + Environment.NewLine + content;
    }

    private static (string Title, string Content) DeserializeNoteFile(string serializedNote)
    {
        if (string.IsNullOrWhiteSpace(serializedNote))
        {
            return ("Untitled note", string.Empty);
        }

        // CRLF is folded to LF so files written with Windows line endings parse the same way;
        // loaded content therefore comes back with LF line breaks.
        var normalized = serializedNote.Replace("\r\n", "\n");
        // The first blank line splits title from content, so the content may contain blank lines
        // of its own: "Groceries\n\nmilk\n\neggs" gives title Groceries and content
        // "milk\n\neggs".
        var separatorIndex = normalized.IndexOf("\n\n", StringComparison.Ordinal);
        if (separatorIndex >= 0)
        {
            var title = normalized[..separatorIndex].Trim();
            var content = normalized[(separatorIndex + 2)..];
            return (string.IsNullOrWhiteSpace(title) ? "Untitled note" : title, content);
        }

        // Without a blank line, a single line break still splits title from content.
        var parts = normalized.Split('\n', 2, StringSplitOptions.None);
        if (parts.Length == 2)
        {
            var title = string.IsNullOrWhiteSpace(parts[0]) ? "Untitled note" : parts[0].Trim();
            return (title, parts[1]);
        }

        // A one-line file is all title, with empty content.
        return (normalized.Trim(), string.Empty);
    }
}
