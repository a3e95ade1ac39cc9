// Stand-in for FontAwesome.WPF's FontAwesome element: a TextBlock that draws its Icon with the
// Font Awesome font carried in this assembly, in the element's Foreground and FontSize.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FontAwesome.WPF
{
    public class FontAwesome : TextBlock
    {
        private static readonly FontFamily IconFont = new FontFamily(new Uri("pack://application:,,,/FontAwesome.WPF;component/"), "./Fonts/#FontAwesome");

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon", typeof(FontAwesomeIcon), typeof(FontAwesome),
            new PropertyMetadata(FontAwesomeIcon.None, OnIconChanged));

        public FontAwesome()
        {
            FontFamily = IconFont;
            TextAlignment = TextAlignment.Center;
        }

        public FontAwesomeIcon Icon
        {
            get { return (FontAwesomeIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Shows the icon's character of the Font Awesome font; None shows nothing.
        /// </summary>
        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var icon = (FontAwesomeIcon)e.NewValue;
            ((FontAwesome)d).Text = icon == FontAwesomeIcon.None ? "" : char.ConvertFromUtf32((int)icon);
        }
    }
}
