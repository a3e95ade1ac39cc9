/*
 * Tray balloon content that shows a title and either a text or a supplied control. It has a button
 * that runs ShowInfoClickAction and a close button, and both close the parent TaskbarIcon's
 * balloon.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Hardcodet.Wpf.TaskbarNotification;

namespace PelraVio.WPFControls._Lib.Controls {
    /// <summary>
    /// MessageToolTip.xaml 的交互逻辑
    /// </summary>
    public partial class MessageToolTip : UserControl {
        public string title { get; set; }
        public string content { get; set; }

        public MessageToolTip(string title = "", string content = "") {
            this.title = title;
            this.content = content;
            InitializeComponent();
            this.Loaded += MessageToolTip_Loaded;
        }

        /// <summary>
        /// Replaces ContentBox's children with the given control; content is set to a non-empty
        /// text, so txtContent is overwritten with that text on load.
        /// </summary>
        public MessageToolTip(string title, ContentControl content) {
            this.title = title;
            this.content = "测试";
            InitializeComponent();
            this.ContentBox.Children.Clear();
            this.ContentBox.Children.Add(content);
            this.Loaded += MessageToolTip_Loaded;
        }

        private void MessageToolTip_Loaded(object sender, RoutedEventArgs e) {
            // An empty or null value keeps the text already set in XAML.
            this.txtTitle.Text = String.IsNullOrEmpty(this.title) ? this.txtTitle.Text : this.title;
            
            this.txtContent.Text = String.IsNullOrEmpty(this.content) ? this.txtContent.Text : this.content;
        }

        public event Action ShowInfoClickAction;

        private void OnButtonClick(object sender, RoutedEventArgs e) {
            // With no handler attached the click does nothing, and the balloon stays open.
            if (this.ShowInfoClickAction != null) {
                this.ShowInfoClickAction();
                TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
                tb.CloseBalloon();
            }
        }
        /// <summary>
        /// 关闭气泡
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnCloseClick(object sender, RoutedEventArgs e) {
            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            tb.CloseBalloon();
        }
    }
}
