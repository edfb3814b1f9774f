/*
 * Code-behind for the about dialog; it only loads its XAML layout.
 */
using System.Windows;

namespace CommerceDeDetail;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
    }
}
