/*
 * Displays one bitmap as an editable canvas, with vector annotations, a crop selection and a ruler
 * line drawn over it, and turns these edits into new images. The control's layout size is set to
 * the canvas size, so pointer positions, annotation geometry and canvas units all share one
 * coordinate space, and at 96 DPI one unit is one pixel. Render draws the current
 * `_sourceCropRect` of the source bitmap stretched over the whole canvas, then draws the
 * annotations, the preview and the adorners on top. Pointer pressed, moved and released events
 * carry each drag through a per-tool preview and commit it on release. Load, crop, resize and skew
 * operations reset or remap this shared state and return a status string, while `StatusChanged` is
 * raised only by the ruler tool.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace Ralvavel.Notes.UI.Controls;

/// <summary>
/// Annotations, the crop selection and the ruler are kept in canvas coordinates. The source bitmap
/// is never resampled by resize or crop; only skew, which flattens everything into a new bitmap,
/// replaces its pixels.
/// </summary>
public sealed class ImageEditorSurface : Control
{
    /// <summary>
    /// These brushes and pens are static, so every instance shares them; Render and the draw
    /// helpers only read them.
    /// </summary>
    private static readonly IBrush SurfaceBackgroundBrush = new SolidColorBrush(Color.Parse("#FFFDFEFE"));
    private static readonly IBrush SurfaceBorderBrush = new SolidColorBrush(Color.Parse("#FFD3DEE8"));
    private static readonly IBrush EmptySurfaceBrush = new SolidColorBrush(Color.Parse("#FFF6F9FC"));
    private static readonly Pen SurfaceBorderPen = new(SurfaceBorderBrush, 1d);
    private static readonly Pen AnnotationPen = new(new SolidColorBrush(Color.Parse("#FF1E4E79")), 3d)
    {
        LineCap = PenLineCap.Round,
        LineJoin = PenLineJoin.Round
    };

    private static readonly Pen SelectionPen = new(new SolidColorBrush(Color.Parse("#FFDB6B1F")), 2d);
    private static readonly Pen CropPen = new(new SolidColorBrush(Color.Parse("#FFCC4B37")), 2d);
    private static readonly Pen PreviewPen = new(new SolidColorBrush(Color.Parse("#AA1E4E79")), 2d)
    {
        LineCap = PenLineCap.Round,
        LineJoin = PenLineJoin.Round
    };

    private static readonly Pen RulerPen = new(new SolidColorBrush(Color.Parse("#FF0D7A6C")), 2d)
    {
        LineCap = PenLineCap.Round,
        LineJoin = PenLineJoin.Round
    };

    private static readonly IBrush RulerEndpointBrush = new SolidColorBrush(Color.Parse("#FF0D7A6C"));
    /// <summary>
    /// The same typeface is used to draw text annotations and to measure their bounds, so the hit
    /// area and selection box match the drawn glyphs.
    /// </summary>
    private static readonly Typeface AnnotationTextTypeface = new("Cascadia Code");
    private const double DefaultTextFontSize = 28d;
    /// <summary>
    /// List order is the z-order: Render draws from first to last, and HitTest searches from last
    /// to first so the topmost annotation wins.
    /// </summary>
    private readonly List<ImageEditorAnnotation> _annotations = new();
    /// <summary>
    /// Logical canvas size in device-independent units. With every bitmap created at 96 DPI, this
    /// equals the output pixel size that CanvasPixelWidth and CanvasPixelHeight round to.
    /// </summary>
    private Avalonia.Size _canvasSize = new(960, 540);
    private Bitmap? _sourceBitmap;
    /// <summary>
    /// Region of the source bitmap, in source pixels, that is stretched over the canvas. Crop
    /// narrows it; resize leaves it alone and only changes the canvas it is stretched onto.
    /// </summary>
    private Rect _sourceCropRect;
    /// <summary>
    /// When set, this refers to an element of `_annotations`, so moving it changes the stored
    /// annotation directly.
    /// </summary>
    private ImageEditorAnnotation? _selectedAnnotation;
    /// <summary>
    /// An in-progress shape that is drawn but not yet in `_annotations`. It is rebuilt on each
    /// pointer move and added only on release if it is renderable.
    /// </summary>
    private ImageEditorAnnotation? _previewAnnotation;
    /// <summary>
    /// Crop rectangle in canvas coordinates, already normalized when set by the pointer handlers.
    /// It may have zero size right after a press.
    /// </summary>
    private Rect? _cropSelection;
    private (Point StartPoint, Point EndPoint)? _rulerMeasurement;
    /// <summary>
    /// `_pointerStart` anchors shape, crop and ruler drags. `_lastPoint` is the previous clamped
    /// position, used to compute incremental moves of a selected annotation.
    /// </summary>
    private Point _pointerStart;
    private Point _lastPoint;
    private bool _isPointerCaptured;
    private bool _isDraggingSelection;
    /// <summary>
    /// Points collected during a freehand drag. The preview annotation is built from a copy, so
    /// adding to this list does not change an annotation already drawn.
    /// </summary>
    private List<Point>? _activePenPoints;
    /// <summary>
    /// Cleared while the control renders itself into a bitmap, so the selection box, crop frame and
    /// ruler stay out of saved or skewed images.
    /// </summary>
    private bool _showAdorners = true;
    private string _textToolContent = "Sample text";
    private double _textToolFontSize = DefaultTextFontSize;

    /// <summary>
    /// ClipToBounds hides anything drawn past the canvas edge. Focusable lets a pointer press move
    /// keyboard focus here.
    /// </summary>
    public ImageEditorSurface()
    {
        ClipToBounds = true;
        Focusable = true;
        UpdateSurfaceSize();
    }

    /// <summary>
    /// Raised only by the ruler tool, both when the mode is chosen and during a ruler drag; other
    /// operations report through their return values.
    /// </summary>
    public event EventHandler<string>? StatusChanged;

    public ImageEditorToolMode ToolMode { get; private set; } = ImageEditorToolMode.Select;

    public bool HasImage => _sourceBitmap is not null;

    public bool HasSelectedAnnotation => _selectedAnnotation is not null;

    /// <summary>
    /// A selection under 2 units on either side counts as absent, matching the same limit that
    /// ApplyCrop checks after clamping.
    /// </summary>
    public bool HasCropSelection => _cropSelection is { Width: >= 2, Height: >= 2 };

    /// <summary>
    /// A press without a drag stores a zero-length measurement; the 0.01 threshold keeps that from
    /// counting.
    /// </summary>
    public bool HasRulerMeasurement => _rulerMeasurement is { } measurement && Distance(measurement.StartPoint, measurement.EndPoint) > 0.01;

    /// <summary>
    /// Rounds the logical width and never returns less than 1, so bitmap sizes derived from it are
    /// always valid.
    /// </summary>
    public int CanvasPixelWidth => Math.Max(1, (int)Math.Round(_canvasSize.Width));

    public int CanvasPixelHeight => Math.Max(1, (int)Math.Round(_canvasSize.Height));

    /// <summary>
    /// The crop selection survives only when Crop is chosen again, while any preview or pen stroke
    /// in progress is dropped. The current selection is kept in every mode.
    /// </summary>
    public void SetToolMode(ImageEditorToolMode toolMode)
    {
        ToolMode = toolMode;

        if (toolMode != ImageEditorToolMode.Crop)
        {
            _cropSelection = null;
        }

        _previewAnnotation = null;
        _activePenPoints = null;
        if (toolMode == ImageEditorToolMode.Ruler)
        {
            RaiseStatusChanged("Image tool: Ruler. Drag between two points to measure pixel distance.");
        }

        InvalidateVisual();
    }

    public void SetTextToolOptions(string? text, double fontSize)
    {
        _textToolContent = text ?? string.Empty;
        // NaN, infinite, zero or negative sizes fall back to the default of 28 instead of being
        // rejected.
        _textToolFontSize = double.IsNaN(fontSize) || double.IsInfinity(fontSize) || fontSize <= 0
            ? DefaultTextFontSize
            : fontSize;

        // A text preview already on screen was built with the old options, so it is discarded and
        // the next pointer event rebuilds it.
        if (ToolMode == ImageEditorToolMode.Text)
        {
            _previewAnnotation = null;
            InvalidateVisual();
        }
    }

    /// <summary>
    /// Replaces the image and every edit with an opaque white bitmap of the requested size,
    /// returning a message instead of throwing when a size is not positive.
    /// </summary>
    public string CreateBlankImage(int width = 400, int height = 400)
    {
        if (width <= 0 || height <= 0)
        {
            return "Blank image size must be greater than zero.";
        }

        var bitmap = new WriteableBitmap(
            new PixelSize(width, height),
            new Vector(96, 96),
            PixelFormat.Bgra8888,
            AlphaFormat.Premul);

        using (var framebuffer = bitmap.Lock())
        {
            // The buffer covers RowBytes per row, so any row padding is filled as well and one
            // Marshal.Copy writes the whole framebuffer.
            var pixels = new byte[framebuffer.RowBytes * framebuffer.Size.Height];
            // In Bgra8888 premultiplied format, setting all four bytes of a pixel to 255 gives
            // opaque white.
            for (var index = 0; index < pixels.Length; index += 4)
            {
                pixels[index] = 255;
                pixels[index + 1] = 255;
                pixels[index + 2] = 255;
                pixels[index + 3] = 255;
            }

            Marshal.Copy(pixels, 0, framebuffer.Address, pixels.Length);
        }

        // The surface owns its bitmap, so the previous one is disposed before it is replaced.
        _sourceBitmap?.Dispose();
        _sourceBitmap = bitmap;
        _sourceCropRect = new Rect(0, 0, width, height);
        _canvasSize = new Avalonia.Size(width, height);
        _annotations.Clear();
        _selectedAnnotation = null;
        _previewAnnotation = null;
        _cropSelection = null;
        _rulerMeasurement = null;
        _activePenPoints = null;
        UpdateSurfaceSize();
        InvalidateVisual();
        return $"Created a blank {width} x {height} image.";
    }

    /// <summary>
    /// Scales both sides by one factor and passes on to ResizeCanvas. For example, a 400 x 300
    /// canvas at 1.5 becomes 600 x 450; a tiny factor still yields at least 1 x 1.
    /// </summary>
    public string ResizeCanvasByScale(double scaleFactor)
    {
        if (_sourceBitmap is null)
        {
            return "Load or create an image before resizing.";
        }

        if (double.IsNaN(scaleFactor) || double.IsInfinity(scaleFactor) || scaleFactor <= 0)
        {
            return "Resize scale must be greater than zero.";
        }

        var width = Math.Max(1, (int)Math.Round(CanvasPixelWidth * scaleFactor));
        var height = Math.Max(1, (int)Math.Round(CanvasPixelHeight * scaleFactor));
        return ResizeCanvas(width, height);
    }

    /// <summary>
    /// Like ResizeCanvasByScale but with a separate factor per axis, so 400 x 300 with 2 and 0.5
    /// gives 800 x 150.
    /// </summary>
    public string StretchCanvas(double scaleXFactor, double scaleYFactor)
    {
        if (_sourceBitmap is null)
        {
            return "Load or create an image before stretching.";
        }

        if (double.IsNaN(scaleXFactor) || double.IsInfinity(scaleXFactor) || scaleXFactor <= 0 || double.IsNaN(scaleYFactor) || double.IsInfinity(scaleYFactor) || scaleYFactor <= 0)
        {
            return "Stretch percentages must be greater than zero.";
        }

        var width = Math.Max(1, (int)Math.Round(CanvasPixelWidth * scaleXFactor));
        var height = Math.Max(1, (int)Math.Round(CanvasPixelHeight * scaleYFactor));
        return ResizeCanvas(width, height);
    }

    public string ApplySkew(double horizontalDegrees, double verticalDegrees)
    {
        if (_sourceBitmap is null)
        {
            return "Load or create an image before skewing.";
        }

        // The zero check rejects only when both angles are effectively zero. One non-zero axis
        // is enough.
        if (Math.Abs(horizontalDegrees) + Math.Abs(verticalDegrees) < 0.001)
        {
            return "Enter a skew amount other than 0 degrees.";
        }

        // Near 90 degrees the shear reach grows without bound, and at 90 there is no image left.
        if (Math.Abs(horizontalDegrees) > 89 || Math.Abs(verticalDegrees) > 89)
        {
            return "Skew angles must be between -89 and 89 degrees.";
        }

        // Renders the bitmap with its annotations and without adorners, so the skew applies to
        // what the user sees; the temporary bitmap is disposed when the method returns.
        using var source = RenderCompositeBitmap();

        var sourceWidth = CanvasPixelWidth;
        var sourceHeight = CanvasPixelHeight;
        // Horizontal skew moves each row sideways by tan(angle) times its y, so the bottom row
        // moves by tan(angle) times the height. At 45 degrees and a height of 200, that is 200
        // units.
        var horizontalOffset = Math.Tan(horizontalDegrees * Math.PI / 180d) * sourceHeight;
        var verticalOffset = Math.Tan(verticalDegrees * Math.PI / 180d) * sourceWidth;
        // The output grows by the shear reach on each axis. A 300 x 200 image with 45 degrees
        // horizontal becomes 500 x 200.
        var outputWidth = Math.Max(1, (int)Math.Ceiling(sourceWidth + Math.Abs(horizontalOffset)));
        var outputHeight = Math.Max(1, (int)Math.Ceiling(sourceHeight + Math.Abs(verticalOffset)));
        // A negative angle shears toward negative coordinates, so the image is shifted right or
        // down by the same reach to keep the whole result inside the canvas.
        var translateX = horizontalOffset < 0 ? -horizontalOffset : 0d;
        var translateY = verticalOffset < 0 ? -verticalOffset : 0d;

        var canvas = new Canvas
        {
            Width = outputWidth,
            Height = outputHeight,
            Background = Brushes.White
        };

        // The transform origin is the image's top-left corner, which keeps that corner at the
        // translated position and makes the reach computed above exact.
        var image = new Image
        {
            Source = source,
            Width = sourceWidth,
            Height = sourceHeight,
            Stretch = Stretch.Fill,
            RenderTransform = new SkewTransform(horizontalDegrees, verticalDegrees),
            RenderTransformOrigin = new RelativePoint(0, 0, RelativeUnit.Relative)
        };

        Canvas.SetLeft(image, translateX);
        Canvas.SetTop(image, translateY);
        canvas.Children.Add(image);
        // The canvas is never attached to a window, so it is measured and arranged by hand before
        // it can be rendered.
        canvas.Measure(new Avalonia.Size(outputWidth, outputHeight));
        canvas.Arrange(new Rect(0, 0, outputWidth, outputHeight));

        // Areas the sheared image does not cover stay as the canvas's white background.
        var skewedBitmap = new RenderTargetBitmap(new PixelSize(outputWidth, outputHeight), new Vector(96, 96));
        skewedBitmap.Render(canvas);

        // LoadBitmap takes ownership of the result and clears the annotations, which are now part
        // of the pixels, along with the crop, ruler and selection.
        LoadBitmap(skewedBitmap, "the skew transform");
        return $"Applied skew: X {horizontalDegrees:0.##} deg, Y {verticalDegrees:0.##} deg.";
    }

    public string GetRulerMeasurementSummary()
    {
        return _rulerMeasurement is not { } measurement
            ? "Draw a ruler line to measure pixel distance."
            : BuildRulerStatus(measurement.StartPoint, measurement.EndPoint);
    }

    /// <summary>
    /// Takes ownership of the bitmap, disposes the previous one and resets the crop to the full
    /// bitmap, with the canvas at its native pixel size.
    /// </summary>
    public string LoadBitmap(Bitmap bitmap, string sourceDescription = "bitmap")
    {
        _sourceBitmap?.Dispose();
        _sourceBitmap = bitmap;
        _sourceCropRect = new Rect(0, 0, bitmap.PixelSize.Width, bitmap.PixelSize.Height);
        _canvasSize = new Avalonia.Size(bitmap.PixelSize.Width, bitmap.PixelSize.Height);
        _annotations.Clear();
        _selectedAnnotation = null;
        _previewAnnotation = null;
        _cropSelection = null;
        _rulerMeasurement = null;
        _activePenPoints = null;
        UpdateSurfaceSize();
        InvalidateVisual();
        return $"Loaded image from {sourceDescription}.";
    }

    /// <summary>
    /// Trims and resolves the path, returns a message for a blank or missing path, then decodes the
    /// file and resets all edits the same way LoadBitmap does.
    /// </summary>
    public async Task<string> LoadImageAsync(string path, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return "Enter an image path to open.";
        }

        var fullPath = Path.GetFullPath(path.Trim());
        if (!File.Exists(fullPath))
        {
            return $"The image '{fullPath}' was not found.";
        }

        // Cancellation is checked once, before the file is opened; the decode that follows does
        // not observe the token.
        cancellationToken.ThrowIfCancellationRequested();

        await using var stream = File.OpenRead(fullPath);
        var bitmap = new Bitmap(stream);

        _sourceBitmap?.Dispose();
        _sourceBitmap = bitmap;
        _sourceCropRect = new Rect(0, 0, bitmap.PixelSize.Width, bitmap.PixelSize.Height);
        _canvasSize = new Avalonia.Size(bitmap.PixelSize.Width, bitmap.PixelSize.Height);
        _annotations.Clear();
        _selectedAnnotation = null;
        _previewAnnotation = null;
        _cropSelection = null;
        _rulerMeasurement = null;
        _activePenPoints = null;
        UpdateSurfaceSize();
        InvalidateVisual();
        return $"Loaded image: {fullPath}";
    }

    /// <summary>
    /// Writes the canvas, as shown but without adorners, as a PNG file at the canvas pixel size,
    /// creating missing directories first.
    /// </summary>
    public async Task<string> SaveImageAsync(string path, CancellationToken cancellationToken = default)
    {
        if (_sourceBitmap is null)
        {
            return "Load an image before saving.";
        }

        if (string.IsNullOrWhiteSpace(path))
        {
            return "Enter a save path first.";
        }

        // The extension is always replaced with .png, so a request for "shot.jpg" saves to
        // "shot.png" in the same directory.
        var normalizedPath = NormalizeSavePath(path);
        var directory = Path.GetDirectoryName(normalizedPath);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        cancellationToken.ThrowIfCancellationRequested();

        // Render reads this flag while the target bitmap renders the control, so hiding adorners
        // here keeps them out of the file.
        var previousShowAdorners = _showAdorners;
        _showAdorners = false;
        InvalidateVisual();

        try
        {
            using var bitmap = new RenderTargetBitmap(
                new PixelSize(CanvasPixelWidth, CanvasPixelHeight),
                new Vector(96, 96));

            // Rendering this control goes through Render, which stretches `_sourceCropRect` over
            // Bounds, so the output matches the canvas size set by UpdateSurfaceSize.
            bitmap.Render(this);

            await using var stream = File.Create(normalizedPath);
#pragma warning disable CA1416
            bitmap.Save(stream);
#pragma warning restore CA1416
        }
        finally
        {
            // Restored in finally, so adorners return even when rendering or writing throws.
            _showAdorners = previousShowAdorners;
            InvalidateVisual();
        }

        return $"Saved edited image to {normalizedPath}";
    }

    /// <summary>
    /// Changes the canvas size and scales annotations, the crop selection and the ruler by the same
    /// ratio, so they stay over the same image content. For example, going from 400 x 300 to 800 x
    /// 150 scales x by 2 and y by 0.5.
    /// </summary>
    public string ResizeCanvas(int width, int height)
    {
        if (_sourceBitmap is null)
        {
            return "Load an image before resizing.";
        }

        if (width <= 0 || height <= 0)
        {
            return "Width and height must both be greater than zero.";
        }

        var oldSize = _canvasSize;
        var scaleX = width / oldSize.Width;
        var scaleY = height / oldSize.Height;

        // Annotations are scaled in place, which is why the old size is captured before
        // `_canvasSize` changes.
        foreach (var annotation in _annotations)
        {
            annotation.Scale(scaleX, scaleY);
        }

        if (_cropSelection is { } crop)
        {
            _cropSelection = ScaleRect(crop, scaleX, scaleY);
        }

        if (_rulerMeasurement is { } ruler)
        {
            _rulerMeasurement = (
                new Point(ruler.StartPoint.X * scaleX, ruler.StartPoint.Y * scaleY),
                new Point(ruler.EndPoint.X * scaleX, ruler.EndPoint.Y * scaleY));
        }

        // The selection is cleared while the annotations themselves are kept.
        _selectedAnnotation = null;
        _previewAnnotation = null;
        _activePenPoints = null;
        _canvasSize = new Avalonia.Size(width, height);
        UpdateSurfaceSize();
        InvalidateVisual();
        return $"Resized canvas to {width} x {height}.";
    }

    public string ApplyCrop()
    {
        if (_sourceBitmap is null)
        {
            return "Load an image before cropping.";
        }

        if (_cropSelection is not { } selection)
        {
            return "Draw a crop region first.";
        }

        // The selection is normalized and clamped again here, so it cannot reach past the canvas
        // or have a negative size.
        var clipped = ClampRectToCanvas(NormalizeRect(selection.TopLeft, selection.BottomRight));
        if (clipped.Width < 2 || clipped.Height < 2)
        {
            return "The crop region is too small.";
        }

        // Converts canvas units to source pixels. If an 800 x 600 source is shown on a 400 x 300
        // canvas, each factor is 2.
        var scaleX = _sourceCropRect.Width / _canvasSize.Width;
        var scaleY = _sourceCropRect.Height / _canvasSize.Height;

        // The new source region is offset from the old one, so repeated crops nest. In the example
        // above, a clipped (50, 40, 100, 80) on a full-source crop gives the source region (100,
        // 80, 200, 160).
        _sourceCropRect = new Rect(
            _sourceCropRect.X + (clipped.X * scaleX),
            _sourceCropRect.Y + (clipped.Y * scaleY),
            clipped.Width * scaleX,
            clipped.Height * scaleY);

        // After the crop, the kept region starts at the origin and is the size of the clipped
        // rectangle, which becomes the new canvas size below.
        var cropViewport = new Rect(0, 0, clipped.Width, clipped.Height);

        // The loop runs backwards so RemoveAt does not skip the element after a removed one.
        // Annotations are shifted by the crop origin, and any that no longer overlap the new
        // canvas are dropped.
        for (var index = _annotations.Count - 1; index >= 0; index--)
        {
            var annotation = _annotations[index];
            annotation.Translate(-clipped.Position);
            if (!annotation.Intersects(cropViewport))
            {
                _annotations.RemoveAt(index);
            }
        }

        // A ruler survives only when both endpoints fall inside the new canvas; otherwise it is
        // cleared.
        if (_rulerMeasurement is { } ruler)
        {
            var translatedRuler = (
                StartPoint: ruler.StartPoint - clipped.Position,
                EndPoint: ruler.EndPoint - clipped.Position);

            _rulerMeasurement = cropViewport.Contains(translatedRuler.StartPoint)
                && cropViewport.Contains(translatedRuler.EndPoint)
                    ? translatedRuler
                    : null;
        }

        _selectedAnnotation = null;
        _previewAnnotation = null;
        _cropSelection = null;
        _activePenPoints = null;
        _canvasSize = clipped.Size;
        UpdateSurfaceSize();
        InvalidateVisual();
        return $"Applied crop: {CanvasPixelWidth} x {CanvasPixelHeight}.";
    }

    /// <summary>
    /// Removes every annotation along with the crop selection and the ruler, while the bitmap, its
    /// crop and the canvas size stay as they are.
    /// </summary>
    public string ClearAnnotations()
    {
        _annotations.Clear();
        _selectedAnnotation = null;
        _previewAnnotation = null;
        _cropSelection = null;
        _rulerMeasurement = null;
        _activePenPoints = null;
        InvalidateVisual();
        return "Cleared annotations, crop selection, and ruler measurement.";
    }

    public string DeleteSelectedAnnotation()
    {
        if (_selectedAnnotation is null)
        {
            return "Select a shape or drawing first.";
        }

        // Remove finds the annotation by reference, because the selection always points at an
        // element of the list.
        _annotations.Remove(_selectedAnnotation);
        _selectedAnnotation = null;
        InvalidateVisual();
        return "Deleted the selected annotation.";
    }

    /// <summary>
    /// Draws in layers: background, then either the empty-surface fill or the cropped bitmap, then
    /// committed annotations, the preview, and finally the adorners allowed by `_showAdorners`.
    /// </summary>
    public override void Render(DrawingContext context)
    {
        base.Render(context);

        var bounds = new Rect(0, 0, Bounds.Width, Bounds.Height);
        context.DrawRectangle(SurfaceBackgroundBrush, SurfaceBorderPen, bounds);

        if (_sourceBitmap is null)
        {
            context.DrawRectangle(EmptySurfaceBrush, SurfaceBorderPen, bounds);
            return;
        }

        // The source region is scaled to fill the bounds, which is how a resized canvas displays
        // the same pixels larger or smaller.
        context.DrawImage(_sourceBitmap, _sourceCropRect, bounds);

        foreach (var annotation in _annotations)
        {
            DrawAnnotation(context, annotation, AnnotationPen);
        }

        if (_previewAnnotation is not null)
        {
            DrawAnnotation(context, _previewAnnotation, PreviewPen);
        }

        // The selection frame is inflated by 4 units so it does not sit on the annotation's own
        // stroke.
        if (_showAdorners && _selectedAnnotation is not null)
        {
            var selectionBounds = _selectedAnnotation.GetBounds();
            context.DrawRectangle(null, SelectionPen, selectionBounds.Inflate(4));
        }

        if (_showAdorners && _cropSelection is { } crop)
        {
            context.DrawRectangle(null, CropPen, ClampRectToCanvas(NormalizeRect(crop.TopLeft, crop.BottomRight)));
        }

        if (_showAdorners && _rulerMeasurement is { } ruler)
        {
            DrawRuler(context, ruler.StartPoint, ruler.EndPoint);
        }
    }

    /// <summary>
    /// Starts a drag only for the left button and only when an image is loaded. Every later pointer
    /// move and release depends on the captured state set here.
    /// </summary>
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);

        if (_sourceBitmap is null || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            return;
        }

        Focus();
        // Points are clamped to the canvas, so drags that start or end on the border produce
        // geometry inside the image.
        _pointerStart = ClampPointToCanvas(e.GetPosition(this));
        _lastPoint = _pointerStart;
        _isPointerCaptured = true;
        _isDraggingSelection = false;
        // Capturing the pointer keeps move and release events coming here even when the pointer
        // leaves the control.
        e.Pointer.Capture(this);
        e.Handled = true;

        switch (ToolMode)
        {
            case ImageEditorToolMode.Select:
                // A press on empty space clears the selection, and with no drag flag set, moves in
                // Select mode do nothing.
                _selectedAnnotation = HitTest(_pointerStart);
                _isDraggingSelection = _selectedAnnotation is not null;
                _previewAnnotation = null;
                _activePenPoints = null;
                break;
            case ImageEditorToolMode.Rectangle:
                _selectedAnnotation = null;
                // Shape tools start from a zero-size preview at the press point, which
                // OnPointerMoved then stretches.
                _previewAnnotation = ImageEditorAnnotation.CreateRectangle(NormalizeRect(_pointerStart, _pointerStart));
                break;
            case ImageEditorToolMode.Ellipse:
                _selectedAnnotation = null;
                _previewAnnotation = ImageEditorAnnotation.CreateEllipse(NormalizeRect(_pointerStart, _pointerStart));
                break;
            case ImageEditorToolMode.Arrow:
                _selectedAnnotation = null;
                _previewAnnotation = ImageEditorAnnotation.CreateArrow(_pointerStart, _pointerStart);
                break;
            case ImageEditorToolMode.Pen:
                _selectedAnnotation = null;
                // The press point is the stroke's first point; CreatePen copies the list, so the
                // preview has its own point list.
                _activePenPoints = [_pointerStart];
                _previewAnnotation = ImageEditorAnnotation.CreatePen(_activePenPoints);
                break;
            case ImageEditorToolMode.Text:
                _selectedAnnotation = null;
                _activePenPoints = null;
                // The text preview is placed at the pointer and follows it while the button is
                // down.
                _previewAnnotation = ImageEditorAnnotation.CreateText(_pointerStart, _textToolContent, _textToolFontSize);
                break;
            case ImageEditorToolMode.Crop:
                _selectedAnnotation = null;
                _previewAnnotation = null;
                // A new press replaces any earlier crop selection.
                _cropSelection = NormalizeRect(_pointerStart, _pointerStart);
                break;
            case ImageEditorToolMode.Ruler:
                _selectedAnnotation = null;
                _previewAnnotation = null;
                _rulerMeasurement = (_pointerStart, _pointerStart);
                RaiseStatusChanged(BuildRulerStatus(_pointerStart, _pointerStart));
                break;
        }

        InvalidateVisual();
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);

        if (_sourceBitmap is null || !_isPointerCaptured)
        {
            return;
        }

        // The delta is taken between two clamped positions, so pointer travel outside the canvas
        // does not move a dragged annotation further.
        var current = ClampPointToCanvas(e.GetPosition(this));
        var delta = current - _lastPoint;

        // A drag that started on an annotation moves it in place, whatever the tool mode.
        if (_isDraggingSelection && _selectedAnnotation is not null)
        {
            _selectedAnnotation.Translate(delta);
        }
        else
        {
            switch (ToolMode)
            {
                case ImageEditorToolMode.Rectangle:
                    _previewAnnotation = ImageEditorAnnotation.CreateRectangle(NormalizeRect(_pointerStart, current));
                    break;
                case ImageEditorToolMode.Ellipse:
                    _previewAnnotation = ImageEditorAnnotation.CreateEllipse(NormalizeRect(_pointerStart, current));
                    break;
                case ImageEditorToolMode.Arrow:
                    _previewAnnotation = ImageEditorAnnotation.CreateArrow(_pointerStart, current);
                    break;
                case ImageEditorToolMode.Pen:
                    // A point is added only when it lies at least 1.5 units from the previous one,
                    // which keeps jitter from filling the stroke with near-duplicate points.
                    if (_activePenPoints is not null && (_activePenPoints.Count == 0 || Distance(_activePenPoints[^1], current) >= 1.5))
                    {
                        _activePenPoints.Add(current);
                        _previewAnnotation = ImageEditorAnnotation.CreatePen(_activePenPoints);
                    }
                    break;
                case ImageEditorToolMode.Text:
                    // The text origin follows the current position, so on release the text stays
                    // where the last move put it.
                    _previewAnnotation = ImageEditorAnnotation.CreateText(current, _textToolContent, _textToolFontSize);
                    break;
                case ImageEditorToolMode.Crop:
                    _cropSelection = NormalizeRect(_pointerStart, current);
                    break;
                case ImageEditorToolMode.Ruler:
                    _rulerMeasurement = (_pointerStart, current);
                    RaiseStatusChanged(BuildRulerStatus(_pointerStart, current));
                    break;
            }
        }

        _lastPoint = current;
        InvalidateVisual();
        e.Handled = true;
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);

        if (_sourceBitmap is null || !_isPointerCaptured)
        {
            return;
        }

        var current = ClampPointToCanvas(e.GetPosition(this));

        // A move-drag has no commit step; the annotation was already moved in place during the
        // drag.
        if (_isDraggingSelection)
        {
            _isDraggingSelection = false;
        }
        else
        {
            switch (ToolMode)
            {
                case ImageEditorToolMode.Rectangle:
                case ImageEditorToolMode.Ellipse:
                case ImageEditorToolMode.Arrow:
                case ImageEditorToolMode.Text:
                    // The preview is committed only when it passes IsRenderable, so a click with
                    // no drag, or blank text, adds nothing. A committed annotation becomes the
                    // selection.
                    if (_previewAnnotation is not null && _previewAnnotation.IsRenderable())
                    {
                        _annotations.Add(_previewAnnotation);
                        _selectedAnnotation = _previewAnnotation;
                    }

                    _previewAnnotation = null;
                    break;
                case ImageEditorToolMode.Pen:
                    // The stroke is rebuilt from the collected points and committed only with at
                    // least two points and a renderable extent.
                    if (_activePenPoints is not null && _activePenPoints.Count > 1)
                    {
                        var penAnnotation = ImageEditorAnnotation.CreatePen(_activePenPoints);
                        if (penAnnotation.IsRenderable())
                        {
                            _annotations.Add(penAnnotation);
                            _selectedAnnotation = penAnnotation;
                        }
                    }

                    _activePenPoints = null;
                    _previewAnnotation = null;
                    break;
                case ImageEditorToolMode.Crop:
                    _cropSelection = NormalizeRect(_pointerStart, current);
                    break;
                case ImageEditorToolMode.Ruler:
                    _rulerMeasurement = (_pointerStart, current);
                    RaiseStatusChanged(BuildRulerStatus(_pointerStart, current));
                    break;
            }
        }

        // Capture is released in every mode, and the flag set at press is cleared.
        _isPointerCaptured = false;
        e.Pointer.Capture(null);
        InvalidateVisual();
        e.Handled = true;
    }

    /// <summary>
    /// When capture is taken away, drag tracking stops; any preview or pen points stay until the
    /// next press, tool change or reset.
    /// </summary>
    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
    {
        base.OnPointerCaptureLost(e);
        _isPointerCaptured = false;
        _isDraggingSelection = false;
    }

    /// <summary>
    /// Renders the canvas at its pixel size without adorners and returns the bitmap, which the
    /// caller must dispose. The flag is restored in finally, even when rendering throws.
    /// </summary>
    private RenderTargetBitmap RenderCompositeBitmap()
    {
        var previousShowAdorners = _showAdorners;
        _showAdorners = false;
        InvalidateVisual();

        try
        {
            var source = new RenderTargetBitmap(
                new PixelSize(CanvasPixelWidth, CanvasPixelHeight),
                new Vector(96, 96));

            source.Render(this);
            return source;
        }
        finally
        {
            _showAdorners = previousShowAdorners;
            InvalidateVisual();
        }
    }

    /// <summary>
    /// The layout size follows the canvas, so Bounds in Render and pointer coordinates match canvas
    /// units. Without an image, a fixed 960 x 540 placeholder area is shown.
    /// </summary>
    private void UpdateSurfaceSize()
    {
        Width = _sourceBitmap is null ? 960 : _canvasSize.Width;
        Height = _sourceBitmap is null ? 540 : _canvasSize.Height;
    }

    /// <summary>
    /// Searches from the last-drawn annotation to the first, so where shapes overlap the one on top
    /// is picked.
    /// </summary>
    private ImageEditorAnnotation? HitTest(Point point)
    {
        for (var index = _annotations.Count - 1; index >= 0; index--)
        {
            var annotation = _annotations[index];
            if (annotation.HitTest(point))
            {
                return annotation;
            }
        }

        return null;
    }

    /// <summary>
    /// The Kind value selects which geometry fields are used. Kinds outside the five drawing tools
    /// draw nothing.
    /// </summary>
    private static void DrawAnnotation(DrawingContext context, ImageEditorAnnotation annotation, Pen pen)
    {
        switch (annotation.Kind)
        {
            case ImageEditorToolMode.Rectangle:
                context.DrawRectangle(null, pen, annotation.Bounds);
                break;
            case ImageEditorToolMode.Ellipse:
                context.DrawEllipse(null, pen, annotation.Bounds.Center, annotation.Bounds.Width / 2, annotation.Bounds.Height / 2);
                break;
            case ImageEditorToolMode.Arrow:
                DrawArrow(context, pen, annotation.StartPoint, annotation.EndPoint);
                break;
            case ImageEditorToolMode.Pen:
                DrawFreehand(context, pen, annotation.Points);
                break;
            case ImageEditorToolMode.Text:
                DrawTextAnnotation(context, annotation, pen.Brush);
                break;
        }
    }

    private void DrawRuler(DrawingContext context, Point startPoint, Point endPoint)
    {
        context.DrawLine(RulerPen, startPoint, endPoint);
        context.FillRectangle(RulerEndpointBrush, new Rect(startPoint.X - 3, startPoint.Y - 3, 6, 6));
        context.FillRectangle(RulerEndpointBrush, new Rect(endPoint.X - 3, endPoint.Y - 3, 6, 6));
    }

    /// <summary>
    /// The head's two strokes sit at 35% of the shaft length, up to 18 units, and spread to half
    /// that length on each side. A 100-unit arrow gets an 18-unit head with 9-unit sides, and a
    /// 20-unit arrow a 7-unit head with 3.5-unit sides.
    /// </summary>
    private static void DrawArrow(DrawingContext context, Pen pen, Point startPoint, Point endPoint)
    {
        context.DrawLine(pen, startPoint, endPoint);

        var delta = new Avalonia.Vector(endPoint.X - startPoint.X, endPoint.Y - startPoint.Y);
        var length = Math.Sqrt(delta.X * delta.X + delta.Y * delta.Y);
        // A zero-length arrow has no direction to build a head from, so only the degenerate line
        // is drawn.
        if (length < 0.01)
        {
            return;
        }

        var unit = delta / length;
        // Rotating the unit direction by 90 degrees gives the perpendicular used to spread the
        // head's sides.
        var normal = new Avalonia.Vector(-unit.Y, unit.X);
        var headLength = Math.Min(18, length * 0.35);
        var headWidth = headLength * 0.5;

        var arrowBase = endPoint - unit * headLength;
        var leftPoint = arrowBase + normal * headWidth;
        var rightPoint = arrowBase - normal * headWidth;

        context.DrawLine(pen, endPoint, leftPoint);
        context.DrawLine(pen, endPoint, rightPoint);
    }

    /// <summary>
    /// Draws the stroke as one open, unfilled polyline through the points in order; fewer than two
    /// points draw nothing.
    /// </summary>
    private static void DrawFreehand(DrawingContext context, Pen pen, IReadOnlyList<Point> points)
    {
        if (points.Count < 2)
        {
            return;
        }

        var geometry = new StreamGeometry();
        using (var geometryContext = geometry.Open())
        {
            geometryContext.BeginFigure(points[0], false);
            for (var index = 1; index < points.Count; index++)
            {
                geometryContext.LineTo(points[index]);
            }
        }

        context.DrawGeometry(null, pen, geometry);
    }

    /// <summary>
    /// Text takes its color from the pen's brush, so a preview is drawn in the preview color. The
    /// fallback brush covers a pen with no brush.
    /// </summary>
    private static void DrawTextAnnotation(DrawingContext context, ImageEditorAnnotation annotation, IBrush? brush)
    {
        var formattedText = CreateAnnotationText(annotation.Text, annotation.FontSize, brush ?? AnnotationPen.Brush!);
        context.DrawText(formattedText, annotation.StartPoint);
    }

    /// <summary>
    /// Blank or whitespace text is shown as the placeholder "Text", even though such an annotation
    /// is never committed.
    /// </summary>
    private static FormattedText CreateAnnotationText(string text, double fontSize, IBrush brush)
    {
        return new FormattedText(
            string.IsNullOrWhiteSpace(text) ? "Text" : text,
            CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            AnnotationTextTypeface,
            fontSize,
            brush);
    }

    /// <summary>
    /// Bounds come from measuring the formatted text, with each side at least 1 unit so a
    /// measurement of zero still leaves a box that can be hit.
    /// </summary>
    private static Rect CreateTextBounds(Point origin, string text, double fontSize)
    {
        var formattedText = CreateAnnotationText(text, fontSize, AnnotationPen.Brush!);
        return new Rect(origin, new Avalonia.Size(Math.Max(1, formattedText.Width), Math.Max(1, formattedText.Height)));
    }

    /// <summary>
    /// Resolves the trimmed path to a full path and forces a .png extension, adding one when the
    /// path has none.
    /// </summary>
    private static string NormalizeSavePath(string path)
    {
        var fullPath = Path.GetFullPath(path.Trim());
        return Path.ChangeExtension(fullPath, ".png");
    }

    /// <summary>
    /// Builds a rectangle from two corners given in any order, so the size is never negative.
    /// Corners (10, 20) and (4, 5) give (4, 5, 6, 15).
    /// </summary>
    private static Rect NormalizeRect(Point a, Point b)
    {
        return new Rect(
            Math.Min(a.X, b.X),
            Math.Min(a.Y, b.Y),
            Math.Abs(a.X - b.X),
            Math.Abs(a.Y - b.Y));
    }

    /// <summary>
    /// Clamps each edge to the canvas separately. On a 100 x 80 canvas, (-10, 70, 50, 30) becomes
    /// (0, 70, 40, 10), and a rectangle fully outside becomes empty.
    /// </summary>
    private Rect ClampRectToCanvas(Rect rect)
    {
        var x = Math.Clamp(rect.X, 0, _canvasSize.Width);
        var y = Math.Clamp(rect.Y, 0, _canvasSize.Height);
        var right = Math.Clamp(rect.Right, 0, _canvasSize.Width);
        var bottom = Math.Clamp(rect.Bottom, 0, _canvasSize.Height);

        return new Rect(x, y, Math.Max(0, right - x), Math.Max(0, bottom - y));
    }

    private Point ClampPointToCanvas(Point point)
    {
        return new Point(
            Math.Clamp(point.X, 0, _canvasSize.Width),
            Math.Clamp(point.Y, 0, _canvasSize.Height));
    }

    /// <summary>
    /// Scales position and size about the canvas origin, so a rectangle stays over the same content
    /// when the canvas is resized.
    /// </summary>
    private static Rect ScaleRect(Rect rect, double scaleX, double scaleY)
    {
        return new Rect(
            rect.X * scaleX,
            rect.Y * scaleY,
            rect.Width * scaleX,
            rect.Height * scaleY);
    }

    private static double Distance(Point first, Point second)
    {
        var dx = first.X - second.X;
        var dy = first.Y - second.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Projects the point onto the segment and clamps the projection to the segment's ends.
    /// Segments shorter than about 0.03 units are treated as a single point.
    /// </summary>
    private static double DistanceToSegment(Point point, Point segmentStart, Point segmentEnd)
    {
        var segment = segmentEnd - segmentStart;
        var lengthSquared = segment.X * segment.X + segment.Y * segment.Y;
        if (lengthSquared <= 0.001)
        {
            return Distance(point, segmentStart);
        }

        var fromStart = point - segmentStart;
        // t is the projection's position along the segment, from 0 at the start to 1 at the end.
        // Clamping it makes points beyond either end measure to that endpoint.
        var t = (fromStart.X * segment.X + fromStart.Y * segment.Y) / lengthSquared;
        t = Math.Clamp(t, 0, 1);
        var projection = segmentStart + segment * t;
        return Distance(point, projection);
    }

    /// <summary>
    /// Distance and signed offsets are formatted with two decimals in the current culture; dx and
    /// dy are negative when the end lies left of or above the start.
    /// </summary>
    private static string BuildRulerStatus(Point start, Point end)
    {
        var distance = Distance(start, end);
        var deltaX = end.X - start.X;
        var deltaY = end.Y - start.Y;
        return $"Ruler: {distance:F2} px | dx {deltaX:F2} px | dy {deltaY:F2} px";
    }

    private void RaiseStatusChanged(string message)
    {
        StatusChanged?.Invoke(this, message);
    }

    /// <summary>
    /// One annotation of any kind. Rectangle and ellipse use Bounds; arrow uses StartPoint and
    /// EndPoint; pen uses Points; text uses StartPoint as its origin, with Bounds as its measured
    /// box.
    /// </summary>
    private sealed class ImageEditorAnnotation
    {
        /// <summary>
        /// The tool-mode enum doubles as the kind, so the Select, Crop and Ruler values fall to the
        /// default branches of the switches below.
        /// </summary>
        public ImageEditorToolMode Kind { get; init; }

        public List<Point> Points { get; init; } = new();

        public Rect Bounds { get; set; }

        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }

        public string Text { get; set; } = string.Empty;

        public double FontSize { get; set; } = DefaultTextFontSize;

        public static ImageEditorAnnotation CreateRectangle(Rect bounds) =>
            new() { Kind = ImageEditorToolMode.Rectangle, Bounds = bounds };

        public static ImageEditorAnnotation CreateEllipse(Rect bounds) =>
            new() { Kind = ImageEditorToolMode.Ellipse, Bounds = bounds };

        public static ImageEditorAnnotation CreateArrow(Point startPoint, Point endPoint) =>
            new() { Kind = ImageEditorToolMode.Arrow, StartPoint = startPoint, EndPoint = endPoint };

        /// <summary>
        /// The points are copied with ToList, so changing the caller's list later does not change
        /// this annotation.
        /// </summary>
        public static ImageEditorAnnotation CreatePen(IEnumerable<Point> points) =>
            new() { Kind = ImageEditorToolMode.Pen, Points = points.ToList() };

        /// <summary>
        /// Bounds are measured with the given size, while the stored FontSize falls back to the
        /// default when that size is not positive.
        /// </summary>
        public static ImageEditorAnnotation CreateText(Point origin, string text, double fontSize) =>
            new()
            {
                Kind = ImageEditorToolMode.Text,
                StartPoint = origin,
                Bounds = CreateTextBounds(origin, text, fontSize),
                Text = text ?? string.Empty,
                FontSize = fontSize <= 0 ? DefaultTextFontSize : fontSize
            };

        /// <summary>
        /// Moves every coordinate of the annotation by delta. Text must move both its origin and
        /// its bounds, or hit-testing would drift from the drawn text.
        /// </summary>
        public void Translate(Avalonia.Vector delta)
        {
            switch (Kind)
            {
                case ImageEditorToolMode.Rectangle:
                case ImageEditorToolMode.Ellipse:
                    Bounds = Bounds.Translate(delta);
                    break;
                case ImageEditorToolMode.Arrow:
                    StartPoint += delta;
                    EndPoint += delta;
                    break;
                case ImageEditorToolMode.Pen:
                    for (var index = 0; index < Points.Count; index++)
                    {
                        Points[index] += delta;
                    }
                    break;
                case ImageEditorToolMode.Text:
                    StartPoint += delta;
                    Bounds = Bounds.Translate(delta);
                    break;
            }
        }

        /// <summary>
        /// Scales coordinates in place about the canvas origin, by a separate factor per axis.
        /// </summary>
        public void Scale(double scaleX, double scaleY)
        {
            switch (Kind)
            {
                case ImageEditorToolMode.Rectangle:
                case ImageEditorToolMode.Ellipse:
                    Bounds = new Rect(
                        Bounds.X * scaleX,
                        Bounds.Y * scaleY,
                        Bounds.Width * scaleX,
                        Bounds.Height * scaleY);
                    break;
                case ImageEditorToolMode.Arrow:
                    StartPoint = new Point(StartPoint.X * scaleX, StartPoint.Y * scaleY);
                    EndPoint = new Point(EndPoint.X * scaleX, EndPoint.Y * scaleY);
                    break;
                case ImageEditorToolMode.Pen:
                    for (var index = 0; index < Points.Count; index++)
                    {
                        Points[index] = new Point(Points[index].X * scaleX, Points[index].Y * scaleY);
                    }
                    break;
                case ImageEditorToolMode.Text:
                    StartPoint = new Point(StartPoint.X * scaleX, StartPoint.Y * scaleY);
                    // Text does not stretch: the font grows by the larger factor and the bounds
                    // are measured again. Scaling by 2 and 0.5 turns a 28-unit font into 56.
                    FontSize *= Math.Max(scaleX, scaleY);
                    Bounds = CreateTextBounds(StartPoint, Text, FontSize);
                    break;
            }
        }

        /// <summary>
        /// Arrow and pen bounds are computed from their points; the other kinds return their stored
        /// Bounds.
        /// </summary>
        public Rect GetBounds()
        {
            return Kind switch
            {
                ImageEditorToolMode.Rectangle => Bounds,
                ImageEditorToolMode.Ellipse => Bounds,
                ImageEditorToolMode.Arrow => NormalizeRect(StartPoint, EndPoint),
                ImageEditorToolMode.Pen => GetPointsBounds(),
                ImageEditorToolMode.Text => Bounds,
                _ => Bounds
            };
        }

        /// <summary>
        /// Minimum sizes for committing a drag: 3 x 3 for boxes, 6 units for arrows, and a combined
        /// width plus height of 4 for strokes. Text needs a non-whitespace string.
        /// </summary>
        public bool IsRenderable()
        {
            return Kind switch
            {
                ImageEditorToolMode.Rectangle => Bounds.Width >= 3 && Bounds.Height >= 3,
                ImageEditorToolMode.Ellipse => Bounds.Width >= 3 && Bounds.Height >= 3,
                ImageEditorToolMode.Arrow => Distance(StartPoint, EndPoint) >= 6,
                ImageEditorToolMode.Pen => Points.Count > 1 && GetPointsBounds().Width + GetPointsBounds().Height >= 4,
                ImageEditorToolMode.Text => !string.IsNullOrWhiteSpace(Text),
                _ => false
            };
        }

        /// <summary>
        /// A stroke counts as inside when any point lies in the viewport, or when its bounding box
        /// overlaps it. Other kinds test only their bounds.
        /// </summary>
        public bool Intersects(Rect viewport)
        {
            return Kind switch
            {
                ImageEditorToolMode.Pen => Points.Any(viewport.Contains) || GetBounds().Intersects(viewport),
                ImageEditorToolMode.Text => GetBounds().Intersects(viewport),
                _ => GetBounds().Intersects(viewport)
            };
        }

        /// <summary>
        /// Rectangles, ellipses and text are hit anywhere inside their bounds grown by 8 units,
        /// interior included. Arrows and strokes need the point within 8 units of a line segment.
        /// </summary>
        public bool HitTest(Point point)
        {
            return Kind switch
            {
                ImageEditorToolMode.Rectangle => Bounds.Inflate(8).Contains(point),
                ImageEditorToolMode.Ellipse => Bounds.Inflate(8).Contains(point),
                ImageEditorToolMode.Arrow => DistanceToSegment(point, StartPoint, EndPoint) <= 8,
                ImageEditorToolMode.Pen => HitTestPen(point, 8),
                ImageEditorToolMode.Text => Bounds.Inflate(8).Contains(point),
                _ => false
            };
        }

        /// <summary>
        /// An empty stroke returns the default empty rectangle at the origin.
        /// </summary>
        private Rect GetPointsBounds()
        {
            if (Points.Count == 0)
            {
                return default;
            }

            var left = Points.Min(point => point.X);
            var top = Points.Min(point => point.Y);
            var right = Points.Max(point => point.X);
            var bottom = Points.Max(point => point.Y);
            return new Rect(left, top, Math.Max(0, right - left), Math.Max(0, bottom - top));
        }

        /// <summary>
        /// A single point is tested as a dot. Otherwise each consecutive pair is tested as a
        /// segment, and the test stops at the first segment within the threshold.
        /// </summary>
        private bool HitTestPen(Point point, double threshold)
        {
            if (Points.Count == 0)
            {
                return false;
            }

            if (Points.Count == 1)
            {
                return Distance(point, Points[0]) <= threshold;
            }

            for (var index = 1; index < Points.Count; index++)
            {
                if (DistanceToSegment(point, Points[index - 1], Points[index]) <= threshold)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
