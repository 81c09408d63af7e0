/*
 * Checks the tagged notes editor in two ways: through MainView's text boxes and lists, and through
 * NotesStorage directly. The UI test saves two tagged, encrypted notes, lists the tags and filters
 * the notes by one of them. It waits, by reflection, until the view's private _storage field is
 * set before pressing editor buttons. The second test needs no UI, so it is a plain Fact; it
 * covers encrypted bodies on disk and notes that refuse to be saved again.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Ralvavel.Notes.Core;
using Ralvavel.Notes.UI;
using Ralvavel.Notes.UI.Views;
using Xunit;

namespace RalvavelNotes.Tests.UI;

public class TaggedNotesTests : UiTest
{
    [AvaloniaFact]
    public async Task SavedNotesAreListedAndFilteredByTag()
    {
        // A Guid-named data root keeps this test's notes apart from every other run.
        var viewModel = await App.CreateMainViewModelAsync(Path.Combine(Path.GetTempPath(), "ralvavel-tags-" + Guid.NewGuid().ToString("N")));
        var view = new MainView { DataContext = viewModel };
        new Window { Content = view }.Show();
        viewModel.OpenNotesEditorWindow();
        // _storage is private, so reflection is the only way to see that the editor has finished
        // opening its storage.
        var storage = typeof(MainView).GetField("_storage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;
        await Until(() => storage.GetValue(view) is not null);
        var notes = view.FindControl<ListBox>("notesListBox")!;
        var tags = view.FindControl<ListBox>("tagListBox")!;
        // The Guid keeps the title unique, and the second note's title contains it too, so the
        // filter below is shown to work on tags and not on title text.
        var trip = "Trip " + Guid.NewGuid().ToString("N");

        // "travel, 2027" is split at the comma into two tags; the check below finds "2027" listed
        // on its own.
        foreach (var (title, tagText, body) in new[] { (trip, "travel, 2027", "Pack the tent"), ("Recipes " + trip, "food", "Soup") })
        {
            Press(view, "Notes editor", "New (Ctrl+N)");
            view.FindControl<TextBox>("nameBox")!.Text = title;
            view.FindControl<TextBox>("tagsBox")!.Text = tagText;
            view.FindControl<TextBox>("contentBox")!.Text = body;
            view.FindControl<CheckBox>("encryptNoteCheckBox")!.IsChecked = true;
            Press(view, "Notes editor", "Save (Ctrl+S)");
            await Until(() => notes.Items.OfType<ListBoxItem>().Any(item => Equals(item.Content, title)));
        }

        Assert.Contains(tags.Items.OfType<ListBoxItem>(), item => Equals(item.Content, "2027"));
        // Selecting the travel tag must leave only the trip note, even though the recipes title
        // also contains the trip text.
        tags.SelectedItem = tags.Items.OfType<ListBoxItem>().First(item => Equals(item.Content, "travel"));
        await Until(() => notes.Items.Count == 1);

        Assert.Equal(new object?[] { trip }, notes.Items.OfType<ListBoxItem>().Select(item => item.Content).ToArray());
        notes.SelectedItem = notes.Items.OfType<ListBoxItem>().First(item => Equals(item.Content, trip));
        await Until(() => view.FindControl<TextBox>("contentBox")!.Text == "Pack the tent");
        // A note opened from the list shows its body read-only.
        Assert.True(view.FindControl<TextBox>("contentBox")!.IsReadOnly);
    }

    [Fact]
    public async Task EncryptedNotesHideTheirBodyAndReadOnlyNotesCannotBeChanged()
    {
        var storage = new NotesStorage(Path.Combine(Path.GetTempPath(), "ralvavel-store-" + Guid.NewGuid().ToString("N")));
        await storage.InitializeAsync();
        var secret = new Note { Title = "Secret", Tags = ["x"], Body = "the body in clear", KeepEncrypted = true };
        await storage.SaveNoteAsync(secret);

        var file = Directory.GetFiles(Path.Combine(storage.DataRoot, "tagged-notes")).Single();
        // The stored file must not hold the body as plain text.
        Assert.DoesNotContain("the body in clear", File.ReadAllText(file));
        // A fresh storage on the same DataRoot still reads the clear body and tags back.
        var reopened = new NotesStorage(storage.DataRoot);
        await reopened.InitializeAsync();
        var loaded = await reopened.LoadNoteAsync(secret.FileName);
        Assert.Equal("the body in clear", loaded?.Body);
        Assert.Equal(["x"], loaded?.Tags);

        var fixedNote = new Note { Title = "Fixed", Body = "v1", UserMutable = false };
        await storage.SaveNoteAsync(fixedNote);
        fixedNote.Body = "v2";
        // With UserMutable false, the first save succeeds, but saving a changed body throws.
        await Assert.ThrowsAsync<InvalidOperationException>(() => storage.SaveNoteAsync(fixedNote));
        // The failed save leaves v1 on disk, even though the object in memory now holds v2.
        Assert.Equal("v1", (await storage.LoadNoteAsync(fixedNote.FileName))?.Body);
    }
}
