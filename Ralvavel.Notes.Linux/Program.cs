/*
 * Entry point: builds the Avalonia app, picks the platform backend, and runs it until shutdown.
 */
using System;
using Avalonia;
using Ralvavel.Notes.UI;

namespace Ralvavel.Notes.Linux;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args) =>
        AppHost.BuildDesktopApp()
            .UsePlatformDetect()
            .StartWithClassicDesktopLifetime(args);
}
