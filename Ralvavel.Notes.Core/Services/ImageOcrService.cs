/*
 * Runs the external tesseract command on an image file and returns the recognized text. The path
 * is checked first, then tesseract is started with the image and the "stdout" argument so
 * recognized text arrives on standard output. Both output streams are read while waiting for exit.
 * A missing executable, a nonzero exit code or empty output is turned into a message for the user,
 * and cancellation stops the process before rethrowing.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Text;

namespace Ralvavel.Notes.Core.Services;

public sealed class ImageOcrService
{
    public async Task<string> ExtractTextAsync(string imagePath, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(imagePath))
        {
            throw new InvalidOperationException("Choose or save an image before running OCR.");
        }

        // The trimmed path is made absolute so the existence check, the argument given to
        // tesseract and the error message all name the same file.
        var fullPath = Path.GetFullPath(imagePath.Trim());
        if (!File.Exists(fullPath))
        {
            throw new InvalidOperationException($"The image '{fullPath}' was not found.");
        }

        try
        {
            // ArgumentList passes each item as a separate argument, so a path containing spaces
            // needs no quoting; UseShellExecute must be false for the streams to be redirected.
            var startInfo = new ProcessStartInfo
            {
                FileName = "tesseract",
                ArgumentList = { fullPath, "stdout" },
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };

            using var process = new Process { StartInfo = startInfo };
            process.Start();

            // Both streams are drained while the wait runs; awaiting exit first could stall if
            // tesseract fills a pipe buffer that nobody reads.
            var outputTask = process.StandardOutput.ReadToEndAsync(cancellationToken);
            var errorTask = process.StandardError.ReadToEndAsync(cancellationToken);

            try
            {
                await process.WaitForExitAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // A cancelled wait leaves tesseract running unless it is stopped here.
                if (!process.HasExited)
                {
                    process.Kill(entireProcessTree: true);
                }

                throw;
            }

            var output = (await outputTask).Trim();
            var error = (await errorTask).Trim();

            // A nonzero exit reports tesseract's own stderr text when there is any, otherwise a
            // hint about installation.
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException(string.IsNullOrWhiteSpace(error)
                    ? "OCR failed. Verify that Tesseract OCR is installed and available on PATH."
                    : error);
            }

            // Whitespace-only output counts as no text and yields a readable message instead of an
            // empty string.
            return string.IsNullOrWhiteSpace(output)
                ? "OCR completed, but no text was detected."
                : output;
        }
        catch (Win32Exception exception)
        {
            // Process.Start throws Win32Exception when the executable cannot be found or started;
            // it is rewrapped with the original kept as the inner exception.
            throw new InvalidOperationException("OCR needs the local 'tesseract' executable installed and available on PATH.", exception);
        }
    }
}
