using System.Net;
using System.Text;
using Markdig;

namespace Ralvavel.Notes.Core.Conversion;

public static class MarkdownConversionService
{
    private static readonly MarkdownPipeline Pipeline = new MarkdownPipelineBuilder()
        .UseAdvancedExtensions()
        .Build();

    /// <summary>
    /// Documents/RalvavelNotes/Exports, or the same under local application data when the platform
    /// has no Documents folder.
    /// </summary>
    public static string DefaultExportFolder
    {
        get
        {
            var baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
            if (string.IsNullOrWhiteSpace(baseFolder))
            {
                baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }

            return Path.Combine(baseFolder, "RalvavelNotes", "Exports");
        }
    }

    /// <summary>
    /// Returns only the HTML body fragment (no html or head element); the preview and the export
    /// both use it.
    /// </summary>
    public static string ToHtml(string markdown) => Markdown.ToHtml(markdown ?? string.Empty, Pipeline);

    /// <summary>
    /// Builds a full HTML document. With IncludeCssInHtml set, the text of CssFilePath (when the file
    /// exists) and then CssStyles go into a style element in the head.
    /// </summary>
    private static string ToHtmlDocument(string title, string markdown, ConversionOptions? options = null)
    {
        var html = new StringBuilder();
        html.AppendLine("<!DOCTYPE html>");
        html.AppendLine("<html>");
        html.AppendLine("<head>");
        html.AppendLine("<meta charset=\"utf-8\">");
        html.AppendLine($"<title>{WebUtility.HtmlEncode(title)}</title>");

        var css = options is { IncludeCssInHtml: true } ? ReadCss(options) : string.Empty;
        if (css.Length > 0)
        {
            html.AppendLine("<style>");
            html.AppendLine(css);
            html.AppendLine("</style>");
        }

        html.AppendLine("</head>");
        html.AppendLine("<body>");
        html.Append(ToHtml(markdown));
        html.AppendLine("</body>");
        html.AppendLine("</html>");
        return html.ToString();
    }

    /// <summary>
    /// Writes the converted text to DefaultExportFolder as fileNameBase plus the format's extension,
    /// replacing a file of that name, and returns the written path. Any extension or folder in
    /// fileNameBase is dropped, so "todo.md" exports as "todo.html".
    /// </summary>
    public static string ExportDirectToDefaultFolder(
        string fileNameBase,
        string markdown,
        ConversionFormat format,
        ConversionOptions? options = null)
    {
        var name = Path.GetFileNameWithoutExtension(fileNameBase ?? string.Empty);
        if (string.IsNullOrWhiteSpace(name))
        {
            name = "note";
        }

        var (content, extension) = format switch
        {
            ConversionFormat.Html => (ToHtmlDocument(name, markdown ?? string.Empty, options), ".html"),
            ConversionFormat.Markdown => (markdown ?? string.Empty, ".md"),
            ConversionFormat.PlainText => (Markdown.ToPlainText(markdown ?? string.Empty, Pipeline), ".txt"),
            _ => throw new ArgumentOutOfRangeException(nameof(format), format, "Unknown export format.")
        };

        var folder = DefaultExportFolder;
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, name + extension);
        File.WriteAllText(path, content, new UTF8Encoding(false));
        return path;
    }

    private static string ReadCss(ConversionOptions options)
    {
        var fileCss = !string.IsNullOrWhiteSpace(options.CssFilePath) && File.Exists(options.CssFilePath)
            ? File.ReadAllText(options.CssFilePath)
            : string.Empty;

        return string.Join(Environment.NewLine, new[] { fileCss, options.CssStyles ?? string.Empty }
            .Where(part => part.Length > 0));
    }
}
