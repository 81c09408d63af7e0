namespace Ralvavel.Notes.UI.Controls;

/// <summary>
/// The order matches the items of the image tool mode box.
/// </summary>
public enum ImageEditorToolMode
{
    Select,
    Rectangle,
    Ellipse,
    Arrow,
    Pen,
    Text,
    Crop,
    Ruler
}
