namespace Ralvavel.Notes.Core.Models;

public sealed class RightTriangleMetrics
{
    /// <summary>
    /// Legs A and B meet at the right angle; Hypotenuse is stored, not derived here.
    /// </summary>
    public double SideA { get; init; }
    public double SideB { get; init; }
    public double Hypotenuse { get; init; }
    public double Perimeter { get; init; }
    public double Area { get; init; }
}
