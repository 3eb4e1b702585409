using System;
using Avalonia.Controls;

namespace ProjectHub.Views;

/// <summary>
/// Asks for the translucent backdrop that the platform offers: Mica, then acrylic blur, on Windows;
/// acrylic blur on macOS. Other systems keep the window as it is.
/// </summary>
public static class PlatformEffects
{
    public static void Initialize(Window window)
    {
        if (OperatingSystem.IsWindows())
        {
            window.TransparencyLevelHint = [WindowTransparencyLevel.Mica, WindowTransparencyLevel.AcrylicBlur];
        }
        else if (OperatingSystem.IsMacOS())
        {
            window.TransparencyLevelHint = [WindowTransparencyLevel.AcrylicBlur];
        }
    }
}
