// Stand-in for Hardcodet.Wpf.TaskbarNotification.TaskbarIcon (Hardcodet's NotifyIcon is not served
// by any registry here): the tray icon of H.NotifyIcon.Wpf under the name the suite's code uses.
// The balloon members (ShowCustomBalloon, CloseBalloon, CustomBalloon) are H.NotifyIcon's own.
using System.Windows;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        /// <summary>
        /// The TaskbarIcon whose balloon, popup or tooltip holds the element; null when none does
        /// (the element is not shown by a TaskbarIcon of this type).
        /// </summary>
        public static new TaskbarIcon GetParentTaskbarIcon(DependencyObject element)
        {
            return H.NotifyIcon.TaskbarIcon.GetParentTaskbarIcon(element) as TaskbarIcon;
        }
    }
}
