/*
 * Drives the image tools panel with images rendered in the test and checks the results in the
 * saved files. ShowImagePanelAsync builds a view model under the instance's folder, opens the
 * panel and flushes the dispatcher. OpenAsync renders a control to a PNG and opens it through the
 * panel. SaveAsync saves the edited image and reloads it from the save path. The tests resize and
 * skew an image, run OCR, round-trip a QR code through ZXing, and feed bad numbers to confirm the
 * validation messages.
 */
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Ralvavel.Notes.UI;
using Ralvavel.Notes.UI.Views;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace RalvavelNotes.Tests.UI;

public class ImageToolsTests : UiTest
{
    /// <summary>
    /// The "N" format gives a GUID without hyphens, so each test instance writes into its own
    /// folder.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "ralvavel-image-" + Guid.NewGuid().ToString("N"));

    private async Task<MainView> ShowImagePanelAsync()
    {
        var vm = await App.CreateMainViewModelAsync(Path.Combine(_dir, "data"));
        var view = new MainView { DataContext = vm };
        new Window { Content = view, Width = 1400, Height = 900 }.Show();
        vm.OpenImageToolsWindow();
        // Pending dispatcher jobs are run so that the panel's queued UI work has completed before
        // callers look up its controls.
        Dispatcher.UIThread.RunJobs();
        return view;
    }

    private static T Get<T>(MainView view, string name) where T : Control => view.FindControl<T>(name)!;

    /// <summary>
    /// This can be null, so callers compare with "== true" after "?.".
    /// </summary>
    private static string? Status(MainView view) => Get<TextBlock>(view, "ImageToolStatusText").Text;

    private async Task<MainView> OpenAsync(Control content, int width, int height, string name)
    {
        // The folder is created here because bitmap.Save writes into it before the view model is
        // created.
        Directory.CreateDirectory(_dir);
        var path = Path.Combine(_dir, name);
        content.Measure(new Size(width, height));
        // The control has to be measured and arranged at the bitmap size before Render can draw it
        // at that size.
        content.Arrange(new Rect(0, 0, width, height));
        var bitmap = new RenderTargetBitmap(new PixelSize(width, height));
        bitmap.Render(content);
        bitmap.Save(path);

        var view = await ShowImagePanelAsync();
        Get<TextBox>(view, "ImageOpenPathTextBox").Text = path;
        Press(view, "Image tools", "Open");
        // The image loads asynchronously, so the wait polls the status, and the jobs run
        // afterwards let the view catch up.
        await Until(() => Status(view)?.StartsWith("Loaded image") == true, 30);
        Dispatcher.UIThread.RunJobs();
        return view;
    }

    private static async Task<Bitmap> SaveAsync(MainView view)
    {
        Press(view, "Image tools", "Save");
        await Until(() => Status(view)?.StartsWith("Saved edited image") == true, 30);
        // The result is read from whatever path the save box holds after saving, and the caller
        // disposes the returned bitmap.
        return new Bitmap(Get<TextBox>(view, "ImageSavePathTextBox").Text!);
    }

    [AvaloniaFact]
    public async Task OpenResizeSkewAndSaveNextToTheOpenedImage()
    {
        // The 200x100 image halves to 100 x 50 at a 50 percent scale.
        var view = await OpenAsync(new Border { Background = Brushes.SteelBlue }, 200, 100, "photo.png");

        Get<Slider>(view, "ImageResizeScaleSlider").Value = 50;
        Assert.Equal("50 %", Get<TextBlock>(view, "ImageResizeScaleValueTextBlock").Text);
        Press(view, "Image tools", "Resize");
        Assert.Equal("Resized canvas to 100 x 50.", Status(view));

        Get<TextBox>(view, "ImageSkewXDegreesTextBox").Text = "90";
        Press(view, "Image tools", "Skew");
        // An angle of 90 is rejected, and the message gives the accepted range of -89 to 89
        // degrees.
        Assert.Equal("Skew angles must be between -89 and 89 degrees.", Status(view));
        Get<TextBox>(view, "ImageSkewXDegreesTextBox").Text = "30";
        Press(view, "Image tools", "Skew");
        Assert.StartsWith("Applied skew", Status(view));

        using var saved = await SaveAsync(view);
        // With no save path chosen, the file goes next to the opened image with "-edited" added
        // before the extension.
        Assert.Equal(Path.Combine(_dir, "photo-edited.png"), Get<TextBox>(view, "ImageSavePathTextBox").Text);
        // 100 + tan(30 deg) * 50 = 128.9, rounded up.
        Assert.Equal(new PixelSize(129, 50), saved.PixelSize);
    }

    [AvaloniaFact]
    public async Task OcrReadsTheTextOfTheCurrentImage()
    {
        // Large black text on white with padding gives the OCR clear glyphs in a 560x130 image.
        var text = new TextBlock { Text = "HELLO WORLD", FontSize = 64, Foreground = Brushes.Black, Background = Brushes.White, Padding = new Thickness(20) };
        var view = await OpenAsync(text, 560, 130, "hello.png");

        Press(view, "Image tools", "OCR");
        await Until(() => Status(view)?.StartsWith("OCR finished") == true, 30);
        // Contains lets the OCR output carry other characters around the phrase.
        Assert.Contains("HELLO WORLD", Get<TextBox>(view, "ImageOcrOutputTextBox").Text);
    }

    [AvaloniaFact]
    public async Task QrCodeDecodesBackToItsText()
    {
        var view = await ShowImagePanelAsync();
        Get<TextBox>(view, "ImageCodeInputTextBox").Text = "Ralvavel QR 42";
        Get<TextBox>(view, "ImageCodeModuleSizeTextBox").Text = "6";
        // No file is opened. The QR code command itself makes the generated code the current
        // image.
        Press(view, "Image tools", "QR code");
        Dispatcher.UIThread.RunJobs();
        Assert.StartsWith("Loaded image from the QR code", Status(view));

        Get<TextBox>(view, "ImageSavePathTextBox").Text = Path.Combine(_dir, "qr.png");
        using var saved = await SaveAsync(view);
        var (w, h) = (saved.PixelSize.Width, saved.PixelSize.Height);
        // There are four bytes per pixel with a stride of w * 4. The array is pinned so that its
        // address stays fixed while CopyPixels writes into it.
        var pixels = new byte[w * h * 4];
        var handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        saved.CopyPixels(new PixelRect(0, 0, w, h), handle.AddrOfPinnedObject(), pixels.Length, w * 4);
        handle.Free();

        // The buffer is read as 32-bit BGRA and binarized before decoding. result?.Text turns a
        // failed decode into a failed assertion.
        var source = new RGBLuminanceSource(pixels, w, h, RGBLuminanceSource.BitmapFormat.BGRA32);
        var result = new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(source)));
        Assert.Equal("Ralvavel QR 42", result?.Text);
    }

    [AvaloniaFact]
    public async Task BadNumbersAreReported()
    {
        var view = await ShowImagePanelAsync();
        // A blank canvas is created first, so Stretch has an image and the failure comes from the
        // non-numeric X value.
        Press(view, "Image tools", "New blank");
        Get<TextBox>(view, "ImageStretchXPercentTextBox").Text = "wide";
        Press(view, "Image tools", "Stretch");
        Assert.Equal("Stretch X and Y must be numbers (percent).", Status(view));

        Get<TextBox>(view, "ImageCodeInputTextBox").Text = "123";
        Get<TextBox>(view, "ImageCodeModuleSizeTextBox").Text = "big";
        Press(view, "Image tools", "Barcode");
        // A non-numeric module size is rejected even though the code input "123" is valid.
        Assert.Equal("Module size must be a whole number of pixels greater than zero.", Status(view));
    }
}
