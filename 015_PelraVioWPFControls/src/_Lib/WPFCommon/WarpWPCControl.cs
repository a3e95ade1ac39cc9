using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FontAwesome.WPF;

namespace PelraVio.WPFControls._Lib.WPFCommon
{
    /// <summary>
    /// The icon and text that an IconButton wraps as its content (template in
    /// Themes/Generic.xaml). The icon takes IconColor, or the Foreground when none is set; a
    /// style for this type can set the Foreground of every IconButton's text in its scope.
    /// </summary>
    public class WarpWPCControl : Control
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon", typeof(FontAwesomeIcon), typeof(WarpWPCControl), new PropertyMetadata(FontAwesomeIcon.None));

        public static readonly DependencyProperty IconColorProperty = DependencyProperty.Register(
            "IconColor", typeof(Brush), typeof(WarpWPCControl), new PropertyMetadata(null));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(WarpWPCControl), new PropertyMetadata(null));

        static WarpWPCControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WarpWPCControl), new FrameworkPropertyMetadata(typeof(WarpWPCControl)));
            FocusableProperty.OverrideMetadata(typeof(WarpWPCControl), new FrameworkPropertyMetadata(false));
        }

        public FontAwesomeIcon Icon
        {
            get { return (FontAwesomeIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public Brush IconColor
        {
            get { return (Brush)GetValue(IconColorProperty); }
            set { SetValue(IconColorProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
