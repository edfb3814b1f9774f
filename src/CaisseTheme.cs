using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace CommerceDeDetail;

/// <summary>
/// The brushes of each appearance (PageBrush, SurfaceBrush, TextBrush) and the
/// CaisseTabControlTemplate, which shows the selected tab without headers since the navigation
/// bar chooses the tab.
/// </summary>
public static class CaisseTheme
{
    public static void ApplyApplication(CaisseAppearance appearance) => Fill(Application.Current.Resources, appearance);

    public static void Apply(Window window, CaisseAppearance appearance)
    {
        Fill(window.Resources, appearance);
        window.SetResourceReference(Control.BackgroundProperty, "PageBrush");
        window.SetResourceReference(Control.ForegroundProperty, "TextBrush");
    }

    private static void Fill(ResourceDictionary resources, CaisseAppearance appearance)
    {
        var dark = appearance == CaisseAppearance.DarkCounter;
        resources["PageBrush"] = Brush(dark ? "#111827" : "#F8FAFC");
        resources["SurfaceBrush"] = Brush(dark ? "#1F2937" : "#FFFFFF");
        resources["TextBrush"] = Brush(dark ? "#F9FAFB" : "#111827");
        resources["CaisseTabControlTemplate"] = XamlReader.Parse(
            "<ControlTemplate TargetType=\"TabControl\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">"
            + "<ContentPresenter x:Name=\"PART_SelectedContentHost\" ContentSource=\"SelectedContent\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" />"
            + "</ControlTemplate>");
    }

    private static SolidColorBrush Brush(string color)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        brush.Freeze();
        return brush;
    }
}

/// <summary>
/// The same brushes for the code-built document windows, such as BillingSettingsWindow.
/// </summary>
public static class DocumentWindowTheme
{
    public static void Apply(Window window, CaisseAppearance appearance) => CaisseTheme.Apply(window, appearance);
}
