using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Ralvavel.Notes.UI;
using Ralvavel.Notes.UI.Views;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace RalvavelNotes.Tests.UI;

public class ImageToolsTests
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "ralvavel-image-" + Guid.NewGuid().ToString("N"));

    private async Task<MainView> ShowImagePanelAsync()
    {
        var vm = await App.CreateMainViewModelAsync(Path.Combine(_dir, "data"));
        var view = new MainView { DataContext = vm };
        new Window { Content = view, Width = 1400, Height = 900 }.Show();
        vm.OpenImageToolsWindow();
        Dispatcher.UIThread.RunJobs();
        return view;
    }

    private static T Get<T>(MainView view, string name) where T : Control => view.FindControl<T>(name)!;

    private static string? Status(MainView view) => Get<TextBlock>(view, "ImageToolStatusText").Text;

    private static void Click(MainView view, string content)
    {
        var panel = Get<Control>(view, "ImageEditorSurface").GetVisualAncestors().OfType<Border>().First(b => b.Classes.Contains("toolPanel"));
        panel.GetLogicalDescendants().OfType<Button>().Single(b => (string?)b.Content == content)
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
    }

    private static async Task WaitForStatusAsync(MainView view, string start)
    {
        for (var i = 0; i < 600 && Status(view)?.StartsWith(start) != true; i++)
        {
            await Task.Delay(50);
            Dispatcher.UIThread.RunJobs();
        }

        Assert.StartsWith(start, Status(view));
    }

    private async Task<MainView> OpenAsync(Control content, int width, int height, string name)
    {
        Directory.CreateDirectory(_dir);
        var path = Path.Combine(_dir, name);
        content.Measure(new Size(width, height));
        content.Arrange(new Rect(0, 0, width, height));
        var bitmap = new RenderTargetBitmap(new PixelSize(width, height));
        bitmap.Render(content);
        bitmap.Save(path);

        var view = await ShowImagePanelAsync();
        Get<TextBox>(view, "ImageOpenPathTextBox").Text = path;
        Click(view, "Open");
        await WaitForStatusAsync(view, "Loaded image");
        return view;
    }

    private static async Task<Bitmap> SaveAsync(MainView view)
    {
        Click(view, "Save");
        await WaitForStatusAsync(view, "Saved edited image");
        return new Bitmap(Get<TextBox>(view, "ImageSavePathTextBox").Text!);
    }

    [AvaloniaFact]
    public async Task OpenResizeSkewAndSaveNextToTheOpenedImage()
    {
        var view = await OpenAsync(new Border { Background = Brushes.SteelBlue }, 200, 100, "photo.png");

        Get<Slider>(view, "ImageResizeScaleSlider").Value = 50;
        Assert.Equal("50 %", Get<TextBlock>(view, "ImageResizeScaleValueTextBlock").Text);
        Click(view, "Resize");
        Assert.Equal("Resized canvas to 100 x 50.", Status(view));

        Get<TextBox>(view, "ImageSkewXDegreesTextBox").Text = "30";
        Click(view, "Skew");
        Assert.StartsWith("Applied skew", Status(view));

        using var saved = await SaveAsync(view);
        Assert.Equal(Path.Combine(_dir, "photo-edited.png"), Get<TextBox>(view, "ImageSavePathTextBox").Text);
        // 100 + tan(30 deg) * 50 = 128.9, rounded up.
        Assert.Equal(new PixelSize(129, 50), saved.PixelSize);
    }

    [AvaloniaFact]
    public async Task OcrReadsTheTextOfTheCurrentImage()
    {
        var text = new TextBlock { Text = "HELLO WORLD", FontSize = 64, Foreground = Brushes.Black, Background = Brushes.White, Padding = new Thickness(20) };
        var view = await OpenAsync(text, 560, 130, "hello.png");

        Click(view, "OCR");
        await WaitForStatusAsync(view, "OCR finished");
        Assert.Contains("HELLO WORLD", Get<TextBox>(view, "ImageOcrOutputTextBox").Text);
    }

    [AvaloniaFact]
    public async Task QrCodeDecodesBackToItsText()
    {
        var view = await ShowImagePanelAsync();
        Get<TextBox>(view, "ImageCodeInputTextBox").Text = "Ralvavel QR 42";
        Get<TextBox>(view, "ImageCodeModuleSizeTextBox").Text = "6";
        Click(view, "QR code");
        Assert.StartsWith("Loaded image from the QR code", Status(view));

        Get<TextBox>(view, "ImageSavePathTextBox").Text = Path.Combine(_dir, "qr.png");
        using var saved = await SaveAsync(view);
        var (w, h) = (saved.PixelSize.Width, saved.PixelSize.Height);
        var pixels = new byte[w * h * 4];
        var handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        saved.CopyPixels(new PixelRect(0, 0, w, h), handle.AddrOfPinnedObject(), pixels.Length, w * 4);
        handle.Free();

        var source = new RGBLuminanceSource(pixels, w, h, RGBLuminanceSource.BitmapFormat.BGRA32);
        var result = new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(source)));
        Assert.Equal("Ralvavel QR 42", result?.Text);
    }

    [AvaloniaFact]
    public async Task BadNumbersAreReported()
    {
        var view = await ShowImagePanelAsync();
        Click(view, "New blank");
        Get<TextBox>(view, "ImageStretchXPercentTextBox").Text = "wide";
        Click(view, "Stretch");
        Assert.Equal("Stretch X and Y must be numbers (percent).", Status(view));

        Get<TextBox>(view, "ImageCodeInputTextBox").Text = "123";
        Get<TextBox>(view, "ImageCodeModuleSizeTextBox").Text = "big";
        Click(view, "Barcode");
        Assert.Equal("Module size must be a whole number of pixels greater than zero.", Status(view));
    }
}
