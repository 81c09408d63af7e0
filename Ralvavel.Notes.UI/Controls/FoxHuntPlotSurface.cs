/*
 * Draws a plot of position readings and an optional estimated location onto the control's surface.
 * Render paints the background and grid first. It then either shows a centered message or fits
 * every sample and the estimate into a padded coordinate box. The local MapPoint function turns
 * those coordinates into pixels for the trail, the numbered dots and the estimate circle. Snapshot
 * is the only input, and the static brushes and pens are shared by every instance.
 */
using System;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Data;
using Ralvavel.Notes.UI.ViewModels;

namespace Ralvavel.Notes.UI.Controls;

public sealed class FoxHuntPlotSurface : Control
{
    public static readonly StyledProperty<FoxHuntPlotSnapshot?> SnapshotProperty =
        AvaloniaProperty.Register<FoxHuntPlotSurface, FoxHuntPlotSnapshot?>(nameof(Snapshot));

    private static readonly IBrush BackgroundBrush = new SolidColorBrush(Color.Parse("#FFF6F9FC"));
    private static readonly IBrush GridBrush = new SolidColorBrush(Color.Parse("#FFE4ECF3"));
    private static readonly Pen BorderPen = new(new SolidColorBrush(Color.Parse("#FFD3DEE8")), 1.0);
    private static readonly Pen TrailPen = new(new SolidColorBrush(Color.Parse("#FF1E4E79")), 2.5)
    {
        LineCap = PenLineCap.Round,
        LineJoin = PenLineJoin.Round
    };
    private static readonly IBrush SampleBrush = new SolidColorBrush(Color.Parse("#FF1E4E79"));
    private static readonly IBrush LatestSampleBrush = new SolidColorBrush(Color.Parse("#FFDB6B1F"));
    private static readonly Pen EstimatePen = new(new SolidColorBrush(Color.Parse("#FFCC4B37")), 2.0);
    private static readonly IBrush EstimateFill = new SolidColorBrush(Color.Parse("#22CC4B37"));
    private static readonly Pen CrosshairPen = new(new SolidColorBrush(Color.Parse("#FFCC4B37")), 1.5);
    private static readonly IBrush TextBrush = new SolidColorBrush(Color.Parse("#FF17324D"));
    private static readonly Typeface LabelTypeface = new("Cascadia Code");

    static FoxHuntPlotSurface()
    {
        // Setting Snapshot to a different value invalidates the visual, so the plot redraws
        // without an explicit call.
        AffectsRender<FoxHuntPlotSurface>(SnapshotProperty);
    }

    public FoxHuntPlotSnapshot? Snapshot
    {
        get => GetValue(SnapshotProperty);
        set => SetValue(SnapshotProperty, value);
    }

    public FoxHuntPlotSurface()
    {
        // These are only the default size; all mapping below reads Bounds, so the plot follows
        // whatever size layout gives it.
        Width = 760;
        Height = 420;
        // Labels and the estimate circle can extend past the edges, and clipping keeps them inside
        // the control.
        ClipToBounds = true;
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);

        var bounds = new Rect(0, 0, Bounds.Width, Bounds.Height);
        context.DrawRectangle(BackgroundBrush, BorderPen, bounds);
        DrawGrid(context, bounds);

        var snapshot = Snapshot;
        // A latitude without a longitude, or the reverse, counts as no estimate; with no samples
        // either, only the message is drawn.
        if (snapshot is null || (snapshot.Samples.Count == 0 && (!snapshot.EstimatedLatitude.HasValue || !snapshot.EstimatedLongitude.HasValue)))
        {
            DrawCenteredText(context, bounds, snapshot?.EmptyMessage ?? "Take one or more readings to plot your movement.");
            return;
        }

        var samples = snapshot.Samples.ToList();
        var latitudes = samples.Select(static sample => sample.Latitude).ToList();
        var longitudes = samples.Select(static sample => sample.Longitude).ToList();
        // The estimate is added to the extents so the fitted box keeps it in view alongside the
        // trail.
        if (snapshot.EstimatedLatitude.HasValue && snapshot.EstimatedLongitude.HasValue)
        {
            latitudes.Add(snapshot.EstimatedLatitude.Value);
            longitudes.Add(snapshot.EstimatedLongitude.Value);
        }

        if (latitudes.Count == 0 || longitudes.Count == 0)
        {
            DrawCenteredText(context, bounds, snapshot.EmptyMessage);
            return;
        }

        var minLatitude = latitudes.Min();
        var maxLatitude = latitudes.Max();
        var minLongitude = longitudes.Min();
        var maxLongitude = longitudes.Max();
        // Padding is 18% of the span, with a floor of 0.00015 degrees so a single point still gets
        // a nonzero box. For example, latitudes 10.000 to 10.010 give 0.0018 padding and a box
        // from 9.9982 to 10.0118.
        var latitudePadding = Math.Max(0.00015, (maxLatitude - minLatitude) * 0.18);
        var longitudePadding = Math.Max(0.00015, (maxLongitude - minLongitude) * 0.18);
        minLatitude -= latitudePadding;
        maxLatitude += latitudePadding;
        minLongitude -= longitudePadding;
        maxLongitude += longitudePadding;

        // Maps linearly into the area inside a 20 px margin, so for a width of 760 the minimum
        // longitude lands at x=20 and the maximum at x=740. Latitude is inverted because screen y
        // grows downward. The 1e-7 floor prevents division by zero, and a surface of 1 px or less
        // puts everything at 0.
        Point MapPoint(double latitude, double longitude)
        {
            var x = bounds.Width <= 1
                ? 0
                : ((longitude - minLongitude) / Math.Max(0.0000001, maxLongitude - minLongitude)) * (bounds.Width - 40) + 20;
            var y = bounds.Height <= 1
                ? 0
                : (1.0 - ((latitude - minLatitude) / Math.Max(0.0000001, maxLatitude - minLatitude))) * (bounds.Height - 40) + 20;
            return new Point(x, y);
        }

        // A line needs at least two points, and samples are joined in list order, so that order is
        // read as the order of movement.
        if (samples.Count >= 2)
        {
            var geometry = new StreamGeometry();
            using (var streamContext = geometry.Open())
            {
                streamContext.BeginFigure(MapPoint(samples[0].Latitude, samples[0].Longitude), false);
                for (var index = 1; index < samples.Count; index++)
                {
                    streamContext.LineTo(MapPoint(samples[index].Latitude, samples[index].Longitude));
                }
            }

            // The geometry is drawn once its context is disposed, which commits the figure.
            context.DrawGeometry(null, TrailPen, geometry);
        }

        for (var index = 0; index < samples.Count; index++)
        {
            var sample = samples[index];
            var point = MapPoint(sample.Latitude, sample.Longitude);
            // Dot radius grows with signal strength: 0% gives 4 px and 100% gives about 8.5 px. A
            // sample with no strength gets 5 px.
            var radius = sample.SignalStrengthPercent is { } strength ? 4.0 + (strength / 22.0) : 5.0;
            // Only the final sample gets the highlight brush, marking the most recent reading.
            var isLatest = index == samples.Count - 1;
            var brush = isLatest ? LatestSampleBrush : SampleBrush;
            context.DrawEllipse(brush, null, point, radius, radius);

            // Labels are 1-based and follow list order, matching the trail.
            var label = FormatText((index + 1).ToString(CultureInfo.InvariantCulture), 12);
            context.DrawText(label, new Point(point.X + 6, point.Y - 6));
        }

        if (snapshot.EstimatedLatitude.HasValue && snapshot.EstimatedLongitude.HasValue)
        {
            var estimate = MapPoint(snapshot.EstimatedLatitude.Value, snapshot.EstimatedLongitude.Value);
            // Turns the radius in meters into pixels using the same padded box that MapPoint uses.
            var radiusPixels = EstimateRadiusPixels(
                snapshot.EstimatedRadiusMeters,
                bounds,
                minLatitude,
                maxLatitude,
                minLongitude,
                maxLongitude,
                snapshot.EstimatedLatitude.Value);

            context.DrawEllipse(EstimateFill, EstimatePen, estimate, radiusPixels, radiusPixels);
            context.DrawLine(CrosshairPen, new Point(estimate.X - 10, estimate.Y), new Point(estimate.X + 10, estimate.Y));
            context.DrawLine(CrosshairPen, new Point(estimate.X, estimate.Y - 10), new Point(estimate.X, estimate.Y + 10));

            // The format shows at most one decimal place, so 72.25 prints as 72.2 or 72.3
            // depending on rounding.
            var confidenceLabel = FormatText($"Confidence {snapshot.ConfidencePercent:0.#}%", 12);
            context.DrawText(confidenceLabel, new Point(estimate.X + 12, estimate.Y + 8));
        }
    }

    private static void DrawGrid(DrawingContext context, Rect bounds)
    {
        const int gridDivisions = 6;
        var pen = new Pen(GridBrush, 1);
        // Indices 1 to 5 draw only the interior lines, five vertical and five horizontal,
        // splitting the surface into six bands; the border covers the outer edges.
        for (var index = 1; index < gridDivisions; index++)
        {
            var x = bounds.Width * index / gridDivisions;
            var y = bounds.Height * index / gridDivisions;
            context.DrawLine(pen, new Point(x, 0), new Point(x, bounds.Height));
            context.DrawLine(pen, new Point(0, y), new Point(bounds.Width, y));
        }
    }

    private static void DrawCenteredText(DrawingContext context, Rect bounds, string message)
    {
        var text = FormatText(message, 14);
        text.TextAlignment = Avalonia.Media.TextAlignment.Center;
        // The maximum width is set before Width and Height are read, so the centering uses the
        // wrapped size. The 40 px matches the plot margin.
        text.MaxTextWidth = Math.Max(0, bounds.Width - 40);
        var position = new Point(
            (bounds.Width - text.Width) / 2,
            (bounds.Height - text.Height) / 2);
        context.DrawText(text, position);
    }

    /// <summary>
    /// Invariant culture keeps digits and separators the same whatever the user's locale.
    /// </summary>
    private static FormattedText FormatText(string value, double fontSize)
        => new(
            value,
            CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            LabelTypeface,
            fontSize,
            TextBrush);

    /// <summary>
    /// Uses a flat approximation: 111,320 m per degree of latitude, with longitude scaled by the
    /// cosine of the reference latitude. Longitude is floored at 1000 m per degree so it cannot
    /// collapse near the poles, and both spans are floored at 1 m. The larger of the two axis radii
    /// is kept, then clamped between 8 px and the shorter side divided by 2.4. For example, 50 m
    /// over a 0.002° latitude span (about 222.6 m) on a 420 px height gives 50/222.6*380, roughly
    /// 85 px, under the 175 px ceiling.
    /// </summary>
    private static double EstimateRadiusPixels(
        double meters,
        Rect bounds,
        double minLatitude,
        double maxLatitude,
        double minLongitude,
        double maxLongitude,
        double referenceLatitude)
    {
        const double metersPerDegreeLatitude = 111_320.0;
        var metersPerDegreeLongitude = Math.Max(1000.0, metersPerDegreeLatitude * Math.Cos(referenceLatitude * (Math.PI / 180.0)));
        var latitudeSpan = Math.Max(1.0, (maxLatitude - minLatitude) * metersPerDegreeLatitude);
        var longitudeSpan = Math.Max(1.0, (maxLongitude - minLongitude) * metersPerDegreeLongitude);

        var xRadius = (meters / longitudeSpan) * Math.Max(1.0, bounds.Width - 40.0);
        var yRadius = (meters / latitudeSpan) * Math.Max(1.0, bounds.Height - 40.0);
        var radius = Math.Max(xRadius, yRadius);
        // The ceiling never falls below the 8 px floor, so a surface under about 19 px still draws.
        return Math.Clamp(radius, 8.0, Math.Max(8.0, Math.Min(bounds.Width, bounds.Height) / 2.4));
    }
}
