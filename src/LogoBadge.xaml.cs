/*
 * Draws a logo badge whose Size dependency property, 96 by default, sets its corner radius, icon
 * size and shadow values in fixed proportion. These derived values are plain properties, so a
 * change of Size raises PropertyChanged for each of them to refresh bindings.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CommerceDeDetail
{
    public partial class LogoBadge : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(
            nameof(Size),
            typeof(double),
            typeof(LogoBadge),
            new PropertyMetadata(96.0, OnSizeChanged));

        public event PropertyChangedEventHandler PropertyChanged;

        public double Size
        {
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        /// <summary>
        /// At the default size of 96 these give a corner radius of 25.92, an icon of 46.08, a blur
        /// of 22.08 and a depth of 5.76.
        /// </summary>
        public double CornerRadius { get { return Size * 0.27; } }
        public double IconSize { get { return Size * 0.48; } }
        public double ShadowBlur { get { return Size * 0.23; } }
        public double ShadowDepth { get { return Size * 0.06; } }

        public LogoBadge()
        {
            InitializeComponent();
        }

        private static void OnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LogoBadge badge = (LogoBadge)d;
            // The handler is read once, so all four notifications reach the same subscribers; it
            // is null when nothing has subscribed.
            PropertyChangedEventHandler handler = badge.PropertyChanged;
            handler?.Invoke(badge, new PropertyChangedEventArgs(nameof(CornerRadius)));
            handler?.Invoke(badge, new PropertyChangedEventArgs(nameof(IconSize)));
            handler?.Invoke(badge, new PropertyChangedEventArgs(nameof(ShadowBlur)));
            handler?.Invoke(badge, new PropertyChangedEventArgs(nameof(ShadowDepth)));
        }
    }
}
