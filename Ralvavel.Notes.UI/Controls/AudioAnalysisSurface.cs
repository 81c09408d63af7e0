/*
 * Renders an Avalonia control that shows a waveform trace above a bar spectrum, both taken from
 * two styled list properties. Render fills the background and border, stops early on tiny sizes,
 * then splits the inset area into a top waveform band and a bottom spectrum band and passes each
 * to a static helper. The helpers keep no state, and new brushes and pens are built on every
 * render.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Media;

namespace Ralvavel.Notes.UI.Controls;

public sealed class AudioAnalysisSurface : Avalonia.Controls.Control
{
    public static readonly StyledProperty<IReadOnlyList<double>> WaveformPointsProperty =
        AvaloniaProperty.Register<AudioAnalysisSurface, IReadOnlyList<double>>(nameof(WaveformPoints), Array.Empty<double>());

    public static readonly StyledProperty<IReadOnlyList<double>> FrequencyBandsProperty =
        AvaloniaProperty.Register<AudioAnalysisSurface, IReadOnlyList<double>>(nameof(FrequencyBands), Array.Empty<double>());

    static AudioAnalysisSurface()
    {
        // Only assigning a different list raises a property change that triggers a redraw.
        AffectsRender<AudioAnalysisSurface>(WaveformPointsProperty, FrequencyBandsProperty);
    }

    public IReadOnlyList<double> WaveformPoints
    {
        get => GetValue(WaveformPointsProperty);
        set => SetValue(WaveformPointsProperty, value);
    }

    public IReadOnlyList<double> FrequencyBands
    {
        get => GetValue(FrequencyBandsProperty);
        set => SetValue(FrequencyBandsProperty, value);
    }

    public override void Render(Avalonia.Media.DrawingContext context)
    {
        var bounds = new Rect(0, 0, Bounds.Width, Bounds.Height);
        context.FillRectangle(new SolidColorBrush(Color.Parse("#F6F9FC")), bounds);
        context.DrawRectangle(new Pen(new SolidColorBrush(Color.Parse("#D3DEE8")), 1), bounds);

        // Below 20 pixels, the 10-pixel inset on each side would leave no drawable area.
        if (bounds.Width < 20 || bounds.Height < 20)
        {
            return;
        }

        var inner = bounds.Deflate(10);
        // With a control height of 120, inner is 100, the waveform gets 55, and the spectrum gets
        // max(24, 100-55-10) = 35, starting 10 pixels below the waveform.
        var waveformHeight = Math.Max(24, inner.Height * 0.55);
        var spectrumHeight = Math.Max(24, inner.Height - waveformHeight - 10);
        var waveformRect = new Rect(inner.X, inner.Y, inner.Width, waveformHeight);
        var spectrumRect = new Rect(inner.X, inner.Y + waveformHeight + 10, inner.Width, spectrumHeight);

        DrawWaveform(context, waveformRect, WaveformPoints);
        DrawSpectrum(context, spectrumRect, FrequencyBands);
    }

    private static void DrawWaveform(Avalonia.Media.DrawingContext context, Rect rect, IReadOnlyList<double> points)
    {
        var centerY = rect.Y + rect.Height / 2;
        context.DrawLine(new Pen(new SolidColorBrush(Color.Parse("#D7E3EE")), 1), new Point(rect.X, centerY), new Point(rect.Right, centerY));

        // The centre baseline is drawn even when there are too few points to form a line.
        if (points.Count < 2)
        {
            return;
        }

        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open())
        {
            for (int i = 0; i < points.Count; i++)
            {
                // Points are spread evenly from edge to edge, so 5 points across a width of 100
                // land at offsets 0, 25, 50, 75 and 100.
                var x = rect.X + rect.Width * i / Math.Max(1, points.Count - 1);
                // Positive samples rise above the centre. Dividing by 2.1 instead of 2 keeps a
                // full-scale sample slightly inside the band.
                var y = centerY - Math.Clamp(points[i], -1, 1) * (rect.Height / 2.1);
                var point = new Point(x, y);
                if (i == 0)
                {
                    // Passing false leaves the figure open and unfilled, so it draws as a
                    // polyline.
                    ctx.BeginFigure(point, false);
                }
                else
                {
                    ctx.LineTo(point);
                }
            }
        }

        context.DrawGeometry(null, new Pen(new SolidColorBrush(Color.Parse("#1E678B")), 1.8), geometry);
    }

    private static void DrawSpectrum(Avalonia.Media.DrawingContext context, Rect rect, IReadOnlyList<double> bands)
    {
        context.DrawLine(new Pen(new SolidColorBrush(Color.Parse("#D7E3EE")), 1), new Point(rect.X, rect.Bottom), new Point(rect.Right, rect.Bottom));

        if (bands.Count == 0)
        {
            return;
        }

        var gap = 3.0;
        // With a width of 100 and 5 bands, each bar is (100 - 4*3)/5 = 17.6 wide, with a floor of
        // 2 pixels.
        var barWidth = Math.Max(2, (rect.Width - gap * (bands.Count - 1)) / bands.Count);
        for (int i = 0; i < bands.Count; i++)
        {
            var value = Math.Clamp(bands[i], 0, 1);
            // A band of zero still shows as a 2-pixel stub.
            var barHeight = Math.Max(2, rect.Height * value);
            var x = rect.X + i * (barWidth + gap);
            var y = rect.Bottom - barHeight;
            // A value of exactly 0.75 takes the middle colour, because both comparisons are
            // strict.
            var color = value > 0.75 ? Color.Parse("#E67E22") : value > 0.45 ? Color.Parse("#2D8C5E") : Color.Parse("#7FA6C1");
            context.FillRectangle(new SolidColorBrush(color), new Rect(x, y, barWidth, barHeight));
        }
    }
}
