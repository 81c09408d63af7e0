/*
 * Builds the desktop app through AppHost, detects the platform backend, then runs the classic
 * desktop lifetime with the command-line arguments.
 */
using System;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Ralvavel.Notes.UI;

namespace Ralvavel.Notes.Windows;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args) =>
        AppHost.BuildDesktopApp()
            .UsePlatformDetect()
            .StartWithClassicDesktopLifetime(args);
}
