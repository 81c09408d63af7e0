/*
 * Routes the image tab's buttons to the editor surface and shows each result in one status line.
 * Most handlers read text boxes, check that the values are numbers, then pass them to the surface,
 * which returns the message to show. OCR saves the current picture to a temporary PNG and hands
 * its path to the OCR service. The QR and barcode buttons encode text with ZXing into a bit
 * matrix, draw that matrix as a black-and-white bitmap, and load the bitmap into the surface.
 */
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Ralvavel.Notes.Core.Services;
using ZXing;
using ZXing.Common;

namespace Ralvavel.Notes.UI.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// Created with the view and reused by each OCR run.
    /// </summary>
    private readonly ImageOcrService _imageOcr = new();

    private void UpdateImageToolStatus(string message)
    {
        ImageToolStatusText.Text = message;
    }

    /// <summary>
    /// Messages the surface raises by itself end up in the same status line as the button results.
    /// </summary>
    private void OnImageEditorStatusChanged(object? sender, string message)
    {
        UpdateImageToolStatus(message);
    }

    /// <summary>
    /// As an async void handler, this method has no caller to receive an error, so the catch turns
    /// any load failure into a status message.
    /// </summary>
    private async void OnImageOpen(object? sender, RoutedEventArgs e)
    {
        try
        {
            UpdateImageToolStatus(await ImageEditorSurface.LoadImageAsync(ImageOpenPathTextBox.Text ?? string.Empty));
        }
        catch (Exception ex)
        {
            // A file that is not a decodable image throws from the bitmap decoder.
            UpdateImageToolStatus($"Could not open the image: {ex.Message}");
        }
    }

    private void OnImageNewBlank(object? sender, RoutedEventArgs e)
    {
        UpdateImageToolStatus(ImageEditorSurface.CreateBlankImage());
    }

    /// <summary>
    /// An empty save box gets the default path next to the opened image; the path used is written
    /// back into the box.
    /// </summary>
    private async void OnImageSave(object? sender, RoutedEventArgs e)
    {
        var savePath = string.IsNullOrWhiteSpace(ImageSavePathTextBox.Text)
            ? BuildDefaultImageSavePath(ImageOpenPathTextBox.Text ?? string.Empty)
            : NormalizeImageSavePath(ImageSavePathTextBox.Text);
        ImageSavePathTextBox.Text = savePath;
        UpdateImageToolStatus(await ImageEditorSurface.SaveImageAsync(savePath));
    }

    private void OnImageToolModeChanged(object? sender, SelectionChangedEventArgs e)
    {
        // The mode is applied to the surface before its hint replaces the status, so the hint
        // matches the active tool.
        SetSelectedImageToolMode(GetSelectedImageToolMode());
        UpdateImageToolStatus(GetSelectedImageToolStatusMessage());
    }

    private void OnImageResizeScaleChanged(object? sender, RangeBaseValueChangedEventArgs e)
    {
        // Only the label follows the slider; the image changes when Resize is pressed. Format 0
        // rounds, so 37.6 shows as 38 %.
        ImageResizeScaleValueTextBlock.Text = $"{e.NewValue:0} %";
    }

    private void OnImageResize(object? sender, RoutedEventArgs e)
    {
        // The slider holds percent; dividing by 100 gives the factor, so 150 becomes 1.5.
        UpdateImageToolStatus(ImageEditorSurface.ResizeCanvasByScale(ImageResizeScaleSlider.Value / 100d));
    }

    private void OnImageStretch(object? sender, RoutedEventArgs e)
    {
        // Both fields must parse. If either fails, the surface is left untouched.
        if (!TryParseImageEditorNumber(ImageStretchXPercentTextBox.Text, out var xPercent) ||
            !TryParseImageEditorNumber(ImageStretchYPercentTextBox.Text, out var yPercent))
        {
            UpdateImageToolStatus("Stretch X and Y must be numbers (percent).");
            return;
        }

        // Percent becomes a factor: 200 in X and 50 in Y stretch by 2.0 and 0.5.
        UpdateImageToolStatus(ImageEditorSurface.StretchCanvas(xPercent / 100d, yPercent / 100d));
    }

    private void OnImageSkew(object? sender, RoutedEventArgs e)
    {
        if (!TryParseImageEditorNumber(ImageSkewXDegreesTextBox.Text, out var xDegrees) ||
            !TryParseImageEditorNumber(ImageSkewYDegreesTextBox.Text, out var yDegrees))
        {
            UpdateImageToolStatus("Skew X and Y must be numbers (degrees).");
            return;
        }

        // Degrees are passed as typed, without the division by 100 that stretch uses.
        UpdateImageToolStatus(ImageEditorSurface.ApplySkew(xDegrees, yDegrees));
    }

    private void OnImageSetTextOptions(object? sender, RoutedEventArgs e)
    {
        if (!TryParseImageEditorNumber(ImageTextFontSizeTextBox.Text, out var fontSize))
        {
            UpdateImageToolStatus("Font size must be a number.");
            return;
        }

        // This only stores the text and size; nothing is drawn until the Text tool is used on the
        // image.
        ImageEditorSurface.SetTextToolOptions(ImageTextInputTextBox.Text, fontSize);
        UpdateImageToolStatus("Text tool options set. Choose the Text tool and click on the image to place it.");
    }

    private void OnImageApplyCrop(object? sender, RoutedEventArgs e)
    {
        UpdateImageToolStatus(ImageEditorSurface.ApplyCrop());
    }

    private void OnImageDeleteSelected(object? sender, RoutedEventArgs e)
    {
        UpdateImageToolStatus(ImageEditorSurface.DeleteSelectedAnnotation());
    }

    private void OnImageClearAnnotations(object? sender, RoutedEventArgs e)
    {
        UpdateImageToolStatus(ImageEditorSurface.ClearAnnotations());
    }

    /// <summary>
    /// The current image, with its edits, is saved to a temporary PNG for tesseract, then deleted.
    /// </summary>
    private async void OnImageRunOcr(object? sender, RoutedEventArgs e)
    {
        // Without an image, nothing is saved and no temporary file exists to delete.
        if (!ImageEditorSurface.HasImage)
        {
            UpdateImageToolStatus("Open or create an image before running OCR.");
            return;
        }

        // A fresh GUID, written as 32 hex digits, gives each run its own file name in the temp
        // folder.
        var ocrPath = Path.Combine(Path.GetTempPath(), $"ralvavel-ocr-{Guid.NewGuid():N}.png");
        try
        {
            // The save's own status message is dropped, because the OCR messages replace it.
            await ImageEditorSurface.SaveImageAsync(ocrPath);
            UpdateImageToolStatus("Running OCR...");
            ImageOcrOutputTextBox.Text = await _imageOcr.ExtractTextAsync(ocrPath);
            UpdateImageToolStatus("OCR finished.");
        }
        catch (InvalidOperationException ex)
        {
            // Only InvalidOperationException becomes a status message; any other exception still
            // leaves the handler after the finally block runs.
            UpdateImageToolStatus(ex.Message);
        }
        finally
        {
            // This runs on success and failure alike; File.Delete does nothing when the save never
            // created the file.
            File.Delete(ocrPath);
        }
    }

    private void OnImageGenerateQrCode(object? sender, RoutedEventArgs e)
    {
        GenerateImageCode(BarcodeFormat.QR_CODE, "QR code");
    }

    private void OnImageGenerateBarcode(object? sender, RoutedEventArgs e)
    {
        // Code 128 is a one-row format, so GenerateImageCode also reads a bar height for it.
        GenerateImageCode(BarcodeFormat.CODE_128, "barcode");
    }

    /// <summary>
    /// ZXing encodes at one pixel per module (quiet zone included); each module is then drawn
    /// module-size pixels wide. QR modules are square; a barcode is encoded one row high and drawn
    /// bar-height pixels tall.
    /// </summary>
    private void GenerateImageCode(BarcodeFormat format, string label)
    {
        var text = ImageCodeInputTextBox.Text ?? string.Empty;
        if (string.IsNullOrWhiteSpace(text))
        {
            UpdateImageToolStatus($"Enter the text for the {label} first.");
            return;
        }

        // Module size is the pixel width of every module, and for QR also its height.
        if (!TryParseImageEditorInteger(ImageCodeModuleSizeTextBox.Text, out var moduleSize) || moduleSize <= 0)
        {
            UpdateImageToolStatus("Module size must be a whole number of pixels greater than zero.");
            return;
        }

        // QR keeps square modules; only a barcode replaces this height with the bar-height box,
        // and a failed parse there returns before it is used.
        var moduleHeight = moduleSize;
        if (format != BarcodeFormat.QR_CODE &&
            (!TryParseImageEditorInteger(ImageBarcodeHeightTextBox.Text, out moduleHeight) || moduleHeight <= 0))
        {
            UpdateImageToolStatus("Bar height must be a whole number of pixels greater than zero.");
            return;
        }

        BitMatrix matrix;
        try
        {
            // Width 0 asks ZXing for its smallest output, so each matrix cell is one module.
            matrix = new MultiFormatWriter().encode(text, format, 0, format == BarcodeFormat.QR_CODE ? 0 : 1);
        }
        catch (Exception ex) when (ex is ArgumentException or WriterException)
        {
            // Code 128 rejects characters outside its set; QR rejects text beyond its capacity.
            UpdateImageToolStatus($"Could not encode the {label}: {ex.Message}");
            return;
        }

        // The bitmap replaces the surface's image, and the label text is passed along with it.
        UpdateImageToolStatus(ImageEditorSurface.LoadBitmap(RenderBitMatrix(matrix, moduleSize, moduleHeight), $"the {label} generator"));
    }

    private static WriteableBitmap RenderBitMatrix(BitMatrix matrix, int moduleWidth, int moduleHeight)
    {
        // Worked example: a 100 by 1 barcode matrix with module width 4 and bar height 60 becomes
        // a 400 by 60 pixel bitmap.
        var width = matrix.Width * moduleWidth;
        var height = matrix.Height * moduleHeight;
        // Every pixel is written fully opaque, so premultiplied alpha leaves the colour bytes
        // unchanged.
        var bitmap = new WriteableBitmap(new PixelSize(width, height), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul);
        using (var framebuffer = bitmap.Lock())
        {
            // RowBytes can exceed width times 4; any padding bytes at the end of a row stay zero.
            var pixels = new byte[framebuffer.RowBytes * height];
            for (var y = 0; y < height; y++)
            {
                // Integer division maps each pixel back to its cell: with module width 4, pixels 8
                // to 11 all read column 2.
                for (var x = 0; x < width; x++)
                {
                    // A set bit is a dark module: black, otherwise white; both opaque.
                    var value = matrix[x / moduleWidth, y / moduleHeight] ? (byte)0 : (byte)255;
                    // Each row starts at y times RowBytes and holds 4 bytes per pixel in blue,
                    // green, red, alpha order.
                    var index = (y * framebuffer.RowBytes) + (x * 4);
                    pixels[index] = value;
                    pixels[index + 1] = value;
                    pixels[index + 2] = value;
                    pixels[index + 3] = 255;
                }
            }

            // The whole buffer is copied in one step while the framebuffer is still locked; the
            // using block releases the lock afterwards.
            Marshal.Copy(pixels, 0, framebuffer.Address, pixels.Length);
        }

        return bitmap;
    }
}
