/*
 * Shows a taskbar balloon with a title and either a text message or a caller-supplied control.
 * Text is applied to the XAML fields once the control loads, and empty values fall back to
 * existing text. Its button raises ShowInfoClickAction and its close button dismisses the balloon,
 * both through the TaskbarIcon that hosts the control.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;
using PelraVio.WPFControls._Lib.WPFCommon;
using Hardcodet.Wpf.TaskbarNotification;

namespace PelraVio.Chat.Chat
{
    /// <summary>
    /// ChatToolTip.xaml 的交互逻辑
    /// </summary>
    public partial class ChatToolTip : KWPFUserControl
    {
        public String title { get; set; }
        public String content { get; set; }
        /// <summary>
        /// Values are only stored here and copied into the text blocks when Loaded fires.
        /// </summary>
        public ChatToolTip(String title = "", String content = "")
        {
            this.title = title;
            this.content = content;
            InitializeComponent();
            this.Loaded += ChatToolTip_Loaded;
        }

        /// <summary>
        /// The given control replaces everything in ContentBox.
        /// </summary>
        public ChatToolTip(String title = "", ContentControl content = null)
        {
            this.title = title;
            this.content = "测试";
            InitializeComponent();
            this.ContentBox.Children.Clear();
            this.ContentBox.Children.Add(content);
            this.Loaded += ChatToolTip_Loaded;
        }

        private void ChatToolTip_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty title keeps whatever text the XAML gives txtTitle.
            txtTitle.Text = String.IsNullOrEmpty(title) ? txtTitle.Text : title;
            txtContent.Text = String.IsNullOrEmpty(content) ? txtTitle.Text : content;
        }

        public event Action ShowInfoClickAction;

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click does nothing and the balloon stays open.
            if (ShowInfoClickAction != null)
            {
                ShowInfoClickAction.Invoke();
                TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
                tb.CloseBalloon();
            }            
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            tb.CloseBalloon();
        }
    }
}
