/*
 * Icon, IconColor, Text and BtnName all share one change callback. It copies the current values
 * into a single WarpWPCControl that the button keeps as its Content, reusing it on later changes.
 * Tip has its own callback that only drives ToolTip. When the caller has put other content in the
 * button, the callback returns early and none of these four properties has a visible effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FontAwesome.WPF;

namespace PelraVio.WPFControls._Lib.WPFCommon
{
    /// <summary>
    /// The suite's button. With Content it is a plain button; without, it shows Icon (in
    /// IconColor) and Text through a WarpWPCControl, or, when neither is set, the caption of
    /// BtnName. Tip is its tooltip.
    /// </summary>
    public class IconButton : Button
    {
        /// <summary>
        /// FontAwesomeIcon.None is the default. OnShownChanged treats None as no icon when it
        /// decides whether to fall back to BtnName.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon", typeof(FontAwesomeIcon), typeof(IconButton), new PropertyMetadata(FontAwesomeIcon.None, OnShownChanged));

        public static readonly DependencyProperty IconColorProperty = DependencyProperty.Register(
            "IconColor", typeof(Brush), typeof(IconButton), new PropertyMetadata(null, OnShownChanged));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(IconButton), new PropertyMetadata(null, OnShownChanged));

        public static readonly DependencyProperty TipProperty = DependencyProperty.Register(
            "Tip", typeof(string), typeof(IconButton), new PropertyMetadata(null, OnTipChanged));

        public static readonly DependencyProperty BtnNameProperty = DependencyProperty.Register(
            "BtnName", typeof(string), typeof(IconButton), new PropertyMetadata(null, OnShownChanged));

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

        public string Tip
        {
            get { return (string)GetValue(TipProperty); }
            set { SetValue(TipProperty, value); }
        }

        /// <summary>
        /// The caller's name for the button, comma-separated: group, name and caption (e.g.
        /// "Validate,btnSave,快去保存").
        /// </summary>
        public string BtnName
        {
            get { return (string)GetValue(BtnNameProperty); }
            set { SetValue(BtnNameProperty, value); }
        }

        private static void OnShownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because this callback is registered only on IconButton's own
            // properties.
            IconButton button = (IconButton)d;
            // Content the caller set itself is left alone.
            if (button.Content != null && !(button.Content is WarpWPCControl))
            {
                return;
            }
            string text = button.Text;
            // The BtnName caption is used only when both Text and Icon are unset. An explicit Text
            // or an icon suppresses it.
            if (string.IsNullOrEmpty(text) && button.Icon == FontAwesomeIcon.None && !string.IsNullOrEmpty(button.BtnName))
            {
                string[] parts = button.BtnName.Split(',');
                // The last comma-separated part is taken, so a BtnName without a comma is used
                // whole as the caption.
                text = parts[parts.Length - 1];
            }
            // The wrapper already in Content is reused, and a new one is made only the first time.
            // Reuse keeps any style or bindings on it.
            WarpWPCControl warp = button.Content as WarpWPCControl ?? new WarpWPCControl();
            warp.Icon = button.Icon;
            warp.IconColor = button.IconColor;
            warp.Text = text;
            button.Content = warp;
        }

        private static void OnTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // An empty Tip clears the tooltip rather than setting an empty string, so no blank
            // tooltip appears.
            string tip = (string)e.NewValue;
            ((IconButton)d).ToolTip = string.IsNullOrEmpty(tip) ? null : tip;
        }
    }
}
