/*
 * Drives the notes editor in the main view. On first attach it creates and initializes a
 * NotesStorage, then fills the notes list and the tag list from it; selecting a row loads that
 * note into the name, tags, body, encryption and image fields. The _isEditMode flag decides
 * whether the fields are unlocked, and leaving edit mode through SetEditModeAsync is the only path
 * that saves. After a save, both lists are rebuilt and the saved note is reselected by file name.
 * _currentNote holds the note on screen, or null for a new one, and supplies the file name and
 * image kept on save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.Layout;
using Ralvavel.Notes.Core;

namespace Ralvavel.Notes.UI.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// Null until OnAttachedToVisualTree has finished initializing, and the other methods
    /// dereference it with ! on that assumption.
    /// </summary>
    private NotesStorage? _storage;
    /// <summary>
    /// When set, its bytes take precedence over _currentNote's image on save, and ClearSelection
    /// resets it to null.
    /// </summary>
    private MemoryStream? _imageAttachmentStream;
    /// <summary>
    /// True only while the fields are unlocked; SetEditModeAsync(false) saves only when this is
    /// true.
    /// </summary>
    private bool _isEditMode = false;
    private Note? _currentNote;
    /// <summary>
    /// Tags that already have a row in tagListBox during a rebuild, so each tag is added once even
    /// when many notes share it.
    /// </summary>
    private ObservableCollection<string> _listedTags = new();

    // Option rows: a check box with a bold caption and a dimmed, wrapping description
    private static readonly FuncDataTemplate<object> AwsProfileOptionTemplate = new((_, _) => BuildOptionCheckBox());
    private static readonly FuncDataTemplate<object> AwsRegionOptionTemplate = new((_, _) => BuildOptionCheckBox());

    /// <summary>
    /// Each template builds a fresh check box whose checked state binds two-way to the item's
    /// IsSelected, with the item's Label as the bold line and its Description beneath.
    /// </summary>
    private static Control BuildOptionCheckBox()
    {
        return new CheckBox
        {
            Margin = new Thickness(0, 0, 0, 8),
            [!ToggleButton.IsCheckedProperty] = new Binding("IsSelected", BindingMode.TwoWay),
            Content = new StackPanel
            {
                Spacing = 2,
                Children =
                {
                    new TextBlock
                    {
                        FontWeight = FontWeight.SemiBold,
                        [!TextBlock.TextProperty] = new Binding("Label")
                    },
                    new TextBlock
                    {
                        Opacity = 0.62,
                        TextWrapping = TextWrapping.Wrap,
                        [!TextBlock.TextProperty] = new Binding("Description")
                    }
                }
            }
        };
    }

    protected override async void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);

        // The view can be attached more than once, but this check limits the setup to the first
        // attach.
        if (_storage != null) return;
        // The field is set only once the storage is ready, so nothing saves into it half-initialized.
        var storage = new NotesStorage();
        await storage.InitializeAsync();
        _storage = storage;

        await RefreshNotesList();
        // Starts with empty fields, as for a new note, and read-only because edit mode starts off.
        ClearSelection();
    }

    private async Task RefreshNotesList(string? filter = null)
    {
        // _listedTags records which tags already have a row in tagListBox, so both are cleared
        // together; otherwise the rebuilt side list would skip tags.
        _listedTags.Clear();
        tagListBox.Items.Clear();
        notesListBox.Items.Clear();

        var notes = await _storage!.ListNotesAsync();
        
        // Notes are sorted by title. With a filter, only notes having a tag that contains the
        // filter as a substring are kept, so filtering by "work" also lists a note tagged
        // "homework".
        IEnumerable<Note> query = notes.OrderBy(n => n.Title);
        if (!string.IsNullOrEmpty(filter))
        {
            bool isTagSearch = filter.StartsWith("#");

            query = query
                .Where(n => 
                    (n.Tags != null && 
                    (isTagSearch ? 
                    n.Tags.Any(t => t.Contains(filter)) : 
                    n.Tags.Any(t => t.Contains(filter)))));
        }

        foreach (var n in query)
        {
            // The row keeps the note's file name in Tag, which OnNoteSelected and the reselection
            // after a save read back.
            notesListBox.Items.Add(new ListBoxItem { 
                Content = n.Title, 
                Tag = n.FileName,
                Background = new SolidColorBrush(Color.Parse("#130F1D")),
                Foreground = new SolidColorBrush(Color.Parse("#D0CCE5")),
            });
            // Tags are gathered only from notes that passed the filter, so a filtered view also
            // narrows the tag list.
            n.Tags?.ForEach(t => {
                if (!(_listedTags.Contains(t))) {
                    _listedTags.Add(t);
                    tagListBox.Items.Add(new ListBoxItem {
                        Content = t,
                        Tag = t,
                        Background = new SolidColorBrush(Color.Parse("#130F1D")),
                        Foreground = new SolidColorBrush(Color.Parse("#D0CCE5")),
                    });
                }
            });
        }
    }

    private async void OnNoteSelected(object? sender, SelectionChangedEventArgs e)
    {
        // Ignores selection changes that leave no row selected, such as the clears made before a
        // rebuild.
        if (notesListBox.SelectedItem is not ListBoxItem { Tag: string fileName }) return;
        // Leaving edit mode first saves the fields still on screen as the previous note, before
        // they are overwritten.
        await SetEditModeAsync(false);
        await LoadNote(fileName);
    }

    private async Task LoadNote(string fileName)
    {
        var note = await _storage!.LoadNoteAsync(fileName);
        // A missing note leaves the fields and _currentNote unchanged.
        if (note == null) return;

        nameBox.Text = note.Title;
        // Tags are shown comma-separated, the format SetEditModeAsync splits on save; tags [a, b]
        // appear as "a, b".
        tagsBox.Text = string.Join(", ", note.Tags ?? new());
        contentBox.Text = note.Body;
        encryptNoteCheckBox.IsChecked = note.KeepEncrypted;
        _currentNote = note;
        UpdateEncryptCheckBoxCaption(note);
        LoadImageIfPresent(note);
    }

    private void LoadImageIfPresent(Note note)
    {
        // Null or zero-length image data clears the preview instead of attempting to decode it.
        if (note.ImageData is not { Length: > 0 })
        {
            imagePreview.Source = null;
            return;
        }

        imagePreview.Source = new Bitmap(new System.IO.MemoryStream(note.ImageData));
    }

    private async void OnNameChanged(object? sender, TextChangedEventArgs e)
    {
        // While editing, mirrors the typed name into the selected row's caption so the list
        // reflects it before saving.
        if (!_isEditMode || (notesListBox.SelectedItems?.Count ?? 0) == 0) return;
        var selected = notesListBox.SelectedItem as ListBoxItem;
        if (selected != null)
            selected.Content = nameBox.Text;
    }

    /// <summary>
    /// Both branches build the same two-line caption: an asterisk after the title marks a note kept
    /// encrypted, and the second line differs by whether the note is user-mutable.
    /// </summary>
    private void UpdateEncryptCheckBoxCaption(Note note) {
        if (!note.UserMutable) {
            encryptNoteCheckBox.Content = new StackPanel {
                Spacing = 2,
                Children =
                {
                    new TextBlock
                    {
                        Text = note.KeepEncrypted ? $"{Notes.Properties.Resources.EncryptedNoteText}*" : Notes.Properties.Resources.EncryptedNoteText,
                        FontWeight = FontWeight.SemiBold
                    },
                    new TextBlock
                    {
                        Text = Notes.Properties.Resources.NoteMutableTurnedOff,
                        Opacity = 0.62,
                        TextWrapping = TextWrapping.Wrap
                    }
                }
            };
        } else {
            encryptNoteCheckBox.Content = new StackPanel {
                Spacing = 2,
                Children =
                {
                    new TextBlock
                    {
                        Text = note.KeepEncrypted ? $"{Notes.Properties.Resources.EncryptedNoteText}*" : Notes.Properties.Resources.EncryptedNoteText,
                        FontWeight = FontWeight.SemiBold
                    },
                    new TextBlock
                    {
                        Text = Notes.Properties.Resources.NoteMutableTurnedOn,
                        Opacity = 0.62,
                        TextWrapping = TextWrapping.Wrap
                    }
                }
            };
        }
    }

    /// <summary>
    /// Entering edit mode unlocks the fields unless the note is read-only; leaving it saves the
    /// fields as the current note (or as a new one) and refreshes the lists.
    /// </summary>
    private async Task SetEditModeAsync(bool editMode)
    {
        if (editMode)
        {
            // A note whose UserMutable is false stays read-only; with no current note, as for a
            // new one, editing is allowed.
            _isEditMode = _currentNote?.UserMutable ?? true;
            SetNoteFieldsReadOnly(!_isEditMode);
            return;
        }

        // With no edit in progress there is nothing to save, so repeated save requests and note
        // switches outside edit mode write nothing.
        if (!_isEditMode)
        {
            return;
        }

        _isEditMode = false;
        SetNoteFieldsReadOnly(true);
        // An empty FileName is passed for a new note. Tags text " a, b,,a " splits into "a", "b",
        // "a" once entries are trimmed and empties dropped, and Distinct leaves [a, b]. The image
        // falls back to the current note's image when no attachment stream is set.
        var note = new Note
        {
            FileName = _currentNote?.FileName ?? string.Empty,
            Title = nameBox.Text?.Trim() ?? string.Empty,
            Tags = (tagsBox.Text ?? string.Empty)
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Distinct()
                .ToList(),
            Body = contentBox.Text ?? string.Empty,
            KeepEncrypted = encryptNoteCheckBox.IsChecked == true,
            ImageData = _imageAttachmentStream?.ToArray() ?? _currentNote?.ImageData
        };

        await _storage!.SaveNoteAsync(note);
        _currentNote = note;
        UpdateEncryptCheckBoxCaption(note);
        // The lists are rebuilt with nothing selected; clearing a list that has a selection fails.
        notesListBox.SelectedItem = null;
        await RefreshNotesList();
        // Reselects the saved note's row by file name; if no row matches, nothing stays selected.
        notesListBox.SelectedItem = notesListBox.Items.OfType<ListBoxItem>().FirstOrDefault(item => Equals(item.Tag, note.FileName));
    }

    private void SetNoteFieldsReadOnly(bool isReadOnly)
    {
        nameBox.IsReadOnly = isReadOnly;
        tagsBox.IsReadOnly = isReadOnly;
        contentBox.IsReadOnly = isReadOnly;
        encryptNoteCheckBox.IsEnabled = !isReadOnly;
    }

    /// <summary>
    /// Empties the fields for a new note; nothing is saved until edit mode is left.
    /// </summary>
    private void ClearSelection()
    {
        notesListBox.SelectedItem = null;
        _currentNote = null;
        _imageAttachmentStream = null;
        nameBox.Text = string.Empty;
        tagsBox.Text = string.Empty;
        contentBox.Text = string.Empty;
        encryptNoteCheckBox.IsChecked = false;
        // Replaces the two-line caption built by UpdateEncryptCheckBoxCaption with the plain text.
        encryptNoteCheckBox.Content = Notes.Properties.Resources.EncryptedNoteText;
        imagePreview.Source = null;
        // Fields stay unlocked only if edit mode is still on.
        SetNoteFieldsReadOnly(!_isEditMode);
    }

    private async void OnTagSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (tagListBox.SelectedItem is ListBoxItem { Tag: string tag })
        {
            // Clearing the tag selection lets the same tag be chosen again, and the resulting null
            // selection is ignored by the check above.
            tagListBox.SelectedItem = null;
            notesListBox.SelectedItem = null;
            await RefreshNotesList(tag);
        }
    }

    private async void OnShowAllTaggedNotes(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The notes selection is cleared before the rebuild, as in SetEditModeAsync.
        notesListBox.SelectedItem = null;
        await RefreshNotesList();
    }

    private async void OnNewTaggedNote(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Saves any edit in progress, empties the fields with _currentNote null, then re-enters
        // edit mode, which a null current note always allows.
        await SetEditModeAsync(false);
        ClearSelection();
        await SetEditModeAsync(true);
    }

    private async void OnEditTaggedNote(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await SetEditModeAsync(true);

    private async void OnSaveTaggedNote(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await SetEditModeAsync(false);

    /// <summary>
    /// The editor's shortcuts while its panel is open: Ctrl+E edit, Ctrl+S save, Ctrl+N new.
    /// </summary>
    private void OnNotesEditorKeyDown(object? sender, KeyEventArgs e)
    {
        // Acts only on Ctrl alone, with no Shift or Alt, and only while the editor is open.
        if (ViewModel?.IsNotesEditorWindowOpen != true || e.KeyModifiers != KeyModifiers.Control)
        {
            return;
        }

        switch (e.Key)
        {
            case Key.E:
                // Each shortcut is marked handled before dispatch; the async void handlers are
                // started but not awaited here.
                e.Handled = true;
                OnEditTaggedNote(sender, e);
                break;
            case Key.S:
                e.Handled = true;
                OnSaveTaggedNote(sender, e);
                break;
            case Key.N:
                e.Handled = true;
                OnNewTaggedNote(sender, e);
                break;
        }
    }
}
