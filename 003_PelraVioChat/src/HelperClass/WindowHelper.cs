/*
 * Walks up the WPF visual tree from an element to find the nearest ancestor whose runtime type is
 * exactly T.
 */
using System.Windows;
using System.Windows.Media;

namespace PelraVio.Chat.HelperClass
{
    public class WindowHelper
    {
        /// <summary>
        /// 查找父级窗口
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="d"></param>
        /// <returns></returns>
        public static T FindParent<T>(DependencyObject d) where T : DependencyObject
        {
            DependencyObject parent = d;
            while (parent != null)
            {
                parent = VisualTreeHelper.GetParent(parent);
                // The type must match exactly, so an ancestor of a type derived from T is passed
                // over.
                if (parent != null && parent.GetType() == typeof(T))
                {
                    return parent as T;
                }
            }
            // The loop only ends once parent is null, so reaching here returns null.
            return parent as T;
        }

    }
}
