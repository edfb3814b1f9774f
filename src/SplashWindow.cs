/*
 * Builds a fixed-size, borderless splash window entirely in code. It has no title bar, cannot be
 * resized, stays out of the taskbar and opens centred on screen, with a logo, the program name and
 * a starting message stacked in its middle.
 */
using System.Windows;
using System.Windows.Controls;

namespace CommerceDeDetail;

/// <summary>
/// Borderless window shown by App while the activation is checked.
/// </summary>
public sealed class SplashWindow : Window
{
    public SplashWindow()
    {
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        Width = 420;
        Height = 260;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // Centring the panel both ways keeps the three children together as one block in the
        // middle of the 420 by 260 window.
        var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
        panel.Children.Add(new LogoBadge { Size = 96, Margin = new Thickness(0, 0, 0, 16) });
        panel.Children.Add(new TextBlock { Text = "CommerceDeDetail", FontSize = 24, FontWeight = FontWeights.SemiBold, HorizontalAlignment = HorizontalAlignment.Center });
        panel.Children.Add(new TextBlock { Text = "Démarrage…", Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Center });
        Content = panel;
    }
}
