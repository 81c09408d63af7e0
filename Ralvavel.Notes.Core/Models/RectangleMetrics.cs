namespace Ralvavel.Notes.Core.Models;

/// <summary>
/// Values are stored as given; Perimeter, Area and Diagonal are not recomputed from Width and
/// Height.
/// </summary>
public sealed class RectangleMetrics
{
    public double Width { get; init; }
    public double Height { get; init; }
    public double Perimeter { get; init; }
    public double Area { get; init; }
    public double Diagonal { get; init; }
}
