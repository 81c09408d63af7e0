/*
 * Entry point: builds the app from the shared UI library, detects the platform backend, and runs
 * it with a desktop lifetime using the command-line arguments.
 */
using Avalonia;
using System;

namespace Ralvavel.Notes.Mac
{
    internal static class Program
    {
        [STAThread]
        public static void Main(string[] args) => Ralvavel.Notes.UI.AppHost.BuildDesktopApp()
            .UsePlatformDetect()
            .StartWithClassicDesktopLifetime(args);
    }
}
