/*
 * Holds a circle's radius, diameter, circumference and area; it computes none of them itself.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class CircleMetrics
{
    public double Radius { get; init; }
    public double Diameter { get; init; }
    public double Circumference { get; init; }
    public double Area { get; init; }
}
